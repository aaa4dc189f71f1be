/*
 * Holds application-wide state in static members. VGlobal carries version strings, the config, the
 * selected and open images, company data, voltages and a fixed list of labels built from
 * StringTable. Its selection setter ties choosing a new image to closing the old one. AppSession
 * carries further session flags, scale factors, a color, an item name and a list of files. None of
 * these members are synchronized.
 */
using System.Collections.Generic;
using System.Text.Json;
using App.Resources;
namespace TaskReport
{
    public class VGlobal
    {
        public static string TReportVer;
        public static string tcfgTReportVer;

        private static TImage _SelectdTImage;

        public static TImage SelectdTImage
        {
            get => _SelectdTImage;
            set
            {
                // Selecting another image closes the one selected before.
                if (_SelectdTImage != null && _SelectdTImage != value)
                {
                    // Assigning the same instance again closes nothing. Assigning null closes the
                    // current image and clears the selection.
                    _SelectdTImage.Close();
                }
                _SelectdTImage = value;
            }
        }

        public static TReportConfig tCFG;

        /// <summary>
        /// Opened images by file path.
        /// </summary>
        public static Dictionary<string, TImage> TImageCollection = new Dictionary<string, TImage>();

        /// <summary>
        /// Holds a single TargetCompany, not a collection.
        /// </summary>
        public static TargetCompany TargetCompanyList;

        public static string[] VolTageList;

        /// <summary>
        /// Built once when VGlobal is first used. It holds 25 StringTable entries in the order
        /// written, not in numeric order.
        /// </summary>
        public static List<string> MeasureTargetList = new List<string>()
        {
        StringTable.GetString51(), StringTable.GetString32(), StringTable.GetString52(), StringTable.GetString54(), StringTable.GetString53(), StringTable.GetString55(), StringTable.GetString56(),
        StringTable.GetString241(), StringTable.GetString242(), StringTable.GetString243(), StringTable.GetString244(), StringTable.GetString246(), StringTable.GetString247(), StringTable.GetString248(),
        StringTable.GetString249(), StringTable.GetString250(), StringTable.GetString251(), StringTable.GetString252(), StringTable.GetString253(), StringTable.GetString264(), StringTable.GetString265(),
        StringTable.GetString266(), StringTable.GetString267(), StringTable.GetString268(), StringTable.GetString245()
        };
    }



    public static class AppSession
    {
        public static bool IsFlag = true;
        public static bool IsTempReset = false;
        public static bool IsShowNoTReportCheck = true;

        /// <summary>
        /// Both factors start at 1.0.
        /// </summary>
        public static double ScaleFactorX = 1.0;
        public static double ScaleFactorY = 1.0;
        public static System.Drawing.Color SelRetColor;
        public static string SelectItemName;

        /// <summary>
        /// Starts empty and is shared by every part of the app that reads or adds to it.
        /// </summary>
        public static List<string> OpenErrorFileList = new List<string>();
    }
}
