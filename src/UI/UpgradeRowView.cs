/*
 * Drives one row of an upgrades list. Awake caches the child widgets, SetRowData or
 * SetQuickUpgradeRowData fills them, and UpdateEnabledState, polled from Start, decides whether
 * the buy button can be used. A row shows a cash, seed or diamond upgrade, each with its own cost
 * wording and enabling rule, or the special quick-upgrade row marked by id -1. An enabled row also
 * records, per currency, the highest upgrade id seen enabled.
 */
using UnityEngine;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.Client.Util;
using UnityEngine.UI;
using GalneZa.Pebble.GameServerNotifications.Messages;
using GalneZa.Pebble.Client.Assets.Code.Data;

namespace GalneZa.Pebble.Client.UI
{
    public class UpgradeRowView : MonoBehaviour
    {
        private Image iconImage;
        private Text titleText;
        private Text descriptionText;
        private Text costText;
        private Text costDenominationText;

        private Button buyButton;
        private Text buyButtonText;
        private Image backgroundImage;

        /// <summary>
        /// Reads -1 for the quick-upgrade row.
        /// </summary>
        public int UpgradeID
        {
            get
            {
                return upgradeID;
            }
        }

        private BusinessEmpire empire;
        private Data.BaseUpgradeStats stats;
        private int upgradeID;

        /// <summary>
        /// Starts as true, so a row that is enabled on its first check keeps the prefab's look;
        /// only a change of state repaints the button and background.
        /// </summary>
        private bool prevEnabledState = true;

        public UpgradeRowView()
        {
        }

        void Awake()
        {
            // Each lookup needs a child with exactly this name or path; a missing child makes Find
            // return null and the GetComponent call throw.
            iconImage = transform.Find("Icon").GetComponent<Image>();
            titleText = transform.Find("Title").GetComponent<Text>();
            descriptionText = transform.Find("Description").GetComponent<Text>();
            costText = transform.Find("Cost").GetComponent<Text>();
            costDenominationText = transform.Find("CostDenomination").GetComponent<Text>();
            buyButton = transform.Find("BuyButton").GetComponent<Button>();
            buyButtonText = transform.Find("BuyButton/Text").GetComponent<Text>();
            backgroundImage = GetComponent<Image>();
        }

        void Start()
        {
            // Starts after 0.25 s and repeats every 0.25 s; the method is named by a string, so
            // renaming UpdateEnabledState breaks this without a compile error.
            InvokeRepeating("UpdateEnabledState", 0.25f, 0.25f);
        }

        public void SetRowData(BusinessEmpire empire, BaseUpgradeStats stats, int upgradeID)
        {
            this.empire = empire;
            this.stats = stats;
            this.upgradeID = upgradeID;
            UpgradeType upgradeType = stats.getUpgradeType(upgradeID);

            // Icon
            iconImage.sprite = Resources.Load<Sprite>(DisplayDataUtil.GetUpgradeIconPath(upgradeType));

            // Title
            titleText.text = stats.getUpgradeName(upgradeID);

            // Description
            descriptionText.text = Strings.GetUpgradeDescription(stats, upgradeID);

            // Cost
            string suffix;
            // The number text and its magnitude suffix come back separately, and the suffix is
            // shown in costDenominationText.
            string costs = LargeNumberHelper.toString(stats.getCost(upgradeID), LargeNumberHelper.MILLION, true, out suffix);

            if (stats is CashUpgradeStats)
            {
                // cash Cost
                costText.text = '$' + costs;
            }
            else if (stats is AngelUpgradeStats)
            {
                // Seed upgrade
                if (string.IsNullOrEmpty(suffix))
                {
                    if (stats.getCost(upgradeID) == 1)
                    {
                        costText.text = costs + " Seed";
                    }
                    else
                    {
                        costText.text = costs + " Seeds";
                    }
                }
                else
                {
                    costText.text = costs;
                    suffix += " Seeds";
                }
            }
            else if(stats is DiamondUpgradeStats)
            {
                // Diamond Upgrade
                costText.text = costs + " Diamonds";
            }

            // Cash and diamond rows show the suffix as is; a stats type that no branch above
            // matches leaves costText as it was.
            costDenominationText.text = suffix;

            UpdateEnabledState();
        }

        public void SetQuickUpgradeRowData(BusinessEmpire empire)
        {
            this.empire = empire;
            // -1 is the marker that UpdateEnabledState always treats as enabled; stats keeps
            // whatever value it already held.
            this.upgradeID = -1;

            // Icon
            iconImage.sprite = DisplayDataUtil.GetManagerIcon(22);

            // Title
            titleText.text = "Quick Upgrade";

            // Description
            descriptionText.text = "Purchase All Helpful Upgrades";

            // Cost
            costText.text = string.Empty;

            costDenominationText.text = string.Empty;

            UpdateEnabledState();
        }

        public void UpdateEnabledState()
        {
            bool enabled = false;

            // The quick-upgrade row is always enabled, diamond upgrades follow their own
            // conditions below, and every other stats type depends on whether the empire can pay.
            if (upgradeID == -1)
            {
                enabled = true;
            }
            else if (stats is DiamondUpgradeStats)
            {
                UpgradeType upgradeType = stats.getUpgradeType(upgradeID);
                switch (upgradeType)
                {
                    case UpgradeType.COLLECT_SEEDS:
                        // Enabled only when at least one seed is available to collect.
                        if (PrestigeStats.CalculateAvailableSeeds(empire) >= 1)
                        {
                            enabled = true;
                        }
                        else
                        {
                            enabled = false;
                        }
                        break;

                    case UpgradeType.TIME_COLLECT_DAY:
                    case UpgradeType.TIME_COLLECT_WEEK:
                        enabled = false;
                        // Enabled as soon as the empire owns any manager with id 0 through 32
                        // inclusive. Diamond types not listed in this switch stay disabled.
                        for (int i = 0; i <= 32; i++)
                        {
                            if (empire.HasManager(i))
                            {
                                enabled = true;
                                break;
                            }
                        }
                        break;

                    case UpgradeType.ALL_BUSINESS_PROFITS:
                        enabled = true;
                        break;
                }
            }
            else
            {
                enabled = GameStateUpdater.Instance.HasResourcesForUpgrade(empire, stats, upgradeID);
            }

            if (enabled)
            {
                // The stored id only ever rises: if 4 is stored and row 7 is enabled, it becomes
                // 7, while row 3 leaves it at 4.
                PrefType pref = PrefType.None;
                if (stats is CashUpgradeStats)
                {
                    pref = PrefType.LastCashUpgradeViewed;
                }
                else if (stats is AngelUpgradeStats)
                {
                    pref = PrefType.LastSeedUpgradeViewed;
                }
                else if (stats is DiamondUpgradeStats)
                {
                    pref = PrefType.LastDiamondUpgradeViewed;
                }

                // Rows with no matching stats type record nothing.
                if (pref != PrefType.None)
                {
                    int lastUpgradeViewed = PreferencesManager.GetInt(pref);
                    if (lastUpgradeViewed < upgradeID)
                    {
                        PreferencesManager.SetInt(pref, upgradeID);
                    }
                }
            }

            if (enabled == prevEnabledState)
            {
                // Nothing has changed, move on
                prevEnabledState = enabled;
                return;
            }

            // Update button state
            prevEnabledState = enabled;
            if (enabled)
            {
                buyButton.interactable = true;
                // Only the alpha changes, so the prefab's text colour is kept; disabled rows drop
                // to 0.75 alpha with a light grey background.
                buyButtonText.color = new Color(buyButtonText.color.r, buyButtonText.color.g, buyButtonText.color.b, 1f);
                backgroundImage.color = new Color(1f, 1f, 1f, 1f);
            }
            else
            {
                buyButton.interactable = false;
                buyButtonText.color = new Color(buyButtonText.color.r, buyButtonText.color.g, buyButtonText.color.b, 0.75f);
                backgroundImage.color = new Color(0.9f, 0.9f, 0.9f, 1f);
            }
        }

        void Update()
        {
        }
    }
}
