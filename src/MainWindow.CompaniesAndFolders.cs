/*
 * Keeps the window's company and measure-target choices in step across the two combo boxes, the
 * voltage text, the shared settings in VGlobal.tCFG and the selected image's report. It also
 * restores and saves window bounds and session state, swaps colour dictionaries for the theme,
 * reflows the toolbar by width, and builds and edits the folder tree with a watcher on the job
 * folder. ApplyCompanySelection resolves a name through FindCompanyName and falls back to
 * EnsureDefaultCompany. It then repairs the company's lists with EnsureMeasureTargets, which calls
 * EnsureDefaultMeasureTarget and pads voltages through VoltageForTarget, and finally picks a row
 * with FindMeasureTargetIndex. The repair must come before the index lookup and the paired list
 * reads, because those reads assume the voltage list is at least as long as the target list.
 * Folder rename and delete share AppPaths.JobFolderPath, scanCancellation and folderWatcher with
 * the closing handler and WatchJobFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json; 
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using App.Resources;

namespace TaskReport
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns the company that was applied, or null only when there are no settings. Example:
        /// "acme" is resolved to the listed spelling "ACME", that row is selected in companyBox,
        /// and its measure targets fill measureTargetBox. pDefaultSelectFirst is passed on to
        /// FindMeasureTargetIndex, so a true value leaves no target selected unless
        /// tMeasureTargetValue matches exactly. The report fields are written only when
        /// pUpdateTReport is true.
        /// </summary>
        private TargetCompany ApplyCompanySelection(String tTargetCompanyName, String tMeasureTargetValue, bool pUpdateTReport, bool pDefaultSelectFirst)
        {
            if (VGlobal.tCFG == null)
            {
                return null;
            }

            // A blank or unknown name resolves to null and is replaced by the default company,
            // which EnsureDefaultCompany adds to both the name list and the dictionary if it is
            // absent.
            string vResolvedCompanyName = FindCompanyName(tTargetCompanyName);
            if (string.IsNullOrWhiteSpace(vResolvedCompanyName))
            {
                vResolvedCompanyName = EnsureDefaultCompany();
            }

            // EnsureDefaultCompany always leaves its name in the list, so the second lookup below
            // finds an index after the fallback.
            int vCompanyIndex = Array.IndexOf(VGlobal.tCFG.TargetCompanyNameList, vResolvedCompanyName);
            if (vCompanyIndex < 0)
            {
                vResolvedCompanyName = EnsureDefaultCompany();
                vCompanyIndex = Array.IndexOf(VGlobal.tCFG.TargetCompanyNameList, vResolvedCompanyName);
            }

            // The combo box is only written when the row differs, so reapplying the current
            // company leaves its selection as it is.
            if (vCompanyIndex >= 0 && companyBox.SelectedIndex != vCompanyIndex)
            {
                companyBox.SelectedIndex = vCompanyIndex;
            }
            // An index that was not found is stored as 0 so the setting stays a valid row number.
            VGlobal.tCFG.SelectTargetCompanyNameIndex = vCompanyIndex >= 0 ? vCompanyIndex : 0;

            // A listed name with no entry, or a null entry, in the dictionary falls back to the
            // default company, which EnsureDefaultCompany has just placed in the dictionary, so
            // the indexer below finds it.
            if (!VGlobal.tCFG.TargetCompanyDic.TryGetValue(vResolvedCompanyName, out TargetCompany vTargetCompany) || vTargetCompany == null)
            {
                vResolvedCompanyName = EnsureDefaultCompany();
                vTargetCompany = VGlobal.tCFG.TargetCompanyDic[vResolvedCompanyName];
            }

            // Must run before the lists are copied and indexed below; it guarantees at least one
            // target and at least as many voltages as targets.
            EnsureMeasureTargets(vTargetCompany);

            VGlobal.tCFG.SelectTargetCompanyValue = vTargetCompany;
            // ToArray gives the settings their own copy of the targets, while the voltage list
            // below and the combo box source share the company's own lists.
            VGlobal.tCFG.MeasureTargetList = vTargetCompany.MeasureTargetList.ToArray();
            VGlobal.tCFG.UseVolTageList = vTargetCompany.UseVolTageList;

            measureTargetBox.ItemsSource = vTargetCompany.MeasureTargetList;

            // An index of -1 clears the box selection and yields empty target and voltage strings
            // below.
            int vPreferredMeasureTargetIndex = FindMeasureTargetIndex(vTargetCompany, tMeasureTargetValue, pDefaultSelectFirst);
            VGlobal.tCFG.MeasureTargetIndex = vPreferredMeasureTargetIndex;

            measureTargetBox.SelectedIndex = vPreferredMeasureTargetIndex;

            string vSelectedMeasureTarget = vPreferredMeasureTargetIndex >= 0 && vPreferredMeasureTargetIndex < vTargetCompany.MeasureTargetList.Count
                ? vTargetCompany.MeasureTargetList[vPreferredMeasureTargetIndex]
                : string.Empty;
            // The voltage list is checked separately because it may be null or shorter than the
            // target list.
            string vSelectedUseVoltage = vPreferredMeasureTargetIndex >= 0 && vTargetCompany.UseVolTageList != null && vPreferredMeasureTargetIndex < vTargetCompany.UseVolTageList.Count
                ? vTargetCompany.UseVolTageList[vPreferredMeasureTargetIndex]
                : string.Empty;

            voltageText.Text = vSelectedUseVoltage;

            // The company's list may have been changed in place while it was already the
            // ItemsSource, and List<T> sends no change notifications, so the box is redrawn by
            // hand.
            measureTargetBox.Items.Refresh();

            // The report is left untouched unless the caller asks for it and an image with a
            // report is selected.
            if (pUpdateTReport && VGlobal.SelectdTImage != null && VGlobal.SelectdTImage.TReport != null)
            {
                VGlobal.SelectdTImage.TReport.Company = vResolvedCompanyName;
                VGlobal.SelectdTImage.TReport.MeasureTarget = vSelectedMeasureTarget;
                VGlobal.SelectdTImage.TReport.UseVoltage = vSelectedUseVoltage;
            }

            return vTargetCompany;
        }

        /// <summary>
        /// Returns the list's own spelling of the first case-insensitive match, or null for blank
        /// input, a missing list or no match.
        /// </summary>
        private string FindCompanyName(string tTargetCompanyName)
        {
            if (string.IsNullOrWhiteSpace(tTargetCompanyName) || VGlobal.tCFG?.TargetCompanyNameList == null)
            {
                return null;
            }

            return VGlobal.tCFG.TargetCompanyNameList
                .Where(x => string.Equals(x, tTargetCompanyName, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
        }

        /// <summary>
        /// Gives a name only while the auto-company check box is ticked and a company is selected;
        /// otherwise it returns null, which ApplyCompanySelection turns into the default company.
        /// </summary>
        private string GetSelectedCompanyName()
        {
            if (autoCompanyCheck == null || autoCompanyCheck.IsChecked != true || companyBox.SelectedItem == null)
            {
                return null;
            }

            return FindCompanyName(companyBox.SelectedItem.ToString());
        }

        /// <summary>
        /// Expects VGlobal.tCFG to be set. The stored index of -1 is later read by
        /// FindMeasureTargetIndex as "no previous choice", which makes it fall back to row 0.
        /// </summary>
        private void ClearMeasureTarget(bool pUpdateTReport)
        {
            measureTargetBox.SelectedIndex = -1;
            voltageText.Text = string.Empty;
            VGlobal.tCFG.MeasureTargetIndex = -1;
            if (pUpdateTReport && VGlobal.SelectdTImage != null && VGlobal.SelectdTImage.TReport != null)
            {
                VGlobal.SelectdTImage.TReport.MeasureTarget = string.Empty;
                VGlobal.SelectdTImage.TReport.UseVoltage = string.Empty;
            }
        }

        /// <summary>
        /// Makes sure the string-table default company is in both the name list and the dictionary,
        /// creating either container if it is null, and returns that name.
        /// </summary>
        private string EnsureDefaultCompany()
        { // 업체 기본

            if (VGlobal.tCFG.TargetCompanyDic == null)
            {
                VGlobal.tCFG.TargetCompanyDic = new Dictionary<string, TargetCompany>();
            }
            if (VGlobal.tCFG.TargetCompanyNameList == null)
            {
                VGlobal.tCFG.TargetCompanyNameList = new string[0];
            }

            if (!VGlobal.tCFG.TargetCompanyNameList.Contains(StringTable.GetString402()))
            {
                List<string> vTargetCompanyNameList = VGlobal.tCFG.TargetCompanyNameList.Where(x => x != StringTable.GetString402()).ToList();
                // The default is appended at the end, so the indexes of the companies already
                // listed do not shift.
                vTargetCompanyNameList.Add(StringTable.GetString402());
                VGlobal.tCFG.TargetCompanyNameList = vTargetCompanyNameList.ToArray();
                // Clearing ItemsSource first makes the combo box drop its old items and read the
                // new array.
                companyBox.ItemsSource = null;
                companyBox.ItemsSource = VGlobal.tCFG.TargetCompanyNameList;
                companyBox.Items.Refresh();
            }

            // A missing or null entry is replaced by a freshly built company.
            if (!VGlobal.tCFG.TargetCompanyDic.ContainsKey(StringTable.GetString402()) || VGlobal.tCFG.TargetCompanyDic[StringTable.GetString402()] == null)
            {
                VGlobal.tCFG.TargetCompanyDic[StringTable.GetString402()] = CreateCompany(StringTable.GetString402());
            }

            return StringTable.GetString402();

        }

        /// <summary>
        /// Builds a company with four fixed kind entries and one voltage per measure target, so
        /// both lists start the same length. The targets are copied from the global list (or a
        /// single fallback entry), so later edits to this company do not change the shared list.
        /// </summary>
        private TargetCompany CreateCompany(string tTargetCompanyName)
        { 
            
            List<string> vDefaultMeasureTargetList = VGlobal.MeasureTargetList != null
                ? VGlobal.MeasureTargetList.ToList()
                : new List<string> { StringTable.GetString32() };

            return new TargetCompany
            {
                Name = tTargetCompanyName,
                KindList = new List<string>
                {
                    StringTable.GetString28(),
                    StringTable.GetString29(),
                    StringTable.GetString30(),
                    StringTable.GetString31()
                },
                MeasureTargetList = vDefaultMeasureTargetList,
                UseVolTageList = vDefaultMeasureTargetList.Select(VoltageForTarget).ToList()
            };
        }
        /// <summary>
        /// Repairs a company's lists in place. Empty targets are refilled from the global list, a
        /// null voltage list is created, the special target is ensured, and voltages are padded to
        /// the target count. Example: with 3 targets and 1 voltage, voltages are derived for the
        /// targets at indexes 1 and 2. A longer voltage list is not trimmed.
        /// </summary>
        private void EnsureMeasureTargets(TargetCompany tTargetCompany)
        {
            if (tTargetCompany.MeasureTargetList == null || tTargetCompany.MeasureTargetList.Count == 0)
            {
                tTargetCompany.MeasureTargetList = VGlobal.MeasureTargetList != null
                    ? VGlobal.MeasureTargetList.ToList()
                    : new List<string> { StringTable.GetString32() };
            }

            if (tTargetCompany.UseVolTageList == null)
            {
                tTargetCompany.UseVolTageList = new List<string>();
            }

            // Runs before the padding loop because it may insert a target, which then also needs a
            // voltage.
            EnsureDefaultMeasureTarget(tTargetCompany);

            // Each pass uses the current voltage count as the index of the first target that has
            // no voltage yet.
            while (tTargetCompany.UseVolTageList.Count < tTargetCompany.MeasureTargetList.Count)
            {
                tTargetCompany.UseVolTageList.Add(VoltageForTarget(tTargetCompany.MeasureTargetList[tTargetCompany.UseVolTageList.Count]));
            }
        }

        /// <summary>
        /// Returns the row of an exact, case-sensitive match. With no match, or a blank value, it
        /// returns -1 when pDefaultSelectFirst is true. Otherwise it reuses the stored
        /// MeasureTargetIndex if that index is in range, else row 0. Example: with 5 targets, no
        /// match and the flag false, a stored index of 2 gives 2 and a stored index of 7 gives 0.
        /// An empty or missing list gives -1.
        /// </summary>
        private int FindMeasureTargetIndex(TargetCompany tTargetCompany, string tMeasureTargetValue, bool pDefaultSelectFirst)
        {
            if (tTargetCompany?.MeasureTargetList == null || tTargetCompany.MeasureTargetList.Count == 0)
            {
                return -1;
            }

            if (!string.IsNullOrWhiteSpace(tMeasureTargetValue))
            {
                int vIndex = tTargetCompany.MeasureTargetList.FindIndex(x => string.Equals(x, tMeasureTargetValue, StringComparison.Ordinal));
                if (vIndex >= 0)
                {
                    return vIndex;
                }

                if (pDefaultSelectFirst)
                {
                    return -1;
                }
            }
            else if (pDefaultSelectFirst)
            {
                return -1;
            }
 
            // ApplyCompanySelection writes the result back into this setting, so the previous row
            // carries over, even from another company, as long as it is in range.
            int vPreferredIndex = VGlobal.tCFG.MeasureTargetIndex;
            if (vPreferredIndex >= 0 && vPreferredIndex < tTargetCompany.MeasureTargetList.Count)
            {
                return vPreferredIndex;
            }

            return 0;
        }

        /// <summary>
        /// Null is treated as empty and surrounding spaces are ignored. A target equal to any of
        /// seven string-table entries gets one voltage string; every other target gets the second.
        /// </summary>
        private string VoltageForTarget(string tMeasureTarget)
        {
            string vMeasureTarget = (tMeasureTarget ?? string.Empty).Trim();

            if (vMeasureTarget == StringTable.GetString32() ||
                vMeasureTarget == StringTable.GetString52() ||
                vMeasureTarget == StringTable.GetString53() ||
                vMeasureTarget == StringTable.GetString54() ||
                vMeasureTarget == StringTable.GetString55() ||
                vMeasureTarget == StringTable.GetString56() ||
                vMeasureTarget == StringTable.GetString51())
            {
                return StringTable.GetString57();
            }

            return StringTable.GetString58();
        }

        /// <summary>
        /// Keeps the string-table entry GetString51 among the targets with voltage GetString57. If
        /// the entry exists, only its paired voltage is reset and nothing is inserted. Otherwise it
        /// is inserted before the first GetString32 target, or at the front. Example: targets [A,
        /// B, P, C], where P is that entry, with four voltages, get the new entry at index 2: [A,
        /// B, new, P, C], and voltage GetString57 also goes in at index 2.
        /// </summary>
        private void EnsureDefaultMeasureTarget(TargetCompany tTargetCompany)
        {
            if (tTargetCompany?.MeasureTargetList == null)
            {
                return;
            }

            int vMeasureTargetNoneIndex = tTargetCompany.MeasureTargetList.FindIndex(x => string.Equals(x, StringTable.GetString51(), StringComparison.Ordinal));

            if (vMeasureTargetNoneIndex >= 0)
            {
                if (tTargetCompany.UseVolTageList != null && vMeasureTargetNoneIndex < tTargetCompany.UseVolTageList.Count)
                {
                    // The paired voltage is overwritten on every call, so this target keeps the
                    // same voltage even if it was edited.
                    tTargetCompany.UseVolTageList[vMeasureTargetNoneIndex] = StringTable.GetString57();
                }

                return;
            }

            int vPolePreferredIndex = tTargetCompany.MeasureTargetList.FindIndex(x => string.Equals(x, StringTable.GetString32(), StringComparison.Ordinal));
            int vInsertIndex = vPolePreferredIndex >= 0 ? vPolePreferredIndex : 0;

            tTargetCompany.MeasureTargetList.Insert(vInsertIndex, StringTable.GetString51());

            if (tTargetCompany.UseVolTageList == null)
            {
                tTargetCompany.UseVolTageList = new List<string>();
            }

            // A shorter voltage list is first padded with the defaults of the targets before the
            // insert point, so the new voltage lands beside its target; for example, with insert
            // index 4 and 2 voltages, two defaults are added and it inserts at 4.
            while (tTargetCompany.UseVolTageList.Count < vInsertIndex)
            {
                tTargetCompany.UseVolTageList.Add(VoltageForTarget(tTargetCompany.MeasureTargetList[tTargetCompany.UseVolTageList.Count]));
            }
            // After the padding loop the count is at least the insert index, so this equals
            // vInsertIndex. Math.Min keeps Insert from going past the end.
            int vSafeUseVoltageInsertIndex = Math.Min(vInsertIndex, tTargetCompany.UseVolTageList.Count);
            tTargetCompany.UseVolTageList.Insert(vSafeUseVoltageInsertIndex, StringTable.GetString57());

        }

        /// <summary>
        /// A stored size outside the range is reset to the default rather than clamped. Example:
        /// 5000 by 700 becomes 1600 by 700. The position is kept only when the top-left corner lies
        /// inside the virtual screen and at least 100 units from its right and bottom edges;
        /// otherwise the window is centred.
        /// </summary>
        private void RestoreWindowBounds()
        {
            double vWindowWidth = VGlobal.tCFG.WindowSize.Item1;
            double vWindowHeight = VGlobal.tCFG.WindowSize.Item2;

            if (vWindowWidth < 800 || vWindowWidth > 3840)         vWindowWidth = 1600;
            if (vWindowHeight < 600 || vWindowHeight > 2160)       vWindowHeight = 1020;

            this.Width = vWindowWidth;
            this.Height = vWindowHeight;

            double vWindowPositionLeft = VGlobal.tCFG.WindowPosition.Item1;
            double vWindowPositionTop = VGlobal.tCFG.WindowPosition.Item2;

            double vVirtualScreenWidth = SystemParameters.VirtualScreenWidth;
            double vVirtualScreenHeight = SystemParameters.VirtualScreenHeight;

            if (vWindowPositionLeft < SystemParameters.VirtualScreenLeft || vWindowPositionLeft > (SystemParameters.VirtualScreenLeft + vVirtualScreenWidth - 100) ||
                vWindowPositionTop < SystemParameters.VirtualScreenTop || vWindowPositionTop > (SystemParameters.VirtualScreenTop + vVirtualScreenHeight - 100))
            {
                // WPF applies WindowStartupLocation only when the window is first shown, so this
                // method has to run before Show for the centring to take effect.
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                this.Left = vWindowPositionLeft;
                this.Top = vWindowPositionTop;
            }
        }

        /// <summary>
        /// Stops the background scan and the folder watcher and clears the thumbnail cache. It
        /// records the selected tree folder as the job folder when that folder still exists, stores
        /// the auto-company check state, and then saves the settings as the last step.
        /// </summary>
        private void SaveSessionOnClosed(object sender, EventArgs e)
        {
            scanCancellation?.Cancel();
            scanCancellation?.Dispose();

            if (folderWatcher != null)
            {
                // Events are switched off before disposal so no handler runs while the window is
                // closing.
                folderWatcher.EnableRaisingEvents = false;
                folderWatcher.Dispose();
                folderWatcher = null;
            }

            thumbnailCache.Clear();

            if (folderTree.SelectedItem is TreeViewItem tItem)
            {
                string vSelectedFolderPath = null;

                // 1) DirectoryInfo로 저장하는 경우
                if (tItem.Tag is DirectoryInfo vDirInfo)
                {
                    vSelectedFolderPath = vDirInfo.FullName;
                }
                // 2) (구버전) 문자열 경로를 저장하던 흔적이 있을 수 있으니 호환
                else if (tItem.Tag is string vPath)
                {
                    vSelectedFolderPath = vPath;
                }

                // A folder that no longer exists is not stored, so the previous job folder path
                // stays.
                if (!string.IsNullOrEmpty(vSelectedFolderPath) && Directory.Exists(vSelectedFolderPath))
                {
                    AppPaths.JobFolderPath = vSelectedFolderPath;
                }
            }

            VGlobal.tCFG.AutoCompanyCheck = autoCompanyCheck.IsChecked == true;

            AppConfigManager.SaveConfiguration();

        }

        private void OnThemeToggle(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new mode is the opposite of the current one, judged only by whether any
                // merged dictionary's source path contains "Dark".
                bool isDark = !Application.Current.Resources.MergedDictionaries.Any(dict =>
                    dict is ResourceDictionary existingDictionary &&
                    existingDictionary.Source != null &&
                    existingDictionary.Source.OriginalString.Contains("Dark"));

                ApplyTheme(isDark);
                VGlobal.tCFG.IsDarkMode = isDark;
            }
            catch (Exception tException)
            {
                MessageBox.Show(StringTable.GetString403() + tException.Message, StringTable.GetString404(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Replaces the colour dictionary. Every merged dictionary whose source contains
        /// "Style_Color" is removed, and the chosen one is inserted. For the toggle to keep
        /// working, both theme paths must contain "Style_Color" so the next call removes them, and
        /// only the dark path may contain "Dark".
        /// </summary>
        public void ApplyTheme(bool isDark)
        {
            try
            {
                var mergedDictionaries = Application.Current.Resources.MergedDictionaries;

                // The matches are copied to a list first because removing items from
                // MergedDictionaries while enumerating it would throw.
                var existingDictionaries = mergedDictionaries
                    .Where(dict => dict is ResourceDictionary existingDictionary &&
                                    existingDictionary.Source != null &&
                                    existingDictionary.Source.OriginalString.Contains("Style_Color"))
                    .ToList();

                foreach (var dict in existingDictionaries)
                {
                    mergedDictionaries.Remove(dict);
                }

                string newDictionaryPath = isDark ? StringTable.GetString406() : StringTable.GetString405();
                ResourceDictionary newDictionary = new ResourceDictionary
                {
                    Source = new Uri(newDictionaryPath, UriKind.RelativeOrAbsolute)
                };

                // Inserted at index 0, so any merged dictionary after it wins on duplicate keys,
                // since WPF searches merged dictionaries from last to first.
                mergedDictionaries.Insert(0, newDictionary);

                UpdateBackground();
                // The inspector fields hold the old theme's brush as a fixed foreground.
                ApplyPlaceholderStyles();
            }
            catch (Exception tException)
            {
                MessageBox.Show(StringTable.GetString407() + tException.Message, StringTable.GetString408(), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void OnToolbarSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 크기가 변경되면 레이아웃을 다시 조정합니다.
            LayoutToolbarButtons();
        }


        /// <summary>
        /// Rebuilds the toolbar on every call. The six buttons go in one centred row when the
        /// border is at least 470 wide, otherwise in two rows. Example: at width 400, row 0 holds
        /// previous, zoom in and fit, and row 1 holds next, zoom out and rotate.
        /// </summary>
        private void LayoutToolbarButtons()
        {
            // toolbarGrid가 초기화되지 않았거나 필수 요소가 없으면 함수를 바로 종료합니다.
            if (toolbarGrid == null || previousButton == null || nextButton == null || zoomInButton == null || zoomOutButton == null || rotateButton == null || fitButton == null || toolbarBorder == null)
            {
                return;
            }

            double borderWidth = toolbarBorder.ActualWidth;

            // Clearing the grid removes the old stack panels, but the buttons are still their
            // children. A WPF element can have only one logical parent, so the buttons are
            // detached below before being added again.
            toolbarGrid.Children.Clear();
            toolbarGrid.RowDefinitions.Clear();

            if (borderWidth >= 470)
            {
                StackPanel SP2 = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5) };

                RemoveButtonFromParent(previousButton);
                RemoveButtonFromParent(nextButton);
                RemoveButtonFromParent(zoomInButton);
                RemoveButtonFromParent(zoomOutButton);
                RemoveButtonFromParent(rotateButton);
                RemoveButtonFromParent(fitButton);

                SP2.Children.Add(previousButton);
                SP2.Children.Add(nextButton);
                SP2.Children.Add(zoomInButton);
                SP2.Children.Add(zoomOutButton);
                SP2.Children.Add(fitButton);
                SP2.Children.Add(rotateButton);

                toolbarGrid.Children.Add(SP2);
            }

            else
            {
                // Two auto-height rows hold the two stack panels placed with Grid.SetRow.
                toolbarGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                toolbarGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                StackPanel SP1 = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5) };
                Grid.SetRow(SP1, 0);

                StackPanel SP2 = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5) };
                Grid.SetRow(SP2, 1);

                RemoveButtonFromParent(previousButton);
                RemoveButtonFromParent(nextButton);
                RemoveButtonFromParent(zoomInButton);
                RemoveButtonFromParent(zoomOutButton);
                RemoveButtonFromParent(rotateButton);
                RemoveButtonFromParent(fitButton);

                SP1.Children.Add(previousButton);
                SP1.Children.Add(zoomInButton);
                SP1.Children.Add(fitButton);

                SP2.Children.Add(nextButton);
                SP2.Children.Add(zoomOutButton);
                SP2.Children.Add(rotateButton);


                toolbarGrid.Children.Add(SP1);
                toolbarGrid.Children.Add(SP2);

            }
        }
        // 헬퍼 메서드: 버튼을 부모로부터 안전하게 분리합니다.
        private void RemoveButtonFromParent(Button button)
        {
            if (button == null) return;
            // Only Panel parents are handled; a button inside any other kind of container stays
            // attached.
            if (button.Parent is Panel parentPanel)
            {
                parentPanel.Children.Remove(button);
            }
        }

        /// <summary>
        /// Expands every ancestor, asks WPF to bring the item into view, and then scrolls it to the
        /// top of the tree's viewport. The message is shown, and no scrolling happens, when the
        /// item is still not visible.
        /// </summary>
        private void BringItemIntoView(TreeView tTreeView, TreeViewItem tItem)
        {
            if (tItem == null || tTreeView == null)
            {
                return;
            }

            // 상위 항목을 모두 펼칩니다.
            for (TreeViewItem vParentItem = tItem.Parent as TreeViewItem; vParentItem != null; vParentItem = vParentItem.Parent as TreeViewItem)
            {
                if (!vParentItem.IsExpanded)
                {
                    vParentItem.IsExpanded = true;
                }
            }

            tItem.BringIntoView();

            ScrollViewer vScrollViewer = FindVisualChild<ScrollViewer>(tTreeView);
            if (vScrollViewer == null)
            {
                return;
            }

            if (!tItem.IsVisible)
            {
                MessageBox.Show(StringTable.GetString409(), StringTable.GetString282(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The offset is the item's top relative to the tree's top-left corner. Adding it to
            // the current offset moves the item to the top. Example: an offset of 300 and an item
            // at y=120 scroll to 420.
            Point vItemOffset = tItem.TransformToAncestor(tTreeView).Transform(new Point(0, 0));
            vScrollViewer.ScrollToVerticalOffset(vScrollViewer.VerticalOffset + vItemOffset.Y);
        }

        /// <summary>
        /// Depth-first search that tests each child before descending into it and returns the first
        /// match, or null if there is none. The parent itself is never tested.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject tParent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(tParent); i++)
            {
                DependencyObject vChild = VisualTreeHelper.GetChild(tParent, i);

                if (vChild is T vFound)
                {
                    return vFound;
                }

                T vDescendant = FindVisualChild<T>(vChild);
                if (vDescendant != null)
                {
                    return vDescendant;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Rebuilds the tree from scratch with the desktop folder first, under a string-table
        /// header, followed by each drive that reports ready. A failure while resolving the desktop
        /// is ignored so the drives are still listed.
        /// </summary>
        private void PopulateFolderTree()
        {
            folderTree.Items.Clear();

            // 1) 바탕화면(Desktop) 폴더 경로
            try
            {
                // 바탕화면(일반 데스크톱) 경로
                string vDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

                if (!string.IsNullOrEmpty(vDesktopPath) && Directory.Exists(vDesktopPath))
                {
                    TreeViewItem vDesktopItem = CreateFolderItem(new DirectoryInfo(vDesktopPath));
                    vDesktopItem.Header = StringTable.GetString410();

                    folderTree.Items.Add(vDesktopItem);
                }
            }
            catch (Exception)
            {
                // 바탕화면 경로 조회/접근 실패 시 무시하고 드라이브만 표시
            }

            // 2) 드라이브(PC) 영역
            foreach (DriveInfo vDrive in DriveInfo.GetDrives())
            {
                if (vDrive.IsReady)
                {
                    folderTree.Items.Add(CreateFolderItem(new DirectoryInfo(vDrive.Name)));
                }                    
            }
        }
        /// <summary>
        /// The clicked item is selected first because the menu handlers act on
        /// folderTree.SelectedItem rather than on the menu's own target. The menu is built once per
        /// item and reused afterwards.
        /// </summary>
        private void OnTreeItemRightClick(object sender, MouseButtonEventArgs e)
        {
            // 오른쪽 버튼으로 클릭한 TreeViewItem을 선택하도록 합니다.
            if (sender is TreeViewItem item)
            {
                item.IsSelected = true;
                item.Focus(); // 포커스도 가져오는 것이 좋습니다.
                e.Handled = true; // 상위 항목으로 올라가 선택을 바꾸지 않도록

                // ContextMenu가 없으면 새로 생성하여 할당합니다.
                if (item.ContextMenu == null)
                {
                    ContextMenu tContextMenu = new ContextMenu();

                    MenuItem tAddFolder = new MenuItem { Header = StringTable.GetString411() };
                    tAddFolder.Click += OnCreateFolderClick;

                    MenuItem tRenameFolder = new MenuItem { Header = StringTable.GetString412() };
                    tRenameFolder.Click += OnRenameFolderClick;

                    MenuItem tDeleteFolder = new MenuItem { Header = StringTable.GetString413() };
                    tDeleteFolder.Click += OnDeleteFolderClick;

                    MenuItem tZipJpgFiles = new MenuItem { Header = StringTable.GetString414() };
                    tZipJpgFiles.Click += Folder_Open7zipFiles_Click;

                    MenuItem tZipFolder = new MenuItem { Header = StringTable.GetString415() };
                    tZipFolder.Click += Folder_Open7zipProjectFiles_Click;

                    MenuItem tOpenInExplorer = new MenuItem { Header = StringTable.GetString416() };
                    tOpenInExplorer.Click += Folder_OpenFileInExplorer_Click;

                    tContextMenu.Items.Add(tAddFolder);
                    tContextMenu.Items.Add(tRenameFolder);
                    tContextMenu.Items.Add(new Separator());
                    tContextMenu.Items.Add(tZipJpgFiles);
                    tContextMenu.Items.Add(tZipFolder);
                    tContextMenu.Items.Add(tOpenInExplorer);
                    tContextMenu.Items.Add(new Separator());
                    tContextMenu.Items.Add(tDeleteFolder);

                    item.ContextMenu = tContextMenu;
                }
            }
        }

        /// <summary>
        /// Needs a selected item with a DirectoryInfo tag. The new folder is created under that
        /// path, and an existing folder with the same name is reported instead of reused.
        /// </summary>
        private void OnCreateFolderClick(object sender, RoutedEventArgs e)
        {
            TreeViewItem tSelectedItem = folderTree.SelectedItem as TreeViewItem;
            if (tSelectedItem == null || !(tSelectedItem.Tag is DirectoryInfo tParentDir))
            {
                MessageBox.Show(StringTable.GetString417(), StringTable.GetString270(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            FolderInputDialog tDialog = new FolderInputDialog(
                StringTable.GetString411(),
                StringTable.GetString418(),
                StringTable.GetString419())
            { Owner = this };

            if (tDialog.ShowDialog() == true)
            {
                string tFolderName = tDialog.ResultText;
                string tNewFolderPath = Path.Combine(tParentDir.FullName, tFolderName);

                try
                {
                    if (Directory.Exists(tNewFolderPath))
                    {
                        MessageBox.Show(StringTable.GetString420(), StringTable.GetString421(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    DirectoryInfo tNewDirectoryInfo = Directory.CreateDirectory(tNewFolderPath);

                    // When the only child is a string, the item's children are not folder items
                    // yet, so the item is only expanded rather than having a new item added beside
                    // the string.
                    if (tSelectedItem.Items.Count == 1 && tSelectedItem.Items[0] is string)
                    {
                        tSelectedItem.IsExpanded = true;
                    }
                    else
                    {
                        TreeViewItem tNewFolderItem = CreateFolderItem(tNewDirectoryInfo);
                        tSelectedItem.Items.Add(tNewFolderItem);
                        tSelectedItem.IsExpanded = true;
                        // Cast requires every child to be a TreeViewItem. Sorting is by header
                        // text with the default string comparison.
                        List<TreeViewItem> tItems = tSelectedItem.Items.Cast<TreeViewItem>().OrderBy(t => t.Header.ToString()).ToList();

                        // The collection is emptied and refilled in sorted order, so the new
                        // folder lands in place among its siblings.
                        tSelectedItem.Items.Clear();

                        foreach (var item in tItems)
                        {
                            tSelectedItem.Items.Add(item);
                        }
                        tNewFolderItem.IsSelected = true;
                        tNewFolderItem.Focus();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(StringTable.GetString422() + ex.Message, StringTable.GetString282(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Root folders such as drives have no parent and are refused. If the job folder is the
        /// renamed folder or lies inside it, its path is rebased and the view is reset and
        /// reloaded. Example: renaming D:\Work\A to D:\Work\B turns a job folder of D:\Work\A\2
        /// into D:\Work\B\2.
        /// </summary>
        private void OnRenameFolderClick(object sender, RoutedEventArgs e)
        {
            TreeViewItem tSelectedItem = folderTree.SelectedItem as TreeViewItem;
            if (tSelectedItem == null || !(tSelectedItem.Tag is DirectoryInfo tDirInfo))
            {
                return;
            }
            if (tDirInfo.Parent == null)
            {
                MessageBox.Show(StringTable.GetString423(), StringTable.GetString270(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            FolderInputDialog tDialog = new FolderInputDialog(
                StringTable.GetString424(),
                StringTable.GetString425(),
                tDirInfo.Name)
            { Owner = this };

            if (tDialog.ShowDialog() == true)
            {
                string vNewFolderName = tDialog.ResultText;
                // The comparison is ordinal, so a name that differs from the current one only in
                // letter case is not treated as unchanged.
                if (vNewFolderName.Equals(tDirInfo.Name))
                {
                    return;
                }

                string vOldPath = tDirInfo.FullName;
                string vNewPath = Path.Combine(tDirInfo.Parent.FullName, vNewFolderName);

                try
                {
                    if (Directory.Exists(vNewPath))
                    {
                        MessageBox.Show(StringTable.GetString420(), StringTable.GetString426(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    // 현재 열린 이미지가 변경될 폴더에 있으면 닫기
                    if (VGlobal.SelectdTImage != null && !string.IsNullOrEmpty(VGlobal.SelectdTImage.FullFilePath) && VGlobal.SelectdTImage.FullFilePath.StartsWith(vOldPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        CloseDisplayedImage();
                    }

                    // 폴더 이름 변경
                    Directory.Move(vOldPath, vNewPath);

                    tSelectedItem.Header = vNewFolderName;
                    tSelectedItem.Tag = new DirectoryInfo(vNewPath);

                    UpdateChildFolderTags(tSelectedItem, vOldPath, vNewPath);

                    // The job-path check compares whole folder names, so a sibling folder whose
                    // name begins with the old folder's name does not match. Only the leading old
                    // path is replaced.
                    if ((AppPaths.JobFolderPath + Path.DirectorySeparatorChar).StartsWith(vOldPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        // Substring keeps whatever follows the old path, for example "\2", and
                        // attaches it to the new path.
                        string vNewJobPath = vNewPath + AppPaths.JobFolderPath.Substring(vOldPath.Length);
                        AppPaths.JobFolderPath = vNewJobPath;
                        pathTextBlock.Text = vNewJobPath;
                        thumbnails.Clear();
                        ClearDisplay();
                        ResetMeasurementFields(false);
                        ClearBackgrounds();
                        AppSession.OpenErrorFileList.Clear();
                        CloseDisplayedImage();

                        // The selection handler is called directly with the renamed item as the
                        // new value, so the rebased job folder is loaded again.
                        OnSelectedFolderChanged(folderTree, new RoutedPropertyChangedEventArgs<object>(null, tSelectedItem));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(StringTable.GetString427() + ex.Message, StringTable.GetString282(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        //  경로 갱신을 위한 재귀 함수
        private void UpdateChildFolderTags(TreeViewItem parentItem, string oldParentPath, string newParentPath)
        {
            // Rewrites each descendant's DirectoryInfo by text replacement, for example
            // D:\Work\A\x becoming D:\Work\B\x. Children that are not TreeViewItems are skipped.
            foreach (var child in parentItem.Items)
            {
                if (child is TreeViewItem childItem && childItem.Tag is DirectoryInfo childDir)
                {
                    childItem.Tag = new DirectoryInfo(childDir.FullName.Replace(oldParentPath, newParentPath));
                    UpdateChildFolderTags(childItem, oldParentPath, newParentPath);
                }
            }
        }

        /// <summary>
        /// Roots are refused, and confirmation defaults to No. The displayed image is closed if it
        /// lies inside the folder, the folder is deleted with its contents, and job state is
        /// cleared when the job folder was the deleted folder or lay inside it. The tree item is
        /// removed last.
        /// </summary>
        private void OnDeleteFolderClick(object sender, RoutedEventArgs e)
        {
            TreeViewItem tSelectedItem = folderTree.SelectedItem as TreeViewItem;
            if (tSelectedItem == null || !(tSelectedItem.Tag is DirectoryInfo tDirInfo))
            {
                return;
            }
            if (tDirInfo.Parent == null)
            {
                MessageBox.Show(StringTable.GetString428(), StringTable.GetString270(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (MessageBox.Show(this, StringTable.GetString429() + tDirInfo.Name + StringTable.GetString430(),
                                 StringTable.GetString431(), MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                string vFolderPath = tDirInfo.FullName;
                try
                {
                    // 현재 열린 이미지가 삭제될 폴더에 있으면 닫기
                    if (VGlobal.SelectdTImage != null && !string.IsNullOrEmpty(VGlobal.SelectdTImage.FullFilePath) && VGlobal.SelectdTImage.FullFilePath.StartsWith(vFolderPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        CloseDisplayedImage();
                    }

                    // The recursive flag deletes everything inside the folder; without it a
                    // non-empty folder would throw.
                    Directory.Delete(vFolderPath, true);

                    if ((AppPaths.JobFolderPath + Path.DirectorySeparatorChar).StartsWith(vFolderPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        AppPaths.JobFolderPath = string.Empty;
                        scanCancellation?.Cancel();
                        thumbnails.Clear();
                        ClearDisplay();
                        ResetMeasurementFields(false);
                        ClearBackgrounds();
                        pathTextBlock.Text = StringTable.GetString96();
                    }

                    // Returns the parent TreeViewItem, or the TreeView itself for a top-level
                    // item, so both cases are removed the same way.
                    ItemsControl tParentItem = ItemsControl.ItemsControlFromItemContainer(tSelectedItem);
                    if (tParentItem != null)
                    {
                        tParentItem.Items.Remove(tSelectedItem);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(StringTable.GetString432() + ex.Message, StringTable.GetString282(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // ============== 폴더 감시 기능 ==============
        private void WatchJobFolder(string path)
        {
            // Any previous watcher is stopped, unsubscribed and disposed before a new one is made,
            // so at most one watcher is active. An empty or missing path leaves none. Only
            // creation, deletion and rename in the folder itself are handled, not changes in
            // subfolders, and any error is swallowed.
            try
            {
                if (folderWatcher != null)
                {
                    folderWatcher.EnableRaisingEvents = false;
                    folderWatcher.Created -= OnFolderChanged;
                    folderWatcher.Deleted -= OnFolderChanged;
                    folderWatcher.Renamed -= OnFolderRenamed;
                    folderWatcher.Dispose();
                    folderWatcher = null;
                }

                if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) return;

                folderWatcher = new FileSystemWatcher();
                folderWatcher.Path = path;
                folderWatcher.Filter = StringTable.GetString433(); 
                folderWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
                folderWatcher.IncludeSubdirectories = false;

                folderWatcher.Created += OnFolderChanged;
                folderWatcher.Deleted += OnFolderChanged;
                folderWatcher.Renamed += OnFolderRenamed;

                folderWatcher.EnableRaisingEvents = true;
            }
            catch (Exception) { }
        }

    }
}
