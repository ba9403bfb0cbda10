/*
 * Checks how the game starts: a new game, a saved game restored after the app is paused and
 * rebuilt, and pay for time spent away. Each test builds objects through TestScene and advances
 * them with PlayerLoop.Frame, then reads the state back through TestScene.Empire and
 * TestScene.User. A restart always tears the scene down with PlayerLoop.Reset but keeps the data
 * folder, so the rebuilt GameStateUpdater loads what the earlier run wrote. The order matters: the
 * setup, then the save (Quit or Pause), then the Reset, then the rebuild with a frame, and only
 * then the checks.
 */
using System;
using GalneZa.Pebble.Client;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.Client.Util;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        /// <summary>
        /// xUnit builds a new StartTests for each test, so every test begins from TestScene.Reset
        /// with a fresh engine, empty preferences and its own data folder.
        /// </summary>
        public StartTests()
        {
            TestScene.Reset();
        }

        /// <summary>
        /// Quits, which saves, and starts again in the same data folder, as a second run of the
        /// Player does.
        /// </summary>
        private static void Restart()
        {
            PlayerLoop.Quit();
            // Unlike TestScene.Reset, this leaves the preferences and
            // Application.persistentDataPath unchanged, so the scene rebuilt next reads what Quit
            // wrote in the same folder.
            PlayerLoop.Reset();
            TestScene.CreateMainScene();
        }

        [Fact]
        public void NewGameSetsUpTheEmpireAndAsksForAnAvatar()
        {
            TestScene.CreateMainScene();

            Assert.Equal(10, TestScene.Empire.Businesses.Count);
            Assert.Equal(1, TestScene.Empire.GetBusinessLevel(BusinessType.GROW_POT));
            Assert.Equal(6, TestScene.Empire.Resources.Count);
            Assert.Equal(MainTutorialStep.CHOOSE_AVATAR, TestScene.User.MainTutorialStep);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ChooseAvatarPopupView>());
        }

        [Fact]
        public void SavedGameComesBackAfterARestart()
        {
            // Only System is built, with no screen manager or business panel, and the frame runs
            // its Start.
            TestScene.CreateSystem();
            PlayerLoop.Frame();
            BusinessEmpire empire = TestScene.Empire;
            empire.Cash = 400000;
            empire.Seed = 200;
            Assert.True(empire.BuyCashUpgrade(1));
            Assert.True(empire.BuySeedsUpgrade(2, true));
            Assert.True(empire.BuyManager(3, true));
            Assert.True(empire.BuyManager(16, true));
            // The pots start at level 1 in a new game, so buying 24 more gives 25, the level
            // checked after the restart.
            empire.Buy(BusinessType.GROW_POT, 24);
            empire.Buy(BusinessType.ROLL_JOINTS, 10);
            empire.GiveAdReward();
            empire.Activate(BusinessType.ROLL_JOINTS); // a manual 3 s cycle runs at the save
            TestScene.User.Diamonds = 12;
            TestScene.User.Gender = true;
            TestScene.User.MainTutorialStep = MainTutorialStep.Rock;
            // Cash is read after every purchase and the activation, so the final check sees only
            // the payout of the joint cycle.
            double savedCash = empire.Cash;

            // A phone saves when the game goes to the background, and may end it there.
            PlayerLoop.Pause(true);
            // There is no Quit here, so the next System can only read back what the pause wrote.
            PlayerLoop.Reset();
            TestScene.CreateSystem();
            PlayerLoop.Frame();

            // TestScene.Empire reads through GameStateUpdater.Instance, so it has to be fetched
            // again to get the empire the new System loaded.
            empire = TestScene.Empire;
            Assert.Equal(12, TestScene.User.Diamonds);
            Assert.True(TestScene.User.Gender);
            Assert.Equal(MainTutorialStep.Rock, TestScene.User.MainTutorialStep);
            Assert.Equal(25, empire.GetBusinessLevel(BusinessType.GROW_POT));
            Assert.True(empire.HasCashUpgrade(1));
            Assert.True(empire.HasSeedUpgrade(2));
            Assert.True(empire.Businesses[BusinessType.BAKERY].HasManager);
            Assert.True(empire.HasManager(16));
            Assert.Equal(1, empire.WatchedAdCount);
            // Upgrade 1 triples the pots; their first unlock at 25 doubles their speed.
            Assert.Equal(3, empire.Businesses[BusinessType.GROW_POT].ProfitMultiplier);
            Assert.Equal(2, empire.Businesses[BusinessType.GROW_POT].SpeedMultiplier);

            Business joints = empire.getBusiness(BusinessType.ROLL_JOINTS);
            // LastActivated is restored from the save, and adding getInterval() to its Ticks gives
            // the end of the cycle in the same tick units.
            long cycleEnd = joints.LastActivated.Ticks + joints.getInterval();
            joints.Update(cycleEnd + 1, 1); // an update just after the cycle ends
            // Ten joints at 60, tripled by seed upgrade 2 and doubled by the ad.
            Assert.Equal(savedCash + 3600, empire.Cash);
        }

        [Fact]
        public void TimeAwayPaysTheManagedBusinessesAndWelcomesThePlayerBack()
        {
            TestScene.CreateSystem();
            PlayerLoop.Frame();
            TestScene.Empire.Cash = 1000;
            Assert.True(TestScene.Empire.BuyManager(1, false));
            // Backdating both the pot's last activation and the last collection time makes the
            // restart see an hour away.
            DateTime hourAgo = DateTime.Now.AddHours(-1);
            TestScene.Empire.getBusiness(BusinessType.GROW_POT).LastActivated = hourAgo;
            TestScene.Empire.data.LastCollectionTime = hourAgo;

            Restart();
            // This is measured after Restart returns, so it counts the hour plus the restart's own
            // time and sets the upper bound of the pay.
            double secondsAway = (DateTime.Now - hourAgo).TotalSeconds;

            // An hour, and the restart's own time, of 0.6 second cycles at 1 each.
            double cash = TestScene.Empire.Cash;
            // 3600 s / 0.6 s = 6000 cycles is the least an hour can pay, and secondsAway / 0.6 is
            // the most the measured time allows.
            Assert.InRange(cash, 6000, secondsAway / 0.6);
            string unit;
            // The popup's CashText holds a dollar sign and the formatted amount, and the unit
            // returned through `out` is not part of that text.
            Assert.Equal("$" + LargeNumberHelper.toString(cash, out unit), TestScene.Text("CashText").text);
            Assert.Contains("01h", TestScene.Text("TimeAway").text);
            Assert.Equal("-Gus the Grower", TestScene.Text("Signature").text);
            Assert.Equal("Your pots never looked greener.", TestScene.Text("FlavorText").text);
        }
    }
}
