/*
 * Turns a chosen build mode into derived settings: the server type, whether dev tools are on, and
 * the host and port to connect to. Each write to BUILD_MODE, and the static constructor, run the
 * same apply step, so the derived properties follow the current mode. Their setters are private,
 * so setting the mode is the only way to change them.
 */
namespace GalneZa.Pebble.Client
{
    internal class BuildOptions
    {
        private static BuildMode buildMode;

        /// <summary>
        /// Setting the build mode applies its server and dev tool settings.
        /// </summary>
        public static BuildMode BUILD_MODE
        {
            get { return buildMode; }
            set
            {
                buildMode = value;
                ApplyBuildMode();
            }
        }

        /// <summary>
        /// Static fields are zeroed before this runs, so buildMode is Live_Release here and the
        /// defaults are the live server with dev tools off.
        /// </summary>
        static BuildOptions()
        {
            ApplyBuildMode();
        }

        private static void ApplyBuildMode()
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

            // This switch reads the Server chosen just above, so the two switches must stay in
            // this order; both server cases use the same port.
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
