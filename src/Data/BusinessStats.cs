/*
 * Loads per-business economy numbers from a tab-separated text asset into dictionaries keyed by
 * BusinessType, and answers cost and revenue queries from them. The table is parsed once, lazily,
 * on the first call to any static getter, since each getter goes through Instance. Lookups for a
 * type absent from the file return 0, so getCost and getRevenue also yield 0 for such types.
 */
using GalneZa.Pebble.GameServerNotifications.Messages;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GalneZa.Pebble.Client.Data
{

    // Pebble Project
    public class BusinessStats
    {
        private static BusinessStats instance = null;
        public static int MAX_BUSINESS_LEVEL = 10000;

        // Values
        protected IDictionary<BusinessType, double> initialCost = new Dictionary<BusinessType, double>();
        protected IDictionary<BusinessType, double> growth = new Dictionary<BusinessType, double>();
        protected IDictionary<BusinessType, long> ticks = new Dictionary<BusinessType, long>();
        protected IDictionary<BusinessType, double> initialRevenue = new Dictionary<BusinessType, double>();

        // Constructor
        private BusinessStats()
        {
            parseTextFile("Data/businessstats");
        }

        /// <summary>
        /// If loading throws, instance stays null and the next access tries the whole load again.
        /// </summary>
        public static BusinessStats Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BusinessStats();
                }

                return instance;
            }
        }

        private void parseTextFile(String filePath)
        {
            // Resources.Load returns null for a missing asset, so the next line then throws a
            // NullReferenceException.
            TextAsset textFile = (TextAsset)Resources.Load(filePath, typeof(TextAsset));
            System.IO.StringReader reader = new System.IO.StringReader(textFile.text);

            // Skip header info
            reader.ReadLine();

            // Read Data
            String text;
            while ((text = reader.ReadLine()) != null)
            {
                String[] tokens = text.Split('\t');

                // Columns past the fifth are ignored; a row with fewer columns is logged and
                // skipped rather than throwing.
                if (tokens.Length < 5)
                {
                    Debug.Log("Row missing a column, skipping row: " + text);
                    continue;
                }

                // Enum.IsDefined with a string matches member names exactly, case included. A
                // later row for the same type overwrites the earlier values.
                if (Enum.IsDefined(typeof(BusinessType), tokens[0]))
                {
                    BusinessType type = (BusinessType)Enum.Parse(typeof(BusinessType), tokens[0]);

                    saveStat(type, Col.INITIAL_COST, tokens[1]);
                    saveStat(type, Col.GROWTH, tokens[2]);
                    saveStat(type, Col.TIME, tokens[3]);
                    saveStat(type, Col.INITIAL_REVENUE, tokens[4]);
                }
                else
                {
                    Debug.LogWarning("Couldn't parse BusinessType: " + tokens[0]);
                }
            }

            // Clean up
            reader.Close();
        }

        public enum Col
        {
            INITIAL_COST,
            GROWTH,
            TIME,
            INITIAL_REVENUE
        }

        private void saveStat(BusinessType type, Col col, string value)
        {
            switch (col)
            {
                case Col.INITIAL_COST:
                    // The file's numbers use a decimal point whatever the device's culture. A
                    // non-numeric cell throws and aborts the rest of the load.
                    initialCost[type] = Double.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case Col.GROWTH:
                    growth[type] = Double.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case Col.TIME:
                    double seconds = Double.Parse(value, CultureInfo.InvariantCulture);
                    // Stored as TimeSpan ticks of 100 ns, so a cell of 1.5 seconds becomes
                    // 15,000,000.
                    ticks[type] = TimeSpan.FromSeconds(seconds).Ticks;
                    break;
                case Col.INITIAL_REVENUE:
                    initialRevenue[type] = Double.Parse(value, CultureInfo.InvariantCulture);
                    break;
            }
        }

        //
        // Public API Starts Here
        //

        public static double getInitialCost(BusinessType type)
        {
            double value = 0;
            // TryGetValue sets value to 0 on a miss, so in each of these getters an unknown type
            // reads as 0.
            Instance.initialCost.TryGetValue(type, out value);
            return value;
        }

        public static double getGrowth(BusinessType type)
        {
            double value = 0;
            Instance.growth.TryGetValue(type, out value);
            return value;
        }

        public static long getTime(BusinessType type)
        {
            long value = 0;
            Instance.ticks.TryGetValue(type, out value);
            return value;
        }

        public static double getInitialRevenue(BusinessType type)
        {
            double value = 0;
            Instance.initialRevenue.TryGetValue(type, out value);
            return value;
        }

        /// <summary>
        /// Cost grows geometrically: initial cost 4 and growth 1.07 at level 2 give 4 * 1.1449 =
        /// 4.5796. At level 0 it is the initial cost.
        /// </summary>
        public static double getCost(BusinessType type, int businessLevel)
        {
            return BusinessStats.getInitialCost(type) * Math.Pow(BusinessStats.getGrowth(type), businessLevel);
        }

        /// <summary>
        /// Revenue is linear in level, so level 0 earns nothing and level 3 earns three times the
        /// initial revenue.
        /// </summary>
        public static double getRevenue(BusinessType type, int businessLevel)
        {
            return BusinessStats.getInitialRevenue(type) * businessLevel;
        }
    }
}
