/*
 * Keeps a set of numbered programs, each held as a note, an editor control and a mode string, and
 * lets the user create, renumber, copy, delete and convert them to NC code through a program combo
 * box. The combo box mirrors the keys of _programDictionary in ascending order after a leading
 * non-numeric entry for basic data, and GetPrgNumAddIndex keeps that order on each insert.
 * Selecting an entry swaps its control into gridProgram, fills the note, picks the visible view
 * and enables buttons; before leaving a visual program, over-limit blocks must be deleted or the
 * switch is undone. Outside callers load programs through the SetProgramData overloads and read
 * them back as text through GetPrgDic and GetSegPrgDic, while _filePrgDic keeps the last loaded or
 * returned text so GetIsSaveFlgProgram can tell whether anything changed.
 */
using C1.WPF.FlexGrid;
using ResourceManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VisualProgramControl.Dialogs;
using VisualProgramControl.Models;
using VisualProgramControl.ViewModels;
using VisualProgramControl.XML;

namespace VisualProgramControl
{
    /// <summary>
    /// ProgramControl.xaml の相互作用ロジック
    /// </summary>
    public partial class Program : UserControl
    {
        public ResourceManager.ResourceManager Resource { get { return _resource; } }
        public DriverInfo SelectDriverInfo { get { return _driverInfo; } }
        public XMLVisualSampleProgram XmlVisualSampleProgram { get { return _xmlVisualSampleProgram; } }
        /// <summary>
        /// Reading this property calls FinishEditing first, so an editor that still holds keyboard
        /// focus commits its value before callers see the dictionary; code in this class that reads
        /// _programDictionary directly skips that step.
        /// </summary>
        public Dictionary<int, (string note, Control program, string prgMode)> ProgramDictionary {
            get
            {
                FinishEditing();
                return _programDictionary;
            }
        }
        /// <summary>
        /// Keyed by program number; each key is also an int item in cmbPrg, and the methods below
        /// add or remove both together so the two stay in step.
        /// </summary>
        private readonly Dictionary<int,(string note, Control program, string prgMode)> _programDictionary = new Dictionary<int, (string note, Control program, string prgMode)>();

        /// <summary>
        /// Text form of the programs as last loaded from a file or last returned by GetPrgDic,
        /// keyed by program number; GetIsSaveFlgProgram compares against it, and an empty
        /// dictionary counts as having no baseline yet.
        /// </summary>
        private Dictionary<int, string> _filePrgDic = new Dictionary<int, string>();

        private ResourceManager.ResourceManager _resource;
        private readonly string AppName;
        private DriverInfo _driverInfo;
        private XMLVisualSampleProgram _xmlVisualSampleProgram;

        public Program(ResourceManager.ResourceManager resource, DriverInfo driverInfo)
        {
            InitializeComponent();

            _resource = resource;
            _driverInfo = driverInfo;
            AppName = _resource.getLanguage("RES_ID_APPNAME");

            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            // The sample block definitions are read once from an XML resource embedded in this
            // assembly, decoded as UTF-8, and exposed through XmlVisualSampleProgram.
            _xmlVisualSampleProgram = FileOperation.LoadXmlFile<XMLVisualSampleProgram>(asm.GetManifestResourceStream("VisualProgramControl.XMLOrigin.sampleBlock.xml"), "UTF-8");
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            // The over-limit check runs on the selected program before the dialog opens, so the
            // dialog can be told whether blocks would be removed; the deletion itself happens only
            // after the user confirms.
            var overData = GetBlockOverList(cmbPrg.SelectedItem.ToString());

            var dialog = new ProgramNewDialog(cmbPrg.SelectedItem, this, 0 < overData.overList.Count) { Owner = Window.GetWindow(this) };
            dialog.ShowDialog();

            if(dialog.DialogResult != true) { return; }

            DeleteBlockOver(overData.visualProgram, overData.overList);

            (string note, Control program, string prgMode) data = (dialog.InputNote, dialog.Program, dialog.SelectPrgName);

            int key = dialog.SelectPrgNumber;
            // An existing number is overwritten and its display rebuilt at once; a new number is
            // inserted into the combo box at its sorted position.
            if (_programDictionary.ContainsKey(key))
            {
                _programDictionary[key] = data;

                gridProgram.Children.Clear();
                ChangeProgram(dialog.Program);
                ChangeNote(dialog.InputNote);
                ChangeMode(dialog.SelectPrgName);
            }
            else
            {
                _programDictionary.Add(key, data);

                int addIndex = GetPrgNumAddIndex(key);
                cmbPrg.Items.Insert(addIndex + 1, key);
            }

            // Going through index 0 before selecting the key forces a SelectionChanged even when
            // the key was already selected, so the view is rebuilt from the dictionary entry.
            cmbPrg.SelectedIndex = 0;
            cmbPrg.SelectedItem = key;
        }

        private void BtnChange_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ProgramChangeDialog(cmbPrg.SelectedItem, txtNote.Text, this) { Owner = Window.GetWindow(this) };
            dialog.ShowDialog();

            if (dialog.DialogResult != true) { return; }

            if (!int.TryParse(cmbPrg.SelectedItem.ToString(), out int selectPrgNumber)) { return; }

            (string note, Control program, string prgMode) data = (dialog.InputNote, _programDictionary[selectPrgNumber].program, _programDictionary[selectPrgNumber].prgMode);

            // Renaming keeps the selected program's control and mode and takes only the note and
            // the number from the dialog; if that number already belongs to another program, that
            // program is overwritten by this one.
            int key = dialog.SelectPrgNumber;
            if (_programDictionary.ContainsKey(key))
            {
                _programDictionary[key] = data;

                ChangeNote(dialog.InputNote);
            }
            else
            {
                _programDictionary.Add(key, data);

                int addIndex = GetPrgNumAddIndex(key);
                cmbPrg.Items.Insert(addIndex + 1, key);
            }

            // The old entry is removed only after the new one is in place; when the number is
            // unchanged nothing is removed.
            if (selectPrgNumber != key)
            {
                _programDictionary.Remove(selectPrgNumber);
                cmbPrg.Items.Remove(selectPrgNumber);
            }

            cmbPrg.SelectedItem = key;

            // Clears undo history and trashed blocks of the visual program now stored under the
            // new key, so history recorded before the rename is not carried over.
            ClearBlockHis(key);
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            var overData = GetBlockOverList(cmbPrg.SelectedItem.ToString());

            var dialog = new ProgramCopyDialog(cmbPrg.SelectedItem, txtNote.Text, this, 0 < overData.overList.Count) { Owner = Window.GetWindow(this) };
            dialog.ShowDialog();

            if (dialog.DialogResult != true) { return; }

            DeleteBlockOver(overData.visualProgram, overData.overList);

            if (!int.TryParse(cmbPrg.SelectedItem.ToString(), out int selectPrgNumber)) { return; }

            // GetPrgCopyData builds a new control of the same type with copied contents, so source
            // and copy never share one control instance.
            var copyData = GetPrgCopyData(dialog.InputNote, _programDictionary[selectPrgNumber]);
            int key = dialog.SelectPrgNumber;

            if (_programDictionary.ContainsKey(key))
            {
                _programDictionary[key] = copyData;

                ChangeNote(dialog.InputNote);
            }
            else
            {
                _programDictionary.Add(key, copyData);

                int addIndex = GetPrgNumAddIndex(key);
                cmbPrg.Items.Insert(addIndex + 1, key);
            }

            // Copying onto the selected program's own number replaces its control, so the grid
            // must show the new instance; other targets are shown when the selection moves below.
            if (selectPrgNumber == key)
            {
                gridProgram.Children.Clear();
                ChangeProgram(copyData.program);
            }

            cmbPrg.SelectedItem = key;
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ProgramDeleteDialog(cmbPrg.SelectedItem, txtNote.Text) { Owner = Window.GetWindow(this) };
            dialog.ShowDialog();

            if (dialog.DialogResult != true) { return; }

            if (!int.TryParse(cmbPrg.SelectedItem.ToString(), out int selectPrgNumber)) { return; }

            // A second Yes/No box follows the dialog; answering No leaves everything unchanged.
            if (MessageBox.Show(string.Format(_resource.getLanguage("RES_ID_PROGRAM_DELETE_MESSAGE"), cmbPrg.SelectedItem), AppName, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) { return; }

            _programDictionary.Remove(selectPrgNumber);
            cmbPrg.Items.Remove(selectPrgNumber);
            // Index 0 is the basic data entry, so after a deletion the view returns to the basic
            // data state.
            cmbPrg.SelectedIndex = 0;
        }

        private void BtnConvert_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(_resource.getLanguage("RES_ID_NC_PROGRAM_CONVERSION_MESSAGE"), AppName, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) { return; }

            if (!int.TryParse(cmbPrg.SelectedItem.ToString(), out int selectPrgNumber)) { return; }
            if (!_programDictionary.ContainsKey(selectPrgNumber)) { return; }


            var selectProgram = _programDictionary[selectPrgNumber];
            string ncCode = string.Empty;

            // An NCProgramControl entry matches no case and would yield only the terminator;
            // SetButtonIsEnabled keeps this button disabled while the NC view is visible.
            switch (selectProgram.program)
            {
                case VisualProgram visual:
                    var overData = GetBlockOverList(selectPrgNumber.ToString());
                    // Declining the over-limit deletion cancels the whole conversion; accepting
                    // removes the excess blocks before the code is generated.
                    if (0 < overData.overList.Count && MessageBox.Show(string.Format(_resource.getLanguage("RES_ID_VISUALPROGRAM_DELETE_EXCESS_MESSAGE"), selectPrgNumber), AppName, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) { return; }
                    DeleteBlockOver(visual, overData.overList);

                    ncCode = visual.ConvertToNcCode();
                    break;

                case TableProgramControl table:
                    ncCode = table.ConvertToNcCode();
                    break;

                case SegmentProgramControl seg:
                    ncCode = seg.ConvertToNcCode();
                    break;
            }

            // The terminating block is appended and every ';' gets a CRLF after it, so each block
            // sits on its own line.
            ncCode += "N986M30;";
            ncCode = ncCode.Replace(";", ";\r\n");

            // Blocks are counted by their ';', the appended terminator included: 100 semicolons
            // pass, 101 show the warning and return with the program unchanged, though over-limit
            // blocks deleted above stay deleted.
            if (100 < ncCode.Count(x => x == ';'))
            {
                MessageBox.Show(_resource.getLanguage("RES_ID_NC_PROGRAM_CONVERSION_COUNT_ERROR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }

            // The tuple is a value type, so selectProgram is a copy that must be written back into
            // the dictionary for the new control and mode to take effect.
            selectProgram.program = new NCProgramControl(_resource, ncCode);
            selectProgram.prgMode = "ncProgram";
            _programDictionary[selectPrgNumber] = selectProgram;

            // Index 0 and then the key force a SelectionChanged, which loads the new NC control
            // into the grid and switches to the NC view.
            cmbPrg.SelectedIndex = 0;
            cmbPrg.SelectedItem = selectPrgNumber;
        }

        /// <summary>
        /// Returns a position counted among the int items only, and callers insert at that value
        /// plus one to step past the leading non-numeric entry. Example: items [basic, 1, 5, 9] and
        /// number 6: 9 is the first larger number, at int position 2, so insertion at 3 puts 6
        /// before 9. With no larger number it returns Count - 1, here 3, and insertion at 4
        /// appends.
        /// </summary>
        private int GetPrgNumAddIndex(int prgNumber)
        {
            var indexItems = cmbPrg.Items.OfType<int>().Select((p, i) => new { PrgNum = p, Index = i });

            var upperItems = indexItems.FirstOrDefault(i => prgNumber < i.PrgNum);
            if (upperItems != null) { return upperItems.Index; }

            return cmbPrg.Items.Count - 1;
        }

        /// <summary>
        /// Creates a fresh control of the same kind holding copied content; the note comes from the
        /// caller and the mode is kept from the source.
        /// </summary>
        private (string note, Control program, string prgMode) GetPrgCopyData(string note, (string note, Control program, string prgMode) program)
        {
            switch (program.program)
            {
                case VisualProgram visual:
                    var visualProgram = new VisualProgram(_resource, _driverInfo);
                    // Blocks are copied from the source's area list into the new program's
                    // manager, with the new program's SaveChangeValue passed along.
                    visualProgram.Manager.CopyBlockToNewProgram(visual.Manager.ObjSetAreaList, visualProgram.SaveChangeValue);
                    return (note, visualProgram, program.prgMode);

                case NCProgramControl nc:
                    var ncProgram = new NCProgramControl(_resource, nc.CopyNcCode());
                    return (note, ncProgram, program.prgMode);

                case TableProgramControl table:
                    var tableProgram = new TableProgramControl(_resource, _driverInfo);
                    tableProgram.SetTableList(table.CopyTableList());
                    return (note, tableProgram, program.prgMode);

                case SegmentProgramControl seg:
                    var segProgram = new SegmentProgramControl(_resource, _driverInfo);
                    segProgram.SetSegmentProgram(seg.CopySegmentProgram());
                    return (note, segProgram, program.prgMode);
            }

            // Reached only when the control is none of the four handled types, giving an empty
            // placeholder Control.
            return (note, new Control(), program.prgMode);
        }

        private void CmbPrg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised before the control is loaded are ignored.
            if (!IsLoaded) { return; }

            if (e.RemovedItems.Count != 0)
            {
                // The program being left is checked for over-limit blocks; if the user declines
                // their deletion the old item is selected again, which raises this handler once
                // more.
                string prePrgNumber = e.RemovedItems[0].ToString();
                // ブロック超過削除に未承諾
                if (IsCancelDeleteBlock(prePrgNumber))
                {
                    cmbPrg.SelectedItem = e.RemovedItems[0];
                    return;
                }

                // Only one program control is hosted at a time, so the old one is removed before
                // the new one is added.
                gridProgram.Children.Clear();
            }

            if (cmbPrg.SelectedItem == null) { return; }

            // A non-numeric item means the basic data entry: all program views are hidden, the
            // note is emptied and the program buttons are disabled.
            if (!int.TryParse(cmbPrg.SelectedItem.ToString(), out var key))
            {
                // 基本データの時
                SetProgramVisibility();
                ChangeNote(string.Empty);
                SetButtonIsEnabled(false);
                return;
            }

            // ChangeMode runs before SetButtonIsEnabled because the Convert button's state depends
            // on whether the NC view ended up visible.
            ChangeProgram(_programDictionary[key].program);
            ChangeNote(_programDictionary[key].note);
            ChangeMode(_programDictionary[key].prgMode);

            SetButtonIsEnabled(true);
        }

        private void ChangeProgram(Control program) => gridProgram.Children.Add(program);

        private void ChangeNote(string note) => txtNote.Text = note;

        /// <summary>
        /// Two visual mode strings share one view; an unknown mode string leaves the current
        /// visibility untouched.
        /// </summary>
        private void ChangeMode(string prgMode)
        {
            switch (prgMode)
            {
                case "visualProgram":
                case "visualProgramSample":
                    SetProgramVisibility(Visibility.Visible);
                    break;

                case "splitProgram":
                    SetProgramVisibility(splitVis: Visibility.Visible);
                    break;

                case "ncProgram":
                    SetProgramVisibility(ncVis: Visibility.Visible);
                    break;

                case "tableProgram":
                    SetProgramVisibility(tableVis: Visibility.Visible);
                    break;
            }
        }

        /// <summary>
        /// Returns to the basic data entry with every view hidden, buttons disabled and an empty
        /// note; selecting index 0 can run the selection handler and its over-limit prompt.
        /// </summary>
        private void InitProgram()
        {
            cmbPrg.SelectedIndex = 0;

            SetButtonIsEnabled(false);

            SetProgramVisibility();

            ChangeNote(string.Empty);
        }

        private void SetButtonIsEnabled(bool isEnabled)
        {
            BtnChange.IsEnabled = isEnabled;
            BtnCopy.IsEnabled = isEnabled;
            BtnDelete.IsEnabled = isEnabled;

            // Convert is enabled only with the other buttons and only while the NC view is hidden,
            // so an NC program, for which the conversion switch has no case, cannot be converted
            // again.
            if (isEnabled && ncProgram.Visibility != Visibility.Visible)
            {
                BtnConvert.IsEnabled = isEnabled;
            }
            else
            {
                BtnConvert.IsEnabled = false;
            }
        }

        /// <summary>
        /// Every view defaults to Collapsed, so a call names only the view to show, and a call with
        /// no arguments hides all four.
        /// </summary>
        private void SetProgramVisibility(Visibility visualVis = Visibility.Collapsed, Visibility splitVis = Visibility.Collapsed, Visibility ncVis = Visibility.Collapsed, Visibility tableVis = Visibility.Collapsed)
        {
            visualProgram.Visibility = visualVis;
            splitProgram.Visibility = splitVis;
            ncProgram.Visibility = ncVis;
            tableProgram.Visibility = tableVis;
        }

        #region ブロック超過削除
        /// <summary>
        /// 現在選択しているプログラム番号のブロック超過削除に未承諾のフラグ
        /// </summary>
        public bool IsCancelDeleteBlock()
        {
            // Lets outside code run the same over-limit prompt on the selected program; true means
            // the user refused the deletion and the excess blocks remain.
            return IsCancelDeleteBlock(cmbPrg.SelectedItem.ToString());
        }

        private bool IsCancelDeleteBlock(string prePrgNumber)
        {
            // Non-visual, missing or non-numeric programs give an empty list and so return false
            // without a prompt.
            var overData = GetBlockOverList(prePrgNumber);

            if (overData.overList.Count == 0)
            {
                return false;
            }

            if (MessageBox.Show(string.Format(_resource.getLanguage("RES_ID_VISUALPROGRAM_DELETE_EXCESS_MESSAGE"), prePrgNumber),
                                _resource.getLanguage("RES_ID_APPNAME"),
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                // ブロック超過削除に未承諾
                return true;
            }

            // Accepting deletes the excess blocks at once, so the caller may proceed.
            DeleteBlockOver(overData.visualProgram, overData.overList);

            return false;
        }

        private (VisualProgram visualProgram, List<MainViewModel> overList) GetBlockOverList(string prePrgNumber)
        {
            var overList = new List<MainViewModel>();

            // Each failed check returns a null program with an empty list, which callers treat as
            // nothing to delete.
            if (!int.TryParse(prePrgNumber, out var key)) { return (null, overList); }

            if (!_programDictionary.ContainsKey(key)) { return (null, overList); }

            if (_programDictionary[key].program is not VisualProgram visualProgram) { return (null, overList); }

            // The limit 90 is passed to the manager, which returns the view models of the blocks
            // it reports as over it.
            overList = visualProgram.Manager.GetBlockOverList(90);

            return (visualProgram, overList);
        }

        private void DeleteBlockOver(VisualProgram visualProgram, List<MainViewModel> overList)
        {
            if (visualProgram == null) { return; }

            // Deletion history is saved only when there is something to delete, yet the manager
            // deletion and DoPostProcessing run for an empty list too.
            if (overList != null && 0 < overList.Count)
            {
                visualProgram.SaveDeleteHis();
            }

            visualProgram.Manager.DeleteBlockOver(overList);

            visualProgram.DoPostProcessing();
        }

        private void ClearBlockHis(int intPrgNum)
        {
            // Only visual programs carry block history; other types and missing keys are ignored.
            if (!_programDictionary.ContainsKey(intPrgNum)) { return; }
            if (_programDictionary[intPrgNum].program is not VisualProgram visualProgram) { return; }

            visualProgram.ClearHis();
            visualProgram.ClearTrashBlock();
        }
        #endregion

        #region 外部操作メソッド
        public void SetProgramData(Dictionary<int, (string note, Control program, string prgMode)> programDictionary)
        {
            // InitProgram moves the selection to the basic data entry first, so removing program
            // items below never removes the selected item.
            InitProgram();
            gridProgram.Children.Clear();

            // Keys are copied into a list first because removing from a dictionary while
            // enumerating its Keys would throw.
            var removeKeyList = _programDictionary.Keys.ToList();
            for (int i = 0; i < removeKeyList.Count; i++)
            {
                _programDictionary.Remove(removeKeyList[i]);
                cmbPrg.Items.Remove(removeKeyList[i]);
            }

            // A null argument leaves no programs at all; otherwise each visual program is flagged
            // IsReadAfter as it is added, and its number is inserted in sorted order.
            if (programDictionary != null)
            {
                foreach (var program in programDictionary)
                {
                    _programDictionary.Add(program.Key, program.Value);
                    if (program.Value.prgMode == "visualProgram")
                    {
                        VisualProgram visual = program.Value.program as VisualProgram;
                        visual.IsReadAfter = true;
                    }

                    var addIndex = GetPrgNumAddIndex(program.Key);
                    cmbPrg.Items.Insert(addIndex + 1, program.Key);
                }
            }
        }

        /// <summary>
        /// ファイル入出力用
        /// </summary>
        /// <param name="programList"></param>
        public void SetProgramData(List<(string prgName, (string note, Control program, string prgMode))> programList)
        {
            // Unlike the dictionary overload this keeps existing programs; names that are not
            // integers are skipped, and a later duplicate number overwrites the earlier entry.
            InitProgram();
            gridProgram.Children.Clear();

            foreach (var program in programList)
            {
                if (int.TryParse(program.prgName, out var key))
                {
                    if (_programDictionary.ContainsKey(key))
                    {
                        _programDictionary[key] = program.Item2;
                    }
                    else
                    {
                        _programDictionary.Add(key, program.Item2);

                        var addIndex = GetPrgNumAddIndex(key);
                        cmbPrg.Items.Insert(addIndex + 1, key);
                    }
                }
            }
        }

        public void SetProgramData(Dictionary<int, string> prgDic)
        {
            // The text is parsed into program entries first; if any number collides with a program
            // already being edited the user must agree to lose it, and refusing returns before
            // anything, the baseline included, changes.
            var programData = ProgramData.GetPrgData(prgDic, _resource, _driverInfo);
            if (_programDictionary.Any(x => programData.Keys.Contains(x.Key))
                && MessageBox.Show(Application.Current.MainWindow,
                                   _resource.getLanguage("RES_ID_EDIT_DATA_LOST_MESSAGE"),
                                   AppName,
                                   MessageBoxButton.YesNo,
                                   MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                // 編集データの破棄を拒否した場合は処理中止
                return;
            }
            // The incoming text becomes the baseline for GetIsSaveFlgProgram.
            _filePrgDic = prgDic;

            InitProgram();
            gridProgram.Children.Clear();

            // Programs whose numbers are not in the text stay; colliding numbers are replaced.
            foreach (var program in programData)
            {
                if (_programDictionary.ContainsKey(program.Key))
                {
                    _programDictionary[program.Key] = program.Value;
                }
                else
                {
                    _programDictionary.Add(program.Key, program.Value);

                    var addIndex = GetPrgNumAddIndex(program.Key);
                    cmbPrg.Items.Insert(addIndex + 1, program.Key);
                }

                if (program.Value.prgMode == "visualProgram")
                {
                    VisualProgram visual = program.Value.program as VisualProgram;
                    visual.IsReadAfter = true;
                }
            }
        }

        /// <summary>
        /// プログラムデータをファイル入出力用に変換
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, string> GetPrgDic()
        {
            // The returned text is also stored as the new baseline, so after this call
            // GetIsSaveFlgProgram returns false until something is edited.
            _filePrgDic = GetProgramDic();
            return _filePrgDic;
        }
        /// <summary>
        /// Each entry becomes "note:O&lt;number&gt;;code" with CR and LF removed, so one program is
        /// one line of text; an entry of an unrecognised control type still gets its key, mapped to
        /// an empty string.
        /// </summary>
        private Dictionary<int, string> GetProgramDic()
        {
            var prgDic = new Dictionary<int, string>();

            // Goes through ProgramDictionary rather than the field so FinishEditing commits
            // pending input first.
            foreach (var prg in ProgramDictionary)
            {
                string prgData = string.Empty;

                switch (prg.Value.program)
                {
                    case VisualProgram visual:
                        var visualStr = visual.ConvertToNcCode(true);
                        visualStr = visualStr.Replace("\r", string.Empty).Replace("\n", string.Empty);

                        prgData = $"{prg.Value.note}:O{prg.Key};{visualStr}";
                        break;

                    case NCProgramControl nc:
                        var ncStr = nc.CopyNcCode();
                        ncStr = ncStr.Replace("\r", string.Empty).Replace("\n", string.Empty);

                        prgData = $"{prg.Value.note}:O{prg.Key};{ncStr}";
                        break;

                    case TableProgramControl table:
                        var tableStr = table.ConvertToNcCode(true);
                        tableStr = tableStr.Replace("\r", string.Empty).Replace("\n", string.Empty);

                        prgData = $"{prg.Value.note}:O{prg.Key};{tableStr}";
                        break;

                    case SegmentProgramControl seg:
                        var segStr = seg.ConvertToNcCode(true);
                        segStr = segStr.Replace("\r", string.Empty).Replace("\n", string.Empty);

                        // Segment entries must start with '*': one is added unless the note
                        // already begins with it, so note "A" under number 12 gives "*A:O12;..."
                        // and note "*A" gives the same prefix.
                        string flag = prg.Value.note.StartsWith('*') ? string.Empty : "*";

                        prgData = $"{flag}{prg.Value.note}:O{prg.Key};{segStr}";
                        break;
                }

                prgDic.Add(prg.Key, prgData);
            }

            return prgDic;
        }

        /// <summary>
        /// Collects only segment programs as "*note;" followed by GetSegmentPrg output; unlike
        /// GetProgramDic the '*' is always added and no O number is written.
        /// </summary>
        public Dictionary<int, string> GetSegPrgDic()
        {
            var prgDic = new Dictionary<int, string>();

            foreach (var prg in ProgramDictionary)
            {
                string prgData = string.Empty;

                if (prg.Value.program is SegmentProgramControl seg)
                {
                    prgData = $"*{prg.Value.note};{seg.GetSegmentPrg()}";
                    prgDic.Add(prg.Key, prgData);
                }
            }

            return prgDic;
        }

        /// <summary>
        /// プログラム編集画面のデータをクリア
        /// </summary>
        public void ClearProgramData()
        {
            _programDictionary.Clear();
            gridProgram.Children.Clear();

            // 基本ブロック用Noを残してクリア
            var emptyData = cmbPrg.Items[0];
            // The basic data item at index 0 must exist here, or reading it throws.
            cmbPrg.Items.Clear();
            cmbPrg.Items.Add(emptyData);

            // InitProgram then selects that basic item again and resets views, note and buttons.
            InitProgram();
        }

        /// <summary>
        /// ファイル入出力用のデータ(_filePrgDic)とプログラム編集画面のデータ(ProgramDictionary)が同一か
        /// </summary>
        /// <returns>同一: false / 同一じゃない: true</returns>
        public bool GetIsSaveFlgProgram()
        {
            // With no baseline, only an empty program set counts as unchanged.
            if (_filePrgDic.Count == 0)
            {
                // 初回
                return 0 < _programDictionary.Count;
            }

            if (_filePrgDic.Count != _programDictionary.Count)
            {
                // データの数が違えば保存フラグ対象
                return true;
            }

            // Current programs are rendered in the same format as the baseline, so entries compare
            // as plain strings.
            var tmpDic = GetProgramDic();

            // プログラム番号000から999までループ
            for (int i = 0; i <= 999; i++)
            {
                // Only numbers 0 to 999 are compared, so with equal counts a key outside that
                // range is never examined. Example: baseline {1, 2} and programs {1, 3}: at 2 the
                // baseline has the key and the programs do not, so true is returned.
                bool file = _filePrgDic.ContainsKey(i);
                bool program = tmpDic.ContainsKey(i);

                if ((file && !program) || (!file && program))
                {
                    // 「プログラム」にあって「入出力ファイル」にないキー、もしくは
                    // 「入出力ファイル」にあって「プログラム」にないキーがあれば保存フラグ対象
                    return true;
                }
                else if (file || program)
                {
                    // 比較対象の値
                    var fileData = _filePrgDic[i];
                    var programData = tmpDic[i];

                    // 同一キーがそれぞれにあって、値が異なれば保存フラグ対象
                    if (fileData != programData)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region Method
        /// <summary>
        /// 値の決定の為にフォーカス当てる
        /// </summary>
        public void FinishEditing()
        {
            // Already focused means there is nothing left to commit; otherwise the control is made
            // focusable and takes keyboard focus, pulling it away from any child editor so that
            // editor's pending value is committed.
            if (IsFocused) { return; }
            Focusable = true;
            Keyboard.Focus(this);
        }
        #endregion
    }
}
