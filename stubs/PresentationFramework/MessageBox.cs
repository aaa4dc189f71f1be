// Stand-in for System.Windows.MessageBox of WPF's PresentationFramework, for the tests under Mono only:
// it shows nothing and keeps each caption and text for a test to read.
using System.Collections.Generic;

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0 }

    public enum MessageBoxImage { None = 0, Warning = 48 }

    public enum MessageBoxResult { None = 0, OK = 1 }

    public static class MessageBox
    {
        public static readonly List<(string Caption, string Text)> Shown = new List<(string, string)>();

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            lock (Shown) { Shown.Add((caption, messageBoxText)); }
            return MessageBoxResult.OK;
        }
    }
}
