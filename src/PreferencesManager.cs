using UnityEngine;

/// <summary>
/// The preferences kept on the device.
/// </summary>
public enum PrefType
{
    None = 0,
    NextUpgradeTabToOpen,
    ViewedPrestigeFlag,
    LastCashManagerViewed,
    LastCashUpgradeViewed,
    LastSeedUpgradeViewed,
    LastDiamondUpgradeViewed
}

/// <summary>
/// Device preferences over PlayerPrefs, keyed by the PrefType name. An unset int reads as 0.
/// </summary>
public static class PreferencesManager
{
    public static int GetInt(PrefType type)
    {
        return PlayerPrefs.GetInt(type.ToString(), 0);
    }

    public static void SetInt(PrefType type, int value)
    {
        PlayerPrefs.SetInt(type.ToString(), value);
    }

    public static bool GetBool(PrefType type)
    {
        return GetInt(type) != 0;
    }

    public static void SetBool(PrefType type, bool value)
    {
        SetInt(type, value ? 1 : 0);
    }

    public static void DeleteKey(PrefType type)
    {
        PlayerPrefs.DeleteKey(type.ToString());
    }

    /// <summary>
    /// A prestige resets managers, cash and seed upgrades, so their highlights and the harvest
    /// suggestion show again. Diamond upgrades survive a prestige and keep theirs.
    /// </summary>
    public static void ClearFlagsOnPrestige()
    {
        DeleteKey(PrefType.ViewedPrestigeFlag);
        DeleteKey(PrefType.LastCashManagerViewed);
        DeleteKey(PrefType.LastCashUpgradeViewed);
        DeleteKey(PrefType.LastSeedUpgradeViewed);
    }
}
