namespace Replay.TracefileDissectors
{
	using System;
	using Replay.TracefileProviders;
	using Replay.TracefileDissectors.Headers;
	
	/// <summary>
	/// Common member functions that tracefile dissectors need to implement
	/// But let's keep on the KISS principle.
	/// </summary>
	public interface ITraceDissector
	{
		/// <summary>
		/// Is the stream seekable or not?
		/// </summary>
		bool CanSeek
		{
			// Mirrors ITraceProvider.CanSeek for the stream this dissector reads.
			get;
		}

		/// <summary>
		/// Returns the creation time of the file
		/// </summary>
		DateTime CapturedOn
		{
			get;
		}

		/// <summary>
		/// Returns the used global header object
		/// </summary>
		IGlobalHeader GlobalHeader
		{
			get;
		}

		/// <summary>
		/// Returns true if the data-stream has ended, otherwise false
		/// </summary>
		bool HasEnded
		{
			// Check before NextPacket; the interface does not say what NextPacket does once the
			// stream has ended.
			get;
		}

		/// <summary>
		/// Initializes the Dissector with a tracefile provider
		/// </summary>
		/// <param name="provider">An object that implements ITraceProvider</param>
		void Initialize(ITraceProvider provider);
		
		/// <summary>
		/// Sets the current record to the next packet in the data stream
		/// </summary>
		void NextPacket();
		
		/// <summary>
		/// Fetches the binary record, but does not change the stream offset
		/// </summary>
		byte[] Record
		{
			// Reading it repeatedly returns the same record until NextPacket is called.
			get;
		}

		/// <summary>
		/// The record header used in this tracefile dissector
		/// </summary>
		IRecordHeader RecordHeader
		{
			// Concrete type depends on the file format, e.g. PCapModifiedRecordHeader for the
			// modified pcap magic.
			get;
		}

		/// <summary>
		/// Closes the record, indicating that no more reads are performed in this trace dissector instance
		/// </summary>
		void Close();
	}
}
