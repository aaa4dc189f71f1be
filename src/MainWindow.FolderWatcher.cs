/*
 * Keeps a folder tree and a thumbnail list in step with the disk and with the user's folder
 * choice. Choosing a folder in the tree records it as the job folder, calls WatchJobFolder on it
 * and scans it. File system create, delete and rename events are moved onto the UI dispatcher and
 * turned into tree node or thumbnail updates. A separate routine expands the tree down to a given
 * path, starting from the desktop node when the path lies under the desktop, and another marks
 * which thumbnails already have a report.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Documents;
using Flir.Atlas.Image;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Threading;
using App.Resources;
using Application = System.Windows.Application;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using Keyboard = System.Windows.Input.Keyboard;
using ListBox = System.Windows.Controls.ListBox;
using Orientation = System.Windows.Controls.Orientation;
using Panel = System.Windows.Controls.Panel;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
using UserControl = System.Windows.Controls.UserControl;

using System.Text.Json;
using Microsoft.Win32;

namespace TaskReport
{
    public partial class MainWindow : System.Windows.Window
    {
        #region form load 

        /// <summary>
        /// Walks the tree one path segment at a time, expanding and populating each matching node
        /// before searching its children; it stops at the first segment with no matching node,
        /// leaving the tree expanded only that far.
        /// </summary>
        private async void UpdateDirectoryTreeAsync(string selectedPath, TreeView treeView)
        {
            if (string.IsNullOrEmpty(selectedPath) || !Directory.Exists(selectedPath))
                return;



            // Split the selected path into parts
            var pathParts = selectedPath.Split(Path.DirectorySeparatorChar);
            // Starting at the TreeView itself means the first segment is matched against the root
            // items.
            ItemsControl currentItem = treeView;
            var firstPartIndex = 0;
            // Appending the separator to both sides makes the prefix test match whole folder
            // names: with a desktop at C:\Users\x\Desktop, C:\Users\x\DesktopOld does not match,
            // while the desktop folder itself does.
            if ((selectedPath + Path.DirectorySeparatorChar).StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                TreeViewItem? desktopTreeviewItem = null;
                foreach (TreeViewItem item in treeView.Items)
                {
                    // The desktop node is recognized either by its header text or by a
                    // DirectoryInfo tag that points at the desktop folder.
                    if (item.Header.ToString() == StringTable.GetString410() ||
                        (item.Tag is DirectoryInfo dir && dir.FullName.Equals(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), StringComparison.OrdinalIgnoreCase)))
                    {
                        desktopTreeviewItem = item;
                        break;
                    }
                }

                if (desktopTreeviewItem != null)
                {
                    desktopTreeviewItem.IsExpanded = true;
                    currentItem = desktopTreeviewItem;
                    // Skips the segments the desktop node already stands for: the desktop
                    // C:\Users\x\Desktop splits into 4 parts, so for C:\Users\x\Desktop\Job\A the
                    // loop starts at index 4, "Job". Without a desktop node the walk starts at the
                    // root with index 0.
                    firstPartIndex = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory).Split(Path.DirectorySeparatorChar).Length;
                }
            }

            // Expand up to the selected path            
            for (int i = firstPartIndex; i < pathParts.Length; i++)
            {
                var part = pathParts[i];
                // Empty segments come from a trailing, doubled or leading separator and match no
                // node, so they are skipped.
                if (string.IsNullOrEmpty(part)) continue;
                TreeViewItem? foundItem = null;
                foreach (TreeViewItem item in currentItem.Items)
                {
                    var dirInfo = item.Tag as DirectoryInfo;
                    // The node's folder name goes through a string replacement before the
                    // case-insensitive comparison with the segment.
                    if (dirInfo != null && dirInfo.Name.Replace(StringTable.GetString160(), StringTable.GetString96()).Equals(part, StringComparison.OrdinalIgnoreCase))
                    {
                        foundItem = item;
                        break;
                    }
                }


                if (foundItem == null)
                    return;

                foundItem.IsExpanded = true;
                // Populating is awaited, so this node's children exist before the next iteration
                // searches currentItem.Items.
                await Dispatcher.InvokeAsync(() => PopulateFolderItem(foundItem));
                currentItem = foundItem;
            }

            // Highlight the selected item
            if (currentItem is TreeViewItem selectedTreeViewItem)
            {
                selectedTreeViewItem.IsSelected = true;
                selectedTreeViewItem.BringIntoView();
            }
        }

        #endregion

        #region FILE SYSTEM WATCHER

        private async void OnFolderChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            // Watcher events arrive off the UI thread, so every tree and thumbnail change runs on
            // the dispatcher; any exception inside is swallowed.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    var path = e.FullPath;

                    // A created directory becomes a tree node, and a created file becomes a
                    // thumbnail only when its name ends with the configured extension; other files
                    // are ignored.
                    if (e.ChangeType == WatcherChangeTypes.Created)
                    {
                        if (System.IO.Directory.Exists(path))
                        {
                            AddFolderToTree(path);
                        }
                        else if (path.EndsWith(StringTable.GetString523(), StringComparison.OrdinalIgnoreCase))
                        {
                            await AddThumbnailAsync(path);
                        }

                        return;
                    }

                    if (e.ChangeType == WatcherChangeTypes.Deleted)
                    {
                        // A deleted path no longer exists on disk, so the tree decides whether it
                        // was a folder; anything not found there is removed as a thumbnail. Other
                        // change types do nothing.
                        if (FindTreeItem(folderTree.Items, path) != null)
                        {
                            RemoveFolderFromTree(path);
                        }
                        else
                        {
                            RemoveThumbnail(path);
                        }
                    }
                }
                catch { }
            });
        }

        private async void OnFolderRenamed(object sender, System.IO.RenamedEventArgs e)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    var oldPath = e.OldFullPath;
                    var newPath = e.FullPath;

                    // The new path decides the case: a folder keeps its node under the new name, a
                    // file with the thumbnail extension is renamed in place, and any other file,
                    // such as one renamed away from that extension, has its old thumbnail removed.
                    if (System.IO.Directory.Exists(newPath))
                    {
                        RenameFolderNode(oldPath, newPath);
                        return;
                    }

                    if (newPath.EndsWith(StringTable.GetString523(), StringComparison.OrdinalIgnoreCase))
                    {
                        RenameThumbnail(oldPath, newPath);
                        return;
                    }

                    RemoveThumbnail(oldPath);
                }
                catch { }
            });
        }

        #endregion

        #region SELECTION CHANGE

        /// <summary>
        /// Shows the total first, then checks all paths in one call and sets IsSelected to whether
        /// a report exists. Paths absent from the returned map keep their selection and are not
        /// counted. ToList keeps the loop on a copy if thumbnails changes during the await.
        /// </summary>
        private async void CheckMultipleTReportSelection()
        {
            var validItems = thumbnails.ToList();
            summaryText.Text = string.Format(StringTable.GetString525(), validItems.Count);
            var existsMap = await TImage.CheckMultipleTReportAsync(validItems.Select(i => i.FilePath));
            int reportCount = 0;

            foreach (var item in validItems)
            {
                if (existsMap.TryGetValue(item.FilePath, out var present))
                {
                    item.IsSelected = present;
                    if (present) reportCount++;
                }
            }
            // reportCount counts only images whose report was found, replacing the total shown
            // before the check.
            summaryText.Text = string.Format(StringTable.GetString526(), reportCount);
        }

        private async void OnSelectedFolderChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only tree items are handled, and the tag must be a DirectoryInfo or the path of an
            // existing folder; any other tag is ignored.
            if (!(e.NewValue is TreeViewItem selectedItem))
                return;

            DirectoryInfo directory = null;
            if (selectedItem.Tag is DirectoryInfo tagDirectory)
            {
                directory = tagDirectory;
            }
            else if (selectedItem.Tag is string tagPath && !string.IsNullOrEmpty(tagPath) && Directory.Exists(tagPath))
            {
                directory = new DirectoryInfo(tagPath);
            }

            if (directory == null)
                return;

            // Reselecting the current job folder while thumbnails are loaded skips a rescan; with
            // an empty list the same folder is scanned again.
            if (AppPaths.JobFolderPath == directory.FullName && thumbnails.Count > 0)
                return;

            AppPaths.JobFolderPath = pathTextBlock.Text = directory.FullName;
            // WatchJobFolder is called before the scan starts, so changes in the new folder are
            // handled while it is being scanned.
            WatchJobFolder(directory.FullName);
            // A folder that cannot be listed (access denied) shows a message instead of ending
            // the program.
            try
            {
                await ScanFolderAsync(directory);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
    }
}
