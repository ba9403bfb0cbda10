using GalneZa.Grunt;
using UnityEngine;

namespace GalneZa.Pebble.Client
{
    /// <summary>
    /// The game's connection to the game server, on the object named "System". It connects in
    /// Awake, so that other scripts can set their listeners in Start.
    /// </summary>
    public class NetworkConnection : MonoBehaviour
    {
        /// <summary>
        /// "host" or "host:port" of the game server; when empty, BuildOptions' host and port.
        /// </summary>
        public string serverAddress;

        private static NetworkProvider networkProvider;

        private void Awake()
        {
            ConnectToServer();
        }

        private void ConnectToServer()
        {
            if (networkProvider != null)
            {
                networkProvider.Stop();
            }
            networkProvider = new NetworkProvider();
            if (!string.IsNullOrEmpty(serverAddress))
            {
                networkProvider.SetAddress(serverAddress);
            }
            else
            {
                networkProvider.SetAddress(BuildOptions.GameHost, BuildOptions.GamePort);
            }
            networkProvider.ConnectToServer(OnConnectionSuccess, OnConnectionFailure);
        }

        private static void OnConnectionSuccess()
        {
            Debug.Log("NetworkConnection: connected");
        }

        private static void OnConnectionFailure()
        {
            Debug.Log("NetworkConnection: connection closed");
        }

        public static void SendStat<T>(T stat) where T : GruntMessage
        {
            SendMessage(stat);
        }

        /// <summary>
        /// Sends when connected; otherwise the message is logged and dropped.
        /// </summary>
        public static void SendMessage(GruntMessage message)
        {
            if (networkProvider != null && networkProvider.IsConnected())
            {
                networkProvider.SendMessage(message);
            }
            else
            {
                Debug.Log("NetworkConnection: not connected, " + message.GetType().Name + " not sent");
            }
        }

        public void SetListener<T>(GruntCallback<T> listener) where T : GruntMessage
        {
            networkProvider.SetListener(listener);
        }
    }
}
