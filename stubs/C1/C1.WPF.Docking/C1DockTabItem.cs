// Stand-in for ComponentOne C1.WPF.Docking.C1DockTabItem (assembly C1.WPF.Docking), which no package registry serves.
// The project uses it as a tab page with a Header and a Content (DockTabItem.xaml derives from it): a WPF TabItem.
using System.Windows.Controls;

namespace C1.WPF.Docking
{
    public class C1DockTabItem : TabItem
    {
    }
}
