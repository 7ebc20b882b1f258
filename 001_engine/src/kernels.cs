// Numeric kernels of the fitting code.
using System;

partial class Module1
{
    // ML kernel: inverts sig into vvb (packed) and returns gfact*(log|sig| + tr(scov*sig^-1))/2.
    // Returns double.MaxValue when sig is not positive definite.
    internal static unsafe double ml_kernel(int nobsvm, double* scov, double* sig, double* workn, double gfact, double* vvb_L, CEngine ce)
    {
        double det;
        int kbad = 0;
        // chvers also returns the determinant. A failure flag or a non-positive determinant gives
        // double.MaxValue, so such a sig compares worse than any finite value.
        chvers(nobsvm, sig, vvb_L, workn, &det, 1E-300, &kbad);
        if (kbad != 0 || det <= 0.0)
        {
            return double.MaxValue;
        }
        // Example: nobsvm 1, sig 2, scov 2: det is 2 and the trace is 1, so the result is gfact *
        // 0.5 * (ln 2 + 1).
        return gfact * 0.5 * (Math.Log(det) + tr2(scov, vvb_L, nobsvm));
    }

    // vva := vv2 * vv3 for the leading nobsvm x nobsvm blocks of full column-major matrices
    // with leading dimension nsigma.
    internal static unsafe void multss(double* vva_L, double* vv2_L, double* vv3_L, int nobsvm, int nsigma)
    {
        int i, j, k;
        double sum;
        // Element (i, j) lives at (j - 1) * nsigma + i - 1; each output element is the full dot
        // product over k of row i of vv2 and column j of vv3.
        for (j = 1; j <= nobsvm; j++)
        {
            for (i = 1; i <= nobsvm; i++)
            {
                sum = 0.0;
                for (k = 1; k <= nobsvm; k++)
                {
                    sum = vv2_L[(k - 1) * nsigma + i - 1] * vv3_L[(j - 1) * nsigma + k - 1] + sum;
                }
                vva_L[(j - 1) * nsigma + i - 1] = sum;
            }
        }
    }

    // One level of paths (ipathl = effect, ipathr = cause, B(l,r) = theta), applied to the
    // nx x nx column-major x. The index pointers address the level's first path.
    // gaml_paths (gaml, x := Gamma x): row l += theta * row r.
    internal static unsafe void gaml_paths(double* x_KK, int nx, int npsize, int* ipathl_L, int* ipathr_L, int* ithp_L, double* theta_L)
    {
        int q, c, l, r;
        double t;
        // Paths are applied one after another, so a later path in the level sees rows already
        // changed by earlier ones. theta is indexed by ithp - 1, so ithp must hold positive
        // 1-based numbers.
        for (q = 0; q < npsize; q++)
        {
            l = ipathl_L[q];
            r = ipathr_L[q];
            t = theta_L[ithp_L[q] - 1];
            for (c = 0; c < nx; c++)
            {
                // x_KK[c * nx + l - 1] is element (l, c). Example: nx 2, identity x, path l 2, r
                // 1, theta 0.5: row 2 becomes (0.5, 1).
                x_KK[c * nx + l - 1] = t * x_KK[c * nx + r - 1] + x_KK[c * nx + l - 1];
            }
        }
    }

    // gampr_paths (gampr, x := x Gamma'): column l += theta * column r.
    internal static unsafe void gampr_paths(double* x_KK, int nx, int npsize, int* ipathl_L, int* ipathr_L, int* ithp_L, double* theta_L)
    {
        int q, c;
        double* pl;
        double* pr;
        double t;
        for (q = 0; q < npsize; q++)
        {
            // pl and pr point to the starts of columns l and r, which are contiguous in
            // column-major order.
            pl = x_KK + (ipathl_L[q] - 1) * nx;
            pr = x_KK + (ipathr_L[q] - 1) * nx;
            t = theta_L[ithp_L[q] - 1];
            for (c = 0; c < nx; c++)
            {
                pl[c] = t * pr[c] + pl[c];
            }
        }
    }

    // gampl_paths (gampl, x := Gamma' x): row r += theta * row l.
    internal static unsafe void gampl_paths(double* x_KK, int nx, int npsize, int* ipathl_L, int* ipathr_L, int* ithp_L, double* theta_L)
    {
        int q, c, l, r;
        double t;
        for (q = 0; q < npsize; q++)
        {
            l = ipathl_L[q];
            r = ipathr_L[q];
            t = theta_L[ithp_L[q] - 1];
            for (c = 0; c < nx; c++)
            {
                // The same sweep as gaml_paths with the roles of l and r swapped, which applies
                // the transpose.
                x_KK[c * nx + r - 1] = t * x_KK[c * nx + l - 1] + x_KK[c * nx + r - 1];
            }
        }
    }

    // gamr_paths (gamr, x := x Gamma): column r += theta * column l.
    internal static unsafe void gamr_paths(double* x_KK, int nx, int npsize, int* ipathl_L, int* ipathr_L, int* ithp_L, double* theta_L)
    {
        int q, c;
        double* pl;
        double* pr;
        double t;
        for (q = 0; q < npsize; q++)
        {
            pl = x_KK + (ipathl_L[q] - 1) * nx;
            pr = x_KK + (ipathr_L[q] - 1) * nx;
            t = theta_L[ithp_L[q] - 1];
            for (c = 0; c < nx; c++)
            {
                // Column r gains theta times column l, the column form of gampl_paths.
                pr[c] = t * pl[c] + pr[c];
            }
        }
    }

    // g := L g in place, L lower triangular of order n packed row by row.
    internal static unsafe void ltrivec(int n, double* e, double* g)
    {
        ZenvoNix.CZenraraRanGen.ltrivec(n, e, g);
    }

    // Scale factors of the glo_ntheta free parameters: their magnitudes
    // (mkscal falls back to 1 for all when any of them is about 0).
    internal static unsafe void magnitude_scales(double* theta_L, double* scale_L, int* w1, double* w2, CEngine ce)
    {
        int i;
        // Only the first glo_ntheta entries are written; a zero theta gives scale 0, and w1 and w2
        // are not touched here.
        for (i = 0; i < ce.glo_ntheta; i++)
        {
            scale_L[i] = Math.Abs(theta_L[i]);
        }
    }

    // Eigenvalues of the symmetric matrix packed_L (order n, packed lower triangle row by row),
    // in ascending order in eigen_L, by cyclic Jacobi rotations. packed_L is destroyed.
    internal static unsafe void eigenvalues(int n, double* packed_L, double* eigen_L, double* work1_L, double* work2_L, double* work3_L, double* work4_L)
    {
        // Shifting the pointer makes indexing 1-based: element (i, j), j <= i, is a[(i - 1) * i /
        // 2 + j], and diagonal (i, i) is a[(i + 1) * i / 2].
        double* a = packed_L - 1;
        int i, j, k, sweep;
        double off, diag, theta, t, c, s, tau, apq, akp, akq, app, aqq;
        // At most 100 sweeps. If the off-diagonal part has not vanished by then, the diagonal is
        // taken as it stands.
        for (sweep = 1; sweep <= 100; sweep++)
        {
            off = 0.0;
            diag = 0.0;
            for (i = 1; i <= n; i++)
            {
                for (j = 1; j < i; j++)
                {
                    off = a[(i - 1) * i / 2 + j] * a[(i - 1) * i / 2 + j] + off;
                }
                diag = a[(i + 1) * i / 2] * a[(i + 1) * i / 2] + diag;
            }
            // off is the sum of squares below the diagonal and diag that on it. Iteration stops
            // when off is at most 1e-30 times diag, or exactly 0, for example when n is 1.
            if (off <= 1E-30 * diag || off == 0.0)
            {
                break;
            }
            for (int p = 1; p < n; p++)
            {
                for (int q = p + 1; q <= n; q++)
                {
                    apq = a[(q - 1) * q / 2 + p];
                    if (apq == 0.0)
                    {
                        continue;
                    }
                    app = a[(p + 1) * p / 2];
                    aqq = a[(q + 1) * q / 2];
                    // t is the smaller root of t^2 + 2 theta t - 1 = 0, which keeps the rotation
                    // angle at most 45 degrees. Example: [[2, 1], [1, 2]] gives theta 0, t 1, c
                    // 1/sqrt(2), and diagonal 1 and 3.
                    theta = (aqq - app) / (2.0 * apq);
                    t = 1.0 / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1.0));
                    if (theta < 0.0)
                    {
                        t = -t;
                    }
                    c = 1.0 / Math.Sqrt(t * t + 1.0);
                    s = t * c;
                    tau = s / (1.0 + c);
                    a[(p + 1) * p / 2] = app - t * apq;
                    a[(q + 1) * q / 2] = aqq + t * apq;
                    a[(q - 1) * q / 2 + p] = 0.0;
                    for (k = 1; k <= n; k++)
                    {
                        if (k == p || k == q)
                        {
                            continue;
                        }
                        // Only the lower triangle is stored, so the larger of the two indices is
                        // taken as the row.
                        int kp = k > p ? (k - 1) * k / 2 + p : (p - 1) * p / 2 + k;
                        int kq = k > q ? (k - 1) * k / 2 + q : (q - 1) * q / 2 + k;
                        akp = a[kp];
                        akq = a[kq];
                        // The tau form updates the other rows and columns by corrections to the
                        // old values, which keeps rounding small.
                        a[kp] = akp - s * (akq + tau * akp);
                        a[kq] = akq + s * (akp - tau * akq);
                    }
                }
            }
        }
        // Insertion sort of the diagonal into eigen_L, ascending. Example: diagonal 3, 1 gives
        // eigen_L [1, 3].
        for (i = 1; i <= n; i++)
        {
            t = a[(i + 1) * i / 2];
            for (j = i - 1; j >= 1 && eigen_L[j - 1] > t; j--)
            {
                eigen_L[j] = eigen_L[j - 1];
            }
            eigen_L[j] = t;
        }
    }

    // Stability index: the largest modulus of the eigenvalues of the n x n column-major matrix b
    // (direct effects among the variables of a non-recursive block). Hessenberg reduction by
    // elimination, then the shifted QR algorithm. b is destroyed; work holds 2n doubles.
    // Returns -1 when the QR iterations do not converge.
    internal static unsafe double stability_index(int n, double* b_KK, double* work)
    {
        // wr[1..n] and wi[1..n] are 1-based views of the first and second n doubles of work,
        // holding real and imaginary parts.
        double* wr = work - 1;
        double* wi = work + n - 1;
        int i, j, m, k, l, nn, its, mmin;
        double x, y, z, w, v, u, t, s, r = 0.0, q = 0.0, p = 0.0, anorm, rho;
        double* a = b_KK - n - 1; // a[j * n + i] is element (i,j), 1-based
        // For each column m - 1, the largest entry on or below the subdiagonal is the pivot. Rows
        // and columns i and m are swapped together so the eigenvalues are kept. For n below 3 no
        // reduction is needed and the loop is skipped.
        for (m = 2; m < n; m++)
        {
            x = 0.0;
            i = m;
            for (j = m; j <= n; j++)
            {
                if (Math.Abs(a[(m - 1) * n + j]) > Math.Abs(x))
                {
                    x = a[(m - 1) * n + j];
                    i = j;
                }
            }
            if (i != m)
            {
                for (j = m - 1; j <= n; j++)
                {
                    t = a[j * n + i]; a[j * n + i] = a[j * n + m]; a[j * n + m] = t;
                }
                for (j = 1; j <= n; j++)
                {
                    t = a[i * n + j]; a[i * n + j] = a[m * n + j]; a[m * n + j] = t;
                }
            }
            // Each row below the pivot is eliminated with multiplier y. The matching column
            // operation keeps this a similarity transform, and y is parked in the entry it zeroed.
            if (x != 0.0)
            {
                for (i = m + 1; i <= n; i++)
                {
                    y = a[(m - 1) * n + i];
                    if (y != 0.0)
                    {
                        y /= x;
                        a[(m - 1) * n + i] = y;
                        for (j = m; j <= n; j++)
                        {
                            a[j * n + i] -= y * a[j * n + m];
                        }
                        for (j = 1; j <= n; j++)
                        {
                            a[m * n + j] += y * a[i * n + j];
                        }
                    }
                }
            }
        }
        // Clears the parked multipliers, leaving a clean upper Hessenberg matrix.
        for (i = 3; i <= n; i++)
        {
            for (j = 1; j <= i - 2; j++)
            {
                a[j * n + i] = 0.0;
            }
        }
        // anorm is the absolute sum of the Hessenberg part; it serves as the scale when two
        // neighbouring diagonal entries are both 0.
        anorm = 0.0;
        for (i = 1; i <= n; i++)
        {
            for (j = Math.Max(i - 1, 1); j <= n; j++)
            {
                anorm += Math.Abs(a[j * n + i]);
            }
        }
        // nn is the size of the part still unsolved, and t accumulates the exceptional shifts
        // subtracted from the diagonal.
        nn = n;
        t = 0.0;
        while (nn >= 1)
        {
            its = 0;
            do
            {
                // Searches upward for a subdiagonal entry negligible against its diagonal
                // neighbours; it is set to 0 to split the matrix. When none is found, l ends at 1.
                for (l = nn; l >= 2; l--)
                {
                    s = Math.Abs(a[(l - 1) * n + l - 1]) + Math.Abs(a[l * n + l]);
                    if (s == 0.0)
                    {
                        s = anorm;
                    }
                    if (Math.Abs(a[(l - 1) * n + l]) + s == s)
                    {
                        a[(l - 1) * n + l] = 0.0;
                        break;
                    }
                }
                x = a[nn * n + nn];
                // A 1 x 1 block splits off: one real eigenvalue, with the accumulated shift added
                // back.
                if (l == nn)
                {
                    wr[nn] = x + t;
                    wi[nn--] = 0.0;
                }
                else
                {
                    y = a[(nn - 1) * n + nn - 1];
                    w = a[(nn - 1) * n + nn] * a[nn * n + nn - 1];
                    // A 2 x 2 block splits off. q >= 0 gives two real roots, with the sign of z
                    // following p to avoid cancellation. Otherwise it gives the complex pair x + p
                    // +/- i z.
                    if (l == nn - 1)
                    {
                        p = 0.5 * (y - x);
                        q = p * p + w;
                        z = Math.Sqrt(Math.Abs(q));
                        x += t;
                        if (q >= 0.0)
                        {
                            z = p + (p >= 0.0 ? Math.Abs(z) : -Math.Abs(z));
                            wr[nn - 1] = wr[nn] = x + z;
                            if (z != 0.0)
                            {
                                wr[nn] = x - w / z;
                            }
                            wi[nn - 1] = wi[nn] = 0.0;
                        }
                        else
                        {
                            wr[nn - 1] = wr[nn] = x + p;
                            wi[nn - 1] = -(wi[nn] = z);
                        }
                        nn -= 2;
                    }
                    else
                    {
                        // After 60 steps without a split the index is reported as -1 rather than a
                        // modulus.
                        if (its == 60)
                        {
                            return -1.0;
                        }
                        // At steps 10 and 20 an exceptional shift built from the last subdiagonal
                        // entries replaces the usual one, to break cycling.
                        if (its == 10 || its == 20)
                        {
                            t += x;
                            for (i = 1; i <= nn; i++)
                            {
                                a[i * n + i] -= x;
                            }
                            s = Math.Abs(a[(nn - 1) * n + nn]) + Math.Abs(a[(nn - 2) * n + nn - 1]);
                            y = x = 0.75 * s;
                            w = -0.4375 * s * s;
                        }
                        ++its;
                        // Looks for two consecutive small subdiagonal entries from which the
                        // double-shift step can start. p, q and r are the scaled first column of
                        // the product of the two shifted matrices.
                        for (m = nn - 2; m >= l; m--)
                        {
                            z = a[m * n + m];
                            r = x - z;
                            s = y - z;
                            p = (r * s - w) / a[m * n + m + 1] + a[(m + 1) * n + m];
                            q = a[(m + 1) * n + m + 1] - z - r - s;
                            r = a[(m + 1) * n + m + 2];
                            s = Math.Abs(p) + Math.Abs(q) + Math.Abs(r);
                            p /= s;
                            q /= s;
                            r /= s;
                            if (m == l)
                            {
                                break;
                            }
                            u = Math.Abs(a[(m - 1) * n + m]) * (Math.Abs(q) + Math.Abs(r));
                            v = Math.Abs(p) * (Math.Abs(a[(m - 1) * n + m - 1]) + Math.Abs(z) + Math.Abs(a[(m + 1) * n + m + 1]));
                            if (u + v == v)
                            {
                                break;
                            }
                        }
                        // Zeroes the entries below the subdiagonal that the bulge of the step will
                        // fill.
                        for (i = m + 2; i <= nn; i++)
                        {
                            a[(i - 2) * n + i] = 0.0;
                            if (i != m + 2)
                            {
                                a[(i - 3) * n + i] = 0.0;
                            }
                        }
                        // The double-shift sweep: at each k a 3-element reflection (2 at the last
                        // k) is applied to rows k..k+2 and columns k..k+2, chasing the bulge down
                        // to nn.
                        for (k = m; k <= nn - 1; k++)
                        {
                            if (k != m)
                            {
                                p = a[(k - 1) * n + k];
                                q = a[(k - 1) * n + k + 1];
                                r = 0.0;
                                if (k != nn - 1)
                                {
                                    r = a[(k - 1) * n + k + 2];
                                }
                                if ((x = Math.Abs(p) + Math.Abs(q) + Math.Abs(r)) != 0.0)
                                {
                                    p /= x;
                                    q /= x;
                                    r /= x;
                                }
                            }
                            s = Math.Sqrt(p * p + q * q + r * r);
                            if (p < 0.0)
                            {
                                s = -s;
                            }
                            if (s != 0.0)
                            {
                                if (k == m)
                                {
                                    if (l != m)
                                    {
                                        a[(k - 1) * n + k] = -a[(k - 1) * n + k];
                                    }
                                }
                                else
                                {
                                    a[(k - 1) * n + k] = -s * x;
                                }
                                p += s;
                                x = p / s;
                                y = q / s;
                                z = r / s;
                                q /= p;
                                r /= p;
                                for (j = k; j <= nn; j++)
                                {
                                    p = a[j * n + k] + q * a[j * n + k + 1];
                                    if (k != nn - 1)
                                    {
                                        p += r * a[j * n + k + 2];
                                        a[j * n + k + 2] -= p * z;
                                    }
                                    a[j * n + k + 1] -= p * y;
                                    a[j * n + k] -= p * x;
                                }
                                // Within the Hessenberg band, the column update needs rows no
                                // lower than k + 3.
                                mmin = nn < k + 3 ? nn : k + 3;
                                for (i = l; i <= mmin; i++)
                                {
                                    p = x * a[k * n + i] + y * a[(k + 1) * n + i];
                                    if (k != nn - 1)
                                    {
                                        p += z * a[(k + 2) * n + i];
                                        a[(k + 2) * n + i] -= p * r;
                                    }
                                    a[(k + 1) * n + i] -= p * q;
                                    a[k * n + i] -= p;
                                }
                            }
                        }
                    }
                }
            } while (l < nn - 1);
        }
        // The largest modulus sqrt(wr^2 + wi^2). Example: eigenvalues 0.3 +/- 0.4i and 0.2 give
        // 0.5. For n 0 the result is 0.
        rho = 0.0;
        for (i = 1; i <= n; i++)
        {
            s = Math.Sqrt(wr[i] * wr[i] + wi[i] * wi[i]);
            if (s > rho)
            {
                rho = s;
            }
        }
        return rho;
    }
}
