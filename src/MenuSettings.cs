/*
 * Binds the settings screen's sliders, toggles and language list to SessionManager preferences.
 * OnMenuOpened loads the stored values. While open, Update applies volume at once, greys out the
 * double-click option while check-moves is on, and retranslates when a different language is
 * picked. OnMenuClosed writes everything back and calls SaveSettings. Start on the main instance
 * fills the two language entries and attempts a silent Play Games sign-in once per run.
 */
using UnityEngine;


public class MenuSettings : MonoBehaviour
{
	public UISprite flag;
	public UISlider opt_soundVolume;
	public UISlider opt_piecesSpeed;
	public UIToggle opt_ShowMoves;
	public UIToggle opt_CheckMoves;
	public UIToggle opt_DoubleCklick;
	public UILabel lbl_playerName;
	public UIPanel spr_DoubleCklick;
	public UIPopupList opt_Lang;

	private bool menu_opened = false;
	/// <summary>
	/// Only the main instance fills the language list and tries the silent sign-in; other instances
	/// skip Start entirely.
	/// </summary>
	public bool main = true;


	public void ResetSettings(){
		// Deletes every PlayerPrefs key, including time and rule options stored by other screens.
		PlayerPrefs.DeleteAll();
	}

	private void Start()
	{
		if(!main) return;

		opt_Lang.AddItem( LangInternational.instance.GetLangDescription( 0  ) );
		opt_Lang.AddItem( LangInternational.instance.GetLangDescription( 1  ) );

		if(SessionManager.GetSignedIn() == 1 && !signed_processed ){
			signed_processed = true;
			Prime31.PlayGameServices.attemptSilentAuthentication();
		}
	}

	private void Update()
	{
		if(!menu_opened) return;

		SessionManager.pref_soundVolume = opt_soundVolume.value;
		AudioListener.volume = SessionManager.pref_soundVolume;

		if(opt_CheckMoves.value){
			if(spr_DoubleCklick.alpha != 0.5f){
				spr_DoubleCklick.alpha = 0.5f;
				opt_DoubleCklick.GetComponent<Collider>().enabled = false;
			}
		}else{
			if(spr_DoubleCklick.alpha != 1f){
				spr_DoubleCklick.alpha = 1;
				opt_DoubleCklick.GetComponent<Collider>().enabled = true;
			}
		}

		// A popup value matching neither description falls back to language 0.
		int lang_select = 0;
		if(opt_Lang.value == LangInternational.instance.GetLangDescription( 0 )) lang_select = 0;
		if(opt_Lang.value == LangInternational.instance.GetLangDescription( 1 )) lang_select = 1;

		// Retranslates only when the choice differs from the current language, not every frame.
		if((int)LangInternational.instance.GetLangCurrent() != lang_select  )
		{
			LangInternational.instance.TranslateItems( lang_select );
			SessionManager.SetLangSelected( lang_select );
		}
	}

	public void OnMenuOpened()
	{
		opt_soundVolume.value = SessionManager.pref_soundVolume;
		opt_piecesSpeed.value = SessionManager.pref_pieces_speed;
		opt_ShowMoves.value = SessionManager.pref_pieces_showMoves == 1;
		opt_DoubleCklick.value = SessionManager.pref_doubleCklick == 1;
		opt_CheckMoves.value = SessionManager.pref_checkMoves == 1;

		lbl_playerName.text = SessionManager.GetPlayerName(false);

		opt_Lang.value = LangInternational.instance.GetLangDescription( (int)LangInternational.instance.GetLangCurrent() );

		flag.spriteName = SessionManager.GetFlagCode(false).ToLower();
		flag.spriteName = SessionManager.GetFlagCode(false).ToLower();

		menu_opened = true;
	}

	public void OnMenuClosed(){
		//Select Pieces speed

		SessionManager.pref_pieces_speed = opt_piecesSpeed.value;

		SessionManager.pref_soundVolume = opt_soundVolume.value;

		if(opt_CheckMoves.value){
			SessionManager.pref_checkMoves = 1;
		}else{
			SessionManager.pref_checkMoves = 0;
		}

		if(opt_DoubleCklick.value){
			SessionManager.pref_doubleCklick = 1;
		}else{
			SessionManager.pref_doubleCklick = 0;
		}

		AudioListener.volume = SessionManager.pref_soundVolume;

		//Show Moves
		if(opt_ShowMoves.value ){
			SessionManager.pref_pieces_showMoves = 1;
		}else{
			SessionManager.pref_pieces_showMoves = 0;
		}

		SessionManager.SaveSettings();
		menu_opened = false;
	}

	/// <summary>
	/// Static, so the silent sign-in runs at most once however often a main settings screen starts.
	/// </summary>
	private static bool signed_processed = false;

	public void OnButton_LederBoard(){
		// Submits scores to leaderboards 0 and 1 before showing them. Does nothing when not signed
		// in.
		if(Prime31.PlayGameServices.isSignedIn()){
			SessionManager.LeaderboardScore( 0  );
			SessionManager.LeaderboardScore( 1  );
			Prime31.PlayGameServices.showLeaderboards();
		}
	}
}
