/*
 * Persists each registered window's size, position and state in the current user's registry, under
 * one subkey whose values are named from the window key plus _W, _H, _L, _T and _S. They are
 * restored when the window's handle is created and saved when it starts closing. Any registry or
 * conversion error is ignored, so the window keeps its own values.
 */
using Microsoft.Win32;
using System;
using System.Windows;

namespace TaskReport
{
    /// <summary>
    /// 视图大小保存帮助类
    /// </summary>
    public static class WindowSizeHelper
    {
        private const string RegistryBaseKey = "Software\\TReport\\WindowSizes";

        public static void RegisterWindow(Window window, string keyName)
        {
            if (window == null || string.IsNullOrEmpty(keyName)) return;

            // The handlers stay attached for the window's lifetime and are never removed.
            window.SourceInitialized += (s, e) => LoadSize(window, keyName);
            window.Closing += (s, e) => SaveSize(window, keyName);
        }

        private static void LoadSize(Window window, string keyName)
        {
            try
            {
                // A missing subkey leaves the window unchanged; a missing value falls back to the
                // window's current property.
                using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(RegistryBaseKey))
                {
                    if (key != null)
                    {
                        double width = Convert.ToDouble(key.GetValue(keyName + "_W", window.Width));
                        double height = Convert.ToDouble(key.GetValue(keyName + "_H", window.Height));
                        double left = Convert.ToDouble(key.GetValue(keyName + "_L", window.Left));
                        double top = Convert.ToDouble(key.GetValue(keyName + "_T", window.Top));
                        int state = Convert.ToInt32(key.GetValue(keyName + "_S", (int)window.WindowState));

                        // 合理性检查
                        if (width > 50 && height > 50)
                        {
                            // For example, a stored 40 by 300 is rejected whole, keeping the
                            // window's own size.
                            window.Width = width;
                            window.Height = height;
                        }

                        // 确保窗口在屏幕内
                        if (left > -2000 && left < SystemParameters.VirtualScreenWidth &&
                            top > -2000 && top < SystemParameters.VirtualScreenHeight)
                        {
                            // Left and top must each exceed -2000 and stay below the virtual
                            // screen extent; a left of -2500, for example, keeps the current
                            // position.
                            window.Left = left;
                            window.Top = top;
                        }

                        // The state is restored even when size or position were rejected; a stored
                        // Maximized still maximizes, while a stored Minimized opens normally.
                        if ((WindowState)state != WindowState.Minimized) window.WindowState = (WindowState)state;
                    }
                }
            }
            catch (Exception) { }
        }

        private static void SaveSize(Window window, string keyName)
        {
            try
            {
                using (RegistryKey? key = Registry.CurrentUser.CreateSubKey(RegistryBaseKey))
                {
                    if (key != null)
                    {
                        // 只有在非最大化/非最小化状态下才保存宽高和位置
                        if (window.WindowState == WindowState.Normal)
                        {
                            key.SetValue(keyName + "_W", window.Width);
                            key.SetValue(keyName + "_H", window.Height);
                            key.SetValue(keyName + "_L", window.Left);
                            key.SetValue(keyName + "_T", window.Top);
                        }
                        // The state is written in every case, so a window closed maximized reopens
                        // maximized over its last normal bounds.
                        key.SetValue(keyName + "_S", (int)window.WindowState);
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
