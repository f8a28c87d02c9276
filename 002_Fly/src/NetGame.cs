/*
 * Networking stubs: every method is empty or returns false, so IsSessionValid and IsEveryoneReady
 * report no session and nobody ready, and no member here raises packetRecieved.
 */
using Microsoft.Xna.Framework.Net;

namespace Fly
{
	public class NetGame
	{
		public static bool isHost = false;

		public delegate void PacketHandler(PacketReader reader);
		public static event PacketHandler packetRecieved;

		static public void Init() {}
		
		protected static void SignIn() {}

		public static void FindGame() {}
		public static void HostGame() {}

		
		public static bool IsSessionValid()
		{
			return false;
		}

		private static void SendPackets() {}

		public static void Update() {}

		private static void ReceivePackets() {}

		public static void SetReady(bool r) {}

		public static void SendToRemoteGamer(PacketWriter writer) {}

		public static bool IsEveryoneReady()
		{
			return false;
		}

		public static void ResetSession() {}
	}
}
