/*
 * Holds process-wide mutable settings in two static classes: output and print flags that all start
 * false, and path strings that stay null until some other code assigns them.
 */
using System.Windows.Controls;

using Microsoft.Win32;
using System.Drawing.Imaging;
using Image = System.Windows.Controls.Image;
using System.Windows;

namespace TaskReport
{
    public static class AppOutputOptions
    {
        public static bool IsWord = false;
        public static bool IsExcel = false;
        public static bool IsDuplexPrintCheck = false;
        public static bool IsPDFConvertCheck = false;
        public static bool IsOnlyPDFMakeCheck = false;
    }
    public static class AppPaths
    {
        /// <summary>
        /// Each path is null until assigned, because nothing here initializes it.
        /// </summary>
        public static string CurrentDirectory;
        public static string ConfigPathAndName;
        public static string JobFolderPath;
        public static string OutputWordPath;
    }
}
