/*
 * Event arguments carrying a dialog's message text, its type and a MessageBoxResult.
 */
using System;
using System.Windows;

namespace Gantry.ViewModel
{
    public class ShowMessageArgs : EventArgs
    {
        public string Message { get; set; }

        public ConetUI.MessageDialog.MessageTypes Type { get; set; }

        public MessageBoxResult Result { get; set; }
    }
}
