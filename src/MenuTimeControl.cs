/*
 * Maps the time control sliders' 0..1 positions to discrete option values, and also handles the
 * checkers rule toggles. The Get* methods turn a slider position into a value; the Set* methods
 * invert that when loading from PlayerPrefs. Update relabels the move-max and limit sliders each
 * frame while open. OnMenuClosed writes move-max, limit and rules back to SessionManager and
 * PlayerPrefs.
 */
using UnityEngine;

public class MenuTimeControl : MonoBehaviour
{
	public UILabel[] lbl_time_vaue;
	public UISlider[] time_slider;
	public UIPanel incrSliderPanel;
	public UIPanel slidersRoot;
	private bool menu_opened = false;

	public UIToggle[] tgl_rules = new UIToggle[2];

	private void Start()
	{
	}

	private void Update(){
		if(!menu_opened) return;
		SecToMin( GetTimeMovemaxOption(time_slider[0].value), false, lbl_time_vaue[0], false );
		SecToMin( GetTimeLimitOption(time_slider[1].value), false, lbl_time_vaue[1], true );
	}

	public void OnMenuOpened(){
		// In OneP mode the sliders are dimmed and their colliders turned off; their values are
		// still loaded and saved.
		if(SessionManager.GetGameMode() == SessionManager.GameMode.OneP){
			slidersRoot.alpha = 0.5f;
			time_slider[0].GetComponent<Collider>().enabled = false;
			time_slider[1].GetComponent<Collider>().enabled = false;
		}else{
			slidersRoot.alpha = 1f;
			time_slider[0].GetComponent<Collider>().enabled = true;
			time_slider[1].GetComponent<Collider>().enabled = true;
		}

		time_slider[0].value = SetTimeMovemaxOption( PlayerPrefs.GetInt("opt_time_movemax") );
		time_slider[1].value = SetTimeLimitOption( PlayerPrefs.GetInt("opt_time_limit") );
		time_slider[2].value = SetTimeIncrementOption( PlayerPrefs.GetInt("opt_time_incr") );

		if(SessionManager.opt_checkers_rules == 0) {
			SessionManager.opt_checkers_rules = 1; //1-regular, 2-turkish
		}
		// Toggle 0 is on only for rules 1; any other value turns on toggle 1.
		tgl_rules[0].value = (SessionManager.opt_checkers_rules == 1);
		tgl_rules[1].value = !(SessionManager.opt_checkers_rules == 1);

		menu_opened = true;
	}

	public void OnMenuClosed(){
		menu_opened = false;

		SessionManager.SetTimeMoveMax( GetTimeMovemaxOption(time_slider[0].value));
		SessionManager.opt_time_limit = GetTimeLimitOption(time_slider[1].value);

		//Checkers rules
		if(tgl_rules[0].value){
			SessionManager.opt_checkers_rules = 1;
		}else{
			SessionManager.opt_checkers_rules = 2;
		}

		PlayerPrefs.SetInt("opt_checkers_rules", SessionManager.opt_checkers_rules );
		PlayerPrefs.SetInt("opt_time_limit", SessionManager.opt_time_limit );
		PlayerPrefs.SetInt("opt_time_movemax", SessionManager.GetTimeMoveMax() );
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Splits the slider into 7 steps mapped to 1, 2, 3, 5, 10, 15, 30. For example, 0.6 / 0.142857
	/// = 4.2, which rounds to step 4 and gives 5. Step 0 gives 0.
	/// </summary>
	public int GetTimeMovemaxOption(float _value){
		int retrnv = 0;
		int single_segment = Mathf.RoundToInt( _value / 0.142857142857f ); //1/7 slider
		if(single_segment == 1){
			retrnv = 1;
		}
		if(single_segment == 2){
			retrnv = 2;
		}
		if(single_segment == 3){
			retrnv = 3;
		}
		if(single_segment == 4){
			retrnv = 5;
		}
		if(single_segment == 5){
			retrnv = 10;
		}
		if(single_segment == 6){
			retrnv = 15;
		}
		if(single_segment == 7){
			retrnv = 30;
		}
		return retrnv;
	}

	/// <summary>
	/// Inverse of the move-max mapping. A value not in the table, such as 4, gives position 0.
	/// </summary>
	public float SetTimeMovemaxOption(int value){
		float retrnv = 0;
		float dt = 1f/ 7f;

		if(value == 1){
			retrnv = dt * 1;
		}
		if(value == 2){
			retrnv = dt * 2;
		}
		if(value == 3){
			retrnv = dt * 3;
		}
		if(value == 5){
			retrnv = dt * 4;
		}
		if(value == 10){
			retrnv = dt * 5;
		}
		if(value == 15){
			retrnv = dt * 6;
		}
		if(value == 30){
			retrnv = dt * 7;
		}
		return retrnv;
	}

	public int GetTimeLimitOption(float _value){
		// 19 steps of 5, so values run from 0 to 95. For example, 0.3 × 19 = 5.7, which rounds to
		// 6 and gives 30.
		return 5 * Mathf.RoundToInt( _value / (1f/19)  ); //1/19 slider
	}

	public float SetTimeLimitOption(int value){
		// For example, 30 gives 6/19, about 0.316, which GetTimeLimitOption maps back to 30.
		return (1f/19) * ( value / 5f );
	}

	/// <summary>
	/// Places the increment slider on 12 steps for 3, 5, 10 … 45, 60, 90; any other value gives
	/// position 0.
	/// </summary>
	public float SetTimeIncrementOption(int value){
		float retrnv = 0;
		float dt = 1f/ 12f;

		if(value == 3){
			retrnv = dt * 1;
		}
		if(value == 5){
			retrnv = dt * 2;
		}
		if(value == 10){
			retrnv = dt * 3;
		}
		if(value == 15){
			retrnv = dt * 4;
		}
		if(value == 20){
			retrnv = dt * 5;
		}
		if(value == 25){
			retrnv = dt * 6;
		}
		if(value == 30){
			retrnv = dt * 7;
		}
		if(value == 35){
			retrnv = dt * 8;
		}
		if(value == 40){
			retrnv = dt * 9;
		}
		if(value == 45){
			retrnv = dt * 10;
		}
		if(value == 60){
			retrnv = dt * 11;
		}
		if(value == 90){
			retrnv = dt * 12;
		}
		return retrnv;
	}

	/// <summary>
	/// With convert off, which is how Update calls it, the raw number goes into a minute template.
	/// With convert on, values of 60 or more are divided by 60 (90 shows as 1.5) and smaller ones
	/// use a seconds template. player_descr selects the per-player template over the per-move one.
	/// </summary>
	private void SecToMin( int sec, bool convert, UILabel item_lbl, bool player_descr ){
		if(convert){
			if(sec >= 60){
				float minutes = sec / 60f;
				if(!player_descr){
					LangInternational.instance.TranslateItemValue( "<min_move_short>",minutes.ToString(), item_lbl );
				}else{
					LangInternational.instance.TranslateItemValue( "<min_player_short>",minutes.ToString(), item_lbl );
				}
			}else{
				if(!player_descr){
					LangInternational.instance.TranslateItemValue( "<sec_move_short>", ( sec ).ToString(), item_lbl );
				}else{
					LangInternational.instance.TranslateItemValue( "<sec_player_short>", ( sec ).ToString(), item_lbl );
				}
			}
		}else{
			if(!player_descr){
				LangInternational.instance.TranslateItemValue( "<min_move_short>",sec.ToString(), item_lbl );
			}else{
				LangInternational.instance.TranslateItemValue( "<min_player_short>",sec.ToString(), item_lbl );
			}
		}

		// Zero overwrites the label with "---" in the same template, so an unlimited option shows
		// no number.
		if(sec == 0){
			if(convert){
				if(!player_descr){
					LangInternational.instance.TranslateItemValue( "<sec_move_short>","---", item_lbl );
				}else{
					LangInternational.instance.TranslateItemValue( "<sec_player_short>","---", item_lbl );
				}
			}else{
				if(!player_descr){
					LangInternational.instance.TranslateItemValue( "<min_move_short>","---", item_lbl );
				}else{
					LangInternational.instance.TranslateItemValue( "<min_player_short>","---", item_lbl );
				}
			}
		}
	}

}
