// Stand-in for ComponentOne C1.WPF.Input.C1NumericBox (assembly C1.WPF.Input), which no package registry serves.
// The screens that name it through clr-namespace:C1.WPF.Input;assembly=C1.WPF.Input or the
// http://schemas.componentone.com/winfx/2006/xaml/input schema get the same numeric box as C1.WPF.C1NumericBox.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml/input", "C1.WPF.Input")]

namespace C1.WPF.Input
{
    public class C1NumericBox : C1.WPF.C1NumericBox
    {
    }
}
