/*
 * Code-behind for the gantry homing page; it only loads the page's XAML markup.
 */
using System.Windows.Controls;

namespace Gantry.View.Pages
{
    /// <summary>
    /// ガントリー原点復帰ページ
    /// </summary>
    public partial class HomingOperationPage : UserControl
    {
        public HomingOperationPage()
        {
            InitializeComponent();
        }
    }
}
