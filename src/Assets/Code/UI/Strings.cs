/*
 * Holds the game's display text in three static lookup tables filled once by the static
 * constructor: general text, upgrade description templates and time-unit templates. Get,
 * GetUpgrade and GetTime look a key up in one table and, when values are given, fill the template
 * with string.Format; a missing key yields an empty string rather than an error.
 * GetUpgradeDescription picks an upgrade template from the upgrade's type and fills it with the
 * upgrade's value and, where needed, a business name taken from the general table. The time
 * formatters split a tick count or a TimeSpan into days, hours, minutes and seconds for countdown
 * text.
 */
using UnityEngine;
using System.Collections.Generic;
using GalneZa.Pebble.GameServerNotifications.Messages;
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.Client.Assets.Code.Data;
using GalneZa.Pebble.Client.State;
using System;
using System.Text;
using GalneZa.Pebble.Client.Util;

namespace GalneZa.Pebble.Client.Assets.Code.UI
{
    class Strings
    {
        /// <summary>
        /// General text; business names are looked up here by the ToString() of a business enum
        /// value, so those keys must match the enum member names exactly.
        /// </summary>
        private static Dictionary<string, string> stringMap = new Dictionary<string, string>();

        /// <summary>
        /// Templates read only through GetUpgrade; keeping them in their own table means their keys
        /// cannot clash with those in stringMap.
        /// </summary>
        private static Dictionary<string, string> upgradesMap = new Dictionary<string, string>();

        /// <summary>
        /// Read only through GetTime; D2 pads hours, minutes and seconds to two digits while days
        /// stay unpadded, so 3 hours gives "03h" but 3 days gives "3d".
        /// </summary>
        private static Dictionary<string, string> timeMap = new Dictionary<string, string>();

        static Strings()
        {
            // Main
            stringMap["CASH_FORMAT"] = "${0}";
            stringMap["PERCENT_FORMAT"] = "{0}%";
            stringMap["MULTIPLIER"] = "{0}x";
            stringMap["MULTIPLIER_MAX"] = "Max";
            stringMap["DIAMOND_QUANTITY"] = "{0} Diamonds";
            stringMap["BUSINESSES"] = "Businesses";
            stringMap["SEED"] = "Seed";
            stringMap["SEEDS"] = "Seeds";
            stringMap["REVENUE_PER_INTERVAL"] = "{0} {1}";
            stringMap["REVENUE_PER_SEC"] = "{0} {1}\nPer Second";

            // Ads
            stringMap["AD_INFO_TITLE"] = "Take a break!";
            stringMap["AD_INFO_TEXT"] = "Too much work and not enough play harshes your mellow. Chill out and watch a short video for a temporary boost to make the most of your time!";

            stringMap["AD_REWARD_TITLE"] = "Enjoy!";
            stringMap["AD_REWARD_TEXT"] = "Thanks for chilling with us. Feel free to chill here anytime you want to refresh your Boost!";

            // {0} is the number of boosts used and {1} the daily limit, so 2 and 5 give "You have
            // used 2/5 boosts today."
            stringMap["WATCHED_AD"] = "You have used {0}/{1} boosts today.";

            stringMap["WATCHED_MAX_ADS"] = "You've already used all {0} boosts for today, try back tomorrow.";

            stringMap["CONFIRMATION_SWEET"] = "Sweet!";
            stringMap["CONFIRMATION_OKAY"] = "Okay";


            stringMap["TIME_AWAY"] = "Time Away: <color=#FFEC00FF>{0}</color>";

            // Businesses
            stringMap["GROW_POT"] = "Pot Growing";
            stringMap["ROLL_JOINTS"] = "Joint Rolling";
            stringMap["BAKERY"] = "Bakery";
            stringMap["HEAD_SHOP"] = "Head Shop";
            stringMap["MUNCHIES"] = "Munchies";
            stringMap["DISPENSARY"] = "Dispensary";
            stringMap["DELIVERY"] = "Delivery";
            stringMap["RESEARCH"] = "Research";
            stringMap["GENETICS"] = "Genetics";
            stringMap["MARIJUANA_LAND"] = "MarijuanaLand";
            stringMap["DEFAULT"] = "All Business";

            // Upgrades
            upgradesMap["PROFIT_FORMAT"] = "{0} Profits x{1}";
            // Count comes before the business name here, the reverse of PROFIT_FORMAT, and
            // GetUpgradeDescription passes its arguments in the matching order.
            upgradesMap["BUSINESS_GAINED_FORMAT"] = "+{0} {1} Businesses";
            upgradesMap["SEED_POTENCY_FORMAT"] = "Seed Bonus Profits +{0}%";
            upgradesMap["ALL_BUSINESS_PROFITS_DETAILS"] = "All Profits x{0}";
            upgradesMap["COLLECT_SEEDS_DETAILS"] = "Collect Seeds Without Restarting!";
            upgradesMap["SKIP_DAY_DETAILS"] = "Collect 1 Day's Worth of Profits";
            upgradesMap["SKIP_WEEK_DETAILS"] = "Collect 7 Day's Worth of Profits";

            // Time
            timeMap["DAYS"] = "{0}d";
            timeMap["HOURS"] = "{0:D2}h";
            timeMap["MINUTES"] = "{0:D2}m";
            timeMap["SECONDS"] = "{0:D2}s";
        }

        /// <summary>
        /// Gets a string value by key, returns empty string if not found
        /// </summary>
        public static string Get(string key)
        {
            string found;
            // TryGetValue throws ArgumentNullException for a null key; a missing key or a stored
            // null both return an empty string, so the result can go straight into UI text.
            if (!stringMap.TryGetValue(key, out found) || found == null)
            {
                return string.Empty;
            }

            return found;
        }

        /// <summary>
        /// Gets a string based on key, and passes it any provided values
        /// </summary>
        public static string Get(string key, params object[] values)
        {
            string found;
            if (!stringMap.TryGetValue(key, out found) || found == null)
            {
                return string.Empty;
            }

            // A call such as Get("SEED") binds to the one-argument overload instead. string.Format
            // throws FormatException if the template has more placeholders than values; extra
            // values are ignored.
            return string.Format(found, values);
        }

        public static string GetUpgrade(string key, params object[] values)
        {
            string found;
            if (!upgradesMap.TryGetValue(key, out found) || found == null)
            {
                return string.Empty;
            }

            // Templates without placeholders, such as COLLECT_SEEDS_DETAILS, work with an empty
            // values array.
            return string.Format(found, values);
        }

        public static string GetTime(string key, long val)
        {
            string found;
            if (!timeMap.TryGetValue(key, out found) || found == null)
            {
                return string.Empty;
            }

            // val is a long, which the D2 specifier accepts, so 7 minutes becomes "07m".
            return string.Format(found, val);
        }

        public static string GetUpgradeDescription(BaseUpgradeStats stats, int id)
        {
            // Profit upgrades are checked first, with the all-business case split out because it
            // has no single business to name. Buy upgrades come next, then the remaining types one
            // by one. A type that none of these branches matches returns an empty string.
            UpgradeType type = stats.getUpgradeType(id);
            if (UpgradeStats.isProfitUpgrade(type))
            {
                if (type == UpgradeType.ALL_BUSINESS_PROFITS)
                {
                    return GetUpgrade("ALL_BUSINESS_PROFITS_DETAILS", stats.getValue(id));
                }
                else
                {
                    // If the targeted business is BAKERY and the value is 3, the name resolves to
                    // "Bakery" and the result is "Bakery Profits x3".
                    string businessName = Get(UpgradeStats.getBusinessType(type).ToString());
                    return GetUpgrade("PROFIT_FORMAT", businessName, stats.getValue(id));
                }
            }
            else if (UpgradeStats.isBuyUpgrade(type))
            {
                string businessName = Get(UpgradeStats.getBusinessType(type).ToString());
                // With a value of 10 and the name Bakery, this gives "+10 Bakery Businesses".
                return GetUpgrade("BUSINESS_GAINED_FORMAT", stats.getValue(id), businessName);
            }
            else if (type == UpgradeType.SEED_POTENCY)
            {
                return GetUpgrade("SEED_POTENCY_FORMAT", stats.getValue(id));
            }
            else if (type == UpgradeType.COLLECT_SEEDS)
            {
                return GetUpgrade("COLLECT_SEEDS_DETAILS");
            }
            else if (type == UpgradeType.TIME_COLLECT_DAY)
            {
                return GetUpgrade("SKIP_DAY_DETAILS");
            }
            else if (type == UpgradeType.TIME_COLLECT_WEEK)
            {
                return GetUpgrade("SKIP_WEEK_DETAILS");
            }

            return string.Empty;
        }

        /// <param name="span">time span in ticks</param>
        public static string FormatTimeLeftExtended(long span, int maxPlaces)
        {
            // Peels off days, hours, minutes and seconds in turn, appending only units above zero
            // and stopping once maxPlaces units have been written. For 1 d 2 h 3 m 4 s with
            // maxPlaces 2 it writes "1d", then "02h", and returns "1d 02h". Zero units are
            // skipped, not counted, so 1 d 0 h 0 m 5 s with maxPlaces 2 gives "1d 05s".
            StringBuilder builder = new StringBuilder();

            int placesAdded = 0;

            // Read Days
            int days = (int)(span / TimeSpan.TicksPerDay);
            // Multiplying the int by the long TicksPerDay promotes the product to long, so this
            // subtraction cannot overflow; for a nonnegative span the remainder is then under one
            // day.
            span -= days * TimeSpan.TicksPerDay;
            if (days > 0)
            {
                builder.Append(GetTime("DAYS", days));
                placesAdded++;
                // The check runs after appending, so a maxPlaces of 0 or less still lets the first
                // nonzero unit through.
                if (placesAdded >= maxPlaces)
                {
                    return builder.ToString();
                }

                builder.Append(' ');
            }

            // Read Hours
            int hours = (int)(span / TimeSpan.TicksPerHour);
            span -= hours * TimeSpan.TicksPerHour;
            if (hours > 0)
            {
                builder.Append(GetTime("HOURS", hours));
                placesAdded++;
                if (placesAdded >= maxPlaces)
                {
                    return builder.ToString();
                }

                builder.Append(' ');
            }

            // Read Mins
            int mins = (int)(span / TimeSpan.TicksPerMinute);
            span -= mins * TimeSpan.TicksPerMinute;
            if (mins > 0)
            {
                builder.Append(GetTime("MINUTES", mins));
                placesAdded++;
                if (placesAdded >= maxPlaces)
                {
                    return builder.ToString();
                }

                builder.Append(' ');
            }

            // Read Secs
            int secs = (int)(span / TimeSpan.TicksPerSecond);
            span -= secs * TimeSpan.TicksPerSecond;
            if (secs > 0)
            {
                builder.Append(GetTime("SECONDS", secs));
            }

            // A zero or negative span has no unit above zero and yields an empty string.
            return builder.ToString();
        }

        public static string FormatTimeLeft(long span)
        {
            // Read Days
            int days = (int)(span / TimeSpan.TicksPerDay);
            span -= days * TimeSpan.TicksPerDay;

            // Read Hours
            int hours = (int)(span / TimeSpan.TicksPerHour);
            span -= hours * TimeSpan.TicksPerHour;

            // Read Mins
            int mins = (int)(span / TimeSpan.TicksPerMinute);
            span -= mins * TimeSpan.TicksPerMinute;

            // Read Secs
            int secs = (int)(span / TimeSpan.TicksPerSecond);

            // Days appear only when at least one full day remains. Ticks for 90061 seconds give
            // "1:01:01:01", and ticks for 3725 seconds give "01:02:05". Hours stay below 24 here
            // because whole days were already removed.
            if (days > 0)
            {
                return string.Format("{0}:{1:D2}:{2:D2}:{3:D2}", days, hours, mins, secs, System.Globalization.CultureInfo.InvariantCulture);
            }

            return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, mins, secs, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string FormatTimeLeft(TimeSpan span)
        {
            // A positive TimeSpan already keeps its components in range (Hours 0 to 23), so this
            // gives the same layout as the tick-based overload.
            if (span.Days > 0)
            {
                return string.Format("{0}:{1:D2}:{2:D2}:{3:D2}", span.Days, span.Hours, span.Minutes,
                                     span.Seconds, System.Globalization.CultureInfo.InvariantCulture);
            }

            return string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds, 
                                 System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string Get(BusinessType type)
        {
            // Lenient lookup: a business type with no entry yields an empty string.
            return Get(type.ToString());
        }

        public static string GetBusinessString(BusinessType businessType)
        {
            // Strict lookup: the indexer throws KeyNotFoundException when the business has no
            // entry, unlike Get(BusinessType).
            return stringMap[businessType.ToString()];
        }
    }
}
