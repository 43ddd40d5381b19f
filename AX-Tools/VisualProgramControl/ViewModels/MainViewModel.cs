/*
 * Holds the state of one program block on the visual editor canvas for data binding: its UI block,
 * position, size, loop nesting, NC code lines and up to four setting values. Setting values are
 * checked against limits looked up by block number in XML tables chosen by the connected driver
 * type. Accepted values are normalized through a double round trip and reported to the owner
 * through a stored callback. Combination blocks carry several block numbers joined by '|', and
 * setting numbers are mapped onto their sub-blocks by counting each sub-block's settings. Loop
 * blocks keep an ordered list of the blocks placed under them, and their heights make up the
 * loop's Y extent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using System.Windows.Controls;
using VisualProgramControl.Models;
using VisualProgramControl.Views;
using VisualProgramControl.Views.Blocks;
using System.Xml.Serialization;
using VisualProgramControl.XML;
using ResourceManager;
using VisualProgram;
using System.Windows.Ink;

namespace VisualProgramControl.ViewModels
{
    /// <summary>
    /// Limits for one setting value as read from an XML block entry; a default instance (all
    /// strings null, Len 0) is returned whenever no entry or setting number matches.
    /// </summary>
    public struct BlockSettingValue
    {
        public string ValueType;
        public string InitValue;
        public string MinValue;
        public string MaxValue;
        public string InputSpecialValue;

        public int Len;

        public BlockSettingValue(string valueType, string initValue, string minValue, string maxValue, string inputSpecialValue)
        {
            ValueType = valueType;
            InitValue = initValue;
            MinValue = minValue;
            MaxValue = maxValue;
            InputSpecialValue = inputSpecialValue;

            // Len is derived from the minimum and maximum strings by
            // CheckValue.GetMaxDecimalPlaces, so it is fixed when the struct is built.
            Len = CheckValue.GetMaxDecimalPlaces(MinValue, MaxValue);
        }
    }


    /// <summary>
    /// Each instance is bound to one block view; properties that go through SetProperty raise
    /// change notifications, while plain auto-properties such as Description, ObjSize, IsLoop and
    /// NcCodeList do not.
    /// </summary>
    public class MainViewModel : BindableBase
    {
        private ResourceManager.ResourceManager _resource;
        private readonly ResourceManager.DriverInfo _driverInfo;
        /// <summary>
        /// Keyed by driver type; GetPrgValue reads the DriverType.Other entry before choosing any
        /// other, so that key must be present.
        /// </summary>
        private Dictionary<DriverType, XMLVisualProgramValue> _xmlBlockValueDic;
        private const int LOOP_MARGIN = 15;   //ループブロックで下の部分にブロック引っ付くのをいい感じに見せるため15〔pt〕開ける。このスペーサと見られるサイズはブロック内に収める。

        //内部パラを設定後、親クラスに通知するMethod
        private Action _saveChangeMethod;

        //BlockUI
        private object _contentView;
        /// <summary>
        /// Holds the block UI (an IBlock); GetValueInfo casts it to CombinationControl to reach the
        /// sub-blocks.
        /// </summary>
        public object ContentView
        {
            get { return _contentView; }
            set { SetProperty(ref _contentView, value); }
        }

        //blockNo文字の表示          
        private string _singleBlockNo;
        /// <summary>
        /// Block number used as the XML lookup key; for a combination block several numbers are
        /// joined by '|', one per entry of SingleBlockList in the same order.
        /// </summary>
        public string SingleBlockNo
        {
            get { return _singleBlockNo; }
            set { SetProperty(ref _singleBlockNo, value); }
        }
        public string Description { get; set; }

        //dsecription 画像
        private string _descriptionImage;
        public string DescriptionImage
        {
            get { return _descriptionImage; }
            set { SetProperty(ref _descriptionImage, value); }
        }

        private double _pointX;
        public double PointX
        {
            get { return _pointX; }
            set { SetProperty(ref _pointX, value); }
        }

        private double _pointY;
        public double PointY
        {
            get { return _pointY; }
            set { SetProperty(ref _pointY, value); }
        }

        private int _zIndex;
        public int ZIndex 
        {
            get { return _zIndex; }
            set { SetProperty(ref _zIndex, value); }
        }

        /// <summary>
        /// Plain property without notification; for blocks under a loop its Height is summed into
        /// the loop's Y.
        /// </summary>
        public Size ObjSize { get; set ; }


        //NC
        //jumpBlk
        public int JumpBlkNo { get; set; }
        //NCコード　ブロックが持つべき
        public List<string> NcCodeList { get; set; }

        //Loop
        public bool IsLoop { get; set; }
        private double _y = LOOP_MARGIN;
        /// <summary>
        /// The setter stores the given base plus the heights of every block in MoveList, not the
        /// value itself: with base 0 and two children 40 and 30 high, Y becomes 70; with base 0 and
        /// no children it becomes 15. Reading Y and assigning it back therefore adds the child
        /// heights again unless MoveList is empty.
        /// </summary>
        public double Y { 
            get { return _y; }
            set { 
                double addValue = value;

                for (int i = 0; i < _moveList.Count; i++)
                {
                    addValue += _moveList[i].ObjSize.Height;
                }

                //無かったら次のブロックが描画されない
                if(addValue == 0)
                {
                    addValue = LOOP_MARGIN;
                }

                SetProperty(ref _y, addValue);  //通知してすられないと　高さが変更されない
            }
        }

        /// <summary>
        /// Blocks placed inside this loop, kept sorted by PointY through AddMoveList; Y is only
        /// recomputed when it is assigned, so changing this list alone leaves Y unchanged.
        /// </summary>
        private List<MainViewModel> _moveList = new List<MainViewModel>();
        public List<MainViewModel> MoveList { 
            get { return _moveList; }
            set { _moveList = value; }
        }

        /// <summary>
        /// Sub-block views of a combination block, or null for any other block; GetValueInfo and
        /// the splitting DeepCopy index it in step with the '|' parts of SingleBlockNo.
        /// </summary>
        public List<UserControl> SingleBlockList { get; set; }

        private bool _isSelectState;
        public bool IsSelectState
        {
            get { return _isSelectState; }
            set { SetProperty(ref _isSelectState, value); }
        }

        private int _blkNum;
        public int BlkNum { 
            get { return _blkNum; } 
            set { SetProperty(ref  _blkNum, value); }
        }

        public bool IsUnderLoop { 
            get { return _isUnderLoop; }
            set { SetProperty(ref _isUnderLoop, value); }
        }

        private bool _isUnderLoop;
        public DisplayMode CommandName { get; set; }

        private List<string> _blockName = new List<string>();
        public List<string> BlockNameList
        {
            get { return _blockName; }
            set { SetProperty(ref _blockName, value); }
        }


        #region ブロック設定用内部パラ
        /// <summary>
        /// Separator between block numbers in SingleBlockNo and between alternatives in
        /// InputSpecialValue.
        /// </summary>
        private readonly char SpecialSplitValue = '|';
        private readonly char SplitValue = ',';
        /// <summary>
        /// In InputSpecialValue '=' marks a range; ShowMessage swaps it for the wave dash, and '|'
        /// for ',', when listing the allowed values.
        /// </summary>
        private readonly char RangeSplitValue = '=';
        private readonly char RangeString = '～';

        private string _settingValue1 = string.Empty;
        /// <summary>
        /// Empty input is ignored and the old value stays. Otherwise the text is checked against
        /// the limits of setting 1; on failure a warning is shown and nothing is stored. Accepted
        /// text is stored after a double round trip, so "0.50" is kept as "0.5", and the owner is
        /// notified only when the normalized text differs from the stored one.
        /// </summary>
        public string SettingValue1
        {
            get
            {
                return _settingValue1;
            }
            set
            {
                if (value == string.Empty)
                {
                    return;
                }

                BlockSettingValue blockValue1 = GetValueInfo(1);
                if(CheckValue.CheckInputValue(blockValue1, value) == false)
                {
                    ShowMessage(blockValue1);
                    return;
                }

                double v;   //bindiの設定により0～1ではasLeftの処理で消えてしまう。さらに保存側のmainWindowで処理を分岐したくないため処理の見通し悪くても、下記のように処理。
                double.TryParse(value, out v);

                SaveBlockInputValue(_settingValue1, v.ToString());
                SetProperty(ref _settingValue1, v.ToString());    
            }
        }

        private string _settingValue2 = string.Empty;
        //機能ブロックのパラが1つ増えるので、4項目目　(その他のパラも同じ番号で詰めてます)
        public string SettingValue2
        {
            get
            {
                return _settingValue2;
            }
            set
            {
                if (value == string.Empty)
                {
                    return;
                }

                // A TYPE_PARAMETER setting skips the range check: any text that parses as a double
                // is accepted and normalized, and text that does not parse is dropped without a
                // message.
                BlockSettingValue blockValue2 = GetValueInfo(2);

                if (blockValue2.ValueType == "TYPE_PARAMETER")
                {

                    double id;
                    if (double.TryParse(value, out id) == false)
                    {
                        return;
                    }


                    SaveBlockInputValue(_settingValue2, id.ToString());
                    SetProperty(ref _settingValue2, id.ToString());
                    return;
                }

                if (CheckValue.CheckInputValue(blockValue2, value) == false)
                {
                    ShowMessage(blockValue2);
                    return;
                }

                double v;   //bindiの設定により0～1ではasLeftの処理で消えてしまう。さらに保存側のmainWindowで処理を分岐したくないため処理の見通し悪くても、下記のように処理。
                double.TryParse(value, out v);

                SaveBlockInputValue(_settingValue2, v.ToString());
                SetProperty(ref _settingValue2, v.ToString());
            }
        }

        private string _settingValue3 = string.Empty;
        /// <summary>
        /// Same flow as SettingValue1, using the limits of setting 3.
        /// </summary>
        public string SettingValue3
        {
            get
            {
                return _settingValue3;
            }
            set
            {
                if (value == string.Empty)
                {
                    return;
                }

                BlockSettingValue blockValue3 = GetValueInfo(3);
                if(CheckValue.CheckInputValue(blockValue3, value) == false)
                {
                    ShowMessage(blockValue3);
                    return;
                }

                double v;   //bindiの設定により0～1ではasLeftの処理で消えてしまう。さらに保存側のmainWindowで処理を分岐したくないため処理の見通し悪くても、下記のように処理。
                double.TryParse(value, out v);

                SaveBlockInputValue(_settingValue3, v.ToString());
                SetProperty(ref _settingValue3, v.ToString());    
            }
        }

        private string _settingValue4 = string.Empty;
        public string SettingValue4
        {
            get
            {
                return _settingValue4;
            }
            set
            {
                if (value == string.Empty)
                {
                    return;
                }

                // For a single block GetValueInfo has no case 4 and returns the default struct;
                // only a combination block maps number 4 onto a sub-block setting. The
                // TYPE_PARAMETER branch works as in SettingValue2.
                BlockSettingValue blockValue4 = GetValueInfo(4);
                if (blockValue4.ValueType == "TYPE_PARAMETER")
                {

                    double id;
                    if (double.TryParse(value, out id) == false)
                    {
                        return;
                    }


                    SaveBlockInputValue(_settingValue4, id.ToString());
                    SetProperty(ref _settingValue4, id.ToString());
                    return;
                }

                if (CheckValue.CheckInputValue(blockValue4, value) == false)
                {
                    ShowMessage(blockValue4);
                    return;
                }

                double v;   //bindiの設定により0～1ではasLeftの処理で消えてしまう。さらに保存側のmainWindowで処理を分岐したくないため処理の見通し悪くても、下記のように処理。
                double.TryParse(value, out v);

                SaveBlockInputValue(_settingValue4, v.ToString());
                SetProperty(ref _settingValue4, v.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Leaves the resource manager, driver info and XML tables unset, so ShowMessage shows
        /// nothing on such an instance.
        /// </summary>
        public MainViewModel()
        {

        }
        /// <summary>
        /// Builds the view model for a placed block; values from initValues or the XML entry are
        /// written straight to the backing fields.
        /// </summary>
        public MainViewModel(IBlock block, string[] initValues, string blockNo, List<string> ncCodeList, ResourceManager.ResourceManager resource, DriverInfo driverInfo, Dictionary<DriverType, XMLVisualProgramValue> xmlBlockValueDic )
        {
            _resource = resource;
            _driverInfo = driverInfo;
            _xmlBlockValueDic = xmlBlockValueDic;

            SingleBlockNo = blockNo;
            ContentView = block;
            CommandName = block.ClassificationName;

            BlockNameList = block.BlockNameList;
            SingleBlockList = (block as CombinationControl)?.SingleBlockList;

            NcCodeList = ncCodeList;



            Description = block.Description;
            DescriptionImage = block.DescriptionImage;


            // Without given values the initial values come from the XML entry for this block
            // number; only three are defined there, so setting 4 keeps its empty default, and an
            // unknown block number leaves all four settings empty.
            if (initValues == null)
            {
                XMLVisualPrgValue xmlValue = GetPrgValue(SingleBlockNo);

                if (xmlValue == null)
                {
                    return;
                }
                    


                initValues = new string[]
                {
                    xmlValue.InitValue1,
                    xmlValue.InitValue2,
                    xmlValue.InitValue3,
                };
            }

            // Values go straight into the backing fields, skipping validation, normalization and
            // the owner callback; array entries beyond the fourth are ignored.
            if (initValues.Length > 0)
            {
                _settingValue1 = initValues[0];
            }

            if (initValues.Length > 1)
            {
                _settingValue2 = initValues[1];
            }

            if (initValues.Length > 2)
            {
                _settingValue3 = initValues[2];
            }

            if (initValues.Length > 3)
            {
                _settingValue4 = initValues[3];
            }
        }

        /// <summary>
        /// Used by the copy methods to build an otherwise empty instance sharing the same lookup
        /// sources.
        /// </summary>
        public MainViewModel(ResourceManager.ResourceManager resource, ResourceManager.DriverInfo driverInfo, Dictionary<DriverType, XMLVisualProgramValue> xmlBlockValueDic)
        {
            _resource = resource;
            _driverInfo = driverInfo;
            _xmlBlockValueDic = xmlBlockValueDic;
        }

        /// <summary>
        /// Returns the limits of 1-based setting number no of this block. For a combination block
        /// the number runs across all sub-blocks, each contributing BlockNameList.Count - 1
        /// settings, and is translated into one sub-block's number and a local setting number.
        /// </summary>
        private BlockSettingValue GetValueInfo(int no) 
        {
            XMLVisualPrgValue xmlValue;

            string[] blocks = SingleBlockNo.Split(SpecialSplitValue);


            if (blocks.Length > 1)
            {
                List<UserControl> userControllerList = (ContentView as CombinationControl)?.SingleBlockList;

                //特例　ここがnull;なら呼び出し元の処理が不具合
                if (userControllerList == null)
                {
                    return new BlockSettingValue()
;
                }

                // Example: sub-blocks with BlockNameList counts 3 and 2 hold 2 and 1 settings; for
                // no 3 the sum reaches 2 at i 0 and 3 at i 1, so index is 1, sum falls back to 2
                // and no becomes 1, setting 1 of the second sub-block.
                int sum = 0;
                int index = 0;
                for (int i = 0; i < userControllerList.Count; i++)
                {
                    if (userControllerList[i] is IBlock single)
                    {
                        sum += single.BlockNameList.Count - 1;

                        if (sum >= no)
                        {
                            index = i;
                            sum -= single.BlockNameList.Count - 1 ;

                            break;
                        }
                    }
                }

                xmlValue = GetPrgValue(blocks[index]);
                no -= sum;
            }
            else
            {
                xmlValue = GetPrgValue(SingleBlockNo);
            }

            // No table entry for the block number yields the default struct.
            if (xmlValue == null)
            {
                return new BlockSettingValue();
            }

            // Only settings 1 to 3 exist in an XML entry, and only setting 1 carries
            // InputSpecialValue; any other number yields the default struct.
            switch(no)
            {
                case 1:
                    return new BlockSettingValue(xmlValue.ValueType1, xmlValue.InitValue1, xmlValue.MinValue1, xmlValue.MaxValue1, xmlValue.InputSpecialValue1);
                case 2:
                    return new BlockSettingValue(xmlValue.ValueType2, xmlValue.InitValue2, xmlValue.MinValue2, xmlValue.MaxValue2, string.Empty);
                case 3:
                    return new BlockSettingValue(xmlValue.ValueType3, xmlValue.InitValue3, xmlValue.MinValue3, xmlValue.MaxValue3, string.Empty);
            }

            return new BlockSettingValue(); 
        }

        /// <summary>
        /// Picks the XML table for the connected driver type, falling back to the Other table, and
        /// returns the first entry whose BlockNo equals blockNo, or null. The dictionary indexer
        /// throws KeyNotFoundException when the chosen key is missing.
        /// </summary>
        private XMLVisualPrgValue GetPrgValue(string blockNo)
        {

            XMLVisualProgramValue value = _xmlBlockValueDic[DriverType.Other];

            string driverType = _driverInfo.DriverType;
            if(DriverTypeManager.IsAXD_NOT_EXP_Driver(driverType) == true)
            {
                value = _xmlBlockValueDic[DriverType.AXD_AX4R_TYPE];
            }
            else if (DriverTypeManager.IsAXD_EXP_Driver(driverType) == true)
            {
                value = _xmlBlockValueDic[DriverType.AXD_AX4R_E_TYPE];
            }
            else if (driverType == ResourceManager.ResourceManager.XS_TYPE)
            {
                value = _xmlBlockValueDic[DriverType.XS_TYPE];
            }


            return value.BlockValues.FirstOrDefault(x => (x.BlockNo == blockNo));
        }

        /// <summary>
        /// MemberwiseClone copies every field, so reference members such as ContentView,
        /// BlockNameList, SingleBlockList and the callback are shared with this instance until
        /// replaced.
        /// </summary>
        private MainViewModel ShallowCopy()
        {
            return  (MainViewModel)this.MemberwiseClone();
        }
        /// <summary>
        /// Copy for placing this block at a new position and size: the move list and NC code list
        /// get new list objects holding the same items, while other references stay shared. Y is
        /// set after _moveList is replaced, so the given y plus the copied children's heights
        /// becomes the new Y.
        /// </summary>
        public MainViewModel DeepCopy(Size size, Point pt ,Action SaveChangeMethod ,double y = 0)
        {
            MainViewModel copyPrg = ShallowCopy();
            copyPrg._moveList = new List<MainViewModel>(_moveList);
            copyPrg.NcCodeList = NcCodeList == null ? null : new List<string>(NcCodeList);
            copyPrg.ObjSize = size;
            copyPrg.PointX = pt.X;
            copyPrg.PointY = pt.Y;
            copyPrg.Y = y;
            copyPrg._saveChangeMethod = SaveChangeMethod;   //深いコピーのため

            return copyPrg;
        }

        /// <summary>
        /// Builds a fresh instance and copies properties one by one; NcCodeList, BlockNameList,
        /// SingleBlockList and ContentView are shared, the move list starts empty and selection is
        /// cleared. When no callback is given, the source's callback is reused.
        /// </summary>
        public MainViewModel DeepCopy(Action SaveChangeMethod = null)
        {
            MainViewModel copyPrg = new(_resource, _driverInfo, _xmlBlockValueDic);

            copyPrg.ContentView = ContentView;
            copyPrg.SingleBlockNo = SingleBlockNo;
            copyPrg.PointX = PointX;
            copyPrg.PointY = PointY;
            copyPrg.ZIndex = ZIndex;
            copyPrg.ObjSize = ObjSize;
            copyPrg.JumpBlkNo = JumpBlkNo;
            copyPrg.NcCodeList = NcCodeList;
            copyPrg.IsLoop = IsLoop;
            copyPrg.MoveList = new List<MainViewModel>();
            // MoveList is empty here, so the source's stored total is kept as is; a zero total
            // would become 15.
            copyPrg.Y = Y;
            copyPrg.SingleBlockList = SingleBlockList;
            copyPrg.IsSelectState = false;
            copyPrg.BlkNum = BlkNum;
            copyPrg.CommandName = CommandName;
            copyPrg.BlockNameList = BlockNameList;
            copyPrg.Description = Description;
            copyPrg.DescriptionImage = DescriptionImage;
            // Settings go through their setters, so each is revalidated and normalized; the
            // callback is assigned only afterwards, so no owner notification fires during the
            // copy.
            copyPrg.SettingValue1 = SettingValue1;
            copyPrg.SettingValue2 = SettingValue2;
            copyPrg.SettingValue3 = SettingValue3;
            copyPrg.SettingValue4 = SettingValue4;
            if (SaveChangeMethod == null)
            {
                copyPrg._saveChangeMethod = _saveChangeMethod;
            }
            else
            {
                copyPrg._saveChangeMethod = SaveChangeMethod;
            }
            

            return copyPrg;
        }

        /// <summary>
        /// Splits out sub-block n (0-based) of this combination block as a standalone block shown
        /// by block. It takes the n-th '|' part of SingleBlockNo, the n-th NC code line and that
        /// sub-block's settings. NcCodeList and SingleBlockList of this instance are dereferenced,
        /// so both must be set.
        /// </summary>
        public MainViewModel DeepCopy(IBlock block ,int n, Action SaveChangeMethod )
        {
            MainViewModel copyPrg = new(_resource, _driverInfo, _xmlBlockValueDic);

            copyPrg.ContentView = block;
            copyPrg.PointX = PointX;
            copyPrg.PointY = PointY;
            copyPrg.ZIndex = ZIndex;
            copyPrg.ObjSize = ObjSize;
            copyPrg.JumpBlkNo = JumpBlkNo;
            copyPrg.IsLoop = IsLoop;
            copyPrg.MoveList = new List<MainViewModel>();
            copyPrg.Y = Y;
            copyPrg.SingleBlockList = null;
            copyPrg.IsSelectState = false;
            copyPrg.BlkNum = BlkNum;
            copyPrg.CommandName = block.ClassificationName;
            copyPrg.BlockNameList = block.BlockNameList;
            copyPrg.Description = block.Description;
            copyPrg.DescriptionImage = block.DescriptionImage;


            var blocks = SingleBlockNo.Split(SpecialSplitValue);
            // An n past the last part leaves SingleBlockNo unset on the copy.
            if(n < blocks.Length)
            {
                copyPrg.SingleBlockNo = blocks[n];
            }

            copyPrg.NcCodeList = new List<string>();

            if(n < NcCodeList.Count)
            {
                copyPrg.NcCodeList.Add(NcCodeList[n]);
            }

            // blockSum counts the settings of the sub-blocks before n, for SingleControl entries
            // only. Example: if sub-block 0 has 2 settings and n is 1, settings 3 and 4 of this
            // block become settings 1 and 2 of the copy.
            int blockSum = 0;
            for(int i = 0; i < SingleBlockList.Count; i++)
            {
                // n までの block を数える
                if (i >= n)
                {
                    break;
                }

                if(SingleBlockList[i] as SingleControl is SingleControl single)
                {
                    blockSum += single.BlockNameList.Count - 1;
                }
            }

            // Values go to the backing fields without validation or callback; settings past the
            // fourth are skipped by the switch, and combined numbers above 4 read as empty text.
            for(int i = 0; i < block.BlockNameList.Count - 1; i++)
            {
                string value =  GetSettingValue(blockSum + i + 1);

                switch (i)
                {
                    case int j when j == 0:
                        copyPrg._settingValue1 = value;
                        break;
                    case int j when j == 1:
                        copyPrg._settingValue2 = value;
                        break;
                    case int j when j == 2:
                        copyPrg._settingValue3 = value;
                        break;
                    case int j when j == 3:
                        copyPrg._settingValue4 = value;
                        break;
                }
            }


            copyPrg._saveChangeMethod = SaveChangeMethod;   

            return copyPrg;
        }

        /// <summary>
        /// Maps a 1-based combined number to the matching SettingValue property by building its
        /// name; any number outside 1 to 4 returns an empty string.
        /// </summary>
        private string GetSettingValue(int value)
        {
            string target = $"SettingValue{value}";

            return target switch
            {
                nameof(SettingValue1) => SettingValue1,
                nameof(SettingValue2) => SettingValue2,
                nameof(SettingValue3) => SettingValue3,
                nameof(SettingValue4) => SettingValue4,
                _ => string.Empty
            };
        }

        /// <summary>
        /// Inserts before the first block whose PointY is greater, keeping the list ordered top to
        /// bottom; with equal PointY the new block goes after the existing ones, and one already
        /// contained is ignored. Example: with children at PointY 10 and 50, adding one at 30
        /// inserts at index 1. Y is not recomputed here.
        /// </summary>
        public void AddMoveList(MainViewModel  addView)
        {
            if(_moveList.Contains(addView) == true)
            {
                return;
            }

             int index = _moveList.FindIndex(i =>i.PointY > addView.PointY );
            if(index == -1)
            {
                index = _moveList.Count;
            }

            _moveList.Insert(index, addView);

            return;
        }

        /// <summary>
        /// Removes the first occurrence if present; as with adding, Y is not recomputed.
        /// </summary>
        public void RemoveMoveList(MainViewModel deleteView)
        {
            _moveList.Remove(deleteView);
        }


        /// <summary>
        /// For a loop block returns the size minus the 15-unit bottom margin, so height 100 becomes
        /// 85; other blocks get the size unchanged.
        /// </summary>
        public Size GetSize(Size size)
        {
            if(IsLoop == false )
            {
                return size;
            }
            else
            {
                return new Size(size.Width, size.Height - LOOP_MARGIN);
            }
        }
        
        /// <summary>
        /// Shows a modal warning naming the allowed input. Without a resource manager nothing is
        /// shown, but the setter still rejects the value. An InputSpecialValue such as "0=10|20"
        /// appears as "0～10,20" in the first message; otherwise the minimum and maximum fill the
        /// second.
        /// </summary>
        private void ShowMessage(BlockSettingValue blockValue)
        {
            if (_resource == null)
            {
                return;
            }


            var title = _resource.getLanguage("RES_ID_APPNAME");

            string message;
            // 入力制限があるならばメッセージ分岐
            if (string.IsNullOrEmpty(blockValue.InputSpecialValue) == false)
            {
                string convertValue = blockValue.InputSpecialValue.Replace(RangeSplitValue, RangeString);
                convertValue = convertValue.Replace(SpecialSplitValue, SplitValue);

                message = string.Format( _resource.getLanguage("RES_ID_MESS_RANGE_ERROR_1"), convertValue);
            }
            else
            {
                message =  string.Format(_resource.getLanguage("RES_ID_MESS_RANGE_ERROR_2"), blockValue.MinValue, blockValue.MaxValue);
            }

            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }


        #region 説明to動作確認画面のタスク動作

        /// <summary>
        /// Set only by MakeDescription, without change notification, so a binding sees new text
        /// only when it next reads the property.
        /// </summary>
        private string _dispDescription = "";
        public string DispDescription
        {
            get { return _dispDescription; }
        }
        /// <summary>
        /// Uses the block's own description.
        /// </summary>
        public void MakeDescription()
        {
            _dispDescription = Description;
        }

        /// <summary>
        /// Uses the given text instead, such as one sub-block's description.
        /// </summary>
        public void MakeDescription(string singleDescription)
        {
            _dispDescription = singleDescription;
        }



        #endregion


        /// <summary>
        /// 親クラスに通知
        /// </summary>
        /// <param name="value"></param>
        /// <param name="newValue"></param>
        private void SaveBlockInputValue(string value , string newValue)
        {
            //Action式が渡されなかった場合は処理をしない
            if (_saveChangeMethod == null)
            {
                return;
            }

            //セッターが呼ばれた変化がない場合処理しない
            if(value == newValue)
            {
                return;
            }

            // The callback takes no arguments, so the owner must read the values itself; the
            // setters call this before storing, so the backing field still holds the old text
            // during the call.
            _saveChangeMethod();




        }

        /// <summary>
        /// After clearing, setting changes are still stored but no longer reported to the owner.
        /// </summary>
        public void ClearSaveChangeMethod()
        {
            _saveChangeMethod = null;
        }

        /// <summary>
        /// Exposes the 15-unit loop margin used by Y and GetSize.
        /// </summary>
        public int GetLoopMargin()
        {
            return LOOP_MARGIN;
        }
    }
}
