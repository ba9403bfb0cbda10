// Stand-in for the game's server (not rebuilt here): accepts clients, prints each message they
// send, and answers BuyDiamondUpgrade with a successful BuyDiamondUpgradeResponse.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GalneZa.Grunt;
using GalneZa.Pebble.GameServerNotifications.Messages;

namespace GameServer
{
    /// <summary>
    /// Listens on 127.0.0.1; one background thread per client. Log lines are written under a lock
    /// and flushed.
    /// </summary>
    public class Server
    {
        private readonly TextWriter log;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;

        public Server(TextWriter log)
        {
            this.log = log;
        }

        /// <summary>
        /// Port 0 picks a free port; returns the bound port.
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Stop closed the listener.
            }
        }

        private void Serve(TcpClient client)
        {
            string endpoint = client.Client.RemoteEndPoint.ToString();
            Log("connected " + endpoint);
            try
            {
                NetworkStream stream = client.GetStream();
                XORConnectionWrapper wrapper = new XORConnectionWrapper();
                GruntMessage message;
                while ((message = GruntFrame.Read(stream, MessageFactory.Instance, wrapper)) != null)
                {
                    Log(message.GetType().Name + Describe(message));
                    BuyDiamondUpgrade buy = message as BuyDiamondUpgrade;
                    if (buy != null)
                    {
                        GruntFrame.Write(stream, new BuyDiamondUpgradeResponse { Success = true, EmpireType = buy.EmpireType, UpgradeId = buy.UpgradeId }, wrapper);
                    }
                }
            }
            catch (Exception)
            {
                // A broken connection ends like a closed one.
            }
            lock (clients)
            {
                clients.Remove(client);
            }
            client.Close();
            Log("disconnected " + endpoint);
        }

        /// <summary>
        /// " Name=value" for each public property; collections as [items], nested objects as {...}.
        /// </summary>
        private static string Describe(object obj)
        {
            return string.Concat(obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .OrderBy(p => p.MetadataToken)
                .Select(p => " " + p.Name + "=" + Format(p.GetValue(obj))));
        }

        private static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is string || value.GetType().IsPrimitive || value.GetType().IsEnum || value is DateTime)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (value is IDictionary)
            {
                IEnumerable<DictionaryEntry> entries = ((IDictionary)value).Cast<DictionaryEntry>();
                return "[" + string.Join(", ", entries.Select(e => Format(e.Key) + ":" + Format(e.Value))) + "]";
            }
            if (value is IEnumerable)
            {
                return "[" + string.Join(", ", ((IEnumerable)value).Cast<object>().Select(Format)) + "]";
            }
            return "{" + Describe(value).TrimStart() + "}";
        }

        private void Log(string line)
        {
            lock (log)
            {
                log.WriteLine(line);
                log.Flush();
            }
        }
    }
}
