/*
 * Fades a UIPanel in or out after a start delay. Fade sets the delay and the start and target
 * alpha, then activates the object. Update counts the delay down by frame time, then steps the
 * alpha towards the target and hides the object once a fade-out reaches zero.
 */
using UnityEngine;

public class Fx_PanelAlpha2 : MonoBehaviour {

    public MenuManager menuShared;

    public UIPanel panel;
    public float alpha_dump;
    float alpha_trg;
    bool animation;

    float delay;

    public void Fade ( bool reverse, float _delay, float speed ) {

        this.delay = _delay;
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

    }

    void Update () {

        if ( this.animation == true ) {

            // The frame that brings delay to zero or below does not move alpha, so the fade begins
            // on the following frame.
            if ( this.delay > 0 ) {
                this.delay -= Time.deltaTime;
            }
            else {

                this.panel.alpha = Mathf.MoveTowards ( this.panel.alpha, this.alpha_trg, Time.deltaTime * this.alpha_dump );

                if ( this.panel.alpha == this.alpha_trg ) {


                    this.animation = true; // IMPORTANT- not purposed to disable animation

                    if ( this.alpha_trg == 0f ) {
                        this.gameObject.SetActive ( false );
                    }
                }
            }
        }
    }
}
