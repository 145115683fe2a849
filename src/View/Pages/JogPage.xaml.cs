/*
 * Forwards mouse input on the jog buttons to JogPageVm: the positive button starts direction 0 and
 * the negative direction 1, using Preview events so the call comes before the button handles the
 * press. Stopping on LostMouseCapture rather than on button-up also stops motion when capture is
 * lost for any other reason. Without a JogPageVm as DataContext every call does nothing.
 */
using Gantry.ViewModel.Pages;
using System.Windows.Controls;
using System.Windows.Input;

namespace Gantry.View.Pages
{
    /// <summary>
    /// JOG運転ページ : 方向ボタンを押している間だけ動かす
    /// </summary>
    public partial class JogPage : UserControl
    {
        public JogPage()
        {
            InitializeComponent();
        }

        private void PositiveButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as JogPageVm)?.StartExec(0);
        }

        private void NegativeButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as JogPageVm)?.StartExec(1);
        }

        /// <summary>
        /// ボタンを離した時 (マウスキャプチャの解放)
        /// </summary>
        private void JogButton_LostMouseCapture(object sender, MouseEventArgs e)
        {
            (DataContext as JogPageVm)?.StopExec();
        }
    }
}
