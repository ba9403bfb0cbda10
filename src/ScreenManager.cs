/*
 * Manages the game's UI screens, popups, button highlights and tutorial overlays from one scene
 * object that other code reaches through the static instance. Popups are built from prefabs under
 * uiPanels and appended to a list that starts with the tagged screens found at startup; PopScreen
 * treats the list as a stack and removes the last entry. The profile, store, growth-unlock and
 * harvest screens live in the scene and are switched on and off, with currentScreen recording
 * which one Escape should close. A repeating timer re-checks every half second whether a manager,
 * upgrade or harvest has become affordable and swaps button sprites to match. Start must run Init
 * before the scene screens are deactivated, because GameObject.Find only finds active objects.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.GameServerNotifications.Messages;

namespace GalneZa.Pebble.Client
{
	/// <summary>
	/// Scene-wide screen controller; most public methods are meant to be wired to UI buttons or
	/// called through Instance, and all of them rely on the references resolved in Init.
	/// </summary>
	public class ScreenManager : MonoBehaviour {
		/// <summary>
		/// Assigned in Awake, so a second ScreenManager in the scene would replace the first as the
		/// shared instance.
		/// </summary>
		public static ScreenManager instance;
		/// <summary>
		/// Cached from GameStateUpdater in Init; the affordability checks read StarterEmpire again
		/// instead of using this field.
		/// </summary>
		private BusinessEmpire empire;
		/// <summary>
		/// Tells the Escape handler in Update which scene screen to close; each Status/State method
		/// updates it when it opens or closes its screen.
		/// </summary>
		private ScreenEnum currentScreen;


		/// <summary>
		/// Popup prefabs; each is cloned by instantiatePopup, parented under uiPanels and added to
		/// screens so it can be popped later.
		/// </summary>
		public GameObject quitPopupPrefab;
		public GameObject notEnoughDiamondsPrefab;
		public GameObject debugPopupPrefab;
		public GameObject videoAdsPopupPrefab;
		public GameObject welcomeBackPopupPrefab;
		public GameObject managerBoughtPopup;
		public GameObject chooseAvatarPopupPrefab;
		public GameObject buyDiamondUpgradePopupPrefab;
		public GameObject rateAppPopupPrefab;
		public GameObject seedSpendPrefab;
		public GameObject facebookPrefab;
		public GameObject supportScreenPrefab;
		public GameObject upgradesScreenPrefab;
		public GameObject managersScreenPrefab;


		/// <summary>
		/// Hidden whenever a screen or popup sits over the main view, and shown again when only the
		/// base screen remains.
		/// </summary>
		private GameObject businessScreen;
		/// <summary>
		/// Ordered stack of open screens: tagged screens found in Start come first, and popups are
		/// appended on top. A count of one means only the base screen is open.
		/// </summary>
		private List<GameObject> screens = new List<GameObject> ();
		/// <summary>
		/// Parent for every instantiated popup.
		/// </summary>
		public GameObject uiPanels;
		/// <summary>
		/// Toggled together with businessScreen whenever the stack or a scene screen changes.
		/// </summary>
		public GameObject smokeEffect;

		/// <summary>
		/// The three menu buttons are found by tag in Init, and their Image sprites are swapped
		/// between the two sprites below by HighlightButtons.
		/// </summary>
		private GameObject managerButton;
		private GameObject upgradeButton;
		private GameObject harvestButton;
		public Sprite highLightedSpriteOrange;
		public Sprite nonHighlightedSpriteGreen;

		public static ScreenManager Instance
		{
			get { return instance; }
		}

		
		public AudioSource businessActivateClick;
		public AudioSource buttonClick;
		public AudioSource closeClick;

		//growth unlocks screen
		private GameObject growthUnlockPopUp;
		private GameObject growthUnlocksScreen;
		/// <summary>
		/// Indexed by the integer value of BusinessType, so the array order must follow the enum
		/// order.
		/// </summary>
		public Text[] growthNextUnlocksTexts;
		/// <summary>
		/// Indexed the same way as growthNextUnlocksTexts, by BusinessType.
		/// </summary>
		public Text[] nextMultiplierTexts;
		private Text unlockItemHeader;
		private Text unlockItemDescription;
		private Image unlockItemImage;
		/// <summary>
		/// Index 0 belongs to the manager button, 1 to the upgrade button and 2 to the harvest
		/// button, as used by HighlightButtons.
		/// </summary>
		public GameObject[] greenLeafButtonsHighlight;
		/// <summary>
		/// Taken from the unlock popup's children; its "Play" bool drives the popup's show and hide
		/// animation.
		/// </summary>
		private Animator popAnimatorGrowth;
		private AudioSource unlockSound;

		//harvest screen
		private GameObject harvestScreen;
		private GameObject harvestSeedsPopUp;
		private Button harvestSeedsButton;
		private Text harvestSeedsButtonText;
		private Text harvestBonusText;
		private Text harvestTotalSeedsText;
		private Text harvestTotalSeedsDenomination;
		private Text harvestHarvestSeedsText;
		private Text harvestHarvestSeedsDenomination;
		private Text harvestPopUpDescription;

		//Profile Screen
		private GameObject profileScreen;

		//store screen
		private GameObject storeScreen;
		private Text diamondsCountText;

		/// <summary>
		/// Main tutorial overlay parts, which showTutorialStep enables or disables one by one for
		/// each step.
		/// </summary>
		private Image imgTutorialCharacter;
		private Image imgTutorialBubble;
		private Text txtTutorialText;
		private Image imgTutorialArrowStart;
		private Image imgTutorialArrowBusiness;
		private Image imgTutorialArrowJointRolling;
		private Image imgTutorialArrowJointBusiness;
		/// <summary>
		/// These three arrows are whole GameObjects switched with SetActive, unlike the Image
		/// arrows above, which are toggled through enabled.
		/// </summary>
		private GameObject imgTutorialArrowManager;
		private GameObject imgTutorialArrowUpgrade;
		private GameObject imgTutorialArrowSeed;

		/// <summary>
		/// Parts of the seed (harvest) screen tutorial, driven by setSeedTutorialContent.
		/// </summary>
		private Button btnSeedTutorialButton;
		private Image imgSeedTutorialButton;
		private Image imgSeedTutorialCharacter;
		private Image imgSeedTutorialBubble;
		private Text txtSeedTutorialText;
		private Image imgSeedTutorialArrow;

		/// <summary>
		/// Runs before any Start, so other objects can use Instance from their own Start methods.
		/// </summary>
		private void Awake ()
		{ 
			instance = this;
		}

		
		void Start () 
		{
			// Locks the app to portrait, allowing upside-down portrait but neither landscape side.
			Screen.autorotateToPortrait = true;
			Screen.autorotateToPortraitUpsideDown = true;
			Screen.autorotateToLandscapeLeft = false;
			Screen.autorotateToLandscapeRight = false;
			Screen.orientation = ScreenOrientation.Portrait;
			
			// Only active objects carrying the screen tag are returned, and they form the bottom
			// of the stack before any popup is added.
			foreach (GameObject screen in GameObject.FindGameObjectsWithTag(Constants.TAG_SCREEN)) {
				screens.Add (screen);
			}
			
			// Init has to run while the scene screens are still active; once the calls below
			// deactivate them, GameObject.Find could no longer locate them.
			Init ();
			
			SetStateOfObject (growthUnlockPopUp, false);
			SetStateOfObject (growthUnlocksScreen, false);
			SetStateOfObject (harvestSeedsPopUp, false);
			SetStateOfObject (harvestScreen, false);
			SetStateOfObject (storeScreen, false);
			SetStateOfObject (profileScreen, false);
			// Every scene screen now starts closed, so Escape begins from the main screen.
			currentScreen = ScreenEnum.MAIN_SCREEN;

			SetStateOfObject(imgTutorialArrowManager, false);
			SetStateOfObject(imgTutorialArrowUpgrade, false);
			SetStateOfObject(imgTutorialArrowSeed, false);

			// HighlightButtons is called by name, first after one second and then every half
			// second for as long as this component is enabled.
			InvokeRepeating ("HighlightButtons", 1, 0.5f);

			// Shows the overlay for whatever main tutorial step the saved user state has reached.
			showTutorialStep(GameStateUpdater.Instance.User.MainTutorialStep);
		}
		/// <summary>
		/// Resolves every scene reference by exact name or by slash path. A name that does not
		/// match an active object makes the following GetComponent call throw, so renaming objects
		/// in the scene breaks startup.
		/// </summary>
		private void Init () 
		{ 
			empire = GameStateUpdater.Instance.StarterEmpire;
			businessScreen = GameObject.Find ("BusinessScreen");
			managerButton = GameObject.FindGameObjectWithTag ("ManagerButton");
			upgradeButton = GameObject.FindGameObjectWithTag ("UpgradeButton");
			harvestButton = GameObject.FindGameObjectWithTag ("HarvestButton");
			growthUnlocksScreen = GameObject.Find ("Growth Unlocks Screen");
			growthUnlockPopUp = GameObject.Find ("PopUp Growth Unlocked");
			unlockItemHeader = GameObject.Find ("Purchased PopUp Header").GetComponent<Text> ();
			unlockItemDescription = GameObject.Find ("Purchased PopUp Item Description").GetComponent<Text> ();
			unlockItemImage = GameObject.Find ("Purchased PopUp Item Image").GetComponent<Image> ();
			// The animator is looked up on the popup or its children and is kept for
			// RotateGrowthUnlockPopUp.
			popAnimatorGrowth = growthUnlockPopUp.GetComponentInChildren<Animator>();
			unlockSound = GameObject.Find("PopUp Growth Sound").GetComponent<AudioSource>();
			
			harvestScreen = GameObject.Find ("Prestige Seed Screen");
			harvestSeedsPopUp = GameObject.Find ("Prestige Seed Screen PopUp");
			harvestSeedsButton = GameObject.Find ("Harvest Seeds Button").GetComponent<Button> ();
			harvestSeedsButtonText = GameObject.Find ("Harvest Seeds Text").GetComponent<Text> ();
			harvestBonusText = GameObject.Find ("Bonus Seeds Text").GetComponent<Text> ();
			harvestTotalSeedsText = GameObject.Find ("Total Seeds Text").GetComponent<Text> ();
			harvestTotalSeedsDenomination = GameObject.Find ("Total Seeds Denomination").GetComponent<Text> ();
			harvestHarvestSeedsText = GameObject.Find ("Harvestable Text").GetComponent<Text> ();
			harvestHarvestSeedsDenomination = GameObject.Find ("Harvestable Denomination").GetComponent<Text> ();
			harvestPopUpDescription = GameObject.Find ("PrestigePopUpSeedsDescription").GetComponent<Text> ();
			
			profileScreen = GameObject.Find ("Profile Screen");
			
			storeScreen = GameObject.Find ("Store Screen");
			diamondsCountText = GameObject.Find("DiamondsCountText").GetComponent<Text>();

			imgTutorialCharacter = GameObject.Find ("Tutorial Character").GetComponent<Image> ();
			imgTutorialBubble = GameObject.Find ("Tutorial Text Bubble").GetComponent<Image> ();
			txtTutorialText = GameObject.Find ("Tutorial Text").GetComponent<Text> ();
			imgTutorialArrowStart = GameObject.Find ("Tutorial Arrow Start/tutorial_arrow").GetComponent<Image> ();
			imgTutorialArrowBusiness = GameObject.Find ("Tutorial Arrow Business/tutorial_arrow").GetComponent<Image> ();
			imgTutorialArrowJointRolling = GameObject.Find ("Tutorial Arrow Joint Rolling/tutorial_arrow").GetComponent<Image> ();
			imgTutorialArrowJointBusiness = GameObject.Find ("Tutorial Arrow Joint Business/tutorial_arrow").GetComponent<Image> ();
			imgTutorialArrowManager = GameObject.Find ("Tutorial Arrow Manager");
			imgTutorialArrowUpgrade = GameObject.Find ("Tutorial Arrow Upgrade");
			imgTutorialArrowSeed = GameObject.Find ("Tutorial Arrow Seed");

			btnSeedTutorialButton = GameObject.Find ("Seed Tutorial Button").GetComponent<Button> ();
			imgSeedTutorialButton = GameObject.Find ("Seed Tutorial Button").GetComponent<Image> ();
			imgSeedTutorialCharacter = GameObject.Find ("Seed Tutorial Button/Seed Tutorial Character").GetComponent<Image> ();
			imgSeedTutorialBubble = GameObject.Find ("Seed Tutorial Button/Seed Tutorial Text Bubble").GetComponent<Image> ();
			txtSeedTutorialText = GameObject.Find ("Seed Tutorial Button/Seed Tutorial Text Bubble/Seed Tutorial Text").GetComponent<Text> ();
			imgSeedTutorialArrow = GameObject.Find ("Seed Tutorial Button/Seed Tutorial Arrow/tutorial_arrow").GetComponent<Image> ();
		}
		/// <summary>
		/// Thin wrapper over SetActive; a null reference here throws NullReferenceException.
		/// </summary>
		private void SetStateOfObject (GameObject selectedGameobject , bool state) {
			selectedGameobject.SetActive (state);
		}

		
		void Update () {
			// Pressing Delete wipes every PlayerPrefs key and logs it at error level.
			if (Input.GetKeyDown (KeyCode.Delete)) {
				PlayerPrefs.DeleteAll ();
				Debug.LogError ("PlayerPrefs.DeleteAll");
			}

			// Escape closes the screen named by currentScreen. On the main screen it goes to
			// PopScreen, which destroys the top popup or, when none is open, opens the quit popup.
			if (Input.GetKeyDown (KeyCode.Escape)) {
				switch (currentScreen) {
				case ScreenEnum.MAIN_SCREEN:
					PopScreen();
					break;
				case ScreenEnum.GROWTHUNLOCKSCREEN:
					GrowthUnlocksScreenStatus(false);
					break;
				case ScreenEnum.HARVESTPOPUPSCREEN:
					PrestigeSeedPopUpState(false);
					break;
				case ScreenEnum.HARVESTSCREEN:
					PrestigeSeedScreenState(false);
					break;
				case ScreenEnum.STORESCREEN:
					StoreScreenStatus(false);
					break;
				case ScreenEnum.PROFILESCREEN:
					ProfileScreenStatus(false);
					break;
				}
			}
		}

		/// <summary>
		/// Each call runs three independent checks, for managers, upgrades and harvesting. Each
		/// check sets a button sprite, its leaf highlight and a tutorial arrow.
		/// </summary>
		private void HighlightButtons () {
			if (IsNewManagerBuyable()) {
				managerButton.GetComponent<Image>().sprite = highLightedSpriteOrange;
				greenLeafButtonsHighlight[0].SetActive(true);
				User user = GameStateUpdater.Instance.User;
				// The manager arrow appears only while the FIRST_MANAGER tutorial step is still
				// incomplete.
				SetStateOfObject(imgTutorialArrowManager, !user.HasCompletedTutorialStep(Tutorial.AuxillaryTutorialStep.FIRST_MANAGER));
			} else {
				managerButton.GetComponent<Image>().sprite = nonHighlightedSpriteGreen;
				greenLeafButtonsHighlight[0].SetActive(false);
				SetStateOfObject(imgTutorialArrowManager, false);
			}
			
			// Cash upgrades take priority over seed upgrades. The stored NextUpgradeTabToOpen
			// value is 0 when a cash upgrade triggered the highlight and 1 when a seed upgrade
			// did.
			if(IsNewCashUpgradeBuyable())
			{
				upgradeButton.GetComponent<Image>().sprite = highLightedSpriteOrange;
				greenLeafButtonsHighlight[1].SetActive(true);
				PreferencesManager.SetInt(PrefType.NextUpgradeTabToOpen, 0);
				User user = GameStateUpdater.Instance.User;
				SetStateOfObject(imgTutorialArrowUpgrade, !user.HasCompletedTutorialStep(Tutorial.AuxillaryTutorialStep.FIRST_UPGRADE));
				
				// FindObjectOfType is called on every tick and the panel may be absent, so the
				// call is skipped when it returns nothing.
				BusinessPanelView businessPanelView = FindObjectOfType<BusinessPanelView>();
				if (businessPanelView) {
					businessPanelView.OnSetEasyUpgrade(empire.GetNextUpgrade(), false);
				}
			} else if(IsNewSeedUpgradeBuyable()){
				upgradeButton.GetComponent<Image>().sprite = highLightedSpriteOrange;
				greenLeafButtonsHighlight[1].SetActive(true);
				PreferencesManager.SetInt(PrefType.NextUpgradeTabToOpen, 1);
				// No tutorial arrow is shown for seed upgrades, only for cash upgrades.
				SetStateOfObject(imgTutorialArrowUpgrade, false);
			} else {
				upgradeButton.GetComponent<Image>().sprite = nonHighlightedSpriteGreen;
				greenLeafButtonsHighlight[1].SetActive(false);
				BusinessPanelView businessPanelView = FindObjectOfType<BusinessPanelView>();
				if (businessPanelView) {
					businessPanelView.OnSetEasyUpgrade(empire.GetNextUpgrade(), false);
				}
				SetStateOfObject(imgTutorialArrowUpgrade, false);
			}
			
			// Harvest stays highlighted only until ViewedPrestigeFlag is set, which
			// PrestigeSeedScreenState does when the harvest screen opens while a prestige is
			// suggested.
			if (IsPrestigeSuggested() && !PreferencesManager.GetBool(PrefType.ViewedPrestigeFlag)) {
				harvestButton.GetComponent<Image>().sprite = highLightedSpriteOrange;
				greenLeafButtonsHighlight[2].SetActive(true);
				User user = GameStateUpdater.Instance.User;
				SetStateOfObject(imgTutorialArrowSeed, !user.HasCompletedTutorialStep(Tutorial.AuxillaryTutorialStep.FIRST_PRESTIGE));
			} else {
				harvestButton.GetComponent<Image>().sprite = nonHighlightedSpriteGreen;
				greenLeafButtonsHighlight[2].SetActive(false);
				SetStateOfObject(imgTutorialArrowSeed, false);
			}			
		}
		/// <summary>
		/// Walks every manager id in the order ManagerStats returns them, ignoring managers not
		/// paid in cash, and keeps the last affordable id. Example: ids 1 to 5 with 1, 2 and 3
		/// affordable give 3; if LastCashManagerViewed is 2 the result is true. With nothing
		/// affordable the value stays 0.
		/// </summary>
		private bool IsNewManagerBuyable () {
			BusinessEmpire empire = GameStateUpdater.Instance.StarterEmpire;
			int mostExpensiveManagerAvailableToHire = 0;
			foreach (int managerID in ManagerStats.GetIDs ()) {
				if (ManagerStats.getCostType(managerID) != BusinessResourceType.CASH)
					continue;
				if (empire.HasResourcesForManager (managerID))
					mostExpensiveManagerAvailableToHire = managerID;
			}
			return mostExpensiveManagerAvailableToHire > PreferencesManager.GetInt (PrefType.LastCashManagerViewed);
		}
		/// <summary>
		/// Scans cash upgrades above the highest one owned and stops at the first one that cannot
		/// be paid for. The scan therefore assumes costs rise along the list; an affordable upgrade
		/// placed after a dearer one is never reached.
		/// </summary>
		private bool IsNewCashUpgradeBuyable () {
			BusinessEmpire empire = GameStateUpdater.Instance.StarterEmpire;
			int mostExpensiveUpgradeAvailableToPurchase = 0;
			BaseUpgradeStats stats = CashUpgradeStats.Get;
			// The search starts one past the position of the highest cash upgrade already owned;
			// with none owned that is id 0, the NONE row at position 0, so the scan starts at the
			// first real upgrade. Example: owned ID sits at position 4, so the scan starts at
			// position 5.
			int index = Math.Max (0, stats.GetIDs ().IndexOf (empire.GetMaxCashUpgradeID ())) + 1;
			for (int i = index; i < stats.GetIDs ().Count; i++) {
				int upgradeID = stats.GetIDs () [i];
				// The comparison uses <=, so cash exactly equal to the cost counts as affordable.
				// Example: costs 100, 500, 2000 with cash 600 leave the result at the second id.
				if (CashUpgradeStats.Get.getCost (upgradeID) <= empire.Cash)
					mostExpensiveUpgradeAvailableToPurchase = upgradeID;
				else
					break;
			}
			return mostExpensiveUpgradeAvailableToPurchase > PreferencesManager.GetInt (PrefType.LastCashUpgradeViewed);
		}
		/// <summary>
		/// Same scan as IsNewCashUpgradeBuyable, but over seed upgrade ids, priced against
		/// empire.Seed and compared with LastSeedUpgradeViewed.
		/// </summary>
		private bool IsNewSeedUpgradeBuyable () {
			BusinessEmpire empire = GameStateUpdater.Instance.StarterEmpire;
			int mostExpensiveUpgradeAvailableToPurchase = 0;
			BaseUpgradeStats stats = AngelUpgradeStats.Get;
			// The scan starts one past the highest seed upgrade already owned; with none owned that
			// is the NONE row at index 0, so the scan begins at index 1.
			int index = Math.Max (0, stats.GetIDs ().IndexOf (empire.GetMaxSeedUpgradeID ())) + 1;
			for (int i = index; i < stats.GetIDs ().Count; i++) {
				int upgradeID = stats.GetIDs () [i];
				if (AngelUpgradeStats.Get.getCost (upgradeID) <= empire.Seed)
					mostExpensiveUpgradeAvailableToPurchase = upgradeID;
				else
					break;
			}
			return mostExpensiveUpgradeAvailableToPurchase > PreferencesManager.GetInt (PrefType.LastSeedUpgradeViewed);
		}
		/// <summary>
		/// With no seeds held, a prestige is suggested once lifetime cash reaches 1.111 times
		/// QUADRILLION. After that, it is suggested when the seeds available to harvest are at
		/// least the seeds already held.
		/// </summary>
		private bool IsPrestigeSuggested () {
			BusinessEmpire empire = GameStateUpdater.Instance.StarterEmpire;
			if (empire.Seed == 0) {
				double minimumCostToSuggestPrestige = 1.111 * Util.LargeNumberHelper.QUADRILLION;
				return empire.LifetimeCash >= minimumCostToSuggestPrestige;
			} else {
				double seedsAvailable = Assets.Code.Data.PrestigeStats.CalculateAvailableSeeds (empire);
				return seedsAvailable >= empire.Seed;
			}
		}
		
		/// <summary>
		/// With only the base screen left, a click plays and the quit popup is opened; that popup
		/// joins the stack, so the next Escape pops it. Otherwise the topmost entry is destroyed.
		/// </summary>
		public void PopScreen () {

			if (screens.Count == 1) {
				playSound(buttonClick);
				instantiatePopup (quitPopupPrefab);
			} else {
				playSound(closeClick);
				// The entry leaves the list before Destroy, because Destroy only takes effect
				// later in the frame while the visibility checks below count list entries.
				GameObject objectToPop = screens [screens.Count - 1];
				screens.RemoveAt (screens.Count - 1);
				Destroy (objectToPop);
			}
			
			// Main-view visibility is recomputed from the stack after the change, so the business
			// screen returns only once one tagged screen remains.
			smokeEffect.SetActive (IsMainScreenShow ());
			SetStateOfObject (businessScreen, IsMainScreenShow ());
			BusinessPanelView businessPanelView = FindObjectOfType<BusinessPanelView>();
			if (businessPanelView) {
				businessPanelView.TurnEffectsOnOff(IsMainScreenShow());
			}


		}
		/// <summary>
		/// Counts entries that are still alive and carry the screen tag; Unity's null comparison
		/// skips objects destroyed elsewhere. Untagged popups do not count. Example: the base
		/// screen plus one tagged popup gives 2, which returns false.
		/// </summary>
		private bool IsMainScreenShow () {
			int screenCount = 0;
			foreach (GameObject screen in screens) {
				if (screen != null && screen.CompareTag (Constants.TAG_SCREEN)) {
					screenCount++;
				}
			}
			return screenCount == 1;

		}
		/// <summary>
		/// Every sound goes through this check, so muting in the profile settings silences clicks
		/// and the unlock sound alike.
		/// </summary>
		private void playSound (AudioSource sound) {
			if (ProfileView.IsSoundEnabled ()) {
				sound.Play ();
			}

		}
		
		public void ShowVideoAdsPopup () {
			ShowUIPrefab (videoAdsPopupPrefab, true);
		}

		public void ShowDebugPopup () {
			ShowUIPrefab (debugPopupPrefab, true);
		}

		/// <summary>
		/// Goes straight to instantiatePopup rather than ShowUIPrefab, so it plays no click and
		/// does not toggle the business screen or smoke.
		/// </summary>
		public void ShowWelcomeBackPopup (long ticksElapsed, double cashGained) {
			GameObject popup = instantiatePopup( welcomeBackPopupPrefab );
			WelcomeBackPopupView welcomeBackPopupView = popup.GetComponentInChildren<WelcomeBackPopupView>();
			welcomeBackPopupView.SetData(ticksElapsed, cashGained);
		}

		/// <summary>
		/// PopScreen runs first and closes the topmost popup; if only the base screen is open it
		/// opens the quit popup instead. The new popup then receives its data.
		/// </summary>
		public void ShowBuyDiamondUpgradePopup (double cashGained, UpgradeType upgradeType) {
			PopScreen ();
			GameObject popup = instantiatePopup( buyDiamondUpgradePopupPrefab );
			BuyDiamondUpgradePopupView buyDiamondUpgradePopupView = popup.GetComponentInChildren<BuyDiamondUpgradePopupView>();
			buyDiamondUpgradePopupView.SetData(cashGained, upgradeType);
			// Only the VALUE_GEM_UPGRADE type refreshes the business panel's diamond multiplier.
			if (upgradeType == UpgradeType.VALUE_GEM_UPGRADE) {
				BusinessPanelView businessPanelView = FindObjectOfType<BusinessPanelView>();
				if (businessPanelView) {
					businessPanelView.UpdateDiamondMultiplier();
				}
			}
		}

		public void ShowChooseAvatarPopup () {
			instantiatePopup( chooseAvatarPopupPrefab );
		}
		
		public void NotEnoughDiamondsPop()
		{
			instantiatePopup( notEnoughDiamondsPrefab );
		}
		
		public void ShowRateAppPopup () {
			instantiatePopup( rateAppPopupPrefab );
		}
		
		public void ShowSeedSpendPopup(bool isManager, int itemID) {
			GameObject popup = instantiatePopup( seedSpendPrefab );
			SeedSpendPopupView seedSpendPopupView = popup.GetComponentInChildren<SeedSpendPopupView>();
			seedSpendPopupView.SetData(isManager, itemID);
		}
		
		public void ShowFacebookPopup () {
			instantiatePopup(facebookPrefab);
		}
		
		/// <summary>
		/// Unlike the plain popup helpers, this also re-evaluates main-view visibility after the
		/// popup joins the stack, and returns the instance so callers can configure it.
		/// </summary>
		public GameObject ShowUIPrefab (GameObject prefab, bool playClick) {
			if (playClick)
				playSound(buttonClick);
			GameObject obj = instantiatePopup(prefab);
			smokeEffect.SetActive (IsMainScreenShow ());
			SetStateOfObject (businessScreen, IsMainScreenShow ());
			BusinessPanelView businessPanelView = FindObjectOfType<BusinessPanelView>();
			if (businessPanelView) {
				businessPanelView.TurnEffectsOnOff(IsMainScreenShow());
			}
			return obj;
		}
		
		/// <summary>
		/// Passing false to SetParent keeps the prefab's local layout relative to uiPanels instead
		/// of its world position. The cast throws if the prefab root has no RectTransform.
		/// </summary>
		private GameObject instantiatePopup (GameObject prefab) {
			GameObject popup = Instantiate(prefab);
			RectTransform popupTransform = (RectTransform)popup.transform;
			popupTransform.SetParent(uiPanels.transform, false);
			screens.Add (popup);
			return popup;
		}

		/// <summary>
		/// Profile is a scene screen, not a stack entry. Opening it hides the business screen and
		/// panel effects; closing it restores them and returns Escape handling to the main screen.
		/// The smoke effect is switched on in both branches.
		/// </summary>
		public void ProfileScreenStatus (bool state) {
			if (state) {
				playSound(buttonClick);
			} else {
				playSound(closeClick);
			}
			SetStateOfObject (profileScreen, state);
			if (state) {
				currentScreen = ScreenEnum.PROFILESCREEN;
				smokeEffect.SetActive (true);
				SetStateOfObject (businessScreen, false);
				BusinessPanelView businessPanelView = FindObjectOfType<BusinessPanelView>();
				if (businessPanelView) {
					businessPanelView.TurnEffectsOnOff(false);
				}
			} else { // setting teh profile screen off
				currentScreen = ScreenEnum.MAIN_SCREEN;
				smokeEffect.SetActive (true);
				SetStateOfObject (businessScreen, true);
				BusinessPanelView businessPanelView = FindObjectOfType<BusinessPanelView>();
				if (businessPanelView) {
					businessPanelView.TurnEffectsOnOff(true);
				}
			}
		}
		
		#region growth screen
		/// <summary>
		/// Opening plays a click and fills the next-unlock labels; closing plays the close sound.
		/// Only the CANNABIS row is filled.
		/// </summary>
		public void GrowthUnlocksScreenStatus (bool state) {
			if (state) {
				playSound(buttonClick);
			} else {
				playSound(closeClick);
			}
			SetStateOfObject (growthUnlocksScreen, state);
			if (state) {

				// The count label shows the next global unlock's count; the bonus label reads that
				// unlock by its id.
				int nextValue = empire.GetNextGlobalUnlockCount ();

				
				UpdateNextUnlockValue (nextValue, BusinessType.CANNABIS);
				UpdateNextUnlockBonus (empire.GetNextGlobalUnlockId (), BusinessType.CANNABIS, Data.AllUnlockStats.Get[BusinessType.CANNABIS]);

				currentScreen = ScreenEnum.GROWTHUNLOCKSCREEN;
			} else {
				currentScreen = ScreenEnum.MAIN_SCREEN;
			}
		}


		/// <summary>
		/// Builds "&lt;count&gt; " plus the localized BUSINESSES string. Example: 25 gives "25 "
		/// followed by the translation.
		/// </summary>
		public void UpdateNextUnlockValue (int nextValue, BusinessType businessType) {
			string nextUnlock = nextValue.ToString () + " " + Strings.Get ("BUSINESSES");
			growthNextUnlocksTexts [(int)businessType].text = nextUnlock;
		}

		/// <summary>
		/// A SPEED bonus gets fixed text; any other bonus type reads the multiplier for that unlock
		/// id. Example: a multiplier of 3 gives "&lt;business name&gt; Profits x3!".
		/// </summary>
		public void UpdateNextUnlockBonus (int value, BusinessType businessType, UnlockStats stats) {
			if (stats.getBonusType (value) == UnlockStats.BonusType.SPEED) {
				nextMultiplierTexts [(int)businessType].text = "Speed of Profits Doubled!";
			} else {
				nextMultiplierTexts [(int)businessType].text = Strings.GetBusinessString (businessType) + " Profits x" + stats.getMultiplier (value) + "!";
			}
		}

		
		/// <summary>
		/// Fills the popup's icon, name and bonus text, then starts a timed sequence. After 4
		/// seconds the hide animation starts, and 1 second later the popup is deactivated.
		/// </summary>
		public void ShowUnlockPopup (BusinessType businessType, int unlockID, float profitMultiplier, UnlockStats stats) {
			DisplayDataUtil displayDataUtil = FindObjectOfType<DisplayDataUtil>();
			unlockItemImage.sprite = displayDataUtil.GetUnlockIcon(businessType);
			unlockItemHeader.text = stats.getName (unlockID);
			if (stats.getBonusType (unlockID) == UnlockStats.BonusType.SPEED) {
				unlockItemDescription.text = "Speed of Profits Doubled!";
			} else {
				unlockItemDescription.text = Strings.GetBusinessString (businessType) + " Profits x" + profitMultiplier;
			}
			SetStateOfObject (growthUnlockPopUp, true);
			RotateGrowthUnlockPopUp (true);
			// Both pending calls are cancelled so a popup still scheduled from an earlier unlock
			// cannot close the new one early; each unlock restarts the full 4-second window.
			CancelInvoke ("UnlockPopUpOff");
			CancelInvoke ("RotateGrowthUnlockPopUpOff");
			Invoke ("RotateGrowthUnlockPopUpOff", 4);
			playSound(unlockSound);
		}
		
		/// <summary>
		/// Second stage of the hide sequence: stops the animation, then schedules the deactivation
		/// one second later.
		/// </summary>
		private void RotateGrowthUnlockPopUpOff () {
			RotateGrowthUnlockPopUp (false);
			CancelInvoke ("UnlockPopUpOff");
			Invoke ("UnlockPopUpOff", 1);
		}
		
		private void UnlockPopUpOff () {
			SetStateOfObject (growthUnlockPopUp, false);
		}
		
		private void RotateGrowthUnlockPopUp (bool state) {
			popAnimatorGrowth.SetBool ("Play", state);
		}
		#endregion

		#region Harvest Screen
		/// <summary>
		/// Opening marks a suggested prestige as viewed, sets up the seed tutorial and refreshes
		/// the seed figures. Closing only resets currentScreen.
		/// </summary>
		public void PrestigeSeedScreenState (bool state) {
			if (state) {
				playSound(buttonClick);
			} else {
				playSound(closeClick);
			}
			SetStateOfObject (harvestScreen, state);
			if (state) {
				currentScreen = ScreenEnum.HARVESTSCREEN;
				if (IsPrestigeSuggested()) {
					PreferencesManager.SetBool (PrefType.ViewedPrestigeFlag, true);
				}
				User user = GameStateUpdater.Instance.User;
				// Each opening advances the seed tutorial by one message until OPEN_SEEDS_3 is
				// complete; after that, all seed tutorial parts stay hidden.
				if (!user.HasCompletedTutorialStep(Tutorial.AuxillaryTutorialStep.OPEN_SEEDS_3)) {
					setSeedTutorialContent();
				} else {
					btnSeedTutorialButton.enabled = false;
					imgSeedTutorialButton.enabled = false;
					imgSeedTutorialCharacter.enabled = false;
					imgSeedTutorialArrow.enabled = false;
					imgSeedTutorialBubble.enabled = false;
					txtSeedTutorialText.enabled = false;
				}
				UpdateItemsOnSceedScreen ();
			} else {
				currentScreen = ScreenEnum.MAIN_SCREEN;
			}
		}
		/// <summary>
		/// Available seeds are floored, and harvesting is allowed only with at least one whole
		/// seed. Example: 0.7 floors to 0, which greys the button text and disables the button.
		/// </summary>
		private void UpdateItemsOnSceedScreen () {
			double availableSeeds = Assets.Code.Data.PrestigeStats.CalculateAvailableSeeds (GameStateUpdater.Instance.StarterEmpire);
			availableSeeds = Math.Floor (availableSeeds);
			if (availableSeeds >= 1) {
				harvestSeedsButtonText.color = Color.white;
				harvestSeedsButton.interactable = true;
			} else {
				harvestSeedsButtonText.color = new Color(0.8f, 0.8f, 0.8f);
				harvestSeedsButton.interactable = false;
			}
			string denomination = string.Empty;
			// Large values are shortened from the MILLION threshold onward, and the unit text goes
			// into denomination, which is displayed beside the number.
			string totalSeeds = Util.LargeNumberHelper.toString (GameStateUpdater.Instance.StarterEmpire.Resources [BusinessResourceType.SEED], Util.LargeNumberHelper.MILLION, true, out denomination);
			harvestTotalSeedsText.text = totalSeeds;
			harvestTotalSeedsDenomination.text = denomination;
			// The potency bonus is shown through the localized PERCENT_FORMAT string.
			harvestBonusText.text = Strings.Get ("PERCENT_FORMAT", GameStateUpdater.Instance.StarterEmpire.SeedPotencyBonus.ToString ());
			
			string toHarvest = Util.LargeNumberHelper.toString (availableSeeds, Util.LargeNumberHelper.MILLION, true, out denomination);
			harvestHarvestSeedsText.text = toHarvest;
			harvestHarvestSeedsDenomination.text = denomination;

		}
		/// <summary>
		/// The diamond route costs 30 diamonds, checked before anything changes. Example: 25
		/// diamonds opens the not-enough popup and returns without prestiging.
		/// </summary>
		public void CollectSeeds (bool withDiamonds) {
			if (withDiamonds) {
				if (GameStateUpdater.Instance.User.Diamonds < 30){
					NotEnoughDiamondsPop();
					return;
				}
				GameStateUpdater.Instance.User.Diamonds -= 30;
			}

			// The diamond flag is forwarded, so the empire can apply its own rules for the paid
			// route.
			empire.Prestige (withDiamonds);

			BusinessPanelView businessPanelView = FindObjectOfType<BusinessPanelView>();
			if (businessPanelView) {
				// Unlike the periodic refresh in HighlightButtons, this passes true after the
				// prestige.
				businessPanelView.OnSetEasyUpgrade(empire.GetNextUpgrade(), true);
			}

			User user = GameStateUpdater.Instance.User;
			// The first prestige completes FIRST_PRESTIGE and then recomputes the seed overlay;
			// later prestiges simply hide it.
			if (!user.HasCompletedTutorialStep(Tutorial.AuxillaryTutorialStep.FIRST_PRESTIGE)) {
				user.CompleteTutorialStep(Tutorial.AuxillaryTutorialStep.FIRST_PRESTIGE);
				setSeedTutorialContent();
			} else {
				btnSeedTutorialButton.enabled = false;
				imgSeedTutorialButton.enabled = false;
				imgSeedTutorialCharacter.enabled = false;
				imgSeedTutorialArrow.enabled = false;
				imgSeedTutorialBubble.enabled = false;
				txtSeedTutorialText.enabled = false;
			}

			// Closes both the harvest popup and screen, so Escape handling returns straight to the
			// main screen.
			SetStateOfObject (harvestScreen, false);
			SetStateOfObject (harvestSeedsPopUp, false);
			currentScreen = ScreenEnum.MAIN_SCREEN;
		}
		
		/// <summary>
		/// Unlike the other screen toggles, this plays no sound. Closing returns currentScreen to
		/// the harvest screen underneath, so the next Escape closes that screen.
		/// </summary>
		public void PrestigeSeedPopUpState (bool state) {
			SetStateOfObject (harvestSeedsPopUp, state);
			if (state) {
				currentScreen = ScreenEnum.HARVESTPOPUPSCREEN;
				UpdatePrestigePopUpText();
			} else {
				currentScreen= ScreenEnum.HARVESTSCREEN;
			}
		}
		
		/// <summary>
		/// Uses the same flooring and formatting as the harvest screen. When there is no unit, the
		/// extra space before "Seeds" is left out.
		/// </summary>
		private void UpdatePrestigePopUpText () {
			double availableSeeds = Assets.Code.Data.PrestigeStats.CalculateAvailableSeeds (GameStateUpdater.Instance.StarterEmpire);
			availableSeeds = Math.Floor (availableSeeds);
			string denomination = string.Empty;
			string display = Util.LargeNumberHelper.toString (availableSeeds, Util.LargeNumberHelper.MILLION, true, out denomination);
			if (string.IsNullOrEmpty(denomination)) {
				harvestPopUpDescription.text = "You can collect " + display + " Seeds to diversify your bud and really increase profits!\nTo collect them, you will need to reset your businesses or use 30 Diamonds.";
			} else {
				harvestPopUpDescription.text = "You can collect " + display + " "+ denomination + " Seeds to diversify your bud and really increase profits!\nTo collect them, you will need to reset your businesses or use 30 Diamonds.";
			}
		}
		#endregion
		//store screen

		public void StoreScreenStatus (bool state) {
			// Opening plays a click and shows the diamond count; closing plays the close sound and
			// returns Escape handling to the main screen.
			if (state) {
				playSound(buttonClick);
			} else {
				playSound(closeClick);
			}
			
			SetStateOfObject (storeScreen, state);
			if (state) {
				double diamonds = GameStateUpdater.Instance.User.Diamonds;
				string unit;
				// The unit produced by the formatter is discarded, so only the number text is
				// shown.
				diamondsCountText.text = Util.LargeNumberHelper.toString (diamonds, out unit);
				currentScreen = ScreenEnum.STORESCREEN;
			} else {
				currentScreen= ScreenEnum.MAIN_SCREEN;
			}
		}

		/// <summary>
		/// Each click on the tutorial bubble shows the next seed message and completes its step.
		/// </summary>
		public void OnSeedTutorialClicked () {
			setSeedTutorialContent();
		}
		
		/// <summary>
		/// Each call shows the first incomplete of OPEN_SEEDS_1 to 3 and marks it complete at once.
		/// Opening the screen and then two clicks walk through all three messages. The avatar
		/// sprite is requested with the negation of user.Gender.
		/// </summary>
		private void setSeedTutorialContent () {
			User user = GameStateUpdater.Instance.User;
			DisplayDataUtil displayDataUtil = FindObjectOfType<DisplayDataUtil>();
			imgSeedTutorialCharacter.sprite = displayDataUtil.GetFullBodyAvatar(!user.Gender);
			if (!user.HasCompletedTutorialStep(Tutorial.AuxillaryTutorialStep.OPEN_SEEDS_1)) {
				btnSeedTutorialButton.enabled = true;
				imgSeedTutorialButton.enabled = true;
				imgSeedTutorialCharacter.enabled = true;
				imgSeedTutorialArrow.enabled = false;
				imgSeedTutorialBubble.enabled = true;
				txtSeedTutorialText.enabled = true;
				txtSeedTutorialText.text = "\"Seeds are super important! If you really want big bucks, you need more and better Seeds!\"";
				user.CompleteTutorialStep(Tutorial.AuxillaryTutorialStep.OPEN_SEEDS_1);
			} else if (!user.HasCompletedTutorialStep(Tutorial.AuxillaryTutorialStep.OPEN_SEEDS_2)) {
				btnSeedTutorialButton.enabled = true;
				imgSeedTutorialButton.enabled = true;
				imgSeedTutorialCharacter.enabled = true;
				imgSeedTutorialArrow.enabled = false;
				imgSeedTutorialBubble.enabled = true;
				txtSeedTutorialText.enabled = true;
				txtSeedTutorialText.text = "\"But! You'll have to harvest your Seeds and that takes your company back to square one.\"";
				user.CompleteTutorialStep(Tutorial.AuxillaryTutorialStep.OPEN_SEEDS_2);
			} else if (!user.HasCompletedTutorialStep(Tutorial.AuxillaryTutorialStep.OPEN_SEEDS_3)) {
				btnSeedTutorialButton.enabled = true;
				imgSeedTutorialButton.enabled = true;
				imgSeedTutorialCharacter.enabled = true;
				imgSeedTutorialArrow.enabled = false;
				imgSeedTutorialBubble.enabled = true;
				txtSeedTutorialText.enabled = true;
				txtSeedTutorialText.text = "\"Don't worry, though! Seeds naturally boost Profits. It's 100% worth it to keep your business growing!\"";
				user.CompleteTutorialStep(Tutorial.AuxillaryTutorialStep.OPEN_SEEDS_3);
			} else if (!user.HasCompletedTutorialStep(Tutorial.AuxillaryTutorialStep.FIRST_PRESTIGE) && Assets.Code.Data.PrestigeStats.CalculateAvailableSeeds (GameStateUpdater.Instance.StarterEmpire) >= 50){
				btnSeedTutorialButton.enabled = false;
				imgSeedTutorialButton.enabled = false;
				imgSeedTutorialCharacter.enabled = false;
				imgSeedTutorialArrow.enabled = true;
				imgSeedTutorialBubble.enabled = false;
				txtSeedTutorialText.enabled = false;
			} else {
				btnSeedTutorialButton.enabled = false;
				imgSeedTutorialButton.enabled = false;
				imgSeedTutorialCharacter.enabled = false;
				imgSeedTutorialArrow.enabled = false;
				imgSeedTutorialBubble.enabled = false;
				txtSeedTutorialText.enabled = false;
			}
		}

		// Tutorial
		public void showTutorialStep (MainTutorialStep nextStep) {
			// Each step sets all seven main overlay parts explicitly. TOUCH_ITEM and any step not
			// listed hide everything.
			switch (nextStep) {
				case MainTutorialStep.TOUCH_ITEM: {
					imgTutorialCharacter.enabled = false;
					imgTutorialArrowStart.enabled = false;
					imgTutorialArrowBusiness.enabled = false;
					imgTutorialArrowJointRolling.enabled = false;
					imgTutorialArrowJointBusiness.enabled = false;
					imgTutorialBubble.enabled = false;
					txtTutorialText.enabled = false;
					break;
				}
				case MainTutorialStep.LAUNCH_BUSSINESS_1: {
					// Only this step sets the character sprite; later steps reuse whatever sprite
					// the Image already holds.
					DisplayDataUtil displayDataUtil = FindObjectOfType<DisplayDataUtil>();
					imgTutorialCharacter.sprite = displayDataUtil.GetFullBodyAvatar(!GameStateUpdater.Instance.User.Gender);
					imgTutorialCharacter.enabled = true;
					imgTutorialArrowStart.enabled = true;
					imgTutorialArrowBusiness.enabled = false;
					imgTutorialArrowJointRolling.enabled = false;
					imgTutorialArrowJointBusiness.enabled = false;
					imgTutorialBubble.enabled = true;
					txtTutorialText.enabled = true;
					txtTutorialText.text = "\"Your CannaBusiness License is here!\nIt's now legal to profit from pot!\"\nTap the Pot Plant to get started.";
					break;
				}
				case MainTutorialStep.MANUAL_TAP_COMPLETE: {
					imgTutorialCharacter.enabled = true;
					imgTutorialArrowStart.enabled = true;
					imgTutorialArrowBusiness.enabled = false;
					imgTutorialArrowJointRolling.enabled = false;
					imgTutorialArrowJointBusiness.enabled = false;
					imgTutorialBubble.enabled = true;
					txtTutorialText.enabled = true;
					txtTutorialText.text = "\"Keep tapping! Each time you Grow Pot you get more Cash!\"";
					break;
				}
				case MainTutorialStep.OPEN_BUSSINESS_1: {
					imgTutorialCharacter.enabled = true;
					imgTutorialArrowStart.enabled = false;
					imgTutorialArrowBusiness.enabled = true;
					imgTutorialArrowJointRolling.enabled = false;
					imgTutorialArrowJointBusiness.enabled = false;
					imgTutorialBubble.enabled = true;
					txtTutorialText.enabled = true;
					txtTutorialText.text = "\"You've made enough Cash to increase the number of Plants you can Grow at once! Buy some more!\"";
					break;
				}
				case MainTutorialStep.UPGRADE_BUSSINESS_2: {
					imgTutorialCharacter.enabled = true;
					// This step points at the same start arrow used for the tapping steps.
					imgTutorialArrowStart.enabled = true;
					imgTutorialArrowBusiness.enabled = false;
					imgTutorialArrowJointRolling.enabled = false;
					imgTutorialArrowJointBusiness.enabled = false;
					imgTutorialBubble.enabled = true;
					txtTutorialText.enabled = true;
					txtTutorialText.text = "\"Nice! You now get more Cash with each tap. Keep growing until you can afford a Joint Rolling Business.\"";
					break;
				}
				case MainTutorialStep.OPEN_JOINT_BUSSINESS_3: {
					imgTutorialCharacter.enabled = true;
					imgTutorialArrowStart.enabled = false;
					imgTutorialArrowBusiness.enabled = false;
					imgTutorialArrowJointRolling.enabled = true;
					imgTutorialArrowJointBusiness.enabled = false;
					imgTutorialBubble.enabled = true;
					txtTutorialText.enabled = true;
					txtTutorialText.text = "\"Show off your skills with paper! Get your Joint Rolling business up and running!\"";
					break;
				}
				case MainTutorialStep.MANAGER_4: {
					imgTutorialCharacter.enabled = true;
					imgTutorialArrowStart.enabled = false;
					imgTutorialArrowBusiness.enabled = false;
					imgTutorialArrowJointRolling.enabled = false;
					// The last guided step points at the joint business arrow; any step after it
					// falls to the default branch and hides the overlay.
					imgTutorialArrowJointBusiness.enabled = true;
					imgTutorialBubble.enabled = true;
					txtTutorialText.enabled = true;
					txtTutorialText.text = "\"Keep bringing in the green and soon I'll show you how to hire a Manager to do the work for you!\"";
					break;
				}
				default: {
					imgTutorialCharacter.enabled = false;
					imgTutorialArrowStart.enabled = false;
					imgTutorialArrowBusiness.enabled = false;
					imgTutorialArrowJointRolling.enabled = false;
					imgTutorialArrowJointBusiness.enabled = false;
					imgTutorialBubble.enabled = false;
					txtTutorialText.enabled = false;
					break;
				}
			}
		}
	}

}
