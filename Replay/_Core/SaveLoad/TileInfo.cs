/*
 * Holds one tile's recorded hit as a fixed 22-byte record: a 4-byte sequence id, a control byte, a
 * hit-margin byte, an 8-byte angle ratio and two 4-byte timing floats. Load and Dump must keep the
 * same field order.
 */
using ModsTagLib;
using ModsTagLib.Interface;
using ModsTagLib.Unity;
using System;
using UnityEngine;

namespace Replay._Core.SaveLoad
{
    public struct TileInfo : IByteArrayDumpLoad<TileInfo>
    {
        public const int SIZE_OF = 22;
        public int SeqID;
        public byte CtrlInfo;
        public HitMargin HitMargin;
        public double HitAngleRatio;
        public Vector2 HitTiming;

        public void Load(ByteArrayLoad ba)
        {
            SeqID = ba.I32();
            CtrlInfo = ba.Byte();
            HitMargin = (HitMargin)ba.Byte();
            HitAngleRatio = ba.F64();
            HitTiming.x = ba.F32();
            HitTiming.y = ba.F32();
        }

        public void Dump(ByteArrayDump ba)
        {
            ba.I32(SeqID);
            ba.Byte(CtrlInfo);
            ba.Byte((byte)HitMargin);
            ba.F64(HitAngleRatio);
            ba.F32(HitTiming.x);
            ba.F32(HitTiming.y);
        }

        /// <summary>
        /// Bits 0 to 3 of CtrlInfo are these four flags; higher bits are never read.
        /// </summary>
        public readonly bool AutoMode => DataProcess.GetBit(CtrlInfo, 0);
        public readonly bool NoFailMode => DataProcess.GetBit(CtrlInfo, 1);
        public readonly bool AutoHit => DataProcess.GetBit(CtrlInfo, 2);
        public readonly bool NoFailHit => DataProcess.GetBit(CtrlInfo, 3);
    }
}
