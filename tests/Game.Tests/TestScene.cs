/*
 * Builds the game objects that the game's scripts expect, by name, path, tag or assigned field, so
 * tests can run the real components without a scene file. Reset runs before each test.
 * CreateMainScene then builds the screen manager with its popup and screen prefabs, then the
 * business panel, then System, and runs one frame. Each root is kept inactive while its components
 * and fields are added, and is switched on only at the end. Add and Node turn "A/B" paths into
 * child objects. Empire, User, BusinessView and Text let tests read the live state and the UI
 * back.
 */
using System;
using System.IO;
using GalneZa.Pebble.Client;
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.Tutorial;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in, the game state and the preferences are process-wide, as in the engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Builds the objects that the game's scripts look up by name, tag or inspector field, the way
    /// the game's scene and prefabs hold them.
    /// </summary>
    internal static class TestScene
    {
        public static BusinessEmpire Empire
        {
            // This reads GameStateUpdater.Instance on every access, so after a rebuild it returns
            // the new instance's empire and never a cached one.
            get { return GameStateUpdater.Instance.StarterEmpire; }
        }

        public static User User
        {
            // Like Empire, this follows the current GameStateUpdater instance.
            get { return GameStateUpdater.Instance.User; }
        }

        /// <summary>
        /// A clean engine, clean preferences and a new data folder.
        /// </summary>
        public static void Reset()
        {
            // The engine is cleared first. Then the preferences are deleted and a new folder is
            // chosen, so no saved game or preference from an earlier test can be loaded.
            PlayerLoop.Reset();
            PlayerPrefs.DeleteAll();
            // A fresh GUID folder under the temp path gives each test its own save location, so a
            // Restart in one test never reads another test's files.
            string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            Application.persistentDataPath = folder;
        }

        public static void Frames(int count)
        {
            // A count of zero or less runs no frames.
            for (int i = 0; i < count; i++)
            {
                PlayerLoop.Frame();
            }
        }

        /// <summary>
        /// Adds a component at a path of child objects under parent ("A/B" makes A, then B in it),
        /// reusing the objects that exist.
        /// </summary>
        public static T Add<T>(GameObject parent, string path) where T : Component
        {
            GameObject node = Node(parent, path);
            T component = node.GetComponent<T>();
            // An existing component of type T is returned instead of a second one, so Add can be
            // called on a path whose node already exists. For example, "Upgrade Tutorial Button"
            // gets a Button and then an Image on the same object.
            return component != null ? component : node.AddComponent<T>();
        }

        /// <summary>
        /// Walks the '/'-separated names and returns the last object. Each name is first looked up
        /// among the current node's children and is created only if it is absent. With a null
        /// parent the first name always makes a new root object, because there is no transform to
        /// search.
        /// </summary>
        public static GameObject Node(GameObject parent, string path)
        {
            GameObject node = parent;
            foreach (string name in path.Split('/'))
            {
                Transform child = node == null ? null : node.transform.Find(name);
                if (child == null)
                {
                    GameObject created = new GameObject(name);
                    if (node != null)
                    {
                        // worldPositionStays is false, so the new child keeps its default local
                        // transform under the parent.
                        created.transform.SetParent(node.transform, false);
                    }
                    node = created;
                }
                else
                {
                    // An existing child is reused, so a second path through the same prefix, such
                    // as "Seed Tutorial Text Bubble/Seed Tutorial Text", lands under the object
                    // made earlier.
                    node = child.gameObject;
                }
            }
            return node;
        }

        public static GameObject Prefab(string name)
        {
            GameObject prefab = new GameObject(name);
            // The object is handed to PlayerLoop.MakePrefab before the caller adds its components
            // and children.
            PlayerLoop.MakePrefab(prefab);
            return prefab;
        }

        /// <summary>
        /// The object "System" with the game's scripts, as the Player builds it. A server address
        /// adds the NetworkConnection.
        /// </summary>
        public static GameObject CreateSystem(string serverAddress = null)
        {
            GameObject system = new GameObject("System");
            // System stays inactive while components are added and fields are set, and is switched
            // on only after the sprites are assigned.
            system.SetActive(false);
            system.AddComponent<GameStateUpdater>();
            // With no address, no NetworkConnection is added at all.
            if (serverAddress != null)
            {
                system.AddComponent<NetworkConnection>().serverAddress = serverAddress;
            }
            system.AddComponent<TutorialHelper>();
            DisplayDataUtil displayDataUtil = system.AddComponent<DisplayDataUtil>();
            // Eleven unlock icons, named "unlock 0" to "unlock 10", matching the eleven
            // next-unlock and multiplier texts the screen manager gets.
            displayDataUtil.unlockIcons = new Sprite[11];
            for (int i = 0; i < displayDataUtil.unlockIcons.Length; i++)
            {
                displayDataUtil.unlockIcons[i] = new Sprite("unlock " + i);
            }
            displayDataUtil.maleFullBodyAvatar = new Sprite("male avatar");
            displayDataUtil.femaleFullBodyAvatar = new Sprite("female avatar");
            system.SetActive(true);
            return system;
        }

        /// <summary>
        /// The main scene: the screen manager with the objects and prefabs it uses, the business
        /// panel with the pot and joint rows, then "System"; one frame runs their Start.
        /// </summary>
        public static ScreenManager CreateMainScene(string serverAddress = null)
        {
            // The screen manager and the business panel are built before System, and the single
            // frame afterwards runs Start on all of them together.
            ScreenManager screenManager = CreateScreenManager();
            CreateBusinessPanel();
            CreateSystem(serverAddress);
            PlayerLoop.Frame();
            return screenManager;
        }

        public static ScreenManager CreateScreenManager()
        {
            GameObject root = new GameObject("Screen Manager");
            // The root stays inactive until every field and prefab is set, and is switched on just
            // before returning.
            root.SetActive(false);
            ScreenManager sm = root.AddComponent<ScreenManager>();

            GameObject mainScreen = new GameObject("Main Screen");
            // The main screen is found through its screen tag, not through a field.
            mainScreen.tag = Constants.TAG_SCREEN;
            // The reference is dropped on purpose; this object only has to exist under the name
            // "BusinessScreen".
            new GameObject("BusinessScreen");
            sm.uiPanels = new GameObject("UI Panels");
            sm.smokeEffect = new GameObject("Smoke");
            // Each button object is named after the tag it is given, so it can be found by either.
            foreach (string tag in new[] { "ManagerButton", "UpgradeButton", "HarvestButton" })
            {
                Add<Image>(null, tag).gameObject.tag = tag;
            }
            sm.highLightedSpriteOrange = new Sprite("orange");
            sm.nonHighlightedSpriteGreen = new Sprite("green");
            sm.businessActivateClick = Add<AudioSource>(null, "Activate Click");
            sm.buttonClick = Add<AudioSource>(null, "Button Click");
            sm.closeClick = Add<AudioSource>(null, "Close Click");
            Add<AudioSource>(null, "Bong Sound");

            // This makes the root "PopUp Growth Unlocked" with an Animator on its child
            // "Animation".
            Add<Animator>(Node(null, "PopUp Growth Unlocked"), "Animation");
            Node(null, "Growth Unlocks Screen");
            Add<Text>(null, "Purchased PopUp Header");
            Add<Text>(null, "Purchased PopUp Item Description");
            Add<Image>(null, "Purchased PopUp Item Image");
            Add<AudioSource>(null, "PopUp Growth Sound");
            sm.growthNextUnlocksTexts = new Text[11];
            sm.nextMultiplierTexts = new Text[11];
            // The text named "Next Unlock i" and the one named "Next Multiplier i" fill the same
            // index i of their two arrays.
            for (int i = 0; i < 11; i++)
            {
                sm.growthNextUnlocksTexts[i] = Add<Text>(null, "Next Unlock " + i);
                sm.nextMultiplierTexts[i] = Add<Text>(null, "Next Multiplier " + i);
            }
            sm.greenLeafButtonsHighlight = new[] { new GameObject("Leaf 0"), new GameObject("Leaf 1"), new GameObject("Leaf 2") };

            Node(null, "Prestige Seed Screen");
            Node(null, "Prestige Seed Screen PopUp");
            Add<Button>(null, "Harvest Seeds Button");
            foreach (string name in new[] { "Harvest Seeds Text", "Bonus Seeds Text", "Total Seeds Text", "Total Seeds Denomination",
                                            "Harvestable Text", "Harvestable Denomination", "PrestigePopUpSeedsDescription", "DiamondsCountText", "Tutorial Text" })
            {
                Add<Text>(null, name);
            }
            Node(null, "Profile Screen");
            Node(null, "Store Screen");
            Add<Image>(null, "Tutorial Character");
            Add<Image>(null, "Tutorial Text Bubble");
            foreach (string name in new[] { "Start", "Business", "Joint Rolling", "Joint Business" })
            {
                // Each of these four arrows gets a child "tutorial_arrow" with an Image, which
                // TutorialTests.AssertStep looks up and checks for being enabled.
                Add<Image>(null, "Tutorial Arrow " + name + "/tutorial_arrow");
            }
            // These three arrows are bare objects with no tutorial_arrow child.
            foreach (string name in new[] { "Manager", "Upgrade", "Seed" })
            {
                Node(null, "Tutorial Arrow " + name);
            }
            // The seed tutorial's character, bubble, text and arrow are all built under this
            // button, so one object holds the whole hint.
            GameObject seedTutorial = Node(null, "Seed Tutorial Button");
            seedTutorial.AddComponent<Button>();
            seedTutorial.AddComponent<Image>();
            Add<Image>(seedTutorial, "Seed Tutorial Character");
            Add<Image>(seedTutorial, "Seed Tutorial Text Bubble");
            Add<Text>(seedTutorial, "Seed Tutorial Text Bubble/Seed Tutorial Text");
            Add<Image>(seedTutorial, "Seed Tutorial Arrow/tutorial_arrow");

            // The prefabs are made before the root is switched on, so every prefab field is set by
            // then.
            CreatePrefabs(sm);
            root.SetActive(true);
            return sm;
        }

        private static void CreatePrefabs(ScreenManager sm)
        {
            sm.quitPopupPrefab = Prefab("Quit Popup");
            sm.notEnoughDiamondsPrefab = Prefab("Not Enough Diamonds Popup");
            sm.facebookPrefab = Prefab("Facebook Popup");

            sm.debugPopupPrefab = Prefab("Debug Popup");
            // The popup's component is added before its input fields are added under it.
            sm.debugPopupPrefab.AddComponent<DebugPopupView>();
            Add<InputField>(sm.debugPopupPrefab, "CashInputField");
            Add<InputField>(sm.debugPopupPrefab, "DiamondInputField");

            sm.videoAdsPopupPrefab = Prefab("Video Ads Popup");
            sm.videoAdsPopupPrefab.AddComponent<VideoAdPopupView>();
            // Slash paths make the group objects BoostStartUI and DoneButton, so DoneButton gets
            // both a Text child and a Button.
            foreach (string path in new[] { "Title", "FlavorText", "BoostStartUI/BoostsUsedText", "BoostStartUI/BoostText", "TimeLeft", "BoostStartUI/DoneButton/Text" })
            {
                Add<Text>(sm.videoAdsPopupPrefab, path);
            }
            Add<Button>(sm.videoAdsPopupPrefab, "BoostStartUI/DoneButton");
            Node(sm.videoAdsPopupPrefab, "LoadingUI");

            sm.welcomeBackPopupPrefab = Prefab("Welcome Back Popup");
            sm.welcomeBackPopupPrefab.AddComponent<WelcomeBackPopupView>();
            // StartTests reads TimeAway, CashText, FlavorText and Signature back by name through
            // Text after the popup is shown.
            foreach (string path in new[] { "TimeAway", "CashText", "CashDenomination", "FlavorText", "Signature" })
            {
                Add<Text>(sm.welcomeBackPopupPrefab, path);
            }
            Add<Image>(sm.welcomeBackPopupPrefab, "PortraitBackground");

            sm.chooseAvatarPopupPrefab = Prefab("Choose Avatar Popup");
            sm.chooseAvatarPopupPrefab.AddComponent<ChooseAvatarPopupView>();

            sm.buyDiamondUpgradePopupPrefab = Prefab("Buy Diamond Upgrade Popup");
            sm.buyDiamondUpgradePopupPrefab.AddComponent<BuyDiamondUpgradePopupView>();
            foreach (string path in new[] { "BuyDiamondUpgradeHeader", "BuyDiamondUpgradeText", "BuyDiamondUpgradeAmount" })
            {
                Add<Text>(sm.buyDiamondUpgradePopupPrefab, path);
            }
            Add<Image>(sm.buyDiamondUpgradePopupPrefab, "BuyDiamondUpgradeImage");

            sm.rateAppPopupPrefab = Prefab("Rate App Popup");
            sm.rateAppPopupPrefab.AddComponent<RateAppPopupView>();

            sm.seedSpendPrefab = Prefab("Seed Spend Popup");
            sm.seedSpendPrefab.AddComponent<SeedSpendPopupView>();

            sm.supportScreenPrefab = Prefab("Support Screen");
            // The support screen is tagged as a screen, like the main screen and the upgrades and
            // managers screens.
            sm.supportScreenPrefab.tag = Constants.TAG_SCREEN;
            sm.supportScreenPrefab.AddComponent<SupportView>();

            sm.upgradesScreenPrefab = CreateUpgradesScreenPrefab();
            sm.managersScreenPrefab = CreateManagersScreenPrefab();
        }

        private static GameObject CreateUpgradesScreenPrefab()
        {
            GameObject screen = Prefab("Upgrades Screen");
            // The tag and the view are set on the prefab itself, so every copy made from it
            // carries them.
            screen.tag = Constants.TAG_SCREEN;
            UpgradesScreenView view = screen.AddComponent<UpgradesScreenView>();
            // Each tab gets a toggle with a Label and an empty "RowContent/Viewport/Content"
            // container under MainContent, named after the tab.
            foreach (string tab in new[] { "Cash", "Seeds", "Diamonds" })
            {
                Add<Text>(screen, "MainContent/ToggleButtonGroup/" + tab + "ToggleButton/Label");
                Add<Toggle>(screen, "MainContent/ToggleButtonGroup/" + tab + "ToggleButton");
                Node(screen, "MainContent/" + tab + "RowContent/Viewport/Content");
            }
            // Only the Cash toggle is switched on, so the cash tab is the one selected when the
            // screen opens.
            screen.transform.Find("MainContent/ToggleButtonGroup/CashToggleButton").GetComponent<Toggle>().isOn = true;
            Add<Button>(screen, "Upgrade Tutorial Button");
            Add<Image>(screen, "Upgrade Tutorial Button");
            Add<Image>(screen, "Upgrade Tutorial Button/Upgrade Tutorial Character");
            Add<Image>(screen, "Upgrade Tutorial Button/Upgrade Tutorial Arrow/tutorial_arrow");
            Add<Image>(screen, "Upgrade Tutorial Button/Upgrade Tutorial Text Bubble");
            Add<Text>(screen, "Upgrade Tutorial Button/Upgrade Tutorial Text Bubble/Upgrade Tutorial Text");

            // The row prefab is a separate prefab from the screen and is referenced only through
            // view.rowPrefab.
            GameObject row = Prefab("Upgrade Row");
            row.AddComponent<Image>();
            Add<Image>(row, "Icon");
            foreach (string path in new[] { "Title", "Description", "Cost", "CostDenomination", "BuyButton/Text" })
            {
                Add<Text>(row, path);
            }
            Add<Button>(row, "BuyButton");
            row.AddComponent<UpgradeRowView>();
            view.rowPrefab = row;
            // The backgrounds are in the same order as the tabs built above: cash, seeds,
            // diamonds.
            view.rowBackgrounds = new[] { new Sprite("cash row"), new Sprite("seeds row"), new Sprite("diamonds row") };
            return screen;
        }

        private static GameObject CreateManagersScreenPrefab()
        {
            GameObject screen = Prefab("Managers Screen");
            screen.tag = Constants.TAG_SCREEN;
            ManagersScreenView view = screen.AddComponent<ManagersScreenView>();
            // Manager rows go under this empty container.
            Node(screen, "MainContent/Viewport/Content");
            GameObject row = Prefab("Manager Row");
            // Unlike the upgrade row, this row gets no view component, only its texts and
            // BuyButton.
            foreach (string path in new[] { "Title", "Description", "Cost" })
            {
                Add<Text>(row, path);
            }
            Add<Button>(row, "BuyButton");
            view.rowPrefab = row;
            return screen;
        }

        /// <summary>
        /// The business panel with the rows of the pot and joint businesses.
        /// </summary>
        public static BusinessPanelView CreateBusinessPanel()
        {
            GameObject panel = new GameObject("Business Panel");
            // The panel stays inactive until both rows and BusinessPanelView are added, and is
            // switched on at the end.
            panel.SetActive(false);
            foreach (string path in new[] { "BottomPanel/AdsButton/Text", "BottomPanel/AdsButton/TimeLeft1", "BottomPanel/AdsButton/TimeLeft2",
                                            "BackgroundTop/Easy Upgrade Button/Easy Upgrade Image/Easy Upgrade Bar Image/Easy Upgrade Text",
                                            "BackgroundTop/BuyMultiplierButton/Text" })
            {
                Add<Text>(panel, path);
            }
            Add<Image>(panel, "BackgroundTop/ProfileIcon");
            Add<Button>(panel, "BackgroundTop/Easy Upgrade Button");
            Add<Image>(panel, "BackgroundTop/Easy Upgrade Button/Easy Upgrade Image");
            Add<MultiplierButtonView>(panel, "BackgroundTop/BuyMultiplierButton");
            // These two are built as root objects, not under the panel.
            Add<Image>(null, "Diamond Multiplier");
            Add<Text>(null, "Diamond Multiplier Text");
            // Only the pot and joint businesses get rows, so BusinessView works only for these two
            // types.
            CreateBusinessView(panel, BusinessType.GROW_POT);
            CreateBusinessView(panel, BusinessType.ROLL_JOINTS);
            // BusinessPanelView is added after both rows exist under the panel.
            BusinessPanelView view = panel.AddComponent<BusinessPanelView>();
            panel.SetActive(true);
            return view;
        }

        private static void CreateBusinessView(GameObject panel, BusinessType type)
        {
            // The name "Business " + type must match the one BusinessView(type) builds for
            // GameObject.Find.
            GameObject row = Node(panel, "Business " + type);
            foreach (string path in new[] { "BuyPanel/BuyButton/BuyText", "BuyPanel/BuyButton/MultiplierText", "BuyPanel/BuyButton/CostText",
                                            "BuyPanel/BuyButton/AmountDenomination", "TimerPanel/TimerText", "BusinessCountPanel/CountText",
                                            "CashProgress/CashRevenueText", "BuyPanel/BuyButton/OriginalCost", "BuyPanel/BuyButton/OriginalCostDenomination",
                                            "BuyPanel/BuyButton/MaxedOut", "BuyPanel/BuyButton/BusinessName" })
            {
                Add<Text>(row, path);
            }
            foreach (string path in new[] { "CashProgress/ProgressFill", "BusinessCountPanel/Fill", "IconBorder", "IconBorder/Icon" })
            {
                Add<Image>(row, path);
            }
            Add<Button>(row, "BuyPanel/BuyButton");
            Add<Button>(row, "IconBorder/IconGlow");
            Node(row, "CashProgress/BubbleAnimEffect");
            Node(row, "IconBorder/CircleAnimEffect");
            // The cost text and the original-cost text are told apart only by these two
            // BusinessView tags.
            row.transform.Find("BuyPanel/BuyButton/CostText").gameObject.tag = GalneZa.Pebble.Client.UI.BusinessView.OWNED_UI_TAG;
            row.transform.Find("BuyPanel/BuyButton/OriginalCost").gameObject.tag = GalneZa.Pebble.Client.UI.BusinessView.UNOWNED_UI_TAG;
            BusinessView view = row.AddComponent<BusinessView>();
            view.BusinessType = type;
            // Each row gets its own Leaf Effect prefab.
            view.LeafEffectPrefab = Prefab("Leaf Effect");
        }

        public static BusinessView BusinessView(BusinessType type)
        {
            // GameObject.Find returns null when no row with that name exists, so a type without a
            // row fails here with a null reference.
            return GameObject.Find("Business " + type).GetComponent<BusinessView>();
        }

        public static Text Text(string path)
        {
            // The path is passed as is to GameObject.Find, so a bare name or a "Parent/Child" path
            // both work. It needs an object that exists and has a Text.
            return GameObject.Find(path).GetComponent<Text>();
        }
    }
}
