/*
 * Code-behind of a program block control. Dependency properties carry the selection, block count,
 * loop-end flag, classification, label texts, setting values and three image sets, and the control
 * builds its inner labels and text boxes from BlockNameList. A block is built either on its first
 * Loaded event or right away in the copy constructor that takes a binding offset, and _isCreated
 * keeps the Loaded path from building it a second time. Styling comes from BlockStyle using the
 * IntToBoolConverter resource. Mouse entry is forwarded through OnConditionMouseEnter after the
 * data context's MainViewModel builds its description.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using VisualProgramControl.ViewModels;

namespace VisualProgramControl.Views.Blocks
{
    /// <summary>
    /// ユーザーコントロールの動作
    /// </summary>
    public partial class SingleControl : UserControl, IBlock
    {
        /// <summary>
        /// Set after the first build by either path; once it is true root_Loaded returns at once,
        /// so a control that is loaded again keeps its children and does not subscribe its
        /// MouseEnter handler a second time.
        /// </summary>
        private bool _isCreated = false;

        #region 依存プロパティ
        // 選択されているかどうかを表すプロパティ
        public static readonly DependencyProperty IsSelectProperty =
            DependencyProperty.Register(nameof(IsSelect), typeof(bool), typeof(SingleControl), new PropertyMetadata(false));

        /// <summary>
        /// Read by the BlockStyle triggers through the element named root; when true, the select
        /// images are shown.
        /// </summary>
        public bool IsSelect
        {
            get { return (bool)GetValue(IsSelectProperty); }
            set { SetValue(IsSelectProperty, value); }
        }
        // 縁ブロックの個数を表す依存プロパティ
        public static readonly DependencyProperty BlockNumberProperty =
            DependencyProperty.Register(nameof(BlockNumber), typeof(int), typeof(SingleControl), new PropertyMetadata(0));

        /// <summary>
        /// Passed through IntToBoolConverter in the style triggers: when the block is not selected,
        /// values up to 90 choose the normal image and larger values choose the over image.
        /// </summary>
        public int BlockNumber
        {
            get { return (int)GetValue(BlockNumberProperty); }
            set { SetValue(BlockNumberProperty, value); }
        }
        // ループブロックの最後のブロックかどうか
        public static readonly DependencyProperty IsUnderLoopProperty =
            DependencyProperty.Register(nameof(IsUnderLoop), typeof(bool), typeof(SingleControl), new PropertyMetadata(false));

        /// <summary>
        /// When BlockNumber is up to 90 and the block is not selected, true switches the block and
        /// edge to their over images.
        /// </summary>
        public bool IsUnderLoop
        {
            get { return (bool)GetValue(IsUnderLoopProperty); }
            set { SetValue(IsUnderLoopProperty, value); }
        }
        // 分類を表す依存プロパティ
        public static readonly DependencyProperty ClassificationNameProperty =
            DependencyProperty.Register(nameof(ClassificationName), typeof(DisplayMode), typeof(SingleControl), new PropertyMetadata());

        public DisplayMode ClassificationName
        {
            get { return (DisplayMode)GetValue(ClassificationNameProperty); }
            set { SetValue(ClassificationNameProperty, value); }
        }
        // ブロックの名前の依存プロパティ
        public static readonly DependencyProperty BlockNameListProperty =
            DependencyProperty.Register(nameof(BlockNameList), typeof(List<string>), typeof(SingleControl), new PropertyMetadata(new List<string>()));

        /// <summary>
        /// The default list in the metadata is one instance shared by every control that never sets
        /// its own; its entries decide how many labels and text boxes CreateControl makes.
        /// </summary>
        public List<string> BlockNameList
        {
            get { return (List<string>)GetValue(BlockNameListProperty); }
            set { SetValue(BlockNameListProperty, value); }
        }
        // ブロックに指定される値1の依存プロパティ
        public static readonly DependencyProperty SettingValue1Property =
            DependencyProperty.Register(nameof(SettingValue1), typeof(string), typeof(SingleControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// SettingValue1 to 3 are properties of the control itself. The text boxes built in
        /// CreateControl bind by path with no explicit source, so they resolve against the text
        /// box's DataContext.
        /// </summary>
        public string SettingValue1
        {
            get { return (string)GetValue(SettingValue1Property); }
            set { SetValue(SettingValue1Property, value); }
        }
        // ブロックに指定される値2の依存プロパティ
        public static readonly DependencyProperty SettingValue2Property =
            DependencyProperty.Register(nameof(SettingValue2), typeof(string), typeof(SingleControl), new PropertyMetadata(string.Empty));

        public string SettingValue2
        {
            get { return (string)GetValue(SettingValue2Property); }
            set { SetValue(SettingValue2Property, value); }
        }
        // ブロックに指定される値3の依存プロパティ
        public static readonly DependencyProperty SettingValue3Property =
            DependencyProperty.Register(nameof(SettingValue3), typeof(string), typeof(SingleControl), new PropertyMetadata(string.Empty));

        public string SettingValue3
        {
            get { return (string)GetValue(SettingValue3Property); }
            set { SetValue(SettingValue3Property, value); }
        }

        // 説明文
        private string _description;
        // 説明図の画像
        private string _descriptionImage;

        /// <summary>
        /// Plain CLR properties rather than dependency properties, so they raise no change
        /// notification and can't be binding targets.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public string DescriptionImage
        {
            get { return _descriptionImage; }
            set { _descriptionImage = value; }
        }

        #region ドッキングイメージ変更
        public static readonly DependencyProperty DockingImageProperty =
            DependencyProperty.Register(nameof(DockingImage), typeof(Image), typeof(SingleControl), new PropertyMetadata(null));

        /// <summary>
        /// The docking images are copied by the offset constructor, but the style set up in this
        /// control uses only the block and edge images.
        /// </summary>
        public Image DockingImage
        {
            get { return (Image)GetValue(DockingImageProperty); }
            set { SetValue(DockingImageProperty, value); }
        }

        public static readonly DependencyProperty DockingSelectImageProperty =
            DependencyProperty.Register(nameof(DockingSelectImage), typeof(Image), typeof(SingleControl), new PropertyMetadata(null));

        public Image DockingSelectImage
        {
            get { return (Image)GetValue(DockingSelectImageProperty); }
            set { SetValue(DockingSelectImageProperty, value); }
        }

        public static readonly DependencyProperty DockingOverImageProperty =
            DependencyProperty.Register(nameof(DockingOverImage), typeof(Image), typeof(SingleControl), new PropertyMetadata(null));

        public Image DockingOverImage
        {
            get { return (Image)GetValue(DockingOverImageProperty); }
            set { SetValue(DockingOverImageProperty, value); }
        }
        #endregion

        #region ブロックイメージ変更
        public static readonly DependencyProperty BlockImageProperty =
            DependencyProperty.Register(nameof(BlockImage), typeof(Image), typeof(SingleControl), new PropertyMetadata(null));

        public Image BlockImage
        {
            get { return (Image)GetValue(BlockImageProperty); }
            set { SetValue(BlockImageProperty, value); }
        }

        public static readonly DependencyProperty BlockSelectImageProperty =
            DependencyProperty.Register(nameof(BlockSelectImage), typeof(Image), typeof(SingleControl), new PropertyMetadata(null));

        public Image BlockSelectImage
        {
            get { return (Image)GetValue(BlockSelectImageProperty); }
            set { SetValue(BlockSelectImageProperty, value); }
        }

        public static readonly DependencyProperty BlockOverImageProperty =
            DependencyProperty.Register(nameof(BlockOverImage), typeof(Image), typeof(SingleControl), new PropertyMetadata(null));

        public Image BlockOverImage
        {
            get { return (Image)GetValue(BlockOverImageProperty); }
            set { SetValue(BlockOverImageProperty, value); }
        }
        #endregion

        #region エッジイメージ変更
        public static readonly DependencyProperty EdgeImageProperty =
            DependencyProperty.Register(nameof(EdgeImage), typeof(Image), typeof(SingleControl), new PropertyMetadata(null));

        public Image EdgeImage
        {
            get { return (Image)GetValue(EdgeImageProperty); }
            set { SetValue(EdgeImageProperty, value); }
        }

        public static readonly DependencyProperty EdgeSelectImageProperty =
            DependencyProperty.Register(nameof(EdgeSelectImage), typeof(Image), typeof(SingleControl), new PropertyMetadata(null));

        public Image EdgeSelectImage
        {
            get { return (Image)GetValue(EdgeSelectImageProperty); }
            set { SetValue(EdgeSelectImageProperty, value); }
        }

        public static readonly DependencyProperty EdgeOverImageProperty =
            DependencyProperty.Register(nameof(EdgeOverImage), typeof(Image), typeof(SingleControl), new PropertyMetadata(null));

        public Image EdgeOverImage
        {
            get { return (Image)GetValue(EdgeOverImageProperty); }
            set { SetValue(EdgeOverImageProperty, value); }
        }
        #endregion
        #endregion

        //設定プロパティを保持するリスト
        public List<string> SettingPropertyNameList = new();

        public SingleControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shares the source control's name list and image objects by reference, styles itself,
        /// builds its children with bindings starting at SettingValue{value}, and marks itself as
        /// built so that Loaded does nothing. Because Loaded returns early, Condition_MouseEnter is
        /// never subscribed on a control made this way.
        /// </summary>
        public SingleControl(SingleControl control, int value) : this()
        {
            //プロパティの連携
            BlockNameList = control.BlockNameList;
            Description = control.Description;
            DescriptionImage = control.DescriptionImage;
            DockingImage = control.DockingImage;
            DockingSelectImage = control.DockingSelectImage;
            DockingOverImage = control.DockingOverImage;
            BlockImage = control.BlockImage;
            BlockSelectImage = control.BlockSelectImage;
            BlockOverImage = control.BlockOverImage;
            EdgeImage = control.EdgeImage;
            EdgeSelectImage = control.EdgeSelectImage;
            EdgeOverImage = control.EdgeOverImage;

            // Styling happens before the children are built and uses the images just copied.
            SetBlockStyle();

            //ブロックの作成
            CreateControl(isCombination: true, value);
            _isCreated = true;
        }

        // OnConditionMouseEnterのサブスクライバーに代入するためのコンストラクタ
        public SingleControl(MouseEventHandler thumb_MouseEnter) : this()
        {
            // Only subscribes the handler; the control forwards events to it once Loaded has
            // hooked Condition_MouseEnter.
            OnConditionMouseEnter += thumb_MouseEnter;
        }

        //モードセレクトで表示されているブロックのプロパティ設定
        public SingleControl(SingleControl sc, MouseEventHandler thumb_MouseEnter) : this()
        {
            // Copies the classification, names and descriptions but no images, so the block and
            // edge triggers use whatever these image properties hold when Loaded applies the
            // style.
            ClassificationName = sc.ClassificationName;
            BlockNameList = sc.BlockNameList;
            Description = sc.Description;
            DescriptionImage = sc.DescriptionImage;
            OnConditionMouseEnter += thumb_MouseEnter;
        }

        /// <summary>
        /// コントロールが読み込まれた時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Guard for controls already built by the offset constructor or by an earlier Loaded
            // event.
            if (_isCreated) return;

            SetBlockStyle();
            // Children are built after styling, and the view model's size is then recorded from
            // the current ActualWidth and ActualHeight.
            SetSizeAndControl();
            MouseEnter += Condition_MouseEnter;
            _isCreated = true;
        }

        /// <summary>
        /// スタイルのセット
        /// </summary>
        private void SetBlockStyle()
        {
            // TryFindResource returns null when the key isn't found, and the as cast also gives
            // null for an object that isn't a converter; either way the BlockNumber condition gets
            // no converter. Passing null for the handler means BlockStyle attaches no mouse
            // handler here.
            BlockStyle blockStyle = new(TryFindResource("IntToBoolConverter") as IValueConverter, null);
            blockStyle.SetBlockStyle(BlockBorder, BlockImage, BlockSelectImage, BlockOverImage);
            blockStyle.SetBlockStyle(Edge, EdgeImage, EdgeSelectImage, EdgeOverImage);
        }

        /// <summary>
        /// サイズ、コントロールのセット
        /// </summary>
        public void SetSizeAndControl()
        {
            CreateControl();

            MainViewModel? mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null) return;
            // Skipped when the DataContext is not a MainViewModel.
            mainViewModel.ObjSize = new(ActualWidth, ActualHeight);
        }

        #region プロパティを作成
        /// <summary>
        /// Clears any earlier children and recorded paths, then adds a label for each name and a
        /// text box after every name except the last. Example with names A, B, C: default mode
        /// binds SettingValue1 and SettingValue2, combination mode with value 4 binds SettingValue4
        /// and SettingValue5, and C gets only a label.
        /// </summary>
        private void CreateControl(bool isCombination = false, int value = 0)
        {
            //ブロックの初期化
            if (0 < stackPanel.Children.Count) stackPanel.Children.Clear();
            if (0 < SettingPropertyNameList.Count) SettingPropertyNameList.Clear();

            //ラベルとテキストボックスの配置
            for (int i = 0; i < BlockNameList.Count; i++)
            {
                //ラベルの動的生成
                Label label = new()
                {
                    Content = BlockNameList[i]
                };
                stackPanel.Children.Add(label);

                // The last name closes the block with a label only, so n names give n-1 text
                // boxes.
                if (BlockNameList.Count - 1 == i) continue;
                Binding binding;
                //テキストボックスの動的生成
                if (isCombination) binding = new($"SettingValue{value + i}");
                else binding = new($"SettingValue{i + 1}");

                TextBox textBox = new();
                textBox.SetBinding(TextBox.TextProperty, binding);
                stackPanel.Children.Add(textBox);
                // Records each binding path in the order the text boxes were added, one entry per
                // text box.
                SettingPropertyNameList.Add(binding.Path.Path);

                //テキストボックスにEnterKeyUpdateSourceBehavior
                Behavior.EnterKeyUpdateSourceBehavior behavior = new();
                // Each text box commits its text to the source on Enter or Return only, because
                // the behavior's IsTargetTab keeps its default of false.
                Interaction.GetBehaviors(textBox).Add(behavior);
            }
        }
        #endregion

        /// <summary>
        /// 左コントローラー変更
        /// </summary>
        public event MouseEventHandler OnConditionMouseEnter;

        private void Condition_MouseEnter(object sender, MouseEventArgs e)
        {
            // Skips when nobody has subscribed, so MakeDescription runs only when there is a
            // listener.
            if (OnConditionMouseEnter == null) return;
            if (e.Source == null) return;
            MainViewModel? mainViewModel = DataContext as MainViewModel;
            if (mainViewModel == null) return;
            // Lets the view model rebuild its description before the subscribers react.
            mainViewModel.MakeDescription();
            // Sets the event source to this control, then passes the same event args on to
            // subscribers with this control as the sender.
            e.Source = this;
            OnConditionMouseEnter(this, e);
        }
    }
}
