/*
 * Builds each group's sample moment matrix and estimation weight. covin walks the group list and
 * takes moments either from complete raw cases or from the given covariance rows. It stores them
 * in g.scov with a copy in g.scov_b, adds the group's ML constant to ce.detsuc_detsuf and its
 * moment count to ce.glo_ndfm, and fills g.weight for the method in ce.glo_kftype. The handle
 * wls_fp is shared: covin opens it itself for reading, but for WlsWrite wls_open_for_write must
 * run first. covin's finally closes the handle either way.
 */
using System;
using System.Globalization;
using System.Text;
using ClassLibrary1;

partial class Module1
{
    /// <summary>
    /// Used by WlsRead and WlsWrite through covin; it is null whenever no weight file is open.
    /// </summary>
    internal static unsafe _iobuf* wls_fp;

    // zz_WlsnewW: opens the file that covin writes the WLS weight matrices to.
    internal static unsafe void wls_open_for_write(CEngine ce)
    {
        // Mode "w" truncates an existing file, and the handle stays open until covin's finally
        // closes it.
        wls_fp = fopen(ce.wls_filename, "w");
        if (wls_fp == null)
        {
            throw new QError(2, su.Macro(rr.xr("11509_Cannot open the file '%1'."), ce.wls_filename), ce.xo);
        }
    }

    // The sample moments of each group, in indobs order and biased (divided by N): raw data give
    // them directly; covariances or correlations (times the standard deviations) that were given
    // as unbiased are scaled by (N-1)/N. Then the weight matrix of the estimation method, the
    // ML constant detsuf, and the number of sample moments.
    internal static unsafe void covin(double* theta_L, CEngine ce)
    {
        ce.detsuc_detsuf = 0.0;
        ce.glo_ndfm = 0;
        if (ce.got[88] != 0)
        {
            // Opened once before the loop, so each group's WlsRead continues where the previous
            // group stopped: the groups' matrices follow one another in group order.
            wls_fp = fopen(ce.wls_filename, "r");
            if (wls_fp == null)
            {
                throw new QError(2, su.Macro(rr.xr("11509_Cannot open the file '%1'."), ce.wls_filename), ce.xo);
            }
        }
        try
        {
            for (group_record g = ce.first_group; g != null; g = g.next)
            {
                CEngine.GroupInput gi = ce.GroupInputs[g.index];
                int p = g.nobsvm;
                // p counts the rows of the moment matrix, including needmo extra rows; q counts
                // only the observed variables, so cov and means are q-sized. Example: q = 3 with
                // needmo = 1 gives p = 4 and ns = 10.
                int q = p - g.needmo;
                int ns = (p + 1) * p / 2;
                int[] col = gi.DataColumn;
                double* cov = (double*)malloc((uint)(((q + 1) * q / 2 + 1) * 8));
                double* means = (double*)malloc((uint)((q + 1) * 8));
                double** x = null;
                int ncases = 0;
                bool raw = gi.Cases.Count > 0;

                if (raw)
                {
                    x = complete_cases(gi, q, &ncases);
                    int* ipick = (int*)malloc((uint)((ncases + 1) * 4));
                    vector_all_ones(ipick, ncases);
                    int ind;
                    covariance_compute(ipick, x, q, ncases, cov, means, 1, &ind);
                    free(ipick);
                }
                else
                {
                    if (gi.CovRows.Count != gi.InputNames.Count)
                    {
                        throw new QError(1, su.Macro(rr.xr("11510_%1 needs its sample covariances or correlations, or raw data."), g.name), ce.xo);
                    }
                    for (int i = 0, ij = 0; i < q; i++)
                    {
                        for (int j = 0; j <= i; j++, ij++)
                        {
                            // CovRows is read as a lower triangle, so the larger input index picks
                            // the row: with col = {3, 1}, entry (1,0) reads CovRows[3][1].
                            int a = Math.Max(col[i], col[j]), b = Math.Min(col[i], col[j]);
                            cov[ij] = gi.CovRows[a][b];
                            // Correlations become covariances only when standard deviations were
                            // given; otherwise they are used as they stand.
                            if (gi.Correlations && gi.Sds != null) cov[ij] *= gi.Sds[a] * gi.Sds[b];
                        }
                        means[i] = gi.Means != null ? gi.Means[col[i]] : 0.0;
                    }
                    // Checked after the loop, so absent means matter only with a mean structure,
                    // where they are an error rather than the zeros filled in above.
                    if (g.needmo != 0 && gi.Means == null)
                    {
                        throw new QError(1, su.Macro(rr.xr("11511_%1 needs its sample means for the mean structure."), g.name), ce.xo);
                    }
                }

                g.scov = (double*)malloc((uint)(ns * 8));
                if (g.needmo != 0)
                {
                    covmean_to_mom(p, g.scov, means, cov);
                }
                else
                {
                    memmove(g.scov, cov, (uint)(ns * 8));
                }
                // Only given matrices are scaled, and this happens before scov_b is copied.
                // Example: nsize 101 gives the factor 100/101, about 0.990.
                if (!raw && ce.BiasTracker->fMLTypeWasAskedFor != 0)
                {
                    ScaleMoments(g.scov, p, g.needmo, (double)(g.nsize - 1) / g.nsize);
                }
                g.scov_b = (double*)malloc((uint)(ns * 8));
                memmove(g.scov_b, g.scov, (uint)(ns * 8));

                // log|S| for detsuf, and S^-1 for GLS and IRLS.
                // S is sfit, the moments that are fitted (unbiased with FitUnbiased: make_all_unbiassed).
                double* sinv = (double*)malloc((uint)(2 * ns * 8));
                double* sfit = sinv + ns;
                double* z = (double*)malloc((uint)((p + 1) * 8));
                double det;
                int kbad;
                // sfit is a separate copy, so make_unbiassed never changes g.scov.
                memmove(sfit, g.scov, (uint)(ns * 8));
                make_unbiassed(sfit, p, g.needmo, g.nsize, ce);
                chvers(p, sfit, sinv, z, &det, 1e-25, &kbad);
                // A matrix that is not positive definite is tolerated when got[23] or got[60] is
                // set; that group then adds nothing to detsuc_detsuf.
                if (kbad != 0 && ce.got[23] == 0 && ce.got[60] == 0)
                {
                    throw new QError(2, su.Macro(rr.xr("11512_The sample moment matrix of %1 is not positive definite."), g.name), ce.xo);
                }
                if (kbad == 0)
                {
                    // Example: p = 2, det = 4, nsize = 100 and got[58] off give 100 * (ln 4 + 2) =
                    // 100 * 3.386 = 338.6; with got[58] set, the factor is 99.
                    g.detsuf = (ce.got[58] != 0 ? g.nsize - 1 : g.nsize) * (Math.Log(det) + p);
                    ce.detsuc_detsuf += g.detsuf;
                }

                // A size of 1 means a packed p x p matrix; any other nonzero size means a packed
                // ns x ns matrix, e.g. p = 3 gives ns = 6 and 21 entries. With 0, nothing is
                // allocated.
                int wsize = weight_matrix_size(ce) == 1 ? ns : (ns + 1) * ns / 2;
                if (weight_matrix_size(ce) != 0)
                {
                    g.weight = (double*)malloc((uint)(wsize * 8));
                }
                switch (ce.glo_kftype)
                {
                    case 1:
                    case 4:
                        memmove(g.weight, sinv, (uint)(ns * 8));
                        if (ce.glo_kftype == 1)
                        {
                            // Only case 1 also starts sigma_previous at the sample moments.
                            g.sigma_previous = (double*)malloc((uint)(ns * 8));
                            memmove(g.sigma_previous, g.scov, (uint)(ns * 8));
                        }
                        break;
                    case 2:
                        uls_weight_matrix(p, g.weight);
                        break;
                    case 3:
                        if (sls_weight_matrix(p, sfit, g.weight) != 0)
                        {
                            throw new QError(2, su.Macro(rr.xr("11513_A sample variance of %1 is zero: scale-free least squares cannot be used."), g.name), ce.xo);
                        }
                        break;
                    case 5:
                    case 6:
                        // With got[88] the weight comes from the file, so neither raw data nor
                        // AdfWeight is needed, and the got[87] write is skipped.
                        if (ce.got[88] != 0)
                        {
                            WlsRead(g.weight, wsize, ce);
                            break;
                        }
                        if (!raw)
                        {
                            throw new QError(2, su.Macro(rr.xr("11514_ADF and WLS estimation need the raw data of %1."), g.name), ce.xo);
                        }
                        AdfWeight(x, q, ncases, g.needmo, g.scov, g.weight, ce);
                        if (ce.got[87] != 0)
                        {
                            WlsWrite(g.weight, wsize);
                        }
                        break;
                }
                if (g.weight != null)
                {
                    g.weight_b = (double*)malloc((uint)(wsize * 8));
                    memmove(g.weight_b, g.weight, (uint)(wsize * 8));
                }
                // The needmo moments are not counted: p = 4 with needmo = 1 adds 10 - 1 = 9.
                ce.glo_ndfm += ns - g.needmo;

                free(sinv);
                free(z);
                free(cov);
                free(means);
                if (x != null) destroy_array(x, q);
            }
        }
        finally
        {
            if (wls_fp != null)
            {
                // This also runs when a group throws. A read handle goes through wls_read_cleanup
                // and a write handle through fclose; clearing wls_fp lets a later call start over.
                if (ce.got[88] != 0) wls_read_cleanup(wls_fp); else fclose(wls_fp);
                wls_fp = null;
            }
        }
    }

    // The cases of the group's raw data with none of the q variables of the model missing, variable by variable in model order:
    // x[i][k] is variable i of case k; ncases gets their number.
    internal static unsafe double** complete_cases(CEngine.GroupInput gi, int q, int* ncases)
    {
        *ncases = 0;
        // The same test runs in both passes, so the count and the fill agree.
        Func<double[], bool> complete = c => Array.TrueForAll(gi.DataColumn, j => c[j] != dbGetZenraraMissingValue());
        foreach (double[] c in gi.Cases)
        {
            if (complete(c)) (*ncases)++;
        }
        double** x = make_array(q, *ncases);
        int k = 0;
        foreach (double[] c in gi.Cases)
        {
            if (!complete(c)) continue;
            for (int i = 0; i < q; i++) x[i][k] = c[gi.DataColumn[i]];
            k++;
        }
        return x;
    }

    // The ADF weight: L = C^-1 with CC' the asymptotic covariance matrix of the sample moments
    // (with the mean structure, of the raw moments; the moment of "%" has variance 1 there).
    private static unsafe void AdfWeight(double** x, int q, int ncases, int needmo, double* scov, double* weight, CEngine ce)
    {
        int p = q + needmo;
        int ns = (p + 1) * p / 2;
        double* mean = (double*)malloc((uint)((q + 1) * 8));
        for (int i = 0; i < q; i++)
        {
            double s = 0.0;
            for (int k = 0; k < ncases; k++) s += x[i][k];
            mean[i] = s / ncases;
        }
        double* zc = (double*)malloc((uint)(ns * 8));
        double* gam = (double*)malloc((uint)((ns + 1) * ns / 2 * 8));
        for (int a = 0; a < (ns + 1) * ns / 2; a++) gam[a] = 0.0;
        double* v = (double*)malloc((uint)((p + 1) * 8));
        for (int k = 0; k < ncases; k++)
        {
            for (int i = 0; i < p; i++)
            {
                // With a mean structure the vectors are raw, 1 first and then the variables, like
                // the raw moments in scov; without one they are centred at the complete-case
                // means.
                v[i] = needmo != 0 ? (i == 0 ? 1.0 : x[i - 1][k]) : x[i][k] - mean[i];
            }
            for (int i = 0, ij = 0; i < p; i++)
                for (int j = 0; j <= i; j++, ij++)
                    zc[ij] = v[i] * v[j] - scov[ij];
            for (int a = 0, ab = 0; a < ns; a++)
                for (int b = 0; b <= a; b++, ab++)
                    gam[ab] += zc[a] * zc[b] / ncases;
        }
        // Only this diagonal entry is overwritten, after the sums; the rest of row 0 is kept.
        if (needmo != 0) gam[0] = 1.0;

        // Cholesky factor C of gam, packed lower, then its inverse into weight.
        for (int j = 0; j < ns; j++)
        {
            // Packed Cholesky in place: element (i, j) lies at (i+1)i/2 + j, and each finished
            // column of gam is replaced by C.
            double s = gam[(j + 1) * j / 2 + j];
            for (int k = 0; k < j; k++) s -= gam[(j + 1) * j / 2 + k] * gam[(j + 1) * j / 2 + k];
            if (s <= 0.0)
            {
                throw new QError(2, rr.xr("11515_The asymptotic covariance matrix of the sample moments is singular: ADF and WLS estimation cannot be used."), ce.xo);
            }
            double cjj = Math.Sqrt(s);
            gam[(j + 1) * j / 2 + j] = cjj;
            for (int i = j + 1; i < ns; i++)
            {
                double t = gam[(i + 1) * i / 2 + j];
                for (int k = 0; k < j; k++) t -= gam[(i + 1) * i / 2 + k] * gam[(j + 1) * j / 2 + k];
                gam[(i + 1) * i / 2 + j] = t / cjj;
            }
        }
        // Forward substitution column by column: weight(i,j) = -sum over k = j..i-1 of C(i,k)
        // weight(k,j), divided by C(i,i). Example: C = [2; 1, 2] gives weight = [0.5; -0.25, 0.5].
        for (int j = 0; j < ns; j++)
        {
            weight[(j + 1) * j / 2 + j] = 1.0 / gam[(j + 1) * j / 2 + j];
            for (int i = j + 1; i < ns; i++)
            {
                double t = 0.0;
                for (int k = j; k < i; k++) t -= gam[(i + 1) * i / 2 + k] * weight[(k + 1) * k / 2 + j];
                weight[(i + 1) * i / 2 + j] = t / gam[(i + 1) * i / 2 + i];
            }
        }
        free(mean);
        free(zc);
        free(gam);
        free(v);
    }

    private static unsafe void WlsWrite(double* weight, int n)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < n; i++)
        {
            // One value per line in "R" format with the invariant culture, so the text is the same
            // in every locale and keeps enough digits to round-trip the double.
            sb.Append(weight[i].ToString("R", CultureInfo.InvariantCulture)).Append('\n');
        }
        byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
        FileOf(wls_fp).Write(bytes, 0, bytes.Length);
    }

    private static unsafe void WlsRead(double* weight, int n, CEngine ce)
    {
        char* buf = stackalloc char[100];
        for (int i = 0; i < n; i++)
        {
            int key;
            double x;
            // Running out of lines before n values is an error; lines beyond n are left for the
            // next group.
            if (fgetwsRemoveNewline(buf, 100, wls_fp) == null)
            {
                throw new QError(2, su.Macro(rr.xr("11516_The file '%1' does not hold this weight matrix."), ce.wls_filename), ce.xo);
            }
            // Only the parsed value is kept; key is not used.
            alphan_english(buf, &x, &key, 99);
            weight[i] = x;
        }
    }
}
