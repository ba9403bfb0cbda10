/*
 * Wraps one Grunt TCP connection for the client: an address is set first, then ConnectToServer
 * builds and starts a connection, and messages and listeners go through it. Each connect attempt
 * stores one success callback and one failure callback. The connection's open and close events
 * fire these once and then clear them. Until a connection exists, sending and listener
 * registration throw a GruntException from GetConnection.
 */
using GalneZa.Grunt;
using UnityEngine;

namespace GalneZa.Pebble.Client {
    internal class NetworkProvider {

        /// <summary>
        /// Replaced on every ConnectToServer call and null until the first one, which IsConnected
        /// and GetConnection check for.
        /// </summary>
        private GruntTcpConnection connection;

        private string host;
        private int port;

        public delegate void ConnectionSuccess();
        public delegate void ConnectionFailure();

        /// <summary>
        /// Callbacks for the current attempt; each is set to null after it fires, so later events
        /// from the same connection do nothing.
        /// </summary>
        ConnectionSuccess lastSuccess;
        ConnectionFailure lastFailure;

        internal NetworkProvider() {

        }

        internal void CloseConnection() {
            connection.Shutdown();
        }

        internal bool IsConnected() {
            return connection != null && connection.Connected;
        }

        /// <summary>
        /// Splits on ':', so "host:8080" sets port 8080 and a bare host gets port 10010. Input with
        /// more than one colon returns false and leaves the address unchanged. A non-numeric port
        /// makes int.Parse throw.
        /// </summary>
        internal bool SetAddress(string serverAddress) {
            string[] parts = serverAddress.Split(':');
            if (parts.Length == 2) {
                SetAddress(parts[0], int.Parse(parts[1]));
                return true;
            } else if (parts.Length == 1) {
                SetAddress(parts[0], 10010);
                return true;
            } else {
                return false; // wrong format
            }
        }

        internal void SetAddress(string host, int port) {
            this.host = host;
            this.port = port;
	    }

        /// <summary>
        /// A close after a successful open still fires the failure callback if it has not fired
        /// yet, because opening clears only the success callback.
        /// </summary>
        private void connection_ConnectionClosed(GruntConnection connection) {
            if (lastFailure != null) {
                lastFailure();
                lastFailure = null;
            }

        }

        /// <summary>
        /// Fires the success callback at most once per connect attempt, then clears it.
        /// </summary>
        private void connection_ConnectionOpen(GruntConnection connection) {

            if (lastSuccess != null) {
                lastSuccess();
                lastSuccess = null;
            }
        }

        /// <summary>
        /// The old connection is unhooked before it shuts down, so its close does not reach the
        /// new attempt's failure callback.
        /// </summary>
        internal void ConnectToServer(ConnectionSuccess success, ConnectionFailure failure) {
            lastSuccess = success;
            lastFailure = failure;
            if (connection != null) {
                connection.ConnectionOpen -= connection_ConnectionOpen;
                connection.ConnectionClosed -= connection_ConnectionClosed;
                connection.Shutdown();
            }
            // Reads host and port from SetAddress, so SetAddress must be called before connecting.
            connection = new GruntTcpConnection(host, port, GameServerNotifications.Messages.MessageFactory.Instance, false, new XORConnectionWrapper());
            connection.ConnectionOpen += connection_ConnectionOpen;
            connection.ConnectionClosed += connection_ConnectionClosed;
            // Handlers are attached before Start, so an open or close during startup reaches them.
            connection.Start();
        }

        internal void SendMessage(GruntMessage message) {
            Debug.Log("NetworkProvider: SendMessage " + message.GetType().Name);
            GetConnection().Send(message);
        }

        internal void Stop() {
            if (connection != null)
                connection.Shutdown();
        }

        /// <summary>
        /// A null listener unregisters the callback for type T instead of registering one.
        /// </summary>
        internal void SetListener<T>(GruntCallback<T> listener) where T : GruntMessage {
            if (listener != null)
                GetConnection().RegisterCallback<T>(listener);
            else
                GetConnection().UnRegisterCallback<T>();
        }

        private GruntTcpConnection GetConnection() {
            if (connection == null)
                throw new GruntException("Not connected");
            return connection;
        }
    }
}
