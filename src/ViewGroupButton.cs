using UnityEngine;

public class ViewGroupButton : MonoBehaviour
{
    public void Close() { }
}
