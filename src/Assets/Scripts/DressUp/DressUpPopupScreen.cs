using System;
using Welsano.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.DressUp
{
    /// <summary>
    /// Confirmation popup of the dress-up shop: the item's icon, a message (the price) and two
    /// buttons with caller-given labels. Yes answers DIALOG_YES (1), No and the back key answer
    /// DIALOG_NO (0). Modelled on PopupScreen.
    /// </summary>
    public class DressUpPopupScreen : MonoBehaviour
    {
        public static DressUpPopupScreen instance;

        public const int DIALOG_YES = 1;
        public const int DIALOG_NO = 0;

        [SerializeField]
        private RectTransform panel;

        public Text txtTitle;
        public Text txtMessage;
        public Image imgIcon;
        public AspectRatioFitter iconRatio;

        public Button btnYes;
        public Text txtYes;
        public Button btnNo;
        public Text txtNo;

        private Action<int> optionEvent;

        /// <summary>
        /// True while this popup holds the dress-up screen's back key.
        /// </summary>
        private bool blocksDressUpScreen;

        private void Awake()
        {
            instance = this;

            EnableDisableObject(false);
        }

        public void EnableDisableObject(bool value)
        {
            gameObject.SetActive(value);

            if (value)
            {
                panel.localScale = Vector3.zero;

                iTween.ScaleTo(panel.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.15f, "easetype", iTween.EaseType.linear));
            }
        }

        /// <summary>
        /// A null or empty title hides the title line, a null icon hides the icon.
        /// </summary>
        public void DisplayPopupClickEvent(string title, string msg, Action<int> optionEvent, Sprite icon,
            MonoBehaviour scriptName, string yesLabel, string noLabel)
        {
            this.optionEvent = optionEvent;

            txtTitle.gameObject.SetActive(!string.IsNullOrEmpty(title));
            txtTitle.text = title ?? string.Empty;
            txtMessage.text = msg;

            imgIcon.gameObject.SetActive(icon != null);
            imgIcon.sprite = icon;
            if (icon != null && icon.texture != null && icon.texture.height > 0)
            {
                iconRatio.aspectRatio = (float)icon.texture.width / icon.texture.height;
            }

            txtYes.text = yesLabel;
            txtNo.text = noLabel;

            // While the popup is up the back key answers it, and does not also close the shop
            // behind it.
            CancelInvoke(nameof(ReleaseDressUpScreen));
            if (!blocksDressUpScreen && !DressUpScreen.isOpenChildObject)
            {
                DressUpScreen.isOpenChildObject = true;
                blocksDressUpScreen = true;
            }

            EnableDisableObject(true);
        }

        public void YesClickEvent()
        {
            Close(DIALOG_YES);
        }

        public void NoClickEvent()
        {
            Close(DIALOG_NO);
        }

        private void Close(int result)
        {
            AudioManager.Instance.PlayButtonClickedSound(null);

            // Released a little later, so the back key press that closed this popup is not also
            // taken by the shop in the same frame.
            if (blocksDressUpScreen)
            {
                Invoke(nameof(ReleaseDressUpScreen), 0.1f);
            }

            EnableDisableObject(false);

            // The popup is already hidden when the answer is handed on, so the handler may open
            // another popup.
            Action<int> handler = optionEvent;
            optionEvent = null;
            if (handler != null)
            {
                handler(result);
            }
        }

        private void ReleaseDressUpScreen()
        {
            if (blocksDressUpScreen)
            {
                blocksDressUpScreen = false;
                DressUpScreen.isOpenChildObject = false;
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                NoClickEvent();
            }
        }
    }
}
