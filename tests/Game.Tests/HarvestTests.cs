/*
 * Exercises seed harvesting from a main scene whose empire has 4e15 cash, which is worth 300
 * seeds. A cash harvest adds the seeds and resets cash, businesses, managers and upgrades, while a
 * diamond harvest costs 30 diamonds and leaves the empire as it was. Other tests load a trimmed
 * save through ClientNetworkStateConverter, and check that the available count is reduced by seeds
 * already collected, both before and after a harvest. Each test first resets the shared TestScene.
 */
using GalneZa.Pebble.Client;
using GalneZa.Pebble.Client.Assets.Code.Data;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class HarvestTests
    {
        public HarvestTests()
        {
            TestScene.Reset();
        }

        /// <summary>A scene whose empire has earned 4E15 (300 seeds to harvest) and owns a manager and an upgrade.</summary>
        private static ScreenManager CreateRichScene()
        {
            ScreenManager sm = TestScene.CreateMainScene();
            BusinessEmpire empire = TestScene.Empire;
            empire.Cash = 4e15;
            // With 4e15 on hand, manager 1 and cash upgrade 1 are bought, which gives the harvest
            // something to clear; the diamond test confirms that both were owned.
            empire.BuyManager(1, false);
            empire.BuyCashUpgrade(1);
            empire.getBusiness(BusinessType.ROLL_JOINTS).BoughtCount = 10;
            empire.SpecialManagers[SpecialManagerType.BRONZE_MANAGER] = true;
            return sm;
        }

        [Fact]
        public void HarvestSeeds()
        {
            ScreenManager sm = CreateRichScene();
            BusinessEmpire empire = TestScene.Empire;

            sm.PrestigeSeedScreenState(true);
            Assert.NotNull(GameObject.Find("Prestige Seed Screen"));
            Assert.Equal("300", TestScene.Text("Harvestable Text").text);
            Assert.True(GameObject.Find("Harvest Seeds Button").GetComponent<Button>().interactable);
            sm.PrestigeSeedPopUpState(true);
            Assert.StartsWith("You can collect 300 Seeds", TestScene.Text("PrestigePopUpSeedsDescription").text);

            // Passing false selects the cash harvest. The diamond harvest is CollectSeeds(true),
            // used in the next test.
            sm.CollectSeeds(false);

            Assert.Equal(300, empire.Seed);
            Assert.Equal(0, empire.Cash);
            Assert.Equal(1, empire.PrestigeCount);
            Assert.Equal(1, empire.GetBusinessLevel(BusinessType.GROW_POT));
            Assert.Equal(0, empire.GetBusinessLevel(BusinessType.ROLL_JOINTS));
            Assert.False(empire.getBusiness(BusinessType.GROW_POT).HasManager);
            Assert.Empty(empire.CashUpgrades);
            Assert.Empty(empire.SpecialManagers);
            // One pot, 300 seeds at 2% each.
            Assert.Equal(7.0, empire.getBusiness(BusinessType.GROW_POT).GetRevenueDisplay(), 9);
            Assert.Null(GameObject.Find("Prestige Seed Screen"));
            Assert.Null(GameObject.Find("Prestige Seed Screen PopUp"));
        }

        [Fact]
        public void HarvestWithDiamondsCosts30AndKeepsTheEmpire()
        {
            ScreenManager sm = CreateRichScene();
            BusinessEmpire empire = TestScene.Empire;
            double cash = empire.Cash;
            // 29 is one short of the 30-diamond price, so this attempt must change nothing and
            // must open the Not Enough Diamonds popup.
            TestScene.User.Diamonds = 29;

            sm.CollectSeeds(true);
            Assert.Equal(29, TestScene.User.Diamonds);
            Assert.Equal(0, empire.Seed);
            Assert.NotNull(GameObject.Find("Not Enough Diamonds Popup"));

            TestScene.User.Diamonds = 30;
            sm.CollectSeeds(true);
            // Exactly 30 diamonds are spent down to 0 and the 300 seeds are added. The prestige
            // count stays 0, and cash, levels, the manager and the upgrade all survive.
            Assert.Equal(0, TestScene.User.Diamonds);
            Assert.Equal(300, empire.Seed);
            Assert.Equal(cash, empire.Cash);
            Assert.Equal(0, empire.PrestigeCount);
            Assert.Equal(10, empire.GetBusinessLevel(BusinessType.ROLL_JOINTS));
            Assert.True(empire.getBusiness(BusinessType.GROW_POT).HasManager);
            Assert.True(empire.HasCashUpgrade(1));
        }

        [Fact]
        public void ASaveWithOnlyCashRefusesSeedManagersAndHarvests()
        {
            TestScene.CreateSystem();
            SaveData save = ClientNetworkStateConverter.getSaveData(GameStateUpdater.Instance);
            // Clearing every resource and then putting back only CASH leaves the save with no seed
            // entry at all.
            save.BusinessEmpires.Starter.BasicData.Resources.Clear();
            save.BusinessEmpires.Starter.BasicData.Resources[BusinessResourceType.CASH] = 4e15;
            GameState loaded = new GameState();
            ClientNetworkStateConverter.loadSaveState(loaded, save);
            BusinessEmpire empire = loaded.StarterEmpire;

            // Manager 14 is paid in seeds (10 of them, per the manager tests), so with no seeds
            // loaded it is refused. The harvest still yields 300.
            Assert.False(empire.HasResourcesForManager(14));
            Assert.False(empire.BuyManager(14, false));
            Assert.Equal(300, empire.Prestige(false));
            Assert.Equal(300, empire.Seed);
        }

        [Fact]
        public void SeedsToHarvestFollowLifetimeCashLessCollectedSeeds()
        {
            // The overload takes a cash total and the seeds already collected: 4e15 is worth 300,
            // so 100 collected leaves 200.
            Assert.Equal(200, PrestigeStats.CalculateAvailableSeeds(4e15, 100));

            ScreenManager sm = TestScene.CreateMainScene();
            BusinessEmpire empire = TestScene.Empire;
            // The repeated Cash and Seed assignments, together with PrestigedCash, are expected to
            // give the same 200 as the direct call above.
            empire.Cash = 3e15;
            empire.Cash = 1e15;
            empire.PrestigedCash = 1e15;
            empire.Seed = 100;
            empire.Seed = 50;
            Assert.Equal(200, PrestigeStats.CalculateAvailableSeeds(empire));

            // A harvest keeps its cash in the lifetime total, so the same seeds cannot be harvested twice.
            sm.CollectSeeds(false);
            // 250 is the 50 seeds held plus the 200 harvested. After that nothing is left to
            // harvest, so the harvest button is disabled.
            Assert.Equal(250, empire.Seed);
            Assert.Equal(0, PrestigeStats.CalculateAvailableSeeds(empire));
            sm.PrestigeSeedScreenState(true);
            Assert.False(GameObject.Find("Harvest Seeds Button").GetComponent<Button>().interactable);
        }
    }
}
