/*
 * Recolors one UI element from the current theme in the game data. Each instance is set up in the
 * Inspector with a theme key (cssClass) and a component kind. UpdateColors reads the matching
 * color string from the theme, converts it with Utils.Color, and can override its alpha. It then
 * writes the color to the Image, Text, RawImage or SpriteRenderer on the same GameObject. Awake
 * subscribes to ActionEvents.OnLoadGameData so the element recolors when game data loads, but
 * UpdateColors drops that subscription on its first run. Later refreshes therefore need a direct
 * UpdateColors call, as DisplayFAQQuestion and DisplayInApp make. The last theme read is kept and
 * returned by GetTheme.
 */
using UnityEngine;
using UnityEngine.UI;
using Welsano.Helpers;

public class CustomizeUI : MonoBehaviour
{
    /// <summary>
    /// Picks which theme field supplies the color. A value with no case in the UpdateColors switch
    /// leaves the component's color unchanged.
    /// </summary>
    [SerializeField]
    UICssClass cssClass;
    [SerializeField]
    ComponentType componentType;
    /// <summary>
    /// When set, the alpha field replaces the alpha of the parsed theme color, whatever the theme
    /// string specified.
    /// </summary>
    [SerializeField]
    bool hasAlpha;
    /// <summary>
    /// Unity color channels run from 0 to 1, so 0.5 here gives half opacity and 1 gives fully
    /// opaque.
    /// </summary>
    [SerializeField]
    float alpha;

    /// <summary>
    /// Null until UpdateColors has run, and set back to null when the game data has no theme, so
    /// GetTheme can return null.
    /// </summary>
    ConfigBig.Theme theme;

    /// <summary>
    /// When true, Awake logs this object's full hierarchy path, which shows which scene element a
    /// theme key is attached to.
    /// </summary>
    public bool islog;

    private void Awake()
    {
        if(islog)
        {
            Debug.Log("Object Name" + GetGameObjectPath(this.gameObject));
        }
        // Paired with the removal in OnDestroy so a destroyed component is not invoked when game
        // data loads later.
        ActionEvents.OnLoadGameData += OnLoadGameData;
    }

    private void OnDestroy()
    {
        ActionEvents.OnLoadGameData -= OnLoadGameData;
    }

    void OnLoadGameData()
    {
        UpdateColors();
    }

    public ConfigBig.Theme GetTheme()
    {
        return theme;
    }

    public void UpdateColors()
    {
        // Removing a handler that is no longer subscribed does nothing for a C# event, so repeated
        // direct calls are harmless; after the first run this instance no longer reacts to data
        // loads on its own.
        ActionEvents.OnLoadGameData -= OnLoadGameData; //- Dirty check to avoid many call to UpdateColors.

        // The theme is fetched again on every call, so a refresh uses whatever theme the game data
        // holds at that moment.
        theme = Welsano.GameManager.Instance.getGameData().GetTheme();
        // On a missing theme the method returns before touching any component, so colors already
        // on screen stay as they were.
        if (theme == null)
        {
            Debug.LogError("payload.game.ui.theme is null in BigConfig JSON!!!");
            return;
        }

        // Each case forwards the theme field with the same name as the enum value; a new key needs
        // both an enum value and a case here.
        switch (cssClass)
        {
            case UICssClass.right_menu_text_color:
                UpdateComponentColor(theme.right_menu_text_color);
                break;

            case UICssClass.right_menu_background_color:
                UpdateComponentColor(theme.right_menu_background_color);
                break;

            case UICssClass.right_menu_icon_color:
                UpdateComponentColor(theme.right_menu_icon_color);
                break;

            case UICssClass.left_menu_text_color:
                UpdateComponentColor(theme.left_menu_text_color);
                break;

            case UICssClass.chapter_list_button_background_color:
                UpdateComponentColor(theme.chapter_list_button_background_color);
                break;

            case UICssClass.chapter_list_button_text_color:
                UpdateComponentColor(theme.chapter_list_button_text_color);
                break;

            case UICssClass.chapter_title_screen_no_text_color:
                UpdateComponentColor(theme.chapter_title_screen_no_text_color);
                break;

            case UICssClass.chapter_title_screen_description_text_color:
                UpdateComponentColor(theme.chapter_title_screen_description_text_color);
                break;

            case UICssClass.gameplay_answers_choice_background_color:
                UpdateComponentColor(theme.gameplay_answers_choice_background_color);
                break;

            case UICssClass.gameplay_answers_choice_text_color:
                UpdateComponentColor(theme.gameplay_answers_choice_text_color);
                break;

            case UICssClass.popup_dialog_background_color:
                UpdateComponentColor(theme.popup_dialog_background_color);
                break;

            case UICssClass.popup_dialog_text_color:
                UpdateComponentColor(theme.popup_dialog_text_color);
                break;

            case UICssClass.popup_dialog_button_background_color:
                UpdateComponentColor(theme.popup_dialog_button_background_color);
                break;

            case UICssClass.popup_dialog_button_text_color:
                UpdateComponentColor(theme.popup_dialog_button_text_color);
                break;

            case UICssClass.bank_button_text_color:
                UpdateComponentColor(theme.bank_button_text_color);
                break;

            case UICssClass.bank_button_background:
                UpdateComponentColor(theme.bank_button_background);
                break;

            case UICssClass.bank_ribbon_background_color:
                UpdateComponentColor(theme.bank_ribbon_background_color);
                break;

            case UICssClass.bank_ribbon_text_color:
                UpdateComponentColor(theme.bank_ribbon_text_color);
                break;

            case UICssClass.bank_top_image_pa_text_color:
                UpdateComponentColor(theme.bank_top_image_pa_text_color);
                break;

            case UICssClass.bank_bottom_pa_background:
                UpdateComponentColor(theme.bank_bottom_pa_background);
                break;

            case UICssClass.bank_bottom_pa_text_color:
                UpdateComponentColor(theme.bank_bottom_pa_text_color);
                break;

            case UICssClass.free_pa_button_text_color:
                UpdateComponentColor(theme.free_pa_button_text_color);
                break;

            case UICssClass.free_pa_button_background_color:
                UpdateComponentColor(theme.free_pa_button_background_color);
                break;

            case UICssClass.free_pa_background_color:
                UpdateComponentColor(theme.free_pa_background_color);
                break;

            case UICssClass.gameplay_label_male_background_color:
                UpdateComponentColor(theme.gameplay_label_male_background_color);
                break;

            case UICssClass.gameplay_label_female_background_color:
                UpdateComponentColor(theme.gameplay_label_female_background_color);
                break;

            case UICssClass.left_menu_energy_daily_background_color:
                UpdateComponentColor(theme.left_menu_energy_daily_background_color);
                break;

            case UICssClass.left_menu_energy_daily_text_color:
                UpdateComponentColor(theme.left_menu_energy_daily_text_color);
                break;

            case UICssClass.left_menu_energy_premium_background_color:
                UpdateComponentColor(theme.left_menu_energy_premium_background_color);
                break;

            case UICssClass.left_menu_energy_premium_text_color:
                UpdateComponentColor(theme.left_menu_energy_premium_text_color);
                break;

            case UICssClass.gameplay_icon_color:
                UpdateComponentColor(theme.gameplay_icon_color);
                break;

            case UICssClass.homepage_button_play_text_color:
                UpdateComponentColor(theme.homepage_button_play_text_color);
                break;

            case UICssClass.homepage_button_play_background_color:
                UpdateComponentColor(theme.homepage_button_play_background_color);
                break;

            case UICssClass.homepage_button_connect_text_color:
                UpdateComponentColor(theme.homepage_button_connect_text_color);
                break;

            case UICssClass.homepage_button_connect_background_color:
                UpdateComponentColor(theme.homepage_button_connect_background_color);
                break;

            case UICssClass.left_menu_bank_text_color:
                UpdateComponentColor(theme.left_menu_bank_text_color);
                break;

            case UICssClass.dress_ribbon_background_color:
                UpdateComponentColor(theme.dress_ribbon_background_color);
                break;

            case UICssClass.dress_ribbon_text_color:
                UpdateComponentColor(theme.dress_ribbon_text_color);
                break;
        }
    }

    /// <summary>
    /// Walks up the parent chain, prepending each name. A Button under Panel under Canvas yields
    /// "/Canvas/Panel/Button".
    /// </summary>
    string GetGameObjectPath(GameObject obj)
    {
        string path = "/" + obj.name;
        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;
            path = "/" + obj.name + path;
        }
        return path;
    }

    /// <summary>
    /// This function looks for the configured component of the gameobject and sets its color from colorStr.
    /// </summary>
    /// <param name="colorStr"></param>
    void UpdateComponentColor(string colorStr)
    {
        // A null or empty theme entry means no override, and the component keeps its current color
        // and alpha.
        if (string.IsNullOrEmpty(colorStr))
        {
            return;
        }

        var color = Utils.Color(colorStr);

        if (hasAlpha)
        {
            color.a = alpha;
        }

        // componentType must match a component on this GameObject. Only the Text case checks for
        // its absence and skips the assignment.
        switch (componentType)
        {
            case ComponentType.Image:
                this.GetComponent<Image>().color = color;
                break;

            case ComponentType.Text:
                Text txt=this.GetComponent<Text>();
                if (txt!=null)
                {
                    txt.color = color;
                }
                break;

            case ComponentType.RawImage:
                this.GetComponent<RawImage>().color = color;
                break;

            case ComponentType.SpriteRenderer:
                this.GetComponent<SpriteRenderer>().color = color;
                break;
        }
    }
}
