/*
 * Loads unlock tables, one tab-separated text asset per business plus one covering all businesses,
 * and serves per-id lookups from them. AllUnlockStats builds every table eagerly when its type is
 * first initialized and indexes them by BusinessType. Each UnlockStats maps columns to values
 * through the header row, so a file may carry only some of the known columns. For ids a table
 * lacks, getters return -1, ALL, PROFIT or "Empty".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;
using UnityEngine.SocialPlatforms;

using Object = UnityEngine.Object;

namespace GalneZa.Pebble.Client.Data{
    public class AllUnlockStats
    {
        /// <summary>
        /// Declared before instance so that this initializer runs first; static initializers run in
        /// text order. The table loads inside instance's initializer then raise count to the total
        /// number of rows across all files. If this field were moved below instance, it would reset
        /// count to 0 after loading.
        /// </summary>
        public static int count = 0;
        /// <summary>
        /// Built during type initialization, so a missing or malformed file surfaces as a
        /// TypeInitializationException on first use.
        /// </summary>
        private static AllUnlockStats instance = new AllUnlockStats();
        private Dictionary<BusinessType, UnlockStats> stats;

        private AllUnlockStats()
        {
            stats = new Dictionary<BusinessType, UnlockStats>();
            stats.Add(BusinessType.ALL, new UnlockStats("Data/unlockEverythingStats"));
            stats.Add(BusinessType.GROW_POT, new UnlockStats("Data/unlockGrowPotStats"));
            stats.Add(BusinessType.ROLL_JOINTS, new UnlockStats("Data/unlockRollJointsStats"));
            stats.Add(BusinessType.BAKERY, new UnlockStats("Data/unlockBakeryStats"));
            stats.Add(BusinessType.HEADSHOP, new UnlockStats("Data/unlockHeadShopStats"));
            stats.Add(BusinessType.MUNCHIES, new UnlockStats("Data/unlockMunchiesStats"));
            stats.Add(BusinessType.DISPENSARY, new UnlockStats("Data/unlockDispensaryStats"));
            stats.Add(BusinessType.DELIVERY, new UnlockStats("Data/unlockDeliveryStats"));
            stats.Add(BusinessType.RESEARCH, new UnlockStats("Data/unlockResearchStats"));
            stats.Add(BusinessType.GENETICS, new UnlockStats("Data/unlockGeneticsStats"));
            stats.Add(BusinessType.MARIJUANA_LAND, new UnlockStats("Data/unlockMarijuanaLandStats"));
        }

        public static AllUnlockStats Get
        {
            get
            {
                return instance;
            }
        }

        public UnlockStats this[BusinessType type]
        {
            get
            {
                // A BusinessType without a loaded table throws KeyNotFoundException rather than
                // returning null.
                return stats[type];
            }
        }
    }

    public class UnlockStats
    {
        public static int totalCummulativeUnlocks = 0;
        // Values
        protected IDictionary<int, int> counts = new Dictionary<int, int>();
        protected IDictionary<int, double> multipliers = new Dictionary<int, double>();
        protected IDictionary<int, UnlockStats.BonusType> bonusTypes = new Dictionary<int, UnlockStats.BonusType>();
        protected IDictionary<int, BusinessType> applicableBusinesses = new Dictionary<int, BusinessType>();
        protected IDictionary<int, string> name = new Dictionary<int, string>();
        public int TotalLines { get; protected set; }
        public int MaxId
        {
            get;
            protected set;
        }

        internal UnlockStats(String file) {
            parseTextFile(file);
        }

        /// <summary>
        /// It is public, so a second call on the same object merges another file's rows into these
        /// dictionaries, adds to AllUnlockStats.count again, and replaces MaxId and TotalLines with
        /// that file's figures.
        /// </summary>
        public void parseTextFile(String filePath)
        {
            TextAsset textFile = (TextAsset)Resources.Load(filePath, typeof(TextAsset));
            System.IO.StringReader reader = new System.IO.StringReader(textFile.text);
            int lines = 0;
            int max = 0;

            // Skip header info
            String text;
            // An asset with no lines makes ReadLine return null here, and the Split then throws.
            string[] headerColumns = reader.ReadLine().Split('\t');
            while ((text = reader.ReadLine()) != null)
            {
                String[] tokens = text.Split('\t');

                // A row needs at least as many cells as the header has; extra cells are ignored.
                if (tokens.Length < headerColumns.Length)
                {
                    Debug.Log("Row missing a column, skipping row: " + text);
                    continue;
                }

                // The first cell is always read as the id, whatever the header names it.
                int id = int.Parse(tokens[0]);
                int i = 1;
                // Cells are matched by counting recognized headers, not by header position: the
                // n-th header that names a Col value takes tokens[n]. So recognized columns must
                // directly follow the id column, with any unrecognized ones after them.
                foreach (string column in headerColumns)
                {
                    if (Enum.IsDefined(typeof(UnlockStats.Col), column))
                    {
                        UnlockStats.Col col = (UnlockStats.Col)Enum.Parse(typeof(UnlockStats.Col), column);
                        saveStat(id, col, tokens[i++]);
                    }
                }
                lines++;
                // MaxId stays 0 for a file with no accepted rows, and TotalLines counts a repeated
                // id each time it appears.
                max = Math.Max(max, id);
                AllUnlockStats.count++;
            }
            // Clean up
            reader.Close();
            MaxId = max;
            TotalLines = lines;
        }

		public enum BonusType
		{
			SPEED,
			PROFIT
		}

        public enum Col
        {
            COUNT,
            MULTIPLIER,
            BONUS_TYPE,
            APPLICABLE_BUSINESS,
            TOTAL,
            NAME
        }

        private void saveStat(int id, Col col, string value)
        {
            switch (col)
            {
                case Col.COUNT:
                    counts[id] = int.Parse(value);
                    break;
                case Col.MULTIPLIER:
                    multipliers[id] = double.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case Col.BONUS_TYPE:
                    if (Enum.IsDefined(typeof(UnlockStats.BonusType), value))
                    {
                        bonusTypes[id] = (UnlockStats.BonusType)Enum.Parse(typeof(UnlockStats.BonusType), value);
                    }
                    else
                    {
                        bonusTypes[id] = UnlockStats.BonusType.PROFIT;
                        Debug.LogWarning("Couldn't parse Unlock BonusType: " + value);
                    }
                    break;
                case Col.APPLICABLE_BUSINESS:
                    if (Enum.IsDefined(typeof(BusinessType), value))
                    {
                        applicableBusinesses[id] = (BusinessType)Enum.Parse(typeof(BusinessType), value);
                    }
                    else
                    {
                        applicableBusinesses[id] = BusinessType.ALL;
                        // A blank cell means all businesses and logs no warning; only nonempty
                        // unknown names are logged.
                        if (value.Length != 0)
                        {
                            Debug.LogWarning("Couldn't parse applicableBusinesses BusinessType: " + value);
                        }
                    }
                    break;
                case Col.TOTAL:
                    // TOTAL is read only to consume its cell so that later columns stay aligned;
                    // its value is discarded.
                    break;
                case Col.NAME:
                    name[id] = value;
                    break;
            }
        }

        //
        // Public API Starts Here
        //
        public double getMultiplier(int id)
        {
            return multipliers.ContainsKey(id) ? multipliers[id] : -1;
        }

        public BusinessType getApplicableBusiness(int id)
        {
            return applicableBusinesses.ContainsKey(id) ? applicableBusinesses[id] : BusinessType.ALL;
        }

        /**
         * Return a valid BonusType enum if in data file and found
         * Otherwise: BonusType.PROFIT
         */
        public UnlockStats.BonusType getBonusType(int id)
        {
            return bonusTypes.ContainsKey(id) ? bonusTypes[id] : UnlockStats.BonusType.PROFIT;
        }

        public int getCount(int id)
        {
            return counts.ContainsKey(id) ? counts[id] : -1;
        }
        /// <summary>
        /// Counts distinct ids that had a COUNT column, so a file without that column reports 0.
        /// </summary>
        public int getNumUnlocks()
        {
            return counts.Count;
        }
        public int getBusinessTypeLenght()
        {
            return counts.Count;
        }

        //Added for ease of debugging
        public string getName(int id)
        {
            return name.ContainsKey(id) ? name[id] : "Empty";
        }
    }
}
