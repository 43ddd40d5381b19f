// Stand-in for the string resources of ComponentOne's chart (C1.WPF.Chart.Resources.C1_WPF_FlexChart):
// the messages that LeastSquaresFit and MathUtils (C1.WPF.Chart) throw with.
namespace C1.WPF.Chart.Resources
{
    internal static class C1_WPF_FlexChart
    {
        internal static class MathUtilsExceptions
        {
            public const string XNegative = "The x values must be positive for this fit type.";
            public const string YMultipleSigns = "The y values must all have the same sign for a power fit.";
            public const string ExpoYMultipleSigns = "The y values must all have the same sign for an exponential fit.";
            public const string LogYMultipleSigns = "The y values must all have the same sign for a logarithmic fit.";
            public const string TooFewPoints = "There are too few data points for the fit.";
            public const string TooFewCoefficients = "There are too few coefficients for the fit.";
            public const string FewerPointsThanTerms = "There are fewer data points than terms in the fit.";
            public const string AmbiguousVerticalIntersection = "The vertical lines overlap: the intersection is not a single point.";
            public const string AmbiguousHorizontalIntersection = "The horizontal lines overlap: the intersection is not a single point.";
            public const string MatrixDimension = "The matrix dimensions do not match.";
        }
    }
}
