/*
 * Runs one menu screen's fade in and fade out through the shared MenuManager.fade_bg overlay.
 * OpenMenu sets which buttons show, activates the screen and fades the overlay to 0. CloseMenu
 * puts the overlay at 0 and fades it to 1. Once the target is reached, AnimateFadeSprite reports
 * OnMenuOpened or OnMenuClosed to MenuManager and hides either the overlay or this screen.
 */
using UnityEngine;

public class MenuScreen : MonoBehaviour
{
	public MenuManager.MenuName menu_id;
	public MenuManager menuManager;
	public UIPanel panel;
	public bool use_ok_cancell = false;

	public GameObject button_ok;
	public GameObject button_ok_center;
	public GameObject button_cancell;
	public GameObject button_back;
	public GameObject button_forward;

	private float alpha_trg;
	private bool animate_fadesprite = false;
	public bool button_back_available = true;
	public bool button_forward_available = true;

	/// <summary>
	/// Fade speed in alpha units per second: at 15 a full fade takes about 0.067 seconds.
	/// </summary>
	private float alpha_dump = 15;

	private void Start(){
	}

	private void Update(){
		if(animate_fadesprite) AnimateFadeSprite();
	}

	/// <summary>
	/// There are two button layouts. Without ok/cancel, back and forward follow their availability
	/// flags. With ok/cancel, an available back gives cancel plus ok when forward is also
	/// available; otherwise only the centred ok shows.
	/// </summary>
	public void OpenMenu(){
		if(!use_ok_cancell){
			button_back.SetActive( button_back_available );
			button_forward.SetActive( button_forward_available );
			if(button_cancell != null) button_cancell.SetActive( false );
			if(button_ok != null) button_ok.SetActive( false );
			if(button_ok_center != null) button_ok_center.SetActive( false );
		}else{
			button_back.SetActive( false );
			button_forward.SetActive( false );
			
			//Buttons Acces
			button_cancell.SetActive( false );
			button_ok.SetActive( false );
			button_ok_center.SetActive( false );
			
			if(button_back_available){	//Ok/Cancell
				button_ok_center.SetActive( false );
				button_cancell.SetActive( true );
				if(button_forward_available){
					button_ok.SetActive( true );
				}
			}else{	//Ok
				button_ok_center.SetActive( true );
			}
		}

		alpha_trg = 0;
		animate_fadesprite = true;
		this.gameObject.SetActive( true );
	}

	public void CloseMenu(){
		// The overlay starts transparent and fades to opaque over the screen. The screen is
		// switched off only when fully covered.
		alpha_trg = 1;
		animate_fadesprite = true;
		menuManager.fade_bg.alpha = 0;
		menuManager.fade_bg.gameObject.SetActive( true );
	}

	private void AnimateFadeSprite(){
		if(animate_fadesprite){
			menuManager.fade_bg.alpha = Mathf.MoveTowards( menuManager.fade_bg.alpha, alpha_trg, Time.deltaTime * alpha_dump );
			// Exact equality is reliable here because MoveTowards returns the target itself once
			// the step reaches it.
			if(menuManager.fade_bg.alpha == alpha_trg){
				animate_fadesprite = false;
				if(alpha_trg == 0){
					menuManager.OnMenuOpened(menu_id );
					menuManager.fade_bg.gameObject.SetActive( false );
				}else{
					menuManager.OnMenuClosed(menu_id);
					this.gameObject.SetActive( false );
				}
			}
		}
	}
}
