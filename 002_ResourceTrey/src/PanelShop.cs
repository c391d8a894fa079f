/*
 * Runs an in-game shop popup: on start it fills the price labels from the in-app product catalog,
 * pauses a running game, locks other events and scales the box in. PurchaseItem and Restore first
 * check the network, then attach a one-shot handler to a static IAPManager event before starting
 * the store call. The handlers detach themselves, grant items or the no-ads flag into the saved
 * user data, and show a result popup. curProduct carries the chosen product from PurchaseItem to
 * CB_Purchase. Closing resumes play, scales the box out, and after 0.2 seconds unlocks events and
 * destroys the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PanelShop : MonoBehaviour
{
    public GameObject popupBox;

    /// <summary>
    /// The enum order matches productID, because PurchaseItem both casts its int to this enum and
    /// indexes productID with it. For example, 3 means HINT_25 and "mj_hint25ea".
    /// </summary>
    public enum PRODUCT { SHUFFLE_5, SHUFFLE_25, HINT_5, HINT_25, MAGIC_5, MAGIC_25, SPECIAL_PACK, NO_ADS };
    /// <summary>
    /// Set in PurchaseItem and read in CB_Purchase to decide what to grant, so it holds only the
    /// latest requested product.
    /// </summary>
    private PRODUCT curProduct;
    [HideInInspector]
    public static string[] productID = new string[] { "mj_shuffle5ea", "mj_shuffle25ea", "mj_hint5ea", "mj_hint25ea", "mj_magicstick5ea", "mj_magicstick25ea", "mj_package", "mj_noads" };
    public GameObject productNoAds;

    GameObject loading;

    public GameObject prefLoading;
    public GameObject btnNoAds;
    public GameObject btnSoldOut;
    public GameObject btnRestore;

    /// <summary>
    /// textPrice[i] shows the price of productID[i], so this array may hold at most the 8 entries
    /// of productID.
    /// </summary>
    public Text[] textPrice;

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < textPrice.Length; ++i)
        {
            UM_InAppProduct productTemplate = UM_InAppPurchaseManager.GetProductById(productID[i]);
            textPrice[i].text = productTemplate.LocalizedPrice;
        }

        // Only a running game is paused. PAUSE is the state OnCloseAction checks before resuming,
        // and the ad balloon stays hidden while the shop is open.
        if (PlayManager.Instance.state == PlayManager.STATE.PLAY)
        {
            PlayManager.Instance.state = PlayManager.STATE.PAUSE;
            if (PlayManager.Instance.curAdBalloon != null)
                PlayManager.Instance.curAdBalloon.SetActive(false);
        }

        // 시작할 때는 무조건 disable임
        btnRestore.SetActive(false);

        PlayManager.Instance.isPopup = true;
        PlayManager.protectADThisTurn = true;

        EventManager.instance.LockEvent(true);

        // animation
        popupBox.transform.localScale = new Vector3(0, 0, 0);
        // Scales from zero to full size in 0.2 s with an overshoot; ignoretimescale keeps the
        // tween moving regardless of Time.timeScale.
        iTween.ScaleTo(popupBox, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "time", 0.2f, "easetype", "easeOutBack", "ignoretimescale", true));

        // Outside NO_PLAY the no-ads offer is hidden. In NO_PLAY the buy button is swapped for the
        // sold-out button once noAds is already owned.
        if (PlayManager.Instance.state != PlayManager.STATE.NO_PLAY)
        {
            productNoAds.SetActive(false);
            btnRestore.SetActive(false);
        }
        else
        {
            // ~ 구매 완료되면 sold out으로
            if (TotalManager.instance.userData.noAds)
            {
                btnNoAds.SetActive(false);
                btnSoldOut.SetActive(true);
            }
            else
            {
                btnNoAds.SetActive(true);
                btnSoldOut.SetActive(false);
            }
        }
    }

    public void OnCloseAction()
    {
        if (PlayManager.Instance.state == PlayManager.STATE.PAUSE)
        {
            PlayManager.Instance.state = PlayManager.STATE.PLAY;
            if (PlayManager.Instance.curAdBalloon != null)
                PlayManager.Instance.curAdBalloon.SetActive(true);
        }

        PlayManager.Instance.isPopup = false;

        // animation
        iTween.ScaleTo(popupBox, iTween.Hash("scale", new Vector3(0f, 0f, 0f), "time", 0.2f));
        // The scale-out tween lasts 0.2 s, so _LazyClose waits the same time before unlocking
        // events and destroying the panel.
        StartCoroutine(_LazyClose());
    }

    IEnumerator _LazyClose()
    {
        yield return new WaitForSeconds(0.2f);

        // ~ 이벤트 차단 해제
        EventManager.instance.LockEvent(false);

        // ~ 상점 닫는다
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnCloseAction();
        }
    }

    /// <summary>
    /// product is a PRODUCT index. When offline, the method returns before creating the loading
    /// overlay or subscribing, so nothing needs undoing.
    /// </summary>
    public void PurchaseItem(int product)
    {
        if (TotalManager.instance.isNetwork() == false)
        {
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("IN_APP_OFFLINE"));
            return;
        }

        PlayManager.protectADThisTurn = true;
        PlayManager.protectADThisGame = true;

        // Loading 
        loading = Instantiate(prefLoading, PlayManager.Instance.popupCanvas.transform);

        curProduct = (PRODUCT)product;

        // The handler is attached before Purchase is called, so it is in place when the result
        // arrives. CB_Purchase removes it, keeping one subscription per purchase.
        IAPManager.OnPurchaseResult += CB_Purchase;
        IAPManager.instance.Purchase(productID[product]);
    }

    public void PurchaseNoAds()
    {
        CommonPopup popup = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("ASK_BUY_NO_ADS"));
        // The no-ads purchase starts only when the player confirms this popup.
        popup.SetAction(delegate {

            PurchaseItem((int)PanelShop.PRODUCT.NO_ADS);

        }, true);
    }

    /// <summary>
    /// Clears the loading overlay and its own subscription first. On success it saves the no-ads
    /// flag, hides the banner and reloads SceneGame once the popup is confirmed.
    /// </summary>
    void CB_Restore(bool isSucc)
    {
        Destroy(loading);
        IAPManager.OnRestoreResult -= CB_Restore;

        if (isSucc)
        {
            TotalManager.instance.userData.noAds = true;
            TotalManager.instance.userData.Save();

            AdsManager.instance.HideBanner();

            CommonPopup result = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("RESTORE_SUCC"));
            result.SetAction(delegate
            {
                SceneManager.LoadScene("SceneGame");

            }, false);
        }
        else
        {
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("RESTORE_NONE"));
        }
    }

    void CB_Purchase(bool isSucc)
    {
        Destroy(loading);
        IAPManager.OnPurchaseResult -= CB_Purchase;
        

        if (isSucc)
        {
            // items[0], [1] and [2] grow for the shuffle, hint and magic products. SPECIAL_PACK
            // adds 25 to all three, so counts 3, 0, 7 become 28, 25, 32.
            switch (curProduct)
            {
                case PanelShop.PRODUCT.SHUFFLE_5:
                    TotalManager.instance.userData.items[0] += 5;
                    break;
                case PanelShop.PRODUCT.SHUFFLE_25:
                    TotalManager.instance.userData.items[0] += 25;
                    break;
                case PanelShop.PRODUCT.HINT_5:
                    TotalManager.instance.userData.items[1] += 5;
                    break;
                case PanelShop.PRODUCT.HINT_25:
                    TotalManager.instance.userData.items[1] += 25;
                    break;
                case PanelShop.PRODUCT.MAGIC_5:
                    TotalManager.instance.userData.items[2] += 5;
                    break;
                case PanelShop.PRODUCT.MAGIC_25:
                    TotalManager.instance.userData.items[2] += 25;
                    break;
                case PanelShop.PRODUCT.SPECIAL_PACK:
                    TotalManager.instance.userData.items[0] += 25;
                    TotalManager.instance.userData.items[1] += 25;
                    TotalManager.instance.userData.items[2] += 25;
                    break;
                case PanelShop.PRODUCT.NO_ADS:
                    TotalManager.instance.userData.noAds = true;
                    break;
            }

            // 사용자 데이터 저장
            TotalManager.instance.userData.Save();

            // Item purchases refresh the item display in place. No-ads instead hides the banner
            // and reloads SceneGame when the success popup is confirmed.
            if (curProduct != PRODUCT.NO_ADS)
            {
                PlayManager.Instance.UpdateItem();
                PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("BUY_SUCC"));
            }
            else
            {
                AdsManager.instance.HideBanner();

                CommonPopup result = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("BUY_SUCC"));
                result.SetAction(delegate
                {
                    SceneManager.LoadScene("SceneGame");

                }, false);
            }
        }
        else
        {
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("BUY_CANCEL"));
        }
    }

    public void Restore()
    {
        if (TotalManager.instance.isNetwork() == false)
        {
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("IN_APP_OFFLINE"));
            return;
        }

        // As with purchases, the handler is attached before the restore starts, and CB_Restore
        // detaches it.
        IAPManager.OnRestoreResult += CB_Restore;
        IAPManager.instance.Restore();
    }
}
