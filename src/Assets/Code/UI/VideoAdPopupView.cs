/*
 * Runs a popup that offers a rewarded video ad. Start caches the child UI elements and the starter
 * empire, then SetState moves between an info view, a loading view while the ad plays, and a
 * reward view. The done button's handler reads the current state and either closes the popup or
 * starts the ad. The ad service's result callback grants the reward for finished or skipped views,
 * goes back to the info view on failure, and reports every result as a stat. While the reward view
 * is showing, Update refreshes the remaining bonus time each frame.
 */
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.Client.UI.MonoBehaviourLib;
using GalneZa.Pebble.Client.Util;
using GalneZa.Pebble.GameServerNotifications.Messages;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

namespace GalneZa.Pebble.Client.Assets.Code.UI
{
    public class VideoAdPopupView : MonoBehaviour
    {
        /// <summary>
        /// These are the views the popup moves between. SetState applies each view's visibility and
        /// texts, and OnDoneButtonPressed branches on the stored value.
        /// </summary>
        public enum ViewState
        {
            INFO,
            LOADING,
            REWARD_INFO  /// What we show once we've rewarded the user.
        };

        /// <summary>
        /// Starter empire cached in Start. Its WatchedAdCount decides the info texts and whether
        /// another ad may start, and it supplies the bonus time read in Update.
        /// </summary>
        private BusinessEmpire empire;

        /// <summary>
        /// Written as the last step of SetState, so it names the view currently laid out.
        /// OnDoneButtonPressed has no LOADING branch because the button sits inside the hidden
        /// BoostStartUI and is disabled then.
        /// </summary>
        private ViewState state;

        private Text txtTitle;

        private Text txtFlavor;
        /// Time text stays the same whether we're in Loading... or Reward_info.
        /// State change mostly affects the buttons that are able to be pressed,
        /// and what info is available.
        private Text txtBoostsUsed;

        private Text txtBoosts;

        private GameObject boostStartUI;

        private Text txtTimeLeft;

        private Text txtDoneButton;

        private Button btnDone;

        private GameObject loadingUI;

        /// <summary>
        /// Every lookup must run before SetState, because SetState writes to all of these elements.
        /// Each path must exist under this object.
        /// </summary>
        public void Start()
        {
            empire = GameStateUpdater.Instance.StarterEmpire;
            txtTitle = transform.Find("Title").GetComponent<Text>();
            txtFlavor = transform.Find("FlavorText").GetComponent<Text>();
            txtBoostsUsed = transform.Find("BoostStartUI/BoostsUsedText").GetComponent<Text>();
            txtBoosts = transform.Find("BoostStartUI/BoostText").GetComponent<Text>();
            boostStartUI = transform.Find("BoostStartUI").gameObject;
            txtTimeLeft = transform.Find("TimeLeft").GetComponent<Text>();
            txtDoneButton = transform.Find("BoostStartUI/DoneButton/Text").GetComponent<Text>();
            btnDone = transform.Find("BoostStartUI/DoneButton").GetComponent<Button>();
            loadingUI = transform.Find("LoadingUI").gameObject;

            SetState(ViewState.INFO);
        }

        /// <summary>
        /// The parameter shadows the field, and the field is assigned only after the switch.
        /// LOADING swaps just the two panels and leaves the texts, the time text and the button's
        /// interactable flag as they were.
        /// </summary>
        private void SetState(ViewState state)
        {
            switch (state)
            {
                case ViewState.INFO:
                    btnDone.interactable = true;
                    boostStartUI.SetActive(true);
                    txtTimeLeft.gameObject.SetActive(false);
                    loadingUI.SetActive(false);
                    txtBoosts.gameObject.SetActive(true);

                    txtTitle.text = Strings.Get("AD_INFO_TITLE");
                    txtFlavor.text = Strings.Get("AD_INFO_TEXT");
                    // Once the cap is reached, the button reads okay and pressing it closes the
                    // popup instead of starting an ad. Below the cap, the used-boosts text is
                    // formatted with the watched count and the cap.
                    if (empire.WatchedAdCount >= BusinessEmpire.MAX_AD_COUNT)
                    {
                        txtDoneButton.text = Strings.Get("CONFIRMATION_OKAY");
                        txtBoostsUsed.text = Strings.Get("WATCHED_MAX_ADS", BusinessEmpire.MAX_AD_COUNT);
                    }
                    else
                    {
                        txtDoneButton.text = Strings.Get("CONFIRMATION_SWEET");
                        txtBoostsUsed.text = Strings.Get("WATCHED_AD",
                            empire.WatchedAdCount, BusinessEmpire.MAX_AD_COUNT);
                    }
                    break;
                case ViewState.LOADING:
                    boostStartUI.SetActive(false);
                    loadingUI.SetActive(true);
                    break;

                case ViewState.REWARD_INFO:
                    btnDone.interactable = true;
                    boostStartUI.SetActive(true);
                    loadingUI.SetActive(false);
                    txtBoosts.gameObject.SetActive(false);
                    txtTimeLeft.gameObject.SetActive(true);
                    txtTitle.text = Strings.Get("AD_REWARD_TITLE");
                    txtFlavor.text = Strings.Get("AD_REWARD_TEXT");
                    txtDoneButton.text = Strings.Get("CONFIRMATION_OKAY");
                    txtBoostsUsed.text = Strings.Get("WATCHED_AD",
                        empire.WatchedAdCount, BusinessEmpire.MAX_AD_COUNT);
                    break;
            }
            this.state = state;
        }

        /// <summary>
        /// The time text is active only in REWARD_INFO, because INFO hides it and LOADING is
        /// reached only from INFO. So the bonus time is read and formatted once per frame only
        /// while the reward view shows.
        /// </summary>
        public void Update()
        {
            if (txtTimeLeft.IsActive())
            {
                long timeLeft = empire.GetAdBonusTimeLeft();
                txtTimeLeft.text = Strings.FormatTimeLeft(timeLeft);
            }
        }

        public void OnDoneButtonPressed()
        {
            switch (state)
            {
                case ViewState.INFO:
                    /// Triggered when pressing the Yes button on the beginning popup
                    if (empire.WatchedAdCount >= BusinessEmpire.MAX_AD_COUNT)
                    {
                        ClosePopup();
                        return;
                    }
                    // The same placement id is checked and then shown. If it isn't ready, the
                    // state stays INFO and only a log line is written, so the player can press
                    // again.
                    if (Advertisement.IsReady("rewardedVideo"))
                    {
                        SetState(ViewState.LOADING);
                        // LOADING doesn't change the button, so it is disabled here. Both INFO and
                        // REWARD_INFO re-enable it when HandleShowResult switches state.
                        btnDone.interactable = false;
                        ShowOptions options = new ShowOptions
                        {
                            resultCallback = HandleShowResult
                        };
                        // The user's numeric Id is converted to text and passed with the show
                        // request, which ties this ad view to the player.
                        options.gamerSid = Convert.ToString(GameStateUpdater.Instance.User.Id);
                        Advertisement.Show("rewardedVideo", options);
                    }
                    else
                    {
                        Debug.Log("Advertisements aren't ready, not sure what to do now...");
                    }
                    break;

                case ViewState.REWARD_INFO: /// Confirmation window that accepts our reward
                    ClosePopup();
                    break;
            }
        }
        /// <summary>
        /// The ad service calls this when playback ends. Finished and Skipped take the same path:
        /// they grant the reward and then show REWARD_INFO.
        /// </summary>
        private void HandleShowResult(ShowResult result)
        {
            // Reads the starter empire from GameStateUpdater again here instead of using the
            // cached field.
            BusinessEmpire empire = GameStateUpdater.Instance.StarterEmpire;
            switch (result)
            {
                case ShowResult.Finished:
                    Debug.Log("The ad was successfully shown, giving reward.");
                    empire.GiveAdReward();
                    SetState(ViewState.REWARD_INFO);
                    break;
                case ShowResult.Skipped:
                    Debug.Log("The ad was skipped before reaching the end... we're still giving a reward.");
                    empire.GiveAdReward();
                    SetState(ViewState.REWARD_INFO);
                    break;
                // Failed goes back to INFO, so the player can try again or close.
                case ShowResult.Failed:
                    Debug.LogError("The ad failed to be shown.");
                    SetState(ViewState.INFO);
                    break;
            }

            // This stat is sent after the switch, so every result is reported, Failed included.
            // For rewarded results, WatchedAdCount is read after GiveAdReward has run.
            NetworkConnection.SendStat(new AdView
            {
                Time = TimeUtil.GetMsTime(),
                EmpireType = empire.Type,
                AdCountThisDay = empire.WatchedAdCount,
                AdCountAllTime = -1,
                ViewResult = result.ToString()
            });
        }

        /// <summary>
        /// Looks up the ScreenManager in the scene on each call and pops the current screen. It is
        /// reached from the capped INFO state and from REWARD_INFO.
        /// </summary>
        public void ClosePopup()
        {
            ScreenManager screenManager = GameObject.FindObjectOfType<ScreenManager>();
            screenManager.PopScreen();
        }
    }
}
