/*
 * Chooses the WPF data template for a MainViewModel item by switching on its CommandName display
 * mode. It looks the template up by resource key from the container element, so the XAML that uses
 * this selector must define each key in a resource scope reachable from that container.
 */
using System.Windows;
using System.Windows.Controls;
using VisualProgramControl.ViewModels;

namespace VisualProgramControl
{
    /// <summary>
    /// テンプレートセレクタ
    /// </summary>
    public class TemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// テンプレートを取得
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The as-cast gives null for any item that is not a MainViewModel, so the switch below
            // relies on bound items being that type.
            var mainViewModel = item as MainViewModel;

            switch (mainViewModel.CommandName)
            {
                // Each case casts the container to FrameworkElement and calls FindResource, which
                // searches that element and its ancestors, then application resources, and throws
                // if the key is absent.
                case DisplayMode.MODE1:
                    // モード１
                    return (DataTemplate)((FrameworkElement)container).FindResource("Template_Mode1");
                case DisplayMode.MODE2:
                    // モード２
                    return (DataTemplate)((FrameworkElement)container).FindResource("Template_Mode2");
                case DisplayMode.MODE3:
                    // モード３
                    return (DataTemplate)((FrameworkElement)container).FindResource("Template_Mode3");
                case DisplayMode.MODE4:
                    // モード４
                    return (DataTemplate)((FrameworkElement)container).FindResource("Template_Mode4");
                case DisplayMode.MODE5:
                    // モード５
                    return (DataTemplate)((FrameworkElement)container).FindResource("Template_Mode5");
                // 複数コマンドテンプレート
                case DisplayMode.MODE6:
                    // コンビネーション１
                    return (DataTemplate)((FrameworkElement)container).FindResource("Template_Combination1");
                case DisplayMode.MODE7:
                    // コンビネーション２
                    return (DataTemplate)((FrameworkElement)container).FindResource("Template_Combination2");
                // MODE6 through MODE10 map in order to combination templates 1 to 5, so this MODE8
                // case selects the third.
                case DisplayMode.MODE8:
                    // コンビネーション３
                    return (DataTemplate)((FrameworkElement)container).FindResource("Template_Combination3");
                case DisplayMode.MODE9:
                    // コンビネーション４
                    return (DataTemplate)((FrameworkElement)container).FindResource("Template_Combination4");
                case DisplayMode.MODE10:
                    // コンビネーション５
                    return (DataTemplate)((FrameworkElement)container).FindResource("Template_Combination5");
                // Any CommandName outside MODE1 to MODE10 falls through to the loop template
                // rather than failing.
                default:
                    // 付加制御モード
                    return (DataTemplate)((FrameworkElement)container).FindResource("Template_Loop");
            }
        }
    }
}
