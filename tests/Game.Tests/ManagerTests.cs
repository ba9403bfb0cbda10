/*
 * Covers hiring managers, both through the buy buttons of the managers screen and through
 * BusinessEmpire.BuyManager. The screen test clicks rows named by manager id and confirms
 * seed-priced managers in the SeedSpendPopupView. It then checks the effects: a cheaper pot, set
 * special-manager flags, cash and seeds spent to 0, a pot that cycles by itself, and hired rows
 * that leave the list. The second test checks refusals and the one-percent-of-seeds threshold
 * above which a seed purchase asks first.
 */
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ManagerTests
    {
        public ManagerTests()
        {
            TestScene.Reset();
        }

        private static void Hire(Transform rows, int id)
        {
            // Row objects are named by manager id, so the lookup does not depend on a row's
            // position in the list.
            rows.Find(id + "/BuyButton").GetComponent<Button>().onClick.Invoke();
        }

        [Fact]
        public void HireManagersOnTheManagersScreen()
        {
            TestScene.CreateMainScene();
            BusinessEmpire empire = TestScene.Empire;
            Business pot = empire.getBusiness(BusinessType.GROW_POT);
            double potCost = empire.getCost(BusinessType.GROW_POT, 1);
            UnityEngine.Object.FindObjectOfType<BusinessPanelView>().OnManagersButtonClicked();
            TestScene.Frames(1);
            ManagersScreenView screen = UnityEngine.Object.FindObjectOfType<ManagersScreenView>();
            Transform rows = screen.transform.Find("MainContent/Viewport/Content");
            Assert.Equal(16, rows.childCount);
            Assert.Equal("Gus the Grower", rows.Find("1/Title").GetComponent<Text>().text);

            // Managers 12 and 11 together spend exactly this 1.25e12, leaving 0.
            empire.Cash = 1e12 + 2.5e11;
            Hire(rows, 12); // the pot accountant
            Hire(rows, 11); // the bronze manager
            empire.Seed = 110; // 10 and 100 seeds are both above 1% of it
            foreach (int id in new[] { 14, 16 }) // the pot discounter, the upgrade manager
            {
                Hire(rows, id);
                // A seed manager is hired only after the popup's yes. The 10 and 100 seed prices
                // use up all 110 seeds.
                Assert.False(empire.HasManager(id));
                UnityEngine.Object.FindObjectOfType<SeedSpendPopupView>().OnYesPressed();
                TestScene.Frames(1);
            }
            // The 16 rows minus the four hired managers leaves 12.
            Assert.Equal(12, rows.childCount);
            // The two discounts multiply: 0.9 of the cost, then only 1 − 0.99999 of that is left.
            Assert.Equal(potCost * 0.9 * (1.0 - 0.99999), empire.getCost(BusinessType.GROW_POT, 1), 12);
            Assert.True(empire.SpecialManagers[SpecialManagerType.BRONZE_MANAGER]);
            Assert.True(empire.SpecialManagers[SpecialManagerType.AUTO_CASH_UPGRADE]);
            Assert.Equal(0, empire.Cash);
            Assert.Equal(0, empire.Seed);

            empire.Cash = 1000;
            Hire(rows, 1); // the pot manager starts a cycle at once
            // Moving the start back 1.9 s covers 1.8 s of finished cycles, so 3 cash is paid and a
            // fourth cycle is still running when isActive is checked.
            pot.LastActivated = pot.LastActivated.AddSeconds(-1.9);
            TestScene.Frames(1);
            Assert.Equal(3, empire.Cash); // three 0.6 s cycles of 1, with no tap
            Assert.True(pot.isActive());
            Assert.Equal(11, rows.childCount);

            screen.ClosePopup();
            TestScene.Frames(1);
            Assert.Null(UnityEngine.Object.FindObjectOfType<ManagersScreenView>());
            Assert.True(TestScene.BusinessView(BusinessType.GROW_POT).transform.Find("IconBorder/CircleAnimEffect").gameObject.activeSelf);
        }

        [Fact]
        public void BuyManagerRefusesHiredOrUnaffordableOnesAndAsksOnlyAboveOnePercentOfSeeds()
        {
            TestScene.CreateMainScene();
            BusinessEmpire empire = TestScene.Empire;
            empire.Cash = 999;
            Assert.False(empire.BuyManager(1, false)); // costs 1000
            Assert.False(empire.HasManager(1));
            Assert.Equal(999, empire.Cash);

            empire.Cash = 2000;
            Assert.True(empire.BuyManager(1, false));
            // A second hire of the same manager is refused and costs nothing, so cash stays at
            // 1000.
            Assert.False(empire.BuyManager(1, false));
            Assert.Equal(1000, empire.Cash);

            empire.Seed = 1000; // 10 seeds is exactly 1%: no popup
            Assert.True(empire.BuyManager(14, false));
            Assert.Null(UnityEngine.Object.FindObjectOfType<SeedSpendPopupView>());
            Assert.Equal(990, empire.Seed);

            empire.Seed = 20000;
            // 100 seeds out of 20000 is 0.5%, below the threshold, so this purchase also goes
            // through without a popup; the repeat is refused and leaves 19900.
            Assert.True(empire.BuyManager(16, false));
            Assert.False(empire.BuyManager(16, false));
            Assert.Equal(19900, empire.Seed);
        }
    }
}
