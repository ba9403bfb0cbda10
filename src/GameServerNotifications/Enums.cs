namespace GalneZa.Pebble.GameServerNotifications.Messages
{
    /// <summary>
    /// The businesses of an empire. The older names of a business are aliases of its value; the
    /// first name of each value is the one ToString gives, so keep it first and keep the enum at 32
    /// names or fewer. DEFAULT stands for the empire as a whole.
    /// </summary>
    public enum BusinessType
    {
        DEFAULT = 0,
        ALL = DEFAULT,
        MISSING = DEFAULT,
        CANNABIS = DEFAULT,
        GROW_POT = 1,
        LEMONADE = GROW_POT,
        LEMONADE_STAND = GROW_POT,
        ROLL_JOINTS = 2,
        CUPCAKE = ROLL_JOINTS,
        NEWSPAPER = ROLL_JOINTS,
        SWEATSHOP = ROLL_JOINTS,
        BAKERY = 3,
        HEAD_SHOP = 4,
        HEADSHOP = HEAD_SHOP,
        COOKIE_SHOP = HEAD_SHOP,
        FACTORY = HEAD_SHOP,
        MUNCHIES = 5,
        DISPENSARY = 6,
        DELIVERY = 7,
        RESEARCH = 8,
        GENETICS = 9,
        MARIJUANA_LAND = 10
    }

    /// <summary>
    /// Steps of the main tutorial; each step also goes by the names the views and the helper use.
    /// </summary>
    public enum MainTutorialStep
    {
        CHOOSE_AVATAR = 0,
        EnterName = CHOOSE_AVATAR,
        TOUCH_ITEM = CHOOSE_AVATAR,
        LAUNCH_BUSSINESS_1 = 1,
        ExplainWater = LAUNCH_BUSSINESS_1,
        LEMONADE_CLICK = LAUNCH_BUSSINESS_1,
        MANUAL_TAP_COMPLETE = 2,
        Mine = MANUAL_TAP_COMPLETE,
        SALE_DIG = MANUAL_TAP_COMPLETE,
        OPEN_BUSSINESS_1 = 3,
        Rock = OPEN_BUSSINESS_1,
        LEMONADE_BUY = OPEN_BUSSINESS_1,
        UPGRADE_BUSSINESS_2 = 4,
        Sweatshop = UPGRADE_BUSSINESS_2,
        CUPCAKE_DIG = UPGRADE_BUSSINESS_2,
        OPEN_JOINT_BUSSINESS_3 = 5,
        CollectCashExplanation = OPEN_JOINT_BUSSINESS_3,
        CUPCAKE_CLICK = OPEN_JOINT_BUSSINESS_3,
        MANAGER_4 = 6,
        ManagerExplanation = MANAGER_4,
        CUPCAKE_BUY = MANAGER_4,
        UNLOCK_SHOP = MANAGER_4,
        Done = 7,
        END = Done,
        CLAIM_TUTORIAL_REWARD = Done
    }

    /// <summary>
    /// Kinds of cash, seed and diamond upgrades. Each business has a profit type (10 + business)
    /// and a buy type (20 + business).
    /// </summary>
    public enum UpgradeType
    {
        NONE = 0,
        ALL_PROFIT = 1,
        PROFIT_ALL_MULTIPLIER = ALL_PROFIT,
        ALL_BUSINESS_PROFITS = ALL_PROFIT,
        TOTAL_CASH_MULTIPLIER = ALL_PROFIT,
        VALUE_GEM_UPGRADE = ALL_PROFIT,
        INSTANT_PRESTIGE = 2,
        COLLECT_SEEDS = INSTANT_PRESTIGE,
        DIAMOND_HARVEST = INSTANT_PRESTIGE,
        SKIP_AHEAD_DAY = 3,
        TIME_COLLECT_DAY = SKIP_AHEAD_DAY,
        BUY_1_DAY = SKIP_AHEAD_DAY,
        SKIP_AHEAD_WEEK = 4,
        TIME_COLLECT_WEEK = SKIP_AHEAD_WEEK,
        BUY_1_WEEK = SKIP_AHEAD_WEEK,
        SEED_POTENCY = 5,
        GROW_POT_PROFIT = 11,
        ROLL_JOINTS_PROFIT = 12,
        BAKERY_PROFIT = 13,
        HEAD_SHOP_PROFIT = 14,
        MUNCHIES_PROFIT = 15,
        DISPENSARY_PROFIT = 16,
        DELIVERY_PROFIT = 17,
        RESEARCH_PROFIT = 18,
        GENETICS_PROFIT = 19,
        MARIJUANA_LAND_PROFIT = 20,
        GROW_POT_BUY = 21,
        ROLL_JOINTS_BUY = 22,
        BAKERY_BUY = 23,
        HEAD_SHOP_BUY = 24,
        MUNCHIES_BUY = 25,
        DISPENSARY_BUY = 26,
        DELIVERY_BUY = 27,
        RESEARCH_BUY = 28,
        GENETICS_BUY = 29,
        MARIJUANA_LAND_BUY = 30
    }

    public enum ManagerType
    {
        GENERIC = 0,
        NORMAL,
        OPERATIONS_MANAGER = NORMAL,
        ACCOUNTANT,
        DISCOUNTER,
        SPECIAL
    }

    public enum SpecialManagerType
    {
        NONE = 0,
        MISSING = NONE,
        BRONZE_MANAGER,
        AUTO_CASH_UPGRADE
    }

    public enum BusinessResourceType
    {
        GRASS = 0,
        CASH,
        SEED,
        SPENT_CASH,
        SPENT_SEED,
        PRESTIGED_CASH,
        PRESTIGE_COUNT
    }

    public enum EmpireType
    {
        STARTER = 0
    }

    public enum TutorialType
    {
        MAIN = 0,
        MAIN_EMPIRE_TUTORIAL = MAIN
    }

    public enum Gender
    {
        MALE = 0,
        FEMALE
    }

    public enum Platform
    {
        IOS = 0,
        ANDROID,
        OTHER
    }

    /// <summary>
    /// Things a user has done once, such as opening a screen for the first time.
    /// </summary>
    public enum UserFlag
    {
        NONE = 0,
        HAS_FACEBOOK,
        HAS_OPENED_UNLOCKS_OLD,
        HAS_OPENED_MANAGERS_OLD,
        HAS_OPENED_UPGRADES_OLD,
        HAS_OPENED_SEEDS_1,
        HAS_OPENED_SEEDS_2,
        HAS_OPENED_SEEDS_3,
        HAS_HIRED_FIRST_MANAGER_OLD,
        HAS_BOUGHT_FIRST_UPGRADE_OLD,
        HAS_FIRST_PRESTIGED_OLD
    }

    /// <summary>
    /// Resources the user holds outside an empire.
    /// </summary>
    public enum ResourceType
    {
        DIAMONDS = 0
    }

    /// <summary>
    /// Counters kept for the user, such as watched ads.
    /// </summary>
    public enum UserCount
    {
        AD_COUNT = 0
    }

    /// <summary>
    /// Times recorded for the user.
    /// </summary>
    public enum UserTime
    {
        LAST_LOGIN = 0
    }
}
