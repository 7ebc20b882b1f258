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
        int[] VariableList;

        int sweep1(int n, double[] c, int nlist, int[] list)
            // Sweep on the first nlist variables in list[];
            // if returns positive int, some diag el = 0.
            // used by Anderson method.
        {
            int i, row, rl, k, col, pos, diag, nsing = 0, sum;
            double elik, aksweep, dabs;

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
                    det *= elik;
                    aksweep = 1.0 / c[diag];
                    dabs = Math.Abs(aksweep);
                    // copy the row to workspace
                    for (rl = 0; rl < n; ++rl)
                        Workspace[rl] = c[row + rl];
                    // sweep
                    pos = 0;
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
                    c[diag] = -aksweep;
                }
            }
            return (nsing);
        }


        int MakePattern(int key, double[] x)
            //    creates a pattern and sweeps;
            //    returns the number of errors
        {
            int j, n;
            bool diff, value;

            //  that is, record what patttern is being swept
            //  (1=new subject. 2=same as last sweep, =3 differs)
            int retVal0, retVal1, retVal2, retVal3;
            retVal0 = 1; retVal1 = 2; retVal2 = 3; retVal3 = 0;
            if (key == retVal0)
            {
                for (j = 0; j < NVariables; ++j)
                {
                    if (x[j] == MissingValueCode)
                        retVal0 = 1;
                    else retVal0 = 0;
                    ValueIsMissing[j] = (retVal0 != 0);
                }
            }
            else if (key == retVal1)
                return retVal3;
            else if (key == retVal2)
            {
                diff = false;
                for (j = 0; j < NVariables; ++j)
                {
                    if (x[j] == MissingValueCode)
                        retVal0 = 1;
                    else retVal0 = 0;
                    value = ValueIsMissing[j];
                    if (retVal0 != (value ? 1 : 0))
                    {
                        diff = true;
                        retVal1 = !value ? 1 : 0;
                        ValueIsMissing[j] = (retVal1 != 0);
                    }
                }
                if (diff == false) return retVal3;           // same as last pattern
            }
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
            retVal0 = retVal2 = 0;
            retVal1 = NVariables;
            for (retVal0 = 0; retVal0 < retVal1 * retVal1; ++retVal0)
            {
                SweptMatrix[retVal0] = OriginalCovariances[retVal0];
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
            int retVal0, retVal1, retVal2;
            nerr = MakePattern(1, x);
            for (j = 0; j < NVariables; ++j)
            {
                if (!ValueIsMissing[j]) DeviationScores[j] = x[j] - OriginalMeans[j];
            }

            for (n = 0; n < NUnobserved; ++n)
            {
                retVal0 = NObserved;
                retVal1 = VariableList[retVal0 + n];
                r = 0.0;
                for (j = 0; j < retVal0; ++j)
                {
                    retVal2 = (VariableList[j]);
                    r += SweptMatrix[NVariables * retVal1 + retVal2]
                        * DeviationScores[retVal2];
                }
                x[retVal1] = OriginalMeans[retVal1] + r;
            }
            return nerr;
        }

        public void SetEps(double e)
        {
            eps = e;
        }

        public double GetDet()
        {
            return (det);
        }
    }
}
