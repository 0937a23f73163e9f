/*
 * Pops an object in from zero scale while fading up to two sprites to their placed alpha,
 * staggered by id. Start records the target scale and alphas, zeroes them, disables the button and
 * computes the start times. Update waits for the first start time, then scales the object and
 * fades sprite1. It fades sprite2 only after a second offset and re-enables the button once all of
 * them reach their targets.
 */
using UnityEngine;

public class Fx_ScaleDelayed : MonoBehaviour {

    public int id;
    public UISprite sprite1;
    public UISprite sprite2;
    public UIButton button_component;
    public float scale_dump;
    public float alpha_dump;
    public float alpha_dump2;
    public float time_offset_initial;
    public float time_offset;
    public float time_offset2;
    float start_time;
    float start_time2;

    bool animation;

    Vector3 scale_trg;
    float alpha_trg1;
    float alpha_trg2;

    void Start () {

        StartAnimation ();

    }

    private void StartAnimation () {


        if ( this.button_component != null ) {
            // Clicks are blocked until the animation finishes.
            this.button_component.enabled = false;
        }


        this.gameObject.SetActive ( true );

        this.scale_trg = this.transform.localScale;

        this.transform.localScale = Vector3.zero;

        if ( this.sprite1 != null ) {
            this.alpha_trg1 = this.sprite1.alpha;
            this.sprite1.alpha = 0f;
        }


        if ( this.sprite2 != null ) {
            this.alpha_trg2 = this.sprite2.alpha;
            this.sprite2.alpha = 0f;
        }


        // Stagger by id: with time_offset_initial 0.2, time_offset 0.1 and id 3, the animation
        // starts 0.5 s after Start.
        this.start_time = Time.time + time_offset_initial + this.time_offset * this.id;
        // sprite2 starts time_offset2 seconds after the scale and sprite1.
        this.start_time2 = this.start_time + this.time_offset2;


        this.animation = true;
    }

    void Update () {
        if ( this.animation == false ) {
            return;
        }

        if ( Time.time > this.start_time ) {

            this.transform.localScale = Vector3.MoveTowards ( this.transform.localScale, this.scale_trg, Time.deltaTime * this.scale_dump );

            if ( this.sprite1 != null ) {
                this.sprite1.alpha = Mathf.MoveTowards ( this.sprite1.alpha, this.alpha_trg1, Time.deltaTime * this.alpha_dump );
            }
            if ( this.sprite2 != null && Time.time > this.start_time2 ) {
                this.sprite2.alpha = Mathf.MoveTowards ( this.sprite2.alpha, this.alpha_trg2, Time.deltaTime * this.alpha_dump2 );
            }

            // The animation is finished only when the scale and every assigned sprite sit exactly
            // at their targets; MoveTowards lands on them exactly.
            bool finished = true;

            if ( this.transform.localScale != this.scale_trg ) {
                finished = false;
            }
            if ( this.sprite1 != null && this.sprite1.alpha != this.alpha_trg1 ) {
                finished = false;
            }
            if ( this.sprite2 != null && this.sprite2.alpha != this.alpha_trg2 ) {
                finished = false;
            }


            if ( finished == true ) {
                this.animation = false;

                if ( this.button_component != null ) {
                    this.button_component.enabled = true;
                }
            }
        }



    }
}
