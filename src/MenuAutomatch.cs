/*
 * Edits automatch search filters: min and max sliders for per-move time, total time and ELO, plus
 * a three-step connection stability slider. Opening the menu turns stored PlayerPrefs ints into
 * slider positions, refreshes the labels and values, and calls
 * NetConnector.instance.InitAutomach(this, null, 1). Each slider change keeps the minimum at or
 * below the maximum, then updates the labels and the int fields. Closing saves the ints and, only
 * when forward is false, calls InitAutomach with 0. MenuTimeControl converts between slider
 * positions and time values.
 */
using UnityEngine;

public class MenuAutomatch : MonoBehaviour {

    public MenuTimeControl timeControl;

    public LangItem[] lbl_time_vaue;
    public UISlider[] time_slider_min;
    public UISlider[] time_slider_max;

    public LangItem lbl_elo;
    public UISlider elo_slider_min;
    public UISlider elo_slider_max;

    public LangItem lbl_lanStability;
    public UISlider lanStability_slider;

    bool menu_opened;

    /// <summary>
    /// Filter values derived from the sliders by UpdateValues; these ints, not the slider
    /// positions, are what SaveValues stores.
    /// </summary>
    public int tMovemax_min = 0;
    public int tMovemax_max = 0;
    public int tTotal_min = 0;
    public int tTotal_max = 0;

    public int tEloMin = 0;
    public int tEloMax = 0;
    public int tLan = 0;

	void Start () {
	}
	
	/// <summary>
	/// Each time row shows one value when both ends match, the translated "any" text when the range
	/// is 0 to 1, "&lt;max" when only the minimum is at 0, and "min-max" otherwise; time text keeps
	/// the label's translated body after it.
	/// </summary>
	void UpdateLables ( bool dir_max ) {


        if ( this.time_slider_min [ 0 ].value == this.time_slider_max [ 0 ].value ) {
            this.lbl_time_vaue [ 0 ].ApplyPrefix ( this.timeControl.GetTimeMovemaxOption ( this.time_slider_min [ 0 ].value ) + " ", true, -1 );
        }
        else if ( this.time_slider_min [ 0 ].value == 0f && this.time_slider_max [ 0 ].value == 1f ) {
            this.lbl_time_vaue [ 0 ].ApplyPrefix ( LangInternational.instance.TranslateItemValue ( "<any>" ), false, -1 );
        }
        else if ( this.time_slider_min [ 0 ].value == 0f && this.time_slider_max [ 0 ].value < 1f ) {
            this.lbl_time_vaue [ 0 ].ApplyPrefix ( "<" + this.timeControl.GetTimeMovemaxOption ( this.time_slider_max [ 0 ].value ) + " ", true, -1 );
        }
        else {
            this.lbl_time_vaue [ 0 ].ApplyPrefix ( this.timeControl.GetTimeMovemaxOption ( this.time_slider_min [ 0 ].value ) + "-" + this.timeControl.GetTimeMovemaxOption ( this.time_slider_max [ 0 ].value ) + " ", true, -1 );
        }


        if ( this.time_slider_min [ 1 ].value == this.time_slider_max [ 1 ].value ) {
            this.lbl_time_vaue [ 1 ].ApplyPrefix ( this.timeControl.GetTimeLimitOption ( this.time_slider_min [ 1 ].value ) + " ", true, -1 );
        }
        else if ( this.time_slider_min [ 1 ].value == 0f && this.time_slider_max [ 1 ].value == 1f ) {
            this.lbl_time_vaue [ 1 ].ApplyPrefix ( LangInternational.instance.TranslateItemValue ( "<any>" ), false, -1 );
        }
        else if ( this.time_slider_min [ 1 ].value == 0f && this.time_slider_max [ 1 ].value < 1f ) {
            this.lbl_time_vaue [ 1 ].ApplyPrefix ( "<" + this.timeControl.GetTimeLimitOption ( this.time_slider_max [ 1 ].value ) + " ", true, -1 );
        }
        else {
            this.lbl_time_vaue [ 1 ].ApplyPrefix ( this.timeControl.GetTimeLimitOption ( this.time_slider_min [ 1 ].value ) + "-" + this.timeControl.GetTimeLimitOption ( this.time_slider_max [ 1 ].value ) + " ", true, -1 );
        }

        // ELO has no "<max" case, so a zero minimum with a lower maximum still shows min-max, and
        // the body text is never appended here.
        if ( this.elo_slider_min.value == this.elo_slider_max.value ) {
            this.lbl_elo.ApplyPrefix ( ( this.GetEloOption ( this.elo_slider_min.value )).ToString () , false , -1 );
        }
        else if ( this.elo_slider_min.value == 0f && this.elo_slider_max.value == 1f ) {
            this.lbl_elo.ApplyPrefix ( LangInternational.instance.TranslateItemValue ( "<any2>" ), false, -1 );
        }
        else {
            this.lbl_elo.ApplyPrefix ( this.GetEloOption ( this.elo_slider_min.value ) + "-" + this.GetEloOption ( this.elo_slider_max.value ), false, -1 );
        }

        // The stability slider has three readings, each coloured with a color_3Def entry: 1 is
        // good only with colour 2, 0 is any with colour 0, and anything between is above medium
        // with colour 1.
        if ( this.lanStability_slider.value == 1f ) {
            this.lbl_lanStability.ApplyPrefix ( LangInternational.instance.TranslateItemValue ( "<lan_only_good>" ), false, 2 );
        }
        else if ( this.lanStability_slider.value == 0f ) {
            this.lbl_lanStability.ApplyPrefix ( LangInternational.instance.TranslateItemValue ( "<any3>" ), false, 0 );
        }
        else {
            this.lbl_lanStability.ApplyPrefix ( LangInternational.instance.TranslateItemValue ( "<lan_above_medium>" ), false, 1 );
        }


                

    }


    /// <summary>
    /// These keys match the reads in OnMenuOpened; a key never saved reads there as 0.
    /// </summary>
    void SaveValues () {
        PlayerPrefs.SetInt ( "opt_automatch_tMovemax_min", this.tMovemax_min );
        PlayerPrefs.SetInt ( "opt_automatch_tMovemax_max", this.tMovemax_max );

        PlayerPrefs.SetInt ( "opt_automatch_tLimit_min", this.tTotal_min );
        PlayerPrefs.SetInt ( "opt_automatch_tLimit_max", this.tTotal_max );

        PlayerPrefs.SetInt ( "opt_automatch_tElo_min", this.tEloMin );
        PlayerPrefs.SetInt ( "opt_automatch_tElo_max", this.tEloMax );

        PlayerPrefs.SetInt ( "opt_automatch_tLanStability", this.tLan );

        PlayerPrefs.Save ();
    }

    void UpdateValues () {
        // Slider positions become concrete values through MenuTimeControl for the time rows and
        // through GetEloOption for ELO.
        this.tMovemax_min =         this.timeControl.GetTimeMovemaxOption ( this.time_slider_min [ 0 ].value );
        this.tMovemax_max =         this.timeControl.GetTimeMovemaxOption ( this.time_slider_max [ 0 ].value );
        this.tTotal_min =           this.timeControl.GetTimeLimitOption ( this.time_slider_min [ 1 ].value );
        this.tTotal_max =           this.timeControl.GetTimeLimitOption ( this.time_slider_max [ 1 ].value );

        this.tEloMin =              this.GetEloOption ( this.elo_slider_min.value );
        this.tEloMax =               this.GetEloOption ( this.elo_slider_max.value );

        // Any position strictly between the ends counts as level 1, so 0.5 gives tLan 1.
        if ( this.lanStability_slider.value == 1f ) {
            this.tLan = 2;
        }
        if ( this.lanStability_slider.value == 0f ) {
            this.tLan = 0;
        }
        if ( this.lanStability_slider.value != 0f && this.lanStability_slider.value != 1f ) {
            this.tLan = 1;
        }
    }


    /// <summary>
    /// Dragging a minimum above its maximum pushes the maximum up with it, so the minimum never
    /// exceeds the maximum; the labels, then the values, are refreshed.
    /// </summary>
    public void OnValueChangeMin () {

        this.time_slider_max [ 0 ].value = Mathf.Max ( this.time_slider_min [ 0 ].value, this.time_slider_max [ 0 ].value );
        this.time_slider_max [ 1 ].value = Mathf.Max ( this.time_slider_min [ 1 ].value, this.time_slider_max [ 1 ].value );

        this.elo_slider_max.value = Mathf.Max ( this.elo_slider_min.value, this.elo_slider_max.value );

        this.UpdateLables ( false );
        this.UpdateValues ();
    }

    /// <summary>
    /// Mirror of OnValueChangeMin: a maximum dragged below its minimum pulls the minimum down with
    /// it.
    /// </summary>
    public void OnValueChangeMax () {

        this.time_slider_min [ 0 ].value = Mathf.Min ( this.time_slider_min [ 0 ].value, this.time_slider_max [ 0 ].value );
        this.time_slider_min [ 1 ].value = Mathf.Min ( this.time_slider_min [ 1 ].value, this.time_slider_max [ 1 ].value );

        this.elo_slider_min.value = Mathf.Min ( this.elo_slider_min.value, this.elo_slider_max.value );

        this.UpdateLables ( true );
        this.UpdateValues ();
    }


    public void OnMenuOpened () {


        // Stored ints go back through the inverse mappings to slider positions before the labels
        // and values are rebuilt from them.
        this.time_slider_min [ 0 ].value = this.timeControl.SetTimeMovemaxOption ( PlayerPrefs.GetInt ( "opt_automatch_tMovemax_min" ) );
        this.time_slider_max [ 0 ].value = this.timeControl.SetTimeMovemaxOption ( PlayerPrefs.GetInt ( "opt_automatch_tMovemax_max" ) );
        this.time_slider_min [ 1 ].value = this.timeControl.SetTimeLimitOption ( PlayerPrefs.GetInt ( "opt_automatch_tLimit_min" ) );
        this.time_slider_max [ 1 ].value = this.timeControl.SetTimeLimitOption ( PlayerPrefs.GetInt ( "opt_automatch_tLimit_max" ) );

        this.elo_slider_min.value = this.SetEloOption ( PlayerPrefs.GetInt ( "opt_automatch_tElo_min" ) );
        this.elo_slider_max.value = this.SetEloOption ( PlayerPrefs.GetInt ( "opt_automatch_tElo_max" ) );

        this.lanStability_slider.value = this.SetLanStabilityOption ( PlayerPrefs.GetInt ( "opt_automatch_tLanStability" ) );


        this.UpdateLables ( false );
        this.UpdateValues ();


  
        NetConnector.instance.InitAutomach ( this, null,1 );



        this.menu_opened = true;
	}

    public void OnMenuClosed ( bool forward ) {
        // Values are rebuilt from the sliders before saving, so the stored ints match what the
        // sliders show.
        this.UpdateValues ();
        this.SaveValues ();


        if ( forward == false ) {
            NetConnector.instance.InitAutomach ( this, null, 0 );
        }


        this.menu_opened = false;
    }


    /// <summary>
    /// Inverse of GetEloOption: ELO 850 maps to 0 and 2800 maps to 1, so ELO 1825 gives (1825 -
    /// 850) / 1950 = 0.5.
    /// </summary>
    float SetEloOption ( int _val ) {

        return ( _val - 850 ) / 1950f;
    }
    /// <summary>
    /// Maps 0 to 1 onto 850 to 2800 and rounds down to a multiple of 10: position 0.5 gives
    /// FloorToInt(1825) = 1825, then 1825 / 10 * 10 = 1820.
    /// </summary>
    int GetEloOption ( float _val ) {
        

        return Mathf.FloorToInt ( _val * 1950 + 850 ) / 10 * 10;
    }


    /// <summary>
    /// Inverse of the tLan levels: 2 gives 1, 1 gives 0.5, and 0 or any other value gives 0.
    /// </summary>
    float SetLanStabilityOption ( int tLan ) {

        float ret = 0f;

        if ( tLan == 2 ) {
            ret = 1f;
        }

        if ( tLan == 0 ) {
            tLan = 0;
        }

        if ( tLan == 1 ) {
            ret = 0.5f;
        }

        return ret;
    }


}
