/*
 * Loads a radiometric image file through the Flir.Atlas library, renders its MSX thermal and
 * visual bitmaps, draws spot or rectangle temperature overlays, and reads and writes report fields
 * kept in the image description string. Opening the file, through the constructor or
 * InitializeThermalImageAsync, runs InitializeCommonThermalImage, then SetPalette, then
 * MakeTReport. After that, RefreshRenderedImages sets the temperature scale, rebuilds the base
 * bitmaps and draws the overlay. The rendered MSX image is cached in one bitmap.
 * DefaultThermalTImage hands out clones of it, and parameter, palette, pan and range changes
 * discard it through InvalidateCache. Readings feed the report's temperature difference, verdict
 * and opinion text, which SetTreportInfo packs back into the description before Save passes a
 * doubled-size image to thermalImage.Save.
 */
using Flir.Atlas.Image;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;

using Reporting;
using App.Resources;


namespace TaskReport
{
    /// <summary>
    /// FlirSDK 기반 실제 열화상 이미지를 불러옵니다. 
    /// </summary>
    public class TImage : IDisposable
    {
        /// <summary>
        /// The lock is static, so one lock is shared by every TImage instance, and rendering in one
        /// image blocks all the others. Monitor locks are re-entrant. That lets locked methods such
        /// as DrawSpotPointThermalImage call DefaultThermalTImage and the UseThermalTImage setter,
        /// which take the same lock again on the same thread.
        /// </summary>
        static readonly object imageLock = new object();  // FLIR SDK 전용 Lock 객체
        public string FullFilePath;
        /// <summary>
        /// Library image object opened from FullFilePath. It is null for instances built with the
        /// parameterless constructor or after Close, and most members below then return null, an
        /// empty string or a marker value.
        /// </summary>
        public Flir.Atlas.Image.ThermalImageFile thermalImage;
        /// <summary>
        /// Backing fields for the displayed bitmaps and the MSX render cache. Assign the displayed
        /// ones only through UseVisualTImage and UseThermalTImage, whose setters dispose the bitmap
        /// being replaced.
        /// </summary>
        private System.Drawing.Bitmap visualImage;
        //원본1
        private System.Drawing.Bitmap thermalImageBitmap;
        //원본2
        private System.Drawing.Bitmap thermalImageCache;
        //열화상 이미지 캐시 Bitmap

        public TReport TReport;

        /// <summary>
        /// Set at load to whether the image has fusion data. MsxAlpha and the pan members need that
        /// data.
        /// </summary>
        public bool IsMsxMode;                              // '이미지가 MSX모드인가?
        /// <summary>
        /// When true and the image holds at least one measurement rectangle,
        /// GetDrawPointThermalImage draws the rectangle overlay instead of spot labels. The flag is
        /// stored in and restored from the description.
        /// </summary>
        public bool ISRectangle;
        /// <summary>
        /// Rectangle outline colour as an ARGB integer. Zero means no stored colour, and drawing
        /// then falls back to AppSession.SelRetColor.
        /// </summary>
        public int RectangleColor;
        public System.DateTime ImageMakeDateTime;           // '이미지 생성시간
        public int Width;
        public int Height;
        /// <summary>
        /// Equals 96 divided by the rendered image's horizontal DPI: 96 DPI gives 1.0 and 72 DPI
        /// gives about 1.333. Overlay font sizes are multiplied by it.
        /// </summary>
        public float FontResolution;
        public float PtFontSize;
        public string Model;
        /// <summary>
        /// Copy of the image description. SetTreportInfo and ResetSave keep it equal to
        /// thermalImage.Description, and IsTReport reads it.
        /// </summary>
        public string description;

        /// <summary>
        /// Fusion pan read at load. SetPanImage adds the configured offset to these values, and
        /// ResetPanImage restores them.
        /// </summary>
        public int initialPanX;
        public int initialPanY;

        /// <summary>
        /// The file's own scale range, copied at load. SetThermalRangeAdjust uses it when neither
        /// the auto nor the user range is selected.
        /// </summary>
        public Flir.Atlas.Image.Range<double> initRange;
        /// <summary>
        /// The auto-adjusted range, captured once. After hasCachedAutoRange is set, AutoRange and
        /// the auto mode of SetThermalRangeAdjust use this copy instead of asking the library
        /// again.
        /// </summary>
        private Flir.Atlas.Image.Range<double> cachedAutoRange;
        private bool hasCachedAutoRange;

        /// <summary>
        /// Position of the file's palette in the name list built in ChangePalette. SetPalette uses
        /// it as an index into PaletteManager.Palettes when no palette is configured. It stays at
        /// its previous value, 0 for a new instance, when the name is not in the list.
        /// </summary>
        public int initPalette;
        /// <summary>
        /// These defaults are read at load, so the user can return to the file's own settings.
        /// </summary>
        public double DefaultMsxAlpha;
        public double DefaultDistance;
        public double DefaultEmissivity;
        public double DefaultReflectedTemperature;
        public double reference;
        public double Atmospheric;
        public double relativeHumidity;
        public double transmission;
        /// <summary>
        /// Grows by one hot spot on each GetArea3RectanglePointThermalImage call. Loading replaces
        /// it with an empty list.
        /// </summary>
        public List<System.Drawing.Point> rectangleHotSpotPointList;  // 구역모드 이동감지시 스팟좌표 리스트
        /// <summary>
        /// The getter returns the stored bitmap itself. Assigning a different bitmap disposes the
        /// old one, so a caller still holding the previous value is left with a disposed object.
        /// Assigning the same instance changes nothing.
        /// </summary>
        public System.Drawing.Bitmap UseVisualTImage { get => visualImage; set
            {
                lock (imageLock)
                {
                    if (visualImage != null && visualImage != value)
                        visualImage.Dispose();
                    visualImage = value;
                }
            }
        }
        /// <summary>
        /// Follows the same ownership rule as UseVisualTImage: the setter takes the new bitmap and
        /// disposes the one it replaces. The overlay methods store their drawn result here.
        /// </summary>
        public System.Drawing.Bitmap UseThermalTImage { get => thermalImageBitmap; set
            {
                lock (imageLock)
                {
                    if (thermalImageBitmap != null && thermalImageBitmap != value)
                        thermalImageBitmap.Dispose();
                    thermalImageBitmap = value;
                }
            }
        }
        /// <summary>
        /// 캐시 Bitmap 무효화
        /// 파라미터(감도/반사온도/거리/MSX알파/Scale) 변경 시 반드시 호출
        /// </summary>
        public void InvalidateCache()
        {
            // Only the cache is dropped. The bitmaps in UseVisualTImage and UseThermalTImage stay
            // as they are until SetDefaultImage or a drawing method replaces them.
            lock (imageLock)
            {
                if (thermalImageCache != null)
                {
                    thermalImageCache.Dispose();
                    thermalImageCache = null;
                }
            }
        }
        /// <summary>
        /// 실화상(VisualOnly) 이미지
        /// </summary>
        public System.Drawing.Bitmap DefaultVisualTImage
        {
            // Returns a new bitmap that the caller owns. The result is null when there is no image
            // or no fusion data.
            get
            {
                if (thermalImage == null) return null;
                if (thermalImage.Fusion == null) return null; // VisualOnly 불가

                lock (imageLock)
                {
                    // 예외 시에도 MSX 모드 복구 보장
                    thermalImage.Fusion.Mode = Flir.Atlas.Image.Fusion.FusionMode.VisualOnly;
                    try
                    {
                        return (System.Drawing.Bitmap)thermalImage.Image.Clone();
                    }
                    finally
                    {
                        // The mode is set back to Msx whatever it was before. The next read of
                        // thermalImage.Image therefore gives the MSX rendering that
                        // DefaultThermalTImage caches.
                        thermalImage.Fusion.Mode = Flir.Atlas.Image.Fusion.FusionMode.Msx;
                    }
                }
            }
        }
        /// <summary>
        /// 열화상(MSX) 이미지 - 캐시의 복제본 반환
        /// </summary>
        public System.Drawing.Bitmap DefaultThermalTImage
        {
            // The first read after an invalidation renders the MSX image once and keeps it. Every
            // read returns a fresh clone, so callers own the result and can draw on it without
            // touching the cache.
            get
            {
                if (thermalImage == null) return null;
                lock (imageLock)
                {
                    if (thermalImageCache == null)
                    {
                        if (thermalImage.Fusion != null)
                            thermalImage.Fusion.Mode = Flir.Atlas.Image.Fusion.FusionMode.Msx;
                        // Image 는 FLIR 소유 — Clone 만 저장하고 원본 Dispose 하지 않음
                        thermalImageCache = (System.Drawing.Bitmap)thermalImage.Image.Clone();
                    }
                    return (System.Drawing.Bitmap)thermalImageCache.Clone();
                }
            }
        }
        /// <summary>
        /// 온도 범위 - 오토 레인지 값 반환
        /// </summary>
        public (double Minimum, double Maximum) AutoRange
        {
            // Values are rounded to one decimal, so 21.37..48.92 becomes (21.4, 48.9). Once
            // loading has filled the cache, this always returns the load-time auto range, even if
            // parameters change later. It returns (0, 0) only when nothing is cached and no scale
            // exists.
            get
            {
                if (hasCachedAutoRange) // 캐시 사용
                {
                    return (Math.Round(cachedAutoRange.Minimum, 1), Math.Round(cachedAutoRange.Maximum, 1));
                }

                if (thermalImage == null || thermalImage.Scale == null)
                    return (0, 0);
                Range<double> autoRange = thermalImage.Scale.AutoAdjust;
                return (Math.Round(autoRange.Minimum, 1), Math.Round(autoRange.Maximum, 1));
            }
        }

        /// <summary>
        /// 추가정보 컬럼수에 따라 T-Report인지 확인
        /// </summary>
        public bool IsTReport => IsTReportDescription(description);

        /// <summary>
        /// 추가정보(description) 문자열이 T-Report 형식인지 판정
        /// (null/빈값 → false, Trim 후 ¤시작 & ¤끝 & 분리 컬럼 수 >= 13 → true)
        /// </summary>
        public static bool IsTReportDescription(string desc)
        {
            // Surrounding whitespace is ignored. Example: a description that opens and closes with
            // ¤ and holds twelve ¤ in total splits into 13 pieces and passes, while one with
            // eleven gives 12 pieces and fails.
            if (string.IsNullOrEmpty(desc))
                return false;
            string trimmed = desc.Trim();
            return trimmed.StartsWith("¤") && trimmed.EndsWith("¤") &&
                   trimmed.Split('¤').Length >= 13;
        }

        // MSX alpha level
        public double MsxAlpha
        {
            // Precondition: the image must have fusion data. Each of the four parameter setters
            // writes straight into the library object and then drops the render cache, so the next
            // DefaultThermalTImage read reflects the new value.
            get => thermalImage.Fusion.Msx.Alpha;
            set
            {
                thermalImage.Fusion.Msx.Alpha = value;
                InvalidateCache();
            }
        }

        // 방사율
        public double Emissivity
        {
            get => thermalImage.ThermalParameters.Emissivity;
            set
            {
                thermalImage.ThermalParameters.Emissivity = value;
                InvalidateCache();
            }
        }

        // 거리
        public double Distance
        {
            get => thermalImage.ThermalParameters.Distance;
            set
            {
                thermalImage.ThermalParameters.Distance = value;
                InvalidateCache();
            }
        }

        // 반사 온도
        public double ReflectedTemperature
        {
            get => thermalImage.ThermalParameters.ReflectedTemperature;
            set
            {
                thermalImage.ThermalParameters.ReflectedTemperature = value;
                InvalidateCache();
            }
        }
            
        /// <summary>
        /// Each array has three slots, one per spot in measurement order. Offsets move a label from
        /// its computed position, and bounds hold the last drawn label rectangle for hit testing.
        /// SetSpot refuses a fourth spot because of this length.
        /// </summary>
        public System.Drawing.Point[] SpotLabelOffsets = new System.Drawing.Point[3];
        public System.Drawing.Rectangle[] SpotLabelBounds = new System.Drawing.Rectangle[3];
        // 스팟별 라벨 텍스트 색상 (index 0=Spot1, 1=Spot2, 2=Spot3)
        public System.Drawing.Color[] SpotLabelColors =
            { System.Drawing.Color.White, System.Drawing.Color.DeepSkyBlue, System.Drawing.Color.Red };
        // 전체 스팟 라벨 폰트 크기 (pt) — 로드 기본 10.0
        public float GlobalSpotFontSize = 10f;

        /// <summary>
        /// 초기화
        /// </summary>
        public TImage() //이미지 사용안함
        {
            // Only TReport is created. With no thermal image, the rendering members return null or
            // empty results.
            this.TReport = new TReport();
        }
        public TImage(String _fileName)
        {
            FullFilePath = _fileName;
            // The units are set before Open, so temperatures come out in Celsius and distances in
            // metres.
            this.thermalImage = new Flir.Atlas.Image.ThermalImageFile { TemperatureUnit = Flir.Atlas.Image.TemperatureUnit.Celsius, DistanceUnit = Flir.Atlas.Image.DistanceUnit.Meter };
            this.thermalImage.Open(_fileName);
            //============================================================
            // 공통_SPOT이미지 생성 
            //============================================================
            InitializeCommonThermalImage();
            // SetPalette must follow InitializeCommonThermalImage because it needs initPalette
            // from ChangePalette. It only invalidates the cache, so the bitmaps built during
            // initialization keep the file's palette until the next SetDefaultImage or refresh.
            // MakeTReport then parses the description read during initialization.
            SetPalette();
            //============================================================
            // 템플릿 정보 호출
            //============================================================
            MakeTReport(description);

        }

        /// <summary>
        /// ThermalImageFile.Open() 은 FLIR SDK 동기 I/O.
        /// UI 스레드 블로킹을 줄이기 위한 async 버전.
        /// 반환 후 프로퍼티(Width, Height, UseVisualTImage 등) 접근은 호출자가 UI 스레드로 복귀한 뒤에 수행해야 한다.
        /// </summary>
        public async System.Threading.Tasks.Task InitializeThermalImageAsync(string filePath)
        {
            // Only the library work moves to a pool thread. FullFilePath is set on the caller's
            // thread first, and exceptions from Open surface at the await.
            FullFilePath = filePath;
            await System.Threading.Tasks.Task.Run(() =>
            {
                TImage self = this;
                self.thermalImage = new Flir.Atlas.Image.ThermalImageFile
                {
                    TemperatureUnit = Flir.Atlas.Image.TemperatureUnit.Celsius,
                    DistanceUnit = Flir.Atlas.Image.DistanceUnit.Meter
                };
                // Runs the same steps in the same order as the file constructor.
                self.thermalImage.Open(filePath);
                self.InitializeCommonThermalImage();
                self.SetPalette();
                self.MakeTReport(self.description);
            });
        }

        /// <summary>
        /// Reads everything derived from the opened file, in this order: description, DPI scale and
        /// saved defaults, then ChangePalette so initPalette exists, then the base bitmaps, then
        /// the auto-range cache.
        /// </summary>
        private void InitializeCommonThermalImage()
        {
            // File에 있는 Description을 가져옴
            description = thermalImage.Description ?? string.Empty;
            //  96 기준 폰트 배율 환산
            FontResolution = 96 / thermalImage.Image.HorizontalResolution;
            // Fusion is null for files without visual data. The MSX alpha and pan defaults are
            // captured only when it exists, because MsxAlpha reads through it.
            IsMsxMode = (thermalImage.Fusion != null);
            //중첩모드
            if (IsMsxMode)
            {
                DefaultMsxAlpha = this.MsxAlpha;             // msx리버트
                initialPanX = thermalImage.Fusion.PanX;
                initialPanY = thermalImage.Fusion.PanY;
            }
            DefaultEmissivity = Emissivity;
            DefaultDistance = Distance;
            DefaultReflectedTemperature = ReflectedTemperature;
            // 비트맵에 텍스트 추가를 위한 폰트사이즈
            PtFontSize = GetFontPoints(thermalImage.Image.Width, FontResolution);
            ImageMakeDateTime = thermalImage.DateTaken;
            Model = thermalImage.CameraInformation.Model;

            Width = thermalImage.Image.Width;
            Height = thermalImage.Image.Height;
            {
                // A new Range is built from the two numbers, so initRange keeps the file's values
                // after Scale.Range is reassigned.
                Range<double> fileRange = thermalImage.Scale.Range;
                initRange = new Range<double>(fileRange.Minimum, fileRange.Maximum);
            }
            ChangePalette();
            // Builds both displayed bitmaps. DefaultVisualTImage briefly switches the fusion mode,
            // and DefaultThermalTImage fills the cache.
            UseVisualTImage = DefaultVisualTImage;
            UseThermalTImage = DefaultThermalTImage;
            rectangleHotSpotPointList = new List<System.Drawing.Point>();

            // 오토레인지 초기 캐시
            if (thermalImage != null && thermalImage.Scale != null)
            {
                // Captured here so AutoRange and the auto mode can return the range without
                // recomputing it on every call.
                var autoAdjusted = thermalImage.Scale.AutoAdjust;
                cachedAutoRange = new Range<double>(autoAdjusted.Minimum, autoAdjusted.Maximum);
                hasCachedAutoRange = true;
            }
        }

        private void ChangePalette()
        {
            // An empty palette name leaves initPalette unchanged.
            var paletteName = thermalImage.Palette.Name;
            if (string.IsNullOrEmpty(paletteName))
                return;
            // Maps the library's spelling onto the list entry so the lookup below succeeds.
            if (paletteName == "Glowbow")
                paletteName = "GlowBow";

            // The position in this list becomes initPalette, which SetPalette uses as an index
            // into PaletteManager.Palettes, so this order decides which palette is restored.
            // Example: a file saved with Arctic gives initPalette 4.
            var paletteList = new List<string> { "Iron", "Rainbow", StringTable.GetString176(), "HighContrast", "Arctic", "Lava", "GlowBow",
                                                 "WhiteHot" };
            if (paletteList.Contains(paletteName))
                initPalette = paletteList.IndexOf(paletteName);
        }

        /// <summary>
        /// 폰트 크기 계산  
        /// </summary>
        private static int GetFontPoints(int w, float res)
        {
            // The cast truncates to whole points. Example: 320 px at 72 DPI (res 1.333) gives 320
            // × 0.038 × 1.333 ≈ 16.2, so 16 pt; 640 px at 96 DPI gives 24.32, so 24 pt.
            return (int)(w * 0.038 * res);
        }
        /// <summary>
        /// 원본 변경시
        /// </summary>
        public void SetDefaultImage()
        {
            // Rebuilds both displayed bitmaps from the current library state. The thermal one is a
            // clone of the cache, so if the cache was invalidated beforehand it is re-rendered
            // first.
            UseVisualTImage = DefaultVisualTImage;
            UseThermalTImage = DefaultThermalTImage;
        }

        /// <summary>
        /// 팔레트 칼라 변경
        /// </summary>
        public void SetPalette()
        {
            if (thermalImage == null) return;

            // A configured value of 0 means the file's own palette. Values from 1 upward are
            // one-based positions in PaletteManager.Palettes: 3 selects Palettes[2], and a value
            // past the end falls back as 0 does.
            int selIndex = VGlobal.tCFG != null ? VGlobal.tCFG.SelPaletteIndex : 0;
            
            // 0 또는 범위 밖이면 해당 이미지가 가진 기본 팔레트(initPalette) 사용
            if (selIndex <= 0 || (selIndex - 1) >= Flir.Atlas.Image.Palettes.PaletteManager.Palettes.Count)
            {
                // Clamps initPalette into the valid index range of the palette list.
                int safeIdx = Math.Max(0, Math.Min(initPalette, Flir.Atlas.Image.Palettes.PaletteManager.Palettes.Count - 1));
                thermalImage.Palette = Flir.Atlas.Image.Palettes.PaletteManager.Palettes[safeIdx];
            }
            else
            {
                thermalImage.Palette = Flir.Atlas.Image.Palettes.PaletteManager.Palettes[selIndex - 1];
            }
            // Needed because the cache holds pixels rendered with the old palette.
            InvalidateCache();
        }


        /// <summary>
        /// 온도 범위 얻기
        /// </summary>
        public double GetRangeMin()
        {
            // Returns -100000 as an out-of-range marker when no image is loaded. Otherwise it
            // returns the current scale bound rounded to one decimal.
            if (thermalImage == null) return -100000;
            return Math.Round(thermalImage.Scale.Range.Minimum, 1);
        }

        /// <summary>
        /// 온도 범위 얻기
        /// </summary>
        public double GetRangeMax()
        {
            if (thermalImage == null) return -100000;
            return Math.Round(thermalImage.Scale.Range.Maximum, 1);
        }

        /// <summary>
        /// 온도 범위 - 오토 레인지
        /// </summary>
        public void SetAutoRange()
        {
            if (thermalImage == null) return;
            // Copies the auto-adjusted range into the scale. Unlike SetScaleRangeWhenChanged, it
            // does not call InvalidateCache.
            thermalImage.Scale.Range = thermalImage.Scale.AutoAdjust;
        }

        /// <summary>
        /// 이미지 영역 자동조정 
        /// </summary>
        public void SetPanImage()
        {
            if (thermalImage == null || thermalImage.Fusion == null) return;
            // The pan is the initial pan plus the configured offset: initial (12, -4) with offset
            // (3, 2) gives (15, -2). VGlobal.tCFG must be set.
            int panx = initialPanX + VGlobal.tCFG.ImagePan.Item1;
            int pany = initialPanY + VGlobal.tCFG.ImagePan.Item2;
            if (thermalImage.Fusion.PanX != panx || thermalImage.Fusion.PanY != pany)
            { 
                // The cache is dropped only when the pan actually moves. The bitmaps are rebuilt
                // on every call through SetDefaultImage below.
                InvalidateCache();
                thermalImage.Fusion.PanX = panx;
                thermalImage.Fusion.PanY = pany;
            }
            SetDefaultImage(); // 초기이미지로 돌아감
        }
        public void ResetPanImage()
        {
            if (thermalImage == null || thermalImage.Fusion == null) return;
            // Always invalidates, since the current pan may differ from the initial one.
            InvalidateCache();
            thermalImage.Fusion.PanX = initialPanX;
            thermalImage.Fusion.PanY = initialPanY;
            SetDefaultImage();
        }
        /// <summary>
        /// 온도 범위 자동조정 
        /// </summary>
        public void SetThermalRangeAdjust(bool preferStoredRange = false)
        {
            if (thermalImage == null || thermalImage.Scale == null) return;

            // Priority order: first a stored report range, used only when requested and max > min.
            // Then config index 1 (auto), then index 2 (user), and otherwise the file's own range.
            // The auto, user and file branches also write the chosen range back into TReport.
            if (preferStoredRange && TReport != null &&
                TReport.RangeMax > TReport.RangeMin)
            {
                SetScaleRangeWhenChanged(TReport.RangeMin, TReport.RangeMax);
                return;
            }

            if (VGlobal.tCFG != null && VGlobal.tCFG.UserThermalRangeIndex == 1) // 0.자동, 1.오토, 2.사용자, 
            {
                // The cache is filled only if loading did not fill it already.
                if (!hasCachedAutoRange) // 오토레인지 캐시 사용
                {
                    var autoAdjusted = thermalImage.Scale.AutoAdjust;
                    cachedAutoRange = new Range<double>(autoAdjusted.Minimum, autoAdjusted.Maximum);
                    hasCachedAutoRange = true;
                }
                SetScaleRangeWhenChanged(cachedAutoRange.Minimum, cachedAutoRange.Maximum);
                // The scale gets the unrounded cached values, while the report keeps AutoRange's
                // one-decimal copy. Example: the scale holds 21.37..48.92, and the report holds
                // 21.4 and 48.9.
                TReport.RangeMin = AutoRange.Minimum;
                TReport.RangeMax = AutoRange.Maximum;
                return;
            }
            else if (VGlobal.tCFG != null && VGlobal.tCFG.UserThermalRangeIndex == 2) // 0.자동, 1.오토, 2.사용자, 
            {
                SetScaleRangeWhenChanged(VGlobal.tCFG.UserthermalRange.Item1, VGlobal.tCFG.UserthermalRange.Item2);
                // The range is read back from the scale after setting it, so the report holds what
                // the scale now contains.
                TReport.RangeMin = thermalImage.Scale.Range.Minimum;
                TReport.RangeMax = thermalImage.Scale.Range.Maximum;
                return;
            }

            // 자동: 이미지 로드 시의 범위 사용
            SetScaleRangeWhenChanged(initRange.Minimum, initRange.Maximum);
            TReport.RangeMin = initRange.Minimum;
            TReport.RangeMax = initRange.Maximum;
        }

        /// <summary>
        /// autoAdjust 해제 + 범위 설정. 자동조정이 켜져 있었거나 범위가 바뀐 경우에만 InvalidateCache.
        /// </summary>
        private void SetScaleRangeWhenChanged(double min, double max)
        {
            // Ranges within 1e-6 count as equal. Example: setting 20.0..40.0 over 20.0000001..40.0
            // is no change, so the cache survives unless auto adjustment was on.
            bool wasAuto = thermalImage.Scale.IsAutoAdjustEnabled;
            var curr = thermalImage.Scale.Range;
            bool range_changed = curr == null ||
                                 Math.Abs(curr.Minimum - min) > 1e-6 ||
                                 Math.Abs(curr.Maximum - max) > 1e-6;
            if (wasAuto)
                thermalImage.Scale.IsAutoAdjustEnabled = false;
            // The range is assigned even when it is unchanged; only the invalidation is
            // conditional.
            thermalImage.Scale.Range = new Range<double>(min, max);
            if (wasAuto || range_changed)
                InvalidateCache();
        }

        /// <summary>
        /// 추가 정보가 있으면 반영됨
        /// </summary>
        public Bitmap RefreshRenderedImages(bool preferStoredRange = false, bool applyConfiguredPan = false, Color? rectangleColor = null, bool adjustRange = true)
        {
            if (thermalImage == null)
                return null;

            // Order matters. The range is set first because it may invalidate the cache, then the
            // base bitmaps are rebuilt, then the overlay is drawn on a fresh clone. Passing
            // adjustRange false keeps whatever range the scale already has.
            if (adjustRange)
                SetThermalRangeAdjust(preferStoredRange);

            if (applyConfiguredPan)
                SetPanImage();
            else
                SetDefaultImage();

            return GetDrawPointThermalImage(rectangleColor);
        }

        public Bitmap GetDrawPointThermalImage(Color? rectangleColor = null)
        {
            if (ISRectangle && thermalImage != null && thermalImage.Measurements.MeasurementRectangles.Count > 0)
            {
                // Colour precedence: the argument first, then a stored non-zero RectangleColor,
                // then AppSession.SelRetColor.
                Color shapeColor = rectangleColor ?? (RectangleColor != 0 ? Color.FromArgb(RectangleColor) : AppSession.SelRetColor);
                return GetArea1RectanglePointThermalImage(shapeColor);
            }
            return DrawSpotPointThermalImage();
        }

        public Bitmap DrawSpotPointThermalImage()
        {
            lock (imageLock)  // 팔레트 변경과 동시 접근 방지
            {
                // canvas stays null until a clone exists. After the handoff it is set back to
                // null, so the catch block does not dispose the bitmap now owned by
                // UseThermalTImage.
                Bitmap canvas = null;
                try
                {
                    // Bounds are cleared before drawing, so HitTestSpotLabel and NearestSpotLabel
                    // cannot match labels from an earlier drawing.
                    for (int i = 0; i < SpotLabelBounds.Length; i++)
                        SpotLabelBounds[i] = Rectangle.Empty;

                    var spotlist = GetMeasurementSpotsList();
                    // With no spots, the currently displayed bitmap is returned as it is and the
                    // report is not touched.
                    if (spotlist == null || spotlist.Count < 1) return UseThermalTImage;
                    var temperatures = new List<double>();
                    using (Icon icon = (Icon)ImageResources.PT1.Clone())
                    using (var nameFont = new Font(new FontFamily(TCommon.ENG_FONT), PtFontSize, GraphicsUnit.Point))
                    {
                        // This is a clone of the cache, so drawing never alters the cached MSX
                        // image.
                        canvas = DefaultThermalTImage;
                        if (canvas != null)
                        {
                            using (var g = Graphics.FromImage(canvas))
                            {
                                // The loop body runs once; the break after the for loop ends it.
                                while (true)
                                {
                                    for (int i = 0; i < spotlist.Count; i++)
                                    {
                                        var name = spotlist[i].Name;
                                        var mspot = spotlist[i];
                                        var pt = mspot.Point;
                                        // Rounded to one decimal before it goes into the report
                                        // and into the difference calculation.
                                        var temperature = Math.Round(spotlist[i].Value.Value, 1);
                                        temperatures.Add(temperature);
                                        switch (i)
                                        {
                                            case 0:
                                                {
                                                    SizeF tsize = g.MeasureString(name, nameFont);
                                                    // The spot 1 label sits to the left of the marker, 7
                                                    // px clear and centred vertically, measured with
                                                    // nameFont.
                                                    pt = new Point((int)(mspot.X - tsize.Width - 7), (int)(mspot.Y - tsize.Height / 2));
                                                    this.TReport.ThermalPoint1 = string.Format("{0}", temperature);
                                                    break;
                                                }
                                            case 1:
                                                {
                                                    // Integer division of the slope from spot 1 picks
                                                    // the side for spot 2. With dx 10 and dy 4 the ratio
                                                    // is 0, so the label goes centred above. With dx 10
                                                    // and dy -15 it is |-1| = 1, so the label goes to
                                                    // the left. The same X counts as steep.
                                                    int ratio = mspot.X == spotlist[0].X ? 1 : Math.Abs((mspot.Y - spotlist[0].Y) / (mspot.X - spotlist[0].X));
                                                    SizeF tsize = g.MeasureString(name, nameFont);
                                                    if (ratio >= 1)
                                                        pt = new Point((int)(mspot.X - tsize.Width - 5), (int)(mspot.Y - tsize.Height / 2));
                                                    else
                                                        pt = new Point((int)(mspot.X - tsize.Width / 2), (int)(mspot.Y - tsize.Height - 5));
                                                    this.TReport.ThermalPoint2 = string.Format("{0}", temperature);
                                                    break;
                                                }
                                            case 2:
                                                {
                                                    SizeF tsize = g.MeasureString(name, nameFont);
                                                    // The spot 3 label sits 7 px to the right of the
                                                    // marker, centred vertically.
                                                    pt = new Point(mspot.X + 7, (int)(mspot.Y - tsize.Height / 2));
                                                    this.TReport.ThermalPoint3 = string.Format("{0}", temperature);
                                                    break;
                                                }
                                        }
                                        // 라벨 오프셋 적용
                                        pt.X += SpotLabelOffsets[i].X;
                                        // User offsets are added after the automatic position, so
                                        // an offset of (0, 0) keeps the default placement.
                                        pt.Y += SpotLabelOffsets[i].Y;
                                        // The marker icon is drawn 5 px up and left of the spot
                                        // point.
                                        g.DrawIcon(icon, mspot.X - 5, mspot.Y - 5);
                                        Color labelColor = SpotLabelColors[i];
                                        // Drawing and the recorded bounds use the GetSpotFontSize
                                        // font; nameFont only served to compute the placement
                                        // above.
                                        float labelFontSize = GetSpotFontSize();
                                        using (var drawFont = new Font(new FontFamily(TCommon.ENG_FONT), labelFontSize))
                                        {
                                            DrawLabelWithOutline(g, name, drawFont, labelColor, pt);
                                            SizeF labelSize = g.MeasureString(name, drawFont);
                                            if (i < SpotLabelBounds.Length)
                                                SpotLabelBounds[i] = new Rectangle(pt.X, pt.Y,
                                                    (int)Math.Ceiling(labelSize.Width),
                                                    (int)Math.Ceiling(labelSize.Height));
                                        }
                                    }
                                    break;
                                }
                            }
                            // Handoff: the setter disposes the previously displayed bitmap and
                            // keeps canvas.
                            UseThermalTImage = canvas;
                            canvas = null;   // ownership 이전
                        }
                    }

                    // The verdict needs at least two readings. With one spot, the report's
                    // difference and verdict keep their earlier values.
                    if (spotlist.Count >= 2)
                        SetDTReportResult(temperatures);
                }
                catch (Exception)
                {
                    // On any failure the half-drawn clone is dropped and the previous displayed
                    // bitmap is returned. The exception is not rethrown.
                    canvas?.Dispose();
                }
                return UseThermalTImage;
            }
        }

        /// <summary>
        /// 스팟 라벨 폰트크기 반환 (설정값 우선, 없으면 T-Report 저장값, 그 외 기본값)
        /// </summary>
        public float GetSpotFontSize()
        {
            // A loaded configuration always wins, even over a size saved in the report. The saved
            // GlobalSpotFontSize applies only without configuration, in a T-Report image, and
            // within 8–20 pt.
            if (VGlobal.tCFG != null)
                return VGlobal.tCFG.GlobalSpotFontSize;
            if (IsTReport && thermalImage != null && !string.IsNullOrEmpty(thermalImage.Description) &&
                GlobalSpotFontSize >= 8f && GlobalSpotFontSize <= 20f)
                return GlobalSpotFontSize;
            return 10f;
        }

        /// <summary>
        /// 외곽선 + 본문으로 라벨 출력. 라벨 색이 검정/파랑/빨강이면 흰 외곽선, 아니면 검은 외곽선.
        /// </summary>
        private void DrawLabelWithOutline(Graphics g, string text, Font font, Color labelColor, Point pt)
        {
            Color outlineColor = Color.Black;
            int c = labelColor.ToArgb();
            // Colours are compared by ARGB value, so Color.Red and Color.FromArgb(255, 255, 0, 0)
            // both get a white outline. Of the defaults, White and DeepSkyBlue get black outlines
            // and Red gets white.
            if (c == Color.Black.ToArgb() || c == Color.Blue.ToArgb() || c == Color.Red.ToArgb())
                outlineColor = Color.White;

            using (Brush outlineBrush = new SolidBrush(outlineColor))
            using (Brush textBrush = new SolidBrush(labelColor))
            {
                // Eight copies offset by one pixel in each direction form the outline, and the
                // text is then drawn on top: nine DrawString calls per label.
                for (int dx = -1; dx <= 1; dx++)
                    for (int dy = -1; dy <= 1; dy++)
                        if (dx != 0 || dy != 0)
                            g.DrawString(text, font, outlineBrush, new Point(pt.X + dx, pt.Y + dy));
                g.DrawString(text, font, textBrush, pt);
            }
        }

        /// <summary>
        /// 구역 측정 사각형의 최고/최저/평균 온도 표시
        /// </summary>
        public Bitmap GetArea1RectanglePointThermalImage(Color rectangleColor)
        {
            lock (imageLock)
            {
                Flir.Atlas.Image.MeasurementCollection meas = thermalImage.Measurements;
                // Only the first rectangle is used, even if several exist.
                if (meas.MeasurementRectangles.Count == 0)
                    return UseThermalTImage;

                var measurementRectangle = meas.MeasurementRectangles[0];
                // Maximum, minimum and average are each rounded to one decimal before drawing and
                // reporting.
                double ptmax = Math.Round(measurementRectangle.Max.Value, 1);
                double ptmin = Math.Round(measurementRectangle.Min.Value, 1);
                double ptavg = Math.Round(measurementRectangle.Average.Value, 1);
                System.Drawing.Point maxpt = measurementRectangle.HotSpot;
                System.Drawing.Point minpt = measurementRectangle.ColdSpot;
                var rectangle = meas.MeasurementRectangles[0].Rectangle;
                // A caller-owned clone. The finally block disposes it unless it was handed to
                // UseThermalTImage. Unlike the spot method, exceptions here propagate to the
                // caller.
                Bitmap inputImage = DefaultThermalTImage;
                try
                {
                    using (Graphics dG = Graphics.FromImage(inputImage))
                    {
                        // Outline examples: (250, 240, 30) is yellowish and gets black. (128, 128,
                        // 128) is grayscale and gets black. (0, 0, 0) is grayscale but also black,
                        // so it stays white. Pure red stays white.
                        Color outlineColor = Color.White;
                    // 선택 색상이 노란색 계열이거나, 흑백(흰색/회색) 계열일 경우 가독성을 위해 테두리를 검은색으로 변경
                    bool isYellowish = rectangleColor.R > 200 && rectangleColor.G > 200 && rectangleColor.B < 100 ||
                                       rectangleColor.ToKnownColor() == KnownColor.Yellow ||
                                       rectangleColor.Name.Equals("Yellow", StringComparison.OrdinalIgnoreCase);

                    bool isGrayscale = (Math.Abs(rectangleColor.R - rectangleColor.G) < 20 &&
                                        Math.Abs(rectangleColor.G - rectangleColor.B) < 20 &&
                                        Math.Abs(rectangleColor.R - rectangleColor.B) < 20) || // RGB 성분 차이가 20 미만이면 흑백/회색 계열
                                        rectangleColor.Name.Contains(StringTable.GetString176()) ||
                                        rectangleColor.Name.Contains("Gray");               // 회색

                    // 명시적 흑색 체크
                    bool isBlack = (rectangleColor.R < 40 && rectangleColor.G < 40 && rectangleColor.B < 40) ||
                                   rectangleColor.ToKnownColor() == KnownColor.Black ||
                                   rectangleColor.Name.Equals("Black", StringComparison.OrdinalIgnoreCase);

                    if ((isYellowish || isGrayscale) && !isBlack)
                    {
                        outlineColor = Color.Black;
                    }

                        using (Pen outlinePen = new Pen(outlineColor, 3))
                        using (Pen colorPen = new Pen(rectangleColor, 1.8f))
                        {
                            // The 3 px outline is drawn first and the 1.8 px colour pen on top,
                            // giving a contrasting border.
                            dG.DrawRectangle(outlinePen, rectangle);
                            dG.DrawRectangle(colorPen, rectangle);
                        }
                        using (Font font = new Font(new FontFamily(TCommon.ENG_FONT), PtFontSize))
                        using (Brush blackBrush = new SolidBrush(Color.Black))
                        using (Brush maxBrush = new SolidBrush(Color.Red))
                        using (Brush minBrush = new SolidBrush(Color.Blue))
                        {
                            // 최고 온도
                            dG.DrawString("H", font, blackBrush, new Point(maxpt.X + 1, maxpt.Y + 1)); // 외곽선
                            dG.DrawString("H", font, maxBrush, maxpt); // 본문
                                                                       // 최저 온도
                            dG.DrawString("C", font, blackBrush, new Point(minpt.X + 1, minpt.Y + 1)); // 외곽선
                            dG.DrawString("C", font, minBrush, minpt); // 본문
                        }

                        // 핀 아이콘
                        using (Icon icon = (Icon)ImageResources.PT1.Clone())
                        {
                            dG.DrawIcon(icon, maxpt.X - 5, maxpt.Y - 5);
                            dG.DrawIcon(icon, minpt.X - 5, minpt.Y - 5);
                        }
                    }

                    // 보고서 변수
                    this.TReport.ThermalPoint1 = string.Format("{0}", ptmin);
                    // In rectangle mode the three report points mean minimum, maximum and average,
                    // not three spot readings. The difference is max minus min, so 31.2 and 44.0
                    // give 12.8.
                    this.TReport.ThermalPoint2 = string.Format("{0}", ptmax);
                    this.TReport.ThermalPoint3 = string.Format("{0}", ptavg);
                    SetDTReportResult(new List<double> { ptmin, ptmax }); // 보고서 변수

                    UseThermalTImage = inputImage;
                    inputImage = null;   // ownership 이전
                }
                finally
                {
                    inputImage?.Dispose();
                }
                return UseThermalTImage;
            }
        }

        /// <summary>
        /// 구역 측정 면적의 hot 스팟을 스팟으로 설정한 이미지 반환
        /// </summary>
        public Bitmap GetArea3RectanglePointThermalImage(Rectangle rectangle)
        {
            lock (imageLock)
            {
                // Existing measurements are cleared so the new rectangle is the only one while its
                // hot spot is read.
                thermalImage.Measurements.Clear();
                var measurementRectangle = thermalImage.Measurements.AddRectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
                rectangleHotSpotPointList.Add(measurementRectangle.HotSpot);  // hot스팟 모아놓기
                // SpotClear removes the temporary rectangle and resets label offsets and colours.
                // Each collected hot spot then becomes a spot again, but SetSpot stops at three,
                // so only the first three collected points get spots.
                this.SpotClear();
                foreach (var hotSpot in rectangleHotSpotPointList)  // hot 스팟만 재설정
                    SetSpot(hotSpot);
                return DrawSpotPointThermalImage();
            }
        }

        /// <summary>
        /// 보고서 변수 - 온도 밸런스 결과 저장
        /// </summary>
        private void SetDTReportResult(List<double> temperatures)
        {
            // diff stays 0 for null or empty input, which yields the first verdict.
            double diff = 0;
            if (temperatures != null && temperatures.Count > 0)
            {
                diff = Math.Round(temperatures.Max() - temperatures.Min(), 1);
            }
            this.TReport.DiffTemp = string.Format("{0}", diff);
            double normalThreshold = VGlobal.tCFG != null ? VGlobal.tCFG.TempNormalThreshold : 5.0;
            double warningThreshold = VGlobal.tCFG != null ? VGlobal.tCFG.TempWarningThreshold : 10.0;

            // With the default thresholds 5 and 10: 3.2 gives 정상, 7.0 gives 주의 and 10.0 gives 경계.
            // Configured thresholds replace the defaults when a configuration exists.
            if (diff <= normalThreshold)
                this.TReport.TempResult = "정상";
            else if (diff > normalThreshold && diff < warningThreshold)
            {
                this.TReport.TempResult = "주의";
            }
            else if (diff >= warningThreshold)
            {
                this.TReport.TempResult = "경계";
            }

            // ===== 사용자가 종합 의견을 수기 편집한 경우: 자동 생성 전체 건너뜀 =====
            if (this.TReport != null && this.TReport.IsTotalOpinionManuallyEdited) return;

            // The automatic text is produced only once. An existing TotalOpinion, a manual edit,
            // or TReportCheck turned off leaves it untouched, while DiffTemp and TempResult above
            // are still updated.
            if (this.TReport != null && !string.IsNullOrEmpty(this.TReport.TotalOpinion)) return;
            if (VGlobal.tCFG != null && !VGlobal.tCFG.TReportCheck) return;

            string curResult = this.TReport.TempResult;
            this.TReport.TotalOpinion = "본 구간은 " + this.TReport.TempResult + " 상태로 판단되며, " + this.TReport.DiffTemp + "℃의 온도 차이가 발생되고 있으니 추후 온도 완화여부 확인 요망.";
            
            if (VGlobal.tCFG != null && VGlobal.tCFG.TotalOpinionList != null)
            {
                // The configured sentence for the verdict, at list index 0, 1 or 2, is appended on
                // a new line through FormatOpinionSentence. A missing entry adds nothing.
                switch (curResult)
                {
                    case "정상":
                        if (VGlobal.tCFG.TotalOpinionList.Length > 0)
                            this.TReport.TotalOpinion += "\r\n" + FormatOpinionSentence(VGlobal.tCFG.TotalOpinionList[0]);
                        break;
                    case "주의":
                        if (VGlobal.tCFG.TotalOpinionList.Length > 1)
                            this.TReport.TotalOpinion += "\r\n" + FormatOpinionSentence(VGlobal.tCFG.TotalOpinionList[1]);
                        break;
                    case "경계":
                        if (VGlobal.tCFG.TotalOpinionList.Length > 2)
                            this.TReport.TotalOpinion += "\r\n" + FormatOpinionSentence(VGlobal.tCFG.TotalOpinionList[2]);
                        break;
                }
            }
        }

        /// <summary>
        /// 설정의 종합 의견 문장 리스트에서 현재 판정에 해당하는 문장을 반환.
        /// 해당 값이 없거나 설정이 비어있으면 빈 문자열.
        /// </summary>
        public string GetCurrentSentenceOpinion()
        {
            // Returns the raw configured sentence without the prefix. An unknown verdict or a
            // short list gives an empty string.
            if (this.TReport == null || VGlobal.tCFG == null || VGlobal.tCFG.TotalOpinionList == null)
                return "";

            switch (this.TReport.TempResult)
            {
                case "정상":
                    if (VGlobal.tCFG.TotalOpinionList.Length > 0)
                        return VGlobal.tCFG.TotalOpinionList[0];
                    break;
                case "주의":
                    if (VGlobal.tCFG.TotalOpinionList.Length > 1)
                        return VGlobal.tCFG.TotalOpinionList[1];
                    break;
                case "경계":
                    if (VGlobal.tCFG.TotalOpinionList.Length > 2)
                        return VGlobal.tCFG.TotalOpinionList[2];
                    break;
            }
            return "";
        }

        // 종합 의견 문장에 접두어가 없으면 붙여주는 순수 문자열 유틸
        private string FormatOpinionSentence(string text)
        {
            // Blank text gives an empty string. Other text is trimmed and gets the prefix unless
            // it already starts with the configured StringTable text.
            if (string.IsNullOrWhiteSpace(text)) return "";
            string t = text.Trim();
            if (t.StartsWith(StringTable.GetString195())) return t;
            return "본 영상은 " + t;
        }

        // 의견 조각에서 자동 문장 부분을 제거하여 정규화 (GetDisplayOpinion / UpdateDirectOpinionFromUI에서 공용)
        private string NormalizeOpinionSpot(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Removes every match of the StringTable pattern, so two pieces compare equal with or
            // without the removed part. Both opinion methods compare these normalized forms.
            return System.Text.RegularExpressions.Regex.Replace(s, StringTable.GetString197(), "");
        }

        /// <summary>
        /// UI에 표시될 실제 종합 의견 반환 (다중스팟에서 자동 문장과 중복되는 조각 제거)
        /// </summary>
        public string GetDisplayOpinion()
        {
            if (this.TReport == null) return "";

            // With one spot or none there is no automatic part, and the user's text is shown
            // alone.
            if (GetSpotCount() <= 1)
                return this.TReport.TotalOpinionUserData ?? "";

            var segments = new List<string>();

            string pureAuto = "본 구간은 " + this.TReport.TempResult + " 상태로 판단되며, " + this.TReport.DiffTemp + "℃의 온도 차이가 발생되고 있으니 추후 온도 완화여부 확인 요망.";
            string saved = this.TReport.SavedSentenceOpinion ?? "";
            string current = GetCurrentSentenceOpinion() ?? "";
            string userData = this.TReport.TotalOpinionUserData ?? "";

            string pureAutoNormalized = NormalizeOpinionSpot(pureAuto);
            string savedNormalized = NormalizeOpinionSpot(saved);
            string currentNormalized = NormalizeOpinionSpot(current);

            bool autoOpinionEnabled = VGlobal.tCFG != null && VGlobal.tCFG.TReportCheck;
            bool sentenceOpinionEnabled = VGlobal.tCFG != null && VGlobal.tCFG.TReportAutoTextCheck;

            // Segment order: the automatic sentence, then the configured sentence (current verdict
            // preferred over the saved one), then the user pieces, joined with CRLF.
            if (autoOpinionEnabled)
                segments.Add(pureAuto);

            if (sentenceOpinionEnabled)
            {
                if (!string.IsNullOrEmpty(current)) segments.Add(FormatOpinionSentence(current));
                else if (!string.IsNullOrEmpty(saved)) segments.Add(FormatOpinionSentence(saved));
            }

            // 사용자 텍스트 재구성: 자동문장(Saved/Current/Pure)과 겹치는 조각은 제외. 나머지 사용자 조각은 보존
            if (!string.IsNullOrEmpty(userData))
            {
                // Both ¶ and CRLF split pieces, so text stored with either separator is read the
                // same way.
                string[] userSpots = userData.Split(
                    new string[] { "¶", "\r\n" },
                    StringSplitOptions.None);

                var keptSpots = new List<string>();
                foreach (string spot in userSpots)
                {
                    string trimmed = spot.Trim();
                    if (string.IsNullOrEmpty(trimmed)) continue;
                    string normalized = NormalizeOpinionSpot(trimmed);
                    // A user piece is dropped only if it matches automatic text that this output
                    // also shows, so nothing appears twice. Kept pieces stay untrimmed.
                    bool isDuplicateOfAuto = autoOpinionEnabled && normalized == pureAutoNormalized;
                    bool isDuplicateOfSavedOrCurrent = sentenceOpinionEnabled &&
                        (normalized == currentNormalized || normalized == savedNormalized);
                    if (!isDuplicateOfAuto && !isDuplicateOfSavedOrCurrent)
                        keptSpots.Add(spot);
                }
                if (keptSpots.Count > 0)
                    segments.Add(string.Join("\r\n", keptSpots).Trim('\r', '\n'));
            }

            return string.Join("\r\n", segments);
        }

        /// <summary>
        /// UI textBox(단일 string)를 다시 userData로 분리하여 TReport에 반영
        /// </summary>
        public void UpdateDirectOpinionFromUI(string uiText)
        {
            if (this.TReport == null) return;

            // Uses the same spot-count rule as GetDisplayOpinion, so display and update agree on
            // what counts as user text.
            if (GetSpotCount() <= 1)
            {
                // 1 Spot 이하는 전체를 사용자 입력으로 취급
                this.TReport.TotalOpinionUserData = uiText.Trim('\r', '\n');
                this.TReport.TotalOpinion = uiText;
                return;
            }

            string[] spots = uiText.Split(new string[] { "¶", "\r\n" }, StringSplitOptions.None);
            List<string> userSpots = new List<string>();

            string pureAuto = "본 구간은 " + this.TReport.TempResult + " 상태로 판단되며, " + this.TReport.DiffTemp + "℃의 온도 차이가 발생되고 있으니 추후 온도 완화여부 확인 요망.";
            string saved = this.TReport.SavedSentenceOpinion ?? "";
            string current = GetCurrentSentenceOpinion() ?? "";

            string pureAutoNormalized = NormalizeOpinionSpot(pureAuto);
            string savedNormalized = NormalizeOpinionSpot(saved);
            string currentNormalized = NormalizeOpinionSpot(current);

            foreach (string spot in spots)
            {
                string trimmed = spot.Trim();
                if (string.IsNullOrEmpty(trimmed)) continue;

                string normalized = NormalizeOpinionSpot(trimmed);
                // Unlike GetDisplayOpinion, matches are dropped whatever the enable flags say.
                // Empty saved or current forms are not compared.
                if (normalized == pureAutoNormalized ||
                    (!string.IsNullOrEmpty(savedNormalized) && normalized == savedNormalized) ||
                    (!string.IsNullOrEmpty(currentNormalized) && normalized == currentNormalized))
                {
                    continue;
                }

                userSpots.Add(spot);
            }

            this.TReport.TotalOpinionUserData = string.Join("\r\n", userSpots).Trim('\r', '\n');
            // TotalOpinion holds the full UI text, while TotalOpinionUserData holds only the
            // pieces not produced automatically.
            this.TReport.TotalOpinion = uiText;
        }

        /// <summary>
        /// 레거시 string 종합 의견을 파싱해 SavedSentenceOpinion / TotalOpinionUserData 로 분리
        /// - 마커( "¶¶" )가 있으면 마커 기준 분리
        /// - 없으면 설정의 문장 리스트와 일치하는 조각을 문장 의견으로, 나머지를 사용자 입력으로 분리
        /// </summary>
        public void ParseLegacyOpinion(string rawText)
        {
            if (this.TReport == null) return;

            // An empty stored opinion clears both parts.
            if (string.IsNullOrEmpty(rawText))
            {
                this.TReport.TotalOpinionUserData = "";
                this.TReport.SavedSentenceOpinion = "";
                return;
            }

            // 신규 마커 형식 ("Saved¶¶User") 확인
            if (rawText.Contains("¶¶"))
            {
                // The text is split into at most two parts: "A¶¶B¶¶C" gives saved "A" and user
                // "B¶¶C". This is the form SetTreportInfo writes.
                string[] split = rawText.Split(new string[] { "¶¶" }, 2, StringSplitOptions.None);
                this.TReport.SavedSentenceOpinion = split[0];
                this.TReport.TotalOpinionUserData = split[1];
                return;
            }

            // 레거시 마이그레이션 (마커가 없는 단순 문자열)
            // 1. 스팟 분리 ("¶" 혹은 "\r\n")
            string[] spots = rawText.Split(new string[] { "¶", "\r\n" }, StringSplitOptions.None);
            List<string> userSpots = new List<string>();
            string sentenceOpinion = "";

            foreach (string spot in spots)
            {
                string trimmed = spot.Trim();
                if (string.IsNullOrEmpty(trimmed)) continue;

                // 기존 자동 판단 문구 무시
                if (trimmed.StartsWith("[자동 판단]")) continue;

                // A piece equal to a configured sentence, both trimmed, becomes the saved
                // sentence, and if several match the last one wins. All other non-empty pieces
                // stay user text in their original untrimmed form.
                bool isSentenceStr = false;
                if (VGlobal.tCFG != null && VGlobal.tCFG.TotalOpinionList != null)
                {
                    foreach (string listStr in VGlobal.tCFG.TotalOpinionList)
                    {
                        if (!string.IsNullOrEmpty(listStr) && trimmed == listStr.Trim())
                        {
                            sentenceOpinion = listStr;
                            isSentenceStr = true;
                            break;
                        }
                    }
                }

                if (!isSentenceStr)
                {
                    userSpots.Add(spot);
                }
            }

            this.TReport.SavedSentenceOpinion = sentenceOpinion;
            this.TReport.TotalOpinionUserData = string.Join("\r\n", userSpots).Trim('\r', '\n');
        }

        /// <summary>
        ///  첨부 이미지의 원본 파일에 추가 정보를 끼워 넣음
        /// </summary>
        public void SetTreportInfo()
        {
            // Writes the report fields into the image description, joined by TCommon.FIELD_SEPARATOR
            // and ending with TCommon.TR. MakeTReport splits on '¤' and expects the 19-field order
            // listed there (version, company, kind, target, voltage, setting, range Y/N, min, max,
            // rectangle Y/N, color, three offsets, three ARGB colors, font size, opinion).
            // Changing the order or count here breaks reading back saved files.
            // The report keeps the range flag it writes, as MakeTReport reads it back on reopening.
            this.TReport.IsRangeAuto = VGlobal.tCFG.UserThermalRangeIndex == 1;
            // The range bounds are rounded to two decimals and written with InvariantCulture, so
            // MakeTReport's ParseDoubleHelper reads them back the same way under any culture.
            List<string> fields = new List<string>
                {
                    "¤" + VGlobal.TReportVer,
                    this.TReport.Company??"",
                    this.TReport.ReportKind.ToString(),
                    this.TReport.MeasureTarget??"",
                    this.TReport.UseVoltage??"",
                    this.TReport.MeasureSett??"",
                    VGlobal.tCFG.UserThermalRangeIndex == 1 ? "Y" : "N",
                    Math.Round(this.TReport.RangeMin, 2).ToString(System.Globalization.CultureInfo.InvariantCulture),
                    Math.Round(this.TReport.RangeMax, 2).ToString(System.Globalization.CultureInfo.InvariantCulture),
                    (ISRectangle ? "Y" : "N"),
                    RectangleColor.ToString(),
                    // 스팟 라벨 위치 오프셋 (index 11~13: Spot1/2/3 X,Y)
                    string.Format("{0},{1}", SpotLabelOffsets[0].X, SpotLabelOffsets[0].Y),
                    string.Format("{0},{1}", SpotLabelOffsets[1].X, SpotLabelOffsets[1].Y),
                    string.Format("{0},{1}", SpotLabelOffsets[2].X, SpotLabelOffsets[2].Y),
                    // 스팟 라벨 색상 (index 14~16)
                    SpotLabelColors[0].ToArgb().ToString(),
                    SpotLabelColors[1].ToArgb().ToString(),
                    SpotLabelColors[2].ToArgb().ToString(),
                    Math.Round(GlobalSpotFontSize, 2).ToString(System.Globalization.CultureInfo.InvariantCulture)
                };

            // If nothing was saved, the sentence for the current verdict is stored. A reopened
            // file then keeps that sentence even if configuration changes.
            if (string.IsNullOrEmpty(this.TReport.SavedSentenceOpinion))
                this.TReport.SavedSentenceOpinion = GetCurrentSentenceOpinion();
            string saved = this.TReport.SavedSentenceOpinion ?? "";
            string userData = this.TReport.TotalOpinionUserData ?? "";
            string finalOpinion = saved + "¶¶" + userData;

            string prefix = string.Join(TCommon.FIELD_SEPARATOR, fields) + TCommon.FIELD_SEPARATOR;
            string suffix = TCommon.TR;
            // Budget example: fixed fields of 180 bytes leave 320 bytes for the opinion. Hangul
            // takes 3 UTF-8 bytes per character, so about 106 Hangul characters fit. Characters
            // are removed from the end one at a time until the opinion fits.
            int limitBytes = 500;
            int descBytes = System.Text.Encoding.UTF8.GetByteCount(prefix) + System.Text.Encoding.UTF8.GetByteCount(suffix);
            int maxOpinionBytes = limitBytes - descBytes;

            string safeOpinion = finalOpinion;
            if (maxOpinionBytes > 0)
            {
                while (System.Text.Encoding.UTF8.GetByteCount(safeOpinion) > maxOpinionBytes)
                {
                    if (safeOpinion.Length == 0) break;
                    safeOpinion = safeOpinion.Substring(0, safeOpinion.Length - 1);
                }
            }
            else
            {
                // If the fixed fields alone use the whole budget, the opinion is dropped but the
                // fields are still written.
                safeOpinion = "";
            }

            // IsTReport reads the description field, so it follows what is written.
            thermalImage.Description = description = prefix + safeOpinion + suffix;
        }

        /// <summary>
        /// 이미지 설명 문자열로부터 보고서 추가정보 생성
        /// </summary>
        public void MakeTReport(String _description)
        {
            // A fresh report and default label state come first. A file with no description ends
            // up with defaults, and a parse error partway keeps the fields read so far.
            this.TReport = new TReport(); // 보고서 추가정보

            // 설명 파싱 전 스팟 라벨 오프셋/색상/폰트 기본값으로 초기화
            SpotLabelOffsets = new System.Drawing.Point[3];
            SpotLabelColors = new System.Drawing.Color[]
            {
                System.Drawing.Color.White,
                System.Drawing.Color.DeepSkyBlue,
                System.Drawing.Color.Red
            };
            GlobalSpotFontSize = 10f;

            if (string.IsNullOrEmpty(_description)) return;

            // 설명 문자열 파싱하여 보고서 추가정보 생성
            // Description 신규 형식 (구분자: ¤, 맨 앞 ¤ 앞의 빈 조각을 뺀 뒤의 index):
            //  index 0  = Report Version
            //  index 1  = Company
            //  index 2  = ReportType
            //  index 3  = 측정개요
            //  index 4  = 공급전압상태
            //  index 5  = 측정환경
            //  index 6  = 열화상 Range (Y/N)
            //  index 7  = Min
            //  index 8  = Max
            //  index 9  = 사각형 측정 Y/N
            //  index 10 = 사각형 색상
            //  index 11 = SpotLabelOffsets[0] ("x,y")
            //  index 12 = SpotLabelOffsets[1] ("x,y")
            //  index 13 = SpotLabelOffsets[2] ("x,y")
            //  index 14 = SpotLabelColors[0] (ARGB)
            //  index 15 = SpotLabelColors[1] (ARGB)
            //  index 16 = SpotLabelColors[2] (ARGB)
            //  index 17 = GlobalSpotFontSize
            //  index 18 = 종합 의견
            try
            {
                string desc = _description.Trim();
                if (desc.StartsWith("¤"))
                {
                    string[] splitStr = desc.Split('¤');
                    // SetTreportInfo writes "¤" + version first, so the split starts with an empty
                    // piece; the new layout drops it to match the indexes above.
                    if (splitStr.Length >= 20 && (splitStr[7] == "Y" || splitStr[7] == "N")) splitStr = splitStr.Skip(1).ToArray();
                    // 19개 이상인 신규 포맷
                    if (splitStr.Length >= 19 && (splitStr[6] == "Y" || splitStr[6] == "N"))
                    {
                        // After the shift, Y or N at index 6 marks the new layout. Other
                        // descriptions with 13 or more pieces go to the older layout below.
                        this.TReport.Company = splitStr[1];
                        // Convert.ToByte throws on non-numeric text. The catch below then ends
                        // parsing, and later fields keep their defaults.
                        this.TReport.ReportKind = Convert.ToByte(splitStr[2]);
                        this.TReport.MeasureTarget = splitStr[3];
                        this.TReport.UseVoltage = splitStr[4];
                        this.TReport.MeasureSett = splitStr[5];
                        this.TReport.IsRangeAuto = splitStr[6] == "Y";
                        this.TReport.RangeMin = ParseDoubleHelper(splitStr[7]);
                        this.TReport.RangeMax = ParseDoubleHelper(splitStr[8]);

                        this.ISRectangle = (splitStr[9] == "Y");
                        this.RectangleColor = Convert.ToInt32(splitStr[10]);

                        for (int i = 0; i < 3; i++)
                        {
                            // Offsets are stored as "x,y". A piece without exactly one comma keeps
                            // the (0, 0) default, while non-numeric parts throw and end parsing.
                            string[] parts = splitStr[11 + i].Split(',');
                            if (parts.Length == 2)
                                SpotLabelOffsets[i] = new System.Drawing.Point(int.Parse(parts[0]), int.Parse(parts[1]));
                        }
                        for (int i = 0; i < 3; i++)
                        {
                            int colorArgb;
                            // Colours are parsed with TryParse, so a bad entry keeps that spot's
                            // default colour.
                            if (int.TryParse(splitStr[14 + i], out colorArgb))
                                SpotLabelColors[i] = System.Drawing.Color.FromArgb(colorArgb);
                        }
                        // index 17=폰트크기
                        GlobalSpotFontSize = (float)ParseDoubleHelper(splitStr[17], GlobalSpotFontSize);

                        ParseLegacyOpinion(splitStr[18]);
                        // The manual-edit flag is set whenever user text was recovered, which
                        // stops SetDTReportResult from regenerating the opinion.
                        this.TReport.IsTotalOpinionManuallyEdited = !string.IsNullOrEmpty(this.TReport.TotalOpinionUserData);
                    }
                    else if (splitStr.Length >= 13)
                    {
                        // Older layout: opinion at index 6, range flag as True or False at 7, min
                        // and max at 8 and 9, rectangle flag at 10 and colour at 11. A failed
                        // TryParse leaves false or 0.
                        this.TReport.Company = splitStr[1];
                        this.TReport.ReportKind = Convert.ToByte(splitStr[2]);
                        this.TReport.MeasureTarget = splitStr[3];
                        this.TReport.UseVoltage = splitStr[4];
                        this.TReport.MeasureSett = splitStr[5];
                        ParseLegacyOpinion(splitStr[6]);
                        this.TReport.IsTotalOpinionManuallyEdited = !string.IsNullOrEmpty(this.TReport.TotalOpinionUserData);

                        bool isRangeAuto; bool.TryParse(splitStr[7], out isRangeAuto);
                        this.TReport.IsRangeAuto = isRangeAuto;
                        this.TReport.RangeMin = ParseDoubleHelper(splitStr[8]);
                        this.TReport.RangeMax = ParseDoubleHelper(splitStr[9]);

                        bool isRect; bool.TryParse(splitStr[10], out isRect);
                        this.ISRectangle = isRect;
                        int colorRGB; int.TryParse(splitStr[11], out colorRGB);
                        this.RectangleColor = colorRGB;
                    }
                }
            }
            catch (Exception)
            {
                // ignore parse errors
            }
        }

        // 실수 파싱: InvariantCulture 우선, 실패 시 현재 문화권, 그래도 실패하면 fallback
        private static double ParseDoubleHelper(string s, double fallback = 0.0)
        {
            double result;
            // Example: "12.5" parses under the invariant culture. "12,5" fails there and parses as
            // 12.5 under a culture with comma decimals. "abc" gives the fallback.
            if (double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result)) return result;
            if (double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out result)) return result;
            return fallback;
        }

        /// <summary>
        ///열화상 위치의 실제 온도 반환
        /// </summary>
        public string GetPointThermal(System.Drawing.Point point)
        {
            if (thermalImage == null)
                return string.Empty;

            // The point is clamped to the image: with Width 320 and Height 240, (400, -5) reads
            // (319, 0). Library failures produce an empty string.
            int x = Math.Max(0, Math.Min(point.X, Width - 1));
            int y = Math.Max(0, Math.Min(point.Y, Height - 1));
            var safePoint = new System.Drawing.Point(x, y);
            try
            {
                var thermal = thermalImage.GetValueAt(safePoint);
                if (thermal != null)
                {
                    return string.Format("{0} ℃", Math.Round(thermal.Value, 1));
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        ///열화상 이미지에서 온도 적용된 값 획득
        /// </summary>
        public IList<Flir.Atlas.Image.Measurements.MeasurementSpot> GetMeasurementSpotsList()
        {
            if (thermalImage == null) return null;

            return thermalImage.Measurements.MeasurementSpots;
        }

        public int GetSpotCount()
        {
            if (thermalImage == null) return 0;
            return thermalImage.Measurements.MeasurementSpots.Count;
        }

        /// <summary>
        /// 라벨 히트 테스트: 이미지 좌표가 라벨 사각형 안이면 해당 스팟 인덱스(0~2), 아니면 -1
        /// </summary>
        public int HitTestSpotLabel(int imgX, int imgY, int padding = 6)
        {
            // Walks from the last label back, limited to both the spot count and the three bound
            // slots. With padding 6, bounds (10, 10, 40, 12) grow to (4, 4, 52, 24), so (5, 5)
            // hits.
            for (int i = Math.Min(GetSpotCount(), SpotLabelBounds.Length) - 1; i >= 0; i--)  // 역순 — 나중에 그려진 라벨 우선
            {
                Rectangle b = SpotLabelBounds[i];
                if (b.IsEmpty) continue;
                Rectangle r = Rectangle.Inflate(b, padding, padding);
                if (r.Contains(imgX, imgY)) return i;
            }
            return -1;
        }

        /// <summary>
        /// 이미지 좌표에서 가장 가까운 라벨 스팟 인덱스(거리 임계치 이내)
        /// </summary>
        public int NearestSpotLabel(int imgX, int imgY, int maxDist)
        {
            int best = -1;
            // Squared distances avoid square roots. With maxDist 20 the limit is 400, so a label
            // centre 15 px away (225) qualifies. Because the test is <=, a later label wins a tie.
            double bestDist = (double)maxDist * maxDist;
            int count = Math.Min(GetSpotCount(), SpotLabelBounds.Length);
            for (int i = 0; i < count; i++)
            {
                Rectangle b = SpotLabelBounds[i];
                if (b.IsEmpty) continue;
                double cx = b.X + b.Width / 2.0;
                double cy = b.Y + b.Height / 2.0;
                double d = (cx - imgX) * (cx - imgX) + (cy - imgY) * (cy - imgY);
                if (d <= bestDist)
                {
                    bestDist = d;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// 이미지에서 spot 제거
        /// </summary>
        public void SpotClear(bool clearOffsets = true)
        {
            if (thermalImage == null) return;
            // Clears every measurement, rectangles included. Colours and bounds are always reset;
            // offsets only when clearOffsets is true.
            thermalImage.Measurements.Clear();
            if (clearOffsets)
                SpotLabelOffsets = new System.Drawing.Point[3];
            // 스팟 라벨 색상 리셋
            SpotLabelColors = new System.Drawing.Color[]
            {
                System.Drawing.Color.White,
                System.Drawing.Color.DeepSkyBlue,
                System.Drawing.Color.Red
            };
            // 라벨 bounds 리셋
            SpotLabelBounds = new System.Drawing.Rectangle[3];
        }

        /// <summary>
        /// 보고서에서 스팟 1개 설정 = 이미지에 온도 포인트 추가
        /// </summary>
        public void SetSpot(System.Drawing.Point pt)
        {
            if (thermalImage == null) return;

            int x = Math.Max(0, Math.Min(pt.X, Width - 1));
            int y = Math.Max(0, Math.Min(pt.Y, Height - 1));
            var safePt = new System.Drawing.Point(x, y);

            int spotCount = GetSpotCount();
            // At most three spots are allowed, one per label slot, and further calls are ignored.
            if (spotCount >= SpotLabelOffsets.Length) return;

            Flir.Atlas.Image.Measurements.MeasurementSpot measurementSpot = thermalImage.Measurements.Add(safePt);
            if (VGlobal.tCFG.UserSpotTextCheck && !string.IsNullOrEmpty(VGlobal.tCFG.UserSpotText))
            {
                // Names count from the number of spots before adding: with two spots the new one
                // gets 3, so configured text "P" yields "P3".
                measurementSpot.Name = string.Format("{0}{1}", VGlobal.tCFG.UserSpotText, (spotCount) + 1);
            }
            else
            {
                measurementSpot.Name = string.Format("스팟 {0}", (spotCount) + 1);
            }
        }

        public void SetMeasurementRectangle(System.Drawing.Rectangle rectangle)
        {
            // Replaces all spots and rectangles with this single rectangle.
            thermalImage.Measurements.Clear();
            thermalImage.Measurements.AddRectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        /// <summary>
        /// 현재 이미지 저장 - 보고서 정보 포함
        /// </summary>
        public void Save()
        {
            if (thermalImage == null || UseThermalTImage == null) return;

            bool syncRateEnabled = VGlobal.tCFG != null && VGlobal.tCFG.SyncRateCheck;
            // 측정점/영역을 그린 영상을 먼저 복제: ResetPanImage는 그림 없는 영상으로 바꾼다
            var bitmap = (Bitmap)UseThermalTImage.Clone();

            // 저장 시점에 pan 복원 (SyncRate 모드에서 보정된 pan을 초기값으로 되돌림)
            if (syncRateEnabled)
                ResetPanImage();
            
            try
            {
                // The image passed to thermalImage.Save is twice the displayed size.
                // TReportInfoDraw scales its font by the same width ratio.
                int overWidth = bitmap.Width * 2;
                int overHeight = bitmap.Height * 2;

                // 2배 크기의 새 Bitmap 생성
                using (var overImage = new Bitmap(bitmap, overWidth, overHeight))
                {
                    // TReport 생성 텍스트 그리기
                    TReportInfoDraw(overImage);
                    thermalImage.Save(overImage);
                }
            }
            catch (Exception)
            {
                // Any failure shows a warning, and the finally block still runs.
                System.Windows.MessageBox.Show(TCommon.IMGSAVE_WARN, TCommon.ERR_TITLE, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            finally
            {
                // 저장 작업이 끝나면 다시 pan 보정 모드로 복귀하고, 그려 둔 영상을 다시 보여 준다
                if (syncRateEnabled)
                {
                    // In SyncRate mode the pan is reapplied and the drawn clone becomes the
                    // displayed bitmap again, since ResetPanImage replaced it. Otherwise the clone
                    // is disposed.
                    SetPanImage();
                    UseThermalTImage = bitmap;
                }
                else
                    bitmap.Dispose();
            }
        }

        /// <summary>
        /// 전체 초기화 
        ///  - 이미지 저장 - 보고서 정보 제거
        /// </summary>
        public void ResetSave()
        {
            // Invalidated first because the description, range and palette all change below.
            InvalidateCache();
            thermalImage.Description = description = null;
            thermalImage.Scale.Range = thermalImage.Scale.AutoAdjust;
            // Iron is fixed here, whatever the configuration says.
            thermalImage.Palette = Flir.Atlas.Image.Palettes.PaletteManager.Iron;       // 아이언으로 변경

            lock (imageLock)
            {
                if (thermalImage.Fusion != null)
                    thermalImage.Fusion.Mode = Flir.Atlas.Image.Fusion.FusionMode.Msx;

                // Image 는 FLIR 소유, 원본 Dispose 금지. Clone 만 using 대상.
                using (var sourceImage = (Bitmap)thermalImage.Image.Clone())
                using (var overImage = new Bitmap(sourceImage, sourceImage.Width * 2, sourceImage.Height * 2))
                {
                    // Only the bottom message is drawn, with no report fields.
                    TReportResetDraw(overImage);
                    thermalImage.Save(overImage);
                }
            }
        }

        /// <summary>
        ///  close
        /// </summary>
        public void Close()
        {
            // Close can run more than once, because every step accepts a null image or null
            // bitmaps. The setters dispose the displayed bitmaps.
            InvalidateCache();
            thermalImage?.Dispose();
            UseVisualTImage = null;
            UseThermalTImage = null;
            thermalImage = null;
        }


        public void Dispose()
        {
            // Dispose only delegates to Close.
            Close();
        }



        /// <summary>
        /// 이미지에 글씨 그리기
        /// </summary>
        public void BitmapDrawText(Bitmap bitmap, string message, float msgSize, Point point = default)
        {
            try
            {
                SizeF size = new SizeF();
                // Font scaling example: 8 pt × 1.0 × (1280 / 640 = 2) gives 16 pt.
                float widthRatio = (float)bitmap.Width / Width;
                msgSize = msgSize * FontResolution * widthRatio; // 이미지에 맞는 글씨크기 계산
                using (Graphics dG = Graphics.FromImage(bitmap))
                using (Font font = new Font(TCommon.ENG_FONT, msgSize, GraphicsUnit.Point))
                using (Brush blackBrush = new SolidBrush(Color.FromArgb(200, 55, 55, 55)))
                using (Brush whiteSmokeBrush = new SolidBrush(Color.WhiteSmoke))
                {
                    dG.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.GammaCorrected;
                    size = dG.MeasureString(message, font);
                    // The background is dark gray at alpha 200, sized to the measured text. Any
                    // drawing error is swallowed by the catch below.
                    dG.FillRectangle(blackBrush, point.X, point.Y, size.Width, size.Height);  // 배경
                    dG.DrawString(message, font, whiteSmokeBrush, point);                     // 글씨

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// TReport 생성 정보 이미지에 그리기
        /// </summary>
        public void TReportInfoDraw(Bitmap bitmap)
        {
            try
            {
                float msgSize = 8; // pt

                Point msgPt1 = new Point(); 
                SizeF size = new SizeF();
                float widthRatio = (float)bitmap.Width / Width;
                // Here the size is truncated to whole points: 8 × 1.333 × 2 = 21.33 becomes 21.
                msgSize = (int)(msgSize * FontResolution * widthRatio); // 이미지에 맞는 글씨크기 계산

                using (Graphics dG = Graphics.FromImage(bitmap))
                using (Brush blackBrush = new SolidBrush(Color.FromArgb(200, 55, 55, 55)))
                using (Brush whiteSmokeBrush = new SolidBrush(Color.WhiteSmoke))
                {
                    dG.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.GammaCorrected;

                    //편명    
                    using (Font font1 = new Font(StringTable.GetString210(), msgSize, FontStyle.Bold, GraphicsUnit.Point))
                    {
                        string kindPhrase;
                        // ReportKind 0 and 1 pick their own phrases, and any other value uses the
                        // third.
                        switch (this.TReport.ReportKind)
                        {
                            case 0: kindPhrase = TCommon.ADDITION_S1; break;
                            case 1: kindPhrase = TCommon.ADDITION_S2; break;
                            default: kindPhrase = TCommon.ADDITION_S3; break;
                        }

                        string message = string.Format(TCommon.TREPORT_MSG0, this.TReport.Company, kindPhrase);
                        size = dG.MeasureString(message, font1);
                        dG.FillRectangle(blackBrush, msgPt1.X, msgPt1.Y, size.Width, size.Height);  // 배경
                        dG.DrawString(message, font1, whiteSmokeBrush, msgPt1);                  // 글씨
                    }

                    // The second line starts at the left edge directly below the first, using the
                    // first line's measured height.
                    msgPt1 = new Point(0, (int)(msgPt1.Y + size.Height));
                    //구간
                    using (Font font1 = new Font(TCommon.ENG_FONT, msgSize, GraphicsUnit.Point))
                    {
                        string message = string.Format(TCommon.TREPORT_MSG1, this.TReport.MeasureTarget, this.TReport.DiffTemp);
                        size = dG.MeasureString(message, font1);////MeasureString() 텍스트의 크기를 측정 후 size에 리턴
                        dG.FillRectangle(blackBrush, msgPt1.X, msgPt1.Y, size.Width, size.Height);  // 배경
                        dG.DrawString(message, font1, whiteSmokeBrush, msgPt1);                  // 글씨
                    }

                    using (Font font2 = new Font(TCommon.KOR_FONT, msgSize, GraphicsUnit.Point))
                    {
                        string message = TCommon.TREPORT_MSG2;
                        size = dG.MeasureString(message, font2);////MeasureString() 텍스트의 크기를 측정 후 size에 리턴
                        // The footer is anchored to the bottom edge by its measured height.
                        msgPt1 = new Point(0, (int)(bitmap.Height - size.Height));
                        dG.FillRectangle(blackBrush, msgPt1.X, msgPt1.Y, size.Width, size.Height);  // 배경
                        dG.DrawString(message, font2, whiteSmokeBrush, msgPt1);                  // 글씨
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 전체 초기화 후 이미지에 그리기
        /// </summary>
        public void TReportResetDraw(Bitmap bitmap)
        {
            try
            {
                float msgSize = 8; // pt

                Point msgPt1;
                SizeF size = new SizeF();
                float widthRatio = (float)bitmap.Width / Width;
                msgSize = msgSize * FontResolution * widthRatio; // 이미지에 맞는 글씨크기 계산


                using (Graphics dG = Graphics.FromImage(bitmap))
                using (Brush blackBrush = new SolidBrush(Color.FromArgb(200, 55, 55, 55)))
                using (Brush whiteSmokeBrush = new SolidBrush(Color.WhiteSmoke))
                using (Font font2 = new Font(TCommon.KOR_FONT, msgSize, GraphicsUnit.Point))
                {
                    dG.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.GammaCorrected;
                    string message = TCommon.TREPORT_MSG2;
                    size = dG.MeasureString(message, font2);
                    msgPt1 = new Point(0, (int)(bitmap.Height - size.Height));
                    dG.FillRectangle(blackBrush, msgPt1.X, msgPt1.Y, size.Width, size.Height);  // 배경
                    dG.DrawString(message, font2, whiteSmokeBrush, msgPt1);         // 글씨
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 비동기: FLIR 이미지 파일인지 판단 (디렉토리 스캔 시 UI 스레드 블로킹 방지)
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> IsThermalImageAsync(string filePath)
        {
            // Only the library check runs on the pool thread, so callers can await it without
            // blocking.
            return await System.Threading.Tasks.Task.Run(() => Flir.Atlas.Image.ThermalImageFile.IsThermalImage(filePath));
        }

        /// <summary>
        /// 비동기: T-Report 형식 판단 (TImage 전체 로드보다 가벼움)
        /// 다중 파일 처리 시 UI 스레드 블로킹 방지
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> CheckIsTReportAsync(string filePath)
        {
            return await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // The file is opened only to read its description, and any exception counts as
                    // not a T-Report.
                    using (var f = new Flir.Atlas.Image.ThermalImageFile())
                    {
                        f.Open(filePath);
                        string desc = f.Description;
                        if (desc == null) desc = string.Empty;
                        f.Close();
                        return IsTReportDescription(desc);
                    }
                }
                catch
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// 여러 파일에 대해 T-Report 형식 판단 (UI 스레드 논블로킹 병렬 처리)
        /// </summary>
        public static async System.Threading.Tasks.Task<Dictionary<string, bool>> CheckMultipleTReportAsync(IEnumerable<string> filePaths)
        {
            Dictionary<string, bool> checkResults = new Dictionary<string, bool>();
            // Every file is checked concurrently and the dictionary is filled after all finish. A
            // path listed twice keeps the last result.
            var tasks = filePaths.Select(async filePath => (Path: filePath, IsTReport: await CheckIsTReportAsync(filePath)));
            var results = await System.Threading.Tasks.Task.WhenAll(tasks);
            
            foreach (var item in results)
            {
                checkResults[item.Path] = item.IsTReport;
            }
            return checkResults;
        }

    }
}
