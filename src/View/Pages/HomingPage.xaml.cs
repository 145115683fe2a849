/*
 * Code-behind for the homing page; it only loads the page's XAML markup.
 */
using System.Windows.Controls;

namespace Gantry.View.Pages
{
    /// <summary>
    /// 原点復帰ページ (軸制御)
    /// </summary>
    public partial class HomingPage : UserControl
    {
        public HomingPage()
        {
            InitializeComponent();
        }
    }
}
