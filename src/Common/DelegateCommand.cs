/*
 * An ICommand that runs a supplied action and asks a supplied predicate whether it may run; the
 * command parameter is ignored in both. Bound controls re-query CanExecute only when
 * RaiseCanExecuteChanged is called, so an owner must call it whenever state the predicate reads
 * changes.
 */
using System;
using System.Windows.Input;

namespace Gantry.Common
{
    /// <summary>
    /// 処理と実行可否判定をデリゲートで受け取るコマンド
    /// </summary>
    public class DelegateCommand : ICommand
    {
        #region メンバ変数
        /// <summary>実行する処理</summary>
        private readonly Action execute;
        /// <summary>実行可否判定、null なら常に実行可能</summary>
        private readonly Func<bool> canExecute;
        #endregion

        #region イベント
        /// <summary>実行可否の変更イベント</summary>
        public event EventHandler CanExecuteChanged;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 常に実行可能なコマンド
        /// </summary>
        public DelegateCommand(Action execute) : this(execute, null)
        {
        }

        /// <summary>
        /// 実行可否判定つきのコマンド
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }
        #endregion

        #region メソッド
        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            // Execute does not check CanExecute first, so a direct call runs the action even when
            // the predicate is false.
            execute();
        }

        /// <summary>
        /// 実行可否の再判定を要求する
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // Subscribers run synchronously on the calling thread; with no subscribers nothing
            // happens.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
