// The start of the game: the engine's part of loading the game's scene, and no more. Scenes,
// prefabs, sprites and sounds are scene content, which this repository does not hold.
using System;
using System.Threading;
using GalneZa.Pebble.Client;
using GalneZa.Pebble.Client.Assets.Code.UI;
using GalneZa.Pebble.Client.Tutorial;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Builds the object "System" with the game's scripts, runs frames about 30 a second until a
    /// line is read on standard input or it closes, then quits, which saves the game. The first
    /// argument, if any, is the game server's "host:port".
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            GameObject system = new GameObject("System");
            system.SetActive(false);
            system.AddComponent<GameStateUpdater>();
            NetworkConnection networkConnection = system.AddComponent<NetworkConnection>();
            if (args.Length > 0)
            {
                networkConnection.serverAddress = args[0];
            }
            system.AddComponent<TutorialHelper>();
            system.AddComponent<DisplayDataUtil>();
            system.SetActive(true);

            Thread input = new Thread(() => Console.ReadLine());
            input.IsBackground = true;
            input.Start();
            while (input.IsAlive)
            {
                PlayerLoop.Frame(1f / 30f);
                Thread.Sleep(33);
            }
            PlayerLoop.Quit();
        }
    }
}
