// Stand-in for ModsTagLib's binary dump/load (ByteArrayDump, ByteArrayLoad, IByteArrayDumpLoad):
// a plain little-endian writer and reader; strings are an I32 UTF-8 byte count (-1 for null) and
// the bytes; T<TV> writes a plain struct's memory as it is laid out.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ModsTagLib.Interface;

namespace ModsTagLib.Interface
{
    /// <summary>
    /// A value that writes itself to a ByteArrayDump and reads itself back, field by field.
    /// </summary>
    public interface IByteArrayDumpLoad<T>
    {
        void Dump(ByteArrayDump ba);
        void Load(ByteArrayLoad ba);
    }
}

namespace ModsTagLib
{
    public class ByteArrayDump
    {
        private readonly MemoryStream m_stream;
        private readonly BinaryWriter m_writer;

        public ByteArrayDump(int capacity)
        {
            m_stream = new MemoryStream(Math.Max(0, capacity));
            m_writer = new BinaryWriter(m_stream, Encoding.UTF8);
        }

        public void Byte(byte v) => m_writer.Write(v);
        public void ByteBool(bool v) => m_writer.Write((byte)(v ? 1 : 0));
        public void U16(ushort v) => m_writer.Write(v);
        public void I32(int v) => m_writer.Write(v);
        public void I64(long v) => m_writer.Write(v);
        public void F32(float v) => m_writer.Write(v);
        public void F64(double v) => m_writer.Write(v);

        public void String(string v)
        {
            if (v == null) { I32(-1); return; }
            var bytes = Encoding.UTF8.GetBytes(v);
            I32(bytes.Length);
            m_writer.Write(bytes);
        }

        public void T<TV>(TV v) where TV : struct
        {
            var bytes = new byte[Marshal.SizeOf<TV>()];
            var h = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try { Marshal.StructureToPtr(v, h.AddrOfPinnedObject(), false); }
            finally { h.Free(); }
            m_writer.Write(bytes);
        }

        public void Dump<TV>(TV v) where TV : IByteArrayDumpLoad<TV> => v.Dump(this);

        public byte[] Result
        {
            get { m_writer.Flush(); return m_stream.ToArray(); }
        }
    }

    public class ByteArrayLoad
    {
        private readonly BinaryReader m_reader;

        public ByteArrayLoad(byte[] data)
            => m_reader = new BinaryReader(new MemoryStream(data, false), Encoding.UTF8);

        public byte Byte() => m_reader.ReadByte();
        public bool ByteBool() => m_reader.ReadByte() != 0;
        public ushort U16() => m_reader.ReadUInt16();
        public int I32() => m_reader.ReadInt32();
        public long I64() => m_reader.ReadInt64();
        public float F32() => m_reader.ReadSingle();
        public double F64() => m_reader.ReadDouble();

        public string String()
        {
            int n = I32();
            if (n < 0) return null;
            var bytes = m_reader.ReadBytes(n);
            if (bytes.Length != n) throw new EndOfStreamException();
            return Encoding.UTF8.GetString(bytes);
        }

        public TV T<TV>() where TV : struct
        {
            int size = Marshal.SizeOf<TV>();
            var bytes = m_reader.ReadBytes(size);
            if (bytes.Length != size) throw new EndOfStreamException();
            var h = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try { return Marshal.PtrToStructure<TV>(h.AddrOfPinnedObject()); }
            finally { h.Free(); }
        }

        public TV Load<TV>() where TV : IByteArrayDumpLoad<TV>, new()
        {
            var v = new TV();
            v.Load(this);
            return v;
        }
    }
}
