/*
 * Builds the menu scene in code: first the objects that stand alone, then a shared MenuManager
 * whose ten screens each get a panel, a MenuScreen and the screen's own script, each registered in
 * Inspector.shared so that later fills point at it. Fields that need a particular layout are set
 * by hand before Inspector.Fill runs, because Fill only fills references that are still empty.
 * After the fills, toggles get groups, sliders and toggles get change handlers, and panels that
 * start hidden are switched off. Show reports the screens, popups and panels that are active.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Scene 0, the menu, as the engine loads it: the objects that survive loads, the menu manager
/// and its ten screens (in the order MenuManager.Start lists them), popups and the buy panel.
/// </summary>
public static class Scene0
{
    /// <summary>
    /// Index i builds the screen with MenuName i + 1, so this order, the titles array and the
    /// menuMain…menuAutomatch2 assignments below must stay in step.
    /// </summary>
    static readonly Type[] screens = { typeof(MenuMain), typeof(MenuGame), typeof(MenuAI), typeof(MenuOnline), typeof(MenuSettings),
        typeof(MenuUserInfo), typeof(MenuInitialSettings), typeof(MenuTimeControl), typeof(MenuAutomatch), typeof(MenuAutomatch2) };
    static readonly string[] titles = { "<title_main>", "<title_game>", "<title_ai>", "<title_online>", "<title_settings>",
        "<title_profile>", "<title_language>", "<title_time_control>", "<title_automatch>", "<title_automatch>" };

    public static void Build()
    {
        // Kept across loads; a second copy destroys itself in Awake.
        LangInternational lang = Inspector.Add<LangInternational>("LangInternational", null);
        // The strings file is read from a Resources folder beside the program's base directory.
        lang.strings_xml = new TextAsset { path = Path.Combine(AppContext.BaseDirectory, "Resources", "strings.xml") };
        lang.color_3Def = new[] { Color.white, new Color(1f, 0.8f, 0.2f), Color.green };
        Inspector.Add<GoogleAnalytics>("GoogleAnalytics", null);
        NetConnector net = Inspector.Add<NetConnector>("NetConnector", null);
        net.DEVELOPER_MODE = false;
        Inspector.Add<NetworkManager>("NetworkManager", null);
        Inspector.Add<PhotonNetworkManager>("PhotonNetworkManager", null);
        Inspector.Add<RFC_Manager>("RFC_Manager", null);

        // Shared before any Fill, so every MenuManager reference that a later fill makes points at
        // this one manager.
        MenuManager manager = Inspector.Share(new GameObject("MenuManager").AddComponent<MenuManager>());
        Transform root = manager.transform;
        manager.menuScreen = new MenuScreen[screens.Length];
        Component[] menus = new Component[screens.Length];
        for (int i = 0; i < screens.Length; i++)
        {
            GameObject g = Inspector.Object("screen_" + (MenuManager.MenuName)(i + 1), root);
            g.AddComponent<UIPanel>();
            MenuScreen screen = manager.menuScreen[i] = g.AddComponent<MenuScreen>();
            screen.menu_id = (MenuManager.MenuName)(i + 1);
            screen.menuManager = manager;
            // Back and forward are turned off only for screen 0 (MenuMain) and screen 6
            // (MenuInitialSettings).
            screen.button_back_available = screen.button_forward_available = i != 0 && i != 6;
            // Filled after menu_id and menuManager are set, so Fill leaves these two and fills
            // only the rest.
            Inspector.Fill(screen);
            menus[i] = g.AddComponent(screens[i]);
            // Registering each script means that references of its type anywhere else in the scene
            // point at this screen rather than at a new object.
            Inspector.shared[screens[i]] = menus[i];
            Label(titles[i], g.transform);
        }
        manager.menuMain = (MenuMain)menus[0];
        manager.menuGame = (MenuGame)menus[1];
        manager.menuAi = (MenuAI)menus[2];
        manager.menuOnline = (MenuOnline)menus[3];
        manager.menuSettings = (MenuSettings)menus[4];
        manager.menuUserInfo = (MenuUserInfo)menus[5];
        manager.menuLang = (MenuInitialSettings)menus[6];
        manager.menuTimeControl = (MenuTimeControl)menus[7];
        manager.menuAutomatch1 = (MenuAutomatch)menus[8];
        manager.menuAutomatch2 = (MenuAutomatch2)menus[9];
        // Gives the language menu the MenuScreen of its own index, 6.
        manager.menuLang.menuScreen = manager.menuScreen[6];

        // The request popups sit beside the online screen, which they dim; each shows a lobby row.
        manager.requsetPlay_Rx = Popup("popup_request_rx", manager, "<request_to_play>");
        manager.requsetPlay_Tx = Popup("popup_request_tx", manager, "<request_sent>");
        MenuOnline online = manager.menuOnline;
        online.requset_tx_mode = Inspector.Add<mItem_Modes>("request_mode", manager.requsetPlay_Tx.transform);
        online.requset_tx_mode.mode_root = new[] { Label("<request_waiting>", online.requset_tx_mode.transform).gameObject, Label("<request_declined>", online.requset_tx_mode.transform).gameObject };
        ScrollManager scroll = Inspector.Add<ScrollManager>("scroll", online.transform);
        online.scroll = scroll;
        // Each row prefab is placed under the popup or list that shows it; the scroll is filled
        // only afterwards, so these rows stay.
        scroll.pfb_playerEntry_rx = Row("entry_rx", manager.requsetPlay_Rx.transform);
        scroll.pfb_playerEntry_tx = Row("entry_tx", manager.requsetPlay_Tx.transform);
        scroll.pfb_playerEntry = Row("entry_player", scroll.transform);
        Inspector.Fill(scroll);
        manager.menuAutomatch2.entry = Row("entry_match", manager.menuAutomatch2.transform);

        // Three empty slots; Fill fills the null slots of an existing array, so the menu gets
        // three sliders instead of DefaultArraySize (2).
        manager.menuTimeControl.time_slider = new UISlider[3];
        // The screens are filled first and the manager last; its screen fields are already set, so
        // only its other references are created.
        foreach (Component m in menus) Inspector.Fill(m);
        Inspector.Fill(manager);
        // This needs the manager's fx_fade, so it follows the manager's Fill.
        manager.fx_fade.menuManager = manager;

        // Numbers 1 to 6 give each option set its own group, so toggles in different sets never
        // act as one group.
        Group(manager.menuGame.opt_color, 1);
        Group(manager.menuGame.opt_style, 2);
        Group(manager.menuGame.opt_style_board, 3);
        Group(manager.menuGame.opt_style_pieces, 4);
        Group(manager.menuTimeControl.tgl_rules, 5);
        Group(manager.menuUserInfo.opt_gender, 6);
        // Labels go on the first two rule toggles only, which Fill's default of two slots always
        // provides.
        Label("<english_checkers_short>", manager.menuTimeControl.tgl_rules[0].transform);
        Label("<russian_shashki_short>", manager.menuTimeControl.tgl_rules[1].transform);
        MenuGame game = manager.menuGame;
        // With these handlers, changing a toggle through the set command runs the same code a tap
        // would.
        foreach (UIToggle t in game.opt_color) EventDelegate.Add(t.onChange, game.ColorChanged);
        foreach (UIToggle t in game.opt_style) EventDelegate.Add(t.onChange, game.StyleChanged);
        foreach (UIToggle t in game.opt_style_board) EventDelegate.Add(t.onChange, game.StyleBoardChanged);
        foreach (UIToggle t in game.opt_style_pieces) EventDelegate.Add(t.onChange, game.StylePiecesChanged);
        MenuAutomatch auto = manager.menuAutomatch1;
        Name(auto.lbl_time_vaue[0], "<min_move_short>");
        Name(auto.lbl_time_vaue[1], "<min_player_short>");
        foreach (UISlider s in auto.time_slider_min) EventDelegate.Add(s.onChange, auto.OnValueChangeMin);
        foreach (UISlider s in auto.time_slider_max) EventDelegate.Add(s.onChange, auto.OnValueChangeMax);
        EventDelegate.Add(auto.elo_slider_min.onChange, auto.OnValueChangeMin);
        EventDelegate.Add(auto.elo_slider_max.onChange, auto.OnValueChangeMax);
        // Each language button gets a label child.
        foreach (GameObject b in manager.menuLang.buttons) Inspector.Add<UILabel>("lang_lable", b.transform);

        // Shown only when their code asks.
        manager.load_level_screen.SetActive(false);
        manager.panel_RateGame.SetActive(false);
        manager.panel_LangSelect.SetActive(false);
        manager.fade_bg.gameObject.SetActive(false);
        manager.requsetPlay_Rx.gameObject.SetActive(false);
        manager.requsetPlay_Tx.gameObject.SetActive(false);

        Label("<one_player>", manager.menuMain.transform);
        Label("<two_players>", manager.menuMain.transform);
        Label("<play_online>", manager.menuMain.transform);
        OpenIAB_Master buy = Inspector.Add<OpenIAB_Master>("OpenIAB_Master", manager.menuMain.transform);
        // The buy code and the main menu share one buy button.
        buy.btn_buyMain = manager.menuMain.button_buy;
        // The message labels are moved under panel_buy, so hiding the panel also hides them.
        foreach (UILabel l in buy.message_lable) l.transform.SetParent(buy.panel_buy.transform);
        buy.panel_buy.SetActive(false);
    }

    static Fx_PanelAlpha Popup(string name, MenuManager manager, string title)
    {
        Fx_PanelAlpha p = Inspector.Object(name, manager.transform).AddComponent<Fx_PanelAlpha>();
        p.menuShared = manager;
        p.panel = p.gameObject.AddComponent<UIPanel>();
        // menuScreen[3] is the online screen in the screens order, so the popup dims that screen's
        // panel.
        p.panel_to_disable = manager.menuScreen[3].GetComponent<UIPanel>();
        Label(title, p.transform);
        return p;
    }

    static mItem_PlayerEntry Row(string name, Transform parent)
    {
        mItem_PlayerEntry e = Inspector.Add<mItem_PlayerEntry>(name, parent);
        // Three background colours and three colours for the second set, one for each of the row's
        // states.
        e.bg_colors = new[] { new Color(0.2f, 0.4f, 0.8f, 1f), new Color(0.3f, 0.3f, 0.3f, 0.8f), new Color(0.6f, 0.2f, 0.2f, 0.8f) };
        e.lan_color = new[] { Color.green, new Color(1f, 0.8f, 0.2f), Color.red };
        e.color_curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        return e;
    }

    static LangItem Label(string id, Transform parent)
    {
        return Inspector.Add<LangItem>(id, parent);
    }

    static void Name(LangItem item, string id)
    {
        // Renames the existing label object to the id and turns on dynamic_prefix, rather than
        // adding a new label.
        item.name = id;
        item.dynamic_prefix = true;
    }

    static void Group(UIToggle[] toggles, int group)
    {
        foreach (UIToggle t in toggles) t.group = group;
    }

    /// <summary>
    /// Prints one line for each active screen, then the pending state, open popup, rate, loading
    /// and buy panels, and the main menu's active load-game icons, if any.
    /// </summary>
    public static void Show(TextWriter s)
    {
        MenuManager manager = (MenuManager)Host.Find("MenuManager");
        foreach (MenuScreen m in manager.menuScreen)
            if (m.gameObject.activeInHierarchy) s.WriteLine("  screen " + m.menu_id);
        if (manager.menuLang.root_Pending.activeInHierarchy) s.WriteLine("  waiting for the location");
        if (manager.popup_opened != MenuManager.PopUpMenu.NONE) s.WriteLine("  popup " + manager.popup_opened);
        if (manager.panel_RateGame.activeInHierarchy) s.WriteLine("  rate panel");
        if (manager.load_level_screen.activeInHierarchy) s.WriteLine("  loading");
        OpenIAB_Master buy = (OpenIAB_Master)Host.Find("OpenIAB_Master");
        if (buy.panel_buy.activeInHierarchy) s.WriteLine("  buy panel");
        MenuMain main = manager.menuMain;
        string icons = Host.Marks(main, "loadGameIcon_1p", "loadGameIcon_2p");
        if (icons != string.Empty) s.WriteLine("  " + icons);
    }
}
