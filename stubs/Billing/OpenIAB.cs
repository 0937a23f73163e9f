// Stand-in for OnePF OpenIAB, the in-app billing library (no store here). Billing reports itself
// supported, but every purchase fails: nothing can be bought. Only a test's own call may raise
// purchaseSucceededEvent (OpenIABEventManager.RaisePurchaseSucceeded).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OnePF
{
    public enum OptionsVerifyMode { VERIFY_EVERYTHING, VERIFY_SKIP, VERIFY_ONLY_KNOWN }
    public enum SearchStrategy { INSTALLER, BEST_FIT, INSTALLER_THEN_BEST_FIT }

    public class Options
    {
        public int checkInventoryTimeoutMs, discoveryTimeoutMs;
        public bool checkInventory;
        public OptionsVerifyMode verifyMode;
        public string[] prefferedStoreNames, availableStoreNames;
        public Dictionary<string, string> storeKeys;
        public SearchStrategy storeSearchStrategy;
    }

    public class Inventory { }

    public class Purchase
    {
        public string Sku;
        public int PurchaseState;
    }

    public static class OpenIAB_Android
    {
        public const string STORE_GOOGLE = "com.google.play";
    }

    public static class OpenIABEventManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<Inventory> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<Purchase> purchaseSucceededEvent;
        public static event Action<int, string> purchaseFailedEvent;
        public static event Action<Purchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }
        internal static void PurchaseFailed(int code, string error) { purchaseFailedEvent?.Invoke(code, error); }
        // For tests only: no code path of the stand-in calls this.
        public static void RaisePurchaseSucceeded(Purchase p) { purchaseSucceededEvent?.Invoke(p); }
    }

    public static class OpenIAB
    {
        /// <summary>
        /// Raises billingSupportedEvent inside the call and ignores the options; OpenIAB answers
        /// later, so here handlers must be attached before init.
        /// </summary>
        public static void init(Options options) { OpenIABEventManager.BillingSupported(); }
        public static void purchaseProduct(string sku, string developerPayload)
        {
            Debug.Log("OpenIAB.purchaseProduct " + sku + ": no store here, refused");
            // The failure fires before this call returns, not later as a store reply would.
            OpenIABEventManager.PurchaseFailed(6, "Billing unavailable: no store on this device");
        }
    }
}
