/*
 * Confirmation popup for spending seeds on either a manager or a seeds upgrade, chosen by SetData
 * before the player answers. Yes tries the purchase on the starter empire and, only if it
 * succeeds, notifies the matching screen view if one is open. Both buttons then close the popup.
 */
using UnityEngine;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.GameServerNotifications.Messages;
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.Client.Util;

namespace GalneZa.Pebble.Client.UI
{
    public class SeedSpendPopupView : MonoBehaviour
    {
        private bool bManager { get; set; }
        private int nItemID { get; set; }

        public SeedSpendPopupView()
        {

        }

        void Start()
        {
        }

        public void OnYesPressed()
        {
            BusinessEmpire empire = GameStateUpdater.Instance.StarterEmpire;


            // Without an earlier SetData call the fields default to false and 0, so Yes would try
            // to buy seeds upgrade 0.
            if(bManager)
            {
                if (empire.BuyManager(nItemID, true))
                {
                    ManagersScreenView managerView = Object.FindObjectOfType<ManagersScreenView>();
                    if(managerView)
                        managerView.ManagerSuccessfullyPurchased(empire, nItemID);
                }
            }
            else
            {
                if (empire.BuySeedsUpgrade(nItemID,true))
                {
                    UpgradesScreenView upgradesView = Object.FindObjectOfType<UpgradesScreenView>();
                    if(upgradesView)
                        upgradesView.ClearRow(empire, nItemID, UpgradesScreenView.SEEDS_TAB, AngelUpgradeStats.Get);
                }
            }

            // Runs whether or not the purchase succeeded.
            ScreenManager.Instance.PopScreen();
        }

        public void OnNoPressed()
        {
            ScreenManager.Instance.PopScreen();
        }

        public void SetData(bool isManager, int itemID)
        {
            bManager = isManager;
            nItemID = itemID;
        }
    }
}
