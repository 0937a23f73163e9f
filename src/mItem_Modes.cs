using UnityEngine;

/// <summary>
/// The play request popup's modes: 1 waiting for the answer, 2 declined.
/// </summary>
public class mItem_Modes : MonoBehaviour
{
    public GameObject[] mode_root;

    public void SwitchMenuMode(int mode)
    {
        for (int i = 0; i < mode_root.Length; i++)
        {
            mode_root[i].SetActive(i == mode - 1);
        }
    }
}
