using UnityEngine;
using UnityEngine.UI;
using GalneZa.Pebble.Client;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.Client.Util;
using GalneZa.Pebble.GameServerNotifications.Messages;

namespace GalneZa.Pebble.Client.Tutorial {
	public class TutorialHelper : MonoBehaviour {

		public void CompleteStep(User user, MainTutorialStep step) {
			// Ignores completions of steps other than the current one, so repeated or stale events
			// cannot skip the tutorial ahead.
			if (user.MainTutorialStep == step) {
				AdvanceMainTutorial(user, step);
			}
		}

		/// <summary>
		/// Advances the main tutorial.
		/// </summary>
		/// <param name="user">User.</param>
		/// <param name="step">Step.</param>
		private void AdvanceMainTutorial(User user, MainTutorialStep step) {
			
			// Send telemetry event
			NetworkConnection.SendStat(new TutorialStepFinish() {
				Time = TimeUtil.GetMsTime(),
				TutorialStepName = user.MainTutorialStep.ToString(),
				TutorialStepNum = (int) user.MainTutorialStep,
				TutorialType = TutorialType.MAIN
			});

			// The finish stat above reads the step before it is overwritten; moving this
			// assignment earlier would report the next step as finished.
			MainTutorialStep nextStep = NextTutorialStep(step);
			user.MainTutorialStep = nextStep;
			// Sends the start stats for the new step before the screen for it is shown.
			StartTutorialStep(nextStep);
			ScreenManager.Instance.showTutorialStep (nextStep);
		}

		private void StartTutorialStep(MainTutorialStep nextStep) {
			switch (nextStep) {
				// Reaching Done also sends a tutorial-finish stat and a tracking event; the
				// step-start stat below is still sent for Done.
				case MainTutorialStep.Done:
					NetworkConnection.SendStat(new TutorialFinish() {
						Time = TimeUtil.GetMsTime(),
						TutorialType = TutorialType.MAIN
					});
					MobileAppTracker.TrackEvent("TutorialFinished");
					break;
			}
			NetworkConnection.SendStat(new TutorialStepStart() {
				Time = TimeUtil.GetMsTime(),
				TutorialStepName = nextStep.ToString(),
				TutorialStepNum = (int) nextStep,
				TutorialType = TutorialType.MAIN
			});
		}

		public static MainTutorialStep NextTutorialStep(MainTutorialStep step) {

			switch (step) {

				case MainTutorialStep.EnterName:
					return MainTutorialStep.ExplainWater;
				case MainTutorialStep.ExplainWater:
					return MainTutorialStep.Mine;
				case MainTutorialStep.Mine:
					return MainTutorialStep.Rock;
				case MainTutorialStep.Rock:
					return MainTutorialStep.Sweatshop;
				case MainTutorialStep.Sweatshop:
					return MainTutorialStep.CollectCashExplanation;
				case MainTutorialStep.CollectCashExplanation:
					// Players who already hired a sweatshop manager skip the manager explanation
					// and finish straight away.
					if (GameStateUpdater.Instance.StarterEmpire.Businesses[BusinessType.SWEATSHOP].HasManager) {
						return MainTutorialStep.Done;
					}
					return MainTutorialStep.ManagerExplanation;
				case MainTutorialStep.ManagerExplanation:
					return MainTutorialStep.Done;
			}
			// Done and any unlisted step map to Done, so advancing past the end stays at Done.
			return MainTutorialStep.Done;
		}

		/// <summary>
		/// Position in the step sequence; both Done and unknown steps give 7, one past
		/// ManagerExplanation.
		/// </summary>
		public static int GetTutorialStepIndex(MainTutorialStep step) {
			switch (step) {
			case MainTutorialStep.EnterName:
				return 0;
			case MainTutorialStep.ExplainWater:
				return 1;
			case MainTutorialStep.Mine:
				return 2;
			case MainTutorialStep.Rock:
				return 3;
			case MainTutorialStep.Sweatshop:
				return 4;
			case MainTutorialStep.CollectCashExplanation:
				return 5;
			case MainTutorialStep.ManagerExplanation:
				return 6;
			}
			// Keep these indices in step with the order of NextTutorialStep.
			return 7;
		}

		/// <summary>
		/// Returns the correct <see cref="UserFlag"/> for the specified <see cref="AuxillaryTutorialStep"/>.
		/// </summary>
		/// <returns>The user flag.</returns>
		/// <param name="step">Step.</param>
		public static UserFlag getUserFlag(AuxillaryTutorialStep step) {
			switch(step) {
			case AuxillaryTutorialStep.OPEN_UNLOCKS:
				return UserFlag.HAS_OPENED_UNLOCKS_OLD;
			case AuxillaryTutorialStep.OPEN_MANAGERS:
				return UserFlag.HAS_OPENED_MANAGERS_OLD;
			case AuxillaryTutorialStep.OPEN_UPGRADES:
				return UserFlag.HAS_OPENED_UPGRADES_OLD;
			case AuxillaryTutorialStep.OPEN_SEEDS_1:
				return UserFlag.HAS_OPENED_SEEDS_1;
			case AuxillaryTutorialStep.FIRST_MANAGER:
				return UserFlag.HAS_HIRED_FIRST_MANAGER_OLD;
			case AuxillaryTutorialStep.FIRST_UPGRADE:
				return UserFlag.HAS_BOUGHT_FIRST_UPGRADE_OLD;
			case AuxillaryTutorialStep.FIRST_PRESTIGE:
				return UserFlag.HAS_FIRST_PRESTIGED_OLD;
			case AuxillaryTutorialStep.OPEN_SEEDS_2:
				return UserFlag.HAS_OPENED_SEEDS_2;
			case AuxillaryTutorialStep.OPEN_SEEDS_3:
				return UserFlag.HAS_OPENED_SEEDS_3;
			default:
				return UserFlag.NONE;
			}
		}



	}
}
