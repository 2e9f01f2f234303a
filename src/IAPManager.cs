/*
 * Wraps Unity IAP for a single non-consumable no-ads product. InitializePurchasing registers the
 * product, and Unity answers through OnInitialized or OnInitializeFailed. BuyProductID then starts
 * a purchase whose outcome arrives in ProcessPurchase or OnPurchaseFailed, which call the
 * callbacks stored by the latest request. A validated purchase updates and saves the profile,
 * notifies the main menu, and reports revenue and business events to AppMetrica and GameAnalytics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class IAPManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Both are set together in OnInitialized, and IsInitialized treats the pair being non-null as
    /// ready.
    /// </summary>
    private IStoreController controller;
    private IExtensionProvider extensions;

    /// <summary>
    /// Callbacks stored by the most recent InitializePurchasing call.
    /// </summary>
    private System.Action onComplete = null;
    private System.Action onFailed = null;

    /// <summary>
    /// Callbacks stored by the most recent BuyProductID call; each new purchase overwrites them, so
    /// only the latest caller hears the result.
    /// </summary>
    private System.Action onPurchaseCompleted = null;
    private System.Action onPurchaseFailed = null;

    private const string gameID = "com.welterel.tiltmaster";

    private void Start()
    {
    }

    public void InitializePurchasing(System.Action _onComplete, System.Action _onFailed)
    {
        // A repeat call after success returns without invoking _onComplete.
        if (IsInitialized())
        {
            return;
        }

        onComplete = _onComplete;
        onFailed = _onFailed;

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        builder.AddProduct("tiltmaster_noad", ProductType.NonConsumable);

        // Runs asynchronously, and the result comes back through OnInitialized or
        // OnInitializeFailed on this object.
        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsInitialized()
    {
        return controller != null && extensions != null;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("IAP: Initialized successfully");
        this.controller = controller;
        this.extensions = extensions;

        if (onComplete != null)
            this.onComplete();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        if (onFailed != null)
            this.onFailed();
    }


    public void BuyProductID(string productId, System.Action _purchaseCompleted, System.Action _purchaseFailed)
    {
        if (IsInitialized())
        {
            // The callbacks are stored before the availability check so the failure path below can
            // report through them.
            Product product = controller.products.WithID(productId);
            onPurchaseCompleted = _purchaseCompleted;
            onPurchaseFailed = _purchaseFailed;

            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                controller.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                if(this.onPurchaseFailed != null)
                    this.onPurchaseFailed();
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
            if (this.onPurchaseFailed != null)
                this.onPurchaseFailed();
        }
    }

    public string GetPrice(string _productId)
    {
        // Reads controller directly, so initialization must have happened first; returns an empty
        // string when the id isn't registered.
        Product product = controller.products.WithID(_productId);
        if (product != null)
        {
            return product.metadata.localizedPriceString;
        }

        return string.Empty;
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        bool validPurchase = true;

        // Validates the receipt locally against the tangle data for both stores and the app's
        // identifier.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

        try
        {
            var result = validator.Validate(e.purchasedProduct.receipt);

            Debug.Log("Receipt is valid. Contents:");
            // The purchase is marked invalid if any receipt entry names a different product from
            // the one being processed.
            foreach (IPurchaseReceipt productReceipt in result)
            {
                if (productReceipt.productID != e.purchasedProduct.definition.id)
                {
                    Debug.Log("Invalid receipt data");
                    validPurchase = false;
                }
            }
        }
        catch (IAPSecurityException)
        {
            // Reached when receipt validation throws a security exception.
            Debug.Log("Invalid receipt, not unlocking content");
            validPurchase = false;
        }

        if (validPurchase)
        {
            // Only the no-ads id grants anything; other validated ids fall through and still
            // complete.
            switch (e.purchasedProduct.definition.id)
            {
                case "tiltmaster_noad":
                    Profile.GetInstance().data.NoAdBought = true;
                    // Also sets the new-skins flag, since premium skins (price -100) unlock with
                    // this purchase.
                    Profile.GetInstance().data.HasNewBallSkins = true;
                    Profile.GetInstance().Save();

                    // The menu is notified only if an object named LevelController exists in the
                    // scene.
                    GameObject mainObj = GameObject.Find("LevelController");
                    if (mainObj != null)
                    {
                        LevelController lc = mainObj.GetComponent<LevelController>();
                        lc.levelUiController.MainMenu.PurchaseCompleted();
                    }

                    if (this.onPurchaseCompleted != null)
                        this.onPurchaseCompleted();

                    // 30% in-app store
                    var isoCurrency = e.purchasedProduct.metadata.isoCurrencyCode;
                    var rawPrice = e.purchasedProduct.metadata.localizedPrice;
                    // Scales the localized price by 0.7 in the store's own currency, so 2.99
                    // becomes about 2.093.
                    var priceInUSD = decimal.ToDouble(rawPrice) * 0.7f;
                    string productIDRev = e.purchasedProduct.definition.storeSpecificId;
                    {
                        YandexAppMetricaRevenue revenue = new YandexAppMetricaRevenue(priceInUSD, isoCurrency);
                        if (e.purchasedProduct.receipt != null)
                        {
                            YandexAppMetricaReceipt receiptYandex = new YandexAppMetricaReceipt();
                            // The receipt's Payload field is itself JSON that carries the store
                            // data and its signature.
                            var receipt = JsonUtility.FromJson<Receipt>(e.purchasedProduct.receipt);
                            var payload = JsonUtility.FromJson<PayloadAndroid>(receipt.Payload);
                            receiptYandex.Signature = payload.Signature;
                            receiptYandex.Data = payload.Json;
                            revenue.Receipt = receiptYandex;
                        }
                        AppMetrica.Instance.ReportRevenue(revenue);
                        Dictionary<string, object> eParams = new Dictionary<string, object>();
                        eParams["level"] = Profile.GetInstance().data.CurrentLevel + 1;
                        eParams["currency"] = isoCurrency;
                        eParams["price"] = priceInUSD.ToString();
                        eParams["sku"] = productIDRev;
                        AppMetrica.Instance.ReportEvent("InAppPurchase", eParams);
                    }        

                    var prod = e.purchasedProduct;
                    {

                        var rc = prod.receipt;
                        var isoC = prod.metadata.isoCurrencyCode;
                        var rawP = prod.metadata.localizedPrice;
                        double priceInUSDNew = decimal.ToDouble(rawP) * 0.7f;
                        // Truncates to whole cents, so 2.093 becomes 209.
                        int priceInCents = (int)(priceInUSDNew * 100);
                        var receipt = JsonUtility.FromJson<Receipt>(rc);
                        var payload = JsonUtility.FromJson<PayloadAndroid>(receipt.Payload);
                        // Passes the currency code captured earlier, which is the same value as
                        // isoC.
                        GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay(isoCurrency, priceInCents, "noad", productIDRev, "cart", payload.Json, payload.Signature);
                    }
                    break;
            }
        }
        else
        {
            if (this.onPurchaseFailed != null)
                this.onPurchaseFailed();
        }

        // Returned on both the valid and invalid paths, telling the store the transaction is
        // finished.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product p, PurchaseFailureReason r)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                                p.definition.storeSpecificId, r));

        if (this.onPurchaseFailed != null)
            this.onPurchaseFailed();
    }

    public void RestorePurchases()
    {
        // The activity indicator is stopped on every exit path, including this failure.
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            Handheld.StopActivityIndicator();
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.tvOS)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = extensions.GetExtension<IAppleExtensions>();
            // The result arrives later in OnTransactionsRestored, while restored purchases
            // themselves come through ProcessPurchase.
            apple.RestoreTransactions(OnTransactionsRestored);
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            Handheld.StopActivityIndicator();
        }
    }

    void OnTransactionsRestored(bool success)
    {
        Debug.Log("Transactions restored " + success.ToString());
        Handheld.StopActivityIndicator();
    }
}
