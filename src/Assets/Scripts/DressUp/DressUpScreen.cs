/*
 * Runs the avatar dress-up screen. When it opens, it slides in and fetches three things: the
 * shop's item list, the category list with its icons, and the items the player already owns. Only
 * after all three have arrived does it load the avatar's current outfit and build the category
 * buttons. The worn outfit is kept as two ordered id lists, bodies and clothes. Every equip,
 * remove or purchase edits those lists and then rebuilds the avatar's layered images and the item
 * buttons' states from them. Closing slides the screen out, sends both lists to the server to save
 * the outfit and, when opened from gameplay, reloads the gameplay avatar.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Api;
using Assets.Scripts.GamePlay;
using Assets.Scripts.Helpers;
using Assets.Scripts.poco;
using DG.Tweening;
using ThirdParty.Analytics;
using ThirdParty.Mediation;
using Welsano;
using Welsano.Audio;
using Welsano.Helpers;
using Welsano.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.DressUp
{
    /// <summary>
    /// Awake stores each instance in the static instance field, so other screens and the
    /// reward-video callbacks reach whichever copy woke last.
    /// </summary>
    internal class DressUpScreen : MonoBehaviour
    {
        private RectTransform rectTransform;

        [SerializeField]
        private CanvasGroup clothItemsCanvasGroup;
        /// <summary>
        /// Pose used by ZoomOut; only its y is read. It is set once, on the first opening, to the
        /// avatar body's starting x with y fixed at 700.
        /// </summary>
        private Vector2 zoomOutPos;

        /// <summary>
        /// The avatar body's anchored position captured on the first opening, before any zoom tween
        /// has run; ZoomIn animates back to its y.
        /// </summary>
        private Vector2 zoomInPos;
        /// <summary>
        /// Makes the zoom poses be captured only once, so a later opening cannot record a position
        /// left over from an earlier zoom.
        /// </summary>
        private bool wasInit;
        [SerializeField]
        private RectTransform avatarRectTransform;
        [SerializeField]
        private Image avatarBody;
        /// <summary>
        /// Avatar preview scale from the current-dressing response; each spawned layer is scaled by
        /// 1.7 times this value, and it stays at the float default of 0 until that response
        /// arrives.
        /// </summary>
        private float scaleRatio;
        /// <summary>
        /// Filled index for index with currentBodies (and the next field with currentClothes) each
        /// time the avatar layers are rebuilt.
        /// </summary>
        private Image[] avatarBodyElements;
        private Image[] avatarClothElements;
        [SerializeField]
        private GameObject panelItemTypeScrollRect;
        [SerializeField]
        private GameObject panelClothSelectScrollRect;
        /// <summary>
        /// Set in Awake and used by other screens to reach this screen.
        /// </summary>
        public static DressUpScreen instance = null;
        private bool isZoomIn;
        /// <summary>
        /// Off-screen resting position, 400 units below the open position of y 0; opening tweens y
        /// from here to 0 and closing tweens back.
        /// </summary>
        private Vector2 hiddenPosition = new Vector2(0, -400);
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private Image arrowLeft;
        [SerializeField]
        private Image arrowRight;
        [SerializeField]
        private Text headerText;
        /// <summary>
        /// Full shop item list; FindItemForId, GetItemById, the item views and the avatar rebuild
        /// all read it, so none of them may run before LoadItemsList has stored it.
        /// </summary>
        private Assets.Scripts.poco.DressUpItemsAllShop.RootObject itemsAllShop;
        /// <summary>
        /// Category lists for bodies and clothes; CheckDownloadComplete removes categories without
        /// items, and the category buttons and arrow navigation index into what remains.
        /// </summary>
        private Assets.Scripts.poco.DressUpCategoriesAllShop.RootObject categoriesAll;
        /// <summary>
        /// Pooled objects currently spawned as avatar layers, item buttons and category buttons;
        /// each list is destroyed back to the Spawner before being rebuilt.
        /// </summary>
        private List<GameObject> spawnAvatarObjects = new List<GameObject>();
        private List<GameObject> spawnItemsObjects = new List<GameObject>();
        /// <summary>
        /// Order is fixed by RefreshCategoriesView: index 0 is the outfit button, then one per body
        /// category, then one per cloth category. MarkCategoryAsCurrent computes its indices from
        /// this order.
        /// </summary>
        private List<GameObject> spawnCategoriesObjects = new List<GameObject>();
        /// <summary>
        /// Ids the player owns: the server's list plus anything bought while the screen is open. It
        /// decides whether a click equips directly or goes through a purchase.
        /// </summary>
        private List<int> itemsOwned = new List<int>();
        /// <summary>
        /// -1 means the outfit view, which is selected on opening until the player picks a
        /// category.
        /// </summary>
        private int current_category_id;
        /// <summary>
        /// Position within the bodies or the clothes list, depending on current_category_type; the
        /// arrows step this value.
        /// </summary>
        private int current_category_index;
        private int current_category_type;

        /// <summary>
        /// Worn item ids in draw order, bodies before clothes; after CleanDuplicates they hold at
        /// most one item per category across both lists.
        /// </summary>
        private List<int> currentBodies = new List<int>();
        private List<int> currentClothes = new List<int>();

        /// <summary>
        /// Values for current_category_type and the first argument of MarkCategoryAsCurrent.
        /// </summary>
        private const int CAT_TYPE_BODY = 0;
        private const int CAT_TYPE_CLOTH = 1;
        private const int CAT_TYPE_SPECIAL = 2;

        /// <summary>
        /// Becomes true only when the current dressing has arrived. Item clicks, category clicks,
        /// the arrows and saving all return early while it is false.
        /// </summary>
        private bool isDataLoaded;
        /// <summary>
        /// Category key to id, built from both body and cloth categories of the categories
        /// response.
        /// </summary>
        private Dictionary<string, int> mapCatKeyToId;
        /// <summary>
        /// Counts finished loads. It is incremented by the owned-items response, the items response
        /// and the category images callback, and CheckDownloadComplete proceeds when it reaches 3.
        /// </summary>
        private int downloadCnt;
        /// <summary>
        /// Category whose items fill the item panel; 0 while the outfit view is shown.
        /// </summary>
        private int currentCategoryId;
        /// <summary>
        /// Chooses what closing does: return to the chapter screen, or refresh the gameplay avatar
        /// after saving.
        /// </summary>
        private bool fromGamePlay;

        /// <summary>
        /// Static flag set while the bank screen is opened from this one; Update ignores Escape
        /// while it is true, and every opening of this screen clears it.
        /// </summary>
        public static bool isOpenChildObject = false;

        /// <summary>
        /// Item waiting on a rewarded video; one of the two video handlers buys it and then clears
        /// this field.
        /// </summary>
        private Assets.Scripts.poco.DressUpItemsAllShop.Item dressupItem;

        /// <summary>
        /// Hiding in Awake keeps the screen inactive and parked below until OpenDressUpScreen is
        /// called.
        /// </summary>
        private void Awake()
        {
            instance = this;
            rectTransform = GetComponent<RectTransform>();
            EnableDisableObject(false);
        }

        /// <summary>
        /// Hides the screen and parks it at the hidden position.
        /// </summary>
        private void OnLoadGameData()
        {
            EnableDisableObject(false);
            rectTransform.anchoredPosition = this.hiddenPosition;
        }
        
        /// <summary>
        /// On false it parks and deactivates the screen. On true it activates it and resets
        /// per-session state: owned and worn lists, the loaded flag and the selected category. The
        /// false path leaves those lists untouched, so saving after hiding still sees them.
        /// </summary>
        public void EnableDisableObject(bool value)
        {
            // Parking before deactivation means the next opening starts its slide from below.
            if (!value) rectTransform.anchoredPosition = this.hiddenPosition;
            gameObject.SetActive(value);
            if (value)
            {
                isOpenChildObject = false;
                
                // Captured here rather than in Awake because the avatar body's layout position is
                // read the first time the screen is shown.
                if (!wasInit)
                {
                    wasInit = true;
                    zoomInPos = avatarBody.rectTransform.anchoredPosition;
                    zoomOutPos = new Vector2(avatarBody.rectTransform.anchoredPosition.x, 700);
                }

                // With the loaded flag cleared, clicks are ignored until LoadCurrentDressing
                // finishes, and the -1 makes that method open the outfit category.
                current_category_id = -1;
                isDataLoaded = false;

                itemsOwned.Clear();
                currentBodies.Clear();
                currentClothes.Clear();

            }
        }

        /// <summary>
        /// Called by other screens. It fades the screen in, slides it up to y 0, and starts the
        /// three loads only once the 0.3 second fade has completed.
        /// </summary>
        public void OpenDressUpScreen(bool fromGamePlay)
        {
            // Alpha is set to 0 before activation so the first visible frame is the start of the
            // fade.
            canvasGroup.alpha = 0;
            EnableDisableObject(true);

            this.fromGamePlay = fromGamePlay;

            // Pooled buttons and avatar layers from a previous session are returned, and the
            // counter restarts so CheckDownloadComplete again waits for three fresh completions.
            ResetData();
            downloadCnt = 0;
            rectTransform.DOAnchorPosY(0, 0.3f).SetEase(Ease.InQuad);
            canvasGroup.DOFade(1, 0.3f).OnComplete(() =>
            {
                LoadItemsList();
                LoadCategoriesList();
                LoadAlreadyBoughtItems();
            });
        }

        /// <summary>
        /// Entered from CheckDownloadComplete when a required payload list is missing; it clears
        /// the spawned objects and repeats the three loads with the counter back at 0.
        /// </summary>
        private void TryReload()
        {
            ResetData();
            downloadCnt = 0;
            LoadItemsList();
            LoadCategoriesList();
            LoadAlreadyBoughtItems();
        }

        /// <summary>
        /// One of the three loads. It fills itemsOwned from the server and then counts itself
        /// toward the completion check.
        /// </summary>
        private void LoadAlreadyBoughtItems()
        {
            LoadingPanel.instance.EnableDisableObject(true);
            CSRequestHelper csReq = new CSRequestHelper();
            csReq.Uri = RestApi.getAPI_DressUp_ItemsAlreadyBuy();
            csReq.Method = "GET";
            csReq.Headers = GameManager.Instance.getGameData().buildAuthDict();
            ClientServerManager.SendServerCall(csReq, (UnityEngine.Events.UnityAction<string>)(response =>
            {
                var obj = JsonUtility.FromJson<Assets.Scripts.poco.DressUpItemsAlreadyBought.RootObject>(response);
                LoadingPanel.instance.EnableDisableObject(false);
                // A logged-out or error response returns before the counter is incremented, so the
                // screen never reaches the completion step in that session.
                if (GameManager.Instance.Response_IsLoggedOut(obj)) return;
                if (GameManager.Instance.Response_HasErrors(obj))
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_DressUp_ItemsAlreadyBuy", obj);
                    return;
                }

                for (int i = 0; i < obj.payload.dressing.Count; i++)
                {
                    itemsOwned.Add(obj.payload.dressing[i].id);
                }

                // Each loader calls CheckDownloadComplete after incrementing, so whichever of the
                // three finishes last triggers the build.
                downloadCnt++;
                CheckDownloadComplete();

            }), true);
        }

        /// <summary>
        /// Enforces one worn item per category across both lists. The first pass keeps each body
        /// and drops any later body, and any cloth, sharing its category. The second pass does the
        /// same starting from each remaining cloth. Every id must exist in itemsAllShop, because
        /// the found item is read directly.
        /// </summary>
        private void CleanDuplicates()
        {
            // for bodies:
            // if there is more than one item of the same category then remove the later ones

            for (int i = 0; i < currentBodies.Count(); i++)
            {
                // Example: bodies [10, 11] and clothes [20], all in category 5. With i = 0, 11 is
                // removed from bodies and 20 from clothes, leaving only 10.
                Assets.Scripts.poco.DressUpItemsAllShop.Item it = FindItemForId(currentBodies[i]);
                // j is advanced only when nothing was removed, because RemoveAt shifts the next
                // element into position j.
                for (int j = i + 1;j < currentBodies.Count();)
                {
                    Assets.Scripts.poco.DressUpItemsAllShop.Item it2 = FindItemForId(currentBodies[j]);
                    if (it.item_category_id == it2.item_category_id)
                    {
                        currentBodies.RemoveAt(j);
                        continue;
                    }
                    j++;
                }
                // A cloth that shares a worn body's category is dropped, so on conflict the body
                // list wins.
                for(int j = 0;j < currentClothes.Count();)
                {
                    Assets.Scripts.poco.DressUpItemsAllShop.Item it2 = FindItemForId(currentClothes[j]);
                    if (it.item_category_id == it2.item_category_id)
                    {
                        currentClothes.RemoveAt(j);
                        continue;
                    }
                    j++;
                }
            }

            for (int i = 0; i < currentClothes.Count(); i++)
            {
                Assets.Scripts.poco.DressUpItemsAllShop.Item it = FindItemForId(currentClothes[i]);
                for (int j = i + 1; j < currentClothes.Count();)
                {
                    Assets.Scripts.poco.DressUpItemsAllShop.Item it2 = FindItemForId(currentClothes[j]);
                    if (it.item_category_id == it2.item_category_id)
                    {
                        currentClothes.RemoveAt(j);
                        continue;
                    }
                    j++;
                }
                for(int j = 0;j < currentBodies.Count();)
                {
                    Assets.Scripts.poco.DressUpItemsAllShop.Item it2 = FindItemForId(currentBodies[j]);
                    if (it.item_category_id == it2.item_category_id)
                    {
                        currentBodies.RemoveAt(j);
                        continue;
                    }
                    j++;
                }
            }
        }

        /// <summary>
        /// Puts an item on by category. Within the list chosen by isBody, the first entry whose
        /// category key matches the new item's is overwritten in place, keeping its draw position.
        /// Otherwise the id is appended, so it draws on top.
        /// </summary>
        private void AddOrReplaceCurrentBodyOrCloth(int id, bool isBody)
        {
            Assets.Scripts.poco.DressUpItemsAllShop.Item it = FindItemForId(id);
            // Categories are compared by key string, looked up from the category id; an item whose
            // category was pruned gets a null key here.
            string key = FindCategoryKeyForId(it.item_category_id);
            if (isBody)
            {
                for (int i = 0; i < currentBodies.Count(); i++)
                {
                    Assets.Scripts.poco.DressUpItemsAllShop.Item it2 = FindItemForId(currentBodies[i]);
                    var key2 = FindCategoryKeyForId(it2.item_category_id);
                    if (key2.Equals(key))
                    {
                        currentBodies[i] = id;
                        return;
                    }
                }
                currentBodies.Add(id);
            } else
            {
                for (int i = 0; i < currentClothes.Count(); i++)
                {
                    Assets.Scripts.poco.DressUpItemsAllShop.Item it2 = FindItemForId(currentClothes[i]);
                    var key2 = FindCategoryKeyForId(it2.item_category_id);
                    if (key2.Equals(key))
                    {
                        currentClothes[i] = id;
                        return;
                    }
                }
                currentClothes.Add(id);
            }
        }

        /// <summary>
        /// The single edit point for the worn outfit. A zero remove_id means equip id; any other
        /// value takes remove_id off. Either way the avatar layers and the visible buttons'
        /// selected and owned states are rebuilt.
        /// </summary>
        private void AddOrRemoveItemToAvatar(int id, bool isBody, int remove_id = 0)
        {

            // ADD
            if (remove_id == 0)
            {
                AddOrReplaceCurrentBodyOrCloth(id, isBody);
            }
            // REMOVE
            else
            {
                // Both lists are tried because callers do not say which list holds the id;
                // List.Remove takes out only the first match and ignores absent ids.
                currentBodies.Remove(remove_id);
                currentClothes.Remove(remove_id);
            }

            UpdateAvatarBodiesAndClothes();

            RefreshItemsView_Prices();
        }
        
        /// <summary>
        /// Called when the screen has finished closing. It sends the worn bodies and clothes with a
        /// PUT and replaces the local lists with the server's answer.
        /// </summary>
        private void SaveCurrentDressupAndExit()
        {
            // Closing before the current dressing has arrived sends nothing, since the lists then
            // hold no outfit loaded from the server.
            if (!isDataLoaded) return;

            LoadingPanel.instance.EnableDisableObject(true);
            var p = new Assets.Scripts.poco.DressUpAddItemAvatar.QueryParams();
            // The request gets its own copies of the lists, so later edits to the worn lists do
            // not change what is being sent.
            p.bodies = new List<int>(currentBodies);
            p.dressup = new List<int>(currentClothes);
            CSRequestHelper csReq = new CSRequestHelper();
            csReq.Uri = RestApi.getAPI_DressUp_SaveDressup();
            csReq.Method = "PUT";
            csReq.Headers = GameManager.Instance.getGameData().buildAuthDict();
            csReq.Body = p;
            ClientServerManager.SendServerCall(csReq, (UnityEngine.Events.UnityAction<string>)(response =>
            {
                var obj = JsonUtility.FromJson<Assets.Scripts.poco.DressUpAddItemAvatar.RootObject>(response);
                LoadingPanel.instance.EnableDisableObject(false);
                if (GameManager.Instance.Response_IsLoggedOut(obj)) return;
                if (GameManager.Instance.Response_HasErrors(obj))
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_DressUp_AddItemAvatar", obj);
                    return;
                }

                // This response carries plain ids, unlike the current-dressing response whose
                // entries carry an id field, and the saved lists are de-duplicated again by
                // category.
                currentBodies.Clear();
                currentClothes.Clear();
                for (int i = 0; i < obj.payload.bodies.Count; i++)
                {
                    currentBodies.Add(obj.payload.bodies[i]);
                }
                for (int i = 0; i < obj.payload.dressup.Count; i++)
                {
                    currentClothes.Add(obj.payload.dressup[i]);
                }
                CleanDuplicates();

                LoadingPanel.instance.EnableDisableObject(false);
                // Only when the screen was opened from gameplay: the gameplay screen's
                // UpdateOpenChildObject runs after 0.15 seconds and the gameplay avatar reloads
                // its dressing.
                if (fromGamePlay)
                {
                    GamePlayScreen.Instance.Invoke("UpdateOpenChildObject", 0.15f);
                    GamePlayDressUp.Instance.LoadCurrentDressing();
                }

            }), true);
        }

        /// <summary>
        /// Buys one item with a POST whose URL carries the item id and whether a rewarded video was
        /// watched. On success it applies the session's energy and coin totals and ads data, marks
        /// the item owned and puts it on.
        /// </summary>
        private void BuyItem(int item_id, bool isBody, bool isVideoWatched = false)
        {
            LoadingPanel.instance.EnableDisableObject(true);
            CSRequestHelper csReq = new CSRequestHelper();
            csReq.Uri = RestApi.getAPI_DressUp_BuyingItems(item_id, isVideoWatched);
            csReq.Method = "POST";
            csReq.Headers = GameManager.Instance.getGameData().buildAuthDict();
            ClientServerManager.SendServerCall(csReq, (UnityEngine.Events.UnityAction<string>)(response =>
            {
                var obj = JsonUtility.FromJson<Assets.Scripts.poco.DressUpBuyingItems.RootObject>(response);
                LoadingPanel.instance.EnableDisableObject(false);
                if (GameManager.Instance.Response_IsLoggedOut(obj)) return;
                if (GameManager.Instance.Response_HasErrors(obj))
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_DressUp_BuyingItems", obj);
                    return;
                }

                // The balances shown elsewhere come from this session block, so they change only
                // after the server confirms the purchase.
                GameManager.Instance.getGameData()
                    .UpdateEnergyInfo(obj.session.avatar.energy_daily, obj.session.avatar.energy_premium,
                        obj.session.avatar.coins);
                GameManager.Instance.UpdateSessionAdsData(obj.session.ads);
                // Owned is recorded before equipping, so the refreshed buttons already show the
                // item as owned.
                itemsOwned.Add(item_id);
                AddOrRemoveItemToAvatar(item_id, isBody);

            }), true);
        }

        /// <summary>
        /// Runs once all three loads are done. It replaces the worn lists with the server's current
        /// outfit, sets the preview scale, draws the avatar, marks the screen loaded and selects
        /// the outfit category if none is selected.
        /// </summary>
        private void LoadCurrentDressing()
        {
            LoadingPanel.instance.EnableDisableObject(true);
            CSRequestHelper csReq = new CSRequestHelper();
            csReq.Uri = RestApi.getAPI_DressUp_GetItemAvatar();
            csReq.Method = "GET";
            csReq.Headers = GameManager.Instance.getGameData().buildAuthDict();
            ClientServerManager.SendServerCall(csReq, (UnityEngine.Events.UnityAction<string>)(response =>
            {
                var obj = JsonUtility.FromJson<Assets.Scripts.poco.DressUpCurrentAvatar.RootObject>(response);
                LoadingPanel.instance.EnableDisableObject(false);
                if (GameManager.Instance.Response_IsLoggedOut(obj)) return;
                if (GameManager.Instance.Response_HasErrors(obj))
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_DressUp_GetItemAvatar", obj);
                    return;
                }

                currentBodies.Clear();
                currentClothes.Clear();
                for (int i = 0; i < obj.payload.bodies.Count; i++)
                {
                    currentBodies.Add(obj.payload.bodies[i].id);
                }
                for (int i = 0; i < obj.payload.dressup.Count; i++)
                {
                    currentClothes.Add(obj.payload.dressup[i].id);
                }
                CleanDuplicates();

                // Avatar Preview Ratio
                scaleRatio = obj.payload.ratio;
                UpdateAvatarBodiesAndClothes();

                isDataLoaded = true;
                // current_category_id is -1 right after opening, so the outfit view of worn items
                // is what the player sees first.
                if (current_category_id == -1)
                {
                    OnSpecialCategoryClick();
                }

            }), true);
        }

        /// <summary>
        /// Destroys every avatar layer and spawns one pooled BodyElement image per worn id under
        /// the avatar body. Bodies are layered first and clothes after, so clothes are stacked
        /// after all bodies.
        /// </summary>
        private void UpdateAvatarBodiesAndClothes()
        {
            // Clear all the spawned objects
            for (int i = 0; i < spawnAvatarObjects.Count; i++)
            {
                Spawner.Destroy(spawnAvatarObjects[i]);
            }
            spawnAvatarObjects.Clear();
            
            
            avatarBodyElements = new Image[currentBodies.Count()];
            avatarClothElements = new Image[currentClothes.Count()];
            // With an empty shop list the arrays are still allocated at the list sizes, but no
            // layers are spawned.
            if (itemsAllShop.payload.items.Count > 0)
            {
                for (int i = 0; i < currentBodies.Count(); i++) {
                    GameObject avatarElement = Spawner.Spawn("BodyElement");
                    avatarElement.transform.SetParent(avatarBody.transform);
                    // Example: a payload ratio of 0.5 gives every layer a local scale of 0.85.
                    avatarElement.transform.localScale = new Vector2(1.7f * scaleRatio, 1.7f * scaleRatio);
                    avatarElement.transform.localPosition = Vector3.zero;
                    var rect = avatarElement.transform.GetComponent<RectTransform>();
                    // Zeroing offsetMax.y pins each layer's top edge to the parent's top.
                    rect.offsetMax = new Vector2(rect.offsetMax.x, 0);
                    avatarElement.transform.SetSiblingIndex(i);
                    avatarBodyElements[i] = avatarElement.GetComponent<Image>();
                    avatarBodyElements[i].GetComponent<AspectRatioFitter>().aspectRatio = 1f;
                    // Each layer stays invisible until LoadItemSprite has its sprite, so a
                    // half-loaded avatar never shows an empty image.
                    avatarBodyElements[i].enabled = false;

                    LoadItemSprite(avatarBodyElements[i], FindItemForId(currentBodies[i]));

                    spawnAvatarObjects.Add(avatarElement);
                }

                for (int i = 0; i < currentClothes.Count; i++) {
                    GameObject avatarElement = Spawner.Spawn("BodyElement");
                    avatarElement.transform.SetParent(avatarBody.transform);
                    avatarElement.transform.localScale = new Vector2(1.7f * scaleRatio, 1.7f * scaleRatio);
                    avatarElement.transform.localPosition = Vector3.zero;
                    var rect = avatarElement.transform.GetComponent<RectTransform>();
                    rect.offsetMax = new Vector2(rect.offsetMax.x, 0);
                    // Clothes take indices after all bodies; with 2 bodies the first cloth gets
                    // sibling index 2.
                    avatarElement.transform.SetSiblingIndex(i+currentBodies.Count());
                    avatarClothElements[i] = avatarElement.GetComponent<Image>();
                    avatarClothElements[i].GetComponent<AspectRatioFitter>().aspectRatio = 1f;
                    avatarClothElements[i].enabled = false;

                    LoadItemSprite(avatarClothElements[i], FindItemForId(currentClothes[i]));
                    spawnAvatarObjects.Add(avatarElement);
                }
            }
        }

        /// <summary>
        /// Stores the category lists, starts downloading their icons and builds mapCatKeyToId. This
        /// response does not count toward completion itself; OnCatImagesLoaded does that once the
        /// icons are in.
        /// </summary>
        private void LoadCategoriesList()
        {
            LoadingPanel.instance.EnableDisableObject(true);
            CSRequestHelper csReq = new CSRequestHelper();
            csReq.Uri = RestApi.getAPI_DressUp_CategoriesAllShop();
            csReq.Method = "GET";
            csReq.Headers = GameManager.Instance.getGameData().buildAuthDict();
            ClientServerManager.SendServerCall(csReq, (UnityEngine.Events.UnityAction<string>)(response =>
            {
                var obj = JsonUtility.FromJson<Assets.Scripts.poco.DressUpCategoriesAllShop.RootObject>(response);
                if (GameManager.Instance.Response_IsLoggedOut(obj)) return;
                if (GameManager.Instance.Response_HasErrors(obj))
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_DressUp_CategoriesAllShop", obj);
                    return;
                }

                categoriesAll = obj;
                // Icon downloads start before the map is built; the images callback only counts
                // and checks, so the order is harmless.
                LoadCategoriesImages();
                // Dictionary.Add throws on a repeated key, so body and cloth category keys must be
                // distinct across both lists.
                mapCatKeyToId = new Dictionary<string, int>();
                for (int i = 0; i < categoriesAll.payload.bodies.Count; i++)
                {
                    mapCatKeyToId.Add(categoriesAll.payload.bodies[i].key, categoriesAll.payload.bodies[i].id);
                }
                for (int i = 0; i < categoriesAll.payload.clothes.Count; i++)
                {
                    mapCatKeyToId.Add(categoriesAll.payload.clothes[i].key, categoriesAll.payload.clothes[i].id);
                }

            }), true);
        }

        /// <summary>
        /// One of the three loads; it stores the full shop list that every later lookup searches.
        /// </summary>
        private void LoadItemsList()
        {
            LoadingPanel.instance.EnableDisableObject(true);
            CSRequestHelper csReq = new CSRequestHelper();
            csReq.Uri = RestApi.getAPI_DressUp_ItemsAllShop();
            csReq.Method = "GET";
            csReq.Headers = GameManager.Instance.getGameData().buildAuthDict();
            ClientServerManager.SendServerCall(csReq, (UnityEngine.Events.UnityAction<string>)(response =>
            {
                var obj = JsonUtility.FromJson<Assets.Scripts.poco.DressUpItemsAllShop.RootObject>(response);
                if (GameManager.Instance.Response_IsLoggedOut(obj)) return;
                if (GameManager.Instance.Response_HasErrors(obj))
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_DressUp_ItemsAllShop", obj);
                    return;
                }

                itemsAllShop = obj;

                downloadCnt++;
                CheckDownloadComplete();
            }), true);
        }

        /// <summary>
        /// Queues every category icon as a non-expiring cached asset, keyed by URL, and waits for
        /// the whole batch before calling OnCatImagesLoaded.
        /// </summary>
        private void LoadCategoriesImages()
        { 
            LoadingPanel.instance.EnableDisableObject(true);

            Dictionary<string, Asset> assets = new Dictionary<string, Asset>();
            foreach (var b in categoriesAll.payload.bodies)
            {
                // Categories sharing an icon URL are queued once, and the local file name comes
                // from the first category that uses it.
                if (!assets.ContainsKey(b.icon))
                {
                    assets.Add(b.icon, new Asset
                    {
                        srcUrl = b.icon,
                        isExpirable = false,
                        forceLocalFileName ="icon_body_dressup_" + b.name
                    });
                }
            }
            foreach (var c in categoriesAll.payload.clothes)
            {
                if (!assets.ContainsKey(c.icon))
                {
                    assets.Add(c.icon, new Asset
                    {
                        srcUrl = c.icon,
                        isExpirable = false,
                        forceLocalFileName = "icon_cloth_dressup_" + c.name
                    });
                }
            }

            AssetCache.Instance.EnqueueResAndWait(assets, OnCatImagesLoaded);

        }

        /// <summary>
        /// Counts the icon batch toward completion only on success; on failure GameManager's retry
        /// handler receives LoadCategoriesImages, and the counter waits until a retry succeeds.
        /// </summary>
        private void OnCatImagesLoaded(bool success)
        {
            if (!success)
            {
                GameManager.Instance.Response_ErrorRetry(0, LoadCategoriesImages);
                return;
            }

            downloadCnt++;
            CheckDownloadComplete();
        }

        /// <summary>
        /// Acts only when all three loads have counted. It reloads if a payload list is missing,
        /// drops categories that have no shop items, then loads the avatar's dressing and builds
        /// the category buttons.
        /// </summary>
        private void CheckDownloadComplete() {
            if (downloadCnt == 3) { // nr of data to be downloaded
                if (categoriesAll.payload.bodies == null || categoriesAll.payload.clothes == null || itemsAllShop.payload.items == null)
                {
                    Debug.Log("Either Categories -> body/cloth is null or itemAllShop -> items are null");
                    Debug.Log("bodies = " + categoriesAll.payload.bodies);
                    Debug.Log("cloth = " + categoriesAll.payload.clothes);
                    Debug.Log("All items = " + itemsAllShop.payload.items);
                    TryReload();
                    return;
                }

                // Example: body categories with ids [1, 2, 3] and items only in categories 1 and 3
                // leave [1, 3]. i is not advanced after RemoveAt, so the shifted element is
                // checked next.
                int i = 0;
                while (i < categoriesAll.payload.bodies.Count)
                {
                    bool found = false;
                    for (int j = 0; j < itemsAllShop.payload.items.Count; j++)
                    {
                        if (itemsAllShop.payload.items[j].item_category_id == categoriesAll.payload.bodies[i].id)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found) categoriesAll.payload.bodies.RemoveAt(i);
                    else i++;
                }
                i = 0;
                while (i < categoriesAll.payload.clothes.Count)
                {
                    bool found = false;
                    for (int j = 0; j < itemsAllShop.payload.items.Count; j++)
                    {
                        if (itemsAllShop.payload.items[j].item_category_id == categoriesAll.payload.clothes[i].id)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found) categoriesAll.payload.clothes.RemoveAt(i);
                    else i++;
                }

                // Pruning runs before the buttons are built, so button indices line up with the
                // pruned lists used by the click handlers and arrows.
                LoadCurrentDressing(); //loads avatar image
                RefreshCategoriesView();
                LoadingPanel.instance.EnableDisableObject(false);
            }
        }

        /// <summary>
        /// Looks a category id up by key; an unknown key or null map entry returns 0, which
        /// TryGetValue leaves in id.
        /// </summary>
        private int GetCategoryIdByName(string catName)
        {
            int id = 0;
            mapCatKeyToId.TryGetValue(catName, out id);
            return id;
        }

        /// <summary>
        /// Loads an item's full image into a layer asynchronously, caching it under "image_" plus
        /// the URL's file name; the image is enabled only when the download succeeds. A null item
        /// hides the image.
        /// </summary>
        private void LoadItemSprite(Image img, Assets.Scripts.poco.DressUpItemsAllShop.Item item)
        {
            if (item != null) {
                AssetCache.Instance.EnqueueOneResAndWait(item.media.image, item.media.image, (success) =>
                {
                    if (success)
                    {
                        img.enabled = true;
                        Sprite s = AssetCache.Instance.LoadSprite(item.media.image);
                        img.sprite = s;
                    }
                }, false, "image_" + Path.GetFileName(item.media.image));
            }
            else
            {
                img.enabled = false;
            }
        }

        /// <summary>
        /// Linear search of the shop list by item id; null when the id is not in the shop.
        /// </summary>
        private Assets.Scripts.poco.DressUpItemsAllShop.Item FindItemForId(int id)
        {
            for(int i = 0; i < itemsAllShop.payload.items.Count; i++)
            {
                if (itemsAllShop.payload.items[i].id == id)
                {
                    return itemsAllShop.payload.items[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Key of a category id, searching body categories before cloth categories; null for ids
        /// not in either list, including pruned ones.
        /// </summary>
        private string FindCategoryKeyForId(int id)
        {
            for (int i = 0; i < categoriesAll.payload.bodies.Count; i++)
            {
                if (categoriesAll.payload.bodies[i].id == id)
                {
                    return categoriesAll.payload.bodies[i].key;
                }
            }
            for (int i = 0; i < categoriesAll.payload.clothes.Count; i++)
            {
                if (categoriesAll.payload.clothes[i].id == id)
                {
                    return categoriesAll.payload.clothes[i].key;
                }
            }
            return null;
        }

        /// <summary>
        /// First shop item, in shop-list order, that belongs to a category with this key; body
        /// categories are checked before cloth categories, and null comes back if no item matches.
        /// </summary>
        private Assets.Scripts.poco.DressUpItemsAllShop.Item FindAnyItemImageOf(string key)
        {
            for (int i = 0; i < categoriesAll.payload.bodies.Count; i++)
            {
                if (categoriesAll.payload.bodies[i].key.Equals(key))
                {
                    for(int j = 0; j < itemsAllShop.payload.items.Count; j++)
                    {
                        var it = itemsAllShop.payload.items[j];
                        if (it.item_category_id == categoriesAll.payload.bodies[i].id)
                        {
                            return it;
                        }
                    }
                }
            }
            for (int i = 0; i < categoriesAll.payload.clothes.Count; i++)
            {
                if (categoriesAll.payload.clothes[i].key.Equals(key))
                {
                    for (int j = 0; j < itemsAllShop.payload.items.Count; j++)
                    {
                        var it = itemsAllShop.payload.items[j];
                        if (it.item_category_id == categoriesAll.payload.clothes[i].id)
                        {
                            return it;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Spawns the category strip: the outfit button with a bundled sprite, then one button per
        /// remaining body category and one per cloth category, using the cached icons. Spawn order
        /// fills spawnCategoriesObjects in the layout MarkCategoryAsCurrent expects.
        /// </summary>
        private void RefreshCategoriesView()
        {
            // OUTFIT CATEGORY                                   
            GameObject item = Spawner.Spawn("ButtonItemCategory");
            var buttonComponent = item.GetComponent<Button>();
            buttonComponent.onClick.RemoveAllListeners();
            buttonComponent.onClick.AddListener(OnSpecialCategoryClick);
            item.GetComponent<Image>().sprite = Resources.Load<Sprite>("DressUp/outfit_v2");
            item.transform.SetSiblingIndex(0);
            item.transform.SetParent(panelItemTypeScrollRect.transform);
            item.transform.localScale = new Vector2(1f, 1f);
            item.transform.localPosition = Vector3.zero;
            spawnCategoriesObjects.Add(item);

            // BODIES CATEGORIES
            int i = 0;
            for (i = 0; i < categoriesAll.payload.bodies.Count; i++)
            {
                GameObject cItem = Spawner.Spawn("ButtonItemCategory");
                var btnComp = cItem.GetComponent<Button>();
                // A copy is taken because the lambda would otherwise capture the shared loop
                // variable and every button would see its final value.
                int idx = i;
                btnComp.onClick.RemoveAllListeners();
                btnComp.onClick.AddListener(() => OnCategoryBodyClick(idx));

                Image img = cItem.GetComponent<Image>();
                img.sprite = AssetCache.Instance.LoadSprite(categoriesAll.payload.bodies[i].icon);
                // Offset by one because position 0 belongs to the outfit button.
                cItem.transform.SetSiblingIndex(i+1);
                cItem.transform.SetParent(panelItemTypeScrollRect.transform);
                cItem.transform.localScale = new Vector2(1f, 1f);
                cItem.transform.localPosition = Vector3.zero;
                spawnCategoriesObjects.Add(cItem);
            }

            // CLOTHES CATEGORIES
            for (int j = 0; j < categoriesAll.payload.clothes.Count; j++)
            {
                GameObject clItem = Spawner.Spawn("ButtonItemCategory");
                var btnComp = clItem.GetComponent<Button>();
                int idx = j;
                btnComp.onClick.RemoveAllListeners();
                btnComp.onClick.AddListener(() => OnCategoryClothClick(idx));
                Image img = clItem.GetComponent<Image>();
                img.sprite = AssetCache.Instance.LoadSprite(categoriesAll.payload.clothes[j].icon);
                // After the body loop i equals the body count, so with 3 bodies the first cloth
                // button gets index 4.
                clItem.transform.SetSiblingIndex(i+j+1);
                clItem.transform.SetParent(panelItemTypeScrollRect.transform);
                clItem.transform.localScale = new Vector2(1f, 1f);
                clItem.transform.localPosition = Vector3.zero;
                spawnCategoriesObjects.Add(clItem);
            }
        }

        /// <summary>
        /// Colours a category button orange when current and black otherwise, mapping type and
        /// index onto spawnCategoriesObjects. Any exception, such as an index past the end, is
        /// swallowed so unmarking a stale selection cannot interrupt a click.
        /// </summary>
        private void MarkCategoryAsCurrent(int cat_type, int index, bool isCurr)
        {
            try {
                if (cat_type == CAT_TYPE_BODY)
                {
                    spawnCategoriesObjects[index + 1].GetComponent<Image>().color = isCurr ? new Color(1f, 0.3216f, 0f) : Color.black;
                }
                else if (cat_type == CAT_TYPE_CLOTH)
                {
                    // Example: with 3 body categories, cloth index 2 maps to 3 + 2 + 1 = 6.
                    spawnCategoriesObjects[categoriesAll.payload.bodies.Count() + index + 1].GetComponent<Image>().color = isCurr ? new Color(1f, 0.3216f, 0f) : Color.black;
                }
                else
                {
                    spawnCategoriesObjects[0].GetComponent<Image>().color = isCurr ? new Color(1f, 0.3216f, 0f) : Color.black;
                }
            } catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Selects a body category. It moves the highlight, shows both arrows, lists that
        /// category's shop items and zooms the avatar out so the item panel fits.
        /// </summary>
        private void OnCategoryBodyClick(int index)
        {
            if (!isDataLoaded) return;

            // CHANGE COLOR
            MarkCategoryAsCurrent(current_category_type, current_category_index, false);
            // The previous selection is unmarked with the old type and index before they are
            // overwritten below.
            MarkCategoryAsCurrent(CAT_TYPE_BODY, index, true);

            arrowLeft.enabled = true;
            arrowRight.enabled = true;
            AudioManager.Instance.PlayButtonClickedSound();
            current_category_index = index;
            current_category_id = categoriesAll.payload.bodies[index].id;
            current_category_type = CAT_TYPE_BODY;
            headerText.text = LocalizationManager.Instance.GetValueForKey(categoriesAll.payload.bodies[index].name);
            clothItemsCanvasGroup.gameObject.SetActive(true);
            clothItemsCanvasGroup.alpha = 1f;
            RefreshItemsView(current_category_id);
            ZoomOut();
        }

        private void OnCategoryClothClick(int index)
        {
            if (!isDataLoaded) return;

            // CHANGE COLOR
            MarkCategoryAsCurrent(current_category_type, current_category_index, false);
            MarkCategoryAsCurrent(CAT_TYPE_CLOTH, index, true);

            // The right arrow is hidden only on the last cloth category; with 4 clothes, index 3
            // gives 3 < 3, which is false.
            arrowRight.enabled = (index < categoriesAll.payload.clothes.Count - 1);
            arrowLeft.enabled = true;

            AudioManager.Instance.PlayButtonClickedSound();
            current_category_index = index;
            current_category_id = categoriesAll.payload.clothes[index].id;
            current_category_type = CAT_TYPE_CLOTH;
            headerText.text = LocalizationManager.Instance.GetValueForKey(categoriesAll.payload.clothes[index].name);
            clothItemsCanvasGroup.gameObject.SetActive(true);
            clothItemsCanvasGroup.alpha = 1f;
            RefreshItemsView(current_category_id);
            ZoomOut();
        }

        /// <summary>
        /// Selects the outfit view of worn items. Unlike the other category clicks it has no
        /// loaded-data check, which lets LoadCurrentDressing call it just before the flag matters.
        /// </summary>
        private void OnSpecialCategoryClick()
        {
            arrowRight.enabled = true;
            // The left arrow is hidden because the outfit button is first; the previous-category
            // handler has no step before it.
            arrowLeft.enabled = false;

            // CHANGE COLOR
            MarkCategoryAsCurrent(current_category_type, current_category_index, false);
            MarkCategoryAsCurrent(CAT_TYPE_SPECIAL, 0, true);

            current_category_index = 0;

            AudioManager.Instance.PlayButtonClickedSound();
            current_category_id = -1;
            current_category_type = CAT_TYPE_SPECIAL;
            headerText.text = LocalizationManager.Instance.GetValueForKey("OUTFIT");
            clothItemsCanvasGroup.gameObject.SetActive(true);
            clothItemsCanvasGroup.alpha = 1f;
            BuildOutfitItemsView();
            ZoomOut();
        }

        /// <summary>
        /// Returns every item button to the pool before an item panel is rebuilt.
        /// </summary>
        private void ClearItemObjects()
        {
            // Clear all the object pooled Items
            for (int i = 0; i < spawnItemsObjects.Count; i++)
            {
                Spawner.Destroy(spawnItemsObjects[i]);
            }
            spawnItemsObjects.Clear();
        }

        /// <summary>
        /// Toggles a worn item from the outfit view: a worn id is taken off, otherwise it is put
        /// back on. The body or cloth flag is read from the item's category, and the remove path
        /// ignores it.
        /// </summary>
        private void OnOutfitItemClick(int item_id, int x)
        {
            // if its already in use then remove
            // else add item
            if (currentClothes.Contains(item_id) || currentBodies.Contains(item_id))
            {
                AddOrRemoveItemToAvatar(0, !IsClothById(item_id), item_id) ;
            } else
            {
                AddOrRemoveItemToAvatar(item_id, !IsClothById(item_id));
            }
        }

        /// <summary>
        /// Shows a button for each worn item except those in the BODIES_BODY and BODIES_EYES
        /// categories, so those two cannot be taken off here. The view is not rebuilt after a
        /// toggle; the button stays and only its state changes, so it can be clicked again to
        /// re-add.
        /// </summary>
        private void BuildOutfitItemsView()
        {
            currentCategoryId = 0;
            ClearItemObjects();

            int nr = 0;
            for(int i = 0; i < currentBodies.Count; i++)
            {
                var it = FindItemForId(currentBodies[i]);
                // The key is looked up from the item's category and compared as a string, so an
                // item whose category was pruned yields a null key here.
                if (FindCategoryKeyForId(it.item_category_id).Equals("BODIES_BODY") ||
                    FindCategoryKeyForId(it.item_category_id).Equals("BODIES_EYES"))
                {
                    continue;
                }
                GameObject item = _AddItemToView(it, i);
                var buttonComponent = item.GetComponent<Button>();
                int itemId = it.id;
                int x = i;
                buttonComponent.onClick.RemoveAllListeners();
                buttonComponent.onClick.AddListener(() => OnOutfitItemClick(itemId, x));
            }

            // Cloth buttons are given sibling positions after all body positions, counting skipped
            // bodies too.
            nr = currentBodies.Count;
            for (int i = 0; i < currentClothes.Count; i++)
            {
                var it = FindItemForId(currentClothes[i]);
                GameObject item = _AddItemToView(it, nr+i);
                var buttonComponent = item.GetComponent<Button>();
                int itemId = it.id;
                int x = i + currentBodies.Count;
                buttonComponent.onClick.RemoveAllListeners();
                buttonComponent.onClick.AddListener(() => OnOutfitItemClick(itemId, x));
            }
        }

        /// <summary>
        /// Lists every shop item in one category. Counter supplies consecutive sibling positions,
        /// while each button keeps the item's index in the full shop list for OnItemClick.
        /// </summary>
        private void RefreshItemsView(int category_id)
        {
            currentCategoryId = category_id;
            ClearItemObjects();

            int counter = 0;
            for (int i = 0; i < itemsAllShop.payload.items.Count; i++)
            {
                if (itemsAllShop.payload.items[i].item_category_id == category_id)
                {
                    GameObject item = _AddItemToView(itemsAllShop.payload.items[i], counter++);
                    var buttonComponent = item.GetComponent<Button>();
                    // Captured per iteration for the same closure reason as the category buttons;
                    // this is the shop-list index, not the button position.
                    int x = i;
                    buttonComponent.onClick.RemoveAllListeners();
                    buttonComponent.onClick.AddListener(() => OnItemClick(x));
                }
            }
        }
        
        /// <summary>
        /// Spawns one pooled item button in the item panel, binding the item and showing whether it
        /// is worn and owned and its price.
        /// </summary>
        private GameObject _AddItemToView(Assets.Scripts.poco.DressUpItemsAllShop.Item item, int ix)
        {
            GameObject clothItem = Spawner.Spawn("ButtonCloth");
            ButtonCloth clothItemButton = clothItem.GetComponent<ButtonCloth>();
            clothItemButton.SetImage(item.media.icon);
            clothItem.transform.SetSiblingIndex(ix++);
            clothItem.transform.SetParent(panelClothSelectScrollRect.transform);
            clothItem.transform.localScale = new Vector2(1f, 1f);
            clothItem.transform.localPosition = Vector3.zero;
            clothItemButton.Item = item;
            // Worn means present in either list; owned comes from itemsOwned.
            // RefreshItemsView_Prices repeats these two calls for existing buttons.
            clothItemButton.UpdateData(currentBodies.Contains(item.id) || currentClothes.Contains(item.id), itemsOwned.Contains(item.id));
            clothItemButton.SetPrice(itemsOwned.Contains(item.id), item.price);
            spawnItemsObjects.Add(clothItem);
            return clothItem;
        }

        /// <summary>
        /// Refreshes worn and owned state on the buttons already shown, without respawning, after
        /// any outfit change.
        /// </summary>
        private void RefreshItemsView_Prices()
        {
            for (int i = 0; i < spawnItemsObjects.Count; i++)
            {
                GameObject item = spawnItemsObjects[i];
                ButtonCloth clothItemButton = item.GetComponent<ButtonCloth>();
                Assets.Scripts.poco.DressUpItemsAllShop.Item it = clothItemButton.Item;
                clothItemButton.UpdateData(currentBodies.Contains(it.id) || currentClothes.Contains(it.id), itemsOwned.Contains(it.id));
                clothItemButton.SetPrice(itemsOwned.Contains(it.id), it.price);
            }
        }

        /// <summary>
        /// Same linear search as FindItemForId; null when the id is not in the shop.
        /// </summary>
        private Assets.Scripts.poco.DressUpItemsAllShop.Item GetItemById(int item_id)
        {
            for(int i = 0; i < itemsAllShop.payload.items.Count(); i++)
            {
                if (itemsAllShop.payload.items[i].id == item_id)
                {
                    return itemsAllShop.payload.items[i];
                }
            }
            return null;
        }

        /// <summary>
        /// An item counts as a body only if its category is one of the remaining body categories;
        /// any other category, including a pruned one, counts as cloth. The id must be in the shop
        /// because the item is read directly.
        /// </summary>
        private bool IsClothById(int item_id)
        {
            Assets.Scripts.poco.DressUpItemsAllShop.Item it = GetItemById(item_id);
            for(int i = 0; i < categoriesAll.payload.bodies.Count(); i++)
            {
                if (categoriesAll.payload.bodies[i].id == it.item_category_id)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Handles an item button in a category view. A worn item does nothing, an owned item is
        /// put on, and a free item goes through BuyItem. A priced item opens the bank when funds
        /// fall short, or asks for confirmation first.
        /// </summary>
        private void OnItemClick(int x)
        {
            if (!isDataLoaded) return;
            AudioManager.Instance.PlayButtonClickedSound();
            Assets.Scripts.poco.DressUpItemsAllShop.Item item = itemsAllShop.payload.items[x];
            // Items are taken off only through the outfit view; clicking a worn item here is
            // ignored.
            if (currentBodies.Contains(item.id) || currentClothes.Contains(item.id))
            {
                return;
            }
            //Check if item is already owned 
            if (itemsOwned.Contains(item.id))
            {
                AddOrRemoveItemToAvatar(item.id, !this.IsClothById(item.id)); //move to set avatar
            }
            else if (item.price == 0) //if price equals to 0 buy directly
            {
                BuyItem(item.id, !this.IsClothById(item.id)); //move to buying payed item
            }
            else
            {
                Sprite itemSprite = AssetCache.Instance.LoadSprite(item.media.icon);

                // Get total number of coins and diamonds that we have
                int coins_soft = GameManager.Instance.getGameData().EnergyDaily;
                int coins_premium = GameManager.Instance.getGameData().EnergyPremium;
                // Daily and premium energy are summed; for example 30 + 20 = 50 against a price of
                // 60 opens the bank instead of the dialog.
                if (coins_soft + coins_premium < item.price)
                {
                    // Set before opening the bank so Escape on this screen is ignored while the
                    // bank is over it.
                    isOpenChildObject = true;
                    InAppPurchaseScreen.instance.OpenBankScreen(true);
                    AnalyticsManager.Instance.TrackContentEvent("bank", string.Empty);
                }
                else
                {
                    // JUST DISPLAY A DIALOG TO CONFIRM THAT THE PLAYER WANTS TO SPEND THE NEEDED COINS FOR THE GIVE ITEM
                    DressUpPopupScreen.instance.DisplayPopupClickEvent(null, LocalizationManager.Instance.GetValueForKey("PRICE_LABEL") + item.price.ToString(), (btnResult) =>
                    {
                        //If the choice was YES
                        if (btnResult == 1) {
                            print("@@@ IS REWARDED VIDEO AVAILABLE = " + MediationManager.Instance.IsRewardedVideoAvailable());
                            // After a yes, a rewarded video is offered only when mediation reports
                            // one ready; otherwise the purchase goes ahead at full price.
                            if (MediationManager.Instance.IsRewardedVideoAvailable())
                            {
                                PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("WATCH_VIDEO"), LocalizationManager.Instance.GetValueForKey("WATCH_VIDEO_DISCOUNT"), (button) =>
                                {
                                    switch (button) {
                                        // Button 0 declines the video and buys normally.
                                        case 0:
                                            BuyItem(item.id, !this.IsClothById(item.id));
                                            AnalyticsManager.Instance.TrackContentEvent("buy_dressup_item_" + item.id, "[\"rewardVideo\":false]");
                                            break;
                                        // Button 1 subscribes both video outcomes and stores the
                                        // item before showing the video. The start event is logged
                                        // only if the video actually shows, while the purchase
                                        // event is logged either way.
                                        case 1:
                                            MediationManager.Instance.OnRewardedVideoWatchedCompletely += HandleOnVideoWatched;
                                            MediationManager.Instance.OnRewardedVideoClosed += HandleOnOnVideoClosed;
                                            this.dressupItem = item;
                                            if(MediationManager.Instance.ShowRewardedVideo()) AnalyticsManager.Instance.TrackContentEvent("rewardVideo_start", "At Dressup Screen Buy Item with ID = " + item.id);
                                            AnalyticsManager.Instance.TrackContentEvent("buy_dressup_item_" + item.id, "[\"rewardVideo\":true]");
                                            break;
                                    }
                                }, false, true);
                            } else {
                                BuyItem(item.id, !this.IsClothById(item.id));
                            }
                            
                        }

                    }, itemSprite, null, LocalizationManager.Instance.GetValueForKey("YES"), LocalizationManager.Instance.GetValueForKey("CANCEL"));
                }
            }
        }

        /// <summary>
        /// Video completed: both handlers are unsubscribed first, so the closed event for the same
        /// video cannot trigger a second purchase. The stored item is then bought with the video
        /// flag set and cleared.
        /// </summary>
        private void HandleOnVideoWatched() {
            MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnVideoWatched;
            MediationManager.Instance.OnRewardedVideoClosed -= HandleOnOnVideoClosed;
            if (this.dressupItem != null) {
                AnalyticsManager.Instance.TrackContentEvent("rewardVideo_completed", "At Dressup Screen Buy Item with ID = " + this.dressupItem.id);
                BuyItem(this.dressupItem.id, !this.IsClothById(this.dressupItem.id), true);
                this.dressupItem = null;
            } else {
                InfoPanel.instance.ShowErrorMessage("Dress up Item has been set to NULL!!!");
            }

        }

        /// <summary>
        /// Video closed without the completed event having run first: the item is still bought, but
        /// without the video flag, and the stored item is cleared.
        /// </summary>
        private void HandleOnOnVideoClosed() {
            MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnVideoWatched;
            MediationManager.Instance.OnRewardedVideoClosed -= HandleOnOnVideoClosed;
            if (this.dressupItem != null) {
                AnalyticsManager.Instance.TrackContentEvent("rewardVideo_closed", "At Dressup Screen Buy Item with ID = " + this.dressupItem.id);
                BuyItem(this.dressupItem.id, !this.IsClothById(this.dressupItem.id));
                this.dressupItem = null;
            } else {
                InfoPanel.instance.ShowErrorMessage("Dress up Item is NULL!!!");
            }
        }

        
        /// <summary>
        /// Closing: when not opened from gameplay the chapter screen is re-enabled and its
        /// UpdateOpenChildObject runs after 0.15 seconds. This screen slides down and fades out.
        /// </summary>
        public void CloseClickEvent()
        {
            AudioManager.Instance.PlayButtonClickedSound();
            if (!fromGamePlay)
            {
                ChapterScreen.instance.EnableDisableObject(true);
                ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
            }
            rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.OutQuad);
            canvasGroup.DOFade(0, 0.4f);
            // The 0.75 second delay outlasts both the 0.3 second slide and the 0.4 second fade
            // before the screen is deactivated.
            Invoke("WaitAndDisable", 0.75f);
        }
        /// <summary>
        /// Runs by name from CloseClickEvent. It deactivates and parks the screen and then saves;
        /// the save still sees the lists, because hiding does not clear them.
        /// </summary>
        public void WaitAndDisable()
        {
            EnableDisableObject(false);
            rectTransform.anchoredPosition = this.hiddenPosition;
            SaveCurrentDressupAndExit();
        }
        /// <summary>
        /// Tapping the avatar zooms it in at once and fades the item panel out 0.3 seconds later.
        /// </summary>
        public void OnAvatarClick()
        {
            AudioManager.Instance.PlayButtonClickedSound();
            Invoke("FadeOutItems", 0.3f);
            ZoomIn();
        }

        /// <summary>
        /// Fades only when the panel is fully visible, and deactivates it when the fade ends;
        /// category clicks reactivate it and set alpha back to 1.
        /// </summary>
        private void FadeOutItems()
        {
            if (clothItemsCanvasGroup.alpha == 1f)
            {
                clothItemsCanvasGroup.DOFade(0, 0.2f).OnComplete(() =>
                {
                    clothItemsCanvasGroup.gameObject.SetActive(false);
                });
            }
        }
        /// <summary>
        /// Full-size pose: scale 1 at the y captured on first opening.
        /// </summary>
        private void ZoomIn()
        {
            isZoomIn = true;
            avatarRectTransform.DOScale(1, 0.3f);
            avatarRectTransform.DOAnchorPosY(zoomInPos.y, 0.3f).SetEase(Ease.OutQuad);
        }

        /// <summary>
        /// Reduced pose: scale 0.7 at y 700, leaving room for the item panel; every category click
        /// ends here.
        /// </summary>
        private void ZoomOut()
        {
            isZoomIn = false;
            avatarRectTransform.DOScale(0.7f, 0.3f).SetEase(Ease.Linear);
            avatarRectTransform.DOAnchorPosY(zoomOutPos.y, 0.3f).SetEase(Ease.Linear);
        }

        /// <summary>
        /// Returns every pooled item button, category button and avatar layer to the Spawner; used
        /// before each fresh load.
        /// </summary>
        public void ResetData()
        {
            for (int i = 0; i < spawnItemsObjects.Count; i++)
            {
                Spawner.Destroy(spawnItemsObjects[i]);
            }
            spawnItemsObjects.Clear();

            for (int i = 0; i < spawnCategoriesObjects.Count; i++)
            {
                Spawner.Destroy(spawnCategoriesObjects[i]);
            }
            spawnCategoriesObjects.Clear();

            for (int i = 0; i < spawnAvatarObjects.Count; i++)
            {
                Spawner.Destroy(spawnAvatarObjects[i]);
            }
            spawnAvatarObjects.Clear();

        }

        /// <summary>
        /// Zoom-in entry point for a UI button.
        /// </summary>
        public void ButtonZoomIn()
        {
            ZoomIn();
        }

        /// <summary>
        /// Zoom-out entry point for a UI button.
        /// </summary>
        public void ButtonZoomOut()
        {
            ZoomOut();
        }

        /// <summary>
        /// Releasing a zoom button freezes the avatar wherever the running scale and position
        /// tweens have brought it.
        /// </summary>
        public void ButtonZoomReleased()
        {
            // Kills only the avatar's zoom tweens, not the other screens' fades and slides.
            avatarRectTransform.DOKill();
            
        }

        /// <summary>
        /// Steps forward through outfit, then body categories, then cloth categories; it stops on
        /// the last cloth category.
        /// </summary>
        public void OnButtonNextCategory()
        {
            if (!isDataLoaded) {
                return;
            }

            switch(current_category_type)
            {
                case CAT_TYPE_SPECIAL:
                    OnCategoryBodyClick(0);
                    break;

                case CAT_TYPE_BODY:
                    // Example: with 3 bodies and 2 clothes, body index 2 fails 2 < 2 but passes 2
                    // < 4, so the first cloth category opens.
                    if (current_category_index < categoriesAll.payload.bodies.Count - 1)
                    {
                        OnCategoryBodyClick(current_category_index + 1);
                    }
                    else if (current_category_index < categoriesAll.payload.bodies.Count + categoriesAll.payload.clothes.Count - 1)
                    {
                        OnCategoryClothClick(0);
                    }
                    break;
                case CAT_TYPE_CLOTH:
                    // On the last cloth category nothing happens, matching the right arrow being
                    // hidden there.
                    if (current_category_index < categoriesAll.payload.clothes.Count - 1)
                    {
                        OnCategoryClothClick(current_category_index + 1);
                    }
                    break;
            }
        }

        /// <summary>
        /// Steps back through the same order: body 0 goes to the outfit view, cloth 0 to the last
        /// body category, and the outfit view has no step before it.
        /// </summary>
        public void OnButtonPrevCategory()
        {
            if (!isDataLoaded)
            {
                return;
            }

            switch(current_category_type)
            {
                case CAT_TYPE_BODY:
                    if (current_category_index > 0)
                    {
                        OnCategoryBodyClick(current_category_index - 1);

                    }
                    else
                    {
                        // from body type 0 go to special category
                        OnSpecialCategoryClick();
                    }
                    break;
                case CAT_TYPE_CLOTH:
                    if (current_category_index > 0)
                    {
                        OnCategoryClothClick(current_category_index - 1);
                    }
                    else
                    {
                        // Crossing back from clothes lands on the last body category in the pruned
                        // list.
                        OnCategoryBodyClick(categoriesAll.payload.bodies.Count() - 1);
                    }
                    break;
            }
        }

        /// <summary>
        /// Escape acts like the close button unless the bank screen opened from here is still in
        /// front.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if(!isOpenChildObject)
                    BackEvent();
            }
        }

        /// <summary>
        /// Back navigation runs the same close sequence, including the delayed save.
        /// </summary>
        private void BackEvent()
        {
            
            CloseClickEvent();
        }
    }
}
