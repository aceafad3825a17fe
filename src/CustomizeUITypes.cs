/// <summary>
/// The theme colour a CustomizeUI applies; each name is a field of ConfigBig.Theme.
/// </summary>
public enum UICssClass
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so this is 0 and
    /// dress_ribbon_text_color is 37. A Unity-serialized field of this enum stores that number, so
    /// new members belong at the end: inserting or reordering them would point saved objects at
    /// other colours.
    /// </summary>
    homepage_button_play_text_color,
    homepage_button_play_background_color,
    homepage_button_connect_text_color,
    homepage_button_connect_background_color,
    right_menu_text_color,
    right_menu_icon_color,
    right_menu_background_color,
    left_menu_text_color,
    left_menu_bank_text_color,
    left_menu_energy_daily_background_color,
    left_menu_energy_daily_text_color,
    left_menu_energy_premium_background_color,
    left_menu_energy_premium_text_color,
    chapter_list_button_background_color,
    chapter_list_button_text_color,
    chapter_title_screen_no_text_color,
    chapter_title_screen_description_text_color,
    gameplay_answers_choice_background_color,
    gameplay_answers_choice_text_color,
    gameplay_label_male_background_color,
    gameplay_label_female_background_color,
    gameplay_icon_color,
    popup_dialog_background_color,
    popup_dialog_text_color,
    popup_dialog_button_background_color,
    popup_dialog_button_text_color,
    bank_button_text_color,
    bank_button_background,
    bank_ribbon_background_color,
    bank_ribbon_text_color,
    bank_top_image_pa_text_color,
    bank_bottom_pa_background,
    bank_bottom_pa_text_color,
    free_pa_button_text_color,
    free_pa_button_background_color,
    free_pa_background_color,
    dress_ribbon_background_color,
    dress_ribbon_text_color,
}

/// <summary>
/// The component on a CustomizeUI's GameObject that receives the colour.
/// </summary>
public enum ComponentType
{
    /// <summary>
    /// Image is 0, so a field of this type that was never set means Image. Text is 1, RawImage 2
    /// and SpriteRenderer 3, and reordering would change what stored values mean.
    /// </summary>
    Image,
    Text,
    RawImage,
    SpriteRenderer,
}
