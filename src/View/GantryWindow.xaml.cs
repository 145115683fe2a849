/*
 * Builds the gantry window's view model from the start dialog's choices and ties its lifetime to
 * the window: Open runs once the window has loaded, a close request is cancelled while IsBusy is
 * true, and Close runs after the window has closed.
 */
using Gantry.ViewModel;
using Gantry.ViewModel.Dialogs;
using Minas6Tools.Common;
using System.Windows;

namespace Gantry.View
{
    /// <summary>
    /// ガントリー画面
    /// </summary>
    public partial class GantryWindow : Window
    {
        /// <param name="connectType">開始ダイアログで選んだ接続方法</param>
        /// <param name="function">ガントリー機能</param>
        /// <param name="axis1">軸1のアンプ、なければ null</param>
        /// <param name="axis2">軸2のアンプ、なければ null</param>
        public GantryWindow(GantryStartDialogVm.ConnectTypes connectType, GantryFunctionSelectDialogVm.FunctionTypes function, Device axis1, Device axis2)
        {
            InitializeComponent();
            var vm = new GantryWindowVm(connectType, function, axis1, axis2);
            vm.Attach(this);
            DataContext = vm;
            Loaded += (s, e) => vm.Open();
            // 処理中は閉じない
            Closing += (s, e) => e.Cancel = vm.IsBusy;
            Closed += (s, e) => vm.Close();
        }
    }
}
