/*
 * Converts between the client's live GameState objects and the message types exchanged with the
 * server. For saving, it returns the User's and BusinessEmpire's own backing records after
 * refreshing a few fields on them. For loading, it builds new User and BusinessEmpire objects from
 * received data. loadBootData also carries the old main tutorial step and auxiliary tutorial
 * completion across the replacement, then calls checkTutorialState. That method advances the main
 * step to match managers already owned and sends stats when the step moves.
 */
using GalneZa.Pebble.Client.Data;
using GalneZa.Pebble.Client.Tutorial;
using GalneZa.Pebble.Client.Util;
using GalneZa.Pebble.GameServerNotifications.Messages;
using GalneZa.Pebble.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalneZa.Pebble.Client.State
{
    public class ClientNetworkStateConverter
    {
        // ==========================================================================
        // ================ Converters to Client Save Data from game state
        public static SaveData getSaveData(GameState state)
        {
            // Write all the standard data.
            return new SaveData()
            {
                UserInfo =
				{
					Info = getUserInfo(state.User),
					Extra = getUserExtra(state.User)
				},
                BusinessEmpires =
				{
					Starter = getBusinessEmpireData(state.StarterEmpire)
				}
            };
        }

        // ==========================================================================
        // ================ Converters from Network sent from game state

        internal static void loadBootData(GameState state, BootData data)
        {
            // Tutorial progress is captured before state.User is replaced, since getUser builds a
            // new User from the boot data and the old values would otherwise be lost.
            MainTutorialStep oldStep = state.User.MainTutorialStep;
            Dictionary<AuxillaryTutorialStep, bool> oldAuxStepStatus = new Dictionary<AuxillaryTutorialStep, bool>();
            // Records completion of every auxiliary step so that each can be written back as a
            // flag on the new user.
            foreach( AuxillaryTutorialStep ats in Enum.GetValues( typeof( AuxillaryTutorialStep ) ) )
            {
                oldAuxStepStatus[ats] = state.User.HasCompletedTutorialStep( ats );
            }

            state.User = getUser( data.UserData );
            // Diamonds are set from the boot data's own field after the User is built.
            state.User.Diamonds = data.Diamonds;

            // Make sure to preserve the main tutorial step and updated aux statuses.
            state.User.MainTutorialStep = oldStep;
            
            foreach( AuxillaryTutorialStep ats in Enum.GetValues( typeof( AuxillaryTutorialStep ) ) )
            {
                // Each auxiliary step is written back as its mapped flag, true or false, so
                // completion held by the old user overrides the flag values in the boot data.
                state.User.Flags[TutorialHelper.getUserFlag( ats )] = oldAuxStepStatus[ats];
            }

            // Load all of the Profit Upgrades from the saved state
            foreach( KeyValuePair<EmpireType, BusinessEmpireBootData> kvp in data.BusinessEmpireBootData )
            {
                // Only the starter empire's diamond upgrades are taken, and other empire types are
                // ignored; clearing first makes the bought list match the boot data instead of
                // merging with it.
                if( kvp.Key == EmpireType.STARTER )
                {
                    state.StarterEmpire.data.DiamondUpgradesBought.Clear();
                    state.StarterEmpire.data.DiamondUpgradesBought.AddAll( kvp.Value.DiamondUpgradesBought );
                }
            }

            // Now make sure that our tutorial state is vaguely sane. This is basically a corrective. If anyone ever gets into a bad tutorial state, we'll need to
            // come up with a better solution, but for now - let's try doing this. The rule is: You cannot be on classic tutorial step 4 if you don't have bakery manager.
            // You cannot be on Main tutorial step 5 if you don't have Factory Manager.
            checkTutorialState(state);
        }        

        /// <summary>
        /// Moves the main step forward until its index is past a bound set by owned managers:
        /// UNLOCK_SHOP's index with a bakery manager, or END's index with a factory manager, which
        /// wins if both are owned. With neither manager the bound is 0, so a step whose index is 0
        /// is still advanced once.
        /// </summary>
        public static void checkTutorialState(GameState state)
        {
            // Expects both BAKERY and FACTORY entries to exist and to be non-null, since
            // HasManager is read from each directly.
            bool hasBakeryManager = state.StarterEmpire.Businesses[BusinessType.BAKERY].HasManager;
            bool hasFactoryManager = state.StarterEmpire.Businesses[BusinessType.FACTORY].HasManager;

            int mustBeAfterThisStep = 0;
            if( hasBakeryManager )
            {
                mustBeAfterThisStep = TutorialHelper.GetTutorialStepIndex( MainTutorialStep.UNLOCK_SHOP );
            }
            if( hasFactoryManager )
            {
                mustBeAfterThisStep = TutorialHelper.GetTutorialStepIndex( MainTutorialStep.END );
            }

            Debug.Log( "CheckTutorialStep: mustBeAfterThisStep = " + mustBeAfterThisStep );

            MainTutorialStep previousStep = state.User.MainTutorialStep;
            int oldTutStep = TutorialHelper.GetTutorialStepIndex( state.User.MainTutorialStep );
            int tutStep = oldTutStep;
            // Advances one step at a time and rereads the index each pass; for example, with the
            // bound at UNLOCK_SHOP's index, an earlier step keeps moving until its index is
            // greater than that bound.
            while( tutStep <= mustBeAfterThisStep )
            {
                state.User.MainTutorialStep = TutorialHelper.NextTutorialStep( state.User.MainTutorialStep );
                tutStep = TutorialHelper.GetTutorialStepIndex( state.User.MainTutorialStep );
                // This exit also ends the loop when the bound lies beyond the reward step.
                if( state.User.MainTutorialStep == MainTutorialStep.CLAIM_TUTORIAL_REWARD )
                {
                    // never go past the End step.
                    break;
                }
            }

			// Stats are sent only when the step actually moved forward. They are a finish for the
			// starting step, a tutorial finish if the reward step was reached, and a start for the
			// new step; skipped intermediate steps get no events.
			if( tutStep > oldTutStep )
			{
				NetworkConnection.SendStat<TutorialStepFinish>( new TutorialStepFinish()
				{
					Time = TimeUtil.GetMsTime(),
					TutorialStepName = previousStep.ToString(),
					TutorialStepNum = (int)previousStep,
					TutorialType = TutorialType.MAIN_EMPIRE_TUTORIAL
				} );

				if( state.User.MainTutorialStep == MainTutorialStep.CLAIM_TUTORIAL_REWARD )
				{
					NetworkConnection.SendStat<TutorialFinish>( new TutorialFinish()
					{
						Time = TimeUtil.GetMsTime(),
						TutorialType = TutorialType.MAIN_EMPIRE_TUTORIAL
					} );
				}

				NetworkConnection.SendStat<TutorialStepStart>( new TutorialStepStart()
				{
					Time = TimeUtil.GetMsTime(),
					TutorialStepName = state.User.MainTutorialStep.ToString(),
					TutorialStepNum = (int)state.User.MainTutorialStep,
					TutorialType = TutorialType.MAIN_EMPIRE_TUTORIAL
				} );
			}
        }

        /// <summary>
        /// Replaces the user and starter empire wholesale with objects built from the save message,
        /// then grants a free bakery if none is counted.
        /// </summary>
        internal static void loadSaveState(GameState state, GalneZa.Pebble.GameServerNotifications.Messages.SaveData data)
        {
            state.User = getUser(data.UserInfo);
            state.StarterEmpire = getBusinessEmpire(data.BusinessEmpires.Starter);

			// Put the extra free bakery back in.
			Business bakery = state.StarterEmpire.getBusiness( BusinessType.BAKERY );
			// Applies only when the empire has a bakery whose Count is below 1; for example
			// BoughtCount -2 and FreeCount 0 become 0 and 1.
			if( bakery != null && bakery.Count < 1 )
			{
				if( bakery.BoughtCount < 0 )
				{
					bakery.BoughtCount = 0;
				}
				bakery.FreeCount = 1;
			}
        }

        internal static void loadClientSaveState(GameState state, ClientSaveData data)
        {
            // do not mess with the user inside this method.
        }

        // ==========================================================================
        // ================ Converters to Client State Data from Network states

        public static ClientSaveData getClientSaveData(GameState state)
        {
            ClientSaveData data = new ClientSaveData()
            {
            };
            return data;
        }

        public static User getUser(UserSaveData userSaveData)
        {
            return new User( userSaveData.Info, userSaveData.Extra );
        }

        public static UserInfo getUserInfo(User user)
        {
            // Reads the record held in user.info, refreshes its last-active Java time, last login
            // and creation time from the User, and returns it.
            UserInfo data = user.info;
            data.BasicInfo.UserLastActive = user.LastLogin.getJavaTime();
            data.LastLoginTime = user.LastLogin;
            data.CreationTime = user.CreationDate;
            return data;
        }

        public static UserExtra getUserExtra(User user)
        {
            return user.extra;
        }

        public static BusinessEmpireData getBusinessEmpireData(BusinessEmpire empire)
        {
            // The business map on the empire's data record is cleared and rebuilt from the live
            // Businesses, so businesses no longer in the empire do not linger in the saved data.
            BusinessEmpireData data = empire.data;
            data.BasicData.Businesses.Clear();

            foreach( KeyValuePair<BusinessType, Business> b in empire.Businesses )
            {
                data.BasicData.Businesses[b.Key] = getBusinessData( b.Value );
            }

            return data;
        }

        public static BusinessEmpire getBusinessEmpire(BusinessEmpireData data)
        {
            // The empire's Id is copied from data.EmpireId after construction.
            BusinessEmpire businessEmpire = new BusinessEmpire( data );
            businessEmpire.Id = data.EmpireId;
            return businessEmpire;
        }

        public static Business getBusiness(BusinessEmpire empire, BusinessType type, BusinessData data)
        {
            return new Business(empire, type, data);
        }

        public static BusinessData getBusinessData(Business business)
        {
            return business.data;
        }

    }
}
