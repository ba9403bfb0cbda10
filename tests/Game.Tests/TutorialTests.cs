/*
 * Drives the game's tutorials through the objects that TestScene builds, by pressing buttons and
 * setting cash and steps directly. After each action it checks the user's tutorial step, the hint
 * text and which arrow is enabled. Log swaps Console.Out for the length of an action, so the tests
 * can count the analytics events that are logged as "not sent". Other tests call
 * TutorialHelper.CompleteStep and ClientNetworkStateConverter.checkTutorialState directly to check
 * how steps advance or are skipped.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using GalneZa.Pebble.Client;
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.Tutorial;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts from a clean engine,
        /// preferences and data folder.
        /// </summary>
        public TutorialTests()
        {
            TestScene.Reset();
        }

        [Fact]
        public void MainTutorialRunsFromAvatarToDoneWithItsStats()
        {
            TestScene.CreateMainScene();
            TestScene.Frames(1);
            BusinessView pot = TestScene.BusinessView(BusinessType.GROW_POT);
            BusinessView joints = TestScene.BusinessView(BusinessType.ROLL_JOINTS);

            string log = Log(() =>
            {
                UnityEngine.Object.FindObjectOfType<ChooseAvatarPopupView>().OnMalePressed();
                AssertStep(MainTutorialStep.LAUNCH_BUSSINESS_1, "\"Your CannaBusiness License", "Start");
                pot.Activate();
                AssertStep(MainTutorialStep.MANUAL_TAP_COMPLETE, "\"Keep tapping!", "Start");
                // Setting cash by hand and running one frame is enough to move the step on without
                // waiting for the pot's cycle to pay.
                TestScene.Empire.Cash = 5;
                TestScene.Frames(1);
                AssertStep(MainTutorialStep.OPEN_BUSSINESS_1, "\"You've made enough Cash", "Business");
                // The pots start at level 1 in a new game, so this one Buy leaves them at level 2,
                // as checked below.
                pot.Buy();
                AssertStep(MainTutorialStep.UPGRADE_BUSSINESS_2, "\"Nice!", "Start");
                TestScene.Empire.Cash = 70;
                TestScene.Frames(1);
                AssertStep(MainTutorialStep.OPEN_JOINT_BUSSINESS_3, "\"Show off your skills", "Joint Rolling");
                joints.Buy();
                AssertStep(MainTutorialStep.MANAGER_4, "\"Keep bringing in the green", "Joint Business");
                joints.Activate();
            });

            Assert.Equal(MainTutorialStep.Done, TestScene.User.MainTutorialStep);
            Assert.Equal(2, TestScene.Empire.GetBusinessLevel(BusinessType.GROW_POT));
            Assert.Equal(1, TestScene.Empire.GetBusinessLevel(BusinessType.ROLL_JOINTS));
            Assert.False(TestScene.Text("Tutorial Text").enabled);
            // There are seven step changes, from CHOOSE_AVATAR through LAUNCH, MANUAL_TAP, OPEN_1,
            // UPGRADE_2, OPEN_JOINT_3 and MANAGER_4 to Done. Each change logs one finish and one
            // start.
            Assert.Equal(7, Regex.Matches(log, "TutorialStepFinish not sent").Count);
            Assert.Equal(7, Regex.Matches(log, "TutorialStepStart not sent").Count);
            // Assert.Single needs exactly one logged TutorialFinish for the whole run.
            Assert.Single(Regex.Matches(log, " TutorialFinish not sent"));
        }

        [Fact]
        public void SeedAndUpgradesScreenTutorialsShowTheirHints()
        {
            ScreenManager screenManager = TestScene.CreateMainScene();
            Text seedText = TestScene.Text("Seed Tutorial Text");

            screenManager.PrestigeSeedScreenState(true);
            Assert.StartsWith("\"Seeds are super important!", seedText.text);
            // Each click moves the seed hint on by one text. The second click also marks
            // OPEN_SEEDS_3 as done, and the third hides the text.
            screenManager.OnSeedTutorialClicked();
            Assert.StartsWith("\"But! You'll have to harvest", seedText.text);
            screenManager.OnSeedTutorialClicked();
            Assert.StartsWith("\"Don't worry, though!", seedText.text);
            Assert.True(TestScene.User.HasCompletedTutorialStep(AuxillaryTutorialStep.OPEN_SEEDS_3));
            screenManager.OnSeedTutorialClicked();
            Assert.False(seedText.enabled);
            screenManager.PrestigeSeedScreenState(false);

            // The first opening shows the text with no arrow and marks OPEN_UPGRADES as done.
            UpgradesScreenView upgrades = OpenUpgrades();
            Assert.True(UpgradeTutorial<Text>(upgrades, "Text Bubble/Upgrade Tutorial Text").enabled);
            Assert.False(UpgradeTutorial<Image>(upgrades, "Arrow/tutorial_arrow").enabled);
            Assert.True(TestScene.User.HasCompletedTutorialStep(AuxillaryTutorialStep.OPEN_UPGRADES));
            upgrades.ClosePopup();

            // With 250000 cash and OPEN_UPGRADES done, opening the screen again shows the Bigger
            // Pots hint with its arrow.
            TestScene.Empire.Cash = 250000;
            upgrades = OpenUpgrades();
            Text hint = UpgradeTutorial<Text>(upgrades, "Text Bubble/Upgrade Tutorial Text");
            Assert.StartsWith("\"Buy some Bigger Pots", hint.text);
            Assert.True(UpgradeTutorial<Image>(upgrades, "Arrow/tutorial_arrow").enabled);

            // The row named "1" under the cash content belongs to cash upgrade 1, and pressing its
            // BuyButton both buys it and hides the hint and arrow.
            upgrades.transform.Find("MainContent/CashRowContent/Viewport/Content/1/BuyButton").GetComponent<Button>().onClick.Invoke();
            Assert.True(TestScene.Empire.HasCashUpgrade(1));
            Assert.False(hint.enabled);
            Assert.False(UpgradeTutorial<Image>(upgrades, "Arrow/tutorial_arrow").enabled);
        }

        [Fact]
        public void ChooseAvatarSetsGenderProfileIconAndTutorialStep()
        {
            TestScene.CreateMainScene();
            TestScene.Frames(1);

            string log = Log(() => UnityEngine.Object.FindObjectOfType<ChooseAvatarPopupView>().OnFemalePressed());
            // The extra frame lets the popup be removed, since Unity's Destroy takes effect at the
            // end of the frame, before the null check below.
            TestScene.Frames(1);

            Assert.True(TestScene.User.Gender);
            Assert.Equal(MainTutorialStep.LAUNCH_BUSSINESS_1, TestScene.User.MainTutorialStep);
            Assert.Equal("Main Screen/header_portrait_iconContainer_female",
                         GameObject.Find("Business Panel/BackgroundTop/ProfileIcon").GetComponent<Image>().sprite.name);
            Assert.Null(UnityEngine.Object.FindObjectOfType<ChooseAvatarPopupView>());
            Assert.Contains("GenderChoice not sent", log);
        }

        [Fact]
        public void CompleteStepAdvancesOnlyTheCurrentStepAndSkipsTheManagerStepWhenJointsHaveAManager()
        {
            TestScene.CreateMainScene();
            TutorialHelper helper = GameObject.Find("System").GetComponent<TutorialHelper>();
            User user = TestScene.User;

            // The step passed in is not the current one, so nothing changes.
            helper.CompleteStep(user, MainTutorialStep.MANUAL_TAP_COMPLETE);
            Assert.Equal(MainTutorialStep.CHOOSE_AVATAR, user.MainTutorialStep);

            user.MainTutorialStep = MainTutorialStep.OPEN_JOINT_BUSSINESS_3;
            // With a manager on the joints, completing OPEN_JOINT_3 jumps straight to Done and
            // skips MANAGER_4.
            TestScene.Empire.getBusiness(BusinessType.ROLL_JOINTS).HasManager = true;
            helper.CompleteStep(user, MainTutorialStep.OPEN_JOINT_BUSSINESS_3);
            Assert.Equal(MainTutorialStep.Done, user.MainTutorialStep);
        }

        [Fact]
        public void CheckTutorialStateMovesPlayersWithBakeryOrHeadShopManagersToDone()
        {
            TestScene.CreateSystem();
            // No frame has run, so checkTutorialState works on the state as CreateSystem left it.
            GameState state = GameStateUpdater.Instance;
            BusinessEmpire empire = state.StarterEmpire;

            empire.getBusiness(BusinessType.BAKERY).HasManager = true;
            ClientNetworkStateConverter.checkTutorialState(state);
            Assert.Equal(MainTutorialStep.Done, state.User.MainTutorialStep);

            empire.getBusiness(BusinessType.BAKERY).HasManager = false;
            empire.getBusiness(BusinessType.HEAD_SHOP).HasManager = true;
            state.User.MainTutorialStep = MainTutorialStep.CHOOSE_AVATAR;
            ClientNetworkStateConverter.checkTutorialState(state);
            Assert.Equal(MainTutorialStep.Done, state.User.MainTutorialStep);

            empire.getBusiness(BusinessType.HEAD_SHOP).HasManager = false;
            // With neither manager set, an unfinished step such as OPEN_BUSSINESS_1 is kept.
            state.User.MainTutorialStep = MainTutorialStep.OPEN_BUSSINESS_1;
            ClientNetworkStateConverter.checkTutorialState(state);
            Assert.Equal(MainTutorialStep.OPEN_BUSSINESS_1, state.User.MainTutorialStep);
        }

        private static void AssertStep(MainTutorialStep step, string text, string arrow)
        {
            Assert.Equal(step, TestScene.User.MainTutorialStep);
            Assert.StartsWith(text, TestScene.Text("Tutorial Text").text);
            Assert.True(TestScene.Text("Tutorial Text").enabled);
            // The arrow name picks one of the four "Tutorial Arrow <name>/tutorial_arrow" images
            // that CreateScreenManager builds, for example "Start" or "Joint Business".
            Assert.True(GameObject.Find("Tutorial Arrow " + arrow + "/tutorial_arrow").GetComponent<Image>().enabled);
        }

        private static UpgradesScreenView OpenUpgrades()
        {
            UnityEngine.Object.FindObjectOfType<BusinessPanelView>().OnUpgradesButtonClicked();
            // One frame runs between the click and the lookup of the opened screen.
            TestScene.Frames(1);
            return UnityEngine.Object.FindObjectOfType<UpgradesScreenView>();
        }

        private static T UpgradeTutorial<T>(UpgradesScreenView view, string path) where T : Component
        {
            // The path goes after "Upgrade Tutorial ", so "Arrow/tutorial_arrow" becomes "Upgrade
            // Tutorial Button/Upgrade Tutorial Arrow/tutorial_arrow".
            return view.transform.Find("Upgrade Tutorial Button/Upgrade Tutorial " + path).GetComponent<T>();
        }

        /// <summary>
        /// What the code logs meanwhile: unsent stats are logged by name.
        /// </summary>
        private static string Log(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            // The finally block puts the console back even when an assertion inside the action
            // throws. In that case the exception propagates and no log is returned.
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }
    }
}
