/*
 * Code-behind for the laser-interferometer correction page; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Gantry.View.Pages
{
    /// <summary>
    /// レーザ干渉計ガントリ補正ページ
    /// </summary>
    public partial class LaserInterferometerPage : UserControl
    {
        public LaserInterferometerPage()
        {
            InitializeComponent();
        }
    }
}
