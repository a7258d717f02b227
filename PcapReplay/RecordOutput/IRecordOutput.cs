namespace Replay.RecordOutput
{
	/// <summary>
	/// Interface which defines a record output driver
	/// </summary>
	public interface IRecordOutput
	{
		/// <summary>
		/// Any parameters for the to be created record output
		/// </summary>
		/// <param name="param">The parameters required for the output driver</param>
		void SetParameter(object param);

		/// <summary>
		/// Primitive write method
		/// </summary>
		/// <param name="record">A byte array of arbitrary length</param>
		void Write(byte[] record);

		/// <summary>
		/// Method to be called prior to the first write call. Initializes the output adapter
		/// </summary>
		/// <returns>If init fails this method returns false</returns>
		bool Init();

		/// <summary>
		/// Method, that is invoked after the last write call. De-initializes the output adapter
		/// </summary>
		void Close();
	}
}
