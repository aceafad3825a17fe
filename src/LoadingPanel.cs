/*
 * Loading overlay kept in a static instance; EnableDisableObject shows or hides it, records the
 * state that IsLoading returns and sets an input blocker, and the splash background has its own
 * switch.
 */
using OldMoatGames;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanel : MonoBehaviour
{
    #region Properties
    public static LoadingPanel instance { get; private set; }

    [SerializeField]
    private Image imgSplashBackground;

    [SerializeField]
    private GameObject uiBlocker;

    [SerializeField]
    private AnimatedGifPlayer gifPlayer;

    private bool isLoading;
    private bool isGifReady;
    #endregion

    #region Initialization/Inherited Methods
    void Awake()
    {
        instance = this;
        EnableSplashBackground(false);
    }
    #endregion

    #region UI Events
    public void EnableDisableObject(bool value, bool shouldUIBlock = false)
    {
        isLoading = value;
        // The blocker follows shouldUIBlock, which defaults to false, so a plain show call leaves
        // input unblocked.
        uiBlocker.SetActive(shouldUIBlock);
        gameObject.SetActive(value);
    }

    public void EnableSplashBackground(bool value)
    {
        imgSplashBackground.gameObject.SetActive(value);
    }
    #endregion

    public bool IsLoading()
    {
        return isLoading;
    }
}
