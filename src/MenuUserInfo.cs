using UnityEngine;

public class MenuUserInfo : MonoBehaviour
{
    public void OnMenuOpened() { }
    public void OnMenuClosed(bool forward) { }
}
