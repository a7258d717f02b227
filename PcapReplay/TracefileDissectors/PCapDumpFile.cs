/*
 * Parses a libpcap dump read from an ITraceProvider's stream. Initialize must run first: it reads
 * the magic number, picks the byte order and record header format from it and reads the rest of
 * the global header. Each NextPacket then reads one record header and its bytes into RecordHeader
 * and Record. Stream failures such as end of stream are stored rather than thrown, and that stored
 * exception is what makes HasEnded true. Callers therefore loop on NextPacket and test HasEnded
 * after each call. Close releases the reader and closes the provider.
 */
using System;
using System.IO;
using Replay.TracefileDissectors.Headers;
using Replay.TracefileProviders;

namespace Replay.TracefileDissectors {
    class PCapDumpFile : ITraceDissector {
        /// <summary>
        /// Before the first record is read there is no time, and this is DateTime.MinValue.
        /// </summary>
        public DateTime CapturedOn {
            get { return RecordHeader == null ? DateTime.MinValue : DateTimeFromUNIXTS(RecordHeader, GlobalHeader); }
        }

        public ITraceProvider StreamProvider { get; private set; }

        public bool CanSeek {
            get { return StreamProvider.CanSeek; }
        }
        
        public IGlobalHeader GlobalHeader { get; private set; }
        
        /// <summary>
        /// Only a caught stream exception sets this, so a file that stops at a clean record
        /// boundary ends when the next header read hits end of stream.
        /// </summary>
        public bool HasEnded {
            get { return mStreamException != null; }
        }

        protected EBinaryReader mReader;
        public bool BigEndian { get; private set; }
        public byte[] Record { get; private set; }
        public IRecordHeader RecordHeader { get; private set; }

        protected Exception mStreamException;

        public void Initialize(ITraceProvider provider) {
            if (provider == null || !provider.IsOpened())
                throw new NullReferenceException("The ITraceProvider is not opened or null.");

            StreamProvider = provider;
            mReader = new EBinaryReader(StreamProvider.GetStream());
            PCapGlobalHeader header = new PCapGlobalHeader();
            try {
                // The magic is read in the default little-endian order, and the swapped magics
                // match when the file's fields are big-endian. From then on every multi-byte field
                // is read in that order.
                header.MagicNumber = mReader.ReadUInt32();
                switch (header.MagicNumber) {
                    case PCapMagicNumbers.Magic:
                    case PCapMagicNumbers.NsecMagic:
                    case PCapMagicNumbers.ModifiedMagic:
                        BigEndian = false;
                        break;
                    case PCapMagicNumbers.SwappedMagic:
                    case PCapMagicNumbers.SwappedNsecMagic:
                    case PCapMagicNumbers.SwappedModifiedMagic:
                        BigEndian = true;
                        break;
                    default:
                        // An unrecognised magic leaves the rest of the header unread; the finally
                        // block still publishes the header, and NextPacket then throws
                        // NotSupportedException.
                        header.MagicNumber = PCapMagicNumbers.Unknown;
                        return;
                }
                mReader.BigEndian = BigEndian;
                header.VersionMajor = mReader.ReadUInt16(); header.VersionMinor = mReader.ReadUInt16();
                header.TimeZoneDelta = mReader.ReadInt32();
                header.TimeStampAccuracy = mReader.ReadUInt32();
                header.MaxPacketLength = mReader.ReadUInt32();
                header.Network = mReader.ReadUInt32();
            } catch (Exception ex) {
                mStreamException = ex;
                // End of stream, I/O and disposed-stream errors only end the trace; any other
                // exception is stored and then propagates to the caller.
                if (!(ex is EndOfStreamException || ex is IOException || ex is ObjectDisposedException))
                    throw;
            } finally {
                GlobalHeader = header;
            }
        }

        public void NextPacket() {
            if (GlobalHeader == null || mReader == null)
                throw new NullReferenceException("Initialize first.");

            // Both standard and nanosecond files use the 16-byte record header; the modified
            // format adds 8 more bytes for interface index, protocol, packet type and padding.
            IRecordHeader header;
            switch (GlobalHeader.MagicNumber) {
                case PCapMagicNumbers.Magic:
                case PCapMagicNumbers.SwappedMagic:
                case PCapMagicNumbers.NsecMagic:
                case PCapMagicNumbers.SwappedNsecMagic:
                    header = new PCapRecordHeader();
                    break;
                case PCapMagicNumbers.ModifiedMagic:
                case PCapMagicNumbers.SwappedModifiedMagic:
                    header = new PCapModifiedRecordHeader();
                    break;
                default:
                    throw new NotSupportedException("Unknown magic number.");
            }

            try {
                header.TimestampSeconds = mReader.ReadUInt32(); header.TimestampMicroseconds = mReader.ReadUInt32();
                header.RecordLength = mReader.ReadUInt32(); header.OriginalLength = mReader.ReadUInt32();
                if (header is PCapModifiedRecordHeader) {
                    PCapModifiedRecordHeader rh = (PCapModifiedRecordHeader)header;
                    rh.InterfaceIndex = mReader.ReadUInt32();
                    rh.Protocol = mReader.ReadUInt16();
                    rh.PacketType = mReader.ReadByte();
                    rh.Padding = mReader.ReadByte();
                    header = rh;
                }

                RecordHeader = header;

                // The bytes read are capped at MaxPacketLength even when the record claims more;
                // the rest is skipped, so the next record header is read where it starts.
                Record = ReadRecord(Math.Min(header.RecordLength, GlobalHeader.MaxPacketLength));
                // For example, a record length of 70,000 with MaxPacketLength 65,535 keeps 65,535
                // bytes in Record and discards the other 4,465.
                if (header.RecordLength > GlobalHeader.MaxPacketLength)
                    ReadRecord(header.RecordLength - GlobalHeader.MaxPacketLength);
            } catch (Exception ex) {
                // If the exception comes while the header fields are read, RecordHeader and Record
                // keep the previous record's values.
                mStreamException = ex;
                if (!(ex is EndOfStreamException || ex is IOException || ex is ObjectDisposedException))
                    throw;
            }
        }

        /// <summary>
        /// Reads in chunks of at most 64 KiB into a memory stream. A short chunk means the stream
        /// ended, so the bytes gathered so far are returned without an exception, and the end is
        /// only noticed by the next header read.
        /// </summary>
        private byte[] ReadRecord(uint length) {
            long remaining = length;
            using (MemoryStream ms = new MemoryStream()) {
                while (remaining > 0) {
                    int wanted = (int)Math.Min(remaining, 65536L);
                    byte[] chunk = mReader.ReadBytes(wanted);
                    ms.Write(chunk, 0, chunk.Length);
                    if (chunk.Length < wanted)
                        break;
                    remaining -= chunk.Length;
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Integer division drops sub-millisecond parts. For example, 1,234,567 / 1,000,000 adds
        /// 1 ms, while for other magics 1,234,567 / 1000 adds 1,234 ms. The result has Kind
        /// Unspecified.
        /// </summary>
        protected DateTime DateTimeFromUNIXTS(IRecordHeader recordHeader, IGlobalHeader globalHeader) {
            // Seconds are added to the Unix epoch with no time zone shift.
            DateTime ret = new DateTime(1970, 1, 1);
            ret = ret.AddSeconds(recordHeader.TimestampSeconds);
            switch (globalHeader.MagicNumber) {
                case PCapMagicNumbers.NsecMagic:
                case PCapMagicNumbers.SwappedNsecMagic:
                    ret = ret.AddMilliseconds(recordHeader.TimestampMicroseconds / 1000000);
                    break;
                default:
                    ret = ret.AddMilliseconds(recordHeader.TimestampMicroseconds / 1000);
                    break;
            }
            return ret;
        }

        public override string ToString() {
            return "Libpcap Dump Parser";
        }

        /// <summary>
        /// Calling this before Initialize fails because mReader and StreamProvider are still null.
        /// </summary>
        public void Close() {
            Record = null;
            mReader.Close();
            RecordHeader = null;
            StreamProvider.Close();
        }
    }
}
