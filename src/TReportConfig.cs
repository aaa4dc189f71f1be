using System;
using System.Collections.Generic;
using System.IO;
using App.Resources;

namespace TaskReport
{
    /// <summary>
    /// 재시작 후에도 유지되는 설정 (VGlobal.tCFG). AppConfigManager가 필드째 JSON으로 저장합니다.
    /// 초기값은 TReportConfigLoader.Load가 없는 키에 주는 값과 같습니다.
    /// ImagePan 등의 튜플은 Item1/Item2를 직접 고치므로 속성이 아닌 필드입니다.
    /// </summary>
    public class TReportConfig
    {
        // 사용자
        public string UserName = StringTable.GetString102();
        public string UserCompanyName = StringTable.GetString104();

        // 고객사와 측정 대상
        public Dictionary<string, TargetCompany> TargetCompanyDic = new Dictionary<string, TargetCompany>();
        public string[] TargetCompanyNameList;
        public int SelectTargetCompanyNameIndex;
        public TargetCompany SelectTargetCompanyValue;
        public List<string> TargetCompanyKindList;
        public string[] MeasureTargetList;
        public List<string> UseVolTageList;
        public int MeasureTargetIndex;
        public byte MeasureSettIndex;
        public bool AutoCompanyCheck;

        // 보고서
        public byte KindIndex;
        public bool KindAutoCheck;
        public DateTime TReportDate = DateTime.Today;
        public bool TReportDateCheck;
        public string[] TotalOpinionList = { StringTable.GetString47(), StringTable.GetString48(), StringTable.GetString49() };
        public bool TReportCheck = true;
        public bool TReportAutoTextCheck = true;
        public bool SetdDefaultOpinion;
        public string TREditItem;
        public double TempNormalThreshold = 5.0;    // 온도 차가 이 값 이하이면 정상
        public double TempWarningThreshold = 10.0;  // 이 값 이상이면 경계

        // 스팟과 구역
        public bool UserSpotTextCheck;
        public string UserSpotText = StringTable.GetString118();
        public bool AreaPointChecK;
        public bool AreaPointKindCheck;
        public byte RectangColorIndex;
        public float PointNameSize = 10f;
        public float GlobalSpotFontSize = 10f;

        // 열화상 표시
        public int SelPaletteIndex;
        public byte UserThermalRangeIndex;      // 0.자동, 1.오토, 2.사용자
        public (double, double) UserthermalRange = (-20.0, 80.0);
        public (int, int) ImagePan = (0, 0);
        public bool SyncRateCheck = true;
        public bool MsxAlphaCheck = true;
        public bool ParameterCheck = true;
        public double Parameter1 = 2.0;
        public double Parameter2 = 1.0;
        public double Parameter3 = 0.95;
        public double Parameter4 = 20.0;
        public bool PhaseVolCheck;
        public byte ImageViewMode;
        public bool ImageZoomChecK;

        // 출력
        public string JobFolderPath = string.Empty;
        public string OutputWordPath;               // 비어 있으면 AppConfigManager가 실행 폴더 아래 보고서 폴더로 채움
        public bool IsDuplexPrintCheck;
        public bool PDFMakrCheck;
        public bool OnlyPDFMakeCheck;
        public bool IsOverFileCheck = true;
        public bool IsDisplayCheck = true;
        public bool IsCloseOnComplete;

        // 창
        public bool WindowTopmostCheck;
        public bool IsDarkMode;
        public (double, double) WindowSize;
        public (double, double) WindowPosition;
        public double ThumbnailWidth = 165.0;
        public double PreviewThumbnailWidth = 150.0;

        /// <summary>
        /// 출력 폴더를 만들고, 폴더가 있으면 true
        /// </summary>
        public bool MakeOutputDirectory(string path)
        {
            Directory.CreateDirectory(path);
            return Directory.Exists(path);
        }
    }
}
