namespace GalneZa.Pebble.Client.Tutorial
{
    /// <summary>
    /// One-off tutorial steps outside the main tutorial; each is kept as a UserFlag.
    /// </summary>
    public enum AuxillaryTutorialStep
    {
        OPEN_UNLOCKS,
        OPEN_MANAGERS,
        OPEN_UPGRADES,
        OPEN_SEEDS_1,
        OPEN_SEEDS_2,
        OPEN_SEEDS_3,
        FIRST_MANAGER,
        FIRST_UPGRADE,
        FIRST_PRESTIGE
    }
}
