using System;
using System.Linq;

namespace C1.Chart
{
    internal class LeastSquaresMethod
    {
        #region Fit functions
        private static void PolyCreateBasisFunctions(int np, int nt, double[] x, double[,] basis, bool zero)
        //----------------------------------------------------------
        // Polynomial Fitting Utilities...
        //   PolyCreateBasisFunctions creates a linear or polynomial basis at
        //   the specified points.  The generated functions can be used in
        //   least-squares fits.
        //
        //   np = number of specified (x) points      [input]
        //   nt = number of coefficients              [input]
        //   x = array of x-values                    [input]
        //   basis = resulting basis                  [output]
        //   zero = omit the constant term            [input]
        //----------------------------------------------------------
        {
            for (int j = 0; j < np; j++)                            /* for each point */
            {
                // Without zero, column 1 is always written, so the basis must have at least two
                // columns. Example at x = 2, nt = 3: zero gives {2, 4, 8}, otherwise {1, 2, 4}.
                if (zero)
                {
                    basis[j, 0] = x[j];                         /* create terms x, x^2, x^3, ... */
                    if (nt > 1)
                        basis[j, 1] = x[j] * x[j];
                }
                else
                {
                    basis[j, 0] = 1.0;                         /* create terms 1, x, x^2, ... */
                    basis[j, 1] = x[j];
                }
                // Each term is the previous column times x, so columns 0 and 1 must be set first.
                for (int k = 2; k < nt; k++)
                    basis[j, k] = x[j] * basis[j, k - 1];       /* for each term */
            }
        }

        private static void FourierCreateBasisFunctions(int np, int nt, double[] x, double[,] basis)
        //----------------------------------------------------------
        // Fourier Fitting Utilities...
        //   FourierCreateBasisFunctions creates a Fourier basis at
        //   the specified points.  The generated functions can be used in
        //   least-squares fits.
        //
        //   np = number of specified (x) points      [input]
        //   nt = number of coefficients              [input]
        //   x = array of x-values                    [input]
        //   basis = resulting basis                  [output]
        //----------------------------------------------------------
        {
            for (int i = 0; i < np; i++)
            {
                basis[i, 0] = 1.0;

                if (nt > 1) basis[i, 1] = Math.Cos(x[i]);
                if (nt > 2) basis[i, 2] = Math.Sin(x[i]);

                // Columns alternate cos and sin of increasing multiples: k = 3, 4 use 2x, and k =
                // 5, 6 use 3x. Aproximate evaluates coefficients in the same order, so the two
                // must change together.
                for (int k = 3; k < nt; k++)
                {
                    int m = (k + 1) / 2;
                    if (k % 2 == 1)
                        basis[i, k] = Math.Cos(m * x[i]);
                    else
                        basis[i, k] = Math.Sin(m * x[i]);
                }
            }
        }
        private static double PowerTransform(int np, double[] x, double[] y, double[] xt, double[] yt)
        //----------------------------------------------------------
        // Power Fitting Utilities...
        //
        // The transform takes the form:
        //
        //  y = a (x^b)  ->  ln(y) = ln(a) + bln(x)
        //
        //----------------------------------------------------------
        {
            // The sign comes from y[0], and every y must share it. Example: y = {-2, -8} gives
            // factor -1 and yt = {ln 2, ln 8}. The returned factor restores the sign of a.
            double factor = (y[0] < 0.0) ? -1.0 : 1.0;      /* determine signs */
            for (int i = 0; i < np; i++)
            {
                // ln(x) needs x > 0.
                if (x[i] <= 0.0)
                {
                    string e = C1.WPF.Chart.Resources.C1_WPF_FlexChart.MathUtilsExceptions.XNegative;
                    throw new Exception(e);
                }

                double xy = factor * y[i];                /* multiply by common factor */
                if (xy <= 0.0)
                {
                    string e = C1.WPF.Chart.Resources.C1_WPF_FlexChart.MathUtilsExceptions.YMultipleSigns;
                    throw new Exception(e);
                }

                xt[i] = Math.Log(x[i]);                 /* Transform X values */
                yt[i] = Math.Log(xy);                  /* Transform Y values */
            }
            return factor;
        }

        /// <summary>
        /// x here is already ln(x), so column 0 fits ln a and column 1 fits b.
        /// </summary>
        private static void PowerCreateBasisFunctions(int np, double[] x, double[,] basis)
        {
            int i = 0;
            while (i < np)
            {
                basis[i, 0] = 1.0;
                basis[i, 1] = x[i];
                i++;
            }
        }
        private static double ExpoTransform(int np, double[] x, double[] y, double[] xt, double[] yt)
        //----------------------------------------------------------
        // Exponential Fitting Utilities...
        //
        // The transform takes the form:
        //
        //  y = a e^(bx)  ->  ln(y) = ln(a) + bx
        //
        //----------------------------------------------------------
        {
            for (int i = 0; i < np; i++)
                xt[i] = x[i];                            /* keep x values */
            // All y must be nonzero with the sign of y[0], because ln is taken of factor*y.
            double factor = (y[0] < 0.0) ? -1.0 : 1.0;      /* determine signs */

            for (int i = 0; i < np; i++)
            {
                double xy = factor * y[i];                /* multiply by common factor */
                if (xy <= 0.0)
                {
                    string e = C1.WPF.Chart.Resources.C1_WPF_FlexChart.MathUtilsExceptions.ExpoYMultipleSigns;
                    throw new Exception(e);
                }
                yt[i] = Math.Log(xy);                  /* transform the y values */
            }

            return factor;
        }

        private static void ExpoCreateBasisFunctions(int np, double[] x, double[,] Basis)
        {
            int i = 0;
            while (i < np)
            {
                Basis[i, 0] = 1.0;
                Basis[i, 1] = x[i];
                i++;
            }
        }
        private static double LogTransform(int np, double[] x, double[] y, double[] xt, double[] yt)
        //----------------------------------------------------------
        // Logarithmic Fitting Utilities...
        //
        // The transform takes the form:
        //
        //   y = a ln(x) + b  ->   y = a ln(x) + b
        //
        //----------------------------------------------------------
        {
            for (int i = 0; i < np; i++)
                yt[i] = y[i];                            /* keep y values */
            // All x must be nonzero with the sign of x[0]. y is fitted untransformed against
            // ln(factor*x).
            double factor = (x[0] < 0.0) ? -1.0 : 1.0;      /* determine signs */

            for (int i = 0; i < np; i++)
            {
                double xy = factor * x[i];                /* multiply by common factor */
                if (xy <= 0.0)
                {
                    string e = C1.WPF.Chart.Resources.C1_WPF_FlexChart.MathUtilsExceptions.LogYMultipleSigns;
                    throw new Exception(e);
                }
                xt[i] = Math.Log(xy);                  /* transform the x values */
            }

            return factor;
        }

        private static void LogCreateBasisFunctions(int np, double[] x, double[,] basis)
        {
            int i = 0;
            while (i < np)
            {
                basis[i, 0] = x[i];
                basis[i, 1] = 1.0;
                i++;
            }
        }
        #endregion
        private static void CreateBasis(int np, double[] x, double[] y, int nt, double[] solution,
            double[,] basis, FitType fit, bool zero)
        {
            if (np < 2)
            {
                string e = C1.WPF.Chart.Resources.C1_WPF_FlexChart.MathUtilsExceptions.TooFewPoints;
                throw new Exception(e);
            }
            if (nt < 1)
            {
                string e = C1.WPF.Chart.Resources.C1_WPF_FlexChart.MathUtilsExceptions.TooFewCoefficients;
                throw new Exception(e);
            }
            // The count checks use nt after any reduction made by the caller for zero.
            if (nt > np)
            {
                string e = C1.WPF.Chart.Resources.C1_WPF_FlexChart.MathUtilsExceptions.FewerPointsThanTerms;

                throw new Exception(e);
            }

            // Clearing happens after validation, so a rejected input leaves solution as it was.
            for (int i = 0; i < nt; i++)
                solution[i] = 0.0;


            // For a zero-constant linear fit, nt was already reduced to 1 above, so only the x
            // column is built.
            if (fit == FitType.Linear && !zero) nt = 2;

            switch (fit)
            {
                case FitType.Linear:
                case FitType.Polynom:
                    PolyCreateBasisFunctions(np, nt, x, basis, zero);
                    break;
                case FitType.Power:
                    PowerCreateBasisFunctions(np, x, basis);
                    break;
                case FitType.Exponent:
                    ExpoCreateBasisFunctions(np, x, basis);
                    break;
                case FitType.Logarithmic:
                    LogCreateBasisFunctions(np, x, basis);
                    break;
                case FitType.Fourier:
                    FourierCreateBasisFunctions(np, nt, x, basis);
                    break;
            }
        }

        /// <summary>
        /// The matrix is symmetric, so only k &gt;= i is summed and each value is mirrored.
        /// Example: basis {1, x} at x = {1, 2} gives a[0,0] = 2, a[0,1] = a[1,0] = 3, a[1,1] = 5.
        /// Column nt holds F(Transpose)Y.
        /// </summary>
        private static void ComputeNormalEquations(int np, int nt, double[,] basis, double[] y, double[,] a)
        //  ----------------------------------------------------------
        //  The Normal equations arise from minimizing the squared
        //      error between a set of data points and a set of basis
        //      functions at those points.
        //  Basis: is a 2D array with dimensions (np,nt), where
        //          np= number of datapoints
        //          nt= number of basis functions
        //********************************************************************
        //  Returned Values:
        //      a= linear system with basis functions represented
        //         by matrix form, i.e. for functions
        //         F(A) = Y, where a is the column matrix holding
        //         the basis functions, F is a 2D array with dimensions
        //         (nt:np) where nt= number of basis functions, and
        //         np= number of data points, then a is the square
        //         matrix
        //            F(Transpose)F(A)=F(Transpose)Y  the Normal equations
        //********************************************************************
        {
            double product;

            for (int i = 0; i < nt; i++)
            {               /* for each term */
                product = 0.0;
                for (int j = 0; j < np; j++)
                    product += y[j] * basis[j, i];
                a[i, nt] = product;
                for (int k = i; k < nt; k++)
                {
                    product = 0.0;
                    for (int j = 0; j < np; j++)
                        product += basis[j, k] * basis[j, i];
                    a[k, i] = product;
                    a[i, k] = product;
                }
            }
        }
        private static bool NormalizeAndSolveGauss(int np, int nt, double[,] basis, double[] y, double[] solution)
        {
            // This is the augmented nt x (nt+1) system that SolveGauss expects.
            double[,] a = new double[nt, nt + 1];
            ComputeNormalEquations(np, nt, basis, y, a);
            // With epsilon 0, only an exactly zero pivot reports failure.
            return SolveGauss(a, solution, 0);
        }

        private static bool SolveGauss(double[,] a, double[] x, double epsilon)
        //----------------------------------------------------------
        // Matrix Utilities...
        //   SolveGauss solves the r by r+1 matrix a using the Gauss elimination
        //   algorithm. The last column in the matrix is assumed to be the solution
        //   vector, while the rest is assumed to be the matrix of coefficients a[i] [j].
        //   j = row, i = column.  The algorithm assumes an absolute error in the
        //   coefficients no larger than epsilon.  true is returned if
        //   successful and false if unsuccessful.  The array x is assumed to be
        //   pre-allocated, and will hold the solution to the linear system when
        //   SolveGauss returns.
        //----------------------------------------------------------
        {
            int r = a.GetLength(0);

            int row_max, k, i;
            double temp;
            bool bApply;

            if ((x.Length < r) || a.GetLength(1) < r + 1)
            {
                string e = C1.WPF.Chart.Resources.C1_WPF_FlexChart.MathUtilsExceptions.MatrixDimension;
                throw new Exception(e);
            }

            bApply = true;

            for (k = 0; k < r; k++)
            {                     /* for each col, 0 to r-1 */
                // Partial pivoting: the row with the largest absolute value in column k becomes
                // the pivot row, which limits round-off growth.
                row_max = k;
                temp = Math.Abs(a[k, k]);
                for (i = k + 1; i < r; i++)
                {             /* for each row */
                    if (temp < Math.Abs(a[i, k]))
                    {
                        temp = Math.Abs(a[i, k]);
                        row_max = i;
                    }
                }

                if (Math.Abs(temp) > epsilon)
                {                        /* non zero pivot */
                    // Columns left of k are already zero in both rows, so the swap starts at k. It
                    // runs through r so the right-hand side moves too.
                    for (i = k; i <= r; i++)           /* for each col of a */
                    {
                        /* swap rows for pivoting */
                        temp = a[k, i];
                        a[k, i] = a[row_max, i];
                        a[row_max, i] = temp;
                    }

                    for (i = k + 1; i < r; i++)         /* for each row below k */
                    {
                        temp = a[i, k] / a[k, k];
                        a[i, k] = 0.0;

                        for (var cnt = k + 1; cnt <= r; cnt++)
                            a[i, cnt] -= temp * a[k, cnt];
                    }

                }
                else
                {
                    bApply = false;
                    break;
                }
            }

            // x is written only when elimination completed, so every a[k,k] used as a divisor is
            // nonzero.
            if (bApply)
            {
                /* ---- Begin Do-Loop #2 ---- */
                for (k = r - 1; k >= 0; k--)
                {
                    x[k] = a[k, r];
                    for (i = k + 1; i < r; i++)
                        x[k] -= a[k, i] * x[i];

                    x[k] = x[k] / a[k, k];
                }
            }

            return bApply;
        }

        private static bool SolveOrtho(int n, int m, double[,] a, double[] b, double[] x)
        //----------------------------------------------------------
        // SolveOrth
        //   Solves an overdetermined system of equations by means of
        //   Orthogonalization.
        //   Input:
        //      n = number of data points
        //      m = number of coefficients (terms in series)
        //      a [m*n] = the design matrix (n rows of m columns)
        //      b [n] = the right-hand-side vector
        //      x [m] = the solution to the coefficient problem
        //   Returns true on success; x then holds the solution.
        //----------------------------------------------------------
        {
            if (n <= 0 || m <= 0)
                return false;

            /********  Orthogonalization  *******/

            double[] p = new double[n];                /* p solution vector   */
            // Working copy, so the caller's basis stays unchanged for ComputeStatistics.
            double[,] al = new double[n, m];
            // u packs the upper triangle row by row: row k holds its diagonal sigma and then m-k-1
            // off-diagonal dot products. For m = 3 the layout is [s0, r01, r02, s1, r12, s2],
            // which is m(m+1)/2 = 6 entries.
            double[] u = new double[m * (m + 1) / 2];
            double sigma, sk, beta;

            for (var i = 0; i < n; i++)
            {
                for (var j = 0; j < m; j++)
                    al[i, j] = a[i, j];
            }

            int opt = -1;
            bool bApply = true;
            for (int k = 0; k < m; k++)
            {
                sigma = 0.0;
                for (int i = 0; i < n; i++)
                {
                    sk = p[i] = al[i, k];
                    sigma += sk * sk;
                }
                // A column that is zero, or that became zero after earlier columns were removed,
                // makes the system singular. On false, x may already hold partial values.
                if (sigma == 0.0)
                {
                    bApply = false;
                    break;
                }
                u[++opt] = sigma;                          /* first element of u      */

                beta = 0.0;                             /* dot product of p and b  */
                for (int i = 0; i < n; i++)
                    beta += p[i] * b[i];
                // At this point x[k] holds p.b. Back-solving below turns it into the coefficient.
                x[k] = beta;

                for (int j = k + 1; j < m; j++)
                {                  /* all other cols of matrix a */
                    beta = 0.0;                         /* multiply priors & p*/
                    for (int i = 0; i < n; i++)
                        beta += p[i] * al[i, j];

                    u[++opt] = beta;                    /* assign u                */
                    beta /= sigma;                         /* divide by the diagonal  */

                    for (int i = 0; i < n; i++)
                        al[i, j] -= p[i] * beta;          /* subtract off col        */
                }
            }

            if (bApply)
            {
                /********  Backsolving  *******/

                int kl = m + 1;
                int k = m;
                while (--k >= 0)
                {
                    // opt starts at the last diagonal and steps back one row each pass, and m1
                    // offsets j into row k of u. For m = 3: opt goes 5 -> 3 -> 0, and row 1 reads
                    // r12 at u[4].
                    int m1 = opt - k;
                    double s = x[k];
                    for (int j = k + 1; j < m; j++)
                        s += -u[j + m1] * x[j];
                    x[k] = s / u[opt];
                    opt += k - kl;
                }
            }
            return bApply;
        }
        private static void ComputeStatistics(int np, int nt, double factor, double[] y, double[] solution,
            double[,] basis, double[] yfit, double[] Residuals, ref double StandardDeviation, ref double Variance,
            FitType Fit)
        //----------------------------------------------------------
        //  ComputeStatistics is called to calculate the statistical
        //      parameters of the computed fitting function: the fitted
        //      values yfit, the residuals = y - yfit, the sum of the
        //      squared residuals (Variance) and the standard deviation
        //      sqrt(Variance / (np - nt)).
        //----------------------------------------------------------
        {
            double variance = 0.0;
            for (int i = 0; i < np; i++)
            {
                yfit[i] = 0.0;
                for (int j = 0; j < nt; j++)
                    yfit[i] += solution[j] * basis[i, j];

                switch (Fit)
                {
                    case FitType.Power:
                        // Undoes the ln of y so yfit is in the caller's units, including its sign.
                        yfit[i] = factor * Math.Exp(yfit[i]);
                        break;
                    case FitType.Exponent:
                        yfit[i] = factor * Math.Exp(yfit[i]);
                        break;
                }
                Residuals[i] = y[i] - yfit[i];
                variance += Residuals[i] * Residuals[i];
            }

            Variance = variance;
            // An exact fit leaves no degrees of freedom, and this avoids dividing by zero.
            if (np == nt) StandardDeviation = 0.0;
            else StandardDeviation = Math.Sqrt(variance / (np - nt));
        }
        public static bool SolveLeastSquares(int np, double[] x, double[] y, int nt, double[] solution, FitType fit,
            bool zero)
        {
            // Exceptions from validation and the transforms become a false return here. Passing
            // null yfit and residuals skips the statistics.
            try
            {
                double StandardDeviation = 0.0, Variance = 0.0;
                return SolveLeastSquares(np, x, y, nt, solution, fit, null, null, ref StandardDeviation, ref Variance,
                    zero, false);
            }
            catch
            {
                return false;
            }
        }
        public static bool SolveLeastSquares(int np, double[] x, double[] y, int nt, double[] solution,
            FitType fit, double[] yfit, double[] residuals, ref double StandardDeviation, ref double Variance,
            bool zero, bool orto)
        {
            //----------------------------------------------------------
            // Least Squares...
            //
            //   Returns true on success and false on failure.
            //
            //   x,y: specified data points
            //   factor: returned from the transforms
            //----------------------------------------------------------

            bool ret;
            double factor = 0.0;
            double[] newx = x;
            double[] newy = y;

            // Transformed fits always solve for exactly two coefficients, whatever nt the caller
            // passed. Fresh arrays keep the caller's x and y unchanged.
            if (fit == FitType.Exponent || fit == FitType.Logarithmic || fit == FitType.Power)
            {
                nt = 2;
                newx = new double[np];
                newy = new double[np];
                switch (fit)
                {
                    case FitType.Power:
                        factor = PowerTransform(np, x, y, newx, newy);
                        break;
                    case FitType.Exponent:
                        factor = ExpoTransform(np, x, y, newx, newy);
                        break;
                    case FitType.Logarithmic:
                        factor = LogTransform(np, x, y, newx, newy);
                        break;
                }
            }
            else if (fit == FitType.Linear) nt = 2;

            if (zero && (fit == FitType.Polynom || fit == FitType.Linear))
            {
                // solution[0] carries the fixed constant term in from the caller. It must be read
                // here, before CreateBasis clears solution.
                factor = solution[0];
                nt--;
            }

            double[,] basis = new double[np, nt];
            CreateBasis(np, newx, newy, nt, solution, basis, fit, zero);

            // orto solves the design matrix directly by orthogonalization instead of forming the
            // normal equations.
            if (orto) ret = SolveOrtho(np, nt, basis, newy, solution);
            else ret = NormalizeAndSolveGauss(np, nt, basis, newy, solution);
            if (!ret) return false;

            // Statistics must run before the switch below, while solution still holds the
            // transformed coefficients (ln a for power and exponential) that match the basis.
            // Residuals are measured against the caller's original y, not the transformed values.
            if ((yfit != null) && (residuals != null))
                ComputeStatistics(np, nt, factor, y, solution, basis, yfit, residuals, ref StandardDeviation,
                    ref Variance, fit);
            // undo whatever transformations we did to arrive at a solution

            switch (fit)
            {
                case FitType.Power:
                    solution[0] = factor * Math.Exp(solution[0]);
                    break;
                case FitType.Exponent:
                    solution[0] = factor * Math.Exp(solution[0]);
                    break;
                case FitType.Logarithmic:
                    // The logarithmic basis puts ln(x) in column 0 and the constant in column 1,
                    // so solution[0] is the multiplier a and solution[1] is a*ln(b). This recovers
                    // b for y = a*ln(b*x) by dividing by a and exponentiating: solution {2, 2*ln
                    // 3} gives b = 3. The sign taken from x is applied to b.
                    solution[1] = factor * Math.Exp(solution[1] / solution[0]);
                    break;
                case FitType.Linear:
                case FitType.Polynom:
                    if (zero)
                    {
                        // Moves the fitted coefficients up one slot and puts the fixed constant in
                        // slot 0. This uses solution.Length, so solution needs room for nt
                        // coefficients. Example: zero polynomial with nt = 3 fits {c1, c2}, which
                        // becomes {factor, c1, c2}.
                        for (var i = solution.Length - 1; i > 0; i--)
                            solution[i] = solution[i - 1];
                        solution[0] = factor;
                    }
                    break;
            }
            return true;
        }

        public static double Aproximate(FitType fit, double[] coeffs, double xvalue)
        //**  Exponential Fit
        //  y=Aexp(bx)
        //  y=coeffs[0]e^(coeffs[1]*x)
        // *** Power Fit
        //y=Ax^b
        //y=coeffs[0]x^(coeffs[1])
        // *** Logarthmic Fit
        // y=Alog(bx)
        // y=coeffs[0]log(coeffs[1]*x)
        // *** Fourier Fit
        // y=a0+a1cos(w*x)+b1sin(w*x)+a2cos(2wx)+b sin()(2wx)+...
        // y=c[0]+c[1]*cos(n[2]x)+c[2]sin(n[2]x)+c[3]cos(n[3]x)+...
        // w=2π/L
        {
            double y = 0;

            switch (fit)
            {
                case FitType.Linear:
                case FitType.Polynom:
                    double xval = 1.0;
                    for (var i = 0; i < coeffs.Length; i++)
                    {
                        // xval tracks x^i, so coeffs[i] multiplies x^i starting with the constant.
                        if (i > 0)
                            xval = xval * xvalue;
                        y = y + coeffs[i] * xval;
                    }
                    break;
                case FitType.Power:
                    y = coeffs[0] * Math.Pow(xvalue, coeffs[1]);
                    break;
                case FitType.Exponent:
                    y = coeffs[0] * Math.Exp(xvalue * coeffs[1]);
                    break;
                case FitType.Logarithmic:
                    // coeffs[1]*xvalue must be positive for Math.Log to return a finite value.
                    y = coeffs[0] * Math.Log(xvalue * coeffs[1]);
                    break;
                case FitType.Fourier:
                    y = coeffs[0];
                    for (int i = 1; i < coeffs.Length; i++)
                    {
                        int m = (i + 1) / 2;
                        if (i % 2 == 1)
                            y += coeffs[i] * Math.Cos(m * xvalue);
                        else
                            y += coeffs[i] * Math.Sin(m * xvalue);
                    }

                    break;
            }

            return y;
        }

    }
}
