/*
 * Wraps a BinaryReader and keeps a running byte offset in pos, which each typed read advances by
 * its value's size (1, 2 or 4 bytes).
 */
using System;
using System.IO;

namespace ValvaTec
{
    public class FileReader
    {
        public BinaryReader reader;
        public int length;
        /// <summary>
        /// Only these three methods update pos, so reads made directly on reader leave it behind
        /// the stream.
        /// </summary>
        public int pos;

        public Byte ReadByte()
        {
            pos += 1;
            return reader.ReadByte();
        }

        public UInt16 ReadUInt16()
        {
            pos += 2;
            return reader.ReadUInt16();
        }

        public UInt32 ReadUInt32()
        {
            pos += 4;
            return reader.ReadUInt32();
        }
    }
}
