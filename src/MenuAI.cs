/*
 * Backs the AI strength menu. Opening it loads the stored default AI level and ELO into two
 * sliders, Update watches for registration while the menu is open, and closing it calls
 * SessionManager.ApplyGameOptions.
 */
using UnityEngine;

public class MenuAI : MonoBehaviour {

    public UISlider opt_ai_default;
    public UILabel lable_opt_ai_default;

    public UISlider opt_ai_online;
    public UILabel lable_opt_opt_ai_online;

    public GameObject optBox_ai_default;
    public GameObject optBox_ai_online;
    public GameObject optBox_ai_online_pending;

    bool menu_opened;
    public UISprite opt_aiMode_online_sprite;

    public UILabel stats_name;
    public UILabel stats_elo;
    public UILabel stats_games;

    public UIToggle[] opt_aiMode = new UIToggle [ 2 ];

    float opt_ai_default_valueDelta = .1f;
    float opt_ai_online_valueDelta = 0.003225f;

    bool satus_opening_registered;

    void Start () {

    }



    void Update () {

        if ( menu_opened == false ) {
            return;
        }

        if ( SessionManager.registered == true && satus_opening_registered == false ) {
            satus_opening_registered = true;
            this.SetOnlineOptions ();
        }


        this.OnSwitch_AI ();
    }




    public void OnSwitch_AI () {
    }

    public void OnButton_eloPlus10 () {
        // One step is 10 ELO on a slider spanning 1550 ELO, the same scale OnMenuOpened uses.
        opt_ai_online.value += ( 10f / 1550 );
    }
    public void OnButton_eloMinus10 () {
        opt_ai_online.value -= ( 10f / 1550 );
    }


    public void OnMenuOpened () {

        // Levels 0 to 9 map to 0 to 1, so level 9 gives 1.
        this.opt_ai_default.value = SessionManager.defauilt_ai_level / 9f;
        // ELO 850 to 2400 maps to 0 to 1: ELO 1625 gives (1625 - 850) / 1550 = 0.5.
        this.opt_ai_online.value = ( ( SessionManager.ai_elo - 850 ) / 1550f );
        this.SetOnlineOptions ();

        this.menu_opened = true;
        // Records the current registration state, so Update calls SetOnlineOptions again only if
        // registration happens while the menu is open.
        this.satus_opening_registered = SessionManager.registered;
    }



    void SetOnlineOptions () {
    }

    public void OnMenuClosed () {
        this.menu_opened = false;


        SessionManager.ApplyGameOptions ();
    }


}
