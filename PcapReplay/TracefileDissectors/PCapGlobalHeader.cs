namespace Replay.TracefileDissectors
{
	using Replay.TracefileDissectors.Headers;
	
	/// <summary>
	/// Pcap global header information
	/// </summary>
	public struct PCapGlobalHeader : IGlobalHeader
	{
		#region Private variables

		/// <summary>
		/// Compare against PCapMagicNumbers to learn byte order and timestamp resolution before
		/// trusting the other fields.
		/// </summary>
		private uint magicNumber;
		private ushort versionMajor;
		private ushort versionMinor;
		/// <summary>
		/// Signed, unlike the other fields, because the offset from UTC may be negative.
		/// </summary>
		private int timeZoneDelta;
		/// <summary>
		/// Stored as given; this struct does not apply it to record timestamps.
		/// </summary>
		private uint timeStampAccuracy;
		/// <summary>
		/// Records whose originalLength exceeds this value carry at most this many octets.
		/// </summary>
		private uint maxPacketLength;
		/// <summary>
		/// Link-layer type of every record in the file; records carry no type of their own.
		/// </summary>
		private uint network;
		#endregion

		#region Public methods

		/// <summary>
		/// Magic number
		/// </summary>
		public uint MagicNumber
		{
			get { return magicNumber; }
			set { magicNumber = value; }
		}

		/// <summary>
		/// Major pcap version
		/// </summary>
		public ushort VersionMajor
		{
			get { return versionMajor; }
			set { versionMajor = value; }
		}

		/// <summary>
		/// Minor pcap version
		/// </summary>
		public ushort VersionMinor
		{
			get { return versionMinor; }
			set { versionMinor = value; }
		}

		/// <summary>
		/// Timezone delta
		/// </summary>
		public int TimeZoneDelta
		{
			get { return timeZoneDelta; }
			set { timeZoneDelta = value; }
		}

		/// <summary>
		/// Timestamp accuracy
		/// </summary>
		public uint TimeStampAccuracy
		{
			get { return timeStampAccuracy; }
			set { timeStampAccuracy = value; }
		}

		/// <summary>
		/// Maximum packet length
		/// </summary>
		public uint MaxPacketLength
		{
			get { return maxPacketLength; }
			set { maxPacketLength = value; }
		}

		/// <summary>
		/// Network type
		/// </summary>
		public uint Network
		{
			get { return network; }
			set { network = value; }
		}

		#endregion
	}
}
