/*
 * Builds the main scene through TestScene and sets the empire's cash, seeds, diamonds or special
 * managers directly. It then drives the upgrades screen, the business panel and GameStateUpdater,
 * and checks owned upgrades, balances, row lists, button states, popup texts and revenue. xUnit
 * makes a new instance for each test, so the constructor's TestScene.Reset runs before every one.
 * The helpers find views with FindObjectOfType and walk fixed transform paths, so they break if
 * the screen's hierarchy names change. TestScene.Frames is called between actions so the views can
 * refresh before they are checked.
 */
using GalneZa.Pebble.Client;
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class UpgradeTests
    {
        public UpgradeTests()
        {
            TestScene.Reset();
        }

        private static UpgradesScreenView OpenUpgrades()
        {
            UnityEngine.Object.FindObjectOfType<BusinessPanelView>().OnUpgradesButtonClicked();
            // The frame is advanced before the lookup so the screen opened by the click is
            // present.
            TestScene.Frames(1);
            return UnityEngine.Object.FindObjectOfType<UpgradesScreenView>();
        }

        private static Transform Rows(UpgradesScreenView view, string tab)
        {
            // Each tab has its own list under MainContent, named by its prefix: "Cash" gives
            // MainContent/CashRowContent/Viewport/Content. Rows are named by upgrade number, which
            // is why the tests use Find("1").
            return view.transform.Find("MainContent/" + tab + "RowContent/Viewport/Content");
        }

        private static Button BuyButton(Transform row)
        {
            return row.Find("BuyButton").GetComponent<Button>();
        }

        /// <summary>The newest popup's text (the one it replaced is destroyed only at the frame's end).</summary>
        private static string PopupText(string path)
        {
            Transform panels = ScreenManager.Instance.uiPanels.transform;
            return panels.GetChild(panels.childCount - 1).Find(path).GetComponent<Text>().text;
        }

        private static string Title(Transform row)
        {
            return row.Find("Title").GetComponent<Text>().text;
        }

        [Fact]
        public void CashUpgrades()
        {
            TestScene.CreateMainScene();
            BusinessEmpire empire = TestScene.Empire;
            empire.SpecialManagers[SpecialManagerType.BRONZE_MANAGER] = true;
            empire.SpecialManagers[SpecialManagerType.AUTO_CASH_UPGRADE] = true;
            empire.Cash = 300000;
            Transform rows = Rows(OpenUpgrades(), "Cash");

            // The first of the 13 rows is the Quick Upgrade row, and the rest are found by number.
            Assert.Equal(13, rows.childCount);
            Assert.Equal("Quick Upgrade", Title(rows.GetChild(0)));
            Assert.Equal("Bigger Pots", Title(rows.Find("1")));
            // With 300,000 cash, upgrade 1 can be bought and upgrade 2 cannot.
            Assert.True(BuyButton(rows.Find("1")).interactable);
            Assert.False(BuyButton(rows.Find("2")).interactable);

            BuyButton(rows.Find("1")).onClick.Invoke();
            TestScene.Frames(1);
            // A bought row is gone from the list one frame after the click.
            Assert.Null(rows.Find("1"));
            // The grow pot pays 1 per cycle, so Bigger Pots lifts it to 3.
            Assert.Equal(3.0, empire.getBusiness(BusinessType.GROW_POT).GetRevenueDisplay());
            Button easy = GameObject.Find("Business Panel/BackgroundTop/Easy Upgrade Button").GetComponent<Button>();
            Assert.False(easy.interactable);

            empire.Cash = 7000000;
            // Cash is set directly here, so frames are run for the rows and the Easy Upgrade
            // button to pick up the new balance.
            TestScene.Frames(30);
            Assert.True(BuyButton(rows.Find("2")).interactable);
            Assert.True(easy.interactable);
            Assert.Equal("3x", TestScene.Text("Easy Upgrade Text").text);

            // This buys upgrade 2, the lowest one not yet owned, as the next assertion checks.
            UnityEngine.Object.FindObjectOfType<BusinessPanelView>().OnNextUpgradeBought();
            Assert.True(empire.HasCashUpgrade(2));
            // The quick row buys 3 and 4 (1M and 5M) and stops at 5 (10M).
            BuyButton(rows.GetChild(0)).onClick.Invoke();
            TestScene.Frames(1);
            Assert.True(empire.HasCashUpgrade(4));
            Assert.False(empire.HasCashUpgrade(5));
            // 7,000,000 less upgrade 2, less 1M and 5M for upgrades 3 and 4, leaves 500,000, so
            // upgrade 2 cost 500,000.
            Assert.Equal(500000, empire.Cash);
            Assert.Null(rows.Find("3"));
            Assert.Null(rows.Find("4"));
            // With 500,000 left, upgrade 5 at 10M can't be bought, so the Easy Upgrade button
            // turns off again.
            Assert.False(easy.interactable);
        }

        [Fact]
        public void SeedUpgrades()
        {
            TestScene.CreateMainScene();
            BusinessEmpire empire = TestScene.Empire;
            empire.Seed = 101000;
            Assert.True(empire.BuySeedsUpgrade(5, true)); // owned already: no row for it, not even as a replacement
            UpgradesScreenView view = OpenUpgrades();
            // ShowTab switches the screen to the seeds list before its rows are read.
            view.ShowTab(UpgradesScreenView.SEEDS_TAB);
            Transform rows = Rows(view, "Seeds");
            Assert.Equal("10 Seeds", rows.Find("1/Cost").GetComponent<Text>().text);

            // Upgrade 1 is bought at once, with no confirmation.
            BuyButton(rows.Find("1")).onClick.Invoke();
            Assert.True(empire.HasSeedUpgrade(1));
            BuyButton(rows.Find("2")).onClick.Invoke();
            // Upgrade 2 only opens a SeedSpendPopupView, and the seeds are spent when Yes is
            // pressed.
            Assert.False(empire.HasSeedUpgrade(2));
            SeedSpendPopupView popup = UnityEngine.Object.FindObjectOfType<SeedSpendPopupView>();
            popup.OnYesPressed();
            TestScene.Frames(1);

            Assert.True(empire.HasSeedUpgrade(2));
            Assert.Equal(890, empire.Seed);
            Assert.Null(rows.Find("1"));
            Assert.Null(rows.Find("2"));
            Assert.Null(rows.Find("5"));
            Assert.Null(UnityEngine.Object.FindObjectOfType<SeedSpendPopupView>());
            // Heirloom Pots x3 and Seed Fortune x5, raised by 890 seeds at 2% each.
            Assert.Equal(5 * 3 * (1 + 890 * 0.02), empire.getBusiness(BusinessType.GROW_POT).GetRevenueDisplay(), 9);
        }

        [Fact]
        public void DiamondUpgradesSkipAheadAndHarvestWithoutReset()
        {
            TestScene.CreateMainScene();
            BusinessEmpire empire = TestScene.Empire;
            TestScene.User.Diamonds = 290;
            // The grow pot gets a manager and is started, so the time skips below have running
            // cycles to pay out.
            empire.getBusiness(BusinessType.GROW_POT).HasManager = true;
            empire.Activate(BusinessType.GROW_POT);

            // A day of 0.6 s cycles paying 1 each, then a week; the cycle in progress is kept.
            Assert.True(GameStateUpdater.Instance.BuyUpgrade(empire, DiamondUpgradeStats.Get, 5));
            // 86,400 s / 0.6 s gives 144,000 cycles. A week is seven times that, 1,008,000.
            Assert.Equal(144000, empire.Cash);
            Assert.Equal("It's 1 Day In The Future!", PopupText("BuyDiamondUpgradeHeader"));
            // The expected strings keep the popup's exact spacing, including the trailing space
            // and the double space further down.
            Assert.Equal("$144,000 ", PopupText("BuyDiamondUpgradeAmount"));
            Assert.True(GameStateUpdater.Instance.BuyUpgrade(empire, DiamondUpgradeStats.Get, 6));
            Assert.Equal(144000 + 1008000, empire.Cash);
            Assert.Equal("It's 1 Week In The Future!", PopupText("BuyDiamondUpgradeHeader"));
            // Upgrades 5 and 6 together cost 240 of the 290 diamonds.
            Assert.Equal(50, TestScene.User.Diamonds);

            // Too few diamonds: nothing happens.
            empire.Cash = 4e15;
            Assert.False(GameStateUpdater.Instance.BuyUpgrade(empire, DiamondUpgradeStats.Get, 6));
            Assert.Equal(4e15, empire.Cash);
            Assert.False(GameStateUpdater.Instance.BuyUpgrade(empire, DiamondUpgradeStats.Get, 3));
            // Upgrade 3 wasn't bought, so the diamond multiplier stays at its starting 1.
            Assert.Equal(1, empire.TotalDiamondMultiplier);

            Assert.True(GameStateUpdater.Instance.BuyUpgrade(empire, DiamondUpgradeStats.Get, 4));
            // The harvest adds seeds but leaves cash and the manager as they were, which is the
            // "without reset" in the test name.
            Assert.Equal(300, empire.Seed);
            Assert.Equal(4e15, empire.Cash);
            Assert.True(empire.getBusiness(BusinessType.GROW_POT).HasManager);
            Assert.Equal("Diamond Harvest!", PopupText("BuyDiamondUpgradeHeader"));
            Assert.Equal("300  Seeds", PopupText("BuyDiamondUpgradeAmount"));
            // Harvest costs 30, taking 50 diamonds down to 20.
            Assert.Equal(20, TestScene.User.Diamonds);
        }

        [Fact]
        public void DiamondMultipliersBoughtOneByOneMatchTheRebuild()
        {
            TestScene.CreateMainScene();
            BusinessEmpire empire = TestScene.Empire;
            empire.Cash = 250000;
            empire.BuyCashUpgrade(1);
            empire.AddDiamondUpgrade(1);
            empire.AddDiamondUpgrade(2);
            empire.AddDiamondUpgrade(2);
            Assert.Equal(8, empire.TotalDiamondMultiplier);
            Assert.Equal(8, empire.AllProfitMultiplier);
            // 3 from cash upgrade 1 times the diamond multiplier of 8.
            Assert.Equal(24.0, empire.getBusiness(BusinessType.GROW_POT).GetRevenueDisplay());

            // Initialize recomputes the multipliers from the empire's state, and the same three
            // values must come out as when they were added one at a time.
            empire.Initialize();
            Assert.Equal(8, empire.TotalDiamondMultiplier);
            Assert.Equal(8, empire.AllProfitMultiplier);
            Assert.Equal(24.0, empire.getBusiness(BusinessType.GROW_POT).GetRevenueDisplay());
        }
    }
}
