using System;
using System.Collections.Generic;
using GalneZa.Pebble.GameServerNotifications.Messages;
using GalneZa.Pebble.Client.Tutorial;

namespace GalneZa.Pebble.Client.State {
	/// <summary>
	/// A user of the game, contains data relating to the user and gives helper methods for updating and retrieving it.
	/// </summary>
	public class User : GameStateEntity {

		/// <summary>
		/// Cached so the Gender property can map its bool to the enum without repeating the enum
		/// type name.
		/// </summary>
		private static readonly Gender MALE = GameServerNotifications.Messages.Gender.MALE;
		private static readonly Gender FEMALE = GameServerNotifications.Messages.Gender.FEMALE;

		/// <summary>
		/// Core server-side profile data; Name, Diamonds and the creation and login times read
		/// through it.
		/// </summary>
		internal UserInfo info;
		/// <summary>
		/// Client-side extras such as flags, counts, resources and tutorial state; the dictionary
		/// properties hand out this object's own collections.
		/// </summary>
		internal UserExtra extra;

		/// <summary>
		/// Create a <see cref="GalneZa.Pebble.Client.State.User"/> instance. This is just a public constructor for deserializing from JSON.
		/// </summary>
		public User() {
			// This exists for JSON coding/decoding
			info = new UserInfo();
			// Both parts are created here so a freshly constructed user never throws on property
			// access before JSON fills them in.
			extra = new UserExtra();
		}

		/// <summary>
		/// Creates a <see cref="User"/>, do not call this directly.
		/// </summary>
		/// <param name="info">Info.</param>
		/// <param name="extra">Extra.</param>
		public User(UserInfo info, UserExtra extra) {
			this.info = info;
			this.extra = extra;
			// Runs after both fields are assigned, so subclasses can rely on info and extra being
			// set.
			Initialize();
		}

		/// <summary>
		/// Initialize the <see cref="User"/>, for subclasses.
		/// </summary>
		public void Initialize() {
		}

		/// <summary>
		/// Gets or sets the user's name.
		/// </summary>
		/// <value>The name.</value>
		public string Name {
			get {
				// Assumes BasicInfo is non-null; a user built from a UserInfo without it throws
				// here.
				return info.BasicInfo.Name;
			}
			set {
				info.BasicInfo.Name = value;
			}
		}

		/// <summary>
		/// Gets or sets the user's diamonds.
		/// </summary>
		/// <value>The diamonds.</value>
		public int Diamonds {
			get {
				return info.Diamonds;
			}
			set {
				info.Diamonds = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this user's avatar is female.
		/// </summary>
		/// <value><c>true</c> if gender; otherwise, <c>false</c>.</value>
		public bool Gender {
			get {
				// True means female; any other stored gender value reads as false, so it will be
				// shown as male.
				return extra.Gender == FEMALE;
			}
			set {
				extra.Gender = value ? FEMALE : MALE;
			}
		}

		/// <summary>
		/// Gets or sets the current main tutorial step.
		/// </summary>
		/// <value>The main tutorial step.</value>
		public MainTutorialStep MainTutorialStep {
			get {
				return extra.MainTutorialStep;
			}
			set {
				extra.MainTutorialStep = value;
			}
		}

		public Dictionary<ResourceType, double> Resources {
			// Returns the live dictionary, so callers edit the user's resources directly.
			get { return extra.Resources;}
		}

		/// <summary>
		/// Bools on and off for things like has user opened unlocks and has user opened upgrades.
		/// </summary>
		/// <value>The flags.</value>
		public Dictionary<UserFlag, bool> Flags {
			get {
				// Returns the live dictionary; writes through it change the user's state without
				// any further call.
				return extra.Flags;
			}
		}

		/// <summary>
		/// Ints for ad count and what not
		/// </summary>
		/// <value>The counts.</value>
		public Dictionary<UserCount, int> Counts {
			get {
				return extra.Counts;
			}
		}

		/// <summary>
		/// Get ABGroups.
		/// </summary>
		/// <value>The A Bgroups.</value>
		public Dictionary<string, int> ABGroups {
			get {
				return extra.ABGroups;
			}
		}

		public Dictionary<string, int> Settings {
			get {
				return extra.Settings;
			}
		}

		public Dictionary<string, int> ProductPurchases {
			get {
				return extra.ProductPurchases;
			}
		}

		/// <summary>
		/// Gets the user's creation date.
		/// </summary>
		/// <value>The creation date.</value>
		public DateTime CreationDate {
			get {
				return info.CreationTime;
			}
		}
		
		/// <summary>
		/// Gets the user's last login time.
		/// </summary>
		/// <value>The last login.</value>
		public DateTime LastLogin {
			get {
				return info.LastLoginTime;
			}
		}
		
		/// <summary>
		/// Gets the user's recorded times, keyed by <see cref="UserTime"/>.
		/// </summary>
		/// <value>The times.</value>
		public Dictionary<UserTime, DateTime> Times {
			get {
				return extra.Times;
			}
		}

		/// <summary>
		/// Gets a list of days this user has logged in.
		/// </summary>
		/// <value>The login days.</value>
		public List<DateTime> LoginDays {
			get {
				return extra.LoginDays;
			}
		}

		/// <summary>
		/// Determines whether this user has completed the given tutorial step.
		/// </summary>
		/// <returns><c>true</c> if this user has completed the given tutorial step; otherwise, <c>false</c>.</returns>
		/// <param name="step">The <see cref="AuxillaryTutorialStep"/>.</param>
		public bool HasCompletedTutorialStep(AuxillaryTutorialStep step) {
			UserFlag flag = TutorialHelper.getUserFlag (step);
			// A flag that was never written counts as not completed, so older profiles without the
			// key are treated as new.
			if (Flags.ContainsKey (flag)) {
				return Flags[flag];
			}
			return false;
				
		}

		/// <summary>
		/// Completes the <see cref="AuxillaryTutorialStep"/>.
		/// </summary>
		/// <param name="step">Step.</param>
		public void CompleteTutorialStep(AuxillaryTutorialStep step) {
			UserFlag flag = TutorialHelper.getUserFlag (step);
			// Indexer assignment adds the key when it is absent, so this works for first-time
			// completion.
			Flags[flag] = true;
		}

		/// <summary>
		/// Clears all the tutorial steps.
		/// </summary>
		public void ClearTutorialSteps() {
			// Writes false for every step instead of removing keys, so afterwards every mapped
			// flag is present in the dictionary.
			foreach (AuxillaryTutorialStep step in Enum.GetValues(typeof(AuxillaryTutorialStep))) {
				// Steps without a mapping all resolve to UserFlag.NONE, so that key is written
				// too.
				UserFlag flag = TutorialHelper.getUserFlag (step);
				Flags[flag] = false;
			}
		}
	}
}
