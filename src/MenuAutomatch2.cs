/*
 * Runs the automatch waiting screen and starts an online game when a match arrives. Opening it
 * resets the elapsed time and player counter, shows the waiting box and calls
 * NetConnector.InitAutomach with 2. Update eases the on-screen player count towards the highest
 * value SetPcount has reported. OnMach copies the matched opponent's data into SessionManager,
 * switches to the matched box, fills in the opponent entry and tells MenuManager to start the
 * game.
 */
using UnityEngine;

public class MenuAutomatch2 : MonoBehaviour {

    public MenuManager mManager;
    
    public UILabel lbPcount;
    int pCount_target = 0;
    float pCount_current = 0;

    public GameObject[] boxState;
    
    bool isMachPending = false;
    float tMachPending = 0f;

    public mItem_PlayerEntry entry;

    public AudioClip sound_clip;
    public AudioSource sound_fx;

    float tSpend;

    void Update () {

        this.tSpend += Time.deltaTime;

        // Counts at 20 per second, so a jump from 0 to 40 takes two seconds to show.
        this.pCount_current = Mathf.MoveTowards ( this.pCount_current, this.pCount_target, Time.deltaTime * 20f );

        this.lbPcount.text = Mathf.FloorToInt ( this.pCount_current ) + "";

        if ( isMachPending ) {
            tMachPending += Time.deltaTime;
            if ( tMachPending > 1.5f ) {
                
            }
        }
    }
    public void OnMenuOpened () {
        Debug.Log ( "OnMenuOpened" + this.boxState [ 0 ].gameObject.activeSelf );
        this.tSpend = 0;
        this.pCount_current = 0;
        this.pCount_target = 0;

        this.boxState [ 0 ].SetActive ( true );
        this.boxState [ 1 ].SetActive ( false );

        NetConnector.instance.InitAutomach ( null, this, 2 );
    }

    public void OnMenuClosed () {

    }

    public void SetPcount ( int val ) {
        // Only increases are kept, so the displayed count never goes down until the next
        // OnMenuOpened resets it.
        if ( val > this.pCount_target ) {
            this.pCount_target = val;

        }
    }



    public void OnMach ( string opponent_raw, int tMovemax, int tTotal, int tIncr, int tnet_id, int ph_id, int side, bool ph_alternative ) {

        SessionManager.SetGameMode ( SessionManager.GameMode.Online);
        SessionManager.MakeHost ( false );

        NetConnector.PlayerData opponentData = NetConnector.instance.NameToPlayerData ( opponent_raw, NetConnector.NetType.Tnet );

        SessionManager.SetPhAlternative ( ph_alternative );

        // The room to join is keyed by the local player's own unique id when side is WHITE, and by
        // the opponent's id otherwise.
        if ( side == SessionManager.WHITE ) {

            SessionManager.SetRoomToJounAutomach ( SessionManager.GetPlayerUniq () );
        }
        else {
            SessionManager.SetRoomToJounAutomach ( opponentData.id_uniq );

        }


        SessionManager.SetOpponentGamever ( opponentData.gameversion );

        SessionManager.opponent_flagCode = opponentData.flagCode;
        SessionManager.opponent_lang = opponentData.lang;

        SessionManager.server_port_photon_opponent = ph_id;
        SessionManager.server_id_tnet_opponent = tnet_id;

        SessionManager.p2_player_name = opponentData.name;
        SessionManager.SetSide ( side );

        SessionManager.SetTimer ( tTotal, tMovemax );
        SessionManager.SetOtherUniq ( opponentData.id_uniq );

        SessionManager.SetOpponentElo ( opponentData.elo );

        this.boxState [ 0 ].SetActive ( false );
        this.boxState [ 1 ].SetActive ( true );

        this.entry.player_data = opponentData;

        this.entry.Init ( null, false, true );
        this.entry.UpdateStats ();

        // tSpend, the seconds since the menu opened, is passed along with the start request.
        this.mManager.AutomachStartGame ( this.tSpend );
        this.sound_fx.PlayOneShot ( this.sound_clip );
        // Logs the peak reported player count together with the start.
        SessionManager.SetLogScreen ( "AUTOMACH_START " + pCount_target );
    }

}
