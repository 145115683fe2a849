/*
 * Shows the torque waveform dialog, bound to a newly created TorqueDetailDialogVm.
 */
using Gantry.ViewModel.Dialogs;
using System.Windows;

namespace Gantry.View.Dialogs
{
    /// <summary>
    /// トルク波形ダイアログ
    /// </summary>
    public partial class TorqueDetailDialog : Window
    {
        public TorqueDetailDialog()
        {
            InitializeComponent();
            DataContext = new TorqueDetailDialogVm();
        }
    }
}
