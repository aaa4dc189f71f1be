/*
 * Stores PNG thumbnails on disk under Cache\Thumbnails in the application base directory, one file
 * per version of a source image. Each entry's name is derived from the source path and its last
 * write time, so editing the source makes the old entry unreachable. Such entries age out when a
 * new instance deletes files not accessed for seven days. Reads and writes within one instance are
 * serialized by its lock, and every failure is swallowed, so callers only ever see null or a
 * missing entry.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media.Imaging;

namespace TaskReport
{
    public class DiskThumbnailCache
    {
        private readonly string cachePath;
        private readonly object lockObj = new object();

        public DiskThumbnailCache()
        {
            // 使用绝对路径
            cachePath = AppPathManager.GetPath("Cache", "Thumbnails");
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }

            // 启动时清理过期文件
            CleanupOldFiles(TimeSpan.FromDays(7));
        }

        /// <summary>
        /// Returns a 32-character lowercase hex MD5 digest of "path_ticks", so the same path and
        /// write time always give the same name. A missing source file still gets a name, built
        /// from the placeholder time FileInfo reports for absent files.
        /// </summary>
        private string GetCacheFileName(string filePath)
        {
            // 使用文件路径和修改时间生成缓存文件名
            using (var md5 = MD5.Create())
            {
                var fileInfo = new FileInfo(filePath);
                var input = $"{filePath}_{fileInfo.LastWriteTimeUtc.Ticks}";
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        public BitmapImage? GetFromDiskCache(string filePath)
        {
            try
            {
                var cacheFileName = GetCacheFileName(filePath);
                var cacheFilePath = Path.Combine(cachePath, cacheFileName + ".thumb");

                // Existence is checked outside the lock, so a file deleted in between surfaces as
                // an exception and ends in the null return below.
                if (!File.Exists(cacheFilePath))
                    return null;

                lock (lockObj)
                {
                    var bitmap = new BitmapImage();
                    using (var stream = new FileStream(cacheFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        bitmap.BeginInit();
                        // OnLoad decodes the whole stream during EndInit, so the bitmap stays
                        // valid after the using block closes the file; Freeze lets other threads
                        // use it.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = stream;
                        bitmap.EndInit();
                        bitmap.Freeze();
                    }
                    return bitmap;
                }
            }
            catch
            {
                return null;
            }
        }

        public void SaveToDiskCache(string filePath, BitmapImage? thumbnail)
        {
            if (thumbnail == null) return;

            try
            {
                var cacheFileName = GetCacheFileName(filePath);
                var cacheFilePath = Path.Combine(cachePath, cacheFileName + ".thumb");

                lock (lockObj)
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(thumbnail));

                    // FileMode.Create overwrites any existing entry for the same source version.
                    using (var fileStream = new FileStream(cacheFilePath, FileMode.Create))
                    {
                        encoder.Save(fileStream);
                    }
                }
            }
            catch
            {
                // 忽略保存失败
            }
        }

        public void RemoveFromDiskCache(string filePath)
        {
            try
            {
                // This only finds the entry while the source file's write time is unchanged, since
                // the name depends on it.
                var cacheFileName = GetCacheFileName(filePath);
                var cacheFilePath = Path.Combine(cachePath, cacheFileName + ".thumb");

                if (File.Exists(cacheFilePath))
                {
                    File.Delete(cacheFilePath);
                }
            }
            catch
            {
                // 忽略删除失败
            }
        }

        private void CleanupOldFiles(TimeSpan maxAge)
        {
            try
            {
                var cutoffDate = DateTime.Now - maxAge;
                var files = Directory.GetFiles(cachePath, "*.thumb");

                foreach (var file in files)
                {
                    var fileInfo = new FileInfo(file);
                    // Age is judged by last access rather than creation, compared in local time
                    // against the cutoff.
                    if (fileInfo.LastAccessTime < cutoffDate)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                            // 忽略单个文件删除失败
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // 记录错误但不影响程序运行
                System.Diagnostics.Debug.WriteLine($"清理过期缓存失败: {ex.Message}");
            }
        }

        public void ClearAll()
        {
            try
            {
                if (Directory.Exists(cachePath))
                {
                    // When the directory is already absent, nothing is recreated here.
                    Directory.Delete(cachePath, true);
                    Directory.CreateDirectory(cachePath);
                }
            }
            catch (Exception ex)
            {
                // 记录错误但不影响程序运行
                System.Diagnostics.Debug.WriteLine($"清除缓存失败: {ex.Message}");
            }
        }
    }
}
