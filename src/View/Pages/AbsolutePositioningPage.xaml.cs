/*
 * Code-behind for the absolute positioning page; it only loads the page's XAML markup.
 */
using System.Windows.Controls;

namespace Gantry.View.Pages
{
    /// <summary>
    /// 絶対位置決めページ (軸制御)
    /// </summary>
    public partial class AbsolutePositioningPage : UserControl
    {
        public AbsolutePositioningPage()
        {
            InitializeComponent();
        }
    }
}
