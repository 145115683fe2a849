/*
 * Shows the correction-table dialog with a fresh view model and closes the window when that view
 * model raises CloseEvent.
 */
using Gantry.ViewModel.Dialogs;
using System.Windows;

namespace Gantry.View.Dialogs
{
    /// <summary>
    /// 補正表作成ダイアログ
    /// </summary>
    public partial class GantryTableDialog : Window
    {
        public GantryTableDialog()
        {
            InitializeComponent();
            var vm = new GantryTableDialogVm();
            vm.CloseEvent += (s, e) => Close();
            DataContext = vm;
        }
    }
}
