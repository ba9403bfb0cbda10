/*
 * Fills a popup's child texts and icon to report the result of a diamond upgrade, and closes it
 * through the scene's ScreenManager. SetData formats the amount once with LargeNumberHelper, then
 * picks header, tooltip and amount wording from the upgrade type. ClosePopup pops the top screen.
 */
using GalneZa.Pebble.Client.Messages;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.Util;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;
using UnityEngine.UI;

namespace GalneZa.Pebble.Client.Assets.Code.UI
{
	public class BuyDiamondUpgradePopupView : MonoBehaviour
	{
		public BuyDiamondUpgradePopupView()
		{
		}

		private void Start()
		{
		}

		public void SetData(double amountGained, UpgradeType upgradeType)
		{
			Text textHeader = transform.Find("BuyDiamondUpgradeHeader").GetComponent<Text>();
			Text textTooltip = transform.Find("BuyDiamondUpgradeText").GetComponent<Text>();
			Text textAmount = transform.Find("BuyDiamondUpgradeAmount").GetComponent<Text>();
			Image imageIcon = transform.Find("BuyDiamondUpgradeImage").GetComponent<Image>();

			string unit;
			string valueStr = LargeNumberHelper.toString(amountGained, LargeNumberHelper.MILLION, true, out unit);
			// This dollar-prefixed text is the default; the harvest and multiplier cases below
			// overwrite it, and both day purchases keep it.
			textAmount.text = '$' + valueStr + " " + unit;


			// An upgrade type not listed here keeps the dollar amount and whatever header and
			// tooltip the prefab already shows.
			switch(upgradeType)
			{
			case UpgradeType.DIAMOND_HARVEST:
				textHeader.text = "Diamond Harvest!";
				textTooltip.text = "Seeds Collected from Harvest:";
				textAmount.text = valueStr + " " + unit + " Seeds";
				break;
			case UpgradeType.BUY_1_DAY:
				textHeader.text = "It's 1 Day In The Future!";
				textTooltip.text = "Earned while you were out:";
				break;
			case UpgradeType.BUY_1_WEEK:
				textHeader.text = "It's 1 Week In The Future!";
				textTooltip.text = "Earned while you were out:";
				break;
			case UpgradeType.TOTAL_CASH_MULTIPLIER:
				textHeader.text = "Profits Permanently Increased!";
				textTooltip.text = "Total Diamond Multiplier:";
				// The cast truncates, so an amountGained of 2.7 shows "All Profits x2".
				textAmount.text = "All Profits x" + (int)amountGained;
				break;
			}
			// The icon is loaded for every type, including those with no case above.
			imageIcon.sprite = Resources.Load<Sprite>(DisplayDataUtil.GetUpgradeIconPath(upgradeType));
		}
		
		public void ClosePopup()
		{
			ScreenManager screenManager = FindObjectOfType<ScreenManager>();
			screenManager.PopScreen ();
		}
	}
}
