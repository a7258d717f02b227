/*
 * Wraps a BinaryReader to read integers from a stream in either byte order, chosen by the
 * BigEndian flag, which a caller may switch after construction, as PCapDumpFile does once it has
 * read the magic number. Little-endian reads go straight to BinaryReader, while big-endian reads
 * fetch the bytes reversed and convert them with BitConverter.
 */
using System;
using System.IO;

namespace Replay {
    class EBinaryReader {
        protected BinaryReader mBaseReader;
        public bool BigEndian = false;

        public EBinaryReader(Stream s) {
            if (s == null) throw new NullReferenceException();
            mBaseReader = new BinaryReader(s);
        }

        public short ReadInt16() { if (BigEndian) return BitConverter.ToInt16(Read(2), 0); else return mBaseReader.ReadInt16(); }
        public ushort ReadUInt16() { if (BigEndian) return BitConverter.ToUInt16(Read(2), 0); else return mBaseReader.ReadUInt16(); }
        public int ReadInt32() { if (BigEndian) return BitConverter.ToInt32(Read(4), 0); else return mBaseReader.ReadInt32(); }
        public uint ReadUInt32() { if (BigEndian) return BitConverter.ToUInt32(Read(4), 0); else return mBaseReader.ReadUInt32(); }
        public long ReadInt64() { if (BigEndian) return BitConverter.ToInt64(Read(8), 0); else return mBaseReader.ReadInt64(); }
        public ulong ReadUInt64() { if (BigEndian) return BitConverter.ToUInt64(Read(8), 0); else return mBaseReader.ReadUInt64(); }
        public byte ReadByte() { return mBaseReader.ReadByte(); }

        /// <summary>
        /// Fills the array from the last index down, so the first byte read lands last; on a
        /// little-endian host BitConverter then turns big-endian bytes into the right value.
        /// </summary>
        public byte[] Read(int count) {
            byte[] store = new byte[count];
            for (int n = count - 1; n >= 0; n--) store[n] = mBaseReader.ReadByte();
            return store;
        }

        public byte[] ReadBytes(int count) {
            return mBaseReader.ReadBytes(count);
        }

        public void Close() { mBaseReader.Close(); }

        public Stream BaseStream {
            get {
                return mBaseReader.BaseStream;
            }
        }
    }
}
