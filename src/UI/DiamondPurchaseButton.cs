/*
 * Holds a purchasable SKU with its two labels; UpdateText writes the localized diamond quantity
 * and shows the given price string unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using GalneZa.Pebble.Client.Assets.Code.UI;

namespace GalneZa.Pebble.Client.UI
{
	public class DiamondPurchaseButton : MonoBehaviour
	{
		public PurchaseIAPProducts.SkuAvailbale Sku;
		public Text quantityText;
		public Text priceText;

		public void UpdateText(int diamonds, string price)
		{
			quantityText.text = Strings.Get("DIAMOND_QUANTITY", diamonds);
			priceText.text = price;
		}
	}
}
