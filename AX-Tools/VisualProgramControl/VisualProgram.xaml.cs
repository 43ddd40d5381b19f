/*
 * Hosts the block editor. It loads block, combination and per-driver value definitions from
 * embedded XML and builds a palette of sample blocks for each category. The user drags samples,
 * placed blocks and trash entries with the mouse, or edits the selection with keys and buttons.
 * Placed blocks live in Manager, trash in _trashManager, and each editing step records an undo
 * entry through Manager before changing anything. Each step then ends in DoPostProcessing, which
 * renumbers, repositions, resizes and queues a deferred refresh that remeasures rendered blocks.
 * ConvertToNcCode and ConvertToBlock translate the placed blocks to and from NC text through
 * VisualNcConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ResourceManager;
using VisualProgramControl.Models;
using VisualProgramControl.ViewModels;
using VisualProgramControl.Views;
using VisualProgramControl.Views.Blocks;
using VisualProgramControl.XML;

namespace VisualProgramControl
{
    /// <summary>
    /// VisualProgram.xaml の相互作用ロジック（ビジュアルプログラムのブロックエディタ）
    /// </summary>
    /// <remarks>
    /// 分類ボタン（ClassificationViewModel）で開くモードセレクトからブロックをブロック配置エリアへドラッグして並べる。
    /// ブロックの並びは ObjManager、ゴミ箱は TrashManager、元に戻すは BlockHis が持つ。
    /// </remarks>
    public partial class VisualProgram : UserControl
    {
        /// <summary>
        /// Manifest name prefix; the file name is appended to it, so each XML file must be embedded
        /// under this namespace.
        /// </summary>
        private const string XmlResourceName = "VisualProgramControl.XMLOrigin.";
        /// <summary>
        /// Offsets of the first placed block, handed to Manager in the constructor.
        /// </summary>
        private const double ObjTop = 10;
        private const double ObjLeft = 10;
        /// <summary>
        /// Extra canvas space past the farthest block; the height gets twice this margin.
        /// </summary>
        private const double AreaMargin = 60;
        /// <summary>
        /// Lower bound for the palette column width.
        /// </summary>
        private const double PaletteMinWidth = 200;

        /// <summary>
        /// What the current left-button press does: place a palette sample, move the selected
        /// blocks, restore a trash entry, or draw a selection rectangle.
        /// </summary>
        private enum DragKind
        {
            None,
            New,
            Move,
            Trash,
            Select
        }

        private readonly ResourceManager.ResourceManager _resource;
        private readonly DriverInfo _driverInfo;
        /// <summary>
        /// Caption for this control's warning boxes.
        /// </summary>
        private readonly string AppName;

        private readonly ClassificationViewModel _classificationViewModel = new ClassificationViewModel();
        private readonly TrashManager _trashManager;
        /// <summary>ゴミ箱の表示（元に戻す時に並べ直すため、ゴミ箱から外したものも持つ）</summary>
        private readonly Dictionary<TrashViewModel, Thumb> _trashThumbs = new Dictionary<TrashViewModel, Thumb>();

        private readonly XMLVisualProgramInfo _xmlBlockInfo;
        private readonly XMLVisualCombinationBlock _xmlCombinationBlock;
        /// <summary>
        /// Value definitions keyed by driver family. GetBlockValues picks one entry for the
        /// connected driver, and the whole dictionary is passed to each MainViewModel.
        /// </summary>
        private readonly Dictionary<global::VisualProgram.DriverType, XMLVisualProgramValue> _xmlBlockValueDic = new Dictionary<global::VisualProgram.DriverType, XMLVisualProgramValue>();

        /// <summary>モードセレクトのブロック（ブロック番号毎、合成ブロックは single_block_no）</summary>
        private readonly Dictionary<string, FrameworkElement> _blockSamples = new Dictionary<string, FrameworkElement>();

        /// <summary>
        /// _dragKind is set on press and reset after release or lost capture; _isDragging becomes
        /// true only once the pointer passes the system drag distance.
        /// </summary>
        private DragKind _dragKind = DragKind.None;
        private bool _isDragging;
        /// <summary>
        /// _pressPoint is the press position on ObjCanvas; _lastPoint is the previous move
        /// position, used for relative moves and as the end point when capture is lost.
        /// </summary>
        private Point _pressPoint;
        private Point _lastPoint;
        /// <summary>
        /// Pointer position inside the pressed element; it is subtracted so a dragged block keeps
        /// its grab point under the cursor.
        /// </summary>
        private Point _grabOffset;
        private FrameworkElement _pressSample;
        private Thumb _pressTrash;
        /// <summary>
        /// Guards ScheduleRefresh so that repeated requests queue a single callback.
        /// </summary>
        private bool _isRefreshPending;

        /// <summary>ブロック配置エリアのオブジェクト管理</summary>
        public ObjManager Manager { get; } = new ObjManager();

        /// <summary>ドライバ・ファイルから読み込んだ直後か（表示時に並びを整え、履歴を消す）</summary>
        public bool IsReadAfter { get; set; }

        public VisualProgram(ResourceManager.ResourceManager resource, DriverInfo driverInfo)
        {
            InitializeComponent();

            _resource = resource;
            _driverInfo = driverInfo;
            AppName = _resource.getLanguage("RES_ID_APPNAME");

            _xmlBlockInfo = LoadXml<XMLVisualProgramInfo>("VisualProgram.xml");
            _xmlCombinationBlock = LoadXml<XMLVisualCombinationBlock>("VisualCombinationBlock.xml");
            // Every driver family's value file is loaded up front, so GetBlockValues needs only a
            // dictionary lookup.
            _xmlBlockValueDic[global::VisualProgram.DriverType.Other] = LoadXml<XMLVisualProgramValue>("VisualProgramValue.xml");
            _xmlBlockValueDic[global::VisualProgram.DriverType.AXD_AX4R_TYPE] = LoadXml<XMLVisualProgramValue>("VisualProgramValue_AXD_AX4R.xml");
            _xmlBlockValueDic[global::VisualProgram.DriverType.AXD_AX4R_E_TYPE] = LoadXml<XMLVisualProgramValue>("VisualProgramValue_AXD_AX4R_E.xml");
            _xmlBlockValueDic[global::VisualProgram.DriverType.XS_TYPE] = LoadXml<XMLVisualProgramValue>("VisualProgramValue_XS.xml");

            Manager.FirstObjTop = ObjTop;
            Manager.ObjLeftMargin = ObjLeft;
            // The items control binds directly to Manager's list, so adding or removing view
            // models there changes what is displayed.
            ObjSetArea.ItemsSource = Manager.ObjSetAreaList;

            // TrashManager gets these callbacks so it can rebuild trash blocks with the same
            // styles and definitions as the palette.
            _trashManager = new TrashManager(Thumb_MouseEnter, _xmlBlockInfo, SetSingleBlock, SetComboBlock, GetSingleBlockXmlList, CreateSingleBlockList);

            // The view model drives the view through these delegates: scrolling the palette to the
            // top, switching between palette and trash, and sizing the palette column.
            _classificationViewModel.SetScrollPosiTop = () => ModeSelectScroll.ScrollToTop();
            _classificationViewModel.SetTrashVisibility = (modeSelect, trash) =>
            {
                ModeSelectScroll.Visibility = modeSelect;
                TrashScroll.Visibility = trash;
            };
            _classificationViewModel.SetModeSelectGridWidth = SetModeSelectGridWidth;
            DataContext = _classificationViewModel;

            SetText();
            // Must come after the XML loads, because the palette is built from them and fills
            // _blockSamples, which CreateViewModel needs for NC reading and samples.
            CreateModeSelect();
        }

        #region 外部から呼ばれる処理
        /// <summary>
        /// ブロックの設定値が変わる前に呼ばれる（元に戻す履歴に残す）
        /// </summary>
        public void SaveChangeValue()
        {
            // Passed as a callback into each placed view model; it records ChangeValue with the
            // current trash list, then refreshes so the block's measured size follows its new
            // content.
            Manager.SaveDoObj(DoObj.DoOpe.ChangeValue, _trashManager.TrashList);
            BtnUndo.IsEnabled = Manager.GetHasHis();
            ScheduleRefresh();
        }

        /// <summary>
        /// ブロック削除前の状態を履歴に残す
        /// </summary>
        public void SaveDeleteHis()
        {
            // Called before blocks leave the area so the undo entry holds the pre-delete state; no
            // refresh is queued because DoPostProcessing follows.
            Manager.SaveDoObj(DoObj.DoOpe.Delete, _trashManager.TrashList);
            BtnUndo.IsEnabled = Manager.GetHasHis();
        }

        /// <summary>
        /// ブロックの追加・削除の後処理（ブロック番号、位置、エリアの大きさ）
        /// </summary>
        public void DoPostProcessing()
        {
            // The order matters: numbers first, then positions, then canvas size from those
            // positions, then selection highlighting. The deferred refresh later redoes positions
            // with the measured sizes.
            Manager.UpdateBlockNum();
            Manager.UpdateObjPosition();
            UpdateAreaSize();
            UpdateSelectState();
            BtnUndo.IsEnabled = Manager.GetHasHis();
            ScheduleRefresh();
        }

        public void ClearHis()
        {
            // Used after loading content so undo cannot step back to the blocks that were there
            // before.
            Manager.ClearHis();
            BtnUndo.IsEnabled = false;
        }

        public void ClearTrashBlock()
        {
            // _trashThumbs is cleared as well, so undo cannot show the removed trash entries
            // again.
            _trashManager.ClearTrashBlock(TrashStackPanel);
            _trashThumbs.Clear();
        }

        /// <summary>
        /// NCコードに変換する
        /// </summary>
        /// <param name="isAddLast">終端（N987M30;）を付けるか</param>
        public string ConvertToNcCode(bool isAddLast = false)
        {
            // Renumbering first makes BlkNum reflect the current order before formatting.
            Manager.UpdateBlockNum();
            // Every block passes four values; formats that use fewer ignore the extras, and
            // formats that ask for more get empty strings.
            var items = Manager.ObjSetAreaList.Select(vm => new VisualBlockItem
            {
                BlockNo = vm.SingleBlockNo,
                NcCodeList = vm.NcCodeList,
                Values = new[] { vm.SettingValue1, vm.SettingValue2, vm.SettingValue3, vm.SettingValue4 },
                IsLoop = vm.IsLoop,
                BlkNum = vm.BlkNum,
                JumpBlkNo = vm.JumpBlkNo,
            });
            return VisualNcConverter.ToNcCode(items, isAddLast);
        }

        /// <summary>
        /// NCコードからブロックを並べる
        /// </summary>
        /// <returns>ブロックに変換できない行があれば false（並べない）</returns>
        public bool ConvertToBlock(string ncCode)
        {
            // The area is cleared before conversion, so a false return leaves it empty.
            Manager.Clear();

            var items = VisualNcConverter.FromNcCode(ncCode, _xmlBlockInfo, _xmlCombinationBlock);
            if (items == null) return false;

            var loops = new List<(VisualBlockItem item, MainViewModel vm)>();
            foreach (var item in items)
            {
                var vm = CreateViewModel(item.BlockNo, item.Values);
                // Block numbers without a palette sample are skipped.
                if (vm == null) continue;

                Manager.ObjSetAreaList.Add(vm);
                // FromNcCode places each loop before its contents, so the loop is registered
                // before the blocks it contains are reached.
                if (vm.IsLoop)
                {
                    Manager.LoopObjList.Add(vm);
                    loops.Add((item, vm));
                    continue;
                }
                // A block belongs to a loop when its N number lies from the jump target up to, but
                // not including, the loop's own end number. For example, a loop with JumpBlkNo 2
                // ending at N5 takes N2, N3 and N4.
                foreach (var loop in loops.Where(x => x.item.JumpBlkNo <= item.BlkNum && item.BlkNum < x.item.BlkNum))
                {
                    loop.vm.AddMoveList(vm);
                }
            }

            Manager.UpdateBlockNum();
            // History is dropped so undo cannot return to the cleared area.
            ClearHis();
            return true;
        }

        /// <summary>
        /// サンプルのブロックを並べる（ループより後のブロックはループ内）
        /// </summary>
        public void SetSampleBlock(XmlSampleBlocks sample)
        {
            Manager.Clear();

            double pointY = 0;
            foreach (var sub in sample?.Blocks ?? new List<XmlSampleBlock>())
            {
                var vm = CreateViewModel(sub.BlockNo, SplitValues(sub.InitValue));
                if (vm == null) continue;

                // PointY runs 0, 1, 2 and so on in the sample's block order.
                vm.PointY = pointY++;
                Manager.AddTargetObjList(vm);
            }
            Manager.AddObjSetAreaList(true);
            Manager.ClearTargetObjList();

            Manager.UpdateBlockNum();
            ClearHis();
        }
        #endregion

        #region ブロックの作成
        private T LoadXml<T>(string fileName) where T : class
        {
            // Reads the XML from the assembly's embedded resources as UTF-8.
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(XmlResourceName + fileName);
            return FileOperation.LoadXmlFile<T>(stream, "UTF-8");
        }

        private void SetText()
        {
            BtnMode1.Content = _resource.getLanguage("RES_ID_VISUALPROGRAM_MODE1");
            BtnMode2.Content = _resource.getLanguage("RES_ID_VISUALPROGRAM_MODE2");
            BtnMode3.Content = _resource.getLanguage("RES_ID_VISUALPROGRAM_MODE3");
            BtnMode4.Content = _resource.getLanguage("RES_ID_VISUALPROGRAM_MODE4");
            BtnMode5.Content = _resource.getLanguage("RES_ID_VISUALPROGRAM_MODE5");
            BtnTrash.Content = _resource.getLanguage("RES_ID_VISUALPROGRAM_TRASH");
            BtnUndo.Content = _resource.getLanguage("RES_ID_VISUALPROGRAM_UNDO");
            BtnCopy.Content = _resource.getLanguage("RES_ID_VISUALPROGRAM_COPY");
            BtnPaste.Content = _resource.getLanguage("RES_ID_VISUALPROGRAM_PASTE");
            BtnDuplicate.Content = _resource.getLanguage("RES_ID_VISUALPROGRAM_DUPLICATE");
            BtnDelete.Content = _resource.getLanguage("RES_ID_VISUALPROGRAM_DELETE");
        }

        /// <summary>
        /// モードセレクト（分類毎のブロック）を作る
        /// </summary>
        private void CreateModeSelect()
        {
            // Palette n holds category n. A definition appears in every category where its order
            // for that mode is zero or more, sorted by that order.
            var panels = new[] { ModeSelectPanel1, ModeSelectPanel2, ModeSelectPanel3, ModeSelectPanel4, ModeSelectPanel5 };
            for (int mode = 1; mode <= panels.Length; mode++)
            {
                var blocks = new List<(int order, FrameworkElement block)>();
                foreach (var xml in _xmlBlockInfo?.Blocks ?? new List<XmlVisualProgram>())
                {
                    int order = GetOrder(mode, xml.Mode1, xml.Mode2, xml.Mode3, xml.Mode4, xml.Mode5);
                    if (order < 0) continue;
                    // Single blocks get the DisplayMode equal to the mode number, and combinations
                    // get mode + 5, so category 2 gives MODE7.
                    blocks.Add((order, xml.BlockNo == ConstDefinition.LOOP_BLOCK ? CreateLoopSample(xml) : CreateSingleSample(xml, (DisplayMode)mode)));
                }
                foreach (var xml in _xmlCombinationBlock?.CombinationBlocks ?? new List<XmlCombinationBlock>())
                {
                    int order = GetOrder(mode, xml.Mode1, xml.Mode2, xml.Mode3, xml.Mode4, xml.Mode5);
                    if (order < 0) continue;
                    blocks.Add((order, CreateCombinationSample(xml, (DisplayMode)(mode + 5))));
                }

                foreach (var block in blocks.OrderBy(x => x.order).Select(x => x.block))
                {
                    block.Margin = new Thickness(4);
                    block.HorizontalAlignment = HorizontalAlignment.Left;
                    panels[mode - 1].Children.Add(block);
                    // TryAdd keeps the first sample per block number, so a block shown in several
                    // categories uses its instance from the lowest category as the template.
                    _blockSamples.TryAdd(((MainViewModel)block.DataContext).SingleBlockNo, block);
                }
            }
        }

        private static int GetOrder(int mode, params int[] orders)
        {
            // orders[0] is Mode1, so modes 1 to 5 read Mode1 to Mode5; a negative value means the
            // block is not in that category.
            return orders[mode - 1];
        }

        private FrameworkElement CreateSingleSample(XmlVisualProgram xml, DisplayMode mode)
        {
            var block = CreateSingleBlock(xml, mode);
            // Sample view models carry no change callback; CreateViewModel and BeginDrag copy them
            // before placement.
            block.DataContext = new MainViewModel(block, null, xml.BlockNo, new List<string> { xml.NcCode }, _resource, _driverInfo, _xmlBlockValueDic);
            return block;
        }

        private SingleControl CreateSingleBlock(XmlVisualProgram xml, DisplayMode mode)
        {
            var block = new SingleControl(Thumb_MouseEnter)
            {
                ClassificationName = mode,
                BlockNameList = GetBlockNameList(xml.Name, VisualNcConverter.GetValueCount(xml.NcCode)),
                Description = _resource.getLanguage(xml.Description),
                DescriptionImage = xml.DescriptionImage,
            };
            // The style is found by mode number; e.g. mode 3 uses the resource key BlockStyle3.
            SetSingleBlock(block, (int)mode);
            return block;
        }

        private FrameworkElement CreateCombinationSample(XmlCombinationBlock xml, DisplayMode mode)
        {
            // Undefined block numbers are dropped, so the parts can be fewer than the combination
            // lists.
            var singles = GetSingleBlockXmlList(xml.SingleBlockNo.Split(ConstDefinition.SPLIT_VALUE));
            var block = new CombinationControl
            {
                ClassificationName = mode,
                BlockNameList = GetBlockNameList(xml.Name, 0),
                Description = _resource.getLanguage(xml.Description),
                DescriptionImage = xml.DescriptionImage,
                SingleBlockList = CreateSingleBlockList(singles),
            };
            // Hovering over the inner single blocks shows their descriptions through
            // Thumb_MouseEnter.
            block.OnConditionMouseEnter += Thumb_MouseEnter;
            SetComboBlock(block, (int)mode);
            block.DataContext = new MainViewModel(block, SplitValues(xml.InitValue), xml.SingleBlockNo, singles.Select(x => x.NcCode).ToList(), _resource, _driverInfo, _xmlBlockValueDic);
            return block;
        }

        private FrameworkElement CreateLoopSample(XmlVisualProgram xml)
        {
            var block = new LoopControl(Thumb_MouseEnter)
            {
                Description = _resource.getLanguage(xml.Description),
                DescriptionImage = xml.DescriptionImage,
            };
            // GetBlockNameList with 2 values gives the loop three labels around its two settings.
            var vm = new MainViewModel(_resource, _driverInfo, _xmlBlockValueDic)
            {
                ContentView = block,
                SingleBlockNo = xml.BlockNo,
                IsLoop = true,
                NcCodeList = new List<string> { xml.NcCode },
                BlockNameList = GetBlockNameList(xml.Name, 2),
                Description = block.Description,
                DescriptionImage = block.DescriptionImage,
            };
            // The loop's first value comes from the connected driver's value definition for the
            // loop block number, or is empty when there is none.
            vm.SettingValue1 = GetBlockValues()?.BlockValues.FirstOrDefault(x => x.BlockNo == xml.BlockNo)?.InitValue1 ?? string.Empty;
            block.DataContext = vm;
            return block;
        }

        /// <summary>
        /// ブロックの名前（設定値の間の文字列、"|"区切り）。設定値の数＋1個にそろえる
        /// </summary>
        private List<string> GetBlockNameList(string resId, int valueCount)
        {
            // Padded or cut to valueCount + 1 entries. For example, a text splitting into A and B
            // with 2 values gives A, B and an empty label, and one splitting into A, B, C, D with
            // 1 value gives A and B.
            var names = _resource.getLanguage(resId).Split(ConstDefinition.SPLIT_VALUE).ToList();
            while (names.Count < valueCount + 1)
            {
                names.Add(string.Empty);
            }
            return names.Take(valueCount + 1).ToList();
        }

        private static string[] SplitValues(string values)
        {
            // Null rather than an empty array, so an absent initial value is passed on as null.
            return string.IsNullOrEmpty(values) ? null : values.Split(ConstDefinition.SPLIT_VALUE);
        }

        /// <summary>
        /// 接続先のドライバのブロック設定値の定義
        /// </summary>
        private XMLVisualProgramValue GetBlockValues()
        {
            // Falls back to Other when the driver matches no known family; the checks run in order
            // and the first match wins.
            var type = global::VisualProgram.DriverType.Other;
            string driverType = _driverInfo.DriverType;
            if (DriverTypeManager.IsAXD_NOT_EXP_Driver(driverType))
            {
                type = global::VisualProgram.DriverType.AXD_AX4R_TYPE;
            }
            else if (DriverTypeManager.IsAXD_EXP_Driver(driverType))
            {
                type = global::VisualProgram.DriverType.AXD_AX4R_E_TYPE;
            }
            else if (driverType == ResourceManager.ResourceManager.XS_TYPE)
            {
                type = global::VisualProgram.DriverType.XS_TYPE;
            }
            return _xmlBlockValueDic[type];
        }

        /// <summary>
        /// ブロック番号のブロックを作る（設定値 null はブロック定義の初期値）
        /// </summary>
        private MainViewModel CreateViewModel(string blockNo, string[] values)
        {
            // Only block numbers with a palette sample can be created; combination samples are
            // keyed by their full single_block_no string.
            if (blockNo == null || !_blockSamples.TryGetValue(blockNo, out var sample)) return null;

            MainViewModel vm;
            // Samples implementing IBlock get a fresh view model built from the block definitions.
            // Any other sample is copied, and only its first value is overridden.
            if (sample is IBlock block)
            {
                var ncCodeList = GetSingleBlockXmlList(blockNo.Split(ConstDefinition.SPLIT_VALUE)).Select(x => x.NcCode).ToList();
                vm = new MainViewModel(block, values, blockNo, ncCodeList, _resource, _driverInfo, _xmlBlockValueDic);
            }
            else
            {
                vm = ((MainViewModel)sample.DataContext).DeepCopy();
                if (values != null && values.Length > 0)
                {
                    vm.SettingValue1 = values[0];
                }
            }
            // The final copy attaches SaveChangeValue so later value edits are recorded for undo.
            return vm.DeepCopy(SaveChangeValue);
        }

        /// <summary>
        /// 単一ブロックの画像（分類：DisplayMode.MODE1～5）
        /// </summary>
        private void SetSingleBlock(SingleControl block, int mode)
        {
            block.Style = TryFindResource($"BlockStyle{mode}") as Style;
        }

        /// <summary>
        /// 合成ブロックの画像（分類：DisplayMode.MODE6～10）
        /// </summary>
        private void SetComboBlock(CombinationControl block, int mode)
        {
            // Same lookup as for single blocks; combination modes 6 to 10 select BlockStyle6 to
            // BlockStyle10.
            block.Style = TryFindResource($"BlockStyle{mode}") as Style;
        }

        /// <summary>
        /// ブロック番号に該当するブロック定義
        /// </summary>
        private List<XmlVisualProgram> GetSingleBlockXmlList(string[] blockNos)
        {
            // Keeps the order of blockNos and drops unknown numbers.
            return blockNos.Select(no => _xmlBlockInfo?.Blocks.FirstOrDefault(x => x.BlockNo == no))
                           .Where(x => x != null).ToList();
        }

        /// <summary>
        /// 合成ブロック内の単一ブロック（分類は最初に表示される分類）
        /// </summary>
        private List<UserControl> CreateSingleBlockList(List<XmlVisualProgram> xmlList)
        {
            return xmlList.Select(xml =>
            {
                int[] orders = { xml.Mode1, xml.Mode2, xml.Mode3, xml.Mode4, xml.Mode5 };
                // Uses the first category with a non-negative order. With none, FindIndex gives
                // -1, mode becomes 0, and Math.Max raises it to MODE1. Orders {-1, 3, ...} give
                // MODE2.
                int mode = Array.FindIndex(orders, x => 0 <= x) + 1;
                return (UserControl)CreateSingleBlock(xml, (DisplayMode)Math.Max(1, mode));
            }).ToList();
        }
        #endregion

        #region ブロックの操作
        /// <summary>
        /// Unsubscribing first keeps a single subscription when Loaded fires more than once for the
        /// same control.
        /// </summary>
        private void Block_Loaded(object sender, RoutedEventArgs e)
        {
            switch (sender)
            {
                case SingleControl single:
                    single.OnConditionMouseEnter -= Thumb_MouseEnter;
                    single.OnConditionMouseEnter += Thumb_MouseEnter;
                    break;
                case CombinationControl combination:
                    combination.OnConditionMouseEnter -= Thumb_MouseEnter;
                    combination.OnConditionMouseEnter += Thumb_MouseEnter;
                    combination.OnButtonClick -= Combination_ButtonClick;
                    combination.OnButtonClick += Combination_ButtonClick;
                    break;
                case LoopControl loop:
                    loop.OnConditionMouseEnter -= Thumb_MouseEnter;
                    loop.OnConditionMouseEnter += Thumb_MouseEnter;
                    break;
            }
        }

        /// <summary>
        /// ブロックの説明を表示する
        /// </summary>
        private void Thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            var vm = (sender as FrameworkElement)?.DataContext as MainViewModel;
            // Case order matters. A combination hovered over one of its inner single blocks shows
            // the view model's description. A combination hovered elsewhere falls to the IBlock
            // case and shows its own description.
            string text = sender switch
            {
                CombinationControl when e.Source is SingleControl => vm?.DispDescription,
                SingleControl => vm?.DispDescription,
                IBlock block => block.Description,
                LoopControl loop => loop.Description,
                _ => null
            };
            string image = (sender as IBlock)?.DescriptionImage ?? (sender as LoopControl)?.DescriptionImage;

            DescriptionText.Text = text;
            // Images are resolved as pack URIs inside the AX-Tools assembly; an empty path clears
            // the picture.
            DescriptionImageView.Source = string.IsNullOrEmpty(image) ? null : new BitmapImage(new Uri($"pack://application:,,,/AX-Tools;component/{image}"));
        }

        /// <summary>
        /// 合成ブロックを単一ブロックに分解する
        /// </summary>
        private void Combination_ButtonClick(object sender, RoutedEventArgs e)
        {
            // Only a view model that has inner single blocks and is placed in the area can be
            // split.
            if ((sender as FrameworkElement)?.DataContext is not MainViewModel vm || vm.SingleBlockList == null) return;
            int index = Manager.ObjSetAreaList.IndexOf(vm);
            if (index < 0) return;

            // Undo is recorded before anything changes.
            Manager.SaveDoObj(DoObj.DoOpe.Combination, _trashManager.TrashList);

            // If the combination sat inside a loop, the singles that replace it join the same
            // loop.
            var loop = Manager.LoopObjList.FirstOrDefault(x => x.MoveList.Contains(vm));
            var singles = new List<MainViewModel>();
            for (int n = 0; n < vm.SingleBlockList.Count; n++)
            {
                if (vm.SingleBlockList[n] is IBlock block)
                {
                    singles.Add(Manager.CreateObj(vm, block, n, SaveChangeValue));
                }
            }

            Manager.DeleteObj(vm);
            for (int i = 0; i < singles.Count; i++)
            {
                // Each single is inserted after the previous one, starting at the combination's
                // former index, in part order.
                Manager.ObjSetAreaList.Insert(index + i, singles[i]);
                loop?.AddMoveList(singles[i]);
            }
            Manager.ClearTargetObjList();
            // Splitting raises the block count, so any excess over the limit is removed before
            // post-processing.
            DeleteBlockOverLimit();
            DoPostProcessing();
        }

        private void DeleteSelected()
        {
            // Without a selection, nothing is deleted and no undo entry is recorded.
            if (Manager.TargetObjList.Count == 0) return;

            SaveDeleteHis();
            MoveToTrash();
            DoPostProcessing();
        }

        /// <summary>
        /// 選択中のブロックをゴミ箱へ移す
        /// </summary>
        private void MoveToTrash()
        {
            // Sorting first keeps the trash entry's blocks in area order.
            SortTargets();
            var list = Manager.TargetObjList.ToList();
            if (list.Count == 0) return;

            var thumb = _trashManager.MakeTrashBlockSelectArea(list);
            _trashThumbs[(TrashViewModel)thumb.DataContext] = thumb;
            // Newest trash entries go to the top of the panel; the thumb is kept in _trashThumbs
            // so undo can show it again.
            TrashStackPanel.Children.Insert(0, thumb);
            _trashManager.AddTrashHis(thumb, TrashStackPanel);

            Manager.DeleteObj();
            Manager.ClearTargetObjList();
        }

        private void CopyBlock()
        {
            if (Manager.TargetObjList.Count == 0) return;

            SortTargets();
            Manager.Copy();
            // The Paste button's enabled state also serves as the check for Ctrl+V.
            BtnPaste.IsEnabled = true;
        }

        private void PasteBlock(bool isDuplicate)
        {
            // Duplicate needs a selection; paste needs an earlier copy, read from the Paste
            // button's enabled state.
            if (isDuplicate ? Manager.TargetObjList.Count == 0 : !BtnPaste.IsEnabled) return;

            if (isDuplicate)
            {
                Manager.SaveDoObj(DoObj.DoOpe.Duplicate, _trashManager.TrashList);
                SortTargets();
                Manager.Duplicate();
            }
            else
            {
                Manager.SaveDoObj(DoObj.DoOpe.Paste, _trashManager.TrashList);
                Manager.Paste();
            }
            DeleteBlockOverLimit();
            DoPostProcessing();
        }

        private void Undo()
        {
            var his = Manager.BlockHis.GetHis();
            // Nothing happens when the history is empty.
            if (his == null) return;

            Manager.UndoObjSetAreaList(his.UndoObjList);

            // The trash panel is rebuilt from the restored list using the stored thumbs; entries
            // with no stored thumb are not shown.
            TrashStackPanel.Children.Clear();
            _trashManager.TrashList = his.TrashList.ToList();
            foreach (var trash in _trashManager.TrashList)
            {
                if (_trashThumbs.TryGetValue(trash, out var thumb))
                {
                    TrashStackPanel.Children.Add(thumb);
                }
            }

            Manager.ClearTargetObjList();
            DoPostProcessing();
        }

        /// <summary>
        /// ブロックが上限（100）を超えたら超えた分を削除する
        /// </summary>
        private void DeleteBlockOverLimit()
        {
            // Numbers must be current before the count is checked.
            Manager.UpdateBlockNum();
            if (!Manager.CheckBlockNum()) return;

            ShowMessage("RES_ID_VISUALPROGRAM_MAX_EXCESS_MESSAGE");
            Manager.DeleteBlockOver();
        }

        /// <summary>
        /// 選択中のブロックをブロック配置エリアの並び順にする
        /// </summary>
        private void SortTargets()
        {
            // Sorts by index in the area list; blocks not in the area get -1 and sort first.
            Manager.TargetObjList.Sort((a, b) => Manager.ObjSetAreaList.IndexOf(a).CompareTo(Manager.ObjSetAreaList.IndexOf(b)));
        }

        private void SelectObj(MainViewModel vm)
        {
            var modifiers = Keyboard.Modifiers;
            // Shift selects a range. Otherwise Ctrl adds the block to the selection, and a plain
            // click on an already selected block keeps the selection, so a multi-block drag can
            // start from it.
            if (modifiers.HasFlag(ModifierKeys.Shift))
            {
                Manager.SelectRange(vm);
            }
            else
            {
                if (modifiers.HasFlag(ModifierKeys.Control))
                {
                    Manager.AddTargetObjList(vm);
                }
                else if (!Manager.TargetObjList.Contains(vm))
                {
                    Manager.Select(vm);
                }
                // Selecting a loop also selects the blocks it contains.
                if (vm.IsLoop)
                {
                    Manager.AddTargetObjList(vm.MoveList);
                }
                Manager.SetSelectIndex(vm);
            }
            UpdateSelectState();
        }

        private void UpdateSelectState()
        {
            foreach (var vm in Manager.ObjSetAreaList)
            {
                vm.IsSelectState = Manager.TargetObjList.Contains(vm);
            }
        }

        /// <summary>
        /// 表示されたブロックの大きさで並べ直す（ブロックの中身は Loaded で作られるので、その後に行う）
        /// </summary>
        private void ScheduleRefresh()
        {
            if (_isRefreshPending) return;
            _isRefreshPending = true;

            // ContextIdle runs after pending layout and render work, by which time the block
            // controls have been built and measured.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _isRefreshPending = false;
                // Skipped during a drag so remeasuring does not shift blocks under the pointer;
                // DoPostProcessing at the end of the drag queues another refresh.
                if (_dragKind != DragKind.None) return;

                UpdateLayout();
                // Loops are left out, and only containers with a positive height update the stored
                // size, so unrealised blocks keep their previous size.
                foreach (var vm in Manager.ObjSetAreaList.Where(x => !x.IsLoop))
                {
                    if (ObjSetArea.ItemContainerGenerator.ContainerFromItem(vm) is FrameworkElement container && 0 < container.ActualHeight)
                    {
                        vm.ObjSize = new Size(container.ActualWidth, container.ActualHeight);
                    }
                }
                Manager.UpdateObjPosition();
                UpdateAreaSize();
            }), DispatcherPriority.ContextIdle);
        }

        private void UpdateAreaSize()
        {
            double maxX = Manager.GetMaxPointX();
            double maxY = Manager.GetMaxPointY();
            // A NaN extent counts as zero. With AreaMargin 60, a max Y of 400 gives a canvas
            // height of 520, and a max X of 300 gives a width of 360.
            ObjCanvas.Width = (double.IsNaN(maxX) ? 0 : maxX) + AreaMargin;
            ObjCanvas.Height = (double.IsNaN(maxY) ? 0 : maxY) + AreaMargin * 2;
        }

        private void SetModeSelectGridWidth(DisplayMode mode)
        {
            FrameworkElement panel = mode switch
            {
                DisplayMode.MODE1 => ModeSelectPanel1,
                DisplayMode.MODE2 => ModeSelectPanel2,
                DisplayMode.MODE3 => ModeSelectPanel3,
                DisplayMode.MODE4 => ModeSelectPanel4,
                DisplayMode.MODE5 => ModeSelectPanel5,
                DisplayMode.TRASH => TrashStackPanel,
                _ => null
            };
            if (panel == null) return;

            // Measuring with unlimited space gives the panel's natural width; the scrollbar width
            // is added, and the result never drops below PaletteMinWidth.
            panel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            ModeSelectGrid.Width = Math.Max(PaletteMinWidth, panel.DesiredSize.Width + SystemParameters.VerticalScrollBarWidth);
        }

        private void ShowMessage(string resId)
        {
            MessageBox.Show(_resource.getLanguage(resId), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        #endregion

        #region マウス・キー操作
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // After a read, the view scrolls to the top and drops history once; post-processing
            // runs on every load.
            if (IsReadAfter)
            {
                IsReadAfter = false;
                ObjAreaScroll.ScrollToTop();
                ClearHis();
            }
            DoPostProcessing();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into a text box, such as a block value, are left to the text box.
            if (Keyboard.FocusedElement is TextBox) return;

            // Requires Ctrl alone, so combinations such as Ctrl+Shift+C are not shortcuts.
            bool isCtrl = Keyboard.Modifiers == ModifierKeys.Control;
            switch (e.Key)
            {
                case Key.Delete:
                    DeleteSelected();
                    break;
                case Key.C when isCtrl:
                    CopyBlock();
                    break;
                case Key.V when isCtrl:
                    PasteBlock(false);
                    break;
                case Key.D when isCtrl:
                    PasteBlock(true);
                    break;
                case Key.Z when isCtrl:
                    Undo();
                    break;
                default:
                    // Other keys return early so e.Handled stays false.
                    return;
            }
            e.Handled = true;
        }

        private void BtnUndo_Click(object sender, RoutedEventArgs e) => Undo();

        private void BtnCopy_Click(object sender, RoutedEventArgs e) => CopyBlock();

        private void BtnPaste_Click(object sender, RoutedEventArgs e) => PasteBlock(false);

        private void BtnDuplicate_Click(object sender, RoutedEventArgs e) => PasteBlock(true);

        private void BtnDelete_Click(object sender, RoutedEventArgs e) => DeleteSelected();

        /// <summary>
        /// モードセレクトのブロックを押した（新しいブロックのドラッグ）
        /// </summary>
        private void Palette_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Presses inside a text box are left for editing.
            if (FindAncestor<TextBoxBase>(e.OriginalSource as DependencyObject) != null) return;

            var source = e.OriginalSource as DependencyObject;
            // Climbs from the hit element to the element whose parent panel is a direct child of
            // the sender, which is the sample block itself.
            while (source != null && !(source is FrameworkElement element && element.Parent is Panel panel && panel.Parent == sender))
            {
                source = GetParent(source);
            }
            if (source is not FrameworkElement sample || sample.DataContext is not MainViewModel) return;

            // StartPress resets _grabOffset, so the offset is set after it.
            StartPress(DragKind.New, e);
            _pressSample = sample;
            _grabOffset = e.GetPosition(sample);
        }

        /// <summary>
        /// ブロック配置エリアを押した（ブロックの選択・移動、範囲選択）
        /// </summary>
        private void ObjCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            // Presses on text boxes and on buttons, such as a combination's split button, are left
            // to those controls.
            if (FindAncestor<TextBoxBase>(source) != null || FindAncestor<ButtonBase>(source) != null) return;

            // Taking focus lets the keyboard shortcuts in PreviewKeyDown reach this control.
            Focus();
            var vm = (ObjSetArea.ContainerFromElement(source) as FrameworkElement)?.DataContext as MainViewModel;
            // A press on empty canvas clears the selection and starts a rectangle selection.
            if (vm == null)
            {
                Manager.ClearTargetObjList();
                UpdateSelectState();
                StartPress(DragKind.Select, e);
                return;
            }

            SelectObj(vm);
            StartPress(DragKind.Move, e);
        }

        /// <summary>
        /// ゴミ箱のブロックを押した（ブロック配置エリアへ戻すドラッグ）
        /// </summary>
        private void Trash_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            if (FindAncestor<TextBoxBase>(source) != null) return;

            var thumb = FindAncestor<Thumb>(source);
            if (thumb?.DataContext is not TrashViewModel) return;

            StartPress(DragKind.Trash, e);
            _pressTrash = thumb;
            _grabOffset = e.GetPosition(thumb);
            // Marked handled so the thumb does not begin its own drag.
            e.Handled = true;
        }

        private void StartPress(DragKind kind, MouseButtonEventArgs e)
        {
            _dragKind = kind;
            _isDragging = false;
            // Every drag kind works in ObjCanvas coordinates, including drags that start in the
            // palette or the trash.
            _pressPoint = _lastPoint = e.GetPosition(ObjCanvas);
            _grabOffset = new Point();
        }

        private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragKind == DragKind.None) return;

            var pt = e.GetPosition(ObjCanvas);
            if (!_isDragging)
            {
                // If the button was released where no event reached here, the press is abandoned.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    _dragKind = DragKind.None;
                    return;
                }
                // Movement below the system drag distance on both axes is still treated as a
                // click.
                if (Math.Abs(pt.X - _pressPoint.X) < SystemParameters.MinimumHorizontalDragDistance &&
                    Math.Abs(pt.Y - _pressPoint.Y) < SystemParameters.MinimumVerticalDragDistance) return;

                if (!BeginDrag(pt))
                {
                    _dragKind = DragKind.None;
                    return;
                }
                _isDragging = true;
                // Capture keeps move and release events coming here after the pointer leaves the
                // control.
                Mouse.Capture(this);
            }

            UpdateDrag(pt);
            // Kept so a Move drag can apply the distance since the previous event.
            _lastPoint = pt;
        }

        private void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragKind == DragKind.None) return;

            // 先にキャプチャを外す（メッセージ表示で LostMouseCapture から二重に終わらせない）
            bool isDragging = _isDragging;
            _isDragging = false;
            if (Mouse.Captured == this) ReleaseMouseCapture();

            // A press that never became a drag only resets the press state; a selection made on
            // press stays.
            if (isDragging)
            {
                EndDrag(e.GetPosition(ObjCanvas), false);
                e.Handled = true;
            }
            _dragKind = DragKind.None;
        }

        private void UserControl_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Losing capture mid-drag ends the drag as a cancel at the last known point.
            if (_dragKind == DragKind.None || !_isDragging) return;

            EndDrag(_lastPoint, true);
            _dragKind = DragKind.None;
            _isDragging = false;
        }

        private bool BeginDrag(Point pt)
        {
            switch (_dragKind)
            {
                case DragKind.New:
                    // The sample is copied so the dragged block does not share its view model with
                    // the palette.
                    var vm = ((MainViewModel)_pressSample.DataContext).DeepCopy();
                    Manager.CreateDummy(new Size(_pressSample.ActualWidth, _pressSample.ActualHeight), Subtract(pt, _grabOffset), vm, SaveChangeValue);
                    DummyArea.DataContext = Manager.DummyObj;
                    DummyArea.Content = Manager.DummyObj;
                    DummyArea.Visibility = Visibility.Visible;
                    Manager.SetTempList();
                    return true;

                case DragKind.Move:
                    // Returning false abandons the press when nothing is selected.
                    if (Manager.TargetObjList.Count == 0) return false;
                    SortTargets();
                    // The undo entry is only prepared here; at drop it is committed for a trash
                    // move or a reorder, and otherwise discarded.
                    Manager.CreateTempDoObj(DoObj.DoOpe.Move, _trashManager.TrashList);
                    Manager.SetTempList();
                    return true;

                case DragKind.Trash:
                    Manager.CreateTrashDummy((TrashViewModel)_pressTrash.DataContext, Subtract(pt, _grabOffset), SaveChangeValue);
                    TrashDummyArea.ItemsSource = Manager.DummyTrashList;
                    Manager.SetTempList();
                    return true;

                case DragKind.Select:
                    SelectRect.Visibility = Visibility.Visible;
                    return true;
            }
            return false;
        }

        private void UpdateDrag(Point pt)
        {
            var blockPt = Subtract(pt, _grabOffset);
            switch (_dragKind)
            {
                case DragKind.New:
                    Manager.UpdateObjPosition();
                    Manager.DummyObj.PointX = blockPt.X;
                    Manager.UpdateDummy(blockPt);
                    // The insertion preview is computed only while the pointer is over the
                    // placement area.
                    if (IsOver(ObjAreaScroll))
                    {
                        Manager.SetTempList();
                        Manager.UpdatePositionY();
                    }
                    break;

                case DragKind.Move:
                    // Moves by the distance since the previous event, not by the total distance.
                    Manager.MoveObj(Subtract(pt, _lastPoint), true);
                    Manager.UpdateTempPosition();
                    break;

                case DragKind.Trash:
                    Manager.UpdateObjPosition();
                    Manager.UpdateTrashDummy(blockPt);
                    foreach (var dummy in Manager.DummyTrashList)
                    {
                        dummy.PointX = blockPt.X;
                        if (!dummy.IsLoop) continue;

                        // ループ内のブロックはループの上部の下に並べる
                        double innerY = dummy.PointY + dummy.ObjSize.Height / 2;
                        foreach (var inner in dummy.MoveList)
                        {
                            inner.PointY = innerY;
                            innerY += inner.ObjSize.Height;
                        }
                    }
                    if (IsOver(ObjAreaScroll))
                    {
                        Manager.SetTempList();
                        Manager.UpdateTrashPositionY();
                    }
                    break;

                case DragKind.Select:
                    // Taking the minimum corner and absolute sizes lets the rectangle be drawn in
                    // any direction.
                    Canvas.SetLeft(SelectRect, Math.Min(pt.X, _pressPoint.X));
                    Canvas.SetTop(SelectRect, Math.Min(pt.Y, _pressPoint.Y));
                    SelectRect.Width = Math.Abs(pt.X - _pressPoint.X);
                    SelectRect.Height = Math.Abs(pt.Y - _pressPoint.Y);
                    break;
            }
        }

        private void EndDrag(Point pt, bool isCancel)
        {
            switch (_dragKind)
            {
                case DragKind.New:
                    Manager.UpdateObjPosition();
                    // A cancelled drop, a drop outside the area, or one that breaks the limits
                    // adds nothing; the dummy is removed in every case.
                    if (!isCancel && IsOver(ObjAreaScroll) && CanAddBlocks(Manager.CheckBlockNum(true), Manager.DummyObj.IsLoop))
                    {
                        Manager.SaveDoObj(DoObj.DoOpe.Insert, _trashManager.TrashList);
                        Manager.ClearTargetObjList();
                        Manager.AddTargetObjList();
                        Manager.AddObjSetAreaList();
                    }
                    DummyArea.Visibility = Visibility.Collapsed;
                    DummyArea.Content = null;
                    DummyArea.DataContext = null;
                    Manager.DeleteDummy();
                    break;

                case DragKind.Move:
                    // Dropping on the palette or the trash button sends the moved blocks to the
                    // trash; otherwise the reorder is recorded only when ReplaceObj reports a
                    // change.
                    if (!isCancel && (IsOver(ModeSelectGrid) || IsOver(BtnTrash)))
                    {
                        Manager.SaveTmpObj(DoObj.DoOpe.Delete);
                        Manager.UpdateObjPosition();
                        MoveToTrash();
                    }
                    else if (!isCancel && Manager.ReplaceObj())
                    {
                        Manager.SaveTmpObj();
                    }
                    Manager.ClearTempDoObj();
                    break;

                case DragKind.Trash:
                    var trash = (TrashViewModel)_pressTrash.DataContext;
                    Manager.UpdateObjPosition();
                    // The trash entry leaves the panel only after its blocks are inserted; a
                    // failed drop leaves it in the trash.
                    if (!isCancel && IsOver(ObjAreaScroll) && CanAddBlocks(Manager.CheckTrashAddNum(trash), trash.HasLoop))
                    {
                        Manager.SaveDoObj(DoObj.DoOpe.Insert, _trashManager.TrashList);
                        Manager.ClearTargetObjList();
                        Manager.AddTargetTrashObjList();
                        Manager.AddObjSetAreaList();
                        _trashManager.DeleteTrashBlockSelectArea(TrashStackPanel, _pressTrash);
                    }
                    TrashDummyArea.ItemsSource = null;
                    Manager.DeleteTrashDummy();
                    break;

                case DragKind.Select:
                    SelectRect.Visibility = Visibility.Collapsed;
                    if (!isCancel)
                    {
                        // A Rect built from two corners is correct for any drag direction.
                        Manager.SetTargetObjList(new Rect(_pressPoint, pt));
                    }
                    break;
            }

            // Runs for every drag kind, including cancelled drags, and finishes with
            // post-processing.
            Manager.ClearTempList();
            _pressSample = null;
            _pressTrash = null;
            DoPostProcessing();
        }

        /// <summary>
        /// ブロックを追加できるか（上限100、ループは1つまで）
        /// </summary>
        private bool CanAddBlocks(bool isOverNum, bool hasLoop)
        {
            // The count check comes first, so a drop that breaks both limits shows only the count
            // message.
            if (isOverNum)
            {
                ShowMessage("RES_ID_VISUALPROGRAM_MAX_EXCESS_MESSAGE");
                return false;
            }
            if (hasLoop && 0 < Manager.LoopObjList.Count)
            {
                ShowMessage("RES_ID_VISUALPROGRAM_LOOP_EXCESS_MESSAGE");
                return false;
            }
            return true;
        }

        private static bool IsOver(FrameworkElement element)
        {
            // Hidden elements never count as hovered; the pointer is tested in the element's own
            // coordinates against its rendered size.
            if (!element.IsVisible) return false;
            var p = Mouse.GetPosition(element);
            return 0 <= p.X && 0 <= p.Y && p.X < element.ActualWidth && p.Y < element.ActualHeight;
        }

        private static Point Subtract(Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y);
        }

        private static DependencyObject GetParent(DependencyObject d)
        {
            // Uses the visual-tree parent for visuals and the logical parent otherwise, e.g. for
            // text elements that are not visuals.
            return (d is Visual || d is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
        }

        private static T FindAncestor<T>(DependencyObject d) where T : DependencyObject
        {
            // Starts with d itself, so a matching element is returned directly; null when no
            // ancestor matches.
            while (d != null && d is not T)
            {
                d = GetParent(d);
            }
            return d as T;
        }
        #endregion
    }
}
