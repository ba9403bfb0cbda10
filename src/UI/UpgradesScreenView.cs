/*
 * Shows three tabs of upgrade rows (cash, seeds, diamonds), and fills each tab the first time it
 * is displayed. Every row gets a buy handler. Cash and seed purchases are applied locally, after
 * which the bought row is destroyed and the next listed upgrade is appended. Diamond purchases are
 * sent to the server, and BuyDiamondUpgradeResponseListener applies the reply. A tutorial hint is
 * chosen from the user's completed steps and cash. Owning the bronze manager adds a quick row that
 * buys repeatedly. SetInitialTab has to be called before Start for the chosen tab to open first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GalneZa.Grunt;
using GalneZa.Pebble.GameServerNotifications.Messages;
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.Tutorial;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.Client.Assets.Code.UI;

namespace GalneZa.Pebble.Client.UI
{
    public class UpgradesScreenView : MonoBehaviour
    {
        public GameObject rowPrefab;
        /// <summary>
        /// One sprite per tab, indexed by CASH_TAB, SEEDS_TAB and DIAMONDS_TAB. Both CreateRow and
        /// CreateQuickUpgradeRow use it as the row background.
        /// </summary>
        public Sprite[] rowBackgrounds = new Sprite[NUM_TABS];

        /// <summary>
        /// Each tab index selects the matching slot in toggles, contents, rowContents and
        /// rowBackgrounds, so the three indices must stay below NUM_TABS.
        /// </summary>
        public const int NUM_TABS = 3;
        public const int CASH_TAB = 0;
        public const int SEEDS_TAB = 1;
        public const int DIAMONDS_TAB = 2;
        /// <summary>
        /// populateContents starts counting at 1 and stops once the count reaches this value, so at
        /// most 19 id rows are added on the first fill, whether or not a quick row was added.
        /// </summary>
        public const int MAX_SHOWN = 20;

        private Toggle[] toggles = new Toggle[NUM_TABS];
        private GameObject[] contents = new GameObject[NUM_TABS];
        private RectTransform[] rowContents = new RectTransform[NUM_TABS];
        /// <summary>
        /// A value of -1 means no tab was requested. Start reads this value once, so SetInitialTab
        /// only has an effect before Start runs.
        /// </summary>
        private int initialTabIndex = -1;

        private Button btnTutorialButton;
        private Image imgTutorialButton;
        private Image imgTutorialCharacter;
        private Image imgTutorialArrow;
        private Image imgTutorialBubble;
        private Text txtTutorialText;

        /// <summary>
        /// Collects the toggles, the content panels and the tutorial elements, sets the tutorial
        /// hint, and then opens a tab. The element lookups must come before setTutorialContent,
        /// which writes to those elements.
        /// </summary>
        void Start()
        {
            GameObject system = GameObject.Find("System");
            NetworkConnection networkConnection = system.GetComponent<NetworkConnection>();
            // The diamond purchase reply is handled only when the System object has a
            // NetworkConnection component.
            if (networkConnection != null)
            {
                networkConnection.SetListener<BuyDiamondUpgradeResponse>(BuyDiamondUpgradeResponseListener);
            }

            toggles[CASH_TAB] = transform.Find("MainContent/ToggleButtonGroup/CashToggleButton").GetComponent<Toggle>();
            toggles[SEEDS_TAB] = transform.Find("MainContent/ToggleButtonGroup/SeedsToggleButton").GetComponent<Toggle>();
            toggles[DIAMONDS_TAB] = transform.Find("MainContent/ToggleButtonGroup/DiamondsToggleButton").GetComponent<Toggle>();

            contents[CASH_TAB] = transform.Find("MainContent/CashRowContent").gameObject;
            contents[SEEDS_TAB] = transform.Find("MainContent/SeedsRowContent").gameObject;
            contents[DIAMONDS_TAB] = transform.Find("MainContent/DiamondsRowContent").gameObject;

            rowContents[CASH_TAB] = (RectTransform)transform.Find("MainContent/CashRowContent/Viewport/Content");
            rowContents[SEEDS_TAB] = (RectTransform)transform.Find("MainContent/SeedsRowContent/Viewport/Content");
            rowContents[DIAMONDS_TAB] = (RectTransform)transform.Find("MainContent/DiamondsRowContent/Viewport/Content");

            btnTutorialButton = transform.Find("Upgrade Tutorial Button").GetComponent<Button>();
            imgTutorialButton = transform.Find("Upgrade Tutorial Button").GetComponent<Image>();
            imgTutorialCharacter = transform.Find("Upgrade Tutorial Button/Upgrade Tutorial Character").GetComponent<Image>();
            imgTutorialArrow = transform.Find("Upgrade Tutorial Button/Upgrade Tutorial Arrow/tutorial_arrow").GetComponent<Image>();
            imgTutorialBubble = transform.Find("Upgrade Tutorial Button/Upgrade Tutorial Text Bubble").GetComponent<Image>();
            txtTutorialText = transform.Find("Upgrade Tutorial Button/Upgrade Tutorial Text Bubble/Upgrade Tutorial Text").GetComponent<Text>();
            setTutorialContent();

            // The cash tab goes straight to UpdateTabState, which follows the toggle's current
            // isOn. Any other valid index goes through ShowTab, which switches the toggles over.
            // An index outside 0 to 2 falls back to cash.
            if (initialTabIndex > -1 && initialTabIndex < NUM_TABS)
            {
                if (initialTabIndex == CASH_TAB)
                {
                    UpdateTabState(CASH_TAB);
                }
                else
                {
                    ShowTab(initialTabIndex);
                }
            }
            else
            {
                UpdateTabState(CASH_TAB);
            }
        }
        /// <summary>
        /// Picks one of three hint layouts. The first layout applies when OPEN_UPGRADES isn't done,
        /// and it marks that step complete straight away, so the next call (for example from
        /// OnTutorialClicked) moves on. That call shows the arrow layout if FIRST_UPGRADE isn't
        /// done and Cash is at least 250000, and otherwise hides every part.
        /// </summary>
        private void setTutorialContent()
        {
            var util = GameObject.FindObjectOfType<DisplayDataUtil>();

            // Passes the negated Gender flag to choose the full-body avatar.
            imgTutorialCharacter.sprite = util.GetFullBodyAvatar(!GameStateUpdater.Instance.User.Gender);

            var user = GameStateUpdater.Instance.User;
            var empire = GameStateUpdater.Instance.StarterEmpire;
            if (!user.HasCompletedTutorialStep(AuxillaryTutorialStep.OPEN_UPGRADES))
            {
                btnTutorialButton.enabled = true;
                imgTutorialButton.enabled = true;
                imgTutorialCharacter.enabled = true;
                imgTutorialArrow.enabled = false;
                imgTutorialBubble.enabled = true;
                txtTutorialText.enabled = true;

                user.CompleteTutorialStep(AuxillaryTutorialStep.OPEN_UPGRADES);
            }
            else if (!user.HasCompletedTutorialStep(AuxillaryTutorialStep.FIRST_UPGRADE) && empire.Cash >= 250000)
            {
                btnTutorialButton.enabled = true;
                imgTutorialButton.enabled = false;
                imgTutorialCharacter.enabled = true;
                imgTutorialArrow.enabled = true;
                imgTutorialBubble.enabled = true;
                txtTutorialText.enabled = true;

                // Only the arrow layout sets the bubble text here. The first layout keeps whatever
                // text the bubble already holds.
                txtTutorialText.text = "\"Buy some Bigger Pots to triple your Pot Profits in an instant!\"";
            }
            else
            {
                btnTutorialButton.enabled = false;
                imgTutorialButton.enabled = false;
                imgTutorialCharacter.enabled = false;
                imgTutorialArrow.enabled = false;
                imgTutorialBubble.enabled = false;
                txtTutorialText.enabled = false;
            }
        }

        /// <summary>
        /// Builds the buy-all row. It keeps the prefab's name, so ClearRow's lookups by id never
        /// find it, and buying from it leaves the row in place.
        /// </summary>
        private GameObject CreateQuickUpgradeRow(BusinessEmpire empire, int tabIndex)
        {
            GameObject newObj = GameObject.Instantiate(rowPrefab);
            UpgradeRowView view = newObj.GetComponent<UpgradeRowView>();
            view.SetQuickUpgradeRowData(empire);
            Button btnBuy = newObj.transform.Find("BuyButton").GetComponent<Button>();
            Image background = newObj.GetComponent<Image>();
            background.sprite = rowBackgrounds[tabIndex];
            UnityEngine.Events.UnityAction buyAction = new UnityEngine.Events.UnityAction(() =>
            {
                switch (tabIndex)
                {
                    // Buys the next cash upgrade again and again until BuyCashUpgrade returns
                    // false. Each upgrade bought has its row replaced through ClearRow, which
                    // needs a row named with that id under the cash tab.
                    case CASH_TAB:
                        bool isBought = true;
                        while (isBought)
                        {
                            int id = empire.GetNextUpgrade();
                            isBought = empire.BuyCashUpgrade(id);
                            if (isBought)
                            {
                                ClearRow(empire, id, tabIndex, CashUpgradeStats.Get);
                            }
                        }
                        // After the loop, the business panel, if one exists, is told the next
                        // upgrade id.
                        BusinessPanelView businessPanelView = GameObject.FindObjectOfType<BusinessPanelView>();
                        if (businessPanelView)
                        {
                            businessPanelView.OnSetEasyUpgrade(empire.GetNextUpgrade(), true);
                        }

                        break;
                    case SEEDS_TAB:
                        isBought = true;
                        while (isBought)
                        {
                            int id = empire.GetNextSeedUpgrade();
                            double cost = AngelUpgradeStats.Get.getCost(id);
                            // This break leaves the while loop, not the switch. An upgrade is
                            // bought only if it costs no more than 1% of Seed. For example, with
                            // 1,000,000 seeds the limit is 10,000, so a 20,000 upgrade ends the
                            // loop.
                            if (cost > empire.Seed * .01)
                            {
                                break;
                            }
                            isBought = empire.BuySeedsUpgrade(id,true);
                            if (isBought)
                            {
                                ClearRow(empire, id, tabIndex, AngelUpgradeStats.Get);
                            }
                        }
                        break;
                    // The diamonds tab does nothing here. populateContents never creates a quick
                    // row for that tab in any case.
                    default:
                        break;
                }
            });
            btnBuy.onClick.AddListener(buyAction);
            return newObj;
        }

        /// <summary>
        /// Finds the row by its GameObject name, which CreateRow sets to the id. It destroys that
        /// row and appends the next listed upgrade, so the tab keeps the same number of rows.
        /// </summary>
        public void ClearRow(BusinessEmpire empire, int upgradeID, int tabIndex, BaseUpgradeStats stats)
        {
            RectTransform parent = rowContents[tabIndex];
            RemoveRow(parent.Find(upgradeID.ToString()).gameObject);
            AddNewRow(empire, tabIndex, stats);
        }

        /// <summary>
        /// Fills a tab only when UpdateTabState sees that the tab has no children. Any tab index
        /// other than cash or seeds uses the diamond stats.
        /// </summary>
        private void populateContents(int tabIndex)
        {
            Transform parent = rowContents[tabIndex];

            BusinessEmpire empire = GameStateUpdater.Instance.StarterEmpire;

            BaseUpgradeStats stats;
            switch (tabIndex)
            {
                case CASH_TAB:
                    stats = CashUpgradeStats.Get;
                    break;
                case SEEDS_TAB:
                    stats = AngelUpgradeStats.Get;
                    break;
                case DIAMONDS_TAB:
                default:
                    stats = DiamondUpgradeStats.Get;
                    break;
            }

            int shownCount = 1;
            // The bronze manager must be present as a key and also have the value true. The quick
            // row is placed first and is not counted in shownCount.
            if (empire.SpecialManagers.ContainsKey(SpecialManagerType.BRONZE_MANAGER) && empire.SpecialManagers[SpecialManagerType.BRONZE_MANAGER] && tabIndex != DIAMONDS_TAB)
            {
                GameObject newObj = CreateQuickUpgradeRow(empire, tabIndex);
                RectTransform rec = (RectTransform)newObj.transform;
                rec.SetParent(parent, false);
            }

            foreach (int id in stats.GetIDs())
            {
                // Ids that IsListed rejects are skipped without using up a slot.
                if (!IsListed(empire, stats, id)) continue;

                // Create a row for a given ID.
                GameObject instance = CreateRow(empire, tabIndex, stats, id);
                RectTransform rect = (RectTransform)instance.transform;
                rect.SetParent(parent, false);

                // Only show a limited number of upcoming upgrades.
                if (++shownCount >= MAX_SHOWN)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Appends the smallest id greater than every id already shown that the first fill would
        /// show, which keeps rows in ascending order. It does nothing when no such id exists.
        /// </summary>
        private void AddNewRow(BusinessEmpire empire, int tabIndex, BaseUpgradeStats stats)
        {
            Transform contentRowTransform = rowContents[tabIndex];
            // The largest UpgradeID among existing children becomes the lower bound. For example,
            // with rows for ids 3, 5 and 9 and listed ids 10 and 12, max is 9 and id 10 is
            // appended. With no children, max is 0, so only positive ids can qualify.
            int max = 0;
            for (int i = 0; i < contentRowTransform.childCount; i++)
            {
                Transform child = contentRowTransform.GetChild(i);
                // Every child is read, including the quick row. A row just passed to Destroy is
                // still included, because Unity destroys objects at the end of the frame.
                UpgradeRowView next = child.GetComponent<UpgradeRowView>();
                max = Math.Max(next.UpgradeID, max);
            }
            int smallest = int.MaxValue;
            foreach (int id in stats.GetIDs())
            {
                if (max < id && id < smallest && IsListed(empire, stats, id))
                {
                    smallest = id;
                }
            }
            // int.MaxValue marks that no candidate was found, so nothing is added.
            if (smallest == int.MaxValue)
            {
                return;
            }
            GameObject instance = CreateRow(empire, tabIndex, stats, smallest);
            RectTransform rect = (RectTransform)instance.transform;
            rect.SetParent(contentRowTransform, false);
        }

        /// <summary>
        /// A row is listed for an upgrade with a type that has not been purchased already.
        /// </summary>
        private static bool IsListed(BusinessEmpire empire, BaseUpgradeStats stats, int id)
        {
            // Both conditions must hold. Because && short-circuits, IsUpgradeAvailable is never
            // called for ids whose type is NONE.
            return !stats.getUpgradeType(id).Equals(UpgradeType.NONE) && GameStateUpdater.Instance.IsUpgradeAvailable(empire, stats, id);
        }

        /// Returns a GameObject that represents an upgrade row.
        private GameObject CreateRow(BusinessEmpire empire, int tabIndex, BaseUpgradeStats stats, int id)
        {
            // Instantiate a row prefab and assign it the upgrade
            // information.
            GameObject newObj = GameObject.Instantiate(rowPrefab);
            // ClearRow uses this name as the lookup key.
            newObj.name = id.ToString();
            UpgradeRowView view = newObj.GetComponent<UpgradeRowView>();
            view.SetRowData(empire, stats, id);

            // Hook up the onClick for buying.
            Button btnBuy = newObj.transform.Find("BuyButton").GetComponent<Button>();
            Image background = newObj.GetComponent<Image>();
            background.sprite = rowBackgrounds[tabIndex];

            UnityEngine.Events.UnityAction buyAction = new UnityEngine.Events.UnityAction(() =>
            {
                // A diamond purchase only sends a request. The empire is changed later in
                // BuyDiamondUpgradeResponseListener, and this handler neither removes the row nor
                // appends another one.
                if (stats is DiamondUpgradeStats)
                {
                    NetworkConnection.SendMessage(new BuyDiamondUpgrade()
                    {
                        EmpireType = empire.Type,
                        UpgradeId = id
                    });
                }
                else
                {
                    // Applies the purchase locally. The rows change only when it reports success.
                    bool isBought = GameStateUpdater.Instance.BuyUpgrade(empire, stats, id);
                    if (isBought)
                    {
                        if (stats is CashUpgradeStats)
                        {
                            // Buying cash upgrade 1 completes FIRST_UPGRADE, and the hint is then
                            // re-evaluated so the arrow layout is replaced.
                            if (id == 1)
                            {
                                GameStateUpdater.Instance.User.CompleteTutorialStep(AuxillaryTutorialStep.FIRST_UPGRADE);
                                setTutorialContent();
                            }

                            BusinessPanelView businessPanelView = GameObject.FindObjectOfType<BusinessPanelView>();
                            if (businessPanelView)
                            {
                                businessPanelView.OnSetEasyUpgrade(empire.GetNextUpgrade(), true);
                            }
                        }
                        // The row is destroyed before AddNewRow runs, but it stays a child until
                        // the end of the frame. Its id still counts toward the max, and it is
                        // already below any new id.
                        RemoveRow(newObj);
                        AddNewRow(empire, tabIndex, stats);
                    }
                }
            });

            btnBuy.onClick.AddListener(buyAction);
            return newObj;
        }

        /// <summary>
        /// On success, the upgrade is applied to the empire named in the reply, which may differ
        /// from the starter empire. On failure, the not-enough-diamonds prefab is shown, and the
        /// log line includes the stats object's text form.
        /// </summary>
        private void BuyDiamondUpgradeResponseListener(GruntConnection connection, BuyDiamondUpgradeResponse message)
        {
            if (message.Success)
            {
                BusinessEmpire empire = GameStateUpdater.GetEmpire(message.EmpireType);
                GameStateUpdater.Instance.BuyUpgrade(empire, DiamondUpgradeStats.Get, message.UpgradeId);
            }
            else
            {
                ScreenManager screenManager = GameObject.FindObjectOfType<ScreenManager>();
                screenManager.ShowUIPrefab(screenManager.notEnoughDiamondsPrefab, true);
                Debug.Log("Failed to buy upgrade " + DiamondUpgradeStats.Get + ", id=" + message.UpgradeId);
            }
        }

        /// Remove a row from the ScrollView
        private void RemoveRow(GameObject obj)
        {
            Destroy(obj);
        }

        /// <summary>
        /// Does nothing if the target toggle is already on. Otherwise it turns off and refreshes
        /// every other active tab, so their panels hide and their labels dim, and then turns on and
        /// refreshes the target tab.
        /// </summary>
        public void ShowTab(int tabIndex)
        {
            if (toggles[tabIndex].isOn)
            {
                return;
            }

            for (int i = 0; i < toggles.Length; i++)
            {
                if (i == tabIndex) continue;

                if (toggles[i].isOn)
                {
                    toggles[i].isOn = false;
                    UpdateTabState(i);
                }
            }

            toggles[tabIndex].isOn = true;
            UpdateTabState(tabIndex);
        }

        /// <summary>
        /// Reads isOn without changing it. An off tab is hidden and its label alpha drops to 0.5.
        /// An on tab is filled if it has no rows, then shown with full alpha. Rows built once stay
        /// in place across tab switches, and a tab whose rows have all been destroyed is filled
        /// again the next time it is shown.
        /// </summary>
        private void UpdateTabState(int tabIndex)
        {
            if (!toggles[tabIndex].isOn)
            {
                contents[tabIndex].SetActive(false);
                Text label = toggles[tabIndex].transform.Find("Label").GetComponent<Text>();
                label.color = new Color(label.color.r, label.color.g, label.color.b, 0.5f);
            }
            else
            {
                if (rowContents[tabIndex].childCount == 0)
                {
                    populateContents(tabIndex);
                }

                contents[tabIndex].SetActive(true);
                Text label = toggles[tabIndex].transform.Find("Label").GetComponent<Text>();
                label.color = new Color(label.color.r, label.color.g, label.color.b, 1);
            }
        }

        /// <summary>
        /// These three click handlers only apply each tab's current isOn. None of them changes a
        /// toggle.
        /// </summary>
        public void OnCashButtonClicked()
        {
            UpdateTabState(CASH_TAB);
        }

        public void OnSeedsButtonClicked()
        {
            UpdateTabState(SEEDS_TAB);
        }

        public void OnDiamondsButtonClicked()
        {
            UpdateTabState(DIAMONDS_TAB);
        }

        /// <summary>
        /// Uses the ScreenManager singleton rather than searching the scene.
        /// </summary>
        public void ClosePopup()
        {
            ScreenManager.Instance.PopScreen();
        }

        /// <summary>
        /// Must be called before Start runs, because Start reads the value once.
        /// </summary>
        public void SetInitialTab(int tabIndex)
        {
            this.initialTabIndex = tabIndex;
        }

        /// <summary>
        /// Runs the hint selection again. After the first hint, OPEN_UPGRADES is already complete,
        /// so this call either shows the arrow layout or hides the hint.
        /// </summary>
        public void OnTutorialClicked()
        {
            setTutorialContent();
        }
    }
}
