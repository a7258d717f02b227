namespace Replay
{
	using System;
	using System.Windows.Forms;
	
	/// <summary>
	/// Main Replay application class
	/// </summary>
	static class Program
	{
		/// <summary>
		/// Application main entry point
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Both calls must come before the first window is created, so keep them ahead of
			// Application.Run.
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Main());
		}
	}
}
