using GalneZa.Pebble.GameServerNotifications.Messages;
using UnityEngine;

namespace GalneZa.Pebble.Client.Assets.Code.UI
{
    /// <summary>
    /// The art the views look up: unlock icons and avatars set in the inspector, and the Resources
    /// paths of the upgrade and manager icons.
    /// </summary>
    public class DisplayDataUtil : MonoBehaviour
    {
        /// <summary>
        /// Indexed by BusinessType; index 0 is the icon of the empire-wide unlocks.
        /// </summary>
        public Sprite[] unlockIcons;
        public Sprite maleFullBodyAvatar;
        public Sprite femaleFullBodyAvatar;

        public Sprite GetUnlockIcon(BusinessType type)
        {
            return unlockIcons[(int)type];
        }

        public Sprite GetFullBodyAvatar(bool female)
        {
            return female ? femaleFullBodyAvatar : maleFullBodyAvatar;
        }

        public static string GetUpgradeIconPath(UpgradeType type)
        {
            return "Upgrade Icons/upgrade_" + (int)type;
        }

        public static Sprite GetManagerIcon(int managerID)
        {
            return Resources.Load<Sprite>("Manager Icons/manager_" + managerID);
        }
    }
}
