/*
 * Exercises the main scene's business rows: buying with the cycling buy multiplier, tapping a
 * business for timed payouts, unlock thresholds and their popup, and purchase limits at zero units
 * and at the maximum level. Each test builds a fresh scene with TestScene.CreateMainScene. It then
 * drives the scene through BusinessView and the multiplier button, or directly through
 * BusinessEmpire. Time moves forward through TestScene.Frames or PlayerLoop.Frame, and results are
 * read from the empire and from Text components found by hierarchy path.
 */
using System;
using System.Threading.Tasks;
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
    public class BusinessTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this reset runs before every test and no
        /// scene, cash or multiplier state carries over between them.
        /// </summary>
        public BusinessTests()
        {
            TestScene.Reset();
        }

        /// <summary>
        /// Paths are relative to the business row's own transform, such as
        /// BuyPanel/BuyButton/CostText, not to the scene root.
        /// </summary>
        private static Text ViewText(BusinessView view, string path)
        {
            return view.transform.Find(path).GetComponent<Text>();
        }

        /// <summary>
        /// Each click moves the shared buy multiplier one step along the cycle the tests show: 1x,
        /// 10x, 100x, Max. From a fresh scene, three clicks select Max.
        /// </summary>
        private static void ClickMultiplier(int times)
        {
            for (int i = 0; i < times; i++)
            {
                UnityEngine.Object.FindObjectOfType<MultiplierButtonView>().OnMultiplierClicked();
            }
        }

        [Fact]
        public void TapABusinessPaysAfterItsInterval()
        {
            TestScene.CreateMainScene();
            BusinessView view = TestScene.BusinessView(BusinessType.GROW_POT);
            Business pot = TestScene.Empire.getBusiness(BusinessType.GROW_POT);
            ClickMultiplier(3); // Max: the button shows what the cash buys
            // With Max selected and 9 in cash, the button reads 1x below, because 9 buys one unit
            // but not two.
            TestScene.Empire.Cash = 9;

            // Activating starts the timed cycle. After one frame some time is left on it and no
            // cash has been paid yet.
            view.Activate();
            TestScene.Frames(1);
            Assert.True(TestScene.Empire.GetTimeLeft(BusinessType.GROW_POT) > 0);
            Assert.Equal(9, TestScene.Empire.Cash);
            Assert.Equal("1x", ViewText(view, "BuyPanel/BuyButton/MultiplierText").text);

            pot.LastActivated = pot.LastActivated.AddSeconds(-1); // the 0.6 s cycle is over
            TestScene.Frames(2); // the view updates before the empire in a frame
            Assert.Equal(10, TestScene.Empire.Cash);
            Assert.Equal(0, TestScene.Empire.GetTimeLeft(BusinessType.GROW_POT));
            // After the payout, cash is 10, which is enough for two units under Max. The button
            // therefore moves from 1x to 2x and shows the two-unit price, and the revenue label
            // keeps its trailing space.
            Assert.Equal("2x", ViewText(view, "BuyPanel/BuyButton/MultiplierText").text);
            Assert.Equal("$9.48", ViewText(view, "BuyPanel/BuyButton/CostText").text);
            Assert.Equal("$1.00 ", ViewText(view, "CashProgress/CashRevenueText").text);
        }

        [Fact]
        public void BuyBusinessesWithTheBuyMultiplier()
        {
            TestScene.CreateMainScene();
            BusinessView view = TestScene.BusinessView(BusinessType.GROW_POT);
            BusinessEmpire empire = TestScene.Empire;
            // Unlike the row labels, this label is looked up from the scene root by its full path.
            Text label = TestScene.Text("Business Panel/BackgroundTop/BuyMultiplierButton/Text");
            Assert.Equal("1x", label.text);
            // No joints yet: the joint row shows its unowned layout until the first is bought.
            BusinessView joints = TestScene.BusinessView(BusinessType.ROLL_JOINTS);
            GameObject jointCost = joints.transform.Find("BuyPanel/BuyButton/CostText").gameObject;
            Assert.False(jointCost.activeSelf);
            Assert.True(joints.transform.Find("BuyPanel/BuyButton/OriginalCost").gameObject.activeSelf);

            // One click from 1x selects 10x for every row, and the row's own button label follows
            // after a frame.
            ClickMultiplier(1);
            TestScene.Frames(1);
            Assert.Equal("10x", label.text);
            Assert.Equal("10x", ViewText(view, "BuyPanel/BuyButton/MultiplierText").text);
            Assert.Equal("$63.27", ViewText(view, "BuyPanel/BuyButton/CostText").text);
            // Cash one cent short of the ten-unit cost buys nothing rather than fewer units. Exact
            // cash buys all ten, so the level goes 1 + 10 = 11 and cash ends at 0.
            double cost = empire.getCost(BusinessType.GROW_POT, 10);
            empire.Cash = cost - 0.01;
            view.Buy(); // all or nothing
            Assert.Equal(1, empire.GetBusinessLevel(BusinessType.GROW_POT));
            empire.Cash = cost;
            view.Buy();
            Assert.Equal(11, empire.GetBusinessLevel(BusinessType.GROW_POT));
            Assert.Equal(0, empire.Cash);

            ClickMultiplier(1);
            Assert.Equal("100x", label.text);
            ClickMultiplier(1);
            Assert.Equal("Max", label.text);
            // Under Max, cash equal to the three-unit cost makes the button show 3x and buys three
            // units: 11 + 3 = 14.
            empire.Cash = empire.getCost(BusinessType.GROW_POT, 3);
            TestScene.Frames(1);
            Assert.Equal("3x", ViewText(view, "BuyPanel/BuyButton/MultiplierText").text);
            view.Buy();
            Assert.Equal(14, empire.GetBusinessLevel(BusinessType.GROW_POT));

            // At the maximum level the MaxedOut mark shows, and Buy changes neither the level nor
            // the cash, even with 1e300 to spend.
            empire.getBusiness(BusinessType.GROW_POT).BoughtCount = BusinessStats.MAX_BUSINESS_LEVEL;
            empire.Cash = 1e300;
            TestScene.Frames(1);
            Assert.True(view.transform.Find("BuyPanel/BuyButton/MaxedOut").gameObject.activeSelf);
            view.Buy();
            Assert.Equal(BusinessStats.MAX_BUSINESS_LEVEL, empire.GetBusinessLevel(BusinessType.GROW_POT));
            Assert.Equal(1e300, empire.Cash);
            // Buying the first joint switches that row from its unowned layout to the normal cost
            // text.
            joints.Buy();
            TestScene.Frames(1);
            Assert.True(jointCost.activeSelf);
        }

        [Fact]
        public void UnlocksAtCountsApplyAndShowTheirPopup()
        {
            ScreenManager screenManager = TestScene.CreateMainScene();
            BusinessEmpire empire = TestScene.Empire;
            // Every business sits at 500 and the pot one short, so the pot's next unit crosses 500
            // for the pot and for the empire at once. The counts are set directly, and Initialize
            // is called before buying.
            for (BusinessType type = BusinessType.GROW_POT; type <= BusinessType.MARIJUANA_LAND; type++)
            {
                empire.getBusiness(type).BoughtCount = 500;
            }
            empire.getBusiness(BusinessType.GROW_POT).BoughtCount = 499;
            empire.Initialize();
            empire.Cash = 1e20;

            TestScene.BusinessView(BusinessType.GROW_POT).Buy(); // 499 to 500: pot x3, then all x3
            Assert.Equal(3, empire.getBusiness(BusinessType.GROW_POT).ProfitMultiplier);
            Assert.Equal(3, empire.AllProfitMultiplier);
            Animator animator = GameObject.Find("PopUp Growth Unlocked/Animation").GetComponent<Animator>();
            Assert.True(animator.GetBool("Play"));
            Assert.Equal("Green Empire 7", TestScene.Text("Purchased PopUp Header").text);
            Assert.Equal("All Business Profits x3", TestScene.Text("Purchased PopUp Item Description").text);
            // After 4.5 s the popup's Play flag is off while the object still exists; a further
            // 1.5 s removes the object.
            PlayerLoop.Frame(4.5f); // turns away, then hides a second later
            Assert.False(animator.GetBool("Play"));
            Assert.NotNull(GameObject.Find("PopUp Growth Unlocked"));
            PlayerLoop.Frame(1.5f);
            Assert.Null(GameObject.Find("PopUp Growth Unlocked"));

            // With every business at 500, the growth screen lists 1000 as the next threshold and
            // x3 as its reward.
            screenManager.GrowthUnlocksScreenStatus(true);
            Assert.Equal("1000 Businesses", screenManager.growthNextUnlocksTexts[0].text);
            Assert.Equal("All Business Profits x3!", screenManager.nextMultiplierTexts[0].text);
        }

        [Fact]
        public void NoUnitsCostNothingAndBuyStopsAtMaxLevel()
        {
            TestScene.CreateMainScene();
            BusinessEmpire empire = TestScene.Empire;
            // A zero or negative unit count costs 0.
            Assert.Equal(0, empire.getCost(BusinessType.GROW_POT, 0));
            Assert.Equal(0, empire.getCost(BusinessType.GROW_POT, -3));

            // Two levels below the maximum, a request for 10 buys only 2 and charges exactly the
            // two-unit cost.
            empire.getBusiness(BusinessType.GROW_POT).BoughtCount = BusinessStats.MAX_BUSINESS_LEVEL - 2;
            double two = empire.getCost(BusinessType.GROW_POT, 2);
            empire.Cash = 1e300;
            empire.Buy(BusinessType.GROW_POT, 10);
            Assert.Equal(BusinessStats.MAX_BUSINESS_LEVEL, empire.GetBusinessLevel(BusinessType.GROW_POT));
            Assert.Equal(1e300 - two, empire.Cash);
        }

        [Fact]
        public async Task OnePurchaseCrossesSeveralUnlocksAndTheEmpireWideOneWaitsForTheLowest()
        {
            TestScene.CreateMainScene();
            BusinessEmpire empire = TestScene.Empire;
            Business pot = empire.getBusiness(BusinessType.GROW_POT);
            empire.Cash = 1e30;

            // Six speed x2 unlocks multiply to 2^6 = 64, and after them the pot's next unlock is
            // at 1000.
            empire.Buy(BusinessType.GROW_POT, 499); // 1 to 500: six speed x2 and a profit x3
            Assert.Equal(64, pot.SpeedMultiplier);
            Assert.Equal(3, pot.ProfitMultiplier);
            Assert.Equal(1000, empire.GetNextUnlock(BusinessType.GROW_POT));

            // Every business from the bakery onward reaches 25 except the bakery itself, which
            // stays at 24. The empire-wide speed unlock at 25 therefore has to wait for the
            // bakery.
            for (BusinessType type = BusinessType.BAKERY; type <= BusinessType.MARIJUANA_LAND; type++)
            {
                empire.getBusiness(type).BoughtCount = 25;
            }
            empire.getBusiness(BusinessType.BAKERY).BoughtCount = 24;
            empire.Buy(BusinessType.ROLL_JOINTS, 25); // crosses 25 while the bakery is at 24
            Assert.Equal(2, empire.getBusiness(BusinessType.ROLL_JOINTS).SpeedMultiplier);
            Assert.Equal(1, empire.AllSpeedMultiplier);
            // Raising the bakery from 24 to 25 makes 25 the lowest count. AllSpeedMultiplier then
            // doubles to 2, and the next global threshold becomes 50.
            empire.Buy(BusinessType.BAKERY, 1);
            Assert.Equal(2, empire.AllSpeedMultiplier);
            Assert.Equal(50, empire.GetNextGlobalUnlockCount());

            // The last empire-wide unlock applies once, and the purchase that reaches it returns.
            for (BusinessType type = BusinessType.GROW_POT; type <= BusinessType.MARIJUANA_LAND; type++)
            {
                empire.getBusiness(type).BoughtCount = BusinessStats.MAX_BUSINESS_LEVEL;
            }
            // Every business is at the maximum except the pot, which is one short, so the single
            // unit bought below crosses the last empire-wide unlock.
            pot.BoughtCount = BusinessStats.MAX_BUSINESS_LEVEL - 1;
            empire.Initialize();
            double allProfit = empire.AllProfitMultiplier;
            empire.Cash = 1e300;
            // The purchase runs on a pool thread and the test waits at most 10 seconds. A purchase
            // that never returns therefore fails the test instead of hanging it. The profit
            // multiplier must then rise by the factor 10 exactly once.
            Task buy = Task.Run(() => empire.Buy(BusinessType.GROW_POT, 1));
            Assert.Same(buy, await Task.WhenAny(buy, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.Equal(allProfit * 10, empire.AllProfitMultiplier);
        }
    }
}
