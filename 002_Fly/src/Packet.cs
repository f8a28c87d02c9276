/*
 * Serializes the game's network messages with the XNA packet reader and writer. Each Write method
 * writes a PacketType tag and then its payload. The Read methods read only the payload, so the tag
 * must already have been consumed. Fields are read in the same order they were written, and counts
 * read from a packet pass through ReadCount before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Fly
{
	static public class Packet
	{
		static List<Microsoft.Xna.Framework.Input.Buttons> buttons = new List<Microsoft.Xna.Framework.Input.Buttons>();

		/// <summary>
		/// Appends to the given list rather than replacing it.
		/// </summary>
		public static void ReadBuildingSetPacket(PacketReader reader, ref List<string> slots)
		{
			// The packet says how many structures are being sent
			// (each string takes at least its one-byte length prefix)
			int count = ReadCount(reader, 1);

			for(int i=0; i<count; i++)
			{
				slots.Add(reader.ReadString());
			}
		}

		public static void WriteBuildingSetPacket(PacketWriter writer, List<string> s)
		{
			writer.Write(PacketType.BuildingsSelected);

			writer.Write(s.Count);

			for (int i = 0; i < s.Count; i++)
			{
				writer.Write(s[i]);
			}
		}

		public static void WriteGameLoadedPacket(PacketWriter writer)
		{
			writer.Write(PacketType.GameLoaded);	
		}

		/// <summary>
		/// GameLoaded carries no payload after its tag.
		/// </summary>
		public static void ReadGameLoadedPacket(PacketReader reader)
		{

		}

		/// <summary>
		/// True when every bit of flag is set in data: data 6 with flag 4 is true, with flag 1 it
		/// is false, and flag 0 matches anything.
		/// </summary>
		private static bool TestFlag(int data, int flag)
		{
			return (data&flag) == flag;
		}

		/// <summary>
		/// Rejects a negative count or one that cannot fit in the bytes left: with 12 bytes
		/// remaining and items of at least 5 bytes, 2 is allowed and 3 throws EndOfStreamException.
		/// </summary>
		private static int ReadCount(PacketReader reader, int minItemSize)
		{
			int count = reader.ReadInt32();
			int remaining = reader.Length - reader.Position;
			if (count < 0 || count > remaining / minItemSize)
				throw new System.IO.EndOfStreamException();
			return count;
		}

		public static void ReadInputStatePacket(PacketReader reader, ref List<InputComponent.Event> inputEvents)
		{
			// Read input state (each event is an Int32 button and a Boolean)

			int count = ReadCount(reader, 5);

			for (int i = 0; i < count; i++)
			{
				Buttons button = (Buttons)reader.ReadInt32();
				bool down = reader.ReadBoolean();

				inputEvents.Add(new InputComponent.Event(button, down));
			}
		}

		public static void WriteInputStatePacket(PacketWriter writer, List<InputComponent.Event> inputEvents)
		{
			writer.Write(PacketType.GamePadState);

			// Write input state

			writer.Write(inputEvents.Count);

			for(int i=0; i<inputEvents.Count; i++)
			{
				writer.Write((int)inputEvents[i].button);
				writer.Write(inputEvents[i].down);
			}
		}

		public static void ReadAnalogInput(PacketReader reader, out Vector2 leftThumb, out Vector2 rightThumb, out float leftTrigger, out float rightTrigger)
		{
			leftThumb = reader.ReadVector2();
			rightThumb = reader.ReadVector2();
			leftTrigger = reader.ReadSingle();
			rightTrigger = reader.ReadSingle();
		}

		public static void WriteAnalogInput(PacketWriter writer, Vector2 leftThumb, Vector2 rightThumb, float leftTrigger, float rightTrigger)
		{
			writer.Write(PacketType.AnalogInput);

			writer.Write(leftThumb);
			writer.Write(rightThumb);
			writer.Write(leftTrigger);
			writer.Write(rightTrigger);
		}
	}
}
