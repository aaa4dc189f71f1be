/*
 * Keeps the report settings in VGlobal.tCFG in step with a JSON file in the application folder. At
 * startup, LoadConfiguration tries the JSON file, then the previous-save and yesterday backups,
 * then a legacy INI file, and falls back to normalized defaults if none of these can be used.
 * Every JSON read goes through LoadConfigFromPath, which checks a separate object, swaps it in,
 * normalizes it and pushes the folder paths and the duplex flag to AppPaths and AppOutputOptions.
 * Saving compares the file's write time with LastConfigFileTimeUtc to pick up outside edits,
 * copies the file to backups, then writes through a temporary file. Normalization fills in missing
 * values and copies the selected company's lists onto the top-level fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows;
using App.Resources;
using Reporting;

namespace TaskReport
{
    /// <summary>
    /// [UTF-8判定: あ]
    /// 再起動後に引き継ぐ設定をJson形式で保存するための管理クラスです。
    /// 設定はアプリのフォルダへ保存し、未設定項目には初期値を補います。
    /// </summary>
    public static class AppConfigManager
    {
        /// <summary>
        /// [UTF-8判定: あ]
        /// アプリが最後に読み書きした設定ファイルの更新時刻(UTC)です。
        /// 保存前に、他アプリによる設定ファイルの編集を検知するために使います。
        /// </summary>
        private static DateTime LastConfigFileTimeUtc = default;
        /// <summary>
        /// [UTF-8判定: あ]
        /// 現行のJson形式設定ファイルのパスです。
        /// </summary>
        private static string JsonConfigPath => Path.Combine(AppPaths.CurrentDirectory, StringTable.GetString1());
        /// <summary>
        /// [UTF-8判定: あ]
        /// 旧版INIファイルのパスです。
        /// </summary>
        private static string LegacyConfigPath => Path.Combine(AppPaths.CurrentDirectory, StringTable.GetString2());
        /// <summary>
        /// [UTF-8判定: あ]
        /// 前回保存時点の設定を保持するJSONバックアップのパスです。
        /// </summary>
        private static string PreviousJsonBackupPath => Path.Combine(AppPaths.CurrentDirectory, StringTable.GetString3());
        /// <summary>
        /// [UTF-8判定: あ]
        /// 前日の日付を名前に含むJSONバックアップのパスです。
        /// </summary>
        private static string YesterdayJsonBackupPath => Path.Combine(AppPaths.CurrentDirectory, string.Format(StringTable.GetString4(), DateTime.Today.AddDays(-1)));
        /// <summary>
        /// [UTF-8判定: あ]
        /// アプリ起動時に設定を読み込みます。読み込めない場合はバックアップ、旧版INIファイルの順に復元を試み、
        /// いずれも使えない場合は初期値で補います。
        /// </summary>
        public static void LoadConfiguration()
        {
            // A false result with an empty message means no JSON file exists. A non-empty message
            // means the file exists but could not be used. The next steps depend on this
            // difference.
            if (LoadJsonConfig(out string loadErrorMessage)) { return; }
            // Backups are tried only when the JSON file was present but broken. On a first run
            // with no JSON file, this step is skipped and the INI migration is tried next.
            if (!string.IsNullOrWhiteSpace(loadErrorMessage) && TryRestoreBackupConfig(loadErrorMessage)) { return; }
            // This step is reached when the JSON file is missing, or when it and both backups
            // failed. MigrateLegacyIniConfig returns false when no INI file exists, so a fresh
            // install falls through to the defaults below.
            if (MigrateLegacyIniConfig())
            {
                // A successful migration shows its own notice. This extra notice is added only
                // when a broken JSON file was passed over on the way to the INI file.
                if (!string.IsNullOrWhiteSpace(loadErrorMessage))
                {
                    ShowConfigNotice(StringTable.GetString5(), StringTable.GetString6() + Path.GetFileName(JsonConfigPath) + StringTable.GetString7() + loadErrorMessage);
                }
                return;
            }

            // Whatever object VGlobal.tCFG already holds is kept; a new one is created only when
            // it is still null. ApplyLoadedConfiguration then fills every missing value with its
            // default.
            if (VGlobal.tCFG == null) { VGlobal.tCFG = new TReportConfig(); }
            ApplyLoadedConfiguration();
            // This notice tells the user that defaults are in use because the existing JSON file,
            // its backups and any INI file all failed.
            if (!string.IsNullOrWhiteSpace(loadErrorMessage))
            {
                ShowConfigNotice(StringTable.GetString8(), StringTable.GetString9() + Path.GetFileName(JsonConfigPath) + StringTable.GetString7() + loadErrorMessage);
            }
        }

        /// <summary>
        /// [UTF-8判定: あ]
        /// アプリ終了時などにVGlobalの内容をJson形式で保存します。
        /// 前回の読み書き後に他アプリが設定ファイルを編集していた場合はその内容を取り込み、読み込めない場合は保存を中止します。
        /// 保存前に前回分・前日分のバックアップを作成し、それ以外の自動バックアップを削除します。
        /// </summary>
        public static void SaveConfiguration()
        {
            // Nothing is written until some load or fallback has created a configuration.
            if (VGlobal.tCFG == null) { return; }

            // PrepareConfigForSave returns false only when another program changed the file and
            // the changed file cannot be read. Stopping here leaves that file as it is.
            if (!PrepareConfigForSave()) { return; }

            // The live folder paths and duplex flag are copied into tCFG before normalizing and
            // serializing, so the file gets the values currently in use. If PrepareConfigForSave
            // just reloaded the file, AppPaths already holds the reloaded values.
            PreserveFolderPathsBeforeSave();
            NormalizeConfiguration();
            // Writes a debug summary of the configuration that is about to be saved.
            ReportFormatter.TraceDebug(ReportFormatter.BuildReportSummary("설정 저장", VGlobal.tCFG));

            try
            {
                // The backups are copied from the file still on disk, before it is overwritten. So
                // the previous-save backup holds the last saved state, not the one being written
                // now.
                RotateBackupConfigFilesIfNeeded();
                // Serializes with the same options used for reading, so fields and unescaped text
                // come back the same way on the next load.
                WriteConfigJson(JsonSerializer.Serialize(VGlobal.tCFG, CreateJsonOptions()));
            }
            catch (Exception exception)
            {
                // Serialization and write failures are shown to the user. Backup failures are
                // silently ignored inside RotateBackupConfigFilesIfNeeded and do not reach this
                // handler.
                ShowConfigNotice(StringTable.GetString37(), JsonConfigPath + StringTable.GetString7() + exception.Message);
            }
        }

        /// <summary>
        /// [UTF-8判定: あ]
        /// JSON設定ファイルを読み込みます。ファイルが無い場合はfalseを返し、読み込めない場合は理由を返します。
        /// </summary>
        private static bool LoadJsonConfig(out string errorMessage)
        {
            // The message starts empty so that the missing-file case returns false with no reason,
            // which LoadConfiguration uses to skip the backup restore.
            errorMessage = string.Empty;
            if (!File.Exists(JsonConfigPath)) { return false; }

            // Reading the main file also records its write time, which the next save uses to
            // detect outside edits.
            return LoadConfigFromPath(JsonConfigPath, StringTable.GetString10(), out errorMessage);
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 現在のJSONが読み込めない場合、前回保存分、前日分の順にバックアップからの自動復元を試みます。
        /// 復元できた場合はその内容で設定ファイルを保存し直して通知します。
        /// </summary>
        private static bool TryRestoreBackupConfig(string currentErrorMessage)
        {
            (string Path, string Snapshot, string Label)[] backups =
            [
                (PreviousJsonBackupPath, StringTable.GetString11(), StringTable.GetString12()),
                (YesterdayJsonBackupPath, StringTable.GetString13(), StringTable.GetString14())
            ];

            // The backups are tried in array order: the previous save first, then yesterday's
            // copy. The first one that loads wins.
            List<string> unavailableBackupMessages = [];
            foreach (var (Path, Snapshot, Label) in backups)
            {
                // A missing backup is skipped and the next one is tried.
                if (!File.Exists(Path)) { unavailableBackupMessages.Add(Label + StringTable.GetString15()); continue; }
                if (LoadConfigFromPath(Path, Snapshot, out string restoreErrorMessage))
                {
                    // Writes the restored settings back to the main JSON file so the next startup
                    // reads them directly. It skips the outside-edit check and the backup rotation
                    // that SaveConfiguration performs.
                    SaveCurrentConfigSilently();
                    // The notice names the backup that was used and includes the original load
                    // error of the main file.
                    ShowConfigNotice(StringTable.GetString5(), StringTable.GetString16() + Label + StringTable.GetString17() + System.IO.Path.GetFileName(JsonConfigPath) + StringTable.GetString7() + currentErrorMessage + StringTable.GetString18() + System.IO.Path.GetFileName(Path) + StringTable.GetString19());
                    return true;
                }
                unavailableBackupMessages.Add(Label + StringTable.GetString20() + restoreErrorMessage);
            }
            // This is reached when neither backup exists or loads. A failed attempt never assigns
            // VGlobal.tCFG, so the settings are the same as before this method ran.
            return false;
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 指定ファイルを一時的なTReportConfigへ読み込み、成功した場合だけVGlobalの設定を置き換えます。
        /// 読み込みに失敗しても現行設定は変更しません。
        /// </summary>
        private static bool LoadConfigFromPath(string configPath, string snapshotName, out string errorMessage)
        {
            // On success the message stays empty. On each failure path it is set before returning
            // false.
            errorMessage = string.Empty;
            try
            {
                // File.ReadAllText skips a UTF-8 byte order mark, so files written with a BOM by
                // WriteConfigJson read back cleanly.
                string jsonText = File.ReadAllText(configPath, Encoding.UTF8);
                // An empty or whitespace-only file counts as a load error, not as a missing file,
                // so LoadConfiguration will try the backups.
                if (string.IsNullOrWhiteSpace(jsonText)) { errorMessage = StringTable.GetString21(); return false; }
                // An object with no properties, such as {}, is also an error instead of loading as
                // an all-default configuration. Text that is not valid JSON throws here and the
                // parser's message becomes the error.
                if (IsEmptyJsonObject(jsonText)) { errorMessage = StringTable.GetString22(); return false; }

                // Deserializes into a new object so that nothing changes in VGlobal.tCFG until
                // every check has passed. The JSON literal null produces null and is caught on the
                // next line.
                TReportConfig? restored = JsonSerializer.Deserialize<TReportConfig>(jsonText, CreateJsonOptions());
                if (restored == null) { errorMessage = StringTable.GetString23(); return false; }

                // JSONに直接書かれた会社・計測対象の配列を会社設定へ反映する
                ApplyTopLevelCompanyArrays(jsonText, restored);
                // The swap into the shared configuration happens only after deserialization and
                // the company overlay have succeeded.
                VGlobal.tCFG = restored;
                // Normalizes the new object and pushes its folder paths and duplex flag to the
                // application.
                ApplyLoadedConfiguration();
                // The write time is recorded only when this is the main JSON file. Loading from a
                // backup leaves the timestamp unchanged.
                RefreshLastConfigFileTime(configPath);
                return true;
            }
            catch (Exception exception)
            {
                // Any exception while reading or parsing becomes the error text shown by the
                // caller, and the current settings stay in place.
                errorMessage = exception.Message;
                return false;
            }
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// バックアップ復元を含めて、設定ファイルに関する通知をメッセージボックスで表示します。
        /// </summary>
        private static void ShowConfigNotice(string title, string message)
        {
            // Any exception from the message box is ignored, so showing a notice can never stop a
            // load or a save.
            try { MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning); }
            catch (Exception) { }
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 現在のVGlobalの設定を設定ファイルへ保存します。失敗しても通知しません。
        /// </summary>
        private static void SaveCurrentConfigSilently()
        {
            // Writes tCFG exactly as it is. It does not check for outside edits, copy folder paths
            // back from AppPaths or rotate backups. Any exception, including one from
            // WriteConfigJson, is swallowed.
            try
            {
                if (VGlobal.tCFG == null) { return; }
                WriteConfigJson(JsonSerializer.Serialize(VGlobal.tCFG, CreateJsonOptions()));
            }
            catch (Exception) { }
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// JSON文書に直接書かれた会社名・計測対象・電圧使用・区分の配列を、デシリアル化後のTReportConfigの会社設定へ反映します。
        /// </summary>
        private static void ApplyTopLevelCompanyArrays(string jsonText, TReportConfig loadedConfig)
        {
            // If the document cannot be parsed, the exception is swallowed and the deserialized
            // object is kept without this overlay.
            try
            {
                using JsonDocument document = JsonDocument.Parse(jsonText);
                JsonElement root = document.RootElement;
                // A root that is not a JSON object is ignored.
                if (root.ValueKind != JsonValueKind.Object) { return; }

                bool isNormalized = false;
                // Each of the four arrays is read by a property name from the string table. An
                // array that is missing, or that has no string elements, comes back as null and
                // counts as absent.
                string[]? deserializedNames = GetStringArrayProperty(root, StringTable.GetString24());
                string[]? deserializedMeasureTargetList = GetStringArrayProperty(root, StringTable.GetString25());
                var deserializedUseVolTageList = GetStringListProperty(root, StringTable.GetString26());
                var deserializedTargetCompanyKindList = GetStringListProperty(root, StringTable.GetString27());
                // Deserialization may leave the dictionary null; it is created so the lookups
                // below can index into it.
                loadedConfig.TargetCompanyDic ??= [];

                // A top-level name array replaces the name list. Companies that are already in the
                // dictionary keep their entry; only missing or null entries are built from the
                // top-level arrays, or from the defaults when an array is absent.
                if (deserializedNames != null && deserializedNames.Length > 0)
                {
                    loadedConfig.TargetCompanyNameList = deserializedNames;
                    foreach (string companyName in deserializedNames)
                    {
                        // Blank names stay in the name list but get no dictionary entry.
                        if (string.IsNullOrWhiteSpace(companyName)) { continue; }
                        if (!loadedConfig.TargetCompanyDic.ContainsKey(companyName) || loadedConfig.TargetCompanyDic[companyName] == null)
                        {
                            loadedConfig.TargetCompanyDic[companyName] = new TargetCompany
                            {
                                Name = companyName,
                                KindList = deserializedTargetCompanyKindList != null && deserializedTargetCompanyKindList.Count > 0 ? [.. deserializedTargetCompanyKindList] : [StringTable.GetString28()
                                , StringTable.GetString29()
                                , StringTable.GetString30()
                                , StringTable.GetString31()],
                                MeasureTargetList = deserializedMeasureTargetList != null && deserializedMeasureTargetList.Length > 0 ? [.. deserializedMeasureTargetList] : [StringTable.GetString32()],
                                UseVolTageList = deserializedUseVolTageList != null && deserializedUseVolTageList.Count > 0 ? [.. deserializedUseVolTageList] : null
                            };
                            isNormalized = true;
                        }
                    }
                }

                // Top-level measure-target or voltage arrays also replace the lists of the current
                // company. The kind array is applied only inside this block, so a kind array alone
                // does not change an existing company.
                if ((deserializedMeasureTargetList != null && deserializedMeasureTargetList.Length > 0) || (deserializedUseVolTageList != null && deserializedUseVolTageList.Count > 0))
                {
                    // The current company is the one at SelectTargetCompanyNameIndex in the name
                    // list. For example, with names [A, B] and index 1, company B receives the
                    // arrays, and it is created with defaults first if it has no entry.
                    TargetCompany? currentCompany = GetOrCreateCurrentCompany(loadedConfig);
                    if (currentCompany != null)
                    {
                        if (deserializedMeasureTargetList != null && deserializedMeasureTargetList.Length > 0)
                        {
                            // The spread makes a new list, so the current company does not share
                            // its list with companies created above.
                            currentCompany.MeasureTargetList = [.. deserializedMeasureTargetList];
                            isNormalized = true;
                        }
                        if (deserializedUseVolTageList != null && deserializedUseVolTageList.Count > 0)
                        {
                            currentCompany.UseVolTageList = [.. deserializedUseVolTageList];
                            isNormalized = true;
                        }
                        if (deserializedTargetCompanyKindList != null && deserializedTargetCompanyKindList.Count > 0)
                        {
                            currentCompany.KindList = [.. deserializedTargetCompanyKindList];
                            isNormalized = true;
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 選択中の会社設定を取得します。会社設定が無い場合は既定の会社設定を作成します。
        /// </summary>
        private static TargetCompany? GetOrCreateCurrentCompany(TReportConfig config)
        {
            // The dictionary may be null after deserialization; it is created here so the indexing
            // below works.
            config.TargetCompanyDic ??= [];
            string? currentCompanyName = null;
            if (config.TargetCompanyNameList != null && config.TargetCompanyNameList.Length > 0)
            {
                int companyIndex = config.SelectTargetCompanyNameIndex;
                // An out-of-range index falls back to the first name, without writing back. For
                // example, index 5 with two names selects the name at index 0.
                if (companyIndex < 0 || companyIndex >= config.TargetCompanyNameList.Length) { companyIndex = 0; }
                currentCompanyName = config.TargetCompanyNameList[companyIndex];
            }

            // The indexed name may be blank. In that case, the first key in the dictionary's
            // enumeration order is used instead.
            if (string.IsNullOrWhiteSpace(currentCompanyName))
            {
                foreach (string companyName in config.TargetCompanyDic.Keys)
                {
                    currentCompanyName = companyName;
                    break;
                }
            }
            // The last resort is the default company name from the string table.
            if (string.IsNullOrWhiteSpace(currentCompanyName)) { currentCompanyName = StringTable.GetString33(); }

            // A missing or null entry is replaced with a default company, so the value returned
            // below is the stored dictionary entry.
            if (!config.TargetCompanyDic.ContainsKey(currentCompanyName) || config.TargetCompanyDic[currentCompanyName] == null)
            {
                config.TargetCompanyDic[currentCompanyName] = CreateDefaultTargetCompany(currentCompanyName);
            }
            return config.TargetCompanyDic[currentCompanyName];
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 文字列配列プロパティを読み込みます。プロパティや文字列要素が無い場合はnullを返します。
        /// </summary>
        private static string[]? GetStringArrayProperty(JsonElement root, string propertyName)
        {
            // Returns null when the property is absent or is not an array.
            if (!root.TryGetProperty(propertyName, out JsonElement property) || property.ValueKind != JsonValueKind.Array) { return null; }

            var list = new List<string>();
            foreach (JsonElement element in property.EnumerateArray())
            {
                // Elements that are not strings are dropped. For example, ["a", 1, "b"] yields
                // ["a", "b"], while [1, 2] yields no strings and returns null.
                if (element.ValueKind == JsonValueKind.String) { list.Add(element.GetString() ?? string.Empty); }
            }

            // An array with no string elements is treated like a missing property.
            return list.Count > 0 ? [.. list] : null;
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 文字列配列プロパティを可変リストとして読み込みます。
        /// </summary>
        private static List<string>? GetStringListProperty(JsonElement root, string propertyName)
        {
            // Applies the same null rule as the array reader, but returns a new List that callers
            // can change.
            string[]? values = GetStringArrayProperty(root, propertyName);
            return values == null ? null : [.. values];
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 既定の区分・計測対象と、計測対象ごとの初期電圧使用フラグを持つ会社設定を作成します。
        /// </summary>
        private static TargetCompany CreateDefaultTargetCompany(string name)
        {
            // Copies the global measure-target list when it exists, or uses a single default
            // target, so the new company never shares the global list.
            List<string> measureTargetList = [.. VGlobal.MeasureTargetList ?? [StringTable.GetString32()]];
            List<string> useVolTageList = [];
            // Builds one flag per target in the same order, so flag n belongs to target n.
            useVolTageList.AddRange(CreateDefaultVoltageUsageFlagList(measureTargetList));
            return new TargetCompany
            {
                Name = name,
                KindList = [StringTable.GetString28(), StringTable.GetString29(), StringTable.GetString30(), StringTable.GetString31()],
                MeasureTargetList = measureTargetList,
                UseVolTageList = useVolTageList
            };
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 保存前に、設定ファイルが前回の読み書き後に他アプリで更新されていないかを確認します。
        /// 更新されていた場合はその内容を読み込んで通知し、読み込めない場合は保存を中止します。
        /// </summary>
        /// <returns>保存を続けてよい場合はtrue</returns>
        private static bool PrepareConfigForSave()
        {
            try
            {
                // If there is no file, or nothing has been read or written in this run yet, there
                // is no timestamp to compare, so saving goes ahead.
                if (!File.Exists(JsonConfigPath) || LastConfigFileTimeUtc == default) { return true; }
                // Only an exact match counts as unchanged. Any other write time, earlier or later,
                // is treated as an outside edit.
                if (File.GetLastWriteTimeUtc(JsonConfigPath) == LastConfigFileTimeUtc) { return true; }

                // A successful reload replaces VGlobal.tCFG with the file's content. Unsaved
                // in-memory changes are dropped, and the file's values are saved again.
                if (LoadConfigFromPath(JsonConfigPath, StringTable.GetString34(), out string loadErrorMessage))
                {
                    ShowConfigNotice(StringTable.GetString35(), StringTable.GetString36() + JsonConfigPath);
                    return true;
                }
                // The changed file cannot be read, so saving stops and the file is left as it is.
                // The error is shown to the user.
                ShowConfigNotice(StringTable.GetString37(), StringTable.GetString38() + JsonConfigPath + StringTable.GetString7() + loadErrorMessage);
                return false;
            }
            catch (Exception) { return true; }
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 旧版で保持していたINIファイルからアプリ設定を移行します。
        /// JSON形式で保存して読み直し、移行前と内容が一致した場合だけ旧ファイルを退避します。
        /// </summary>
        private static bool MigrateLegacyIniConfig()
        {
            try
            {
                // A false result without an INI file lets LoadConfiguration fall through to the
                // defaults.
                if (!File.Exists(LegacyConfigPath)) { return false; }

                TReportConfigLoader configLoader = new(LegacyConfigPath);
                // The loader's result replaces the shared configuration right away, before
                // anything is verified.
                VGlobal.tCFG = configLoader.Load();
                if (VGlobal.tCFG == null) { return false; }
                // The snapshot is taken before SaveConfiguration, which normalizes the
                // configuration and writes the JSON file. Any existing JSON file is copied to the
                // backups during that save.
                ConfigSnapshot legacySnapshot = ConfigSnapshot.CreateFromCurrentConfig();
                SaveConfiguration();

                // 保存したJSONを読み直し、移行前の設定と同じ内容になっているかを確認する
                if (!LoadConfigFromPath(JsonConfigPath, StringTable.GetString39(), out string jsonVerificationMessage) || VGlobal.tCFG == null)
                {
                    return false;
                }

                ConfigSnapshot migratedSnapshot = ConfigSnapshot.CreateFromCurrentConfig();
                // Compares user and company names, both folder paths, the duplex flag, the
                // selected index and the set of company names. On any difference the INI file
                // stays in place and migration reports false.
                if (!legacySnapshot.ValidateAgainst(migratedSnapshot, out string equivalenceMessage))
                {
                    return false;
                }
                // The INI file is moved away only after the verification passes, so any earlier
                // failure leaves it to be found on the next start.
                if (!ArchiveLegacyIniFile()) { return false; }

                ShowConfigNotice(StringTable.GetString40(), StringTable.GetString41());
                return true;
            }
            catch (Exception)
            {
                // Any exception during migration counts as failure; the INI file is left in place.
                return false;
            }
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 旧版INIファイルを、通常の検索対象から外れる退避ファイル名へ移動します。
        /// </summary>
        private static bool ArchiveLegacyIniFile()
        {
            try
            {
                // The archive name is the INI path plus a suffix from the string table.
                string archivePath = LegacyConfigPath + StringTable.GetString42();
                // A previous archive is deleted first because File.Move with two arguments fails
                // when the destination already exists.
                if (File.Exists(archivePath)) { File.Delete(archivePath); }
                File.Move(LegacyConfigPath, archivePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// JSON文書が空オブジェクトかどうかを判定します。空オブジェクトは読み込みエラーとして扱います。
        /// </summary>
        private static bool IsEmptyJsonObject(string jsonText)
        {
            using JsonDocument document = JsonDocument.Parse(jsonText);
            // Returns true only for an object with no properties, such as {} or { }. An empty
            // array returns false. Invalid JSON throws here and is caught by LoadConfigFromPath.
            return document.RootElement.ValueKind == JsonValueKind.Object && !document.RootElement.EnumerateObject().MoveNext();
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// System.Text.Json のシリアル化設定を作成します。
        /// UTF-8文字をUnicodeエスケープせず日本語のまま保存するため、JavaScriptEncoder.UnsafeRelaxedJsonEscaping を設定しています。
        /// フィールドもシリアル化に含めます。
        /// </summary>
        private static JsonSerializerOptions CreateJsonOptions()
        {
            // A new options object is built on each call, and reads and writes use the same
            // settings. IncludeFields is needed for members that are fields, such as Item1 and
            // Item2 of the tuple in UserthermalRange; without it they would not be written or
            // read.
            return new JsonSerializerOptions
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                WriteIndented = true,
                IncludeFields = true
            };
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// JSON文字列を一時ファイルへ書き込んでから設定ファイルへコピーして保存します。
        /// BOM付きUTF-8で出力します。
        /// </summary>
        private static void WriteConfigJson(string json)
        {
            // The temporary file sits next to the config file, named with a suffix from the string
            // table.
            string temporaryPath = JsonConfigPath + StringTable.GetString43();
            // The UTF8Encoding is set to emit a byte order mark. Reading with File.ReadAllText
            // skips it again.
            UTF8Encoding encodingUTF8 = new UTF8Encoding(encoderShouldEmitUTF8Identifier: true);
            // The full text is written to the temporary file first, so a failed write leaves the
            // existing config file unchanged.
            File.WriteAllText(temporaryPath, json, encodingUTF8);
            // Overwrites the config file. An exception here goes to the caller: SaveConfiguration
            // shows it, and SaveCurrentConfigSilently swallows it.
            File.Copy(temporaryPath, JsonConfigPath, true);
            // The new write time is recorded right after the copy, so the next save does not treat
            // this app's own write as an outside edit.
            RefreshLastConfigFileTime(JsonConfigPath);
            // A temporary file that cannot be deleted is left behind, and it is overwritten on the
            // next write.
            try { File.Delete(temporaryPath); }
            catch (Exception) { }
        }
        /// <summary>
        /// アプリが読み書きした設定ファイルの更新時刻を記録し、次回保存時の外部編集判定に使います。
        /// </summary>
        private static void RefreshLastConfigFileTime(string configPath)
        {
            try
            {
                // The path comparison ignores case. Only the main JSON file updates the timestamp;
                // reads of backups are ignored.
                if (string.Equals(configPath, JsonConfigPath, StringComparison.OrdinalIgnoreCase) && File.Exists(JsonConfigPath))
                {
                    LastConfigFileTimeUtc = File.GetLastWriteTimeUtc(JsonConfigPath);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 保存前に現在のフォルダパスと両面印刷設定をTReportConfigへ戻します。
        /// </summary>
        private static void PreserveFolderPathsBeforeSave()
        {
            // This reverses the copy done in ApplyLoadedConfiguration, so values changed in the
            // application during the session are saved.
            VGlobal.tCFG.JobFolderPath = AppPaths.JobFolderPath;
            VGlobal.tCFG.OutputWordPath = AppPaths.OutputWordPath;
            VGlobal.tCFG.IsDuplexPrintCheck = AppOutputOptions.IsDuplexPrintCheck;
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 読み込んだ設定を補正し、フォルダパスと両面印刷設定をアプリ側へ反映します。
        /// </summary>
        private static void ApplyLoadedConfiguration()
        {
            // Normalizing first guarantees tCFG is not null before its members are read on the
            // following lines.
            NormalizeConfiguration();
            // A null job folder becomes an empty string in AppPaths.
            AppPaths.JobFolderPath = VGlobal.tCFG.JobFolderPath ?? string.Empty;
            // A blank output path is replaced, only in AppPaths, with a folder under the current
            // directory. The next save copies it back into tCFG.
            AppPaths.OutputWordPath = string.IsNullOrWhiteSpace(VGlobal.tCFG.OutputWordPath) ? Path.Combine(AppPaths.CurrentDirectory, StringTable.GetString44()) : VGlobal.tCFG.OutputWordPath;
            AppOutputOptions.IsDuplexPrintCheck = VGlobal.tCFG.IsDuplexPrintCheck;
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 保存値が不足している項目を初期値で補い、会社設定と選択中の会社を整えます。
        /// </summary>
        private static void NormalizeConfiguration()
        {
            // Creates an empty configuration when none exists, so the checks below can run even
            // before any file is loaded.
            if (VGlobal.tCFG == null) { VGlobal.tCFG = new TReportConfig(); }
            // A missing date reads as the default DateTime, which is replaced with today's date.
            if (VGlobal.tCFG.TReportDate == default) { VGlobal.tCFG.TReportDate = DateTime.Today; }
            if (string.IsNullOrWhiteSpace(VGlobal.tCFG.UserName)) { VGlobal.tCFG.UserName = StringTable.GetString45(); }
            if (string.IsNullOrWhiteSpace(VGlobal.tCFG.UserCompanyName)) { VGlobal.tCFG.UserCompanyName = StringTable.GetString46(); }

            NormalizeNumericDefaults();

            // The opinion list must have at least as many entries as there are defaults. A null or
            // shorter list is padded with blank slots, and every blank slot then gets the default
            // for its index. For example, ["x"] with three defaults becomes ["x", default 2,
            // default 3].
            string[] totalOpinionDefaults = GetTotalOpinionDefaults();
            if (VGlobal.tCFG.TotalOpinionList == null || VGlobal.tCFG.TotalOpinionList.Length < totalOpinionDefaults.Length)
            {
                string[] normalizedOpinionList = VGlobal.tCFG.TotalOpinionList ?? Array.Empty<string>();
                Array.Resize(ref normalizedOpinionList, totalOpinionDefaults.Length);
                for (int index = 0; index < normalizedOpinionList.Length; index++)
                {
                    if (string.IsNullOrWhiteSpace(normalizedOpinionList[index])) { normalizedOpinionList[index] = totalOpinionDefaults[index]; }
                }
                VGlobal.tCFG.TotalOpinionList = normalizedOpinionList;
            }
            else
            {
                // A long enough list keeps any extra entries. Only the leading slots that are
                // blank are filled.
                for (int index = 0; index < totalOpinionDefaults.Length; index++)
                {
                    if (string.IsNullOrWhiteSpace(VGlobal.tCFG.TotalOpinionList[index])) { VGlobal.tCFG.TotalOpinionList[index] = totalOpinionDefaults[index]; }
                }
            }

            if (VGlobal.tCFG.TargetCompanyDic == null) { VGlobal.tCFG.TargetCompanyDic = new Dictionary<string, TargetCompany>(); }
            // No company entries but a name list that is not null means the older layout, so one
            // company is built from the top-level lists.
            if (VGlobal.tCFG.TargetCompanyDic.Count == 0 && VGlobal.tCFG.TargetCompanyNameList != null) { MigrateLegacyCompanyConfig(); }
            // Rebuilds the name list so it is in order, has no duplicates and matches the
            // dictionary. Names from the list come first, then dictionary keys that are not yet
            // listed. For example, names [B, X] with keys {A, B} give [B, A]; X is dropped because
            // it has no entry.
            if (VGlobal.tCFG.TargetCompanyDic.Count > 0)
            {
                var orderedNameList = new List<string>();
                if (VGlobal.tCFG.TargetCompanyNameList != null)
                {
                    foreach (string name in VGlobal.tCFG.TargetCompanyNameList)
                    {
                        if (!string.IsNullOrWhiteSpace(name) && VGlobal.tCFG.TargetCompanyDic.ContainsKey(name) && !orderedNameList.Contains(name)) { orderedNameList.Add(name); }
                    }
                }
                foreach (string name in VGlobal.tCFG.TargetCompanyDic.Keys)
                {
                    if (!string.IsNullOrWhiteSpace(name) && !orderedNameList.Contains(name)) { orderedNameList.Add(name); }
                }
                VGlobal.tCFG.TargetCompanyNameList = [.. orderedNameList];
            }
            // This happens when there are neither names nor companies. One default company is
            // created and its entry is overwritten if the name already exists.
            if (VGlobal.tCFG.TargetCompanyNameList == null || VGlobal.tCFG.TargetCompanyNameList.Length == 0)
            {
                string defaultCompanyName = StringTable.GetString33();
                VGlobal.tCFG.TargetCompanyNameList = [defaultCompanyName];
                VGlobal.tCFG.TargetCompanyDic[defaultCompanyName] = CreateDefaultTargetCompany(defaultCompanyName);
            }
            // Every listed name gets an entry that is not null, and each entry is normalized.
            // Blank names are skipped.
            foreach (string companyName in VGlobal.tCFG.TargetCompanyNameList)
            {
                if (string.IsNullOrWhiteSpace(companyName)) { continue; }
                if (!VGlobal.tCFG.TargetCompanyDic.ContainsKey(companyName) || VGlobal.tCFG.TargetCompanyDic[companyName] == null) { VGlobal.tCFG.TargetCompanyDic[companyName] = CreateDefaultTargetCompany(companyName); }
                NormalizeTargetCompanySettings(VGlobal.tCFG.TargetCompanyDic[companyName], companyName);
            }

            // The stored selection is replaced when it is missing, has no name, or names a company
            // not in the dictionary. An out-of-range index is reset to 0 and written back; for
            // example, index 3 with two names becomes 0.
            if (VGlobal.tCFG.SelectTargetCompanyValue == null || string.IsNullOrWhiteSpace(VGlobal.tCFG.SelectTargetCompanyValue.Name) || !VGlobal.tCFG.TargetCompanyDic.ContainsKey(VGlobal.tCFG.SelectTargetCompanyValue.Name))
            {
                int selectedIndex = VGlobal.tCFG.SelectTargetCompanyNameIndex;
                if (selectedIndex < 0 || selectedIndex >= VGlobal.tCFG.TargetCompanyNameList.Length)
                {
                    selectedIndex = 0;
                    VGlobal.tCFG.SelectTargetCompanyNameIndex = 0;
                }
                // The index is valid here because the name list has at least one entry at this
                // point.
                VGlobal.tCFG.SelectTargetCompanyValue = VGlobal.tCFG.TargetCompanyDic[VGlobal.tCFG.TargetCompanyNameList[selectedIndex]];
            }
            // A selection read from the file is a separate copy; the dictionary's entry takes its
            // place, so the normalized lists and later edits are the ones in use.
            else { VGlobal.tCFG.SelectTargetCompanyValue = VGlobal.tCFG.TargetCompanyDic[VGlobal.tCFG.SelectTargetCompanyValue.Name]; }

            // Must run after the selection is settled, because it copies the selected company's
            // lists onto the top-level fields.
            RebuildCurrentTargetCompanyRuntime();
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 数値パラメーターと温度範囲の不正値を初期値へ補正します。
        /// </summary>
        private static void NormalizeNumericDefaults()
        {
            // Values of zero or less get their defaults.
            if (VGlobal.tCFG.Parameter1 <= 0) { VGlobal.tCFG.Parameter1 = 2; }
            if (VGlobal.tCFG.Parameter2 <= 0) { VGlobal.tCFG.Parameter2 = 1; }
            // Parameter3 must lie in the range (0, 1]. For example, 0 or 1.5 becomes 0.95.
            if (VGlobal.tCFG.Parameter3 <= 0 || VGlobal.tCFG.Parameter3 > 1) { VGlobal.tCFG.Parameter3 = 0.95; }
            // Only an exact zero is replaced. Negative values are kept.
            if (VGlobal.tCFG.Parameter4 == 0) { VGlobal.tCFG.Parameter4 = 20; }
            // The range must have its low value strictly below its high value. For example, (50,
            // 50) or (80, -20) resets to (-20, 80).
            if (VGlobal.tCFG.UserthermalRange.Item1 >= VGlobal.tCFG.UserthermalRange.Item2) { VGlobal.tCFG.UserthermalRange = (-20, 80); }
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 保存済み設定に会社設定が無い場合、旧形式の計測対象・電圧使用情報から会社設定を作成します。
        /// </summary>
        private static void MigrateLegacyCompanyConfig()
        {
            // Uses the first listed name when it is not blank. Otherwise, the default company name
            // is used.
            string companyName = StringTable.GetString33();
            if (VGlobal.tCFG.TargetCompanyNameList != null && VGlobal.tCFG.TargetCompanyNameList.Length > 0 && !string.IsNullOrWhiteSpace(VGlobal.tCFG.TargetCompanyNameList[0]))
            {
                companyName = VGlobal.tCFG.TargetCompanyNameList[0];
            }

            // Takes the top-level measure targets when there are any. Otherwise, it uses the
            // global list, and otherwise a single default target. Each choice produces a new list.
            List<string> measureTargetList = VGlobal.tCFG.MeasureTargetList == null || VGlobal.tCFG.MeasureTargetList.Length == 0 ? [.. VGlobal.MeasureTargetList ?? [StringTable.GetString32()]] : [.. VGlobal.tCFG.MeasureTargetList];
            // Existing top-level flags are copied even if their count does not match the targets.
            // NormalizeTargetCompanySettings, which NormalizeConfiguration calls next, pads or
            // rebuilds them.
            List<string> useVolTageList = VGlobal.tCFG.UseVolTageList != null && VGlobal.tCFG.UseVolTageList.Count > 0 ? [.. VGlobal.tCFG.UseVolTageList] : CreateDefaultVoltageUsageFlagList(measureTargetList);
            // The dictionary is empty whenever this is called, so this creates its only entry.
            VGlobal.tCFG.TargetCompanyDic[companyName] = new TargetCompany
            {
                Name = companyName,
                KindList = [StringTable.GetString28(), StringTable.GetString29(), StringTable.GetString30(), StringTable.GetString31()],
                MeasureTargetList = measureTargetList,
                UseVolTageList = useVolTageList
            };
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 総合所見の初期値一覧を返します。
        /// </summary>
        private static string[] GetTotalOpinionDefaults() => [StringTable.GetString47(), StringTable.GetString48(), StringTable.GetString49()];
        /// <summary>
        /// [UTF-8判定: あ]
        /// 会社設定の不足項目を補い、電圧使用フラグの要素数を計測対象の数に合わせます。
        /// </summary>
        private static void NormalizeTargetCompanySettings(TargetCompany company, string name)
        {
            // A company with a blank name takes the dictionary key as its name.
            company.Name = string.IsNullOrWhiteSpace(company.Name) ? name : company.Name;
            // Fewer than four kinds replaces the whole list with the four defaults, not just the
            // missing ones.
            if (company.KindList == null || company.KindList.Count < 4) { company.KindList = [StringTable.GetString28(), StringTable.GetString29(), StringTable.GetString30(), StringTable.GetString31()]; }
            if (company.MeasureTargetList == null || company.MeasureTargetList.Count == 0) { company.MeasureTargetList = [.. VGlobal.MeasureTargetList ?? [StringTable.GetString32()]]; }
            if (company.UseVolTageList == null) { company.UseVolTageList = []; }
            // The decision is made before SynchronizeMeasureFlag may insert a target, so it uses
            // the original target count.
            bool shouldRebuildVoltageUsage = ShouldRebuildVoltageUsageFlags(company.UseVolTageList, company.MeasureTargetList.Count);
            // May add one target and its flag, or force the flag of an existing matching target.
            SynchronizeMeasureFlag(company);
            // A rebuild uses the target list as updated by the sync, so the inserted target gets
            // its default flag again.
            if (shouldRebuildVoltageUsage) { company.UseVolTageList = CreateDefaultVoltageUsageFlagList(company.MeasureTargetList); return; }
            // Otherwise, missing flags are added as the default for their target. For example,
            // targets [a, b, c] with one kept flag get defaults for b and c. A flag list longer
            // than the targets is left unchanged.
            while (company.UseVolTageList.Count < company.MeasureTargetList.Count)
            {
                int index = company.UseVolTageList.Count;
                company.UseVolTageList.Add(GetDefaultVoltageUsageFlagForTarget(company.MeasureTargetList[index]));
            }
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 選択中の会社設定の計測対象・電圧使用フラグ・区分をTReportConfigへ反映します。
        /// </summary>
        private static void RebuildCurrentTargetCompanyRuntime()
        {
            // With no selection, the top-level lists are emptied, not left holding another
            // company's values.
            TargetCompany? company = VGlobal.tCFG.SelectTargetCompanyValue;
            if (company == null)
            {
                VGlobal.tCFG.MeasureTargetList = [];
                VGlobal.tCFG.UseVolTageList = [];
                VGlobal.tCFG.TargetCompanyKindList = [];
                return;
            }
            // The measure targets are copied, so changes to the top-level list do not reach the
            // company.
            VGlobal.tCFG.MeasureTargetList = company.MeasureTargetList != null ? [.. company.MeasureTargetList] : [];
            // The flag list is assigned, not copied, so tCFG.UseVolTageList and the selected
            // company share one list and edits through either one change both.
            VGlobal.tCFG.UseVolTageList = company.UseVolTageList ?? [] ;
            // The kind list is also shared with the company. A company with a null list gets the
            // four defaults instead.
            VGlobal.tCFG.TargetCompanyKindList = company.KindList ?? [StringTable.GetString28(), StringTable.GetString29(), StringTable.GetString30(), StringTable.GetString31()];

        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 電圧使用フラグのリストを初期値で作り直す必要があるかを判定します。
        /// </summary>
        private static bool ShouldRebuildVoltageUsageFlags(List<string>? useVolTageList, int measureTargetCount)
        {
            // No flags, or no targets, always means rebuilding from defaults.
            if (useVolTageList == null || useVolTageList.Count == 0 || measureTargetCount == 0)
            {
                return true;
            }

            // Only positions that have both a target and a flag are checked.
            int comparableCount = Math.Min(useVolTageList.Count, measureTargetCount);
            for (int index = 0; index < comparableCount; index++)
            {
                string flagValue = useVolTageList[index];
                // Any single flag that is not blank and differs, after trimming, from the
                // GetString50 value keeps the list. For example, ["", " v "] where v is that value
                // still leads to a rebuild.
                if (!string.IsNullOrWhiteSpace(flagValue) && flagValue.Trim() != StringTable.GetString50())
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 計測対象ごとの初期電圧使用フラグのリストを作成します。
        /// </summary>
        private static List<string> CreateDefaultVoltageUsageFlagList(List<string> measureTargetList)
        {
            // The result has exactly one flag per target, in the same order.
            List<string> flagList = [];
            foreach (string measureTarget in measureTargetList) { flagList.Add(GetDefaultVoltageUsageFlagForTarget(measureTarget)); }
            return flagList;
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 計測対象ごとの初期電圧使用フラグを返します。
        /// </summary>
        private static string GetDefaultVoltageUsageFlagForTarget(string targetValue)
        {
            // A null target is treated as empty, and whitespace is trimmed before the comparisons.
            string normalizedTargetValue = (targetValue ?? string.Empty).Trim();
            // The comparisons are exact and case-sensitive. The seven listed targets get the
            // GetString57 flag and every other target gets GetString58.
            if (normalizedTargetValue == StringTable.GetString32()
                || normalizedTargetValue == StringTable.GetString52()
                || normalizedTargetValue == StringTable.GetString53()
                || normalizedTargetValue == StringTable.GetString54()
                || normalizedTargetValue == StringTable.GetString55()
                || normalizedTargetValue == StringTable.GetString56()
                || normalizedTargetValue == StringTable.GetString51())
            {
                return StringTable.GetString57();
            }
            return StringTable.GetString58();
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 必須の計測対象があればその電圧使用フラグを設定し、無ければ計測対象とフラグを追加します。
        /// </summary>
        private static void SynchronizeMeasureFlag(TargetCompany? company)
        {
            // Does nothing when there is no company or no target list.
            if (company?.MeasureTargetList == null) { return; }

            // Looks for the target equal to GetString51 after trimming, using ordinal comparison.
            int rateIndex = company.MeasureTargetList.FindIndex(measureTarget => string.Equals((measureTarget ?? string.Empty).Trim(), StringTable.GetString51(), StringComparison.Ordinal));
            if (rateIndex >= 0)
            {
                // An existing matching target always has its flag forced. If the flag list is too
                // short to reach it, the padding in NormalizeTargetCompanySettings adds the same
                // flag, because GetString51 is one of the targets whose default is GetString57.
                if (company.UseVolTageList != null && rateIndex < company.UseVolTageList.Count) { company.UseVolTageList[rateIndex] = StringTable.GetString57(); }
                return;
            }

            int targetIndex = company.MeasureTargetList.FindIndex(measureTarget => string.Equals((measureTarget ?? string.Empty).Trim(), StringTable.GetString32(), StringComparison.Ordinal));
            // The new target goes just before the GetString32 target, or at the front when there
            // is none. For example, [a, t, b], where t is that target, becomes [a, new, t, b].
            int insertIndex = targetIndex >= 0 ? targetIndex : 0;
            company.MeasureTargetList.Insert(insertIndex, StringTable.GetString51());
            // A null flag list is created so the padding and insert below can run.
            company.UseVolTageList ??= [];

            // The flag is inserted at the same index as the target so that flag n keeps pairing
            // with target n; a shorter flag list is first padded with the defaults of the targets
            // before that index, for example an index of 2 with only 1 flag adds one default.
            while (company.UseVolTageList.Count < insertIndex) { company.UseVolTageList.Add(GetDefaultVoltageUsageFlagForTarget(company.MeasureTargetList[company.UseVolTageList.Count])); }
            // The clamp keeps the index inside the list, so Insert cannot throw.
            int useFlagInsertIndex = Math.Min(insertIndex, company.UseVolTageList.Count);
            company.UseVolTageList.Insert(useFlagInsertIndex, StringTable.GetString57());
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 保存直前の設定ファイルを前回分と前日分のバックアップへコピーします。
        /// 前日分は未作成の場合だけ作成し、それ以外の自動バックアップは削除します。
        /// </summary>
        private static void RotateBackupConfigFilesIfNeeded()
        {
            try
            {
                // On the first save there is no file yet, so no backups are made.
                if (!File.Exists(JsonConfigPath)) { return; }
                string previousPath = PreviousJsonBackupPath;
                string yesterdayPath = YesterdayJsonBackupPath;
                // The backup named for yesterday is created only when it does not exist yet, so it
                // keeps the first state copied on a given day.
                if (!File.Exists(yesterdayPath))
                {
                    File.Copy(JsonConfigPath, yesterdayPath, true);
                }
                // The previous-save backup is overwritten on every save.
                File.Copy(JsonConfigPath, previousPath, true);

                // Every other file in the folder that matches the string-table pattern is deleted,
                // so older dated backups are removed.
                foreach (string filePath in Directory.GetFiles(AppPaths.CurrentDirectory, StringTable.GetString59()))
                {
                    if (filePath == yesterdayPath || filePath == previousPath) { continue; }
                    try
                    {
                        // A file that cannot be deleted is skipped, and cleanup continues with the
                        // next file.
                        File.Delete(filePath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// [UTF-8判定: あ]
        /// 旧版INIから移行した設定と、JSONへ保存して読み直した設定を比較するための要約です。
        /// </summary>
        private sealed class ConfigSnapshot
        {
            /// <summary>
            /// Holds only the values compared after an INI migration. Null strings are stored as
            /// empty text.
            /// </summary>
            private string UserName { get; set; } = string.Empty;
            private string UserCompanyName { get; set; } = string.Empty;
            private string JobFolderPath { get; set; } = string.Empty;
            private string OutputWordPath { get; set; } = string.Empty;
            private bool IsDuplexPrintCheck { get; set; }
            private int SelectTargetCompanyNameIndex { get; set; }
            /// <summary>
            /// Company names are compared as a set: the count must match and each name must be
            /// present, in any order.
            /// </summary>
            private List<string> TargetCompanyNames { get; set; } = [];

            /// <summary>
            /// 現在のVGlobalの設定から比較用の要約を作成します。
            /// </summary>
            public static ConfigSnapshot CreateFromCurrentConfig()
            {
                // Every read checks for null, so a snapshot can be taken even when no
                // configuration exists.
                TReportConfig? config = VGlobal.tCFG;
                ConfigSnapshot snapshot = new ConfigSnapshot
                {
                    UserName = ToText(config?.UserName),
                    UserCompanyName = ToText(config?.UserCompanyName),
                    JobFolderPath = ToText(config?.JobFolderPath ?? AppPaths.JobFolderPath),
                    OutputWordPath = ToText(config?.OutputWordPath ?? AppPaths.OutputWordPath),
                    IsDuplexPrintCheck = config != null ? config.IsDuplexPrintCheck : AppOutputOptions.IsDuplexPrintCheck,
                    SelectTargetCompanyNameIndex = config != null ? config.SelectTargetCompanyNameIndex : 0,
                    TargetCompanyNames = []
                };

                // Blank names are left out, so the comparison does not depend on empty entries.
                if (config?.TargetCompanyNameList != null)
                {
                    foreach (string companyName in config.TargetCompanyNameList)
                    {
                        if (!string.IsNullOrWhiteSpace(companyName)) { snapshot.TargetCompanyNames.Add(ToText(companyName)); }
                    }
                }
                // Dictionary keys are used only when the name list produced no names.
                if (snapshot.TargetCompanyNames.Count == 0 && config?.TargetCompanyDic != null)
                {
                    foreach (string companyName in config.TargetCompanyDic.Keys)
                    {
                        if (!string.IsNullOrWhiteSpace(companyName)) { snapshot.TargetCompanyNames.Add(ToText(companyName)); }
                    }
                }
                return snapshot;
            }

            /// <summary>
            /// 指定した要約と内容が一致するかを確認し、一致しない場合はその理由を返します。
            /// </summary>
            public bool ValidateAgainst(ConfigSnapshot? other, out string message)
            {
                message = string.Empty;
                // A missing snapshot to compare against counts as a mismatch.
                if (other == null)
                {
                    message = StringTable.GetString505();
                    return false;
                }
                // The checks run in a fixed order, and only the first mismatch is reported.
                if (!CompareText(UserName, other.UserName, StringTable.GetString154(), out message)) { return false; }
                if (!CompareText(UserCompanyName, other.UserCompanyName, StringTable.GetString155(), out message)) { return false; }
                if (!CompareText(JobFolderPath, other.JobFolderPath, StringTable.GetString506(), out message)) { return false; }
                if (!CompareText(OutputWordPath, other.OutputWordPath, StringTable.GetString507(), out message)) { return false; }
                if (IsDuplexPrintCheck != other.IsDuplexPrintCheck)
                {
                    message = string.Format(StringTable.GetString508(), IsDuplexPrintCheck, other.IsDuplexPrintCheck);
                    return false;
                }
                if (SelectTargetCompanyNameIndex != other.SelectTargetCompanyNameIndex)
                {
                    message = string.Format(StringTable.GetString509(), SelectTargetCompanyNameIndex, other.SelectTargetCompanyNameIndex);
                    return false;
                }
                // The counts are compared before membership. For example, [A, B] and [B, A] match,
                // while [A] and [A, B] fail here.
                if (TargetCompanyNames.Count != other.TargetCompanyNames.Count)
                {
                    message = string.Format(StringTable.GetString510(), TargetCompanyNames.Count, other.TargetCompanyNames.Count);
                    return false;
                }
                foreach (string companyName in TargetCompanyNames)
                {
                    if (!other.TargetCompanyNames.Contains(companyName))
                    {
                        message = StringTable.GetString511() + companyName + StringTable.GetString512();
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// 文字列を比較し、一致しない場合は項目名と両方の値を含む理由を返します。
            /// </summary>
            private static bool CompareText(string expected, string actual, string label, out string message)
            {
                message = string.Empty;
                // Comparison is ordinal and case-sensitive, so paths that differ only in case do
                // not match.
                if (string.Equals(expected, actual, StringComparison.Ordinal)) { return true; }
                message = label + StringTable.GetString513() + expected + StringTable.GetString514() + actual + StringTable.GetString434();
                return false;
            }

            /// <summary>
            /// Turns null into empty text, so null and "" count as the same value.
            /// </summary>
            private static string ToText(string? value) => value ?? string.Empty;
        }
    }
}
