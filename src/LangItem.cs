/*
 * Makes a UILabel translatable. It registers with LangInternational on Awake and unregisters on
 * destroy, and it builds its text as a prefix plus the translated body. LangInternational.instance
 * must already be set when this Awake runs.
 */
using UnityEngine;

public class LangItem : MonoBehaviour {

    public bool use_body = true;
    public bool use_asterics;
    public bool dynamic_prefix;
    public string text_prefix;
    public string text_body;
    public UILabel lbl;

	void Awake () {
        this.lbl = GetComponent<UILabel> ();

        LangInternational.instance.RegisterItem ( this );
	}

    void OnDestroy () {
        LangInternational.instance.UnregisterItem ( this );
    }

    public void ApplyPrefix ( string prefix, bool _use_body , int color_override ) {

        this.text_prefix = prefix;
        this.use_body = _use_body;
        UpdateText ();


        if ( color_override != -1 ) {
            // color_override indexes color_3Def; -1 keeps the label's current colour.
            this.lbl.color = LangInternational.instance.color_3Def [ color_override ];
        }
    }

    public void UpdateText () {

        if ( this.use_body ) {
            this.lbl.text = this.text_prefix + this.text_body;
        }
        else {
            this.lbl.text = this.text_prefix;
        }
    }

}
