/*
 * Developer-only log panel: in dev mode, messages and exceptions are appended to a text field and
 * written to the Unity log; otherwise each call returns without doing anything.
 */
using Assets.Scripts.Api;
using System;
using UnityEngine;
using UnityEngine.UI;

public class InfoPanel : MonoBehaviour
{
    #region Properties
    public static InfoPanel instance;

    public Text text;
    #endregion

    #region Initialization/Inherited Methods
    void Awake()
    {
        instance = this;
        EnableDisableObject(false);
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
    }
    #endregion

    #region UI Events
    public void ShowErrorMessage(string s)
    {
        // Outside dev mode the panel stays hidden and nothing is logged.
        if (!Config.IS_DEV_MODE)
            return;

        EnableDisableObject(true);
        // Text keeps accumulating, because nothing in this class clears it.
        text.text += s + "\n";
        Debug.Log(s);
    }

    public void ShowExceptionMessage(Exception e)
    {
        if (!Config.IS_DEV_MODE)
            return;

        EnableDisableObject(true);
        if (e == null)
        {
            text.text += " NULL \n";
            Debug.Log(e);
        }
        else
        {
            text.text += e.Message + " (" + e.Source + ")\n";
            text.text += e.StackTrace + "\n";
            Debug.Log(e);
        }

        Debug.Log(e);
    }
    #endregion
}
