/*
 * Reads report settings from the appSettings of a mapped .config file into a new TReportConfig,
 * which is stored in VGlobal.tCFG as it is filled and is also returned. Each key falls back to a
 * default when it is missing or cannot be converted, and per-key conversion errors are collected
 * instead of thrown. Output paths and the duplex option are written to AppPaths and
 * AppOutputOptions first, then copied into the config. Target companies are loaded last through a
 * chain: indexed entries first, then the legacy list format, then a single built-in default.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using App.Resources;
using TaskReport;

namespace Reporting
{
    internal class TReportConfigLoader
    {
        /// <summary>
        /// These separator characters must match those used in the stored settings.
        /// </summary>
        private const char ListSeparator = '¤';

        private const char AltSeparator = '†';

        /// <summary>
        /// Path of the file that OpenConfiguration opens; it need not be the running executable's
        /// own config.
        /// </summary>
        private readonly string _configPath;

        /// <summary>
        /// Messages from AddError accumulate here for the lifetime of this loader instance.
        /// </summary>
        private readonly List<string> _errors = new List<string>();

        /// <summary>
        /// ItemSeparator is the same character as ListSeparator, so company pair lists and plain
        /// list values share one delimiter.
        /// </summary>
        private const char ItemSeparator = '¤';

        /// <summary>
        /// Splits one company entry into its name, kinds and pairs fields, in that order.
        /// </summary>
        private const char FieldSeparator = '∫';

        /// <summary>
        /// Splits the kinds field of a company entry.
        /// </summary>
        private const char KindSeparator = '∥';

        /// <summary>
        /// Splits each pair into a measure target and a use voltage.
        /// </summary>
        private const char PairSeparator = '…';

        public TReportConfigLoader(string configPath)
        {
            _configPath = configPath;
        }

        public TReportConfig Load()
        {
            // The new config is assigned to the global before anything is read. Code reading
            // VGlobal.tCFG during or after a failed load therefore sees this partly filled object,
            // while the caller receives null.
            TaskReport.VGlobal.tCFG = new TReportConfig();
            try
            {
                // Failures here, or anywhere outside GetValue's own handler, end in the catch
                // below and make Load return null.
                KeyValueConfigurationCollection settings = OpenConfiguration(_configPath).AppSettings.Settings;
                TaskReport.VGlobal.tCFG.WindowTopmostCheck = GetValue(settings, StringTable.GetString99(), false);
                // The (byte) cast makes T byte, so a stored value above 255 fails conversion, is
                // logged, and falls back to 0.
                TaskReport.VGlobal.tCFG.KindIndex = GetValue(settings, StringTable.GetString100(), (byte)0);
                TaskReport.VGlobal.tCFG.UserName = GetValue(settings, StringTable.GetString101(), StringTable.GetString102());
                TaskReport.VGlobal.tCFG.UserCompanyName = GetValue(settings, StringTable.GetString103(), StringTable.GetString104());
                TaskReport.VGlobal.tCFG.SelectTargetCompanyNameIndex = GetValue(settings, StringTable.GetString105(), 0);
                // DateTime.Today is the default, evaluated anew on each load.
                TaskReport.VGlobal.tCFG.TReportDate = GetValue(settings, StringTable.GetString106(), DateTime.Today);
                TaskReport.VGlobal.tCFG.MeasureTargetIndex = GetValue(settings, StringTable.GetString107(), 0);
                TaskReport.VGlobal.tCFG.MeasureSettIndex = GetValue(settings, StringTable.GetString108(), (byte)0);
                // List values are split on ListSeparator; the three StringTable entries are used
                // only when the key is absent.
                TaskReport.VGlobal.tCFG.TotalOpinionList = GetValue(settings, StringTable.GetString109(), new string[3]
                {
                    StringTable.GetString47(),
                    StringTable.GetString48(),
                    StringTable.GetString49()
                });
                TaskReport.VGlobal.tCFG.TReportDateCheck = GetValue(settings, StringTable.GetString110(), false);
                TaskReport.VGlobal.tCFG.KindAutoCheck = GetValue(settings, StringTable.GetString111(), false);
                TaskReport.VGlobal.tCFG.AutoCompanyCheck = GetValue(settings, StringTable.GetString112(), false);
                TaskReport.VGlobal.tCFG.IsDarkMode = GetValue(settings, StringTable.GetString113(), false);
                TaskReport.VGlobal.tCFG.SelPaletteIndex = GetValue(settings, StringTable.GetString114(), 0);
                TaskReport.VGlobal.tCFG.RectangColorIndex = GetValue(settings, StringTable.GetString115(), (byte)0);
                TaskReport.VGlobal.tCFG.UserSpotTextCheck = GetValue(settings, StringTable.GetString116(), false);
                TaskReport.VGlobal.tCFG.UserSpotText = GetValue(settings, StringTable.GetString117(), StringTable.GetString118());
                TaskReport.VGlobal.tCFG.AreaPointChecK = GetValue(settings, StringTable.GetString119(), false);
                TaskReport.VGlobal.tCFG.AreaPointKindCheck = GetValue(settings, StringTable.GetString120(), false);
                TaskReport.VGlobal.tCFG.SyncRateCheck = GetValue(settings, StringTable.GetString121(), true);
                TaskReport.VGlobal.tCFG.PDFMakrCheck = GetValue(settings, StringTable.GetString122(), false);
                TaskReport.VGlobal.tCFG.OnlyPDFMakeCheck = GetValue(settings, StringTable.GetString123(), false);
                TaskReport.VGlobal.tCFG.IsDisplayCheck = GetValue(settings, StringTable.GetString124(), true);
                TaskReport.VGlobal.tCFG.IsCloseOnComplete = GetValue(settings, StringTable.GetString125(), false);
                TaskReport.VGlobal.tCFG.ThumbnailWidth = GetValue(settings, StringTable.GetString126(), 165.0);
                TaskReport.VGlobal.tCFG.PreviewThumbnailWidth = GetValue(settings, StringTable.GetString127(), 150.0);
                TaskReport.VGlobal.tCFG.IsOverFileCheck = GetValue(settings, StringTable.GetString128(), true);
                TaskReport.VGlobal.tCFG.PhaseVolCheck = GetValue(settings, StringTable.GetString129(), false);
                TaskReport.VGlobal.tCFG.UserThermalRangeIndex = GetValue(settings, StringTable.GetString130(), (byte)0);
                // Stored as two numbers joined by ListSeparator: for example "-20¤80" becomes
                // (-20.0, 80.0), while one or three parts give the default.
                TaskReport.VGlobal.tCFG.UserthermalRange = GetValue(settings, StringTable.GetString131(), new ValueTuple<double, double>(-20.0, 80.0));
                TaskReport.VGlobal.tCFG.ImagePan = GetValue(settings, StringTable.GetString132(), new ValueTuple<int, int>(0, 0));
                TaskReport.VGlobal.tCFG.ParameterCheck = GetValue(settings, StringTable.GetString133(), true);
                TaskReport.VGlobal.tCFG.MsxAlphaCheck = GetValue(settings, StringTable.GetString134(), true);
                TaskReport.VGlobal.tCFG.PointNameSize = GetValue<float>(settings, StringTable.GetString135(), 10f);
                TaskReport.VGlobal.tCFG.GlobalSpotFontSize = GetValue<float>(settings, StringTable.GetString136(), 10f);
                TaskReport.VGlobal.tCFG.Parameter1 = GetValue(settings, StringTable.GetString137(), 2.0);
                TaskReport.VGlobal.tCFG.Parameter2 = GetValue(settings, StringTable.GetString138(), 1.0);
                TaskReport.VGlobal.tCFG.Parameter3 = GetValue(settings, StringTable.GetString139(), 0.95);
                TaskReport.VGlobal.tCFG.Parameter4 = GetValue(settings, StringTable.GetString140(), 20.0);
                TaskReport.VGlobal.tCFG.TReportCheck = GetValue(settings, StringTable.GetString141(), true);
                TaskReport.VGlobal.tCFG.TReportAutoTextCheck = GetValue(settings, StringTable.GetString142(), true);
                // These three values go to the shared AppPaths and AppOutputOptions first; the
                // assignments below copy them into the config, so both hold the same values after
                // a load.
                TaskReport.AppPaths.JobFolderPath = GetValue(settings, StringTable.GetString143(), string.Empty);
                // The default is computed before GetValue runs, even when the key exists.
                TaskReport.AppPaths.OutputWordPath = GetValue(settings, StringTable.GetString144(), GetDefaultOutputWordPath());
                TaskReport.AppOutputOptions.IsDuplexPrintCheck = GetValue(settings, StringTable.GetString145(), false);
                TaskReport.VGlobal.tCFG.JobFolderPath = TaskReport.AppPaths.JobFolderPath;
                TaskReport.VGlobal.tCFG.OutputWordPath = TaskReport.AppPaths.OutputWordPath;
                TaskReport.VGlobal.tCFG.IsDuplexPrintCheck = TaskReport.AppOutputOptions.IsDuplexPrintCheck;
                // Runs after the scalar settings and gives TargetCompanyDic a fresh dictionary.
                LoadTargetCompanies(settings);
            }
            catch (Exception ex)
            {
                // Only the message is kept; the exception itself is not rethrown.
                AddError(StringTable.GetString146() + ex.Message);
                return null;
            }
            return TaskReport.VGlobal.tCFG;
        }

        private Configuration OpenConfiguration(string configPath)
        {
            // Mapping ExeConfigFilename opens an arbitrary file as if it were an application
            // config, so AppSettings reads that file's appSettings section.
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap
            {
                ExeConfigFilename = configPath
            };
            return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }

        private string GetDefaultOutputWordPath()
        {
            // Uses AppPaths.CurrentDirectory when it holds non-whitespace text, otherwise the
            // executable directory, then combines it with a fixed StringTable segment.
            return System.IO.Path.Combine(string.IsNullOrWhiteSpace(TaskReport.AppPaths.CurrentDirectory) ? TaskReport.AppPathManager.BaseDirectory : TaskReport.AppPaths.CurrentDirectory, StringTable.GetString44());
        }

        private T GetValue<T>(KeyValueConfigurationCollection settings, string key, T defaultValue)
        {
            // A missing key returns the default silently, without adding an error.
            if (!settings.AllKeys.Contains(key))
            {
                return defaultValue;
            }
            try
            {
                string value = settings[key].Value;
                // Only two-element ValueTuple types take this branch; each part is converted to
                // its own type argument, and the tuple is built by reflection.
                if (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(ValueTuple<, >))
                {
                    string[] parts = value.Split(ListSeparator);
                    // For example "5" or "1¤2¤3" yields the default with no error recorded.
                    if (parts.Length != 2)
                    {
                        return defaultValue;
                    }
                    object item1 = Convert.ChangeType(parts[0], typeof(T).GenericTypeArguments[0]);
                    object item2 = Convert.ChangeType(parts[1], typeof(T).GenericTypeArguments[1]);
                    return (T)Activator.CreateInstance(typeof(T), item1, item2);
                }
                if (typeof(T) == typeof(string[]))
                {
                    // Splitting never yields an empty array: an empty stored value gives one empty
                    // element.
                    return (T)(object)value.Split(ListSeparator);
                }
                if (typeof(T) == typeof(List<string>))
                {
                    return (T)(object)value.Split(ListSeparator).ToList();
                }
                // Everything else goes through Convert.ChangeType, for example "True" to bool or
                // "165" to double; a format or overflow failure is caught below.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception ex)
            {
                // The error names the key, then the default is returned so loading continues.
                AddError(StringTable.GetString147() + key + StringTable.GetString148() + ex.Message);
                return defaultValue;
            }
        }

        private void LoadTargetCompanies(KeyValueConfigurationCollection settings)
        {
            // Created before the loaders run, because all three of them write into it.
            TaskReport.VGlobal.tCFG.TargetCompanyDic = new Dictionary<string, TargetCompany>();
            // Legacy settings are read only when no indexed entry parsed.
            if (!TryLoadTargetCompanies(settings))
            {
                LoadLegacyTargetCompanies(settings);
            }
            // The default is added only if both formats produced no company, so after a successful
            // load the dictionary never ends up empty.
            if (TaskReport.VGlobal.tCFG.TargetCompanyDic.Count == 0)
            {
                LoadDefaultTargetCompany();
            }
        }

        private bool TryLoadTargetCompanies(KeyValueConfigurationCollection settings)
        {
            List<string> companyNames = new List<string>();
            int index = 0;
            while (true)
            {
                // Keys are read for index 0, 1, 2 and onward, and the scan stops at the first
                // missing index; with entries 0, 1 and 3, only 0 and 1 are read.
                string key = string.Format(StringTable.GetString149(), index);
                if (!settings.AllKeys.Contains(key))
                {
                    break;
                }
                // Malformed entries add nothing to companyNames, so reading continues past them.
                TryParseTargetCompany(settings[key].Value, companyNames);
                index++;
            }
            // Returning false when every entry failed lets the legacy format run instead.
            if (companyNames.Count == 0)
            {
                return false;
            }
            TaskReport.VGlobal.tCFG.TargetCompanyNameList = companyNames.ToArray();
            return true;
        }

        private bool TryParseTargetCompany(string entry, List<string> companyNames)
        {
            // Fields beyond the third are ignored.
            string[] fields = entry.Split(FieldSeparator);
            if (fields.Length < 3)
            {
                return false;
            }
            string name = fields[0].Trim();
            List<string> measureTargets = new List<string>();
            List<string> useVoltages = new List<string>();
            string[] pairs = fields[2].Split(ItemSeparator);
            foreach (string pair in pairs)
            {
                // A pair needs at least two parts; extra parts are ignored and shorter pairs are
                // dropped, so "A…B…C" keeps A and B while "A" is skipped.
                string[] pairParts = pair.Split(PairSeparator);
                if (pairParts.Length >= 2)
                {
                    measureTargets.Add(pairParts[0].Trim());
                    useVoltages.Add(pairParts[1].Trim());
                }
            }
            // An entry needs a non-blank name and at least one usable pair; its kinds may be
            // empty.
            if (string.IsNullOrWhiteSpace(name) || measureTargets.Count == 0)
            {
                return false;
            }
            companyNames.Add(name);
            // A repeated name replaces the earlier dictionary entry, while companyNames lists it
            // twice.
            TaskReport.VGlobal.tCFG.TargetCompanyDic[name] = new TargetCompany
            {
                Name = name,
                KindList = fields[1].Split(KindSeparator).Select((string x) => x.Trim()).Where((string x) => x.Length > 0)
                    .ToList(),
                MeasureTargetList = measureTargets,
                UseVolTageList = useVoltages
            };
            return true;
        }

        private void LoadLegacyTargetCompanies(KeyValueConfigurationCollection settings)
        {
            // The legacy names come from one list-valued key; an empty stored value still splits
            // into one empty name.
            string[] companyNames = GetValue(settings, StringTable.GetString150(), System.Array.Empty<string>());
            if (companyNames.Length == 0)
            {
                return;
            }
            for (int i = 0; i < companyNames.Length; i++)
            {
                string name = companyNames[i];
                // The legacy format keeps one target list per company index, falling back to a
                // copy of the shared global list.
                List<string> measureTargets = GetValue(settings, string.Format(StringTable.GetString151(), i), TaskReport.VGlobal.MeasureTargetList.ToList());
                // Kinds are a fixed four-entry list, and UseVolTageList gets one fixed voltage
                // string per measure target, so both lists have equal length.
                TaskReport.VGlobal.tCFG.TargetCompanyDic[name] = new TargetCompany
                {
                    Name = name,
                    KindList = new List<string>
                    {
                        StringTable.GetString28(),
                        StringTable.GetString29(),
                        StringTable.GetString30(),
                        StringTable.GetString31()
                    },
                    MeasureTargetList = measureTargets,
                    UseVolTageList = (from _ in measureTargets
                                      select StringTable.GetString50()).ToList()
                };
            }
            // Set after the loop, so a duplicate name appears twice here but only once in the
            // dictionary.
            TaskReport.VGlobal.tCFG.TargetCompanyNameList = companyNames;
        }

        private void LoadDefaultTargetCompany()
        {
            // A single company whose measure targets copy VGlobal.MeasureTargetList, with the same
            // fixed kinds and voltage string as the legacy format.
            string name = StringTable.GetString33();
            TaskReport.VGlobal.tCFG.TargetCompanyNameList = new string[1] { name };
            TaskReport.VGlobal.tCFG.TargetCompanyDic[name] = new TargetCompany
            {
                Name = name,
                KindList = new List<string>
                {
                    StringTable.GetString28(),
                    StringTable.GetString29(),
                    StringTable.GetString30(),
                    StringTable.GetString31()
                },
                MeasureTargetList = TaskReport.VGlobal.MeasureTargetList.ToList(),
                UseVolTageList = (from _ in TaskReport.VGlobal.MeasureTargetList
                                  select StringTable.GetString50()).ToList()
            };
        }

        private void AddError(string message)
        {
            _errors.Add(message);
        }
    }
}
