/*
 * Builds each test file in one memory stream. The first part is a plain 40×30 checkerboard JPEG; a
 * BinaryWriter then appends the rest directly after it. Strings go out with a length prefix in
 * UTF-8 and numbers in little-endian binary, so a reader must take every field in exactly this
 * order and type.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace TaskReport.Tests
{
    /// <summary>
    /// Writes small radiometric JPEGs in the layout of the FLIR stand-in (stubs/FlirAtlas): a JPEG,
    /// then the marker, model, date, description, photo, parameters, range, palette and the
    /// temperatures, one °C value per pixel.
    /// </summary>
    internal static class ThermalJpeg
    {
        public const int Width = 40, Height = 30;
        public const string Model = "TR-CAM 1";
        public static readonly DateTime Taken = new DateTime(2024, 3, 5, 10, 20, 30);
        public const double RangeMin = 10, RangeMax = 50;
        // Thermal parameters the temperatures are measured with.
        public const double Emissivity = 0.95, Distance = 1.0, Reflected = 20.0;

        public static void Write(string path, Func<int, int, double> temperature, string description = "")
        {
            using (var photo = new Bitmap(Width, Height))
            using (var file = new MemoryStream())
            using (var w = new BinaryWriter(file, Encoding.UTF8))
            {
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        photo.SetPixel(x, y, (x + y) % 2 == 0 ? Color.DarkGray : Color.LightGray);
                // The first save writes the JPEG to the start of the stream, and the marker bytes
                // follow right after it.
                photo.Save(file, ImageFormat.Jpeg);
                // The marker is raw ASCII with no length prefix, unlike the strings after it.
                w.Write(Encoding.ASCII.GetBytes("RADIOMETRIC-BLOCK"));
                w.Write(Model);
                // ToBinary packs the DateTime's ticks and kind into one long.
                w.Write(Taken.ToBinary());
                w.Write(description);
                using (var ms = new MemoryStream())
                {
                    // The photo is encoded again into its own stream so its byte length can be
                    // written before it.
                    photo.Save(ms, ImageFormat.Jpeg);
                    w.Write((int)ms.Length);
                    w.Write(ms.ToArray());
                }
                w.Write(Emissivity);
                w.Write(Distance);
                w.Write(Reflected);
                w.Write(RangeMin);
                w.Write(RangeMax);
                w.Write("Rainbow");
                w.Write(Width);
                w.Write(Height);
                // Values are row by row, y outer and x inner, each narrowed to float.
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        w.Write((float)temperature(x, y));
                // Flush pushes the writer's buffered bytes into the stream before the file is
                // written.
                w.Flush();
                File.WriteAllBytes(path, file.ToArray());
            }
        }
    }
}
