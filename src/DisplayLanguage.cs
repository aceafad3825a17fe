/*
 * Fills one language toggle with the language name, the flag sprite from Resources
 * "Flags/<locale>" and its group. The toggle is named after the locale code and starts on only for
 * the current locale.
 */
using Welsano.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class DisplayLanguage : MonoBehaviour 
{
    public Text txtLangName;
    public Toggle tgl;
    public Image imgFlag;

    public void DisplayLanguageData(string localeCode, ToggleGroup tglGroup)
    {
        txtLangName.text = Utils.GetLanguageName(localeCode);
        tgl.group = tglGroup;

        if (localeCode == Utils.GetLocaleCode())
        {
            tgl.isOn = true;
        }
        else
        {
            tgl.isOn = false;
        }

        tgl.name = localeCode;

        imgFlag.sprite = Resources.Load<Sprite>("Flags/" + localeCode);
    }
}
