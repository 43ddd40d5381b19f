/*
 * Builds a composite block out of a list of single blocks. Its settings, part images and child
 * list are dependency properties. On its first Loaded event it styles its border parts, fills
 * stackPanel with numbered SingleControl copies, and reports its rendered size to a MainViewModel
 * data context. Mouse-enter events from the children and from the styled parts are both routed
 * into OnConditionMouseEnter after the description text has been refreshed, so one subscriber can
 * show the hovered block's description. Clicks on the block's button are passed on through
 * OnButtonClick.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using VisualProgramControl.ViewModels;
using static System.Windows.DependencyProperty;

namespace VisualProgramControl.Views.Blocks;

/// <summary>
/// CombinationControl.xaml の相互作用ロジック
/// </summary>
public partial class CombinationControl : IBlock
{
    public static readonly DependencyProperty IsSelectProperty =
        Register("IsSelect", typeof(bool), typeof(CombinationControl), new PropertyMetadata(false));

    public static readonly DependencyProperty BlockNumberProperty =
        Register("BlockNumber", typeof(int), typeof(CombinationControl), new PropertyMetadata(0));

    public static readonly DependencyProperty IsUnderLoopProperty =
        Register("IsUnderLoop", typeof(bool), typeof(CombinationControl), new PropertyMetadata(false));

    public static readonly DependencyProperty ClassificationNameProperty =
        Register("ClassificationName", typeof(DisplayMode), typeof(CombinationControl), new PropertyMetadata());

    /// <summary>
    /// The default is one empty list created when the property is registered; CreateControl reads
    /// SingleBlockList, not this list.
    /// </summary>
    public static readonly DependencyProperty BlockNameListProperty =
        Register("BlockNameList", typeof(List<string>), typeof(CombinationControl),
            new PropertyMetadata(new List<string>()));

    public static readonly DependencyProperty SettingValue1Property =
        Register("SettingValue1", typeof(string), typeof(CombinationControl), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty SettingValue2Property =
        Register("SettingValue2", typeof(string), typeof(CombinationControl), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty SettingValue3Property =
        Register("SettingValue3", typeof(string), typeof(CombinationControl), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty SettingValue4Property =
        Register("SettingValue4", typeof(string), typeof(CombinationControl), new PropertyMetadata(string.Empty));

    /// <summary>
    /// This property is registered under the name SingleBlockList, which matches the CLR wrapper
    /// below rather than this field's name, so bindings and XAML must use SingleBlockList.
    /// </summary>
    public static readonly DependencyProperty BlockListProperty =
        Register("SingleBlockList", typeof(List<UserControl>), typeof(CombinationControl),
            new PropertyMetadata(new List<UserControl>()));

    /// <summary>
    /// Each visual part has three images: normal, selected and mouse-over. SetBlockStyle passes
    /// each set of three to BlockStyle together with the element it decorates.
    /// </summary>
    public static readonly DependencyProperty DockingTopImageProperty =
        Register("DockingTopImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty DockingTopSelectImageProperty =
        Register("DockingTopSelectImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty DockingTopOverImageProperty =
        Register("DockingTopOverImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty DockingBottomImageProperty =
        Register("DockingBottomImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty DockingBottomSelectImageProperty =
        Register("DockingBottomSelectImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty DockingBottomOverImageProperty =
        Register("DockingBottomOverImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty LeftImageProperty =
        Register("LeftImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty LeftSelectImageProperty =
        Register("LeftSelectImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty LeftOverImageProperty =
        Register("LeftOverImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty BlockImageProperty =
        Register("BlockImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty BlockSelectImageProperty =
        Register("BlockSelectImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty BlockOverImageProperty =
        Register("BlockOverImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty EdgeImageProperty =
        Register("EdgeImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty EdgeSelectImageProperty =
        Register("EdgeSelectImage", typeof(Image), typeof(CombinationControl));

    public static readonly DependencyProperty EdgeOverImageProperty =
        Register("EdgeOverImage", typeof(Image), typeof(CombinationControl));
    
    /// <summary>
    /// Set after the first Loaded pass. WPF can raise Loaded again when the control is re-added to
    /// a visual tree, and without this flag the parts would be restyled and a second set of
    /// SingleControls would be appended to stackPanel.
    /// </summary>
    private bool _isCreated;

    //Constructor
    public CombinationControl()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Copies only the classification, the block names and the description from an existing block.
    /// Settings, images and SingleBlockList keep their defaults. ToList gives this block its own
    /// name list, so later edits here do not change the source block's list.
    /// </summary>
    public CombinationControl(CombinationControl cc, MouseEventHandler Thumb_MouseEnter) : this()
    {
        ClassificationName = cc.ClassificationName;
        BlockNameList = cc.BlockNameList.ToList();
        Description = cc.Description;
        DescriptionImage = cc.DescriptionImage;
        OnConditionMouseEnter += Thumb_MouseEnter;
    }

    public bool IsSelect
    {
        get => (bool)GetValue(IsSelectProperty);
        set => SetValue(IsSelectProperty, value);
    }

    public int BlockNumber
    {
        get => (int)GetValue(BlockNumberProperty);
        set => SetValue(BlockNumberProperty, value);
    }

    public bool IsUnderLoop
    {
        get => (bool)GetValue(IsUnderLoopProperty);
        set => SetValue(IsUnderLoopProperty, value);
    }

    public DisplayMode ClassificationName
    {
        get => (DisplayMode)GetValue(ClassificationNameProperty);
        set => SetValue(ClassificationNameProperty, value);
    }

    public List<string> BlockNameList
    {
        get => (List<string>)GetValue(BlockNameListProperty);
        set => SetValue(BlockNameListProperty, value);
    }

    public string SettingValue1
    {
        get => (string)GetValue(SettingValue1Property);
        set => SetValue(SettingValue1Property, value);
    }
    public string SettingValue2
    {
        get => (string)GetValue(SettingValue2Property);
        set => SetValue(SettingValue2Property, value);
    }
    public string SettingValue3
    {
        get => (string)GetValue(SettingValue3Property);
        set => SetValue(SettingValue3Property, value);
    }
    public string SettingValue4
    {
        get => (string)GetValue(SettingValue4Property);
        set => SetValue(SettingValue4Property, value);
    }
    /// <summary>
    /// These are plain CLR properties, not dependency properties, so bindings are not notified when
    /// Condition_MouseEnter overwrites them.
    /// </summary>
    public string Description { get; set; }
    public string DescriptionImage { get; set; }

    public List<UserControl> SingleBlockList
    {
        get => (List<UserControl>)GetValue(BlockListProperty);
        set => SetValue(BlockListProperty, value);
    }

    public Image DockingTopImage
    {
        get => (Image)GetValue(DockingTopImageProperty);
        set => SetValue(DockingTopImageProperty, value);
    }

    public Image DockingTopSelectImage
    {
        get => (Image)GetValue(DockingTopSelectImageProperty);
        set => SetValue(DockingTopSelectImageProperty, value);
    }

    public Image DockingTopOverImage
    {
        get => (Image)GetValue(DockingTopOverImageProperty);
        set => SetValue(DockingTopOverImageProperty, value);
    }

    public Image DockingBottomImage
    {
        get => (Image)GetValue(DockingBottomImageProperty);
        set => SetValue(DockingBottomImageProperty, value);
    }

    public Image DockingBottomSelectImage
    {
        get => (Image)GetValue(DockingBottomSelectImageProperty);
        set => SetValue(DockingBottomSelectImageProperty, value);
    }

    public Image DockingBottomOverImage
    {
        get => (Image)GetValue(DockingBottomOverImageProperty);
        set => SetValue(DockingBottomOverImageProperty, value);
    }

    public Image LeftImage
    {
        get => (Image)GetValue(LeftImageProperty);
        set => SetValue(LeftImageProperty, value);
    }

    public Image LeftSelectImage
    {
        get => (Image)GetValue(LeftSelectImageProperty);
        set => SetValue(LeftSelectImageProperty, value);
    }

    public Image LeftOverImage
    {
        get => (Image)GetValue(LeftOverImageProperty);
        set => SetValue(LeftOverImageProperty, value);
    }

    public Image BlockImage
    {
        get => (Image)GetValue(BlockImageProperty);
        set => SetValue(BlockImageProperty, value);
    }

    public Image BlockSelectImage
    {
        get => (Image)GetValue(BlockSelectImageProperty);
        set => SetValue(BlockSelectImageProperty, value);
    }

    public Image BlockOverImage
    {
        get => (Image)GetValue(BlockOverImageProperty);
        set => SetValue(BlockOverImageProperty, value);
    }

    public Image EdgeImage
    {
        get => (Image)GetValue(EdgeImageProperty);
        set => SetValue(EdgeImageProperty, value);
    }

    public Image EdgeSelectImage
    {
        get => (Image)GetValue(EdgeSelectImageProperty);
        set => SetValue(EdgeSelectImageProperty, value);
    }

    public Image EdgeOverImage
    {
        get => (Image)GetValue(EdgeOverImageProperty);
        set => SetValue(EdgeOverImageProperty, value);
    }

    /// <summary>
    /// Runs the one-time setup in order: styles first, then the children, then a deferred size
    /// report.
    /// </summary>
    private void root_Loaded(object sender, RoutedEventArgs e)
    {
        if (_isCreated)
        {
            return;
        }
        
        SetBlockStyle();
        
        CreateControl();

        // The size is read at Loaded dispatcher priority, after the layout pass that follows
        // adding the children, so ActualWidth and ActualHeight include them. The flag below is set
        // before this callback runs.
        Dispatcher.BeginInvoke(() =>
        {
            if (DataContext is not MainViewModel parent) { return; }
            parent.ObjSize = new Size(ActualWidth, ActualHeight);
        }, DispatcherPriority.Loaded);
        _isCreated = true;
    }
    
    private void SetBlockStyle()
    {
        // The converter is looked up by key and is null if the resource is not found.
        // Condition_MouseEnter is passed in so the styled parts report hovering through this
        // control.
        var style = new BlockStyle(TryFindResource("IntToBoolConverter") as IValueConverter, Condition_MouseEnter);
        // The top and bottom borders share the BlockImage set, while the left border uses its own
        // set.
        style.SetBlockStyle(BlockTopBorder, BlockImage,BlockSelectImage, BlockOverImage);
        style.SetBlockStyle(BlockLeftBorder, LeftImage, LeftSelectImage, LeftOverImage);
        style.SetBlockStyle(BlockBottomBorder, BlockImage,BlockSelectImage, BlockOverImage);
        
        style.SetBlockStyle(DockingTop, DockingTopImage,DockingTopSelectImage, DockingTopOverImage);
        style.SetBlockStyle(DockingBottom, DockingBottomImage,DockingBottomSelectImage, DockingBottomOverImage);
        
        // Both edges use the same Edge image set.
        style.SetBlockStyle(EdgeTop, EdgeImage,EdgeSelectImage, EdgeOverImage);
        style.SetBlockStyle(EdgeBottom, EdgeImage,EdgeSelectImage, EdgeOverImage);
    }

    /// <summary>
    /// Creates a copy of each SingleControl in SingleBlockList and numbers it. The first copy gets
    /// its list index plus one. Each later copy adds the previous source block's name count minus
    /// one. For example, with SingleControls at indexes 0 and 1, where the first has 3 names, the
    /// numbers are 1 and then 1 + (3 − 1) = 3. Entries that are not SingleControl are skipped; they
    /// shift only the first number.
    /// </summary>
    private void CreateControl()
    {
        SingleControl? previousControl = null;
        int blockNumber = 0;
        for (int i = 0; i < SingleBlockList.Count; i++)
        {
            if(SingleBlockList[i] is not SingleControl blockControl){continue;}

            SingleControl sc;

            if (previousControl == null)
            {
                sc = new SingleControl(blockControl, blockNumber = i + 1);
            }
            else
            {
                // previousControl is the source entry from the list, not the copy sc, so the name
                // count comes from the original block.
                sc = new SingleControl(blockControl, blockNumber += previousControl.BlockNameList.Count - 1);
            }
            // Hovering over a child is routed through SingleControlMouseEnter so the child can
            // build its description before subscribers are told.
            sc.MouseEnter += SingleControlMouseEnter;
            stackPanel.Children.Add(sc);
            
            previousControl = blockControl;
        }
    }
    
    public event ClickEventHandler? OnButtonClick;

    /// <summary>
    /// The click is raised with this control as sender, so subscribers see the whole combination
    /// rather than the button.
    /// </summary>
    private void BlockDisButton_Click(object sender, RoutedEventArgs e)
    {
        OnButtonClick?.Invoke(this,e);
    }
    
    public event MouseEventHandler? OnConditionMouseEnter;
    
    /// <summary>
    /// Does nothing without a subscriber or when the event source is not a SingleControl.
    /// </summary>
    private void SingleControlMouseEnter(object sender, MouseEventArgs e)
    {
        if (OnConditionMouseEnter == null) { return; }
        if (e.Source is not SingleControl singleControl) { return; }

        if (DataContext is MainViewModel parent && singleControl.DataContext is MainViewModel child)
        {
            // The child's view model builds its description from the text held by the hovered
            // SingleControl.
            child.MakeDescription(singleControl.Description);
        }

        // Unlike Condition_MouseEnter, e.Source is left as the hovered SingleControl, so
        // subscribers can tell which child was entered.
        OnConditionMouseEnter(this, e);
    }

    /// <summary>
    /// Handler for the styled border parts. It copies the view model's current description onto
    /// this block, then raises the event with e.Source set to this control, so subscribers treat
    /// the whole combination as the hovered block.
    /// </summary>
    private void Condition_MouseEnter(object sender, MouseEventArgs e)
    {
        if (OnConditionMouseEnter == null) { return; }
        if (e.Source == null) { return; }
        if (DataContext is not MainViewModel vm) { return; }

        Description = vm.Description;
        DescriptionImage = vm.DescriptionImage;
        
        e.Source = this;
        OnConditionMouseEnter(this, e);
    }
}
