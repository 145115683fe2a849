/*
 * While loaded, subscribes to its AdjustmentPageVm's scroll event and brings the reported row into
 * view in the data grid; it unsubscribes on unload.
 */
using Gantry.ViewModel;
using Gantry.ViewModel.Pages;
using System.Windows.Controls;

namespace Gantry.View.Pages
{
    /// <summary>
    /// 自動調整ページ
    /// </summary>
    public partial class AdjustmentPage : UserControl
    {
        public AdjustmentPage()
        {
            InitializeComponent();
            // 表示している間、調整中の行まで表をスクロールする
            Loaded += (s, e) => { if (DataContext is AdjustmentPageVm vm) vm.SetAdjustmentDataGridScrollPositionEvent += ScrollIntoView; };
            // Unloaded removes the same handler method that Loaded added, so repeated load and
            // unload cycles do not stack subscriptions.
            Unloaded += (s, e) => { if (DataContext is AdjustmentPageVm vm) vm.SetAdjustmentDataGridScrollPositionEvent -= ScrollIntoView; };
        }

        private void ScrollIntoView(object sender, AdjustmentItem item)
        {
            AdjustmentDataGrid.ScrollIntoView(item);
        }
    }
}
