/*
 * Routes all of the game's network traffic through two parallel transports: a TNet path
 * (NetworkManager and RFC_Manager) and a Photon path (PhotonNetworkManager). Outgoing requests
 * such as registration, moves, clock updates, chat, lobby requests and automatch messages are sent
 * over both. Replies from either transport land in the public callbacks here. Update acts as the
 * scheduler: it retries registration and automatch registration, keeps an online game alive,
 * resends a queued move until it is confirmed, and checks lobby presence. Shared static timestamps
 * record the last send and receive per transport, and every timeout takes the fresher of the two,
 * so one live transport keeps a game going. SetNetConnection picks the channel and room for each
 * connection kind, and RawPlayerName and NameToPlayerData pack and unpack the fixed-width player
 * string exchanged between clients.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class NetConnector : MonoBehaviour
{
    /// <summary>
    /// Singleton reference assigned in Awake; the rest of the game and the transports reach this
    /// object through it.
    /// </summary>
    public static NetConnector instance = null;

    public bool suspend = false;

    /// <summary>
    /// Lobby menu set by InitLobbyOpen; every lobby callback is dropped while it is null or not
    /// ready.
    /// </summary>
    private MenuOnline mOnline = null;
    /// <summary>
    /// Source of the search filters (move time, total time, Elo range, language) that
    /// DoAutomachRegister sends; it must be set before a search starts registering.
    /// </summary>
    private MenuAutomatch mAutomach1 = null;
    /// <summary>
    /// Second automatch menu; it receives the live player count and the final match in
    /// AutomachStartGame.
    /// </summary>
    private MenuAutomatch2 mAutomach2 = null;
    /// <summary>
    /// Set by InitGameStart; while it is non-null, Update runs the per-mode upkeep for
    /// single-player AI or online play.
    /// </summary>
    public CheckersManager chessManager = null;



    //
    // TIMERS
    //

    public static long t_respond_recieved_tnet = 0;
    /// <summary>
    /// Last-receive and last-send times per transport, in SessionManager.GetAbsoluteTime units.
    /// PrepareTimers and the first response reset them, TimeRespondRecieve advances the receive
    /// pair, and TimeRespondSend advances a send time only while that transport is alive.
    /// </summary>
    public static long t_respond_recieved_photon = 0;
    public static long t_respond_send_photon = 0;
    public static long t_respond_send_tnet = 0;

    private long t_respond_network_tnet_last = 0;
    /// <summary>
    /// Together with has_network_reconn, these limit ReconnNetwork to one forced reconnect until a
    /// clock update arrives again, spaced by at least the backup timeout.
    /// </summary>
    private long t_network_reconn_last = 0;
    private bool has_network_reconn = false;

    /// <summary>
    /// Stamped by SwichToBackup; CanSwichToBackup requires more than 15 units since then, so backup
    /// switches cannot repeat every frame.
    /// </summary>
    public static long t_reconnect_last = 0;
    /// <summary>
    /// Throttles TimeRespondSend to one call per ivl_send_time_respond.
    /// </summary>
    private long t_send_time_respond_last = 0;
    /// <summary>
    /// Time of the last resend of the pending move. QueSendMove zeroes it so the first send happens
    /// on the next Update.
    /// </summary>
    private long t_send_move_respond_last = 0;
    /// <summary>
    /// Time the pending move was queued. Move timeouts count from here, not from the latest resend.
    /// </summary>
    private long t_send_move_respond_init = 0;
    /// <summary>
    /// Throttles registration requests to one per second of absolute time.
    /// </summary>
    private long t_register_request_last = 0;

    /// <summary>
    /// Accumulates Time.deltaTime; Update logs an "echo" screen each time it passes 60 and then
    /// restarts it at zero.
    /// </summary>
    private float echo_sent_timer = 0;

    //
    // INTERVALS
    //

    private float ivl_send_time_respond         = 0.5f;
    private float ivl_send_move_respond         = 5f;

    //
    // MAX
    //

    private float send_move_respond_max = 10f;

    private float reset_wait = 0;
    /// <summary>
    /// True from PrepareTimers until the first move or clock response. While it is set,
    /// GetDelayDelta adds the startup delay to every timeout check.
    /// </summary>
    private bool delay_startup = false;

    /// <summary>
    /// False from QueSendMove until the matching confirmation arrives; IsMoveConfirmed reports it
    /// during online play.
    /// </summary>
    private bool mTransmittConfirmedMove = true;

    /// <summary>
    /// Move waiting for an answer or confirmation. While it is non-null, NeedSendMoveRespond keeps
    /// resending it; it is cleared only when a reply carries the same move number.
    /// </summary>
    private MoveTransmitt mTransmitt = null;

    public bool reconnect_in_progress = false;

    //
    //
    // LOGS
    //

    public string[] output = null;
    private int output_id = 0;

    //
    //
    // DEVELOP
    //

    public bool DEVELOPER_MODE = true;

    /// <summary>
    /// Developer switches: with DEVELOPER_MODE on, LobbyConnected and LobbyAddSource discard events
    /// from a transport whose terminate flag is set.
    /// </summary>
    public bool dev_lobby_tn_terminate = false;
    public bool dev_lobby_ph_terminate = false;
    public bool dev_lobby_versionCurrentOnly = false;


    /// <summary>
    /// Connection kinds that SetNetConnection maps to a TNet channel and a Photon room; the
    /// explicit numbers fix the integer value of each.
    /// </summary>
    public enum ConnectionType
    {
        DISCONNECTED = 0,
        REGISTER     = 1,
        Lobby        = 2,
        AICLOUD      = 3,
        Online       = 4,
        Automach     = 5
    }

    /// <summary>
    /// Tags which transport a callback came from or which one a check applies to.
    /// </summary>
    public enum NetType
    {
        Tnet   = 0,
        Photon = 1
    }

    /// <summary>
    /// Current connection kind; only SetNetConnection assigns it.
    /// </summary>
    private ConnectionType connection_current = ConnectionType.DISCONNECTED;

    /// <summary>
    /// Recomputed every online-game frame: timers_debug is the shorter time since either transport
    /// last received, and timers_debug_out is the longer time since either last sent.
    /// </summary>
    public float timers_debug = 0;
    public float timers_debug_out = 0;

    private string send_request_fen = string.Empty;
    private string send_request_playerID = string.Empty;

    /// <summary>
    /// Last chat text accepted; ChatMessageRecieve drops an identical next message, such as the
    /// same text arriving over the second transport.
    /// </summary>
    private string chat_last_message = string.Empty;

    /// <summary>
    /// Automatch search state. automach_process is true while searching, automach_registered is
    /// true after the server answers "registered", and tAutomachRegiserLast spaces the register
    /// retries.
    /// </summary>
    private int automach_state = 0;
    private bool automach_registered = false;
    private bool automach_process = false;
    private long tAutomachRegiserLast = 0;

    /// <summary>
    /// Opponent or lobby entry decoded by NameToPlayerData from the fixed-width string built by
    /// RawPlayerName.
    /// </summary>
    public class PlayerData
    {
        public string lang;
        public string name;
        public string id_uniq;

        public int elo;
        public int wins;
        public int draws;
        public int looses;
        public int forcequits;
        public int gameversion;

        /// <summary>
        /// Stored as the encoded side digit minus one, matching the +1 applied by RawPlayerName.
        /// </summary>
        public int side;

        public int time_limit;         // FROM 1 TO x

        public int time_movemax;       // FROM 10 TO x

        public int checkersRules;       // FROM 1 TO x

        public int photon_multiplayer_id;        // FROM 1 TO x
        public int self_tnet_port_id;        // FROM 1 TO x

        public bool source_tnet;
        public bool source_photon;   

        public string loc_city;
        public string flagCode;
        public float loc_lat;
        public float lov_lon;

        /// <summary>
        /// NameToPlayerData stores the encoded digit minus one, and -1 when the digit does not
        /// parse.
        /// </summary>
        public int gender; // FROM 1 TO 3
    }

    /// <summary>
    /// Pending outgoing move, sent over both transports by SendMoveRespond and kept until a reply
    /// with the same move_num clears it.
    /// </summary>
    public class MoveTransmitt
    {
        public int engine_id = 0;
        public int elo = 0;
        public string move = null;
        public int move_num = 0;
        public string fen = null;
        public string fen_threefold = null;

        public int sq_piece_prew;
        public string capture_type;
    }

    /// <summary>
    /// When the app pauses, both transports are told to disconnect. Each manager is null-checked
    /// because it may not exist. Nothing here reconnects on resume.
    /// </summary>
    public void OnApplicationPause(bool paused)
    {
        if(paused)
        {
            if(PhotonNetworkManager.instance != null)
            {
                PhotonNetworkManager.instance.Disconnect();
            }

            if(NetworkManager.instance != null)
            {
                NetworkManager.instance.Disconnect();
            }
        }
    }

    /// <summary>
    /// Keeps the first instance alive across scene loads and destroys any later copy at once, so
    /// the static instance and the 100-slot output log belong to a single object.
    /// </summary>
    private void Awake()
    {
        if (instance)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
            instance = this;

            output = new string[100];
        }
    }

    /// <summary>
    /// Assigning the board here enables game upkeep in Update; the board needs playerTimeManager
    /// and playMenuManager for the online callbacks.
    /// </summary>
    public void InitGameStart(CheckersManager cm)
    {
        this.chessManager = cm;
    }

    /// <summary>
    /// Restarts all four send and receive clocks at the current time, so a new game does not
    /// inherit stale silence, and sets delay_startup so timeouts get the startup allowance until
    /// the first response. It also re-arms the single network reconnect.
    /// </summary>
    public void PrepareTimers()
    {
        t_respond_recieved_tnet = SessionManager.GetAbsoluteTime();
        t_respond_recieved_photon = SessionManager.GetAbsoluteTime();

        t_respond_send_photon = SessionManager.GetAbsoluteTime();
        t_respond_send_tnet = SessionManager.GetAbsoluteTime();

        delay_startup = true;
        has_network_reconn = false;

        Debug.Log(SessionManager.GetAbsoluteTime());
    }

    public void InitLobbyOpen(MenuOnline m)
    {
        mOnline = m;
    }

    /// <summary>
    /// Automatch lifecycle: state 0 marks the search menu as closed, state 1 switches to the
    /// Automach connection and sends "cancel" if a search was still open, and state 2 starts a
    /// fresh search that needs registering. The menus are kept on 0 because session updates still
    /// use them.
    /// </summary>
    public void InitAutomach(MenuAutomatch m1, MenuAutomatch2 m2, int state_id)
    {
        if(state_id == 0)
        {
            //AUTOMACH BUTTON RELEASED. SESSION AND MENU END
            //DONT CLEAR THE COMPONENTS - THEY ARE STILL UPDATED BY SESSION UPDATE

            automach_process = false;
        }

        if(state_id == 1)
        {
            if(m1 != null)
            {
                mAutomach1 = m1;
            }

            //SESSION STARTED
            //UPDATE CONNECTION
            SetNetConnection(ConnectionType.Automach);

            //IF SESSION DIDN EXP BY ITSELF - DO IT
            if(automach_process == true)
            {
                automach_process = false;

                DoAutomachFeedback("cancel");
            }
            
        }

        if(state_id == 2)
        {
            if (m2 != null)
            {
                mAutomach2 = m2;
            }

            //MENU STARTED
            automach_process = true;
            automach_registered = false;

            tAutomachRegiserLast = 0;
        }

        automach_state = state_id;
    }   


    /// <summary>
    /// Forwards the waiting player count to the second automatch menu when it exists.
    /// </summary>
    public void AutomachUpdatePcount(int pCount)
    {
        if (mAutomach2 != null)
        {
            mAutomach2.SetPcount(pCount);
        }
    }

    /// <summary>
    /// Server feedback: "registered" stops the register retries, and "game_request" is answered
    /// with "game_ready" only while a search is still running. Other strings are only logged.
    /// </summary>
    public void AutomachFeedback(string sender_uniq, string feedback)
    {
        Debug.Log("AutomachFeedback: " + feedback);

        if(feedback == "registered")
        {
            automach_registered = true;
        }

        if (feedback == "game_request")
        {

            if(automach_process)
            {
               DoAutomachFeedback("game_ready");
            }
            
        }
    }

    /// <summary>
    /// Starts a matched game only once. The search flag is cleared before forwarding, so a second
    /// start, for example the same match arriving over the other transport, returns early.
    /// </summary>
    public void AutomachStartGame(
        string opponent_raw,
        int tMovemax,
        int tTotal,
        int tIncr,
        int tnet_id,
        int ph_id,
        int side,
        bool ph_alternative
    )
    {
        if(!automach_process)
        {
            return;
        }
        automach_process = false;

        // mAutomach2 is set by InitAutomach state 2, which is also what sets automach_process, so
        // a live search normally has this menu.
        mAutomach2.OnMach(
            opponent_raw,
            tMovemax,
            tTotal,
            tIncr,
            tnet_id,
            ph_id,
            side,
            ph_alternative
        );
    }

    /// <summary>
    /// Sends automatch feedback through both transports.
    /// </summary>
    private void DoAutomachFeedback(string feedback)
    {
        RFC_Manager.instance.DoAutomachFeedback(feedback);
        PhotonNetworkManager.instance.DoAutomachFeedback(feedback);
    }

    /// <summary>
    /// True while searching, not yet registered, and more than 2 units past the last attempt.
    /// Example: attempts at 10.0 and then 12.5, with none at 11.9.
    /// </summary>
    private bool NeedAutomachRegister()
    {
        return this.automach_process 
            && !this.automach_registered 
            && (SessionManager.GetAbsoluteTime() - tAutomachRegiserLast > 2f)
        ;
    }

    /// <summary>
    /// Stamps the attempt time first so the 2-unit spacing holds. It then sends the same filters,
    /// side and the GetPuser() == 1 flag over both transports.
    /// </summary>
    private void DoAutomachRegister()
    {
        Debug.Log("DoAutomachRegister");
        tAutomachRegiserLast = SessionManager.GetAbsoluteTime();

        RFC_Manager.instance.DoAutomachRegister(this.RawPlayerName(),
            mAutomach1.tMovemax_min,
            mAutomach1.tMovemax_max,
            mAutomach1.tTotal_min,
            mAutomach1.tTotal_max,
            mAutomach1.tEloMin,
            mAutomach1.tEloMax,
            mAutomach1.tLan,
            SessionManager.GetSide(),
            SessionManager.GetPuser() == 1
        );

        PhotonNetworkManager.instance.DoAutomachRegister(this.RawPlayerName(),
            mAutomach1.tMovemax_min,
            mAutomach1.tMovemax_max,
            mAutomach1.tTotal_min,
            mAutomach1.tTotal_max,
            mAutomach1.tEloMin,
            mAutomach1.tEloMax,
            mAutomach1.tLan,
            SessionManager.GetSide(),
            SessionManager.GetPuser() == 1
        );
    }

    /// <summary>
    /// Sends one analytics line per finished game. Online games get "*END*" plus OK or NOT_OK with
    /// the side that dropped, and in long report mode also names, the condition, whole units since
    /// each transport's last receive and send, and both transport states. AI games get "*END_AI*"
    /// with engine status, condition and side, and other modes get "*END_TWOP*".
    /// </summary>
    public void LogEndgame(CheckersManager.GameCondition game_cond)
    {
        if(SessionManager.GetGameMode() == SessionManager.GameMode.Online)
        {
            string data = "*END* ";

            if(
                game_cond == CheckersManager.GameCondition.OPPONENT_DISCONNECTED ||
                game_cond == CheckersManager.GameCondition.PLAYER_DISCONNECTED
            )
            {
                if (game_cond == CheckersManager.GameCondition.OPPONENT_DISCONNECTED)
                {
                    data += "NOT_OK OPP ";
                }
                else
                {
                    data += "NOT_OK SELF ";
                }
            }
            else
            {
                data += "OK ";
            }

            if(!SessionManager.report_short_mode)
            {
                // Example: if TNet last received 3.7 units ago, FloorToInt writes "TN_IN: 3".
                data =  data + 
                    SessionManager.GetPlayerName(false) + " | " +
                    SessionManager.p2_player_name + " | " +
                    game_cond + " | " +
                    "TN_IN: " + Mathf.FloorToInt(SessionManager.GetAbsoluteTime() - t_respond_recieved_tnet) + " | " +
                    "PH_IN: " + Mathf.FloorToInt(SessionManager.GetAbsoluteTime() - t_respond_recieved_photon) + " | " +
                    "TN_OUT: " + Mathf.FloorToInt(SessionManager.GetAbsoluteTime() - t_respond_send_tnet) + " | " +
                    "PH_OUT: " + Mathf.FloorToInt(SessionManager.GetAbsoluteTime() - t_respond_send_photon) + " | " +
                    "TN: " + NetworkManager.instance.status_online + " | " +
                    "PH: " + PhotonNetworkManager.instance.conn_staus;
            }

            if (GoogleAnalytics.instance)
            {
                GoogleAnalytics.instance.LogScreen(data);
            }
        }
        else if (SessionManager.GetGameMode() == SessionManager.GameMode.OneP)
        {
            string data = "*END_AI* ";

            data = data + "ENGINE:" + SessionManager.engine_serverSide_ok + " " + game_cond + " SIDE:" + SessionManager.GetSide();

            if (GoogleAnalytics.instance)
            {
                GoogleAnalytics.instance.LogScreen(data);
            }

            return;
        }
        else
        {
            string data = "*END_TWOP*"; 

            if (GoogleAnalytics.instance)
            {
                GoogleAnalytics.instance.LogScreen(data);
            }
        }
    }

    /// <summary>
    /// Runs every frame in a fixed order: game upkeep (only with a board), registration retry,
    /// automatch registration retry, the 60-unit analytics echo, then lobby presence checks.
    /// </summary>
    private void Update()
    {
        //
        //
        // ONLINE QUEUE
        //
        //

        if(chessManager != null)
        {
            if (SessionManager.GetGameMode() == SessionManager.GameMode.OneP)
            {
                ModeAIUpd();
            }

            if (SessionManager.GetGameMode() == SessionManager.GameMode.Online)
            {
               OnlineGameUpd();
            }
        }

        //
        //
        // REGISTER
        //
        //

        if (NeededRegister())
        {
            DoRegisterRequest();
        }

        //
        //
        // AUTOMACH
        //
        //
        if(NeedAutomachRegister())
        {
            DoAutomachRegister();
        }

        //
        //
        // ECHO
        //
        //
        echo_sent_timer += Time.deltaTime;

        if(echo_sent_timer > 60f)
        {
            echo_sent_timer = 0;

            if (GoogleAnalytics.instance)
            {
                GoogleAnalytics.instance.LogScreen("echo");
            }
        }

        //
        //
        // ONLINE LOBBY
        //
        //
        if(GetConnectionType() == ConnectionType.Lobby)
        {
            if( 
                NetworkManager.instance.status_online == false || 
                TNManager.channelID != (int)NetworkManager.channels.Lobby
            )
            {
                 LobbyDisconnected(NetType.Tnet);
            }

            bool isLobbyPhoton = false;

            // Photon counts as in the lobby only with a manager, a room named "Lobby" and status
            // "connected_ok".
            if (
                PhotonNetworkManager.instance != null &&
                PhotonNetwork.room != null &&
                PhotonNetworkManager.instance.conn_staus == "connected_ok" &&
                PhotonNetwork.room.name == "Lobby"     
            )
            {
                isLobbyPhoton = true;
            }

            if (isLobbyPhoton == false)
            {
                LobbyDisconnected(NetType.Photon);
            }
        }
    }

    /// <summary>
    /// Stamps the time of the last TNet network response.
    /// </summary>
    public void OnNetworkRespondTnet()
    {
        t_respond_network_tnet_last = SessionManager.GetAbsoluteTime();
        Debug.Log("OnNetworkRespondTnet");
    }

    /// <summary>
    /// TNet is alive when its manager reports status_online; Photon is alive when its status string
    /// is "connected_ok". Any other NetType yields false.
    /// </summary>
    private bool IsNetworkAlive(NetType n_type)
    {
        bool isAlive = false;

        //
        // TNET
        //

        if(n_type == NetType.Tnet)
        {
            if (NetworkManager.instance.status_online)
            {
                isAlive = true;
            }
        }

        //
        // PHOTON
        //

        if (n_type == NetType.Photon)
        {
            if (PhotonNetworkManager.instance.conn_staus == "connected_ok" )
            {
                isAlive = true;
            }
        }

        return isAlive;
    }

    /// <summary>
    /// Permits a forced reconnect only once until TimeRespondRecieve or PrepareTimers clears
    /// has_network_reconn, and only when the backup timeout has passed since the previous one.
    /// </summary>
    private bool CanReconnNetwork()
    {
        //
        // DISCONNECT ONE TIME A SESSION
        //

        return 
            has_network_reconn == false && 
            SessionManager.GetAbsoluteTime() - t_network_reconn_last > SessionManager.GetBackupTimeout()
        ;
    }

    /// <summary>
    /// Marks the reconnect as used and stamps it before telling both transports to disconnect.
    /// </summary>
    private void ReconnNetwork()
    {
        Debug.Log("ReconnNetwork");
        has_network_reconn = true;

        t_network_reconn_last = SessionManager.GetAbsoluteTime();

        NetworkManager.instance.Disconnect();
        PhotonNetworkManager.instance.Disconnect();
    }


    //
    //
    // PUBLIC FALLBACK UTILS
    //
    //


    public bool GetConnectionStatus(bool lobby_only)
    {
        bool res = false;

        if(NetworkManager.instance.status_online)
        {
            if (lobby_only)
            {
                 if(TNManager.channelID == (int)NetworkManager.channels.Lobby)
                 {
                     res = true;
                 }
            }
            else
            {
                res = true;
            }
        }

        if(res == false)
        {
            if (PhotonNetworkManager.instance.conn_staus == "connected_ok")
            {
                if (lobby_only)
                {
                    if (PhotonNetwork.room != null && PhotonNetwork.room.name == "Lobby")
                    {
                        res = true;
                    }
                }
                else
                {
                    res = true;
                }

            }
            else
            {
                res = false;
            }
        }

        return res;
    }

    public ConnectionType GetConnectionType()
    {
        return connection_current;
    }

    //
    //
    // ONLINE - GAME
    //
    //

    private void OnlineGameUpd()
    {
        timers_debug    = Mathf.Min(SessionManager.GetAbsoluteTime() - t_respond_recieved_photon, SessionManager.GetAbsoluteTime() - t_respond_recieved_tnet);
        timers_debug_out = Mathf.Max(SessionManager.GetAbsoluteTime() - t_respond_send_photon   , SessionManager.GetAbsoluteTime() - t_respond_send_tnet);

        if(GetTimeRespondSendFail(SessionManager.GetDisconnectionTimeoutSelf()))
        {
            if (!chessManager.gameover)
            {
                chessManager.OnOnlineError(true);
            }
            return;
        }
        
        // Skipping the opponent check while our own link looks bad keeps our outage from being
        // blamed on the opponent.
        if (GetDisconnectionIndicatorState(false) == false)
        {
            if (GetTimeRespondRecievedFail(SessionManager.GetDisconnectionTimeoutOpp()))
            {
                if (!chessManager.gameover)
                {
                    chessManager.OnOnlineError(false);
                }
            }
        }

        //
        //
        // TRY SWICH TO BACKUP  ON REGULAR FAIL
        //
        //

        if (GetTimeRespondRecievedFail(SessionManager.GetBackupTimeout()))
        {
            if(!chessManager.gameover)
            {
                if (CanSwichToBackup())
                {
                    SwichToBackup();
                }
            }
        }

        if(GetTimeRespondRecievedFail(SessionManager.GetDisconnectionTimeoutTn()))
        {
            // TNet may have been suspended after Photon answers; it is re-enabled here even after
            // game over, and the reconnect itself is limited to live games.
            EnableTnConnection(true);

            if (!chessManager.gameover)
            {
                if(CanReconnNetwork())
                {
                    ReconnNetwork();
                }
            }
        }

        //
        //
        // TIME OUT
        //
        //

        if (NeedSendTimeRespond())
        {
            TimeRespondSend();
        }

        //
        //
        // SEND MOVE
        //
        //

        if (NeedSendMoveRespond())
        {
            SendMoveRespond(true);
        }

    }

    /// <summary>
    /// Fixed thresholds for the on-screen warnings: 15 units without receiving for the opponent, 5
    /// without sending for us, both extended by the startup allowance.
    /// </summary>
    public bool GetDisconnectionIndicatorState(bool opponent)
    {
        if (opponent)
        {
            return GetTimeRespondRecievedFail(15);
        }
        else
        {
            return GetTimeRespondSendFail(5);
        }
    }
    /// <summary>
    /// Fraction of the disconnection timeout already used. Example: if the opponent timeout is 30,
    /// no startup delay applies and 12 units have passed since the fresher receive, the value is 12
    /// / 30 = 0.4. Nothing caps it at 1.
    /// </summary>
    public float GetDisconnectionIndicatorValue(bool opponent)
    {
        float value = 0;

        if (opponent)
        {
            value = GetTimeRespondRecievedTimeout() / (SessionManager.GetDisconnectionTimeoutOpp() + GetDelayDelta());
        }
        else
        {
            value = GetTimeRespondSendTimeout() / (SessionManager.GetDisconnectionTimeoutSelf() + GetDelayDelta());
        }
        

        return value;
    }

    /// <summary>
    /// Maps enabled to suspend = !state and writes the flag only when it differs. It does nothing
    /// when TNet's manager is absent.
    /// </summary>
    private void EnableTnConnection(bool state)
    {
        if (NetworkManager.instance != null)
        {
            if (NetworkManager.instance.suspend != !state)
            {
                NetworkManager.instance.suspend = !state;
            }
        }
    }

    //
    //
    // ONLINE - MODE AI
    //
    //
    private void ModeAIUpd()
    {
        if(chessManager.gameover)
        {
            return;
        }

        //
        //
        // SEND MOVE
        //
        //

        if (NeedSendMoveRespond())
        {
            SendMoveRespond(false);
        }

        //
        //
        // ENGINE FAIL - NO AI VS HUMAN
        //
        //

        if (mTransmitt != null)
        {
            if(GetSendMoveAvaitFail(send_move_respond_max - 5))
            {
                EnableTnConnection(true);
            }

            if (GetSendMoveAvaitFail(send_move_respond_max))
            {
                chessManager.OnEngineRequestFail();
            }

            if(GetSendMoveAvaitFail(SessionManager.GetBackupTimeout()) )
            {
                if (CanSwichToBackup())
                {
                    SwichToBackup();
                }
            }
        }
    }

    //
    //
    // REGISTER - REQUEST UPDATE SCRIPT
    //
    //

    private bool NeededRegister()
    {
        return SessionManager.registered == false && (SessionManager.GetAbsoluteTime() - t_register_request_last) > 1f;
    }

    /// <summary>
    /// While the IP lookup is pending it returns without stamping the time, so the request is tried
    /// again on the next frame.
    /// </summary>
    public void DoRegisterRequest()
    {
        if (SessionManager.IpAwait())
        {
            return;
        }

        t_register_request_last = SessionManager.GetAbsoluteTime();

        RFC_Manager.instance.DoRegisterRequest();
        PhotonNetworkManager.instance.DoRegisterRequest();
    }






    //
    //
    // ONLINE - GERERAL UTILS
    //
    //


    public void QueSendMove(int _elo, string _move, int _moveNum, string _fen, int sq_piece_prew, string capture_type)
    {
        mTransmitt = new MoveTransmitt();

        mTransmitt.engine_id = SessionManager.opt_checkers_rules;

        mTransmitt.elo = _elo;
        mTransmitt.move_num = _moveNum;
        mTransmitt.move = _move;
        mTransmitt.fen = _fen;

        mTransmitt.sq_piece_prew = sq_piece_prew;
        mTransmitt.capture_type = capture_type;

        t_send_move_respond_init = SessionManager.GetAbsoluteTime();
        t_send_move_respond_last = 0;

        mTransmittConfirmedMove = false;

        Debug.Log("QueSendMove" + _moveNum + " FEN: " + _fen);
    }

    /// <summary>
    /// An opponent move arrived. The first response of a game clears the startup allowance and
    /// restarts all four clocks. The move goes to the board, and its number is acknowledged over
    /// both transports so the sender can stop resending.
    /// </summary>
    public void MoveRespondRecieved(int _move_num, string _move, string _fen, string sender_uniq, NetType n_type)
    {
        if(delay_startup)
        {
            delay_startup = false;

            t_respond_recieved_tnet = SessionManager.GetAbsoluteTime();
            t_respond_recieved_photon = SessionManager.GetAbsoluteTime();
            
            t_respond_send_photon = SessionManager.GetAbsoluteTime();
            t_respond_send_tnet = SessionManager.GetAbsoluteTime();

            Debug.Log("delay_startup " + GetTimeRespondSendFail(SessionManager.GetDisconnectionTimeoutSelf()));
        }

        chessManager.OnOnlineAnswer(_move, _move_num);
        PhotonNetworkManager.instance.DoRxMoveConfirmation(_move_num);
        RFC_Manager.instance.DoRxMoveConfirmation(_move_num);
    }


    /// <summary>
    /// Engine answer for the AI game. It goes to the board, and the pending request is cleared only
    /// if the move numbers match, so a late answer to an older move keeps the current one retrying.
    /// A Photon answer may suspend TNet.
    /// </summary>
    public void MoveRespondAIRecieved(int _move_num, string answer, NetType n_type)
    {
        if (delay_startup)
        {
            delay_startup = false;

            t_respond_recieved_tnet = SessionManager.GetAbsoluteTime();
            t_respond_recieved_photon = SessionManager.GetAbsoluteTime();

            t_respond_send_photon = SessionManager.GetAbsoluteTime();
            t_respond_send_tnet = SessionManager.GetAbsoluteTime();

            Debug.Log("delay_startup " + GetTimeRespondSendFail(SessionManager.GetDisconnectionTimeoutSelf()));
        }

        chessManager.OnEngineOnlineAnswer(_move_num, answer);

        if (mTransmitt != null && _move_num == mTransmitt.move_num)
        {
            mTransmitt = null;
        }

        if(n_type == NetType.Photon)
        {
            if(IsNetCanSuspended())
            {
                EnableTnConnection(false);
            }
        }
    }

    /// <summary>
    /// Opponent confirmed our move: a matching number marks it confirmed and stops the resends. A
    /// Photon confirmation may also suspend TNet when IsNetCanSuspended allows it.
    /// </summary>
    public void SendMoveRespondConfirmed(int _move_num, NetType n_type)
    {
        if (mTransmitt != null && _move_num == mTransmitt.move_num)
        {
            mTransmittConfirmedMove = true;
            mTransmitt = null;
        }

        if (n_type == NetType.Photon)
        {
            if (IsNetCanSuspended())
            {
                EnableTnConnection(false);
            }
        }
    }

    /// <summary>
    /// True outside online play, so other modes never wait for a network confirmation.
    /// </summary>
    public bool IsMoveConfirmed()
    {
        if (mTransmittConfirmedMove || SessionManager.GetGameMode() != SessionManager.GameMode.Online)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Stamps the resend time, then sends the pending move over both transports; the flag tells
    /// them whether it is an online move or an engine request.
    /// </summary>
    private void SendMoveRespond(bool onlineGame_mode)
    {
        t_send_move_respond_last = SessionManager.GetAbsoluteTime();

        RFC_Manager.instance.DoRxMove(onlineGame_mode, mTransmitt);
        PhotonNetworkManager.instance.DoRxMove(onlineGame_mode, mTransmitt);
    }

    /// <summary>
    /// Extra allowance added to every timeout while delay_startup is set.
    /// </summary>
    private float GetDelayDelta()
    {
        if(delay_startup)
        {
            return SessionManager.GetTimeStartupDelay();
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Measured from the moment the move was queued. Example: queued at 100 with max_value 10 and
    /// no delay, it fails from 110.01 on, whatever resends happened in between.
    /// </summary>
    private bool GetSendMoveAvaitFail(float max_value)
    {

        return SessionManager.GetAbsoluteTime() - t_send_move_respond_init > (max_value + GetDelayDelta());
    }

    private bool NeedSendTimeRespond()
    {
        return SessionManager.GetAbsoluteTime() - t_send_time_respond_last >= ivl_send_time_respond;
    }

    private bool NeedSendMoveRespond()
    {
        return (SessionManager.GetAbsoluteTime() - t_send_move_respond_last >= ivl_send_move_respond) && mTransmitt != null;
    }

    /// <summary>
    /// Asks both transports to switch to backup servers, always with the alternative flag false,
    /// and stamps the time for CanSwichToBackup.
    /// </summary>
    private void SwichToBackup()
    {
        Debug.Log("SwichToBackup");

        //
        // CYCLES ID
        //

        bool sw_alternative = false;
        NetworkManager.instance.SwichToBackup(sw_alternative);
        PhotonNetworkManager.instance.SwichToBackup(sw_alternative);

        t_reconnect_last = SessionManager.GetAbsoluteTime();
    }

    /// <summary>
    /// Fails only when both transports are stale, because the fresher of the two is compared.
    /// Example: Photon sent 3 units ago and TNet 12 ago gives 3, which does not exceed a limit of
    /// 5.
    /// </summary>
    public bool GetTimeRespondSendFail(float max_value)
    {
        float at_photon = SessionManager.GetAbsoluteTime() - t_respond_send_photon;
        float at_tn     = SessionManager.GetAbsoluteTime() - t_respond_send_tnet;

        return Mathf.Min(at_photon, at_tn) > max_value + GetDelayDelta();
    }

    public float GetTimeRespondSendTimeout()
    {
        float at_photon = SessionManager.GetAbsoluteTime() - t_respond_send_photon;
        float at_tn = SessionManager.GetAbsoluteTime() - t_respond_send_tnet;

        return Mathf.Min(at_photon, at_tn);
    }

    /// <summary>
    /// Same rule for receiving: a single transport that is still receiving keeps the check passing.
    /// </summary>
    public bool GetTimeRespondRecievedFail(float max_value)
    {
        float at_photon = SessionManager.GetAbsoluteTime() - t_respond_recieved_photon;
        float at_tn = SessionManager.GetAbsoluteTime() - t_respond_recieved_tnet;

        return Mathf.Min( at_photon, at_tn ) > max_value + GetDelayDelta();
    }

    private float GetTimeRespondRecievedTimeout()
    {
        float at_photon = SessionManager.GetAbsoluteTime() - t_respond_recieved_photon;
        float at_tn = SessionManager.GetAbsoluteTime() - t_respond_recieved_tnet;

        return Mathf.Min(at_photon, at_tn);
    }

    /// <summary>
    /// Sends our remaining clock over both transports, then advances the send stamp only for
    /// transports that look alive, so a dead transport's stamp keeps ageing.
    /// </summary>
    public void TimeRespondSend()
    {
        t_send_time_respond_last = SessionManager.GetAbsoluteTime();

        RFC_Manager.instance.DoRxPlayerTime(chessManager.playerTimeManager.GetPlayerTime(0));
        PhotonNetworkManager.instance.DoRxPlayerTime(chessManager.playerTimeManager.GetPlayerTime(0));

        if (IsNetworkAlive(NetType.Tnet))
        {
            t_respond_send_tnet = SessionManager.GetAbsoluteTime();
        }

        if (IsNetworkAlive(NetType.Photon))
        {
            t_respond_send_photon = SessionManager.GetAbsoluteTime();
        }
    }

    /// <summary>
    /// A clock update from the opponent proves that transport is receiving. It also ends the
    /// startup allowance, re-arms the single reconnect, and applies the opponent's time and
    /// per-move limit to the local clocks.
    /// </summary>
    public void TimeRespondRecieve(NetType n_type, float time_value, float movemax_value)
    {
        switch(n_type)
        {
            case NetType.Tnet:
                t_respond_recieved_tnet = SessionManager.GetAbsoluteTime();
                break;

            case NetType.Photon:
                t_respond_recieved_photon = SessionManager.GetAbsoluteTime();
                break;
        }

        delay_startup = false;
        has_network_reconn = false;

        chessManager.playerTimeManager.OverridePlayersTime(-1, time_value, true, false);

        chessManager.playerTimeManager.OverrideOpponentMovemax(movemax_value);
    }

    /// <summary>
    /// Allows a backup switch only when more than 15 units have passed since the last one.
    /// </summary>
    private bool CanSwichToBackup()
    {
        return SessionManager.GetAbsoluteTime() - t_reconnect_last > 15f;
    }

    /// <summary>
    /// Drops a message identical to the last one accepted. Global chat reaches the lobby only when
    /// server-side chat is off, or when the message came from the server. Private messages go to
    /// the in-game chat box.
    /// </summary>
    public void ChatMessageRecieve(string message, bool global, bool from_server)
    {
        Debug.Log(message);

        if (chat_last_message == message)
        {
            return;
        }
        chat_last_message = message;

        if (global)
        {
            if(SessionManager.chat_useServerside != 1 || from_server)
            {
                if (mOnline != null)
                {
                    mOnline.RecieveChatMessage(message);
                }
            }
        }
        else
        {
            if (chessManager != null)
            {
                chessManager.playMenuManager.ChatBoxMessage(message);
            }
        }
    }

    /// <summary>
    /// Sends chat over both transports.
    /// </summary>
    public void ChatMessageSend(string message, bool global_chat)
    {
        RFC_Manager.instance.DoChatMessage(message, global_chat);
        PhotonNetworkManager.instance.DoChatMessage(message, global_chat);
    }

    /// <summary>
    /// Shows the translated ban notice in red, routed through ChatMessageRecieve with from_server
    /// true so the server-side chat filter lets it through. It goes to lobby chat outside a game
    /// and to the game chat box during one. Because of the duplicate check, an identical notice
    /// right after is not shown again.
    /// </summary>
    public void ChatShowMessageBanned()
    {
        if (SessionManager.game_in_progress == false)
        {
            ChatMessageRecieve("[FF0000]" + LangInternational.instance.TranslateItemValue("<chat_banned_message>") + "[-]", true, true);
        }
        else
        {
            ChatMessageRecieve("[FF0000]" + LangInternational.instance.TranslateItemValue("<chat_banned_message>") + "[-]", false, true);
        }

    }

    //
    //
    // LOBBY
    //
    //
    public void LobbyRequestIn(string target_uniq, string sender_nameraw, string state, NetType n_type)
    {
        if (mOnline != null && mOnline.ready)
        {

            if (target_uniq == SessionManager.GetPlayerUniq())
            {
                switch (state)
                {
                    case "request_to_play":
                        mOnline.RequestPlay_Rx(sender_nameraw, n_type);
                        break;

                    case "request_declined":
                        mOnline.RquestPlay_Tx_Declined();
                        break;

                    case "request_drop":
                        mOnline.RequetPlay_Rx_drop();
                        break;

                    case "handshake_request":
                        mOnline.RequetPlay_Tx_handshake(sender_nameraw, n_type);
                        break;

                    case "handshake_processed":
                        mOnline.RequetPlay_Rx_processed(sender_nameraw, n_type);
                        break;
                }

            }
            else // This a-other - refresh locks
            {
                // NameToUniq returns null for names shorter than 8 characters; the null is passed
                // on to SetEntryBuisy.
                string sender_uniq = NameToUniq(sender_nameraw);
                switch (state)
                {
                    case "request_to_play":
                        mOnline.scroll.SetEntryBuisy(target_uniq, sender_uniq, true);
                        break;

                    case "request_declined":
                        mOnline.scroll.SetEntryBuisy(target_uniq, sender_uniq, false);
                        break;

                    case "request_drop":
                        mOnline.scroll.SetEntryBuisy(target_uniq, sender_uniq, false);
                        break;

                    case "handshake_request":
                        break;

                    case "handshake_processed":
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Sends a lobby request state to a target over both transports.
    /// </summary>
    public void LobbyRequestOut(string target_uniq, string state)
    {
        RFC_Manager.instance.DoRxRequest(target_uniq, state);
        PhotonNetworkManager.instance.DoRxRequest(target_uniq, state);
    }

    //
    // CHAT
    //

    //
    // INGAME MID GAME CHAT
    //
    public void TxMessage(string message)
    {
        PhotonNetworkManager.instance.DoRxMessage(message);
        RFC_Manager.instance.DoRxMessage(message);
    }

    /// <summary>
    /// Handles control messages only in online mode, matching exact strings; an unknown string does
    /// nothing.
    /// </summary>
    public void RxMessage(string message)
    {
        if (SessionManager.GetGameMode() != SessionManager.GameMode.Online)
        {
            return;
        }
        Debug.Log(message);

        if(message == "draw_accepted")
        {
            chessManager.playMenuManager.OnDrawRequestAnswer(true);
        }

        if (message == "draw_rejected")
        {
            chessManager.playMenuManager.OnDrawRequestAnswer(false);
        }

        if (message == "draw_request")
        {
            chessManager.playMenuManager.OnDrawRequestIncome();
        }

        // "draw_forced" is handled as an opponent resignation.
        if (message == "draw_forced")
        {
            chessManager.playMenuManager.OnOpponentResign();
        }

        if (message == "draw_cancelled")
        {
            chessManager.playMenuManager.OnDrawCancell();
        }

        if (message == "rematch_accepted")
        {
            chessManager.playMenuManager.OnRematchRequestAnswer(true);
        }

        if (message == "rematch_rejected")
        {
            chessManager.playMenuManager.OnRematchRequestAnswer(false);
                
        }
        
        if (message == "rematch_cancelled")
        {
            chessManager.playMenuManager.OnRematchCancel();
        }

        if (message == "rematch_request")
        {
            chessManager.playMenuManager.OnRematchRequestIncome();
        }
    }

    //
    //
    // CONNECTION
    //
    //

    public void SetNetConnection(ConnectionType _connection_type)
    {
        Debug.Log("SetNetConnection " + connection_current);

        if ( (SessionManager.registered == false) && _connection_type == ConnectionType.DISCONNECTED)
        {
            _connection_type = ConnectionType.REGISTER;
        }

        if(connection_current == _connection_type)
        {
            return;
        }
        connection_current = _connection_type;

        int tnet_channel = 0;

        int tnet_id = 0;
        int photon_id = 0;
        string photon_ip = string.Empty;
        string photon_room_name = string.Empty;

        if(connection_current  == ConnectionType.Lobby)
        {
            photon_id = 1;
            photon_ip = PhotonNetworkManager.instance.GetServerAICloud();
            
            // A negative automatch wait puts Photon in the "DONTCONNECT" room instead of "Lobby".
            if(SessionManager.automach_tWait < 0)
            {
                photon_room_name = "DONTCONNECT";
            }
            else
            {
                photon_room_name = "Lobby";
            }
            
            tnet_channel = (int)NetworkManager.channels.Lobby;
            tnet_id = -1; // ID to connect - not to end the Lobby

        }

        if (connection_current == ConnectionType.Automach)
        {
            photon_id = 1;
            photon_ip = PhotonNetworkManager.instance.GetServerAlternative();
            photon_room_name = "Automach";

            tnet_channel = (int)NetworkManager.channels.Automach;
            tnet_id = -2; // ID to connect - not to end the Lobby

        }

        if (connection_current == ConnectionType.Online)
        {

            // The host uses its own port ids and its own unique id as the Photon room. The guest
            // uses the opponent's ids and joins the automatch room if one is set, or else the
            // opponent's unique id.
            if (SessionManager.IsHost())
            {
                tnet_id = SessionManager.GetPortID(NetType.Tnet, false);
                photon_id = SessionManager.GetPortID(NetType.Photon, false);
                photon_room_name = SessionManager.GetPlayerUniq();
            }
            else
            {
                tnet_id = SessionManager.server_id_tnet_opponent;
                photon_id = SessionManager.server_port_photon_opponent;
               

                if (SessionManager.GetRoomToJounAutomach() != string.Empty)
                {
                    photon_room_name = SessionManager.GetRoomToJounAutomach();
                }
                else
                {
                    photon_room_name = SessionManager.GetOtherUniq();
                }
            }

            tnet_channel = (int)NetworkManager.channels.OnlineGame;
            if (SessionManager.GetPhAlternative() == false)
            {
                photon_ip = PhotonNetworkManager.instance.GetServerMain();
            }
            else
            {
                photon_ip = PhotonNetworkManager.instance.GetServerAlternative();
            }
        }

        // REGISTER and AICLOUD use the same settings: the AI-cloud channel, ports and server, and
        // the "SERVER" room.
        if (connection_current == ConnectionType.AICLOUD || connection_current == ConnectionType.REGISTER)
        {
            tnet_channel = (int)NetworkManager.channels.AIcloud;
            tnet_id = SessionManager.GetPortID(NetType.Tnet, true);
            photon_ip = PhotonNetworkManager.instance.GetServerAICloud();
            photon_id = SessionManager.GetPortID(NetType.Photon, true);
            photon_room_name = "SERVER";
        }

        // For DISCONNECTED no connection info is sent, yet TNet is still re-enabled below.
        if(connection_current != ConnectionType.DISCONNECTED)
        {
            NetworkManager.instance.SetConnection(tnet_channel, tnet_id, RawPlayerName());
            PhotonNetworkManager.instance.SetConnectionInfo(photon_id, photon_ip, photon_room_name, RawPlayerName());
        }

        EnableTnConnection(true);
    }  

    /// <summary>
    /// TNet may be suspended only when its timeout is positive, we are not in the lobby, and the
    /// session is registered.
    /// </summary>
    public bool IsNetCanSuspended()
    {
        return SessionManager.GetDisconnectionTimeoutTn() > 0 && 
            this.connection_current != ConnectionType.Lobby &&
            SessionManager.registered == true;
    }

    /// <summary>
    /// A transport has joined the lobby: its player list is shuffled and handed to the menu as that
    /// transport's entries, unless the developer switches drop it.
    /// </summary>
    public void LobbyConnected(NetType n_type)
    {
        if(DEVELOPER_MODE)
        {
            if (dev_lobby_tn_terminate && n_type == NetType.Tnet)
            {
                return;
            }

            if (dev_lobby_ph_terminate && n_type == NetType.Photon)
            {
                return;
            }
        }


        string[] playerList = null;

        if (n_type == NetType.Tnet)
        {
            playerList = NetworkManager.instance.LobbyPlayersGet();
        }

        if (n_type == NetType.Photon)
        {
            playerList = PhotonNetworkManager.instance.LobbyPlayersGet();
        }

        if(playerList != null)
        {
            Debug.Log("LobbyConnected" + playerList.Length);
            ShuffleStrings(playerList);

            if(mOnline != null && mOnline.ready)
            {
                mOnline.LobbyEntryAddSourceList(playerList, n_type);
            }
        }
    }

    /// <summary>
    /// In-place Fisher–Yates shuffle. Random.Range with int bounds excludes the upper bound, so
    /// index i swaps with a random index from i to the end, which may be itself.
    /// </summary>
    private void ShuffleStrings(string[] texts)
    {
        for(int i = 0; i < texts.Length; i ++)
        {
            string buff = texts[i];
            int indexR = UnityEngine.Random.Range(i, texts.Length);
            texts[i] = texts[indexR];
            texts[indexR] = buff;
        }

    }

    /// <summary>
    /// Removes every lobby entry that came from the given transport.
    /// </summary>
    public void LobbyDisconnected(NetType n_type)
    {
        if (mOnline != null && mOnline.ready)
        {
            mOnline.LobbyEntryRemoveSourceList(n_type);
        }
    }

    public void LobbyAddSource(string name_raw, NetType n_type)
    {
        if(DEVELOPER_MODE)
        {
            if(dev_lobby_tn_terminate && n_type == NetType.Tnet )
            {
                return;
            }

            if(dev_lobby_ph_terminate && n_type == NetType.Photon)
            {
                return;
            }
        }

        if (mOnline != null && mOnline.ready)
        {
            mOnline.LobbyEntryAddSource(name_raw, n_type);
        }
    }

    public void LobbyRemoveSource(string name_raw, NetType n_type)
    {
        if (mOnline != null && mOnline.ready)
        {
            mOnline.LobbyEntryRemoveSource(name_raw, n_type);
        }
    }

    /// <summary>
    /// Disconnects only the TNet transport.
    /// </summary>
    public void ResetConnection()
    {
        NetworkManager.instance.Disconnect();
    }

    //
    //
    // STATIC
    //
    //

    public string RawPlayerName()
    {
        string target = string.Empty;
        
        string lang   = SessionManager.lang;
        string name_raw = StringFixedLen(SessionManager.GetPlayerName(false), 20);
        string elo      = Digit_to_FixedString(SessionManager.elo, 4);
        string wins     = Digit_to_FixedString(SessionManager.wins_online, 4);
        string draws    = Digit_to_FixedString(SessionManager.draws_online, 4);
        string looses   = Digit_to_FixedString(SessionManager.looses_online, 4);
        string side     = (SessionManager.GetSide() + 1).ToString();
        string time     = Digit_to_FixedString(SessionManager.opt_time_limit, 2);
        string rules    = Digit_to_FixedString(SessionManager.opt_checkers_rules, 2);
        string lanp     = Digit_to_FixedString(SessionManager.GetLanp(), 3);
        string uniq     = SessionManager.id_uniq;
        string session  = SessionManager.id_session;
        
        string locCity  = SessionManager.GetLocCity();

        // When city sharing is off the city becomes empty and is then padded to 15 spaces, so
        // later fields keep their positions.
        if(SessionManager.GetCityState() == false)
        {
            locCity = string.Empty;
        }
        
        string city     = StringFixedLen(locCity, 15);
        string flagCode = StringFixedLen(SessionManager.GetFlagCode(false), 3);

        // Two decimals, then cut or padded to 6 characters. Example: 51.5074 becomes "51.51 ", and
        // -122.4194 becomes "-122.42" and then "-122.4".
        string lat      = StringFixedLen(SessionManager.GetLocLatLong().x.ToString("0.00"), 6);
        string lon      = StringFixedLen(SessionManager.GetLocLatLong().y.ToString("0.00"), 6);

        string gender   = (SessionManager.GetPlayerGender(false) + 1).ToString();

        string movemax  = Digit_to_FixedString(SessionManager.GetTimeMoveMax(), 2);


        //
        // FORMAT 
        // ID
        // 0->7
        // 8->11
        // 12 -> 15
        // 16 -> 19
        // 20 -> 23
        // 24 -> 24
        // 25 -> 26
        // 27 -> 28
        // 29 -> 31
        // 32 -> 34
        // 35 -> 54
        // 55 -> 69
        // 70 -> 72
        // 73 -> 78
        // 79 -> 84
        // 85 -> 85
        // 86 -> 87
        target = uniq + session + elo + wins + draws + looses + side + time + rules + lang + lanp + name_raw + city + flagCode + lat + lon + gender  + movemax;
        Debug.Log(target);

        return target;
    }

    /// <summary>
    /// Returns the first 8 characters, the same uniq and session span that NameToPlayerData joins
    /// into id_uniq. It returns null for shorter input and throws on null.
    /// </summary>
    public string NameToUniq(string name_raw)
    {
        if(name_raw.Length < 8)
        {
            return null;
        }

        return name_raw.Substring(0, 8);
    }

    /// <summary>
    /// Decodes a player string; it returns null when the string is empty or shorter than 55
    /// characters. The city, flag, location and gender fields are read only when the length is over
    /// 85, and the move max only when it is over 87, so shorter strings leave them at their
    /// defaults.
    /// </summary>
    public PlayerData NameToPlayerData(string name_raw, NetType n_type)
    {
        if(name_raw == string.Empty)
        {
            return null;
        }

        if(name_raw.Length < 55)
        {
            return null;
        }

        PlayerData player_data = new PlayerData();

        //
        // FORMAT 
        // ID
        // 0->7
        // 8->11
        // 12 -> 15
        // 16 -> 19
        // 20 -> 23
        // 24 -> 24
        // 25 -> 26
        // 27 -> 28
        // 29 -> 31
        // 32 -> 34
        // 35 -> 54
        // 55 -> 69
        // 70 -> 72
        // 73 -> 78
        // 79 -> 84
        // 85 -> 85
        // 86 -> 87
        
        string port_id_photon_str    = name_raw.Substring(7, 1);
        string port_id_tnet_str      = name_raw.Substring(6, 1);
        string uniq_str              = name_raw.Substring(0, 4);
        string session_str           = name_raw.Substring(4, 4);
        string elo_str               = name_raw.Substring(8, 4);
        string wins_str              = name_raw.Substring(12, 4);
        string draws_str             = name_raw.Substring(16, 4);
        string looses_str            = name_raw.Substring(20, 4);
        string sideColor_str         = name_raw.Substring(24, 1);
        string time_str              = name_raw.Substring(25, 2);

        string rulesId_str           = name_raw.Substring(27, 2);
        string lang_str              = name_raw.Substring(29, 3);
        // Characters 32–34 become forcequits with up to two leading zeros stripped. Example: "007"
        // becomes "07" and then "7", and "000" ends as "0".
        string forcequits_str        = name_raw.Substring(32, 3);

        if(forcequits_str.Substring(0,1) == "0")
        {
            forcequits_str = forcequits_str.Substring(1, 2);
        }

        if (forcequits_str.Substring(0, 1) == "0")
        {
            forcequits_str = forcequits_str.Substring(1, 1);
        }        

        // gameversion is the second character of the session part. When it does not parse or is
        // below 1, TryParse leaves 0 or less, and the check at the end forces checkersRules to 1.
        bool isGameversion = int.TryParse(session_str.Substring(1, 1), out player_data.gameversion);
        bool isRules = int.TryParse(rulesId_str, out player_data.checkersRules);

        bool isTime = int.TryParse(time_str, out player_data.time_limit);

        bool isDraws = int.TryParse(draws_str, out player_data.draws);
        bool isWins = int.TryParse(wins_str, out player_data.wins);
        bool isLooses = int.TryParse(looses_str, out player_data.looses);
        bool isPortIdPhoton = int.TryParse(port_id_photon_str, out player_data.photon_multiplayer_id);
        bool isPortIdTNet = int.TryParse(port_id_tnet_str, out player_data.self_tnet_port_id);

        bool isElo = int.TryParse(elo_str, out player_data.elo);
        bool isForcequits = int.TryParse(forcequits_str, out player_data.forcequits);

        //
        //
        // Allow backward compatibility - if there are connection co 55
        //
        //

        if (name_raw.Length > 85)
        {
            string city_locate_str  = name_raw.Substring(55, 15).Trim();
            string country_code_str = name_raw.Substring(70, 3).Trim();

            string loc_lat_str      = name_raw.Substring(73, 6).Trim();
            string loc_long_str     = name_raw.Substring(79, 6).Trim();
            string gender_str       = name_raw.Substring(85, 1).Trim();

            string movemax_str      = name_raw.Length > 87 ? name_raw.Substring(86, 2) : string.Empty;

            bool isLat       = float.TryParse(loc_lat_str, out player_data.loc_lat);
            bool isLon       = float.TryParse(loc_long_str, out player_data.lov_lon);
            bool isMovemax   = int.TryParse(movemax_str, out player_data.time_movemax);

            // Gender is the digit minus one; an unparsable digit leaves 0, which becomes -1.
            int gender = 0;
            bool isGender            = int.TryParse(gender_str, out gender);
            
            gender--;

            player_data.gender = gender;

            player_data.loc_city = city_locate_str;
            player_data.flagCode = country_code_str;
        }

        // Side is decoded the same way: an encoded "1" becomes 0, and an unparsable character
        // becomes -1.
        int checkSide = 0;
        bool isSideInt = int.TryParse(sideColor_str, out checkSide);


        checkSide--;


        player_data.side = checkSide;
        player_data.lang = lang_str;

        // The name keeps its trailing padding spaces, unlike the trimmed city and flag.
        player_data.name                = name_raw.Substring(35, 20);
        player_data.source_tnet         = (n_type == NetType.Tnet);
        player_data.source_photon       = (n_type == NetType.Photon);

        player_data.id_uniq = uniq_str + session_str;

        if (player_data.gameversion < 1)
        {
            player_data.checkersRules = 1;
        }

        return player_data;
    }

    /// <summary>
    /// Pads with trailing spaces or truncates to exactly _len characters. Example: ("Anna", 6)
    /// gives "Anna  ", and ("Alexandria", 6) gives "Alexan". A null value throws on the Length
    /// check.
    /// </summary>
    private string StringFixedLen(string _value, int _len)
    {
        string res = _value;

        if (res.Length < _len)
        {
            int digit_default = _len - res.Length;

            for (int i = 0; i < digit_default; i++)
            {
                res = res + " ";
            }
        }

        if (res.Length > _len)
        {
            res = res.Substring(0, _len);
        }

        return res;
    }


    /// <summary>
    /// Clamps to 0..10^char_num - 1 and left-pads with zeros. Examples: (42, 4) gives "0042",
    /// (12345, 4) gives "9999", and (-3, 2) gives "00".
    /// </summary>
    private string Digit_to_FixedString(int value, int char_num)
    {
        value = Mathf.FloorToInt(Mathf.Clamp(value, 0f, Mathf.Pow(10, char_num) - 1));

        string target = string.Empty;

        int digit_default = char_num - value.ToString().Length;

        for (int i = 0; i < digit_default; i++)
        {
            target += "0";
        }

        target += value.ToString();

        return target;
    }
}
