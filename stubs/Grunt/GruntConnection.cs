// Stand-in for the Grunt networking library (not available here): the connection base class with
// per-type callbacks and open/closed events, and the TCP client connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace GalneZa.Grunt
{
    public delegate void GruntCallback<T>(GruntConnection connection, T message) where T : GruntMessage;

    public delegate void GruntConnectionEvent(GruntConnection connection);

    /// <summary>
    /// Callbacks and events are Posted to the SynchronizationContext current at construction,
    /// or run on the calling (background) thread when there is none.
    /// </summary>
    public abstract class GruntConnection
    {
        private readonly SynchronizationContext context;
        private readonly Dictionary<Type, Action<GruntMessage>> callbacks = new Dictionary<Type, Action<GruntMessage>>();

        protected GruntConnection()
        {
            context = SynchronizationContext.Current;
        }

        public bool Connected { get; protected set; }

        public event GruntConnectionEvent ConnectionOpen;

        public event GruntConnectionEvent ConnectionClosed;

        public abstract void Send(GruntMessage message);

        public abstract void Shutdown();

        /// <summary>
        /// One callback per message type; registering again replaces it.
        /// </summary>
        public void RegisterCallback<T>(GruntCallback<T> callback) where T : GruntMessage
        {
            lock (callbacks)
            {
                callbacks[typeof(T)] = message => callback(this, (T)message);
            }
        }

        public void UnRegisterCallback<T>() where T : GruntMessage
        {
            lock (callbacks)
            {
                callbacks.Remove(typeof(T));
            }
        }

        /// <summary>
        /// Runs the callback registered for the message's runtime type, if any.
        /// </summary>
        protected void Dispatch(GruntMessage message)
        {
            Run(() =>
            {
                Action<GruntMessage> callback;
                lock (callbacks)
                {
                    callbacks.TryGetValue(message.GetType(), out callback);
                }
                callback?.Invoke(message);
            });
        }

        protected void RaiseConnectionOpen()
        {
            Run(() => ConnectionOpen?.Invoke(this));
        }

        protected void RaiseConnectionClosed()
        {
            Run(() => ConnectionClosed?.Invoke(this));
        }

        private void Run(Action action)
        {
            if (context != null)
            {
                context.Post(state => ((Action)state)(), action);
            }
            else
            {
                action();
            }
        }
    }

    /// <summary>
    /// Connects and reads on a background thread; sends before the open are queued, sends after
    /// the close are dropped. autoReconnect is ignored: this stand-in never reconnects.
    /// </summary>
    public class GruntTcpConnection : GruntConnection
    {
        private readonly string host;
        private readonly int port;
        private readonly IGruntMessageFactory factory;
        private readonly XORConnectionWrapper wrapper;
        private readonly TcpClient client = new TcpClient();
        private readonly object sync = new object();
        private readonly object writeLock = new object();
        private List<byte[]> pending = new List<byte[]>();
        private bool closed;

        public GruntTcpConnection(string host, int port, IGruntMessageFactory factory, bool autoReconnect, XORConnectionWrapper wrapper)
        {
            this.host = host;
            this.port = port;
            this.factory = factory;
            this.wrapper = wrapper;
        }

        public void Start()
        {
            new Thread(Run) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Serializes now (errors throw to the caller); a failed write closes the connection.
        /// </summary>
        public override void Send(GruntMessage message)
        {
            MemoryStream frame = new MemoryStream();
            GruntFrame.Write(frame, message, wrapper);
            lock (sync)
            {
                if (closed)
                {
                    return;
                }
                if (pending != null)
                {
                    pending.Add(frame.ToArray());
                    return;
                }
            }
            try
            {
                lock (writeLock)
                {
                    frame.WriteTo(client.GetStream());
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        public override void Shutdown()
        {
            Close();
        }

        /// <summary>
        /// Connect, raise ConnectionOpen, send the queue, then dispatch frames; any exception
        /// (also from a callback run on this thread) ends the connection.
        /// </summary>
        private void Run()
        {
            try
            {
                client.Connect(host, port);
                lock (sync)
                {
                    if (closed)
                    {
                        return;
                    }
                    Connected = true;
                }
                RaiseConnectionOpen();
                NetworkStream stream = client.GetStream();
                lock (writeLock)
                {
                    List<byte[]> queued;
                    lock (sync)
                    {
                        queued = pending;
                        pending = null;
                    }
                    foreach (byte[] frame in queued)
                    {
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                GruntMessage message;
                while ((message = GruntFrame.Read(stream, factory, wrapper)) != null)
                {
                    Dispatch(message);
                }
            }
            catch (Exception)
            {
                // Failed connect, read error or Shutdown: Close below.
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Closes the socket; raises ConnectionClosed the first time only.
        /// </summary>
        private void Close()
        {
            lock (sync)
            {
                if (closed)
                {
                    return;
                }
                closed = true;
                Connected = false;
            }
            client.Dispose();
            RaiseConnectionClosed();
        }
    }
}
