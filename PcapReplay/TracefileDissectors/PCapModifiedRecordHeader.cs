namespace Replay.TracefileDissectors
{
	using Replay.TracefileDissectors.Headers;

	/// <summary>
	/// Structure of modified pcap record header information
	/// </summary>
	public struct PCapModifiedRecordHeader : IRecordHeader
	{
		#region Private variables

		/// <summary>
		/// Same first four fields as PCapRecordHeader, so code written against IRecordHeader reads
		/// both layouts alike.
		/// </summary>
		private uint timestampSeconds;
		private uint timestampMicroseconds;
		private uint recordLength;
		private uint originalLength;
		/// <summary>
		/// The fields from here on exist only in the modified layout and are reachable only through
		/// this struct, not through IRecordHeader.
		/// </summary>
		private uint interfaceIndex;
		/// <summary>
		/// Sixteen bits wide, unlike the 32-bit fields above; keep the widths if this struct is
		/// filled field by field from the file.
		/// </summary>
		private ushort protocol;
		/// <summary>
		/// Holds one of the five values listed on PacketType; nothing here rejects other values.
		/// </summary>
		private byte packetType;
		/// <summary>
		/// Padding keeps the record fields at a whole number of 32-bit words when read in this
		/// order.
		/// </summary>
		private byte padding;

		#endregion

		#region Public methods

		#region IRecordHeader Members
		
		/// <summary>
		/// Gets/Sets the timestamp seconds
		/// </summary>
		public uint TimestampSeconds
		{
			get { return timestampSeconds; }
			set { timestampSeconds = value; }
		}

		/// <summary>
		/// Gets/Sets the timestamp microseconds
		/// </summary>
		public uint TimestampMicroseconds
		{
			get { return timestampMicroseconds; }
			set { timestampMicroseconds = value; }
		}

		/// <summary>
		/// Gets/Sets the record length in octets, cannot be less than 0
		/// </summary>
		public uint RecordLength
		{
			get { return recordLength; }
			set { recordLength = value; }
		}

		/// <summary>
		/// Gets/Sets the original length in octets, cannot be less than 0
		/// </summary>
		public uint OriginalLength
		{
			get { return originalLength; }
			set { originalLength = value; }
		}
		#endregion

		/// <summary>
		/// Gets/Sets the interface index
		/// </summary>
		public uint InterfaceIndex
		{
			get { return interfaceIndex; }
			set { interfaceIndex = value; }
		}

		/// <summary>
		/// Gets/Sets the protocol in the record
		/// </summary>
		public ushort Protocol
		{
			get { return protocol; }
			set { protocol = value; }
		}

		/// <summary>
		/// Gets/Sets the type of the packet
		/// Packet types:
		/// 0 -> packet directed to the capturing device
		/// 1 -> packet directed to broadcast
		/// 2 -> packet directed to multicast
		/// 3 -> packet sent to someone else
		/// 4 -> packet sent by ourselves
		/// </summary>
		public byte PacketType
		{
			get { return packetType; }
			set { packetType = value; }
		}

		/// <summary>
		/// Gets/Sets the padding, should be only 0
		/// </summary>
		public byte Padding
		{
			get { return padding; }
			set { padding = value; }
		}

		#endregion
	}
}
