// Stand-in for the game's server (not rebuilt here): the console entry point.
using System;

namespace GameServer
{
    public static class Program
    {
        /// <summary>
        /// Port from args[0] (default 10100); runs until a line is read or standard input closes.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 10100;
            Server server = new Server(Console.Out);
            port = server.Start(port);
            Console.WriteLine("listening on 127.0.0.1:" + port);
            Console.ReadLine();
            server.Stop();
        }
    }
}
