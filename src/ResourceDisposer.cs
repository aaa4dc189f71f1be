using System;
using System.Collections.Generic;

namespace TaskReport
{
    /// <summary>
    /// TImage 及圖片資源釋放管理器 - 用作C# COM 使用 IDisposable 自動釋放 TImage 資源
    /// </summary>
    /// <remarks>
    /// 這是一個實作了 IDisposable 接口的資源管理類，用於追踪和釋放 TImage 物件。
    /// 使用 using 語句可確保在離開作用域時自動清理所有追踪的資源。
    /// 解決 COM 呼叫不允許加入 finalize 選項，這樣才能釋放參考到 COM 的
    /// TImage 資源，否則會造成記憶體洩漏。
    /// </remarks>
    /// <example>
    /// using (var disposer = new ResourceDisposer())
    /// {
    ///     // 使用 Track 方法追踪圖像
    ///     var image = new TImage();
    ///     disposer.Track(image);
    /// 
    ///     // 使用完畢後會自動釋放資源
    /// }
    /// </example>
    /// <seealso cref="IDisposable"/>
    /// <seealso cref="TImage"/>

    public class ResourceDisposer : IDisposable
    {
        private readonly List<TImage> _images = new List<TImage>();
        private bool _disposed;
        public void Track(TImage image)
        {
            if (image == null) return;
            lock (_images) // 確保執行緒安全
            {
                // Duplicates are skipped so each image is closed once, using TImage equality.
                if (!_images.Contains(image))
                {
                    _images.Add(image);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Explicit disposal makes the finalizer unnecessary.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    lock (_images)
                    {
                        foreach (var image in _images)
                        {
                            if (image != null)
                            {
                                // A failing Close is swallowed so the remaining images still get
                                // closed.
                                try
                                {
                                    image.Close();
                                }
                                catch { } // 避免釋放過程中的例外
                            }
                        }
                        _images.Clear();
                    }
                }
                _disposed = true;
            }
        }

        ~ResourceDisposer()
        {
            // Passing false leaves the tracked images untouched, since they may already be
            // finalized; only the disposed flag is set.
            Dispose(false);
        }
    }
}
