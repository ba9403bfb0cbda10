using UnityEngine;

namespace GalneZa.Pebble.Client.Assets.Code.UI
{
    /// <summary>
    /// The profile screen. Sound is on unless the user's "Sound" setting is 0.
    /// </summary>
    public class ProfileView : MonoBehaviour
    {
        public const string SOUND_SETTING = "Sound";

        public static bool IsSoundEnabled()
        {
            int sound;
            return !GameStateUpdater.Instance.User.Settings.TryGetValue(SOUND_SETTING, out sound) || sound != 0;
        }
    }
}
