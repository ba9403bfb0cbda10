/*
 * Keeps the client-side state of one empire: its resources, businesses, upgrades, managers and ad
 * counts, read from and written to the wrapped BusinessEmpireData, plus profit and speed
 * multipliers derived from that data. InitializeMultipliers rebuilds every multiplier from scratch
 * out of the cash, seed and diamond upgrades and the unlock tables. Later purchases either call it
 * again or apply newly crossed unlocks one at a time through UpdateUnlocks. Spending goes through
 * SpendResource, and the Cash and Seed setters record what was spent, from which the lifetime
 * totals are derived. Update advances each business from the last collection time and resets the
 * daily ad count, Prestige converts progress into seeds, and each purchase that returns success
 * sends a stat message over the network connection.
 */
using System;
using System.Collections.Generic;
using GalneZa.Pebble.Client.Assets.Code.Data;
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.Client.Data.PlayerData;
using GalneZa.Pebble.Client.Util;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;

namespace GalneZa.Pebble.Client.State {
    public partial class BusinessEmpire : GameStateEntity {

        /// <summary>
        /// Base value that InitializeMultipliers resets SeedPotencyBonus to before adding the flag
        /// bonus and any SEED_POTENCY upgrades.
        /// </summary>
        private static readonly double STARTING_SEED_POTENCY = 2.0;
        /// <summary>
        /// Added to SeedPotencyBonus only when the user has that flag and it is set to true.
        /// </summary>
        private static readonly double FACEBOOK_SEED_BONUS = 5.0;
        /// <summary>
        /// getCost multiplies by one minus this when the business has an accountant, so a cost of
        /// 100 becomes 90.
        /// </summary>
        private static readonly double ACCOUNTANT_DISCOUNT = 0.1;
        /// <summary>
        /// getCost multiplies by one minus this when the business has a discounter; this applies
        /// after any accountant discount.
        /// </summary>
        private static readonly double DISCOUNTER_DISCOUNT = 0.99999;

        /// <summary>
        /// Daily cap on WatchedAdCount, checked in GiveAdReward; Update sets the count back to 0
        /// when the day changes.
        /// </summary>
        public static readonly int MAX_AD_COUNT = 5;
        public static readonly double AD_REV_MULTIPLIER = 2.0;
        /// <summary>
        /// Measured in DateTime ticks of 100 ns each, so 14,400 seconds; GetAdBonusTimeLeft counts
        /// down from it.
        /// </summary>
        public static readonly long AD_REV_LENGTH = 144000000000; //4 hours

        //Server stores the stats
        internal BusinessEmpireData data;

        /// <summary>
        /// Index into the global unlock table (the one keyed BusinessType.MISSING) of the next
        /// unmet global unlock; -1 after InitializeMultipliers when every global unlock is already
        /// met.
        /// </summary>
        private int nextEverythingUnlockCountId;
        /// <summary>
        /// Next unmet unlock index per business type. A type with no entry has met all of its
        /// unlocks, and GetNextUnlock then returns -1.
        /// </summary>
        private Dictionary<BusinessType, int> nextUnlockCountIds = new Dictionary<BusinessType, int>();
        private int nextUpgradeId;

        /// <summary>
        /// Set only by Initialize; ApplyUnlock shows unlock popups only once this is true, so the
        /// rebuilds during setup stay silent.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Starts from empty data and an empty business map; Initialize is not called, so the
        /// multiplier properties keep their default of 0 until it runs.
        /// </summary>
        public BusinessEmpire() {
            data = new BusinessEmpireData();
            businesses = new Dictionary<BusinessType, Business>();
        }

        /// <summary>
        /// Builds one Business per entry in the stored data, then runs Initialize, which also marks
        /// the empire initialized so later unlocks show popups.
        /// </summary>
        public BusinessEmpire(BusinessEmpireData data) {
            this.data = data;

            businesses = new Dictionary<BusinessType, Business>();
            foreach (KeyValuePair<BusinessType, BusinessData> dataPair in data.BasicData.Businesses) {
                Business business = ClientNetworkStateConverter.getBusiness(this, dataPair.Key, dataPair.Value);
                businesses.Add(dataPair.Key, business);
            }
            Initialize();
        }

        /// <summary>
        /// Sets the multipliers to 1 and rebuilds them without calling each business's Initialize,
        /// and leaves initialized false, so this instance never shows unlock popups.
        /// </summary>
        public BusinessEmpire(BusinessEmpireData data, MonoBehaviour mb) {
            this.data = data;
            TotalDiamondMultiplier = 1;
            AllProfitMultiplier = 1;
            AllSpeedMultiplier = 1;

            businesses = new Dictionary<BusinessType, Business>();
            foreach (KeyValuePair<BusinessType, BusinessData> dataPair in data.BasicData.Businesses) {
                Business business = ClientNetworkStateConverter.getBusiness(this, dataPair.Key, dataPair.Value);
                businesses.Add(dataPair.Key, business);
            }
            InitializeMultipliers();
        }

        public EmpireType Type {
            get { return data.Type; }
        }

        public Dictionary<BusinessResourceType, double> Resources {
            get { return data.BasicData.Resources; }
        }

        public Dictionary<SpecialManagerType, bool> SpecialManagers {
            get { return data.BasicData.SpecialManagers; }
        }

        private Dictionary<BusinessType, Business> businesses;
        public Dictionary<BusinessType, Business> Businesses {
            get { return businesses; }
        }

        public int WatchedAdCount {
            get { return data.WatchedAdCount; }
            private set { data.WatchedAdCount = value; }
        }

        public DateTime LastWatchedAdTime {
            get { return data.LastWatchedAdTime; }
            private set { data.LastWatchedAdTime = value; }
        }

        public DateTime LastCollectionTime {
            get { return data.LastCollectionTime; }
            private set { data.LastCollectionTime = value; }
        }

        public DateTime LastAdResetTime {
            get { return data.LastAdResetTime; }
            private set { data.LastAdResetTime = value; }
        }

        /// <summary>
        /// Diamond factor that is already folded into AllProfitMultiplier, kept separately so
        /// AddDiamondUpgrade can swap the old factor for the new one.
        /// </summary>
        public double TotalDiamondMultiplier { get; internal set; }

        public double AllProfitMultiplier { get; internal set; }

        public double AllSpeedMultiplier { get; internal set; }

        public double SeedPotencyBonus { get; internal set; }

        /// <summary>
        /// Never returns null: an unknown type gets a fresh Business with empty data, and that
        /// business is stored in Businesses.
        /// </summary>
        public Business getBusiness(BusinessType type) {
            Business b;
            bool found = Businesses.TryGetValue(type, out b);
            if (!found) {
                b = new Business(this, type, new BusinessData());
                Businesses[type] = b;
            }
            return b;
        }

        /* Update all businesses and collect any resources they have produced */
        public long Update() {
            // Read once, so every business is advanced to the same instant and LastCollectionTime
            // matches it exactly.
            long now = DateTime.Now.Ticks;
            long ticksSinceLastCollection = now - LastCollectionTime.Ticks;
            // A collection time still equal to the default constant means nothing has been
            // collected yet, so no elapsed time is credited.
            if (LastCollectionTime == GalneZa.Pebble.Client.Constants.DEFAULT_GRUNT_DATETIME) {
                ticksSinceLastCollection = 0;
            }
            foreach (KeyValuePair<BusinessType, Business> kvp in Businesses) {
                Business business = kvp.Value;
                if (business != null) {
                    business.Update(now, ticksSinceLastCollection);
                }
            }
            // Stored after the loop so each business gets the elapsed time measured from the
            // previous collection.
            LastCollectionTime = new DateTime(now);

            //Reset ads on new day
            if (LastCollectionTime.Date != LastAdResetTime.Date) {
                // Dates are compared in local time; the first Update on a new calendar day clears
                // the ad count, which lets GiveAdReward pay out again.
                LastAdResetTime = LastCollectionTime;
                WatchedAdCount = 0;
            }

            // Returns the elapsed ticks credited this call, or 0 on the first collection.
            return ticksSinceLastCollection;
        }

        /// <summary>
        /// Moves each business forward by numDays whole days from the current time and returns how
        /// much Cash rose in that span.
        /// </summary>
        public double SkipAheadByDays(int numDays) {
            long totalTicks = TimeSpan.TicksPerDay * numDays;
            // The target instant lies numDays ahead of now; the businesses receive both that
            // instant and the span itself.
            long now = DateTime.Now.Ticks + totalTicks;
            double oldCash = Cash;
            foreach (Business business in Businesses.Values) {
                business.SkipAhead(now, totalTicks);
            }

            return Cash - oldCash;
        }

        public double Cash {
            get { return Resources.ContainsKey(BusinessResourceType.CASH) ? Resources[BusinessResourceType.CASH] : 0; }
            set {
                double oldCash = Cash;
                // Only decreases are counted as spending: going from 100 to 70 adds 30 to
                // SpentCash, while a rise leaves SpentCash unchanged.
                if (value < oldCash) {
                    SpentCash += oldCash - value;
                }
                Resources[BusinessResourceType.CASH] = value;
            }
        }

        public double SpentCash {
            get { return Resources.ContainsKey(BusinessResourceType.SPENT_CASH) ? Resources[BusinessResourceType.SPENT_CASH] : 0; }
            set { Resources[BusinessResourceType.SPENT_CASH] = value; }
        }

        public double SpentSeed {
            get { return Resources.ContainsKey(BusinessResourceType.SPENT_SEED) ? Resources[BusinessResourceType.SPENT_SEED] : 0; }
            set { Resources[BusinessResourceType.SPENT_SEED] = value; }
        }

        public double Seed {
            get { return Resources.ContainsKey(BusinessResourceType.SEED) ? Resources[BusinessResourceType.SEED] : 0; }
            set {
                // Same rule as Cash: lowering Seed from 50 to 20 adds 30 to SpentSeed.
                double oldSeed = Seed;
                if (value < oldSeed) {
                    SpentSeed += oldSeed - value;
                }
                Resources[BusinessResourceType.SEED] = value;
            }
        }

        public double LifetimeSeed {
            // Seeds ever held on this empire, because spending moves an amount from Seed into
            // SpentSeed without changing the sum.
            get { return Seed + SpentSeed; }
        }

        public double PrestigedCash {
            get { return Resources.ContainsKey(BusinessResourceType.PRESTIGED_CASH) ? Resources[BusinessResourceType.PRESTIGED_CASH] : 0; }
            set { Resources[BusinessResourceType.PRESTIGED_CASH] = value; }
        }

        public double LifetimeCash {
            // Cash earned across all prestiges: current, spent this run, and what earlier Prestige
            // calls moved into PrestigedCash.
            get { return Cash + SpentCash + PrestigedCash; }
        }

        public int PrestigeCount {
            // Stored as a double in Resources like every other resource and truncated to int when
            // read.
            get { return Resources.ContainsKey(BusinessResourceType.PRESTIGE_COUNT) ? (int) Resources[BusinessResourceType.PRESTIGE_COUNT] : 0; }
            set { Resources[BusinessResourceType.PRESTIGE_COUNT] = value; }
        }
        public List<int> CashUpgrades { get { return data.BasicData.CashUpgrades; } }

        public List<int> SeedUpgrades { get { return data.BasicData.SeedUpgrades; } }

        /// <summary>
        /// Returns how many times a diamond upgrade was bought, with 0 for an id never bought.
        /// </summary>
        public int GetDiamondUpgradeCount(int upgradeId) {
            if (data.DiamondUpgradesBought.ContainsKey(upgradeId)) {
                return data.DiamondUpgradesBought[upgradeId];
            }
            return 0;
        }

        public void AddDiamondUpgrade(int upgradeId) {
            // The purchase count goes up before the multiplier changes, so a later
            // InitializeMultipliers already sees this purchase.
            data.DiamondUpgradesBought[upgradeId] = GetDiamondUpgradeCount(upgradeId) + 1;
            if (TotalDiamondMultiplier > 1) {
                double prevMult = TotalDiamondMultiplier;
                // When a diamond factor is already active, CalculateDiamondMultiplier turns it
                // into the sum: with 3 active and a value of 2, 3 × (1 + 2/3) = 5.
                // AllProfitMultiplier is then scaled by 5/3, which takes out the old factor and
                // puts in the new one.
                TotalDiamondMultiplier = CalculateDiamondMultiplier(TotalDiamondMultiplier, DiamondUpgradeStats.Get.getValue(upgradeId));
                AllProfitMultiplier *= TotalDiamondMultiplier / prevMult;
            }
            else {
                // With no factor above 1 yet, the upgrade's value becomes the whole diamond factor
                // and is multiplied in directly.
                TotalDiamondMultiplier = DiamondUpgradeStats.Get.getValue(upgradeId);
                AllProfitMultiplier *= TotalDiamondMultiplier;
            }
        }

        /* Set up the businesses and the multipliers; unlocks bought from now on show their popup */
        public void Initialize() {
            // Each business's Initialize reads the speed through getInterval, so the multipliers
            // start from 1 here, before InitializeMultipliers applies the upgrades.
            AllProfitMultiplier = 1;
            AllSpeedMultiplier = 1;
            foreach (Business business in Businesses.Values) {
                business.Initialize();
            }
            InitializeMultipliers();
            initialized = true;
        }

        /* Calculate the multipliers to be applied to businesses */
        private void InitializeMultipliers() {
            // Every multiplier is rebuilt from 1, so calling this again never applies the same
            // upgrade or unlock twice.
            AllProfitMultiplier = 1;
            AllSpeedMultiplier = 1;
            SeedPotencyBonus = STARTING_SEED_POTENCY;

            foreach (KeyValuePair<BusinessType, Business> kvp in Businesses) {
                Business business = kvp.Value;
                business.ProfitMultiplier = 1;
                business.SpeedMultiplier = 1;
            }

            // The flag counts only if it is both present and true; a missing key adds no bonus.
            bool hasFacebook = GameStateUpdater.Instance.User.Flags.ContainsKey(UserFlag.HAS_FACEBOOK)
                               && GameStateUpdater.Instance.User.Flags[UserFlag.HAS_FACEBOOK];
            if (hasFacebook) {
                SeedPotencyBonus += FACEBOOK_SEED_BONUS;
            }

            // Cash upgrades either multiply all profit, add to seed potency, or multiply one
            // business's profit. Types that match none of these have no effect here.
            foreach (int upgradeId in data.BasicData.CashUpgrades) {
                UpgradeType type = CashUpgradeStats.Get.getUpgradeType(upgradeId);
                switch (type) {
                    case UpgradeType.NONE:
                        break;
                    case UpgradeType.PROFIT_ALL_MULTIPLIER:
                        AllProfitMultiplier *= CashUpgradeStats.Get.getValue(upgradeId);
                        break;
                    case UpgradeType.SEED_POTENCY:
                        SeedPotencyBonus += CashUpgradeStats.Get.getValue(upgradeId);
                        break;
                    default:
                        if (UpgradeStats.isProfitUpgrade(type)) {
                            BusinessType businessType = UpgradeStats.getBusinessType(type);
                            // A profit upgrade whose type maps to BusinessType.MISSING is skipped.
                            // Businesses is indexed directly here, so the mapped type must already
                            // have an entry.
                            if (businessType != BusinessType.MISSING && Businesses[businessType] != null) {
                                Businesses[businessType].ProfitMultiplier *= CashUpgradeStats.Get.getValue(upgradeId);
                            }
                        }
                        break;
                }
            }

            // Seed upgrades are read from the angel upgrade table and applied by the same rules as
            // cash upgrades.
            foreach (int upgradeId in data.BasicData.SeedUpgrades) {
                UpgradeType type = AngelUpgradeStats.Get.getUpgradeType(upgradeId);
                switch (type) {
                    case UpgradeType.NONE:
                        break;
                    case UpgradeType.PROFIT_ALL_MULTIPLIER:
                        AllProfitMultiplier *= AngelUpgradeStats.Get.getValue(upgradeId);
                        break;
                    case UpgradeType.SEED_POTENCY:
                        SeedPotencyBonus += AngelUpgradeStats.Get.getValue(upgradeId);
                        break;
                    default:
                        if (UpgradeStats.isProfitUpgrade(type)) {
                            BusinessType businessType = UpgradeStats.getBusinessType(type);
                            if (businessType != BusinessType.MISSING && Businesses[businessType] != null) {
                                Businesses[businessType].ProfitMultiplier *= AngelUpgradeStats.Get.getValue(upgradeId);
                            }
                        }
                        break;
                }
            }
            // Here diamond values are summed, each times its purchase count; AddDiamondUpgrade
            // reaches the same total one purchase at a time.
            TotalDiamondMultiplier = 0;
            // Only diamond upgrades of type PROFIT_ALL_MULTIPLIER count: two purchases of a
            // value-2 upgrade add 4.
            foreach (KeyValuePair<int, int> diamondPair in data.DiamondUpgradesBought) {
                int upgradeId = diamondPair.Key;
                if (DiamondUpgradeStats.Get.getUpgradeType(upgradeId) == UpgradeType.PROFIT_ALL_MULTIPLIER) {
                    TotalDiamondMultiplier += DiamondUpgradeStats.Get.getValue(upgradeId) * diamondPair.Value;
                }
            }
            // A total of 1 or less is applied as a factor of 1, so AllProfitMultiplier is left
            // unchanged.
            if (TotalDiamondMultiplier > 1) {
                AllProfitMultiplier *= TotalDiamondMultiplier;
            }
            else {
                TotalDiamondMultiplier = 1;
            }

            nextUnlockCountIds.Clear();
            // Tracks the lowest count among real businesses, because global unlocks require every
            // business to reach a count.
            int minCount = Int32.MaxValue;
            foreach (KeyValuePair<BusinessType, Business> kvp in Businesses) {
                // Entries keyed MISSING are left out of both the minimum and the per-business
                // unlock walk.
                if (kvp.Key == BusinessType.MISSING) { continue; }
                int count = kvp.Value.Count;
                if (count < minCount) {
                    minCount = count;
                }
                UnlockStats stats = AllUnlockStats.Get[kvp.Key];
                // Unlocks are checked in table order until the first one whose required count is
                // above the business's count. That index is stored as the next unlock, and every
                // earlier one is applied silently. For example, with requirements 25, 50 and 100
                // and a count of 60, the first two apply and index 2 is stored.
                for (int unlockID = 0; unlockID < stats.getNumUnlocks(); unlockID++) {
                    int reqCount = stats.getCount(unlockID);
                    if (reqCount > count) {
                        nextUnlockCountIds.Add(kvp.Key, unlockID);
                        break;
                    }
                    // Passing false keeps the popups quiet, since these unlocks were earned
                    // earlier and are only being reapplied.
                    ApplyUnlock(stats, unlockID, false);
                }
            }
            // Global unlocks
            nextEverythingUnlockCountId = -1;
            UnlockStats everythingStats = AllUnlockStats.Get[BusinessType.MISSING];
            // Walks the global table the same way against the lowest business count, stopping at
            // the first unlock that count does not yet meet.
            for (int unlockID = 0; unlockID < everythingStats.getNumUnlocks(); unlockID++) {
                int reqCount = everythingStats.getCount(unlockID);
                if (reqCount > minCount) {
                    nextEverythingUnlockCountId = unlockID;
                    break;
                }
                ApplyUnlock(everythingStats, unlockID, false);
            }

            // Called for its lookup only; the returned id is not kept.
            GetNextUpgrade();
        }

        /// <summary>
        /// Returns the largest value, truncated to int, among owned PROFIT_ALL_MULTIPLIER diamond
        /// upgrades, or 0 if none is owned.
        /// </summary>
        public int GetMaxDiamondUpgradeOwned() {
            int retVal = 0;
            foreach (KeyValuePair<int, int> pair in data.DiamondUpgradesBought) {
                if (DiamondUpgradeStats.Get.getUpgradeType(pair.Key) == UpgradeType.PROFIT_ALL_MULTIPLIER) {
                    int multiplier = (int) DiamondUpgradeStats.Get.getValue(pair.Key);
                    // Entries with a count of 0 are ignored, so an upgrade that is recorded but
                    // not bought does not count.
                    if (pair.Value > 0) {
                        retVal = Math.Max(retVal, multiplier);
                    }
                }
            }
            return retVal;
        }

        public double CalculateDiamondMultiplier(double existingMultiplier, double newDiamondMultiplier) {
            // The divisor is the current TotalDiamondMultiplier, not the argument. When the two
            // are equal, as in AddDiamondUpgrade, the result is their sum.
            return existingMultiplier * (1 + newDiamondMultiplier/TotalDiamondMultiplier);
        }

        /* Check if any unlocks have been passed and apply their bonuses */
        private void UpdateUnlocks(BusinessType type, int oldCount, int newCount) {
            UnlockStats stats = AllUnlockStats.Get[type];
            // Starts from the stored next unlock, or from 0 for a type not yet tracked.
            int unlockID = nextUnlockCountIds.ContainsKey(type) ? nextUnlockCountIds[type] : 0;
            int reqCount = stats.getCount(unlockID);
            // Applies only the unlocks whose requirement lies in (oldCount, newCount]. With
            // requirements 25, 50 and 100, going from 20 to 60 applies 25 and 50 and leaves index
            // 2 stored.
            while (oldCount < reqCount && reqCount <= newCount) {
                ApplyUnlock(stats, unlockID, true);
                unlockID++;
                reqCount = stats.getCount(unlockID);
                // Written on each step, so the stored index always points at the first unlock not
                // yet applied.
                nextUnlockCountIds[type] = unlockID;
            }
            // Global unlocks
            UnlockStats everythingStats = AllUnlockStats.Get[BusinessType.MISSING];
            int everythingReqCount = everythingStats.getCount(nextEverythingUnlockCountId);
            // Only a count that crosses the next global requirement starts the global check, which
            // then uses the lowest count over all businesses.
            if (oldCount < everythingReqCount && everythingReqCount <= newCount) {
                UpdateEverythingUnlocks(everythingStats, everythingReqCount);
            }
        }

        private void UpdateEverythingUnlocks(UnlockStats everythingStats, int nextEverythingCount) {
            // An empty map gives a minimum of 0.
            int minCount = Businesses.Count > 0 ? Int32.MaxValue : 0;
            foreach (KeyValuePair<BusinessType, Business> kvp in Businesses) {
                if (kvp.Key == BusinessType.MISSING) { continue; }
                int count = kvp.Value.Count;
                if (count < minCount) {
                    minCount = count;
                }
            }
            // This applies every global unlock the lowest business count now meets, advancing the
            // stored index as it goes, and stops past the last one, whose count reads -1.
            while (nextEverythingCount >= 0 && nextEverythingCount <= minCount) {
                ApplyUnlock(everythingStats, nextEverythingUnlockCountId, true);
                nextEverythingUnlockCountId++;
                nextEverythingCount = everythingStats.getCount(nextEverythingUnlockCountId);
            }
        }

        private void ApplyUnlock(UnlockStats stats, int unlockID, bool update) {
            double multiplier = 0;
            // The unlock's target is fetched through getBusiness, so a type without an entry gets
            // one created.
            Business business = getBusiness(stats.getApplicableBusiness(unlockID));
            switch (stats.getBonusType(unlockID)) {
                case UnlockStats.BonusType.PROFIT:
                    multiplier = stats.getMultiplier(unlockID);
                    // An unlock that targets a real business changes only that business; an unlock
                    // that targets MISSING applies to every business through the empire-wide
                    // multiplier.
                    if (business.type != BusinessType.MISSING) {
                        business.ProfitMultiplier *= multiplier;
                    }
                    else {
                        AllProfitMultiplier *= multiplier;
                    }
                    break;
                case UnlockStats.BonusType.SPEED:
                    multiplier = stats.getMultiplier(unlockID);
                    if (business.type != BusinessType.MISSING) {
                        business.SpeedMultiplier *= multiplier;
                    }
                    else {
                        AllSpeedMultiplier *= multiplier;
                    }
                    break;
            }
            // Popups appear only for unlocks reached during play (update is true) after Initialize
            // has run. The next-unlock display is told about the following index.
            if (update && initialized) {
                ScreenManager sm = ScreenManager.instance;
                if (sm != null) {
                    sm.UpdateNextUnlockBonus(unlockID + 1, stats.getApplicableBusiness(unlockID), stats);
                    // For bonus types other than profit and speed, the multiplier stays 0 and is
                    // passed to the popup as 0.
                    sm.ShowUnlockPopup(stats.getApplicableBusiness(unlockID), unlockID, (float)multiplier, stats);
                }
            }
        }

        /* Get the count of the last unlock before the current one of the provided business type. */
        public int GetPrevUnlock(BusinessType type) {
            // Scans every unlock rather than assuming any order, and keeps the highest requirement
            // at or below the current level; the result is -1 when none is reached.
            int curLevel = GetBusinessLevel(type);
            int retVal = -1;
            UnlockStats stats = AllUnlockStats.Get[type];
            for (int unlockID = 0; unlockID < stats.getNumUnlocks(); unlockID++) {
                int reqCount = stats.getCount(unlockID);
                if (reqCount <= curLevel && reqCount > retVal) {
                    retVal = reqCount;
                }
            }
            return retVal;
        }

        /* Get the count of the next unlock of the provided business type. */
        public int GetNextUnlock(BusinessType type) {
            int unlockID;
            // Returns -1 for a type with no stored next unlock, which after InitializeMultipliers
            // means all of its unlocks are met.
            if (nextUnlockCountIds.TryGetValue(type, out unlockID)) {
                UnlockStats stats = AllUnlockStats.Get[type];
                return stats.getCount(unlockID);
            }
            return -1;
        }

        public int GetNextGlobalUnlockId() {
            return nextEverythingUnlockCountId;
        }

        public int GetNextGlobalUnlockCount() {
            UnlockStats everythingStats = AllUnlockStats.Get[BusinessType.MISSING];
            // Reads the table at the stored index, which can be -1 when every global unlock is
            // already met.
            return everythingStats.getCount(nextEverythingUnlockCountId);
        }

        /* Get the first cash upgrade not yet bought */
        public int GetNextUpgrade() {
            // Ids are tried from 1 up to one below the table length. If every one is owned, the
            // method falls back to 1.
            for (int i = 1; i < CashUpgradeStats.Get.getlenghtOfUpgrades(); i++) {
                if (!HasCashUpgrade(i)) {
                    return i;
                }
            }
            return 1;
        }

        /* Get the first angel upgrade not yet bought */
        public int GetNextSeedUpgrade() {
            for (int i = 1; i < AngelUpgradeStats.Get.getlenghtOfUpgrades(); i++) {
                if (!HasSeedUpgrade(i)) {
                    return i;
                }
            }
            return 1;
        }

        public int GetBusinessLevel(BusinessType type) {
            return getBusiness(type).Count;
        }

        public long GetTimeLeft(BusinessType type) {
            Business business = getBusiness(type);
            // An idle business, or one with no units, reports 0 instead of asking the business for
            // its timer.
            if (!business.isActive() || business.Count < 1) { return 0; }
            return business.getTimeLeft(DateTime.Now.Ticks);
        }

        public long GetTimerTotal(BusinessType type) {
            // Full cycle length for the business, as given by its getInterval.
            return getBusiness(type).getInterval();
        }

        public void Activate(BusinessType type) {
            getBusiness(type).Activate(DateTime.Now.Ticks);
        }

        /// <summary>
        /// Overspending clamps the resource to 0 and logs a message. Going through the Cash and
        /// Seed setters records the amount removed as spent. Any other resource type is logged and
        /// left untouched.
        /// </summary>
        private void SpendResource(BusinessResourceType type, double amount) {
            switch (type) {
                case BusinessResourceType.CASH:
                    if (amount > Cash) {
                        Cash = 0;
                        Debug.Log("Player spent more Cash than they had");
                    }
                    else {
                        Cash -= amount;
                    }
                    break;
                case BusinessResourceType.SEED:
                    if (amount > Seed) {
                        Seed = 0;
                        Debug.Log("Player spent more Seeds than they had");
                    }
                    else {
                        Seed -= amount;
                    }
                    break;
                default:
                    Debug.Log("This is only meant to be used for spending cash and seeds");
                    break;
            }
        }


        public void Buy(BusinessType type, int buyCount) {
            int startingLevel = GetBusinessLevel(type);
            // Limits the purchase to the levels left before the maximum. At level 998 of 1000, a
            // request for 10 buys 2.
            buyCount = Math.Min(buyCount, BusinessStats.MAX_BUSINESS_LEVEL - startingLevel);
            if (buyCount == 0) { return; } // Cannot purchase business at max level

            double cost = getCost(type, buyCount);
            // A purchase the player cannot fully afford is dropped without a partial buy.
            if (Cash < cost) { return; }
            SpendResource(BusinessResourceType.CASH, cost);

            // Cash is taken before the units are added, so getCost above priced the batch from the
            // starting level.
            GainBoughtBusinesses(type, buyCount);

            /* Add tracking event for purchases */
            NetworkConnection.SendStat(new BusinessPurchased {
                Time = TimeUtil.GetMsTime(),
                EmpireType = data.Type,
                BusinessType = type,
                StartingLevel = startingLevel,
                EndingLevel = GetBusinessLevel(type),
                Cost = cost,
                CurrencyType = BusinessResourceType.CASH
            });
        }

        /// <summary>
        /// Normal, accountant and discounter managers are read from the business's flags. A special
        /// manager counts only when it has an entry set to true, and every other case returns
        /// false.
        /// </summary>
        public bool HasManager(int managerID) {
            BusinessType type = ManagerStats.getBusinessType(managerID);
            switch (ManagerStats.getManagerType(managerID)) {
                case ManagerType.NORMAL:
                    return Businesses[type].HasManager;
                case ManagerType.ACCOUNTANT:
                    return Businesses[type].HasAccountant;
                case ManagerType.DISCOUNTER:
                    return Businesses[type].HasDiscounter;
                case ManagerType.SPECIAL:
                    SpecialManagerType specialType = ManagerStats.getSpecialManagerType(managerID);
                    if (specialType != SpecialManagerType.MISSING && SpecialManagers.ContainsKey(specialType)) {
                        return SpecialManagers[specialType];
                    }
                    break;
            }
            return false;
        }

        public bool HasResourcesForManager(int managerID) {
            double cost = ManagerStats.getCost(managerID);
            BusinessResourceType type = ManagerStats.getCostType(managerID);
            // A cost resource that was never stored counts as none.
            double have = Resources.ContainsKey(type) ? Resources[type] : 0;
            // Costs are compared against whichever resource the manager is priced in, such as CASH
            // or SEED.
            return have >= cost;
        }

        public bool BuyManager(int managerID, bool confirmationPopup) {
            // Owning the manager, or lacking the cost, rejects the purchase before anything is
            // spent.
            if (HasManager(managerID)) { return false; }
            double cost = ManagerStats.getCost(managerID);
            BusinessResourceType costType = ManagerStats.getCostType(managerID);
            if (!HasResourcesForManager(managerID)) { return false; }

            if (!confirmationPopup && costType == BusinessResourceType.SEED) {
                // A seed cost above 1% of current seeds needs confirmation. With 1,000 seeds, a
                // cost of 20 opens the popup and returns false, and the popup can call back with
                // confirmationPopup true. Without a ScreenManager, the purchase goes ahead.
                if (cost > (Seed*.01)) {
                    ScreenManager sm = ScreenManager.instance;
                    if (sm != null) {
                        sm.ShowSeedSpendPopup(true, managerID);
                        return false;
                    }
                }
            }

            // The cost is spent before the manager type is checked, so it is taken whichever
            // branch follows.
            SpendResource(costType, cost);
            BusinessType bType = ManagerStats.getBusinessType(managerID);
            switch (ManagerStats.getManagerType(managerID)) {
                case ManagerType.NORMAL:
                    Businesses[bType].HasManager = true;
                    // A new manager starts a business that already has units.
                    if (getBusiness(bType).Count > 0) {
                        Activate(bType);
                    }
                    // These tracking events fire only before the first prestige, and only for the
                    // first three business types.
                    if (PrestigeCount == 0) {
                        if (bType == BusinessType.LEMONADE_STAND) {
                            MobileAppTracker.TrackEvent("BoughtManager1");
                        }
                        else if (bType == BusinessType.NEWSPAPER) {
                            MobileAppTracker.TrackEvent("BoughtManager2");
                        }
                        else if (bType == BusinessType.BAKERY) {
                            MobileAppTracker.TrackEvent("BoughtManager3");
                        }
                    }

                    NetworkConnection.SendStat(new HireManager {
                        Time = TimeUtil.GetMsTime(),
                        EmpireType = data.Type,
                        BusinessType = bType,
                        Cost = cost,
                        CurrencyType = costType
                    });
                    return true;
                case ManagerType.ACCOUNTANT:
                    Businesses[bType].HasAccountant = true;

                    NetworkConnection.SendStat(new HireAccountant {
                        Time = TimeUtil.GetMsTime(),
                        EmpireType = data.Type,
                        BusinessType = bType,
                        Cost = cost,
                        CurrencyType = costType
                    });
                    return true;
                case ManagerType.DISCOUNTER:
                    Businesses[bType].HasDiscounter = true;

                    NetworkConnection.SendStat(new HireDiscounter {
                        Time = TimeUtil.GetMsTime(),
                        EmpireType = data.Type,
                        BusinessType = bType,
                        Cost = cost,
                        CurrencyType = costType
                    });
                    return true;
                case ManagerType.SPECIAL:
                    SpecialManagerType sType = ManagerStats.getSpecialManagerType(managerID);
                    if (sType != SpecialManagerType.MISSING) {
                        // Uses Add, so the special manager type must not already be a key in
                        // SpecialManagers.
                        SpecialManagers.Add(sType, true);

                        NetworkConnection.SendStat(new HireUpgradeManager {
                            Time = TimeUtil.GetMsTime(),
                            EmpireType = data.Type,
                            SpecialManagerType = sType,
                            Cost = cost,
                            CurrencyType = costType
                        });
                        return true;
                    }
                    return false;
            }
            return false;
        }

        public bool HasCashUpgrade(int upgradeID) {
            return data.BasicData.CashUpgrades.Contains(upgradeID);
        }

        public bool HasSeedUpgrade(int upgradeID) {
            return data.BasicData.SeedUpgrades.Contains(upgradeID);
        }

        public bool BuyCashUpgrade(int upgradeID) {
            if (HasCashUpgrade(upgradeID)) {
                Debug.Log("Cash upgrade " + upgradeID + " already purchased");
                return false;
            }
            double cost = CashUpgradeStats.Get.getCost(upgradeID);
            // Unaffordable upgrades are refused without spending; duplicates were already rejected
            // above.
            if (cost > Cash) {
                return false;
            }

            SpendResource(BusinessResourceType.CASH, cost);
            data.BasicData.CashUpgrades.Add(upgradeID);
            // Rebuilds every multiplier instead of applying just the new upgrade. Unlocks are
            // reapplied with popups suppressed, so none appear again.
            InitializeMultipliers();

            // Fires on the very first cash upgrade of the first run, since the list holds just
            // this one.
            if (PrestigeCount == 0 && data.BasicData.CashUpgrades.Count == 1) {
                MobileAppTracker.TrackEvent("BoughtCashUpgrade");
            }

            NetworkConnection.SendStat(new GeneralUpgrade {
                Time = TimeUtil.GetMsTime(),
                EmpireType = data.Type,
                UpgradeType = CashUpgradeStats.Get.getUpgradeType(upgradeID),
                UpgradeValue = CashUpgradeStats.Get.getValue(upgradeID),
                Cost = cost,
                CurrencyType = BusinessResourceType.CASH
            });

            return true;
        }

        public int GetMaxCashUpgradeID() {
            List<int> allUpgrades = data.BasicData.CashUpgrades;
            if (allUpgrades.Count > 0) {
                // Sorts the stored upgrade list in place, so its order changes for every later
                // reader. Returns 0 for an empty list.
                allUpgrades.Sort();
                return allUpgrades[allUpgrades.Count - 1];
            }
            return 0;
        }

        public int GetMaxSeedUpgradeID() {
            List<int> allUpgrades = data.BasicData.SeedUpgrades;
            if (allUpgrades.Count > 0) {
                allUpgrades.Sort();
                return allUpgrades[allUpgrades.Count - 1];
            }
            return 0;
        }

        public bool BuySeedsUpgrade(int upgradeID, bool confirmationPopup) {
            if (HasSeedUpgrade(upgradeID)) {
                Debug.Log("Seed upgrade " + upgradeID + " already purchased");
                return false;
            }
            double cost = AngelUpgradeStats.Get.getCost(upgradeID);
            if (cost > Seed) {
                return false;
            }
            // Uses the same 1% confirmation rule as seed-priced managers: without confirmation,
            // and with a ScreenManager available, the popup is shown and nothing is bought.
            if (!confirmationPopup && cost > (Seed * .01)) {
                ScreenManager sm = ScreenManager.instance;
                if (sm != null) {
                    sm.ShowSeedSpendPopup(false, upgradeID);
                    return false;
                }
            }

            SpendResource(BusinessResourceType.SEED, cost);
            data.BasicData.SeedUpgrades.Add(upgradeID);
            // Rebuilds all multipliers so the new seed upgrade takes effect at once.
            InitializeMultipliers();

            NetworkConnection.SendStat(new GeneralUpgrade {
                Time = TimeUtil.GetMsTime(),
                EmpireType = data.Type,
                UpgradeType = AngelUpgradeStats.Get.getUpgradeType(upgradeID),
                UpgradeValue = AngelUpgradeStats.Get.getValue(upgradeID),
                Cost = cost,
                CurrencyType = BusinessResourceType.SEED
            });

            return true;
        }

        private void GainBoughtBusinesses(BusinessType type, int count) {
            Business business = getBusiness(type);
            int originalBoughtCount = business.BoughtCount;
            // A business getting its first bought units starts running right away if it already
            // has a manager.
            if (originalBoughtCount == 0 && count > 0 && Businesses[type].HasManager) {
                Activate(type);
            }
            business.BoughtCount += count;
            // Count already includes the new units, so subtracting the amount added gives the
            // count before this purchase, and UpdateUnlocks applies only the unlocks crossed now.
            UpdateUnlocks(type, business.Count - count, business.Count);

            /* Add tracking event for bakery or cookie shop */
            if (type == BusinessType.BAKERY && PrestigeCount == 0 && originalBoughtCount == 0) {
                MobileAppTracker.TrackEvent("UnlockBakery");
            }
            if (type == BusinessType.COOKIE_SHOP && PrestigeCount == 0 && originalBoughtCount == 0) {
                MobileAppTracker.TrackEvent("UnlockHeadShop");
            }
        }

        public void GainFreeBusinesses(BusinessType type, int count) {
            Business business = getBusiness(type);
            // Activation checks BoughtCount, so free units given to a business with no bought
            // units also start it when it has a manager.
            if (business.BoughtCount == 0 && count > 0 && Businesses[type].HasManager) {
                Activate(type);
            }
            business.FreeCount += count;
            // Free units count toward unlocks just like bought ones.
            UpdateUnlocks(type, business.Count - count, business.Count);
        }

        public double getCost(BusinessType type, int buyCount) {
            Business business = Businesses[type];
            // The type must have an entry in Businesses, because the indexer above does not fall
            // back to getBusiness.
            int startingLevel = business == null ? 0 : business.Count;
            if (buyCount <= 0) { return 0; }
            // Cost is the geometric sum initCost × g^(L+1) × (g^n − 1)/(g − 1) for n units from
            // level L. With initial cost 10, growth 2 and level 0, buying 3 gives 10 × 2 × 7 / 1 =
            // 140, which is 20 + 40 + 80.
            buyCount--;

            double initCost = BusinessStats.getInitialCost(type);
            double growth = BusinessStats.getGrowth(type);
            double growBuyCountNext = Math.Pow(growth, (buyCount + 1));
            double growLevel = Math.Pow(growth, (startingLevel + 1));

            double retVal = initCost * growLevel * (growBuyCountNext - 1) / (growth - 1);
            if (business != null) {
                if (business.HasAccountant) {
                    retVal = retVal * (1.0 - ACCOUNTANT_DISCOUNT);
                }
                if (business.HasDiscounter) {
                    retVal = retVal * (1.0 - DISCOUNTER_DISCOUNT);
                }
            }
            return retVal;
        }

        /* Give reward from watching an ad */
        public void GiveAdReward() {
            // Stops at MAX_AD_COUNT for the day. Each reward restarts the bonus window that
            // GetAdBonusTimeLeft measures.
            if (WatchedAdCount >= MAX_AD_COUNT) { return; }
            WatchedAdCount++;
            LastWatchedAdTime = DateTime.Now;
        }

        /* Convert cash to seeds */
        public double Prestige(bool withDiamonds) {
            // Seeds are computed from the empire before anything is reset. They are written
            // straight into Resources, which bypasses the Seed setter, although a rise would not
            // touch SpentSeed anyway.
            double availableSeeds = PrestigeStats.CalculateAvailableSeeds(this);
            Resources[BusinessResourceType.SEED] = Seed + availableSeeds;

            if (!withDiamonds) {
                // Banks this run's cash into PrestigedCash first. Setting Cash to 0 through its
                // setter adds the old cash to SpentCash, so SpentCash has to be cleared after
                // that, in this order.
                PrestigedCash += Cash + SpentCash;
                Cash = 0;
                SpentCash = 0;
                SpecialManagers.Clear();
                AllProfitMultiplier = 1;
                AllSpeedMultiplier = 1;

                foreach (KeyValuePair<BusinessType, Business> kvp in Businesses) {
                    BusinessType type = kvp.Key;
                    Business business = kvp.Value;
                    // Each business goes back to zero units, except the lemonade stand, which
                    // keeps one bought unit so a new run has something to produce.
                    business.BoughtCount = type == BusinessType.LEMONADE_STAND ? 1 : 0;
                    business.FreeCount = 0;
                    business.HasAccountant = false;
                    business.HasDiscounter = false;
                    business.HasManager = false;
                    business.ProfitMultiplier = 1;
                    business.SpeedMultiplier = 1;
                    business.resetTimeLeft(DateTime.Now.Ticks);
                }

                data.BasicData.CashUpgrades.Clear();
                data.BasicData.SeedUpgrades.Clear();
                // With the upgrades cleared, the rebuild keeps only the flag bonus, the diamond
                // upgrades and the unlocks matching the reset counts.
                InitializeMultipliers();

                // Preferences specific to a prestige should re-appear as it is now a new prestige
                global::PreferencesManager.ClearFlagsOnPrestige();
                // Incremented after the reset, so the stat below reports the new prestige number.
                // Prestiging with diamonds only adds seeds and reports the stat.
                PrestigeCount++;
                if (PrestigeCount == 1) {
                    MobileAppTracker.TrackEvent("FirstPrestige");
                }
            }

            NetworkConnection.SendStat(new GalneZa.Pebble.GameServerNotifications.Messages.Prestige {
                Time = TimeUtil.GetMsTime(),
                EmpireType = data.Type,
                PrestigeNum = PrestigeCount,
                UsedDiamonds = withDiamonds,
                SeedsGained = availableSeeds
            });

            return availableSeeds;
        }

        public long GetAdBonusTimeLeft() {
            // Ticks left in the bonus window since the last ad. The value goes negative once the
            // window has passed.
            return AD_REV_LENGTH - (DateTime.Now.Ticks - LastWatchedAdTime.Ticks);
        }
    }
}
