/*
 * Help window that registers itself with WindowSizeHelper under the key "HelpWindow" and closes
 * from its button.
 */
using System.Windows;
using System.Windows.Controls;

namespace TaskReport
{
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();

            WindowSizeHelper.RegisterWindow(this, "HelpWindow");
        }
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
