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
        // The support page's two panels (index 0 holds the contact form, 1 only text), each with its title and text; both start hidden.
        var support = scene.GetComponentInChildren<SupportSubScreen>(true);
        support.subScreens = new FAQSubSreen[2];
        for (int i = 0; i < 2; i++)
        {
            var page = support.subScreens[i] = new FAQSubSreen { gameObject = new GameObject("subScreen" + i), txtTitle = new GameObject("txtTitle").AddComponent<Text>(), txtDescription = new GameObject("txtDescription").AddComponent<Text>() };
            page.gameObject.transform.SetParent(support.transform, false);
            foreach (var part in i == 0 ? new Component[] { page.txtTitle, page.txtDescription, support.inputFieldEmail, support.inputFieldMessage } : new Component[] { page.txtTitle, page.txtDescription })
                part.transform.SetParent(page.gameObject.transform, false);
            page.gameObject.SetActive(false);
        }
        // The support screens' back arrows, tinted by the theme (both screens look them up by name).
        foreach (var screen in new Component[] { scene.GetComponentInChildren<SupportScreen>(true), support })
            new GameObject("BtnBackArrow", typeof(Image), typeof(CustomizeUI)).transform.SetParent(screen.transform, false);
        // The dress-up screen holds the skin-colour chooser; its sliding panel is the object tagged "Panel".
        scene.GetComponentInChildren<DressUpScreen>(true).gameObject.AddComponent<SkinChooserUIManager>().startScreen.tag = "Panel";
        // The bank's "+bonus" texts sit in a ribbon (the code hides the text's parent): in the top panel and in the InApp row prefab's imgBanner.
        var bank = scene.GetComponentInChildren<InAppPurchaseScreen>(true);
        var ribbon = new GameObject("ribbon");
        ribbon.transform.SetParent(bank.transform, false);
        bank.txtBanner.transform.SetParent(ribbon.transform, false);
        var row = Resources.Load<GameObject>("InApp").GetComponent<DisplayInApp>();
        row.txtBanner.transform.SetParent(row.imgBanner.transform, false);
        // The story's bubbles: each text in its panel, each name on its header, each answer text in its button, and the typed answer an InputField showing textAskDialogInputField.
        var play = scene.GetComponentInChildren<GamePlayScreen>(true);
        foreach (var (panel, parts) in new (Component, Component[])[] {
            (play.narrativePanel, new Component[] { play.textNarrativeTextTyper }),
            (play.npcPanel, new Component[] { play.textNPCMiddleTextTyper, play.imageNPCHeaderBackground, play.imageNPCVoiceTriangle }),
            (play.imageNPCHeaderBackground, new Component[] { play.textNPCHeader }),
            (play.mePanel, new Component[] { play.mePanelText, play.mePanelTextTyper, play.mePanelHeaderBackground }),
            (play.mePanelHeaderBackground, new Component[] { play.mePanelHeaderText }),
            (play.mePanelThoughts, new Component[] { play.mePanelThoughtsText, play.mePanelThoughtsTextTyper, play.mePanelThoughtsHeaderBackground }),
            (play.mePanelThoughtsHeaderBackground, new Component[] { play.mePanelThoughtsHeaderText }),
            (play.inputBoxPanel, new Component[] { play.textAskDialogBoxHeader, play.textAskDialogInputField, play.textAskDialogInputPlaceholder }) })
            foreach (var part in parts) part.transform.SetParent(panel.transform, false);
        for (int i = 0; i < play.answerObj.Length; i++)
        {
            play.answerObj[i].transform.SetParent(play.answersPanel.transform, false);
            play.answerObjText[i].transform.SetParent(play.answerObj[i].transform, false);
        }
        var typed = play.textAskDialogInputField.gameObject.AddComponent<InputField>();
        typed.textComponent = play.textAskDialogInputField;
        typed.placeholder = play.textAskDialogInputPlaceholder;
        // The story's scene: the camera's two colour curves (flashback, blood) and its filters start off, the blood overlay hidden;
        // each weather effect under its own parent, and each phone answer text in its button.
        var view = scene.GetComponentInChildren<GameSceneView>(true);
        foreach (Behaviour effect in new Behaviour[] { view.camera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>(),
            view.camera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>(), view.cameraGrayscale, view.cameraSepiaTone, view.cameraBlurOptimized })
            effect.enabled = false;
        view.sprBlood.enabled = false;
        var weather = scene.GetComponentInChildren<GameSceneWeather>(true);
        foreach (var name in new[] { "snow", "rain", "fire" })
        {
            var effects = typeof(GameSceneWeather).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(weather);
            var parent = new GameObject(name);
            parent.transform.SetParent(weather.transform, false);
            foreach (var particles in effects as ParticleSystem[] ?? new[] { (ParticleSystem)effects }) particles.transform.SetParent(parent.transform, false);
        }
        var sms = scene.GetComponentInChildren<GamePlayPhoneSMS>(true);
        // The phones sit in the story screen (its phonePanel and callPhonePanel), so leaving a story hides them with it.
        sms.transform.SetParent(play.phonePanel.transform, false);
        scene.GetComponentInChildren<GamePlayPhoneCall>(true).transform.SetParent(play.callPhonePanel.transform, false);
        for (int i = 0; i < sms.objAnswers.Length; i++) sms.objAnswersText[i].transform.SetParent(sms.objAnswers[i].transform, false);
        // The free rewards screen: the calendar's bonus text sits in its row (the code hides the row, two levels above the text);
        // the native ad prefab holds NativeAdView and its NativeAdViewAdmob, which finds the canvas and camera tagged UICanvas and UICamera.
        var free = scene.GetComponentInChildren<FreeApScreen>(true);
        var bonus = ((Component)typeof(FreeApScreen).GetField("txtCalendarRewardBonus", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(free)).transform;
        var bonusRow = new GameObject("calendarBonusRow");
        bonusRow.transform.SetParent(free.transform, false);
        new GameObject("calendarBonus").transform.SetParent(bonusRow.transform, false);
        bonus.SetParent(bonusRow.transform.GetChild(0), false);
        Resources.Load<GameObject>("Prefabs/NativeAds/NativeAd-FreePA").GetComponent<ThirdParty.Mediation.NativeAdView>();
        scene.tag = "UICanvas";
        new GameObject("UICamera", typeof(Camera)).tag = "UICamera";
        // The resizers: the canvas's scaler and the chapter list's panels (ScreenSizeResize), and the story view (GameSceneViewResizer), follow a portrait or landscape screen.
        scene.GetComponent<CanvasScaler>();
        scene.GetComponentInChildren<ChapterScreen>(true).gameObject.AddComponent<Assets.Scripts.Helpers.ScreenSizeResize>();
        scene.GetComponentInChildren<GameSceneView>(true).gameObject.AddComponent<GameSceneViewResizer>();
    }
}
