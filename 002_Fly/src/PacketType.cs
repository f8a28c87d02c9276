/*
 * Integer tags that Packet's write methods put first in each packet; sender and receiver must
 * agree on these values.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
	static public class PacketType
	{
		static public readonly int GamePadState = 0;
		static public readonly int BuildingsSelected = 1;
		static public readonly int GameLoaded = 2;
		static public readonly int CommanderSync = 3;
		static public readonly int PlayerSync = 4;
		static public readonly int ShotSync = 5;
		static public readonly int StructureSync = 6;
		static public readonly int AnalogInput = 7;
	}
}
