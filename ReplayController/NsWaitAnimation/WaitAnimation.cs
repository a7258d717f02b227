using System.Windows.Controls;

namespace NsWaitAnimation
{
    /// <summary>
    /// Interaction logic for WaitAnimation.xaml
    /// </summary>
    public partial class WaitAnimation : UserControl
    {
        /// <summary>
        /// The visual content comes from the XAML part of this partial class.
        /// </summary>
        public WaitAnimation()
        {
            this.InitializeComponent();
        }
    }
}
