/*
 * Fills one row of an online player list with a player's rating, results, rule set, city and flag,
 * and fades the row in or out. Init sets the starting colors and click target. AddPlayer and
 * RemovePlayer set a target alpha and start a fade that Update advances each frame, blending the
 * background toward green on fade-in or red on fade-out. SetBuisyState blocks clicks and swaps the
 * background. bg_color_mem holds the base background the fade blends from, so each method that
 * recolors BG also stores it there.
 */
using UnityEngine;
public class mItem_PlayerEntry : MonoBehaviour
{
    public MenuOnline menuOnline;
    public NetConnector.PlayerData player_data;
	public AnimationCurve color_curve;
    
    public UISprite BG;
    public UISprite sprite_main;
	public UIButtonMessage button_message;
	public BoxCollider btn_coll;

    public UISprite flag;
    public UISprite lan;
	public UILabel elo;
    public UILabel player_name;
    public UILabel stats;
	public UILabel forcequits;
    public UILabel time_incr;
    public UILabel time_limit;
    public UILabel time_movemax;
    public UILabel city;

	public UIButton btn;

    public Color[] lan_color;
    public Color[] bg_colors;

    Color bg_color_mem = Color.white;
    public bool animation_pos = false;
    public float animation_dump = 100f;
    public float animation_offset = -30f;
    public float color_dump = 2f;

	private bool animation_color;
	private bool animation_activated;
	/// <summary>
	/// Alpha the main sprite fades toward: 1 after AddPlayer, 0 after RemovePlayer, and set by Init
	/// from its flags.
	/// </summary>
	private float target_color_a = 1f;

	/// <summary>
	/// True while no player is assigned; Init and RemovePlayer set it and AddPlayer clears it.
	/// </summary>
	bool empty = true;

	void Update()
	{
		if (animation_activated)
		{
			// An exact float comparison ends the fade because MoveTowards lands exactly on its
			// target.
			if (sprite_main.color.a != target_color_a)
			{
				Color _color = sprite_main.color;
			    // Five alpha units per second, so a full fade takes about 0.2 seconds.
			    _color.a = Mathf.MoveTowards(_color.a, target_color_a, Time.deltaTime * 5);
				sprite_main.color = _color;

				Color c = Color.green;
				if(target_color_a == 0f) c = Color.red;
				
				// The curve is sampled at the remaining distance to the target, e.g. 0.99 when a
				// fade-in starts from 0.01 and 0 once it ends.
				Color bg_color = Color.Lerp(bg_color_mem, c, color_curve.Evaluate(Mathf.Abs(target_color_a - sprite_main.color.a) ));
				// The blended color always takes its alpha from the normal background color.
				bg_color.a = bg_colors[1].a;
				BG.color =  bg_color;
			}else{
				animation_activated = false;
			}
		}
	}

	public bool IsEmpty()
	{
		// Running one step here clears the flag if the fade has just reached its target, so the
		// row counts as empty without waiting another frame.
		Update();
		return !animation_activated && empty;
	}
	

	public void AddPlayer(NetConnector.PlayerData _player_data)
	{  
		player_data = _player_data;

	    target_color_a = 1f;
   	    sprite_main.color = new Color(sprite_main.color.r, sprite_main.color.g, sprite_main.color.b, 0.01f);
   	    btn_coll.enabled = true;
	    
   	    // UpdateStats reads player_data, so the assignment above must come first.
   	    UpdateStats();

		BG.color = BG.color = bg_colors[1];
		bg_color_mem = BG.color;

		animation_activated = true;
   	    empty = false;
	}

	public void SetBuisyState(bool state)
	{  
		if(state)
		{
			// Index 2 is the busy background and index 1 the normal one; a busy row cannot be
			// clicked.
			btn_coll.enabled = false;
			BG.color = bg_colors[2];
		}else{
			btn_coll.enabled = true;
			BG.color = bg_colors[1];
		}

		bg_color_mem = BG.color;
	}

	public void RemovePlayer(bool instant)
	{	
	    target_color_a = 0f;
		btn_coll.enabled = false;
		player_data = null;

		// Setting alpha straight to 0 means the next Update finds the target reached and ends the
		// fade without any red blend.
		if (instant)
		{
			Color color = sprite_main.color;
			color.a = target_color_a;
		 	sprite_main.color = color;
		}

		animation_activated = true;
		empty = true;
    }
    

	public void Init(GameObject target, bool player, bool persistent)
	{
        Color color = Color.white;
        button_message.target = target;
		btn_coll.enabled = false;

		// The player's own row uses background 0 and is always visible; other rows are visible
		// only when persistent.
		if(player)
		{ 
			BG.color = bg_colors[0];
			color.a = 1f;
			target_color_a = 1f;
		}
		else 
		{
			BG.color = bg_colors[1];

			if (!persistent)
			{
				color.a = 0f;
				target_color_a = 0f;
			}
			else
			{
				color.a = 1f;
				target_color_a = 1f;
			}
		}

		if(btn == null) btn = BG.GetComponent<UIButton>();
		// Both button colors match the background, so disabling the collider does not change how
		// the row looks.
		btn.defaultColor = BG.color;
		btn.disabledColor = BG.color;
		btn.hover = Color.white;
		btn.pressed = Color.white;

		sprite_main.color         = color;
		// Placeholder data lets UpdateStats run before a real player is added.
		if(player_data == null){
			player_data = new NetConnector.PlayerData();
			player_data.flagCode = "_u";
			player_data.draws = 0;
			player_data.wins = 0;
			player_data.looses = 0;
		}

		bg_color_mem = BG.color;

        animation_activated = true;
        empty = true;
	}

	public void UpdateStats()
	{
		elo.text = player_data.elo.ToString();
		// Wins, draws and losses are joined by slashes, each wrapped in a hex color tag that "[-]"
		// closes.
		stats.text = "[5FB404]" + player_data.wins.ToString() + "[-][585858]/[-][FE9A2E]" + player_data.draws.ToString() + "[-][585858]/[-][DF3A01]" + player_data.looses.ToString() + "[-]";
		
		// Limit
		if(player_data.time_limit == 0) 
			time_limit.text = "--";
		else 
			time_limit.text = player_data.time_limit.ToString() + "m";

		// Forcequits
		forcequits.text = player_data.forcequits + "%";
		// Below 1 the label always shows English checkers; otherwise checkersRules 1 gives
		// English, any other value up to 2 (including 0 or negative) gives Russian, and above 2
		// gives "???".
		if(player_data.gameversion < 1)
		{
			LangInternational.instance.TranslateItemValue("<english_checkers>", "", time_incr);
		}
		else
		{
			if(player_data.checkersRules <= 2) 
			{
				if(player_data.checkersRules == 1)
					LangInternational.instance.TranslateItemValue("<english_checkers_short>", "", time_incr);
				else 
					LangInternational.instance.TranslateItemValue("<russian_shashki_short>", "", time_incr);
			}else{
					time_incr.text = "???";
			}
		}

		// City
		if(player_data.loc_city != null)
		{
			// The move limit is written only when a city is present.
			if(player_data.time_movemax == 0)
				time_movemax.text = "--";
			else 
				time_movemax.text = player_data.time_movemax.ToString() + "m";

			if ((player_data.loc_city.Trim() != string.Empty))
				city.text = player_data.loc_city;
			else 
				city.text = "---";
		}
		else
		{
			// The layout without a city carries no move limit either.
			time_movemax.text = "--";
			city.text = "---";
		}
		
		// Above 90 keeps color 0, 71 to 90 gives color 1, and 70 or less gives color 2; for
		// example, 80 gives color 1.
		Color col = lan_color[0];

		if(player_data.forcequits <= 90)
			 col = lan_color[1];
		if(player_data.forcequits <= 70)
			 col = lan_color[2];

		lan.color = col;
		player_name.text = player_data.name;

		// A negative version hides the city and dims the name to 60 percent alpha.
		if(player_data.gameversion < 0)
		{
			city.text = "---";
			player_name.color = new Color(player_name.color.r, player_name.color.g, player_name.color.b, 0.6f);
		} else {
			player_name.color = new Color(player_name.color.r, player_name.color.g, player_name.color.b, 1f);
		}

        // A flag code is used directly in lowercase; otherwise the three-letter lang is mapped,
        // and an unmatched lang leaves the previous sprite.
        if(!string.IsNullOrEmpty(player_data.flagCode))
        {
        	flag.spriteName = player_data.flagCode.ToLower();
        }
        else
        {
        	switch(player_data.lang)
		    {
		    	case "BEL":
		    		flag.spriteName = "by"; break;
		    	case "BUL":
		    		flag.spriteName = "bg"; break;
		    	case "CHI":
		    		flag.spriteName = "cn"; break;
		    	case "CZE":
		    		flag.spriteName = "cz"; break;
		    	case "DAN":
		    		flag.spriteName = "dk"; break;
		    	case "DUT":
		    		flag.spriteName = "nl"; break;
		    	case "ENG":
		    		flag.spriteName = "uk"; break;
		    	case "EST":
		    		flag.spriteName = "ee"; break;
		    	case "FIN":
		    		flag.spriteName = "fi"; break;
		    	case "FRE":
		    		flag.spriteName = "fr"; break;
		    	case "GER":
		    		flag.spriteName = "de"; break;
		    	case "GRE":
		    		flag.spriteName = "gr"; break;
		    	case "IND":
		    		flag.spriteName = "id"; break;
		    	case "ITA":
		    		flag.spriteName = "it"; break;
		    	case "JAP":
		    		flag.spriteName = "jp"; break;
		    	case "KOR":
		    		flag.spriteName = "kr"; break;
		    	case "LAT":
		    		flag.spriteName = "lv"; break;
		    	case "LIT":
		    		flag.spriteName = "lt"; break;
		    	case "NOR":
		    		flag.spriteName = "no"; break;
		    	case "POL":
		    		flag.spriteName = "pl"; break;
		    	case "POR":
		    		flag.spriteName = "pt"; break;
		    	case "ROM":
		    		flag.spriteName = "ro"; break;
		    	case "RUS":
		    		flag.spriteName = "ru"; break;
		    	case "SLO":
		    		flag.spriteName = "sk"; break;
		    	case "SPA":
		    		flag.spriteName = "es"; break;
		    	case "SWE":
		    		flag.spriteName = "se"; break;
		    	case "THA":
		    		flag.spriteName = "th"; break;
		    	case "TUR":
		    		flag.spriteName = "tr"; break;
		    	case "UKR":
		    		flag.spriteName = "ua"; break;
		    	case "HUN":
		    		flag.spriteName = "hu"; break;
		    }	
        }
        
    	    
	}

	private int id;
}
