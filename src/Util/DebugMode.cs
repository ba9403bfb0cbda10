/*
 * When this component is enabled and the build options turn dev tools on, the FPS object and debug
 * menu are switched on. Otherwise both are left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using GalneZa.Pebble.Client.UI;
using GalneZa.Pebble.GameServerNotifications.Messages;

namespace GalneZa.Pebble.Client.Util
{
    class DebugMode : MonoBehaviour
    {
        public GameObject FPS;
        public GameObject DebugMenu;

        private void OnEnable()
        {
            if (BuildOptions.DevToolsEnabled)
            {
                FPS.SetActive(true);
                DebugMenu.SetActive(true);
            }
        }
    }
}
