namespace Replay.TracefileDissectors.Headers
{
	/// <summary>
	/// Interface that defines generic record header functionality
	/// </summary>
	public interface IRecordHeader
	{
		/// <summary>
		/// Record header timestamp
		/// </summary>
		uint TimestampSeconds { get; set; }

		/// <summary>
		/// Record header timestamp microseconds
		/// </summary>
		uint TimestampMicroseconds { get; set; }

		/// <summary>
		/// Actual record length
		/// </summary>
		uint RecordLength { get; set; }

		/// <summary>
		/// Original record length
		/// </summary>
		uint OriginalLength { get; set; }
	}
}
