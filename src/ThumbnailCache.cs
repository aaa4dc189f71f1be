/*
 * Keeps decoded thumbnails in memory as a least-recently-used cache backed by a disk cache. A
 * dictionary maps each key to its node in a linked list ordered from most to least recently used.
 * Both structures change only under one lock: a hit moves the node to the head, and adding past
 * capacity evicts the tail.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace TaskReport.Services
{
    public class ThumbnailCache
    {
        private readonly int capacity;
        private readonly Dictionary<string, LinkedListNode<CacheEntry>> cache;
        private readonly LinkedList<CacheEntry> lruList;
        private readonly object lockObj = new object();
        /// <summary>
        /// Each ThumbnailCache builds its own disk cache, which creates the directory and prunes
        /// old files during construction.
        /// </summary>
        private readonly DiskThumbnailCache diskCache = new DiskThumbnailCache();

        public ThumbnailCache(int capacity)
        {
            this.capacity = capacity;
            // The capacity is also the dictionary's initial size, so a negative one throws here; a
            // capacity of 0 evicts on every add, keeping one entry at most.
            this.cache = new Dictionary<string, LinkedListNode<CacheEntry>>(capacity);
            this.lruList = new LinkedList<CacheEntry>();
        }

        public bool TryGet(string key, out BitmapImage? value)
        {
            lock (lockObj)
            {
                if (cache.TryGetValue(key, out var node))
                {
                    // 移动到链表头部
                    lruList.Remove(node);
                    // For example, with capacity 2 holding A and B, TryGet(A) moves A to the head,
                    // so adding C then evicts B.
                    lruList.AddFirst(node);
                    value = node.Value.Image;
                    return true;
                }
                value = null;
                return false;
            }
        }

        public void Add(string key, BitmapImage? value)
        {
            if (value == null) return;

            lock (lockObj)
            {
                if (cache.ContainsKey(key))
                {
                    // 更新已存在的项
                    var node = cache[key];
                    lruList.Remove(node);
                    // Updating reuses the node, so the dictionary entry stays valid and no
                    // eviction happens.
                    node.Value.Image = value;
                    lruList.AddFirst(node);
                }
                else
                {
                    // 添加新项
                    if (cache.Count >= capacity)
                    {
                        // 移除最久未使用的项
                        var last = lruList.Last;
                        if (last != null)
                        {
                            // CacheEntry keeps its key so that the evicted tail can be removed
                            // from the dictionary.
                            cache.Remove(last.Value.Key);
                            lruList.RemoveLast();
                        }
                    }

                    // 添加新项到链表头部
                    var newNode = new LinkedListNode<CacheEntry>(new CacheEntry { Key = key, Image = value });
                    lruList.AddFirst(newNode);
                    cache[key] = newNode;
                }
            }
        }

        /// <summary>
        /// Memory first, then the disk cache, then the file decoded by DecodeThumbnail; a decoded
        /// thumbnail is stored in both caches.
        /// </summary>
        public BitmapImage? GetOrAdd(string path)
        {
            // TryGet and Add take the lock separately, so two threads missing on the same path may
            // both decode it; Add's update branch still leaves only one entry.
            if (TryGet(path, out var image)) return image;

            image = diskCache.GetFromDiskCache(path);
            if (image == null)
            {
                // Decoding errors, such as a missing file or a relative path the Uri constructor
                // rejects, are not caught here and reach the caller of GetOrAdd.
                image = DecodeThumbnail(path);
                diskCache.SaveToDiskCache(path, image);
            }
            Add(path, image);
            return image;
        }

        /// <summary>
        /// The file decoded 150 px wide and frozen, so any thread can use it.
        /// </summary>
        public static BitmapImage DecodeThumbnail(string path)
        {
            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri(path);
            // Only the width is set, so WPF scales the height to keep the aspect ratio.
            bmp.DecodePixelWidth = 150;
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            // IgnoreImageCache bypasses WPF's image cache for this Uri, so a changed file is read
            // again; OnLoad reads it fully, so the file is not held open.
            bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bmp.EndInit();
            bmp.Freeze();
            return bmp;
        }

        public void Clear()
        {
            lock (lockObj)
            {
                // Clear and Remove affect the memory cache only; disk entries remain.
                cache.Clear();
                lruList.Clear();
            }
        }

        public void Remove(string key)
        {
            lock (lockObj)
            {
                if (cache.TryGetValue(key, out var node))
                {
                    lruList.Remove(node);
                    cache.Remove(key);
                }
            }
        }

        private class CacheEntry
        {
            public string? Key { get; set; }
            public BitmapImage? Image { get; set; }
        }
    }
}
