namespace TaskReport
{
    /// <summary>
    /// TImage가 이미지에 그리고 설명(description)을 읽고 쓸 때 쓰는 상수
    /// </summary>
    public static class TCommon
    {
        public const string ENG_FONT = "Arial";
        public const string KOR_FONT = "Malgun Gothic";

        // 설명 항목 구분자와 끝 표시. MakeTReport와 IsTReportDescription이 '¤'로 나누어 읽음
        public const string FIELD_SEPARATOR = "¤";
        public const string TR = "¤";

        // 보고서 종류(ReportKind 0, 1, 그 외)별 제목 뒤 문구
        public const string ADDITION_S1 = "정기 점검";
        public const string ADDITION_S2 = "특별 점검";
        public const string ADDITION_S3 = "기타 점검";

        public const string TREPORT_MSG0 = "{0} 열화상 점검 ({1})";      // {0}=회사, {1}=종류 문구
        public const string TREPORT_MSG1 = "측정 구간: {0}  온도 차: {1}℃"; // {0}=측정 대상, {1}=온도 차
        public const string TREPORT_MSG2 = "열화상 점검 보고서 이미지";

        public const string IMGSAVE_WARN = "이미지를 저장하지 못했습니다.";
        public const string ERR_TITLE = "오류";
    }
}
