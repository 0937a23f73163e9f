using UnityEngine;

public class SoundPanelFx : MonoBehaviour
{
    public void RunFx(int id, float delay) { }
    public void Cancel() { }
}
