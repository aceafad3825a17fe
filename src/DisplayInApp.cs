/*
 * Shows one purchasable bank item and drives its in-app purchase. DisplayInAppData fills in the
 * name, reward and price, using the store's localized price when IAPManager has one. It hides the
 * bonus banner when there is no bonus. A click subscribes to IAPManager's success and failure
 * events, starts the store purchase and tracks analytics. On success the receipt is saved as
 * pending on InAppPurchaseScreen and posted to the backend, which credits energy and coins unless
 * it marks the purchase as a duplicate. Both outcomes remove both handlers, so each subscription
 * serves one store result.
 */
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using Welsano;
using Welsano.Localization;
using Proyecto26;
using ThirdParty.Analytics;
using ThirdParty.IAP;
using System;
using UnityEngine;
using UnityEngine.UI;

public class DisplayInApp : MonoBehaviour
{
    public Text txtName;
    public Text txtAmount;
    public Text txtPurchaseAmount;

    public Text txtBanner;

    public Image imgBanner;

    public Button btnPurchase;
    public Text txtBtnPurchase;

    /// <summary>
    /// Set by DisplayInAppData; the purchase click and UpdateLocalPrice read its id.
    /// </summary>
    BankResponse.Item item;

    public void DisplayInAppData(BankResponse.Item item)
    {
        string iapPrice = IAPManager.SharedInstance.GetProductLocalizedPriceString(item.id);

        this.item = item;
        txtName.text = item.title;
        // Concatenating with an empty string turns the numeric reward into text.
        txtAmount.text = string.Empty + item.reward;
        txtPurchaseAmount.text = string.IsNullOrEmpty(iapPrice) ? item.price.ToString() : iapPrice;

        // The banner's parent is re-enabled first so a refill with a bonus shows it again after an
        // earlier item hid it.
        txtBanner.transform.parent.gameObject.SetActive(true);
        if (item.bonus > 0)
        {
            txtBanner.text = "+" + item.bonus;
        }
        else
        {
            txtBanner.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each named element must carry a CustomizeUI component, since every GetComponent result is
    /// used without a null check.
    /// </summary>
    public void UpdateColors()
    {
        this.GetComponent<CustomizeUI>().UpdateColors();
        txtName.GetComponent<CustomizeUI>().UpdateColors();
        txtAmount.GetComponent<CustomizeUI>().UpdateColors();
        txtPurchaseAmount.GetComponent<CustomizeUI>().UpdateColors();
        txtBanner.GetComponent<CustomizeUI>().UpdateColors();
        btnPurchase.GetComponent<CustomizeUI>().UpdateColors();
        txtBtnPurchase.GetComponent<CustomizeUI>().UpdateColors();
        imgBanner.GetComponent<CustomizeUI>().UpdateColors();
    }

    /// <summary>
    /// called after we initialize the IAP manager, since price info is not available at send time
    /// </summary>
    public void UpdateLocalPrice()
    {
        // Replaces the fallback item price shown by DisplayInAppData with the store's localized
        // string.
        txtPurchaseAmount.text = IAPManager.SharedInstance.GetProductLocalizedPriceString(item.id);
    }

    public void InAppPurchaseClickEvent()
    {
        LoadingPanel.instance.EnableDisableObject(true);
        // Both handlers are removed in HandleOnIAPSuccess and in HandleOnIAPFailed, so this pair
        // lives only until the store reports one result.
        IAPManager.SharedInstance.OnInAppPurchaseSuccessful += HandleOnIAPSuccess;
        IAPManager.SharedInstance.OnInAppPurchaseFailed += HandleOnIAPFailed;

        IAPManager.SharedInstance.BuyConsumable(item.id);

        IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.init, item.id, IAPManager.SharedInstance.GetProductCurrencyCode(item.id), string.Empty, string.Empty);

        AnalyticsManager.Instance.TrackContentEvent("tap_iap_product", "IAP Normal Product {" + item.id + "}");
    }

    void HandleOnIAPSuccess(string _productID, string _purchaseTokenReceipt, string _transactionID)
    {
        IAPManager.SharedInstance.OnInAppPurchaseSuccessful -= HandleOnIAPSuccess;
        IAPManager.SharedInstance.OnInAppPurchaseFailed -= HandleOnIAPFailed;

        //---- To make sure no more interactions while making a successful purchase to our back-end
        InAppPurchaseScreen.instance.IsProductPurchased = true;

        IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.validated, _productID, IAPManager.SharedInstance.GetProductCurrencyCode(_productID), _transactionID, _purchaseTokenReceipt);

        // The receipt is stored as pending before the backend post. RemoveCompletedTransaction
        // clears it only after the backend answers without logout or errors.
        InAppPurchaseScreen.instance.SavePending(_productID, _purchaseTokenReceipt, _transactionID);

        _SendPurchaseIAPInfo(_productID, _purchaseTokenReceipt, _transactionID);
    }

    void _SendPurchaseIAPInfo(string _productID, string _purchaseTokenReceipt, string _transactionID)
    {
        #region Body object for IOS or Android
        // The same body type is sent whatever the platform, carrying product, token, transaction
        // id and app version.
        var purchaseReceipts = new InAppPurchaseResponse.InputParamsAndroid()
        {
            productId = _productID,
            purchaseToken = _purchaseTokenReceipt,
            transactionId = _transactionID,
            clientVersion = Application.version
        };
        #endregion

        RequestHelper newRequest = new RequestHelper
        {
            Uri = RestApi.getAPI_PurchaseIAP(),
            Method = "POST",
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
            Body = purchaseReceipts
        };

        RestClient.Post(newRequest).Then(response =>
        {
            try
            {
                // The loading panel is hidden as soon as any response arrives, before parsing.
                LoadingPanel.instance.EnableDisableObject(false);
                InAppPurchaseResponse.RootObject rootObj = JsonUtility.FromJson<InAppPurchaseResponse.RootObject>(response.Text);

                if(GameManager.Instance.Response_IsLoggedOut(rootObj))
                {
                    return;
                }
                if (GameManager.Instance.Response_HasErrors(rootObj))
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_PurchaseIAP", rootObj);
                    return;
                }

                InAppPurchaseScreen.instance.RemoveCompletedTransaction(_productID, _purchaseTokenReceipt, _transactionID);

                // A duplicate purchase still clears the pending record but skips the balance
                // update, the popup and completion analytics.
                if (!rootObj.payload.duplicate)
                {
                    //---- To save the latest energies and money
                    GameManager.Instance.getGameData().UpdateEnergyInfo(rootObj.session.avatar.energy_daily, rootObj.session.avatar.energy_premium, rootObj.session.avatar.coins);
                    GameManager.Instance.UpdateSessionAdsData(rootObj.session.ads);

                    InAppPurchaseScreen.instance.fireworks.SetActive(true);
                    // The message ends with the reward and " PA."; a reward of 100 gives "... 100
                    // PA.". Closing the popup hides the fireworks again.
                    PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("IN_APP_PURCHASE_CONFIRMATION"),
                        LocalizationManager.Instance.GetValueForKey("IN_APP_PURCHASE_CONFIRMATION_TEXT") + " " + rootObj.payload.purchase.reward + " PA.",
                     (buttonID) =>
                     {
                         InAppPurchaseScreen.instance.fireworks.SetActive(false);
                     }
                    , true, true);

                    AnalyticsManager.Instance.TrackIAPEvent(rootObj.payload.purchase.price, rootObj.payload.purchase.currency, _productID);
                    IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.completed, _productID, IAPManager.SharedInstance.GetProductCurrencyCode(_productID), string.Empty, string.Empty);
                }
            }
            catch (Exception _e)
            {
                // Exceptions while handling the response are reported with the request and
                // response and tracked as completed_error, without a retry.
                ErrorReporting.Send(newRequest, response, _e.ToString());
                IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.completed_error, _productID, IAPManager.SharedInstance.GetProductCurrencyCode(_productID), string.Empty, string.Empty);
            }
        })
        .Catch(err =>
        {
            ErrorReporting.Send(newRequest, err.ToString());
            // Transport failures offer a retry that posts the same product, receipt and
            // transaction id again.
            GameManager.Instance.Response_ErrorRetry(0, () => { _SendPurchaseIAPInfo(_productID, _purchaseTokenReceipt, _transactionID); });
            IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.completed_error, _productID, IAPManager.SharedInstance.GetProductCurrencyCode(_productID), string.Empty, string.Empty);
        });
    }

    /// <summary>
    /// Hides the loading panel and logs the reason to InfoPanel; the error dialog appears only when
    /// showToUser is true.
    /// </summary>
    void HandleOnIAPFailed(string failureReason, bool showToUser)
    {
        IAPManager.SharedInstance.OnInAppPurchaseSuccessful -= HandleOnIAPSuccess;
        IAPManager.SharedInstance.OnInAppPurchaseFailed -= HandleOnIAPFailed;

        LoadingPanel.instance.EnableDisableObject(false);
        InfoPanel.instance.ShowErrorMessage(failureReason);
        if (showToUser)
        {
            GameManager.Instance.ShowErrorMessage("IAP Failed", failureReason);
        }
    }
}
