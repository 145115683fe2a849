// Stand-in for the WPF UI library (not the real one): the message dialog.
using System.Windows;

namespace ConetUI
{
    /// <summary>
    /// Shows a message; a question is answered Yes or No, anything else with OK.
    /// </summary>
    public partial class MessageDialog : Window
    {
        /// <summary>Kind of message</summary>
        public enum MessageTypes
        {
            Error,
            Question,
            Information
        }

        /// <summary>The button that closed the dialog</summary>
        public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;

        public MessageDialog(string message, MessageTypes type)
        {
            InitializeComponent();
            Title = type.ToString();
            MessageText.Text = message;
            bool isQuestion = type == MessageTypes.Question;
            YesButton.Visibility = NoButton.Visibility = isQuestion ? Visibility.Visible : Visibility.Collapsed;
            OkButton.Visibility = isQuestion ? Visibility.Collapsed : Visibility.Visible;
            Result = isQuestion ? MessageBoxResult.No : MessageBoxResult.OK;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Yes;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }
    }
}
