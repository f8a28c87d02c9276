namespace Fly
{
#if WINDOWS || XBOX
	static class Program
	{
        public static uint cannonBrawlAppID = 0;

        /// <summary>
        /// If Steam is running but this wasn't started through Steam, SteamAPI_RestartAppIfNecessary
        /// starts the Steam version of this app and returns true.
        /// </summary>
        [System.Runtime.InteropServices.DllImport( "SteamWrapper", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
        [return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
        public static extern bool steam_restartAppIfNecessary( uint appID );

        /// <summary>
        /// Initializes the Steam wrapper and creates global SteamAPI interface reference instances.
        /// </summary>
        [System.Runtime.InteropServices.DllImport( "SteamWrapper", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
        [return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
        public static extern bool steam_init();

        /// <summary>
        /// Shuts down the Steam wrapper, destroys the global interface references and invokes SteamAPI
        /// to perform any final deinitialization.
        /// </summary>
        [System.Runtime.InteropServices.DllImport( "SteamWrapper", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
        public static extern void steam_shutdown();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
	}
#endif
}
