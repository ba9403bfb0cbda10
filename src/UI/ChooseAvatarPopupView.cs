/*
 * Handles the avatar choice popup: each button records the chosen gender on the user, completes
 * the CHOOSE_AVATAR tutorial step, updates the business panel's avatar if one exists, sends a
 * gender stat and closes the popup. Start must run first, because both handlers use the
 * TutorialHelper it caches.
 */
using UnityEngine;
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.Client.Messages;
using GalneZa.Pebble.Client.Tutorial;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.GameServerNotifications.Messages;
using GalneZa.Pebble.Client.Util;

namespace GalneZa.Pebble.Client.UI {
	public class ChooseAvatarPopupView : MonoBehaviour {

		private TutorialHelper tutorialHelper;

		// Use this for initialization
		void Start () 
		{
			tutorialHelper = GameObject.Find ("System").GetComponent<TutorialHelper> ();
		}


		// Guy button was pressed
		public void OnMalePressed()
		{
			
			User user = GameStateUpdater.Instance.User;
			// false is the male choice here and true the female one; the stat below reports this
			// value as IsFemale.
			user.Gender = false;

			tutorialHelper.CompleteStep (user, MainTutorialStep.CHOOSE_AVATAR);

			BusinessPanelView businessPanelView = FindObjectOfType<BusinessPanelView>();
			if(businessPanelView)
			{
				// Avatar index 0 goes with the male choice and 1 with the female choice.
				businessPanelView.OnSetAvatar(0);
			}

			// Runs after the gender is set, because the stat reads it back from the user.
			SendGenderSelectionStat ();

			// Close the popup 
			ScreenManager.Instance.PopScreen ();
		}
		
		// Girl button was pressed
		public void OnFemalePressed()
		{
			User user = GameStateUpdater.Instance.User;
			user.Gender = true;

			tutorialHelper.CompleteStep (user, MainTutorialStep.CHOOSE_AVATAR);

			BusinessPanelView businessPanelView = FindObjectOfType<BusinessPanelView>();
			if(businessPanelView)
			{
				businessPanelView.OnSetAvatar(1);
			}

			SendGenderSelectionStat ();

			// Close the popup
			ScreenManager.Instance.PopScreen ();
		}

		private void SendGenderSelectionStat()
		{
			// The stat is stamped with the current time in milliseconds and marked as a first
			// choice, not a change.
			NetworkConnection.SendStat (new GenderChoice()
			{
				Time = TimeUtil.GetMsTime(),
				IsFemale = GameStateUpdater.Instance.User.Gender,
				IsSexChange = false
			});
		}
	}
}
