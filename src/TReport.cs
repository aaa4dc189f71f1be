using System;

namespace TaskReport
{
    /// <summary>
    /// 이미지 한 장의 보고서 정보 (TImage.TReport)
    /// </summary>
    public class TReport
    {
        public string Company;
        public byte ReportKind;                     // 0~2, 보고서 종류
        public string MeasureTarget;
        public string UseVoltage;
        public string MeasureSett;
        public bool IsRangeAuto;
        public double RangeMin;
        public double RangeMax;
        public string ThermalPoint1;
        public string ThermalPoint2;
        public string ThermalPoint3;
        public string DiffTemp;
        public string TempResult;                   // 정상 / 주의 / 경계
        public string TotalOpinion;
        public string TotalOpinionUserData;         // 종합 의견 중 사용자 입력 부분
        public string SavedSentenceOpinion;         // 종합 의견 중 설정 문장 부분
        public bool IsTotalOpinionManuallyEdited;
        public DateTime ReportMakeDate;
        public string SpotText;
        public string UserCompany;
        public string UserName;
    }
}
