/*
 * Checks the text formatting behind the cash and diamond counters, large numbers with unit names,
 * and time-left strings. The counter test wires Text components into the updaters, sets empire
 * cash and user diamonds, and runs one frame so the updaters write their text before the asserts.
 * The other two tests call static helpers directly and need no scene objects.
 */
using System;
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.Client.Util;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class FormatTests
    {
        public FormatTests()
        {
            // xUnit builds a new instance of the class for each test, so Reset runs before every
            // test here.
            TestScene.Reset();
        }

        [Fact]
        public void CashAndDiamondCountersShowTheCashAndDiamonds()
        {
            TestScene.CreateSystem();
            CashTextUpdater split = TestScene.Add<CashTextUpdater>(null, "Cash Counter");
            split.NumberValue = TestScene.Add<Text>(null, "Cash Counter/Value");
            split.NumberDemomination = TestScene.Add<Text>(null, "Cash Counter/Unit");
            CashTextUpdater combined = TestScene.Add<CashTextUpdater>(null, "Combined Counter");
            // With this flag set, the value and the unit both go into the one NumberValue text, so
            // no unit Text is wired up.
            combined.CombineValueAndDenomination = true;
            combined.NumberValue = TestScene.Add<Text>(null, "Combined Counter/Value");
            Text diamonds = TestScene.Add<Text>(null, "Diamond Counter");
            diamonds.gameObject.AddComponent<DiamondTextUpdater>();
            TestScene.Empire.Cash = 1234567;
            TestScene.User.Diamonds = 1234;

            // One frame lets the updaters pick up 1234567 cash and 1234 diamonds: 1.234567 million
            // rounds to 1.235 with the MILLION unit, and diamonds get a thousands separator.
            TestScene.Frames(1);

            Assert.Equal("$1.235", split.NumberValue.text);
            Assert.Equal("MILLION", split.NumberDemomination.text);
            Assert.Equal("$1.235 MILLION", combined.NumberValue.text);
            Assert.Equal("1,234", diamonds.text);
        }

        [Fact]
        public void LargeNumbersGetCentsBelowNamesAndNamesAboveTheLimit()
        {
            string unit;
            // Values that get no unit name keep two decimals, as 12.5 becomes 12.50; 99.995 is
            // expected as plain 100, and 999999.4 as the grouped 999,999 with an empty unit.
            Assert.Equal("12.50", LargeNumberHelper.toString(12.5, out unit));
            Assert.Equal("", unit);
            Assert.Equal("100", LargeNumberHelper.toString(99.995, out unit));
            Assert.Equal("50", LargeNumberHelper.toString(50.25, 1000000, true, out unit));
            Assert.Equal("999,999", LargeNumberHelper.toString(999999.4, out unit));
            Assert.Equal("", unit);
            // Passing 1000 as the second argument gives 5000 the Thousand name, while the
            // one-argument calls leave 999999.4 unnamed and name 45000000 and 1e306.
            Assert.Equal("5", LargeNumberHelper.toString(5000, 1000, out unit));
            Assert.Equal("Thousand", unit);
            Assert.Equal("45", LargeNumberHelper.toString(45000000, out unit));
            Assert.Equal("Million", unit);
            Assert.Equal("1", LargeNumberHelper.toString(1e306, out unit));
            Assert.Equal("Centillion", unit);
        }

        [Fact]
        public void TimeFormatsShowClockOrNonZeroUnits()
        {
            TimeSpan full = new TimeSpan(1, 2, 3, 4);
            Assert.Equal("1:02:03:04", Strings.FormatTimeLeft(full.Ticks));
            Assert.Equal("02:03:04", Strings.FormatTimeLeft(new TimeSpan(2, 3, 4).Ticks));
            Assert.Equal("1:02:03:04", Strings.FormatTimeLeft(full));
            Assert.Equal("02:03:04", Strings.FormatTimeLeft(new TimeSpan(2, 3, 4)));

            // The extended format lists up to the given count of non-zero units: 1d 2h 3m 4s with
            // 2 gives 1d 02h, and zero hours and minutes are skipped to give 1d 04s. Half a second
            // has no whole unit, so the result is empty.
            Assert.Equal("1d 02h", Strings.FormatTimeLeftExtended(full.Ticks, 2));
            Assert.Equal("1d 04s", Strings.FormatTimeLeftExtended(new TimeSpan(1, 0, 0, 4).Ticks, 2));
            Assert.Equal("", Strings.FormatTimeLeftExtended(TimeSpan.TicksPerSecond / 2, 3));
        }
    }
}
