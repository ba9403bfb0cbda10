/*
 * Tests the video ad boost popup, opened through ScreenManager.ShowVideoAdsPopup, where each press
 * of Done plays an ad and starts a boost or only closes the popup. The tests cover the limit of
 * five boosts a day, the reset on a new day, a failed ad forced by setting Advertisement.Result,
 * and the empire's Update paying double only for the boosted stretch. The popup's texts are read
 * by fixed hierarchy paths under the view.
 */
using System;
using GalneZa.Pebble.Client;
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class VideoAdTests
    {
        public VideoAdTests()
        {
            TestScene.Reset();
        }

        private static VideoAdPopupView OpenPopup(ScreenManager sm)
        {
            sm.ShowVideoAdsPopup();
            TestScene.Frames(1);
            return UnityEngine.Object.FindObjectOfType<VideoAdPopupView>();
        }

        private static string Text(VideoAdPopupView view, string path)
        {
            return view.transform.Find(path).GetComponent<Text>().text;
        }

        [Fact]
        public void VideoAdBoost()
        {
            ScreenManager sm = TestScene.CreateMainScene();
            BusinessEmpire empire = TestScene.Empire;
            VideoAdPopupView view = OpenPopup(sm);
            Assert.Equal("Take a break!", Text(view, "Title"));
            Assert.Equal("You have used 0/5 boosts today.", Text(view, "BoostStartUI/BoostsUsedText"));
            Assert.Equal("Sweet!", Text(view, "BoostStartUI/DoneButton/Text"));
            // The countdown is hidden until a boost is running.
            Assert.False(view.transform.Find("TimeLeft").gameObject.activeSelf);

            // The first press plays the ad, counts it and starts the boost.
            view.OnDoneButtonPressed();
            TestScene.Frames(1);
            Assert.Equal(1, empire.WatchedAdCount);
            Assert.Equal("Enjoy!", Text(view, "Title"));
            Assert.Equal("You have used 1/5 boosts today.", Text(view, "BoostStartUI/BoostsUsedText"));
            // The boost lasts four hours, so a second or so later the countdown shows 03:59:5x.
            Assert.StartsWith("03:59:5", Text(view, "TimeLeft"));
            Assert.False(view.transform.Find("LoadingUI").gameObject.activeSelf);
            // The time left must be within one second, in ticks, of the full boost length.
            Assert.InRange(empire.GetAdBonusTimeLeft(), BusinessEmpire.AD_REV_LENGTH - TimeSpan.TicksPerSecond, BusinessEmpire.AD_REV_LENGTH);
            // The boost doubles the grow pot's revenue of 1 to 2.
            Assert.Equal(2.0, empire.getBusiness(BusinessType.GROW_POT).GetRevenueDisplay());
            // While a boost runs, Done only closes the popup.
            view.OnDoneButtonPressed();
            TestScene.Frames(1);
            Assert.Null(UnityEngine.Object.FindObjectOfType<VideoAdPopupView>());

            // The sixth press of the day only closes the popup.
            empire.data.WatchedAdCount = 5;
            DateTime watched = empire.LastWatchedAdTime;
            view = OpenPopup(sm);
            Assert.Equal("You've already used all 5 boosts for today, try back tomorrow.", Text(view, "BoostStartUI/BoostsUsedText"));
            Assert.Equal("Okay", Text(view, "BoostStartUI/DoneButton/Text"));
            view.OnDoneButtonPressed();
            TestScene.Frames(1);
            Assert.Null(UnityEngine.Object.FindObjectOfType<VideoAdPopupView>());
            Assert.Equal(5, empire.WatchedAdCount);
            // LastWatchedAdTime is unchanged, so no new boost began.
            Assert.Equal(watched, empire.LastWatchedAdTime);

            // A new day, here the same day of the month a month later, gives five more.
            empire.data.LastAdResetTime = DateTime.Now.AddMonths(-1);
            // One frame lets the empire notice the new day and clear its count.
            TestScene.Frames(1);
            Assert.Equal(0, empire.WatchedAdCount);
        }

        [Fact]
        public void AFailedAdGoesBackToTheOfferWithoutAReward()
        {
            VideoAdPopupView view = OpenPopup(TestScene.CreateMainScene());
            // Advertisement.Result picks the outcome the next ad reports.
            Advertisement.Result = ShowResult.Failed;
            try
            {
                view.OnDoneButtonPressed();
            }
            finally
            {
                // The finally block restores Finished even if the press throws, so later tests see
                // successful ads.
                Advertisement.Result = ShowResult.Finished;
            }

            Assert.Equal(0, TestScene.Empire.WatchedAdCount);
            Assert.False(view.transform.Find("LoadingUI").gameObject.activeSelf);
            // The Done button is active again, so the offer can be retried, and the next press
            // succeeds.
            Assert.True(view.transform.Find("BoostStartUI/DoneButton").GetComponent<Button>().interactable);
            view.OnDoneButtonPressed();
            Assert.Equal(1, TestScene.Empire.WatchedAdCount);
        }

        [Fact]
        public void TheBoostDoublesOnlyTheTimeItCovers()
        {
            TestScene.CreateMainScene();
            BusinessEmpire empire = TestScene.Empire;
            DateTime start = DateTime.Now.AddHours(-5);
            empire.getBusiness(BusinessType.GROW_POT).HasManager = true;
            empire.getBusiness(BusinessType.GROW_POT).LastActivated = start;
            empire.data.LastCollectionTime = start;
            // The ad starts 30 minutes in and its four hours end 30 minutes before now. 1,800 s /
            // 0.6 s is 3,000 cycles for each plain stretch, and 14,400 s / 0.6 s is 24,000 cycles
            // inside the boost, paid double.
            empire.data.LastWatchedAdTime = start.AddMinutes(30);

            // Update collects for all the time since LastCollectionTime, split where the boost
            // starts and ends.
            empire.Update();

            // 0.6 s cycles paying 1: half an hour plain, four boosted hours, half an hour plain.
            Assert.Equal(3000 + 2 * 24000 + 3000, empire.Cash);
        }
    }
}
