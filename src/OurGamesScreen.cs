/*
 * Full-screen list of other games that slides up from below and is filled from a server request.
 * LoadOurGameData fetches the list, and when the reply has no logout or errors, it replaces the
 * spawned entries with new Spawner instances under ourGamesDataParent. OpenOurScreen only animates
 * the panel in and logs analytics, so loading and opening are separate calls. Closing slides the
 * panel down, shows ChapterScreen again, refreshes PromoteGame and disables this object once the
 * tween is over. Logout clears the entries and hides the screen.
 */
using System.Collections.Generic;
using DG.Tweening;
using Welsano;
using Welsano.Audio;
using ThirdParty.Analytics;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using UnityEngine;

public class OurGamesScreen : MonoBehaviour {

    public static OurGamesScreen instance;

    [SerializeField]
    private RectTransform rectTransform;
    [SerializeField]
    private ScrollRectEx scroll;
    public CanvasGroup canvasGroup;

    /// <summary>
    /// Sits one screen height below the anchor; Screen.height is read when the component is
    /// constructed.
    /// </summary>
    Vector2 hiddenPosition = new Vector2(0, -Screen.height);

    public Transform ourGamesDataParent;
    List<OurGamesResponse.Items> ourGamesDataList = new List<OurGamesResponse.Items>();

    List<GameObject> spawnObjects = new List<GameObject>();

    void Awake()
    {
        instance = this;

        // Awake subscribes before the object is disabled, so these events still arrive while the
        // screen is hidden.
        ActionEvents.OnLoadGameData += OnLoadGameData;
        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;

        EnableDisableObject(false);
    }

    void OnEnable()
    {
        // Each enable scrolls back to the top, because 1 is the top in normalized vertical
        // position.
        scroll.verticalNormalizedPosition = 1;
    }

    public void EnableDisableObject(bool value)
	{
		gameObject.SetActive(value);
	}

	void OnLoadGameData()
	{
        // Moves the panel off-screen so the next OpenOurScreen tween starts from below.
        rectTransform.anchoredPosition = hiddenPosition;
    }

    void OnLogoutPlayer()
    {
        ResetData();
        EnableDisableObject(false);
    }

    public void LoadOurGameData()
    {
        CSRequestHelper requestHelper = new CSRequestHelper()
        {
            Uri = RestApi.getAPI_GetOurGames(),
            Method = "GET",
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };

        ClientServerManager.SendServerCall<string>(requestHelper, response =>
        {
            var serializedResponse = JsonUtility.FromJson<OurGamesResponse.RootObject>(response);

            // A logged-out reply stops here and the current entries are kept.
            if (GameManager.Instance.Response_IsLoggedOut(serializedResponse))
                return;

            if (GameManager.Instance.Response_HasErrors(serializedResponse))
            {
                GameManager.Instance.Response_ShowErrors("getAPI_GetOurGames", serializedResponse);
                return;
            }

            // Old entries are destroyed before the new list takes their place, so repeated loads
            // do not add duplicates.
            ResetData();
            ourGamesDataList = serializedResponse.payload.items;
            SpawnOurGamesData();
        });
    }

    public void OpenOurScreen()
    {
        canvasGroup.alpha = 0f;

        EnableDisableObject(true);

        rectTransform.DOAnchorPosY(0, 0.5f).SetEase(Ease.OutBack);
        canvasGroup.DOFade(1, .2f);

        //Track Analytics
        AnalyticsManager.Instance.TrackContentEvent("our_game", string.Empty);
    }

    private void SpawnOurGamesData()
    {
        for (int i = 0; i < ourGamesDataList.Count; i++)
        {
            GameObject spawnObject = Spawner.Spawn("OurGame");
            DisplayOurGame displayOurGameScript = (DisplayOurGame)spawnObject.GetComponent<DisplayOurGame>();
            displayOurGameScript.DisplayOurGameData(ourGamesDataList[i]);
            spawnObject.transform.SetParent(ourGamesDataParent);
            spawnObject.transform.localScale = new Vector3(1f, 1f, 1f);
            // SetParent keeps the world position by default, so the local position is reset to
            // place the entry in the parent's layout.
            spawnObject.transform.localPosition = Vector3.zero;
            spawnObjects.Add(spawnObject);
        }
    }

    public void ResetData()
    {
        for (int i = 0; i < spawnObjects.Count; i++)
        {
            Spawner.Destroy(spawnObjects[i]);
        }
        spawnObjects.Clear();
        ourGamesDataList.Clear();
    }

    #region OTHER METHODS
    public void CloseClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        ChapterScreen.instance.EnableDisableObject(true);
        ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);

        rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.InBack);
        canvasGroup.DOFade(0, 0.5f);

        // The 0.45 s wait lets the 0.3 s slide finish before the object is disabled and moved back
        // off-screen.
        Invoke("WaitAndDisable", 0.45f);

        // Requests promote details again; PromoteGame does this only when a user is logged in.
        PromoteGame.instance.DisplayPromoteData();
    }

    public void WaitAndDisable()
    {
        EnableDisableObject(false);
        rectTransform.anchoredPosition = hiddenPosition;
    }
    #endregion

    void Update()
    {
        // Update runs only while the screen is active, so Escape closes it only when it is
        // showing.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseClickEvent();
        }
    }
}
