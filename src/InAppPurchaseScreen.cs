/*
 * Bank screen that lists purchasable products, runs a purchase through IAPManager and reports the
 * receipt to the server. On the OnLoadGameData event it loads its art, requests the bank list and
 * spawns one row per product except the best one, which fills the featured panel, then starts
 * IAPManager with every product id and updates prices once initialization reports back. A
 * successful store purchase is appended to a pending file before it is posted, and is removed from
 * that file only after the server accepts it, so ResendPendingIAPs can post receipts left over
 * from an earlier run. Closing slides and fades the panel out and hands control back to the
 * game-play or chapter screen, depending on where it was opened from.
 */
using System.Collections.Generic;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using DG.Tweening;
using Proyecto26;
using ThirdParty.Analytics;
using ThirdParty.IAP;
using Welsano;
using Welsano.Audio;
using Welsano.Localization;
using UnityEngine;
using UnityEngine.UI;

public class InAppPurchaseScreen : MonoBehaviour
{
    #region Properties
    public GameObject fireworks;
    public static InAppPurchaseScreen instance;

    /// <summary>
    /// Set true by a successful store purchase and cleared again by CloseClickEvent.
    /// </summary>
    public bool IsProductPurchased = false;

    /// <summary>
    /// Lives in Application.persistentDataPath; each line holds a product id, a purchase token and
    /// a transaction id separated by single spaces.
    /// </summary>
    private const string PENDING_IAP_FILE_NAME = "IAP.txt";

    [SerializeField]
    private RectTransform rectTransform;

    [SerializeField]
    private bool triggerScreenChange;

    [SerializeField]
    private RectTransform scrollContainer;

    /// <summary>
    /// Last seen size of rectTransform; Update compares against it to notice screen size changes
    /// and re-layout.
    /// </summary>
    private Rect res;

    public AspectRatioFitter bgRatio;

    public Image bg;

    public Image imgCharcterTopPanel;

    public RectTransform bankDataParent;

    /// <summary>
    /// Replaced by the server's item list; rows are spawned for every item except the one at
    /// bestProductIndex.
    /// </summary>
    private List<BankResponse.Item> bankDataList = new List<BankResponse.Item>();

    /// <summary>
    /// Server-supplied index into bankDataList of the product shown in the featured panel.
    /// </summary>
    private int bestProductIndex;

    /// <summary>
    /// Spawned rows, kept so they can be returned to Spawner on reload or logout.
    /// </summary>
    private List<GameObject> spawnObjects = new List<GameObject>();

    public Text txtName;

    public Text txtAmount;

    public Text txtPurchaseAmount;

    public Text txtBanner;

    public CanvasGroup canvasGroup;

    /// <summary>
    /// Set by OpenBankScreen; CloseClickEvent uses it to decide which screen gets control back.
    /// </summary>
    private bool fromGamePlay;

    /// <summary>
    /// Parked spot 400 units below; opening tweens y to 0 and closing tweens back here.
    /// </summary>
    private Vector2 hiddenPosition = new Vector2(0, -400);
    #endregion

    #region Initialization/Inherited Methods
    void Awake()
    {
        instance = this;
        // Subscribed in Awake, so the handlers are hooked even while the panel is inactive.
        ActionEvents.OnLoadGameData += OnLoadGameData;
        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;
        EnableDisableObject(false);
        // Captured once at start; the first Update after a size change triggers
        // OnScreenSizeChange.
        res = rectTransform.rect;
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
    }

    /// <summary>
    /// Does the same cleanup as ResetInAppData and also hides the panel, so the next login rebuilds
    /// the list from scratch.
    /// </summary>
    private void OnLogoutPlayer()
    {
        for (int i = 0; i < spawnObjects.Count; i++)
        {
            Spawner.Destroy(spawnObjects[i]);
        }

        spawnObjects.Clear();
        bankDataList.Clear();
        EnableDisableObject(false);
    }

    private void OnLoadGameData()
    {
        // The panel is active only while this method runs and ends hidden until OpenBankScreen is
        // called.
        EnableDisableObject(true);
        bg.sprite = Resources.Load<Sprite>("Default/chapter-background");
        if (bg.sprite != null)
        {
            // Matches the fitter to the texture; for example, a 1080×1920 texture gives 0.5625.
            bgRatio.aspectRatio = (float)bg.sprite.texture.width / (float)bg.sprite.texture.height;
        }
        imgCharcterTopPanel.sprite = Resources.Load<Sprite>("Default/npc-default");
        rectTransform.anchoredPosition = hiddenPosition;
        LoadBankData();
        // Posts any receipts saved by an earlier session that the server had not yet confirmed.
        ResendPendingIAPs();
        EnableDisableObject(false);
    }

    private void LoadBankData()
    {
        EnableDisableObject(true);
        // Old rows are cleared first so reloading does not duplicate them.
        ResetInAppData();
        _LoadBankData();
    }

    private void _LoadBankData()
    {
        CSRequestHelper requestHelper = new CSRequestHelper
        {
            Uri = RestApi.getAPI_GetBankList(),
            Method = "GET",
        };
        // On reply, the parsed payload replaces bankDataList and bestProductIndex, and
        // SpawnBankData then builds the rows.
        ClientServerManager.SendServerCall<string>(requestHelper, (response) =>
        {
            BankResponse.RootObject bankResponse = JsonUtility.FromJson<BankResponse.RootObject>(response);
            bankDataList = bankResponse.payload.items;
            bestProductIndex = bankResponse.payload.bestProductIndex;
            SpawnBankData();
        }, true, false);

    }

    private void SpawnBankData()
    {
        List<string> productIds = new List<string>();
        for (int i = 0; i < bankDataList.Count; i++)
        {
            // Every id, including the best product's, is collected so IAPManager initializes all
            // of them.
            productIds.Add(bankDataList[i].id);
            // display on the scrollview
            if (i != bestProductIndex)
            {
                GameObject inAppObject = Spawner.Spawn("InApp");
                DisplayInApp displayInApp = inAppObject.GetComponent<DisplayInApp>();
                displayInApp.UpdateColors();
                displayInApp.DisplayInAppData(bankDataList[i]);

                inAppObject.transform.SetParent(bankDataParent);
                // displayOrder is 1-based; for example, displayOrder 3 places the row at sibling
                // index 2 under bankDataParent.
                inAppObject.transform.SetSiblingIndex(bankDataList[i].displayOrder - 1);
                inAppObject.transform.localScale = new Vector3(1f, 1f, 1f);
                // Position is reset after reparenting so the row does not keep its spawn offset.
                inAppObject.transform.position = Vector3.zero;
                inAppObject.transform.localPosition = Vector3.zero;
                spawnObjects.Add(inAppObject);
            }
        }

        DisplayBestProduct();

        // Subscribed before Init so the result is not missed; the handler removes itself after one
        // call.
        IAPManager.SharedInstance.OnInAppPurchaseInitialized += HandleOnInAppPurchaseInitialized;

        IAPManager.SharedInstance.Init(productIds);
    }

    private void DisplayBestProduct()
    {
        // The localized price can be empty if the store has not reported prices yet; in that case
        // the server's price is shown until HandleOnInAppPurchaseInitialized replaces it.
        string localPrice = IAPManager.SharedInstance.GetProductLocalizedPriceString(bankDataList[bestProductIndex].id);

        txtName.text = bankDataList[bestProductIndex].title;
        txtAmount.text = "" + bankDataList[bestProductIndex].reward;
        txtPurchaseAmount.text = string.IsNullOrEmpty(localPrice) ? bankDataList[bestProductIndex].price.ToString() : localPrice;
        // A bonus of 0 or less hides the banner's parent object instead of showing "+0".
        if (bankDataList[bestProductIndex].bonus > 0)
            txtBanner.text = "+" + bankDataList[bestProductIndex].bonus;
        else
            txtBanner.transform.parent.gameObject.SetActive(false);
    }

    public void InAppBestProductClickEvent()
    {
        // Blocks a purchase when the list is empty or the server index is out of range.
        if (bestProductIndex >= 0 && bestProductIndex < bankDataList.Count)
        {
            LoadingPanel.instance.EnableDisableObject(true);
            // Handlers are added for each purchase, and either handler removes both, so each tap
            // gets exactly one handled outcome.
            IAPManager.SharedInstance.OnInAppPurchaseSuccessful += HandleOnIAPSuccess;
            IAPManager.SharedInstance.OnInAppPurchaseFailed += HandleOnIAPFailed;
            IAPManager.SharedInstance.BuyConsumable(bankDataList[bestProductIndex].id);
            // Tracks the init step; the handlers later track validated, completed or
            // completed_error for the same product.
            IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.init, bankDataList[bestProductIndex].id, IAPManager.SharedInstance.GetProductCurrencyCode(bankDataList[bestProductIndex].id), (string.Empty), (string.Empty));
            AnalyticsManager.Instance.TrackContentEvent("tap_iap_product", "IAP Best Product {" + bankDataList[bestProductIndex].id + "}");
        }
    }

    private void ResetInAppData()
    {
        for (int i = 0; i < spawnObjects.Count; i++)
        {
            Spawner.Destroy(spawnObjects[i]);
        }

        spawnObjects.Clear();
        bankDataList.Clear();
    }
    #endregion

    #region UI Events
    private void OnEnable()
    {
        // Also set here so instance points at this component every time it is re-enabled.
        instance = this;
    }

    public void OpenBankScreen(bool fromGamePlay)
    {
        // Alpha is reset to 0 so the fade always starts from invisible.
        canvasGroup.alpha = 0;
        this.fromGamePlay = fromGamePlay;
        EnableDisableObject(true);
        rectTransform.DOAnchorPosY(0, 0.3f).SetEase(Ease.InQuad);
        canvasGroup.DOFade(1, 0.3f);
    }



    public void CloseClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        // Returns control to whichever screen opened the bank; the chapter screen is also re-shown
        // because it was not the game-play path.
        if (fromGamePlay)
        {
            GamePlayScreen.Instance.Invoke("UpdateOpenChildObject", 0.15f);
        }
        else
        {
            ChapterScreen.instance.EnableDisableObject(true);
            ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
        }

        rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.InQuad);
        canvasGroup.DOFade(0, 0.3f);

        // 0.75 s leaves time for the 0.3 s slide and fade to finish before deactivation.
        Invoke("WaitAndDisable", 0.75f);
        PromoteGame.instance.DisplayPromoteData();

        IsProductPurchased = false;
    }
    #endregion

    #region Helper Methods
    private void WaitAndDisable()
    {
        EnableDisableObject(false);
        rectTransform.anchoredPosition = hiddenPosition;
        // The dress-up shop blocks its back key while the bank is open over it.
        Assets.Scripts.DressUp.DressUpScreen.isOpenChildObject = false;
    }

    private void HandleOnInAppPurchaseInitialized(bool result)
    {
        // Removed first so a later Init does not run this handler again.
        IAPManager.SharedInstance.OnInAppPurchaseInitialized -= HandleOnInAppPurchaseInitialized;
        if (result)
        {
            for (int i = 0; i < spawnObjects.Count; i++)
            {
                spawnObjects[i].GetComponent<DisplayInApp>().UpdateLocalPrice();
            }

            // On a failed init the rows and featured panel keep the server prices.
            if (bestProductIndex < bankDataList.Count)
                txtPurchaseAmount.text = IAPManager.SharedInstance.GetProductLocalizedPriceString(bankDataList[bestProductIndex].id);
        }
    }

    private void HandleOnIAPSuccess(string _productID, string _purchaseTokenReceipt, string _transactionID)
    {
        IAPManager.SharedInstance.OnInAppPurchaseSuccessful -= HandleOnIAPSuccess;
        IAPManager.SharedInstance.OnInAppPurchaseFailed -= HandleOnIAPFailed;

        IsProductPurchased = true;
        IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.validated, _productID, IAPManager.SharedInstance.GetProductCurrencyCode(_productID), (_transactionID), (_purchaseTokenReceipt));
        // The receipt is written to disk before posting, so if the post never succeeds it is sent
        // again by ResendPendingIAPs on the next data load.
        SavePending(_productID, _purchaseTokenReceipt, _transactionID);
        _SendPurchaseIAPInfo(_productID, _purchaseTokenReceipt, _transactionID);

    }
    private void _SendPurchaseIAPInfo(string _productID, string _purchaseTokenReceipt, string _transactionID)
    {
        RequestHelper newRequest = new RequestHelper
        {
            Uri = RestApi.getAPI_PurchaseIAP(),
            Method = "POST",
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
            Body = new InAppPurchaseResponse.InputParamsAndroid
            {
                productId = _productID,
                purchaseToken = _purchaseTokenReceipt,
                transactionId = _transactionID,
                clientVersion = Application.version
            }
        };

        RestClient.Post(newRequest)
        .Then(response =>
        {
            try
            {
                // The loading overlay shown at tap time is hidden as soon as the server answers,
                // whatever the result.
                LoadingPanel.instance.EnableDisableObject(false);
                InAppPurchaseResponse.RootObject inAppPurchaseResponse = JsonUtility.FromJson<InAppPurchaseResponse.RootObject>(response.Text);

                // A logged-out reply stops here and leaves the receipt in the pending file.
                if (GameManager.Instance.Response_IsLoggedOut(inAppPurchaseResponse))
                {
                    return;
                }

                if (GameManager.Instance.Response_HasErrors(inAppPurchaseResponse))
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_PurchaseIAP", inAppPurchaseResponse, true);
                    return;
                }

                // Only a reply without errors removes the receipt from the pending file.
                RemoveCompletedTransaction(_productID, _purchaseTokenReceipt, _transactionID);

                // For a duplicate receipt the server reports no new credit, so the balance update,
                // popup and completion tracking are skipped.
                if (!inAppPurchaseResponse.payload.duplicate)
                {
                    // Energy and coin totals are taken from the server session rather than adding
                    // the reward locally.
                    GameManager.Instance.getGameData().UpdateEnergyInfo(inAppPurchaseResponse.session.avatar.energy_daily, inAppPurchaseResponse.session.avatar.energy_premium,
                        inAppPurchaseResponse.session.avatar.coins);
                    GameManager.Instance.UpdateSessionAdsData(inAppPurchaseResponse.session.ads);

                    fireworks.SetActive(true);

                    //Display message
                    PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("IN_APP_PURCHASE_CONFIRMATION", false), LocalizationManager.Instance.GetValueForKey("IN_APP_PURCHASE_CONFIRMATION_TEXT", false) + " " + inAppPurchaseResponse.payload.purchase.reward + " PAs.",
                   (button) =>
                   {
                       fireworks.SetActive(false);
                   }, true, true);

                    AnalyticsManager.Instance.TrackIAPEvent(inAppPurchaseResponse.payload.purchase.price, inAppPurchaseResponse.payload.purchase.currency, _productID);
                    IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.completed, _productID, IAPManager.SharedInstance.GetProductCurrencyCode(_productID), (string.Empty), (string.Empty));
                }
            }
            catch (System.Exception e)
            {
                // An exception while handling the reply is reported together with the request and
                // response; if it happens before RemoveCompletedTransaction, the receipt stays
                // pending.
                ErrorReporting.Send(newRequest, response, e.ToString());
                IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.completed_error, _productID, IAPManager.SharedInstance.GetProductCurrencyCode(_productID), (string.Empty), (string.Empty));
            }
        }).Catch(err =>
        {
            ErrorReporting.Send(newRequest, err.ToString());
            // A failed request offers a retry that posts the same receipt again, and the receipt
            // also stays in the pending file.
            GameManager.Instance.Response_ErrorRetry(0, () =>
            {
                _SendPurchaseIAPInfo(_productID, _purchaseTokenReceipt, _transactionID);
            });
            IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.completed_error, _productID, IAPManager.SharedInstance.GetProductCurrencyCode(_productID), (string.Empty), (string.Empty));
        });

    }
    #region Error Handler
    private void HandleOnIAPFailed(string failureReason, bool showToUser)
    {
        IAPManager.SharedInstance.OnInAppPurchaseSuccessful -= HandleOnIAPSuccess;
        IAPManager.SharedInstance.OnInAppPurchaseFailed -= HandleOnIAPFailed;

        LoadingPanel.instance.EnableDisableObject(false);

        // InfoPanel only shows text in dev mode, so the player sees the reason only when
        // showToUser is true.
        InfoPanel.instance.ShowErrorMessage(failureReason);
        if (showToUser)
        {
            GameManager.Instance.ShowErrorMessage("Purchase Failed", failureReason);
        }
    }

    #endregion

    #region IO calls
    public void SavePending(string productId, string purchaseTokenReceipt, string transactionId)
    {
        try
        {
            // Appends one line in the form "productId token transactionId" followed by the
            // platform newline.
            System.IO.File.AppendAllText(Application.persistentDataPath + System.IO.Path.DirectorySeparatorChar + PENDING_IAP_FILE_NAME, productId + " " + purchaseTokenReceipt + " " + transactionId + System.Environment.NewLine);
        }
        catch (System.Exception e)
        {
            InfoPanel.instance.ShowErrorMessage("Exception: " + e.Message);
        }
    }

    public void ResendPendingIAPs()
    {
        try
        {
            if (System.IO.File.Exists(Application.persistentDataPath + System.IO.Path.DirectorySeparatorChar + PENDING_IAP_FILE_NAME))
            {
                string allTokens = System.IO.File.ReadAllText(Application.persistentDataPath + System.IO.Path.DirectorySeparatorChar + PENDING_IAP_FILE_NAME);
                // The file is deleted after reading, and each valid entry is appended again by
                // SavePending before it is resent, so entries remain pending until the server
                // accepts them.
                System.IO.File.Delete(Application.persistentDataPath + System.IO.Path.DirectorySeparatorChar + PENDING_IAP_FILE_NAME);

                if (!string.IsNullOrEmpty(allTokens))
                {
                    // Pieces with fewer than three space-separated parts, such as the empty piece
                    // after the final newline, are skipped.
                    string[] tokensList = allTokens.Split(new char[] { '\n' });
                    for (int i = 0; i < tokensList.Length; i++)
                    {
                        string[] productList = tokensList[i].Split(new char[] { ' ' });
                        // A line such as "pack_a tok1 tx1" yields three parts and is resent; any
                        // parts after the third are ignored.
                        if (productList.Length >= 3)
                        {
                            SavePending(productList[0], productList[1], productList[2]);
                            _SendPurchaseIAPInfo(productList[0], productList[1], productList[2]);
                        }
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            InfoPanel.instance.ShowErrorMessage("Exception: " + e.Message);
        }
    }


    public void RemoveCompletedTransaction(string productId, string purchaseToken, string transactionId)
    {
        // The text must match the saved line exactly, including the newline, and Replace removes
        // every copy of it.
        string contentToRemove = productId + " " + purchaseToken + " " + transactionId + System.Environment.NewLine;
        try
        {
            string allTokens = System.IO.File.ReadAllText(Application.persistentDataPath + System.IO.Path.DirectorySeparatorChar + PENDING_IAP_FILE_NAME);
            allTokens = allTokens.Replace(contentToRemove, string.Empty);
            System.IO.File.WriteAllText(Application.persistentDataPath + System.IO.Path.DirectorySeparatorChar + PENDING_IAP_FILE_NAME, allTokens);
        }
        catch (System.Exception)
        {
            // Any failure to read or write the file, including when the file does not exist, ends
            // up here.
            ErrorReporting.ShowDiskFullErrorMessage();
        }
    }
    #endregion
    private void OnScreenSizeChange()
    {
        // In portrait the containers follow the panel height; for example, a height of 1920 gives
        // 1920 and 1420. Landscape uses the fixed values 1600 and 1100.
        if (rectTransform.rect.width < rectTransform.rect.height)
        {
            scrollContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rectTransform.rect.height);
            bankDataParent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rectTransform.rect.height - 500f);
        }
        else
        {
            scrollContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1600);
            bankDataParent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1100);
        }
    }
    #endregion

    #region Back key
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseClickEvent();
        }

        // Comparing the rect every frame catches resolution or orientation changes and triggers a
        // new layout.
        if (!res.Equals(rectTransform.rect))
        {
            res = rectTransform.rect;
            OnScreenSizeChange();
        }
    }
    #endregion
}
