namespace GalneZa.Pebble.Client
{
    /// <summary>
    /// The screens ScreenManager keeps track of for the back key.
    /// </summary>
    public enum ScreenEnum
    {
        MAIN_SCREEN,
        GROWTHUNLOCKSCREEN,
        HARVESTSCREEN,
        HARVESTPOPUPSCREEN,
        STORESCREEN,
        PROFILESCREEN
    }
}
