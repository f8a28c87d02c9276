// Stand-in for the packet classes of XNA 4.0's Microsoft.Xna.Framework.Net, which MonoGame does not
// serve. A small working replacement: PacketWriter writes into a memory stream, PacketReader reads a
// packet's bytes back in the same order. Only the members the game calls are here.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }

        public int Length { get { return (int)BaseStream.Length; } }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader(byte[] packet) : base(new MemoryStream(packet)) { }

        public int Length { get { return (int)BaseStream.Length; } }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        public Vector2 ReadVector2()
        {
            float x = ReadSingle();
            return new Vector2(x, ReadSingle());
        }
    }
}
