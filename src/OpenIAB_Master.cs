/*
 * Runs a single in-app purchase of one product through OpenIAB and shows its progress on two
 * labels, one English and one Russian. Billing_Start subscribes the handlers and initialises the
 * library. OnButtonBuy only sets a request flag, and Update sends the purchase once the
 * billingSupportedEvent handler has marked the service ready. A success, or a failure whose
 * message reports the item as owned, unlocks the full version through SessionManager and hides the
 * main buy button. OnButtonOK returns to the main panel and unsubscribes through Billing_Stop.
 */
using UnityEngine;
using OnePF;

public class OpenIAB_Master : MonoBehaviour 
{
	public UILabel[] message_lable;
	public GameObject message_info;
	public GameObject btn_cancel;
	public GameObject btn_done;
	public GameObject btn_Buy;
	
	public GameObject panel_main;
	public GameObject panel_buy;
	public GameObject btn_buyMain;
	
	private bool service_started	= false;
	private bool billing_started	= false;
	private bool process_buy 		= false;
	private bool buy_in_progress	= false;
	
	public 		 PlayManager play_manager;
	
	private string googlePublicKey = @"YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	
	//Google IAB ==>
	public string SKU = "no_ads";
	//<=== Google IAB
	
	private string log = string.Empty;
	
	void Start () 
	{
		log 			= "?";
	}

	
	public void Billing_Start()
	{
		// The guard keeps handlers from being added twice, which would run each callback twice.
		// Billing_Stop clears it, so the next call subscribes and initialises again.
		if( billing_started ) return;
		
			
		// Index 0 holds the English text and index 1 the other language. Only the label matching
		// the current language is shown, but both texts are always written.
		if( LangInternational.instance.GetLangCurrent() == LangInternational.LangID.ENG_US )
		{
			message_lable[0].gameObject.SetActive(true);
			message_lable[1].gameObject.SetActive(false);
		}
		else
		{
			message_lable[0].gameObject.SetActive(false);
			message_lable[1].gameObject.SetActive(true);
		}
		
		billing_started = true;
		
		service_started = false;
		process_buy		= false;
		buy_in_progress = false;
		
				message_info.SetActive(true);	
				message_lable[0].text = string.Empty;
				message_lable[1].text = string.Empty;		
		
		OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
		var options = new Options();
		options.checkInventoryTimeoutMs = 20000;
		options.discoveryTimeoutMs = 10000;
		// Inventory is not queried at start, so the inventory handlers below stay empty and
		// ownership is learned from purchase replies.
		options.checkInventory = false;
		options.verifyMode = OptionsVerifyMode.VERIFY_ONLY_KNOWN;
		options.prefferedStoreNames = new [] {OpenIAB_Android.STORE_GOOGLE};
		options.availableStoreNames = new [] {OpenIAB_Android.STORE_GOOGLE};
		options.storeKeys = new System.Collections.Generic.Dictionary<string, string>
		{
			{OpenIAB_Android.STORE_GOOGLE, googlePublicKey},
		};
		options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
		OpenIAB.init(options);
		
	}
	
	public void OnButtonBuyFullVersion()
	{
		Billing_Start();
		
		btn_Buy.SetActive(true);
		btn_cancel.SetActive(true);
		btn_done.SetActive(false);
		
						panel_main.SetActive(false);
						panel_buy.SetActive(true);
	}
	
	public void Billing_Stop()
	{
		if( !billing_started ) return;
		
		billing_started = false;
		
		OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}
	
	public void OnButtonBuy()
	{
		log = "OnButtonBuy";
		// The purchase is deferred: this sets process_buy, and Update sends the request once the
		// service is ready, which lets the tap come before billingSupportedEvent arrives.
		message_info.SetActive(false);		
		message_lable[0].text = "Processing...";
		message_lable[1].text = "Запрос...";
		btn_Buy.SetActive(false);
		process_buy = true;
	}	
	
	public void OnButtonOK()
	{
		log = "OnButtonOK";
							panel_main.SetActive(true);
							panel_buy.SetActive(false);		
							Billing_Stop();
	}	
	
	void Update() 
	{
		// buy_in_progress is cleared only in Billing_Start, so one purchase request is sent per
		// billing session. Another needs Billing_Stop followed by Billing_Start.
		if( service_started && process_buy && !buy_in_progress )
		{
			process_buy = false;
			buy_in_progress = true;
			OpenIAB.purchaseProduct(SKU, string.Empty);
		}
	}


	private void billingSupportedEvent() {
		service_started = true;
	}

	private void billingNotSupportedEvent(string error) {
		// Without billing support, the Done button replaces Cancel and the Buy button is hidden,
		// so no purchase can be requested from this panel.
		message_lable[0].text = error;
		message_lable[1].text = "Ошибка: " + error;
		
		btn_cancel.SetActive(false);
		btn_done.SetActive(true);
		
		btn_Buy.SetActive(false);
	}

	private void queryInventorySucceededEvent(Inventory inventory) {
	}

	private void queryInventoryFailedEvent(string error) {
	}

	private void purchaseSucceededEvent(Purchase purchase) {
		SessionManager.ActivateFullVersion();
		
		message_lable[0].text = "Full Version Activated!";
		message_lable[1].text = "Полная Версия Активирована!";		
		
		btn_cancel.SetActive(false);
		btn_done.SetActive(true);		
		
		btn_buyMain.SetActive(false);
		
		if( GoogleAnalytics.instance )
			GoogleAnalytics.instance.LogScreen( "*PAYMENT*: STATE"+ purchase.PurchaseState + " " + log + " | " + SessionManager.game_total_starts.ToString() + " " + SessionManager.GetPlayerName(false) );
	}

	private void purchaseFailedEvent(int errorCode, string error) {
		message_lable[0].text = error;
		message_lable[1].text = error;
		
		btn_cancel.SetActive(false);
		btn_done.SetActive(true);		
		
		// The checks are independent and run in order, so a message matching more than one ends
		// with the text of the last match. For example, a message containing both "cancelled" and
		// "verification" shows the error itself.
		if( error.Contains("cancelled") ) 
		{
			message_lable[0].text = "Action cancelled.";
			message_lable[1].text = "Операция Отменена";
		}
		
		// A failure reporting the item as already owned is treated as a restore and unlocks the
		// full version just as a success does.
		if( error.Contains("Owned") ) 
		{
			message_lable[0].text = "Full Version Restored!";
			message_lable[1].text = "Полная Версия Восстановлена!";
			
			btn_buyMain.SetActive(false);
			SessionManager.ActivateFullVersion();
			
			if( GoogleAnalytics.instance )
				GoogleAnalytics.instance.LogScreen( "*PAYMENT*: ERR" + error + " " + log + " | " + SessionManager.game_total_starts.ToString() + " " + SessionManager.GetPlayerName(false) );			
		}
		
		if( error.Contains("verification") ) 
		{
			if( GoogleAnalytics.instance )
				GoogleAnalytics.instance.LogScreen( "*PAYMENT*: ERR" + error + " " + log + " | " + SessionManager.game_total_starts.ToString() + SessionManager.GetPlayerName(false) );
			
			message_lable[0].text = error;
			message_lable[1].text = "Ошибка: " + error;			
		}
		
	}

	private void consumePurchaseSucceededEvent(Purchase purchase) {
	}

	private void consumePurchaseFailedEvent(string error) {
	}
	
	
}
