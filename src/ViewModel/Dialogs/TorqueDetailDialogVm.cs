/*
 * Holds the single adjustment row the torque dialog shows, and notifies bindings whenever that row
 * object is replaced.
 */
using ConetUI.ViewModel;

namespace Gantry.ViewModel.Dialogs
{
    /// <summary>
    /// トルク波形ダイアログ : 補正表の1行の探索の記録を表示する
    /// </summary>
    public class TorqueDetailDialogVm : ViewModelBase
    {
        private AdjustmentItem adjustmentItem;

        /// <summary>表示する行</summary>
        public AdjustmentItem AdjustmentItem
        {
            get { return adjustmentItem; }
            set
            {
                adjustmentItem = value;
                OnPropertyChanged(() => AdjustmentItem);
            }
        }
    }
}
