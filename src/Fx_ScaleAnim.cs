/*
 * Grows or shrinks an object into its placed local scale. Start records that scale as the target
 * and multiplies it by scale_initial, so 0.5 starts at half size, and Update moves towards it at
 * scale_dump per second.
 */
using UnityEngine;

public class Fx_ScaleAnim : MonoBehaviour {

    public float scale_initial;
    public float scale_dump;

    bool animation;

    Vector3 scale_trg;

    void Start () {

        this.animation = true;

        this.scale_trg = this.transform.localScale;

        this.transform.localScale = this.transform.localScale * this.scale_initial;
    }

    void Update () {

        if ( this.animation == false ) {
            return;
        }

        this.transform.localScale = Vector3.MoveTowards ( this.transform.localScale, this.scale_trg, Time.deltaTime * this.scale_dump );

        if ( this.transform.localScale == this.scale_trg ) {
            this.animation = false;
        }
    }
}
