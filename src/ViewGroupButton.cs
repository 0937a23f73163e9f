using UnityEngine;

/// <summary>
/// A button that opens its group of view buttons; choosing one closes the group.
/// </summary>
public class ViewGroupButton : MonoBehaviour
{
    public GameObject group;

    void OnClick()
    {
        group.SetActive(!group.activeSelf);
    }

    public void Close()
    {
        group.SetActive(false);
    }
}
