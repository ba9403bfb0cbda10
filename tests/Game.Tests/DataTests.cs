/*
 * Checks that the game data tables load from the shipped Resources files, and how their readers
 * handle headers, short rows, unknown names, row order and the device's number format. Most tests
 * write small tab-separated tables with TestFile and read them through UnlockStats or a
 * BaseUpgradeStats subclass. The shipped tables are read through the static BusinessStats and
 * ManagerStats methods and the Get accessors of the other stats classes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.GameServerNotifications.Messages;
using Xunit;

namespace Game.Tests
{
    public class DataTests
    {
        public DataTests()
        {
            TestScene.Reset();
        }

        [Fact]
        public void GameDataLoadsFromTheShippedFiles()
        {
            // The cost is compared to 10 decimal places, so floating-point error in the computed
            // cost does not fail the check.
            Assert.Equal(4.28, BusinessStats.getCost(BusinessType.GROW_POT, 1), 10);
            Assert.Equal(TimeSpan.FromSeconds(0.6).Ticks, BusinessStats.getTime(BusinessType.GROW_POT));
            Assert.Equal(16, ManagerStats.getTotalAvailableManagers());
            Assert.Equal(BusinessType.GROW_POT, ManagerStats.getBusinessType(1));
            Assert.Equal(BusinessResourceType.SEED, ManagerStats.getCostType(14));
            // The loop covers BusinessType.ALL plus the values 1 to 10 cast to BusinessType. Each
            // table must hold more than one unlock, and its last count must be above its first.
            foreach (BusinessType type in new[] { BusinessType.ALL }.Concat(Enumerable.Range(1, 10).Select(i => (BusinessType)i)))
            {
                UnlockStats unlocks = AllUnlockStats.Get[type];
                Assert.True(unlocks.getNumUnlocks() > 1 && unlocks.getCount(unlocks.MaxId) > unlocks.getCount(0), type.ToString());
            }
            Assert.Equal(BusinessType.ALL, AllUnlockStats.Get[BusinessType.ALL].getApplicableBusiness(0));
            Assert.Equal(UpgradeType.GROW_POT_PROFIT, CashUpgradeStats.Get.getUpgradeType(1));
            Assert.Equal(250000, CashUpgradeStats.Get.getCost(1));
            Assert.Equal(10, AngelUpgradeStats.Get.getCost(1));
            Assert.Equal(UpgradeType.SKIP_AHEAD_WEEK, DiamondUpgradeStats.Get.getUpgradeType(6));
        }

        [Fact]
        public void UnlockHeaderDecidesTheColumnsAndUnknownNamesFallBack()
        {
            // The header names the columns, so a file may list them in any order or leave some
            // out, as the decimal test below does.
            UnlockStats stats = new UnlockStats(TestFile("unlocks",
                "ID\tNAME\tTOTAL\tCOUNT\tBONUS_TYPE\tAPPLICABLE_BUSINESS\tMULTIPLIER",
                "0\tFirst\t99\t25\tSPEED\tGROW_POT\t2",
                "1\tSecond\t99\t50\tFAST\t\t3",
                "2\tShort\t99",
                "3\tThird\t99\t75\tSPEED\tNOWHERE\t4"));

            Assert.Equal("First", stats.getName(0));
            Assert.Equal(25, stats.getCount(0));
            Assert.Equal(2, stats.getMultiplier(0));
            Assert.Equal(UnlockStats.BonusType.SPEED, stats.getBonusType(0));
            Assert.Equal(BusinessType.GROW_POT, stats.getApplicableBusiness(0));
            // FAST is not a bonus type and reads as PROFIT. An empty business name in row 1 and
            // the unknown NOWHERE in row 3 both read as ALL.
            Assert.Equal(UnlockStats.BonusType.PROFIT, stats.getBonusType(1));
            Assert.Equal(BusinessType.ALL, stats.getApplicableBusiness(1));
            Assert.Equal(BusinessType.ALL, stats.getApplicableBusiness(3));
            // Row 2 stops after TOTAL, so its count reads -1. TotalLines is 3 for the four data
            // rows, while MaxId is still 3.
            Assert.Equal(-1, stats.getCount(2));
            Assert.Equal(3, stats.TotalLines);
            Assert.Equal(3, stats.MaxId);
        }

        [Fact]
        public void UpgradeRowsSkipShortOnesSortIdsAndReadUnknownTypesAsNone()
        {
            // The rows are out of ID order, and the last one has only three of the five columns.
            TestUpgradeStats stats = new TestUpgradeStats(TestFile("upgrades",
                "ID\tTYPE\tVALUE\tCOST\tNAME",
                "2\tALL_PROFIT\t3\t200\tTriple",
                "0\tNONE\t0\t0\tNone",
                "1\tMADE_UP\t2\t100\tOdd",
                "3\tSEED_POTENCY\t1"));

            // The IDs come back sorted and the short row 3 is dropped, so its cost reads -1.
            // MADE_UP reads as NONE.
            Assert.Equal(new[] { 0, 1, 2 }, stats.GetIDs());
            Assert.Equal(UpgradeType.NONE, stats.getUpgradeType(1));
            Assert.Equal(100, stats.getCost(1));
            Assert.Equal(-1, stats.getCost(3));
            Assert.Equal(3, stats.getlenghtOfUpgrades());

            // These two calls read the shipped diamond upgrade table, not the test file above.
            Assert.Equal(3, DiamondUpgradeStats.Get.GetNextAllProfitMultiplier(2));
            Assert.Equal(5, DiamondUpgradeStats.Get.GetNextAllProfitMultiplier(5));
        }

        [Fact]
        public void DataFilesReadADecimalPointOnADeviceWithADecimalComma()
        {
            // The private static instance field holds the parsed business table. Setting it to
            // null makes the next BusinessStats call read the file again.
            FieldInfo businessStats = typeof(BusinessStats).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes decimals with a comma, so a parse that followed the current culture
                // would misread values such as 1.07 and 0.6.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                businessStats.SetValue(null, null); // read the file again, on this device
                Assert.Equal(1.07, BusinessStats.getGrowth(BusinessType.GROW_POT));
                Assert.Equal(TimeSpan.FromSeconds(0.6).Ticks, BusinessStats.getTime(BusinessType.GROW_POT));
                UnlockStats unlocks = new UnlockStats(TestFile("decimal-unlocks", "ID\tCOUNT\tMULTIPLIER", "0\t25\t1.5"));
                Assert.Equal(1.5, unlocks.getMultiplier(0));
                TestUpgradeStats upgrades = new TestUpgradeStats(TestFile("decimal-upgrades", "ID\tTYPE\tVALUE\tCOST\tNAME", "1\tALL_PROFIT\t1.5\t2.5\tHalf"));
                Assert.Equal(1.5, upgrades.getValue(1));
                Assert.Equal(2.5, upgrades.getCost(1));
            }
            finally
            {
                // Restoring the culture and clearing the cached table again lets later tests
                // reload it under their own culture.
                CultureInfo.CurrentCulture = culture;
                businessStats.SetValue(null, null);
            }
        }

        [Fact]
        public void ManagerQuoteNBelongsToManagerNAndUnknownIdsFallBack()
        {
            // The quote file's first line is a header. Every other row starts with a manager name
            // and a tab, and the quote is in the second column.
            string[] quoteRows = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "managerPurchaseQuotes.txt")).Skip(1).ToArray();
            foreach (int id in ManagerStats.GetIDs())
            {
                // Single also requires that each manager name has exactly one quote row.
                string[] row = quoteRows.Single(line => line.StartsWith(ManagerStats.getManagersName(id) + "\t")).Split('\t');
                Assert.Equal(row[1], ManagerStats.getManagerQuote(id));
            }
            // Manager 11 is a special bronze manager that applies to every business.
            Assert.True(ManagerStats.isSpecialManager(11));
            Assert.Equal(SpecialManagerType.BRONZE_MANAGER, ManagerStats.getSpecialManagerType(11));
            Assert.Equal(BusinessType.ALL, ManagerStats.getBusinessType(11));

            // An unknown ID such as 99 falls back to the generic type, ALL, GRASS, a cost of -1
            // and the quote Empty.
            Assert.Equal(ManagerType.GENERIC, ManagerStats.getManagerType(99));
            Assert.Equal(BusinessType.ALL, ManagerStats.getBusinessType(99));
            Assert.Equal(BusinessResourceType.GRASS, ManagerStats.getCostType(99));
            Assert.Equal(-1, ManagerStats.getCost(99));
            Assert.Equal("Empty", ManagerStats.getManagerQuote(99));
        }

        /// <summary>
        /// Writes a data file under the test output's Resources/TestData and gives its Resources path.
        /// </summary>
        private static string TestFile(string name, params string[] lines)
        {
            // The returned path is relative to Resources and has no extension, which matches
            // Resources.Load: it looks for the path plus .txt under
            // AppContext.BaseDirectory/Resources.
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "TestData");
            Directory.CreateDirectory(folder);
            // Lines are joined with \n, and each call overwrites any earlier file of the same
            // name.
            File.WriteAllText(Path.Combine(folder, "t4-" + name + ".txt"), string.Join("\n", lines));
            return "TestData/t4-" + name;
        }

        /// <summary>
        /// Lets the tests build a BaseUpgradeStats from a file path through its base constructor;
        /// it adds nothing else.
        /// </summary>
        private class TestUpgradeStats : BaseUpgradeStats
        {
            public TestUpgradeStats(string filePath) : base(filePath)
            {
            }
        }
    }
}
