// Issue 9: the bank — packs, store prices, buying through the store, crediting, pending receipts, purchase reports.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.DressUp;
using ThirdParty.IAP;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Welsano;
using Xunit;

public class BankTests : GameTest
{
    /// <summary>
    /// Every test starts with FreshStore, so store state from an earlier test is not reused.
    /// </summary>
    public BankTests(GameFixture fixture) : base(fixture) { FreshStore(); }

    /// <summary>A fresh process: the store stand-in unpaid, and IAPManager's store not yet initialized.</summary>
    static void FreshStore()
    {
        StandInStore.Reset();
        // These private static fields outlive a single test, so they are reset by reflection. If a
        // field were renamed, GetField would return null and SetValue would throw.
        foreach (var name in new[] { "m_StoreController", "m_StoreExtensionProvider" })
            typeof(IAPManager).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }

    /// <summary>Opens the bank and waits for the server's packs; the store starts on a later frame.</summary>
    internal static void OpenBankFromMenu()
    {
        Tap("MenuScreen.OpenMenuScreen");
        Run(0.5f);
        Tap("MenuScreen.BankClickEvent");
        // Waits until at least one server pack has been spawned as a DisplayInApp row.
        RunUntil(() => InAppPurchaseScreen.instance.bankDataParent.GetComponentsInChildren<DisplayInApp>().Length > 0);
        // The extra second lets the store start and fill in the prices.
        Run(1);
    }

    /// <summary>Clicks a spawned button as the player's "tap Button#n.OnPointerClick" does.</summary>
    static void TapButton(GameObject go)
    {
        // Collects every active and enabled Button in AllObjects' order. The 1-based position
        // gives the player's name, so the third one becomes "Button#3". A GameObject without a
        // listed button gives IndexOf -1, which becomes "Button#0".
        var buttons = EngineLoop.AllObjects.SelectMany(g => g.GetComponents<Button>()).Where(b => b.gameObject.activeInHierarchy && b.enabled).ToList();
        Tap("Button#" + (buttons.IndexOf(go.GetComponent<Button>()) + 1) + ".OnPointerClick");
    }

    /// <summary>The steps reported for this avatar's purchases of a product, sorted (the reports travel in parallel).</summary>
    string[] Reports(string productId)
    {
        // Report fields are strings, so the avatar id is compared as text.
        string id = Avatar.Id.ToString();
        lock (Fixture.Server.State.Lock)
            return Fixture.Server.State.IapReports.Where(r => r["avatar"] == id && r["product_id"] == productId).Select(r => r["state"]).OrderBy(r => r).ToArray();
    }

    static string PendingFile => Path.Combine(Application.persistentDataPath, "IAP.txt");
    /// <summary>
    /// Reads as empty when the file is missing, so "" means no receipt is pending whether the file
    /// was emptied or never written.
    /// </summary>
    static string Pending => File.Exists(PendingFile) ? File.ReadAllText(PendingFile) : "";

    [Fact]
    public void TheBankListsTheServersPacksWithTheStorePrices()
    {
        PlayAsGuest();
        OpenBankFromMenu();
        var rows = InAppPurchaseScreen.instance.bankDataParent.GetComponentsInChildren<DisplayInApp>();
        Assert.Equal(new[] { "Handful of energy", "Bag of energy", "Vault of energy" }, rows.Select(r => r.txtName.text));
        // Prices come from the store in its own comma-decimal format, not from the server's packs.
        Assert.Equal(new[] { "1,99 €", "4,99 €", "19,99 €" }, rows.Select(r => r.txtPurchaseAmount.text));
        // The first pack has no banner, while the second shows its "+5" bonus.
        Assert.False(rows[0].imgBanner.gameObject.activeInHierarchy);
        Assert.True(rows[1].txtBanner.gameObject.activeInHierarchy);
        Assert.Equal("+5", rows[1].txtBanner.text);
        var bank = InAppPurchaseScreen.instance;
        // The best product is shown in the screen's own fields, not as one of the rows.
        Assert.Equal(new[] { "Chest of energy", "70", "9,99 €", "+20" }, new[] { bank.txtName.text, bank.txtAmount.text, bank.txtPurchaseAmount.text, bank.txtBanner.text });
        Assert.Contains("txtBanner: +20", ScreenText);
    }

    [Fact]
    public void TheBankOpensAndClosesBackToTheMenuTheDressUpShopAndTheStory()
    {
        PlayAsGuest();
        OpenBankFromMenu();
        Assert.False(ChapterScreen.instance.gameObject.activeSelf);
        Tap("InAppPurchaseScreen.CloseClickEvent");
        Run(1);
        Assert.False(InAppPurchaseScreen.instance.gameObject.activeSelf);
        Assert.True(ChapterScreen.instance.gameObject.activeSelf);

        // Dress-up: a jacket costs more energy than the guest has, so the bank opens over the shop.
        Tap("MenuScreen.OpenMenuScreen");
        Run(0.5f);
        Tap("MenuScreen.DressUpClickEvent");
        RunUntil(() => UnityEngine.Object.FindObjectsOfType<ButtonCloth>().Length > 0);
        // The fifth category button, whose list holds the jacket.
        TapButton(EngineLoop.AllObjects.Where(g => g.name == "ButtonItemCategory").ElementAt(4));
        Run(0.5f);
        TapButton(UnityEngine.Object.FindObjectsOfType<ButtonCloth>().First(b => b.Item.name == "Leather jacket").gameObject);
        Run(1);
        Assert.True(InAppPurchaseScreen.instance.gameObject.activeSelf);
        // The first Escape closes only the bank, and the second closes the shop.
        Key(KeyCode.Escape);
        Run(1);
        Assert.False(InAppPurchaseScreen.instance.gameObject.activeSelf);
        Assert.True(DressUpScreen.instance.gameObject.activeSelf);
        Key(KeyCode.Escape);
        Run(1.5f);
        Assert.False(DressUpScreen.instance.gameObject.activeSelf);
        Assert.True(ChapterScreen.instance.gameObject.activeSelf);

        Tap("DisplayChapter#1.PlayButtonClickEvent");
        RunUntil(() => GamePlayScreen.Instance.gameObject.activeInHierarchy && !LoadingPanel.instance.gameObject.activeSelf);
        Tap("GamePlayScreen.InAppClickEvent");
        Run(1);
        // This flag is set while the bank is open over the story and cleared when Escape closes
        // it.
        Assert.True(GamePlayScreen.isOpenChildObject);
        Key(KeyCode.Escape);
        Run(1);
        Assert.False(InAppPurchaseScreen.instance.gameObject.activeSelf);
        Assert.True(GamePlayScreen.Instance.gameObject.activeSelf);
        Assert.False(GamePlayScreen.isOpenChildObject);
    }

    [Fact]
    public void AnUnpaidPurchaseShowsPurchaseFailedReportsInitAndCreditsNothing()
    {
        PlayAsGuest();
        OpenBankFromMenu();
        Tap("InAppPurchaseScreen.InAppBestProductClickEvent");
        // The loading panel appears on the tap itself, before any store reply.
        Assert.True(LoadingPanel.instance.gameObject.activeSelf);
        RunUntil(() => PopupScreen.Instance.gameObject.activeSelf);
        Assert.False(LoadingPanel.instance.gameObject.activeSelf);
        Assert.Contains("Purchase Failed / PurchaseFailureReason: PaymentDeclined", ScreenText);
        Tap("PopupScreen.OkayClickEvent");
        Run(0.5f);
        Tap("DisplayInApp#1.InAppPurchaseClickEvent");
        RunUntil(() => PopupScreen.Instance.gameObject.activeSelf);
        Assert.Contains("IAP Failed / PurchaseFailureReason: PaymentDeclined", ScreenText);
        // Waits for the second purchase's report, since reports arrive asynchronously.
        RunUntil(() => Reports("energy_pack_small").Length > 0);
        Run(0.5f);
        // A declined payment is not a user cancel: the code reports only the init step for it.
        Assert.Equal(new[] { "init" }, Reports("energy_pack_large"));
        Assert.Equal(new[] { "init" }, Reports("energy_pack_small"));
        // Both requests did reach the store.
        Assert.Equal(new[] { "energy_pack_large", "energy_pack_small" }, StandInStore.Purchases);
        // Premium energy stays at the guest's starting 10.
        Assert.Equal(10, Avatar.EnergyPremium);
        Assert.Equal("", Pending);
    }

    [Fact]
    public void APaidPurchaseIsRefusedByTheReceiptCheckAndCreditsNothing()
    {
        PlayAsGuest();
        OpenBankFromMenu();
        // The store now pays, but the receipt check still refuses it.
        StandInStore.SetPaid(true);
        Tap("InAppPurchaseScreen.InAppBestProductClickEvent");
        RunUntil(() => PopupScreen.Instance.gameObject.activeSelf);
        Assert.Contains("Invalid receipt, not unlocking content.", ScreenText);
        Assert.False(LoadingPanel.instance.gameObject.activeSelf);
        // Waits for both reports, init and validation_error.
        RunUntil(() => Reports("energy_pack_large").Length == 2);
        Assert.Equal(new[] { "init", "validation_error" }, Reports("energy_pack_large"));
        Assert.Equal(10, Avatar.EnergyPremium);
        Assert.Equal("", Pending);
    }

    [Fact]
    public void AValidatedPurchaseIsKeptUntilTheServerCreditsItOnce()
    {
        PlayAsGuest();
        OpenBankFromMenu();
        string token = PaidToken();
        Tap("InAppPurchaseScreen.InAppBestProductClickEvent");
        // Calls the success callback directly with the token.
        IAPManager.SharedInstance.OnInAppPurchaseSuccessful("energy_pack_large", token, "GPA.1");
        // The receipt is written as "product token order" plus a newline before the server is
        // asked, so it survives a failure.
        Assert.Equal("energy_pack_large " + token + " GPA.1" + Environment.NewLine, Pending);
        RunUntil(() => PopupScreen.Instance.gameObject.activeSelf);
        Assert.Contains("Thank you!", ScreenText);
        Assert.Contains("You received 90 PAs.", ScreenText);
        Assert.Equal("", Pending);
        // 10 starting plus the 90 received gives 100.
        Assert.Equal(100, Avatar.EnergyPremium);
        Assert.Equal("100", MenuScreen.instance.txtEnergyPremium.text);
        Assert.True(InAppPurchaseScreen.instance.fireworks.activeSelf);
        Tap("PopupScreen.OkayClickEvent");
        Run(0.5f);
        Assert.False(InAppPurchaseScreen.instance.fireworks.activeSelf);
        RunUntil(() => Reports("energy_pack_large").Length == 3);
        Assert.Equal(new[] { "completed", "init", "validated" }, Reports("energy_pack_large"));

        // The same token again, through a row: the server calls it a duplicate.
        Tap("DisplayInApp#1.InAppPurchaseClickEvent");
        // Resending the same token credits nothing and shows no popup, and the file is emptied all
        // the same.
        IAPManager.SharedInstance.OnInAppPurchaseSuccessful("energy_pack_large", token, "GPA.1");
        RunUntil(() => !LoadingPanel.instance.gameObject.activeSelf);
        Run(1);
        Assert.False(PopupScreen.Instance.gameObject.activeSelf);
        Assert.Equal(100, Avatar.EnergyPremium);
        Assert.Equal("", Pending);
    }

    [Fact]
    public void AReceiptTheServerCouldNotTakeStaysUntilTheRetryIsCredited()
    {
        PlayAsGuest();
        OpenBankFromMenu();
        string token = PaidToken();
        Tap("InAppPurchaseScreen.InAppBestProductClickEvent");
        // The server is stopped before the success arrives, and it is started again in finally
        // even if the wait fails.
        Fixture.StopServer();
        try
        {
            IAPManager.SharedInstance.OnInAppPurchaseSuccessful("energy_pack_large", token, "GPA.3");
            RunUntil(() => NetErrorPopupScreen.Instance.gameObject.activeSelf);
        }
        finally { Fixture.StartServer(); }
        // The unsent receipt stays in the file, and nothing is credited yet.
        Assert.Contains(token, Pending);
        Assert.Equal(10, Avatar.EnergyPremium);
        // Okay resends the request to the restarted server, which credits it and clears the file.
        Tap("NetErrorPopupScreen.OkayClickEvent");
        RunUntil(() => PopupScreen.Instance.gameObject.activeSelf);
        Assert.Contains("You received 90 PAs.", ScreenText);
        Assert.Equal(100, Avatar.EnergyPremium);
        Assert.Equal("", Pending);
    }

    [Fact]
    public void APendingReceiptIsSentAgainWhenTheBankLoadsAndCreditedOnce()
    {
        PlayAsGuest();
        string line = "energy_pack_medium " + PaidToken() + " GPA.2" + Environment.NewLine;
        // The same receipt is written twice.
        File.WriteAllText(PendingFile, line + line);
        // The restart clears the store fields again, as a new process would.
        Restart();
        FreshStore();
        RunUntil(() => PopupScreen.Instance.gameObject.activeSelf);
        Assert.Contains("You received 35 PAs.", ScreenText);
        // 10 plus 35 gives 45, so the duplicate line was credited once, not twice (which would
        // give 80).
        Assert.Equal(45, Avatar.EnergyPremium);
        RunUntil(() => Pending == "");
    }
}
