using UnityEngine;

public class DragMouseOrbit : MonoBehaviour
{
    public bool drag_enabled;
    public int viewside_current;
    public bool camera_intro;

    public void CamEnable(bool state) { }
    public void ApplyViewMode(bool init) { }
    public void OnSwitchOrient() { }
    public void CamDemo(bool state) { }
    public void ResetView() { }
}
