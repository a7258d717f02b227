using System.Windows;

namespace Replay
{
	/// <summary>
	/// Interaction logic for App.xaml: the start, which opens MainWindow.
	/// </summary>
	public partial class App : Application
	{
	}
}
