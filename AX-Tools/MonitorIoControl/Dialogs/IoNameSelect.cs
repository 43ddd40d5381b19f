/*
 * Lets the user pick I/O signals from a localized list whose rows come from a two-column name
 * table chosen by driver type, with some rows switched to their alternative name depending on
 * driver type and label parameters. The initial selection comes from a bitmask where bit i selects
 * row i: either a default for the driver family or one saved in an IoNameSelectInfo. Each
 * selection change rebuilds a second list of picked signals in table order, capped at
 * MaxSelectBit. After OK, GetIoNameSelectInfo turns that list back into a bitmask plus the
 * normal/real radio choice.
 */
using ResourceManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MonitorIoControl.Dialogs
{
	/// <summary>
	/// IoNameSelect.xaml 的相互作用邏輯
	/// </summary>
	public partial class IoNameSelect : Window
	{
		/// <summary>
		/// Default selection mask for non-AXD tables; bit i selects row i.
		/// </summary>
		static public readonly ulong InitSelectBit = 0x01C3FBEF;
		static public readonly int MaxSelectBit = 21;  //0bitから20bま
		static public readonly int MaxBit = 32;

		/// <summary>
		/// Default selection mask for AXD tables, read the same way.
		/// </summary>
		static public readonly ulong InitAxdSelectBit = 0xBE01BFE3;
		/// <summary>
		/// Number of bits GetIoNameSelectInfo encodes, for both driver families.
		/// </summary>
		static public readonly int MaxAxdBit = 36;

		private readonly string AppName = string.Empty;

		private ResourceManager.ResourceManager _resource = null;
		private string _dType = null;
		private ValrivelCommLibrary.ValrivelComm _valrivel = null;
		/// <summary>
		/// Both lists show Signal.Name and use Signal.Id as their selected value.
		/// </summary>
		private readonly string _displayPath = "Name";
		private readonly string _selectedPath = "Id";
		private ObservableCollection<Signal> _signal = null;
		private ObservableCollection<Signal> _select = new ObservableCollection<Signal>();

		Dictionary<int, string> _ioLabelParam;

		private IoNameSelect(string dType, ResourceManager.ResourceManager resource)
		{
			InitializeComponent();

			this._resource = resource;
			this.AppName = this._resource.getLanguage("RES_ID_APPNAME");
			this._valrivel = this._resource.ValrivelComm;
			this._dType = dType;

			InitSelectionBox();
		}
		/// <summary>
		/// SetSelectionBox must run before the initial selection, because SetSelectedItem reads the
		/// ItemsSource it assigns.
		/// </summary>
		public IoNameSelect(string dType, ResourceManager.ResourceManager resource, Dictionary<int, string> ioLabelParam) : this(dType, resource)
		{
			this._ioLabelParam = ioLabelParam;

			SetSelectionBox();

			var isAxd = DriverTypeManager.IsAXDDriver(this._dType);
			this.SetIniSelectedItem(isAxd);

			this.selectionBox.Focus();
		}

		public void SetIniSelectedItem(bool isAxd)
		{
			if (isAxd)
			{
				SetSelectedItem(InitAxdSelectBit);
			}
			else
			{
				SetSelectedItem(InitSelectBit);
			}
		}

		/// <summary>
		/// Restores an earlier choice: the saved bitmask reselects rows and IsNomal picks the radio
		/// button.
		/// </summary>
		public IoNameSelect(string dType, ResourceManager.ResourceManager resource, Dictionary<int, string> ioLabelParam, IoNameSelectInfo selectInfo) : this(dType, resource)
		{
			this._ioLabelParam = ioLabelParam;

			SetSelectionBox();

			this.SetSelectedItem(selectInfo.SelectBit);
			this.selectionBox.Focus();

			if (selectInfo.IsNomal)
			{
				this.NomalRadio.IsChecked = true;
			}
			else
			{
				this.RealRadio.IsChecked = true;
			}

		}

		private void InitSelectionBox()
		{
			this.selectionBox.DisplayMemberPath = this._displayPath;
			this.selectionBox.SelectedValuePath = this._selectedPath;
			this.selectItemBox.DisplayMemberPath = this._displayPath;
			this.selectItemBox.SelectedValuePath = this._selectedPath;
		}
		/// <summary>
		/// Builds one Signal per table row from column 0, with Id set to the row index so it
		/// matches the bit position used in the masks.
		/// </summary>
		private void SetSelectionBox()
		{

			this._signal = new ObservableCollection<Signal>();

			var isAxd = DriverTypeManager.IsAXDDriver(this._dType);

			string[,] nameArray;
			if (isAxd)
			{
				nameArray = IoName.IoAxdNameArray;
			}
			else
			{
				nameArray = IoName.IoNameArray;
			}
			for (int i = 0; i < nameArray.GetLength(0); i++)
			{
				this._signal.Add(new Signal { Id = i, Name = this._resource.getLanguage(nameArray[i, 0]) });
			}

			// Column 1 of the table holds the alternative name key used for the switched rows
			// below.
			int index = 1;

			//セット値入力完了
			int labelIndex = 4;
			bool isdriver = ChkDriver(this._dType);

			if (null != this._ioLabelParam)
			{
				// When parameters are given, key 36 must exist or the dictionary indexer throws;
				// this is the only key read for non-driver types.
				string str = this._ioLabelParam[36];

				// Row 4 switches for driver types on "3", "4" or "5" and for other types only on
				// "3"; row 5 switches only for driver types on "4" or "5".
				if (isdriver)
				{
					//WRITE＞３（書込み完了）
					if (str == "3" || str == "4" || str == "5")
					{
						this._signal[labelIndex].Name = this._resource.getLanguage(nameArray[labelIndex, index]);
					}
				}
				else
				{
					//WRITE＞３（書込み完了）
					if (str == "3")
					{
						this._signal[labelIndex].Name = this._resource.getLanguage(nameArray[labelIndex, index]);
					}
				}

				labelIndex = 5;

				if (isdriver)
				{
					//WRITE＞４、WRITE－＞４（書き込み完了／終了検出）
					if (str == "4" || str == "5")
					{
						this._signal[labelIndex].Name = this._resource.getLanguage(nameArray[labelIndex, index]);
					}
				}
			}

			//初期化OK＋
			labelIndex = 9;
			// Rows 9 and 10 always switch for non-driver types; for driver types they switch only
			// when key 52 or 53 is "1", and with no parameters they keep their column 0 name.
			if (isdriver == true && null != this._ioLabelParam)
			{
				if (this._ioLabelParam[52] == "1")
				{
					this._signal[labelIndex].Name = this._resource.getLanguage(nameArray[labelIndex, index]);
				}
			}
			else if (isdriver == false)
			{
				this._signal[labelIndex].Name = this._resource.getLanguage(nameArray[labelIndex, index]);
			}

			//初期化OK－
			labelIndex = 10;
			if (isdriver == true && null != this._ioLabelParam)
			{
				if (this._ioLabelParam[53] == "1")
				{
					this._signal[labelIndex].Name = this._resource.getLanguage(nameArray[labelIndex, index]);
				}
			}
			else if (isdriver == false)
			{
				this._signal[labelIndex].Name = this._resource.getLanguage(nameArray[labelIndex, index]);
			}

			//初期化完了
			labelIndex = 11;
			if (isdriver == true && null != this._ioLabelParam && this._ioLabelParam[54] == "1")
			{
				this._signal[labelIndex].Name = this._resource.getLanguage(nameArray[labelIndex, index]);
			}

			//Z自動校正氏理完了
			int labelAfterExitNoSuHosei = 0;
			// AXD tables have three extra rows before this block, so rows 27–29 become rows 30–32.
			if (isAxd)
			{
				labelAfterExitNoSuHosei = 3;
			}
			labelIndex = 27 + labelAfterExitNoSuHosei;
			if (isdriver == true && null != this._ioLabelParam && this._ioLabelParam[56] == "1")
			{
				this._signal[labelIndex].Name = this._resource.getLanguage(nameArray[labelIndex, index]);
			}

			//10µm出力完了
			labelIndex = 28 + labelAfterExitNoSuHosei;
			if (isdriver == true && null != this._ioLabelParam && this._ioLabelParam[57] == "1")
			{
				this._signal[labelIndex].Name = this._resource.getLanguage(nameArray[labelIndex, index]);
			}

			//レーザ光軸ズレ補正終了
			labelIndex = 29 + labelAfterExitNoSuHosei;
			if (isdriver == true && null != this._ioLabelParam)
			{
				// This row switches on "11", not "1" like its neighbours.
				if (this._ioLabelParam[58] == "11")
				{
					this._signal[labelIndex].Name = this._resource.getLanguage(nameArray[labelIndex, index]);
				}
			}
			else if (isdriver == false)
			{
				this._signal[labelIndex].Name = this._resource.getLanguage(nameArray[labelIndex, index]);
			}

			this.selectionBox.ItemsSource = this._signal;

		}

		/// <summary>
		/// Selects row i when bit i of initSelect is set; for example, 0b101 selects rows 0 and 2.
		/// Bits past the last row are ignored.
		/// </summary>
		private void SetSelectedItem(ulong initSelect)
		{
			ulong tmpPulse = 0x0000000001;

			this.selectionBox.SelectedItems.Clear();
			var items = this.selectionBox.ItemsSource as ObservableCollection<Signal>;


			for (int i = 0; i < items.Count; i++)
			{
				if ((initSelect & tmpPulse) != 0)
				{
					this.selectionBox.SelectedItems.Add(items[i]);
				}
				tmpPulse <<= 1;
			}

		}

		/// <summary>
		/// True for the four listed driver type constants and for any AXD driver type.
		/// </summary>
		private static bool ChkDriver(string driverType)
		{
			if (
				   ResourceManager.ResourceManager.TS_TYPE == driverType
				|| ResourceManager.ResourceManager.TH_TYPE == driverType
				|| ResourceManager.ResourceManager.MU_TYPE == driverType
				|| ResourceManager.ResourceManager.XS_TYPE == driverType
				)
			{
				return true;
			}

			if (ResourceManager.DriverTypeManager.IsAXDDriver(driverType))
			{
				return true;
			}

			return false;
		}

		private void selectionBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Walks _signal instead of SelectedItems, so picks are listed in table order, not
			// click order; once MaxSelectBit are listed, further picks stay selected in
			// selectionBox but are left out of _select.
			this._select.Clear();

			foreach (var item in this._signal)
			{
				if (this.selectionBox.SelectedItems.Contains(item))
				{
					this._select.Add(item);
				}

				if (_select.Count == MaxSelectBit)
				{
					break;
				}
			}

			this.selectItemBox.ItemsSource = this._select;

		}

		private void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		public IoNameSelectInfo GetIoNameSelectInfo()
		{
			var result = new IoNameSelectInfo();

			// IsChecked is a nullable bool, so this cast throws if the radio button is in the
			// indeterminate state.
			result.IsNomal = (bool)this.NomalRadio.IsChecked;

			// Assigns the dialog's own collection, not a copy, so later selection changes would
			// show through it.
			result.SelectSignal = this._select;

			result.IsAxd = DriverTypeManager.IsAXDDriver(this._dType);

			ulong tmpPulse = 0x0000000001;
			var ids = new List<int>();
			for (int i = 0; i < result.SelectSignal.Count; i++)
			{
				ids.Add(result.SelectSignal[i].Id);
			}

			ulong select = 0;
			// Sets bit i for each selected Id; for example, Ids 0 and 4 give 0x11.
			for (int i = 0; i < IoNameSelect.MaxAxdBit; i++)
			{
				if (ids.Contains(i))
				{
					select |= tmpPulse;
				}
				tmpPulse <<= 1;
			}

			result.SelectBit = select;

			return result;
		}
	}
	/// <summary>
	/// Carries the dialog result back to the caller and can be passed to the restoring constructor
	/// to reopen with the same choice.
	/// </summary>
	public class IoNameSelectInfo
	{
		public bool IsNomal { get; set; } = true;

		public ObservableCollection<Signal> SelectSignal { get; set; }
		public bool IsAxd { get; set; }
		/// <summary>
		/// Bit i stands for the Signal whose Id is i, as SetSelectedItem reads it.
		/// </summary>
		public ulong SelectBit { get; set; }
	}
	public class Signal
	{
		public int Id { get; set; }
		public string Name { get; set; }
	}
}
