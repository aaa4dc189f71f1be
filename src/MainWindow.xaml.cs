/*
 * Drives the image viewers of the main window and the handlers that copy its check boxes, sliders
 * and text boxes into VGlobal.tCFG before redrawing VGlobal.SelectdTImage. The stored
 * ImageViewMode selects the layout: 0 fits each image to its viewer, 1 enlarges it with scroll
 * bars and allows panning, and 2 shows a magnified spot panel that a 350 ms press-and-hold turns
 * on or off. Each path that changes the mode writes ImageViewMode first, keeps the legacy
 * ImageZoomChecK equal to "mode is 1", and then calls UpdateViewLayout, which reads the stored
 * mode. Panning moves the visual and thermal scrollers together from offsets recorded when the
 * drag starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xaml;
using App.Resources;
using Binding = System.Windows.Data.Binding;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Color = System.Drawing.Color;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Pen = System.Drawing.Pen;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Slider = System.Windows.Controls.Slider;
using TextBox = System.Windows.Controls.TextBox;


namespace TaskReport;

public partial class MainWindow : Window
{
    /// <summary>
    /// Win32 import of SetDllDirectory; SetLastError lets a failure code be read with
    /// Marshal.GetLastWin32Error after a false return.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "SetDllDirectory", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern bool SetDllDirectory(string lpPathName);

    /// <summary>
    /// Runs when the master manual-view box changes. It enables the mode panel only while the box
    /// is checked, and the guard lets it return quietly if it fires before the config or the
    /// controls exist.
    /// </summary>
    private void OnImageViewToggled(object? sender, RoutedEventArgs e)
    {
        if (VGlobal.tCFG == null || ImageViewCheckBox == null || ViewModePanel == null) return;

        bool isManualView = ImageViewCheckBox.IsChecked == true;
        ViewModePanel.IsEnabled = isManualView;

        if (isManualView)
        {
            // If manual view is turned on while no radio button is checked, mode 1 is selected
            // first, so the stored mode comes from a visible selection.
            if (!HasCheckedViewModeButton()) SelectViewModeButton(1);
            VGlobal.tCFG.ImageViewMode = ReadSelectedViewMode();
        }
        else
        {
            // Unchecking the box always stores 0 and leaves the radio selection as it is, so
            // turning manual view back on restores the previous choice.
            VGlobal.tCFG.ImageViewMode = 0;
        }

        VGlobal.tCFG.ImageZoomChecK = VGlobal.tCFG.ImageViewMode == 1;
        UpdateViewLayout();
    }

    /// <summary>
    /// Takes the new mode from the radio button's Tag, which must parse as a byte; a Tag of "2"
    /// gives mode 2.
    /// </summary>
    private void OnViewModeRadioChanged(object? s, RoutedEventArgs e)
    {
        if (VGlobal.tCFG == null || ImageViewCheckBox == null) return;
        if (s is not RadioButton rb) return;                    // 非单选触发
        if (!byte.TryParse(rb.Tag?.ToString(), out byte newMode)) return;
        if (ImageViewCheckBox.IsChecked != true) return;           // 总开关没勾（预设本来就禁用）

        // This point is reached only while manual view is on. Radio buttons checked from code
        // while the box is off therefore leave the stored mode at 0.
        VGlobal.tCFG.ImageViewMode = newMode;
        VGlobal.tCFG.ImageZoomChecK = (newMode == 1);
        UpdateViewLayout();
    }

    /// <summary>
    /// 加载后根据配置设置总开关与单选的状态，并启用或禁用预设面板。
    /// 遗留字段 ImageZoomChecK 与 ImageViewMode 保持一致。
    /// </summary>
    private void RestoreViewModeUi()
    {
        if (VGlobal.tCFG == null || ImageViewCheckBox == null || ViewModePanel == null) return;

        // A stored mode of 0 with ImageZoomChecK set is read as mode 1, so settings that only
        // carry the legacy flag reopen in zoom view.
        byte storedMode = VGlobal.tCFG.ImageViewMode;
        if (storedMode == 0 && VGlobal.tCFG.ImageZoomChecK) storedMode = 1;

        bool isManualView = storedMode != 0;
        ImageViewCheckBox.IsChecked = isManualView;
        ViewModePanel.IsEnabled = isManualView;

        // In auto view, radio button 1 is still checked, so enabling manual view later starts from
        // mode 1.
        SelectViewModeButton(isManualView ? storedMode : (byte)1);
        VGlobal.tCFG.ImageViewMode = isManualView ? storedMode : (byte)0;
        VGlobal.tCFG.ImageZoomChecK = VGlobal.tCFG.ImageViewMode == 1;
        UpdateViewLayout();
    }

    /// <summary>
    /// True when any radio button in the panel is checked; false when the panel is missing.
    /// </summary>
    private bool HasCheckedViewModeButton()
    {
        if (ViewModePanel == null) return false;
        return ViewModePanel.Children.OfType<RadioButton>().Any(x => x.IsChecked == true);
    }

    /// <summary>
    /// 读当前 UI 预设面板选中的图像查看模式。
    /// 没有选中的单选或 Tag 无法解析时返回 1。
    /// </summary>
    private byte ReadSelectedViewMode()
    {
        if (ViewModePanel == null) return 1;
        var checkedRb = ViewModePanel.Children.OfType<RadioButton>().FirstOrDefault(x => x.IsChecked == true);
        if (checkedRb != null && byte.TryParse(checkedRb.Tag?.ToString(), out byte mode)) return mode;
        return 1;
    }

    /// <summary>
    /// Checks the button whose Tag text equals the mode's decimal text and unchecks all others. If
    /// no Tag matches, for example mode 5, every button ends up unchecked.
    /// </summary>
    private void SelectViewModeButton(byte mode)
    {
        if (ViewModePanel == null) return;
        foreach (var rb in ViewModePanel.Children.OfType<RadioButton>())
            rb.IsChecked = rb.Tag?.ToString() == mode.ToString();
    }

    /// <summary>
    /// Sets the mode from code (the hold timer uses it) and brings the config, the master box, the
    /// panel and the radio buttons into line with it. In auto mode, radio button 1 is pre-selected.
    /// </summary>
    private void ApplyViewMode(byte mode, Point? centerIfMode1 = null)
    {
        if (VGlobal.tCFG == null) return;
        VGlobal.tCFG.ImageViewMode = mode;
        VGlobal.tCFG.ImageZoomChecK = mode == 1;

        bool isManual = mode != 0;
        ImageViewCheckBox.IsChecked = isManual;
        ViewModePanel.IsEnabled = isManual;
        SelectViewModeButton(isManual ? mode : (byte)1);
        UpdateViewLayout();

        // Centering applies only to zoom mode and only when a point is given, because the other
        // modes have no scroll range.
        if (mode == 1 && centerIfMode1.HasValue)
            SetScrollCenter(centerIfMode1.Value);
    }

    /// <summary>
    /// The centering runs at Background priority, which is after the dispatcher's layout work. The
    /// scrollers' extents then reflect the image size that UpdateViewLayout just set. Both viewers
    /// are centered on the same point, measured in the image's pixel size.
    /// </summary>
    private void SetScrollCenter(Point point)
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            CenterScrollOnPoint(VisualScroller, point, ImageView.PointWidth, ImageView.PointHeight);
            CenterScrollOnPoint(ThermalScroller, point, ImageView.PointWidth, ImageView.PointHeight);
        }), DispatcherPriority.Background);
    }

    /// <summary>
    /// Begins a drag-pan. The start position is taken relative to the window rather than the image,
    /// so it stays stable while the image content scrolls underneath. Offsets are recorded for both
    /// scrollers, and capturing the mouse keeps move events coming when the pointer leaves the
    /// image.
    /// </summary>
    private void StartPan(Image? img)
    {
        if (img == null) return;

        isPanning           = true;
        panStartPoint       = Mouse.GetPosition(this);
        visualStartHOffset  = VisualScroller.HorizontalOffset;
        visualStartVOffset  = VisualScroller.VerticalOffset;
        thermalStartHOffset = ThermalScroller.HorizontalOffset;
        thermalStartVOffset = ThermalScroller.VerticalOffset;

        img.CaptureMouse();
        img.Cursor = System.Windows.Input.Cursors.ScrollAll;
    }

    /// <summary>
    /// Applies the total mouse movement since StartPan to both scrollers' starting offsets. The
    /// movement is subtracted, so dragging right by 30 moves each offset 30 to the left and the
    /// content follows the mouse.
    /// </summary>
    private void ContinuePan(System.Windows.Point current)
    {
        if (!isPanning) return;

        double dx = current.X - panStartPoint.X;
        double dy = current.Y - panStartPoint.Y;

        ClampScrollOffsets(VisualScroller, visualStartHOffset - dx, visualStartVOffset - dy);
        ClampScrollOffsets(ThermalScroller, thermalStartHOffset - dx, thermalStartVOffset - dy);
    }

    /// <summary>
    /// Ends a pan and releases the image's mouse capture. UpdateViewLayout then replaces the
    /// ScrollAll cursor with the cursor for the current mode.
    /// </summary>
    private void EndPan()
    {
        if (!isPanning) return;
        isPanning = false;

        if (Mouse.Captured is Image img)
            img.ReleaseMouseCapture();

        UpdateViewLayout();
    }

    /// <summary>
    /// Restarts the press-and-hold timer for the pressed image and point. Any earlier timer is
    /// stopped first, so at most one tick is ever pending.
    /// </summary>
    private void StartHoldTimer(Image img, Point point)
    {
        StopHoldTimer();

        holdImage = img;
        holdPoint = point;

        holdTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
        holdTimer.Tick += OnHoldTimerTick;
        holdTimer.Start();
    }

    /// <summary>
    /// Stops and discards the timer, detaching its handler so the old timer cannot fire again. It
    /// clears holdImage but leaves holdPoint as it was.
    /// </summary>
    private void StopHoldTimer()
    {
        if (holdTimer == null) return;
        holdTimer.Stop();
        holdTimer.Tick -= OnHoldTimerTick;
        holdTimer = null;
        holdImage = null;
    }

    private void OnHoldTimerTick(object? sender, EventArgs e)
    {
        // The image and point are copied before StopHoldTimer runs, because that call clears
        // holdImage.
        Image? img = holdImage;
        Point point = holdPoint;
        StopHoldTimer();

        if (VGlobal.tCFG == null || VGlobal.SelectdTImage == null || img == null) return;

        // A hold in mode 2 switches back to auto view. Otherwise the hold enters mode 2 and fills
        // the spot panel for the held point.
        if (VGlobal.tCFG.ImageViewMode == 2)
        {
            ApplyViewMode(0);
            StatusText.Text = StringTable.GetString318();
            return;
        }

        ApplyViewMode(2);
        UpdateSpotInfo(img, point, VGlobal.SelectdTImage.GetPointThermal(point));
        StatusText.Text = string.Format(StringTable.GetString319(), point.X, point.Y);
    }

    /// <summary>
    /// Turns an image-pixel point into scroll offsets that center it. Example: an image 320 wide in
    /// an extent 1006 wide gives a scale of 3.14375, so x 160 maps to 503. With a viewport of 503,
    /// the left offset is 503 - 251.5 = 251.5. The method does nothing when the content already
    /// fits in both directions.
    /// </summary>
    private void CenterScrollOnPoint(ScrollViewer? viewer, Point point, int drawWidth, int drawHeight)
    {
        if (viewer == null || drawWidth <= 0 || drawHeight <= 0) return;
        if (viewer.ExtentWidth <= viewer.ViewportWidth && viewer.ExtentHeight <= viewer.ViewportHeight) return;

        double scaleX = viewer.ExtentWidth / drawWidth;
        double scaleY = viewer.ExtentHeight / drawHeight;

        double pointX = point.X * scaleX;
        double pointY = point.Y * scaleY;

        // Offsets are floored at 0 so that points near the top or left edge do not ask for a
        // negative scroll.
        double left   = Math.Max(0, pointX - viewer.ViewportWidth / 2);
        double top    = Math.Max(0, pointY - viewer.ViewportHeight / 2);

        viewer.ScrollToHorizontalOffset(left);
        viewer.ScrollToVerticalOffset(top);
    }

    /// <summary>
    /// Limits each offset to the range 0 to (extent minus viewport). Example: with an extent of
    /// 1006 and a viewport of 503, x = -20 becomes 0 and x = 600 becomes 503.
    /// </summary>
    private void ClampScrollOffsets(ScrollViewer? viewer, double x, double y)
    {
        if (viewer == null) return;
        double maxX = Math.Max(0, viewer.ExtentWidth - viewer.ViewportWidth);
        double maxY = Math.Max(0, viewer.ExtentHeight - viewer.ViewportHeight);
        viewer.ScrollToHorizontalOffset(Math.Max(0, Math.Min(maxX, x)));
        viewer.ScrollToVerticalOffset(Math.Max(0, Math.Min(maxY, y)));
    }
    
    /// <summary>
    /// The large view and the preview of each kind share one converted source, and the layout is
    /// then re-sized for the selected image.
    /// </summary>
    private void RefreshPreviewImages()
    {
        if (VGlobal.SelectdTImage == null) return;

        VisualImage.Source  = VisualPreviewImage.Source  = ConvertBitmapWithFallback(VGlobal.SelectdTImage.UseVisualTImage);
        ThermalImage.Source = ThermalPreviewImage.Source = ConvertBitmapWithFallback(VGlobal.SelectdTImage.UseThermalTImage);

        UpdateViewLayout();
    }
    
    /// <summary>
    /// 自动适应 = ImageViewCheckBox 未勾选；手动勾选 = 单选决定模式。
    /// 仅模式 1 显示滚动条并按比例放大图像。
    /// </summary>
    private void UpdateViewLayout()
    {
        // With no config loaded, the mode is treated as 0 (auto).
        byte mode = VGlobal.tCFG?.ImageViewMode ?? 0;
        bool isZoomMode = mode == 1;
        // Leaving zoom mode in the middle of a drag cancels the pan and releases the capture, so
        // no later move scrolls a viewer that now has no scroll bars.
        if (!isZoomMode && isPanning)
        {
            isPanning = false;
            if (Mouse.Captured is Image captured) captured.ReleaseMouseCapture();
        }

        VisualScroller.HorizontalScrollBarVisibility    = isZoomMode ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
        VisualScroller.VerticalScrollBarVisibility      = isZoomMode ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
        ThermalScroller.HorizontalScrollBarVisibility   = isZoomMode ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
        ThermalScroller.VerticalScrollBarVisibility     = isZoomMode ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;

        // The selected image's pixel size is stored on ImageView, where SetScrollCenter reads it;
        // with no image, both values are 0.
        ImageView.PointWidth  = VGlobal.SelectdTImage?.Width ?? 0;
        ImageView.PointHeight = VGlobal.SelectdTImage?.Height ?? 0;
        SizeImageToViewer(VisualImage, VGlobal.SelectdTImage?.Width ?? 0, VGlobal.SelectdTImage?.Height ?? 0, VisualScroller, isZoomMode);
        SizeImageToViewer(ThermalImage, VGlobal.SelectdTImage?.Width ?? 0, VGlobal.SelectdTImage?.Height ?? 0, ThermalScroller, isZoomMode);

        // 预放大（模式 2）
        if (mode == 2)
        {
            // In mode 2 only the visual image's cursor is hidden; the thermal cursor keeps
            // whatever was set before.
            VisualImage.Cursor = System.Windows.Input.Cursors.None;
        }
        else if (VGlobal.tCFG != null && VGlobal.tCFG.AreaPointChecK)
        {
            ThermalImage.Cursor = VisualImage.Cursor = System.Windows.Input.Cursors.Pen;
        }
        else
        {
            ThermalImage.Cursor = VisualImage.Cursor = System.Windows.Input.Cursors.Cross;
        }

        // Outside mode 2, the spot panel is hidden and its magnified image is released.
        if (mode != 2)
        {
            SpotInfoBorder.Visibility = Visibility.Collapsed;
            SpotZoomImage.Source = null;
        }
    }

    /// <summary>
    /// isZoomMode = true 且图像尺寸有效时按视口等比缩放后放大两倍，否则图像尺寸等于视口。
    /// </summary>
    private void SizeImageToViewer(Image? img, int imageWidth, int imageHeight, ScrollViewer? viewer, bool isZoomMode)
    {
        // Stretch.Fill makes the image take exactly the Width and Height set here. Example for
        // zoom mode: a 320×240 image in a 503×378 viewport gives a scale of min(1.571875, 1.575) =
        // 1.571875, so the image becomes 1006×754.5, twice the fitted size.
        if (img == null || viewer == null) return;

        img.Stretch = Stretch.Fill;
        if (isZoomMode && imageWidth > 0 && imageHeight > 0)
        {
            double viewerWidth  = GetViewerWidth(viewer);
            double viewerHeight = GetViewerHeight(viewer);
            double scale = Math.Min(viewerWidth / imageWidth, viewerHeight / imageHeight);
            img.Width   = imageWidth * scale * 2;
            img.Height  = imageHeight * scale * 2;
            return;
        }

        img.Width  = GetViewerWidth(viewer);
        img.Height = GetViewerHeight(viewer);
    }

    /// <summary>
    /// Uses the viewport width, then the actual width, and finally a fixed 503 when neither is
    /// known yet (for example before the first layout pass).
    /// </summary>
    private double GetViewerWidth(ScrollViewer? viewer)
    {
        if (viewer == null) return 503;
        if (viewer.ViewportWidth > 0) return viewer.ViewportWidth;
        if (viewer.ActualWidth > 0) return viewer.ActualWidth;
        return 503;
    }

    /// <summary>
    /// The same fallback order as GetViewerWidth, ending at a fixed 378.
    /// </summary>
    private double GetViewerHeight(ScrollViewer? viewer)
    {
        if (viewer == null) return 378;
        if (viewer.ViewportHeight > 0) return viewer.ViewportHeight;
        if (viewer.ActualHeight > 0) return viewer.ActualHeight;
        return 378;
    }

    /// <summary>
    /// Fills the spot panel, and only in mode 2. It samples from the visual bitmap when the event
    /// came from VisualImage and from the thermal bitmap in every other case. A missing bitmap
    /// hides the panel.
    /// </summary>
    private void UpdateSpotInfo(Image img, Point point, string temp)
    {
        if (VGlobal.tCFG == null || VGlobal.tCFG.ImageViewMode != 2 || VGlobal.SelectdTImage == null) return;

        Bitmap? source = img == VisualImage
            ? VGlobal.SelectdTImage.UseVisualTImage
            : VGlobal.SelectdTImage.UseThermalTImage;
        if (source == null)
        {
            SpotInfoBorder.Visibility = Visibility.Collapsed;
            return;
        }

        // A 48-pixel square is magnified 4 times into a 192-pixel image. That bitmap is disposed
        // once it has been converted for display.
        using (var magnifier = CropSpotRegion(source, point, 48, 4))
        {
            SpotZoomImage.Source = ConvertBitmapWithFallback(magnifier);
        }
        SpotInfoText.Text = string.Format(StringTable.GetString320(), point.X, point.Y, temp);
        SpotInfoBorder.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Cuts a square around the point, shifted inward so that it stays inside the source. Example:
    /// in a 320×240 source with a sample size of 48, the point (10, 230) gives left = max(0,
    /// min(-14, 272)) = 0 and top = max(0, min(206, 192)) = 192, so the full 48×48 block is used.
    /// </summary>
    private Bitmap CropSpotRegion(Bitmap source, Point point, int sampleSize, int scale)
    {
        int half = Math.Max(1, sampleSize / 2);
        int left = Math.Max(0, Math.Min(point.X - half, Math.Max(0, source.Width - sampleSize)));
        int top  = Math.Max(0, Math.Min(point.Y - half, Math.Max(0, source.Height - sampleSize)));
        int width  = Math.Min(sampleSize, source.Width - left);
        int height = Math.Min(sampleSize, source.Height - top);
        int size = sampleSize * scale;
        var zoomed = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
        zoomed.SetResolution(source.HorizontalResolution, source.VerticalResolution);
        using var g = Graphics.FromImage(zoomed);
        using var crossPen = new Pen(Color.White, 1);
        using var crossHaloPen = new Pen(Color.Black, 3);
        
        // The background is cleared to black so that a crop smaller than the sample size leaves
        // black around the scaled pixels.
        g.Clear(Color.Black);
        g.CompositingQuality = CompositingQuality.HighQuality;
        // Nearest-neighbour interpolation with a half-pixel offset draws each source pixel as a
        // sharp 4×4 block instead of blurring it.
        g.InterpolationMode  = InterpolationMode.NearestNeighbor;
        g.PixelOffsetMode    = PixelOffsetMode.Half;
        g.SmoothingMode      = SmoothingMode.None;
        g.DrawImage(source, new Rectangle(0, 0, size, size), new Rectangle(left, top, width, height), GraphicsUnit.Pixel);
        int center = size / 2;
        // The 3-pixel black strokes are drawn before the 1-pixel white ones, so the white cross
        // has a dark outline and stays visible on both light and dark pixels. Each arm reaches 10
        // pixels from the center.
        g.DrawLine(crossHaloPen, center - 10, center, center + 10, center);
        g.DrawLine(crossHaloPen, center, center - 10, center, center + 10);
        g.DrawLine(crossPen,     center - 10, center, center + 10, center);
        g.DrawLine(crossPen,     center, center - 10, center, center + 10);
        return zoomed;
    }
    
    
    /// <summary>
    /// One chained assignment stores the setting and applies it to the window; an unset check box
    /// counts as false.
    /// </summary>
    private void OnTopmostChanged(object sender, RoutedEventArgs e)
    {
        Topmost = VGlobal.tCFG.WindowTopmostCheck = TopmostCheckBox.IsChecked.GetValueOrDefault();
    }

    /// <summary>
    /// Enables the parameter group and stores the flag. After the parameters are applied, it takes
    /// a fresh clone of the base thermal bitmap, redraws the points on it, and refreshes the report
    /// fields.
    /// </summary>
    private void OnParameterToggled(object sender, RoutedEventArgs e)
    {
        ParameterGroup.IsEnabled = VGlobal.tCFG.ParameterCheck = ParameterCheckBox.IsChecked.GetValueOrDefault();

        ApplyThermalParameters();

        if (VGlobal.SelectdTImage == null || VGlobal.SelectdTImage.thermalImage == null) return;
        VGlobal.SelectdTImage.UseThermalTImage = (Bitmap)VGlobal.SelectdTImage.thermalImage.Image.Clone();
        ThermalImage.Source = ConvertBitmapWithFallback(
            VGlobal.SelectdTImage.GetDrawPointThermalImage());
        UpdateReportFields();
    }

    /// <summary>
    /// The slider's enabled state and the stored flag always follow the box. The image is redrawn
    /// only when the selected image is in MSX mode.
    /// </summary>
    private void OnMsxToggled(object sender, RoutedEventArgs e)
    {
        if (VGlobal.tCFG == null) return;
        MsxSlider.IsEnabled = VGlobal.tCFG.MsxAlphaCheck = MsxCheckBox.IsChecked.GetValueOrDefault();
        if (VGlobal.SelectdTImage == null || VGlobal.SelectdTImage.thermalImage == null || !VGlobal.SelectdTImage.IsMsxMode) return;
        ApplyMsxAlpha();

        VGlobal.SelectdTImage.UseThermalTImage = (Bitmap)VGlobal.SelectdTImage.thermalImage.Image.Clone();
        ThermalImage.Source = ConvertBitmapWithFallback(
            VGlobal.SelectdTImage.GetDrawPointThermalImage());
    }

    /// <summary>
    /// Stores the report flag, updates the background, and reloads the opinion text. Text-change
    /// handlers that check BinderSilenceScope.IsSilenced, such as OnFeedbackTextChanged, do not
    /// count this update from code as a user edit.
    /// </summary>
    private void OnTReportToggled(object sender, RoutedEventArgs e)
    {
        VGlobal.tCFG.TReportCheck = TReportCheckBox.IsChecked.GetValueOrDefault();
        UpdateBackground();
        if (VGlobal.SelectdTImage != null && VGlobal.SelectdTImage.TReport != null)
        {
            using var silence = new BinderSilenceScope();
            OpinionTextBox.Text = VGlobal.SelectdTImage.GetDisplayOpinion();
        }
    }

    /// <summary>
    /// Works like OnTReportToggled but for the auto-text flag, reloading the opinion text inside
    /// the same silence scope.
    /// </summary>
    private void OnAutoTextToggled(object sender, RoutedEventArgs e)
    {
        VGlobal.tCFG.TReportAutoTextCheck = AutoTextCheckBox.IsChecked.GetValueOrDefault();
        UpdateBackground();
        if (VGlobal.SelectdTImage != null && VGlobal.SelectdTImage.TReport != null)
        {
            using var silence = new BinderSilenceScope();
            OpinionTextBox.Text = VGlobal.SelectdTImage.GetDisplayOpinion();
        }
    }

    /// <summary>
    /// Stores the size rounded to one decimal, so 10.46 becomes 10.5, and then redraws the thermal
    /// points with it. The guards cover calls made before the config or the slider exist.
    /// </summary>
    private void OnSpotFontSizeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (VGlobal.tCFG == null || SpotFontSlider == null) return;
        VGlobal.tCFG.GlobalSpotFontSize = (float)Math.Round(SpotFontSlider.Value, 1);
        if (VGlobal.SelectdTImage == null || VGlobal.SelectdTImage.thermalImage == null) return;
        VGlobal.SelectdTImage.GetDrawPointThermalImage();
        ThermalImage.Source = ConvertBitmapWithFallback(VGlobal.SelectdTImage.UseThermalTImage);
    }


    /// <summary>
    /// Stores the rounded size and also keeps pointNameSizeCache equal to it; nothing is redrawn
    /// here.
    /// </summary>
    private void OnPointNameSizeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (VGlobal.tCFG == null || PointNameSlider == null) return;
        VGlobal.tCFG.PointNameSize = (float)Math.Round(PointNameSlider.Value, 1);
        pointNameSizeCache = VGlobal.tCFG.PointNameSize;
    }

    /// <summary>
    /// Puts the slider back to 10. This method itself writes nothing to the config.
    /// </summary>
    private void OnSpotFontSliderReset(object sender, MouseButtonEventArgs e)
    {
        if (SpotFontSlider != null) SpotFontSlider.Value = 10;
    }

    private void OnPointNameSliderReset(object sender, MouseButtonEventArgs e)
    {
        if (PointNameSlider != null) PointNameSlider.Value = 10;
    }

    private void OnKindAutoToggled(object sender, RoutedEventArgs e)
    {
        VGlobal.tCFG.KindAutoCheck = AutoKindCheckBox.IsChecked.GetValueOrDefault();
    }

    private void OnFeedbackTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs? e)
    {
        // 跳过程序设置的文本，否则会把它误计为未保存修改。
        if (!ignoreTextChanges && !BinderSilenceScope.IsSilenced) textEdited = true;
        
        // The same colors go to both the sender and FeedbackBox. Two exact text values get fixed
        // color pairs; any other text clears the background and takes its foreground from a
        // resource, or black if the resource is not found.
        var textBox = sender as TextBox;
        string text = textBox.Text;
        
        if (text == StringTable.GetString189())
        {
            textBox.Background = FeedbackBox.Background = Brushes.LightPink;
            textBox.Foreground = FeedbackBox.Foreground = Brushes.Black;
        }
        else if (text == StringTable.GetString190())
        {
            textBox.Background = FeedbackBox.Background = Brushes.OrangeRed;
            textBox.Foreground = FeedbackBox.Foreground = Brushes.White;
        }
        else
        {
            textBox.Background = FeedbackBox.Background = null;
            var brush = TryFindResource(StringTable.GetString321()) as Brush;
            textBox.Foreground = FeedbackBox.Foreground = brush ?? Brushes.Black;
        }
    }
    
    /// <summary>
    /// Every key release stores the current spot text and renames all measurement spots at once.
    /// </summary>
    private void OnSpotTextKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
        VGlobal.tCFG.UserSpotText = SpotTextBox.Text;
        RenameMeasurementSpots();
    }
    
    private void OnFolderPathClick(object sender, MouseButtonEventArgs e)
    {
        // Opens the folder only if it exists; otherwise a message is shown. The using statement
        // disposes the returned Process object.
        string folderPath = FolderPathBox.Text;
        if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
        {
            using var process = Process.Start(folderPath);
        }
        else
        {
            MessageBox.Show(StringTable.GetString322());
        }
    }

    /// <summary>
    /// Copies both pan text boxes into ImagePan only when both match the pattern, then handles the
    /// arrow and set keys. Any exception in the handler is swallowed, so bad input never escapes
    /// the key event.
    /// </summary>
    private void OnPanKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        try
        {
            var pattern = new Regex(StringTable.GetString323());
            if (pattern.IsMatch(PanXBox.Text) && pattern.IsMatch(PanYBox.Text))
            {
                VGlobal.tCFG.ImagePan.Item1 = int.Parse(PanXBox.Text);
                VGlobal.tCFG.ImagePan.Item2 = int.Parse(PanYBox.Text);
            }

            // While an IME is composing, the physical key arrives in ImeProcessedKey. The IME
            // state is switched off and then restored, and any failure there is ignored.
            var key = e.Key == System.Windows.Input.Key.ImeProcessed ? e.ImeProcessedKey : e.Key;
            if (e.Key == System.Windows.Input.Key.ImeProcessed)
            {
                try
                {
                    var im = System.Windows.Input.InputMethod.Current;
                    if (im != null) { var state = im.ImeState; im.ImeState = System.Windows.Input.InputMethodState.Off; im.ImeState = state; }
                }
                catch { }
            }
            bool upKey    = key == System.Windows.Input.Key.Up;
            bool leftKey  = key == System.Windows.Input.Key.Left;
            bool downKey  = key == System.Windows.Input.Key.Down;
            bool rightKey = key == System.Windows.Input.Key.Right;
            bool zeroXKey = key == System.Windows.Input.Key.Oem4;
            bool zeroYKey = key == System.Windows.Input.Key.Oem6;
            // The set key is tested on e.Key rather than the mapped key, so Return counts only
            // when it is not IME-processed.
            bool setKey   = e.Key == System.Windows.Input.Key.Return;

            // Keys only act while hoveredImageName holds something; otherwise they pass through to the
            // text box.
            if (!string.IsNullOrEmpty(hoveredImageName) && (upKey || leftKey || downKey || rightKey || setKey || zeroXKey || zeroYKey))
            {
                e.Handled = true;
                ApplyImagePan(upKey, downKey, leftKey, rightKey, setKey, zeroXKey, zeroYKey);
            }
        }
        catch (Exception) { }
    }
    
    /// <summary>
    /// Blocks the typed text when it matches the pattern; text that does not match is let through.
    /// </summary>
    private void OnPanTextPreview(object sender, TextCompositionEventArgs e)
    {
        e.Handled = new Regex(StringTable.GetString324()).IsMatch(e.Text);
    }
    /// <summary>
    /// Acts only on Enter. Both boxes must parse as doubles; otherwise a stop message shows the two
    /// texts.
    /// </summary>
    private void OnRangeKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        bool rangeErr = true;
        if (e.Key == System.Windows.Input.Key.Enter){
            if (double.TryParse(RangeMinBox.Text, out var min) && double.TryParse(RangeMaxBox.Text, out var max))
            {
                // A minimum at or above the maximum is reset to 5 below it and written back to its
                // box. Example: min 40 and max 30 become min 25.
                if (min >= max)
                {
                    min = max - 5;
                    RangeMinBox.Text = min.ToString(StringTable.GetString325());
                }
                
                VGlobal.tCFG.UserthermalRange = (min, max);
                ApplyThermalRange();
                rangeErr = false;
            }
            if (rangeErr)
                MessageBox.Show(StringTable.GetString326() + RangeMinBox.Text + StringTable.GetString327() + RangeMaxBox.Text + StringTable.GetString328(), StringTable.GetString329(), MessageBoxButton.OK,MessageBoxImage.Stop);
        }
    }
    
    
    private void OnRangeTextPreview(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            e.Handled = true;
            return;
        }
        // 获取当前光标位置和选中文本
        int caretIndex = textBox.SelectionStart;
        int selectionLength = textBox.SelectionLength;

        // 构造输入后的完整文本
        var newText = textBox.Text.Substring(0, caretIndex) + e.Text + textBox.Text.Substring(caretIndex + selectionLength);

        // The whole resulting text must match the pattern. Example: typing "3" at caret 2 in
        // "12.5" with no selection checks "123.5".
        e.Handled = !Regex.IsMatch(newText, StringTable.GetString330());
    }

    /// <summary>
    /// 图像平移微调按钮事件处理
    /// </summary>
    private void OnPanNudgeClick(object sender, RoutedEventArgs e)
    {
        // Tells the four nudge buttons apart by their Name. Pre-increment and pre-decrement change
        // ImagePan before it is formatted, so the box shows the new value. The images refresh even
        // when no name matches.
        string name = ((Button)sender).Name;
        if (name == StringTable.GetString331())
        {
            PanXBox.Text = string.Format(StringTable.GetString206(), ++VGlobal.tCFG.ImagePan.Item1);
        }
        else if (name == StringTable.GetString332())
        {
            PanXBox.Text = string.Format(StringTable.GetString206(), --VGlobal.tCFG.ImagePan.Item1);
        }
        else if (name == StringTable.GetString333())
        {
            PanYBox.Text = string.Format(StringTable.GetString206(), ++VGlobal.tCFG.ImagePan.Item2);
        }
        else if (name == StringTable.GetString334())
        {
            PanYBox.Text = string.Format(StringTable.GetString206(), --VGlobal.tCFG.ImagePan.Item2);
        }
        RefreshImages();
    }
    
    /// <summary>
    /// Names the spots in list order, numbered from 1. The user's text is used only when the flag
    /// is on and the text is not empty; otherwise the default format is used.
    /// </summary>
    private void RenameMeasurementSpots()
    {
        if (VGlobal.SelectdTImage == null || VGlobal.SelectdTImage.thermalImage == null) return;

        IList<Flir.Atlas.Image.Measurements.MeasurementSpot> list = VGlobal.SelectdTImage.GetMeasurementSpotsList();
        if (list == null || list.Count == 0) return;

        for (int i = 0; i < list.Count; i++)
        {
            if (VGlobal.tCFG.UserSpotTextCheck && !string.IsNullOrEmpty(VGlobal.tCFG.UserSpotText))
                list[i].Name = string.Format(StringTable.GetString207(), VGlobal.tCFG.UserSpotText, i + 1);
            else
                list[i].Name = string.Format(StringTable.GetString208(), i + 1);
        }
        
        // The cache is invalidated and the default image reset before the points are redrawn, and
        // the thermal view then shows the redrawn UseThermalTImage.
        VGlobal.SelectdTImage.InvalidateCache();
        VGlobal.SelectdTImage.SetDefaultImage();
        VGlobal.SelectdTImage.GetDrawPointThermalImage();
        ThermalImage.Source = ConvertBitmapWithFallback(VGlobal.SelectdTImage.UseThermalTImage);
    }
}
