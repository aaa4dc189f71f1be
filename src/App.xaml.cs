/*
 * Runs a single instance of the WPF application by holding a named mutex, sets the startup window
 * from the string table, and installs crash handlers for the UI dispatcher and the app domain.
 * Each handler logs the exception to a file in the base directory and ends the process with exit
 * code 1. The mutex is taken in OnStartup and released in OnExit.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using App.Resources;

namespace TaskReport
{
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the mutex stays referenced for the whole process lifetime.
        /// </summary>
        private static Mutex _mutex;

        public App()
        {
            StartupUri = new Uri(StringTable.GetString287(), UriKind.Relative);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // 名称是唯一标识，注意保证在操作系统中是唯一的
            _mutex = new Mutex(true, StringTable.GetString277(), out bool createdNew);

            // False means another process already owns this name, so this one never owns the mutex
            // and exits before any handlers are registered.
            if (!createdNew)
            {
                // 已存在实例
                MessageBox.Show(
                    StringTable.GetString278(),
                    StringTable.GetString270(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                Environment.Exit(0);
            }

            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            base.OnStartup(e);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogException(StringTable.GetString279(), e.Exception);

            MessageBox.Show(
                $"{StringTable.GetString280()}{e.Exception.Message}{StringTable.GetString281()}",
                StringTable.GetString282(),
                MessageBoxButton.OK,
                MessageBoxImage.Error);

            e.Handled = true; // 为 true 时不再弹出默认的崩溃对话框；随后程序退出
            Environment.Exit(1);
        }

        private static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so a non-Exception payload is not logged but
            // still exits.
            if (e.ExceptionObject is Exception ex)
            {
                LogException(StringTable.GetString283(), ex);
            }

            Environment.Exit(1);
        }

        private static void LogException(string source, Exception ex)
        {
            // Failures while logging are swallowed so the crash handlers always reach their exit
            // call.
            try
            {
                string logFile = Path.Combine(AppPathManager.BaseDirectory, StringTable.GetString284());
                string content = string.Format(StringTable.GetString285(), DateTime.Now, source) + string.Format(StringTable.GetString286(), ex);

                File.AppendAllText(logFile, content, Encoding.UTF8);
            }
            catch
            {
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_mutex != null)
            { 
                // ReleaseMutex needs the owning thread, which is the thread that created the mutex
                // in OnStartup.
                _mutex.ReleaseMutex();
                _mutex = null;
            }

            base.OnExit(e);
        }
    }
}
