/*
 * Code-behind for the one-axis status control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Gantry.View.UserControls
{
    /// <summary>
    /// 1軸の状態表示
    /// </summary>
    public partial class AxisStatusView : UserControl
    {
        public AxisStatusView()
        {
            InitializeComponent();
        }
    }
}
