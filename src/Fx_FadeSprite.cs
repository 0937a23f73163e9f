/*
 * Fades one UISprite in or out at a fixed rate and tells MenuManager when it is done. Fade sets
 * the start and target alpha and activates the object, and Update then steps the alpha every
 * frame.
 */
using UnityEngine;

public class Fx_FadeSprite : MonoBehaviour {

    public MenuManager menuManager;
    public UISprite sprite;
    public float alpha_dump;
    float alpha_trg;
    bool animation;


    public void Fade ( bool reverse, float speed ) {

        if ( !reverse ) {
            this.sprite.alpha = 0f;
            this.alpha_trg = 1f;
        }
        else {
            this.sprite.alpha = 1f;
            this.alpha_trg = 0f;
        }

        this.alpha_dump = speed;

        this.animation = true;
        this.gameObject.SetActive ( true );
    }

    void Update () {

        if ( this.animation == true ) {

            // MoveTowards never overshoots, so the exact equality below is reached; a speed of 2
            // fades fully in 0.5 s.
            this.sprite.alpha = Mathf.MoveTowards ( this.sprite.alpha, this.alpha_trg, Time.deltaTime * this.alpha_dump );

            if ( this.sprite.alpha == this.alpha_trg ) {

                this.animation = false;
                if ( this.alpha_trg == 0f ) {
                    this.gameObject.SetActive ( false );
                }
               // Passes true after a fade-in and false after a fade-out.
               this.menuManager.OnFadeScreen ( this.alpha_trg != 0f );
            }
            
            
            
        }
    }
}
