using UnityEngine;
using GalneZa.Pebble.Client.State;

namespace GalneZa.Pebble.Client.UI
{
    public class RateAppPopupView : MonoBehaviour
    {
        public RateAppPopupView()
        {

        }

        void Start()
        {
        }

        public void OnYesPressed()
        {
            // Closing the popup first is safe because the rest of this method still runs; the
            // object is only removed at the end of the frame.
            ScreenManager.Instance.PopScreen();

            // Opens the store page for this bundle identifier, then grants the reward without
            // waiting for any confirmation from the store.
            Application.OpenURL("market://details?id=" + TrackedBundleVersion.bundleIdentifier);

            GameStateUpdater.Instance.StarterEmpire.Cash += 1000000;
        }

        public void OnNoPressed()
        {
            ScreenManager.Instance.PopScreen();
        }
    }
}
