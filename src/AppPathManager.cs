/*
 * Resolves paths against the application's base directory, which the static constructor reads once
 * and stores with trailing separators removed. Both GetPath overloads combine that base with
 * caller segments; a call with a single string argument binds to the string overload, not the
 * params one.
 */
using System;
using System.IO;

namespace TaskReport
{
    /// <summary>
    /// 路径管理工具
    /// </summary>
    public static class AppPathManager
    {
        // 基础可执行文件所在目录（带缓存以优化性能）
        private static readonly string _baseDirectory;
        
        // 静态构造函数：程序启动时初始化基础路径
        static AppPathManager()
        {
            string binPath = AppDomain.CurrentDomain.BaseDirectory;
            // 移除路径末尾多余的分隔符（避免Path.Combine出现双重分隔符问题）
            _baseDirectory = binPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
        
        /// <summary>
        /// 获取标准化的可执行文件目录路径
        /// </summary>
        public static string BaseDirectory => _baseDirectory;
        
        /// <summary>
        /// 获取绝对路径（核心方法）
        /// </summary>
        /// <param name="paths">路径片段（如"Config", "Files", "data.json"）</param>
        /// <returns>拼接后的绝对路径</returns>
        public static string GetPath(params string[] paths)
        {
            if (paths == null || paths.Length == 0)
                return BaseDirectory;
                
            // 拼接基础路径与传入的路径片段
            string[] allPaths = new string[paths.Length + 1];
            allPaths[0] = BaseDirectory;
            Array.Copy(paths, 0, allPaths, 1, paths.Length);
            
            // Path.Combine throws if any segment is null, and a rooted segment discards everything
            // before it. So GetPath("Cache", "Thumbnails") yields base\Cache\Thumbnails, while a
            // rooted second argument replaces the base.
            return Path.Combine(allPaths);
        }
        
        /// <summary>
        /// 获取绝对路径（单路径字符串重载，支持相对路径或绝对路径）
        /// </summary>
        /// <param name="relativePath">相对路径或绝对路径字符串</param>
        /// <returns>绝对路径</returns>
        public static string GetPath(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
                return BaseDirectory;
                
            // 如果已经是绝对路径，直接返回
            if (Path.IsPathRooted(relativePath))
                return relativePath;
                
            // 相对路径则拼接基础路径
            return Path.Combine(BaseDirectory, relativePath);
        }
    }
}
