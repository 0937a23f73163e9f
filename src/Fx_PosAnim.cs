/*
 * Slides an object into its placed local position. Start records that position as the target and
 * shifts the object by pos_offset, then Update moves it back at pos_dump units per second.
 */
using UnityEngine;

public class Fx_PosAnim : MonoBehaviour
{



    public Vector3 pos_offset;
    public float pos_dump;

    bool animation;

    Vector3 pos_trg;

    void Start () {

        this.animation = true;

        this.pos_trg = this.transform.localPosition;

        this.transform.localPosition = this.transform.localPosition + this.pos_offset;
    }

    void Update () {

        this.transform.localPosition = Vector3.MoveTowards ( this.transform.localPosition, this.pos_trg, Time.deltaTime * this.pos_dump );

        if ( this.transform.localPosition == this.pos_trg ) {
            this.animation = false;
        }
    }



}
