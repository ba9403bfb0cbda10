using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.Client.Util;
using GalneZa.Pebble.GameServerNotifications.Messages;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GalneZa.Pebble.Client.Assets.Code.UI
{
    /// <summary>
    /// Popup shown on return, with the time away and the cash earned meanwhile.
    /// </summary>
    public class WelcomeBackPopupView : MonoBehaviour
    {
        private AudioSource startupSound;

        private void Start()
        {
            if (ProfileView.IsSoundEnabled())
            {
                startupSound = GameObject.Find("Bong Sound").GetComponent<AudioSource>();
                startupSound.Play();
            }
        }

        /// <summary>
        /// Set all of the text in WelcomeBackPopup
        /// </summary>
        /// <param name="ticksElapsed">Ticks that we've been away from the game</param>
        /// <param name="cashGained">Cash that we gained since last time we played</param>
        public void SetData(long ticksElapsed, double cashGained)
        {
            // Called after instantiation with the offline duration and earnings; the text lookups
            // assume these child names exist.
            Text timeAway = transform.Find("TimeAway").GetComponent<Text>();
            Text cashText = transform.Find("CashText").GetComponent<Text>();
            Text cashDenom = transform.Find("CashDenomination").GetComponent<Text>();

            timeAway.text = Strings.Get("TIME_AWAY", Strings.FormatTimeLeftExtended(ticksElapsed, 3));

            string denom;
            string amt = LargeNumberHelper.toString(cashGained, out denom);

            cashText.text = '$' + amt;
            cashDenom.text = denom;

            Text flavorText = transform.Find("FlavorText").GetComponent<Text>();
            Text signature = transform.Find("Signature").GetComponent<Text>();
            Image portraitBackground = transform.Find("PortraitBackground").GetComponent<Image>();

            // Change portrait to a certain manager based on which managers you have.

            // List for adding the managers you have
            List<int> validManagers = new List<int>();

            // Check through all managers
            for (int i = 0; i <= 32; i++)
            {
                switch (ManagerStats.getManagerType(i))
                {
                    case ManagerType.OPERATIONS_MANAGER: // If you own a senior, they're valid
                        // Throws if the business type is not a key in Businesses.
                        if (GameStateUpdater.Instance.StarterEmpire.Businesses[ManagerStats.getBusinessType(i)].HasManager)
                        {
                            validManagers.Add(i);
                        }
                        break;
                    case ManagerType.ACCOUNTANT: // If you own a bookkeeper, they're valid
                        if (GameStateUpdater.Instance.StarterEmpire.Businesses[ManagerStats.getBusinessType(i)].HasAccountant)
                        {
                            validManagers.Add(i);
                        }
                        break;
                    case ManagerType.DISCOUNTER: // If you own an optimizer, they're valid
                        if (GameStateUpdater.Instance.StarterEmpire.Businesses[ManagerStats.getBusinessType(i)].HasDiscounter)
                        {
                            validManagers.Add(i);
                        }
                        break;
                    case ManagerType.SPECIAL: // If you own the bronze manager, he is valid
                        SpecialManagerType specialType = ManagerStats.getSpecialManagerType(i);
                        // Only the presence of the key is checked, not its value.
                        if (specialType != SpecialManagerType.NONE && GameStateUpdater.Instance.StarterEmpire.SpecialManagers.ContainsKey(specialType))
                        {
                            validManagers.Add(i);
                        }
                        break;
                    default:
                        break;
                }
            }

            // Random.Range with ints excludes the maximum. An empty list makes this Range(0,0),
            // which returns 0, so the index throws.
            int managerID = validManagers[Random.Range(0, validManagers.Count)];

            signature.text = "-" + ManagerStats.getManagersName(managerID);
            flavorText.text = ManagerStats.getManagerQuote(managerID);

            portraitBackground.sprite = DisplayDataUtil.GetManagerIcon(managerID);
        }

        /// <summary>
        /// Necessary in order to close the popup when the OK button is clicked.
        /// </summary>
        public void ClosePopup()
        {
            ScreenManager screenManager = GameObject.FindObjectOfType<ScreenManager>();
            screenManager.PopScreen();
        }
    }
}
