using UnityEngine;
using UnityEngine.UI;

namespace GalneZa.Pebble.Client.Assets.Code.UI
{
    /// <summary>
    /// The buy multiplier button: each click steps through 1, 10, 100 and Max, then back to 1, and
    /// hands the new multiplier to the business panel.
    /// </summary>
    public class MultiplierButtonView : MonoBehaviour
    {
        /// <summary>
        /// -1 stands for Max: as many as the cash buys.
        /// </summary>
        private static readonly int[] MULTIPLIERS = { 1, 10, 100, -1 };

        private int multiplierIndex;
        private Text txtMultiplier;

        public int Multiplier
        {
            get { return MULTIPLIERS[multiplierIndex]; }
        }

        private void Start()
        {
            txtMultiplier = GetComponentInChildren<Text>();
            UpdateText();
        }

        public void OnMultiplierClicked()
        {
            multiplierIndex = (multiplierIndex + 1) % MULTIPLIERS.Length;
            UpdateText();
            BusinessPanelView businessPanelView = FindObjectOfType<BusinessPanelView>();
            if (businessPanelView)
            {
                businessPanelView.OnBuyMultiplierUpdated();
            }
        }

        private void UpdateText()
        {
            txtMultiplier.text = Multiplier == -1 ? Strings.Get("MULTIPLIER_MAX") : Strings.Get("MULTIPLIER", Multiplier);
        }
    }
}
