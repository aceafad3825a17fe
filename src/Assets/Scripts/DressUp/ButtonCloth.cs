using System.IO;
using Assets.Scripts.poco;
using Welsano.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.DressUp
{
    /// <summary>
    /// One item button of the dress-up shop ("ButtonCloth" prefab): the item's icon, a mark when
    /// the avatar wears it, a mark when the player owns it and the price while it is not owned.
    /// DressUpScreen sets the click listener on the Button of the same object.
    /// </summary>
    public class ButtonCloth : MonoBehaviour
    {
        [SerializeField]
        private Image imgIcon;
        [SerializeField]
        private GameObject wornMark;
        [SerializeField]
        private GameObject ownedMark;
        [SerializeField]
        private GameObject pricePanel;
        [SerializeField]
        private Text txtPrice;

        /// <summary>
        /// The shop item this button stands for.
        /// </summary>
        public DressUpItemsAllShop.Item Item { get; set; }

        /// <summary>
        /// The icon last asked for; a download that finishes after the button was given another
        /// item is dropped.
        /// </summary>
        private string iconUrl;

        /// <summary>
        /// Loads the icon through the asset cache under its URL as key, the key DressUpScreen
        /// reads the icon back with for the purchase dialog.
        /// </summary>
        public void SetImage(string iconUrl)
        {
            this.iconUrl = iconUrl;
            imgIcon.sprite = null;
            imgIcon.enabled = false;

            if (string.IsNullOrEmpty(iconUrl))
                return;

            AssetCache.Instance.EnqueueOneResAndWait(iconUrl, iconUrl, (success) =>
            {
                // The button may have been destroyed or reused while the icon was downloading.
                if (this == null || iconUrl != this.iconUrl)
                    return;

                if (success)
                {
                    Sprite sprite = AssetCache.Instance.LoadSprite(iconUrl);
                    imgIcon.sprite = sprite;
                    imgIcon.enabled = sprite != null;
                }
            }, false, "icon_" + Path.GetFileName(iconUrl));
        }

        public void UpdateData(bool isWorn, bool isOwned)
        {
            wornMark.SetActive(isWorn);
            ownedMark.SetActive(isOwned);
        }

        /// <summary>
        /// An owned item shows no price.
        /// </summary>
        public void SetPrice(bool isOwned, int price)
        {
            pricePanel.SetActive(!isOwned);
            txtPrice.text = isOwned ? string.Empty : price.ToString();
        }
    }
}
