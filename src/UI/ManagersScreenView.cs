/*
 * Builds the managers list when the screen starts and keeps it in step with purchases. Start reads
 * the starter empire from GameStateUpdater, makes one row per manager id it has not hired, parents
 * each row under the scroll content and marks the OPEN_MANAGERS tutorial step. Each row's buy
 * button asks the empire to buy that manager. When the purchase completes,
 * ManagerSuccessfullyPurchased removes the row by its id-named object and marks FIRST_MANAGER. It
 * relies on rowContent, which Start sets.
 */
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.Tutorial;
using GalneZa.Pebble.Client.Util;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;
using UnityEngine.UI;

namespace GalneZa.Pebble.Client.UI
{
    /// <summary>
    /// The managers screen: a row for every manager not yet hired, with its name, description,
    /// cost and hire button.
    /// </summary>
    public class ManagersScreenView : MonoBehaviour
    {
        public GameObject rowPrefab;

        private RectTransform rowContent;

        void Start()
        {
            // ManagerSuccessfullyPurchased searches this field, so it has to be set before any
            // row's button can be clicked.
            rowContent = (RectTransform)transform.Find("MainContent/Viewport/Content");

            BusinessEmpire empire = GameStateUpdater.Instance.StarterEmpire;
            // SetParent adds each row as the last child, so rows appear in the order GetIDs
            // returns them.
            foreach (int id in ManagerStats.GetIDs())
            {
                if (!empire.HasManager(id))
                {
                    RectTransform rect = (RectTransform)CreateRow(empire, id).transform;
                    // Passing false keeps the prefab's local size and position values instead of
                    // its world placement.
                    rect.SetParent(rowContent, false);
                }
            }

            // This runs on every Start, not only the first time the screen opens.
            GameStateUpdater.Instance.User.CompleteTutorialStep(AuxillaryTutorialStep.OPEN_MANAGERS);
        }

        private GameObject CreateRow(BusinessEmpire empire, int id)
        {
            GameObject newObj = GameObject.Instantiate(rowPrefab);
            // ManagerSuccessfullyPurchased finds the row by this name.
            newObj.name = id.ToString();
            newObj.transform.Find("Title").GetComponent<Text>().text = ManagerStats.getManagersName(id);
            newObj.transform.Find("Description").GetComponent<Text>().text = ManagerStats.getManagersDescription(id);

            string unit;
            // The cost text is the shortened number followed by its unit suffix.
            string cost = LargeNumberHelper.toString(ManagerStats.getCost(id), out unit);
            Text costText = newObj.transform.Find("Cost").GetComponent<Text>();
            if (ManagerStats.getCostType(id) == BusinessResourceType.SEED)
            {
                costText.text = cost + " " + unit + " " + Strings.Get("SEEDS");
            }
            else
            {
                costText.text = Strings.Get("CASH_FORMAT", cost) + " " + unit;
                // Like an upgrade row, an affordable cash manager counts as viewed, so the
                // managers button stops highlighting it.
                if (empire.HasResourcesForManager(id) && PreferencesManager.GetInt(PrefType.LastCashManagerViewed) < id)
                {
                    PreferencesManager.SetInt(PrefType.LastCashManagerViewed, id);
                }
            }

            Button btnBuy = newObj.transform.Find("BuyButton").GetComponent<Button>();
            // The handler captures this call's id and empire, so each row buys its own manager.
            btnBuy.onClick.AddListener(() =>
            {
                // A seed-priced manager may ask for confirmation first; the popup then calls
                // ManagerSuccessfullyPurchased itself.
                if (empire.BuyManager(id, false))
                {
                    ManagerSuccessfullyPurchased(empire, id);
                }
            });
            return newObj;
        }

        public void ManagerSuccessfullyPurchased(BusinessEmpire empire, int managerID)
        {
            // Only the purchased row is destroyed; the other rows stay as they were.
            Destroy(rowContent.Find(managerID.ToString()).gameObject);
            GameStateUpdater.Instance.User.CompleteTutorialStep(AuxillaryTutorialStep.FIRST_MANAGER);
        }

        public void ClosePopup()
        {
            // Pops the top screen from ScreenManager's stack.
            ScreenManager.Instance.PopScreen();
        }
    }
}
