/*
 * Loads manager definitions from one tab-separated text asset and purchase quotes from a second,
 * keeping each column in its own dictionary keyed by manager id. Parsing happens once, lazily,
 * through Instance, and every static getter reads from that shared instance. Unknown ids never
 * throw: the getters fall back to fixed defaults such as "Empty", -1 or an enum's zero member. The
 * id list handed out by GetIDs is sorted and read-only.
 */
using GalneZa.Pebble.GameServerNotifications.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using UnityEngine;

using Object = UnityEngine.Object;

namespace GalneZa.Pebble.Client.Data
{


    // Pebble Project
    public class ManagerStats
    {
        private static ManagerStats instance = null;

        // Values
        protected IDictionary<int, ManagerType> managerTypes = new Dictionary<int, ManagerType>();
        protected IDictionary<int, BusinessType> businessTypes = new Dictionary<int, BusinessType>();
        /// <summary>
        /// A manager's type column lands either here or in businessTypes, never both, so special
        /// managers have no business type of their own.
        /// </summary>
        protected IDictionary<int, SpecialManagerType> specialTypes = new Dictionary<int, SpecialManagerType>();
        protected IDictionary<int, BusinessResourceType> costTypes = new Dictionary<int, BusinessResourceType>();
        protected IDictionary<int, double> costs = new Dictionary<int, double>();
        protected IDictionary<int, String> name = new Dictionary<int, String>();
        protected IDictionary<int, String> descripton = new Dictionary<int, String>();
        protected IDictionary<int, String> managerQuote = new Dictionary<int, String>();
        /// <summary>
        /// Holds every parsed id in ascending order, duplicates included, whereas the dictionaries
        /// keep one entry per id.
        /// </summary>
        protected ReadOnlyCollection<int> ids;

        /// <summary>
        /// The constructor is internal, so code in the same assembly can build a separate instance
        /// that reparses both files; the static getters still use only Instance.
        /// </summary>
        internal ManagerStats() {
            parseTextFile("Data/managerstats");
            parseQuotesFile("Data/managerPurchaseQuotes");
        }

        public static ManagerStats Instance {
            get {
                // A throw during either parse leaves instance null, so the next access starts both
                // loads over.
                if (instance == null) {
                    instance = new ManagerStats();
                }

                return instance;
            }
        }


        /**
       * Parse Text File - Set Types correctly
       */
        private void parseTextFile(String filePath)
        {
            // Resources.Load yields null for a missing asset, and the following .text access then
            // throws.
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

                // Header: ManagerType	type	deprecated	costType	cost	name	description
                if (tokens.Length < 7)
                {
                    // Short rows are logged and skipped without adding their id; columns beyond
                    // the seventh are ignored.
                    Debug.Log("Row missing a column, skipping row: " + text);
                    continue;
                }

                // A non-numeric id throws here and aborts the whole load; a repeated id overwrites
                // that id's earlier values.
                int id = int.Parse(tokens[0]);
                idList.Add(id);
                saveStat(id, Col.MANAGER_TYPE, tokens[1]);
                saveStat(id, Col.TYPE, tokens[2]);
                saveStat(id, Col.COST_TYPE, tokens[3]);
                saveStat(id, Col.COST, tokens[4]);
                saveStat(id, Col.NAME, tokens[5]);
                saveStat(id, Col.DESCRIPTION, tokens[6]);
            }

            // Not sure if these needs to be in order, but we will do so to keep consistent with list order
            idList.Sort();
            // Sorting makes the ids come out ascending whatever the file order, so rows 3, 1, 2
            // yield 1, 2, 3.
            ids = new ReadOnlyCollection<int>(idList);

            // Clean up
            reader.Close();
        }

        public enum Col
        {
            MANAGER_TYPE,
            TYPE,
            COST_TYPE,
            COST,
            NAME,
            DESCRIPTION
        }


        public enum QuoteCol
        { 
            MANAGER_NAME,
            MANAGER_QUOTE
        }

        public static string getManagerQuote(int id){
            // An id with no quote row gets the literal text "Empty", the same fallback the name
            // and description getters use.
            return Instance.managerQuote.ContainsKey(id) ? Instance.managerQuote[id] : "Empty";
        }

        /**
      * Parse Text File - Set Types correctly
        * Needed to arrange the quotes into a seperate file due to the Italics tag put in the actual button convo
      */
        private void parseQuotesFile(String filePath)
        {
            TextAsset textFile = (TextAsset)Resources.Load(filePath, typeof(TextAsset));
            System.IO.StringReader reader = new System.IO.StringReader(textFile.text);

            // Skip header info
            reader.ReadLine();

            // Read Data
            String text;
            // Quotes are keyed by row position, not by the name column. The first complete row
            // gets id 1 and the next gets 2, and a skipped short row does not use up an id. So a
            // quote reaches the right manager only when manager ids run 1, 2, 3 in the quote
            // file's order.
            short id = 1;
            while ((text = reader.ReadLine()) != null)
            {
                String[] tokens = text.Split('\t');

                // Header: Manager Name	Manager Quote
                if (tokens.Length < 2)
                {
                    Debug.Log("Row missing a column, skipping row: " + text);
                    continue;
                }

                saveQuoteStat(id, QuoteCol.MANAGER_NAME, tokens[0]);
                saveQuoteStat(id, QuoteCol.MANAGER_QUOTE, tokens[1]);
                id++;
            }

            // Clean up
            reader.Close();
        }

        private void saveQuoteStat(short id, QuoteCol col, string value)
        {
            switch (col)
            {
                case QuoteCol.MANAGER_QUOTE:
                    managerQuote[id] = value;
                    break;
            }
        }


        private void saveStat(int id, Col col, string value)
        {
            switch (col)
            {
                case Col.MANAGER_TYPE:
                    // Enum.IsDefined on a string checks member names exactly, case included, so a
                    // numeric or differently cased cell takes the fallback branch.
                    if (Enum.IsDefined(typeof(ManagerType), value))
                    {
                        ManagerType type = (ManagerType)Enum.Parse(typeof(ManagerType), value);
                        managerTypes[id] = type;
                    }
                    else
                    {
                        // Can be (0) and still safely map to ManagerType.GENERIC
                        managerTypes[id] = ManagerType.GENERIC;
                        Debug.LogWarning("Couldn't parse ManagerType: " + value);
                    }
                    break;
                case Col.TYPE:
                    // BusinessType is tried before SpecialManagerType, so a name defined in both
                    // enums is stored as a business type.
                    if (Enum.IsDefined(typeof(BusinessType), value))
                    {
                        BusinessType type = (BusinessType)Enum.Parse(typeof(BusinessType), value);
                        businessTypes[id] = type;
                    }
                    else if (Enum.IsDefined(typeof(SpecialManagerType), value))
                    {
                        SpecialManagerType type = (SpecialManagerType)Enum.Parse(typeof(SpecialManagerType), value);
                        specialTypes[id] = type;
                    }
                    else
                    {
                        // Can be (0) and still safely map to BusinessType.ALL
                        businessTypes[id] = BusinessType.ALL;
                        Debug.LogWarning("Couldn't parse BusinessType: " + value);
                    }
                    break;
                case Col.COST_TYPE:
                    if (Enum.IsDefined(typeof(BusinessResourceType), value))
                    {
                        BusinessResourceType type = (BusinessResourceType)Enum.Parse(typeof(BusinessResourceType), value);
                        costTypes[id] = type;
                    }
                    else
                    {
                        // Can be (0) and still safely map to BusinessResourceType.GRASS
                        costTypes[id] = BusinessResourceType.GRASS;
                        Debug.LogWarning("Couldn't parse BusinessResourceType: " + value);
                    }

                    break;
                case Col.COST:
                    // The file's numbers use a decimal point whatever the device's culture, and a
                    // non-numeric cost throws and aborts the load.
                    costs[id] = Double.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case Col.NAME:
                    // Names and descriptions are kept verbatim, including any markup in the cell.
                    name[id] = value;
                    break;
                case Col.DESCRIPTION:
                    descripton[id] = value;
                    break;
            }
        }

        //
        // Public API Starts Here
        //

        /**
         * Return a valid ManagerType enum if in data file
         * Otherwise: ManagerType.GENERIC (0)
         */
        public static ManagerType getManagerType(int id) {
            return Instance.managerTypes.ContainsKey(id) ? Instance.managerTypes[id] : ManagerType.GENERIC;
        }

        public static String getManagersName(int id)
        {
            return Instance.name.ContainsKey(id) ? Instance.name[id] : "Empty";
        }

        public static String getManagersDescription(int id)
        {
            return Instance.descripton.ContainsKey(id) ? Instance.descripton[id] : "Empty";
        }

        /**
         * Return a valid BusinessType enum if in data file and found
         * Otherwise: BusinessType.ALL (0)
         */
        public static BusinessType getBusinessType(int id) {
            // Special managers fall through to ALL here, because their type column was stored only
            // in specialTypes.
            return Instance.businessTypes.ContainsKey(id) ? Instance.businessTypes[id] : BusinessType.ALL;
        }

        /**
         * Return a valid BusinessResourceType enum if in data file and found
         * Otherwise: BusinessResourceType.GRASS (0)
         */
        public static BusinessResourceType getCostType(int id) {
            return Instance.costTypes.ContainsKey(id) ? Instance.costTypes[id] : BusinessResourceType.GRASS;
        }

        public static double getCost(int id) {
            // Returns -1 for an id that has no row in the stats file.
            return Instance.costs.ContainsKey(id) ? Instance.costs[id] : -1;
        }

        /**
         * Return the number of available managers that are in this stat class
         */
        public static int getTotalAvailableManagers () {
            // Counts distinct ids, so it is smaller than GetIDs().Count when the file repeats an
            // id.
            return Instance.managerTypes.Count;
        }

        public static bool isSpecialManager(int id) {
            return Instance.specialTypes.ContainsKey(id);
        }

        /// <summary>
        /// default(SpecialManagerType) is the enum's zero value, which may also be a real type, so
        /// check isSpecialManager first when that difference matters.
        /// </summary>
        public static SpecialManagerType getSpecialManagerType(int id) {
            if (isSpecialManager(id)) {
                return Instance.specialTypes[id];
            } else {
                return default(SpecialManagerType);
            }
        }

        public static ReadOnlyCollection<int> GetIDs()
        {
            // Returns the collection built during parsing, so each call yields the same object.
            return Instance.ids;
        }
    }
}
