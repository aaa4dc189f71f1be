using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

using App.Resources;
using TaskReport.Services;
using System.Windows.Media.Imaging;
using static TaskReport.Services.ThumbnailCache;
using System.Runtime.CompilerServices;
using Application = System.Windows.Application;

using Binding = System.Windows.Data.Binding;
using Clipboard = System.Windows.Clipboard;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using ListBox = System.Windows.Controls.ListBox;
using Point = System.Windows.Point;

namespace TaskReport
{
    public partial class MainWindow : Window
    {


        /// <summary>
        /// Depth-first search over the loaded tree that returns the first node whose Tag
        /// DirectoryInfo has a FullName equal to path, ignoring case. Placeholder strings fail the
        /// TreeViewItem pattern and are skipped. Only children already added are visited, so a
        /// folder below a node that was never expanded is not found, and every caller then returns
        /// without changing anything.
        /// </summary>
        private TreeViewItem FindTreeItem(ItemCollection items, string path)
        {
            // A null collection or an empty path yields null at once rather than searching.
            if (items == null || string.IsNullOrEmpty(path)) return null;

            foreach (var item in items)
            {
                if (item is TreeViewItem tvi)
                {
                    if (tvi.Tag is DirectoryInfo dir && dir.FullName.Equals(path, StringComparison.OrdinalIgnoreCase))
                        return tvi;

                    var found = FindTreeItem(tvi.Items, path);
                    if (found != null) return found;
                }
            }
            return null;
        }
        /// <summary>
        /// Adds a node for a newly created folder under its parent node, but only when the parent
        /// is in the tree and its children are already loaded.
        /// </summary>
        private void AddFolderToTree(string newPath)
        {
            string dirPath = Path.GetDirectoryName(newPath);
            var parentNode = FindTreeItem(folderTree.Items, dirPath);
            if (parentNode == null) return;

            // A parent whose only child is the placeholder string has not read its subfolders yet;
            // the new folder will show up when LoadSubFolders reads the disk, so nothing is added
            // here. A parent with no children at all does receive the node.
            if (parentNode.Items.Count == 0 || !(parentNode.Items[0] is string))
            {
                var newDir = new DirectoryInfo(newPath);
                // The same folder is never added twice, matched by full path ignoring case.
                var exists = parentNode.Items.Cast<TreeViewItem>().Any(x => ((DirectoryInfo)x.Tag).FullName.Equals(newDir.FullName, StringComparison.OrdinalIgnoreCase));
                if (!exists)
                {
                    var newNode = CreateFolderItem(newDir);
                    parentNode.Items.Add(newNode);
                    // The children are re-sorted by folder name by rebuilding the collection. For
                    // example, a parent with B and D that receives C ends up ordered B, C, D.
                    var sorted = parentNode.Items.Cast<TreeViewItem>().OrderBy(x => ((DirectoryInfo)x.Tag).Name).ToList();
                    parentNode.Items.Clear();
                    foreach (var node in sorted) parentNode.Items.Add(node);
                }
            }
        }
        /// <summary>
        /// Removes the child node whose full path equals folderPath, ignoring case. Nothing happens
        /// when the parent node is not in the tree or has no such child.
        /// </summary>
        private void RemoveFolderFromTree(string folderPath)
        {
            var parentNode = FindTreeItem(folderTree.Items, Path.GetDirectoryName(folderPath));
            if (parentNode == null) return;

            var deletedNode = parentNode.Items.Cast<TreeViewItem>().FirstOrDefault(x => ((DirectoryInfo)x.Tag).FullName.Equals(folderPath, StringComparison.OrdinalIgnoreCase));
            if (deletedNode != null)
                parentNode.Items.Remove(deletedNode);
        }
        /// <summary>
        /// Renames the existing node in place instead of replacing it, so its expansion state and
        /// loaded children stay as they are.
        /// </summary>
        private void RenameFolderNode(string oldPath, string newPath)
        {
            string parentPath = Path.GetDirectoryName(oldPath);
            var parentNode = FindTreeItem(folderTree.Items, parentPath);
            if (parentNode == null) return;

            var oldNode = parentNode.Items.Cast<TreeViewItem>().FirstOrDefault(x => ((DirectoryInfo)x.Tag).FullName.Equals(oldPath, StringComparison.OrdinalIgnoreCase));
            if (oldNode != null)
            {
                // Header and Tag both change, because the lookups in this file search by the
                // FullName in Tag, not by the header text.
                var newDir = new DirectoryInfo(newPath);
                oldNode.Header = newDir.Name;
                oldNode.Tag = newDir;
                // The node and both full paths are passed on so the node's loaded descendants can
                // be brought in line with the new path.
                UpdateChildFolderTags(oldNode, oldPath, newPath);
                // The new name can move the node among its siblings, so the parent's children are
                // sorted again by name.
                var sorted = parentNode.Items.Cast<TreeViewItem>().OrderBy(x => ((DirectoryInfo)x.Tag).Name).ToList();
                parentNode.Items.Clear();
                foreach (var node in sorted)
                    parentNode.Items.Add(node);
            }
        }

        /// <summary>
        /// Adds one thumbnail in three phases: a duplicate check and the insertion run on the UI
        /// thread, and only the bitmap lookup runs in the background. Dispatcher.Invoke blocks
        /// until the delegate has run, so the flags and the item it sets can be read right after it
        /// returns.
        /// </summary>
        private async Task AddThumbnailAsync(string path)
        {
            // 重複チェック（UIスレッドで）
            var exists = false;
            // Duplicates are detected by an exact, case-sensitive comparison of FilePath.
            Application.Current.Dispatcher.Invoke(() =>
            {
                exists = thumbnails.Any(x => x.FilePath == path);
            });

            if (exists) return;

            // メインスレッドで UI 作成
            ThumbnailItem newItem = null;
            // The item is created and inserted on the UI thread because thumbnails is bound to the
            // list. It appears at once without a picture, and the picture follows when the
            // background load finishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                newItem = new ThumbnailItem
                {

                    FilePath = path,
                    FileName = System.IO.Path.GetFileName(path),
                };
                // Toggling this item's selection renumbers all selected thumbnails.
                newItem.SelectionChanged += OnThumbnailsChanged;

                // ソート位置計算
                int insertIndex = 0;
                // Linear scan for the first item whose name does not sort before the new one,
                // comparing ordinally and ignoring case. For example, with a.jpg and c.jpg already
                // listed, B.jpg stops at index 1 and lands between them; an equal name is placed
                // before the existing one.
                while (insertIndex < thumbnails.Count &&
                       string.Compare(thumbnails[insertIndex].FileName, newItem.FileName, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    insertIndex++;
                }
                thumbnails.Insert(insertIndex, newItem);
            });

            // 画像読み込み・BitmapImage生成（ここだけバックグラウンド）
            await Task.Run(() =>
            {
                // GetOrAdd runs on a thread-pool thread, and the finished bitmap is handed back to
                // the UI thread because the bound item must change there.
                var bmp = thumbnailCache.GetOrAdd(path);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    newItem.Thumbnail = bmp;
                });
            });
        }
        /// <summary>
        /// Removes the item with this exact path, unhooks its selection event, drops its bitmap
        /// from the cache and renumbers the remaining selections.
        /// </summary>
        private void RemoveThumbnail(string path)
        {
            var item = thumbnails.FirstOrDefault(x => x.FilePath == path);
            if (item != null)
            {
                item.SelectionChanged -= OnThumbnailsChanged;
                thumbnails.Remove(item);
                thumbnailCache.Remove(path);
                // Renumbering closes the gap a removed selection leaves; selections numbered 1, 2
                // and 3 with 2 removed become 1 and 2.
                RenumberSelections();
            }
        }
        /// <summary>
        /// Renames a thumbnail while keeping the same item object, so its selection state and
        /// bitmap survive, and moves it to its new place in name order.
        /// </summary>
        private void RenameThumbnail(string oldPath, string newPath)
        {
            var targetItem = thumbnails.FirstOrDefault(x => x.FilePath == oldPath);
            if (targetItem != null)
            {
                targetItem.FilePath = newPath;
                targetItem.FileName = System.IO.Path.GetFileName(newPath);
                // The item is taken out before the search so the scan does not compare it with
                // itself, then reinserted using the same ordering rule as AddThumbnailAsync.
                thumbnails.Remove(targetItem);
                int insertIndex = 0;
                while (insertIndex < thumbnails.Count &&
                       string.Compare(thumbnails[insertIndex].FileName, targetItem.FileName, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    insertIndex++;
                }
                thumbnails.Insert(insertIndex, targetItem);
                // A cached bitmap is moved to the new key instead of being decoded again; if
                // nothing was cached under the old path, the cache is left as it is.
                if (thumbnailCache.TryGet(oldPath, out var bmp))
                {
                    thumbnailCache.Remove(oldPath);
                    thumbnailCache.Add(newPath, bmp);
                }
                // The move can change list order, and selection numbers follow that order, so they
                // are assigned again.
                RenumberSelections();
            }
        }
        /// <summary>
        /// Expanded handler that CreateFolderItem attaches; it replaces the placeholder with one
        /// node per subfolder.
        /// </summary>
        private void LoadSubFolders(object sender, RoutedEventArgs e)
        {
            var item = (TreeViewItem)sender;


            // Expanded is a routed event that bubbles, so this handler also runs on ancestors when
            // a child expands; loading happens only while the sole child is the placeholder, which
            // makes repeated and bubbled calls do nothing.
            if (item.Items.Count == 1 && item.Items[0] is string)
            {
                // The placeholder is removed first; if reading fails, the node stays empty and
                // later expansions do not try again.
                item.Items.Clear();
                var dir = item.Tag as DirectoryInfo;
                if (dir != null)
                {
                    try
                    {
                        foreach (var subDir in dir.GetDirectories())
                        {
                            // Each child is built by CreateFolderItem, so it gets its own
                            // placeholder and handler and is loaded only when it is expanded.
                            var subItem = CreateFolderItem(subDir);  // 子を1階層だけ追加
                            item.Items.Add(subItem);
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Folders added before the exception stay in the tree, and the message
                        // names the folder that could not be read.
                        MessageBox.Show($"アクセス権限がないフォルダです。\n{dir.FullName}", "アクセス拒否", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"フォルダを開く際にエラーが発生しました: {ex.Message}", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
            }

        }


        /// <summary>
        /// Builds a node for dir with the DirectoryInfo in Tag. A placeholder child is added only
        /// when the folder has subfolders, so a leaf folder shows no expander.
        /// </summary>
        private TreeViewItem CreateFolderItem(DirectoryInfo dir)
        {
            var item = new TreeViewItem
            {
                Header = dir.Name,
                Tag = dir
            };
            try
            {
                // GetDirectories reads the full list only to test whether it is empty.
                if (dir.GetDirectories().Length > 0)
                {
                    item.Items.Add(StringTable.GetString438()); // ダミーノードを追加して展開可能にする
                }
                // The handler is attached inside the try, so a folder whose listing raises
                // UnauthorizedAccessException is returned as a plain node with no children and no
                // loading handler. Other exceptions reach the caller.
                item.Expanded += LoadSubFolders;
            }
            catch (UnauthorizedAccessException)
            {
                // アクセス拒否フォルダはスキップ
            }
            return item;
        }

        /// <summary>
        /// On expansion, fills in the children of each direct child node, one level ahead of what
        /// is shown.
        /// </summary>
        private void OnTreeItemExpanded(object sender, RoutedEventArgs e)
        {
            var selectedNode = sender as TreeViewItem;
            if (selectedNode == null) return;
            if (selectedNode.Items.Count == 0) return;

            foreach (TreeViewItem childNode in selectedNode.Items)
            {
                // Each child is filled only if it has no items yet, as checked in
                // PopulateFolderItem.
                PopulateFolderItem(childNode);
            }
        }


        /// <summary>
        /// Adds one node per subfolder under parentNode, with no placeholder and with
        /// OnTreeItemExpanded as their handler. A node that already has children is left alone.
        /// </summary>
        private void PopulateFolderItem(TreeViewItem parentNode)
        {
            if (parentNode == null) return;
            if (parentNode.Items.Count > 0) return;
            try
            {
                DirectoryInfo dir = (DirectoryInfo)parentNode.Tag;

                foreach (DirectoryInfo subDir in dir.GetDirectories())
                {
                    TreeViewItem subItem = new TreeViewItem();
                    subItem.Header = subDir.Name;
                    subItem.Tag = subDir;
                    subItem.Expanded += OnTreeItemExpanded;
                    parentNode.Items.Add(subItem);
                }

            }
            catch (Exception ex)
            {
                // Any failure, including denied access, is shown as a bare message, and the
                // subfolders already added stay in place.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Replaces the thumbnail list with the .jpg, .tif and .tiff files directly inside
        /// directory, cancelling any scan still running.
        /// </summary>
        private async Task ScanFolderAsync(DirectoryInfo directory)
        {
            if (!directory.Exists)
            {
                MessageBox.Show("指定されたディレクトリが存在しません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // A scan still running for the previous folder stops here, so the thumbnails of two
            // folders never mix.
            scanCancellation?.Cancel();
            // The token is kept in a local so the checks below test this scan's token, not the
            // source a newer scan puts into scanCancellation.
            scanCancellation = new System.Threading.CancellationTokenSource();
            var token = scanCancellation.Token;
            await Task.Run(() =>
            {
                // Clearing the cache runs on a thread-pool thread; while it is awaited, another
                // scan can start and cancel this one.
                thumbnailCache.Clear();
            });
            // A cancelled scan returns before it clears the list, so it cannot wipe out thumbnails
            // a newer scan has already added.
            if (token.IsCancellationRequested) return;

            thumbnails.Clear();

            // JPEG files are added before TIFF files, but since each insert keeps name order, the
            // final list is sorted by name in any case.
            var jpgfiles = directory.GetFiles("*.jpg");
            foreach (FileInfo jpgFile in jpgfiles)
            {
                if (token.IsCancellationRequested) return;
                // Files are added one at a time, and cancellation is checked between files, so a
                // cancelled scan stops after the file it is working on.
                await AddThumbnailAsync(jpgFile.FullName);
            }

            // On Windows a pattern with a three-letter extension also matches longer extensions,
            // so a .tiff file can be listed by both patterns; the FilePath check in
            // AddThumbnailAsync skips the second copy.
            var tiffFiles = directory.GetFiles("*.tif")
                             .Concat(directory.GetFiles("*.tiff"));
            foreach (FileInfo tiffFile in tiffFiles)
            {
                if (token.IsCancellationRequested) return;
                await AddThumbnailAsync(tiffFile.FullName);
            }

        }

        #region Thumbnail
        /// <summary>
        /// Selection change on any thumbnail item, subscribed when the item is created and
        /// unsubscribed when it is removed.
        /// </summary>
        private void OnThumbnailsChanged(object sender, EventArgs e)
        {
            RenumberSelections();
        }
        /// <summary>
        /// Numbers the selected items 1, 2, 3 and so on in list order and sets every unselected
        /// item to 0. Flags of false, true, false, true give 0, 1, 0, 2.
        /// </summary>
        private void RenumberSelections()
        {
            int selectioncnt = 1;
            foreach (var item in thumbnails)
            {
                if (item.IsSelected)
                {
                    item.Number = selectioncnt++;
                }
                else
                {
                    item.Number = 0;
                }
            }

            // The summary is refreshed after each renumbering, so the counts follow every change
            // of selection.
            UpdateSummary();
        }
        /// <summary>
        /// Writes three counts into summaryText: selections in the ListBox, all thumbnails, and
        /// thumbnails with IsRectangle false.
        /// </summary>
        private void UpdateSummary()
        {
            if (thumbnails == null) return;

            int total = thumbnails.Count;
            int active = thumbnails.Count(item => !item.IsRectangle);
            // The selected count comes from the ListBox's SelectedItems, not from the items'
            // IsSelected flags, so the two can differ.
            int selected = thumbnailList.SelectedItems.Count;

            // The format string takes the arguments in the order selected, total, active.
            summaryText.Text = string.Format(StringTable.GetString439(), selected, total, active);
        }
        #endregion
        /// <summary>
        /// Count of ListBox selections at the last handled change, so renumbering runs only when
        /// that count changes.
        /// </summary>
        private int mPrevSelectedCount = 0;
        /// <summary>
        /// Async void handler: it opens the image of the selected thumbnail if needed, makes it the
        /// current image and redraws the view and report controls in a fixed order.
        /// </summary>
        private async void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // In multi-select, SelectedItem is the first item of the current selection, so adding
            // a second thumbnail still shows the first one.
            if (thumbnailList.SelectedItem is ThumbnailItem item)
            {
                System.Diagnostics.Trace.WriteLine($"[OnListSelectionChanged]item.FilePath: {item.FilePath}");
                if (!string.IsNullOrEmpty(item.FilePath))
                {
                    string filePath = item.FilePath;
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        // 처음 고른 이미지(또는 선택이 바뀌며 닫힌 이미지)는 열어서 모음에 넣는다
                        if (!VGlobal.TImageCollection.TryGetValue(filePath, out TImage opened) || opened.thermalImage == null)
                        {
                            // A new TImage is created each time, and it is stored in the
                            // collection only after it has opened.
                            try
                            {
                                opened = new TImage();
                                await opened.InitializeThermalImageAsync(filePath);
                                VGlobal.TImageCollection[filePath] = opened;
                            }
                            catch (Exception ex)
                            {
                                // A failed open leaves no entry behind, so selecting the thumbnail
                                // again tries again.
                                VGlobal.TImageCollection.Remove(filePath);
                                MessageBox.Show($"画像を開けません: {ex.Message}", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            // 여는 사이 선택이 바뀌었으면 이 이미지는 모음에만 두고, 바뀐 선택이 화면을 맡는다
                            if (thumbnailList.SelectedItem != item) return;
                        }
                        // This branch is reached only when opening failed: the default-opinion
                        // flag is set and no image is current.
                        if (!VGlobal.TImageCollection.ContainsKey(item.FilePath))
                        {
                            VGlobal.tCFG.SetdDefaultOpinion = true;
                            VGlobal.SelectdTImage = null;
                        }
                        else if (VGlobal.TImageCollection.TryGetValue(item.FilePath, out TImage timage))
                        {
                            VGlobal.SelectdTImage = timage;
                        }
                        item.IsSelected = true;
                        ViewModel.SyncFromImage(VGlobal.SelectdTImage);
                        // Renumbering is skipped when only the focus moved and the number of
                        // selections stayed the same.
                        if (mPrevSelectedCount != thumbnailList.SelectedItems.Count)
                        {
                            RenumberSelections();
                        }
                        mPrevSelectedCount = thumbnailList.SelectedItems.Count;
                    }

                    // Without an opened image the drawing steps below are skipped, which happens
                    // after a failed open.
                    if (!VGlobal.TImageCollection.TryGetValue(item.FilePath, out var thermalImg) || thermalImg is null)
                        return;

                    System.Diagnostics.Trace.WriteLine("[OnListSelectionChanged]Image opened: " + thermalImg.thermalImage.Palette);
                    // ShowSelectedImage fills the controls from SelectdTImage first; the thermal
                    // parameters and the MSX strength are applied before drawing, and the image
                    // info and report fields are updated last from the drawn state.
                    ShowSelectedImage();
                    // 설정의 측정 조건과 MSX 세기를 새로 연 이미지에도 적용한 뒤 그리고, 적용된 범위를 정보에 보인다
                    ApplyThermalParameters();
                    ApplyMsxAlpha();
                    RenderSelectedImage();
                    UpdateImageInfo();
                    UpdateReportFields();
                    ExtendedButton.IsEnabled = true;

                }
            }
            else
            {
                // Reached when no ThumbnailItem is selected, for example after the selection is
                // cleared.
                System.Diagnostics.Trace.WriteLine("[OnListSelectionChanged] target is not ListBox");
                return;
            }
        }
        /// <summary>
        /// Chooses the company from the folders above filePath; it runs only while autoCompanyCheck
        /// is checked.
        /// </summary>
        private void AutoDetectCompany(string filePath)
        {
            if (autoCompanyCheck == null || autoCompanyCheck.IsChecked != true || string.IsNullOrEmpty(filePath))
            {
                return;
            }
            try
            {
                string dirPath = Path.GetDirectoryName(filePath);
                if (string.IsNullOrEmpty(dirPath) || !Directory.Exists(dirPath))
                {
                    return;
                }

                DirectoryInfo folder = new DirectoryInfo(dirPath);
                // The folder pattern comes from StringTable, and the same Regex object is used for
                // every match and replacement below.
                Regex folderRegex = new Regex(StringTable.GetString440());

                // 画像フォルダから最大6階層上までのフォルダ名
                List<string> folderNames = new List<string>();
                DirectoryInfo current = folder;
                // Collects up to six names, starting at the image folder and moving up; at the
                // drive root Parent is null and the remaining passes add nothing. For C:\a\b\c the
                // list is c, b, a and the root's name.
                for (int level = 0; level < 6; level++)
                {
                    if (current != null)
                    {
                        folderNames.Add(current.Name);
                        current = current.Parent;
                    }
                }

                string matchedFolder = null;
                // The first name, nearest the image, that matches the pattern and does not pass
                // LooksLikeDate is chosen.
                foreach (string folderName in folderNames)
                {
                    if (folderRegex.IsMatch(folderName) && !LooksLikeDate(folderName))
                    {
                        matchedFolder = folderName;
                        break;
                    }
                }
                if (matchedFolder == null)
                {
                    // With no match, the image folder's own name is used.
                    matchedFolder = folder.Name;
                }

                bool isDate = LooksLikeDate(matchedFolder);
                // Pattern matches are replaced with StringTable.GetString96(); a date-like name
                // gives an empty company.
                string companyName = isDate ? string.Empty : folderRegex.Replace(matchedFolder, StringTable.GetString96());
                if (!isDate && companyName.Contains('_'))
                {
                    // When an underscore remains, the second segment is kept; X_Y_Z gives Y.
                    companyName = companyName.Split('_')[1];
                }
                companyName = companyName.Trim();
                // The cleaned name is mapped onto a configured entry when MatchCompanyName finds
                // one; otherwise it stays as it is.
                companyName = MatchCompanyName(companyName, folderNames, folderRegex) ?? companyName;

                bool found = VGlobal.tCFG.TargetCompanyNameList.Contains(companyName);
                if (!found)
                {
                    // When the name is not in the list, each other non-date folder name is cleaned
                    // the same way and checked for an exact entry.
                    foreach (string folderName in folderNames)
                    {
                        if (folderName == matchedFolder || LooksLikeDate(folderName))
                        {
                            continue;
                        }

                        string candidate = folderRegex.Replace(folderName, StringTable.GetString96());
                        if (candidate.Contains('_'))
                        {
                            candidate = candidate.Split('_')[1];
                        }
                        candidate = candidate.Trim();

                        if (VGlobal.tCFG.TargetCompanyNameList.Contains(candidate))
                        {
                            companyName = candidate;
                            found = true;
                            break;
                        }
                    }
                }

                // An empty name, or one equal to StringTable.GetString33(), ends detection without
                // asking the user.
                if (string.IsNullOrEmpty(companyName) || companyName == StringTable.GetString33())
                {
                    return;
                }

                if (found)
                {
                    int index = Array.IndexOf(VGlobal.tCFG.TargetCompanyNameList, companyName);
                    if (index >= 0)
                    {
                        SelectCompanyIndex(index);
                    }
                    return;
                }

                // 一覧にない企業名はユーザーに確認して追加する
                string message = StringTable.GetString441();
                // The dialog is filled in with the detected name; cancelling it or leaving it
                // empty changes nothing.
                FolderInputDialog dialog = new FolderInputDialog(StringTable.GetString442(), message, companyName);
                dialog.Owner = this;
                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                string inputName = dialog.ResultText.Trim();
                if (string.IsNullOrEmpty(inputName))
                {
                    return;
                }

                // A name the user types that already exists is selected rather than added again.
                if (VGlobal.tCFG.TargetCompanyNameList.Contains(inputName))
                {
                    int index = Array.IndexOf(VGlobal.tCFG.TargetCompanyNameList, inputName);
                    if (index >= 0)
                    {
                        SelectCompanyIndex(index);
                    }
                    return;
                }

                // The array is rebuilt with the new name at the end, so existing indexes keep
                // their meaning.
                List<string> names = VGlobal.tCFG.TargetCompanyNameList.ToList();
                names.Add(inputName);
                VGlobal.tCFG.TargetCompanyNameList = names.ToArray();

                // The new company gets fixed default lists: four kinds, twenty measure targets,
                // and twenty voltage entries, the first seven from GetString57 and the last
                // thirteen from GetString58.
                TargetCompany company = new TargetCompany
                {
                    Name = inputName,
                    KindList = new List<string>
                    {
                        StringTable.GetString28(),
                        StringTable.GetString29(),
                        StringTable.GetString30(),
                        StringTable.GetString31()
                    },
                    MeasureTargetList = new List<string>
                    {
                        StringTable.GetString51(),
                        StringTable.GetString32(),
                        StringTable.GetString52(),
                        StringTable.GetString54(),
                        StringTable.GetString53(),
                        StringTable.GetString55(),
                        StringTable.GetString56(),
                        StringTable.GetString241(),
                        StringTable.GetString242(),
                        StringTable.GetString243(),
                        StringTable.GetString244(),
                        StringTable.GetString245(),
                        StringTable.GetString246(),
                        StringTable.GetString247(),
                        StringTable.GetString248(),
                        StringTable.GetString249(),
                        StringTable.GetString250(),
                        StringTable.GetString251(),
                        StringTable.GetString252(),
                        StringTable.GetString253()
                    },
                    UseVolTageList = new List<string>
                    {
                        StringTable.GetString57(),
                        StringTable.GetString57(),
                        StringTable.GetString57(),
                        StringTable.GetString57(),
                        StringTable.GetString57(),
                        StringTable.GetString57(),
                        StringTable.GetString57(),
                        StringTable.GetString58(),
                        StringTable.GetString58(),
                        StringTable.GetString58(),
                        StringTable.GetString58(),
                        StringTable.GetString58(),
                        StringTable.GetString58(),
                        StringTable.GetString58(),
                        StringTable.GetString58(),
                        StringTable.GetString58(),
                        StringTable.GetString58(),
                        StringTable.GetString58(),
                        StringTable.GetString58(),
                        StringTable.GetString58()
                    }
                };
                // An entry already in the dictionary under this name is left as it is.
                if (!VGlobal.tCFG.TargetCompanyDic.ContainsKey(inputName))
                {
                    VGlobal.tCFG.TargetCompanyDic.Add(inputName, company);
                }

                // Setting ItemsSource to null and back makes the ComboBox rebuild its items from
                // the new array.
                companyBox.ItemsSource = null;
                companyBox.ItemsSource = VGlobal.tCFG.TargetCompanyNameList;
                companyBox.Items.Refresh();

                // A failed save is ignored, and the new name stays in memory for this session.
                try
                {
                    AppConfigManager.SaveConfiguration();
                }
                catch (Exception)
                {
                }

                int newIndex = Array.IndexOf(VGlobal.tCFG.TargetCompanyNameList, inputName);
                if (newIndex >= 0)
                {
                    SelectCompanyIndex(newIndex);
                }
            }
            catch (Exception ex)
            {
                // Any failure during detection is reported as a warning and leaves the selection
                // unchanged.
                MessageBox.Show(StringTable.GetString443() + ex.Message, StringTable.GetString270(), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Saves the checkbox state and, when it is turned on, runs detection at once on the best
        /// image path available.
        /// </summary>
        private void OnAutoCompanyCheckChanged(object sender, RoutedEventArgs e)
        {
            if (VGlobal.tCFG == null)
            {
                return;
            }
            // Nothing is saved while ignoreTextChanges is set.
            if (ignoreTextChanges || autoCompanyCheck == null)
            {
                return;
            }
            VGlobal.tCFG.AutoCompanyCheck = autoCompanyCheck.IsChecked == true;
            if (VGlobal.tCFG.AutoCompanyCheck)
            {
                string? autoPath = null;

                // ① まずListBoxで選択されている画像
                if (thumbnailList?.SelectedItem is ThumbnailItem selectedItem &&
                    !string.IsNullOrEmpty(selectedItem.FilePath) &&
                    File.Exists(selectedItem.FilePath))
                {
                    autoPath = selectedItem.FilePath;
                }
                else if (VGlobal.SelectdTImage != null &&
                         !string.IsNullOrEmpty(VGlobal.SelectdTImage.FullFilePath) &&
                         File.Exists(VGlobal.SelectdTImage.FullFilePath))

                {
                    autoPath = VGlobal.SelectdTImage.FullFilePath;
                }

                if (!string.IsNullOrEmpty(autoPath))
                {
                    AutoDetectCompany(autoPath);
                }
            }
            // The configuration is saved whether the box was checked or cleared, and save errors
            // are ignored.
            try
            {
                AppConfigManager.SaveConfiguration();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Selects a company by index in both the ComboBox and the configuration, then updates the
        /// dependent controls; an index out of range is ignored.
        /// </summary>
        private void SelectCompanyIndex(int index)
        {
            if (VGlobal.tCFG.TargetCompanyNameList == null || index < 0 || index >= VGlobal.tCFG.TargetCompanyNameList.Length) return;

            companyBox.SelectedIndex = VGlobal.tCFG.SelectTargetCompanyNameIndex = index;
            UpdateTargetCompany();
        }

        // ファイル名やディレクトリ名から企業候補を優先順で探す共通処理
        private string? MatchCompanyName(string currentName, List<string> parentNames, System.Text.RegularExpressions.Regex folderRegex)
        {
            // Three passes over the candidates, each returning the first hit: exact or containing
            // match, then equal NormalizeKey values, then the longest entry whose key begins the
            // candidate's key. Candidates from currentName come first, then those from the parent
            // names in order.
            if (VGlobal.tCFG == null || VGlobal.tCFG.TargetCompanyNameList == null)
            {
                return null;
            }

            List<string> candidates = new List<string>();
            CollectCompanyCandidates(candidates, currentName, folderRegex);

            if (parentNames != null)
            {
                foreach (string parentName in parentNames)
                {
                    CollectCompanyCandidates(candidates, parentName, folderRegex);
                }
            }

            // Pass one applies IsSameCompany to every entry and keeps the first entry in list
            // order that passes.
            foreach (string candidate in candidates)
            {
                // An entry equal to the candidate wins over an earlier one that only contains it.
                string matchedCompanyName = VGlobal.tCFG.TargetCompanyNameList.FirstOrDefault(targetCompany => targetCompany == candidate) ?? VGlobal.tCFG.TargetCompanyNameList.FirstOrDefault(targetCompany =>
                    IsSameCompany(candidate, targetCompany));

                if (!string.IsNullOrWhiteSpace(matchedCompanyName))
                {
                    return matchedCompanyName;
                }
            }

            // Pass two compares NormalizeKey forms, which replace runs of whitespace, underscore,
            // hyphen, dot and parentheses with StringTable.GetString96(), trim, and upper-case
            // invariantly, so such differences are ignored.
            foreach (string candidate in candidates)
            {
                string normalizedCandidate = NormalizeKey(candidate);

                string matchedCompanyName = VGlobal.tCFG.TargetCompanyNameList.FirstOrDefault(targetCompany =>
                    NormalizeKey(targetCompany) == normalizedCandidate);

                if (!string.IsNullOrWhiteSpace(matchedCompanyName))
                {
                    return matchedCompanyName;
                }
            }

            // Pass three allows a candidate to carry a suffix, and sorting the list by length
            // first means the longest entry that forms a prefix wins.
            foreach (string candidate in candidates)
            {
                string normalizedCandidate = NormalizeKey(candidate);

                if (string.IsNullOrWhiteSpace(normalizedCandidate))
                {
                    continue;
                }
                // 候補名から表キーへ「部分一致する表要素」をその長さで照合
                string matchedCompanyName = VGlobal.tCFG.TargetCompanyNameList.OrderByDescending(t => t.Length).FirstOrDefault(targetCompany =>
                {
                    string targetKey = NormalizeKey(targetCompany);
                    return !string.IsNullOrEmpty(targetKey) && normalizedCandidate.StartsWith(targetKey, StringComparison.Ordinal);
                });

                if (!string.IsNullOrWhiteSpace(matchedCompanyName))
                {
                    return matchedCompanyName;
                }
            }

            return null;
        }
        /// <summary>
        /// Compares two names: they are equal, or one begins with the other and the rest is not all
        /// digits, or one contains the other. Abc and AbcX match, while Abc and Abc12 do not,
        /// because the digit suffix returns false before the containment test.
        /// </summary>
        private static bool IsSameCompany(string baseText, string compareText)
        {
            if (string.IsNullOrWhiteSpace(baseText) || string.IsNullOrWhiteSpace(compareText))
            {
                return false;
            }

            if (baseText == compareText)
            {
                return true;
            }

            if (compareText.StartsWith(baseText, System.StringComparison.Ordinal))
            {
                return !IsAllDigits(compareText.Substring(baseText.Length));
            }

            if (baseText.StartsWith(compareText, System.StringComparison.Ordinal))
            {
                return !IsAllDigits(baseText.Substring(compareText.Length));
            }

            return baseText.Contains(compareText) || compareText.Contains(baseText);

        }

        /// <summary>
        /// True only for a non-blank string of digits; char.IsDigit also accepts Unicode decimal
        /// digits such as full-width ones.
        /// </summary>
        private static bool IsAllDigits(string text)
        {
            return !string.IsNullOrWhiteSpace(text) && text.All(char.IsDigit);
        }

        // 候補を拾う
        private void CollectCompanyCandidates(List<string> candidates, string text, System.Text.RegularExpressions.Regex folderRegex)
        {
            // Adds the cleaned form of text and then its trimmed raw form, skipping duplicates and
            // date-like text; that order makes cleaned forms try first in every pass.
            if (candidates == null || string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            if (LooksLikeDate(text))
            {
                return;
            }

            string normalized = NormalizeFolderName(text, folderRegex);
            if (!string.IsNullOrWhiteSpace(normalized) && !candidates.Contains(normalized))
            {
                candidates.Add(normalized);
            }

            string directText = text.Trim();
            if (!string.IsNullOrWhiteSpace(directText) && !candidates.Contains(directText))
            {
                candidates.Add(directText);
            }
        }

        // 正規化処理
        private string? NormalizeFolderName(string text, System.Text.RegularExpressions.Regex folderRegex)
        {
            // A null text is treated as empty, and date-like text gives an empty result.
            string value = text ?? string.Empty;

            if (LooksLikeDate(value))
            {
                return string.Empty;
            }

            // Folder-pattern matches and two fixed leading prefixes are replaced with
            // StringTable.GetString96(); the second prefix check ignores case.
            value = folderRegex != null ? folderRegex.Replace(value, StringTable.GetString96()) : value;
            value = Regex.Replace(value, @"^サーモ[_-]?", StringTable.GetString96());
            value = Regex.Replace(value, @"^(gokoku|han)[_-]?", StringTable.GetString96(), RegexOptions.IgnoreCase);

            var separators = new[] { '_', '-', '.', ' ' };
            // When a separator splits the value into several parts, the longest non-date part is
            // kept, with ties going to the first; 12_ABCD_ef becomes ABCD.
            var parts = value.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 1)
            {
                var selected = parts
                    .Where(p => !LooksLikeDate(p))
                    .OrderByDescending(p => p.Length)
                    .FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(selected))
                {
                    value = selected;
                }
            }

            return value.Trim();
        }
        /// <summary>
        /// True only for text like ver3-15: ver in any case, one or two digits, a hyphen, one or
        /// two digits, with the first number from 1 to 12 and the second from 1 to 31. ver13-1 and
        /// 03-15 give false.
        /// </summary>
        private static bool LooksLikeDate(string? text)
        {
            string value = (text ?? string.Empty).Trim();
            var verMatch = System.Text.RegularExpressions.Regex.Match(value, @"^ver(?<major>\d{1,2})-(?<minor>\d{1,2})$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!verMatch.Success)
            {
                return false;
            }

            if (!int.TryParse(verMatch.Groups["major"].Value, out int month) || !int.TryParse(verMatch.Groups["minor"].Value, out int day))
            {
                return false;
            }

            return month >= 1 && month <= 12 && day >= 1 && day <= 31;
        }
        /// <summary>
        /// Blank input gives an empty key, which pass three of MatchCompanyName skips.
        /// </summary>
        private static string NormalizeKey(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            return Regex.Replace(text, @"[\s_\-\.\(\)]+", StringTable.GetString96()).Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Decodes the thumbnail for filePath again, replaces its cache entry and reselects it so
        /// the selection handler runs once more.
        /// </summary>
        private void RefreshThumbnail(string filePath)
        {
            // The item is looked up among the ListBox items by an exact path match.
            ThumbnailItem? targetItem = System.Linq.Enumerable.FirstOrDefault(thumbnailList.Items.Cast<ThumbnailItem>(), x => x.FilePath == filePath);

            if (targetItem != null)
            {
                try
                {
                    thumbnailCache.Remove(filePath);
                    // The old entry is removed before decoding; if decoding throws, the cache
                    // holds nothing for this path.
                    BitmapImage bmp = DecodeThumbnail(filePath);

                    thumbnailCache.Add(filePath, bmp);
                    targetItem.Thumbnail = bmp;

                    // UI を明示的に更新
                    thumbnailList.Items.Refresh(); // ItemsControl の再描画
                    // Clearing the selection and selecting the item again raises SelectionChanged,
                    // so OnListSelectionChanged redraws the image; any other selected thumbnails
                    // are deselected.
                    thumbnailList.UnselectAll(); // 選択を解除して再描画を促す
                    thumbnailList.SelectedItem = targetItem; // 再選択してイベントを発火させる
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"サムネイル更新中にエラーが発生しました: {ex.Message}", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
            else
            {
                // A missing item is reported as information instead of an error.
                MessageBox.Show("更新対象のサムネイルが見つかりません。\n画像ファイルが削除または移動された可能性があります。", "エラー", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }




        /// <summary>
        /// Fills the report controls from VGlobal.SelectdTImage, which must not be null when this
        /// method runs.
        /// </summary>
        private void ShowSelectedImage()
        {

            // An image with a saved report restores its saved fields; any other image clears the
            // backgrounds, applies the company chosen in the ComboBox or clears the measure
            // target, and empties the opinion.
            if (VGlobal.SelectdTImage.IsTReport == true)
            {
                ShowReportDetails();
            }
            else
            {
                // TReport が null の場合でも UI は初期化しないと安定する
                ClearBackgrounds();

                string? nameFromFile = GetSelectedCompanyName();

                if (!string.IsNullOrWhiteSpace(nameFromFile))
                {
                    ApplyCompanySelection(nameFromFile, null, true, true);
                }
                else
                {
                    ClearMeasureTarget(true);
                }

                // BinderSilenceScope surrounds the text change, so this programmatic update does
                // not count as an edit.
                using (new BinderSilenceScope())
                {
                    OpinionTextBox.Text = string.Empty;
                }
            }

            // When the image has a report, its display opinion is written again after the branch
            // above.
            if (VGlobal.SelectdTImage != null && VGlobal.SelectdTImage.TReport != null)
            {
                using (new BinderSilenceScope())
                {
                    OpinionTextBox.Text = VGlobal.SelectdTImage.GetDisplayOpinion();
                }
            }

            UpdateBackground();
            ViewModel.SyncFromImage(VGlobal.SelectdTImage);


        }
        /// <summary>
        /// Restores the controls from the image's saved report: company, measure target, report
        /// kind, measure setting, rectangle flag and range.
        /// </summary>
        private void ShowReportDetails()
        {
            string reportCompanyName = VGlobal.SelectdTImage.TReport.Company;

            // A company already chosen in the ComboBox takes priority over the company saved in
            // the report.
            string? selectionName = GetSelectedCompanyName() ?? reportCompanyName;
            ApplyCompanySelection(
                    selectionName,
                    VGlobal.SelectdTImage.TReport.MeasureTarget, true, true);

            // When nothing is still chosen, the report's company is selected by its position in
            // the ComboBox, if it is listed there.
            if (GetSelectedCompanyName() == null && !string.IsNullOrEmpty(reportCompanyName) && companyBox.Items.Contains(reportCompanyName))
            {
                int reportCompanyIndex = companyBox.Items.IndexOf(reportCompanyName);
                companyBox.SelectedIndex = VGlobal.tCFG.SelectTargetCompanyNameIndex = reportCompanyIndex;
            }

            ((System.Windows.Controls.RadioButton)reportKindPanel.Children[VGlobal.SelectdTImage.TReport.ReportKind]).IsChecked = true;
            // SaveReportFields takes the kind from KindIndex, which only a focused radio sets.
            VGlobal.tCFG.KindIndex = VGlobal.SelectdTImage.TReport.ReportKind;
            // The measure target and setting are selected by value, so saved values missing from
            // the lists select nothing.
            measureTargetBox.SelectedItem = VGlobal.SelectdTImage.TReport.MeasureTarget;
            measureSettingComboBox.SelectedItem = VGlobal.SelectdTImage.TReport.MeasureSett;

            // The rectangle box is checked when either the image flag or the configuration flag is
            // set.
            rectangleCheckBox.IsChecked = VGlobal.SelectdTImage.ISRectangle || VGlobal.tCFG.AreaPointChecK;
            ApplyRangeSettings();

            using (new BinderSilenceScope())
                OpinionTextBox.Text = VGlobal.SelectdTImage.GetDisplayOpinion();

        }

        /// <summary>
        /// Sets the range mode radios from the report: 1 for auto, 0 when both bounds are within
        /// 0.05 of the image's initial range, and otherwise 2 with the values written into the
        /// configuration and the boxes.
        /// </summary>
        private void ApplyRangeSettings()
        {
            var selectedImage = VGlobal.SelectdTImage;
            if (selectedImage?.TReport == null || VGlobal.tCFG == null || rangeModePanel == null) return;



            double min = selectedImage.TReport.RangeMin;
            double max = selectedImage.TReport.RangeMax;
            byte mode;

            if (selectedImage.TReport.IsRangeAuto)
            {
                mode = 1;
            }
            else if (Math.Abs(min - selectedImage.initRange.Minimum) < 0.05 &&
                    Math.Abs(max - selectedImage.initRange.Maximum) < 0.05)
            {
                mode = 0;
            }
            else
            {
                mode = 2;
                VGlobal.tCFG.UserthermalRange = (min, max);
                RangeMinBox.Text = min.ToString("F1", CultureInfo.CurrentCulture);
                RangeMaxBox.Text = max.ToString("F1", CultureInfo.CurrentCulture);
            }
            VGlobal.tCFG.UserThermalRangeIndex = mode;
            // The custom range inputs are enabled only in mode 2.
            customRangeGrid.IsEnabled = (mode == 2);

            // The mode is clamped to the number of radios before it is used as an index.
            int idx = ClampIndex(mode, rangeModePanel.Children.Count);
            if (rangeModePanel.Children[idx] is System.Windows.Controls.RadioButton rb)
            {
                if (rb.IsChecked != true)
                    rb.IsChecked = true;
            }
        }
    }
}
