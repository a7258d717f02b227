/*
 * Replays dissected records to an output one by one until the dissector reports its end, then
 * closes the output and the dissector. SetInput and SetOutput must be called before Run.
 * SetParameter is optional, and any object other than a RecordThrowerConfiguration leaves the
 * defaults in place.
 */
using System;
using Replay.InternalTunnel;
using Replay.RecordOutput;
using Replay.TracefileDissectors;
using Replay.TracefileProviders;

namespace Replay {
    class RecordThrower : IRecordTunnel {
        protected IRecordOutput mOutput;
        protected ITraceDissector mDis;
        protected RecordThrowerConfiguration mParam;

        public class RecordThrowerConfiguration {
            public const UInt32 IP = 0x0800;
            public Boolean Realtime;
            public Byte[] SourceMAC = new Byte[6];
            public Byte[] DestinationMAC = new Byte[6];
            public UInt32 Protocol = IP;
        }

        public void SetParameter(object param) {
            mParam = param as RecordThrowerConfiguration;
        }

        public void SetOutput(IRecordOutput ro) {
            mOutput = ro;
        }

        public void SetInput(ITraceDissector td) {
            mDis = td;
        }

        public void Run() {
            if (mParam == null) mParam = new RecordThrowerConfiguration();

            TimeSpan? delta = null;

            while (!mDis.HasEnded) {
                mDis.NextPacket();
                if (mDis.HasEnded)
                    break;

                // delta is fixed at the first record: if it was captured at 10:00:00 and Run
                // reaches it at 12:00:00, delta is two hours, and in realtime mode a record
                // captured at 10:00:01.5 is held until 12:00:01.5.
                if (delta == null)
                    delta = DateTime.Now.Subtract(mDis.CapturedOn);

                Byte[] record;
                Byte[] record_append;
                Int32 n;

                record = mDis.Record;

                // For link type 14 a 14-byte header is prepended: destination MAC, then source
                // MAC, then Protocol as two big-endian bytes, so 0x0800 becomes 0x08, 0x00.
                if (mDis.GlobalHeader.Network == 14u) {
                    record_append = new Byte[record.Length + 14];
                    for (n = 0; n <= 5; n++)
                        record_append[n] = mParam.DestinationMAC[n];
                    for (n = 0; n <= 5; n++)
                        record_append[n + 6] = mParam.SourceMAC[n];
                    record_append[12] = (Byte)(mParam.Protocol >> 8);
                    record_append[13] = (Byte)(mParam.Protocol % 0x100);
                    for (n = 14; n < record_append.Length; n++)
                        record_append[n] = record[n - 14];
                } else
                    record_append = record;

                // Spins without sleeping until the record's shifted capture time is reached.
                if (mParam.Realtime)
                    while ((mDis.CapturedOn + delta.Value).CompareTo(DateTime.Now) > 0) ;

                mOutput.Write(record_append);
            }

            mOutput.Close();
            mDis.Close();
        }

        public override string ToString() {
            return "Record Thrower";
        }
    }
}
