namespace GalneZa.Pebble.Client
{
    /// <summary>
    /// The diamond packs sold in the app store.
    /// </summary>
    public class PurchaseIAPProducts
    {
        public enum SkuAvailbale
        {
            DIAMONDS_SMALL,
            DIAMONDS_MEDIUM,
            DIAMONDS_LARGE
        }
    }
}
