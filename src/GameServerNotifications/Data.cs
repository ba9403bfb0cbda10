/*
 * Plain property classes that nest into one save tree: SaveData holds UserSaveData, which splits
 * into UserInfo and UserExtra, and BusinessEmpiresData, whose Starter empire holds a
 * BusinessEmpireBasicData with a BusinessData per business. None of the classes has logic. Each
 * constructor builds its child objects, so a new SaveData can be walked down to any dictionary or
 * list without null checks. Enum properties start at value 0, such as MALE for Gender and
 * CHOOSE_AVATAR for MainTutorialStep.
 */
using System;
using System.Collections.Generic;
using GalneZa.Pebble.Client;

namespace GalneZa.Pebble.GameServerNotifications.Messages
{
    // The data objects that the server and the client exchange. Collections are created with the
    // object, and every time starts at Constants.DEFAULT_GRUNT_DATETIME, which reads as "never".

    public class BasicUserInfo
    {
        public string Name { get; set; }
        /// <summary>
        /// Milliseconds since the Java epoch.
        /// </summary>
        public long UserLastActive { get; set; }
    }

    /// <summary>
    /// Diamonds here is a plain count; UserExtra.Resources can also hold ResourceType.DIAMONDS, and
    /// these classes do nothing to keep the two equal.
    /// </summary>
    public class UserInfo
    {
        public UserInfo()
        {
            BasicInfo = new BasicUserInfo();
            CreationTime = Constants.DEFAULT_GRUNT_DATETIME;
            LastLoginTime = Constants.DEFAULT_GRUNT_DATETIME;
        }

        public BasicUserInfo BasicInfo { get; set; }
        public int Diamonds { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastLoginTime { get; set; }
    }

    /// <summary>
    /// Keyed collections of per-user values; Settings, ABGroups and ProductPurchases use free
    /// string keys, so a misspelled key becomes a separate entry rather than an error.
    /// </summary>
    public class UserExtra
    {
        public UserExtra()
        {
            Resources = new Dictionary<ResourceType, double>();
            Flags = new Dictionary<UserFlag, bool>();
            Counts = new Dictionary<UserCount, int>();
            ABGroups = new Dictionary<string, int>();
            Settings = new Dictionary<string, int>();
            ProductPurchases = new Dictionary<string, int>();
            Times = new Dictionary<UserTime, DateTime>();
            LoginDays = new List<DateTime>();
        }

        public Gender Gender { get; set; }
        public MainTutorialStep MainTutorialStep { get; set; }
        public Dictionary<ResourceType, double> Resources { get; set; }
        public Dictionary<UserFlag, bool> Flags { get; set; }
        public Dictionary<UserCount, int> Counts { get; set; }
        public Dictionary<string, int> ABGroups { get; set; }
        public Dictionary<string, int> Settings { get; set; }
        public Dictionary<string, int> ProductPurchases { get; set; }
        public Dictionary<UserTime, DateTime> Times { get; set; }
        public List<DateTime> LoginDays { get; set; }
    }

    public class UserSaveData
    {
        public UserSaveData()
        {
            Info = new UserInfo();
            Extra = new UserExtra();
        }

        public UserInfo Info { get; set; }
        public UserExtra Extra { get; set; }
    }

    /// <summary>
    /// Per-business state; Count and FreeCount are separate ints, and the three hire flags start
    /// false, so a new business has no manager, accountant or discounter.
    /// </summary>
    public class BusinessData
    {
        public BusinessData()
        {
            LastActivated = Constants.DEFAULT_GRUNT_DATETIME;
        }

        public int Count { get; set; }
        public int FreeCount { get; set; }
        public DateTime LastActivated { get; set; }
        public bool HasManager { get; set; }
        public bool HasAccountant { get; set; }
        public bool HasDiscounter { get; set; }
    }

    public class BusinessEmpireBasicData
    {
        public BusinessEmpireBasicData()
        {
            // Businesses is keyed by BusinessType, whose aliases share values, so LEMONADE and
            // GROW_POT (both 1) read and write the same entry.
            Businesses = new Dictionary<BusinessType, BusinessData>();
            Resources = new Dictionary<BusinessResourceType, double>();
            SpecialManagers = new Dictionary<SpecialManagerType, bool>();
            CashUpgrades = new List<int>();
            SeedUpgrades = new List<int>();
        }

        public Dictionary<BusinessType, BusinessData> Businesses { get; set; }
        public Dictionary<BusinessResourceType, double> Resources { get; set; }
        public Dictionary<SpecialManagerType, bool> SpecialManagers { get; set; }
        public List<int> CashUpgrades { get; set; }
        public List<int> SeedUpgrades { get; set; }
    }

    /// <summary>
    /// Type starts at STARTER, the only EmpireType value, and WatchedAdCount starts at 0.
    /// </summary>
    public class BusinessEmpireData
    {
        public BusinessEmpireData()
        {
            BasicData = new BusinessEmpireBasicData();
            LastWatchedAdTime = Constants.DEFAULT_GRUNT_DATETIME;
            LastCollectionTime = Constants.DEFAULT_GRUNT_DATETIME;
            LastAdResetTime = Constants.DEFAULT_GRUNT_DATETIME;
            DiamondUpgradesBought = new Dictionary<int, int>();
        }

        public EmpireType Type { get; set; }
        public long EmpireId { get; set; }
        public BusinessEmpireBasicData BasicData { get; set; }
        public int WatchedAdCount { get; set; }
        public DateTime LastWatchedAdTime { get; set; }
        public DateTime LastCollectionTime { get; set; }
        public DateTime LastAdResetTime { get; set; }
        /// <summary>
        /// Diamond upgrade id to the number of times it was bought.
        /// </summary>
        public Dictionary<int, int> DiamondUpgradesBought { get; set; }
    }

    /// <summary>
    /// Has one slot, Starter, matching EmpireType, which has only STARTER.
    /// </summary>
    public class BusinessEmpiresData
    {
        public BusinessEmpiresData()
        {
            Starter = new BusinessEmpireData();
        }

        public BusinessEmpireData Starter { get; set; }
    }

    /// <summary>
    /// The root of the save tree; its constructor builds both halves, which in turn build their own
    /// children.
    /// </summary>
    public class SaveData
    {
        public SaveData()
        {
            UserInfo = new UserSaveData();
            BusinessEmpires = new BusinessEmpiresData();
        }

        public UserSaveData UserInfo { get; set; }
        public BusinessEmpiresData BusinessEmpires { get; set; }
    }

    public class ClientSaveData
    {
    }

    /// <summary>
    /// The per-empire part of BootData, keyed there by EmpireType; it carries only
    /// DiamondUpgradesBought, the same id-to-count map that BusinessEmpireData holds.
    /// </summary>
    public class BusinessEmpireBootData
    {
        public BusinessEmpireBootData()
        {
            DiamondUpgradesBought = new Dictionary<int, int>();
        }

        public Dictionary<int, int> DiamondUpgradesBought { get; set; }
    }
}
