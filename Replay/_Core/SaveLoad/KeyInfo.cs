/*
 * One recorded key event, serialized as 10 bytes: an 8-byte time, the VirtualKeys as one byte, and
 * a press (true) or release flag as one byte. Load must read in the same order Dump writes.
 */
using ModsTagLib;
using ModsTagLib.Interface;
using ModsTagLib.Win32;

namespace Replay._Core.SaveLoad
{
    public struct KeyInfo : IByteArrayDumpLoad<KeyInfo>
    {
        internal const int SIZE_OF = 10;
        public long Time;
        public VirtualKeys Key;

        public bool P_R;

        public void Load(ByteArrayLoad ba)
        {
            Time = ba.I64();
            Key = (VirtualKeys)ba.Byte();
            P_R = ba.ByteBool();
        }


        public void Dump(ByteArrayDump ba)
        {
            ba.I64(Time);
            ba.Byte((byte)Key);
            ba.ByteBool(P_R);
        }
    }
}
