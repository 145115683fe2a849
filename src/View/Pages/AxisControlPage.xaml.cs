/*
 * Code-behind for the axis control page; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Gantry.View.Pages
{
    /// <summary>
    /// 軸制御ページ
    /// </summary>
    public partial class AxisControlPage : UserControl
    {
        public AxisControlPage()
        {
            InitializeComponent();
        }
    }
}
