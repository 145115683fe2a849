/*
 * Holds which gantry function is chosen, starting at Torque, and exposes it both as the enum and
 * as one boolean per function. Setting either boolean to true changes SelectedFunction, whose
 * setter notifies all three properties so both booleans refresh together.
 */
using ConetUI.ViewModel;

namespace Gantry.ViewModel.Dialogs
{
    /// <summary>
    /// ガントリー機能の選択 (開始ダイアログの一部)
    /// </summary>
    public class GantryFunctionSelectDialogVm : ViewModelBase
    {
        #region メンバ変数
        private FunctionTypes selectedFunction = FunctionTypes.Torque;
        #endregion

        #region プロパティ
        /// <summary>選択した機能</summary>
        public FunctionTypes SelectedFunction
        {
            get { return selectedFunction; }
            set
            {
                selectedFunction = value;
                OnPropertyChanged(() => SelectedFunction);
                OnPropertyChanged(() => IsTorque);
                OnPropertyChanged(() => IsPosition);
            }
        }

        /// <summary>トルクによる自動調整を選択しているか</summary>
        public bool IsTorque
        {
            get { return SelectedFunction == FunctionTypes.Torque; }
            // Only a true write selects; a false write leaves the selection unchanged, so clearing
            // one option never overwrites the choice just made through the other.
            set { if (value) SelectedFunction = FunctionTypes.Torque; }
        }

        /// <summary>レーザ干渉計による位置補正を選択しているか</summary>
        public bool IsPosition
        {
            get { return SelectedFunction == FunctionTypes.Position; }
            set { if (value) SelectedFunction = FunctionTypes.Position; }
        }
        #endregion

        /// <summary>ガントリー機能</summary>
        public enum FunctionTypes
        {
            /// <summary>トルクによる自動調整</summary>
            Torque,
            /// <summary>レーザ干渉計による位置補正</summary>
            Position
        }
    }
}
