// Stand-in for the XAML namespace mapping of ComponentOne's C1.WPF.4.5.2 assembly:
// xmlns:c1="http://schemas.componentone.com/winfx/2006/xaml" names C1NumericBox, C1FlexGrid and Column.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF")]
[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF.FlexGrid")]
[assembly: XmlnsPrefix("http://schemas.componentone.com/winfx/2006/xaml", "c1")]
