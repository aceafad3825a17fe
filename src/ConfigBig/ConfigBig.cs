/*
 * Mirrors a nested configuration response as serializable classes, rooted at RootObject, whose
 * payload splits into game, mediation, ui and links. Game leads to UX plugins, player energy,
 * languages, store entries and tracking settings. Mediation holds per-platform Admob unit strings,
 * and ui holds a Theme of color strings. All these classes share one namespace, so a class whose
 * plain name is already used elsewhere in the tree gets a 2 suffix, such as Energy2 or Android2.
 */
using System;
using System.Collections.Generic;

namespace ConfigBig
{
    [System.Serializable]
    public class Gameplay
    {
        public int chapter;
    }

    [System.Serializable]
    public class Incentive
    {
        public int download;
    }

    [System.Serializable]
    public class NpcsAnimated
    {
        public bool enable;
    }

    [System.Serializable]
    public class Dressing
    {
        public bool enable;
    }

    [System.Serializable]
    public class Mediation
    {
        /// <summary>
        /// Admob is declared further down; C# allows a type to be used before its declaration in
        /// the file.
        /// </summary>
        public Admob admob;
    }

    [System.Serializable]
    public class Links
    {
        public string actu;
    }

	/// <summary>
	/// Serializable here and System.Serializable above name the same attribute, because the file
	/// imports System.
	/// </summary>
	[Serializable]
	public class Rewards
	{

		public int amount;
		public Gameplay gameplay;
		public Incentive incentive;
	}

	[Serializable]
	public class Collect
	{

		public bool enable;
	}

	[Serializable]
	public class Avatar
	{

		public bool enable;
	}

	[Serializable]
	public class Dollars
	{

		public bool enable;
	}

	[Serializable]
	public class Amount
	{

		/// <summary>
		/// These are plain ints, and nothing links max and min; any rule between them rests on the
		/// code that reads them.
		/// </summary>
		public int max;
		public int min;
		public int round;
	}

	[Serializable]
	public class Energy
	{

		public bool enable;
		/// <summary>
		/// type is free text rather than an enum, so any string value is accepted.
		/// </summary>
		public string type;
		public Amount amount;
	}

	/// <summary>
	/// Rewards2 only wraps the gatcha energy settings, while Rewards holds amount, gameplay and
	/// incentive.
	/// </summary>
	[Serializable]
	public class Rewards2
	{

		public Energy energy;
	}

	[Serializable]
	public class Gatcha
	{

		public bool enable;
		public string time;
		public Rewards2 rewards;
	}

	[Serializable]
	public class Plugins
	{

		public Rewards rewards;
		public Collect collect;
		public NpcsAnimated npcsAnimated;
		public Avatar avatar;
		public Dressing dressing;
		public Dollars dollars;
		public Gatcha gatcha;
	}

	/// <summary>
	/// Energy2 holds a daily int for the player and is unrelated to the gatcha Energy class above.
	/// </summary>
	[Serializable]
	public class Energy2
	{

		public int daily;
	}

	[Serializable]
	public class Player
	{

		public Energy2 energy;
	}

	[Serializable]
	public class Available
	{

		public string code;
		public string shorty;
		public string country;
	}

	[Serializable]
	public class Languages
	{

		public List<Available> availables;
		public string @default;
	}

	[Serializable]
	public class Ux
	{

		public Plugins plugins;
		public Player player;
		public Languages languages;
	}

	[Serializable]
	public class Android
	{

		public string url;
		public string id;
	}

	[Serializable]
	public class Ios
	{

		public string url;
		public string id;
	}

	[Serializable]
	public class Store
	{

		public Android android;
		public Ios ios;
	}

	[Serializable]
	public class App
	{

		public Store store;
	}

	[Serializable]
	public class EventToken
	{

		public string purchase;
		public string cross_promo_popup_shown;
		public string cross_promo_popup_clicked;
		public string rewardVideoCompleted;
	}

	[Serializable]
	public class Adjust
	{

		public string appToken;
		public string trackToken;
		public EventToken eventToken;
	}


	[Serializable]
	public class OneSignal
	{

		public bool enable;
		public string subdomain;
		public string appId;
		public string apiKey;
		public string safariWebId;
	}

	/// <summary>
	/// Plugins2 groups the Adjust and OneSignal settings under Game, separate from the UX Plugins
	/// feature switches.
	/// </summary>
	[Serializable]
	public class Plugins2
	{

		public Adjust adjust;
		public OneSignal oneSignal;
	}

	[Serializable]
	public class Game
	{

		/// <summary>
		/// updateRequired, updateForce and appCacheVersion are all strings rather than bools or
		/// numbers.
		/// </summary>
		public string updateRequired;
		public string updateForce;
		public Ux ux;
		public App app;
		public Plugins2 plugins;
		public string appCacheVersion;
	}
	/// <summary>
	/// Android2 and Ios2 carry Admob unit strings, unlike Android and Ios, which hold a store url
	/// and id.
	/// </summary>
	[Serializable]
	public class Android2
	{

		public string appId;
		public string interstitial;
		public string rewardVideo;
		public string nativeAds;
	}

	[Serializable]
	public class Ios2
	{

		public string appId;
		public string interstitial;
		public string rewardVideo;
		public string nativeAds;
	}

	[Serializable]
	public class Admob
	{

		public Android2 android;
		public Ios2 ios;
	}

	/// <summary>
	/// Every theme entry is a string, one per UI element and property, with no parsing or
	/// validation here.
	/// </summary>
	[Serializable]
	public class Theme
	{

		public string homepage_button_play_text_color;
		public string homepage_button_play_background_color;
		public string homepage_button_connect_text_color;
		public string homepage_button_connect_background_color;
		public string right_menu_text_color;
		public string right_menu_icon_color;
		public string right_menu_background_color;
		public string left_menu_text_color;
		public string left_menu_bank_text_color;
		public string left_menu_energy_daily_background_color;
		public string left_menu_energy_daily_text_color;
		public string left_menu_energy_premium_background_color;
		public string left_menu_energy_premium_text_color;
		public string chapter_list_button_background_color;
		public string chapter_list_button_text_color;
		public string chapter_title_screen_no_text_color;
		public string chapter_title_screen_description_text_color;
		public string gameplay_answers_choice_background_color;
		public string gameplay_answers_choice_text_color;
		public string gameplay_label_male_background_color;
		public string gameplay_label_female_background_color;
		public string gameplay_icon_color;
		public string popup_dialog_background_color;
		public string popup_dialog_text_color;
		public string popup_dialog_title_color;
		public string popup_dialog_button_background_color;
		public string popup_dialog_button_text_color;
		public string bank_button_text_color;
		public string bank_button_background;
		public string bank_ribbon_background_color;
		public string bank_ribbon_text_color;
		public string bank_top_image_pa_text_color;
		public string bank_bottom_pa_background;
		public string bank_bottom_pa_text_color;
		public string free_pa_button_text_color;
		public string free_pa_button_background_color;
		public string free_pa_background_color;
		public string dress_ribbon_background_color;
		public string dress_ribbon_text_color;
	}

	[Serializable]
	public class Ui
	{

		public Theme theme;
	}

	[Serializable]
	public class Payload
	{

		public Game game;
		public Mediation mediation;
		public Ui ui;
		public Links links;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
