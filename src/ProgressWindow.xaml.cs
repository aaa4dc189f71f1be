using App.Resources;
using System;
using System.Diagnostics;
using System.Windows;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Markup;

namespace TaskReport
{
    public class ProgressWindow : Window, IComponentConnector
    {
        internal TextBlock StatusText;
        internal ProgressBar ProgressIndicator;
        internal TextBlock MessageText;
        internal TextBlock PercentText;
        private bool contentLoaded;

        public ProgressWindow()
        {
            this.InitializeComponent();
        }

        public void UpdateProgress(double percentage, string message)
        {
            if (!base.Dispatcher.CheckAccess())
            {
                base.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.UpdateProgress(percentage, message);
                }), new object[0]);
                return;
            }
            this.ProgressIndicator.Value = percentage;
            this.PercentText.Text = string.Format(StringTable.GetString165(), (int)Math.Min(100.0, Math.Max(0.0, percentage)));
            this.MessageText.Text = message;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.GetString166(), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.StatusText = (TextBlock)target;
                    return;
                case 2:
                    this.ProgressIndicator = (ProgressBar)target;
                    return;
                case 3:
                    this.MessageText = (TextBlock)target;
                    return;
                case 4:
                    this.PercentText = (TextBlock)target;
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
