/*
 * Fills in a game-over panel from the static SessionManager state and the condition passed to
 * Init: names, flags, each side's elapsed time, which undo, retake and rematch buttons are usable,
 * the rating change and the result labels. Init first hides every result label and then turns on
 * only those the condition selects, so a repeated call leaves no stale label showing.
 * DisableRematchButton greys out the rematch button and is also called from Init on disconnects.
 * Init ends by passing the condition to NetConnector.instance.LogEndgame.
 */
using UnityEngine;

public class ElementGameOver : MonoBehaviour {
	public ColorManager colorManager;
	public PlayerTimeManager pTime;
	
	public GameObject set_elo_rating;
		public UIButton btn_retake;
		public UIButton btn_offerRematch;
		public UIButton[] btn_undo;
		public Transform buttons_group;
		
	public GameObject[] info_Wins;
	public GameObject[] info_Looses;
	public GameObject[] info_Draw;
	
	public GameObject[] info2_Checkmated;
	public GameObject[] info2_RESIGNED;
	public GameObject[] info2_DISCONNECTED;
	public GameObject[] info2_TimeOver;
	public GameObject info2_DrawByAgreement;
	public GameObject[] info2_DrawByStalemate;
	public GameObject info2_DrawBy50;
	public GameObject info2_DrawByThreeFold;
	public GameObject info2_DrawByInsufficient;
	
	public UILabel elo_value;
	public GameObject elo_fx_green;
	public GameObject elo_fx_red;

	public UISprite[] flag;
	public UILabel[] info_playername;
	
	public GameObject[] set_timer;
	public UILabel[] info_timer;
	
	public LangItem infResigPanlty;
	
	/// <summary>
	/// Turning off the collider stops clicks from reaching the button, and the 0.5 alpha greys it
	/// out. Init undoes both, enabling the collider and restoring alpha 1, at the start of each
	/// online game-over.
	/// </summary>
	public void DisableRematchButton()
	{
		 btn_offerRematch.GetComponent<Collider>().enabled = false;
			btn_offerRematch.defaultColor = new Color(btn_offerRematch.defaultColor.r,btn_offerRematch.defaultColor.g,btn_offerRematch.defaultColor.b,0.5f);
	}
	

	/// <summary>
	/// game_outcome is only used to compute the rating change when SessionManager has not yet
	/// marked the outcome as saved.
	/// </summary>
	public void Init(int game_outcome,CheckersManager.GameCondition game_cond)
	{
		string p0name = SessionManager.GetPlayerName( false ).Trim();
		
		string p1name = SessionManager.p2_player_name.Trim();
	
		// In TwoP mode fixed seat names replace the session names.
		if(SessionManager.GetGameMode()==SessionManager.GameMode.TwoP)
		{
			p0name = "Player 1";
			p1name = "Player 2";
		}
		
		info_playername[0].text = p0name;
		info_playername[1].text = p1name;
		
		flag[0].spriteName = SessionManager.GetFlagCode(false).ToLower();
		
		// Online shows the opponent's flag code, otherwise flag_rand is used as stored without
		// lowercasing. TwoP then overwrites this so both seats show the local flag.
		if(SessionManager.GetGameMode()==SessionManager.GameMode.Online)
		{
		 flag[1].spriteName = SessionManager.GetFlagCode(true).ToLower();
		}
		else
		{
		 flag[1].spriteName = SessionManager.flag_rand;	
		}
		
		if(SessionManager.GetGameMode()==SessionManager.GameMode.TwoP)
		{
		 flag[1].spriteName = SessionManager.GetFlagCode(false).ToLower();
		}	
		
		// For example, 125.7 seconds gives t = 2 and sec = floor(125.7 - 120) = 5, shown as
		// "02:05". Minutes are not capped, so 100 minutes or more print three digits.
		for(int i=0;i<2;i++){
		int t =  Mathf.FloorToInt( pTime.GetPlayerTimePassed(i)/60f );
		int sec =  Mathf.FloorToInt(   pTime.GetPlayerTimePassed(i) - (t*60) );
				
		 string prfx = string.Empty;
		 if(t<10) prfx = "0" ;
		
		 string prfx2 = string.Empty;
		 if(sec<10)prfx2 = "0" ;
		 info_timer[i].text = prfx+t.ToString()+":"+prfx2+sec.ToString();
		}
		
		infResigPanlty.gameObject.SetActive(false);
		
		info_Wins[0].SetActive(false);
		info_Wins[1].SetActive(false);
		
		info_Looses[0].SetActive(false);
		info_Looses[1].SetActive(false);
		
		info_Draw[0].SetActive(false);
		info_Draw[1].SetActive(false);
		
		 info2_Checkmated[0].SetActive(false);
		 info2_Checkmated[1].SetActive(false);
		
		info2_RESIGNED[0].SetActive(false);
		info2_RESIGNED[1].SetActive(false);
		
		 info2_DISCONNECTED[0].SetActive(false);
		 info2_DISCONNECTED[1].SetActive(false);
		
		 info2_TimeOver[0].SetActive(false);
		 info2_TimeOver[1].SetActive(false);
		
		 info2_DrawByStalemate[0].SetActive(false);
		 info2_DrawByStalemate[1].SetActive(false);
		
		 info2_DrawByAgreement.SetActive(false);
		 info2_DrawBy50.SetActive(false);
		 info2_DrawByThreeFold.SetActive(false);
		 info2_DrawByInsufficient.SetActive(false);
		
		
		// Undo is blocked online and after a resignation or timeout, and allowed for every other
		// offline result.
		if(SessionManager.GetGameMode()==SessionManager.GameMode.Online
			||game_cond==CheckersManager.GameCondition.PLAYER_RESIGNED
		   ||game_cond == CheckersManager.GameCondition.OPPONENT_RESIGNED
		   ||game_cond == CheckersManager.GameCondition.B_TIMEOVER
		   ||game_cond == CheckersManager.GameCondition.W_TIMEOVER)
		{
		   btn_undo[0].GetComponent<Collider>().enabled = false;
		   btn_undo[1].GetComponent<Collider>().enabled = false;
		
		}else{
			btn_undo[0].GetComponent<Collider>().enabled = true;
			btn_undo[1].GetComponent<Collider>().enabled = true;
		}
		
		// This hides the undo buttons outright, whatever collider state was set just above.
		if(PlayMenuManager.terminate_undoReplay)
		{
			btn_undo[0].gameObject.SetActive(false);
			btn_undo[1].gameObject.SetActive(false);
		}
		
		
		Vector3 grouppos = buttons_group.localPosition;
		
		// The button group is centred at x = 0 in portrait or when undo is hidden, and otherwise
		// shifted to x = 260 in local units.
		if(Screen.orientation == ScreenOrientation.Portrait  || PlayMenuManager.terminate_undoReplay)
		{
			grouppos.x = 0f;
		}else
		{
			grouppos.x = 260f;
		}
		
		buttons_group.localPosition = grouppos;
		
		Debug.Log("buttons_group "+buttons_group.localPosition);
		
		// Online swaps retake for rematch and resets rematch to clickable at full alpha. A
		// disconnect then greys it out again through DisableRematchButton.
		if(SessionManager.GetGameMode()==SessionManager.GameMode.Online){
			btn_retake.gameObject.SetActive(false);
			btn_offerRematch.gameObject.SetActive(true);
			btn_offerRematch.GetComponent<Collider>().enabled = true;
			btn_offerRematch.defaultColor = new Color(btn_offerRematch.defaultColor.r,btn_offerRematch.defaultColor.g,btn_offerRematch.defaultColor.b,1f);
			
			if(  game_cond == CheckersManager.GameCondition.OPPONENT_DISCONNECTED
			   ||game_cond == CheckersManager.GameCondition.PLAYER_DISCONNECTED){
				 DisableRematchButton();
			}
		}
		else{
			btn_retake.gameObject.SetActive(true);
			btn_offerRematch.gameObject.SetActive(false);
		}
		
		
		// The rating block and penalty label apply to every mode except TwoP.
		if(SessionManager.GetGameMode()!=SessionManager.GameMode.TwoP)
		{
			int elo_delta = 0;
			
			// When the outcome is already marked saved, the stored delta is shown. Otherwise
			// RatingStats computes it from game_outcome and the penalty condition.
			if(SessionManager.gmaeOutcome_saved)
			{
				elo_delta = SessionManager.elo_delta;
				
			}else
			{
			       elo_delta =	SessionManager.RatingStats(game_outcome,SessionManager.PaneltyCondition());
			}
			
			// For example, 5 penalty points give the prefix "[-][A32900]-5[-] " in NGUI colour
			// markup. The label stays hidden when the points are zero or negative.
			if(SessionManager.PaneltyCondition()&&SessionManager.penalty_points>0)
			{
				infResigPanlty.gameObject.SetActive(true);
			    infResigPanlty.ApplyPrefix("[-][A32900]-"+SessionManager.penalty_points +"[-] ",true,-1);
			}
			
			
			 set_elo_rating.SetActive(true);
					
				
				elo_fx_red.SetActive(false);
				elo_fx_green.SetActive(false);
				
				// For example, elo 1500 with delta 12 shows "1500 ([99CC00] +12[-])" and the green
				// effect. With delta -8 it shows "1500 ([A32900]-8[-])", the minus coming from the
				// number itself. Zero shows "1500 (0[-])" with neither effect.
				string prefix = string.Empty;
				if(elo_delta>0) {
					prefix = "[99CC00] +";
					elo_fx_green.SetActive(true);
				}
				if(elo_delta<0) {
					prefix = "[A32900]";
					elo_fx_red.SetActive(true);
				}
				
				elo_value.text = SessionManager.elo.ToString() +" ("+prefix+elo_delta.ToString()+"[-])";
				
		}
		else{
			set_elo_rating.SetActive(false);
			infResigPanlty.gameObject.SetActive(false);
			}
		
		// Win and lose labels use 0 for the local player. Reason labels use 0 for the W_ side, and
		// GetSide() == WHITE puts the local player there. A condition not listed leaves every label
		// hidden.
		switch(game_cond){
		case CheckersManager.GameCondition.PLAYER_RESIGNED:
			if(SessionManager.GetSide()==SessionManager.WHITE)
			info2_RESIGNED[0].SetActive(true);
			else
			info2_RESIGNED[1].SetActive(true);
			                     
			info_Wins[1].SetActive(true);
			info_Looses[0].SetActive(true);
			break;
		case CheckersManager.GameCondition.OPPONENT_RESIGNED:
			if(SessionManager.GetSide()==SessionManager.WHITE)
			info2_RESIGNED[1].SetActive(true);
			else
			info2_RESIGNED[0].SetActive(true);
			
			info_Wins[0].SetActive(true);
			info_Looses[1].SetActive(true);
			break;
		case CheckersManager.GameCondition.OPPONENT_DISCONNECTED:
			if(SessionManager.GetSide()==SessionManager.WHITE)
			info2_DISCONNECTED[1].SetActive(true);
			else
			info2_DISCONNECTED[0].SetActive(true);
			
			info_Wins[0].SetActive(true);
			info_Looses[1].SetActive(true);
			break;
		case CheckersManager.GameCondition.PLAYER_DISCONNECTED:
			if(SessionManager.GetSide()==SessionManager.WHITE)
			info2_DISCONNECTED[0].SetActive(true);
			else
			info2_DISCONNECTED[1].SetActive(true);
			
			info_Wins[1].SetActive(true);
			info_Looses[0].SetActive(true);
			break;
		// W_DEFEATED means the W_ side lost, so a local player on WHITE takes the lose label at 0
		// and the opponent wins at 1. On the other side this is reversed.
		case CheckersManager.GameCondition.W_DEFEATED: //CHECKMATE
			info2_Checkmated[0].SetActive(true);
			
			if(SessionManager.GetSide()==SessionManager.WHITE){
			info_Wins[1].SetActive(true);
			info_Looses[0].SetActive(true);
			}
			else{
			info_Wins[0].SetActive(true);
			info_Looses[1].SetActive(true);
			}
			break;
		case CheckersManager.GameCondition.B_DEFEATED: //CHECKMATE
			info2_Checkmated[1].SetActive(true);
			
			if(SessionManager.GetSide()==SessionManager.WHITE){
			info_Wins[0].SetActive(true);
			info_Looses[1].SetActive(true);
			}
			else{
			info_Wins[1].SetActive(true);
			info_Looses[0].SetActive(true);
			}
			break;
		// Timeouts follow the same pattern as defeats: the side whose clock ran out loses.
		case CheckersManager.GameCondition.W_TIMEOVER:
			info2_TimeOver[0].SetActive(true);
			
			if(SessionManager.GetSide()==SessionManager.WHITE){
			info_Looses[0].SetActive(true);
			info_Wins[1].SetActive(true);
			}else{
			info_Wins[0].SetActive(true);
			info_Looses[1].SetActive(true);
			}
			break;
		case CheckersManager.GameCondition.B_TIMEOVER:
			info2_TimeOver[1].SetActive(true);
			
			if(SessionManager.GetSide()==SessionManager.WHITE){
			info_Wins[0].SetActive(true);
			info_Looses[1].SetActive(true);
			}else{
				info_Looses[0].SetActive(true);
			info_Wins[1].SetActive(true);
			}
			
			break;
		// Every draw condition lights both draw labels. MOVES40 shows the label held in
		// info2_DrawBy50.
		case CheckersManager.GameCondition.DRAW_AGREEMENT:
			 info2_DrawByAgreement.SetActive(true);
			
			info_Draw[1].SetActive(true);
			info_Draw[0].SetActive(true);
			break;
		case CheckersManager.GameCondition.MOVES40:
			 info2_DrawBy50.SetActive(true);
			
			info_Draw[1].SetActive(true);
			info_Draw[0].SetActive(true);
			break;
		case CheckersManager.GameCondition.STALEMATE_W:
			 info2_DrawByStalemate[0].SetActive(true);
			
			info_Draw[1].SetActive(true);
			info_Draw[0].SetActive(true);
			break;
		case CheckersManager.GameCondition.STALEMATE_B:
			 info2_DrawByStalemate[1].SetActive(true);
			
			info_Draw[1].SetActive(true);
			info_Draw[0].SetActive(true);
			break;
		}
		
		// This runs on every call to Init, so calling it again reports the condition again.
		NetConnector.instance.LogEndgame(game_cond);
	}	
	
}
