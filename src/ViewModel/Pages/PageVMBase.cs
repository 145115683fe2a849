/*
 * Base for gantry pages: the window calls ParameterChanged after parameters are read or loaded.
 */
using ConetUI.ViewModel;

namespace Gantry.ViewModel.Pages
{
    /// <summary>
    /// ガントリー画面に表示するページのViewModelの基底
    /// </summary>
    public abstract class PageVMBase : ViewModelBase
    {
        /// <summary>
        /// 設定値が外から変わった時に表示を更新する
        /// </summary>
        public abstract void ParameterChanged();

        /// <summary>
        /// すべてのプロパティの変更を通知する
        /// </summary>
        protected void RaiseAllPropertyChanged()
        {
            // An empty property name makes WPF re-read every bound property.
            OnPropertyChanged(string.Empty);
        }
    }
}
