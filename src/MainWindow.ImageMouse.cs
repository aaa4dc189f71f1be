/*
 * Drives the main window's image area. It renders the selected thermal image and its visual
 * counterpart, applies configured thermal parameters, and copies report fields between the text
 * boxes and the image's TReport object. It also turns mouse input on the two image controls into
 * spot points, measurement rectangles, pans and zoom views. All methods share state through
 * VGlobal.SelectdTImage, VGlobal.tCFG and AppSession, and through window fields such as m_startPt,
 * m_bMouseDown, m_measurementArea and m_shiftDeleteHandled. A left press records the start pixel,
 * each move redraws a rubber-band rectangle or a temperature label on throwaway clones, and the
 * release commits the spot or rectangle and reloads the report fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using App.Resources;

namespace TaskReport
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Picks the opinion box background from resources. Either T-Report flag selects the
        /// T-Report brush key, otherwise the plain key is used. When the key is missing, a
        /// hard-coded dark or light color chosen by IsDarkMode is used instead.
        /// </summary>
        private void UpdateBackground()
        {
			// The method can run before the window's controls exist, so a missing opinion box
			// simply skips the update.
			if (OpinionTextBox == null) return;

			// (T-Report 체크 시) 전용 배경
			if (VGlobal.tCFG != null && (VGlobal.tCFG.TReportCheck || VGlobal.tCFG.TReportAutoTextCheck))
			{
				// TryFindResource returns null for a missing key, so the pattern test fails and
				// the fallback branch runs instead of assigning a null brush.
				if (TryFindResource("ResKey.Brush.AreaPointTextBoxBackground.TReport") is System.Windows.Media.Brush trBrush)
				{
					OpinionTextBox.Background = trBrush;
				}
				else
				{
					OpinionTextBox.Background = VGlobal.tCFG.IsDarkMode
						? new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1B, 0x3D, 0x37))
						: new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xE0, 0xF7, 0xFA));
				}
			}
			else
			{
				if (TryFindResource("ResKey.Brush.AreaPointTextBoxBackground") is System.Windows.Media.Brush brush)
				{
					OpinionTextBox.Background = brush;
				}
				else
				{
					// 폴백: 다크모드면 어두운 회색, 아니면 흰색
					bool isDark = (VGlobal.tCFG != null && VGlobal.tCFG.IsDarkMode);
					// In the plain branch a null configuration counts as light mode, so the box
					// falls back to white.
					OpinionTextBox.Background = isDark
						? new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x26, 0x26, 0x29))
						: System.Windows.Media.Brushes.White;
				}
			}
		}



		/// <summary>
		/// Sets all four backgrounds to null, so those controls draw no fill. ResetImage calls this
		/// whenever a selection is wiped.
		/// </summary>
		private void ClearBackgrounds()
		{
			reportKindPanel.Background = null;
			FeedbackBox.Background = null;
			AreaPoint_TextBox.Background = null;
			OpinionTextBox.Background = null;
		}

		/// <summary>
		/// Rebuilds both rendered bitmaps for the selected image and pushes them to the main and
		/// preview controls. RefreshRenderedImages receives the image's own IsTReport flag, the
		/// sync-rate setting and the session rectangle color.
		/// </summary>
		private void RenderSelectedImage()
		{
			if (VGlobal.SelectdTImage == null) return;
			if (VGlobal.SelectdTImage.thermalImage == null) return;

			// 측정점이 1개이고 지역 종류 체크가 꺼져 있으면 측정점을 제거한다.
			if (VGlobal.SelectdTImage.GetSpotCount() == 1
				&& VGlobal.tCFG != null
				&& !VGlobal.tCFG.AreaPointKindCheck)
			{
				// A lone spot left over from point mode is dropped when area kind checking is off,
				// before the images are rebuilt.
				VGlobal.SelectdTImage.SpotClear(true);
			}

			// T-Report 체크 상태를 반영한 뒤 렌더링
			bool isTReportChecked = VGlobal.SelectdTImage.IsTReport;
			bool isSyncRate = VGlobal.tCFG != null && VGlobal.tCFG.SyncRateCheck;
			VGlobal.SelectdTImage.RefreshRenderedImages(isTReportChecked, isSyncRate, AppSession.SelRetColor, true);

			// 설정된 이미지뷰 화면 표시
			VisualPreviewImage.Source = VisualImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseVisualTImage);
			ThermalPreviewImage.Source = ThermalImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseThermalTImage);
			UpdateViewLayout();
		}

		/// <summary>
		/// Refreshes the parameter labels first, even when no image is selected. It then sets
		/// distance, emissivity and reflected temperature either from configuration Parameter2 to
		/// Parameter4 or from the image's stored defaults, depending on ParameterCheck.
		/// </summary>
		private void ApplyThermalParameters()
		{
			UpdateParameterTexts();

			if (VGlobal.SelectdTImage == null) return;
			if (VGlobal.SelectdTImage.thermalImage == null) return;

			// 파라메터값으로 temperature 재설정
			if (VGlobal.tCFG.ParameterCheck == true)
			{
				VGlobal.SelectdTImage.Distance = VGlobal.tCFG.Parameter2;
				VGlobal.SelectdTImage.Emissivity = VGlobal.tCFG.Parameter3;
				VGlobal.SelectdTImage.ReflectedTemperature = VGlobal.tCFG.Parameter4;
			}
			else // 이미지 기본값으로 되돌림
			{
				VGlobal.SelectdTImage.Distance = VGlobal.SelectdTImage.DefaultDistance;
				VGlobal.SelectdTImage.Emissivity = VGlobal.SelectdTImage.DefaultEmissivity;
				VGlobal.SelectdTImage.ReflectedTemperature = VGlobal.SelectdTImage.DefaultReflectedTemperature;
			}

			// 원본 복제
			VGlobal.SelectdTImage.UseThermalTImage = (System.Drawing.Bitmap)VGlobal.SelectdTImage.thermalImage.Image.Clone();
		}

			/// <summary>
			/// Writes Parameter2 to Parameter4 into the three labels and Parameter1 into the MSX
			/// slider. Parameter1 is the same value ApplyMsxAlpha copies into MsxAlpha when
			/// MsxAlphaCheck is on.
			/// </summary>
			private void UpdateParameterTexts()
		{
			// 변경된 값 UI에 반영
			// 거리, 방사, 반사
			Distance_TextBox.Text = string.Format("거리:{0} (m)", VGlobal.tCFG.Parameter2);
			Emissivity_TextBox.Text = string.Format("방사:{0}", VGlobal.tCFG.Parameter3);
			ReflectedTemperature_TextBox.Text = string.Format("반사:{0} (℃)", VGlobal.tCFG.Parameter4);

			// 기본 온도
			MsxSlider.Value = VGlobal.tCFG.Parameter1;
		}

		/// <summary>
		/// Acts only on an image in MSX mode. It sets MsxAlpha from Parameter1 or from the image
		/// default, then rebuilds the working thermal bitmap from the source image.
		/// </summary>
		private void ApplyMsxAlpha()
		{
			if (VGlobal.tCFG == null) return;
			if (VGlobal.SelectdTImage == null) return;
			if (VGlobal.SelectdTImage.thermalImage == null) return;
			if (!VGlobal.SelectdTImage.IsMsxMode) return;

			// UI의 MSX 알파 값을 이미지 객체에 반영
			if (VGlobal.tCFG.MsxAlphaCheck)
			{
				VGlobal.SelectdTImage.MsxAlpha = VGlobal.tCFG.Parameter1;
			}
			else
			{
				VGlobal.SelectdTImage.MsxAlpha = VGlobal.SelectdTImage.DefaultMsxAlpha;
			}

			// 원본 열화상 복제
			VGlobal.SelectdTImage.UseThermalTImage = (System.Drawing.Bitmap)VGlobal.SelectdTImage.thermalImage.Image.Clone();

			// MSX 슬라이더 값 갱신
			if (MsxCheckBox.IsChecked == true)
			{
				// The slider follows the chosen alpha only while the MSX checkbox is checked.
				// Otherwise it keeps the Parameter1 value that UpdateParameterTexts put there.
				MsxSlider.Value = VGlobal.SelectdTImage.MsxAlpha;
			}
		}

		/// <summary>
		/// Builds three lines (model and size, range minimum and maximum, capture time) separated
		/// by \r. SelectdTImage is read without a null check, so an image must be selected before
		/// this runs.
		/// </summary>
		private void UpdateImageInfo()
		{
			// 이미지 정보
			ImageInfo_TextBlock.Text = $"이미지정보:{VGlobal.SelectdTImage.Model} ({VGlobal.SelectdTImage.Width} x {VGlobal.SelectdTImage.Height})" + 
				$"\r최저온도:{VGlobal.SelectdTImage.GetRangeMin()}\t최대온도:{VGlobal.SelectdTImage.GetRangeMax()}" + $"\r{VGlobal.SelectdTImage.ImageMakeDateTime}";
		}
		
		/// <summary>
		/// Loads the selected image's report into the text boxes and sets the area-mode controls.
		/// Because useArea includes the current AreaPointChecK, the write-back at the end can only
		/// keep the flag or turn it on. Selecting an image that has a rectangle therefore leaves
		/// area mode on for images selected later.
		/// </summary>
		private void UpdateReportFields()
		{
			// 영역 온도 사용 자동 체크
			if (VGlobal.SelectdTImage != null)
			{
				bool useArea = VGlobal.SelectdTImage.ISRectangle || VGlobal.tCFG.AreaPointChecK;
				rectangleCheckBox.IsChecked = useArea;
				// One chained assignment gives both area text boxes and the configuration flag the
				// same value.
				AreaPointKind_TextBox.IsEnabled = AreaPointText_TextBox.IsEnabled = VGlobal.tCFG.AreaPointChecK = useArea;
			}

			// 영역 타입에 따른 UI 표시 상태
			if (VGlobal.tCFG.AreaPointChecK && (VGlobal.tCFG.AreaPointKindCheck == false))
			{
				TReport1_Label.Text = "영역온도 영상:";
				TReport2_Label.Text = "영역온도 영상:";
				TReport3_Label.Text = "(좌측)온도 Img:";
			}
			else
			{
				TReport1_Label.Text = "측정온도 영상:";
				TReport2_Label.Text = "측정온도 영상:";
				TReport3_Label.Text = "가시 Image 영상:";
			}

			// These reads need a selected image; the null check above guards only the area-flag
			// block.
			AreaPoint_TextBox.Text = VGlobal.SelectdTImage.TReport.TempResult;
			ThermalPoint1_TextBox.Text = VGlobal.SelectdTImage.TReport.ThermalPoint1;
			ThermalPoint2_TextBox.Text = VGlobal.SelectdTImage.TReport.ThermalPoint2;
			ThermalPoint3_TextBox.Text = VGlobal.SelectdTImage.TReport.ThermalPoint3;
			FeedbackBox.Text = VGlobal.SelectdTImage.TReport.DiffTemp;

				// 저장된 소견내용 문구를 보여 준다
				using (new BinderSilenceScope())
				{
					// The opinion is loaded inside a BinderSilenceScope, the same scope whose
					// IsSilenced flag the mouse handlers check before marking textEdited.
					OpinionTextBox.Text = VGlobal.SelectdTImage.GetDisplayOpinion();
				}
		}

		/// <summary>
		/// Reverse of UpdateReportFields: copies the current control values and configuration
		/// settings into the selected image's TReport, so it needs a selected image.
		/// </summary>
		private void SaveReportFields()
		{            
            VGlobal.SelectdTImage.TReport.ReportKind = VGlobal.tCFG.KindIndex;
			VGlobal.SelectdTImage.TReport.UserName = UserName_TextBox.Text;

            // 일자: TReportDate_ToggleButtion의 IsChecked에 따라서 선택한 날짜를 적용할 것인지, 이미지 시간으로 적용할 것인지 결정 하여 값 할당
            if(TReportDate_ToggleButton.IsChecked == true)
            {
				// With no date picked, today is used, as for the stored report date.
				VGlobal.SelectdTImage.TReport.ReportMakeDate = ReportMakeDate_DatePicker.SelectedDate ?? DateTime.Today;
            }
			else
            {
				// With the toggle off, the report date follows the image's capture time, not the
				// picker.
				VGlobal.SelectdTImage.TReport.ReportMakeDate = VGlobal.SelectdTImage.ImageMakeDateTime;
            }

			VGlobal.SelectdTImage.TReport.MeasureTarget = measureTargetBox.Text;
			VGlobal.SelectdTImage.TReport.UseVoltage = voltageText.Text;
			VGlobal.SelectdTImage.TReport.MeasureSett = measureSettingComboBox.Text;
			VGlobal.SelectdTImage.TReport.TempResult = AreaPoint_TextBox.Text;

			VGlobal.SelectdTImage.TReport.ThermalPoint1 = ThermalPoint1_TextBox.Text;
			VGlobal.SelectdTImage.TReport.ThermalPoint2 = ThermalPoint2_TextBox.Text;
			VGlobal.SelectdTImage.TReport.ThermalPoint3 = ThermalPoint3_TextBox.Text;

			VGlobal.SelectdTImage.TReport.DiffTemp = FeedbackBox.Text;
			// The opinion goes through UpdateDirectOpinionFromUI rather than a direct TReport
			// field assignment.
			VGlobal.SelectdTImage.UpdateDirectOpinionFromUI(OpinionTextBox.Text);

			VGlobal.SelectdTImage.TReport.UserCompany = UserCompany_TextBox.Text;
			VGlobal.SelectdTImage.TReport.Company = companyBox.Text;

			VGlobal.SelectdTImage.TReport.SpotText = VGlobal.tCFG.UserSpotText;

			// T/Report 사용하지 않을 때만 영역 사용 여부를 설정한다.
			if (!VGlobal.tCFG.TReportCheck)
				VGlobal.SelectdTImage.ISRectangle = VGlobal.tCFG.AreaPointChecK && !VGlobal.tCFG.AreaPointKindCheck;

			// The session rectangle color is stored as a packed ARGB integer.
			VGlobal.SelectdTImage.RectangleColor = AppSession.SelRetColor.ToArgb();
		}

		/// <summary>
		/// 마우스가 이미지 위로 들어올 때 배율과 커서 설정
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnImageMouseEnter(object sender, MouseEventArgs e)
		{
			if (VGlobal.SelectdTImage == null) return;
			if (VGlobal.SelectdTImage.thermalImage == null) return;

			// The hovered control's name is kept so OnImageMouseMove can decide which bitmap gets
			// the crosshair.
			hoveredImageName = ((System.Windows.Controls.Image)sender).Name;

			// 이미지 폭/높이 비율 계산
			AppSession.ScaleFactorX = ThermalImage.ActualWidth / VGlobal.SelectdTImage.Width;   // 폭
			AppSession.ScaleFactorY = ThermalImage.ActualHeight / VGlobal.SelectdTImage.Height;  // 높이

			// 폰트 크기 기본값 셋팅
			pointNameSizeCache = VGlobal.SelectdTImage.PtFontSize;

			// 마우스 커서 종류
			if (VGlobal.tCFG != null && VGlobal.tCFG.ImageViewMode == 2)
			{
				// 가시 영상은 커서 숨김, 열화상은 영역 지정할 때는 펜, 나머지는 십자선 모양.
				VisualImage.Cursor = System.Windows.Input.Cursors.None;
				// In view mode 2 the visual image hides the cursor, and only the thermal image
				// shows a pen for area drawing or a cross for spots. Other modes give both images
				// the same cursor.
				if (VGlobal.tCFG.AreaPointChecK)
				{
					ThermalImage.Cursor = System.Windows.Input.Cursors.Pen;
				}
				else
				{
					ThermalImage.Cursor = System.Windows.Input.Cursors.Cross;
				}
			}
			else
			{
				if (VGlobal.tCFG != null && VGlobal.tCFG.AreaPointChecK)
				{
					ThermalImage.Cursor = VisualImage.Cursor = System.Windows.Input.Cursors.Pen;
				}
				else
				{
					ThermalImage.Cursor = VisualImage.Cursor = System.Windows.Input.Cursors.Cross;
				}
			}
		}

		private void OnImageMouseLeave(object sender, MouseEventArgs e)
		{
			if (VGlobal.SelectdTImage == null) return;
			if (VGlobal.SelectdTImage.thermalImage == null) return;
			// Reassigning the working bitmaps removes any hover label or rubber band that the move
			// handler drew on clones.
			VisualImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseVisualTImage);
			ThermalImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseThermalTImage);

			hoveredImageName = null;
			// The status text and spot info panel are reset along with the hover name, so nothing
			// stale shows after the pointer leaves.
			StatusText.Text = StringTable.GetString96();
			SpotInfoBorder.Visibility = System.Windows.Visibility.Collapsed;
		}

		// 마우스 좌클릭 - 마우스 클릭 다운 ( 원지점 고정 )
		private void OnImageMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (VGlobal.SelectdTImage == null) return;
			if (VGlobal.SelectdTImage.thermalImage == null) return;

			// 포커스 획득
			System.Windows.Input.FocusManager.SetFocusedElement(
					System.Windows.Input.FocusManager.GetFocusScope(this), this);
			// Focus is moved to the window itself so that keyboard input after a click on an image
			// reaches the window.
			this.Focus();
			System.Windows.Input.Keyboard.Focus(this);

			System.Windows.Controls.Image img = (System.Windows.Controls.Image)sender;

			System.Windows.Point mousePos = e.GetPosition(img);

			// While panning, a press only continues the pan, using window coordinates rather than
			// image pixels, and no spot or area is started.
			if (isPanning)
			{
				ContinuePan(e.GetPosition(this));
				e.Handled = true;
				return;
			}

			// m_startPt is the anchor for both modes. The move handler uses it as one rectangle
			// corner, and the release handler places a new spot at it.
			m_startPt = ToImagePoint(img, mousePos, VGlobal.SelectdTImage.Width, VGlobal.SelectdTImage.Height);

			// Shift+클릭 → 가까운 측정점 1개 선택
			if (Keyboard.Modifiers == ModifierKeys.Shift
				&& !VGlobal.tCFG.AreaPointChecK)
			{
				// The flag tells OnImageMouseUp that this press only selected a spot, so the
				// release must not add one.
				m_shiftDeleteHandled = true;
				e.Handled = true;

				// 먼저 정확히 일치하는 측정점 찾기
				int idx = VGlobal.SelectdTImage.HitTestSpotLabel(m_startPt.X, m_startPt.Y, 6);
				// An exact label hit within 6 is tried first, then the nearest label within 40.
				// The status message counts spots from 1, so index 0 shows as 1.
				if (idx < 0)
				{
					// 정확히 일치 없으면 가장 가까운 측정점 (반경 40px 내) 찾기
					idx = VGlobal.SelectdTImage.NearestSpotLabel(m_startPt.X, m_startPt.Y, 40);
				}

				if (idx >= 0)
				{
					m_selectedSpotIndex = idx;
					StatusText.Text = $"측정점 {idx + 1} 선택됨. Shift+우클릭으로 삭제";
				}
				else
				{
					StatusText.Text = "삭제할 측정점을 찾지 못했습니다.";
				}
				return;
			}

			// m_bMouseDown enables rubber-band drawing in the move handler. A plain rectangle
			// starts by clearing existing spots, while area-kind mode only restores the working
			// thermal bitmap.
			if (VGlobal.tCFG.AreaPointChecK)
			{
				m_bMouseDown = true;
				if (VGlobal.tCFG.AreaPointKindCheck == false) ClearSpots();
				else
				{
					ThermalImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseThermalTImage);
				}
			}
			else
			{
				// Spot mode keeps at most three spots. With three already placed, ResetImage
				// empties the set (3 to 0), and the following release adds spot 1 of a new set.
				if (VGlobal.SelectdTImage.GetSpotCount() < 1)
				{
					ClearSpots();
				}

				// spot 3개면 나머지 clear
				if (VGlobal.SelectdTImage.GetSpotCount() > 2)
				{
					ResetImage(null, null);
				}
			}
		}

		// 마우스 가운데 버튼 - 이동 및 보기 모드 전환
		private void OnImageMiddleButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Returning before any other work leaves left and right presses to the other handlers.
			if (e.ChangedButton != MouseButton.Middle) return;

			if (VGlobal.tCFG == null) return;
			if (VGlobal.SelectdTImage == null) return;
			if (VGlobal.SelectdTImage.thermalImage == null) return;

			System.Windows.Controls.Image img = sender as System.Windows.Controls.Image;
			if (img == null) return;

			// 포커스 획득
			System.Windows.Input.FocusManager.SetFocusedElement(
					System.Windows.Input.FocusManager.GetFocusScope(this), this);
			this.Focus();
			System.Windows.Input.Keyboard.Focus(this);

			System.Windows.Point mousePos = e.GetPosition(img);
			System.Drawing.Point pt = ToImagePoint(img, mousePos, VGlobal.SelectdTImage.Width, VGlobal.SelectdTImage.Height);

			// In the zoomed view (mode 1), a double click returns to view mode 0 and a single
			// press starts panning. In other modes, a double click zooms around the clicked pixel
			// and a single press starts the hold timer.
			if (VGlobal.tCFG.ImageViewMode == 1)
			{
				StopHoldTimer();
				// ClickCount counts quick repeated presses, so a triple click is treated like a
				// double click here.
				if (e.ClickCount >= 2)
				{
					// 더블클릭: 기본 보기로 복귀
					EndPan();
					ApplyViewMode(0, null);
					StatusText.Text = StringTable.GetString466();
				}
				else
				{
					StartPan(img);
					StatusText.Text = string.Format(StringTable.GetString467(), pt.X, pt.Y);
				}
				e.Handled = true;
				return;
			}

			if (e.ClickCount >= 2)
			{
				// 더블클릭: 해당 지점 기준 확대 보기
				StopHoldTimer();
				ApplyViewMode(1, pt);
				StatusText.Text = string.Format(StringTable.GetString468(), pt.X, pt.Y);
			}
			else
			{
				StartHoldTimer(img, pt);
			}
			e.Handled = true;
		}

		/// <summary>
		/// Release always both stops the hold timer and ends panning, so whichever of the two the
		/// press started is finished.
		/// </summary>
		private void OnImageMiddleButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Middle) return;

			// 350 ms 전에 떼면 길게 누르기가 아니다
			StopHoldTimer();
			EndPan();
			e.Handled = true;
		}

		// 마우스 이동 - 측정지점 좌표, 온도 표시 및 측정 영역 그리기
		private void OnImageMouseMove(object sender, MouseEventArgs e)
		{
			if (VGlobal.SelectdTImage == null) return;
			if (VGlobal.SelectdTImage.thermalImage == null) return;

			System.Windows.Controls.Image img = (System.Windows.Controls.Image)sender;

			System.Windows.Point mousePos = e.GetPosition(img);

			if (isPanning)
			{
				ContinuePan(e.GetPosition(this));
				e.Handled = true;
				return;
			}

			System.Drawing.Point pt = ToImagePoint(img, mousePos, VGlobal.SelectdTImage.Width, VGlobal.SelectdTImage.Height);

			// 동일 좌표면 처리건너 뛴다
			if (pt == lastMousePt && m_bMouseDown == false) return;

			lastMousePt = pt;
			// endPt and lastendPt always hold the same pixel after this step, and the rectangle
			// below is built from m_startPt and lastendPt.
			endPt = pt;
			lastendPt = endPt;

			// 포인트 이름 폰트 크기
			if (VGlobal.tCFG != null)
			{
				// The label font size comes from the configuration when present, otherwise from
				// the image, and 10 when neither exists.
				pointNameSizeCache = VGlobal.tCFG.PointNameSize;
			}
			else
			{
				pointNameSizeCache = VGlobal.SelectdTImage?.PtFontSize ?? 10f;
			}

			// 온도
			string temp = VGlobal.SelectdTImage.GetPointThermal(endPt);

			// 마우스 좌표와 온도값 출력
			StatusText.Text = string.Format("{0}, {1}, {2}", endPt.X, endPt.Y, temp);

			// 측정 정보 표시
			UpdateSpotInfo(img, endPt, temp);

			try
			{
				if (VGlobal.tCFG.AreaPointChecK)
				{
					// 마우스 down 상태에서만 측정 영역을 그린다
					if (m_bMouseDown)
					{
						// The rectangle is normalised, so a drag from (100, 80) to (60, 120) gives
						// X 60, Y 80, width 40, height 40.
						m_measurementArea = RectangleMake(m_startPt, lastendPt);

						if (VisualImage.Source != null)
						{
							// Drawing goes onto a clone that is disposed after conversion, so
							// UseVisualTImage itself never collects rectangles from earlier moves
							// and each frame shows a single rectangle.
							using (System.Drawing.Bitmap visualBmp = (System.Drawing.Bitmap)VGlobal.SelectdTImage.UseVisualTImage.Clone())
							{
								using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(visualBmp))
								{
									// 밝은 선 색상이면 검정 테두리, 아니면 흰 테두리
									System.Drawing.Color outlineColor = System.Drawing.Color.White;
									System.Drawing.Color areaColor = AppSession.SelRetColor;
									// The outline turns black for yellowish or grayish colors
									// unless the color is also dark. For example, (128, 128, 128)
									// is grayish and not dark, giving a black outline. (30, 30,
									// 30) is grayish but dark, keeping white. Pure red (255, 0, 0)
									// matches no test and keeps white.
									bool isYellowish = (areaColor.R > 200 && areaColor.G > 200 && areaColor.B < 100)
										|| areaColor.ToKnownColor() == System.Drawing.KnownColor.Yellow
										|| areaColor.Name.Equals(StringTable.GetString183(), StringComparison.OrdinalIgnoreCase);
									bool isGrayish = (Math.Abs(areaColor.R - areaColor.G) < 20 && Math.Abs(areaColor.G - areaColor.B) < 20 && Math.Abs(areaColor.R - areaColor.B) < 20)
										|| areaColor.Name.Contains(StringTable.GetString176())
										|| areaColor.Name.Contains(StringTable.GetString184());
									bool isDark = (areaColor.R < 40 && areaColor.G < 40 && areaColor.B < 40)
										|| areaColor.ToKnownColor() == System.Drawing.KnownColor.Black
										|| areaColor.Name.Equals(StringTable.GetString185(), StringComparison.OrdinalIgnoreCase);
									if ((isYellowish || isGrayish) && !isDark)
									{
										outlineColor = System.Drawing.Color.Black;
									}

									// The 3-wide outline is drawn first and the 1.8-wide colored
									// line on top, leaving a contrasting edge on both sides of the
									// colored line.
									using (System.Drawing.Pen outlinePen = new System.Drawing.Pen(outlineColor, 3f))
									using (System.Drawing.Pen areaPen = new System.Drawing.Pen(areaColor, 1.8f))
									{
										g.DrawRectangle(outlinePen, m_measurementArea);
										g.DrawRectangle(areaPen, m_measurementArea);
									}
								}
								VisualImage.Source = ToBitmapSource(visualBmp);
							}
						}

						// The thermal clone gets the same outline choice and rectangle as the
						// visual clone, so both images show an identical box.
						using (System.Drawing.Bitmap thermalBmp = (System.Drawing.Bitmap)VGlobal.SelectdTImage.UseThermalTImage.Clone())
						{
							using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(thermalBmp))
							{
								System.Drawing.Color outlineColor = System.Drawing.Color.White;
								System.Drawing.Color areaColor = AppSession.SelRetColor;
								bool isYellowish = (areaColor.R > 200 && areaColor.G > 200 && areaColor.B < 100)
									|| areaColor.ToKnownColor() == System.Drawing.KnownColor.Yellow
									|| areaColor.Name.Equals(StringTable.GetString183(), StringComparison.OrdinalIgnoreCase);
								bool isGrayish = (Math.Abs(areaColor.R - areaColor.G) < 20 && Math.Abs(areaColor.G - areaColor.B) < 20 && Math.Abs(areaColor.R - areaColor.B) < 20)
									|| areaColor.Name.Contains(StringTable.GetString176())
									|| areaColor.Name.Contains(StringTable.GetString184());
								bool isDark = (areaColor.R < 40 && areaColor.G < 40 && areaColor.B < 40)
									|| areaColor.ToKnownColor() == System.Drawing.KnownColor.Black
									|| areaColor.Name.Equals(StringTable.GetString185(), StringComparison.OrdinalIgnoreCase);
								if ((isYellowish || isGrayish) && !isDark)
								{
									outlineColor = System.Drawing.Color.Black;
								}

								using (System.Drawing.Pen outlinePen = new System.Drawing.Pen(outlineColor, 3f))
								using (System.Drawing.Pen areaPen = new System.Drawing.Pen(areaColor, 1.8f))
								{
									g.DrawRectangle(outlinePen, m_measurementArea);
									g.DrawRectangle(areaPen, m_measurementArea);
								}
							}
							ThermalImage.Source = ToBitmapSource(thermalBmp);
						}
					}
				}
				else
				{
					// In spot mode the pointer's temperature is written at the pointer pixel on
					// both images.
					int x = endPt.X;
					int y = endPt.Y;

					// 가시 영상에 온도 문자 표시
					if (VGlobal.SelectdTImage.UseVisualTImage != null)
					{
						// View mode 2 shows the plain visual bitmap with no label, matching the
						// hidden cursor set on mouse enter.
						if (VGlobal.tCFG != null && VGlobal.tCFG.ImageViewMode == 2)
						{
							VisualImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseVisualTImage);
						}
						else
						{
							using (System.Drawing.Bitmap visualBmp = (System.Drawing.Bitmap)VGlobal.SelectdTImage.UseVisualTImage.Clone())
							{
								using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(visualBmp))
								{
									g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
									g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

									using (System.Drawing.Font font = new System.Drawing.Font(StringTable.GetString181(), pointNameSizeCache))
									using (System.Drawing.Brush shadowBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black))
									using (System.Drawing.Brush textBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Red))
									{
										// The black copy one pixel down and right acts as a shadow
										// behind the red text, keeping it readable on bright
										// areas.
										g.DrawString(temp, font, shadowBrush, x + 1, y + 1);
										g.DrawString(temp, font, textBrush, x, y);
									}

									// 다른 이미지 위에 있을 때 십자선 표시
									if (hoveredImageName != StringTable.GetString469())
									{
										using (System.Drawing.Pen crossPen = new System.Drawing.Pen(System.Drawing.Color.White, 1f))
										{
											g.DrawLine(crossPen, new System.Drawing.Point(x - 5, y), new System.Drawing.Point(x + 5, y));
											g.DrawLine(crossPen, new System.Drawing.Point(x, y - 5), new System.Drawing.Point(x, y + 5));
										}
									}
								}
								VisualImage.Source = ToBitmapSource(visualBmp);
							}
						}
					}

					// 열화상에 온도 문자 표시
					if (VGlobal.SelectdTImage.UseThermalTImage != null)
					{
						// The thermal label uses aqua text over the same one-pixel black shadow.
						using (System.Drawing.Bitmap thermalBmp = (System.Drawing.Bitmap)VGlobal.SelectdTImage.UseThermalTImage.Clone())
						{
							using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(thermalBmp))
							{
								g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
								g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

								using (System.Drawing.Font font = new System.Drawing.Font(StringTable.GetString181(), pointNameSizeCache))
								using (System.Drawing.Brush shadowBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black))
								using (System.Drawing.Brush textBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Aqua))
								{
									g.DrawString(temp, font, shadowBrush, x + 1, y + 1);
									g.DrawString(temp, font, textBrush, x, y);
								}

								if (hoveredImageName == StringTable.GetString469())
								{
									using (System.Drawing.Pen crossPen = new System.Drawing.Pen(System.Drawing.Color.White, 1f))
									{
										g.DrawLine(crossPen, new System.Drawing.Point(x - 5, y), new System.Drawing.Point(x + 5, y));
										g.DrawLine(crossPen, new System.Drawing.Point(x, y - 5), new System.Drawing.Point(x, y + 5));
									}
								}
							}
							ThermalImage.Source = ToBitmapSource(thermalBmp);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Builds a rectangle from two corners in any order by taking the smaller X and Y and the
		/// absolute differences. A vertical drag from (10, 5) to (10, 40) gives width 0 and height
		/// 35.
		/// </summary>
		public System.Drawing.Rectangle RectangleMake(System.Drawing.Point StartPt, System.Drawing.Point EndPt)
		{
			int left = Math.Min(StartPt.X, EndPt.X);
			int top = Math.Min(StartPt.Y, EndPt.Y);
			int width = Math.Abs(EndPt.X - StartPt.X);
			int height = Math.Abs(EndPt.Y - StartPt.Y);
			return new System.Drawing.Rectangle(left, top, width, height);
		}

		// 마우스 좌측 버튼 Up - 측정지점 및 측정영역 정보 셋팅        
		private void OnImageMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (VGlobal.SelectdTImage == null) return;
			if (VGlobal.SelectdTImage.thermalImage == null) return;

			// Shift+클릭으로 측정점만 선택한 경우
			if (m_shiftDeleteHandled)
			{
				m_shiftDeleteHandled = false;
				m_bMouseDown = false;
				e.Handled = true;
				return;
			}
			System.Windows.Controls.Image img = (System.Windows.Controls.Image)sender;

			System.Windows.Point mousePos = e.GetPosition(img);

			System.Drawing.Point pt = ToImagePoint(img, mousePos, VGlobal.SelectdTImage.Width, VGlobal.SelectdTImage.Height);

			if (VGlobal.tCFG.AreaPointChecK)
			{
				m_bMouseDown = false;

				// 측정 영역 그리기 - rectangle
				if (m_measurementArea.IsEmpty) return;

				if (VGlobal.tCFG.AreaPointKindCheck == false)
				{
					// --- 측정 영역 --- 
					// 사각형 너비, 높이가 2픽셀 미만이면 사각형으로 만들 수 없으므로 측정 영역 삭제.
					if (Math.Abs(pt.X - m_startPt.X) < 2 || Math.Abs(m_startPt.Y - pt.Y) < 2)
					{
						ClearSpots();
						return;
					}

					VGlobal.SelectdTImage.SetMeasurementRectangle(m_measurementArea);

					// textEdited is set only when neither ignoreTextChanges nor a
					// BinderSilenceScope is active, so loads made by code are not counted as
					// edits.
					if (!ignoreTextChanges && !BinderSilenceScope.IsSilenced)
					{
						textEdited = true;
					}

					VisualImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseVisualTImage);
					ThermalImage.Source = ToBitmapSource(VGlobal.SelectdTImage.GetArea1RectanglePointThermalImage(AppSession.SelRetColor));
				}
				else
				{
					VisualImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseVisualTImage);

					// Area-kind mode holds a limited number of hot-spot entries. Once more than
					// two exist, they are cleared together with the spots and fields before the
					// new rectangle is drawn.
					if (VGlobal.SelectdTImage.rectangleHotSpotPointList.Count > 2)
					{
						VGlobal.SelectdTImage.rectangleHotSpotPointList.Clear();
						VGlobal.SelectdTImage.SpotClear(true);
						ResetMeasurementFields(false);
					}

					
					ThermalImage.Source = ToBitmapSource(VGlobal.SelectdTImage.GetArea3RectanglePointThermalImage(m_measurementArea));

					if (!ignoreTextChanges && !BinderSilenceScope.IsSilenced)
					{
						textEdited = true;
					}
				}

				// 측정영역값 설정 후 초기화
				m_measurementArea = new System.Drawing.Rectangle();
			}
			else
			{
				// The new spot sits at the press pixel, not the release pixel. With two spots
				// already placed, SetSpot makes three and m_selectedSpotIndex becomes 2. The early
				// returns above skip the report-field reload at the end of this handler.
				if (VGlobal.SelectdTImage.GetSpotCount() < 3)
				{
					// 측정 지점 이미지 표시
					VGlobal.SelectdTImage.SetSpot(m_startPt);
					m_selectedSpotIndex = VGlobal.SelectdTImage.GetSpotCount() - 1;

					if (!ignoreTextChanges && !BinderSilenceScope.IsSilenced)
					{
						textEdited = true;
					}

					ThermalImage.Source = ToBitmapSource(VGlobal.SelectdTImage.DrawSpotPointThermalImage());
				}
				else
				{
					// 지점 3개까지만 처리
					ResetImage(null, null);
				}
			}

			// 지역, X-Y 정보 업데이트
			UpdateReportFields();
		}

		/// <summary>
		/// Has a mouse-handler signature but is also called directly with null arguments. It clears
		/// spots, fields and backgrounds, then shows the image's default thermal bitmap as the
		/// working one.
		/// </summary>
		private void ResetImage(object sender, MouseButtonEventArgs e)
		{
			if (VGlobal.SelectdTImage == null) return;
			if (VGlobal.SelectdTImage.thermalImage == null) return;

			// 측정 범위 지우기 
			ClearSelection();
			ClearBackgrounds();

			// 최초 기본값으로 돌림
			VGlobal.SelectdTImage.UseThermalTImage = VGlobal.SelectdTImage.DefaultThermalTImage;

			if (!ignoreTextChanges && !BinderSilenceScope.IsSilenced)
			{
				textEdited = true;
			}

			ThermalImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseThermalTImage);
		}

		/// <summary>
		/// Clears the hot-spot list, spots and report fields, then sets AppSession.IsTempReset so
		/// other code can see a reset happened.
		/// </summary>
		private void ClearSelection()
		{
			if (VGlobal.SelectdTImage == null) return;

			VGlobal.SelectdTImage.rectangleHotSpotPointList.Clear();
			ClearSpots();
			ResetMeasurementFields(false);
			AppSession.IsTempReset = true;
		}

		private void ClearSpots()
		{
			if (VGlobal.SelectdTImage == null) return;
			if (VGlobal.SelectdTImage.thermalImage == null) return;

			VGlobal.SelectdTImage.SpotClear(true);
			// Unlike RenderSelectedImage, the rebuild here always passes false for the T-Report
			// and sync-rate flags, whatever the settings are.
			VGlobal.SelectdTImage.RefreshRenderedImages(false, false, AppSession.SelRetColor, true);
			ThermalImage.Source = ToBitmapSource(VGlobal.SelectdTImage.UseThermalTImage);
			ResetMeasurementFields(false);
		}

		private void RefreshSelectedItem()
		{
			// 선택 항목 다시 선택
			object selected = thumbnailList.SelectedItem;
			// Deselecting and then reselecting the same item makes the list raise selection
			// changes again, so selection handling reruns for the current item. A null selection
			// stays unselected.
			thumbnailList.UnselectAll();
			thumbnailList.SelectedItem = selected;
		}

		private void EnsureOutputDirectory()
		{
			// 리포트 경로가 없을 때는 실행 경로 아래 Report 폴더를 생성하고, 그 경로로 결과물을 보낸다
			try
			{
				// An empty output path or a folder that no longer exists both lead to a Report
				// folder under the current directory. The new path is adopted only when
				// MakeOutputDirectory reports success.
				if ((string.IsNullOrEmpty(AppPaths.OutputWordPath)) || (!new System.IO.DirectoryInfo(AppPaths.OutputWordPath).Exists))
				{
					string path = AppPaths.CurrentDirectory + @"\Report";
					if (VGlobal.tCFG.MakeOutputDirectory(path))
					{
						AppPaths.OutputWordPath = path;
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception raised while checking or creating the folder is shown to the user,
				// and the old output path stays in place.
				System.Windows.MessageBox.Show(ex.Message);
			}
		}

		private System.Drawing.Point ToDrawingPoint(System.Windows.Point pt)
		{
			// The casts truncate toward zero, so (12.9, -0.5) becomes (12, 0).
			return new System.Drawing.Point((int)pt.X, (int)pt.Y);
		}

		/// <summary>
		/// 이미지 컨트롤(<paramref name="img"/>)을 클릭(<paramref name="clickPos"/>)한
		/// 좌표(도트 좌표계 기준)로 변환한다(<paramref name="imgWidth"/> x <paramref name="imgHeight"/> 기준).
		/// </summary>
		private System.Drawing.Point ToImagePoint(System.Windows.Controls.Image img, System.Windows.Point clickPos, int imgWidth, int imgHeight)
		{
			// A missing control or source, or a non-positive bitmap size, maps every click to
			// pixel (0, 0).
			if ((img == null) || (img.Source == null) || (imgWidth <= 0) || (imgHeight <= 0))
				return new System.Drawing.Point(0, 0);

			double ctrlW = img.ActualWidth;
			double ctrlH = img.ActualHeight;

			// Maps a control position to a bitmap pixel. SizeImageToViewer draws the image with
			// Stretch.Fill, so the bitmap covers the whole control and each axis has its own scale.
			// For example, a 640x512 bitmap in a 480x360 control maps a click at (240, 180) to
			// pixel (320, 256).
			double px = clickPos.X * imgWidth / ctrlW;
			double py = clickPos.Y * imgHeight / ctrlH;

			// 이미지 범위 내로 클램핑
			int x = Math.Max(0, Math.Min((int)px, imgWidth - 1));
			int y = Math.Max(0, Math.Min((int)py, imgHeight - 1));

			return new System.Drawing.Point(x, y);
		}

		/// <summary>
		/// Removes every image source, hides the spot panel, disables the extended button, and sets
		/// the four text fields to the table string used for resets throughout this file.
		/// </summary>
		private void ClearDisplay()
		{
			// 이미지 지우기
			VisualImage.Source = null;
			ThermalImage.Source = null;

			VisualPreviewImage.Source = null;
			ThermalPreviewImage.Source = null;
			SpotZoomImage.Source = null;

			SpotInfoBorder.Visibility = System.Windows.Visibility.Collapsed;

			ExtendedButton.IsEnabled = false;

			summaryText.Text = StringTable.GetString96();
			UStatusBarItem.Text = StringTable.GetString96();
			ImageInfo_TextBlock.Text = StringTable.GetString96();
			SpotInfo_TextBlock.Text = StringTable.GetString96();
		}



		private void ResetMeasurementFields(bool keepOpinion = false)
		{
			if (VGlobal.SelectdTImage == null) return;
			// Each chained assignment gives a text box and its TReport field the same value, so
			// screen and report stay in step.
			AreaPoint_TextBox.Text = VGlobal.SelectdTImage.TReport.TempResult = StringTable.GetString96();

			ThermalPoint1_TextBox.Text = VGlobal.SelectdTImage.TReport.ThermalPoint1 = StringTable.GetString96();
			ThermalPoint2_TextBox.Text = VGlobal.SelectdTImage.TReport.ThermalPoint2 = StringTable.GetString96();
			ThermalPoint3_TextBox.Text = VGlobal.SelectdTImage.TReport.ThermalPoint3 = StringTable.GetString96();

			FeedbackBox.Text = VGlobal.SelectdTImage.TReport.DiffTemp = StringTable.GetString96();
			// The opinion box is always reset. The stored TotalOpinion is reset only when
			// keepOpinion is false, which is what every call in this file passes.
			OpinionTextBox.Text = StringTable.GetString96();

			// true - 저장된 소견 남겨두기
			if (!keepOpinion)
				VGlobal.SelectdTImage.TReport.TotalOpinion = StringTable.GetString96();
		}

		private void OnOpinionDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Only a click count of exactly 2 opens the editor, so a triple click does nothing.
			// The sender must be a TextBlock, because its text is passed to the dialog through
			// TREditItem.
			if (e.ClickCount == 2)
			{
				// 소견내용 수정창 열기
				VGlobal.tCFG.TREditItem = ((TextBlock)sender).Text;
				CustomerDataEdit opinionEdit = new CustomerDataEdit();
				opinionEdit.Owner = this;

				// 편집창이 업체/측정대상 칸을 채우는 동안 선택 변경 처리기가 설정에 쓰지 않도록
				ignoreTextChanges = true;
				var dlgResult = opinionEdit.ShowDialog();
				// The flag is cleared as soon as the dialog closes, whether it was accepted or
				// cancelled. The report pane is reloaded only when the dialog returns true.
				ignoreTextChanges = false;
				if (dlgResult == true)
				{
					InitReportControlPane();
				}
			}
		}
	}
}
