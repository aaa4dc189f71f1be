// Stand-in for the FLIR Atlas SDK (Flir.Atlas.Image.Palettes), written from this program's calls only.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Flir.Atlas.Image.Palettes
{
    // A colour ramp from cold (first colour) to hot (last colour).
    public class Palette
    {
        private readonly Color[] ramp;

        internal Palette(string name, params Color[] ramp)
        {
            Name = name;
            this.ramp = ramp;
        }

        public string Name { get; }

        internal Color ColorAt(double f)
        {
            double p = Math.Max(0, Math.Min(1, f)) * (ramp.Length - 1);
            int i = Math.Min((int)p, ramp.Length - 2);
            double k = p - i;
            Color a = ramp[i], b = ramp[i + 1];
            return Color.FromArgb((int)(a.R + (b.R - a.R) * k), (int)(a.G + (b.G - a.G) * k), (int)(a.B + (b.B - a.B) * k));
        }
    }

    public static class PaletteManager
    {
        // The order the program lists them in; Iron is the first.
        public static IList<Palette> Palettes { get; } = new List<Palette>
        {
            new Palette("Iron", Color.FromArgb(0, 0, 0), Color.FromArgb(40, 0, 140), Color.FromArgb(190, 0, 130), Color.FromArgb(240, 90, 0), Color.FromArgb(255, 200, 0), Color.FromArgb(255, 255, 255)),
            new Palette("Rainbow", Color.FromArgb(0, 0, 128), Color.FromArgb(0, 0, 255), Color.FromArgb(0, 255, 255), Color.FromArgb(0, 255, 0), Color.FromArgb(255, 255, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 255, 255)),
            new Palette("Gray", Color.FromArgb(0, 0, 0), Color.FromArgb(255, 255, 255)),
            new Palette("HighContrast", Color.FromArgb(0, 0, 0), Color.FromArgb(0, 0, 255), Color.FromArgb(0, 255, 0), Color.FromArgb(255, 255, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 255), Color.FromArgb(255, 255, 255)),
            new Palette("Arctic", Color.FromArgb(0, 0, 40), Color.FromArgb(0, 60, 160), Color.FromArgb(80, 180, 255), Color.FromArgb(255, 160, 0), Color.FromArgb(255, 255, 120)),
            new Palette("Lava", Color.FromArgb(0, 0, 0), Color.FromArgb(30, 60, 90), Color.FromArgb(150, 0, 0), Color.FromArgb(255, 120, 0), Color.FromArgb(255, 255, 200)),
            new Palette("Glowbow", Color.FromArgb(0, 0, 0), Color.FromArgb(160, 0, 0), Color.FromArgb(255, 100, 0), Color.FromArgb(255, 230, 0), Color.FromArgb(255, 255, 255)),
            new Palette("WhiteHot", Color.FromArgb(16, 16, 16), Color.FromArgb(128, 128, 128), Color.FromArgb(255, 255, 255)),
        };

        public static Palette Iron => Palettes[0];
    }
}
