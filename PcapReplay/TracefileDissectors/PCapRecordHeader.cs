namespace Replay.TracefileDissectors
{
	using Replay.TracefileDissectors.Headers;
	
	/// <summary>
	/// Structure of unmodified pcap record header information
	/// </summary>
	public struct PCapRecordHeader : IRecordHeader
	{
		#region Private variables

		/// <summary>
		/// Plain value type, so a copy made through IRecordHeader is boxed and setters on it do not
		/// reach the original.
		/// </summary>
		private uint timestampSeconds;
		private uint timestampMicroseconds;
		/// <summary>
		/// Captured octets actually stored in the file; can be smaller than originalLength when the
		/// capture was truncated.
		/// </summary>
		private uint recordLength;
		/// <summary>
		/// Length of the packet on the wire, e.g. 1514 captured as 96 gives recordLength 96 and
		/// originalLength 1514.
		/// </summary>
		private uint originalLength;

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

		#endregion
	}
}
