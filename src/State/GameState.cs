/*
 * Holds the client's current user and starter empire and decides whether an upgrade is available,
 * affordable and bought for a given empire. Each check branches on the runtime type of the stats
 * object, handling seed (AngelUpgradeStats), cash and diamond upgrades; any other type gives
 * false. A diamond purchase runs the upgrade's effect and shows a popup. It then deducts the cost
 * from the user's diamonds and sends a DiamondUpgrade stat that records any cash or seed gained.
 */
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.Client.Game.UI.Popups;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Client.Util;
using GalneZa.Pebble.GameServerNotifications.Messages;
using System;
using UnityEngine;

namespace GalneZa.Pebble.Client.State
{
    public class GameState
    {
        // ==========================================================================
        // ================ Data that is shared with the server
        public User User
        {
            get;
            // Internal setters let loaders in this assembly swap in new User and BusinessEmpire
            // objects.
            internal set;
        }
        public BusinessEmpire StarterEmpire
        {
            get;
            internal set;
        }

        // ==========================================================================

        public bool IsUpgradeAvailable(BusinessEmpire empire, BaseUpgradeStats stats, int upgradeID)
        {
            // Seed and cash upgrades are available only while not owned, so each can be bought
            // once.
            if( stats is AngelUpgradeStats )
            {
                return !empire.HasSeedUpgrade( upgradeID );
            }
            else if( stats is CashUpgradeStats )
            {
                return !empire.HasCashUpgrade( upgradeID );
            }
            else if( stats is DiamondUpgradeStats )
            {
                // Only available if the multiplier is upgradable.
                if( stats.getUpgradeType( upgradeID ) == UpgradeType.ALL_PROFIT )
                {
                    int userMultiplier = empire.GetMaxDiamondUpgradeOwned();
                    int upgradeMultiplier = (int)stats.getValue( upgradeID );
                    int nextMultiplier = DiamondUpgradeStats.Get.GetNextAllProfitMultiplier( userMultiplier );
                    return nextMultiplier >= upgradeMultiplier;
                }

                return true;
            }
            return false;
        }

        public bool HasResourcesForUpgrade(BusinessEmpire empire, BaseUpgradeStats stats, int upgradeID)
        {
            // Seed upgrades are paid from the empire's seed and cash upgrades from its cash;
            // diamond upgrades are compared against the user's diamonds after truncating the cost
            // to int.
            double cost = stats.getCost( upgradeID );
            if( stats is AngelUpgradeStats )
            {
                return empire.Seed >= cost;
            }
            else if( stats is CashUpgradeStats )
            {
                return empire.Cash >= cost;
            }
            else if( stats is DiamondUpgradeStats )
            {
                return User.Diamonds >= (int)cost;
            }
            return false;
        }

        public bool BuyUpgrade(BusinessEmpire empire, BaseUpgradeStats stats, int upgradeID)
        {
            if( stats is AngelUpgradeStats )
            {
                // Seed and cash purchases are delegated to the empire, whose result is returned
                // unchanged.
                return empire.BuySeedsUpgrade( upgradeID, false );
            }
            else if( stats is CashUpgradeStats )
            {
                return empire.BuyCashUpgrade( upgradeID );
            }
            else if( stats is DiamondUpgradeStats )
            {
                double cost = stats.getCost( upgradeID );
                // Compared against the untruncated cost; the deduction below truncates it to int.
                if( cost > User.Diamonds )
                {
                    return false;
                }

                // Cash and seed are captured before the effect runs so that any gain can be
                // measured afterwards.
                double cashInFirstEmpire = empire.Cash;
                double seedsInFirstEmpire = empire.Seed;

                double userValue = 0;
                // The effect and popup run before any diamonds are deducted; the default case
                // returns early, so an unknown type leaves diamonds untouched.
                switch( stats.getUpgradeType( upgradeID ) )
                {
                    case UpgradeType.INSTANT_PRESTIGE:
                    {
                        userValue = empire.Prestige(true);
                        ScreenManager.instance.ShowBuyDiamondUpgradePopup(userValue, UpgradeType.INSTANT_PRESTIGE);
                        break;
                    }

                    case UpgradeType.SKIP_AHEAD_DAY:
                    {
                        userValue = empire.SkipAheadByDays(1);
                        ScreenManager.instance.ShowBuyDiamondUpgradePopup(userValue, UpgradeType.SKIP_AHEAD_DAY);
                        break;
                    }

                    case UpgradeType.SKIP_AHEAD_WEEK:
                    {
                        userValue = empire.SkipAheadByDays( 7 );
                        ScreenManager.instance.ShowBuyDiamondUpgradePopup(userValue, UpgradeType.SKIP_AHEAD_WEEK);
                        break;
                    }

                    case UpgradeType.ALL_PROFIT:
                    {
                        empire.AddDiamondUpgrade( upgradeID );
                        userValue = empire.TotalDiamondMultiplier;
                        ScreenManager.instance.ShowBuyDiamondUpgradePopup(userValue, UpgradeType.ALL_PROFIT);
                        break;
                    }

                    default:
                    {
                        // Unknown type - do not succeed.
                        return false;
                    }
                }

                // Take the diamonds for ourselves.
                User.Diamonds -= (int)cost;
                DiamondUpgrade diamondUpgrade = new DiamondUpgrade();
				diamondUpgrade.Time = TimeUtil.GetMsTime();
                diamondUpgrade.EmpireType = empire.Type;
                diamondUpgrade.UpgradeType = DiamondUpgradeStats.Get.getUpgradeType( upgradeID );
                diamondUpgrade.UpgradeValue = DiamondUpgradeStats.Get.getValue( upgradeID );
                diamondUpgrade.Cost = (int)cost;

                // log if they got resources in this upgrade
                double cashDiff = empire.Cash - cashInFirstEmpire;
                double seedsDiff = empire.Seed - seedsInFirstEmpire;
                // Only one gain is logged, with cash taking precedence; if neither resource rose,
                // the resource fields stay unset.
                if( cashDiff > 0 )
                {
                    diamondUpgrade.ResourceGained = cashDiff;
                    diamondUpgrade.ResourceGainedType = BusinessResourceType.CASH;
                }
                else if( seedsDiff > 0 )
                {
                    diamondUpgrade.ResourceGained = seedsDiff;
                    diamondUpgrade.ResourceGainedType = BusinessResourceType.SEED;
                }

                NetworkConnection.SendStat<DiamondUpgrade>( diamondUpgrade );
                return true;
            }
            return false;
        }

    }
}
