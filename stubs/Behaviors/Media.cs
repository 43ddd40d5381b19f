// Stand-in for the namespace Microsoft.Xaml.Behaviors.Media (package Microsoft.Xaml.Behaviors.Wpf, not served here).
// VisualProgramControl's EnumToVisibilityConverter.cs has "using Microsoft.Xaml.Behaviors.Media;" and uses nothing from it: the
// namespace only has to exist, which this (otherwise unused) type makes it do.
namespace Microsoft.Xaml.Behaviors.Media
{
    internal static class NamespaceMarker
    {
    }
}
