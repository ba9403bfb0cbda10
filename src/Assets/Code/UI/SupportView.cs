/*
 * Handles the support screen's buttons: closing the screen, opening the FAQ page, and starting a
 * prefilled email for payment issues or bug reports. Both email handlers add the same footer with
 * the user id, platform, OS and local time, escape the subject and body, and open a mailto link.
 */
using UnityEngine;
using GalneZa.Pebble.Client.State;
using System;

namespace GalneZa.Pebble.Client.Assets.Code.UI
{
    class SupportView : MonoBehaviour
    {
        public SupportView()
        {

        }

        void Start()
        {

        }

        void Update()
        {

        }

        public void CloseScreenClicked()
        {
            // FindObjectOfType returns null when no ScreenManager is active, and PopScreen would
            // then throw NullReferenceException.
            ScreenManager screenManager = UnityEngine.Object.FindObjectOfType<ScreenManager>();
            screenManager.PopScreen();
        }

        public void OnAccountRecoveryClicked()
        {
        }

        public void OnFaqClicked()
        {
            Application.OpenURL(Constants.FAQ_ADDRESS);
        }

        private string getTimeString()
        {
            // Uses the local device time with a 24-hour, unpadded hour; the / in the pattern is
            // replaced by the current culture's date separator.
            return DateTime.Now.ToString("MM/dd/yy H:mm:ss");
        }

        public void OnPaymentIssuesClicked()
        {
            string emailAddress = Constants.PAYMENT_EMAIL_ADDRESS;
            string subject = EscapeURL(Constants.PAYMENT_EMAIL_SUBJECT);

            // The leading blank lines leave room for the player to type above the marker line.
            string body = "\n\n\n\n\n\n\n" +
                          "--- Do not modify below this line ---\n" +
                          "UserID: " + GameStateUpdater.Instance.User.Id + "\n" +
                          "Platform: " + Application.platform + "\n" +
                          "Device OS Version: " + SystemInfo.operatingSystem + "\n" +
                          "Local Time: " + getTimeString() + "\n" +
                          "--------------------\n";

            body = EscapeURL(body);

            // Subject and body are escaped separately, so an & or = inside them cannot split the
            // mailto query.
            Application.OpenURL("mailto:" + emailAddress + "?subject=" + subject + "&body=" + body);
        }

        public void OnReportBugClicked()
        {
            string emailAddress = Constants.BUG_EMAIL_ADDRESS;
            string subject = EscapeURL(Constants.BUG_EMAIL_SUBJECT);

            string body = "\n\n\n\n\n\n\n" +
                          "--- Do not modify below this line ---\n" +
                          "UserID: " + GameStateUpdater.Instance.User.Id + "\n" +
                          "Platform: " + Application.platform + "\n" +
                          "Device OS Version: " + SystemInfo.operatingSystem + "\n" +
                          "Local Time: " + getTimeString() + "\n" +
                          "--------------------\n";

            body = EscapeURL(body);

            Application.OpenURL("mailto:" + emailAddress + "?subject=" + subject + "&body=" + body);
        }

        private string EscapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }
    }
}
