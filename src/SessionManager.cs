/*
 * A static store for one player's session: game options, settings, profile, location, rating
 * counters and the server's tuning values, many of them mirrored in PlayerPrefs. The static
 * constructor calls Load once before any member is used; Load reads the saved keys, makes a
 * four-character id when none is kept, and builds a fresh session id whose digits GetPortID reads
 * later. OnServerRegistered overwrites the working defaults with the server's values and stores
 * the location only the first time one arrives. A game runs OnGameStart first, then OnGameDone,
 * which counts an online result once and updates the rating through RatingStats.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// The player's session: settings and game options kept in PlayerPrefs, ids, the registration
/// answer, location, language, rating and the game in progress.
/// </summary>
public static class SessionManager
{
    /// <summary>
    /// game_mode starts as UNDEFINED; Online alone makes RatingStats use the opponent's rating and
    /// lets OnGameDone and PaneltyCondition count a game.
    /// </summary>
    public enum GameMode { OneP, TwoP, Online, Loaded, Settings, EXIT, PGN_replay, UNDEFINED }

    /// <summary>
    /// Side values: SaveGameOptions uses a nonzero opt_side as the side unchanged and picks one of
    /// these two at random when opt_side is 0.
    /// </summary>
    public const int WHITE = 1;
    public const int BLACK = -1;

    // The digit that NameToPlayerData reads as the game version (below 1 plays rules 1 only).
    const int GAME_VERSION = 1;
    /// <summary>
    /// Returned by GetGameVersionCurrentFormatted, and the value of appVersion_latest_formated
    /// until the registration answer replaces it.
    /// </summary>
    const string GAME_VERSION_FORMATTED = "1.0";

    static GameMode game_mode = GameMode.UNDEFINED;

    //
    // GAME OPTIONS
    //
    public static int opt_side;
    /// <summary>
    /// The time options are saved by SaveGameOptions; SetTimer and SetTimeMoveMax change them only
    /// in memory.
    /// </summary>
    public static int opt_time_limit;
    static int opt_time_movemax;
    /// <summary>
    /// Load falls back to 1 when the key is missing, so a fresh install plays rules 1.
    /// </summary>
    public static int opt_checkers_rules = 1;
    /// <summary>
    /// Kept under the keys style, board and pieces rather than under the field names, and written
    /// by ApplyGameOptions.
    /// </summary>
    public static int style, style_board, style_pieces;
    /// <summary>
    /// The side this player takes in the game at hand; only SetSide and SaveGameOptions(true)
    /// change it.
    /// </summary>
    static int side = WHITE;

    //
    // SETTINGS
    //
    public static float pref_soundVolume = 1f;
    public static float pref_pieces_speed = 0.5f;
    public static int pref_pieces_showMoves = 1;
    public static int pref_checkMoves;
    public static int pref_doubleCklick;
    /// <summary>
    /// 1 means 3D and 1 means portrait; the camera code compares them with 1, so any other value
    /// reads as 2D or landscape.
    /// </summary>
    public static int pref_cam_3dMode;
    public static int pref_cam_portraitMode;
    public static int pref_camSwichMode;

    //
    // PLAYER
    //
    public static string id_uniq;
    /// <summary>
    /// Four characters built anew on every Load, so it differs from run to run.
    /// </summary>
    public static string id_session;
    public static string lang = "ENG";
    /// <summary>
    /// 0 until SetUserInfoDone stores 1.
    /// </summary>
    public static int userInfo_done;
    public static int elo = 1200;
    public static int wins_online, draws_online, looses_online;
    /// <summary>
    /// The rating change of the last counted game; RatingStats returns it again on repeated calls.
    /// </summary>
    public static int elo_delta;
    public static bool gmaeOutcome_saved;
    /// <summary>
    /// Raised at most once a run by OnMainMenu; the rate notice measures its periods in these
    /// starts.
    /// </summary>
    public static int game_total_starts;
    /// <summary>
    /// The rating RatingStats plays against in any mode other than Online.
    /// </summary>
    public static int ai_elo = 1200;
    public static int defauilt_ai_level = 3;
    public static string flag_rand = string.Empty;
    /// <summary>
    /// True from OnGameStart until OnGameDone, whatever the outcome or mode.
    /// </summary>
    public static bool game_in_progress;

    //
    // OPPONENT
    //
    static bool is_host = true;
    static string other_uniq = string.Empty;
    /// <summary>
    /// Stays 1200 until SetOpponentElo sets the opponent's rating.
    /// </summary>
    static int opponent_elo = 1200;
    static int opponent_gamever = GAME_VERSION;
    /// <summary>
    /// What GetPlayerName(true) returns.
    /// </summary>
    public static string p2_player_name = "AI";
    /// <summary>
    /// When empty, GetFlagCode falls back to opponent_lang.
    /// </summary>
    public static string opponent_flagCode = string.Empty;
    public static string opponent_lang = string.Empty;
    public static int server_id_tnet_opponent;
    public static int server_port_photon_opponent;
    static bool ph_alternative;
    static string room_to_join_automach = string.Empty;
    /// <summary>
    /// Index 0 counts the player's own draw offers, index 1 incoming ones; OnGameStart replaces the
    /// array with a new zeroed one.
    /// </summary>
    static int[] draw_offers = new int[2];

    //
    // SERVER (RegisterAnswer7); working values until it arrives
    //
    public static bool registered;
    /// <summary>
    /// Subtracted from 100 by GetLanp and from elo_delta by RatingStats when the penalty applies.
    /// </summary>
    public static int penalty_points;
    public static bool ads_fs2_beforeGO_enabled;
    public static bool automach_available;
    public static float automach_tWait;
    public static bool notificationRate_skipAds;
    public static bool gameversion_production = true;
    public static bool report_short_mode;
    public static int chat_useServerside;
    public static float lobby_list_timeout = 15f;
    public static int appVersion_latest = GAME_VERSION;
    public static string appVersion_latest_formated = GAME_VERSION_FORMATTED;
    public static int disconnection_timeout = 30;
    public static int powersave_framerate = 30;
    public static bool engine_serverSide_ok = true;
    public static int engine_shredder_ok = 1, engine_valil_ok = 1, engine_default_overrideLevel = -1;
    public static int ads_fs1_enabled, ads_fs1_type, ads_fs1_interval, ads_fs2_enabled, ads_fs2_type, ads_fs2_interval, ads_banner_enabled;
    public static bool ads_fs1_cache_cb, ads_fs1_cache_admob, ads_fs1_cache_unityAds, ads_fs2_cache_cb, ads_fs2_cache_admob, ads_fs2_cache_unityAds;
    /// <summary>
    /// Read through their getters; the server answer replaces them each time it arrives.
    /// </summary>
    static float disconnection_timeout_tn = 20f;
    static float disconnection_timeout_self = 30f;
    static float disconnection_timeout_opponent = 30f;
    static float backup_timeout = 10f;
    static float time_startup_delay = 15f;
    /// <summary>
    /// Counted in game starts, not seconds, by GetRateNotificationState.
    /// </summary>
    static float rate_notification_period = 5f;

    //
    // ADS
    //
    public static float ads_screen_timeMax = 5f;
    /// <summary>
    /// AdShowFullscreen raises the showed or failed counter of place 1 or of any other place;
    /// LogAdsCacheInfo reports those two per place.
    /// </summary>
    public static int log_ads1_adm_cached, log_ads1_cb_cached, log_ads1_uni_cached, log_ads1_adm_showed, log_ads1_cb_showed, log_ads1_uni_showed, log_ads1_adm_failed, log_ads1_cb_failed, log_ads1_uni_failed;
    public static int log_ads2_adm_cached, log_ads2_cb_cached, log_ads2_uni_cached, log_ads2_adm_showed, log_ads2_cb_showed, log_ads2_uni_showed, log_ads2_adm_failed, log_ads2_cb_failed, log_ads2_uni_failed;

    //
    // LOCATION
    //
    static string loc_code = string.Empty;
    static string loc_city = string.Empty;
    static float loc_lat, loc_lon;
    static bool loc_request_tried;
    static string ip = string.Empty;
    /// <summary>
    /// IpAwait reports true until SetIP has run once, even with an empty address.
    /// </summary>
    static bool ip_set;

    /// <summary>
    /// Not stored in PlayerPrefs, so each run counts one start.
    /// </summary>
    static bool main_menu_counted;

    /// <summary>
    /// Runs once, before the first access to any member, so values are loaded before anything reads
    /// them.
    /// </summary>
    static SessionManager()
    {
        Load();
    }

    /// <summary>
    /// Reads what PlayerPrefs keeps; a new player gets a new id.
    /// </summary>
    public static void Load()
    {
        // GetString returns an empty string for a missing key, whose length 0 fails the check
        // below and makes a new id.
        id_uniq = PlayerPrefs.GetString("id_uniq");
        // Any kept id of another length is replaced as well, which changes the default player name
        // built from it.
        if (id_uniq.Length != 4)
        {
            id_uniq = RandomId(4);
            // Stored at once so the same id comes back on the next run.
            PlayerPrefs.SetString("id_uniq", id_uniq);
        }
        // Session id: a random character, the version digit, the TNet game port id (1-5) and the
        // Photon region id (0-4), as NameToPlayerData reads them.
        id_session = RandomId(1) + GAME_VERSION + UnityEngine.Random.Range(1, 6) + UnityEngine.Random.Range(0, 5);

        // A missing key reads as 0, which SaveGameOptions treats as a random side.
        opt_side = PlayerPrefs.GetInt("opt_side");
        opt_time_limit = PlayerPrefs.GetInt("opt_time_limit");
        opt_time_movemax = PlayerPrefs.GetInt("opt_time_movemax");
        opt_checkers_rules = PlayerPrefs.GetInt("opt_checkers_rules", 1);
        style = PlayerPrefs.GetInt("style");
        style_board = PlayerPrefs.GetInt("board");
        style_pieces = PlayerPrefs.GetInt("pieces");

        pref_soundVolume = PlayerPrefs.GetFloat("pref_soundVolume", 1f);
        pref_pieces_speed = PlayerPrefs.GetFloat("pref_pieces_speed", 0.5f);
        pref_pieces_showMoves = PlayerPrefs.GetInt("pref_pieces_showMoves", 1);
        pref_checkMoves = PlayerPrefs.GetInt("pref_checkMoves");
        pref_doubleCklick = PlayerPrefs.GetInt("pref_doubleCklick");
        pref_cam_3dMode = PlayerPrefs.GetInt("pref_cam_3dMode");
        pref_cam_portraitMode = PlayerPrefs.GetInt("pref_cam_portraitMode");

        userInfo_done = PlayerPrefs.GetInt("userInfo_done");
        elo = PlayerPrefs.GetInt("elo", 1200);
        wins_online = PlayerPrefs.GetInt("wins_online");
        draws_online = PlayerPrefs.GetInt("draws_online");
        looses_online = PlayerPrefs.GetInt("looses_online");
        game_total_starts = PlayerPrefs.GetInt("game_total_starts");
        ai_elo = PlayerPrefs.GetInt("ai_elo", 1200);
        defauilt_ai_level = PlayerPrefs.GetInt("defauilt_ai_level", 3);

        loc_code = PlayerPrefs.GetString("loc_code");
        loc_city = PlayerPrefs.GetString("loc_city");
        loc_lat = PlayerPrefs.GetFloat("loc_lat");
        loc_lon = PlayerPrefs.GetFloat("loc_lon");
        loc_request_tried = PlayerPrefs.GetInt("loc_request_tried") == 1;

        // A missing lang_selected key reads as 0, so the language is ENG until 1 is chosen.
        lang = GetLangSelected() == 1 ? "RUS" : "ENG";
    }

    /// <summary>
    /// Range with int bounds excludes the upper one, so each of the 62 characters can be drawn.
    /// </summary>
    static string RandomId(int len)
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        string s = string.Empty;
        for (int i = 0; i < len; i++)
        {
            s += chars[UnityEngine.Random.Range(0, chars.Length)];
        }
        return s;
    }

    //
    // MODE, SIDE, HOST
    //

    public static GameMode GetGameMode() { return game_mode; }
    public static void SetGameMode(GameMode mode) { game_mode = mode; }

    public static int GetSide() { return side; }
    public static void SetSide(int _side) { side = _side; }

    public static void MakeHost(bool host) { is_host = host; }
    public static bool IsHost() { return is_host; }

    /// <summary>
    /// Eight characters: the kept four plus this run's four.
    /// </summary>
    public static string GetPlayerUniq() { return id_uniq + id_session; }
    public static string GetOtherUniq() { return other_uniq; }
    public static void SetOtherUniq(string uniq) { other_uniq = uniq; }

    public static void SetOpponentElo(int _elo) { opponent_elo = _elo; }
    public static void SetOpponentGamever(int gamever) { opponent_gamever = gamever; }
    public static int GetOpponentGamever() { return opponent_gamever; }

    public static void SetPhAlternative(bool state) { ph_alternative = state; }
    public static bool GetPhAlternative() { return ph_alternative; }
    public static void SetRoomToJounAutomach(string room) { room_to_join_automach = room; }
    public static string GetRoomToJounAutomach() { return room_to_join_automach; }

    /// <summary>
    /// Server-side calls go through the main TNet port (-1) and this session's Photon region; an
    /// online game through this session's own TNet game port.
    /// </summary>
    public static int GetPortID(NetConnector.NetType n_type, bool server)
    {
        if (n_type == NetConnector.NetType.Tnet)
        {
            // With id_session "k132", TNet game traffic gets port id 3 ('3' minus '0') and Photon
            // region 2; the positions hold only while GAME_VERSION is a single digit.
            return server ? -1 : id_session[2] - '0';
        }
        // The fourth character was drawn from 0 to 4, so the Photon id stays in that range.
        return id_session[3] - '0';
    }

    //
    // GAME OPTIONS
    //

    public static int GetTimeMoveMax() { return opt_time_movemax; }
    public static void SetTimeMoveMax(int value) { opt_time_movemax = value; }

    /// <summary>
    /// Memory only; SaveGameOptions writes them to PlayerPrefs.
    /// </summary>
    public static void SetTimer(int time_limit, int time_movemax)
    {
        opt_time_limit = time_limit;
        opt_time_movemax = time_movemax;
    }

    /// <summary>
    /// Keeps the game options; with pick_side the side of the game is taken from opt_side, 0
    /// picking white or black at random.
    /// </summary>
    public static void SaveGameOptions(bool pick_side)
    {
        // Without pick_side the current side stays as it is.
        if (pick_side)
        {
            // opt_side 0 gives WHITE or BLACK with equal chance; opt_side -1 gives BLACK.
            side = opt_side != 0 ? opt_side : (UnityEngine.Random.Range(0, 2) == 0 ? WHITE : BLACK);
        }
        // opt_side itself is not written here; SaveOptSide keeps it.
        PlayerPrefs.SetInt("opt_time_limit", opt_time_limit);
        PlayerPrefs.SetInt("opt_time_movemax", opt_time_movemax);
        PlayerPrefs.SetInt("opt_checkers_rules", opt_checkers_rules);
        // ApplyGameOptions ends with PlayerPrefs.Save, which also flushes the three keys set
        // above.
        ApplyGameOptions();
    }

    public static void ApplyGameOptions()
    {
        PlayerPrefs.SetInt("style", style);
        PlayerPrefs.SetInt("board", style_board);
        PlayerPrefs.SetInt("pieces", style_pieces);
        PlayerPrefs.SetInt("ai_elo", ai_elo);
        PlayerPrefs.SetInt("defauilt_ai_level", defauilt_ai_level);
        PlayerPrefs.Save();
    }

    public static void SaveOptSide()
    {
        PlayerPrefs.SetInt("opt_side", opt_side);
        PlayerPrefs.Save();
    }

    public static void SaveSettings()
    {
        PlayerPrefs.SetFloat("pref_soundVolume", pref_soundVolume);
        PlayerPrefs.SetFloat("pref_pieces_speed", pref_pieces_speed);
        PlayerPrefs.SetInt("pref_pieces_showMoves", pref_pieces_showMoves);
        PlayerPrefs.SetInt("pref_checkMoves", pref_checkMoves);
        PlayerPrefs.SetInt("pref_doubleCklick", pref_doubleCklick);
        PlayerPrefs.SetInt("pref_cam_3dMode", pref_cam_3dMode);
        PlayerPrefs.SetInt("pref_cam_portraitMode", pref_cam_portraitMode);
        PlayerPrefs.Save();
    }

    //
    // PLAYER PROFILE
    //

    /// <summary>
    /// The player's own name, or with opponent set the opponent's.
    /// </summary>
    public static string GetPlayerName(bool opponent)
    {
        if (opponent)
        {
            return p2_player_name;
        }
        // Without a kept name the default is "Player_" followed by the four-character id.
        return PlayerPrefs.GetString("player_name", "Player_" + id_uniq);
    }

    /// <summary>
    /// The profile screen calls this only with a trimmed, non-empty name, so an empty entry leaves
    /// the old name.
    /// </summary>
    public static void SetPlayerName(string name)
    {
        PlayerPrefs.SetString("player_name", name);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 0 to 2; the opponent's is not known on this side.
    /// </summary>
    public static int GetPlayerGender(bool opponent)
    {
        // The profile screen uses the stored value as an index into its three toggles, so it has
        // to stay 0 to 2.
        return opponent ? 0 : PlayerPrefs.GetInt("player_gender");
    }

    /// <summary>
    /// No Save here; SetUserInfoDone saves after the profile screen has set its values.
    /// </summary>
    public static void SetPlayerGender(int gender)
    {
        PlayerPrefs.SetInt("player_gender", gender);
    }

    /// <summary>
    /// With no stored value the city counts as shown.
    /// </summary>
    public static bool GetCityState() { return PlayerPrefs.GetInt("city_state", 1) == 1; }

    public static void SetCityState(bool state)
    {
        PlayerPrefs.SetInt("city_state", state ? 1 : 0);
    }

    public static void SetUserInfoDone()
    {
        userInfo_done = 1;
        PlayerPrefs.SetInt("userInfo_done", 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Connection stability in percent as the lobby shows it: what the server's penalty leaves.
    /// </summary>
    public static int GetLanp() { return Mathf.Clamp(100 - penalty_points, 0, 100); }

    //
    // LANGUAGE
    //

    public static bool IsLangNeedChange() { return !PlayerPrefs.HasKey("lang_selected"); }
    /// <summary>
    /// Returns 0 when nothing is stored, the same as choosing ENG.
    /// </summary>
    public static int GetLangSelected() { return PlayerPrefs.GetInt("lang_selected"); }

    public static void SetLangSelected(int lang_id)
    {
        PlayerPrefs.SetInt("lang_selected", lang_id);
        PlayerPrefs.Save();
        // Any id but 1 gives ENG, the same rule Load uses.
        lang = lang_id == 1 ? "RUS" : "ENG";
    }

    //
    // LOCATION
    //

    public static bool IsLocAvailable() { return loc_code != string.Empty; }
    public static bool IsLocatioRequestTried() { return loc_request_tried; }
    public static string GetLocationCode() { return loc_code; }
    public static string GetLocCity() { return loc_city; }
    /// <summary>
    /// x holds the latitude and y the longitude; both read 0 until a location is stored.
    /// </summary>
    public static Vector2 GetLocLatLong() { return new Vector2(loc_lat, loc_lon); }

    /// <summary>
    /// The location comes with the registration answer; this starts registration if needed.
    /// </summary>
    public static void OnLocationRequest()
    {
        // Marked and saved before the connection change, so it reads as tried in later runs
        // whether or not an answer arrives.
        loc_request_tried = true;
        PlayerPrefs.SetInt("loc_request_tried", 1);
        PlayerPrefs.Save();
        // Without a connector instance only the flag is set.
        if (NetConnector.instance != null)
        {
            NetConnector.instance.SetNetConnection(NetConnector.ConnectionType.DISCONNECTED);
        }
    }

    /// <summary>
    /// Logs nothing until a location is known.
    /// </summary>
    public static void CountryLangExistance()
    {
        if (IsLocAvailable())
        {
            SetLogScreen("COUNTRY_LANG " + loc_code + " " + LangInternational.instance.IsCountryCodeHasLang(loc_code));
        }
    }

    /// <summary>
    /// The player's country code, or the opponent's (from its language when it sent none); "_u"
    /// when unknown.
    /// </summary>
    public static string GetFlagCode(bool opponent)
    {
        // With the opponent's flag code empty and opponent_lang "ENG" the code becomes "uk"; any
        // other language gives an empty code and so "_u".
        string code = opponent ? opponent_flagCode : loc_code;
        // The null check keeps a null opponent_lang from reaching the comparisons.
        if (opponent && string.IsNullOrEmpty(code) && opponent_lang != null)
        {
            code = opponent_lang == "RUS" ? "ru" : opponent_lang == "ENG" ? "uk" : string.Empty;
        }
        return string.IsNullOrEmpty(code) ? "_u" : code;
    }

    public static bool IpAwait() { return !ip_set; }
    public static string GetIP() { return ip; }

    public static void SetIP(string _ip)
    {
        ip = _ip;
        ip_set = true;
    }

    //
    // TIME AND REGISTRATION
    //

    public static long GetAbsoluteTime() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

    public static float GetDisconnectionTimeoutTn() { return disconnection_timeout_tn; }
    public static float GetDisconnectionTimeoutSelf() { return disconnection_timeout_self; }
    public static float GetDisconnectionTimeoutOpp() { return disconnection_timeout_opponent; }
    public static float GetBackupTimeout() { return backup_timeout; }
    public static float GetTimeStartupDelay() { return time_startup_delay; }

    public static string GetGameVersionCurrentFormatted(bool prefix)
    {
        return (prefix ? "v" : string.Empty) + GAME_VERSION_FORMATTED;
    }

    /// <summary>
    /// photon only changes the log text; every server value is copied on each call, while the
    /// location and registration steps are guarded.
    /// </summary>
    public static void OnServerRegistered(bool photon, int _penalty_points, bool _ads_fs2_beforeGO_enabled,
        bool _automach_available, float _automach_tWait, bool _notificationRate_skipAds, bool _gameversion_production, bool _report_short_mode,
        string location_country, string location_city, int location_lang_id, float location_lat, float location_lon,
        bool _ads_fs1_cache_cb, bool _ads_fs1_cache_admob, bool _ads_fs1_cache_unityAds, bool _ads_fs2_cache_cb, bool _ads_fs2_cache_admob, bool _ads_fs2_cache_unityAds,
        float _disconnection_timeout_tn, float _disconnection_timeout_self, float _disconnection_timeout_opponent, float _backup_timeout, float _time_startup_delay,
        float _rate_notification_period, int _chat_useServerside, float _lobby_list_timeout, int _appVersion_latest, string _appVersion_latest_formated,
        int _disconnection_timeout, int _powersave_framerate, int _ads_fs1_enabled, int _ads_fs1_type, int _ads_fs1_interval,
        int _ads_fs2_enabled, int _ads_fs2_type, int _ads_fs2_interval, int _ads_banner_enabled,
        int _engine_shredder_ok, int _engine_valil_ok, int _engine_default_overrideLevel)
    {
        // The penalty takes effect at once in GetLanp and in later rating updates.
        penalty_points = _penalty_points;
        ads_fs2_beforeGO_enabled = _ads_fs2_beforeGO_enabled;
        automach_available = _automach_available;
        automach_tWait = _automach_tWait;
        notificationRate_skipAds = _notificationRate_skipAds;
        gameversion_production = _gameversion_production;
        report_short_mode = _report_short_mode;
        ads_fs1_cache_cb = _ads_fs1_cache_cb;
        ads_fs1_cache_admob = _ads_fs1_cache_admob;
        ads_fs1_cache_unityAds = _ads_fs1_cache_unityAds;
        ads_fs2_cache_cb = _ads_fs2_cache_cb;
        ads_fs2_cache_admob = _ads_fs2_cache_admob;
        ads_fs2_cache_unityAds = _ads_fs2_cache_unityAds;
        // From here the timeout getters return the server's values instead of the working
        // defaults.
        disconnection_timeout_tn = _disconnection_timeout_tn;
        disconnection_timeout_self = _disconnection_timeout_self;
        disconnection_timeout_opponent = _disconnection_timeout_opponent;
        backup_timeout = _backup_timeout;
        time_startup_delay = _time_startup_delay;
        rate_notification_period = _rate_notification_period;
        chat_useServerside = _chat_useServerside;
        lobby_list_timeout = _lobby_list_timeout;
        appVersion_latest = _appVersion_latest;
        appVersion_latest_formated = _appVersion_latest_formated;
        disconnection_timeout = _disconnection_timeout;
        powersave_framerate = _powersave_framerate;
        ads_fs1_enabled = _ads_fs1_enabled;
        ads_fs1_type = _ads_fs1_type;
        ads_fs1_interval = _ads_fs1_interval;
        ads_fs2_enabled = _ads_fs2_enabled;
        ads_fs2_type = _ads_fs2_type;
        ads_fs2_interval = _ads_fs2_interval;
        ads_banner_enabled = _ads_banner_enabled;
        engine_shredder_ok = _engine_shredder_ok;
        engine_valil_ok = _engine_valil_ok;
        engine_default_overrideLevel = _engine_default_overrideLevel;

        // The location is taken once; a known one is kept.
        if (!IsLocAvailable() && !string.IsNullOrEmpty(location_country))
        {
            // A first location overwrites nothing; one stored from an earlier run keeps precedence
            // over any later answer.
            loc_code = location_country;
            loc_city = location_city;
            loc_lat = location_lat;
            loc_lon = location_lon;
            // Kept in PlayerPrefs so Load restores the location in later runs without a new
            // answer.
            PlayerPrefs.SetString("loc_code", loc_code);
            PlayerPrefs.SetString("loc_city", loc_city);
            PlayerPrefs.SetFloat("loc_lat", loc_lat);
            PlayerPrefs.SetFloat("loc_lon", loc_lon);
            PlayerPrefs.Save();
        }

        if (!registered)
        {
            // Set before logging, so repeated answers log REGISTERED only once.
            registered = true;
            SetLogScreen("REGISTERED " + (photon ? "PH" : "TN"));
            // Registration done: the relays are released until a menu asks for a connection.
            if (NetConnector.instance != null && NetConnector.instance.GetConnectionType() == NetConnector.ConnectionType.REGISTER)
            {
                // Only a connector still in REGISTER is switched; one a menu already moved to
                // another type keeps it.
                NetConnector.instance.SetNetConnection(NetConnector.ConnectionType.DISCONNECTED);
            }
        }
    }

    /// <summary>
    /// Counts the game start once a run and starts registration.
    /// </summary>
    public static void OnMainMenu()
    {
        if (!main_menu_counted)
        {
            main_menu_counted = true;
            // Saved at once, so the count survives a run that ends early.
            game_total_starts++;
            PlayerPrefs.SetInt("game_total_starts", game_total_starts);
            PlayerPrefs.Save();
        }
        // Runs on every call, counted or not.
        NetConnector.instance.SetNetConnection(NetConnector.ConnectionType.DISCONNECTED);
    }

    //
    // RATING
    //

    /// <summary>
    /// Called as a game starts: its outcome, draw offers and counts start afresh.
    /// </summary>
    public static void OnGameStart()
    {
        // Clears both guards, so RatingStats and OnGameDone can each act once again in the new
        // game.
        gmaeOutcome_saved = false;
        game_counted = false;
        elo_delta = 0;
        draw_offers = new int[2];
        game_in_progress = true;
    }
    /// <summary>
    /// Reset by OnGameStart and set by OnGameDone, keeping one count per game.
    /// </summary>
    static bool game_counted;

    /// <summary>
    /// Elo update against the online opponent's or the AI's rating (K 32), applied once a game;
    /// the penalty points come off when the penalty condition holds.
    /// </summary>
    public static int RatingStats(int game_outcome, bool penalty)
    {
        // A second call in the same game returns the first result and leaves the rating as it is.
        if (gmaeOutcome_saved)
        {
            return elo_delta;
        }
        int other = game_mode == GameMode.Online ? opponent_elo : ai_elo;
        // Expected score: at elo 1200 against 1400, 10 to the power 0.5 is about 3.162, giving 1 /
        // 4.162, about 0.240.
        float expected = 1f / (1f + Mathf.Pow(10f, (other - elo) / 400f));
        // Maps outcome 1, 0 and -1 to score 1, 0.5 and 0.
        float score = (game_outcome + 1) / 2f;
        // With the numbers above a win gives round(32 × 0.760) = 24 and a loss round(-7.68) = -8.
        elo_delta = Mathf.RoundToInt(32f * (score - expected));
        if (penalty)
        {
            // With 10 penalty points that loss becomes -18.
            elo_delta -= penalty_points;
        }
        // The rating never falls below 0, though elo_delta keeps the full change.
        elo = Mathf.Max(0, elo + elo_delta);
        gmaeOutcome_saved = true;
        PlayerPrefs.SetInt("elo", elo);
        PlayerPrefs.Save();
        return elo_delta;
    }

    /// <summary>
    /// A resign in an online game costs the server's penalty points.
    /// </summary>
    public static bool PaneltyCondition()
    {
        // Each step is checked in turn, so a missing connector or manager yields false instead of
        // an exception.
        return game_mode == GameMode.Online && NetConnector.instance != null && NetConnector.instance.chessManager != null
            && NetConnector.instance.chessManager.game_condition == CheckersManager.GameCondition.PLAYER_RESIGNED;
    }

    /// <summary>
    /// Counts a finished online game once (outcome 1 won, 0 drawn, -1 lost); anything else is a
    /// game with no outcome yet.
    /// </summary>
    public static void OnGameDone(int game_outcome)
    {
        // Cleared first, so any outcome or mode ends the game in progress.
        game_in_progress = false;
        // An outcome outside -1 to 1 returns here without setting game_counted, so a later valid
        // outcome can still be counted.
        if (game_counted || game_mode != GameMode.Online || game_outcome < -1 || game_outcome > 1)
        {
            return;
        }
        game_counted = true;
        // RatingStats applies its own guard, so a rating already saved in this game is not changed
        // again.
        RatingStats(game_outcome, PaneltyCondition());
        if (game_outcome == 1) wins_online++;
        if (game_outcome == 0) draws_online++;
        if (game_outcome == -1) looses_online++;
        PlayerPrefs.SetInt("wins_online", wins_online);
        PlayerPrefs.SetInt("draws_online", draws_online);
        PlayerPrefs.SetInt("looses_online", looses_online);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// true reads index 1, incoming; false reads the player's own offers.
    /// </summary>
    public static int GetDrawOfferCount(bool incoming) { return draw_offers[incoming ? 1 : 0]; }
    public static void AddDrawOffer(bool incoming) { draw_offers[incoming ? 1 : 0]++; }

    public static void LeaderboardScore(int board_id)
    {
        // Board 0 submits the rating under "elo"; any other id submits the online wins under
        // "wins".
        Prime31.PlayGameServices.submitScore(board_id == 0 ? "elo" : "wins", board_id == 0 ? elo : wins_online);
    }

    public static int GetSignedIn() { return PlayerPrefs.GetInt("signed_in"); }

    //
    // RATE NOTICE
    //

    /// <summary>
    /// Shown from the fifth start on, until rated (1) or skipped (-1); "later" (2) waits the
    /// server's period in starts.
    /// </summary>
    public static bool GetRateNotificationState()
    {
        // A missing key reads as 0, the state of a player who has neither rated nor answered.
        int state = PlayerPrefs.GetInt("rate_state");
        if (state == 0)
        {
            // With game_total_starts counted from 1, the fifth start is the first to show it.
            return game_total_starts >= 5;
        }
        if (state == 2)
        {
            // Asked "later" at start 8 with period 5: start 12 gives 4, not shown; start 13 gives
            // 5, shown.
            return game_total_starts - PlayerPrefs.GetInt("rate_starts") >= rate_notification_period;
        }
        // States 1 and -1, and any other value, never show it again.
        return false;
    }

    public static void OnRateNotification(int state)
    {
        PlayerPrefs.SetInt("rate_state", state);
        // Kept with every state, though only state 2 reads it.
        PlayerPrefs.SetInt("rate_starts", game_total_starts);
        PlayerPrefs.Save();
    }

    //
    // CHAT
    //

    public static void ChatBan(float period)
    {
        // The end time in Unix seconds is stored as text, since PlayerPrefs has no long type; a
        // fractional period is cut off.
        PlayerPrefs.SetString("chat_ban_until", (GetAbsoluteTime() + (long)period).ToString());
        PlayerPrefs.Save();
    }

    public static bool GetChatBanState()
    {
        long until;
        // A missing or unparsable value counts as no ban; the ban ends once the current time
        // reaches the stored one.
        return long.TryParse(PlayerPrefs.GetString("chat_ban_until"), out until) && GetAbsoluteTime() < until;
    }

    public static bool GetDeveloperState()
    {
        return NetConnector.instance != null && NetConnector.instance.DEVELOPER_MODE;
    }

    //
    // FULL VERSION AND ADS
    //

    public static int GetPuser() { return PlayerPrefs.GetInt("puser"); }

    public static void ActivateFullVersion()
    {
        PlayerPrefs.SetInt("puser", 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// True when a full-screen ad is shown; never for the full version.
    /// </summary>
    public static bool AdShowFullscreen(int place)
    {
        // The full version returns before readiness is checked, so no counter changes.
        if (GetPuser() == 1)
        {
            return false;
        }
        if (!Advertisement.IsReady())
        {
            // Place 1 counts under ads1; any other place under ads2.
            if (place == 1) log_ads1_uni_failed++; else log_ads2_uni_failed++;
            return false;
        }
        Advertisement.Show();
        if (place == 1) log_ads1_uni_showed++; else log_ads2_uni_showed++;
        return true;
    }

    /// <summary>
    /// True when a banner is on screen; never for the full version.
    /// </summary>
    public static bool AdsBannerShow(bool show)
    {
        // Every condition has to hold; show false returns false before the others are checked.
        return show && GetPuser() != 1 && ads_banner_enabled == 1 && Advertisement.IsReady();
    }

    public static void LogAdsCacheInfo(int place)
    {
        // Reports only the showed and failed counters of the place; any place but 1 reads the ads2
        // counters.
        SetLogScreen("ADS" + place + " SHOWED " + (place == 1 ? log_ads1_uni_showed : log_ads2_uni_showed)
            + " FAILED " + (place == 1 ? log_ads1_uni_failed : log_ads2_uni_failed));
    }

    public static void SetLogScreen(string screen)
    {
        // Unity's object test makes a missing or destroyed instance skip the log.
        if (GoogleAnalytics.instance)
        {
            GoogleAnalytics.instance.LogScreen(screen);
        }
    }
}
