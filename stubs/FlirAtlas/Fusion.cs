// Stand-in for the FLIR Atlas SDK (Flir.Atlas.Image.Fusion), written from this program's calls only.
namespace Flir.Atlas.Image.Fusion
{
    public enum FusionMode { Msx, VisualOnly }

    public class MsxSettings
    {
        // Weight of the photo's detail drawn over the thermal colours.
        public double Alpha { get; set; } = 1.0;
    }

    public class FusionSettings
    {
        public FusionMode Mode { get; set; } = FusionMode.Msx;
        public MsxSettings Msx { get; } = new MsxSettings();
        // Shift of the photo against the thermal image, in thermal pixels.
        public int PanX { get; set; }
        public int PanY { get; set; }
    }
}
