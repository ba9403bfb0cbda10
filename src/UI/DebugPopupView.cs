/*
 * Debug popup that adds typed cash and diamond amounts to the live game state, or resets the
 * empire and tutorial to a fresh start. Start caches the two input fields that OnYesPressed reads,
 * and every button handler closes the popup through ScreenManager. OnResetPressed prestiges once,
 * then zeroes the remaining progress fields, rewinds the tutorial to the avatar choice, refreshes
 * the business panel and reopens the avatar popup.
 */
using UnityEngine;
using System;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.Assets.Code.UI;
using System.Globalization;
using UnityEngine.UI;
using GalneZa.Pebble.Client.Messages;
using GalneZa.Pebble.GameServerNotifications.Messages;

namespace GalneZa.Pebble.Client.UI {
	public class DebugPopupView : MonoBehaviour {
	
		private InputField cashInputField;
		private InputField diamondInputField;

		public DebugPopupView()
		{
		}

		// Use this for initialization
		private void Start()
		{
			cashInputField = transform.Find("CashInputField").GetComponent<InputField>();
			diamondInputField = transform.Find ("DiamondInputField").GetComponent<InputField>();
		}

		public void OnYesPressed()
		{
			string cashAmtStr = cashInputField.text;
			string diamondAmtStr = diamondInputField.text;
			// Diamond text that is not an integer throws here, before cash is added.
			int diamondAmt = string.IsNullOrEmpty (diamondAmtStr) ? 0 : Convert.ToInt32(diamondAmtStr);
			if(!string.IsNullOrEmpty(cashAmtStr))
			{
				// Parsed with the invariant culture, so "1.5e12" or "-200" are accepted but
				// thousands separators are not; the value is added to current cash, not assigned.
				GameStateUpdater.Instance.StarterEmpire.Cash += double.Parse(cashAmtStr, NumberStyles.AllowExponent | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
			}

			if (!string.IsNullOrEmpty (diamondAmtStr)) 
			{
				GameStateUpdater.Instance.User.Diamonds += diamondAmt;
			}
			ScreenManager.Instance.PopScreen();
		}
		
		public void OnNoPressed()
		{
			ScreenManager.Instance.PopScreen();
		}
	
		public void OnResetPressed()
		{
			BusinessEmpire empire = GameStateUpdater.Instance.StarterEmpire;
			//Prestige our empire one time so all the business coounts go back to 0
			empire.Prestige(false);

			// The fields below are reset by hand after the prestige: seeds, profit and speed
			// multipliers and bought diamond upgrades go back to their starting values.
			empire.PrestigedCash = 0;
			empire.Seed = 0;
			empire.SpentSeed = 0;
			empire.AllProfitMultiplier = 1;
			empire.AllSpeedMultiplier = 1;
			empire.data.DiamondUpgradesBought.Clear();
			empire.TotalDiamondMultiplier = 1;

			User user = GameStateUpdater.Instance.User;
			user.MainTutorialStep = MainTutorialStep.CHOOSE_AVATAR;
			user.ClearTutorialSteps ();


			ScreenManager screenManager = ScreenManager.Instance;
			// The tutorial is rewound to CHOOSE_AVATAR before this popup is popped.
			screenManager.showTutorialStep (MainTutorialStep.CHOOSE_AVATAR);
			screenManager.PopScreen();

			BusinessPanelView businessPanelView = FindObjectOfType<BusinessPanelView>();
			if(businessPanelView)
			{
				// Refreshes the panel's easy-upgrade offer, its diamond multiplier display and its
				// avatar from the freshly reset empire.
				businessPanelView.OnSetEasyUpgrade(empire.GetNextUpgrade(), true);
				businessPanelView.UpdateDiamondMultiplier();
				// Index 2 differs from the 0 and 1 the avatar popup sets for its two choices.
				businessPanelView.OnSetAvatar(2);

			}

			// Reopens the avatar choice so the rewound tutorial starts over from its first step.
			screenManager.ShowChooseAvatarPopup ();
		}
	}

}
