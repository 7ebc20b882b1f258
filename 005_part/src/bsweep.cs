/*
 * Fills in the missing entries of a data vector with their conditional means, given a fixed mean
 * vector and covariance matrix. The constructor unpacks a lower-triangle covariance list into a
 * full n×n matrix. MakeComplete flags entries equal to the missing-value code. MakePattern then
 * orders the observed variables first, copies the covariances and sweeps on the observed ones. The
 * swept matrix supplies regression weights on the observed deviations. The pattern, swept matrix
 * and determinant stay in fields, so ResidualCov and GetDet report on the last pattern swept.
 */
using System;

namespace Sweeper
{
    public class Sweeper2
    {
        double eps, det;
        int SizeOfWorkspace;
        double[] Workspace;
        double
            MissingValueCode;
        int NVariables,
            NObserved,
            NUnobserved;
        double[] OriginalCovariances,
            OriginalMeans,
            SweptMatrix,
            DeviationScores;
        bool[] ValueIsMissing;
        /// <summary>
        /// Indices of the observed variables in ascending order, followed by the missing ones in
        /// ascending order.
        /// </summary>
        int[] VariableList;

        /// <summary>
        /// Sweeps c in place, one listed pivot at a time. Example with n=2, c=[4,2;2,3] swept on 0:
        /// row 0 becomes [1,0.5], c[1][0]=2/4=0.5, c[1][1]=3-2*2/4=2, and the diagonal becomes
        /// -0.25. This gives regression weight 0.5, residual variance 2 and det=4.
        /// </summary>
        int sweep1(int n, double[] c, int nlist, int[] list)
            // Sweep on the first nlist variables in list[];
            // if returns positive int, some diag el = 0.
            // used by Anderson method.
        {
            int i, row, rl, k, col, pos, diag, nsing = 0, sum;
            double elik, aksweep, dabs;

            // The workspace is reallocated only when n differs from the last call.
            if (SizeOfWorkspace != n)
            {
                // n must change only between patterns
                SizeOfWorkspace = n;
                Workspace = new double[n];
            }
            det = 1.0;

            for (k = 0; k < nlist; ++k)
            {		// start of list loop
                i = list[k];
                row = i * n;
                diag = row + i;
                elik = c[diag];
                // If diagonal element zero,
                // skip sweeping on this row
                if (Math.Abs(elik) < eps)
                    nsing++;
                else
                {
                    // det ends as the product of the pivots actually swept; skipped near-zero
                    // pivots are left out.
                    det *= elik;
                    aksweep = 1.0 / c[diag];
                    dabs = Math.Abs(aksweep);
                    // copy the row to workspace
                    for (rl = 0; rl < n; ++rl)
                        Workspace[rl] = c[row + rl];
                    // sweep
                    pos = 0;
                    // Workspace keeps the unswept pivot row, because row i is rescaled during this
                    // pass. Workspace[rl] also stands in for column i, so c must be symmetric.
                    for (rl = 0; rl < n; ++rl)
                    {
                        if (rl == i)
                            for (sum = n; sum > 0; --sum)
                                c[pos++] *= dabs;
                        else
                        {
                            elik = Workspace[rl] * aksweep;
                            for (col = 0; col < n; col++)
                                if (col == i) c[pos++] *= dabs;
                                else
                                {
                                    c[pos] -= Workspace[col] * elik;
                                    pos++;
                                }
                        }
                    }
                    // The pass set the pivot to pivot times its absolute reciprocal, so it is
                    // overwritten here.
                    c[diag] = -aksweep;
                }
            }
            return (nsing);
        }


        /// <summary>
        /// Returns sweep1's count of skipped pivots. Keys 2 and 3 return 0 without sweeping when
        /// the pattern is unchanged.
        /// </summary>
        int MakePattern(int key, double[] x)
            //    creates a pattern and sweeps;
            //    returns the number of errors
        {
            int j, n;
            bool diff, value;

            //  that is, record what patttern is being swept
            //  (1=new subject. 2=same as last sweep, =3 differs)
            if (key == 1)
            {
                for (j = 0; j < NVariables; ++j)
                {
                    ValueIsMissing[j] = (x[j] == MissingValueCode);
                }
            }
            else if (key == 2)
                return 0;
            else if (key == 3)
            {
                diff = false;
                for (j = 0; j < NVariables; ++j)
                {
                    value = ValueIsMissing[j];
                    if ((x[j] == MissingValueCode) != value)
                    {
                        diff = true;
                        ValueIsMissing[j] = !value;
                    }
                }
                if (diff == false) return 0;           // same as last pattern
            }
            // Observed indices are placed first so that sweep1's first nlist entries are exactly
            // the observed variables.
            n = 0;
            for (j = 0; j < NVariables; ++j)
                if (!ValueIsMissing[j])
                {
                    VariableList[n] = j;
                    n++;
                }
            NObserved = n;

            NUnobserved = NVariables - NObserved;
            for (j = 0; j < NVariables; ++j)
                if (ValueIsMissing[j])
                {
                    VariableList[n] = j;
                    n++;
                }

            // Reset SweptMatrix to OriginalSweep Matrix: i.e. Critical Path
            for (j = 0; j < NVariables * NVariables; ++j)
            {
                // sweep1 works in place, so each pattern restarts from the unswept covariances.
                SweptMatrix[j] = OriginalCovariances[j];
            }
            return (sweep1(NVariables, SweptMatrix, NObserved, VariableList));
        }

        public Sweeper2(int n, double[] covariances, double[] means, double xMissingValueCode)
        {
            eps = 1e-15;
            SizeOfWorkspace = 0;
            Workspace = null;
            MissingValueCode = xMissingValueCode;
            NVariables = n;
            int i, j, k, kk;
            int sqrn = n * n;
            OriginalCovariances = new double[sqrn];
            OriginalMeans = new double[n];
            SweptMatrix = new double[sqrn];
            DeviationScores = new double[n];
            ValueIsMissing = new bool[n];
            VariableList = new int[n];

            // covariances is read row by row as a lower triangle, and each value is mirrored: for
            // n=3 the order is (0,0),(1,0),(1,1),(2,0),(2,1),(2,2). It needs n(n+1)/2 entries.
            for (i = k = 0; i < n; i++)
            {
                kk = n * i;
                for (j = 0; j <= i; j++)
                {
                    OriginalCovariances[kk + j] = covariances[k];
                    OriginalCovariances[j * n + i] = covariances[k++];
                }
            }
            for (i = 0; i < n; ++i)
            {
                OriginalMeans[i] = means[i];
            }
        }


        public void ResidualCov(double[] rcov)
            // get the residual covariances
        {
            int k, ij, nobs, nunobs, row;
            nobs = NObserved;
            nunobs = NUnobserved;
            ij = 0;
            for (row = 0; row < nunobs; ++row)
            {
                // Packs the missing-by-missing block of the swept matrix as a lower triangle, row
                // by row. rcov needs NUnobserved(NUnobserved+1)/2 entries.
                for (k = 0; k <= row; ++k) rcov[ij++] = SweptMatrix[VariableList[nobs + row] * NVariables + VariableList[nobs + k]];
            }
        }

        public int MakeComplete(double[] x)
            // x contains a data vector with some missing entries
            // indicated by MissingValueCode
            // x is completed and returned
        {
            int
                j, n, nerr;
            double r;
            int missing, observed;
            nerr = MakePattern(1, x);
            for (j = 0; j < NVariables; ++j)
            {
                // Deviations are set only for observed variables; stale values for missing ones
                // are never read.
                if (!ValueIsMissing[j]) DeviationScores[j] = x[j] - OriginalMeans[j];
            }

            for (n = 0; n < NUnobserved; ++n)
            {
                missing = VariableList[NObserved + n];
                r = 0.0;
                for (j = 0; j < NObserved; ++j)
                {
                    observed = VariableList[j];
                    // After the sweep, the missing-by-observed entries act as regression weights.
                    // With means [10,20], x=[12,missing] and the 2×2 example above: deviation 2,
                    // r=0.5*2=1, and x[1] becomes 21.
                    r += SweptMatrix[NVariables * missing + observed]
                        * DeviationScores[observed];
                }
                // x is completed in place; observed entries are left unchanged.
                x[missing] = OriginalMeans[missing] + r;
            }
            return nerr;
        }

        public void SetEps(double e)
        {
            // Pivots whose absolute value is below e are treated as zero and skipped by sweep1.
            eps = e;
        }

        public double GetDet()
        {
            return (det);
        }
    }
}
