/*
 * Each class is a GruntMessage whose MessageNumber, 1 to 17 here, is the key MessageFactory uses
 * to pick the class when reading, so every number must stay unique across the assembly. The
 * classes hold only auto-properties, apart from BootData, whose constructor builds its user data
 * and dictionary. Most client reports carry a long Time and an EmpireType alongside what happened.
 */
using System.Collections.Generic;
using GalneZa.Grunt;

namespace GalneZa.Pebble.GameServerNotifications.Messages
{
    // The messages between the client and the game server. Stats go from the client to the server;
    // BuyDiamondUpgrade asks the server, which answers with BuyDiamondUpgradeResponse; BootData
    // comes from the server.

    public class DiamondUpgrade : GruntMessage
    {
        public override int MessageNumber { get { return 1; } }
        public long Time { get; set; }
        public EmpireType EmpireType { get; set; }
        public UpgradeType UpgradeType { get; set; }
        public double UpgradeValue { get; set; }
        /// <summary>
        /// Cost is an int here, while the other messages send Cost as a double.
        /// </summary>
        public int Cost { get; set; }
        /// <summary>
        /// ResourceGained pairs with ResourceGainedType, which names the BusinessResourceType it
        /// was counted in, such as SEED.
        /// </summary>
        public double ResourceGained { get; set; }
        public BusinessResourceType ResourceGainedType { get; set; }
    }

    /// <summary>
    /// HireManager, HireAccountant and HireDiscounter have identical properties, so only
    /// MessageNumber 2, 3 or 4 tells them apart when read.
    /// </summary>
    public class HireManager : GruntMessage
    {
        public override int MessageNumber { get { return 2; } }
        public long Time { get; set; }
        public EmpireType EmpireType { get; set; }
        public BusinessType BusinessType { get; set; }
        public double Cost { get; set; }
        /// <summary>
        /// CurrencyType names which BusinessResourceType paid the Cost, for example CASH or SEED.
        /// </summary>
        public BusinessResourceType CurrencyType { get; set; }
    }

    public class HireAccountant : GruntMessage
    {
        public override int MessageNumber { get { return 3; } }
        public long Time { get; set; }
        public EmpireType EmpireType { get; set; }
        public BusinessType BusinessType { get; set; }
        public double Cost { get; set; }
        public BusinessResourceType CurrencyType { get; set; }
    }

    public class HireDiscounter : GruntMessage
    {
        public override int MessageNumber { get { return 4; } }
        public long Time { get; set; }
        public EmpireType EmpireType { get; set; }
        public BusinessType BusinessType { get; set; }
        public double Cost { get; set; }
        public BusinessResourceType CurrencyType { get; set; }
    }

    /// <summary>
    /// Unlike the other hire messages it names a SpecialManagerType, not a business.
    /// </summary>
    public class HireUpgradeManager : GruntMessage
    {
        public override int MessageNumber { get { return 5; } }
        public long Time { get; set; }
        public EmpireType EmpireType { get; set; }
        public SpecialManagerType SpecialManagerType { get; set; }
        public double Cost { get; set; }
        public BusinessResourceType CurrencyType { get; set; }
    }

    public class GeneralUpgrade : GruntMessage
    {
        public override int MessageNumber { get { return 6; } }
        public long Time { get; set; }
        public EmpireType EmpireType { get; set; }
        public UpgradeType UpgradeType { get; set; }
        public double UpgradeValue { get; set; }
        public double Cost { get; set; }
        public BusinessResourceType CurrencyType { get; set; }
    }

    public class Prestige : GruntMessage
    {
        public override int MessageNumber { get { return 7; } }
        public long Time { get; set; }
        public EmpireType EmpireType { get; set; }
        public int PrestigeNum { get; set; }
        public bool UsedDiamonds { get; set; }
        public double SeedsGained { get; set; }
    }

    public class BusinessPurchased : GruntMessage
    {
        public override int MessageNumber { get { return 8; } }
        public long Time { get; set; }
        public EmpireType EmpireType { get; set; }
        public BusinessType BusinessType { get; set; }
        public int StartingLevel { get; set; }
        public int EndingLevel { get; set; }
        public double Cost { get; set; }
        public BusinessResourceType CurrencyType { get; set; }
    }

    /// <summary>
    /// TutorialStepStart and TutorialStepFinish share the same fields and differ only by
    /// MessageNumber 9 and 10.
    /// </summary>
    public class TutorialStepStart : GruntMessage
    {
        public override int MessageNumber { get { return 9; } }
        public long Time { get; set; }
        public string TutorialStepName { get; set; }
        public int TutorialStepNum { get; set; }
        public TutorialType TutorialType { get; set; }
    }

    public class TutorialStepFinish : GruntMessage
    {
        public override int MessageNumber { get { return 10; } }
        public long Time { get; set; }
        public string TutorialStepName { get; set; }
        public int TutorialStepNum { get; set; }
        public TutorialType TutorialType { get; set; }
    }

    /// <summary>
    /// Carries only the time and the TutorialType; MAIN is the only value, also named
    /// MAIN_EMPIRE_TUTORIAL.
    /// </summary>
    public class TutorialFinish : GruntMessage
    {
        public override int MessageNumber { get { return 11; } }
        public long Time { get; set; }
        public TutorialType TutorialType { get; set; }
    }

    public class AdView : GruntMessage
    {
        public override int MessageNumber { get { return 12; } }
        public long Time { get; set; }
        public EmpireType EmpireType { get; set; }
        /// <summary>
        /// AdCountThisDay and AdCountAllTime are separate ints, and ViewResult is free text rather
        /// than an enum.
        /// </summary>
        public int AdCountThisDay { get; set; }
        public int AdCountAllTime { get; set; }
        public string ViewResult { get; set; }
    }

    public class GenderChoice : GruntMessage
    {
        public override int MessageNumber { get { return 13; } }
        public long Time { get; set; }
        public bool IsFemale { get; set; }
        public bool IsSexChange { get; set; }
    }

    /// <summary>
    /// Has no properties; the message number alone is its content.
    /// </summary>
    public class ABTestGroups : GruntMessage
    {
        public override int MessageNumber { get { return 14; } }
    }

    public class BuyDiamondUpgrade : GruntMessage
    {
        public override int MessageNumber { get { return 15; } }
        public EmpireType EmpireType { get; set; }
        public int UpgradeId { get; set; }
    }

    /// <summary>
    /// Carries the same EmpireType and UpgradeId as BuyDiamondUpgrade, so a reply names the
    /// purchase it answers, with Success telling whether it went through.
    /// </summary>
    public class BuyDiamondUpgradeResponse : GruntMessage
    {
        public override int MessageNumber { get { return 16; } }
        public bool Success { get; set; }
        public EmpireType EmpireType { get; set; }
        public int UpgradeId { get; set; }
    }

    public class BootData : GruntMessage
    {
        /// <summary>
        /// Creates UserData and the empty dictionary so a BootData starts with both present.
        /// </summary>
        public BootData()
        {
            UserData = new UserSaveData();
            BusinessEmpireBootData = new Dictionary<EmpireType, BusinessEmpireBootData>();
        }

        public override int MessageNumber { get { return 17; } }
        public UserSaveData UserData { get; set; }
        /// <summary>
        /// Diamonds is sent apart from UserData, which also has its own Diamonds in Info.
        /// </summary>
        public int Diamonds { get; set; }
        /// <summary>
        /// Keyed by EmpireType, whose only named value is STARTER.
        /// </summary>
        public Dictionary<EmpireType, BusinessEmpireBootData> BusinessEmpireBootData { get; set; }
    }
}
