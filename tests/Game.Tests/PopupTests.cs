/*
 * Drives popups and screens of the main scene through their handlers and the Escape key, then
 * checks game state, the last opened URL and which objects remain. The tests cover the debug
 * popup's cash, diamond and reset actions, the rate-app reward, the support screen's FAQ and mail
 * links, and the store's diamond count. They also cover the screen stack, which hides the business
 * screen and is unwound one screen per Back. Most actions are followed by a frame before their
 * results are checked.
 */
using GalneZa.Pebble.Client;
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PopupTests
    {
        public PopupTests()
        {
            TestScene.Reset();
        }

        [Fact]
        public void DebugPopupAddsCashAndDiamondsAndResets()
        {
            ScreenManager screenManager = TestScene.CreateMainScene();
            TestScene.Frames(1);
            // Choosing the male avatar first lets the reset be seen undoing it: the step returns
            // to CHOOSE_AVATAR, the avatar popup comes back and the profile icon shows the
            // container sprite again.
            UnityEngine.Object.FindObjectOfType<ChooseAvatarPopupView>().OnMalePressed();

            DebugPopupView popup = OpenDebugPopup(screenManager);
            // The cash field accepts exponent notation, so 2.5e3 becomes 2500.
            popup.transform.Find("CashInputField").GetComponent<InputField>().text = "2.5e3";
            popup.transform.Find("DiamondInputField").GetComponent<InputField>().text = "7";
            popup.OnYesPressed();
            Assert.Equal(2500, TestScene.Empire.Cash);
            Assert.Equal(7, TestScene.User.Diamonds);

            // A new popup confirmed without typing anything leaves the 2500 cash and 7 diamonds as
            // they were.
            OpenDebugPopup(screenManager).OnYesPressed();
            Assert.Equal(2500, TestScene.Empire.Cash);
            Assert.Equal(7, TestScene.User.Diamonds);

            // Buying a ROLL_JOINTS unit first shows the reset taking it back to level 0, while the
            // pot returns to 1.
            TestScene.Empire.Buy(BusinessType.ROLL_JOINTS, 1);
            OpenDebugPopup(screenManager).OnResetPressed();
            TestScene.Frames(1);
            Assert.Equal(1, TestScene.Empire.GetBusinessLevel(BusinessType.GROW_POT));
            Assert.Equal(0, TestScene.Empire.GetBusinessLevel(BusinessType.ROLL_JOINTS));
            Assert.Equal(0, TestScene.Empire.Cash);
            Assert.Equal(MainTutorialStep.CHOOSE_AVATAR, TestScene.User.MainTutorialStep);
            Assert.Null(UnityEngine.Object.FindObjectOfType<DebugPopupView>());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ChooseAvatarPopupView>());
            Assert.Equal("Main Screen/header_portrait_iconContainer",
                         GameObject.Find("Business Panel/BackgroundTop/ProfileIcon").GetComponent<Image>().sprite.name);
        }

        [Fact]
        public void RateAppOpensTheStorePageAndGivesAMillion()
        {
            ScreenManager screenManager = TestScene.CreateMainScene();
            screenManager.ShowRateAppPopup();
            TestScene.Frames(1);

            UnityEngine.Object.FindObjectOfType<RateAppPopupView>().OnYesPressed();
            TestScene.Frames(1);

            // Yes opens the store page for the bundle identifier, credits 1000000 cash and closes
            // the popup.
            Assert.Equal("market://details?id=" + TrackedBundleVersion.bundleIdentifier, Application.lastOpenedURL);
            Assert.Equal(1000000, TestScene.Empire.Cash);
            Assert.Null(UnityEngine.Object.FindObjectOfType<RateAppPopupView>());
        }

        [Fact]
        public void SupportScreenOpensFaqAndMailsWithTheUserId()
        {
            ScreenManager screenManager = TestScene.CreateMainScene();
            // The id 4242 must appear in both mail bodies.
            TestScene.User.Id = 4242;
            SupportView support = screenManager.ShowUIPrefab(screenManager.supportScreenPrefab, true).GetComponent<SupportView>();
            TestScene.Frames(1);

            support.OnFaqClicked();
            Assert.Equal(Constants.FAQ_ADDRESS, Application.lastOpenedURL);

            support.OnPaymentIssuesClicked();
            string mail = Application.lastOpenedURL;
            // The mail text is percent-encoded throughout: "UserID: 4242" plus a newline becomes
            // UserID%3A%204242%0A, and neither a raw space nor a plus sign may appear.
            Assert.StartsWith("mailto:" + Constants.PAYMENT_EMAIL_ADDRESS + "?subject=Pot%20Profit%20Payment%20Issue&body=%0A", mail);
            Assert.Contains("UserID%3A%204242%0A", mail);
            Assert.DoesNotContain(" ", mail);
            Assert.DoesNotContain("+", mail);

            support.OnReportBugClicked();
            Assert.StartsWith("mailto:" + Constants.BUG_EMAIL_ADDRESS + "?subject=Pot%20Profit%20Bug%20Report&body=", Application.lastOpenedURL);
            Assert.Contains("UserID%3A%204242", Application.lastOpenedURL);
        }

        [Fact]
        public void StoreScreenShowsTheDiamondCount()
        {
            ScreenManager screenManager = TestScene.CreateMainScene();
            TestScene.User.Diamonds = 1234;

            screenManager.StoreScreenStatus(true);

            Assert.NotNull(GameObject.Find("Store Screen"));
            Assert.Equal("1,234", TestScene.Text("DiamondsCountText").text);
        }

        [Fact]
        public void ScreenStackHidesTheMainScreenAndTheBackKeyClosesEachScreen()
        {
            ScreenManager screenManager = TestScene.CreateMainScene();
            GameObject businessScreen = GameObject.Find("BusinessScreen");

            // Showing a screen with true hides the smoke effect and the business screen. PopScreen
            // destroys it, so Unity's == null holds after the frame, and both come back.
            GameObject support = screenManager.ShowUIPrefab(screenManager.supportScreenPrefab, true);
            Assert.False(screenManager.smokeEffect.activeSelf);
            Assert.False(businessScreen.activeSelf);
            screenManager.PopScreen();
            TestScene.Frames(1);
            Assert.True(support == null);
            Assert.True(screenManager.smokeEffect.activeSelf);
            Assert.True(businessScreen.activeSelf);

            screenManager.ProfileScreenStatus(true);
            GameObject profile = GameObject.Find("Profile Screen");
            Assert.False(businessScreen.activeSelf);
            // Escape closes only the top screen: here the profile, and later the harvest popup
            // before the harvest screen.
            Back();
            Assert.False(profile.activeSelf);
            Assert.True(businessScreen.activeSelf);

            screenManager.PrestigeSeedScreenState(true);
            GameObject harvest = GameObject.Find("Prestige Seed Screen");
            screenManager.PrestigeSeedPopUpState(true);
            GameObject harvestPopup = GameObject.Find("Prestige Seed Screen PopUp");
            Back();
            Assert.False(harvestPopup.activeSelf);
            Assert.True(harvest.activeSelf);
            Back();
            Assert.False(harvest.activeSelf);

            // With no screen left, the first Back opens no quit popup and leaves no avatar popup;
            // only the second Back shows the quit popup.
            Back();
            Assert.Null(UnityEngine.Object.FindObjectOfType<ChooseAvatarPopupView>());
            Assert.Null(GameObject.Find("Quit Popup"));
            Back();
            Assert.NotNull(GameObject.Find("Quit Popup"));
        }

        private static DebugPopupView OpenDebugPopup(ScreenManager screenManager)
        {
            screenManager.ShowDebugPopup();
            TestScene.Frames(1);
            return UnityEngine.Object.FindObjectOfType<DebugPopupView>();
        }

        private static void Back()
        {
            // A frame follows the key press so the handlers see it before the caller checks the
            // result.
            Input.PressKey(KeyCode.Escape);
            TestScene.Frames(1);
        }
    }
}
