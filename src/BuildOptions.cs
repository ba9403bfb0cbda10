namespace GalneZa.Pebble.Client
{
    internal class BuildOptions
    {
        public static BuildMode BUILD_MODE;

        /// <summary>
        /// The static constructor runs before the first access to any static member, including a
        /// write to BUILD_MODE. The switch therefore sees whatever value BUILD_MODE holds at that
        /// moment.
        /// </summary>
        static BuildOptions()
        {
            UseBundleIdForSkus = true;

            switch (BUILD_MODE)
            {
                case BuildMode.Live_Release:
                    Server = ServerType.LIVE;
                    DevToolsEnabled = false;
                    break;
                case BuildMode.Live_Dev:
                    Server = ServerType.LIVE;
                    DevToolsEnabled = true;
                    break;
                case BuildMode.Local:
                    Server = ServerType.LOCAL;
                    DevToolsEnabled = true;
                    break;
            }

            // ServerType.DEV has no case here and would leave GameHost null and GamePort 0.
            switch (Server)
            {
                case ServerType.LOCAL:
                    GameHost = "10.1.2.48";
                    GamePort = 10100;
                    break;
                case ServerType.LIVE:
                    GameHost = "game-server.example";
                    GamePort = 10100;
                    break;
            }
        }

        public enum BuildMode
        {
            Live_Release,
            Live_Dev,
            Local
        }

        public enum ServerType
        {
            LOCAL, DEV, LIVE
        }
        
        public static ServerType Server { get; private set; }
        public static bool DevToolsEnabled { get; private set; }
        public static bool UseBundleIdForSkus { get; private set; }
        public static string GameHost { get; private set; }
        public static int GamePort { get; private set; }

        //Force static constructor invocation
        private static void init()
        {
        }
    }
}
