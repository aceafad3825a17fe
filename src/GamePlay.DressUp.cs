using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using DG.Tweening;
using Welsano;
using Welsano.Helpers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's dressed avatar on the gameplay screen: the worn bodies and clothes drawn as
/// layered images (bodies below, clothes above, later entries on top), faded in while the player
/// speaks or thinks and faded out after. GamePlayScreen reads Instance in its Awake, so this
/// component must wake up before it.
/// </summary>
public class GamePlayDressUp : MonoBehaviour
{
    public static GamePlayDressUp Instance;

    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private RectTransform avatarParent;

    private List<GameObject> spawnAvatarObjects = new List<GameObject>();

    void Awake()
    {
        Instance = this;

        canvasGroup.alpha = 0f;
    }

    /// <summary>
    /// Dress-up is switched on in the game's configuration (plugins.dressing).
    /// </summary>
    public bool HasDressUpAvatarEnabled()
    {
        return MenuScreen.instance != null && MenuScreen.instance.isDressupEnabled;
    }

    /// <summary>
    /// The avatar stands full size in the scene (plugins.avatar) instead of beside the bubble; the
    /// scene's characters then step aside while the player speaks.
    /// </summary>
    public bool HasFullScreenAvatar()
    {
        return GameManager.Instance.getGameData().GetBigConfig().payload.game.ux.plugins.avatar.enable;
    }

    public void ClearAvatarObjects()
    {
        for (int i = 0; i < spawnAvatarObjects.Count; i++)
        {
            Spawner.Destroy(spawnAvatarObjects[i]);
        }
        spawnAvatarObjects.Clear();

        canvasGroup.alpha = 0f;
    }

    /// <summary>
    /// Asks the server for the avatar's worn items and draws them. The gameplay screen keeps its
    /// own loading panel, so this request shows none.
    /// </summary>
    public void LoadCurrentDressing()
    {
        CSRequestHelper csReq = new CSRequestHelper();
        csReq.Uri = RestApi.getAPI_DressUp_GetItemAvatar();
        csReq.Method = "GET";
        csReq.Headers = GameManager.Instance.getGameData().buildAuthDict();
        ClientServerManager.SendServerCall<string>(csReq, (response) =>
        {
            var obj = JsonUtility.FromJson<Assets.Scripts.poco.DressUpCurrentAvatar.RootObject>(response);
            if (GameManager.Instance.Response_IsLoggedOut(obj)) return;
            if (GameManager.Instance.Response_HasErrors(obj))
            {
                // The chapter goes on without the avatar.
                GameManager.Instance.Response_ShowErrors("getAPI_DressUp_GetItemAvatar", obj, false);
                return;
            }

            BuildAvatar(obj.payload);
        }, false);
    }

    /// <summary>
    /// One item per category: the first body of a category wins, and a cloth is drawn only for a
    /// category no body or earlier cloth holds (the rule the dress-up screen keeps).
    /// </summary>
    private void BuildAvatar(Assets.Scripts.poco.DressUpCurrentAvatar.Payload payload)
    {
        for (int i = 0; i < spawnAvatarObjects.Count; i++)
        {
            Spawner.Destroy(spawnAvatarObjects[i]);
        }
        spawnAvatarObjects.Clear();

        float scale = payload.ratio > 0f ? payload.ratio : 1f;
        avatarParent.anchoredPosition = new Vector2(avatarParent.anchoredPosition.x, payload.bottom);

        var images = new List<string>();
        var usedCategories = new HashSet<int>();
        for (int i = 0; i < payload.bodies.Count; i++)
        {
            var body = payload.bodies[i];
            if (usedCategories.Add(body.item_category_id))
            {
                images.Add(body.media.image);
            }
        }
        for (int i = 0; i < payload.dressup.Count; i++)
        {
            var cloth = payload.dressup[i];
            if (usedCategories.Add(cloth.item_category_id))
            {
                images.Add(cloth.media.image);
            }
        }

        for (int i = 0; i < images.Count; i++)
        {
            GameObject avatarElement = Spawner.Spawn("BodyElement");

            avatarElement.transform.SetParent(avatarParent);
            avatarElement.transform.localScale = new Vector2(scale, scale);
            avatarElement.transform.localPosition = Vector3.zero;
            avatarElement.transform.SetSiblingIndex(i);

            Image layer = avatarElement.GetComponent<Image>();
            avatarElement.GetComponent<AspectRatioFitter>().aspectRatio = 1f;
            // Hidden until its picture is there, so no blank layer shows.
            layer.enabled = false;
            LoadLayerSprite(layer, images[i]);

            spawnAvatarObjects.Add(avatarElement);
        }
    }

    /// <summary>
    /// Same cache key and file name as the dress-up screen uses for the item pictures, so both
    /// share one download.
    /// </summary>
    private void LoadLayerSprite(Image layer, string imageUrl)
    {
        if (string.IsNullOrEmpty(imageUrl))
            return;

        AssetCache.Instance.EnqueueOneResAndWait(imageUrl, imageUrl, (success) =>
        {
            if (!success || layer == null)
                return;

            layer.sprite = AssetCache.Instance.LoadSprite(imageUrl);
            layer.enabled = layer.sprite != null;
        }, false, "image_" + Path.GetFileName(imageUrl));
    }

    public void FadeInAvatar(float seconds)
    {
        canvasGroup.DOFade(1f, seconds);
    }

    public void FadeOutAvatar(float seconds)
    {
        canvasGroup.DOFade(0f, seconds);
    }
}
