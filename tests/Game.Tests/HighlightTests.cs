/*
 * Checks which of the manager, upgrade and harvest buttons show the orange sprite and a matching
 * leaf marker as cash, lifetime cash and seeds change. It also checks that opening the related
 * screen, or harvesting, switches the highlight off or brings it back. The constructor resets
 * TestScene and keeps the main scene's ScreenManager, which supplies both sprites. Time moves by
 * PlayerLoop.Frame, 1.1 seconds on each test's first frame and 0.5 after that.
 */
using GalneZa.Pebble.Client;
using GalneZa.Pebble.Client.Assets.Code.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class HighlightTests
    {
        private readonly ScreenManager screenManager;

        public HighlightTests()
        {
            TestScene.Reset();
            screenManager = TestScene.CreateMainScene();
        }

        [Fact]
        public void ButtonsHighlightNewManagersUpgradesAndASuggestedHarvest()
        {
            // 1000 is the price of manager 1 in the manager tests, so only the manager button
            // lights up.
            TestScene.Empire.Cash = 1000;
            PlayerLoop.Frame(1.1f);
            AssertHighlighted("ManagerButton", 0, true);
            AssertHighlighted("UpgradeButton", 1, false);

            OpenManagersScreen();
            PlayerLoop.Frame(0.5f);
            AssertHighlighted("ManagerButton", 0, false);

            // At 250000 cash upgrade 1 becomes affordable (it is bought below), but lifetime cash
            // is still too low to suggest a harvest.
            TestScene.Empire.Cash = 250000;
            PlayerLoop.Frame(0.5f);
            AssertHighlighted("UpgradeButton", 1, true);
            AssertHighlighted("HarvestButton", 2, false);

            TestScene.Empire.PrestigedCash = 1.111e15;
            PlayerLoop.Frame(0.5f);
            AssertHighlighted("HarvestButton", 2, true);

            screenManager.PrestigeSeedScreenState(true);
            PlayerLoop.Frame(0.5f);
            AssertHighlighted("HarvestButton", 2, false);

            // An affordable new seed upgrade, whatever cash upgrades are owned.
            Assert.True(TestScene.Empire.BuyCashUpgrade(1));
            PlayerLoop.Frame(0.5f);
            AssertHighlighted("UpgradeButton", 1, false);
            TestScene.Empire.Seed = 10;
            PlayerLoop.Frame(0.5f);
            AssertHighlighted("UpgradeButton", 1, true);
        }

        [Fact]
        public void HarvestClearsTheViewedFlagsSoHighlightsReturn()
        {
            TestScene.Empire.Cash = 1000;
            OpenManagersScreen();
            TestScene.Empire.PrestigedCash = 1.111e15;
            screenManager.PrestigeSeedScreenState(true);

            // The harvest clears the prestige-viewed preference and the managers-viewed state, so
            // 1000 cash lights the manager button again.
            screenManager.CollectSeeds(false);
            TestScene.Empire.Cash = 1000;
            PlayerLoop.Frame(1.1f);

            AssertHighlighted("ManagerButton", 0, true);
            Assert.False(PreferencesManager.GetBool(PrefType.ViewedPrestigeFlag));
        }

        private void OpenManagersScreen()
        {
            UnityEngine.Object.FindObjectOfType<BusinessPanelView>().OnManagersButtonClicked();
            TestScene.Frames(1);
        }

        /// <summary>
        /// The button found by tag must carry the orange sprite when highlighted and the green one
        /// otherwise, and the object named Leaf plus the index must exist only when highlighted.
        /// Leaves 0, 1 and 2 go with the manager, upgrade and harvest buttons.
        /// </summary>
        private void AssertHighlighted(string buttonTag, int leaf, bool highlighted)
        {
            Sprite sprite = GameObject.FindGameObjectWithTag(buttonTag).GetComponent<Image>().sprite;
            Assert.Same(highlighted ? screenManager.highLightedSpriteOrange : screenManager.nonHighlightedSpriteGreen, sprite);
            Assert.Equal(highlighted, GameObject.Find("Leaf " + leaf) != null);
        }
    }
}
