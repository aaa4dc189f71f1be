/*
 * Modal WPF dialog that asks for a folder name. It rejects empty names and names with characters
 * that are invalid in file names. It exposes the accepted name through ResultText and reports the
 * outcome through DialogResult.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TaskReport
{
    public partial class FolderInputDialog : Window
    {
        /// <summary>
        /// Set only on successful confirmation, so it stays null after Cancel or Escape.
        /// </summary>
        public string ResultText { get; private set; }

        public FolderInputDialog(string title, string description, string defaultText = "")
        {
            InitializeComponent();
            Title = title;
            descriptionBlock.Text = description;
            inputBox.Text = defaultText;
        }

        /// <summary>
        /// Selecting a non-empty default means typing replaces it rather than appending to it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            inputBox.Focus();
            if (!string.IsNullOrEmpty(inputBox.Text))
            {
                inputBox.SelectAll();
            }
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            ConfirmAndClose();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void InputBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return confirms just like the OK button, and Escape cancels like Cancel. Marking the
            // key handled stops it from reaching other handlers.
            if (e.Key == Key.Return)
            {
                ConfirmAndClose();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
                this.Close();
                e.Handled = true;
            }
        }

        private void ConfirmAndClose()
        {
            // Trimming means "  docs " is saved as "docs", and input made only of whitespace
            // counts as empty.
            string input = inputBox.Text.Trim();

            if (string.IsNullOrEmpty(input))
            {
                MessageBox.Show(this, "폴더 이름을 입력해 주세요.", "입력 확인", MessageBoxButton.OK, MessageBoxImage.Warning);
                inputBox.Focus();
                return;
            }

            char[] invalidChars = Path.GetInvalidFileNameChars();

            // On a failed check the dialog stays open and focus returns to the box so the user can
            // edit.
            if (input.Any(c => invalidChars.Contains(c)))
            {
                // Control characters are left out of the listed characters because they cannot be
                // shown in the message.
                string badChars = string.Join(" ", invalidChars.Where(c => !char.IsControl(c)));

                MessageBox.Show(this,
                    "폴더 이름에 쓸 수 없는 문자가 있습니다: " + badChars,
                    "이름 오류", MessageBoxButton.OK, MessageBoxImage.Error);

                inputBox.Focus();
                return;
            }

            ResultText = input;
            this.DialogResult = true;
            this.Close();
        }
    }
}
