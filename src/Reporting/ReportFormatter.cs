/*
 * Turns a TReportConfig into a multi-line text summary, one labelled setting per line joined with
 * Environment.NewLine, taking labels and format patterns from StringTable. Null lists are shown as
 * a placeholder string or a count of 0 instead of throwing. Two helpers pick the selected company
 * name and join the opinion list.
 */
using System;
using System.Diagnostics;
using System.Linq;
using App.Resources;
using TaskReport;

namespace Reporting
{
    internal static class ReportFormatter
    {
        /// <summary>
        /// Calls are removed at compile time unless DEBUG is defined, so their arguments are not
        /// evaluated in other builds either.
        /// </summary>
        [Conditional("DEBUG")]
        public static void TraceDebug(string message)
        {
            Trace.WriteLine(message);
        }

        public static string BuildReportSummary(string title, TReportConfig config)
        {
            if (config == null)
            {
                // A null config yields a single line holding only the title.
                return StringTable.GetString60() + title + StringTable.GetString61();
            }
            // The company names use the same separator as the opinion list.
            string companyNames = ((config.TargetCompanyNameList != null) ? string.Join(StringTable.GetString62(), config.TargetCompanyNameList) : StringTable.GetString63());
            string selectedCompanyName = GetSelectedCompanyName(config);
            return string.Join(Environment.NewLine, StringTable.GetString60() + title, StringTable.GetString64() + config.UserName, StringTable.GetString65() + config.UserCompanyName, string.Format(StringTable.GetString66(), config.WindowTopmostCheck), string.Format(StringTable.GetString67(), config.MsxAlphaCheck), string.Format(StringTable.GetString68(), config.TReportCheck), string.Format(StringTable.GetString69(), config.TReportAutoTextCheck), string.Format(StringTable.GetString70(), config.KindAutoCheck), string.Format(StringTable.GetString71(), config.KindIndex), string.Format(StringTable.GetString72(), config.SelectTargetCompanyNameIndex), StringTable.GetString73() + selectedCompanyName, string.Format(StringTable.GetString74(), config.TargetCompanyNameList?.Length ?? 0), string.Format(StringTable.GetString75(), config.TargetCompanyDic?.Count ?? 0), StringTable.GetString76() + companyNames, string.Format(StringTable.GetString77(), config.MeasureTargetIndex), string.Format(StringTable.GetString78(), config.MeasureSettIndex), string.Format(StringTable.GetString79(), config.TReportDate), StringTable.GetString80() + config.JobFolderPath, StringTable.GetString81() + config.OutputWordPath, string.Format(StringTable.GetString82(), config.IsDuplexPrintCheck), string.Format(StringTable.GetString83(), config.TotalOpinionList?.Length ?? 0), StringTable.GetString84() + JoinOpinionList(config.TotalOpinionList));
        }

        private static string GetSelectedCompanyName(TReportConfig config)
        {
            // A null list returns the same placeholder used for the company list line.
            if (config.TargetCompanyNameList == null)
            {
                return StringTable.GetString63();
            }
            int selectTargetCompanyNameIndex = config.SelectTargetCompanyNameIndex;
            // An index outside the list, such as 2 for a two-name list or -1, gives a separate
            // out-of-range text instead of throwing.
            if (selectTargetCompanyNameIndex < 0 || selectTargetCompanyNameIndex >= config.TargetCompanyNameList.Length)
            {
                return StringTable.GetString85();
            }
            return config.TargetCompanyNameList[selectTargetCompanyNameIndex];
        }

        private static string JoinOpinionList(string[] opinions)
        {
            if (opinions != null)
            {
                // Null opinions become empty strings, so each still takes its slot between
                // separators.
                return string.Join(StringTable.GetString62(), opinions.Select((string opinion) => opinion ?? string.Empty));
            }
            return StringTable.GetString63();
        }
    }
}
