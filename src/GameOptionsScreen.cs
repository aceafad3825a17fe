/*
 * Settings overlay that slides down from above to show the music and sound-effect toggles and lets
 * the player leave a game for the title screen. Awake stores the component in a static instance
 * and hides it. OpenSettingsScreen activates it, syncs the toggles from AudioManager and tweens it
 * into view. Closing, by button or Escape, tweens it back to hiddenPosition, asks GamePlayScreen
 * to refresh after 0.15 s and deactivates the object after 0.45 s.
 */
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using DG.Tweening;
using Proyecto26;
using Welsano;
using Welsano.Audio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameOptionsScreen : MonoBehaviour
{
    #region Properties
    /// <summary>
    /// Set in Awake so other screens can reach the panel; the last instance to wake replaces any
    /// earlier one.
    /// </summary>
    public static GameOptionsScreen instance;

    [SerializeField]
    private RectTransform rectTransform;

    public Toggle musicToggle;

    public Toggle backgroundEffectToggle;

    public CanvasGroup canvasGroup;

    /// <summary>
    /// Parked spot 500 units up; OpenSettingsScreen tweens y from here to 0.
    /// </summary>
    private Vector2 hiddenPosition = new Vector2(0, 500);
    #endregion

    #region Initialization/Inherited Methods
    void Awake()
    {
        instance = this;
        // The panel starts inactive, so its Update and Escape polling only run once it is opened.
        EnableDisableObject(false);
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);

        // Toggles are read from AudioManager only when showing, so they reflect settings changed
        // elsewhere.
        if (value)
        {
            musicToggle.isOn = AudioManager.Instance.IsMusicEnabled();
            backgroundEffectToggle.isOn = AudioManager.Instance.IsSfxEnabled();
        }
        // Runs on both show and hide, so every open starts its slide from the parked spot.
        rectTransform.anchoredPosition = hiddenPosition;
    }

    private void OnLoadGameData()
    {

    }
    #endregion

    #region Toggle Events
    public void EnableMusicClickEvent()
    {
        // Flips the stored setting rather than reading musicToggle.isOn; the toggle was synced
        // from that setting when the panel opened.
        AudioManager.Instance.ToggleMusicSettings();
        AudioManager.Instance.PlayButtonClickedSound();
    }

    public void EnableBackgroundClickEvent()
    {
        AudioManager.Instance.ToggleSfxSettings();
        AudioManager.Instance.PlayButtonClickedSound();
    }

    public void ExitTheGameClickEvent()
    {
        // Runs the close animation first, then switches to the title state and restarts the
        // background music.
        CloseTheScreenClickEvent();
        GameManager.Instance.SwitchTo(GameManager.GAMESTATE_TITLE);
        PromoteGame.instance.DisplayPromoteData();
        AudioManager.Instance.PlayBackgroundMusic(true);
    }

    public void ReportClickEvent()
    {
    }

    public void PreviuslyClickEvent()
    {
    }

    public void EnableEffectsClickEvent()
    {
    }
    #endregion

    #region UI Events
    public void OpenSettingsScreen()
    {
        EnableDisableObject(true);
        rectTransform.DOAnchorPosY(0, 0.3f).SetEase(Ease.OutQuad);
    }

    public void CloseTheScreenClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        // Invoke calls the method by its string name after 0.15 s, so the name must match a method
        // on GamePlayScreen.
        GamePlayScreen.Instance.Invoke("UpdateOpenChildObject", 0.15f);
        rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.OutQuad);
        // 0.45 s lets the 0.3 s slide finish before the object is deactivated.
        Invoke("WaitAndDisable", 0.45f);
    }
    #endregion

    #region Helper Methods
    private void WaitAndDisable()
    {
        rectTransform.anchoredPosition = hiddenPosition;
        EnableDisableObject(false);
    }
    #endregion

    #region Back key
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseTheScreenClickEvent();
        }
    }
    #endregion
}
