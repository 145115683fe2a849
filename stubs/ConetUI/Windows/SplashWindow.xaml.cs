// Stand-in for the WPF UI library (not the real one): the window shown while work runs.
using System.Windows;

namespace ConetUI.Windows
{
    /// <summary>
    /// Shows a message and a running progress bar until it is closed.
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow(string message)
        {
            InitializeComponent();
            MessageText.Text = message;
        }
    }
}
