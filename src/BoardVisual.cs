using UnityEngine;

public class BoardVisual : MonoBehaviour
{
    public PlayMenuManager playMenuManager;
    public GameObject pfb_fx_smokePuffs;
    public bool piece_movement;
    public bool piece_animation_pending;

    public void ChangeSelected(int square) { }
    public void OnMakeMove() { }
    public void OnPieceObjectDone(float target) { }
    public void OnSwitchOrient() { }
}
