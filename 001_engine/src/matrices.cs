// The estimate matrices of a fitted model: standardized estimates (2, 3),
// squared multiple correlations (4), effects (5, 19-23), factor score weights (6), implied moments
// of all variables (7-9) and of the observed ones (10-12), sample moments (13-15), each printed and
// stowed in the group's archive when its got[] flag asks for it. print_matrix prints one matrix.
using System.Collections.Generic;
using System.Xml;
using ClassLibrary1;
using PXMLPackager3;

partial class Module1
{
    // mapping[v-1] = position (1-based) of variable v in subset[0..m), 0 when v is not in it.
    internal static unsafe void MakeVariableMapping(int* mapping, int n, int* subset, int m)
    {
        int i;
        for (i = 0; i < n; i++)
        {
            mapping[i] = 0;
        }
        // Entries of subset must lie in 1..n. With a repeat, the later position wins. n = 5 and
        // subset {4, 2} give {0, 2, 0, 1, 0}.
        for (i = 0; i < m; i++)
        {
            mapping[subset[i] - 1] = i + 1;
        }
    }

    // Prints the m x n matrix x as a table titled by the two (untranslated) titles: packed lower
    // triangle when nbig == -1, rectangular row by row when nbig == 0. Rows and columns are labelled
    // by the variables labr[indobr[i]-1], labc[indobc[j]-1], or by their numbers without indices;
    // the not-applicable value 1.7e307 prints as "...".
    internal static unsafe XmlElement print_matrix(XmlElement ParentNode, int m, int n, double* x_L, string UntranslatedTitle1, string UntranslatedTitle2, int nbig, ref List<ZenraraVariable> labr_L, ref List<ZenraraVariable> labc_L, int* indobr_L, int* indobc_L, int labfl, CEngine.FBootUserCallBack_EstimandLabelDelegate BootUserCallBack_EstimandLabel, int groupNumber1, CEngine ce)
    {
        CXMLPackager3 packager = ce.xo.packager;
        XmlElement page = null, body = null, header = null;
        int i, j;
        string caption = rr.xr(UntranslatedTitle1);
        if (UntranslatedTitle2.Length > 0)
        {
            caption = caption + " - " + rr.xr(UntranslatedTitle2);
        }
        // n + 1 columns: the row labels, then n values.
        packager.StartTableH(ParentNode, ref page, ref body, ref header, n + 1, caption, "same", key_number(UntranslatedTitle1));
        // Without a page nothing is printed and null is returned.
        if (page == null)
        {
            return null;
        }
        XmlElement row = packager.StartRow(header, "");
        packager.Sprint(row, "", 0);
        for (j = 0; j < n; j++)
        {
            packager.SprintClass(row, labfl != 0 && indobc_L != null ? labc_L[indobc_L[j] - 1].sname() : (j + 1).ToString(), 0, "B2");
        }
        for (i = 0; i < m; i++)
        {
            row = packager.StartRow(body, "");
            packager.SprintLeft(row, labfl != 0 && indobr_L != null ? labr_L[indobr_L[i] - 1].sname() : (i + 1).ToString(), 0);
            for (j = 0; j < n; j++)
            {
                // Any nbig other than -1 is printed rectangular.
                if (nbig == -1)
                {
                    if (j <= i)
                    {
                        // Row i of the packed triangle starts at (i+1)i/2 (0-based). Cells above
                        // the diagonal print blank.
                        PrintNumberOrEllipsis(row, x_L[(i + 1) * i / 2 + j], packager);
                    }
                    else
                    {
                        packager.Sprint(row, "", 0);
                    }
                }
                else
                {
                    PrintNumberOrEllipsis(row, x_L[i * n + j], packager);
                }
            }
        }
        return page;
    }

    // A table of standardized estimates: n pairs (l[k], r[k]) of variables with value x[k].
    internal static unsafe void std_table(XmlElement parent, string caption, int n, int* l, int* r, int itype, double* x, group_record g, CEngine ce)
    {
        CXMLPackager3 packager = ce.xo.packager;
        XmlElement page = null, body = null, header = null;
        // With no pairs, no table is started.
        if (n == 0)
        {
            return;
        }
        packager.StartTableH(parent, ref page, ref body, ref header, 2, rr.xr(caption), "same", key_number(caption));
        XmlElement head = packager.StartRow(header, "");
        packager.Sprint(head, "", 0);
        packager.SprintClass(head, rr.xr("11531_Estimate"), 0, "B2");
        for (int k = 0; k < n; k++)
        {
            XmlElement row = packager.StartRow(body, "");
            pictur(row, ' ', g.VariableVector[l[k] - 1], g.VariableVector[r[k] - 1], itype, g.longest_vname_length, ce.xo);
            packager.FPrint(row, x[k], 0);
        }
    }

    // Covariances, correlations and means from the packed moments s (order n, "%" first when
    // indac): prints and stows them as matrices kcov, kcov+1, kcov+2 over the variables lo[0..mo)
    // of s (positions pos[0..mo) in s). got[32] asks for the correlations; bad is set when a
    // variance is not positive. kcov 0 (the residuals) prints only.
    internal static unsafe void moments_out(int kcov, string kind, group_record g, double* s, int n, int* pos, int* lo, int mo, bool corr, bool eig, ref int bad, CEngine ce)
    {
        List<ZenraraVariable> vv = g.VariableVector;
        XmlElement node = ce.xo.Xml_MatricesChildOf(ce.xo.Xml_EstimatesChildOf(ce.xo.Xml_CurrentSubmodelGroupNode()));
        int i;
        // One block holds full (n x n), mean (n), cov (packed over mo) and c (packed over n).
        double* full = (double*)malloc((uint)((n * n + n + (mo + 1) * mo / 2 + (n + 1) * n / 2) * 8));
        double* mean = full + n * n;
        double* cov = mean + n;
        double* c = cov + (mo + 1) * mo / 2;
        // With the constant, mom_to_covmean splits s into n-1 means and covariances, and pos then
        // counts within those n-1 variables.
        if (g.indac != 0)
        {
            mom_to_covmean(n, s, mean, c);
            movsx(c, full, n - 1, n - 1);
            mvrdxs(full, mo, n - 1, pos, cov);
        }
        else
        {
            movsx(s, full, n, n);
            mvrdxs(full, mo, n, pos, cov);
        }
        for (i = 0; i < mo; i++)
        {
            // (i+2)(i+1)/2 - 1 is the 0-based diagonal of row i: 0, 2, 5, ...
            if (cov[(i + 2) * (i + 1) / 2 - 1] <= 0.0)
            {
                // bad is only ever set here, so the caller starts it at 0.
                bad = 1;
            }
        }
        SymmetricMatrixOut(node, mo, cov, wsTypeOfMoments(kind, "Covariances"), "", lo, ce);
        // With kcov 0, the covariances and means are printed but not stowed.
        if (kcov > 0)
        {
            g.archiver.stow(kcov, CMatrixArchiver.xxtype.MC_ESTIMATES, CArchivedMatrix.ShapeSymmetric, mo, mo, cov, lo, lo);
        }
        if (eig)
        {
            EigenvaluesOut(node, mo, cov, false, ce.xo);
        }
        if (corr)
        {
            CorrelationsFromCovariances(c, cov, mo);
            SymmetricMatrixOut(node, mo, c, wsTypeOfMoments(kind, "Correlations"), "", lo, ce);
            g.archiver.stow(kcov + 1, CMatrixArchiver.xxtype.MC_ESTIMATES, CArchivedMatrix.ShapeSymmetric, mo, mo, c, lo, lo);
            if (eig)
            {
                EigenvaluesOut(node, mo, c, true, ce.xo);
            }
        }
        if (g.indac != 0)
        {
            for (i = 0; i < mo; i++)
            {
                // c is reused for the means once the correlations have been printed and stowed.
                c[i] = mean[pos[i] - 1];
            }
            print_matrix(node, 1, mo, c, wsTypeOfMoments(kind, "Means"), "", 0, ref vv, ref vv, lo, lo, 1, ce);
            if (kcov > 0)
            {
                g.archiver.stow(kcov + 2, CMatrixArchiver.xxtype.MC_ESTIMATES, CArchivedMatrix.ShapeRectangular, 1, mo, c, lo, lo);
            }
        }
        free(full);
    }

    // The variable lists of group_matrices, each of nv entries in the block l: the rows (endogenous
    // variables, le) and columns (causes, lf) of the effects, the unobserved (lu) and all (la)
    // variables, the constant and the unique variables (unobserved, exogenous, one path out, fixed at
    // 1) left out, and the flags of the unique ones; n gets me, mf, mu, ma. Returns me * mf.
    internal static unsafe int matrix_lists(group_record g, double* theta_L, int* l, int* n, CEngine ce)
    {
        int i, q, nv = g.nv;
        // Five consecutive blocks of nv entries, so l needs 5 * nv.
        int* le = l, lf = l + nv, lu = l + 2 * nv, la = l + 3 * nv, uniq = l + 4 * nv;
        n[0] = n[1] = n[2] = n[3] = 0;
        for (i = 1; i <= nv; i++)
        {
            int nout = 0, fixed1 = 0, obs = 0;
            for (q = 0; q < g.nobsvm; q++)
            {
                obs |= g.indobs[q] == i ? 1 : 0;
            }
            for (q = 0; q < g.npath; q++)
            {
                if (g.ipathr[q] == i)
                {
                    nout++;
                    // fixed1 keeps the last path out of i, which only decides anything when nout
                    // is 1. A path counts as fixed at 1 when its parameter number exceeds
                    // glo_ntheta and its theta_L value is exactly 1.0.
                    fixed1 = g.ithp[q] > ce.glo_ntheta && theta_L[g.ithp[q] - 1] == 1.0 ? 1 : 0;
                }
            }
            // uniq is filled before the skip, so unique variables are flagged even though they
            // join no list. The constant's flag is always 0.
            uniq[i - 1] = g.VariableVector[i - 1].role() == 1 && obs == 0 && i != g.indac && nout == 1 && fixed1 != 0 ? 1 : 0;
            if (i == g.indac || uniq[i - 1] != 0)
            {
                continue;
            }
            if (g.VariableVector[i - 1].role() == 2)
            {
                le[n[0]++] = i;
            }
            if (nout > 0)
            {
                lf[n[1]++] = i;
            }
            if (obs == 0)
            {
                lu[n[2]++] = i;
            }
            la[n[3]++] = i;
        }
        return n[0] * n[1];
    }

    // total effects (I - B)^-1 - I of all variables, full ns x ns.
    internal static unsafe void total_effects(group_record g, double* theta_L, double* total, CEngine ce)
    {
        int i, ns = g.nsigma;
        for (i = 0; i < ns * ns; i++)
        {
            // Sets the identity: i % (ns+1) == 0 hits the diagonal, e.g. 0, 4 and 8 for ns = 3.
            total[i] = i % (ns + 1) == 0 ? 1.0 : 0.0;
        }
        gampl(total, ns, g.nlevel, g.nxlow, g.nxsize, g.nplow, g.npsize, g.nblow, g.ipathl, g.ipathr, g.ithp, ce.fw_bbb_L, ce.fw_bwork_L, theta_L);
        for (i = 0; i < ns; i++)
        {
            total[i * ns + i] -= 1.0;
        }
    }

    // work := covariances of all variables: the implied moments all less the products of the means.
    internal static unsafe void moments_less_means(double* all, double* work, int ns, int ac)
    {
        int i, j;
        for (i = 0; i < ns; i++)
        {
            for (j = 0; j < ns; j++)
            {
                // Column ac holds each variable's moment with the constant. With ac 0, the moments
                // are copied unchanged.
                work[i * ns + j] = all[i * ns + j] - (ac != 0 ? all[i * ns + ac - 1] * all[j * ns + ac - 1] : 0.0);
            }
        }
    }

    // squared multiple correlations of the me variables le: 1 - (variance from the unique variables) / variance
    internal static unsafe void smc_values(group_record g, double* theta_L, double* sd, int* le, int me, int* uniq, double* x)
    {
        int k, q;
        for (k = 0; k < me; k++)
        {
            // Only paths into le[k] from unique variables count, each adding (weight * sd of the
            // unique variable)^2. A variance of 4 with one such path of weight 1 and sd 1 gives 1
            // - 1/4 = 0.75. A variance that is not positive gives 0.
            double err = 0.0, v = sd[le[k] - 1] * sd[le[k] - 1];
            for (q = 0; q < g.npath; q++)
            {
                if (g.ipathl[q] == le[k] && uniq[g.ipathr[q] - 1] != 0)
                {
                    double b = theta_L[g.ithp[q] - 1] * sd[g.ipathr[q] - 1];
                    err += b * b;
                }
            }
            x[k] = v > 0.0 ? 1.0 - err / v : 0.0;
        }
    }

    // factor score weights w (mu x mo) = Cov(u, o) Cov(o)^-1 from the covariances work (ns x ns);
    // kbad != 0 when Cov(o) cannot be inverted.
    internal static unsafe int factor_score_weights(double* work, int ns, int* lu, int mu, int* lo, int mo, double* w)
    {
        // Scratch block: inv (packed over mo), co (mo entries for chvers) and oo (mo x mo).
        double* inv = (double*)malloc((uint)(((mo + 1) * mo + mo + mo * mo) * 8));
        double* co = inv + (mo + 1) * mo / 2;
        double* oo = co + mo;
        double det;
        int i, j, k, kbad = 0;
        mvrdxs(work, mo, ns, lo, oo);
        // chvers writes the inverse into inv, and movsx then expands it over oo, which held the
        // packed Cov(o). w is computed either way; kbad tells the caller whether to use it.
        chvers(mo, oo, inv, co, &det, 1E-300, &kbad);
        movsx(inv, oo, mo, mo);
        for (i = 0; i < mu; i++)
        {
            for (j = 0; j < mo; j++)
            {
                double t = 0.0;
                for (k = 0; k < mo; k++)
                {
                    t += work[(lu[i] - 1) * ns + lo[k] - 1] * oo[k * mo + j];
                }
                w[i * mo + j] = t;
            }
        }
        free(inv);
        return kbad;
    }

    // After a fit (ind < 21): every group's matrices that got[] asks for.
    internal static unsafe void estimate_matrices(int ind, double* theta_L, CEngine ce)
    {
        // An ind of 21 or more produces no matrices.
        if (ind >= 21)
        {
            return;
        }
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            ce.xo.Xml_SetCurrentGroup(g.index);
            SetExportCurrentGroup(g, ce);
            group_matrices(g, theta_L, ce);
        }
    }

    internal static unsafe void group_matrices(group_record g, double* theta_L, CEngine ce)
    {
        List<ZenraraVariable> vv = g.VariableVector;
        XmlElement scalars = ce.xo.Xml_ScalarsChildOf(ce.xo.Xml_EstimatesChildOf(ce.xo.Xml_CurrentSubmodelGroupNode()));
        int ns = g.nsigma, nv = g.nv, ac = g.indac, nobs = g.nobsvm;
        int i, q, ierr = 0, one = 1;
        int me = 0, mf = 0, mo = 0, mu = 0, ma = 0, mp = 0, mc = 0;
        // One block holds all (ns x ns implied moments), work (ns x ns), sig (packed over nobs)
        // and sd (ns).
        double* all = (double*)malloc((uint)((2 * ns * ns + (nobs + 1) * nobs / 2 + ns) * 8));
        double* work = all + ns * ns;
        double* sig = work + ns * ns;
        double* sd = sig + (nobs + 1) * nobs / 2;
        int* lists = (int*)malloc((uint)((2 * ns + 3 * g.npath + 3 * g.ncov + 8) * 4));
        // lo and po take ns each, and pl, pr, cl and cr one more than their counts. px is shared
        // by the path and covariance tables; the remaining npath + ncov + 4 entries cover either.
        int* lo = lists, po = lo + ns;
        int* pl = po + ns, pr = pl + g.npath + 1, cl = pr + g.npath + 1, cr = cl + g.ncov + 1, px = cr + g.ncov + 1;
        fctgr_sigma(theta_L, g, all, work, sig, &ierr, ce);
        // When the implied moments cannot be computed, nothing is printed for this group.
        if (ierr != 0)
        {
            free(all);
            free(lists);
            return;
        }
        // sds of all variables from their implied moments
        movxs(all, work, ns, ns);
        SdsFromMomentMatrix(ac, ns, work, sd);

        // rows (endogenous) and columns (causes) of the effects; unobserved and all variables,
        // unique variables left out
        int* ml = (int*)malloc((uint)((5 * nv + 1) * 4));
        int* mn = stackalloc int[4];
        matrix_lists(g, theta_L, ml, mn, ce);
        int* le = ml, lf = ml + nv, lu = ml + 2 * nv, la = ml + 3 * nv, uniq = ml + 4 * nv;
        me = mn[0];
        mf = mn[1];
        mu = mn[2];
        ma = mn[3];
        for (i = 0; i < nobs; i++)
        {
            // The constant is left out of the observed list. When it is present, slot i of the
            // moments is position i among the other variables, hence po = i rather than i + 1.
            if (g.indobs[i] != ac)
            {
                po[mo] = ac != 0 ? i : i + 1;
                lo[mo++] = g.indobs[i];
            }
        }

        // standardized regression weights and correlations
        if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0)
        {
            // x holds the path weights and is then reused for the correlations, so it is sized
            // npath + ncov + 1.
            double* x = (double*)malloc((uint)((g.npath + g.ncov + 1) * 8));
            for (q = 0; q < g.npath; q++)
            {
                // Paths from the constant get no standardized weight.
                if (g.ipathr[q] != ac)
                {
                    pl[mp] = g.ipathl[q];
                    pr[mp] = g.ipathr[q];
                    x[mp] = theta_L[g.ithp[q] - 1];
                    StandardizeWeights(g, 1, 1, pl + mp, pr + mp, sd, x + mp);
                    px[mp++] = q + 1;
                }
            }
            std_table(scalars, "813_Standardized Regression Weights:", mp, pl, pr, 1, x, g, ce);
            if (mp > 0)
            {
                g.archiver.stow(2, CMatrixArchiver.xxtype.MC_ESTIMATES, CArchivedMatrix.ShapeRectangular, 1, mp, x, &one, px);
            }
            // The correlations overwrite x and px only after the weights have been printed and
            // stowed.
            for (q = 0; q < g.ncov; q++)
            {
                int l = g.iicovl[q], r = g.iicovr[q];
                // Variances (l == r) are skipped. A covariance whose sds multiply to zero or less
                // sets the flag and is shown as 0.
                if (l != r)
                {
                    double d = sd[l - 1] * sd[r - 1];
                    if (d <= 0.0)
                    {
                        g.CouldntComputeStandardizedEffect = 1;
                    }
                    cl[mc] = l;
                    cr[mc] = r;
                    x[mc] = d > 0.0 ? theta_L[g.ithc[q] - 1] / d : 0.0;
                    px[mc++] = q + 1;
                }
            }
            std_table(scalars, "574_Correlations:", mc, cl, cr, 2, x, g, ce);
            if (mc > 0)
            {
                g.archiver.stow(3, CMatrixArchiver.xxtype.MC_ESTIMATES, CArchivedMatrix.ShapeRectangular, 1, mc, x, &one, px);
            }
            free(x);
        }
        // squared multiple correlations: 1 - (variance from the unique variables) / variance
        if (ce.got[47] != 0 && me > 0)
        {
            double* x = (double*)malloc((uint)(me * 8));
            smc_values(g, theta_L, sd, le, me, uniq, x);
            std_table(scalars, "576_Squared Multiple Correlations:", me, le, le, 3, x, g, ce);
            g.archiver.stow(4, CMatrixArchiver.xxtype.MC_ESTIMATES, CArchivedMatrix.ShapeRectangular, 1, me, x, &one, le);
            free(x);
        }
        // total, direct and indirect effects: total = Gamma - I, Gamma = (I - B)^-1
        if (ce.got[51] != 0 && me > 0 && mf > 0)
        {
            double* total = (double*)malloc((uint)(ns * ns * 8));
            total_effects(g, theta_L, total, ce);
            EffectsOut(g, ac, me, mf, total, ns, ref vv, le, lf, g.ipathl, g.ipathr, g.ithp, g.npath, theta_L, sd, ce);
            free(total);
        }
        // covariances of all variables (moments less the products of the means)
        moments_less_means(all, work, ns, ac);
        // factor score weights: Cov(u, o) Cov(o)^-1
        if (ce.got[55] != 0 && mu > 0 && mo > 0)
        {
            // work now holds covariances, not moments, so the factor score weights and the implied
            // moments of all variables use centred values.
            double* w = (double*)malloc((uint)(mu * mo * 8));
            if (factor_score_weights(work, ns, lu, mu, lo, mo, w) == 0)
            {
                EstimatesMatrixOut((EMatrixType)6, g, mu, mo, w, 0, ref vv, ref vv, lu, lo, 1, ce);
            }
            free(w);
        }
        // implied moments of all variables, of the observed variables, and the sample moments
        if (ce.got[50] != 0 && ma > 0)
        {
            double* pa = (double*)malloc((uint)(((ma + 1) * ma + ma) * 8));
            double* ca = pa + (ma + 1) * ma / 2;
            mvrdxs(work, ma, ns, la, pa);
            for (i = 0; i < ma; i++)
            {
                if (pa[(i + 2) * (i + 1) / 2 - 1] <= 0.0)
                {
                    g.CouldntComputeAllImpliedCorrelation = 1;
                }
            }
            EstimatesMatrixOut((EMatrixType)7, g, ma, ma, pa, -1, ref vv, ref vv, la, la, 1, ce);
            // The standardized implied moments need both the standardized flag and no
            // SkipStandardizedImpliedMoments.
            if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0 && !ce.SkipStandardizedImpliedMoments)
            {
                CorrelationsFromCovariances(ca, pa, ma);
                EstimatesMatrixOut((EMatrixType)8, g, ma, ma, ca, -1, ref vv, ref vv, la, la, 1, ce);
            }
            if (ac != 0)
            {
                for (i = 0; i < ma; i++)
                {
                    // The means are the moments with the constant, read from all, which is still
                    // uncentred.
                    ca[i] = all[(la[i] - 1) * ns + ac - 1];
                }
                EstimatesMatrixOut((EMatrixType)9, g, 1, ma, ca, 0, ref vv, ref vv, la, la, 1, ce);
            }
            free(pa);
        }
        if (ce.got[33] != 0 && mo > 0)
        {
            moments_out(10, "Implied", g, sig, nobs, po, lo, mo, ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0 && !ce.SkipStandardizedImpliedMoments, false, ref g.CouldntComputeImpliedCorrelation, ce);
        }
        if (ce.got[24] != 0 && mo > 0)
        {
            int bad = 0;
            // The sample correlations follow the standardized flag alone, and their eigenvalues
            // are printed. bad is discarded.
            moments_out(13, "Sample", g, g.scov, nobs, po, lo, mo, ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0, true, ref bad, ce);
        }
        // residual moments: the sample less the implied covariances and means, as moments again
        if (ce.got[34] != 0 && mo > 0)
        {
            // p is the packed size over nobs, including the constant. The covariances of the other
            // nobs - 1 variables take p - nobs entries: 6 of 10 for nobs = 4.
            int bad = 0, p = (nobs + 1) * nobs / 2;
            double* res = (double*)malloc((uint)((3 * p + 2 * nobs) * 8));
            double* c1 = res + p, c2 = c1 + p, m1 = c2 + p, m2 = m1 + nobs;
            if (ac != 0)
            {
                mom_to_covmean(nobs, g.scov, m1, c1);
                mom_to_covmean(nobs, sig, m2, c2);
                for (i = 0; i < p - nobs; i++)
                {
                    c1[i] -= c2[i];
                }
                for (i = 0; i < nobs - 1; i++)
                {
                    m1[i] -= m2[i];
                }
                covmean_to_mom(nobs, res, m1, c1);
            }
            else
            {
                for (i = 0; i < p; i++)
                {
                    res[i] = g.scov[i] - sig[i];
                }
            }
            // With kcov 0, the residuals are printed without being stowed.
            moments_out(0, "Residual", g, res, nobs, po, lo, mo, false, false, ref bad, ce);
            free(res);
        }
        free(all);
        free(lists);
        free(ml);
    }
}
