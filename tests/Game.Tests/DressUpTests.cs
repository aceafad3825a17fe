// Issue 8: the dress-up shop: open, browse, try on and take off, buy, close and save, zoom, skin colours.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.DressUp;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;
using Welsano;
using Welsano.Helpers;
using Xunit;

/// <summary>
/// Tests open the dress-up shop as a guest and read its state through non-public fields. They
/// compare the worn layers and the listed items with the server's record of the avatar.
/// </summary>
public class DressUpTests : GameTest, IDisposable
{
    public DressUpTests(GameFixture fixture) : base(fixture)
    {
        // No video ad is ever available (none left loaded by an earlier test), so a priced item is bought at full price.
        AdsStandIn.Reset();
        // Every ad load fails.
        AdsStandIn.FailLoads = true;
    }

    public void Dispose()
    {
        AdsStandIn.Reset();
        // After each test the ads are reset, and any exception collected by the engine loop fails
        // the test, shown by its text.
        Assert.Empty(EngineLoop.Exceptions.Select(e => e.ToString()));
    }

    static DressUpScreen Shop => DressUpScreen.instance;

    void OnServer(Action<GameServer.Avatar> change)
    {
        // The change is made under the server state's lock.
        lock (Fixture.Server.State.Lock) change(Avatar);
    }

    static void WaitForShop()
    {
        // Waits until the shop is active and has loaded its data, then one more second.
        RunUntil(() => Shop.gameObject.activeInHierarchy && Field<bool>(Shop, "isDataLoaded"));
        Run(1);
    }

    /// <summary>Waits until the shop has closed and the server has answered the outfit's save.</summary>
    static void WaitForSave() => RunUntil(() => !Shop.gameObject.activeSelf && !LoadingPanel.instance.gameObject.activeSelf);

    static void OpenShop(Action beforeOpening = null)
    {
        PlayAsGuest();
        beforeOpening?.Invoke();
        Tap("MenuScreen.DressUpClickEvent");
        WaitForShop();
    }

    /// <summary>The item whose picture the image shows (its sprite is the cached download of that picture).</summary>
    static int ItemOf(Image image)
    {
        // Compares the image's sprite with each shop item's cached sprite. An image that shows no
        // shop item gives 0.
        var item = Field<Assets.Scripts.poco.DressUpItemsAllShop.RootObject>(Shop, "itemsAllShop").payload.items.FirstOrDefault(i => AssetCache.Instance.LoadSprite(i.media.image) == image.sprite);
        return item == null ? 0 : item.id;
    }

    /// <summary>The avatar's shown layers, bottom to top, as item ids.</summary>
    static string Worn(IEnumerable<GameObject> layers) => string.Join(",", layers.Select(l => l.GetComponent<Image>()).Where(i => i.enabled).Select(ItemOf));

    /// <summary>
    /// The shop's avatar layers as item ids, for example "101,201,301,1001,1101".
    /// </summary>
    static string ShopAvatar => Worn(Field<List<GameObject>>(Shop, "spawnAvatarObjects"));

    /// <summary>
    /// Only item buttons that are active in the hierarchy are counted.
    /// </summary>
    static ButtonCloth[] Items => UnityEngine.Object.FindObjectsOfType<ButtonCloth>().Where(b => b.gameObject.activeInHierarchy).ToArray();

    /// <summary>Each listed item: id, w(orn), o(wned) and its price text, e.g. "101wo 102:0".</summary>
    static string ItemList => string.Join(" ", Items.Select(b => b.Item.id + (Field<GameObject>(b, "wornMark").activeSelf ? "w" : "") + (Field<GameObject>(b, "ownedMark").activeSelf ? "o" : "")
        + (Field<GameObject>(b, "pricePanel").activeSelf ? ":" + Field<Text>(b, "txtPrice").text : "")));

    static string Header => Field<Text>(Shop, "headerText").text;

    static void TapCategory(int n) { Tap("ButtonItemCategory#" + n + ".OnPointerClick"); Run(0.5f); }
    /// <summary>
    /// The number picks the button by its listed position: in the list "1101wo 1102o", TapItem(2)
    /// taps 1102.
    /// </summary>
    static void TapItem(int n) { Tap("ButtonCloth#" + n + ".OnPointerClick"); Run(1); }

    [Fact]
    public void OpeningTheShopShowsTheWornOutfit()
    {
        OpenShop();
        Assert.False(ChapterScreen.instance.gameObject.activeInHierarchy);
        Assert.False(LoadingPanel.instance.gameObject.activeSelf);
        // Five layers are worn, bottom to top.
        Assert.Equal("101,201,301,1001,1101", ShopAvatar);
        Assert.Equal("Outfit", Header);
        // The outfit view lists what is worn, except the base body and eyes.
        Assert.Equal("301wo 1001wo 1101wo", ItemList);
        Assert.All(Items, b => Assert.NotNull(Field<Image>(b, "imgIcon").sprite));
        var categories = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.gameObject.name == "ButtonItemCategory").ToArray();
        // There are seven categories, each with an icon.
        Assert.Equal(7, categories.Length);
        Assert.All(categories, c => Assert.NotNull(c.GetComponent<Image>().sprite));
    }

    [Fact]
    public void CategoriesListTheirItemsWithPriceOrOwnedMarkUnderTheirName()
    {
        OpenShop();
        TapCategory(2);
        Assert.Equal("Skin", Header);
        // Skin items 102 and 103 cost 0 and are not owned.
        Assert.Equal("101wo 102:0 103:0", ItemList);
        Tap("DressUpScreen.OnButtonNextCategory");
        Run(0.5f);
        Assert.Equal("Eyes", Header);
        Assert.Equal("201wo 202:3", ItemList);
        // Both taps count before the wait, moving two categories from Eyes to Top.
        Tap("DressUpScreen.OnButtonNextCategory");
        Tap("DressUpScreen.OnButtonNextCategory");
        Run(0.5f);
        Assert.Equal("Top", Header);
        Assert.Equal("1001wo 1002:8 1003:40", ItemList);
        TapCategory(7);
        Assert.Equal("Shoes", Header);
        // Shoes is the last category: its right arrow is off, and Next leaves it there.
        Assert.False(Field<Image>(Shop, "arrowRight").enabled);
        Tap("DressUpScreen.OnButtonNextCategory");
        Run(0.5f);
        Assert.Equal("Shoes", Header);
        // Three back from category 7 is 4, Hair; three more is 1, Outfit.
        Tap("DressUpScreen.OnButtonPrevCategory");
        Tap("DressUpScreen.OnButtonPrevCategory");
        Tap("DressUpScreen.OnButtonPrevCategory");
        Run(0.5f);
        Assert.Equal("Hair", Header);
        Assert.Equal("301wo 302:4", ItemList);
        Tap("DressUpScreen.OnButtonPrevCategory");
        Tap("DressUpScreen.OnButtonPrevCategory");
        Tap("DressUpScreen.OnButtonPrevCategory");
        Run(0.5f);
        Assert.Equal("Outfit", Header);
        Assert.Equal("301wo 1001wo 1101wo", ItemList);
    }

    [Fact]
    public void AnOwnedItemReplacesItsCategoryAndTheOutfitTakesItemsOffAndBack()
    {
        OpenShop(() => OnServer(a => a.OwnedItems.Add(1102)));
        TapCategory(6);
        // 1102 is owned but not worn, so it shows only the owned mark.
        Assert.Equal("1101wo 1102o", ItemList);
        // Tapping an owned item wears it in 1101's place, in the same layer.
        TapItem(2);
        Assert.Equal("1101o 1102wo", ItemList);
        Assert.Equal("101,201,301,1001,1102", ShopAvatar);
        // Tapping the worn item again in its category leaves it on.
        TapItem(2);
        Assert.Equal("1101o 1102wo", ItemList);
        TapCategory(1);
        Assert.Equal("301wo 1001wo 1102wo", ItemList);
        // In the outfit view, tapping the worn top 1001 takes it off. It stays listed as owned,
        // and its layer goes away.
        TapItem(2);
        Assert.Equal("301wo 1001o 1102wo", ItemList);
        Assert.Equal("101,201,301,1102", ShopAvatar);
        // Tapping it again puts it back, now as the last layer.
        TapItem(2);
        Assert.Equal("101,201,301,1102,1001", ShopAvatar);
        // Nothing of this asked the server.
        Assert.Equal(new[] { 1001, 1101 }, Avatar.Dressup);
    }

    [Fact]
    public void APricedItemAsksThePriceThenTheEnergyAndCoinsFollowTheServer()
    {
        OpenShop(() => OnServer(a => a.Coins = 7));
        TapCategory(4);
        // Hair item 302 costs 4, so a popup asks for the price first.
        TapItem(2);
        Assert.Contains("[DressUpPopupScreen]", ScreenText);
        Assert.Contains("txtMessage: Price: 4", ScreenText);
        Assert.Contains("txtYes: Yes", ScreenText);
        Assert.Contains("txtNo: Cancel", ScreenText);
        Assert.NotNull(Field<Image>(DressUpPopupScreen.instance, "imgIcon").sprite);
        Tap("DressUpPopupScreen.YesClickEvent");
        // After Yes, the item becomes owned and worn once the server replies.
        RunUntil(() => ItemList == "301o 302wo" && ShopAvatar == "101,201,302,1001,1101");
        // The total of 15 energy less the price of 4 leaves 11. The daily energy drops from 5 to 1
        // and the premium stays at 10.
        Assert.Equal(1, Avatar.EnergyDaily);
        Assert.Equal(10, Avatar.EnergyPremium);
        Tap("DressUpScreen.CloseClickEvent");
        WaitForSave();
        Tap("MenuScreen.OpenMenuScreen");
        Run(0.5f);
        // The menu shows the server's values, and the coins stay at 7.
        Assert.Contains("txtEnergy: 1/5", ScreenText);
        Assert.Contains("txtEnergyPremium: 10", ScreenText);
        Assert.Contains("txtCoins: 7", ScreenText);
    }

    [Fact]
    public void PurchaseRulesFreeCancelledTooDearAndAlreadyOwned()
    {
        OpenShop();
        // A free item is bought at once and worn.
        TapCategory(2);
        TapItem(3);
        // A price of 0 skips the popup, and the total energy stays at 15.
        Assert.DoesNotContain("[DressUpPopupScreen]", ScreenText);
        Assert.Equal("101o 102:0 103wo", ItemList);
        Assert.Contains(103, Avatar.OwnedItems);
        Assert.Equal(15, Avatar.EnergyDaily + Avatar.EnergyPremium);
        // Cancel buys nothing.
        TapCategory(3);
        TapItem(2);
        // Cancel closes the popup and buys nothing.
        Tap("DressUpPopupScreen.NoClickEvent");
        Run(1);
        Assert.Equal("201wo 202:3", ItemList);
        Assert.DoesNotContain(202, Avatar.OwnedItems);
        // Too dear for the energy the game knows of: the bank opens instead, nothing is asked.
        TapCategory(5);
        // 1003 costs 40, more than the 15 energy the game knows of.
        TapItem(3);
        Assert.True(InAppPurchaseScreen.instance.gameObject.activeSelf);
        Assert.False(DressUpPopupScreen.instance.gameObject.activeSelf);
        Tap("InAppPurchaseScreen.CloseClickEvent");
        Run(1);
        Assert.DoesNotContain(1003, Avatar.OwnedItems);
        // Bought meanwhile elsewhere, or the energy spent elsewhere: the server refuses and shows why.
        OnServer(a => a.OwnedItems.Add(1002));
        TapItem(2);
        Tap("DressUpPopupScreen.YesClickEvent");
        RunUntil(() => PopupScreen.Instance.gameObject.activeSelf);
        Assert.Contains("You already own this item.", ScreenText);
        Assert.Equal("1001wo 1002:8 1003:40", ItemList);
        Tap("PopupScreen.OkayClickEvent");
        // The energy is set to 1 in all while 1102 costs 2. The server refuses, and the premium
        // stays at 1.
        OnServer(a => { a.EnergyDaily = 0; a.EnergyPremium = 1; });
        TapCategory(6);
        TapItem(2);
        Tap("DressUpPopupScreen.YesClickEvent");
        RunUntil(() => PopupScreen.Instance.gameObject.activeSelf);
        Assert.Contains("You don't have enough energy for this item.", ScreenText);
        Assert.Equal("1101wo 1102:2", ItemList);
        Assert.Equal(1, Avatar.EnergyPremium);
    }

    [Fact]
    public void EscapeSavesTheOutfitAndReturnsToTheChapterList()
    {
        OpenShop(() => OnServer(a => a.OwnedItems.Add(1102)));
        TapCategory(6);
        TapItem(2);
        // Escape sends the outfit, and the server's dress-up list now has 1102 in place of 1101.
        Key(KeyCode.Escape);
        WaitForSave();
        Assert.True(ChapterScreen.instance.gameObject.activeInHierarchy);
        Assert.Equal(new[] { 1001, 1102 }, Avatar.Dressup);
        // Reopening reads the saved outfit back.
        Tap("MenuScreen.DressUpClickEvent");
        WaitForShop();
        Assert.Equal("101,201,301,1001,1102", ShopAvatar);
    }

    [Fact]
    public void ClosingFromAStoryReturnsToItWithTheNewOutfit()
    {
        PlayAsGuest();
        // 302 is owned before the story starts, so wearing it from the game screen needs no popup.
        OnServer(a => a.OwnedItems.Add(302));
        Tap("DisplayChapter#1.PlayButtonClickEvent");
        RunUntil(() => GamePlayScreen.Instance != null && GamePlayScreen.Instance.gameObject.activeInHierarchy, 30);
        Run(1);
        Tap("GamePlayScreen.DressUpClickEvent");
        WaitForShop();
        TapCategory(4);
        TapItem(2);
        Tap("DressUpScreen.CloseClickEvent");
        // The story takes its input back 0.15 s after the server's reply to the outfit's save.
        WaitForSave();
        Run(0.5f);
        // The story comes back, not the list, with its child flag cleared.
        Assert.True(GamePlayScreen.Instance.gameObject.activeInHierarchy);
        Assert.False(ChapterScreen.instance.gameObject.activeInHierarchy);
        Assert.False(GamePlayScreen.isOpenChildObject);
        // The server stores 101, 201 and 302, and the story's avatar layers match the shop's.
        Assert.Equal(new[] { 101, 201, 302 }, Avatar.Bodies);
        Assert.Equal("101,201,302,1001,1101", Worn(Field<List<GameObject>>(GamePlayDressUp.Instance, "spawnAvatarObjects")));
    }

    [Fact]
    public void TheAvatarZoomsInAndOutAndTheItemListHidesWhileZoomed()
    {
        OpenShop();
        var avatar = Field<RectTransform>(Shop, "avatarRectTransform");
        var list = Field<CanvasGroup>(Shop, "clothItemsCanvasGroup").gameObject;
        // Unzoomed, the avatar sits at y 700 with a scale of 0.7.
        Assert.Equal(700f, avatar.anchoredPosition.y);
        Assert.Equal(0.7f, avatar.localScale.x, 3);
        // Tapping the avatar zooms it to y 0 and a scale of 1, and hides the item list.
        Tap("DressUpScreen.OnAvatarClick");
        Run(1);
        Assert.Equal(0f, avatar.anchoredPosition.y);
        Assert.Equal(1f, avatar.localScale.x, 3);
        Assert.False(list.activeSelf);
        // The zoom buttons move it back and forth between 700 and 0.
        Tap("DressUpScreen.ButtonZoomOut");
        Run(0.5f);
        Assert.Equal(700f, avatar.anchoredPosition.y);
        Tap("DressUpScreen.ButtonZoomIn");
        Run(0.5f);
        Assert.Equal(0f, avatar.anchoredPosition.y);
        // Picking a category unzooms the avatar and shows the list again.
        TapCategory(2);
        Run(0.5f);
        Assert.True(list.activeSelf);
        Assert.Equal(700f, avatar.anchoredPosition.y);
    }

    [Fact]
    public void TheSkinGridIsSizedFromItsPanelAndSlideOpensAndClosesIt()
    {
        PlayAsGuest();
        var chooser = Shop.GetComponent<SkinChooserUIManager>();
        // A panel narrower than the screen: four cells fill its width, each 90:120.
        chooser.startScreen.GetComponent<RectTransform>().sizeDelta = new Vector2(-300, 0);
        Tap("MenuScreen.DressUpClickEvent");
        WaitForShop();
        var grid = Field<GameObject>(chooser, "startScrollView").GetComponent<GridLayoutGroup>();
        Assert.Equal(780f, chooser.startScreen.GetComponent<RectTransform>().rect.width);
        Assert.Equal(195f, grid.cellSize.x, 2);
        Assert.Equal(260f, grid.cellSize.y, 2);
        Assert.Equal(195f, grid.spacing.x, 2);
        Assert.Equal(1920f * 0.916f * 0.01f, grid.spacing.y, 2);
        var animator = Field<Animator>(chooser, "animDummy");
        // The first Slide sets isSize and plays the panel's animation; the second clears isSize.
        Tap("SkinChooserUIManager.Slide");
        Assert.True(animator.GetBool("isSize"));
        Assert.True(chooser.startScreen.GetComponent<Animation>().isPlaying);
        Tap("SkinChooserUIManager.Slide");
        Assert.False(animator.GetBool("isSize"));
    }
}
