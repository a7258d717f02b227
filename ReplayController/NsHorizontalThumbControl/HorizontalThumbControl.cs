using System.Windows.Controls;
using System.Windows.Input;

namespace NsHorizontalThumbControl
{
	/// <summary>
	/// A scrub slider that springs back to the centre when released. Distance runs from -7 (full
	/// left) to 7 (full right), 0 at rest.
	/// </summary>
	public partial class HorizontalThumbControl : UserControl
	{
		public HorizontalThumbControl()
		{
			this.InitializeComponent();
		}

		public double Distance
		{
			get { return slider.Value; }
		}

		/// <summary>
		/// Moves the thumb as an outside control (the shuttle ring) does; 0 puts it back at rest.
		/// </summary>
		public void SetDistance(int distance)
		{
			slider.Value = distance;
		}

		private void slider_PreviewMouseLeftButtonUp(object sender,MouseButtonEventArgs e)
		{
			slider.Value = 0;
		}

		private void slider_LostMouseCapture(object sender,MouseEventArgs e)
		{
			slider.Value = 0;
		}
	}
}
