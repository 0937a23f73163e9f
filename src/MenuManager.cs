/*
 * Central navigator for the menu scene. It tracks the open menu and the one closed before it, and
 * chains the screens together. Buttons set button_action_next and target_menu, then call
 * CloseMenu, which closes the MenuScreen and records prev_menu_opened. OnMenuClosed receives the
 * id of the menu that finished closing and picks the next screen from that id, the game mode and
 * those flags. OpenMenu shows the matching MenuScreen and notifies its controller. Starting a game
 * goes through LoadLevel, which shows the loading screen and an optional fullscreen ad, and Update
 * loads scene 1 once the ad timer expires.
 */
using UnityEngine;

public class MenuManager : MonoBehaviour {

	/// <summary>
	/// Indexed in MenuName order without NONE: index 0 is MainMenu and index 9 is Automatch2.
	/// OpenMenu and CloseMenu rely on this mapping.
	/// </summary>
	public MenuScreen[]				menuScreen;
	public UIPanel					fade_bg;

	public MenuMain 			menuMain;
	public MenuGame				menuGame;
	public MenuTimeControl		menuTimeControl;
	public MenuOnline			menuOnline;
	public MenuSettings			menuSettings;
	public MenuUserInfo			menuUserInfo;
	public MenuInitialSettings	menuLang;
	public MenuAutomatch		menuAutomatch1;
	public MenuAutomatch2		menuAutomatch2;
	public GameObject			panel_LangSelect;
	public GameObject			panel_RateGame;
	
	
	public MenuAI				menuAi;
	
	public UIButton				back_button;
	
	

	public enum  MenuName {NONE,MainMenu,GameMenu,AIMenue,OnlineMenu,SettingsMenue,ProfileMenue,InitialSettingsMenue, TimeControlMenue,Automatch1,Automatch2};
	private MenuName		current_menu_opened=MenuName.MainMenu;
	/// <summary>
	/// Written by CloseMenu after the screen's own CloseMenu call returns.
	/// </summary>
	private MenuName		prev_menu_opened=MenuName.MainMenu;
	/// <summary>
	/// An extra destination for OnMenuClosed beyond back and forward: Automatch1, Automatch2 or
	/// ProfileMenue. Back, Next and Ok reset it to NONE.
	/// </summary>
	private MenuName		target_menu=MenuName.NONE;


	//Navigation
	private bool			button_action_next;
	public bool				terminate_user_input;

	public GameObject		load_level_screen;
	
	private float			fade_speed_fast=6.0f;


	//POPUP
	public enum PopUpMenu {NONE,BuyPremium,RequsetPlay_Rx,RequsetPlay_Tx };
	public PopUpMenu		popup_opened=PopUpMenu.NONE;
	public Fx_PanelAlpha	requsetPlay_Rx;
	public Fx_PanelAlpha	requsetPlay_Tx;
	
	
	/// <summary>
	/// Set while a popup fade runs, and cleared when OnFadeScreen receives false.
	/// </summary>
	public bool				animation_in_progress=false;






	public Fx_FadeSprite fx_fade;




	void  Start() {

		// All ten screens are deactivated so that only the menu chosen below opens.
		fx_fade.Fade(true, fade_speed_fast);

		//Init
		menuScreen[0].gameObject.SetActive(false);//main menu
		menuScreen[1].gameObject.SetActive(false);//game menu
		menuScreen[2].gameObject.SetActive(false);//ai menu
		menuScreen[3].gameObject.SetActive(false);//online menu
		menuScreen[4].gameObject.SetActive(false);//settings menu
		menuScreen[5].gameObject.SetActive(false);//profile menu
		menuScreen[6].gameObject.SetActive(false);//init menu
		menuScreen[7].gameObject.SetActive(false);//timecntrl
		menuScreen[8].gameObject.SetActive(false);//automatch1
		menuScreen[9].gameObject.SetActive(false);//automatch2


		Debug.Log ("SessionManager.IsLangNeedChange() "+SessionManager.IsLangNeedChange());
		Debug.Log ("SessionManager.IsLocAvailable() "+SessionManager.IsLocAvailable());
		Debug.Log ("SessionManager.IsLocatioRequestTried()"+SessionManager.IsLocatioRequestTried());


		// The language screen comes first if the language must change, or if no location is known
		// and none has been requested yet. Otherwise the rate prompt replaces the main menu while
		// its notification state is set.
		if (SessionManager.IsLangNeedChange() || (!SessionManager.IsLocAvailable() && !SessionManager.IsLocatioRequestTried ())) {

			OpenMenu(MenuName.InitialSettingsMenue);

		} else {
			if(!SessionManager.GetRateNotificationState()) {
				OpenMenu(MenuName.MainMenu);
			} else {
				panel_RateGame.SetActive(true);
			}
		


			// Translation is applied here only on this path, because the language screen
			// translates the items itself.
			LangInternational.instance.TranslateItems(SessionManager.GetLangSelected());

		}
	}
	




	bool loadgame_pending = false;
	float loadgame_pending_time;

	bool screen_ads_pending=false;
	float screen_ads_timer;
	void Update()
	{
	
		// The load delay depends on the start value: PopupOnlineToPlay starts at 0, so loading
		// begins after about one second. AutomachStartGame starts at -1, giving about two seconds.
		if (loadgame_pending) {
			loadgame_pending_time += Time.deltaTime;

			if(loadgame_pending_time>1.0f) {
				loadgame_pending=false;
				LoadLevel();
			}
		}

		// After LoadLevel, scene 1 loads once the ad timer reaches ads_screen_timeMax or
		// GetPuser() returns 1. With no ad shown the timer starts at 9999, so loading follows on
		// the next frame unless ads_screen_timeMax is larger.
		if (screen_ads_pending) {
			screen_ads_timer+=Time.deltaTime;
			if(screen_ads_timer >=SessionManager.ads_screen_timeMax
				|| SessionManager.GetPuser()==1) {
				screen_ads_pending=false;
				Application.LoadLevel(1);
			}
		}

	}




	//Menu stuff
	public	void	OnFadeScreen(bool state) {
		if(!state) {
			animation_in_progress=false;
		}
	}







	/// <summary>
	/// Fades the background out and the requested popup in. BuyPremium only changes popup_opened
	/// and the background.
	/// </summary>
	public void OpenPopup(PopUpMenu type) {
		popup_opened=type;
		animation_in_progress=true;

	
		fx_fade.Fade(false, fade_speed_fast);

		switch(type) {
		case	PopUpMenu.RequsetPlay_Rx:requsetPlay_Rx.Fade(false, fade_speed_fast, true);
			break;
		case	PopUpMenu.RequsetPlay_Tx:requsetPlay_Tx.Fade(false, fade_speed_fast, true);
			break;
		}
	}


	public void ClosePopup(PopUpMenu type) {


		// A close for a popup that is not the one open is ignored, so it cannot hide a different
		// popup.
		if(popup_opened != type)
			return;

		popup_opened=PopUpMenu.NONE;
		animation_in_progress=true;

		
		fx_fade.Fade(true, fade_speed_fast);

		switch(type) {
		case	PopUpMenu.RequsetPlay_Rx:requsetPlay_Rx.Fade(true, fade_speed_fast, true);
			break;
		case	PopUpMenu.RequsetPlay_Tx:requsetPlay_Tx.Fade(true, fade_speed_fast, true);
			break;
		}



	}
	
	/// <summary>
	/// Hides the matching request popup and starts the game. With delay, Update waits about a
	/// second; without it, loading starts now. The log name carries whole minutes: a
	/// tLogSpentInLobby of 150 gives LOBBY_2.
	/// </summary>
	public void PopupOnlineToPlay(PopUpMenu type, bool delay) {

		if(popup_opened != type)
			return;




		switch(type) {
		case	PopUpMenu.RequsetPlay_Rx:requsetPlay_Rx.Fade(true, fade_speed_fast, false);
			break;
		case	PopUpMenu.RequsetPlay_Tx:requsetPlay_Tx.Fade(true, fade_speed_fast, false);
			break;
		}
		
		
		
		menuOnline.ReadyToGame();
		if (delay) {
			loadgame_pending=true;
			loadgame_pending_time=0.0f;
		} else {
			LoadLevel();
		}

		SessionManager.SetLogScreen("LOBBY_" + Mathf.FloorToInt(menuOnline.tLogSpentInLobby / 60));
		
	}

	public void AutomachStartGame(float time) {

		loadgame_pending = true;
		loadgame_pending_time = -1.0f;
		// Whole minutes again: a time of 59 logs AUTOMATCH_0.
		SessionManager.SetLogScreen("AUTOMATCH_" + Mathf.FloorToInt(time / 60));
	}


	public void OnMenuOpened(MenuName menu_id) {
		terminate_user_input=false;
		current_menu_opened=menu_id;
	}
	/// <summary>
	/// Shows the loading screen and arms the ad timer that Update reads. When AdShowFullscreen
	/// returns false, the timer starts at 9999 so the wait ends right away.
	/// </summary>
	private void	LoadLevel() {

		Debug.Log ("LoadLevel");


		load_level_screen.SetActive (true);
		screen_ads_pending = true;

		SessionManager.LogAdsCacheInfo (1);
		if(SessionManager.AdShowFullscreen(1)) {
			screen_ads_timer=0.0f;
		
		}
		else {
			screen_ads_timer=9999.0f;
		
		}
		if (NetConnector.instance != null)
						NetConnector.instance.PrepareTimers();
	}



	public void OnMenuClosed(MenuName menu_id) {
		switch(menu_id) {
		case MenuName.MainMenu:
			menuMain.OnMenuClosed();

			// Loaded mode skips the option menus and starts loading the saved game, and EXIT quits
			// the application.
			switch(SessionManager.GetGameMode()) {
			case SessionManager.GameMode.OneP:
				OpenMenu(MenuName.GameMenu);
				break;
			case SessionManager.GameMode.TwoP:
				OpenMenu(MenuName.GameMenu);
				break;
			case SessionManager.GameMode.Online:
			OpenMenu(MenuName.GameMenu);
				break;
			case SessionManager.GameMode.Loaded:
				LoadLevel();
				break;
			case SessionManager.GameMode.Settings:
				OpenMenu(MenuName.SettingsMenue);
				break;
			case SessionManager.GameMode.EXIT:
				Application.Quit();
				break;
				
			}
			break;
		case	MenuName.GameMenu:
			menuGame.OnMenuClosed();
			
			
			// Forward leads to time control for OneP, TwoP and Online. Back saves the options,
			// passing true for every mode except OneP, and returns to the main menu.
			if(button_action_next==true) {
				switch(SessionManager.GetGameMode()) {
				case SessionManager.GameMode.OneP:
					OpenMenu(MenuName.TimeControlMenue);
					break;
				case SessionManager.GameMode.TwoP:
					OpenMenu (MenuName.TimeControlMenue);
					break;
				case SessionManager.GameMode.Online:
					OpenMenu (MenuName.TimeControlMenue);
					break;
				}
			} else {
				SessionManager.SaveGameOptions(SessionManager.GetGameMode() != SessionManager.GameMode.OneP);

				OpenMenu(MenuName.MainMenu);
			}
			break;
		case	MenuName.AIMenue:
			menuAi.OnMenuClosed();
			

			// Both directions save the options with false. Forward starts the game, and Back
			// returns to the game menu.
			if(button_action_next==true) {
				SessionManager.SaveGameOptions(false);
				LoadLevel();
			} else {
				
				SessionManager.SaveGameOptions(false);
				OpenMenu(MenuName.GameMenu);
			}
			
			break;
		case	MenuName.OnlineMenu:
			menuOnline.OnMenuClosed();
			
			// The automatch button takes precedence. Otherwise only a close with
			// button_action_next false opens time control; with it true, no menu is opened here.
			if(target_menu==MenuName.Automatch1) {
				OpenMenu(MenuName.Automatch1);
			} else {
			
				if(button_action_next==false)
				{
					OpenMenu(MenuName.TimeControlMenue);
				}
			}
			
			break;
		case	MenuName.SettingsMenue:
			menuSettings.OnMenuClosed();
			
			// When reached from OnButtonProfileEdit, the profile screen offers forward only, with
			// no back button.
			if(target_menu==MenuName.ProfileMenue) {
				menuScreen[5].use_ok_cancell=false;
				
				menuScreen[5].button_forward_available=true;
				menuScreen[5].button_back_available=false;
				
				
				OpenMenu(MenuName.ProfileMenue);
			} else {
				OpenMenu(MenuName.MainMenu);
			}
			break;
		case	MenuName.ProfileMenue:
			
			
			// Forward continues by mode: Online goes to the online menu, OneP and TwoP start the
			// game, and Settings returns to settings. At most one of these checks matches.
			if(button_action_next==true) {

				menuUserInfo.OnMenuClosed(true);

				if(SessionManager.GetGameMode()==SessionManager.GameMode.Online) {
					OpenMenu(MenuName.OnlineMenu);
				}
				if(SessionManager.GetGameMode()==SessionManager.GameMode.OneP
					|| SessionManager.GetGameMode()==SessionManager.GameMode.TwoP) {
					SessionManager.SaveGameOptions(false);
					LoadLevel();
				}
				if(SessionManager.GetGameMode()==SessionManager.GameMode.Settings) {
					OpenMenu(MenuName.SettingsMenue);
				}
				
			} else {



				if(prev_menu_opened==MenuName.SettingsMenue) {
					menuUserInfo.OnMenuClosed(true);
					OpenMenu(MenuName.SettingsMenue);
				} else {
					menuUserInfo.OnMenuClosed(false);
					OpenMenu(MenuName.TimeControlMenue);
				}
			}
			break;
		case MenuName.InitialSettingsMenue:
			

			menuLang.OnMenuClosed();

			OpenMenu(MenuName.MainMenu);


			break;

		case MenuName.TimeControlMenue:
			menuTimeControl.OnMenuClosed();

			if(button_action_next==true) {
				switch(SessionManager.GetGameMode()) {
				case SessionManager.GameMode.TwoP:
					SessionManager.SaveGameOptions(true);LoadLevel();
					break;
				case SessionManager.GameMode.OneP:
					SessionManager.SaveGameOptions(true);LoadLevel();
					break;
				case SessionManager.GameMode.Online:
					// Online needs a completed profile first. If userInfo_done is not 1, the
					// profile screen opens with forward and back, and its forward leads to the
					// online menu.
					if(SessionManager.userInfo_done==1) {
						SessionManager.SaveGameOptions(true);
						OpenMenu(MenuName.OnlineMenu);
					} else {
						
						menuScreen[5].use_ok_cancell=false;
						menuScreen[5].button_forward_available=true;
						menuScreen[5].button_back_available=true;
						
						OpenMenu(MenuName.ProfileMenue);
					}

					break;
				}
			} else {
				OpenMenu(MenuName.GameMenu);
			}

			break;

		case MenuName.Automatch1:
			// OnButton_Next on Automatch1 sets target_menu to Automatch2 and moves there. Any
			// other close goes back to the online menu.
			if(target_menu!=MenuName.Automatch2) {
				
				menuAutomatch1.OnMenuClosed(false);
				OpenMenu(MenuName.OnlineMenu);
			} else {
				menuAutomatch1.OnMenuClosed(true);
				OpenMenu(MenuName.Automatch2);
			}
			break;
			
			
		case MenuName.Automatch2:
			// Closing Automatch2 always returns to Automatch1.
			menuAutomatch2.OnMenuClosed();
			OpenMenu(MenuName.Automatch1);
			break;
			
		}
	}
	
	private void	OpenMenu(MenuName id) {

		switch(id) {
		case MenuName.MainMenu:
			menuScreen[0].OpenMenu();
			menuMain.OnMenuOpened();
			break;
		case MenuName.GameMenu:
			menuScreen[1].OpenMenu();
			menuGame.OnMenuOpened();
			break;
		case MenuName.AIMenue:
			menuScreen[2].OpenMenu();
			menuAi.OnMenuOpened();
			break;
		case MenuName.OnlineMenu:
			menuScreen[3].OpenMenu();
			menuOnline.OnMenuOpened();
			break;
		case MenuName.SettingsMenue:
			
			menuScreen[4].OpenMenu();
			menuSettings.OnMenuOpened();
			break;
		case MenuName.ProfileMenue:
			
			menuScreen[5].OpenMenu();
			menuUserInfo.OnMenuOpened();
			break;

		case MenuName.InitialSettingsMenue:
			menuScreen[6].OpenMenu();
			menuLang.OnMenuOpened();
			break;
		case MenuName.TimeControlMenue:
			menuScreen[7].OpenMenu();
			menuTimeControl.OnMenuOpened();
			break;
		case MenuName.Automatch1:
			menuScreen[8].OpenMenu();
			menuAutomatch1.OnMenuOpened();
			break;
		case MenuName.Automatch2:
			menuScreen[9].OpenMenu();
			menuAutomatch2.OnMenuOpened();
			break;
			
			
		}
	}
	private void CloseMenu(MenuName id) {

		switch(id) {
		case MenuName.MainMenu:
			menuScreen[0].CloseMenu();
			break;
		case MenuName.GameMenu:
			menuScreen[1].CloseMenu();
			break;
		case MenuName.AIMenue:
			menuScreen[2].CloseMenu();
			break;
		case MenuName.OnlineMenu:
			menuScreen[3].CloseMenu();			
			break;
		case MenuName.SettingsMenue:
			menuScreen[4].CloseMenu();
			break;
		case MenuName.ProfileMenue:
			menuScreen[5].CloseMenu();
			break;

		case MenuName.InitialSettingsMenue:
			menuScreen[6].CloseMenu();
			break;

		case MenuName.TimeControlMenue:
			menuScreen[7].CloseMenu();
			break;
		case MenuName.Automatch1:
			menuScreen[8].CloseMenu();
			break;
		case MenuName.Automatch2:
			menuScreen[9].CloseMenu();
			break;


		}

		prev_menu_opened=id;
	}



	public void OnButtonAutomatch() {
		target_menu=MenuName.Automatch1;
		CloseMenu(current_menu_opened);
	}



	public void OnButton_Back() {
		button_action_next=false;
		terminate_user_input=true;
		target_menu=MenuName.NONE;
		CloseMenu(current_menu_opened);
	}
	public void OnButton_Next() {
		terminate_user_input=true;
		button_action_next=true;
		target_menu=MenuName.NONE;

		//additional states
		if(current_menu_opened==MenuName.Automatch1)
			target_menu=MenuName.Automatch2;


		CloseMenu(current_menu_opened);

	}
	public void OnButton_Ok() {
		terminate_user_input=true;
		button_action_next=true;
		target_menu=MenuName.NONE;
		CloseMenu(current_menu_opened);
	}



	/// <summary>
	/// A stored save of the same mode turns this button into resume: the mode becomes Loaded, which
	/// OnMenuClosed sends straight to LoadLevel.
	/// </summary>
	public void OnButton_1P()
	{
		if(PlayerPrefs.GetString("savegame_mode")=="OneP") {
			SessionManager.SetGameMode(SessionManager.GameMode.Loaded);
		} else {
			SessionManager.SetGameMode(SessionManager.GameMode.OneP);
		}
		CloseMenu(MenuName.MainMenu);
	}
	public void OnButton_2P()
	{
		if(PlayerPrefs.GetString("savegame_mode")=="TwoP") {
			SessionManager.SetGameMode(SessionManager.GameMode.Loaded);
		} else {
			SessionManager.SetGameMode(SessionManager.GameMode.TwoP);
		}
		CloseMenu(MenuName.MainMenu);
	}
	public void OnButton_Online()
	{
		SessionManager.SetGameMode(SessionManager.GameMode.Online);
		CloseMenu(MenuName.MainMenu);
	}
	/// <summary>
	/// Unlike the other mode buttons, this one closes whichever menu is currently open.
	/// </summary>
	public void OnButton_Settings()
	{
		SessionManager.SetGameMode(SessionManager.GameMode.Settings);
		CloseMenu(current_menu_opened);
	}
	public void OnButton_Exit()
	{
		SessionManager.SetGameMode(SessionManager.GameMode.EXIT);
		CloseMenu(MenuName.MainMenu);
	}
	
	/// <summary>
	/// Closing settings with ProfileMenue as the target routes to the profile screen.
	/// </summary>
	public void OnButtonProfileEdit()
	{
		button_action_next=true;
		target_menu=MenuName.ProfileMenue;
		CloseMenu(MenuName.SettingsMenue);
	}
	
	/// <summary>
	/// Each rate choice passes its own value to OnRateNotification (1 rated, -1 skipped, 2 later),
	/// hides the prompt and shows the main menu.
	/// </summary>
	public void OnButtonRateGame_Rate() {

		SessionManager.OnRateNotification (1);
		Application.OpenURL ("market://details?id=com.Galnotec.RealCheckers");
		panel_RateGame.SetActive(false);
		OpenMenu(MenuName.MainMenu);

		if(GoogleAnalytics.instance)
			GoogleAnalytics.instance.LogScreen("RATEGAME: RATED");
	}
	public void OnButtonRateGame_Skip() {
		SessionManager.OnRateNotification (-1);
		panel_RateGame.SetActive(false);
		OpenMenu(MenuName.MainMenu);


		if(GoogleAnalytics.instance)
			GoogleAnalytics.instance.LogScreen("RATEGAME: SKIPPED");
	}
	public void OnButtonRateGame_Later() {
		SessionManager.OnRateNotification (2);
		panel_RateGame.SetActive(false);
		OpenMenu(MenuName.MainMenu);


		if(GoogleAnalytics.instance)
			GoogleAnalytics.instance.LogScreen("RATEGAME: LATER");
	}











	public void SetBackButtonState(bool state) {
	}
























}
