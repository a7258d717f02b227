namespace Replay.TracefileDissectors
{
	/// <summary>
	/// The different magic numbers for different pcap type tracefiles
	/// </summary>
	public sealed class PCapMagicNumbers
	{
		public const uint Unknown               = 0x0;
		/// <summary>
		/// The byte-swapped forms are the same value read with the other byte order, so a reader
		/// tells a swapped file by matching the Swapped constants.
		/// </summary>
		public const uint Magic           = 0xA1B2C3D4; // big, microsecond
		public const uint SwappedMagic    = 0xD4C3B2A1; // little, microsecond
		public const uint ModifiedMagic   = 0xA1B2CD34; // big, microsecond
		public const uint SwappedModifiedMagic   = 0x34CDB2A1; // little, microsecond
		/// <summary>
		/// With this magic the record field TimestampMicroseconds actually holds nanoseconds.
		/// </summary>
		public const uint NsecMagic       = 0xA1B23C4D; // big, nanosecond
		public const uint SwappedNsecMagic       = 0x4D3CB2A1; // little, nanosecond
	}
}
