/*
 * Edits the configured customer companies and, for the chosen company, its ordered measure
 * targets, the voltage label of each measure and four kind labels. On construction it reads the
 * company dictionary, the name order and the selection from VGlobal.tCFG. It repairs them so every
 * company has four kinds and a voltage for each measure, then binds the lists and combos.
 * Selection, text and focus handlers set editContext, which sends the shared Add, Change, Delete,
 * Up and Down buttons to either the company or the measure operation. After each change,
 * UpdateActionButtonStates re-enables the buttons. Edits change the shared records directly and
 * are mirrored into the open MainWindow's company and measure boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using App.Resources;

namespace TaskReport
{
	/// <summary>
	/// CustomerDataEdit.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class CustomerDataEdit : Window
	{
		#region Variables_Initialization

		/// <summary>
		/// Maps company name to its record; after loading it is the same dictionary object held by
		/// VGlobal.tCFG.TargetCompanyDic, so record edits land there at once.
		/// </summary>
		private Dictionary< string , TargetCompany > targetDic;
		/// <summary>
		/// The company record that every measure, voltage and kind edit acts on; it is always taken
		/// from targetDic, so it is the instance the dictionary holds.
		/// </summary>
		private TargetCompany selectedValue;
		/// <summary>
		/// Display order of companies, bound to CompanyList; add, delete and move replace the
		/// array, while rename overwrites one slot in place.
		/// </summary>
		private string[] targetNameArray;
		private string newName;
		private string selectedCompanyName;
		private string newMeasureName;
		private string selectedMeaName;
		/// <summary>
		/// Name of the control that last got keyboard focus; UpdateListFocusVisual picks the border
		/// to highlight from it.
		/// </summary>
		private string focusContext;
		/// <summary>
		/// Label last recorded by an Unchecked handler (or the custom box text); KindRadio_Checked
		/// skips its write when the new label equals it.
		/// </summary>
		private string selectedMeaUseKV;
		public bool GDflag;
		/// <summary>
		/// Set while code assigns the kind combos, so their SelectionChanged handlers return at
		/// once instead of rewriting KindList.
		/// </summary>
		private bool isInternalComboUpdate;
		/// <summary>
		/// Decides whether the shared action buttons act on the company list or the measure list;
		/// selection, text and focus handlers set it.
		/// </summary>
		private EditMode editContext;

		private enum EditMode
		{
			Company = 0 ,
			Measure = 1
		}

		#endregion

		#region None-Public Methods

		/// <summary>
		/// 수용가 편집 창을 초기화하고, 설정을 불러와 목록과 콤보를 바인딩한 뒤 창의 높이를 지정합니다.
		/// </summary>
		public CustomerDataEdit()
		{
			InitializeComponent();
			WindowSizeHelper.RegisterWindow( this , StringTable.GetString218() );

			// Loading must come first, because BindCombo reads selectedValue and targetNameArray;
			// the combo labels must also be set before BindCombo selects values in them.
			Load_TargetCompanyData();
			RefreshKindRadioLabel();
			BindCombo();
			FocusContextControl();
			// Height grows with the company count, at 25 per row plus 75 for the rest of the
			// window; 10 companies give 325.
			this.Height = CompanyList.Items.Count * 25 + 75;
		}

		/// <summary>
		/// Gives all four kind combos the same twelve labels, matching the 1 to 12 range that
		/// KindCombo_SelectionChanged computes.
		/// </summary>
		private void RefreshKindRadioLabel()
		{
			string[] labels =
			{
				StringTable.GetString219() ,
				StringTable.GetString220() ,
				StringTable.GetString221() ,
				StringTable.GetString222() ,
				StringTable.GetString223() ,
				StringTable.GetString224() ,
				StringTable.GetString225() ,
				StringTable.GetString226() ,
				StringTable.GetString227() ,
				StringTable.GetString228() ,
				StringTable.GetString229() ,
				StringTable.GetString230()
			};

			FirstKindCombo.ItemsSource = labels;
			SecondKindCombo.ItemsSource = labels;
			ThirdKindCombo.ItemsSource = labels;
			FourthKindCombo.ItemsSource = labels;
		}

		/// <summary>
		/// Reads the edit item from configuration. One value locks the company grid and starts in
		/// the measure list, and the other starts in the company list. Any other value leaves focus
		/// untouched.
		/// </summary>
		private void FocusContextControl()
		{
			string item = VGlobal.tCFG.TREditItem;
			if ( item == StringTable.GetString231() )
			{
				CompanyGrid.IsEnabled = false;
				MeasureList.Focus();
				return;
			}
			else if ( item == StringTable.GetString232() )
			{
				CompanyList.Focus();
				return;
			}
		}


		/// <summary>
		/// Takes the dictionary, order and selection from configuration, then repairs them so later
		/// code can index into them without null checks.
		/// </summary>
		private void Load_TargetCompanyData()
		{
			targetDic = VGlobal.tCFG.TargetCompanyDic;
			selectedValue = VGlobal.tCFG.SelectTargetCompanyValue;
			targetNameArray = VGlobal.tCFG.TargetCompanyNameList;

			EnsureTargetCompanyManagerState();
		}

		/// <summary>
		/// Repairs in a fixed order. A missing dictionary becomes empty, a missing or empty order
		/// is rebuilt from the non-blank keys, and if it is still empty a single default company is
		/// created. Every named company then gets a record and complete collections. The selection
		/// is resolved again through the dictionary, and all three are written back, so the window
		/// and configuration share the same objects.
		/// </summary>
		private void EnsureTargetCompanyManagerState()
		{
			if ( targetDic == null )
				targetDic = new Dictionary< string , TargetCompany >();

			if ( targetNameArray == null || targetNameArray.Length == 0 )
				targetNameArray = targetDic.Keys.Where( name => !string.IsNullOrWhiteSpace( name ) ).ToArray();

			if ( targetNameArray.Length == 0 )
			{
				string defaultName = StringTable.GetString33();
				targetNameArray = new[] { defaultName };
				if ( !targetDic.ContainsKey( defaultName ) )
					targetDic[ defaultName ] = BuildDefaultTargetCompany( defaultName );
			}

			foreach ( string companyName in targetNameArray )
			{
				if ( string.IsNullOrWhiteSpace( companyName ) )
					continue;

				if ( !targetDic.ContainsKey( companyName ) || targetDic[ companyName ] == null )
					targetDic[ companyName ] = BuildDefaultTargetCompany( companyName );

				EnsureMeasureTargetCollections( targetDic[ companyName ] , companyName );
			}

			// A selection whose name is missing from the dictionary falls back to the first
			// company; otherwise the dictionary's own record replaces the loaded one.
			if ( selectedValue == null || string.IsNullOrWhiteSpace( selectedValue.Name ) || !targetDic.ContainsKey( selectedValue.Name ) )
				selectedValue = targetDic[ targetNameArray[ 0 ] ];
			else
				selectedValue = targetDic[ selectedValue.Name ];

			VGlobal.tCFG.TargetCompanyDic = targetDic;
			VGlobal.tCFG.TargetCompanyNameList = targetNameArray;
			VGlobal.tCFG.SelectTargetCompanyValue = selectedValue;
		}

		/// <summary>
		/// Builds a record with the four default kinds. Measures are a ToList copy of the global
		/// measure list, so company edits leave the global array alone, and voltages are derived
		/// per measure name. Without a global list, one default measure and voltage pair is used.
		/// </summary>
		private TargetCompany BuildDefaultTargetCompany( string companyName )
		{
			TargetCompany targetCompany = new TargetCompany
			{
				Name = companyName ,
				KindList = new List< string >
				{
					StringTable.GetString28() ,
					StringTable.GetString29() ,
					StringTable.GetString30() ,
					StringTable.GetString31()
				} ,
				MeasureTargetList = VGlobal.MeasureTargetList?.ToList() ?? new List< string >{ StringTable.GetString32() } ,
				UseVolTageList = VGlobal.MeasureTargetList?.Select( DefaultMeasureUseVoltage ).ToList() ?? new List< string >{ StringTable.GetString57() }
			};

			return targetCompany;
		}

		/// <summary>
		/// Repairs one record. A blank name takes the key, and fewer than four kinds are replaced
		/// (not padded) by the defaults. An empty measure list gets the defaults, and the voltage
		/// list is padded until it is as long as the measure list. A longer voltage list is left as
		/// it is.
		/// </summary>
		private void EnsureMeasureTargetCollections( TargetCompany targetCompany , string companyName )
		{
			targetCompany.Name = string.IsNullOrWhiteSpace( targetCompany.Name ) ? companyName : targetCompany.Name;

			if ( targetCompany.KindList == null || targetCompany.KindList.Count < 4 )
			{
				targetCompany.KindList = new List< string >
				{
					StringTable.GetString28() ,
					StringTable.GetString29() ,
					StringTable.GetString30() ,
					StringTable.GetString31()
				};
			}

			if ( targetCompany.MeasureTargetList == null || targetCompany.MeasureTargetList.Count == 0 )
				targetCompany.MeasureTargetList = VGlobal.MeasureTargetList?.ToList() ?? new List< string >{ StringTable.GetString32() };

			if ( targetCompany.UseVolTageList == null )
				targetCompany.UseVolTageList = new List< string >();

			// Runs before the padding so an inserted measure gets its voltage at its own position.
			// Example: measures [A, X, B], where X is the GetString32 entry, and voltages [vA]
			// become measures [A, R, X, B] and voltages [vA, GetString57]. The loop below then
			// appends the defaults for X and B.
			EnsurePendingReactiveTarget( targetCompany );

			while ( targetCompany.UseVolTageList.Count < targetCompany.MeasureTargetList.Count )
			{
				int index = targetCompany.UseVolTageList.Count;
				targetCompany.UseVolTageList.Add( DefaultMeasureUseVoltage( targetCompany.MeasureTargetList[ index ] ) );
			}
		}

		/// <summary>
		/// Seven measure names, compared after trimming with null taken as empty, map to
		/// GetString57; every other name gets GetString58.
		/// </summary>
		private string DefaultMeasureUseVoltage( string measureName )
		{
			string normalized = ( measureName ?? string.Empty ).Trim();
			if ( normalized == StringTable.GetString51()
				|| normalized == StringTable.GetString32()
				|| normalized == StringTable.GetString52()
				|| normalized == StringTable.GetString53()
				|| normalized == StringTable.GetString54()
				|| normalized == StringTable.GetString55()
				|| normalized == StringTable.GetString56() )
				return StringTable.GetString57();

			return StringTable.GetString58();
		}

		/// <summary>
		/// Keeps the GetString51 measure present in each company. If it exists, its voltage is
		/// forced to GetString57. Otherwise it is inserted just before the GetString32 measure, or
		/// at the front when that is absent, and a GetString57 voltage is inserted at the same
		/// index.
		/// </summary>
		private void EnsurePendingReactiveTarget( TargetCompany targetCompany )
		{
			if ( targetCompany?.MeasureTargetList == null )
				return;

			int reactiveIdx = targetCompany.MeasureTargetList.FindIndex( name => string.Equals( ( name ?? string.Empty ).Trim() , StringTable.GetString51() , StringComparison.Ordinal ) );
			if ( reactiveIdx >= 0 )
			{
				if ( targetCompany.UseVolTageList != null && reactiveIdx < targetCompany.UseVolTageList.Count )
					targetCompany.UseVolTageList[reactiveIdx] = StringTable.GetString57();
				return;
			}

			int insertBeforeIdx = targetCompany.MeasureTargetList.FindIndex( name => string.Equals( ( name ?? string.Empty ).Trim() , StringTable.GetString32() , StringComparison.Ordinal ) );

			int targetInsertIdx = insertBeforeIdx >= 0 ? insertBeforeIdx : 0;
			targetCompany.MeasureTargetList.Insert( targetInsertIdx , StringTable.GetString51() );
			if ( targetCompany.UseVolTageList == null )
				targetCompany.UseVolTageList = new List< string >();

			// The voltage list may be shorter than the measure list here, so it is first padded
			// with the defaults of the measures before the insert index, keeping each pair aligned;
			// the clamp then no longer moves the insert.
			while ( targetCompany.UseVolTageList.Count < targetInsertIdx )
				targetCompany.UseVolTageList.Add( DefaultMeasureUseVoltage( targetCompany.MeasureTargetList[ targetCompany.UseVolTageList.Count ] ) );
			int safeIdx = Math.Min( targetInsertIdx , targetCompany.UseVolTageList.Count );
			targetCompany.UseVolTageList.Insert( safeIdx , StringTable.GetString57() );
		}
		#endregion

		#region Variables_Initialization

		/// <summary>
		/// Binds the company list to the current order and selects the loaded company, then shows
		/// its four kinds under the guard flag and binds the measure list. Last, it follows the
		/// main window's current measure choice. Setting SelectedIndex raises
		/// CompanyList_SelectionChanged, which rebinds the measure list before this method goes on.
		/// </summary>
		private void BindCombo()
		{
			ConfirmButton.IsEnabled = false;
			CompanyList.ItemsSource = targetNameArray;
			// IndexOf gives -1 when the name is not in the order, which clears the selection and
			// skips the scroll.
			int selectedCompanyIdx = targetNameArray.ToList().IndexOf( selectedValue.Name );
			CompanyList.SelectedIndex = selectedCompanyIdx;
			if ( selectedCompanyIdx >= 0 )
				CompanyList.ScrollIntoView( CompanyList.Items[ selectedCompanyIdx ] );

			isInternalComboUpdate = true;
			try
			{
				List< string > kinds = selectedValue.KindList;
				// With fewer than four kinds the indexing below would throw, so the defaults
				// replace them and are stored back on the record.
				if ( kinds == null || kinds.Count < 4 )
				{
					kinds = new List< string > { StringTable.GetString28() , StringTable.GetString29() , StringTable.GetString30() , StringTable.GetString31() };
					selectedValue.KindList = kinds;
				}

				// Each combo value is the stored kind plus the GetString233 suffix; a selection
				// shows only when that text equals one of the twelve labels.
				FirstKindCombo.SelectedValue = kinds[0] + StringTable.GetString233();
				SecondKindCombo.SelectedValue = kinds[1] + StringTable.GetString233();
				ThirdKindCombo.SelectedValue = kinds[2] + StringTable.GetString233();
				FourthKindCombo.SelectedValue = kinds[3] + StringTable.GetString233();
			}
			finally
			{
				isInternalComboUpdate = false;
			}

			MeasureList.ItemsSource = selectedValue.MeasureTargetList;

			// Only the first open MainWindow is used; with none open, the measure selection stays
			// as bound above.
			MainWindow main = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
			if ( main == null )
				return;

			string selectedMeasure = main.measureTargetBox.SelectedItem?.ToString();
			if ( !string.IsNullOrEmpty( selectedMeasure ) )
			{
				int measIndex = selectedValue.MeasureTargetList.IndexOf( selectedMeasure );
				if ( measIndex >= 0 )
				{
					MeasureList.SelectedIndex = measIndex;
					MeasureList.ScrollIntoView( MeasureList.Items[ measIndex ] );

					// Indexing the voltage list at the measure index depends on the repair step
					// keeping it at least as long as the measure list.
					string targetVoltage = selectedValue.UseVolTageList[ measIndex ];
					ApplyKindLabelByVoltage( targetVoltage );
				}
			}
		}

		/// <summary>
		/// Checks the radio whose trimmed label equals the voltage, ignoring case. When none
		/// matches, the radio at child index 7 is checked and the raw voltage goes into the custom
		/// box. A blank voltage or a missing panel changes nothing.
		/// </summary>
		private void ApplyKindLabelByVoltage( string voltage )
		{
			if ( string.IsNullOrWhiteSpace( voltage ) || UsageRadioPanel == null )
				return;

			bool matched = false;
			// The box is reset before the search so a preset match does not keep the previous
			// custom text.
			CustomUsageBox.Text = StringTable.GetString96();

			foreach ( object child in UsageRadioPanel.Children )
			{
				RadioButton rb = child as RadioButton;
				if ( rb == null )
					continue;

				string label = rb.Content?.ToString()?.Trim();
				if ( string.IsNullOrEmpty( label ) )
					continue;

				if ( string.Equals( label , voltage , StringComparison.OrdinalIgnoreCase ) )
				{
					rb.IsChecked = true;
					matched = true;
					break;
				}
			}

			if ( matched )
				return;

			RadioButton inputTagRadio = (RadioButton)UsageRadioPanel.Children[ 7 ];
			inputTagRadio.IsChecked = true;
			CustomUsageBox.Text = voltage;
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Switches to company mode and loads the chosen record. Its kinds go into the combos under
		/// the guard, and the measure list is bound to an array copy with its first item selected.
		/// That selection can raise MeasureList_SelectionChanged, which sets editContext to
		/// Measure.
		/// </summary>
		private void CompanyList_SelectionChanged( object sender , SelectionChangedEventArgs e )
		{
			if ( CompanyList.SelectedIndex < 0 )
				return;

			editContext = EditMode.Company;
			selectedCompanyName = CompanyList.SelectedItem.ToString();

			if ( targetDic.ContainsKey( selectedCompanyName ) )
			{
				selectedValue = targetDic[ selectedCompanyName ];

				isInternalComboUpdate = true;
				try
				{
					List< string > kinds = selectedValue.KindList;
					if ( kinds == null || kinds.Count < 4 )
					{
						kinds = new List< string > { StringTable.GetString28() , StringTable.GetString29() , StringTable.GetString30() , StringTable.GetString31() };
						selectedValue.KindList = kinds;
					}

					FirstKindCombo.SelectedValue = kinds[0] + StringTable.GetString233();
					SecondKindCombo.SelectedValue = kinds[1] + StringTable.GetString233();
					ThirdKindCombo.SelectedValue = kinds[2] + StringTable.GetString233();
					FourthKindCombo.SelectedValue = kinds[3] + StringTable.GetString233();
				}
				finally
				{
					isInternalComboUpdate = false;
				}

				// Because the list is bound to a copy, later measure edits show only after
				// SetSelectedMeasuresAndSelectIt rebinds it.
				MeasureList.ItemsSource = selectedValue.MeasureTargetList.ToArray();
				MeasureList.SelectedIndex = 0;
				MeasureList.Items.Refresh();
			}

			CompanyNameBox.Text = selectedCompanyName;
			CountLabel.Text = string.Format( StringTable.GetString234() , CompanyList.Items.Count );
			UpdateActionButtonStates();
		}

		/// <summary>
		/// Fills the measure name box and applies the stored voltage to the radios; the selected
		/// index must be valid in both the measure and voltage lists.
		/// </summary>
		private void MeasureList_SelectionChanged( object sender , SelectionChangedEventArgs e )
		{
			editContext = EditMode.Measure;

			// 선택한 측정대상 업데이트
			if ( MeasureList.SelectedIndex > -1 && selectedValue != null )
			{
				int idx = MeasureList.SelectedIndex;
				if ( idx < selectedValue.MeasureTargetList.Count && idx < selectedValue.UseVolTageList.Count )
				{
					object item = MeasureList.SelectedItem;
					if ( item != null )
					{
						// Setting the text raises MeasureNameBox_TextChanged, which re-evaluates
						// the buttons against the new pending value.
						MeasureNameBox.Text = selectedMeaName = item.ToString();

						string voltage = selectedValue.UseVolTageList[ idx ];
						ApplyKindLabelByVoltage( voltage );
					}
				}
			}

			UpdateActionButtonStates();
		}

		/// <summary>
		/// Stores the checked radio's label as the selected measure's voltage. When that measure is
		/// the one chosen in the main window, the label is also copied into its voltage text. The
		/// custom box is hidden first.
		/// </summary>
		private void KindRadio_Checked( object sender , RoutedEventArgs e )
		{
			RadioButton rb = sender as RadioButton;
			if ( rb == null )
				return;

			CustomUsageBox.Visibility = Visibility.Hidden;

			string selectedVoltage = rb.Content.ToString();
			// The write is skipped when the label equals the one last recorded on uncheck, or when
			// no valid measure row is selected.
			if ( selectedMeaUseKV != selectedVoltage && selectedValue != null && MeasureList.SelectedIndex >= 0 && MeasureList.SelectedIndex < selectedValue.UseVolTageList.Count )
			{
				selectedValue.UseVolTageList[ MeasureList.SelectedIndex ] = selectedVoltage;
				MainWindow main = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
				string mainSelected = main?.measureTargetBox.SelectedValue?.ToString();
				if ( !string.IsNullOrEmpty( mainSelected ) && selectedMeaName == mainSelected )
					main.voltageText.Text = selectedVoltage;
			}
		}

		/// <summary>
		/// Records the label of the radio being unchecked for the comparison in KindRadio_Checked.
		/// </summary>
		private void KindRadio_Unchecked( object sender , RoutedEventArgs e )
		{
			selectedMeaUseKV = ( (RadioButton)sender ).Content.ToString();
		}

		private void CustomRadio_Checked( object sender , RoutedEventArgs e )
		{
			// 직접입력 라디오 버튼이 선택되면 추가정보 텍스트를 보여줌
			if ( sender is RadioButton )
				CustomUsageBox.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Records the custom text as the last voltage label when the custom radio is left.
		/// </summary>
		private void CustomRadio_Unchecked( object sender , RoutedEventArgs e )
		{
			selectedMeaUseKV = CustomUsageBox.Text;
		}

		private void CustomUsageBox_TextChanged( object sender , TextChangedEventArgs e )
		{
			// 추가정보 텍스트의 내용이 변경될 때, 선택한 측정대상의 사용전압 업데이트
			string changedText = CustomUsageBox.Text;

			// Every keystroke writes straight into the voltage list while the box is shown, including
			// the text set programmatically by ApplyKindLabelByVoltage; clearing the hidden box for a
			// preset voltage leaves the stored value alone.
			if ( CustomUsageBox.Visibility == Visibility.Visible && selectedValue != null && MeasureList.SelectedIndex >= 0 && MeasureList.SelectedIndex < selectedValue.UseVolTageList.Count )
			{
				selectedValue.UseVolTageList[ MeasureList.SelectedIndex ] = changedText;
				MainWindow main = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
				string mainSelected = main?.measureTargetBox.SelectedValue?.ToString();
				if ( !string.IsNullOrEmpty( mainSelected ) && selectedMeaName == mainSelected )
					main.voltageText.Text = changedText;
			}
		}

		private void CustomUsageBox_PreviewLostKeyboardFocus( object sender , KeyboardFocusChangedEventArgs e )
		{
		}

		/// <summary>
		/// Any change to this box puts the buttons in company mode, so the shared buttons act on
		/// companies while it is edited.
		/// </summary>
		private void CompanyNameBox_TextChanged( object sender , TextChangedEventArgs e )
		{
			newName = CompanyNameBox.Text;//신규 이름을 추가하는 텍스트 박스의 값을 이름으로 저장
			editContext = EditMode.Company;
			UpdateActionButtonStates();
		}

		private void MeasureNameBox_TextChanged( object sender , TextChangedEventArgs e )
		{
			newMeasureName = MeasureNameBox.Text;//신규 이름을 추가하는 텍스트 박스의 값을 이름으로 저장
			editContext = EditMode.Measure;
			UpdateActionButtonStates();
		}

		/// <summary>
		/// Focus on either list shows the action buttons and picks the mode by the list's name: the
		/// GetString235 name means Measure, and any other list means Company.
		/// </summary>
		private void List_PreviewGotKeyboardFocus( object sender , KeyboardFocusChangedEventArgs e )
		{
			ListBox focusedListBox = sender as ListBox;
			if ( focusedListBox != null )
			{
				focusContext = focusedListBox?.Name;
				editContext = focusedListBox?.Name == StringTable.GetString235() ? EditMode.Measure : EditMode.Company;
			}

			ActionPanel.Visibility = Visibility.Visible;
			DeleteButton.Visibility = Visibility.Visible;
			MoveUpButton.Visibility = Visibility.Visible;
			MoveDownButton.Visibility = Visibility.Visible;

			UpdateListFocusVisual();
			UpdateActionButtonStates();
		}

		/// <summary>
		/// A name box named GetString236 selects Measure mode; any other name box selects Company
		/// mode.
		/// </summary>
		private void NameBox_PreviewGotKeyboardFocus( object sender , KeyboardFocusChangedEventArgs e )
		{
			TextBox focusedTextBox = sender as TextBox;
			if ( focusedTextBox != null )
			{
				focusContext = focusedTextBox?.Name;
				editContext = focusedTextBox?.Name == StringTable.GetString236() ? EditMode.Measure : EditMode.Company;
			}

			ActionPanel.Visibility = Visibility.Visible;
			DeleteButton.Visibility = Visibility.Visible;
			MoveUpButton.Visibility = Visibility.Visible;
			MoveDownButton.Visibility = Visibility.Visible;
			UpdateListFocusVisual();
			UpdateActionButtonStates();
		}

		/// <summary>
		/// Focus entering a grid records its name for the highlight and hides the action panel;
		/// editContext is left unchanged.
		/// </summary>
		private void Grid_PreviewGotKeyboardFocus( object sender , KeyboardFocusChangedEventArgs e )
		{
			Grid focusedGrid = sender as Grid;
			if ( focusedGrid != null )
				focusContext = focusedGrid?.Name;

			ActionPanel.Visibility = Visibility.Hidden;
			UpdateListFocusVisual();
		}

		/// <summary>
		/// Highlights one border in light blue by focusContext: the company controls, the measure
		/// controls, the GetString239 name or the GetString240 name. Any other name leaves all four
		/// borders plain.
		/// </summary>
		private void UpdateListFocusVisual()
		{
			if ( focusContext == StringTable.GetString237() || focusContext == StringTable.GetString238() )
			{
				CompanyBorder.Background = Brushes.LightBlue;
				MeasureBorder.Background = Brushes.WhiteSmoke;
				KindBorder.Background = Brushes.WhiteSmoke;
				ComboBorder.Background = Brushes.WhiteSmoke;
			}
			else if ( focusContext == StringTable.GetString235() || focusContext == StringTable.GetString236() )
			{
				CompanyBorder.Background = Brushes.WhiteSmoke;
				MeasureBorder.Background = Brushes.LightBlue;
				KindBorder.Background = Brushes.WhiteSmoke;
				ComboBorder.Background = Brushes.WhiteSmoke;
			}
			else if ( focusContext == StringTable.GetString239() )
			{
				CompanyBorder.Background = Brushes.WhiteSmoke;
				MeasureBorder.Background = Brushes.WhiteSmoke;
				KindBorder.Background = Brushes.LightBlue;
				ComboBorder.Background = Brushes.WhiteSmoke;
			}
			else if ( focusContext == StringTable.GetString240() )
			{
				CompanyBorder.Background = Brushes.WhiteSmoke;
				MeasureBorder.Background = Brushes.WhiteSmoke;
				KindBorder.Background = Brushes.WhiteSmoke;
				ComboBorder.Background = Brushes.LightBlue;
			}
			else
			{
				CompanyBorder.Background = Brushes.WhiteSmoke;
				MeasureBorder.Background = Brushes.WhiteSmoke;
				KindBorder.Background = Brushes.WhiteSmoke;
				ComboBorder.Background = Brushes.WhiteSmoke;
			}
		}

		/// <summary>
		/// Enables the shared buttons from the current mode's name box, selection and item count.
		/// The comparison trims and ignores case, so changing "Plant" to "plant " keeps Confirm
		/// off. The duplicate scan covers every entry, the selected one too, so Add and Confirm are
		/// off whenever the typed name exists. Delete needs at least two items so a list never
		/// empties. With 3 items and index 2 selected, Up is on and Down is off.
		/// </summary>
		private void UpdateActionButtonStates()
		{
			// The null check covers calls made before the buttons are created.
			if ( ConfirmButton == null || AddButton == null || DeleteButton == null || MoveUpButton == null || MoveDownButton == null )
				return;

			bool editingCompany = editContext == EditMode.Company;
			string pendingValue = GetTrimmedText( editingCompany ? CompanyNameBox.Text : MeasureNameBox.Text );
			string currentValue = GetTrimmedText( editingCompany ? selectedCompanyName : selectedMeaName );
			int selectedIndex = editingCompany ? CompanyList.SelectedIndex : MeasureList.SelectedIndex;
			int itemCount = editingCompany ? CompanyList.Items.Count : MeasureList.Items.Count;
			bool hasSelection = selectedIndex >= 0;
			bool hasNewValue = !string.IsNullOrWhiteSpace( pendingValue );
			bool canEditSelected = hasNewValue && !string.Equals( pendingValue , currentValue , StringComparison.OrdinalIgnoreCase );
			bool hasDuplicate = editingCompany
				? targetDic != null && targetDic.Keys.Any( key => string.Equals( GetTrimmedText( key ) , pendingValue , StringComparison.OrdinalIgnoreCase ) )
				: selectedValue != null && selectedValue.MeasureTargetList != null && selectedValue.MeasureTargetList.Any( item => string.Equals( GetTrimmedText( item ) , pendingValue , StringComparison.OrdinalIgnoreCase ) );

			ConfirmButton.IsEnabled = hasSelection && canEditSelected && !hasDuplicate;
			AddButton.IsEnabled = hasNewValue && !hasDuplicate;
			DeleteButton.IsEnabled = hasSelection && itemCount > 1;
			MoveUpButton.IsEnabled = hasSelection && selectedIndex > 0;
			MoveDownButton.IsEnabled = hasSelection && selectedIndex >= 0 && selectedIndex < itemCount - 1;
		}

		private static string GetTrimmedText( string value )
		{
			return ( value ?? string.Empty ).Trim();
		}

		/// <summary>
		/// Clearing ItemsSource first makes the list re-read the array even when a rename edited
		/// the same instance in place. The index is clamped into range, so 7 with 5 names selects
		/// 4. The main company box and the buttons are then refreshed.
		/// </summary>
		private void SetSelectedListsAndSelectIt( int selectIdx )
		{
			CompanyList.ItemsSource = null;
			CompanyList.ItemsSource = targetNameArray;
			if ( targetNameArray != null && targetNameArray.Length != 0 )
				CompanyList.SelectedIndex = Math.Max( 0 , Math.Min( selectIdx , targetNameArray.Length - 1 ) );

			SyncMainCompanyBox();
			UpdateActionButtonStates();
		}

		/// <summary>
		/// Rebinds the measure list to a fresh copy of the selected company's measures, clamps the
		/// selection the same way and syncs the main measure box. Does nothing without a selected
		/// company.
		/// </summary>
		private void SetSelectedMeasuresAndSelectIt( int selectIdx )
		{
			if ( selectedValue == null )
				return;

			MeasureList.ItemsSource = null;
			MeasureList.ItemsSource = selectedValue.MeasureTargetList.ToArray();
			if ( selectedValue.MeasureTargetList.Count > 0 )
				MeasureList.SelectedIndex = Math.Max( 0 , Math.Min( selectIdx , selectedValue.MeasureTargetList.Count - 1 ) );

			SyncMainMeasureBox();
			UpdateActionButtonStates();
		}

		/// <summary>
		/// Gives the main window's company box the same order. It selects this window's selection,
		/// or the configured index when nothing is selected, clamped to the list.
		/// </summary>
		private void SyncMainCompanyBox()
		{
			MainWindow main = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
			if ( main == null )
				return;

			int selectIdx = CompanyList.SelectedIndex >= 0 ? CompanyList.SelectedIndex : VGlobal.tCFG.SelectTargetCompanyNameIndex;
			main.companyBox.ItemsSource = null;
			main.companyBox.ItemsSource = targetNameArray;
			if ( targetNameArray != null && targetNameArray.Length != 0 )
				main.companyBox.SelectedIndex = Math.Max( 0 , Math.Min( selectIdx , targetNameArray.Length - 1 ) );
		}

		/// <summary>
		/// Rebinds the main measure box to a copy of the selected company's measures. It keeps its
		/// previous choice if that name still exists, and otherwise selects the first.
		/// </summary>
		private void SyncMainMeasureBox()
		{
			MainWindow main = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
			if ( main == null || selectedValue == null )
				return;

			string prevMainMeasure = main.measureTargetBox.SelectedValue?.ToString();
			main.measureTargetBox.ItemsSource = null;
			main.measureTargetBox.ItemsSource = selectedValue.MeasureTargetList.ToArray();

			if ( !string.IsNullOrEmpty( prevMainMeasure ) && selectedValue.MeasureTargetList.Contains( prevMainMeasure ) )
			{
				main.measureTargetBox.SelectedValue = prevMainMeasure;
				return;
			}

			if ( selectedValue.MeasureTargetList.Count > 0 )
				main.measureTargetBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Creates a record with the default kinds and twenty measures paired with twenty voltages.
		/// The first seven measures are the names DefaultMeasureUseVoltage maps to GetString57, so
		/// the pairs agree with it. The new record becomes selectedValue. Dictionary.Add throws on
		/// an existing key, and the caller's trimmed, case-insensitive check rules that out first.
		/// </summary>
		private void AddCompanyEntry( string companyName = "수용가명없음" )
		{
			TargetCompany targetCompany = new TargetCompany
			{
				Name = companyName ,
				KindList = new List< string >
				{
					StringTable.GetString28() ,
					StringTable.GetString29() ,
					StringTable.GetString30() ,
					StringTable.GetString31()
				} ,
				MeasureTargetList = new List< string >
				{
					StringTable.GetString51() ,
					StringTable.GetString32() ,
					StringTable.GetString52() ,
					StringTable.GetString54() ,
					StringTable.GetString53() ,
					StringTable.GetString55() ,
					StringTable.GetString56() ,
					StringTable.GetString241() ,
					StringTable.GetString242() ,
					StringTable.GetString243() ,
					StringTable.GetString244() ,
					StringTable.GetString245() ,
					StringTable.GetString246() ,
					StringTable.GetString247() ,
					StringTable.GetString248() ,
					StringTable.GetString249() ,
					StringTable.GetString250() ,
					StringTable.GetString251() ,
					StringTable.GetString252() ,
					StringTable.GetString253()
				} ,
				UseVolTageList = new List< string >
				{
					StringTable.GetString57() ,
					StringTable.GetString57() ,
					StringTable.GetString57() ,
					StringTable.GetString57() ,
					StringTable.GetString57() ,
					StringTable.GetString57() ,
					StringTable.GetString57() ,
					StringTable.GetString58() ,
					StringTable.GetString58() ,
					StringTable.GetString58() ,
					StringTable.GetString58() ,
					StringTable.GetString58() ,
					StringTable.GetString58() ,
					StringTable.GetString58() ,
					StringTable.GetString58() ,
					StringTable.GetString58() ,
					StringTable.GetString58() ,
					StringTable.GetString58() ,
					StringTable.GetString58() ,
					StringTable.GetString58()
				}
			};

			targetDic.Add( companyName , targetCompany );
			selectedValue = targetCompany;
		}

		/// <summary>
		/// Appends the measure with a GetString57 voltage whatever its name, so both lists stay the
		/// same length; the dictionary slot is set to the same record.
		/// </summary>
		private void AddDefaultMeasureForSelectedCompany( string measureName = "새로운측정대상" )
		{
			selectedValue.MeasureTargetList.Add( measureName );
			selectedValue.UseVolTageList.Add( StringTable.GetString57() );
			targetDic[ selectedValue.Name ] = selectedValue;
		}

		/// <summary>
		/// This dispatcher and the three below route a button to its company or measure version by
		/// editContext.
		/// </summary>
		private void CommitNameChange()
		{
			if ( editContext == EditMode.Company )
				CommitNameChange_Company();
			else
				CommitNameChange_MeasureTarget();
		}

		private void CommitNameAdd()
		{
			if ( editContext == EditMode.Company )
				CommitNameAdd_Company();
			else
				CommitNameAdd_MeasureTarget();
		}

		private void CommitNameDelete()
		{
			if ( editContext == EditMode.Company )
				CommitNameDelete_Company();
			else
				CommitNameDelete_MeasureTarget();
		}

		private void CommitNameMove( int direction )
		{
			if ( editContext == EditMode.Company )
				CommitNameMove_Company( direction );
			else
				CommitNameMove_MeasureTarget( direction );
		}

		/// <summary>
		/// Renames the selected company. Nothing happens without a selection, with a blank name, or
		/// when only case or outer spaces differ. A name matching any trimmed key, ignoring case,
		/// shows a message instead. Otherwise the key, the order slot, the record's Name, the
		/// tracked name and the configured index and value are updated before rebinding.
		/// </summary>
		private void CommitNameChange_Company()
		{
			int selectedIdx = CompanyList.SelectedIndex;
			string oldName = GetTrimmedText( selectedCompanyName );
			string newNameTrimmed = GetTrimmedText( CompanyNameBox.Text );

			if ( selectedIdx < 0 || string.IsNullOrWhiteSpace( newNameTrimmed ) || string.Equals( oldName , newNameTrimmed , StringComparison.OrdinalIgnoreCase ) )
			{
				UpdateActionButtonStates();
				return;
			}

			if ( targetDic.Keys.Any( key => string.Equals( GetTrimmedText( key ) , newNameTrimmed , StringComparison.OrdinalIgnoreCase ) ) )
			{
				System.Windows.MessageBox.Show( StringTable.GetString254() );
				UpdateActionButtonStates();
				return;
			}

			// The lookup just below expects the record to be found under the new name once this
			// returns.
			targetDic.ChangeKey( oldName , newNameTrimmed );
			targetNameArray[ selectedIdx ] = newNameTrimmed;

			selectedValue = targetDic[ newNameTrimmed ];
			selectedValue.Name = newNameTrimmed;
			selectedCompanyName = newNameTrimmed;
			VGlobal.tCFG.SelectTargetCompanyNameIndex = selectedIdx;
			VGlobal.tCFG.SelectTargetCompanyValue = selectedValue;

			SetSelectedListsAndSelectIt( selectedIdx );
			CompanyList.Focus();
		}

		/// <summary>
		/// Renames the selected measure in place with the same checks as the company rename; its
		/// voltage stays at the same index, so the pair is kept.
		/// </summary>
		private void CommitNameChange_MeasureTarget()
		{
			int selectedIdx = MeasureList.SelectedIndex;
			string oldMeaName = GetTrimmedText( selectedMeaName );
			string newMeaNameTrimmed = GetTrimmedText( MeasureNameBox.Text );

			if ( selectedValue == null || selectedIdx < 0 || string.IsNullOrWhiteSpace( newMeaNameTrimmed ) || string.Equals( oldMeaName , newMeaNameTrimmed , StringComparison.OrdinalIgnoreCase ) )
			{
				UpdateActionButtonStates();
				return;
			}

			if ( selectedValue.MeasureTargetList.Any( item => string.Equals( GetTrimmedText( item ) , newMeaNameTrimmed , StringComparison.OrdinalIgnoreCase ) ) )
			{
				System.Windows.MessageBox.Show( StringTable.GetString255() );
				UpdateActionButtonStates();
				return;
			}

			selectedValue.MeasureTargetList[ selectedIdx ] = newMeaNameTrimmed;
			selectedMeaName = newMeaNameTrimmed;
			SetSelectedMeasuresAndSelectIt( selectedIdx );
			MeasureList.Focus();
		}

		/// <summary>
		/// Appends a new company at the end of the order and selects it; blank and duplicate names
		/// show a message instead. The configured index and value point at the new company.
		/// </summary>
		private void CommitNameAdd_Company()
		{
			string newEditName = GetTrimmedText( CompanyNameBox.Text );
			if ( string.IsNullOrWhiteSpace( newEditName ) )
			{
				System.Windows.MessageBox.Show( StringTable.GetString256() );
				UpdateActionButtonStates();
				return;
			}

			if ( targetDic.Keys.Any( key => string.Equals( GetTrimmedText( key ) , newEditName , StringComparison.OrdinalIgnoreCase ) ) )
			{
				System.Windows.MessageBox.Show( StringTable.GetString254() );
				UpdateActionButtonStates();
				return;
			}

			AddCompanyEntry( newEditName );
			List< string > targetNameList = targetNameArray.ToList();
			targetNameList.Add( newEditName );
			targetNameArray = targetNameList.ToArray();

			int selectIdx = targetNameArray.Length - 1;
			selectedCompanyName = newEditName;
			VGlobal.tCFG.SelectTargetCompanyNameIndex = selectIdx;
			VGlobal.tCFG.SelectTargetCompanyValue = selectedValue;

			SetSelectedListsAndSelectIt( selectIdx );
			CompanyList.Focus();
		}

		/// <summary>
		/// Appends a measure to the selected company and selects it; a missing company or blank
		/// name shows one message, and a duplicate shows another.
		/// </summary>
		private void CommitNameAdd_MeasureTarget()
		{
			string newMeaName = GetTrimmedText( MeasureNameBox.Text );
			if ( selectedValue == null || string.IsNullOrWhiteSpace( newMeaName ) )
			{
				System.Windows.MessageBox.Show( StringTable.GetString257() );
				UpdateActionButtonStates();
				return;
			}

			if ( selectedValue.MeasureTargetList.Any( item => string.Equals( GetTrimmedText( item ) , newMeaName , StringComparison.OrdinalIgnoreCase ) ) )
			{
				System.Windows.MessageBox.Show( StringTable.GetString255() );
				UpdateActionButtonStates();
				return;
			}

			AddDefaultMeasureForSelectedCompany( newMeaName );

			int selectIdx = selectedValue.MeasureTargetList.Count - 1;
			selectedMeaName = newMeaName;
			SetSelectedMeasuresAndSelectIt( selectIdx );
			MeasureList.Focus();
		}

		/// <summary>
		/// Removes the selected company from both the dictionary and the order, but never the last
		/// one. The selection keeps its position or moves to the new last item, so deleting index 4
		/// of 5 leaves 4 names and selects 3.
		/// </summary>
		private void CommitNameDelete_Company()
		{
			int selectedIdx = CompanyList.SelectedIndex;
			if ( targetNameArray == null || targetNameArray.Length <= 1 || selectedIdx < 0 )
			{
				UpdateActionButtonStates();
				return;
			}

			string targetName = CompanyList.SelectedItem?.ToString();
			if ( string.IsNullOrWhiteSpace( targetName ) )
			{
				UpdateActionButtonStates();
				return;
			}

			targetDic.Remove( targetName );
			List< string > nameList = targetNameArray.ToList();
			nameList.RemoveAt( selectedIdx );
			targetNameArray = nameList.ToArray();

			int selectIdx = Math.Max( 0 , Math.Min( selectedIdx , targetNameArray.Length - 1 ) );
			selectedValue = targetDic[ targetNameArray[ selectIdx ] ];
			selectedCompanyName = selectedValue.Name;
			VGlobal.tCFG.SelectTargetCompanyNameIndex = selectIdx;
			VGlobal.tCFG.SelectTargetCompanyValue = selectedValue;

			SetSelectedListsAndSelectIt( selectIdx );
			CompanyList.Focus();
		}

		/// <summary>
		/// Removes the selected measure and the voltage at the same index, keeping at least one
		/// measure, and clamps the selection to the shorter list.
		/// </summary>
		private void CommitNameDelete_MeasureTarget()
		{
			int selectedIdx = MeasureList.SelectedIndex;
			if ( selectedValue == null || selectedValue.MeasureTargetList.Count <= 1 || selectedIdx < 0 )
			{
				UpdateActionButtonStates();
				return;
			}

			selectedValue.MeasureTargetList.RemoveAt( selectedIdx );
			if ( selectedIdx < selectedValue.UseVolTageList.Count )
				selectedValue.UseVolTageList.RemoveAt( selectedIdx );

			int selectIdx = Math.Max( 0 , Math.Min( selectedIdx , selectedValue.MeasureTargetList.Count - 1 ) );
			SetSelectedMeasuresAndSelectIt( selectIdx );
			MeasureList.Focus();
		}

		/// <summary>
		/// Swaps the selected company with its neighbour in the given direction (-1 up, +1 down)
		/// and keeps it selected; moves past either end do nothing. The record itself is not
		/// changed.
		/// </summary>
		private void CommitNameMove_Company( int direction )
		{
			int selectedIdx = CompanyList.SelectedIndex;
			int targetIdx = selectedIdx + direction;

			if ( targetNameArray == null || selectedIdx < 0 || targetIdx < 0 || targetIdx >= targetNameArray.Length )
			{
				UpdateActionButtonStates();
				return;
			}

			MoveItemInTargetNameArray( selectedIdx , targetIdx );
			VGlobal.tCFG.SelectTargetCompanyNameIndex = targetIdx;

			SetSelectedListsAndSelectIt( targetIdx );
			CompanyList.Focus();
		}

		/// <summary>
		/// Same for measures; MoveMeasureInSelectedValue moves the voltage as well, so each pair
		/// stays aligned.
		/// </summary>
		private void CommitNameMove_MeasureTarget( int direction )
		{
			int selectedIdx = MeasureList.SelectedIndex;
			int targetIdx = selectedIdx + direction;

			if ( selectedValue == null || selectedIdx < 0 || targetIdx < 0 || targetIdx >= selectedValue.MeasureTargetList.Count )
			{
				UpdateActionButtonStates();
				return;
			}

			MoveMeasureInSelectedValue( selectedIdx , targetIdx );
			SetSelectedMeasuresAndSelectIt( targetIdx );
			MeasureList.Focus();
		}

		private void btn_change_Click( object sender , RoutedEventArgs e )
		{
			CommitNameChange();
		}

		private void btn_Add_Click( object sender , RoutedEventArgs e )
		{
			CommitNameAdd();
		}

		private void btn_del_Click( object sender , RoutedEventArgs e )
		{
			CommitNameDelete();
		}

		private void btn_up_Click( object sender , RoutedEventArgs e )
		{
			CommitNameMove( -1 );
		}

		private void btn_down_Click( object sender , RoutedEventArgs e )
		{
			CommitNameMove( 1 );
		}

		/// <summary>
		/// Removes and then inserts at the target index; for neighbours this is a swap, so moving
		/// index 2 to 1 turns [a,b,c] into [a,c,b].
		/// </summary>
		private void MoveItemInTargetNameArray( int fromIdx , int toIdx )
		{
			List< string > nameList = targetNameArray.ToList();
			int count = nameList.Count;
			if ( fromIdx < 0 || toIdx < 0 || fromIdx >= count || toIdx >= count )
				return;

			string item = nameList[ fromIdx ];
			nameList.RemoveAt( fromIdx );
			nameList.Insert( toIdx , item );
			targetNameArray = nameList.ToArray();
		}

		/// <summary>
		/// Applies the same remove and insert to both lists so each measure keeps its voltage; the
		/// voltage list must hold an entry at fromIdx.
		/// </summary>
		private void MoveMeasureInSelectedValue( int fromIdx , int toIdx )
		{
			if ( fromIdx < 0 || toIdx < 0 || fromIdx >= selectedValue.MeasureTargetList.Count || toIdx >= selectedValue.MeasureTargetList.Count )
				return;

			string item = selectedValue.MeasureTargetList[ fromIdx ];
			selectedValue.MeasureTargetList.RemoveAt( fromIdx );
			selectedValue.MeasureTargetList.Insert( toIdx , item );

			string useVol = selectedValue.UseVolTageList[ fromIdx ];
			selectedValue.UseVolTageList.RemoveAt( fromIdx );
			selectedValue.UseVolTageList.Insert( toIdx , useVol );
		}

		/// <summary>
		/// When the first kind changes, the other three are set to the values three, six and nine
		/// steps later on a 1 to 12 cycle. All four are then stored in the company's KindList. The
		/// first combo's text must parse as an integer once the GetString233 suffix is replaced, or
		/// nothing changes.
		/// </summary>
		private void KindCombo_SelectionChanged( object sender , SelectionChangedEventArgs e )
		{
			if ( isInternalComboUpdate )
				return;

			if ( CompanyList.SelectedValue == null )
				return;

			if ( FirstKindCombo.SelectedValue == null )
				return;

			int firstKind;
			if ( !int.TryParse( FirstKindCombo.SelectedValue.ToString().Replace( StringTable.GetString233() , StringTable.GetString96() ) , out firstKind ) )
				return;

			int secondKind = firstKind + 3;
			int thirdKind = firstKind + 6;
			int fourthKind = firstKind + 9;

			// (n - 1) % 12 + 1 wraps into 1..12; a first kind of 11 gives 14, 17 and 20, which
			// become 2, 5 and 8.
			secondKind = ( secondKind - 1 ) % 12 + 1;
			thirdKind = ( thirdKind - 1 ) % 12 + 1;
			fourthKind = ( fourthKind - 1 ) % 12 + 1;

			// The guard keeps the three assignments below from entering these handlers again.
			isInternalComboUpdate = true;
			try
			{
				SecondKindCombo.SelectedValue = string.Format( StringTable.GetString261() , secondKind );
				ThirdKindCombo.SelectedValue = string.Format( StringTable.GetString261() , thirdKind );
				FourthKindCombo.SelectedValue = string.Format( StringTable.GetString261() , fourthKind );

				string selectedCompany = CompanyList.SelectedValue.ToString();
				if ( targetDic != null && targetDic.ContainsKey( selectedCompany ) )
				{
					targetDic[ selectedCompany ].KindList = new List< string >
					{
						string.Format( StringTable.GetString206() , firstKind ),
						string.Format( StringTable.GetString206() , secondKind ),
						string.Format( StringTable.GetString206() , thirdKind ),
						string.Format( StringTable.GetString206() , fourthKind )
					};
				}
			}
			catch ( Exception )
			{
				return;
			}
			finally
			{
				isInternalComboUpdate = false;
			}
		}

		/// <summary>
		/// Stores the four combos' texts, with the suffix replaced, as the company's kinds; if any
		/// combo is unset, KindList stays as it was.
		/// </summary>
		private void KindCombo2_SelectionChanged( object sender , SelectionChangedEventArgs e )
		{
			if ( isInternalComboUpdate )
				return;

			if ( CompanyList.SelectedValue == null )
				return;

			if ( FirstKindCombo.SelectedValue == null )
				return;

			string kind1 = FirstKindCombo.SelectedValue.ToString().Replace( StringTable.GetString233() , StringTable.GetString96() );

			if ( SecondKindCombo.SelectedValue == null )
				return;

			string kind2 = SecondKindCombo.SelectedValue.ToString().Replace( StringTable.GetString233() , StringTable.GetString96() );

			if ( ThirdKindCombo.SelectedValue == null )
				return;

			string kind3 = ThirdKindCombo.SelectedValue.ToString().Replace( StringTable.GetString233() , StringTable.GetString96() );

			if ( FourthKindCombo.SelectedValue == null )
				return;

			string kind4 = FourthKindCombo.SelectedValue.ToString().Replace( StringTable.GetString233() , StringTable.GetString96() );

			string selectedCompany = CompanyList.SelectedValue.ToString();
			if ( targetDic != null && targetDic.ContainsKey( selectedCompany ) )
			{
				targetDic[ selectedCompany ].KindList = new List< string > { kind1 , kind2 , kind3 , kind4 };
			}
		}

		private void btnOK_Click( object sender , RoutedEventArgs e )
		{
			// 새로 만든 업체 이름 배열 등은 닫힐 때 설정에 넣으므로, 저장 전에 먼저 넣는다
			CustomerDataEdit_Closed( sender , e );
			if ( GDflag )
				AppConfigManager.SaveConfiguration();
			else
				AppConfigManager.SaveConfiguration();

			DialogResult = true; // ShowDialog이 true를 돌려주고 창이 닫힌다
		}

		/// <summary>
		/// Writes the dictionary, order and selected record back to configuration. The global
		/// measure list becomes a copy of the selected company's measures, or empty when it has
		/// none. Null fields leave the configured values as they were.
		/// </summary>
		private void CustomerDataEdit_Closed( object sender , EventArgs e )
		{
			if ( targetDic != null )
				VGlobal.tCFG.TargetCompanyDic = targetDic;

			if ( selectedValue != null )
			{
				VGlobal.tCFG.SelectTargetCompanyValue = selectedValue;
				VGlobal.tCFG.MeasureTargetList = selectedValue.MeasureTargetList != null ? selectedValue.MeasureTargetList.ToArray() : new string[ 0 ];
			}

			if ( targetNameArray != null )
				VGlobal.tCFG.TargetCompanyNameList = targetNameArray;
		}
		#endregion
	}
}
