/*
 * Keeps one persistent Photon connection alive and carries the game's lobby, move, clock, chat,
 * matchmaking and registration messages as RPCs over a PhotonView. Update polls about every two
 * seconds. It drops the connection when NetConnector reports DISCONNECTED or suspend is set, calls
 * Connect when offline, and otherwise calls ConnModeUpd to move the client into the room named by
 * room_to_join. SetConnectionInfo and SwichToBackup change the region index, app id or room and
 * then disconnect, so the next poll reconnects with the new values. Every Do* sender broadcasts to
 * all players in the room, and receivers filter on player ids from SessionManager before handing
 * data to NetConnector.
 */
using UnityEngine;

/// <summary>
/// Every Do* method sends through photonView, so the component must be present.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class PhotonNetworkManager : Photon.MonoBehaviour {

	/// <summary>
	/// When true, Update disconnects and keeps the connection down, the same as a DISCONNECTED
	/// connection type.
	/// </summary>
	public bool suspend;
	/// <summary>
	/// Set by the first instance to wake; later copies destroy themselves in Awake.
	/// </summary>
	public static PhotonNetworkManager instance;

	const string server_main = "YOUR_PHOTON_APP_ID";
	const string server_alternative = "YOUR_PHOTON_APP_ID";
	const string server_aicloud= "YOUR_PHOTON_APP_ID";
	/// <summary>
	/// Set by SwichToBackup and cleared by SetConnectionInfo, so the backup switch happens at most
	/// once per connection setup.
	/// </summary>
	bool server_using_backup= false;
	/// <summary>
	/// Port passed to ConnectToMaster for every region host.
	/// </summary>
	const int port= 5055;
	/// <summary>
	/// Room that ConnModeUpd joins or creates. The value DONTCONNECT keeps the client connected but
	/// outside any room, and SwichToBackup can replace it with BACKUP.
	/// </summary>
	public string room_to_join;

	/// <summary>
	/// Index into pun_ip, not a network port; SwichToBackup keeps it in the range 0 to 4.
	/// </summary>
	int server_port;
	string[] pun_ip= new string[5];
	/// <summary>
	/// App id passed to ConnectToMaster; starts as server_main and is replaced by
	/// SetConnectionInfo.
	/// </summary>
	string server_id= server_main;

	/// <summary>
	/// Time of the last poll; the large negative start makes the first Update poll at once.
	/// </summary>
	public float t_conn_last= -999;
	/// <summary>
	/// Seconds between polls. With t_conn_last at 10.0, a frame at 11.5 returns early (1.5 &lt;=
	/// 2), while a frame at 12.1 polls and sets t_conn_last to 12.1.
	/// </summary>
	float t_conn_check= 2;
	/// <summary>
	/// Status text set to disconnected, joining_room or connected_ok.
	/// </summary>
	public string conn_staus= string.Empty;

	void Awake () {
		// Only one manager survives scene loads; a second copy is destroyed immediately.
		if ( instance ){
			DestroyImmediate(gameObject);
		} else {
			DontDestroyOnLoad(gameObject);
			instance = this;
		}

		// Region host list indexed by server_port.
		pun_ip[0]= "app-us.exitgamescloud.com";
		pun_ip[1]= "app-eu.exitgamescloud.com";
		pun_ip[2]= "app-asia.exitgamescloud.com";
		pun_ip[3]= "app-jp.exitgamescloud.com";
		pun_ip[4]= "app-au.exitgamescloud.com";
	}

	public string GetServerMain(){return server_main;}
	public string GetServerAlternative(){return server_alternative;}
	public string GetServerAICloud(){return server_aicloud;}

	void Update () {
		// This check runs every frame, ahead of the throttle, so suspending or losing the
		// connection type takes effect at once.
		if ( NetConnector.instance.GetConnectionType()==NetConnector.ConnectionType.DISCONNECTED ||suspend){
			if ( PhotonNetwork.connected )
				PhotonNetwork.Disconnect();
			conn_staus= "disconnected";
			return;
		}
		if ( Time.time-t_conn_last <= t_conn_check) return;
		t_conn_last= Time.time;

		if ( !PhotonNetwork.connected ){			
			conn_staus= "disconnected";
			// Avoids restarting a connection attempt that is still in progress.
			if (PhotonNetwork.connectionState != ConnectionState.Connecting)
				Connect();
		} else {
			conn_staus= "connected_ok";
			// Runs on each poll while connected, so a wrong room is corrected within a few polls.
			ConnModeUpd();
		}
	}

	public void Disconnect(){
		if ( PhotonNetwork.connected ) PhotonNetwork.Disconnect();
	}

	/// <summary>
	/// Stores new connection settings and forces a disconnect. The next Update poll reconnects
	/// through Connect with the new index, app id and room.
	/// </summary>
	public void SetConnectionInfo(int _server_port, string _server_id, string _room_to_join, string p_name){
		server_id= _server_id;
		server_port= _server_port;
		room_to_join= _room_to_join;
		// Re-arms SwichToBackup for this new configuration.
		server_using_backup= false;

		//here we changing player name
		PhotonNetwork.playerName= p_name;
		PhotonNetwork.Disconnect();
	}
	/// <summary>
	/// Switches once per configuration. With reload_only false in Online mode, it moves to the next
	/// region and the BACKUP room; for example index 4 becomes 5, exceeds 4 and wraps to 0. With
	/// reload_only true, or in another game mode, it only forces a reconnect with the same
	/// settings.
	/// </summary>
	public void SwichToBackup(bool reload_only ){
		if ( server_using_backup==false ){
			server_using_backup= true;

			if ( reload_only==false){
				if ( SessionManager.GetGameMode()== SessionManager.GameMode.Online ){
					server_port++;
					if ( server_port >(pun_ip.Length-1) ) server_port= 0;
					room_to_join= "BACKUP";
				}
			}

			// The disconnect makes a later Update poll reconnect.
			PhotonNetwork.Disconnect();
		}
	}

	/// <summary>
	/// There are three cases. Outside any room, it joins or creates room_to_join as a hidden room
	/// with maxPlayers 0, unless the name is DONTCONNECT. Already in the target room, it only sets
	/// the status. In any other room, it leaves, and a later call after leaving takes the first
	/// case.
	/// </summary>
	public void ConnModeUpd(){
		if ( PhotonNetwork.room == null ){
			if ( room_to_join != "DONTCONNECT" ){
				RoomOptions room_options = new RoomOptions() { isVisible = false, maxPlayers = 0 };
				PhotonNetwork.JoinOrCreateRoom( room_to_join, room_options, TypedLobby.Default);
				conn_staus= "joining_room";
			}
			return;
		}
		if ( PhotonNetwork.room.name == room_to_join ){
			conn_staus= "connected_ok";
			return;
		}

		PhotonNetwork.LeaveRoom();
	}

	public void Connect(){
		// Connects only from the PeerCreated state; in any other detailed state the call does
		// nothing.
		if ( PhotonNetwork.connectionStateDetailed==PeerState.PeerCreated){
			// server_port picks the region host and server_id the app id; the last argument is the
			// game version string.
			PhotonNetwork.ConnectToMaster( pun_ip[server_port], port, server_id, "1");
		}
	}

	//PUN CALLBACKS
	public void OnJoinedRoom(){
		conn_staus= "connected_ok";
		// Joining the room named Lobby tells NetConnector the lobby is ready.
		if ( PhotonNetwork.room.name=="Lobby")	NetConnector.instance.LobbyConnected( NetConnector.NetType.Photon );
	}

	//Common for lobby, automach and game
	//Provide client system:
	// (1) a connection to server
	// (2) buffers for receiving info
	// (3) buffers for sending data

	public void OnPhotonPlayerConnected( PhotonPlayer p ){
		// Only players in the Lobby room are tracked, and a player with the local player's own
		// name is skipped.
		if ( p.name!=PhotonNetwork.player.name && PhotonNetwork.room.name=="Lobby")	{
			NetConnector.instance.LobbyAddSource( p.name, NetConnector.NetType.Photon );
		}

	}
	public void OnPhotonPlayerDisconnected( PhotonPlayer p ){
		if ( p.name!=PhotonNetwork.player.name && PhotonNetwork.room.name=="Lobby"){
			NetConnector.instance.LobbyRemoveSource( p.name, NetConnector.NetType.Photon );
		}

	}
	//############################################################################################
	//################ DO AND RX
	//############################################################################################
	public void DoRxRequest( string target_uniq, string state ){
		// Broadcast to all players; RxRequest2 drops the copy on the sending client.
		photonView.RPC("RxRequest2", PhotonTargets.All, target_uniq, PhotonNetwork.player.name, state );
	}
	[PunRPC]
	public void RxRequest2(string target_uniq, string sender_nameraw, string state, PhotonMessageInfo mi) {
		if ( mi.sender.isLocal ) return;
		NetConnector.instance.LobbyRequestIn(target_uniq, sender_nameraw, state, NetConnector.NetType.Photon);
	}


	/// <summary>
	/// Online games send the move addressed to the opponent's id. Otherwise the position goes out
	/// as MoveRequest2 with engine id and strength. Replies addressed to this player are handled by
	/// MoveAnswer.
	/// </summary>
	public void DoRxMove( bool onlineGame_mode, NetConnector.MoveTransmitt mTransmitt ){
		if ( onlineGame_mode ){
			photonView.RPC("RxMove2", PhotonTargets.All, mTransmitt.move_num, mTransmitt.move, mTransmitt.fen, SessionManager.GetPlayerUniq(), SessionManager.GetOtherUniq() );
		}else{
			photonView.RPC("MoveRequest2", PhotonTargets.All, mTransmitt.engine_id, mTransmitt.elo, mTransmitt.move_num, mTransmitt.fen, SessionManager.GetPlayerUniq(), mTransmitt.sq_piece_prew, mTransmitt.capture_type );
		}
	}

	[PunRPC]
	public void RxMove2(int _move_num, string _move, string _fen, string sender_uniq, string target_player_uniqId, PhotonMessageInfo mi) {
		if ( mi.sender.isLocal ) return;
		if ( mi!=null && mi.sender!=null ){
			// Only the player named as target passes the move on to NetConnector.
			if ( target_player_uniqId == SessionManager.GetPlayerUniq() ) NetConnector.instance.MoveRespondRecieved( _move_num, _move, _fen, sender_uniq, NetConnector.NetType.Photon);
		}
	}

	[PunRPC]
	public void MoveRequest(int _engineType, int _elo, int _moveNum, string _fen, string _playerID, PhotonMessageInfo mi ) {
	}

	[PunRPC]
	public void MoveRequest2(int _engineType, int _elo, int _moveNum, string _fen, string _playerID, int sq_piece_prew, string capture_type, PhotonMessageInfo mi ) {
	}

	[PunRPC]
	void MoveAnswer(int _moveNum, string target_uniq, string answer, PhotonMessageInfo mi) {
		// Answers are broadcast to everyone; only the addressed player keeps this one.
		if (target_uniq != SessionManager.GetPlayerUniq()) return;
		NetConnector.instance.MoveRespondAIRecieved( _moveNum, answer, NetConnector.NetType.Photon);
	}

	//comfirmation
	public void DoRxMoveConfirmation( int _move_num ){
		// The confirmation is addressed to the opponent's id, and only that client reports it in
		// RxMoveConfirmation.
		photonView.RPC("RxMoveConfirmation", PhotonTargets.All, _move_num, SessionManager.GetOtherUniq() );
	}

	[PunRPC]
	public void RxMoveConfirmation(int _move_num, string target_player_uniqId, PhotonMessageInfo mi) {
		if ( SessionManager.GetPlayerUniq() == target_player_uniqId ) NetConnector.instance.SendMoveRespondConfirmed( _move_num, NetConnector.NetType.Photon );
	}

	//Chat
	public void DoRxMessage( string message ){
		// A private message to the opponent; other clients in the room receive it and ignore it.
		photonView.RPC("RxMessage", PhotonTargets.All, message, SessionManager.GetOtherUniq() );
	}
	[PunRPC]
	public void RxMessage(string message, string target_player_uniqId, PhotonMessageInfo mi) {
		if ( SessionManager.GetPlayerUniq() == target_player_uniqId ) NetConnector.instance.RxMessage( message );
	}

	//leave game button
	public void DoNetConnOff( string target_player_uniqId ){
		// Only the client whose id matches the target disconnects itself in Netconnoff.
		photonView.RPC("Netconnoff", PhotonTargets.All, target_player_uniqId );
	}
	[PunRPC]
	public void Netconnoff( string target_player_uniqId, PhotonMessageInfo mi ){
		if ( SessionManager.GetPlayerUniq() == target_player_uniqId ) Disconnect();
	}

	public void DoRxPlayerTime( float time_value ){
		// Sends the remaining time plus the per-move limit from the local time manager; it is
		// received in RxPlayerTime3.
		photonView.RPC("RxPlayerTime3", PhotonTargets.All, time_value, NetConnector.instance.chessManager.playerTimeManager.GetPlayerMoveTime(), SessionManager.GetPlayerUniq(), SessionManager.GetOtherUniq() );
	}
	[PunRPC]
	public void RxPlayerTime2(float time_value, string sender_uniq, string target_player_uniqId, PhotonMessageInfo mi) {
		// This form carries no move limit and passes -1 in its place.
		if ( SessionManager.GetPlayerUniq() == target_player_uniqId ) NetConnector.instance.TimeRespondRecieve( NetConnector.NetType.Photon, time_value, -1 );
	}
	[PunRPC]
	public void RxPlayerTime3(float time_value, float movemax_value, string sender_uniq, string target_player_uniqId, PhotonMessageInfo mi) {
		if ( SessionManager.GetPlayerUniq() == target_player_uniqId ) NetConnector.instance.TimeRespondRecieve( NetConnector.NetType.Photon, time_value, movemax_value );
	}

	public void DoChatMessage( string message, bool global_chat ){
		// Banned players get only a local notice, unless the developer flag is set.
		if (SessionManager.GetChatBanState() == false || SessionManager.GetDeveloperState() == true)
		{
			if (global_chat)
			{
				// A value of 1 routes global chat to ChatMessagesToServer, whose body is empty on
				// clients. Any other value broadcasts ChatMessage, which every client shows.
				if (SessionManager.chat_useServerside == 1)
					photonView.RPC("ChatMessagesToServer", PhotonTargets.All, message);
				else
					photonView.RPC("ChatMessage", PhotonTargets.All, message);
			}
			else
			{
				photonView.RPC("ChatMessageGame", PhotonTargets.All, SessionManager.GetPlayerUniq(), SessionManager.GetOtherUniq(), message);
			}
		}
		else
		{
			NetConnector.instance.ChatShowMessageBanned();
		}
	}

	[PunRPC]
	private void ChatMessageGame(string sender_uniq, string target_uniq, string message, PhotonMessageInfo mi)
	{
		// Game chat is shown to both players, so the sender sees its own message through the
		// broadcast.
		if (SessionManager.GetPlayerUniq() == target_uniq || SessionManager.GetPlayerUniq() == sender_uniq)
			NetConnector.instance.ChatMessageRecieve(message, false, false);
	}
	[PunRPC]
	private void ChatMessage( string message, PhotonMessageInfo mi)
	{
		NetConnector.instance.ChatMessageRecieve(message, true, false);
	}

	[PunRPC]
	private void ChatMessagesToServer(string message, PhotonMessageInfo mi)	{}

	[PunRPC]
	private void ChatMessageFromServer(string message) {
			NetConnector.instance.ChatMessageRecieve(message,true,true);
	}

	[PunRPC]
	private void AutomachPcount( string target_uniq, int pCount, PhotonMessageInfo mi) {
		if ( SessionManager.GetPlayerUniq() == target_uniq )
			NetConnector.instance.AutomachUpdatePcount( pCount );
	}

	public void DoAutomachFeedback( string feedback ){
		// Addressed to the target SERVER; AutomachFeedback ignores it on any client whose own id
		// differs from that target.
		photonView.RPC("AutomachFeedback", PhotonTargets.All, SessionManager.GetPlayerUniq(), "SERVER", feedback );
	}
	[PunRPC]
	private void AutomachFeedback( string sender_uniq, string target_uniq, string feedback, PhotonMessageInfo mi) {
		if ( SessionManager.GetPlayerUniq() != target_uniq ) return;
		NetConnector.instance.AutomachFeedback( sender_uniq, feedback );
	}

	[PunRPC]
	private void AutomachStartGame( string target_uniq, string opponent_raw, int tMovemax, int tTotal, int tIncr, int tnet_id, int ph_id, int side, bool ph_alternative, PhotonMessageInfo mi) {
		if ( SessionManager.GetPlayerUniq() != target_uniq ) return;
		NetConnector.instance.AutomachStartGame( opponent_raw, tMovemax, tTotal, tIncr, tnet_id, ph_id, side, ph_alternative);
	}

	public void DoAutomachRegister(string sender_raw, int tMovemax_min, int tMovemax_max, int tTotal_min, int tTotal_max, int tEloMin, int tEloMax, int tLan, int side, bool premium ){
		photonView.RPC("AutomachRegister", PhotonTargets.All, sender_raw, tMovemax_min, tMovemax_max, tTotal_min, tTotal_max, tEloMin, tEloMax, tLan, side, premium );
	}
	[PunRPC]
	private void AutomachRegister(string sender_raw, int tMovemax_min, int tMovemax_max, int tTotal_min, int tTotal_max, int tEloMin, int tEloMax, int tLan, int side, bool premium, PhotonMessageInfo mi)
	{
	}

	/// <summary>
	/// Returns null unless the current room is Lobby. The list includes the local player, unlike
	/// the lobby callbacks above.
	/// </summary>
	public string[] LobbyPlayersGet(){
		string[] output= null;
		if ( PhotonNetwork.room.name=="Lobby"){
			output= new string[PhotonNetwork.playerList.Length];
			for (int i=0; i<PhotonNetwork.playerList.Length; i++){
				output[i]= PhotonNetwork.playerList[i].name;
			}
		}
		return output;
	}

	public void DoRegisterRequest(){
		// At most one of location code and IP is filled in the request; a known location code
		// blanks the IP.
		string IP= SessionManager.GetIP();
		if ( SessionManager.GetLocationCode() != string.Empty ) IP= string.Empty;

		// Argument order must match the RegisterRequest8 signature below, which adds the raw
		// player name after the player id.
		photonView.RPC("RegisterRequest8", PhotonTargets.All,
			UnityEngine.SystemInfo.deviceUniqueIdentifier,
			SessionManager.log_ads1_adm_cached, SessionManager.log_ads1_cb_cached, SessionManager.log_ads1_uni_cached,
			SessionManager.log_ads1_adm_showed, SessionManager.log_ads1_cb_showed, SessionManager.log_ads1_uni_showed,
			SessionManager.log_ads1_adm_failed, SessionManager.log_ads1_cb_failed, SessionManager.log_ads1_uni_failed,
			SessionManager.log_ads2_adm_cached, SessionManager.log_ads2_cb_cached, SessionManager.log_ads2_uni_cached,
			SessionManager.log_ads2_adm_showed, SessionManager.log_ads2_cb_showed, SessionManager.log_ads2_uni_showed,
			SessionManager.log_ads2_adm_failed, SessionManager.log_ads2_cb_failed, SessionManager.log_ads2_uni_failed,
			SessionManager.GetLocationCode(), IP, SessionManager.game_total_starts, SessionManager.GetPuser(), SessionManager.lang, SessionManager.GetPlayerUniq(),
			NetConnector.instance.RawPlayerName()
		);
		Debug.Log("RegisterRequest8");
	}

	[PunRPC]
	private void RegisterRequest7(string device_id,
		int log_ads1_adm_cached, int log_ads1_cb_cached, int log_ads1_uni_cached,
		int log_ads1_adm_showed, int log_ads1_cb_showed, int log_ads1_uni_showed,
		int log_ads1_adm_failed, int log_ads1_cb_failed, int log_ads1_uni_failed,
		int log_ads2_adm_cached, int log_ads2_cb_cached, int log_ads2_uni_cached,
		int log_ads2_adm_showed, int log_ads2_cb_showed, int log_ads2_uni_showed,
		int log_ads2_adm_failed, int log_ads2_cb_failed, int log_ads2_uni_failed,
		string loc_code, string ip, int gamestarts, int premium_version, string lang, string player_uniq,
		PhotonMessageInfo mi) {}

	[PunRPC]
	private void RegisterRequest8(string device_id,
		int log_ads1_adm_cached, int log_ads1_cb_cached, int log_ads1_uni_cached,
		int log_ads1_adm_showed, int log_ads1_cb_showed, int log_ads1_uni_showed,
		int log_ads1_adm_failed, int log_ads1_cb_failed, int log_ads1_uni_failed,
		int log_ads2_adm_cached, int log_ads2_cb_cached, int log_ads2_uni_cached,
		int log_ads2_adm_showed, int log_ads2_cb_showed, int log_ads2_uni_showed,
		int log_ads2_adm_failed, int log_ads2_cb_failed, int log_ads2_uni_failed,
		string loc_code, string ip, int gamestarts, int premium_version, string lang, string player_uniq, string playerRaw,
		PhotonMessageInfo mi) {}

	[PunRPC]
	private void RegisterAnswer7(
		int penalty_points, 
		bool ads_fs2_beforeGO_enabled, bool automach_available, float automach_tWait, bool notificationRate_skipAds, bool gameversion_production, bool report_short_mode,
		string location_country, string location_city, int location_lang_id, float location_lat, float location_lon,
		bool ads_fs1_cache_cb, bool ads_fs1_cache_admob,bool ads_fs1_cache_unityAds,
		bool ads_fs2_cache_cb, bool ads_fs2_cache_admob, bool ads_fs2_cache_unityAds, 
		float disconnection_timeout_tn, float disconnection_timeout_self, float disconnection_timeout_opponent, float backup_timeout, float time_startup_delay, float rate_notification_period, int chat_useServerside,
		float lobby_list_timeout, 
		int appVersion_latest, string appVersion_latest_formated, int disconnection_timeout, int powersave_framerate, 
		int ads_fs1_enabled, int ads_fs1_type, int ads_fs1_interval,
		int ads_fs2_enabled, int ads_fs2_type, int ads_fs2_interval,
		int ads_banner_enabled,
		 int engine_shredder_ok, int engine_valil_ok, int engine_default_overrideLevel,
		string target_player_uniqId, PhotonMessageInfo mi) {
			// Only the registering player applies these settings.
			if ( SessionManager.GetPlayerUniq() != target_player_uniqId ) return;
			// Forwards every setting in the order received, with true as the first argument.
			SessionManager.OnServerRegistered(
				true, penalty_points, 
				ads_fs2_beforeGO_enabled, automach_available,  automach_tWait, notificationRate_skipAds, gameversion_production, report_short_mode,
				location_country, location_city, location_lang_id, location_lat, location_lon,
				ads_fs1_cache_cb, ads_fs1_cache_admob,ads_fs1_cache_unityAds,
				ads_fs2_cache_cb, ads_fs2_cache_admob, ads_fs2_cache_unityAds,
				disconnection_timeout_tn, disconnection_timeout_self, disconnection_timeout_opponent, backup_timeout, time_startup_delay, rate_notification_period, chat_useServerside,
				lobby_list_timeout, 
				appVersion_latest, appVersion_latest_formated, disconnection_timeout, powersave_framerate,
				ads_fs1_enabled, ads_fs1_type, ads_fs1_interval,
				ads_fs2_enabled, ads_fs2_type, ads_fs2_interval,
				ads_banner_enabled,
				engine_shredder_ok, engine_valil_ok, engine_default_overrideLevel);
		}

}
