/*
 * Helpers for releasing COM wrappers and then forcing a full collection.
 */
using System;
using System.Runtime.InteropServices;

namespace TaskReport
{
    public static class ComObjectCleaner
    {
        public static void Release(params object[] comObjects)
        {
            if (comObjects == null) return;

            foreach (var com in comObjects)
            {
                if (com != null && Marshal.IsComObject(com))
                {
                    try
                    {
                        // FinalReleaseComObject drops the wrapper's reference count to zero at
                        // once; null and non-COM items are skipped, and failures are ignored.
                        Marshal.FinalReleaseComObject(com);
                    }
                    catch
                    {
                        // 忽略释放错误
                    }
                }
            }
        }
        
        public static void ForceGarbageCollection()
        {
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // The second collection picks up objects whose finalizers ran during the first
                // wait.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch
            {
                // 忽略GC错误
            }
        }
    }
}
