/*
 * Handles the main window's keyboard shortcuts, image panning, parameter entry, title-bar buttons
 * and startup. At construction the window fills fixed combo items, wires handlers, sets the
 * version and DLL search directory, creates VGlobal.tCFG and loads configuration. When Loaded
 * fires, it checks files and the driver, which may end the process, then copies the config into
 * controls and fills the folder tree. After that, key presses go through HandleSpotKeyInput, which
 * edits the spots of VGlobal.SelectdTImage or VGlobal.tCFG.ImagePan and redraws the images, while
 * a class-level handler gives every Window F1 help and F5 re-centering. State is shared through
 * the static VGlobal, AppSession and AppPaths objects, and VGlobal.tCFG must exist before any
 * handler that reads it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Flir.Atlas.Image;
using Microsoft.Win32;
using App.Resources;

namespace TaskReport
{
    /// <summary>
    /// app 화면 제작 및 각 이벤트 처리
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 각 화면 값 변경 이벤트
        /// <summary>
        /// 키보드 방향키 이동 이벤트
        /// </summary>
        private void HandleSpotKeyInput(object sender, KeyEventArgs e)
        {
            // This is the PreviewKeyDown handler of the main window, so it sees keys before the
            // focused control does. When an IME consumes a key, e.Key is ImeProcessed and the real
            // key is in ImeProcessedKey. Every check below uses the resolved key, so shortcuts
            // still work while an IME is active. Branches are tried in order: sync-mode pan,
            // TextBox pass-through, label color, font size, then label offset.
            var key = e.Key == Key.ImeProcessed ? e.ImeProcessedKey : e.Key;

            // 한글 입력 off
            if (e.Key == Key.ImeProcessed && !(e.OriginalSource is System.Windows.Controls.TextBox))
            {
                try
                {
                    // Outside text boxes, the IME state is switched off and straight back to the
                    // saved value, so the user's setting is the same after the toggle.
                    // Environments where this throws are ignored and key handling continues.
                    var im = System.Windows.Input.InputMethod.Current;
                    if (im != null)
                    {
                        var state = im.ImeState;
                        im.ImeState = System.Windows.Input.InputMethodState.Off;
                        im.ImeState = state;
                    }
                }
                catch { /* 일부 환경에서 미지원 가능 */ }
            }

            // [동기화 모드가 켜져 있다면] 방향키는 이동만 하고 텍스트 수정은 불가능하게 막기
            if (VGlobal.tCFG != null && VGlobal.tCFG.SyncRateCheck && !string.IsNullOrEmpty(hoveredImageName))
            {
                // With sync mode on and hoveredImageName non-empty, only the arrow and bracket keys are
                // taken here. Every other key falls through to the label and font handling below.
                bool isUp = key == Key.Up;
                bool isLeft = key == Key.Left;
                bool isDown = key == Key.Down;
                bool isRight = key == Key.Right;
                bool isZeroX = key == Key.Oem4;
                bool isZeroY = key == Key.Oem6;

                if (isUp || isLeft || isDown || isRight || isZeroX ||  isZeroY)
                {
                    e.Handled = true;
                    // isManual is false here, so ApplyImagePan only steps or zeroes ImagePan and
                    // never reads the pan text boxes. Because this block runs before the TextBox
                    // check, these keys pan the image even when a text box has focus.
                    ApplyImagePan(isUp, isDown, isLeft, isRight, false, isZeroX, isZeroY);
                    return; // 이동 처리 후 여기서 종료 (텍스트 변경 코드로 넘어가지 않음)
                }
            }

            // [동기화 모드가 꺼져 있다면] 원래 코드로 넘어가서 방향키 키넘김 가능
            if (e.OriginalSource is System.Windows.Controls.TextBox)
            {
                // Everything below this point is a shortcut, so any key typed into a TextBox is
                // left to the box. Without this return, typing a digit or W/A/S/D in a text field
                // would also recolor or move a spot label.
                return;
            }

            // 1. 핀색상(숫자키) 변경
            bool isNum1 = key == Key.D1 || key == Key.NumPad1;
            // Digits 1 to 4, on the main row or the keypad, set the label color of the selected
            // spot: 1 white, 2 blue, 3 red, 4 black.
            bool isNum2 = key == Key.D2 || key == Key.NumPad2;
            bool isNum3 = key == Key.D3 || key == Key.NumPad3;
            bool isNum4 = key == Key.D4 || key == Key.NumPad4;

            if (isNum1 || isNum2 || isNum3 || isNum4)
            {
                if (VGlobal.SelectdTImage == null || VGlobal.SelectdTImage.thermalImage == null) return;
                if (VGlobal.SelectdTImage.GetSpotCount() == 0) return;
                // m_selectedSpotIndex may be stale after spots are removed or the image changes. An
                // index outside the current spot range falls back to the last spot, e.g. 3 spots
                // and index 5 gives 2.
                if (m_selectedSpotIndex < 0 || m_selectedSpotIndex >= VGlobal.SelectdTImage.GetSpotCount())
                    m_selectedSpotIndex = VGlobal.SelectdTImage.GetSpotCount() - 1;

                System.Drawing.Color newColor;
                string strColor;
                if (isNum1)
                {
                    newColor = System.Drawing.Color.White;
                    strColor = StringTable.GetString335();
                }
                else if (isNum2)
                {
                    newColor = System.Drawing.Color.Blue;
                    strColor = StringTable.GetString336();
                }
                else if (isNum3)
                {
                    newColor = System.Drawing.Color.Red;
                    strColor = StringTable.GetString337();
                }
                else
                {
                    newColor = System.Drawing.Color.Black;
                    strColor = StringTable.GetString338();
                }

                // The color is stored per spot, then the same four redraw steps as
                // RefreshThermalImage run, so the new color shows at once.
                VGlobal.SelectdTImage.SpotLabelColors[m_selectedSpotIndex] = newColor;
                VGlobal.SelectdTImage.InvalidateCache();
                VGlobal.SelectdTImage.SetDefaultImage();
                VGlobal.SelectdTImage.GetDrawPointThermalImage();
                ThermalImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseThermalTImage);
                e.Handled = true;
                // The status text shows a 1-based spot number, so index 0 appears as 1.
                StatusText.Text = string.Format(StringTable.GetString339(), m_selectedSpotIndex + 1, strColor);
                return;
            }

            // 2. 측정 포인트 폰트 변경
            bool isPlus = key == Key.E || key == Key.OemPlus || key == Key.Add;
            // E, plus or numpad add grow the font by one step; Q, minus or numpad subtract shrink
            // it; R, 0 or numpad 0 reset it. With no spots only the point-name size changes; with
            // spots the shared spot font size changes.
            bool isMinus = key == Key.Q || key == Key.OemMinus || key == Key.Subtract;
            bool isReset = key == Key.R || key == Key.D0 || key == Key.NumPad0;

            if (isPlus || isMinus || isReset)
            {
                if (VGlobal.SelectdTImage == null || VGlobal.SelectdTImage.thermalImage == null) return;
                float step = 1.0f;
                // 핀이 1개도 없으면 '측정점 이름'과 설정창 슬라이더만 조절
                if (VGlobal.SelectdTImage.GetSpotCount() == 0)
                {
                    // A reset key first subtracts a step, which the next line then overwrites with
                    // 10. The result is kept in 8..20: for example, 20 plus a step gives 21,
                    // clamped back to 20, and 8 minus a step gives 7, raised to 8.
                    pointNameSizeCache += isPlus ? step : -step;
                    if (isReset) pointNameSizeCache = 10.0f;

                    pointNameSizeCache = Math.Max(8.0f, Math.Min(20.0f, pointNameSizeCache));

                    // The cached size is written to the config and mirrored on the settings
                    // slider, so the two stay in step.
                    VGlobal.tCFG.PointNameSize = pointNameSizeCache;
                    StatusText.Text = string.Format(StringTable.GetString340(), pointNameSizeCache);

                    if (PointNameSlider != null) PointNameSlider.Value = pointNameSizeCache; // 설정창 동기화

                    e.Handled = true;
                }
                // 핀이 있다면 '절대 모든 핀의 폰트 크기' 조절
                else
                {
                    // One size applies to every spot on the selected image. It is clamped to the
                    // same 8..20 range and copied to the config, and the image is redrawn before
                    // the status text is set.
                    VGlobal.SelectdTImage.GlobalSpotFontSize += isPlus ? step : -step;
                    if (isReset) VGlobal.SelectdTImage.GlobalSpotFontSize = 10.0f;

                    VGlobal.SelectdTImage.GlobalSpotFontSize = Math.Max(8.0f, Math.Min(20.0f, VGlobal.SelectdTImage.GlobalSpotFontSize));

                    VGlobal.tCFG.GlobalSpotFontSize = VGlobal.SelectdTImage.GlobalSpotFontSize;
                    RefreshThermalImage();

                    StatusText.Text = string.Format(StringTable.GetString341(), VGlobal.SelectdTImage.GlobalSpotFontSize);

                    if (SpotFontSlider != null) SpotFontSlider.Value = VGlobal.SelectdTImage.GlobalSpotFontSize; // 설정창 동기화

                    // This branch sets Handled but doesn't return. The W/A/S/D test below never
                    // matches these keys, so nothing more happens.
                    e.Handled = true;
                }
            }

            // 핀 위치 조정
            bool isW = key == Key.W;
            // W/A/S/D shift the selected spot's label offset, not the spot itself. W lowers Y and
            // S raises it, since bitmap Y grows downward.
            bool isA = key == Key.A;
            bool isS = key == Key.S;
            bool isD = key == Key.D;

            if (isW || isA || isS || isD)
            {
                if (VGlobal.SelectdTImage == null || VGlobal.SelectdTImage.thermalImage == null) return;
                int spotCount = VGlobal.SelectdTImage.GetSpotCount();
                if (spotCount == 0) return;

                // As with the color keys, a stale index is pulled back to the last spot, e.g. 4
                // spots and index -1 gives 3.
                if (m_selectedSpotIndex < 0 || m_selectedSpotIndex >= spotCount)
                    m_selectedSpotIndex = spotCount - 1;

                // Only Shift alone gives the 4-pixel step. Shift together with Ctrl or Alt
                // compares unequal to Shift and moves by 1.
                int moveBy = (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift) ? 4 : 1;

                if (isW) VGlobal.SelectdTImage.SpotLabelOffsets[m_selectedSpotIndex].Y -= moveBy;
                else if (isS) VGlobal.SelectdTImage.SpotLabelOffsets[m_selectedSpotIndex].Y += moveBy;
                else if (isA) VGlobal.SelectdTImage.SpotLabelOffsets[m_selectedSpotIndex].X -= moveBy;
                else if (isD) VGlobal.SelectdTImage.SpotLabelOffsets[m_selectedSpotIndex].X += moveBy;

                VGlobal.SelectdTImage.InvalidateCache();
                VGlobal.SelectdTImage.SetDefaultImage();
                VGlobal.SelectdTImage.GetDrawPointThermalImage();
                ThermalImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseThermalTImage);

                e.Handled = true;
                var offPt = VGlobal.SelectdTImage.SpotLabelOffsets[m_selectedSpotIndex];
                // Shows the 1-based spot number, the new X and Y offset and the step used, e.g.
                // spot 2 at (3, -4) moved by 4.
                StatusText.Text = string.Format(StringTable.GetString342(), m_selectedSpotIndex + 1, offPt.X, offPt.Y, moveBy);
            }
        }

        /// <summary>
        /// 측정 포인트 라벨 다시 그리기
        /// </summary>
        private void RefreshThermalImage()
        {
            // Rebuilds the thermal bitmap with the current spot settings and shows it. Expects
            // VGlobal.SelectdTImage to be non-null; the key handler checks that before calling.
            // Steps: drop the cache, reset the default image, draw the points, then convert
            // UseThermalTImage for the WPF Image.
            VGlobal.SelectdTImage.InvalidateCache();
            VGlobal.SelectdTImage.SetDefaultImage();
            VGlobal.SelectdTImage.GetDrawPointThermalImage();
            ThermalImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseThermalTImage);
        }

        /// <summary>
        /// jepg 자동 pan 처리
        /// </summary>
        private void ApplyImagePan(bool up, bool down, bool left, bool right, bool isManual, bool zeroX, bool zeroY)
        {
            // Only the first true flag, in the order up, down, left, right, zeroX, zeroY, manual,
            // is applied; with none set the method returns without redrawing. Up and left add 1,
            // down and right subtract 1, so from (0, 0) one Up and one Left give (1, 1). In manual
            // mode the boxes are read with int.Parse, which throws on text that isn't an integer.
            if (up) VGlobal.tCFG.ImagePan.Item2 += 1;
            else if (down) VGlobal.tCFG.ImagePan.Item2 -= 1;
            else if (left) VGlobal.tCFG.ImagePan.Item1 += 1;
            else if (right) VGlobal.tCFG.ImagePan.Item1 -= 1;
            else if (zeroX)
            {
                VGlobal.tCFG.ImagePan.Item1 = 0;
            }
            else if (zeroY)
            {
                VGlobal.tCFG.ImagePan.Item2 = 0;
            }
            else if (isManual)
            {
                VGlobal.tCFG.ImagePan.Item1 = int.Parse(PanXBox.Text);
                VGlobal.tCFG.ImagePan.Item2 = int.Parse(PanYBox.Text);
            }
            else return;

            // The boxes are rewritten from the config so they show the value in use. The caret
            // goes to the end of each box so typing continues after the number.
            PanXBox.Text = VGlobal.tCFG.ImagePan.Item1.ToString();
            PanYBox.Text = VGlobal.tCFG.ImagePan.Item2.ToString();
            PanXBox.SelectionStart = PanXBox.Text.Length;
            PanYBox.SelectionStart = PanYBox.Text.Length;

            RefreshImages();
        }

        /// <summary>
        /// 사이즈 초기화 마우스로 더블 클릭시
        /// </summary>
        private void HandleImageDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click zeroes both pan axes. RefreshImages runs on every click this handler
            // receives, single clicks included.
            if (e.ClickCount == 2)
            {
                VGlobal.tCFG.ImagePan.Item1 = 0;
                PanXBox.Text = StringTable.GetString201();
                VGlobal.tCFG.ImagePan.Item2 = 0;
                PanYBox.Text = StringTable.GetString201();
            }
            RefreshImages();
        }
        private void HandleRefreshClick(object sender, RoutedEventArgs e)
        {
            RefreshImages();
        }
        private void RefreshImages()
        {
            // Nothing is redrawn until a thermal image has been shown and the selected image holds
            // thermal data.
            if (ThermalImage.Source == null)
                return;
            if (VGlobal.SelectdTImage == null || VGlobal.SelectdTImage.thermalImage == null)
                return;
            // Measurement fields are reset and spots cleared before SetPanImage builds the panned
            // images. The visual bitmap goes to both the main view and the preview.
            ResetMeasurementFields(false);

            VGlobal.SelectdTImage.SpotClear(true);
            VGlobal.SelectdTImage.SetPanImage();
            VisualImage.Source = VisualPreviewImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseVisualTImage);
            ThermalImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseThermalTImage);
        }
        /// <summary>
        /// jpeg image 더블 클릭시 열기
        /// </summary>
        private void HandleOpenFileDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                try
                {
                    // The selected image's full path is handed to Process.Start, and the returned
                    // Process is disposed at once, releasing its handle without waiting for the
                    // viewer. Any failure, including a null SelectdTImage, ends in the error
                    // message box.
                    using (Process proc = Process.Start(VGlobal.SelectdTImage.FullFilePath))
                    {
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, StringTable.GetString282(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Change Setting textbox Key Down event handler
        /// 
        /// 2024.09.19
        /// </summary>
        private void HandleParameterKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Runs on every key but acts only on Return, and only when the box text parses as a
            // double in the current culture; otherwise the key is ignored. The box's Tag picks
            // which config parameter receives the value.
            System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;
            if (!double.TryParse(tb.Text, out double convertedValue))
                return;

            if (e.Key == Key.Return)
            {
                try
                {
                    string dataTag = tb.Tag.ToString();
                    // Setting parameters 연결
                    if (dataTag == StringTable.GetString343())
                    {
                        // The value goes to the config; ApplyThermalParameters below puts it on the
                        // selected image (the boxes are enabled only while ParameterCheck is on).
                        VGlobal.tCFG.Parameter2 = convertedValue;
                    }
                    else if (dataTag == StringTable.GetString344())
                    {
                        // This parameter must lie in 0..1. For example, 1.2 shows a message, the
                        // box text is reset and 0.95 is stored instead.
                        if (convertedValue < 0 || convertedValue > 1)
                        {
                            MessageBox.Show(StringTable.GetString346());
                            tb.Text = StringTable.GetString347();
                            convertedValue = 0.95;
                        }
                        VGlobal.tCFG.Parameter3 = convertedValue;
                    }
                    else if (dataTag == StringTable.GetString345())
                    {
                        VGlobal.tCFG.Parameter4 = convertedValue;
                    }

                    // JPEG Mesuarement parameter 내용 수정
                    ApplyThermalParameters();
                    // The working bitmap is replaced with a fresh copy of the source image, so
                    // points are redrawn on an undrawn picture rather than over the previous
                    // labels.
                    if (VGlobal.SelectdTImage?.thermalImage == null) return;
                    VGlobal.SelectdTImage.UseThermalTImage = (System.Drawing.Bitmap)VGlobal.SelectdTImage.thermalImage.Image.Clone();
                    // 변경된 값으로 재측정
                    ThermalImage.Source = ToBitmapSource(VGlobal.SelectdTImage.GetDrawPointThermalImage());
                    // 다시 잰 측정점 온도와 판정을 보고서 칸에 (저장은 칸의 값을 읽는다)
                    UpdateReportFields();
                }
                catch (Exception ex)
                {
                    // Any error while applying or redrawing is reported in a message box. Values
                    // already written to VGlobal.tCFG before the failure stay set.
                    System.Windows.MessageBox.Show(ex.Message, StringTable.GetString282(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// title bar 최소 버튼 클릭 이벤트 처리
        /// </summary>
        private void HandleMinimizeClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// title bar 최대,복구 버튼 클릭 이벤트 처리
        /// </summary>
        private void HandleMaximizeClick(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal; any state other than maximized goes to
            // maximized.
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
            else
                WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// title bar 닫기 버튼 클릭 이벤트 처리
        /// </summary>
        private void HandleCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// title bar 도움말 버튼 클릭 이벤트 처리
        /// </summary>
        private void HandleHelpClick(object sender, RoutedEventArgs e)
        {
            ShowHelpWindow(this);
        }

        /// <summary>
        /// title bar 화면조절 버튼 클릭 이벤트 처리
        /// </summary>
        private void HandleCenterWindowsClick(object sender, RoutedEventArgs e)
        {
            CenterAllWindows();
        }

        #endregion

        #region 화면 전역 단축키

        /// <summary>
        /// 어떤 창에서든(하위 창 포함) F1/F5가 동작하도록 클래스 핸들러 등록
        /// </summary>
        private static void RegisterPreviewKeyHandler()
        {
            // The handler is registered on the Window class, so it reaches every window in the
            // process, dialogs included. The static flag stops later MainWindow instances from
            // adding it a second time, which would run each F1/F5 twice. The final true makes it
            // run even after an earlier handler has marked the key handled.
            if (_inputBindingsRegistered) return;

            EventManager.RegisterClassHandler(
                typeof(Window),
                Keyboard.PreviewKeyDownEvent,
                new KeyEventHandler(HandleGlobalPreviewKeyDown),
                true);

            _inputBindingsRegistered = true;
        }

        /// <summary>
        /// 어떤 창이든 F1/F5 키 다운 처리
        /// </summary>
        private static void HandleGlobalPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Uses the same IME key resolution as HandleSpotKeyInput, so F1 and F5 work while an
            // IME is active. Other keys pass through untouched.
            Key key = e.Key == Key.ImeProcessed ? e.ImeProcessedKey : e.Key;

            if (key == Key.F1)
            {
                // sender is the window the key passed through, and it becomes the help window's
                // owner.
                ShowHelpWindow(sender as Window);
                e.Handled = true;
                return;
            }

            if (key == Key.F5)
            {
                CenterAllWindows();
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// 프로그램 사용방법 팝업(HelpWindow) 생성/포커스 처리
        /// </summary>
        private static void ShowHelpWindow(Window sender)
        {
            // At most one HelpWindow is kept. An existing one is restored from minimized and
            // brought forward instead of opening a second.
            foreach (Window w in Application.Current.Windows)
            {
                if (w is HelpWindow)
                {
                    if (w.WindowState == WindowState.Minimized) w.WindowState = WindowState.Normal;
                    w.Activate();
                    return;
                }
            }

            var help = new HelpWindow();
            var main = Application.Current.MainWindow;

            // The owner is the calling window if there is one, otherwise the application's main
            // window. An owned window stays above its owner and closes with it.
            if (sender != null && !ReferenceEquals(sender, help))
                help.Owner = sender;
            else if (main != null && !ReferenceEquals(main, help))
                help.Owner = main;

            help.Show();
        }

        /// <summary>
        /// 화면 비율 및 위치 초기화 (최소화 상태 복원 + 화면 중앙 이동)
        /// </summary>
        private static void CenterAllWindows()
        {
            // Each visible window is restored from minimized or maximized, centered in the primary
            // work area and activated; hidden windows are skipped. The last window in the
            // collection ends up active, and windows on other monitors are moved onto the primary
            // one.
            Rect screenRect = GetWorkArea();

            // 열려 있는 모든 창을 순회하며 크기/위치 초기화
            foreach (Window window in Application.Current.Windows)
            {
                if (window == null)
                    continue;

                if (!window.IsVisible)
                    continue;

                // 최소화 상태를 큰 화면 모드로 복원
                if (window.WindowState == WindowState.Minimized)
                    window.WindowState = WindowState.Normal;

                // 최대화 상태에서 크기/위치 강제 변경 방지
                if (window.WindowState == WindowState.Maximized)
                    window.WindowState = WindowState.Normal;

                // Width/Height가 NaN이면 실제 렌더링 크기 사용
                double w = window.ActualWidth > 0 ? window.ActualWidth : window.Width;
                // ActualWidth is 0 before layout and Width is NaN when the window sizes to its
                // content. The rendered size is therefore preferred, with 800 by 600 as the
                // fallback.
                double h = window.ActualHeight > 0 ? window.ActualHeight : window.Height;

                if (double.IsNaN(w) || w <= 0) w = 800;
                if (double.IsNaN(h) || h <= 0) h = 600;

                // 작업 영역 안에서 중앙 좌표 계산
                window.Left = screenRect.Left + Math.Max(0, (screenRect.Width - w) / 2);
                // A window larger than the work area is pinned to its top-left corner rather than
                // given a negative offset. For example, a 1920x1040 area at (0,0) and an 800x600
                // window give Left 560 and Top 220.
                window.Top = screenRect.Top + Math.Max(0, (screenRect.Height - h) / 2);

                window.Activate();
            }
        }

        /// <summary>
        /// 작업 표시줄을 제외한 실제 사용 가능한 모니터 영역
        /// </summary>
        private static Rect GetWorkArea()
        {
            // SystemParameters.WorkArea is the primary monitor's area minus the taskbar.
            return new Rect(
                SystemParameters.WorkArea.Left,
                SystemParameters.WorkArea.Top,
                SystemParameters.WorkArea.Width,
                SystemParameters.WorkArea.Height);
        }

        #endregion

        #region 초기화 작업
        /// <summary>
        /// 메인 화면 ViewModel
        /// </summary>
        readonly MainViewModel viewModelStore = new MainViewModel();
        /// <summary>
        /// The view model is created by the field initializer, before the constructor body runs,
        /// and becomes the DataContext after the combo items are added.
        /// </summary>
        public MainViewModel ViewModel => viewModelStore;

        /// <summary>
        /// Main 컨스트럭트
        /// </summary>
        public MainWindow()
        {
            // InitializeComponent must run first, because it creates every named control used
            // below.
            InitializeComponent();

            RegisterPreviewKeyHandler();

            // The combo is filled here, before Loaded, so LoadSettingsToUi can clamp the saved
            // MeasureSettIndex against a non-empty item count.
            List<string> measureSettings = new List<string>
            {
                StringTable.GetString348(), StringTable.GetString349(), StringTable.GetString350(), StringTable.GetString351()
            };

            foreach (string measureSetting in measureSettings)
            {
                measureSettingComboBox.Items.Add(measureSetting);
            }

            DataContext = ViewModel;

            thumbnails = new ObservableCollection<ThumbnailItem>();
            thumbnailList.ItemsSource = thumbnails;
            // Any add, remove or reset of thumbnails recomputes the summary.
            thumbnails.CollectionChanged += (s, e) => UpdateSummary();

            // PreviewKeyDown tunnels, so HandleSpotKeyInput sees keys before the focused control
            // does.
            PreviewKeyDown += new KeyEventHandler(HandleSpotKeyInput);

            // Focusing a kind radio button, for example with Tab, runs the same handlers as
            // checking it.
            rdoKind1.GotFocus += RdoKind1_Checked;
            rdoKind2.GotFocus += RdoKind2_Checked;
            rdoKind3.GotFocus += RdoKind3_Checked;

            // 프로그램 버전
            var attribute = (System.Reflection.AssemblyInformationalVersionAttribute)
                Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(),
                typeof(System.Reflection.AssemblyInformationalVersionAttribute));
            // The attribute can be absent, in which case the version falls back to a fixed string.
            string version = attribute?.InformationalVersion;
            VGlobal.TReportVer = !string.IsNullOrEmpty(version) ? version : StringTable.GetString352();

            // 실행 파일 경로
            AppPaths.CurrentDirectory = AppPathManager.BaseDirectory;

            // DLL 검색 경로 설정
            try
            {
                // The subfolder is set second and only if it exists. Any failure here is ignored
                // and startup continues.
                SetDllDirectory(AppPaths.CurrentDirectory);
                string lunaFolder = Path.Combine(AppPaths.CurrentDirectory, StringTable.GetString353());
                if (Directory.Exists(lunaFolder))
                    SetDllDirectory(lunaFolder);
            }
            catch (Exception) { }

            //init data
            VGlobal.tCFG = new TReportConfig();

            // JSON load
            AppConfigManager.LoadConfiguration();
            // VGlobal.tCFG is replaced with a new object before loading, so the summary traced
            // here reflects whatever LoadConfiguration put into it.
            Reporting.ReportFormatter.TraceDebug(Reporting.ReportFormatter.BuildReportSummary("설정 읽기", VGlobal.tCFG));

            WindowSizeHelper.RegisterWindow(this, StringTable.GetString354());

            RestoreWindowBounds();

            // The version must be set before this line, since it is appended to the title.
            Title += StringTable.GetString355() + VGlobal.TReportVer;

            // These controls are switched on at every start, whatever state was saved.
            BtnShowSize.IsEnabled = true;
            ucTab.IsEnabled = true;
            toolbarGrid.IsEnabled = true;
            folderTree.IsEnabled = true;
            thumbnailList.IsEnabled = true;
            AppSession.IsFlag = false; //항상 프로그램 시작 시점에 는 false 를 유지합니다
            // Work that needs the window shown, including message boxes and a possible process
            // exit, is deferred to Loaded.
            Loaded += OnWindowLoaded;
        }

        /// <summary>
        /// 창이 뜬 뒤: 필수 파일과 카메라 드라이버 확인, 설정 반영, 폴더 트리를 작업 폴더까지 펼침, Office 확인
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Order matters. Missing files only warn, the component check may end the process, and
            // only after both are settings copied into controls and the folder tree filled and
            // expanded to the job folder. Office detection runs last.
            VerifyRequiredFiles();
            EnsureComponentsInstalled();
            LoadSettingsToUi();
            PopulateFolderTree();
            UpdateDirectoryTreeAsync(AppPaths.JobFolderPath, folderTree);
            DetectOfficeApps();
        }

        private void VerifyRequiredFiles()
        {
            try
            {
                // Names are resolved relative to AppPaths.CurrentDirectory, which the constructor
                // sets.
                string[] expectedFiles = {
                    StringTable.GetString356(), StringTable.GetString357(),
                    StringTable.GetString358(), StringTable.GetString359(),
                    StringTable.GetString360(),
                    StringTable.GetString361(),
                    StringTable.GetString362(),
                    StringTable.GetString363(),
                    StringTable.GetString364(),
                    StringTable.GetString365(),
                    StringTable.GetString366(),
                    StringTable.GetString367(),
                    StringTable.GetString368(),
                    StringTable.GetString369(),
                    StringTable.GetString370(),
                    StringTable.GetString371(),
                    StringTable.GetString372(),
                    StringTable.GetString373(),
                    StringTable.GetString374(),
                    StringTable.GetString375()
                };

                List<string> missingFiles = new List<string>();
                string baseDir = AppPaths.CurrentDirectory;

                foreach (string fileName in expectedFiles)
                {
                    string checkPath = Path.Combine(baseDir, fileName);
                    if (!File.Exists(checkPath))
                    {
                        missingFiles.Add(fileName);
                    }
                }

                if (missingFiles.Count > 0)
                {
                    // All missing names go into one warning, each prefixed with "- ", and the
                    // program continues afterwards. Any exception during the check shows an error
                    // instead.
                    MessageBox.Show(
                        StringTable.GetString376() + string.Join(StringTable.GetString194(), missingFiles.Select(f => "- " + f)),
                        StringTable.GetString377(), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.GetString378() + ex.Message, StringTable.GetString282(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void EnsureComponentsInstalled()
        {
            try
            {
                // The environment counts as valid only when a registry value matches the expected
                // string and, after that, both system DLLs exist. The second registry key is
                // opened only if the first is absent or doesn't match.
                bool isEnvironmentValid = false;

                // =========================================================
                // 1. 하드웨어/SDK 드라이버 레지스트리 확인
                // =========================================================
                using (RegistryKey key32 = Registry.LocalMachine.OpenSubKey(StringTable.GetString379()))
                {
                    if (key32 != null)
                    {
                        object uninstallString = key32.GetValue(StringTable.GetString380());
                        // A missing key or value leaves the flag false rather than throwing.
                        if (uninstallString != null && uninstallString.ToString() == StringTable.GetString202()) isEnvironmentValid = true;
                    }
                }

                if (!isEnvironmentValid)
                {
                    using (RegistryKey key64 = Registry.LocalMachine.OpenSubKey(StringTable.GetString381()))
                    {
                        if (key64 != null)
                        {
                            object uninstallString = key64.GetValue(StringTable.GetString380());
                            if (uninstallString != null && uninstallString.ToString() == StringTable.GetString202()) isEnvironmentValid = true;
                        }
                    }
                }

                // 드라이버가 정상인 경우 -> DLL 확인
                if (isEnvironmentValid)
                {
                    string systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    string dllX86 = Path.Combine(systemPath, StringTable.GetString382());
                    string dllX64 = Path.Combine(systemPath, StringTable.GetString383());

                    // Both DLLs must be present. Either one missing marks the environment invalid,
                    // even when the registry matched.
                    if (!File.Exists(dllX86) || !File.Exists(dllX64)) isEnvironmentValid = false;
                }

                // =========================================================
                // 2. 환경 미충족 시 인스톨러 안내/실행
                // =========================================================
                if (!isEnvironmentValid)
                {
                    // The installer is looked for in the same subfolder that was added to the DLL
                    // search path.
                    string installerPath = Path.Combine(AppPaths.CurrentDirectory, StringTable.GetString353(), StringTable.GetString384());

                    if (File.Exists(installerPath))
                    {
                        var result = MessageBox.Show(
                            StringTable.GetString385(),
                            StringTable.GetString386(), MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

                        if (result == MessageBoxResult.Yes)
                        {
                            var startInfo = new System.Diagnostics.ProcessStartInfo();
                            startInfo.FileName = installerPath;
                            startInfo.Arguments = StringTable.GetString387();
                            startInfo.UseShellExecute = true;
                            startInfo.Verb = StringTable.GetString388(); // 관리자 권한 설치 시작
  
                            using (Process p = Process.Start(startInfo))
                            {
                                // WaitForExit blocks the UI thread until the installer ends. Exit
                                // codes 0 and 3010 count as success, 3010 being the Windows code
                                // for success that needs a restart. A null Process or any other
                                // code shows an error and ends the program.
                                p?.WaitForExit();
                                if (p == null || (p.ExitCode != 0 && p.ExitCode != 3010))
                                {
                                    MessageBox.Show(StringTable.GetString389(), StringTable.GetString390(), MessageBoxButton.OK, MessageBoxImage.Error);
                                    Environment.Exit(0);
                                }
                            }
                        }
                        else
                        {
                            // Declining the install, a missing installer, or any exception in this
                            // method all end the process with exit code 0.
                            MessageBox.Show(StringTable.GetString391(), StringTable.GetString392(), MessageBoxButton.OK, MessageBoxImage.Warning);
                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        MessageBox.Show(StringTable.GetString393(),
                            StringTable.GetString394(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        Environment.Exit(0);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.GetString395() + ex.Message, StringTable.GetString282(), MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(0);
            }
        }

        private async void HandleOfficeDetectClick(object sender, RoutedEventArgs e)
        {
            // Lets the user rerun output-app detection on demand.
            await OutputAppAvailability.RefreshAsync();
        }

        private static void DetectOfficeApps()
        {
            try
            {
                // Each ProgID is checked in its own try, so a failure probing one application
                // doesn't affect the other flag. GetTypeFromProgID returns null when the ProgID
                // isn't registered, and that or any exception sets the flag to false.
                if (Type.GetTypeFromProgID(StringTable.GetString396()) != null)
                {
                    AppOutputOptions.IsWord = true;
                }
                else
                {
                    AppOutputOptions.IsWord = false;
                }
            }
            catch
            {
                AppOutputOptions.IsWord = false;
            }

            try
            {
                if (Type.GetTypeFromProgID(StringTable.GetString397()) != null)
                {
                    AppOutputOptions.IsExcel = true;
                }
                else
                {
                    AppOutputOptions.IsExcel = false;
                }
            }
            catch
            {
                AppOutputOptions.IsExcel = false;
            }
        }

        #region 설정 값 리스트 비 정상 방지 함수

        /// <summary>
        /// Turns a saved index into one usable for a list: -1 when the list is empty, 0 when the
        /// index is out of range, otherwise unchanged. Examples: (5, 3) gives 0, (-1, 3) gives 0,
        /// (2, 3) gives 2, (2, 0) gives -1.
        /// </summary>
        private static int ClampIndex(int selectedIndex, int itemCount)
        {
            if (itemCount <= 0)
                return -1;
            if (selectedIndex < 0 || selectedIndex >= itemCount)
                return 0;
            return selectedIndex;
        }

        private static string UserNameOrDefault(string text)
        {
            // Null, empty or whitespace-only names give the default string, so the field never
            // shows blank.
            if (!string.IsNullOrWhiteSpace(text))
                return text;
            return StringTable.GetString45();
        }

        private static string CompanyNameOrDefault(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
                return text;
            return StringTable.GetString46();
        }

        private void ApplyPlaceholderStyles()
        {
            // The company field has no read-only mirror, so null is passed for it.
            ApplyPlaceholderStyle(reportGr_UserNM, reportTblUserNM, StringTable.GetString45());
            ApplyPlaceholderStyle(reportGr_UserCompanyNM, null, StringTable.GetString46());
        }

        private void ApplyPlaceholderStyle(System.Windows.Controls.TextBox tb, System.Windows.Controls.TextBlock readTb, string defaultString)
        {
            // Both brushes are resources looked up by key. A missing emphasis brush falls back to
            // the normal foreground.
            var foreground = TryFindResource(StringTable.GetString321()) as System.Windows.Media.Brush;
            var emphasis = TryFindResource(StringTable.GetString398()) as System.Windows.Media.Brush;
            // The comparison is ordinal. Text matching the default exactly is shown in the
            // emphasis color and italic as a placeholder; anything else, even text differing only
            // in case, is styled normally.
            bool isDefault = string.Equals(tb?.Text, defaultString, System.StringComparison.Ordinal);
            if (tb != null)
            {
                tb.Foreground = isDefault && emphasis != null ? emphasis : foreground;
                tb.FontStyle = isDefault ? FontStyles.Italic : FontStyles.Normal;
            }
            if (readTb != null)
            {
                readTb.Foreground = isDefault && emphasis != null ? emphasis : foreground;
                readTb.FontStyle = isDefault ? FontStyles.Italic : FontStyles.Normal;
            }
        }

        #endregion

        /// <summary>
        /// 프로그램을 시작할 때 설정 값에 따른 초기 상황
        /// </summary>
        private void LoadSettingsToUi()
        {
            // ignoreTextChanges stays true while controls are filled from the config and is
            // cleared in finally, so an exception partway through can't leave it set.
            ignoreTextChanges = true;
            try
            {
                ApplyTheme(VGlobal.tCFG.IsDarkMode);

                ((RadioButton)reportKindPanel.Children[VGlobal.tCFG.KindIndex]).IsChecked = true;
                AutoKindCheckBox.IsChecked = VGlobal.tCFG.KindAutoCheck;

                reportTblUserNM.Text = reportGr_UserNM.Text = UserNameOrDefault(VGlobal.tCFG.UserName);
                reportGr_UserCompanyNM.Text = CompanyNameOrDefault(VGlobal.tCFG.UserCompanyName);
                ApplyPlaceholderStyles();

                companyBox.ItemsSource = VGlobal.tCFG.TargetCompanyNameList;
                // Saved indexes go through ClampIndex, so if a list has shrunk since saving, the
                // selection falls back to the first item.
                companyBox.SelectedIndex = ClampIndex(VGlobal.tCFG.SelectTargetCompanyNameIndex, companyBox.Items.Count);

                chkTReport.IsChecked = VGlobal.tCFG.TReportDateCheck;
                // The handler is detached while the date is set to today, then reattached, so this
                // programmatic change doesn't run Calendar_SelectedDateChanged. No saved date is
                // restored; the calendar always starts at today.
                calendarTReport.SelectedDateChanged -= new System.EventHandler<System.Windows.Controls.SelectionChangedEventArgs>(this.Calendar_SelectedDateChanged);
                calendarTReport.SelectedDate = DateTime.Now;
                calendarTReport.SelectedDateChanged += new System.EventHandler<System.Windows.Controls.SelectionChangedEventArgs>(this.Calendar_SelectedDateChanged);

                measureSettingComboBox.SelectedIndex = ClampIndex(VGlobal.tCFG.MeasureSettIndex, measureSettingComboBox.Items.Count);

                ((RadioButton)rangeModePanel.Children[ClampIndex(VGlobal.tCFG.UserThermalRangeIndex, rangeModePanel.Children.Count)]).IsChecked = true;
                RangeMinBox.Text = VGlobal.tCFG.UserthermalRange.Item1.ToString();
                RangeMaxBox.Text = VGlobal.tCFG.UserthermalRange.Item2.ToString();

                // 측정 포인트 폰트 초기화
                if (VGlobal.tCFG != null)
                {
                    SpotFontSlider.Value = VGlobal.tCFG.GlobalSpotFontSize;
                    SpotFontSlider.IsEnabled = true;
                    PointNameSlider.Value = VGlobal.tCFG.PointNameSize;
                }

                // Seeds pointNameSizeCache, which the font keys adjust when the selected image has
                // no spots.
                pointNameSizeCache = VGlobal.tCFG != null ? VGlobal.tCFG.PointNameSize : (VGlobal.SelectdTImage != null ? VGlobal.SelectdTImage.PtFontSize : 10.0f);

                ColorPaletteComboBox.SelectedIndex = ClampIndex(VGlobal.tCFG.SelPaletteIndex, ColorPaletteComboBox.Items.Count);
                // 박스 색상
                int initColorIdx = ClampIndex(VGlobal.tCFG.RectangColorIndex, cmb_retColor.Items.Count);
                // The box color is taken from the saved item's Background brush, and only when
                // that item is a ComboBoxItem. The selection itself is set further down.
                if (initColorIdx >= 0)
                {
                    if (cmb_retColor.Items[initColorIdx] is ComboBoxItem item)
                    {
                        AppSession.SelRetColor = BrushToColor(item.Background);
                    }
                }

                // 포인트 글자 수정
                chkAreaPointText.IsChecked = VGlobal.tCFG.UserSpotTextCheck;
                SpotTextBox.Text = VGlobal.tCFG.UserSpotText;

                chkRateCheck.IsChecked = VGlobal.tCFG.SyncRateCheck;
                ApplyPanToImage();
                EnsureOutputDirectory();
                FolderPathBox.Text = AppPaths.OutputWordPath;
                ViewModel.SyncFromConfig();

                PanXBox.Text = VGlobal.tCFG.ImagePan.Item1.ToString();
                PanYBox.Text = VGlobal.tCFG.ImagePan.Item2.ToString();
                rectangleCheckBox.IsChecked = VGlobal.tCFG.AreaPointChecK;
                ((RadioButton)radioTempButtonGroup.Children[0]).IsChecked = !VGlobal.tCFG.AreaPointKindCheck;
                ((RadioButton)radioTempButtonGroup.Children[1]).IsChecked = VGlobal.tCFG.AreaPointKindCheck;

                cmb_retColor.SelectedIndex = initColorIdx;

                TopmostCheckBox.IsChecked = VGlobal.tCFG.WindowTopmostCheck;

                ParameterCheckBox.IsChecked = VGlobal.tCFG.ParameterCheck;
                MsxCheckBox.IsChecked = VGlobal.tCFG.MsxAlphaCheck;

                RestoreViewModeUi();
                UpdateParameterTexts();

                // 레포트 첨부 체크박스 초기값 설정
                TReportCheckBox.IsChecked = VGlobal.tCFG.TReportCheck;
                AutoTextCheckBox.IsChecked = VGlobal.tCFG.TReportAutoTextCheck;
                AutoKindCheckBox.IsChecked = VGlobal.tCFG.KindAutoCheck;
                autoCompanyCheck.IsChecked = VGlobal.tCFG.AutoCompanyCheck;

                // Seven entries: indexes 0 to 2 share one string, 3 to 5 another, and 6 a third.
                VGlobal.VolTageList = new string[]
                {
                    StringTable.GetString399(), StringTable.GetString399(), StringTable.GetString399(),
                    StringTable.GetString400(), StringTable.GetString400(), StringTable.GetString400(),
                    StringTable.GetString401()
                };

                UpdateBackground();
            }
            finally
            {
                ignoreTextChanges = false;
            }
            // Runs after the finally block, once ignoreTextChanges is false again.
            UpdateTargetCompany();
        }

        /// <summary>
        /// 회사 선택에 따른 측정 대상 값 변화
        /// </summary>
        private void UpdateTargetCompany()
        {
            // Skipped before the config exists or when no company is selected.
            if (VGlobal.tCFG == null || companyBox.SelectedItem == null)
                return;

            // A non-null result from ApplyCompanySelection ends the method; only null falls
            // through to the dictionary lookup.
            if (ApplyCompanySelection(companyBox.SelectedItem.ToString(), null, false, false) != null)
                return;

            string selectedCompanyName = companyBox.SelectedItem.ToString();

            // 딕셔너리 있는지 체크
            if (VGlobal.tCFG.TargetCompanyDic.ContainsKey(selectedCompanyName))
            {
                // 딕셔너리에서 객체 찾아옴
                var selectedCompany = VGlobal.tCFG.TargetCompanyDic[selectedCompanyName];

                // 전역으로 선택한 회사 객체 넣기
                VGlobal.tCFG.SelectTargetCompanyValue = selectedCompany;

                // ComboBox에 리스트 넣기
                measureTargetBox.ItemsSource = selectedCompany.MeasureTargetList;

                // 선택된 측정대상(메뉴1, 2...) 인덱스를 확인하여 설정
                int savedTargetIndex = VGlobal.tCFG.MeasureTargetIndex;

                // 인덱스가 유효한 범위 내에 있는지 확인
                if (savedTargetIndex >= 0 && savedTargetIndex < selectedCompany.MeasureTargetList.Count)
                {
                    // A saved target index outside the new company's list falls back to the first
                    // entry, e.g. index 4 with 3 targets gives 0.
                    measureTargetBox.SelectedIndex = savedTargetIndex;
                }

                // 유효하지 않으면 첫 번째 항목이 기본 선택. 초기값
                else
                {
                    measureTargetBox.SelectedIndex = 0; 
                }

                int currentSettingIndex = VGlobal.tCFG.MeasureSettIndex; // 현재 선택된 결선 설정 (예: 인덱스 1)
                // The voltage shown follows the current wiring setting index, e.g. index 1 with
                // three voltages shows the second. An out-of-range index or a missing list clears
                // the text.
                if (selectedCompany.UseVolTageList != null && currentSettingIndex >= 0 && currentSettingIndex < selectedCompany.UseVolTageList.Count)
                {
                    voltageText.Text = selectedCompany.UseVolTageList[currentSettingIndex];
                }
                else
                {
                    voltageText.Text = string.Empty;
                }

                // 전역 설정에 목록 반영
                VGlobal.tCFG.MeasureTargetList = selectedCompany.MeasureTargetList.ToArray();
                // The config keeps an array copy of the target list and the same voltage list
                // object. The company index is stored so the choice persists.
                VGlobal.tCFG.UseVolTageList = selectedCompany.UseVolTageList;

                // 인덱스 저장
                VGlobal.tCFG.SelectTargetCompanyNameIndex = companyBox.SelectedIndex;
                
                // 강제 새로고침!
                measureTargetBox.Items.Refresh();
            }
        }
        #endregion

    }
}
