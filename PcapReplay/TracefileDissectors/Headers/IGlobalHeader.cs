namespace Replay.TracefileDissectors.Headers
{
	/// <summary>
	/// Defines a generic interface, that all tracefiles need to comply with
	/// </summary>
	public interface IGlobalHeader
	{
		/// <summary>
		/// Magic number of the tracefile
		/// </summary>
		uint MagicNumber
		{
			get;
			// Setters exist so a reader can fill the header field by field as it parses the file.
			set;
		}

		/// <summary>
		/// Major version number
		/// </summary>
		ushort VersionMajor
		{
			get;
			set;
		}

		/// <summary>
		/// Minor version number
		/// </summary>
		ushort VersionMinor
		{
			get;
			set;
		}

		/// <summary>
		/// Time zone delta
		/// </summary>
		int TimeZoneDelta
		{
			get;
			set;
		}

		/// <summary>
		/// Maximum time difference between packets in the savefile
		/// </summary>
		uint TimeStampAccuracy
		{
			// Stored as read from the file; nothing in this interface applies it.
			get;
			set;
		}

		/// <summary>
		/// Largest packet length allowed in the savefile, bigger packets are truncated - always
		/// </summary>
		uint MaxPacketLength
		{
			// Any setter here only describes the file; changing it does not truncate records
			// already read.
			get;
			set;
		}

		/// <summary>
		/// Network type
		/// </summary>
		uint Network
		{
			// Link-layer type shared by all records in the file.
			get;
			set;
		}
	}
}
