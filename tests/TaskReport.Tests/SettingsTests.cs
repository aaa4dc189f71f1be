/*
 * Saves the report settings held in VGlobal.tCFG through AppConfigManager and loads them back,
 * checking the values, recovery from a damaged file, migration of the older XML settings file,
 * taking in outside edits, and repair of odd values. The constructor points AppPaths at a fresh
 * temp folder, resets tCFG and clears the record kept by MessageBox.Show, so each test starts with
 * no settings file and no messages. Dispose deletes the folder. Each test fills tCFG, then calls
 * SaveConfiguration and LoadConfiguration in a set order. It then compares tCFG, the file on disk
 * and the captions MessageBox.Show recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using App.Resources;
using Reporting;
using Xunit;

namespace TaskReport.Tests
{
    /// <summary>
    /// Settings jobs through AppConfigManager, each in its own temp folder as AppPaths.CurrentDirectory.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" form (32 hex digits, no dashes) gives each test instance a folder of its
        /// own.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TaskReport.Settings." + Guid.NewGuid().ToString("N"));

        public SettingsTests()
        {
            Directory.CreateDirectory(folder);
            // CurrentDirectory is where the JSON and legacy settings files are looked for.
            // JobFolderPath gets the same folder, so the first test can clear it and check that
            // the load sets it back from the file.
            AppPaths.CurrentDirectory = folder;
            AppPaths.JobFolderPath = folder;
            AppPaths.OutputWordPath = Path.Combine(folder, "out");
            AppOutputOptions.IsDuplexPrintCheck = false;
            VGlobal.tCFG = new TReportConfig();
            // Shown is one list for the whole process. Clearing it lets Assert.Empty and
            // Assert.Single count only the messages of this test.
            Shown.Clear();
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// The settings file name comes from the string table. Tests write to this path directly to
        /// damage or edit the file between calls.
        /// </summary>
        private string JsonPath => Path.Combine(folder, StringTable.GetString1());

        // The MessageBox stand-in is copied into the test output only, so its record is read by name.
        private static List<(string Caption, string Text)> Shown =>
            (List<(string, string)>)Type.GetType("System.Windows.MessageBox, PresentationFramework", true).GetField("Shown").GetValue(null);

        /// <summary>
        /// IncludeFields makes public fields part of the JSON as well as properties, so two configs
        /// compare equal only when both kinds serialize to the same text.
        /// </summary>
        private static string Dump(TReportConfig config) => JsonSerializer.Serialize(config, new JsonSerializerOptions { IncludeFields = true });

        /// <summary>Two companies, the second selected, and values of each field kind that differ from the defaults.</summary>
        private static void FillConfig()
        {
            // This writes straight into the shared tCFG, so it must run after the constructor has
            // installed a new TReportConfig.
            VGlobal.tCFG.UserName = "tester";
            VGlobal.tCFG.TargetCompanyDic = new Dictionary<string, TargetCompany> { ["A"] = new TargetCompany(), ["B"] = new TargetCompany() };
            VGlobal.tCFG.TargetCompanyNameList = ["A", "B"];
            // Index 1 picks "B". The first test expects SelectTargetCompanyValue to come back as
            // that same dictionary object.
            VGlobal.tCFG.SelectTargetCompanyNameIndex = 1;
            VGlobal.tCFG.KindIndex = 2;
            VGlobal.tCFG.GlobalSpotFontSize = 12.5f;
            // These are value tuples. With fields included they serialize as Item1 and Item2, the
            // form the last test writes by hand.
            VGlobal.tCFG.ImagePan = (3, -2);
            VGlobal.tCFG.UserthermalRange = (-5, 45.5);
            VGlobal.tCFG.TReportDate = new DateTime(2024, 5, 6);
            // Four sentences is more than the three a short list is filled up to, so the loader
            // must keep all of them.
            VGlobal.tCFG.TotalOpinionList = ["one", "two", "three", "four"];
        }

        [Fact]
        public void SaveThenLoad_GivesTheSameValuesBack_AndSummarises()
        {
            FillConfig();
            AppConfigManager.SaveConfiguration();
            // The snapshot is taken after the save, so anything the save itself changes in tCFG is
            // part of what the load must reproduce.
            string saved = Dump(VGlobal.tCFG);

            VGlobal.tCFG = new TReportConfig();
            // Clearing the path shows that the load restores it from the file and does not just
            // leave it as it was.
            AppPaths.JobFolderPath = null;
            AppConfigManager.LoadConfiguration();

            Assert.Equal(saved, Dump(VGlobal.tCFG));
            Assert.Equal(folder, AppPaths.JobFolderPath);
            // The selected company is the dictionary's entry, so edits to either reach both.
            Assert.Same(VGlobal.tCFG.TargetCompanyDic["B"], VGlobal.tCFG.SelectTargetCompanyValue);
            Assert.Empty(Shown);

            // The summary is split on Environment.NewLine. Only the first line's position is
            // checked; the others are found by membership.
            string[] lines = ReportFormatter.BuildReportSummary("T", VGlobal.tCFG).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(StringTable.GetString60() + "T", lines[0]);
            Assert.Contains(StringTable.GetString64() + "tester", lines);
            Assert.Contains(StringTable.GetString73() + "B", lines);
            Assert.Contains(StringTable.GetString76() + "A" + StringTable.GetString62() + "B", lines);
            Assert.Contains(StringTable.GetString84() + string.Join(StringTable.GetString62(), "one", "two", "three", "four"), lines);
            // With no config the summary is just the title followed by one fixed string-table
            // text.
            Assert.Equal(StringTable.GetString60() + "T" + StringTable.GetString61(), ReportFormatter.BuildReportSummary("T", null));
        }

        [Fact]
        public void EmptyObjectFile_IsRestoredFromThePreviousSave_WithAWarning()
        {
            FillConfig();
            AppConfigManager.SaveConfiguration();
            AppConfigManager.SaveConfiguration();   // the second save keeps the first as the previous-save backup
            // "{}" is valid JSON, so the test expects recovery to be triggered by missing content,
            // not by a parse error.
            File.WriteAllText(JsonPath, "{}");

            VGlobal.tCFG = new TReportConfig();
            AppConfigManager.LoadConfiguration();

            Assert.Equal("tester", VGlobal.tCFG.UserName);
            // Exactly one message is expected, and its caption is a fixed string-table text.
            Assert.Equal(StringTable.GetString5(), Assert.Single(Shown).Caption);
            // The restored values are expected to be written back over the damaged file.
            Assert.Contains("tester", File.ReadAllText(JsonPath));
        }

        [Fact]
        public void LegacyIni_IsMigratedToJson_AndArchived()
        {
            string iniPath = Path.Combine(folder, StringTable.GetString2());
            // Inside values, ¤ separates list items and the two range ends. ∫ separates a company
            // name, its kinds and its targets. ∥ separates kinds, and a target name ends at …, as
            // the asserts below trace.
            File.WriteAllText(iniPath,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"" + StringTable.GetString101() + "\" value=\"tester\" />" +
                "<add key=\"" + StringTable.GetString131() + "\" value=\"-10¤60\" />" +
                "<add key=\"" + string.Format(StringTable.GetString149(), 0) + "\" value=\"C1∫a∥b∥c∥d∫t1…v1¤t2…v2\" />" +
                "</appSettings></configuration>");

            AppConfigManager.LoadConfiguration();

            // Migration is expected to rename the old file with a suffix rather than delete it,
            // and to show one message.
            Assert.False(File.Exists(iniPath));
            Assert.True(File.Exists(iniPath + StringTable.GetString42()));
            Assert.Equal(StringTable.GetString40(), Assert.Single(Shown).Caption);
            // tCFG now holds what was read back from the JSON file.
            Assert.Equal("tester", VGlobal.tCFG.UserName);
            Assert.Equal((-10.0, 60.0), VGlobal.tCFG.UserthermalRange);
            Assert.Equal(new[] { "C1" }, VGlobal.tCFG.TargetCompanyNameList);
            Assert.Equal(new[] { "a", "b", "c", "d" }, VGlobal.tCFG.TargetCompanyKindList);
            Assert.Contains("t2", VGlobal.tCFG.MeasureTargetList);

            // Companies of the older name-list layout without their own targets each get a copy.
            File.WriteAllText(iniPath, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"" + StringTable.GetString150() + "\" value=\"A¤B\" /></appSettings></configuration>");
            // The loader is called directly on a rewritten file holding only the company name list
            // "A¤B".
            TReportConfig legacy = new TReportConfigLoader(iniPath).Load();
            // Separate list instances mean that editing one company's targets cannot change
            // another's.
            Assert.NotSame(legacy.TargetCompanyDic["A"].MeasureTargetList, legacy.TargetCompanyDic["B"].MeasureTargetList);
        }

        [Fact]
        public void OutsideEdit_BetweenLoadAndSave_IsTakenIn()
        {
            FillConfig();
            AppConfigManager.SaveConfiguration();
            // Loading right after the save records the file's current state. The later write time
            // set below marks the file as changed since then.
            AppConfigManager.LoadConfiguration();
            File.WriteAllText(JsonPath, File.ReadAllText(JsonPath).Replace("\"tester\"", "\"edited\""));
            // Moving the time a minute ahead makes the edit detectable even when it lands within
            // the file system's time resolution.
            File.SetLastWriteTimeUtc(JsonPath, DateTime.UtcNow.AddMinutes(1));

            VGlobal.tCFG.UserName = "unsaved";
            // The unsaved in-memory name is expected to lose: the save takes in "edited", shows
            // one message and writes the edited value.
            AppConfigManager.SaveConfiguration();

            Assert.Equal("edited", VGlobal.tCFG.UserName);
            Assert.Equal(StringTable.GetString35(), Assert.Single(Shown).Caption);
            Assert.Contains("\"edited\"", File.ReadAllText(JsonPath));
        }

        [Fact]
        public void Load_FillsAShortOpinionList_ResetsAReversedRange_AndAddsTheDefaultCompany()
        {
            // The second opinion entry is blank, the range is reversed (80 before -20) and the
            // company dictionary is empty.
            File.WriteAllText(JsonPath, "{\"TotalOpinionList\":[\"mine\",\" \"],\"UserthermalRange\":{\"Item1\":80,\"Item2\":-20},\"TargetCompanyDic\":{}}");

            AppConfigManager.LoadConfiguration();

            // The blank entry is expected to be dropped and the list filled to three with
            // string-table defaults. The range comes back ordered as (-20, 80).
            Assert.Equal(new[] { "mine", StringTable.GetString48(), StringTable.GetString49() }, VGlobal.tCFG.TotalOpinionList);
            Assert.Equal((-20.0, 80.0), VGlobal.tCFG.UserthermalRange);
            // The empty dictionary gets one default company, which also becomes the selected one.
            Assert.Equal(new[] { StringTable.GetString33() }, VGlobal.tCFG.TargetCompanyNameList);
            Assert.Equal(StringTable.GetString33(), VGlobal.tCFG.SelectTargetCompanyValue.Name);
            Assert.Empty(Shown);
        }
    }
}
