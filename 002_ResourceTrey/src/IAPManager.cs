/*
 * Runs in-app purchases through the store plugin while recording each order with a separate
 * payment server. Purchase first asks the server for an order, and OnPayOrderComplate then starts
 * the store purchase. OnPurchaseFlowFinishedAction reports either completion with the receipt or
 * cancellation back to the server, and the server's reply reaches OnPurchaseResult. apiOrderID
 * carries the server's order ID and realOrderID the store product ID between these steps, so a
 * second purchase started mid-flow overwrites them. Restore reports restored items through
 * OnRestoreResult and turns on the no-ads flag.
 */
using System;
using UnityEngine;
using ApiProtocol.Client;
using ApiProtocol;

public class IAPManager : MonoBehaviour
{
    private ApiMessageHandler apiMessageHandler;

    private string apiOrderID;
    private string realOrderID;

    public static Action<bool> OnRestoreResult;

    public static Action<bool> OnPurchaseResult = null;

    private static IAPManager _instance;
    public static IAPManager instance
    {
        get
        {
            if(_instance == null)
            {
                GameObject go = new GameObject("IAPManager");
                go.AddComponent<IAPManager>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        DontDestroyOnLoad(this);
        _instance = this;
    }
    
    /// <summary>
    /// Must run before Purchase, since it creates the payment API handler that Purchase and the
    /// callbacks use.
    /// </summary>
    public void Init()
    {
        UM_InAppPurchaseManager.Client.OnServiceConnected += OnBillingConnectFinishedAction;
        UM_InAppPurchaseManager.Client.Connect();

        apiMessageHandler = new ApiMessageHandler();
        apiMessageHandler.SetAppKey("YOUR_APP_ID", "YOUR_APP_KEY");
        apiMessageHandler.SetDebugMode(true);
        // When PAYMENT_SERVER_URL is set in the process environment it replaces the handler's
        // server address; otherwise the handler keeps its own.
        string serverUrl = Environment.GetEnvironmentVariable("PAYMENT_SERVER_URL");
        if (!string.IsNullOrEmpty(serverUrl))
            apiMessageHandler.SetServerUrl(serverUrl);
    }

    private void OnBillingConnectFinishedAction(UM_BillingConnectionResult result) {
        UM_InAppPurchaseManager.Client.OnServiceConnected -= OnBillingConnectFinishedAction;

        if (result.isSuccess) {
            EFDebug.Log("OnBillingConnectFinishedAction () : Connected");
        }
        else {
            EFDebug.Log("OnBillingConnectFinishedAction () : Failed to connect");
        }
    }

    public void Purchase(string productID)
    {
        // Both flags are raised as soon as a purchase starts, whatever its outcome.
        PlayManager.protectADThisTurn = true;
        PlayManager.protectADThisGame = true;

        // Subscribed before the server order is requested; the handler removes itself when the
        // store flow ends.
        UM_InAppPurchaseManager.Client.OnPurchaseFinished += OnPurchaseFlowFinishedAction;

        EFDebug.Log("Purchase() " + productID);

        // Despite its name this holds the store product ID, used later to start and finish the
        // store transaction.
        realOrderID = productID;

        ApiPayOrderRequest req = new ApiPayOrderRequest();

        req.product_id = productID;
        req.store_type = STORE_TYPE.GPS;
        req.user_id = FaceBookManager.instance.profileID;

        StartCoroutine(apiMessageHandler.ApiPayOrder(req, OnPayOrderComplate));
    }

    private void OnPayOrderComplate(ApiProtocol.ApiResult result, ApiProtocol.ApiPayOrderNotify notify)
    {
        if (result.IsSuccess())
        {
            EFDebug.Log("OnPayOrderComplate() - Succ : " + result.data);

            // The store purchase starts only after the server has issued an order. A server error
            // ends the flow here with no OnPurchaseResult call.
            UM_InAppPurchaseManager.Client.Purchase(realOrderID);

            apiOrderID = notify.order_id;

            EFDebug.Log("OnPayOrderComplate() - notify.order_id : " + notify.order_id);
        }
        else
        {
            EFDebug.Log("OnPayOrderComplate() - Error : " + result.message);
        }
    }

    private void OnPurchaseFlowFinishedAction(UM_PurchaseResult result) {
        UM_InAppPurchaseManager.Client.FinishTransaction(realOrderID);

        EFDebug.Log("OnPurchaseFlowFinishedAction : " + result.isSuccess);

        UM_InAppPurchaseManager.Client.OnPurchaseFinished -= OnPurchaseFlowFinishedAction;
        if (result.isSuccess) {

            EFDebug.Log("Product " + result.product.id + " purchase Success");

            EFDebug.Log("result.product.Type : " + result.product.Type.ToString());

            // Only consumable products are consumed so they can be bought again; others stay
            // owned.
            if (result.product.Type == UM_InAppType.CONSUMABLE)
            {
                UM_InAppPurchaseManager.Client.Consume(result.product.id);
            }

            ApiPayCompleteRequest req = new ApiPayCompleteRequest();

            req.order_id = apiOrderID;
            // The Google purchase JSON and its signature are sent along with the server's order
            // ID.
            req.receipt = result.Google_PurchaseInfo.OriginalJson;
            req.signature = result.Google_PurchaseInfo.Signature;

            StartCoroutine(apiMessageHandler.ApiPayComplete(req, OnPayComplete));

            // Track purchase event
            var ev = new com.adjust.sdk.AdjustEvent(result.product.id);
            ev.setRevenue(result.product.PriceAmountMicros, result.product.CurrencyCode);
            com.adjust.sdk.Adjust.trackEvent(ev);

        }
        else {
            EFDebug.Log("Product " + result.product.id + " purchase Failed");

            ApiPayCancelRequest req = new ApiPayCancelRequest();
            req.order_id = apiOrderID;
            StartCoroutine(apiMessageHandler.ApiPayCancel(req, OnPayCancel));
        }        
    }

    private void OnPayCancel(ApiProtocol.ApiResult result, ApiProtocol.ApiPayCancelNotify notify)
    {
        // A cancelled or failed store purchase reports false, whatever the server replies to the
        // cancel.
        if (OnPurchaseResult != null)
        {
            OnPurchaseResult(false);
        }

        if (result.IsSuccess())
        {
            EFDebug.Log("OnPayOrderCancel() - Succ : " + result.data);
        }
        else
        {
            EFDebug.Log("OnPayOrderCancel() - Error : " + result.message);
        }
    }

    private void OnPayComplete(ApiProtocol.ApiResult result, ApiProtocol.ApiPayCompleteNotify notify)
    {
        if (OnPurchaseResult != null)
        {
            // The caller hears the server's verdict, not the store's: a store success followed by
            // a failed server call reports false.
            OnPurchaseResult(result.IsSuccess());
        }

        if (result.IsSuccess())
        {
            EFDebug.Log("OnPayComplete() - Succ : " + result.data);
        }
        else
        {
            EFDebug.Log("OnPayComplete() - Error : " + result.message);
        }
   }

    public void Restore()
    {
        // Restored items arrive through the purchase-finished event, handled by
        // OnRestoreFlowFinishedAction; the end of the restore arrives through OnRestoreFinished.
        UM_InAppPurchaseManager.Client.OnPurchaseFinished += OnRestoreFlowFinishedAction;
        UM_InAppPurchaseManager.Client.OnRestoreFinished += OnRestoreFinished;
        UM_InAppPurchaseManager.Client.RestorePurchases();
    }

    void OnRestoreFlowFinishedAction(UM_PurchaseResult result)
    {
        if(OnRestoreResult != null)
        {
            OnRestoreResult(result.isSuccess);
        }

       // Unsubscribes after the first item, so each Restore call handles one restored purchase.
       UM_InAppPurchaseManager.Client.OnPurchaseFinished -= OnRestoreFlowFinishedAction;

        EFDebug.Log("OnRestoreFlowFinishedAction()");

        if (result.isSuccess)
        {
            UM_InAppPurchaseManager.Client.FinishTransaction(result.IOS_PurchaseInfo.ProductIdentifier);

            // A successful restored purchase turns on no-ads and saves it at once.
            TotalManager.instance.userData.noAds = true;

            TotalManager.instance.userData.Save();
        }
    }

    void OnRestoreFinished(UM_BaseResult result)
    {
        // Success is not reported here, because OnRestoreFlowFinishedAction already reported the
        // restored item; listeners hear only failures from this method.
        if (result.IsSucceeded)
        {
            Debug.Log("Restore Fnished Successfully");
        }
        else
        {
            if (OnRestoreResult != null)
            {
                OnRestoreResult(result.IsSucceeded);
            }

            Debug.Log("Restore Fnished with error");
        }           
    }
}
