/*
 * Mirrors the game options held in SessionManager into the game menu's toggles when the menu
 * opens, and writes each toggle change back to SessionManager. OnMenuOpened first sets the side,
 * style, board and pieces toggles from the stored values. It then locks or unlocks the three side
 * toggles according to the game mode. The Changed handlers copy whichever toggle in a group is on
 * into the matching SessionManager field. OnMenuClosed then asks SessionManager to apply the
 * options and save the side.
 */
using UnityEngine;

public class MenuGame : MonoBehaviour {

	private bool panel_animation;

	/// <summary>
	/// Each side toggle has a sprite at the same index in opt_color_sprite, and its alpha shows
	/// whether that choice is available.
	/// </summary>
	public GameObject[] style_promo_mesh;
	public Material[] style_white;
	public Material[] style_black;

	bool menu_opened;


	public UIToggle[]		opt_color=new UIToggle[3];
	public UISprite[]		opt_color_sprite=new UISprite[3];

	public UIToggle[]		opt_style=new UIToggle[3];

	public UIToggle[]		opt_style_board=new UIToggle[2];

	public UIToggle[]		opt_style_pieces=new UIToggle[2];

	
	void Update () {
	}
	
	
	public void OnMenuOpened() {
	
		

		// Offline, or online when GetPuser() returns 1, the side comes from the saved opt_side
		// preference. A saved value other than 0, WHITE or BLACK leaves all three toggles as they
		// were. Online with any other GetPuser() value, the first option is forced on.
		if(SessionManager.GetGameMode()!=SessionManager.GameMode.Online
			|| SessionManager.GetPuser()==1) {
			switch(PlayerPrefs.GetInt("opt_side")) {
				
				case 0:opt_color[0].value=true;break;
				case SessionManager.WHITE:opt_color[1].value=true;break;
				case SessionManager.BLACK:opt_color[2].value=true;break;
			}
		} else {
			opt_color[0].value=true;
		}




		switch(SessionManager.style) {
		case 0:opt_style[0].value=true;break;
		case 1:opt_style[1].value=true;break;
		case 2:opt_style[2].value=true;break;
		}

		switch(SessionManager.style_board) {
		case 0:opt_style_board[0].value=true;break;
		case 1:opt_style_board[1].value=true;break;
		}

		Debug.Log(SessionManager.style_pieces);

		switch(SessionManager.style_pieces) {
		case 0:opt_style_pieces[0].value=true;break;
		case 1:opt_style_pieces[1].value=true;break;
		}



		
		// Online with GetPuser() other than 1 fixes the first option, and two-player fixes the
		// third (BLACK). Both disable all three colliders so the choice cannot be changed, and dim
		// the unavailable choices to alpha 0.5.
		if(SessionManager.GetGameMode()==SessionManager.GameMode.Online && SessionManager.GetPuser()!=1) {

			opt_color[1].GetComponent<Collider>().enabled=false;
			opt_color[0].GetComponent<Collider>().enabled=false;
			opt_color[2].GetComponent<Collider>().enabled=false;

			opt_color[1].value=false;opt_color[0].value=true;opt_color[2].value=false;
			
			opt_color_sprite[1].alpha=0.5f;
			opt_color_sprite[0].alpha=1.0f;
			opt_color_sprite[2].alpha=0.5f;
		}
		else if(SessionManager.GetGameMode()==SessionManager.GameMode.TwoP) {
			
			opt_color[1].GetComponent<Collider>().enabled=false;
			opt_color[0].GetComponent<Collider>().enabled=false;
			opt_color[2].GetComponent<Collider>().enabled=false;
			
			opt_color[1].value=false;opt_color[0].value=false;opt_color[2].value=true;
			
			opt_color_sprite[1].alpha=0.5f;
			opt_color_sprite[0].alpha=0.5f;
			opt_color_sprite[2].alpha=1.0f;
			
		} else {
			// Every other mode re-enables all side toggles and restores full alpha, which undoes a
			// lock left over from an earlier opening in another mode.
			opt_color[0].GetComponent<Collider>().enabled=true;
			opt_color[1].GetComponent<Collider>().enabled=true;
			opt_color[2].GetComponent<Collider>().enabled=true;

			opt_color_sprite[0].alpha=1.0f;
			opt_color_sprite[1].alpha=1.0f;
			opt_color_sprite[2].alpha=1.0f;
		}



		
		SessionManager.MakeHost(true);


		menu_opened=true;

	}
	
	/// <summary>
	/// The options are applied before the side is saved. MenuManager calls this when the game menu
	/// closes, before it decides which menu follows.
	/// </summary>
	public void OnMenuClosed() {
		menu_opened=false;

		SessionManager.ApplyGameOptions();
		SessionManager.SaveOptSide();
	}
	
	public void Button_Frw() {
		if(panel_animation)
			return;
	}
	
	
	
	public void ColorChanged() {

		// The checks run in order, so if more than one toggle in a group reads true, the last one
		// wins. If none is true, the field keeps its previous value. The same holds for the style,
		// board and pieces handlers below.
		if(opt_color[0].value)
			SessionManager.opt_side=0;
		if(opt_color[1].value)
			SessionManager.opt_side=SessionManager.WHITE;
		if(opt_color[2].value)
			SessionManager.opt_side=SessionManager.BLACK;
	}

	public void StyleChanged() {
		
		if(opt_style[0].value)
			SessionManager.style=0;
		if(opt_style[1].value)
			SessionManager.style=1;
		if(opt_style[2].value)
			SessionManager.style=2;
		
	}
	public void StyleBoardChanged() {
		if(opt_style_board[0].value)
			SessionManager.style_board=0;
		if(opt_style_board[1].value)
			SessionManager.style_board=1;
	}
	public void StylePiecesChanged() {
		if(opt_style_pieces[0].value)
			SessionManager.style_pieces=0;
		if(opt_style_pieces[1].value)
			SessionManager.style_pieces=1;
	}
}
