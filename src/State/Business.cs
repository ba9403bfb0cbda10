/*
 * Tracks one business building's production cycle and turns finished cycles into cash on its
 * owning BusinessEmpire. Saved state lives in a BusinessData object, and the constructor that
 * takes saved data calls Initialize to derive the completion time and the cached base revenue.
 * Update is given a current time and the ticks elapsed, splits that span around the empire's
 * ad-revenue window, and passes each piece to UpdateInternal, which counts finished intervals and
 * adds revenue to empire.Cash. The business is active while LastActivated is at or after
 * LastCompletedActivation.
 */
using System;
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.GameServerNotifications.Messages;

namespace GalneZa.Pebble.Client.State
{
    /**
     * Represents a business building that generates passive income over time.
     */
    public class Business
    {

        private BusinessEmpire empire;
        internal BusinessData data;
        internal BusinessType type;
        private double baseRevenuePerActivation;

        public Business(BusinessEmpire empire, BusinessType type)
        {
            this.empire = empire;
            this.type = type;
            this.data = new BusinessData();
        }

        public Business(BusinessEmpire empire, BusinessType type, BusinessData data)
        {
            this.empire = empire;
            this.type = type;
            this.data = data;
            this.Initialize();
        }

        /**
         * Resets the multipliers and base revenue, and sets the last completed activation time from the last activated time.
         */
        public void Initialize()
        {
            this.SpeedMultiplier = 1;
            this.ProfitMultiplier = 1;
            // Cached per-activation revenue for the current total count; the BoughtCount and
            // FreeCount setters recompute it whenever either count changes.
            this.baseRevenuePerActivation = BusinessStats.getRevenue(this.Type, this.Count);

            if (this.HasManager)
            {
                // With a manager the two times are equal, so isActive returns true and the cycle
                // keeps running.
                this.LastCompletedActivation = new DateTime(this.LastActivated.Ticks);
            }
            else
            {
                long completionTime = this.LastActivated.Ticks + this.getInterval();
                // If the business was never activated, or its cycle ended before the empire's last
                // collection, the completion time is set one tick past LastActivated. That makes
                // isActive false, so the business waits for Activate.
                if (this.LastActivated == Constants.DEFAULT_GRUNT_DATETIME ||
                    completionTime < this.empire.LastCollectionTime.Ticks)
                {
                    this.LastCompletedActivation = new DateTime(this.LastActivated.Ticks + 1);
                }
                else
                {
                    // Otherwise the cycle is treated as still running.
                    this.LastCompletedActivation = new DateTime(this.LastActivated.Ticks);
                }
            }
        }

        public double SpeedMultiplier { get; internal set; }

        public double ProfitMultiplier { get; internal set; }

        public BusinessType Type
        {
            get { return this.type; }
            set
            {
                this.type = value;
            }
        }

        public int Count
        {
            get { return this.BoughtCount + this.FreeCount; }
        }

        public int BoughtCount
        {
            get { return this.data.Count; }
            set
            {
                this.data.Count = value;
                this.baseRevenuePerActivation = BusinessStats.getRevenue(this.Type, this.Count);
            }
        }

        public int FreeCount
        {
            get { return this.data.FreeCount; }
            set
            {
                this.data.FreeCount = value;
                this.baseRevenuePerActivation = BusinessStats.getRevenue(this.Type, this.Count);
            }
        }

        public DateTime LastCompletedActivation { get; private set; }

        public DateTime LastActivated
        {
            get { return this.data.LastActivated; }
            set
            {
                this.data.LastActivated = value;
            }
        }

        public bool HasManager
        {
            get { return this.data.HasManager; }
            set
            {
                this.data.HasManager = value;
            }
        }

        public bool HasAccountant
        {
            get { return this.data.HasAccountant; }
            set
            {
                this.data.HasAccountant = value;
            }
        }

        public bool HasDiscounter
        {
            get { return this.data.HasDiscounter; }
            set
            {
                this.data.HasDiscounter = value;
            }
        }

        /**
         * Activates the business. If the business is already active, this does nothing.
         */
        public void Activate(long now)
        {
            // A business in the middle of a cycle keeps its start time, so activating it again
            // does not restart the timer.
            if (!this.isActive())
            {
                this.LastActivated = new DateTime(now);
            }
        }

        public bool isActive()
        {
            // Equality counts as active, which is why Initialize uses an extra tick to mark an
            // idle business.
            return this.LastActivated >= this.LastCompletedActivation;
        }

        public long getTimeLeft(long now)
        {
            // An idle business, or one with a count of zero, reports no time left.
            if (!this.isActive() || this.Count < 1)
            {
                return 0;
            }
            long interval = this.getInterval();
            // Clamped at zero once the cycle's end has passed but UpdateInternal has not yet
            // settled it.
            return Math.Max(0, LastActivated.Ticks + interval - now);
        }

        public void resetTimeLeft(long now)
        {
            // When now is later than LastActivated, this makes isActive false, so the business
            // goes idle.
            LastCompletedActivation = new DateTime(now);
        }

        public long getInterval()
        {
            double intervalMultiplier = this.empire.AllSpeedMultiplier * this.SpeedMultiplier;
            // Example: a base time of 1000 ticks with empire speed 2 and own speed 1.25 gives
            // 1000/2.5 = 400 ticks.
            return (long) (BusinessStats.getTime(this.Type)/intervalMultiplier);
        }

        protected double GetRevenue()
        {
            double totalMultiplier = this.empire.AllProfitMultiplier * this.ProfitMultiplier;
            // Example: Seed 10 with SeedPotencyBonus 5 gives 10 × 0.05 = 0.5, so the returned
            // revenue is 1.5 times baseAmount.
            double seedPotencyPercentBonus = GameStateUpdater.Instance.StarterEmpire.Seed *
                                          (GameStateUpdater.Instance.StarterEmpire.SeedPotencyBonus/100d);

            double baseAmount = this.baseRevenuePerActivation*totalMultiplier;
            double additionalAmount = baseAmount*seedPotencyPercentBonus;

            return baseAmount + additionalAmount;
        }

        public double GetRevenueDisplay()
        {
            double revenue = GetRevenue();
            // The ad multiplier is shown only while the ad window's end is later than the empire's
            // last collection time.
            if (this.empire.LastWatchedAdTime.Ticks + BusinessEmpire.AD_REV_LENGTH > this.empire.LastCollectionTime.Ticks)
                revenue *= BusinessEmpire.AD_REV_MULTIPLIER;
            return revenue;
        }

        public void Update(long now, long tickDelta)
        {
            long lastTick = now - tickDelta;
            if (this.empire.LastWatchedAdTime > Constants.DEFAULT_GRUNT_DATETIME)
            {
                long adRevEndTime = this.empire.LastWatchedAdTime.Ticks + BusinessEmpire.AD_REV_LENGTH;
                // Example: lastTick 100, now 200, ad watched at 150 with a length of 30. The first
                // piece pays normally from 100 to 150, the second pays with the ad multiplier from
                // 150 to 180, and the third pays normally from 180 to 200. Each call receives the
                // end of its piece as now.
                long timeTillAdRevStarted = this.empire.LastWatchedAdTime.Ticks - lastTick;
                long timeInAdRev = Math.Min(adRevEndTime, now) - Math.Max(this.empire.LastWatchedAdTime.Ticks, lastTick);
                long adRevTimeLeft = now - adRevEndTime;

                if (timeTillAdRevStarted > 0)
                {
                    UpdateInternal(lastTick + timeTillAdRevStarted, timeTillAdRevStarted, 1);
                }
                if (timeInAdRev > 0)
                {
                    UpdateInternal(Math.Min(adRevEndTime, now), timeInAdRev, BusinessEmpire.AD_REV_MULTIPLIER);
                }
                if (adRevTimeLeft > 0)
                {
                    UpdateInternal(now, adRevTimeLeft, 1);
                }
            }
            else
            {
                UpdateInternal(now, tickDelta, 1);
            }
        }

        private void UpdateInternal(long now, long tickDelta, double multiplier)
        {
            // A zero interval is skipped, which keeps the division that computes count below from
            // dividing by zero.
            long interval = this.getInterval();
            if (interval > 0 && this.isActive())
            {
                long completionTime = this.LastActivated.Ticks + interval;
                if (completionTime < now)
                {
                    double revenue = this.GetRevenue();

                    // Example: LastActivated 0, interval 100, now 350. The completion time is 100,
                    // count is 1 + 250/100 = 3, and LastCompletedActivation becomes 300.
                    int count = 1 + (int) ((now - completionTime)/interval);
                    this.LastCompletedActivation = this.LastActivated.AddTicks(interval*count);
                    // Without a manager, only one cycle is paid and LastActivated stays put, so
                    // LastCompletedActivation ends up later than LastActivated and the business
                    // becomes idle. With a manager, every counted cycle is paid and the next cycle
                    // starts at the completion time.
                    if (this.HasManager)
                    {
                        revenue *= count;
                        this.LastActivated = this.LastCompletedActivation;
                    }

                    revenue *= multiplier;
                    this.empire.Cash += revenue;
                }
            }
        }

        public void SkipAhead(long newTime, long tickDelta)
        {
            // Runs a normal Update so cash is added, then restores both timestamps, so the cycle
            // timing is left as it was before the skip.
            var lastCompletedActivation = this.LastCompletedActivation;
            var lastActivated = this.LastActivated;
            this.Update(newTime, tickDelta);
            this.LastCompletedActivation = lastCompletedActivation;
            this.LastActivated = lastActivated;
        }
    }
}
