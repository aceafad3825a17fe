/*
 * Shows one reward as an icon and an "x" amount, animates it in, and disables itself after two
 * seconds. A non-empty imgURL is downloaded through the asset cache under a key built from the
 * reward name and this object's name. A failed download goes to the retry prompt, which calls
 * InitReward again. With no URL, two known names choose a built-in star or coin sprite.
 */
using System;
using System.Collections;
using Welsano;
using Welsano.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class RandomRewardView : MonoBehaviour
{
    [SerializeField] UnityEngine.UI.Image iconImage;
    [SerializeField] UnityEngine.UI.Text amountText;
    [SerializeField] UnityEngine.Sprite starsSprite;
    [SerializeField] UnityEngine.Sprite coinsSprite;
    string imageKey = String.Empty;

    public void InitReward(string imgURL, int amount,string name)
    {
        // Example: name "gold" on object "Reward1" gives "chest_reward_gold_Reward1", so views
        // that share a reward name still get separate keys.
        imageKey = "chest_reward_" + name + "_" + gameObject.name;
        if (!string.IsNullOrEmpty(imgURL))
        {
            AssetCache.Instance.EnqueueOneResAndWait(imageKey,imgURL, (bool success) =>
            {
                if (!success)
                {
                    GameManager.Instance.Response_ErrorRetry(0, () =>
                    {
                        InitReward(imgURL, amount, name);
                    });
                    return;
                }

                // The sprite is set whenever the download finishes, possibly after the animation
                // has started.
                iconImage.sprite = AssetCache.Instance.LoadSprite(imageKey);
            });
        }
        else
        {
            // With no URL, a name other than these two leaves the current sprite in place.
            if (name == "daily_chest_reward_icon")
            {
                iconImage.sprite = starsSprite;
            }
            else if (name == "coins_chest_reward_icon")
            {
                iconImage.sprite = coinsSprite;
            }
        }
        // The text and scale animation start at once, without waiting for the image to load.
        amountText.text = "x" + amount;
        amountText.canvasRenderer.SetAlpha(0);
        iconImage.transform.localScale = Vector3.zero;
        StartCoroutine(StartAnim());
    }

    IEnumerator StartAnim()
    {
        iTween.ScaleTo(iconImage.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.5f, "islocal", true));
        iTween.MoveBy(iconImage.gameObject, iTween.Hash("y", 5, "time", 0.5f, "islocal", true));
        amountText.CrossFadeAlpha(1, 0.5f, false);
        // The tweens take 0.5 s; the view stays visible until two seconds have passed.
        yield return new WaitForSeconds(2);
        gameObject.SetActive(false);
    }
}
