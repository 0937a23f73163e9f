/*
 * Fades a UIPanel in or out and can cross-fade a second panel, panel_to_disable, the opposite way.
 * Fade sets the start and target alpha, stores whether the second panel's alpha is driven, and
 * activates the object. Update steps the alpha each frame and, when asked, mirrors it into the
 * second panel as one minus this alpha. It shows or hides that panel by whether it is fully
 * transparent and toggles its MenuScreen back button. On arrival it clears
 * MenuManager.animation_in_progress and hides itself after a fade-out.
 */
using UnityEngine;

public class Fx_PanelAlpha : MonoBehaviour {

    public MenuManager menuShared;

    public UIPanel panel;
    public float alpha_dump;
    float alpha_trg;
    bool animation;
    public UIPanel panel_to_disable;
    MenuScreen menuScreen_to_disable;

    bool affect_host_panel;

    public void Fade ( bool reverse, float speed, bool _enable_host_panel ) {

        if ( !reverse ) {
            this.panel.alpha = 0f;
            this.alpha_trg = 1f;
        }
        else {
            this.panel.alpha = 1f;
            this.alpha_trg = 0f;
        }

        this.alpha_dump = speed;

        this.animation = true;
        this.gameObject.SetActive ( true );
        this.affect_host_panel = _enable_host_panel;
    }

    void Update () {

        if ( this.animation == true ) {

            this.panel.alpha = Mathf.MoveTowards ( this.panel.alpha, this.alpha_trg, Time.deltaTime * this.alpha_dump );

            // With no panel_to_disable, only this panel's alpha moves and nothing is signalled to
            // MenuManager.
            if ( this.panel_to_disable != null ) {

                if ( this.menuScreen_to_disable == null ) {
                    // The MenuScreen is looked up on the first frame that has a second panel, then
                    // cached.
                    this.menuScreen_to_disable = panel_to_disable.GetComponent<MenuScreen> ();
                }

                if ( this.affect_host_panel == true ) {
                    // Cross-fade: when this panel is at 0.3, the other panel is set to 0.7.
                    this.panel_to_disable.alpha = 1f - this.panel.alpha;
                }

                if ( this.panel_to_disable.alpha == 0f ) {
                    this.panel_to_disable.gameObject.SetActive ( false );
                }
                else {
                    this.panel_to_disable.gameObject.SetActive ( true );
                }

                if ( this.panel.alpha == this.alpha_trg ) {


                    this.menuShared.animation_in_progress = false;

                    // The back button returns only when the other panel ended fully opaque and its
                    // screen allows one.
                    if ( this.panel_to_disable.alpha == 1f && this.menuScreen_to_disable.button_back_available ) {
                        this.menuScreen_to_disable.button_back.SetActive ( true );
                    }


                    this.animation = true; // IMPORTANT- not purposed to disable animation
                    if ( this.alpha_trg == 0f ) {
                        this.gameObject.SetActive ( false );
                    }
                }
                else {
                    if ( this.panel_to_disable.alpha != 1f && this.menuScreen_to_disable.button_back_available ) {
                        this.menuScreen_to_disable.button_back.SetActive ( false );
                    }
                }
            }



        }
    }
}
