using UnityEngine;

public class mItem_Modes : MonoBehaviour
{
    public void SwitchMenuMode(int mode) { }
}
