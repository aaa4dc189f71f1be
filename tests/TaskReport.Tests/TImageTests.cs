/*
 * Drives TImage through opening a radiometric JPEG written by ThermalJpeg, placing spots and
 * areas, changing thermal parameters and range modes, and saving the report into the file and
 * reading it back. The constructor makes a temp folder the current directory, clears tCFG and
 * loads settings with no settings file present. It then writes a 40×30 image that is 20 °C
 * everywhere except the four pixels set by Scene. OpenAsync initialises from the file and then
 * renders with the current settings. AddSpots places and draws spots, which fills TImage.TReport.
 * Tests change tCFG thresholds and parameters mid-test, and the next draw call is expected to use
 * them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Resources;
using Xunit;

namespace TaskReport.Tests
{
    /// <summary>
    /// Image jobs through TImage in the order MainWindow calls it, on files of ThermalJpeg.
    /// </summary>
    public class TImageTests : IDisposable
    {
        /// <summary>
        /// A fresh Guid per instance keeps the folders of separate tests apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TaskReport.TImage." + Guid.NewGuid().ToString("N"));
        private readonly string path;

        public TImageTests()
        {
            Directory.CreateDirectory(folder);
            AppPaths.CurrentDirectory = folder;
            // Clearing tCFG keeps values set by an earlier test from reaching this one; the load
            // supplies the settings.
            VGlobal.tCFG = null;
            AppConfigManager.LoadConfiguration();
            path = Path.Combine(folder, "a.jpg");
            ThermalJpeg.Write(path, Scene);
        }

        public void Dispose() => Directory.Delete(folder, true);

        // 20 °C with four known pixels.
        private static double Scene(int x, int y) =>
            x == 20 && y == 10 ? 23.0 :
            x == 30 && y == 20 ? 27.3 :
            x == 6 && y == 4 ? 35.5 :
            x == 9 && y == 7 ? 12.0 : 20.0;

        /// <summary>
        /// Settings changed before this call, such as the range mode, are in force for the first
        /// render. The last argument forces the refresh.
        /// </summary>
        private static async Task<TImage> OpenAsync(string file)
        {
            var image = new TImage();
            await image.InitializeThermalImageAsync(file);
            image.RefreshRenderedImages(image.IsTReport, VGlobal.tCFG.SyncRateCheck, AppSession.SelRetColor, true);
            return image;
        }

        /// <summary>
        /// Each spot is drawn as soon as it is placed. The report then lists the spot values as
        /// ThermalPoint1 to ThermalPoint3 in placement order.
        /// </summary>
        private static void AddSpots(TImage image, params Point[] points)
        {
            foreach (Point pt in points)
            {
                image.SetSpot(pt);
                image.DrawSpotPointThermalImage();
            }
        }

        /// <summary>
        /// The expected automatic sentence is built from the report's own verdict and difference,
        /// so it follows any threshold change.
        /// </summary>
        private static string AutoOpinion(TImage image) =>
            "본 구간은 " + image.TReport.TempResult + " 상태로 판단되며, " + image.TReport.DiffTemp + "℃의 온도 차이가 발생되고 있으니 추후 온도 완화여부 확인 요망.";

        /// <summary>
        /// This is the expected line for opinion list entry index: a string-table prefix, a space,
        /// then the entry.
        /// </summary>
        private static string Sentence(int index) => StringTable.GetString195() + " " + VGlobal.tCFG.TotalOpinionList[index];

        [Fact]
        public async Task Open_ThreeSpots_GiveTemperaturesDifferenceVerdictAndOpinion()
        {
            using (TImage image = await OpenAsync(path))
            {
                Assert.Equal((ThermalJpeg.Width, ThermalJpeg.Height), (image.Width, image.Height));
                Assert.Equal(ThermalJpeg.Model, image.Model);
                Assert.Equal(ThermalJpeg.Taken, image.ImageMakeDateTime);
                Assert.Equal((ThermalJpeg.RangeMin, ThermalJpeg.RangeMax), (image.GetRangeMin(), image.GetRangeMax()));
                // AutoRange is the lowest and highest pixel: 12.0 at (9,7) and 35.5 at (6,4).
                Assert.Equal((12.0, 35.5), image.AutoRange);
                Assert.Equal(1, image.initPalette);

                // (5,5) is background, so the spots read 20, 23 and 27.3. The difference is
                // highest minus lowest: 27.3 − 20 = 7.3.
                AddSpots(image, new Point(5, 5), new Point(20, 10), new Point(30, 20));
                Assert.Equal(new[] { "20", "23", "27.3" }, new[] { image.TReport.ThermalPoint1, image.TReport.ThermalPoint2, image.TReport.ThermalPoint3 });
                Assert.Equal("7.3", image.TReport.DiffTemp);
                Assert.Equal(StringTable.GetString189(), image.TReport.TempResult);
                // With default thresholds the display is the automatic sentence, then list entry 1
                // on the next line.
                Assert.Equal(AutoOpinion(image) + "\r\n" + Sentence(1), image.GetDisplayOpinion());

                // A difference equal to the normal threshold is normal; equal to the warning one, alert.
                VGlobal.tCFG.TempNormalThreshold = 7.3;
                // This redraws the spots already placed, recomputing the verdict with the
                // thresholds just set.
                image.GetDrawPointThermalImage();
                Assert.Equal("정상", image.TReport.TempResult);
                VGlobal.tCFG.TempNormalThreshold = 5;
                VGlobal.tCFG.TempWarningThreshold = 7.3;
                image.GetDrawPointThermalImage();
                Assert.Equal(StringTable.GetString190(), image.TReport.TempResult);

                // A fourth spot is placed without drawing, and the count still stays at 3.
                image.SetSpot(new Point(6, 4));
                Assert.Equal(3, image.GetSpotCount());
            }
        }

        [Fact]
        public async Task Areas_GiveMinMaxAverage_AndHotSpotsBecomeSpots()
        {
            using (TImage image = await OpenAsync(path))
            {
                image.ISRectangle = true;
                // The rectangle at (2,2), 10×8, spans x 2..11 and y 2..9. Its 80 pixels are 78 at
                // 20 °C plus 35.5 and 12, so the average is 1607.5 / 80 = 20.09, shown as 20.1.
                image.SetMeasurementRectangle(new Rectangle(2, 2, 10, 8));
                image.GetArea1RectanglePointThermalImage(Color.Red);
                // The area fills the three points as minimum, maximum and average. Its difference
                // is 35.5 − 12 = 23.5.
                Assert.Equal(new[] { "12", "35.5", "20.1" }, new[] { image.TReport.ThermalPoint1, image.TReport.ThermalPoint2, image.TReport.ThermalPoint3 });
                Assert.Equal("23.5", image.TReport.DiffTemp);
                Assert.Equal(StringTable.GetString190(), image.TReport.TempResult);

                image.ISRectangle = false;
                // Earlier spots are cleared, so only the spots made from the areas below are
                // listed.
                image.SpotClear(true);
                // Each area puts a spot on its hottest pixel: (6,4) at 35.5 here, and (30,20) at
                // 27.3 in x 25..34, y 15..24, giving 35.5 − 27.3 = 8.2.
                image.GetArea3RectanglePointThermalImage(new Rectangle(2, 2, 10, 8));
                image.GetArea3RectanglePointThermalImage(new Rectangle(25, 15, 10, 10));
                Assert.Equal(new[] { new Point(6, 4), new Point(30, 20) }, image.GetMeasurementSpotsList().Select(s => s.Point));
                Assert.Equal(("35.5", "27.3", "8.2"), (image.TReport.ThermalPoint1, image.TReport.ThermalPoint2, image.TReport.DiffTemp));
            }
        }

        // Object temperature under new parameters for the same radiance (grey body, kelvin).
        private static double GreyBody(double t, double e0, double r0, double e1, double r1)
        {
            // The offset turns °C into kelvin.
            double k = 273.15;
            // w is the radiance in T⁴ units: the object's share at emissivity e0 plus the
            // reflected share (1 − e0) at r0.
            double w = e0 * Math.Pow(t + k, 4) + (1 - e0) * Math.Pow(r0 + k, 4);
            // This solves for the object temperature under e1 and r1: take away the new reflected
            // share, divide by e1, take the fourth root and go back to °C. With e1 = e0 and r1 =
            // r0 it returns t.
            return Math.Pow((w - (1 - e1) * Math.Pow(r1 + k, 4)) / e1, 0.25) - k;
        }

        [Fact]
        public async Task Parameters_ChangeTheMeasuredValues()
        {
            using (TImage image = await OpenAsync(path))
            {
                AddSpots(image, new Point(6, 4), new Point(5, 5));
                // ApplyThermalParameters: the settings' values, or the image's own when switched off.
                VGlobal.tCFG.Parameter3 = 0.8;
                VGlobal.tCFG.Parameter4 = 40;
                image.Distance = VGlobal.tCFG.Parameter2;
                image.Emissivity = VGlobal.tCFG.Parameter3;
                image.ReflectedTemperature = VGlobal.tCFG.Parameter4;
                image.GetDrawPointThermalImage();
                // The expected values recompute each pixel from the file's emissivity 0.95 and
                // reflected 20 °C to 0.8 and 40 °C, rounded to one decimal like the report.
                double hot = Math.Round(GreyBody(35.5, ThermalJpeg.Emissivity, ThermalJpeg.Reflected, 0.8, 40), 1);
                double room = Math.Round(GreyBody(20, ThermalJpeg.Emissivity, ThermalJpeg.Reflected, 0.8, 40), 1);
                Assert.Equal((hot.ToString(), room.ToString()), (image.TReport.ThermalPoint1, image.TReport.ThermalPoint2));
                // A point's text is the rounded value followed by " ℃".
                Assert.Equal(hot + " ℃", image.GetPointThermal(new Point(6, 4)));

                // Going back to the image's own defaults restores the file's values, shown as
                // "35.5" and "20".
                image.Emissivity = image.DefaultEmissivity;
                image.ReflectedTemperature = image.DefaultReflectedTemperature;
                image.GetDrawPointThermalImage();
                Assert.Equal(("35.5", "20"), (image.TReport.ThermalPoint1, image.TReport.ThermalPoint2));
            }
        }

        [Theory]
        [InlineData(0, 10, 50)]     // the range stored in the image
        [InlineData(1, 12, 35.5)]   // lowest..highest temperature
        [InlineData(2, 15, 30)]     // the user's range
        public async Task RangeModes_SetTheReportRange(byte mode, double min, double max)
        {
            // Mode 0 takes the file's range (10..50), mode 1 the lowest and highest pixel
            // (12..35.5), and mode 2 the user range set on the next line.
            VGlobal.tCFG.UserThermalRangeIndex = mode;
            VGlobal.tCFG.UserthermalRange = (15, 30);
            // Both settings are made before opening, so the first render already uses them.
            using (TImage image = await OpenAsync(path))
            {
                Assert.Equal((min, max), (image.TReport.RangeMin, image.TReport.RangeMax));
                Assert.Equal((min, max), (image.GetRangeMin(), image.GetRangeMax()));
            }
        }

        [Fact]
        public async Task SaveThenReopen_GivesTheReportBack_AndResetRemovesIt()
        {
            // plain is a thermal file never saved with a report, and photo is an ordinary JPEG
            // with no radiometric block. Neither should be reported as holding a report.
            string plain = Path.Combine(folder, "plain.jpg"), photo = Path.Combine(folder, "photo.jpg");
            ThermalJpeg.Write(plain, Scene);
            using (var bitmap = new Bitmap(4, 4))
                bitmap.Save(photo, System.Drawing.Imaging.ImageFormat.Jpeg);

            // Mode 1 makes the saved report auto-ranged, with 12..35.5 from the pixels.
            VGlobal.tCFG.UserThermalRangeIndex = 1;
            using (TImage image = await OpenAsync(path))
            {
                AddSpots(image, new Point(5, 5), new Point(20, 10), new Point(30, 20));
                // SaveReportFields, then the report goes into the file.
                image.TReport.Company = "ACME";
                image.TReport.ReportKind = 2;
                image.TReport.MeasureTarget = "Panel A";
                image.TReport.UseVoltage = "380V";
                image.TReport.MeasureSett = "Indoor";
                // After reopening, only the appended line is expected as user data. The list
                // sentence becomes the saved sentence, and the opinion is flagged as edited by
                // hand.
                image.UpdateDirectOpinionFromUI(image.GetDisplayOpinion() + "\r\nmy note");
                image.ISRectangle = true;
                image.RectangleColor = Color.Orange.ToArgb();
                image.SpotLabelOffsets[1] = new Point(3, -4);
                image.SpotLabelColors[2] = Color.Yellow;
                image.GlobalSpotFontSize = 12.5f;
                image.SetTreportInfo();
                image.Save();
                // The open image holds the report it wrote, as reselecting it after the save reads it.
                Assert.Equal((true, true), (image.IsTReport, image.TReport.IsRangeAuto));
            }

            Assert.True(await TImage.CheckIsTReportAsync(path));
            // The result is looked up by path, one entry for each file given.
            var found = await TImage.CheckMultipleTReportAsync(new[] { path, plain, photo });
            Assert.Equal(new[] { true, false, false }, new[] { found[path], found[plain], found[photo] });

            using (TImage image = await OpenAsync(path))
            {
                TReport r = image.TReport;
                Assert.True(image.IsTReport);
                Assert.Equal(("ACME", (byte)2, "Panel A", "380V", "Indoor"), (r.Company, r.ReportKind, r.MeasureTarget, r.UseVoltage, r.MeasureSett));
                Assert.Equal((true, 12.0, 35.5), (r.IsRangeAuto, r.RangeMin, r.RangeMax));
                Assert.Equal((true, Color.Orange.ToArgb()), (image.ISRectangle, image.RectangleColor));
                Assert.Equal(new Point(3, -4), image.SpotLabelOffsets[1]);
                Assert.Equal(Color.Yellow.ToArgb(), image.SpotLabelColors[2].ToArgb());
                Assert.Equal(12.5f, image.GlobalSpotFontSize);
                Assert.Equal((VGlobal.tCFG.TotalOpinionList[1], "my note", true), (r.SavedSentenceOpinion, r.TotalOpinionUserData, r.IsTotalOpinionManuallyEdited));
                // Spot values are still read from the saved file: (30,20) gives 27.3.
                Assert.Equal("27.3 ℃", image.GetPointThermal(new Point(30, 20)));

                // ResetSave clears the flag on the open image. The check after disposal confirms
                // the report is gone from the file as well.
                image.ResetSave();
                Assert.False(image.IsTReport);
            }
            Assert.False(await TImage.CheckIsTReportAsync(path));

            // The older 13-field layout: opinion at 6, then range, area flag and colour.
            var old = new TImage();
            // Split on ¤ the first field is empty, then company, kind, target, voltage and
            // measuring setting take fields 1 to 5.
            old.MakeTReport("¤ACME¤1¤Panel A¤380V¤Indoor¤old note¤True¤10¤40¤True¤-65536¤");
            Assert.Equal(("ACME", "Indoor", "old note", true, 10.0, 40.0), (old.TReport.Company, old.TReport.MeasureSett, old.TReport.TotalOpinionUserData, old.TReport.IsRangeAuto, old.TReport.RangeMin, old.TReport.RangeMax));
            Assert.Equal((true, -65536), (old.ISRectangle, old.RectangleColor));
        }

        [Fact]
        public async Task Save_WithTheConfiguredPan_KeepsTheDrawnArea()
        {
            // The same area is saved once with sync off and once with it on, each time from a
            // freshly written a.jpg, and the two file contents are compared.
            var saved = new byte[2][];
            foreach (bool sync in new[] { false, true })
            {
                VGlobal.tCFG.SyncRateCheck = sync;
                ThermalJpeg.Write(path, Scene);
                using (TImage image = await OpenAsync(path))
                {
                    image.SetMeasurementRectangle(new Rectangle(10, 10, 20, 12));
                    image.GetArea1RectanglePointThermalImage(Color.Red);
                    image.Save();
                    image.Save();   // saved again, as after a further edit of the report fields
                }
                // The bytes are read after disposal, once the image has released the file.
                saved[sync ? 1 : 0] = File.ReadAllBytes(path);
            }
            // The pan is 0, so restoring it for the save changes nothing that is drawn.
            Assert.Equal(saved[0], saved[1]);
        }

        [Fact]
        public async Task Opinion_SplitsLegacyText_AndDisplayDropsRepeatedSentences()
        {
            var image = new TImage();
            // The text splits at the first ¶¶: before it is the saved sentence, and the rest,
            // later ¶¶ included, is user data.
            image.ParseLegacyOpinion("saved¶¶user¶¶more");
            Assert.Equal(("saved", "user¶¶more"), (image.TReport.SavedSentenceOpinion, image.TReport.TotalOpinionUserData));
            // In the line-based form, a line equal to a list entry becomes the saved sentence. A
            // line starting with the automatic tag is expected to be dropped, and the rest becomes
            // user data with ¶ turned into CRLF.
            image.ParseLegacyOpinion("[자동 판단] old\r\n" + VGlobal.tCFG.TotalOpinionList[2] + "\r\nnote one¶note two");
            Assert.Equal((VGlobal.tCFG.TotalOpinionList[2], "note one\r\nnote two"), (image.TReport.SavedSentenceOpinion, image.TReport.TotalOpinionUserData));

            using (TImage opened = await OpenAsync(path))
            {
                AddSpots(opened, new Point(5, 5), new Point(30, 20));
                string display = AutoOpinion(opened) + "\r\n" + Sentence(1);
                // The user data already starts with the displayed opinion, and the display is
                // expected to show it once, not twice.
                opened.TReport.TotalOpinionUserData = display + "\r\nmy note";
                Assert.Equal(display + "\r\nmy note", opened.GetDisplayOpinion());
            }
        }
    }
}
