// Stand-in for namespaces of ComponentOne's chart libraries that C1.WPF.Chart sources import with `using`
// although they use no type from them (C1.Chart.Data, C1.Chart.Series, C1.Chart.Interaction, C1.C1Chart).
// Declaring them lets those using directives resolve.
namespace C1.Chart.Data { }
namespace C1.Chart.Series { }
namespace C1.Chart.Interaction { }
namespace C1.C1Chart { }
