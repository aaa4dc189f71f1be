namespace App.Resources
{
    /// <summary>
    /// Texts and names used by the program, one method per id.
    /// </summary>
    public static class StringTable
    {
        // 설정 파일 이름
        public static string GetString1() => "settings.json";
        /// <summary>
        /// The INI file name that settings are migrated from when the JSON file cannot be read, as
        /// GetString6 reports.
        /// </summary>
        public static string GetString2() => "TaskReport.ini";
        /// <summary>
        /// A fixed name, unlike GetString4, so only one file by this name exists at a time.
        /// </summary>
        public static string GetString3() => "settings.backup.previous.json";
        /// <summary>
        /// Format with a DateTime. The yyyyMMdd part always gives eight digits, so these names sort
        /// by day.
        /// </summary>
        public static string GetString4() => "settings.backup.{0:yyyyMMdd}.json";

        // 설정 읽기·복원 알림
        public static string GetString5() => "설정 복원";
        /// <summary>
        /// Ends with ": " so the settings path follows, then GetString7 and the cause.
        /// </summary>
        public static string GetString6() => "설정 파일을 읽을 수 없어 이전 INI 설정에서 옮겨 왔습니다.\n설정 파일: ";
        public static string GetString7() => "\n원인: ";
        public static string GetString8() => "설정 초기화";
        public static string GetString9() => "설정 파일을 읽을 수 없어 기본값으로 시작합니다.\n설정 파일: ";
        public static string GetString10() => "현재 설정";
        public static string GetString11() => "이전 저장본";
        public static string GetString12() => "이전 저장 백업";
        public static string GetString13() => "전일 백업본";
        public static string GetString14() => "전일 백업";
        public static string GetString15() => " 파일이 없습니다.";
        public static string GetString16() => "설정 파일을 읽을 수 없어 ";
        /// <summary>
        /// Read as GetString16 + backup label + this + settings path + GetString18 + backup path +
        /// GetString19.
        /// </summary>
        public static string GetString17() => "에서 복원했습니다.\n설정 파일: ";
        public static string GetString18() => "\n사용한 백업: ";
        public static string GetString19() => "\n복원된 설정을 확인해 주세요.";
        public static string GetString20() => " 읽기 실패: ";
        public static string GetString21() => "파일이 비어 있습니다.";
        public static string GetString22() => "설정 항목이 없습니다.";
        public static string GetString23() => "설정을 해석할 수 없습니다.";

        // JSON 속성 이름 (TReportConfig 필드 이름)
        public static string GetString24() => "TargetCompanyNameList";
        /// <summary>
        /// These names are what saved files hold, so renaming one leaves that stored list unread in
        /// existing files.
        /// </summary>
        public static string GetString25() => "MeasureTargetList";
        public static string GetString26() => "UseVolTageList";
        public static string GetString27() => "TargetCompanyKindList";

        // 기본 종류 (점검 월, 숫자만)
        public static string GetString28() => "1";
        public static string GetString29() => "4";
        public static string GetString30() => "7";
        public static string GetString31() => "10";

        public static string GetString32() => "전주";
        /// <summary>
        /// Placed between list items; GetString63 stands in for an empty list.
        /// </summary>
        public static string GetString33() => "기본";

        public static string GetString34() => "외부 변경";
        public static string GetString35() => "설정 다시 읽음";
        public static string GetString36() => "다른 프로그램에서 바뀐 설정 파일을 다시 읽었습니다.\n";
        public static string GetString37() => "설정 저장 중단";
        public static string GetString38() => "다른 프로그램에서 바뀐 설정 파일을 읽을 수 없어 저장하지 않았습니다.\n";
        public static string GetString39() => "이관 확인";
        public static string GetString40() => "설정 이관";
        public static string GetString41() => "이전 INI 설정을 새 설정 파일로 옮겼습니다.";
        public static string GetString42() => ".migrated";
        public static string GetString43() => ".tmp";
        public static string GetString44() => "Output";
        public static string GetString45() => "작성자";
        public static string GetString46() => "회사명";

        // 기본 판정 문장 (정상, 주의, 경계); "본 영상은 " 뒤에 붙는다
        public static string GetString47() => "정상 범위로 보이며 현 상태를 유지하면 됩니다.";
        public static string GetString48() => "온도 차이가 있어 다음 점검 때 다시 확인이 필요합니다.";
        public static string GetString49() => "온도 차이가 커서 빠른 점검과 조치가 필요합니다.";

        // 전압 자리 표시 값
        public static string GetString50() => "-";

        // 측정 대상
        public static string GetString51() => "미지정";
        public static string GetString52() => "주상변압기";
        public static string GetString53() => "주상개폐기";
        public static string GetString54() => "주상피뢰기";
        public static string GetString55() => "주상컷아웃";
        public static string GetString56() => "가공선접속부";

        // 사용 전압 (CustomerDataEdit의 전압 라디오 이름과 같음)
        public static string GetString57() => "22.9kV";
        public static string GetString58() => "380V";

        /// <summary>
        /// This wildcard also matches GetString3's settings.backup.previous.json, not only the
        /// dated names from GetString4.
        /// </summary>
        public static string GetString59() => "settings.backup.*.json";

        // ReportFormatter 설정 요약
        public static string GetString60() => "[설정 요약] ";
        public static string GetString61() => " - 설정 없음";
        public static string GetString62() => ", ";
        public static string GetString63() => "(없음)";
        public static string GetString64() => "작성자: ";
        public static string GetString65() => "작성자 회사: ";
        public static string GetString66() => "창 항상 위: {0}";
        public static string GetString67() => "MSX 혼합: {0}";
        public static string GetString68() => "자동 의견: {0}";
        public static string GetString69() => "판정 문장: {0}";
        public static string GetString70() => "종류 자동: {0}";
        public static string GetString71() => "종류 번호: {0}";
        public static string GetString72() => "선택 회사 번호: {0}";
        public static string GetString73() => "선택 회사: ";
        public static string GetString74() => "회사 목록 수: {0}";
        public static string GetString75() => "회사 설정 수: {0}";
        public static string GetString76() => "회사 목록: ";
        public static string GetString77() => "측정 대상 번호: {0}";
        /// <summary>
        /// Keep every key here exactly as written, because each must equal a key already stored in
        /// existing INI files.
        /// </summary>
        public static string GetString78() => "결선 설정 번호: {0}";
        public static string GetString79() => "보고일: {0:yyyy-MM-dd}";
        public static string GetString80() => "작업 폴더: ";
        public static string GetString81() => "출력 폴더: ";
        public static string GetString82() => "양면 인쇄: {0}";
        public static string GetString83() => "의견 문장 수: {0}";
        public static string GetString84() => "의견 문장: ";
        public static string GetString85() => "(범위 밖)";

        public static string GetString96() => "";

        // 이전 INI(appSettings) 키 이름
        public static string GetString99() => "WindowTopmostCheck";
        public static string GetString100() => "KindIndex";
        public static string GetString101() => "UserName";
        public static string GetString102() => "작성자";
        public static string GetString103() => "UserCompanyName";
        public static string GetString104() => "회사명";
        public static string GetString105() => "SelectTargetCompanyNameIndex";
        public static string GetString106() => "TReportDate";
        public static string GetString107() => "MeasureTargetIndex";
        public static string GetString108() => "MeasureSettIndex";
        public static string GetString109() => "TotalOpinionList";
        public static string GetString110() => "TReportDateCheck";
        public static string GetString111() => "KindAutoCheck";
        public static string GetString112() => "AutoCompanyCheck";
        public static string GetString113() => "IsDarkMode";
        public static string GetString114() => "SelPaletteIndex";
        public static string GetString115() => "RectangColorIndex";
        public static string GetString116() => "UserSpotTextCheck";
        public static string GetString117() => "UserSpotText";
        public static string GetString118() => "P";
        public static string GetString119() => "AreaPointChecK";
        public static string GetString120() => "AreaPointKindCheck";
        public static string GetString121() => "SyncRateCheck";
        public static string GetString122() => "PDFMakrCheck";
        public static string GetString123() => "OnlyPDFMakeCheck";
        public static string GetString124() => "IsDisplayCheck";
        public static string GetString125() => "IsCloseOnComplete";
        public static string GetString126() => "ThumbnailWidth";
        public static string GetString127() => "PreviewThumbnailWidth";
        public static string GetString128() => "IsOverFileCheck";
        public static string GetString129() => "PhaseVolCheck";
        public static string GetString130() => "UserThermalRangeIndex";
        public static string GetString131() => "UserthermalRange";
        public static string GetString132() => "ImagePan";
        public static string GetString133() => "ParameterCheck";
        public static string GetString134() => "MsxAlphaCheck";
        public static string GetString135() => "PointNameSize";
        public static string GetString136() => "GlobalSpotFontSize";
        public static string GetString137() => "Parameter1";
        public static string GetString138() => "Parameter2";
        public static string GetString139() => "Parameter3";
        public static string GetString140() => "Parameter4";
        public static string GetString141() => "TReportCheck";
        public static string GetString142() => "TReportAutoTextCheck";
        public static string GetString143() => "JobFolderPath";
        public static string GetString144() => "OutputWordPath";
        public static string GetString145() => "IsDuplexPrintCheck";
        public static string GetString146() => "설정 파일을 열 수 없습니다: ";
        public static string GetString147() => "설정 항목 [";
        /// <summary>
        /// Read as GetString147 + key + this + reason, for example "설정 항목 [KindIndex] 값을 읽을 수 없습니다:
        /// ...".
        /// </summary>
        public static string GetString148() => "] 값을 읽을 수 없습니다: ";
        /// <summary>
        /// Indexed key: an index of 3 gives "TargetCompany3".
        /// </summary>
        public static string GetString149() => "TargetCompany{0}";
        public static string GetString150() => "TargetCompanyNameList";
        /// <summary>
        /// Indexed key: an index of 0 gives "MeasureTargetList0".
        /// </summary>
        public static string GetString151() => "MeasureTargetList{0}";

        public static string GetString154() => "작성자";
        public static string GetString155() => "작성자 회사";
        /// <summary>
        /// A single backslash, the Windows path separator.
        /// </summary>
        public static string GetString160() => "\\";
        /// <summary>
        /// 42 gives "42%".
        /// </summary>
        public static string GetString165() => "{0}%";
        /// <summary>
        /// Pack URI; the assembly name and path must match the compiled XAML resource.
        /// </summary>
        public static string GetString166() => "/TaskReport;component/ProgressWindow.xaml";

        // 팔레트·색 이름
        public static string GetString176() => "Gray";
        public static string GetString181() => "Arial";
        public static string GetString183() => "Yellow";
        public static string GetString184() => "Silver";
        public static string GetString185() => "Black";

        // TImage가 쓰는 판정 단어 (주의, 경계)
        public static string GetString189() => "주의";
        public static string GetString190() => "경계";

        public static string GetString194() => "\n";
        public static string GetString195() => "본 영상은";
        public static string GetString197() => @"^\s*본 영상은\s*";

        // 이미지 이동 상자, 카메라 드라이버 확인 값
        public static string GetString201() => "0";
        /// <summary>
        /// The product code here must stay the same as the one in the Uninstall keys of
        /// GetString379 and GetString381.
        /// </summary>
        public static string GetString202() => "MsiExec.exe /X{6F2C1B9A-4E3D-4A7B-9C51-2D8E0F3A7B64}";
        public static string GetString206() => "{0}";
        public static string GetString207() => "{0}{1}";
        public static string GetString208() => "스팟 {0}";
        public static string GetString210() => "Malgun Gothic";

        // 수용가 편집 창 (CustomerDataEdit)
        public static string GetString218() => "CustomerDataEdit";
        public static string GetString219() => "1월";
        public static string GetString220() => "2월";
        public static string GetString221() => "3월";
        public static string GetString222() => "4월";
        public static string GetString223() => "5월";
        public static string GetString224() => "6월";
        public static string GetString225() => "7월";
        public static string GetString226() => "8월";
        public static string GetString227() => "9월";
        public static string GetString228() => "10월";
        public static string GetString229() => "11월";
        public static string GetString230() => "12월";
        public static string GetString231() => "측정대상";
        public static string GetString232() => "업체명";
        public static string GetString233() => "월";
        /// <summary>
        /// 12 gives "수용가 12곳".
        /// </summary>
        public static string GetString234() => "수용가 {0}곳";
        public static string GetString235() => "MeasureList";
        public static string GetString236() => "MeasureNameBox";
        public static string GetString237() => "CompanyList";
        public static string GetString238() => "CompanyNameBox";
        public static string GetString239() => "KindGrid";
        public static string GetString240() => "CustomUsageGrid";

        // 측정 대상 (저압 설비)
        public static string GetString241() => "저압 배전반";
        public static string GetString242() => "동력 분전반";
        public static string GetString243() => "전등 분전반";
        public static string GetString244() => "전동기 제어반(MCC)";
        public static string GetString245() => "기타 전기설비";
        public static string GetString246() => "비상 발전기반";
        public static string GetString247() => "자동 절체 개폐기반(ATS)";
        public static string GetString248() => "진상 콘덴서반";
        public static string GetString249() => "무정전 전원장치(UPS)";
        public static string GetString250() => "축전지반";
        public static string GetString251() => "접지 단자함";
        public static string GetString252() => "전력량계함";
        public static string GetString253() => "저압 인입 케이블";
        public static string GetString254() => "같은 이름의 수용가가 이미 있습니다.";
        public static string GetString255() => "같은 이름의 측정대상이 이미 있습니다.";
        public static string GetString256() => "수용가 이름을 입력하세요.";
        public static string GetString257() => "측정대상 이름을 입력하세요.";
        /// <summary>
        /// 7 gives "7월".
        /// </summary>
        public static string GetString261() => "{0}월";
        public static string GetString264() => "승강기 제어반";
        public static string GetString265() => "소방 수신반";
        public static string GetString266() => "급수 펌프 제어반";
        public static string GetString267() => "공조기 제어반";
        public static string GetString268() => "태양광 인버터";

        // App: 중복 실행, 예외 기록
        public static string GetString270() => "알림";
        /// <summary>
        /// Every copy must use this same name, or a second start is not detected.
        /// </summary>
        public static string GetString277() => "TaskReport_SingleInstance";
        public static string GetString278() => "프로그램이 이미 실행 중입니다.";
        public static string GetString279() => "DispatcherUnhandledException";
        public static string GetString280() => "예기치 않은 오류가 발생했습니다.\n";
        public static string GetString281() => "\n프로그램을 종료합니다.";
        public static string GetString282() => "오류";
        public static string GetString283() => "AppDomain.UnhandledException";
        public static string GetString284() => "error.log";
        /// <summary>
        /// HH is 24-hour time, and each entry ends with CRLF.
        /// </summary>
        public static string GetString285() => "[{0:yyyy-MM-dd HH:mm:ss}] {1}\r\n";
        /// <summary>
        /// The blank line after the detail separates one log entry from the next.
        /// </summary>
        public static string GetString286() => "{0}\r\n\r\n";
        public static string GetString287() => "MainWindow.xaml";

        // 보기, 이동, 온도 범위
        public static string GetString318() => "자동 맞춤 보기로 돌아갑니다.";
        public static string GetString319() => "스팟 확대: X {0}, Y {1}";
        public static string GetString320() => "X {0}, Y {1}\n{2}";
        public static string GetString321() => "ResKey.Brush.Foreground";
        public static string GetString322() => "출력 폴더가 없습니다.";
        /// <summary>
        /// Whole-string integer with an optional leading minus: "-5" matches, while "5.0" and "" do
        /// not.
        /// </summary>
        public static string GetString323() => @"^-?\d+$";
        /// <summary>
        /// Matches every character except digits and '-'. Removing the matches turns "12a-3" into
        /// "12-3", which still fails GetString323 because '-' is kept anywhere.
        /// </summary>
        public static string GetString324() => @"[^0-9-]";
        /// <summary>
        /// One decimal place: 36.24 gives "36.2" and 5 gives "5.0".
        /// </summary>
        public static string GetString325() => "0.0";
        public static string GetString326() => "온도 범위가 올바르지 않습니다.\n최소: ";
        public static string GetString327() => ", 최대: ";
        public static string GetString328() => "\n숫자를 입력하세요.";
        public static string GetString329() => "온도 범위";
        /// <summary>
        /// Every part is optional, so "", "-", "." and "-." all match. This lets half-typed input
        /// pass, but a full number parse is still needed afterwards.
        /// </summary>
        public static string GetString330() => @"^-?\d*\.?\d*$";
        public static string GetString331() => "PanXPlusButton";
        public static string GetString332() => "PanXMinusButton";
        public static string GetString333() => "PanYPlusButton";
        public static string GetString334() => "PanYMinusButton";

        // 스팟 라벨 글자색, 크기, 위치
        public static string GetString335() => "흰색";
        public static string GetString336() => "파란색";
        public static string GetString337() => "빨간색";
        public static string GetString338() => "검은색";
        public static string GetString339() => "스팟 {0} 글자색: {1}";
        public static string GetString340() => "측정점 이름 크기: {0}";
        public static string GetString341() => "스팟 글자 크기: {0}";
        public static string GetString342() => "스팟 {0} 라벨 위치: X {1}, Y {2} (이동 단위 {3})";

        // 측정 조건
        public static string GetString343() => "Distance";
        public static string GetString344() => "Emissivity";
        public static string GetString345() => "ReflectedTemperature";
        public static string GetString346() => "방사율은 0에서 1 사이입니다. 0.95로 되돌립니다.";
        /// <summary>
        /// The value restored when emissivity falls outside 0 to 1, matching the text of
        /// GetString346.
        /// </summary>
        public static string GetString347() => "0.95";
        public static string GetString348() => "3상 4선식";
        public static string GetString349() => "3상 3선식";
        public static string GetString350() => "단상 2선식";
        public static string GetString351() => "단상 3선식";

        // 시작: 버전, 창 크기 키, 필수 파일
        public static string GetString352() => "1.0.0";
        public static string GetString353() => "Luna";
        public static string GetString354() => "MainWindow";
        /// <summary>
        /// Goes between the title and GetString352, giving a suffix such as " - v1.0.0".
        /// </summary>
        public static string GetString355() => " - v";
        public static string GetString356() => "TaskReport.exe";
        public static string GetString357() => "TaskReport.exe.config";
        public static string GetString358() => "Flir.Atlas.Image.dll";
        public static string GetString359() => "Flir.Atlas.Image.pdb";
        public static string GetString360() => "TaskReport.pdb";
        public static string GetString361() => "System.Text.Json.dll";
        public static string GetString362() => "System.Text.Encodings.Web.dll";
        public static string GetString363() => "Microsoft.Bcl.AsyncInterfaces.dll";
        public static string GetString364() => "System.Memory.dll";
        public static string GetString365() => "System.Buffers.dll";
        public static string GetString366() => "System.Numerics.Vectors.dll";
        public static string GetString367() => "System.Runtime.CompilerServices.Unsafe.dll";
        public static string GetString368() => "System.Threading.Tasks.Extensions.dll";
        public static string GetString369() => "System.ValueTuple.dll";
        /// <summary>
        /// A shorter list than GetString356 to GetString369, with no .pdb files and fewer
        /// libraries.
        /// </summary>
        public static string GetString370() => "TaskReport.exe";
        public static string GetString371() => "TaskReport.exe.config";
        public static string GetString372() => "Flir.Atlas.Image.dll";
        public static string GetString373() => "System.Text.Json.dll";
        public static string GetString374() => "System.Memory.dll";
        public static string GetString375() => "System.Buffers.dll";
        public static string GetString376() => "프로그램 폴더에 다음 파일이 없습니다.\n";
        public static string GetString377() => "필수 파일 확인";
        public static string GetString378() => "필수 파일을 확인하지 못했습니다.\n";

        // 카메라 드라이버 확인과 설치
        // 202, 380-383: stubs/CameraDriverSetup registers the stand-in driver under the same strings.
        public static string GetString379() => @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{6F2C1B9A-4E3D-4A7B-9C51-2D8E0F3A7B64}";
        public static string GetString380() => "UninstallString";
        public static string GetString381() => @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{6F2C1B9A-4E3D-4A7B-9C51-2D8E0F3A7B64}";
        public static string GetString382() => "ThermalCamUsb_x86.dll";
        public static string GetString383() => "ThermalCamUsb_x64.dll";
        public static string GetString384() => "CameraDriverSetup.exe";
        public static string GetString385() => "열화상 카메라 드라이버가 설치되어 있지 않습니다.\n지금 설치할까요?";
        public static string GetString386() => "드라이버 설치";
        /// <summary>
        /// Installer switches for no user interface and no automatic restart.
        /// </summary>
        public static string GetString387() => "/quiet /norestart";
        /// <summary>
        /// The "runas" verb makes the shell ask for elevation before starting the process.
        /// </summary>
        public static string GetString388() => "runas";
        public static string GetString389() => "드라이버를 설치하지 못했습니다. 프로그램을 종료합니다.";
        public static string GetString390() => "설치 실패";
        public static string GetString391() => "드라이버 없이는 사용할 수 없습니다. 프로그램을 종료합니다.";
        public static string GetString392() => "설치 취소";
        public static string GetString393() => "드라이버 설치 파일이 없습니다. 프로그램을 종료합니다.";
        public static string GetString394() => "드라이버 없음";
        public static string GetString395() => "구성 요소를 확인하지 못했습니다.\n";

        // Word/Excel, 테마, 전압, 기본 수용가
        public static string GetString396() => "Word.Application";
        /// <summary>
        /// COM ProgIDs; they resolve only where that Office program is registered.
        /// </summary>
        public static string GetString397() => "Excel.Application";
        public static string GetString398() => "ResKey.Brush.Emphasis";
        public static string GetString399() => "22.9kV";
        public static string GetString400() => "380V";
        public static string GetString401() => "220V";
        public static string GetString402() => "기본";
        public static string GetString403() => "테마를 바꾸지 못했습니다.\n";
        public static string GetString404() => "테마";
        /// <summary>
        /// Pack URIs for the two colour dictionaries; both paths must exist as compiled resources.
        /// </summary>
        public static string GetString405() => "/TaskReport;component/Themes/Style_Color_Light.xaml";
        public static string GetString406() => "/TaskReport;component/Themes/Style_Color_Dark.xaml";
        public static string GetString407() => "테마를 적용하지 못했습니다.\n";
        public static string GetString408() => "테마 오류";

        // 폴더 트리와 폴더 메뉴
        public static string GetString409() => "선택한 폴더가 목록에 보이지 않습니다.";
        public static string GetString410() => "바탕 화면";
        public static string GetString411() => "새 폴더 만들기";
        public static string GetString412() => "이름 바꾸기";
        public static string GetString413() => "폴더 삭제";
        public static string GetString414() => "JPG 파일을 7-Zip으로 압축";
        public static string GetString415() => "폴더 전체를 7-Zip으로 압축";
        public static string GetString416() => "탐색기에서 열기";
        public static string GetString417() => "폴더를 먼저 선택하세요.";
        public static string GetString418() => "새 폴더 이름을 입력하세요.";
        public static string GetString419() => "새 폴더";
        public static string GetString420() => "같은 이름의 폴더가 이미 있습니다.";
        public static string GetString421() => "새 폴더 만들기";
        public static string GetString422() => "폴더를 만들지 못했습니다.\n";
        public static string GetString423() => "드라이브는 이름을 바꿀 수 없습니다.";
        public static string GetString424() => "폴더 이름 바꾸기";
        public static string GetString425() => "새 이름을 입력하세요.";
        public static string GetString426() => "폴더 이름 바꾸기";
        public static string GetString427() => "폴더 이름을 바꾸지 못했습니다.\n";
        public static string GetString428() => "드라이브는 삭제할 수 없습니다.";
        public static string GetString429() => "'";
        /// <summary>
        /// Read as GetString429 + folder name + this, giving "'name' 폴더와...".
        /// </summary>
        public static string GetString430() => "' 폴더와 그 안의 모든 파일을 삭제할까요?";
        public static string GetString431() => "폴더 삭제";
        public static string GetString432() => "폴더를 삭제하지 못했습니다.\n";
        /// <summary>
        /// On Windows "*.*" also matches file names that have no extension.
        /// </summary>
        public static string GetString433() => "*.*";
        public static string GetString434() => ")";

        // 썸네일 목록, 회사 자동 선택
        public static string GetString438() => "読み込み中...";
        /// <summary>
        /// Selected, total, then valid count: 3, 40 and 38 give "選択 3 / 全体 40 (有効 38)".
        /// </summary>
        public static string GetString439() => "選択 {0} / 全体 {1} (有効 {2})";
        /// <summary>
        /// Has no anchors, so it finds the first run of six to eight digits anywhere in the text.
        /// In "a123456789" it takes "12345678".
        /// </summary>
        public static string GetString440() => @"\d{6,8}";
        public static string GetString441() => "フォルダ名の企業名が一覧にありません。\n追加する名前を確認してください。";
        public static string GetString442() => "企業の追加";
        public static string GetString443() => "企業を追加できませんでした。\n";

        // 이미지 확대, 이동
        public static string GetString466() => "기본 보기로 돌아갑니다.";
        public static string GetString467() => "끌어서 이동 (X {0}, Y {1})";
        public static string GetString468() => "확대: X {0}, Y {1}";
        public static string GetString469() => "VisualImage";

        // 설정 비교 결과
        public static string GetString505() => "비교할 설정이 없습니다.";
        public static string GetString506() => "작업 폴더";
        public static string GetString507() => "출력 폴더";
        public static string GetString508() => "양면 인쇄가 다릅니다 (기대: {0}, 실제: {1})";
        public static string GetString509() => "선택한 수용가 번호가 다릅니다 (기대: {0}, 실제: {1})";
        public static string GetString510() => "수용가 수가 다릅니다 (기대: {0}, 실제: {1})";
        public static string GetString511() => "수용가 '";
        public static string GetString512() => "'이(가) 없습니다.";
        public static string GetString513() => " 값이 다릅니다 (기대: ";
        public static string GetString514() => ", 실제: ";

        // 폴더 감시, T-Report 확인
        public static string GetString523() => ".jpg";
        public static string GetString525() => "T-Report 確認中... ({0}件)";
        public static string GetString526() => "T-Report あり: {0}件";
    }
}
