/*
 * Converts a GameState into plain [Serializable] objects and back again. These objects hold only
 * primitives, enums, strings and lists. Each nested class's constructor copies values out of a
 * live object, and its toState method writes them into a fresh object that the caller has already
 * created. Dictionaries become parallel key and value lists, and DateTime values become tick
 * counts. Boolean maps become lists of the keys that were true. GameStateSerializedData handles
 * the user first and then the starter empire, and the empire part holds one BusinessSerializedData
 * for each non-null business.
 */
using GalneZa.Pebble.GameServerNotifications.Messages;
using System;
using System.Collections.Generic;
using System.Linq;

using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.Util;

namespace GalneZa.Pebble.Client.Assets.Code.State
{
    /// <summary>
    /// Root object handed to the serializer; the attribute is needed here and on each nested class
    /// so that their private fields can be written.
    /// </summary>
    [Serializable]
    public class GameStateSerializedData
    {
        private BusinessEmpireSerializedData starter;
        private UserSerializedData user;

        /// <summary>
        /// Both state.User and state.StarterEmpire must be non-null, since the nested constructors
        /// read their members straight away.
        /// </summary>
        public GameStateSerializedData( GameState state )
        {
            user = new UserSerializedData( state.User );
            starter = new BusinessEmpireSerializedData(state.StarterEmpire);
        }

        /// <summary>
        /// Replaces the user and starter empire with new objects and fills each from the snapshot
        /// before calling Initialize, so Initialize sees the restored values rather than defaults.
        /// </summary>
        public void toState(GameState state)
        {
            state.User = new User();
            user.toState( state.User );
            state.User.Initialize();

            state.StarterEmpire = new BusinessEmpire();
            starter.toState( state.StarterEmpire );
            state.StarterEmpire.Initialize();
        }

        [Serializable]
        class UserSerializedData
        {
            private long id;
            private int diamonds;
            private long lastLoginTicks;

            private List<long> loginDays;
            private String name;

            // We use Dictionaries extensively, but they don't survive serialization by default.
            private List<String> abGroups_key;
            private List<int> abGroups_Value;
            private List<UserCount> counts_key;
            private List<int> counts_value;
            private List<UserFlag> flags;
            private List<ResourceType> resources_key;
            private List<double> resources_value;
            private List<String> settings_key;
            private List<int> settings_value;
            private List<UserTime> times_key;
            private List<long> times_value;
            private bool gender;
            private MainTutorialStep tutorialStep;

            public UserSerializedData( User state)
            {
                this.id = state.Id;
                this.diamonds = state.Diamonds;
                // Ticks keep the full DateTime precision but not its Kind, so new DateTime(ticks)
                // on load gives a value of unspecified kind.
                this.lastLoginTicks = state.LastLogin.Ticks;
                this.name = state.Name;
                this.gender = state.Gender;

                this.tutorialStep = state.MainTutorialStep;

                
                // Each login day is stored as its tick count, in the enumeration order of
                // state.LoginDays.
                this.loginDays = new List<long>();
                foreach( System.DateTime time in state.LoginDays )
                {
                    this.loginDays.Add( time.Ticks );
                }

                // Key and value go in at the same index, so abGroups_key[i] pairs with
                // abGroups_Value[i]; every key/value list pair below follows the same rule.
                this.abGroups_key = new List<String>();
                this.abGroups_Value = new List<int>();
                foreach(KeyValuePair<String, int> kvp in state.ABGroups)
                {
                    this.abGroups_key.Add( kvp.Key );
                    this.abGroups_Value.Add( kvp.Value );
                }

                this.counts_key = new List<UserCount>();
                this.counts_value = new List<int>();
                foreach( KeyValuePair<UserCount, int> kvp in state.Counts )
                {
                    this.counts_key.Add( kvp.Key );
                    this.counts_value.Add( kvp.Value );
                }

                // Only flags set to true are kept, so a false flag saves the same as an absent
                // one; for example {A:true, B:false} saves as [A].
                this.flags = new List<UserFlag>();
                foreach( KeyValuePair<UserFlag, bool> kvp in state.Flags )
                {
                    if( kvp.Value )
                    {
                        this.flags.Add( kvp.Key );
                    }
                }

                this.resources_key = new List<ResourceType>();
                this.resources_value = new List<double>();
                foreach( KeyValuePair<ResourceType, double> kvp in state.Resources )
                {
                    this.resources_key.Add( kvp.Key );
                    this.resources_value.Add( kvp.Value );
                }

                this.settings_key = new List<String>();
                this.settings_value = new List<int>();
				foreach( KeyValuePair<String, int> kvp in state.Settings )
                {
                    this.settings_key.Add( kvp.Key );
                    this.settings_value.Add( kvp.Value );
                }

                this.times_key = new List<UserTime>();
                this.times_value = new List<long>();
                foreach( KeyValuePair<UserTime, System.DateTime> kvp in state.Times )
                {
                    this.times_key.Add( kvp.Key );
                    this.times_value.Add( kvp.Value.Ticks );
                }
            }

            /// <summary>
            /// Adds into the given User's collections rather than replacing them, so it expects a
            /// freshly constructed User whose collections are still empty, as
            /// GameStateSerializedData.toState supplies.
            /// </summary>
            public void toState(User state)
            {
                state.Id = this.id;
                state.Diamonds = this.diamonds;
                // The value saved from state.LastLogin is written back through
                // state.info.LastLoginTime, not through a LastLogin setter.
                state.info.LastLoginTime = new System.DateTime( this.lastLoginTicks );
                state.Name = this.name;
                state.Gender = this.gender;

                state.MainTutorialStep = this.tutorialStep;

                int max = this.loginDays.Count;
                for(int i=0; i<max; ++i)
                {
                    // Each tick count becomes a DateTime again and is appended in saved order.
                    state.LoginDays.Add( new System.DateTime(this.loginDays[i]) );
                }

                // Pairs are restored only up to the shorter list, so an unpartnered key or value
                // is dropped instead of indexing past the end; for example 3 keys and 2 values
                // restore 2 entries.
                max = Math.Min(this.abGroups_key.Count, this.abGroups_Value.Count);
                for(int i=0; i<max; ++i)
                {
                    state.ABGroups.Add( this.abGroups_key[i], this.abGroups_Value[i] );
                }

                max = Math.Min(this.counts_key.Count, this.counts_value.Count);
                for( int i = 0; i < max; ++i )
                {
                    state.Counts.Add( this.counts_key[i], this.counts_value[i] );
                }

                // Each saved flag comes back as true; flags that were false when saved stay
                // absent.
                max = this.flags.Count;
                for( int i = 0; i < max; ++i )
                {
                    state.Flags.Add( this.flags[i], true );
                }

                max = Math.Min(this.resources_key.Count, this.resources_value.Count);
                for( int i = 0; i < max; ++i )
                {
                    state.Resources.Add( this.resources_key[i], this.resources_value[i] );
                }

                max = Math.Min(this.settings_key.Count, this.settings_value.Count);
                for( int i = 0; i < max; ++i )
                {
                    state.Settings.Add( this.settings_key[i], this.settings_value[i] );
                }

                max = Math.Min(this.times_key.Count, this.times_value.Count);
                for( int i = 0; i < max; ++i )
                {
                    state.Times.Add( this.times_key[i], new System.DateTime( this.times_value[i] ) );
                }
            }
        }

        [Serializable]
        class BusinessEmpireSerializedData
        {
            private EmpireType type;
            private long id;
            private long lastAdResetTimeTicks;
            private long lastCollectionTimeTicks;
            private long lastWatchedAdTimeTicks;
            private int watchedAdCount;

            
            private List<BusinessSerializedData> businesses;
            
            private List<int> cashUpgrades;
            private List<int> seedUpgrades;
            
            // These things are Dictionaries in the main structure.
            private List<int> diamondUpgrades_count;
            private List<int> diamondUpgrades_id;
            private List<BusinessResourceType> resources_type;
            private List<double> resources_count;
            private List<SpecialManagerType> specialManagers;

            public BusinessEmpireSerializedData(BusinessEmpire state)
            {
                id = state.data.EmpireId;
                type = state.data.Type;
                lastAdResetTimeTicks = state.data.LastAdResetTime.Ticks;
                lastCollectionTimeTicks = state.data.LastCollectionTime.Ticks;
                lastWatchedAdTimeTicks = state.data.LastWatchedAdTime.Ticks;
                watchedAdCount = state.data.WatchedAdCount;            

                this.diamondUpgrades_id = new List<int>();
                this.diamondUpgrades_count = new List<int>();
                foreach(KeyValuePair<int, int> kvp in state.data.DiamondUpgradesBought)
                {
                    this.diamondUpgrades_id.Add( kvp.Key );
                    this.diamondUpgrades_count.Add( kvp.Value );
                }

                // Copied into new lists, so later changes to the live empire's upgrade lists do
                // not alter the snapshot.
                this.cashUpgrades = new List<int>(state.data.BasicData.CashUpgrades);
                this.seedUpgrades = new List<int>(state.data.BasicData.SeedUpgrades);

                this.resources_type = new List<BusinessResourceType>();
                this.resources_count = new List<double>();
                foreach(KeyValuePair<BusinessResourceType, double> kvp in state.data.BasicData.Resources)
                {
                    this.resources_type.Add( kvp.Key );
                    this.resources_count.Add( kvp.Value );
                }

                this.specialManagers = new List<SpecialManagerType>();
                // Only special managers whose value is true are saved; for example {X:true,
                // Y:false} saves as [X].
                foreach( SpecialManagerType smt in state.data.BasicData.SpecialManagers.Keys )
                {
                    if( state.data.BasicData.SpecialManagers[smt] )
                    {
                        this.specialManagers.Add( smt );
                    }
                }

                this.businesses = new List<BusinessSerializedData>();
                foreach( KeyValuePair<BusinessType, Business> kvp in state.Businesses )
                {
                    Business b = kvp.Value;
                    // Null entries in the Businesses map are skipped, so after loading they are
                    // absent instead of null.
                    if( b != null )
                    {
                        this.businesses.Add( new BusinessSerializedData( b ) );
                    }
                }
            }

            /// <summary>
            /// Like the user version, this adds into the empire's existing collections and expects
            /// the freshly constructed BusinessEmpire that GameStateSerializedData.toState creates.
            /// </summary>
            public void toState(BusinessEmpire state)
            {
                state.data.EmpireId = id;
                state.data.Type = type;
                state.data.LastAdResetTime = new System.DateTime( lastAdResetTimeTicks );
                state.data.LastCollectionTime = new System.DateTime( lastCollectionTimeTicks );
                state.data.LastWatchedAdTime = new System.DateTime( lastWatchedAdTimeTicks );
                state.data.WatchedAdCount = watchedAdCount;

                // Upgrade ids and counts are paired only up to the shorter of the two lists.
                int max = Math.Min(diamondUpgrades_count.Count, diamondUpgrades_id.Count);
                for(int i=0; i<max; ++i)
                {
                    state.data.DiamondUpgradesBought.Add( diamondUpgrades_id[i], diamondUpgrades_count[i] );
                }

                state.data.BasicData.CashUpgrades.AddAll( cashUpgrades );
                state.data.BasicData.SeedUpgrades.AddAll( seedUpgrades );

                max = Math.Min(resources_type.Count, resources_count.Count);
                for(int i=0; i<max; ++i)
                {
                    state.data.BasicData.Resources.Add( resources_type[i], resources_count[i] );
                }

                max = specialManagers.Count;
                for(int i=0; i<max; ++i)
                {
                    state.data.BasicData.SpecialManagers.Add( specialManagers[i], true );
                }

                max = businesses.Count;
                for(int i=0; i<max; ++i)
                {
                    BusinessSerializedData bsd = businesses[i];
                    // The Business is constructed with its empire and saved type before the
                    // snapshot fills in its counts and flags.
                    Business b = new Business(state, bsd.type);
                    bsd.toState( b );
                    state.Businesses.Add( bsd.type, b );
                    // Each business is registered twice: in the live Businesses map and, through
                    // getBusinessData, in the empire's network data record, so both views list the
                    // same businesses.
                    state.data.BasicData.Businesses.Add( bsd.type, ClientNetworkStateConverter.getBusinessData( b ) );
                }
            }
        }

        [Serializable]
        class BusinessSerializedData
        {
            internal BusinessType type;
            private int boughtCount;
            private int freeCount;
            private bool hasAccountant;
            private bool hasDiscounter;
            private bool hasManager;
            private long lastActivatedTicks;

            public BusinessSerializedData( Business state)
            {
                this.type = state.Type;
                this.boughtCount = state.BoughtCount;
                this.freeCount = state.FreeCount;
                this.hasManager = state.HasManager;
                this.hasAccountant = state.HasAccountant;
                this.hasDiscounter = state.HasDiscounter;
                this.lastActivatedTicks = state.LastActivated.Ticks;
            }

            /// <summary>
            /// Writes counts, staff flags and last activation time into the given Business and
            /// returns that same instance; the type is not written because the caller already
            /// passed it to the constructor.
            /// </summary>
            public Business toState(Business state)
            {
                state.BoughtCount = this.boughtCount;
                state.FreeCount = this.freeCount;
                state.HasManager = this.hasManager;
                state.HasAccountant = this.hasAccountant;
                state.HasDiscounter = this.hasDiscounter;
                state.LastActivated = new System.DateTime( this.lastActivatedTicks );

                return state;
            }
        }

    }
}
