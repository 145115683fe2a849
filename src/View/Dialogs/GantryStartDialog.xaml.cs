/*
 * Shows the start dialog: builds its view model for the given host device and closes the window
 * when the view model raises CloseEvent.
 */
using Gantry.ViewModel.Dialogs;
using Minas6Tools.Common;
using System.Windows;

namespace Gantry.View.Dialogs
{
    /// <summary>
    /// 開始ダイアログ
    /// </summary>
    public partial class GantryStartDialog : Window
    {
        /// <param name="device">上位アプリケーションが接続していたアンプ、なければ null</param>
        public GantryStartDialog(Device device)
        {
            InitializeComponent();
            var vm = new GantryStartDialogVm(device);
            vm.CloseEvent += (s, e) => Close();
            DataContext = vm;
        }
    }
}
