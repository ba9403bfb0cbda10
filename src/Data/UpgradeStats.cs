using GalneZa.Pebble.GameServerNotifications.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using UnityEngine;

namespace GalneZa.Pebble.Client.Data
{
    /// <summary>
    /// An upgrade list read from a data file. Id 0 is a NONE row, so the ids that can be bought
    /// run from 1 to one less than getlenghtOfUpgrades.
    /// </summary>
    public class BaseUpgradeStats
    {
        // Values
        protected IDictionary<int, UpgradeType> upgradeTypes = new Dictionary<int, UpgradeType>();
        protected IDictionary<int, double> values = new Dictionary<int, double>();
        protected IDictionary<int, double> costs = new Dictionary<int, double>();
        protected IDictionary<int, String> names = new Dictionary<int, String>();
        protected ReadOnlyCollection<int> ids;

        protected BaseUpgradeStats(String filePath)
        {
            parseTextFile(filePath);
        }

        private void parseTextFile(String filePath)
        {
            TextAsset textFile = (TextAsset)Resources.Load(filePath, typeof(TextAsset));
            System.IO.StringReader reader = new System.IO.StringReader(textFile.text);

            List<int> idList = new List<int>();

            // Skip header info
            reader.ReadLine();

            // Read Data
            String text;
            while ((text = reader.ReadLine()) != null)
            {
                String[] tokens = text.Split('\t');

                // Header: id	type	value	cost	name
                if (tokens.Length < 5)
                {
                    Debug.Log("Row missing a column, skipping row: " + text);
                    continue;
                }

                int id = int.Parse(tokens[0]);
                idList.Add(id);
                if (Enum.IsDefined(typeof(UpgradeType), tokens[1]))
                {
                    upgradeTypes[id] = (UpgradeType)Enum.Parse(typeof(UpgradeType), tokens[1]);
                }
                else
                {
                    // An unknown type is kept as NONE, which no list shows or applies.
                    upgradeTypes[id] = UpgradeType.NONE;
                    Debug.LogWarning("Couldn't parse UpgradeType: " + tokens[1]);
                }
                values[id] = Double.Parse(tokens[2], CultureInfo.InvariantCulture);
                costs[id] = Double.Parse(tokens[3], CultureInfo.InvariantCulture);
                names[id] = tokens[4];
            }

            idList.Sort();
            ids = new ReadOnlyCollection<int>(idList);

            // Clean up
            reader.Close();
        }

        //
        // Public API Starts Here
        //

        public UpgradeType getUpgradeType(int id)
        {
            return upgradeTypes.ContainsKey(id) ? upgradeTypes[id] : UpgradeType.NONE;
        }

        public double getValue(int id)
        {
            return values.ContainsKey(id) ? values[id] : 0;
        }

        public double getCost(int id)
        {
            // -1 marks an unknown id, as in ManagerStats.
            return costs.ContainsKey(id) ? costs[id] : -1;
        }

        public String getUpgradeName(int id)
        {
            return names.ContainsKey(id) ? names[id] : "Empty";
        }

        public ReadOnlyCollection<int> GetIDs()
        {
            return ids;
        }

        public int getlenghtOfUpgrades()
        {
            return ids.Count;
        }
    }

    public class CashUpgradeStats : BaseUpgradeStats
    {
        private static CashUpgradeStats instance = null;

        private CashUpgradeStats() : base("Data/cashUpgradeStats")
        {
        }

        public static CashUpgradeStats Get
        {
            get
            {
                if (instance == null)
                {
                    instance = new CashUpgradeStats();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// The seed upgrades; their costs are in seeds.
    /// </summary>
    public class AngelUpgradeStats : BaseUpgradeStats
    {
        private static AngelUpgradeStats instance = null;

        private AngelUpgradeStats() : base("Data/angelUpgradeStats")
        {
        }

        public static AngelUpgradeStats Get
        {
            get
            {
                if (instance == null)
                {
                    instance = new AngelUpgradeStats();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// The diamond upgrades; their costs are in diamonds.
    /// </summary>
    public class DiamondUpgradeStats : BaseUpgradeStats
    {
        private static DiamondUpgradeStats instance = null;

        private DiamondUpgradeStats() : base("Data/diamondUpgradeStats")
        {
        }

        public static DiamondUpgradeStats Get
        {
            get
            {
                if (instance == null)
                {
                    instance = new DiamondUpgradeStats();
                }
                return instance;
            }
        }

        /// <summary>
        /// The smallest all-profit multiplier above the current one, or the current one when none
        /// is above it.
        /// </summary>
        public int GetNextAllProfitMultiplier(int currentMultiplier)
        {
            int next = int.MaxValue;
            foreach (int id in ids)
            {
                int multiplier = (int)getValue(id);
                if (getUpgradeType(id) == UpgradeType.ALL_PROFIT && multiplier > currentMultiplier)
                {
                    next = Math.Min(next, multiplier);
                }
            }
            return next == int.MaxValue ? currentMultiplier : next;
        }
    }

    /// <summary>
    /// Which upgrade types raise profits or give businesses, and for which business.
    /// </summary>
    public static class UpgradeStats
    {
        public static bool isProfitUpgrade(UpgradeType type)
        {
            return type == UpgradeType.ALL_BUSINESS_PROFITS
                   || (type >= UpgradeType.GROW_POT_PROFIT && type <= UpgradeType.MARIJUANA_LAND_PROFIT);
        }

        public static bool isBuyUpgrade(UpgradeType type)
        {
            return type >= UpgradeType.GROW_POT_BUY && type <= UpgradeType.MARIJUANA_LAND_BUY;
        }

        /// <summary>
        /// The business of a per-business type; DEFAULT for the others.
        /// </summary>
        public static BusinessType getBusinessType(UpgradeType type)
        {
            if (type >= UpgradeType.GROW_POT_PROFIT && type <= UpgradeType.MARIJUANA_LAND_PROFIT)
            {
                return BusinessType.GROW_POT + (type - UpgradeType.GROW_POT_PROFIT);
            }
            if (isBuyUpgrade(type))
            {
                return BusinessType.GROW_POT + (type - UpgradeType.GROW_POT_BUY);
            }
            return BusinessType.DEFAULT;
        }
    }
}
