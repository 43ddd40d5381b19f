// Stand-in for the XAML namespace mapping that ComponentOne's chart assembly carries: XAML that names
// xmlns:c1="http://schemas.componentone.com/winfx/2006/xaml" finds FlexChart, Series, Axis... there.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF.Chart")]
[assembly: XmlnsPrefix("http://schemas.componentone.com/winfx/2006/xaml", "c1")]
