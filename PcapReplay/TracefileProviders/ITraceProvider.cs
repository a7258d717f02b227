namespace Replay.TracefileProviders
{
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// A stream provider for trace files of any sort.
	/// </summary>
	public interface ITraceProvider
	{
		/// <summary>
		/// Gets the open Stream associated with the instance
		/// </summary>
		/// <returns>An open stream (Read Only)</returns>
		Stream GetStream();

		/// <summary>
		/// Opens the stream
		/// </summary>
		/// <returns>Whether the open call succeeded</returns>
		bool Open();
		
		/// <summary>
		/// Returns true if the stream is open at the time of the function call false otherwise
		/// </summary>
		/// <returns>Open state of the stream</returns>
		bool IsOpened();
		
		/// <summary>
		/// Allows to set parameters via key-value pairs
		/// </summary>
		/// <param name="param">Names and values of the passed parameter</param>
		void SetParameter(Dictionary<string, string> param);

		/// <summary>
		/// Determines whether the stream is seekable
		/// </summary>
		bool CanSeek
		{ 
			// Dissectors may rely on this to decide whether they can rewind the stream.
			get; 
		}
		
		/// <summary>
		/// Closes the stream
		/// </summary>
		void Close();

		/// <summary>
		/// Allows for querying the capabilities of an ITraceProvider object, 
		/// e.g. by invoking the 'parameterMap' function.
		/// </summary>
		/// <returns>The command map to be used for SetParameter, e.g. the key-value pairs</returns>
		Dictionary<string, string> ParameterMap();
	}
}
