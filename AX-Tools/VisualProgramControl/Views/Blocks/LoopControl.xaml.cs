/*
 * A loop block that reports its size to a MainViewModel data context when loaded. Hovering over it
 * raises OnConditionMouseEnter with itself as the source, carrying the view model's current
 * description.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VisualProgramControl.ViewModels;
using static System.Windows.DependencyProperty;

namespace VisualProgramControl.Views.Blocks;

/// <summary>
/// LoopControl.xaml の相互作用ロジック
/// </summary>
public partial class LoopControl
{
    public static readonly DependencyProperty IsSelectProperty =
        Register("IsSelect", typeof(bool), typeof(LoopControl), new PropertyMetadata(false));

    public static readonly DependencyProperty BlockNumberProperty =
        Register("BlockNumber", typeof(int), typeof(LoopControl), new PropertyMetadata(0));

    public LoopControl()
    {
        InitializeComponent();
    }
    
    public LoopControl(MouseEventHandler thumb_MouseEnter) : this()
    {
        OnConditionMouseEnter += thumb_MouseEnter;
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

    private void root_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is not MainViewModel vm) { return; }
        
        // The height reported is the sum of the two grids and BottomGrid's vertical margins, not
        // ActualHeight. For example, grids of 40 and 20 with a top margin of 10 give 70. The
        // MouseEnter subscription is added here, on each Loaded event.
        vm.ObjSize = new Size(ActualWidth, GetLoopHeight());
        MouseEnter += Condition_MouseEnter;
    }

    private double GetLoopHeight()
    {
        return TopGrid.ActualHeight + BottomGrid.ActualHeight + BottomGrid.Margin.Top + BottomGrid.Margin.Bottom;
    }

    public string Description { get; set; }
    public string DescriptionImage { get; set; }
    
    public event MouseEventHandler? OnConditionMouseEnter;
    
    private void Condition_MouseEnter(object sender, MouseEventArgs e)
    {
        if (OnConditionMouseEnter == null) { return; }
        if (e.Source == null) { return; }
        if (DataContext is not MainViewModel vm) { return; }

        Description = vm.Description;
        DescriptionImage = vm.DescriptionImage;
        
        // The source is replaced with this control so subscribers see the loop block rather than
        // an inner element.
        e.Source = this;
        OnConditionMouseEnter(this, e);
    }
}
