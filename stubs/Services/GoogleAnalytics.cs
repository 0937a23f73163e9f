// Stand-in for the GoogleAnalytics logger (no analytics service here): each screen goes to the log.
using UnityEngine;

public class GoogleAnalytics : MonoBehaviour
{
    public static GoogleAnalytics instance;
    void Awake()
    {
        if (instance) { DestroyImmediate(gameObject); return; }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
    public void LogScreen(string title) { Debug.Log("[Analytics] " + title); }
}
