/*
 * Derives the correction table's shape from the start and end positions plus either a row count or
 * a step, whichever InputType says is entered. Every setter stores its value and calls Calculate,
 * which writes the other value's backing field directly, announces that all properties changed and
 * re-queries OkCommand; OK is allowed only for at least two rows and a positive step.
 */
using ConetUI.ViewModel;
using Gantry.Common;
using System;

namespace Gantry.ViewModel.Dialogs
{
    /// <summary>
    /// 補正表作成ダイアログ : 開始位置と終了位置、行数か補正間隔の入力から、もう一方を求める
    /// </summary>
    public class GantryTableDialogVm : ViewModelBase
    {
        #region メンバ変数
        private int startPosition;
        private int endPosition;
        private int stepValue;
        private int countValue;
        private InputTypes inputType;
        #endregion

        #region イベント
        /// <summary>ダイアログを閉じるイベント</summary>
        public event EventHandler CloseEvent;
        #endregion

        #region コンストラクタ
        public GantryTableDialogVm()
        {
            // All values start at zero, which gives OK disabled; until OkCommand exists, Calculate
            // skips the re-query through the null-conditional operator.
            OkCommand = new DelegateCommand(OkCommandExec, CanOkCommandExec);
        }
        #endregion

        #region プロパティ
        /// <summary>OKで閉じたか</summary>
        public bool Ok { get; set; }

        /// <summary>開始位置 [指令単位]</summary>
        public int StartPosition
        {
            get { return startPosition; }
            set { startPosition = value; Calculate(); }
        }

        /// <summary>終了位置 [指令単位]</summary>
        public int EndPosition
        {
            get { return endPosition; }
            set { endPosition = value; Calculate(); }
        }

        /// <summary>補正間隔 [指令単位]</summary>
        public int StepValue
        {
            get { return stepValue; }
            set { stepValue = value; Calculate(); }
        }

        /// <summary>行数</summary>
        public int CountValue
        {
            get { return countValue; }
            set { countValue = value; Calculate(); }
        }

        /// <summary>入力方法</summary>
        public InputTypes InputType
        {
            get { return inputType; }
            // Changing the input type recalculates at once, so switching to Step replaces the row
            // count with one derived from the current step.
            set { inputType = value; Calculate(); }
        }

        /// <summary>行数を入力するか</summary>
        public bool IsCountInput
        {
            get { return InputType == InputTypes.Count; }
            set { if (value) InputType = InputTypes.Count; }
        }

        /// <summary>補正間隔を入力するか</summary>
        public bool IsStepInput
        {
            get { return InputType == InputTypes.Step; }
            set { if (value) InputType = InputTypes.Step; }
        }

        /// <summary>OKコマンド</summary>
        public DelegateCommand OkCommand { get; }
        #endregion

        #region メソッド
        /// <summary>
        /// 入力していない方を求め、表示を更新する。例: 0 から 10000 を 51 行なら補正間隔 200
        /// </summary>
        private void Calculate()
        {
            if (InputType == InputTypes.Count)
            {
                // Integer division truncates: 0 to 10000 with 51 rows gives 10000 / 50 = 200, but
                // with 4 rows gives 3333, so the last row ends at 9999; one row or fewer gives
                // step 0, and an end before the start gives a negative step, both of which disable
                // OK.
                stepValue = CountValue > 1 ? (EndPosition - StartPosition) / (CountValue - 1) : 0;
            }
            else
            {
                // Truncation applies here too: 0 to 10000 with step 300 gives 10000 / 300 + 1 = 34
                // rows, the last at 9900; a step of zero or less gives 0 rows.
                countValue = StepValue > 0 ? (EndPosition - StartPosition) / StepValue + 1 : 0;
            }
            // An empty property name signals that every property may have changed, which covers
            // the derived field written directly above, since its setter is bypassed, and both
            // input-type booleans.
            OnPropertyChanged(string.Empty);
            // Every input change can change both values OK depends on, so the command is
            // re-queried after each recalculation.
            OkCommand?.RaiseCanExecuteChanged();
        }

        private void OkCommandExec()
        {
            Ok = true;
            CloseEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 2行以上、補正間隔が正の表だけ作れる
        /// </summary>
        private bool CanOkCommandExec()
        {
            // e.g. 0 to 10000 with step 20000 gives 10000 / 20000 + 1 = 1 row, so OK stays
            // disabled.
            return CountValue > 1 && StepValue > 0;
        }
        #endregion

        /// <summary>入力方法</summary>
        public enum InputTypes
        {
            /// <summary>行数を入力する</summary>
            Count,
            /// <summary>補正間隔を入力する</summary>
            Step
        }
    }
}
