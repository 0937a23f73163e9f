/*
 * Runs the online lobby screen, and works only while `ready` is set. Update counts time spent in
 * the lobby, shows a searching indicator, resets the network connection when the lobby looks
 * stale, and keeps the auto-match button locked until a countdown ends. Network callbacks feed
 * players into the scroll list. A player seen over both Tnet and Photon shares one entry, matched
 * by unique id. A play request is a message handshake: the requester sends "request_to_play", the
 * receiver's accept sends "handshake_request", and the requester answers "handshake_processed"
 * before both sides leave the lobby. The requested_* fields carry the opponent's settings through
 * those steps until ReadyToGame copies them into SessionManager.
 */
using UnityEngine;

public class MenuOnline : MonoBehaviour
{
	private RFC_Manager rfcManager;
	public MenuManager menuManager;
	public ScrollManager scroll;
	public mItem_Modes requset_tx_mode;
	public UITextList chatList;

	public GameObject status_searching;
	public bool ready = false;
	/// <summary>
	/// Seconds since the last lobby list add, remove or play request. Update resets the connection
	/// once this passes 15.
	/// </summary>
	private float lobby_list_uptime = 0f;
	private string requested_player_name = string.Empty;
	/// <summary>
	/// The requested_* fields are filled from the chosen entry in RequetPlay_Tx; RequestPlay_Rx
	/// fills only the id. ReadyToGame applies them.
	/// </summary>
	private string requested_id_uniq;
	private int requested_other_side;
	private int requested_checkersRules;
	private int requested_time_limit;
	private int requested_time_movemax;
	public Color btn_swich_dark;
	public Color btn_swich_light;

	public Transform requset_tx_entryRoot;
	public Transform requset_rx_entryRoot;

	/// <summary>
	/// Grows only while the searching indicator is visible. It is not cleared when the indicator
	/// hides, so short offline gaps add up toward the 10 second reset.
	/// </summary>
	private float t_offline = 0f;

	public UIPanel panel_automach_button;
	public UIButton[] btn_automach;
	public UILabel[] lbl_automach;

	public UIToggle tgl_currVerOnly;
	public UIToggle tgl_ph_disconnect;
	public UIToggle tgl_ban_mode;

	/// <summary>
	/// Set to zero in OnMenuOpened and compared with SessionManager.automach_tWait to drive the
	/// auto-match countdown.
	/// </summary>
	public float tLogSpentInLobby = 0f;

	private void Start(){
		NetConnector.instance.InitLobbyOpen(this);
		rfcManager = RFC_Manager.instance;
		// The countdown label stays hidden until Update finds a wait still running.
		lbl_automach[0].gameObject.SetActive(false);
	}

	private void Update(){
		if(ready){
			tLogSpentInLobby += Time.deltaTime;
			lobby_list_uptime += Time.deltaTime;

			if(NetConnector.instance.DEVELOPER_MODE){
				PhotonNetworkManager.instance.suspend = tgl_ph_disconnect.value;
				NetConnector.instance.dev_lobby_versionCurrentOnly = tgl_currVerOnly.value;
			}

			// When disconnected the list is cleared so no stale players stay on screen. The
			// indicator shows whenever the connection is down or the list is empty.
			if( !NetConnector.instance.GetConnectionStatus( true ) ){
				status_searching.SetActive( true );
				scroll.LobbyEntrysClear();
			}else{
				if(!scroll.IsAnyEntrys()){
					status_searching.SetActive( true );
				}else{
					status_searching.SetActive( false );
				}
			}

			// For example, 10.02 seconds of frames with the indicator visible trigger
			// ResetConnection, and both timers start again from zero.
			if(status_searching.activeInHierarchy){
				t_offline += Time.deltaTime ;
				if(t_offline > 10.0){
					NetConnector.instance.ResetConnection();
					t_offline = 0f;
					lobby_list_uptime = 0f;
				}
			}

			// This reset does not depend on the indicator: 15 seconds with no list or request
			// activity resets the connection even while entries are shown.
			if(lobby_list_uptime > 15){
				NetConnector.instance.ResetConnection();
				t_offline = 0f;
				lobby_list_uptime = 0f;
			}

			//Automach
			bool find_avail = false;
			if( SessionManager.registered &&
			    SessionManager.automach_available )
			{
				find_avail = true;
			}

			// Hides the whole auto-match block, the parent of the panel, unless the player is
			// registered and auto-match is available.
			panel_automach_button.transform.parent.gameObject.SetActive( find_avail );
			if(find_avail){
				// Remaining wait, clamped to 0..999. For example, tWait 30 after 12.4 seconds in
				// the lobby gives 17.6; the label shows 18 (rounded up) while the button is at
				// half alpha with its collider off.
				float t_automach = Mathf.Clamp( SessionManager.automach_tWait - tLogSpentInLobby, 0, 999 );
				if(t_automach == 0 ){
					// The alpha checks make each unlock or lock happen once per change rather than
					// every frame.
					if( panel_automach_button.alpha != 1 ){
						lbl_automach[0].gameObject.SetActive( false );
						panel_automach_button.alpha = 1;
						btn_automach[0].GetComponent<BoxCollider>().enabled = true;
					}
				}else{
					if(panel_automach_button.alpha != 0.5f){
						panel_automach_button.alpha = 0.5f;
						btn_automach[0].GetComponent<BoxCollider>().enabled = false;
					}

					lbl_automach[0].text = Mathf.CeilToInt( t_automach ).ToString();
					lbl_automach[0].gameObject.SetActive( true );
				}
			}

		}
	}

	public void RecieveChatMessage( string message ){
		chatList.Add( message );
	}




	/// <summary>
	/// Clears the list and both timers before switching to the lobby connection and setting
	/// `ready`, so Update starts from a clean state. It also clears any pending auto-match room and
	/// the alternative Photon flag.
	/// </summary>
	public void OnMenuOpened(){
		tLogSpentInLobby = 0;

		tgl_currVerOnly.gameObject.SetActive( NetConnector.instance.DEVELOPER_MODE );
		tgl_ph_disconnect.gameObject.SetActive( NetConnector.instance.DEVELOPER_MODE );
		tgl_ban_mode.gameObject.SetActive( NetConnector.instance.DEVELOPER_MODE );

		scroll.LobbyEntrysClear();
		lobby_list_uptime = 0f;
		SessionManager.SetPhAlternative(false);
		SessionManager.SetRoomToJounAutomach( string.Empty );
		NetConnector.instance.SetNetConnection( NetConnector.ConnectionType.Lobby );

		ready = true;

		// Builds the local player's own card from the raw player name, parsed as Tnet data.
		NetConnector.PlayerData player_data = NetConnector.instance.NameToPlayerData( NetConnector.instance.RawPlayerName(), NetConnector.NetType.Tnet );
		scroll.pfb_playerEntry.player_data = player_data;
		scroll.pfb_playerEntry.Init(null, true, true );
		scroll.pfb_playerEntry.UpdateStats();
		chatList.Clear();
	}

	public void OnMenuClosed(){
		// Clearing `ready` first stops Update's reset logic before the connection is dropped.
		ready = false;
		NetConnector.instance.SetNetConnection( NetConnector.ConnectionType.DISCONNECTED );
	}


	/// <summary>
	/// A null array adds nothing, but the network type is still logged.
	/// </summary>
	public void LobbyEntryAddSourceList( string[] name_raw, NetConnector.NetType n_type ){
		if(name_raw != null){
			for(int i=0;i<name_raw.Length;i++){
				LobbyEntryAddSource( name_raw[i], n_type );
			}
		}

		Debug.Log("LobbyEntryAddSourceList " + n_type);
	}

	public void LobbyEntryAddSource( string name_raw, NetConnector.NetType n_type ){
		// Every call restarts the watchdog, even when the name is then ignored.
		lobby_list_uptime = 0f;
		string id_uniq = NetConnector.instance.NameToUniq( name_raw );

		if(string.IsNullOrEmpty(id_uniq) ) return;

		// The player's own id is the concatenation of SessionManager.id_uniq and id_session, so
		// the local player never lists itself.
		if(id_uniq == (SessionManager.id_uniq + SessionManager.id_session) ) return;

		mItem_PlayerEntry entry = scroll.FindEntry( id_uniq );

		// A known player only gains a source flag. New players are parsed and buffered, except
		// names containing a fixed substring, which are only logged.
		if(entry != null){
			if(n_type == NetConnector.NetType.Tnet){
				entry.player_data.source_tnet = true;
			}
			if(n_type == NetConnector.NetType.Photon){
				entry.player_data.source_photon = true;
			}
			entry.UpdateStats();
		}else{
			NetConnector.PlayerData player_data = NetConnector.instance.NameToPlayerData( name_raw, n_type );
			if(player_data != null){
				if(!player_data.name.Contains("CALVOVEX") ){
					scroll.EntryAddToBuffer( player_data );
				}else{
					Debug.Log(player_data.name);
				}
			}else
				return;
		}
	}

	/// <summary>
	/// Clears the matching source flag and removes the entry only when both flags are off. For
	/// example, a player seen on both networks who leaves Photon stays listed through Tnet.
	/// </summary>
	public void LobbyEntryRemoveSource( string name_raw, NetConnector.NetType n_type ){
		lobby_list_uptime = 0f;
		string id_uniq = NetConnector.instance.NameToUniq( name_raw );

		if(string.IsNullOrEmpty(id_uniq) ) return;
		mItem_PlayerEntry entry = scroll.FindEntry( id_uniq );
		if(entry != null){
			if(n_type == NetConnector.NetType.Tnet){
				entry.player_data.source_tnet = false;
			}
			if(n_type == NetConnector.NetType.Photon){
				entry.player_data.source_photon = false;
			}

			if(!entry.player_data.source_tnet && !entry.player_data.source_photon){
				scroll.EntryRemoveFromBuffer( entry );
			}
		}
	}

	public void LobbyEntryRemoveSourceList( NetConnector.NetType n_type ){
		scroll.LobbyEntryRemoveSourceList( n_type );
	}



	/// <summary>
	/// The non-host is the side that sent the request. It takes the opponent's side negated (for
	/// example 1 becomes -1), their timers and their rules. The host keeps its own options but
	/// forces rules 1 for an opponent whose game version is below 1. Both sides record the opponent
	/// id and save the options.
	/// </summary>
	public void ReadyToGame(){
		scroll.LobbyEntrysClear();
		lobby_list_uptime = 0f;

		if(!SessionManager.IsHost()){
			SessionManager.SetSide( - requested_other_side );
			SessionManager.SetTimer( requested_time_limit, requested_time_movemax );
			SessionManager.opt_checkers_rules = requested_checkersRules;

		} else {
			if(SessionManager.GetOpponentGamever() < 1){ //!old version
				SessionManager.opt_checkers_rules = 1; //force regular checkers rules
			}
		}

		SessionManager.SetOtherUniq( requested_id_uniq );

		SessionManager.SaveGameOptions(false);
	}

	/// <summary>
	/// Ignored while a menu animation runs or any popup is open. Otherwise this side becomes host,
	/// stores the requester's profile in SessionManager and shows the requester's card in the Rx
	/// popup.
	/// </summary>
	public void RequestPlay_Rx( string _nameraw, NetConnector.NetType n_type ){
		lobby_list_uptime = 0f;
		if(menuManager.animation_in_progress) return;
		if(menuManager.popup_opened != MenuManager.PopUpMenu.NONE) return;

		SessionManager.MakeHost(true);

		NetConnector.PlayerData player_data = NetConnector.instance.NameToPlayerData( _nameraw, n_type );
		if(player_data == null) return;

		requested_id_uniq = player_data.id_uniq;
		SessionManager.SetOpponentGamever( player_data.gameversion );
		SessionManager.opponent_flagCode = player_data.flagCode;
		SessionManager.opponent_lang = player_data.lang;
		SessionManager.SetOpponentElo( player_data.elo );
		SessionManager.p2_player_name = player_data.name;
		SessionManager.server_id_tnet_opponent = player_data.self_tnet_port_id;

		menuManager.OpenPopup( MenuManager.PopUpMenu.RequsetPlay_Rx );
		scroll.pfb_playerEntry_rx.player_data = player_data;
		scroll.pfb_playerEntry_rx.Init( null, false, true );
		scroll.pfb_playerEntry_rx.UpdateStats();
	}

	/// <summary>
	/// Called from a lobby entry's button; the entry component sits two transform levels above the
	/// button.
	/// </summary>
	public void RequetPlay_Tx( GameObject button ){
		lobby_list_uptime = 0f;
		if(menuManager.animation_in_progress) return;
		if(menuManager.popup_opened != MenuManager.PopUpMenu.NONE) return;


		// In developer mode the button bans the player from chat, or cuts their connection, and no
		// play request is sent.
		if(NetConnector.instance.DEVELOPER_MODE){ //Developer button action
			if(tgl_ban_mode.value){ //Ban player
				mItem_PlayerEntry entry = button.transform.parent.parent.GetComponent<mItem_PlayerEntry>();
				rfcManager.DoChatBan(entry.player_data.id_uniq   );
			}else{ //Destroy player connection
				mItem_PlayerEntry entry = button.transform.parent.parent.GetComponent<mItem_PlayerEntry>();
				PhotonNetworkManager.instance.DoNetConnOff( entry.player_data.id_uniq );
			}
			return;
		}

		// Becomes the guest and copies the opponent's game settings for ReadyToGame before sending
		// "request_to_play". The Tx popup opens in mode 1; a decline switches it to mode 2.
		SessionManager.MakeHost(false);

		mItem_PlayerEntry pfb = button.transform.parent.parent.GetComponent<mItem_PlayerEntry>();
		requested_other_side = pfb.player_data.side;
		requested_checkersRules = pfb.player_data.checkersRules;
		requested_time_limit = pfb.player_data.time_limit;
		requested_time_movemax = pfb.player_data.time_movemax;
		requested_player_name = pfb.player_data.name;
		requested_id_uniq = pfb.player_data.id_uniq;
		SessionManager.SetOpponentGamever( pfb.player_data.gameversion );
		SessionManager.opponent_flagCode = pfb.player_data.flagCode;
		SessionManager.opponent_lang = pfb.player_data.lang;
		SessionManager.server_port_photon_opponent = pfb.player_data.photon_multiplayer_id;
		SessionManager.server_id_tnet_opponent = pfb.player_data.self_tnet_port_id;
		SessionManager.p2_player_name = requested_player_name;
		SessionManager.SetOpponentElo( pfb.player_data.elo );

		NetConnector.instance.LobbyRequestOut(requested_id_uniq,"request_to_play");
		menuManager.OpenPopup( MenuManager.PopUpMenu.RequsetPlay_Tx );
		requset_tx_mode.SwitchMenuMode(1);
		scroll.pfb_playerEntry_tx.player_data = pfb.player_data;
		scroll.pfb_playerEntry_tx.Init( null, false, true );
		scroll.pfb_playerEntry_tx.UpdateStats();
	}

	public void RequetPlay_Rx_accept(){
		// The Rx popup stays open; it closes only when RequetPlay_Rx_processed sees the matching
		// reply.
		NetConnector.instance.LobbyRequestOut(requested_id_uniq,"handshake_request");
		SessionManager.SetLogScreen("STARTGAME: SEND_handshake_request");
	}

	public void RequetPlay_Rx_processed( string sender_nameraw, NetConnector.NetType n_type ){
		NetConnector.PlayerData sender_data = NetConnector.instance.NameToPlayerData( sender_nameraw, n_type );

		// Acts only when the sender is the requested player and the Rx popup is still open, so
		// late or unrelated replies are ignored. Clearing `ready` stops lobby resets during the
		// game start.
		if(sender_data != null && sender_data.id_uniq == requested_id_uniq && menuManager.popup_opened == MenuManager.PopUpMenu.RequsetPlay_Rx){
			ready = false;
			menuManager.PopupOnlineToPlay( MenuManager.PopUpMenu.RequsetPlay_Rx, false );
			SessionManager.SetLogScreen("STARTGAME: RECIEVED_handshake_processed");
		}
	}

	public void RequetPlay_Tx_handshake( string sender_nameraw, NetConnector.NetType n_type ){
		NetConnector.PlayerData sender_data = NetConnector.instance.NameToPlayerData( sender_nameraw, n_type );

		// Same guard as the Rx side. It sends "handshake_processed" before leaving, which lets the
		// receiver continue.
		if(sender_data != null && sender_data.id_uniq == requested_id_uniq && menuManager.popup_opened == MenuManager.PopUpMenu.RequsetPlay_Tx){
			ready = false;
			NetConnector.instance.LobbyRequestOut( requested_id_uniq, "handshake_processed");
			menuManager.PopupOnlineToPlay( MenuManager.PopUpMenu.RequsetPlay_Tx, true );
			SessionManager.SetLogScreen("STARTGAME: SEND_handshake_processed");
		}
	}

	/// <summary>
	/// Closes locally and sends "request_declined" so the requester's popup can show the declined
	/// mode.
	/// </summary>
	public void RequetPlay_Rx_cancell(){
		menuManager.ClosePopup( MenuManager.PopUpMenu.RequsetPlay_Rx );
		NetConnector.instance.LobbyRequestOut(requested_id_uniq,"request_declined");
		SessionManager.SetLogScreen("STARTGAME: SEND_request_declined");
	}

	public void RequetPlay_Tx_cancell(){
		// Sends "request_drop" to the receiver before closing the waiting popup.
		NetConnector.instance.LobbyRequestOut(requested_id_uniq,"request_drop");
		menuManager.ClosePopup( MenuManager.PopUpMenu.RequsetPlay_Tx );
		SessionManager.SetLogScreen("STARTGAME: SEND_request_drop");
	}

	public void RquestPlay_Tx_Declined(){
		requset_tx_mode.SwitchMenuMode(2);
	}

	public void RequetPlay_Rx_drop(){
		menuManager.ClosePopup( MenuManager.PopUpMenu.RequsetPlay_Rx );
	}





	public void OnButtonUpdateApp(){
		Application.OpenURL("market://details?id=com.Calvovexgames.ChessFusionFree");
	}

}
