using System.Windows;

namespace lorvaNia
{
    /// <summary>
    /// Asks the user for one line of text.
    /// </summary>
    public partial class PromptDialog : Window
    {
        public enum InputType
        {
            Text,
        }

        public PromptDialog(string question, string title, string defaultValue)
        {
            InitializeComponent();
            Title = title;
            lblQuestion.Text = question;
            txtResponse.Text = defaultValue;
        }

        /// <summary>
        /// Returns the text entered, or null when cancelled.
        /// </summary>
        public static string Prompt(string question, string title, string defaultValue, InputType inputType)
        {
            PromptDialog dialog = new PromptDialog(question, title, defaultValue);
            // Only OK (true) returns the text, which may be "". Cancel or closing the window gives
            // null.
            return dialog.ShowDialog() == true ? dialog.txtResponse.Text : null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtResponse.Focus();
            // Selecting all lets typing replace the default value.
            txtResponse.SelectAll();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also closes the dialog.
            DialogResult = true;
        }
    }
}
