namespace Replay.InternalTunnel
{
	using Replay.RecordOutput;
	using Replay.TracefileDissectors;
	
	/// <summary>
	/// Interface to create tunnels on the Internal (tunnel) side
	/// </summary>
	public interface IRecordTunnel
	{
		/// <summary>
		/// Sets parameters for the record tunnel
		/// </summary>
		/// <param name="param"></param>
		void SetParameter(object param);
		
		/// <summary>
		/// Assigns a record output driver
		/// </summary>
		/// <param name="ro">Record Output driver</param>
		void SetOutput(IRecordOutput ro);

		/// <summary>
		/// Assigns a record input driver
		/// </summary>
		/// <param name="td">Record input driver</param>
		void SetInput(ITraceDissector td);

		/// <summary>
		/// Runs the tunnel asynchronously
		/// </summary>
		void Run();

		/// <summary>
		/// The textual representation of the tunnel
		/// </summary>
		/// <returns>A string that indicates the presence of the tunnel on the replay system</returns>
		string ToString();
	}
}
