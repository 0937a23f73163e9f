/*
 * Carries the game's TNet remote calls. Each public Do method sends a named RFC through tno.Send,
 * and the matching [RFC] method on receiving clients forwards the data to NetConnector or
 * SessionManager. Most messages go to every client, the sender included, and carry a target unique
 * id. Receivers compare that id with SessionManager.GetPlayerUniq() and ignore the call unless it
 * matches, so only the intended player acts. The RFC name string and the argument order and types
 * in each Send must match the receiving method's signature exactly. One instance survives scene
 * loads and is reached through the static instance field.
 */
using UnityEngine;
using TNet;

public class RFC_Manager : TNBehaviour {
	/// <summary>
	/// Set by the first Awake. Later copies destroy themselves, so it keeps pointing to that first
	/// object.
	/// </summary>
	public static RFC_Manager instance;
	
	void Awake() {
		if(instance) {
			// A second manager, e.g. from loading a scene that contains one, is removed at once so
			// only the first stays in use.
			DestroyImmediate(gameObject);
		} else {
			DontDestroyOnLoad(gameObject);
			instance = this;
		}
	}//
	
	// common network calls
	public void DoRxRequest(string target_uniq, string state) {
		// Sent to all, the sender included. The target id travels in the payload, and the receiver
		// passes it on unfiltered, leaving the match to LobbyRequestIn.
		tno.Send("RxRequest2", Target.All, new object[] { target_uniq, TNManager.playerName, state });
	}//
	
	[RFC] void RxRequest2(string target_uniq, string sender_nameraw, string state) {
		// The Tnet tag tells NetConnector which network delivered the request.
		NetConnector.instance.LobbyRequestIn(target_uniq, sender_nameraw, state, NetConnector.NetType.Tnet);
	}//
	
	// Rx movement rfc call
	public void DoRxMove(bool onlineGame_mode, NetConnector.MoveTransmitt mTransmitt) {
		// Online games send the move to the opponent as RxMove2. Otherwise a MoveRequest2 carrying
		// engine id, Elo, move number and position goes to the others, and a MoveAnswer addressed
		// to this player is handed on as the engine reply.
		if(onlineGame_mode) {
			// Others excludes the sender, and the last argument names the opponent, so RxMove2 on
			// any other client drops the move.
			tno.Send("RxMove2", Target.Others, new object[]{mTransmitt.move_num, mTransmitt.move, mTransmitt.fen, SessionManager.GetPlayerUniq(), SessionManager.GetOtherUniq()});
		} else {
				tno.Send("MoveRequest2", Target.Others, new object[]{ mTransmitt.engine_id, mTransmitt.elo, mTransmitt.move_num, mTransmitt.fen, SessionManager.GetPlayerUniq(), mTransmitt.sq_piece_prew, mTransmitt.capture_type } );
		}
	}//
	
	[RFC] public void RxMove2(int _move_num, string _move, string _fen, string sender_uniq, string target_player_uniqId) {
		// Only the player whose id matches the target acts.
		if(SessionManager.GetPlayerUniq() == target_player_uniqId) {
			NetConnector.instance.MoveRespondRecieved(_move_num, _move, _fen, sender_uniq, NetConnector.NetType.Tnet);
		}
	}//
	
	[RFC] private void MoveRequest(int _engineType, int _elo, int _moveNum, string _fen, string _playerID) { }//
	
	[RFC] private void MoveRequest2(int _engineType, int _elo, int _moveNum, string _fen, string _playerID, int sq_piece_prew, string capture_type) { }//
	
	[RFC] private void MoveAnswer(int _moveNum, string target_uniq, string answer) {
		// Answers addressed to other players fall into the empty branch and are ignored.
		if(target_uniq != SessionManager.GetPlayerUniq()) {
			// skip
		} else {
			NetConnector.instance.MoveRespondAIRecieved(_moveNum, answer, NetConnector.NetType.Tnet);
		}
	}//
	
	// Rx move confirmation rfc call (network only)
	public void DoRxMoveConfirmation(int _move_num) {
		// The target is the opponent's id, so only the opponent's client confirms, even though
		// every client receives it.
		tno.Send("RxMoveConfirmation", Target.All, new object[]{_move_num, SessionManager.GetOtherUniq()});
	}//
	
	[RFC] public void RxMoveConfirmation(int _move_num, string target_player_uniqId) {
		if(SessionManager.GetPlayerUniq() == target_player_uniqId) {
			NetConnector.instance.SendMoveRespondConfirmed(_move_num, NetConnector.NetType.Tnet);
		}
	}//
	
	// Rx Message rfc call
	public void DoRxMessage(string message) {
		// Delivered to everyone but shown only by the opponent, whose id is the target.
		tno.Send("RxMessage", Target.All, new object[]{message, SessionManager.GetOtherUniq()});
	}//
	
	[RFC] public void RxMessage(string message, string target_player_uniqId) {
		if(SessionManager.GetPlayerUniq() == target_player_uniqId) {
			NetConnector.instance.RxMessage(message);
		}
	}//
	
	// Rx Player Time
	public void DoRxPlayerTime(float time_value) {
		// Sends the given time together with this side's current move time from
		// PlayerTimeManager.GetPlayerMoveTime, as RxPlayerTime3.
		tno.Send("RxPlayerTime3", Target.All, new object[] {time_value, NetConnector.instance.chessManager.playerTimeManager.GetPlayerMoveTime(), SessionManager.GetPlayerUniq(), SessionManager.GetOtherUniq()});
	}//
	
	[RFC] public void RxPlayerTime2(float time_value, string sender_uniq, string target_player_uniqId) {
		if(SessionManager.GetPlayerUniq() == target_player_uniqId) {
			// This variant carries no move-max value, so -1 is passed in its place.
			NetConnector.instance.TimeRespondRecieve(NetConnector.NetType.Tnet, time_value, -1f);
		}
	}//
	
	[RFC] public void RxPlayerTime3(float time_value, float movemax_value, string sender_uniq, string target_player_uniqId) {
		if(SessionManager.GetPlayerUniq() == target_player_uniqId) {
			NetConnector.instance.TimeRespondRecieve(NetConnector.NetType.Tnet, time_value, movemax_value);
		}
	}//
	
	// chat messages
	public void DoChatMessage(string message, bool global_chat) {
		// A chat-banned player can only send when developer state is set; otherwise a local banned
		// notice is shown instead.
		if(!SessionManager.GetChatBanState() || SessionManager.GetDeveloperState()) {
			// Global chat
			if(global_chat) {
				// With chat_useServerside equal to 1, global chat goes as ChatMessagesToServer,
				// whose handler in this class does nothing. Otherwise ChatMessage reaches every
				// client, the sender too.
				if(SessionManager.chat_useServerside == 1) { 
					tno.Send("ChatMessagesToServer", Target.All, new object[]{message});
				} else {
					tno.Send("ChatMessage", Target.All, new object[]{message});
				}
			} else { // Game chat
				// Game chat goes to all but is shown only by the sender and the opponent; see
				// ChatMessageGame.
				tno.Send("ChatMessageGame", Target.All, new object[]{SessionManager.GetPlayerUniq(), SessionManager.GetOtherUniq(), message});
			}
		} else {
			NetConnector.instance.ChatShowMessageBanned();
		}
	}//
	
	[RFC] private void ChatMessage(string message) {
		// ChatMessageRecieve gets (true, false) here, (false, false) for game chat and (true,
		// true) from ChatMessageFromServer.
		NetConnector.instance.ChatMessageRecieve(message, true, false);
	}//
	
	[RFC] private void ChatMessagesToServer(string message) { }//
	
	[RFC] private void ChatMessageGame(string sender_uniq, string target_uniq, string message) {
		// Matching the sender as well makes the sender's own message appear in their chat.
		if(SessionManager.GetPlayerUniq() == target_uniq || SessionManager.GetPlayerUniq() == sender_uniq) {
			NetConnector.instance.ChatMessageRecieve(message, false, false);
		}
	}//
	
	[RFC] private void ChatMessageFromServer(string message) {
		NetConnector.instance.ChatMessageRecieve(message, true, true);
	}//
	
	// chat ban
	public void DoChatBan(string target) {
		// The ban period is fixed at 999999. ChatBan applies it through SessionManager.ChatBan
		// only on the target client.
		tno.Send("ChatBan", Target.All, new object[]{999999f, target});
	}//
	
	[RFC] private void ChatBan(float _chat_ban_period, string _playerTarget) {
		// Logged on every client before the target check.
		Debug.Log(_playerTarget + " " + _chat_ban_period);
		if(SessionManager.GetPlayerUniq() != _playerTarget) {
			return;
		} else {
			SessionManager.ChatBan(_chat_ban_period);
		}
	}//
	
	// current position request
	[RFC] private void RequestFenCurrent(string target_uniq, bool broadcast) {
		// Answers when addressed or when broadcast is set. The current fen is sent as
		// AnswerFenCurrent only if NetConnector has a board manager, and the log line runs either
		// way.
		if(SessionManager.GetPlayerUniq() == target_uniq || broadcast) {
			if(NetConnector.instance.chessManager) {
				tno.Send("AnswerFenCurrent", Target.All, new object[] {SessionManager.GetPlayerUniq(), SessionManager.GetOtherUniq(), NetConnector.instance.chessManager.fen});
			}
			Debug.Log("RequestFenCurrent");
		}
	}//
	
	[RFC] private void AutomachPcount(string target_uniq, int pCount) {
		if(SessionManager.GetPlayerUniq() == target_uniq) {
			NetConnector.instance.AutomachUpdatePcount(pCount);
		}
	}//
	
	// automach methods
	public void DoAutomachFeedback(string feedback) {
		// The target id is the literal "SERVER", so AutomachFeedback on a client acts only if its
		// own id equals that string.
		tno.Send("AutomachFeedback", Target.All, new object[] {SessionManager.GetPlayerUniq(), "SERVER", feedback});
	}//
	
	[RFC] private void AutomachFeedback(string sender_uniq, string target_uniq, string feedback) {
		if(SessionManager.GetPlayerUniq() == target_uniq) {
			NetConnector.instance.AutomachFeedback(sender_uniq, feedback);
		}
	}//
	
	/// <summary>
	/// Match settings are handed to NetConnector.AutomachStartGame in the same order they arrive.
	/// </summary>
	[RFC] private void AutomachStartGame(string target_uniq, string opponent_raw, int tMovemax, int tTotal, int tIncr, int tnet_id, int ph_id, int side, bool ph_alternative) {
		if(SessionManager.GetPlayerUniq() == target_uniq) {
			NetConnector.instance.AutomachStartGame(opponent_raw, tMovemax, tTotal, tIncr, tnet_id, ph_id, side, ph_alternative);
		}
	}//
	
	public void DoAutomachRegister(string sender_raw, int tMovemax_min, int tMovemax_max, int tTotal_min, int tTotal_max, int tEloMin, int tEloMax, int tLan, int side, bool premium) {
		// Argument order must match AutomachRegister's parameter list; that handler is empty in
		// this class.
		tno.Send("AutomachRegister", Target.All, new object[]{sender_raw, tMovemax_min, tMovemax_max, tTotal_min, tTotal_max, tEloMin, tEloMax, tLan, side, premium});
	}//
	
	[RFC] private void AutomachRegister(string sender_raw, int tMovemax_min, int tMovemax_max, int tTotal_min, int tTotal_max, int tEloMin, int tEloMax, int tLan, int side, bool premium) { }
	
	// Server level rfc calls
	// Client calls this
	public void DoRegisterRequest() {
		// The IP is sent only when no location code is known. With a location code, an empty
		// string goes instead.
		string tip = SessionManager.GetIP();
		if(SessionManager.GetLocationCode() != string.Empty) {
			tip = string.Empty;
		}
		
		// The 26 values must stay in RegisterRequest8's parameter order: device id, 18 ad
		// counters, location code, IP, start count, premium value, language, player id and raw
		// name.
		tno.Send("RegisterRequest8", Target.All, new object[]{SystemInfo.deviceUniqueIdentifier,
																			SessionManager.log_ads1_adm_cached,
																			SessionManager.log_ads1_cb_cached,
																			SessionManager.log_ads1_uni_cached,
																			SessionManager.log_ads1_adm_showed,
																			SessionManager.log_ads1_cb_showed,
																			SessionManager.log_ads1_uni_showed,
																			SessionManager.log_ads1_adm_failed,		
																			SessionManager.log_ads1_cb_failed,
																			SessionManager.log_ads1_uni_failed,																
																			SessionManager.log_ads2_adm_cached,
																			SessionManager.log_ads2_cb_cached,
																			SessionManager.log_ads2_uni_cached,
																			SessionManager.log_ads2_adm_showed,
																			SessionManager.log_ads2_cb_showed,
																			SessionManager.log_ads2_uni_showed,
																			SessionManager.log_ads2_adm_failed,
																			SessionManager.log_ads2_cb_failed,
																			SessionManager.log_ads2_uni_failed,
																			SessionManager.GetLocationCode(), tip, SessionManager.game_total_starts,
																			SessionManager.GetPuser(), SessionManager.lang, SessionManager.GetPlayerUniq(), NetConnector.instance.RawPlayerName()
																			});
		Debug.Log("RegisterRequest8");
	}//
	
	[RFC] private void RegisterRequest8(string device_id, int log_ads1_adm_cached, int log_ads1_cb_cached, int log_ads1_uni_cached, int log_ads1_adm_showed, int log_ads1_cb_showed, int log_ads1_uni_showed, int log_ads1_adm_failed, int log_ads1_cb_failed, int log_ads1_uni_failed, int log_ads2_adm_cached, int log_ads2_cb_cached, int log_ads2_uni_cached, int log_ads2_adm_showed, int log_ads2_cb_showed, int log_ads2_uni_showed, int log_ads2_adm_failed, int log_ads2_cb_failed, int log_ads2_uni_failed, string loc_code, string ip, int gamestarts, int premium_version, string lang, string player_uniq, string playerRaw) { }//
	
	// Client level rfc calls
	[RFC] private void RegisterAnswer7(
		int penalty_points,
		bool ads_fs2_beforeGO_enabled,
		bool automach_available, 			
		float automach_tWait, 
		bool notificationRate_skipAds, 		
		bool gameversion_production, 		
		bool report_short_mode, 
		string location_country, 
		string location_city, 
		int location_lang_id, 
		float location_lat, 
		float location_lon,
		bool ads_fs1_cache_cb, 
		bool ads_fs1_cache_admob, 
		bool ads_fs1_cache_unityAds,		
		bool ads_fs2_cache_cb, 
		bool ads_fs2_cache_admob, 
		bool ads_fs2_cache_unityAds,
		float disconnection_timeout_tn,
		float disconnection_timeout_self,
		float disconnection_timeout_opponent,
		float backup_timeout,
		float time_startup_delay,
		float rate_notification_period,
		int chat_useServerside,
		float lobby_list_timeout,
		int appVersion_latest,
		string appVersion_latest_formated,
		int disconnection_timeout,
		int powersave_framerate,
		int ads_fs1_enabled, 
		int ads_fs1_type, 
		int ads_fs1_interval, 
		int ads_fs2_enabled, 
		int ads_fs2_type, 
		int ads_fs2_interval, 
		int ads_banner_enabled, 
		int engine_shredder_ok, 
		int engine_valil_ok,
		int engine_default_overrideLevel,
		string target_player_uniqId) { 
		
		// The answer reaches all clients, and only the one whose id equals the last parameter
		// applies it.
		if(SessionManager.GetPlayerUniq() != target_player_uniqId) {
			return;
		}
		// false is passed first, then every other field in declaration order. Adding or reordering
		// a parameter needs the same change in OnServerRegistered's parameter list.
		SessionManager.OnServerRegistered(false, penalty_points, ads_fs2_beforeGO_enabled, 
											automach_available, automach_tWait, notificationRate_skipAds, gameversion_production, report_short_mode, location_country, location_city, location_lang_id, location_lat, location_lon, 
											ads_fs1_cache_cb, ads_fs1_cache_admob, ads_fs1_cache_unityAds, ads_fs2_cache_cb, ads_fs2_cache_admob, ads_fs2_cache_unityAds, 
											disconnection_timeout_tn, disconnection_timeout_self, disconnection_timeout_opponent, backup_timeout, time_startup_delay, rate_notification_period, chat_useServerside, lobby_list_timeout, appVersion_latest, appVersion_latest_formated, 
											disconnection_timeout, powersave_framerate, ads_fs1_enabled, ads_fs1_type, ads_fs1_interval, ads_fs2_enabled, ads_fs2_type, ads_fs2_interval, ads_banner_enabled,
											engine_shredder_ok, engine_valil_ok, engine_default_overrideLevel);
	}//
}//
