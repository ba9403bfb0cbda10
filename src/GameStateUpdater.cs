using GalneZa.Grunt;
using GalneZa.Pebble.Client.State;
using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;

namespace GalneZa.Pebble.Client
{
    /// <summary>
    /// Owns the game state, on the object named "System": loads the saved game or starts a new one,
    /// runs the empire every frame and saves when the application pauses or quits.
    /// </summary>
    public class GameStateUpdater : MonoBehaviour
    {
        private static readonly BusinessResourceType[] EMPIRE_RESOURCES =
        {
            BusinessResourceType.CASH,
            BusinessResourceType.SEED,
            BusinessResourceType.SPENT_CASH,
            BusinessResourceType.SPENT_SEED,
            BusinessResourceType.PRESTIGED_CASH,
            BusinessResourceType.PRESTIGE_COUNT
        };

        public static GameState Instance { get; private set; }

        /// <summary>
        /// The starter empire is the only empire.
        /// </summary>
        public static BusinessEmpire GetEmpire(EmpireType type)
        {
            return Instance.StarterEmpire;
        }

        private void Awake()
        {
            Instance = new GameState();
            if (!GameStatePersistence.LoadState(Instance))
            {
                StartNewGame(Instance);
            }
        }

        /// <summary>
        /// A new user with a starter empire holding every business and one pot bought, not started.
        /// The resource keys start at 0.
        /// </summary>
        private static void StartNewGame(GameState state)
        {
            state.User = new User();
            BusinessEmpire empire = new BusinessEmpire();
            state.StarterEmpire = empire;
            foreach (BusinessResourceType type in EMPIRE_RESOURCES)
            {
                empire.Resources[type] = 0;
            }
            for (BusinessType type = BusinessType.GROW_POT; type <= BusinessType.MARIJUANA_LAND; type++)
            {
                empire.getBusiness(type);
            }
            empire.getBusiness(BusinessType.GROW_POT).BoughtCount = 1;
            empire.Initialize();
        }

        /// <summary>
        /// The first update credits the time away; the welcome-back popup shows it when managers
        /// earned cash meanwhile.
        /// </summary>
        private void Start()
        {
            BusinessEmpire empire = Instance.StarterEmpire;
            double cashBefore = empire.Cash;
            long ticksAway = empire.Update();
            double cashGained = empire.Cash - cashBefore;

            ScreenManager screenManager = ScreenManager.instance;
            if (screenManager != null)
            {
                if (cashGained > 0 && HasAnyManager(empire))
                {
                    screenManager.ShowWelcomeBackPopup(ticksAway, cashGained);
                }
                if (Instance.User.MainTutorialStep == MainTutorialStep.CHOOSE_AVATAR)
                {
                    screenManager.ShowChooseAvatarPopup();
                }
            }

            NetworkConnection networkConnection = GetComponent<NetworkConnection>();
            if (networkConnection != null)
            {
                networkConnection.SetListener<BootData>(BootDataListener);
            }
        }

        private static bool HasAnyManager(BusinessEmpire empire)
        {
            foreach (Business business in empire.Businesses.Values)
            {
                if (business.HasManager)
                {
                    return true;
                }
            }
            return false;
        }

        private void BootDataListener(GruntConnection connection, BootData message)
        {
            ClientNetworkStateConverter.loadBootData(Instance, message);
        }

        private void Update()
        {
            Instance.StarterEmpire.Update();
        }

        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                GameStatePersistence.SaveState(Instance);
            }
        }

        private void OnApplicationQuit()
        {
            GameStatePersistence.SaveState(Instance);
        }
    }
}
