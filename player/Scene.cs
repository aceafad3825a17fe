// The scene without a scene file: the root components, each on its own GameObject, in an order that meets their Awake needs.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.DressUp;
using Assets.Scripts.GamePlay;
using Welsano;

public static class Scene
{
    public static readonly Type[] Roots =
    {
        typeof(RateUs), typeof(GameManager),
        typeof(InfoPanel), typeof(HUDFPS), typeof(LoadingPanel), typeof(PopupScreen), typeof(NetErrorPopupScreen), typeof(UpdatePopup),
        typeof(SplashScreen), typeof(TitleScreen), typeof(LoginScreen), typeof(RecoverPasswordScreen), typeof(LanguageScreen),
        typeof(ChapterScreen), typeof(MenuScreen), typeof(PromoteGame), typeof(SettingsScreen), typeof(MyAccountScreen), typeof(SignupWelsanoAccount),
        typeof(SupportScreen), typeof(SupportSubScreen), typeof(OurGamesScreen), typeof(PicturePageScreen),
        typeof(InAppPurchaseScreen), typeof(FreeApScreen), typeof(DressUpScreen), typeof(DressUpPopupScreen),
        typeof(ChapterTitleScreen), typeof(GameSceneView), typeof(GameSceneWeather), typeof(GamePlayPhoneSMS), typeof(GamePlayPhoneCall),
        typeof(GamePlayDressUp), typeof(TapAnimation), typeof(GamePlayScreen), typeof(GameOptionsScreen), typeof(EndOfChapter),
    };

    /// <summary>The labels the scene file gives the screens' buttons: screen type, button field, localization key.</summary>
    static readonly string[][] Labels =
    {
        new[] { "TitleScreen", "playNowBtn", "PLAY_NOW" }, new[] { "TitleScreen", "loginBtn", "LOGIN" },
        new[] { "UpdatePopup", "btnUpdate", "UPDATE" }, new[] { "UpdatePopup", "btnLater", "LATER" },
    };

    public static GameObject Load()
    {
        EngineLoop.Reset();
        return EngineLoop.LoadScene(AddLabels, Roots);
    }

    static void AddLabels(GameObject scene)
    {
        foreach (var label in Labels)
        {
            var screen = scene.GetComponentInChildren(typeof(GameManager).Assembly.GetType(label[0]), true);
            var button = screen.GetType().GetField(label[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(screen);
            var text = new GameObject("Text");
            text.transform.SetParent(button is GameObject ? ((GameObject)button).transform : ((Component)button).transform, false);
            text.AddComponent<Text>();
            typeof(LocalizedLabel).GetField("localizedKey", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(text.AddComponent<LocalizedLabel>(), label[2]);
        }
    }
}
