using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Advertisements;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.Tutorial;
using GalneZa.Pebble.GameServerNotifications.Messages;
using GalneZa.Pebble.Client.Data;


namespace GalneZa.Pebble.Client.Assets.Code.UI {
	class BusinessPanelView : MonoBehaviour {
		private MultiplierButtonView multiplierButton;
		private Image imgProfileAvatar;

		IList<GalneZa.Pebble.Client.UI.BusinessView> businessViews = new List<GalneZa.Pebble.Client.UI.BusinessView>();

		private Text txtAdButton;
		private Text txtAdTimeLeft1;
		private Text txtAdTimeLeft2;

		// Easy upgrade variables
		private Button btnEasyUpgarde;
		private Image imgEasyUpgradeIcon;
		private Text txtEasyUpgradeText;

		// Diamond multiplier icon variables
		private Image imgDiamondMultiplier;
		private Text txtDiamondMultiplierText;

		private BusinessEmpire empire;

		void Start() {
			// Collected once at start, so business views added later get no multiplier or effect
			// updates.
			foreach (GalneZa.Pebble.Client.UI.BusinessView view in this.GetComponentsInChildren(typeof(GalneZa.Pebble.Client.UI.BusinessView))) {
				businessViews.Add (view);
			}

			txtAdButton = this.transform.Find ("BottomPanel/AdsButton/Text").GetComponent<Text> ();
			txtAdTimeLeft1 = this.transform.Find ("BottomPanel/AdsButton/TimeLeft1").GetComponent<Text> ();
			txtAdTimeLeft2 = this.transform.Find ("BottomPanel/AdsButton/TimeLeft2").GetComponent<Text> ();

			imgProfileAvatar = this.transform.Find ("BackgroundTop/ProfileIcon").GetComponent<Image> ();
			if (GameStateUpdater.Instance.User.Gender) {
				imgProfileAvatar.sprite = Resources.Load ("Main Screen/header_portrait_iconContainer_female",
					typeof(Sprite)) as Sprite;
			} else {
				imgProfileAvatar.sprite = Resources.Load ("Main Screen/header_portrait_iconContainer_male",
					typeof(Sprite)) as Sprite;
			}


			btnEasyUpgarde = this.transform.Find ("BackgroundTop/Easy Upgrade Button").GetComponent<Button> ();
			imgEasyUpgradeIcon = this.transform.Find ("BackgroundTop/Easy Upgrade Button/Easy Upgrade Image").GetComponent<Image> ();
			txtEasyUpgradeText = this.transform.Find ("BackgroundTop/Easy Upgrade Button/Easy Upgrade Image/Easy Upgrade Bar Image/Easy Upgrade Text").GetComponent<Text> ();
			// GameObject.Find searches the whole scene by name, so these objects must be active
			// and uniquely named when Start runs.
			imgDiamondMultiplier = GameObject.Find ("Diamond Multiplier").GetComponent<Image> ();
			txtDiamondMultiplierText = GameObject.Find ("Diamond Multiplier Text").GetComponent<Text> ();

			empire = GameStateUpdater.Instance.StarterEmpire;
			// Forced, so the button state and icon are set whatever the button's initial
			// interactable flag.
			OnSetEasyUpgrade (empire.GetNextUpgrade (), true);
			UpdateDiamondMultiplier ();
		}

		bool firstUpdate = true;
		void Update() {
			if (firstUpdate) {
				// Looked up on the first frame rather than in Start, so the multiplier button's
				// own setup has run before its Multiplier value is read.
				multiplierButton = this.transform.Find ("BackgroundTop/BuyMultiplierButton").GetComponent<MultiplierButtonView> ();
				OnBuyMultiplierUpdated ();
				firstUpdate = false;
			}
			long adTimeLeft = empire.GetAdBonusTimeLeft();
			if (adTimeLeft > 0) {
				
				// Switches visibility only on the transition, so the objects are not toggled every
				// frame while the bonus runs.
				if (txtAdButton.IsActive()) {
					txtAdButton.gameObject.SetActive(false);	

					txtAdTimeLeft1.gameObject.SetActive(true);
					txtAdTimeLeft2.gameObject.SetActive(true);
				}
				// Only the first label gets the countdown; the second is just shown or hidden.
				txtAdTimeLeft1.text = Strings.FormatTimeLeft(adTimeLeft);
			} else if (!txtAdButton.IsActive()) {
				txtAdButton.gameObject.SetActive(true);
				
				txtAdTimeLeft1.gameObject.SetActive(false);
				txtAdTimeLeft2.gameObject.SetActive(false);
			}
		}

		public void OnBuyMultiplierUpdated() {
			int multiplier = multiplierButton.Multiplier;
			foreach (GalneZa.Pebble.Client.UI.BusinessView view in businessViews) {
				view.OnBuyMultiplierUpdated(multiplier);
			}
		}

		/// <summary>
		/// Updates the diamond multiplier icon.
		/// </summary>
		public void UpdateDiamondMultiplier() {
			double multiplierValue = GameStateUpdater.Instance.StarterEmpire.TotalDiamondMultiplier;
			// A multiplier of 1 or less means no bonus, so the badge is hidden.
			if (multiplierValue > 1) {
				imgDiamondMultiplier.enabled = true;
				txtDiamondMultiplierText.enabled = true;
				txtDiamondMultiplierText.text = "X" + multiplierValue.ToString ();
			} else {
			
				imgDiamondMultiplier.enabled = false;
				txtDiamondMultiplierText.enabled = false;
			}

		}

		public void OnGenderUpdated() {
			if (GameStateUpdater.Instance.User.Gender) {
				imgProfileAvatar.sprite = Resources.Load ("Main Screen/header_portrait_iconContainer_female",
					typeof(Sprite)) as Sprite;
			} else {
				imgProfileAvatar.sprite = Resources.Load ("Main Screen/header_portrait_iconContainer_male",
					typeof(Sprite)) as Sprite;
			}
		}

		public void OnUpgradesButtonClicked() {
			ScreenManager sm = GameObject.FindObjectOfType<ScreenManager>();
			GameObject upgradesScreen = sm.ShowUIPrefab(sm.upgradesScreenPrefab, true);
			GalneZa.Pebble.Client.UI.UpgradesScreenView upgradesScreenView = upgradesScreen.GetComponent<GalneZa.Pebble.Client.UI.UpgradesScreenView>();
			int tab = PreferencesManager.GetInt(PrefType.NextUpgradeTabToOpen);
			// -1 means no tab is pending; the stored key is used once and then deleted.
			if (tab != -1) {
				upgradesScreenView.SetInitialTab(tab);
				PreferencesManager.DeleteKey(PrefType.NextUpgradeTabToOpen);
			}
		}

		public void OnManagersButtonClicked() {
			ScreenManager sm = ScreenManager.Instance;
			sm.ShowUIPrefab(sm.managersScreenPrefab, true);
		}

		public void OnShopButtonClicked() {
			ScreenManager sm = GameObject.FindObjectOfType<ScreenManager>();
			GameObject upgradesScreen = sm.ShowUIPrefab(sm.upgradesScreenPrefab, true);
			GalneZa.Pebble.Client.UI.UpgradesScreenView upgradesScreenView = upgradesScreen.GetComponent<GalneZa.Pebble.Client.UI.UpgradesScreenView>();
			// The shop is the upgrades screen's diamonds tab.
			upgradesScreenView.SetInitialTab(GalneZa.Pebble.Client.UI.UpgradesScreenView.DIAMONDS_TAB);
		}

		public void OnSetAvatar(int avatar) {
			// 0 is male, 1 is female, 2 is the neutral container; other values leave the current
			// sprite.
			switch (avatar) {
			case 0:
				imgProfileAvatar.sprite = Resources.Load ("Main Screen/header_portrait_iconContainer_male",
					typeof(Sprite)) as Sprite;
				break;
			case 1:
				imgProfileAvatar.sprite = Resources.Load ("Main Screen/header_portrait_iconContainer_female",
					typeof(Sprite)) as Sprite;
				break;
			case 2:
				imgProfileAvatar.sprite = Resources.Load ("Main Screen/header_portrait_iconContainer",
					typeof(Sprite)) as Sprite;
				break;
			default:
				break;
			}
			
		}

		public void TurnEffectsOnOff(bool isOn) {
			foreach (GalneZa.Pebble.Client.UI.BusinessView view in businessViews) {
				view.TurnEffectsOnOff (isOn);
			}
		}

		public void OnSetEasyUpgrade(int nextUpgradeID, bool forceUpdate) {
			BusinessEmpire be = GameStateUpdater.Instance.StarterEmpire;
			if (be.SpecialManagers.ContainsKey(SpecialManagerType.AUTO_CASH_UPGRADE) && 
				be.SpecialManagers[SpecialManagerType.AUTO_CASH_UPGRADE]) {
				btnEasyUpgarde.gameObject.SetActive(true);
				bool canAfford = be.Cash >= CashUpgradeStats.Get.getCost(nextUpgradeID);
				// Without force, the button and its art are touched only when affordability
				// changes, so this can run often cheaply.
				if (forceUpdate) {
					btnEasyUpgarde.interactable = canAfford;
					// Suffix chooses the greyed-out sprite variant when the upgrade is
					// unaffordable.
					string desaturated = canAfford ? string.Empty : "_desaturated";
					updateEasyUpradeComponents(nextUpgradeID, desaturated);
				} else {
					if (!canAfford && btnEasyUpgarde.interactable) {
						btnEasyUpgarde.interactable = false;
						updateEasyUpradeComponents(nextUpgradeID, "_desaturated");
					} else if (canAfford && !btnEasyUpgarde.interactable) {
						btnEasyUpgarde.interactable = true;
						updateEasyUpradeComponents(nextUpgradeID, string.Empty);
					}
				}
			} else if (!be.SpecialManagers.ContainsKey(SpecialManagerType.AUTO_CASH_UPGRADE) || 
				        (!be.SpecialManagers[SpecialManagerType.AUTO_CASH_UPGRADE] &&
				        btnEasyUpgarde.gameObject.activeSelf)) {
				// Hidden when the special manager is missing, or owned but false while the button
				// is still showing.
				btnEasyUpgarde.gameObject.SetActive(false);
			}
		}

		private void updateEasyUpradeComponents(int nextUpgradeID, string desaturated) {
			// The sprite path is the upgrade type's icon path plus an optional desaturated suffix.
			imgEasyUpgradeIcon.sprite = Resources.Load<Sprite>(DisplayDataUtil.GetUpgradeIconPath(CashUpgradeStats.Get.getUpgradeType(nextUpgradeID)) + desaturated);
			txtEasyUpgradeText.text = CashUpgradeStats.Get.getValue(nextUpgradeID).ToString() + "x";
		}

		public void OnNextUpgradeBought() {
			BusinessEmpire be = GameStateUpdater.Instance.StarterEmpire;
			be.BuyCashUpgrade(be.GetNextUpgrade());
			// Reads the next upgrade again after buying, so the button moves on to the following
			// upgrade.
			OnSetEasyUpgrade(be.GetNextUpgrade(), true);
		}
	}
}
