/*
 * Drives the language selection screen. Opened without a known location, it requests one and shows
 * a waiting panel. Update then switches to the language list once a location arrives or the wait
 * runs out. InitButtons picks a default language from the location code, or else from the system
 * language. It renames the buttons with language ids so the default comes first, then labels them.
 * Choosing a button stores and applies that language and closes the screen through menuScreen.
 */
using UnityEngine;

public class MenuInitialSettings : MonoBehaviour {

	public	MenuScreen		menuScreen;
	public GameObject       root_Pending;
	public GameObject       root_LangSelect;
	public float           pending_time;

	public GameObject[]		buttons;

	/// <summary>
	/// Set only while waiting for a location. pending_time counts up from 0 during that wait.
	/// </summary>
	private bool            pending=false;
	string[]				langs;




	void Awake()
	{
		langs = System.Enum.GetNames(typeof(LangInternational.LangID));
	}

	void Update()
	{
		if (pending) {
			pending_time += Time.deltaTime;

			// Gives up waiting after 6 seconds of frames, counted from OnMenuOpened.
			if (pending_time > 6f ||SessionManager.IsLocAvailable()) {
				pending=false;
				root_Pending.gameObject.SetActive(false);
				root_LangSelect.gameObject.SetActive(true);

				// If no language change is needed, the screen closes at once instead of listing
				// buttons.
				if(SessionManager.IsLangNeedChange()) {
					InitButtons();
				} else {
					menuScreen.CloseMenu();
				}


					return;
			}
		} 
	}


	
	
	public void OnMenuOpened() {

		if (!SessionManager.IsLocAvailable()) {
			pending=true;
			pending_time=0f;
			SessionManager.OnLocationRequest();
			root_Pending.gameObject.SetActive(true);
			root_LangSelect.gameObject.SetActive(false);
				} else {
			pending=false;
			root_Pending.gameObject.SetActive(false);
			root_LangSelect.gameObject.SetActive(true);
			InitButtons();
				}
	}

	void InitButtons()
	{
		//Init
		int autoselect = 0;
		if (SessionManager.IsLocAvailable()) {
			if (LangInternational.instance.IsCountryCodeHasLang (SessionManager.GetLocationCode ())) {
				autoselect = LangInternational.instance.CountryCodeToLangId (SessionManager.GetLocationCode ());
			}
		} else {
			// Without a location, the first three letters of the system language name,
			// upper-cased, decide the default: RUS, BEL or BUL select id 1, and anything else
			// selects id 0.
			string lang = Application.systemLanguage.ToString().Substring(0,3).ToUpper();

			if(lang=="RUS" || lang=="BEL" || lang=="BUL") {
				autoselect=1;


			}
			else {
				autoselect=0;

			}
		}



		//Set flags into id
		for(int i=0; i < buttons.Length; i++) {
			// Each button's name becomes its index, so the names double as language ids. The label
			// loop and OnButtonLang parse them back.
			buttons[i].name=i.ToString();
		}

		int auto_id=0;
		// Finds the button named with the autoselect id. If none matches, auto_id stays 0 and no
		// swap happens. Example: with 4 buttons and autoselect 2, the names become 2, 1, 0, 3, so
		// the first button offers language 2.
		for(int i=0; i < buttons.Length; i++) {
			if(buttons[i].name==autoselect.ToString()) {
				auto_id=i;
			}
		}

		if(auto_id!=0) {
			string name_transfer=buttons[0].name;
			buttons[0].name=autoselect.ToString();
			buttons[auto_id].name=name_transfer;
		}



		//Assign texts
		for(int i=0; i < buttons.Length; i++) {
			int id=0;
			// A name that is not a number leaves id at 0.
			int.TryParse(buttons[i].name, out id);
			LangInternational.instance.GetLangDescription(id, buttons[i].transform.Find("lang_lable").GetComponent<UILabel>());
		}
		SessionManager.CountryLangExistance ();
		LangInternational.instance.TranslateItems (autoselect);
	}



	public	void	OnButtonLang(GameObject btn) {

		int id=0;
		// The button's name is its language id, as set in InitButtons. A name that fails to parse
		// selects language 0.
		int.TryParse(btn.name, out id);

		SessionManager.SetLangSelected(id);
		LangInternational.instance.TranslateItems (id);
		menuScreen.CloseMenu();
	}






	public void OnMenuClosed() {
	
	}
	
	

}
