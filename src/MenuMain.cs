/*
 * Sets up the main menu scene on Start: session hook, landscape-left orientation, banner ad and
 * version label. On each opening it shows the resume icon only for the mode whose save is stored
 * under savegame_mode.
 */
using UnityEngine;

public class MenuMain : MonoBehaviour {

	public UIPanel panel_root;

	public UISprite button_online_sprite;
	public UIButton button_online;
	public GameObject button_buy;

	public UIButton button_leaderboards;
	public UISprite button_leaderboards_sprite;

	public GameObject loadGameIcon_1p;
	public GameObject loadGameIcon_2p;

	public UILabel lbl_gameversion;
	




	void Start()
	{
		SessionManager.OnMainMenu ();


		if (Screen.orientation != ScreenOrientation.LandscapeLeft)
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		
		SessionManager.AdsBannerShow (true);

		lbl_gameversion.text = SessionManager.GetGameVersionCurrentFormatted (true);
		// In developer mode, a marker is appended to the version label.
		if (NetConnector.instance.DEVELOPER_MODE) {
			lbl_gameversion.text+=" CALVOVEX";
		} else {

		}

	}

	
	void  Update () {}
	
	
	
	public void OnMenuOpened() {
		loadGameIcon_1p.SetActive (PlayerPrefs.GetString ("savegame_mode") == "OneP");
		loadGameIcon_2p.SetActive (PlayerPrefs.GetString ("savegame_mode") == "TwoP");
	}
	
	public void OnMenuClosed() {


	}
	
	
}
