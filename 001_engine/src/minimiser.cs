// The minimiser (fw_z) and the discrepancy function with its derivatives (fctgr_TransformedF).
using System;
using System.Xml;
using ClassLibrary1;
using PXMLPackager3;

public partial class CEngine
{
    // The whole working theta (free parameters, then the fixed tail) that fctgr_TransformedF
    // evaluates; its caller (covan) points it at the theta being fitted.
    public unsafe double* fctgr_theta_L;
}

partial class Module1
{
    // Sigma_all = Gamma Phi Gamma' (full, order nsigma) in vv2, and the observed part of it,
    // packed in indobs order, in sig. vv3 is work. ierr != 0 when a block (I - B) is singular.
    internal static unsafe void fctgr_sigma(double* theta_L, group_record g, double* vv2, double* vv3, double* sig, int* ierr, CEngine ce)
    {
        // vv2 and vv3 are ns x ns. sig holds the (p + 1) p / 2 packed observed elements, where p =
        // g.nobsvm.
        int ns = g.nsigma;
        int m;
        *ierr = 0;
        for (m = 1; m <= g.nlevel; m++)
        {
            if (g.nblow[m - 1] > 0)
            {
                // Only levels with a B block (nblow > 0) go through binv. The first failing level
                // ends the call with ierr set, before vv2 or sig is written.
                binv(ce.fw_bbb_L + g.nblow[m - 1] - 1, g.nxsize[m - 1], theta_L, g.ipathl + g.nqlow[m - 1] - 1, g.ipathr + g.nqlow[m - 1] - 1, g.ithp + g.nqlow[m - 1] - 1, g.nqsize[m - 1], ce.fw_bwork_L, g.nxlow[m - 1] - 1, ierr);
                if (*ierr != 0)
                {
                    return;
                }
            }
        }
        phiset(vv2, ns, g.ncov, g.icovl, g.icovr, g.ithc, theta_L);
        gaml(vv2, ns, g.nlevel, g.nxlow, g.nxsize, g.nplow, g.npsize, g.nblow, g.ipathl, g.ipathr, g.ithp, ce.fw_bbb_L, ce.fw_bwork_L, theta_L);
        gampr(vv2, ns, g.nlevel, g.nxlow, g.nxsize, g.nplow, g.npsize, g.nblow, g.ipathl, g.ipathr, g.ithp, ce.fw_bbb_L, ce.fw_bwork_L, theta_L);
        // The reduction to the observed variables works on the copy, so vv2 keeps the full
        // Sigma_all for the caller.
        memmove(vv3, vv2, (uint)(ns * ns * 8));
        reducx(vv3, g.nobsvm, ns, g.indobs);
        movxs(vv3, sig, g.nobsvm, ns);
    }

    // Internal discrepancy f = sum over groups of gfact * f_g / 2 at the free parameters y (n of them),
    // with the gradient (glo_iorder >= 1) in h[0..n) and the expected second derivatives
    // (glo_iorder 2, packed) in h[n..). ind = 1 when the model cannot be evaluated at y.
    internal static unsafe void fctgr_TransformedF(int n, double* y_L, double* f, double* h_L, int* ind, CEngine.F_PassValueDelegate passValue, CEngine ce)
    {
        double* theta_L = ce.fctgr_theta_L;
        int i, j, s, t, ierr;
        // nh: iorder 0 gives no derivatives, 1 the gradient only, 2 the gradient and a packed
        // lower triangle. E.g. n = 3 gives 3 or 3 + 6 = 9.
        int nh = ce.glo_iorder == 0 ? 0 : ce.glo_iorder == 1 ? n : n + (n + 1) * n / 2;
        // Only the first n entries of theta change; the fixed tail keeps its values.
        for (i = 0; i < n; i++)
        {
            theta_L[i] = y_L[i];
        }
        *f = 0.0;
        *ind = 0;
        // Every group adds into f and h, so both start from zero.
        for (i = 0; i < nh; i++)
        {
            h_L[i] = 0.0;
        }
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            int p = g.nobsvm;
            int ns = g.nsigma;
            int pt = (p + 1) * p / 2;
            double gfact = gfactfun(g, ce);
            // vva holds packed order-p data here and serves as ns x ns work in fctgr_adf. E.g. ns
            // = 4, p = 3 needs 16 elements, not 6.
            int big = ns * ns > pt ? ns * ns : pt;
            double* vva = (double*)malloc((uint)(big * 8));
            double* vv2 = (double*)malloc((uint)(ns * ns * 8));
            double* vv3 = (double*)malloc((uint)(ns * ns * 8));
            double* vv4 = (double*)malloc((uint)(ns * ns * 8));
            double* sig = (double*)malloc((uint)(pt * 8));
            double* v = (double*)malloc((uint)(pt * 8));
            // One packed order-p block per free parameter, D_t at delta + t * pt. The extra
            // element keeps the request at 8 bytes or more when n or pt is zero.
            double* delta = (double*)malloc((uint)((pt * n + 1) * 8));
            // Three full p x p matrices: vf, rf and mf below.
            double* full = (double*)malloc((uint)(3 * p * p * 8));
            try
            {
                fctgr_sigma(theta_L, g, vv2, vv3, sig, &ierr, ce);
                if (ierr != 0)
                {
                    *ind = 1;
                    // The return still runs the finally block, so the buffers are freed.
                    return;
                }
                if (kf_adf_wls(ce) != 0)
                {
                    fctgr_adf(n, ns, gfact, g.icovl, g.icovr, g.ithc, g.ipathl, g.ipathr, g.ithp, g.indobs, g.nxsize, g.nxlow, g.nplow, g.npsize, g.nblow, g.scov, theta_L, h_L, h_L + n, ind, f, vva, vv2, vv3, ce.fw_bbb_L, ce.fw_bwork_L, g, g.weight, delta, passValue, ce);
                    // ADF groups accumulate their own f and derivatives. The continue still runs
                    // finally and frees this group's buffers.
                    continue;
                }
                interact_show_sig(sig, g, passValue, ce);
                // FIML (Missing): each missing-value pattern of the group is an ML term of its own
                int npat = ce.got[60] != 0 && ce.glo_kftype == 0 ? ce.MissPatterns[g.index].Count : 1;
                for (int kp = 0; kp < npat; kp++)
                {
                    // Reset for each pattern because fiml_pattern may change gf through its
                    // pointer.
                    double gf = gfact;
                    if (ce.glo_kftype == 0)
                    {
                        double fg = ce.got[60] != 0 ? fiml_pattern(ce.MissPatterns[g.index][kp], g, sig, vva, v, &gf, ce) : ml_kernel(p, g.scov, sig, vva, gf, v, ce);
                        // double.MaxValue is the kernels' signal that the term cannot be
                        // evaluated.
                        if (fg == double.MaxValue)
                        {
                            *ind = 1;
                            return;
                        }
                        *f += fg;
                    }
                    else
                    {
                        // ls_discrepancy adds the LS term to *f itself.
                        ls_discrepancy(ns, p, g.scov, sig, g.weight, gfact, vva, vv3, vv4, f);
                        // The weight takes the place of Sigma^-1 as V in the derivative code.
                        memmove(v, g.weight, (uint)(pt * 8));
                    }
                    if (ce.glo_iorder < 1)
                    {
                        continue;
                    }
                    // M = V (Sigma - S) V with V = Sigma^-1 (ML) or the weight; g_t += gfact/2 tr(M dSigma/dtheta_t)
                    double* vf = full;
                    double* rf = full + p * p;
                    double* mf = full + 2 * p * p;
                    for (i = 0; i < pt; i++)
                    {
                        vva[i] = sig[i] - g.scov[i];
                    }
                    movsx(v, vf, p, p);
                    movsx(vva, rf, p, p);
                    // After these two products rf holds M, and vf still holds V for the
                    // second-derivative loop.
                    multss(mf, vf, rf, p, p);
                    multss(rf, mf, vf, p, p);
                    // Gamma and the D_t blocks depend on theta only. They are built once per group
                    // and reused for every pattern.
                    if (kp == 0)
                    {
                        fctgr_gamma(ns, g.ipathl, g.ipathr, g.ithp, g.indobs, g.nxsize, g.nxlow, g.nplow, g.npsize, g.nblow, theta_L, vv2, vv3, ce.fw_bbb_L, ce.fw_bwork_L, g);
                        fctgr_delta(n, ns, g.icovl, g.icovr, g.ithc, g.ipathl, g.ipathr, g.ithp, vv2, vv3, g, delta);
                    }
                    for (t = 0; t < n; t++)
                    {
                        // Patterns differ here only through their own factor gf.
                        h_L[t] = 0.5 * gf * trace_packed(p, rf, delta + t * pt) + h_L[t];
                    }
                    if (ce.glo_iorder < 2)
                    {
                        continue;
                    }
                    // H_st += gfact/2 tr(V D_s V D_t)
                    for (s = 0; s < n; s++)
                    {
                        // rf := V D_s V, which is reused against every D_t with t <= s.
                        movsx(delta + s * pt, rf, p, p);
                        multss(mf, vf, rf, p, p);
                        multss(rf, mf, vf, p, p);
                        for (t = 0; t <= s; t++)
                        {
                            // The packed lower triangle follows the n gradient entries. E.g. n =
                            // 2, s = 1, t = 0 gives 3.
                            j = n + s * (s + 1) / 2 + t;
                            h_L[j] = 0.5 * gf * trace_packed(p, rf, delta + t * pt) + h_L[j];
                        }
                    }
                }
            }
            finally
            {
                free(vva);
                free(vv2);
                free(vv3);
                free(vv4);
                free(sig);
                free(v);
                free(delta);
                free(full);
            }
            if (*ind != 0)
            {
                return;
            }
        }
    }

    // tr(R D) for R full p x p (column-major) and D symmetric, packed row by row.
    internal static unsafe double trace_packed(int p, double* r, double* d)
    {
        double sum = 0.0;
        int a, b, k = 0;
        for (a = 1; a <= p; a++)
        {
            for (b = 1; b <= a; b++)
            {
                // r[(b - 1) p + a - 1] is R(a, b). Each off-diagonal element of D stands for two,
                // hence the factor 2. This equals tr(R D) only if R is symmetric too, as V M V and
                // V D V are.
                sum = (a == b ? 1.0 : 2.0) * r[(b - 1) * p + a - 1] * d[k] + sum;
                k++;
            }
        }
        return sum;
    }

    // IRLS: every group's weight := Sigma^-1 at the free parameters x.
    internal static unsafe void irls_reweight(int n, double* x_L, CEngine ce)
    {
        double* theta_L = ce.fctgr_theta_L;
        int i, ierr, kbad;
        double det;
        for (i = 0; i < n; i++)
        {
            theta_L[i] = x_L[i];
        }
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            int ns = g.nsigma;
            int pt = (g.nobsvm + 1) * g.nobsvm / 2;
            double* vv2 = (double*)malloc((uint)(ns * ns * 8));
            double* vv3 = (double*)malloc((uint)(ns * ns * 8));
            double* sig = (double*)malloc((uint)(pt * 8));
            double* z = (double*)malloc((uint)(g.nobsvm * 8));
            fctgr_sigma(theta_L, g, vv2, vv3, sig, &ierr, ce);
            if (ierr == 0)
            {
                kbad = 0;
                chvers(g.nobsvm, sig, vv3, z, &det, 1E-300, &kbad);
                // A group whose Sigma cannot be built or inverted keeps its previous weight.
                if (kbad == 0)
                {
                    // Only the pt packed elements of vv3 become the weight.
                    memmove(g.weight, vv3, (uint)(pt * 8));
                }
            }
            free(vv2);
            free(vv3);
            free(sig);
            free(z);
        }
    }

    // E(i,i) := 1 where the generalised inverse dropped parameter i (E packed), so that E stays positive definite.
    internal static unsafe void fw_fill_dropped(int n, double* e_L)
    {
        int i;
        for (i = 1; i <= n; i++)
        {
            // Diagonal i of a packed lower triangle is at i (i + 1) / 2 - 1, e.g. 0, 2, 5 for i =
            // 1, 2, 3. A zero there is read as a dropped parameter.
            if (e_L[(i + 1) * i / 2 - 1] == 0.0)
            {
                e_L[(i + 1) * i / 2 - 1] = 1.0;
            }
        }
    }

    // The minimiser. x: in, the start values of the n free parameters; out, the estimates.
    // Iterations (in the scaled coordinates of mkscal) use method 2 (Fisher scoring / Gauss-Newton:
    // E = generalised inverse of the expected second derivatives), method 1 (BFGS update of E from
    // za = previous x and zb = previous gradient) or method 0 (steepest descent), each followed by
    // HalvingLineSearch. By default the first igot[56] (Fisher) iterations use method 2 and the rest
    // method 1, started from the inverse at the start point; under Fyckma, Gnewt / Bfgs / Xinc force
    // method 2 / 1 / 0. ind: 0 converged (mtest), 1 iteration or time limit, 2 line search failed,
    // 3 the start values cannot be evaluated, 7 stopped, 22 abandoned (ZenraraKbdCheck).
    // On exit g holds the gradient and second derivatives at x; glo_ModelIsIdentified = the number
    // of parameters dropped by the generalised inverse of the latter (0: identified).
    internal static unsafe void fw_z(double* za, double* zb, double* zscal, int n, double* x_L, double* y_L, double* g_L, double* h_L, double* d_L, double* e_L, double* f, int* ind, int* iter, CEngine.F_PassValueDelegate passValue, CEngine ce)
    {
        int nt = (n + 1) * n / 2;
        // counts has three blocks of 20, one per method 0, 1, 2. Slots 0..18 count iterations
        // 1..19, with later ones sharing slot 18; slot 19 holds the total.
        int* counts = stackalloc int[60];
        int i, j, k, method, kbad, lind, failures = 0, forced = -1, ntries;
        double fnew, deltm = 0.0, f0, gd, pred, sy, yey;
        double t0 = second();
        // Layout: wpack and wgen (nt each), then gu, ey, eig (n each), z1 work (4n) and the
        // private copy of x (n).
        double* w = (double*)malloc((uint)((2 * nt + 9 * n + 1) * 8));
        double* wpack = w;
        double* wgen = w + nt;
        double* gu = w + 2 * nt;
        double* ey = gu + n;
        double* eig = ey + n;
        double* z1 = eig + n;
        // iterate on a copy of x: x may be the start of the theta that fctgr_TransformedF overwrites
        double* xout = x_L;
        x_L = z1 + 4 * n;
        memmove(x_L, xout, (uint)(n * 8));
        bool technical = ce.got[15] != 0;
        XmlElement historyBody = null;
        CXMLPackager3 packager = ce.xo.packager;
        for (i = 0; i < 60; i++)
        {
            counts[i] = 0;
        }
        // Forcing applies only under got[62]. got[39] takes precedence over got[38], which takes
        // precedence over got[43].
        if (ce.got[62] != 0)
        {
            if (ce.got[39] != 0)
            {
                forced = 2;
            }
            else if (ce.got[38] != 0)
            {
                forced = 1;
            }
            else if (ce.got[43] != 0)
            {
                forced = 0;
            }
        }
        if (technical)
        {
            XmlElement page = null, body = null, header = null;
            historyBody = packager.StartTableH(ce.xo.Xml_ModelNotesChildOf(ce.xo.Xml_CurrentSubmodelNode()), ref page, ref body, ref header, 9, rr.xr("Minimization history"), "same", 0);
            XmlElement row = packager.StartRow(header, "");
            packager.SprintClass(row, rr.xr("918_Iterations"), 0, "B2");
            packager.SprintClass(row, rr.xr("Method"), 0, "B2");
            packager.SprintClass(row, rr.xr("Negative eigenvalues"), 0, "B2");
            packager.SprintClass(row, rr.xr("Condition #"), 0, "B2");
            packager.SprintClass(row, rr.xr("Smallest eigenvalue"), 0, "B2");
            packager.SprintClass(row, rr.xr("Diameter"), 0, "B2");
            packager.SprintClass(row, "F", 0, "B2");
            packager.SprintClass(row, rr.xr("NTries"), 0, "B2");
            packager.SprintClass(row, rr.xr("Ratio"), 0, "B2");
        }
        *iter = 0;
        *ind = 0;
        // A resumed run keeps zscal, the diameter and ratio, and E from the previous call.
        bool resume = ce.bNewtResume;
        if (!resume)
        {
            mkscal(x_L, zscal, n, ce);
            ce.newt1_zenrara_diam = CEngine.newt1_zenrara_DefaultDiam;
            ce.newt1_zenrara_rat = CEngine.newt1_zenrara_DefaultRat;
        }
        if (ce.glo_kftype == 1)
        {
            // IRLS (glo_kftype 1) needs weights from the start values before the first evaluation.
            irls_reweight(n, x_L, ce);
        }
        // From here on x is in scaled coordinates, x / zscal, except around the line search.
        scalit(zscal, x_L, n);
        method = forced >= 0 ? forced : (ce.got[56] != 0 && ce.igot[56] > 0 ? 2 : 1);
        // Second derivatives are needed to build E, unless BFGS or steepest descent is forced or a
        // resumed BFGS run keeps its E.
        ce.glo_iorder = forced == 1 || forced == 0 || (resume && method == 1) ? 1 : 2;
        fctgr_scaled(zscal, n, x_L, f, g_L, &lind, passValue, ce);
        if (lind != 0)
        {
            *ind = 3;
            unscit(zscal, x_L, n);
            memmove(xout, x_L, (uint)(n * 8));
            free(w);
            return;
        }
        if (!resume)
        {
            // E starts as the identity. With second derivatives it becomes their generalised
            // inverse, with dropped parameters set to 1.
            for (i = 0; i < nt; i++)
            {
                e_L[i] = 0.0;
            }
            fw_fill_dropped(n, e_L);
            if (ce.glo_iorder == 2)
            {
                ChsingNoDeterminant(n, g_L + n, e_L, z1, 1E-10, &kbad, z1 + n);
                fw_fill_dropped(n, e_L);
            }
        }
        ntries = 0;
        while (true)
        {
            k = ZenraraKbdCheck();
            if (k != 0)
            {
                *ind = k == 2 ? 22 : KbdStopCode == 21 ? 21 : 7;
                break;
            }
            // direction
            int used = method;
            if (method == 2)
            {
                // Method 2 rebuilds E at every iteration from the current second derivatives.
                ChsingNoDeterminant(n, g_L + n, e_L, z1, 1E-10, &kbad, z1 + n);
                fw_fill_dropped(n, e_L);
            }
            if (method == 0)
            {
                for (i = 0; i < n; i++)
                {
                    d_L[i] = -g_L[i];
                }
            }
            else
            {
                svmult(n, e_L, g_L, d_L);
            }
            gd = 0.0;
            for (i = 0; i < n; i++)
            {
                gd = g_L[i] * d_L[i] + gd;
            }
            // A direction that is not downhill, or that has zero slope outside steepest descent,
            // is replaced by -g. used records the method actually taken.
            if (gd > 0.0 || (gd == 0.0 && method != 0))
            {
                used = 0;
                for (i = 0; i < n; i++)
                {
                    d_L[i] = -g_L[i];
                }
                gd = 0.0;
                for (i = 0; i < n; i++)
                {
                    gd = -g_L[i] * g_L[i] + gd;
                }
            }
            if (failures == 2)
            {
                // On the second retry the steepest-descent direction is perturbed.
                jiggle(n, d_L, h_L, ce);
            }
            // convergence: gradient and the proposed step in the original coordinates
            pred = 0.0;
            for (i = 0; i < n; i++)
            {
                // With x = zscal * x', the gradient in the original parameters is g / zscal and
                // the step is d * zscal.
                gu[i] = g_L[i] / zscal[i];
                pred = Math.Max(pred, Math.Abs(d_L[i] * zscal[i]));
            }
            if (ce.mtest(n, gu, pred) != 0)
            {
                *ind = 0;
                break;
            }
            // got[48] sets an iteration limit of igot[48]. got[14] sets a limit of fgot[14] on
            // second() since entry.
            if (ce.got[48] != 0 && *iter >= ce.igot[48])
            {
                *ind = 1;
                break;
            }
            if (ce.got[14] != 0 && second() - t0 >= ce.fgot[14])
            {
                *ind = 1;
                break;
            }
            // line search in the original coordinates, function values only
            for (i = 0; i < n; i++)
            {
                // The point and gradient before the step, in scaled coordinates, for the BFGS
                // differences.
                za[i] = x_L[i];
                zb[i] = g_L[i];
            }
            unscit(zscal, x_L, n);
            unscit(zscal, d_L, n);
            f0 = *f;
            // The line search needs f only.
            ce.glo_iorder = 0;
            HalvingLineSearch(n, x_L, y_L, g_L, h_L, d_L, f0, &fnew, &lind, &deltm, passValue, ce);
            pred = 0.0;
            for (i = 0; i < n; i++)
            {
                pred = Math.Max(pred, Math.Abs(d_L[i]));
            }
            // deltm / pred is the fraction of d taken, so ntries is the number of halvings plus
            // one. E.g. max|d| = 1 and deltm = 0.25 give 3.
            ntries = pred > 0.0 ? (int)Math.Round(Math.Log(pred / deltm) / Math.Log(2.0)) + 1 : 1;
            if (lind != 0 || fnew >= f0)
            {
                // no decrease: retry from the same point with method 2, then a jiggled steepest descent
                scalit(zscal, x_L, n);
                failures++;
                // Unforced: the first failure retries with method 2, the second with jiggled
                // steepest descent, and the third ends with ind 2. Forced: one retry only, with
                // method 0.
                if (failures > 2 || forced >= 0 && failures > 1)
                {
                    *ind = 2;
                    break;
                }
                method = failures == 1 && forced < 0 ? 2 : 0;
                // The retry at the unchanged point asks for second derivatives, which method 2
                // needs.
                ce.glo_iorder = 2;
                fctgr_scaled(zscal, n, x_L, f, g_L, &lind, passValue, ce);
                continue;
            }
            for (i = 0; i < n; i++)
            {
                x_L[i] = y_L[i];
            }
            if (ce.glo_kftype == 1)
            {
                irls_reweight(n, x_L, ce);
            }
            scalit(zscal, x_L, n);
            failures = 0;
            (*iter)++;
            // Iterations from 19 on share slot 18; slot 19 holds the method's total.
            k = *iter < 20 ? *iter : 19;
            counts[used * 20 + k - 1]++;
            counts[used * 20 + 19]++;
            ce.newt1_zenrara_diam = deltm;
            // Actual over predicted decrease. The linear prediction for a step of deltm / pred of
            // d is -gd * deltm / pred. E.g. f0 - fnew = 0.5, gd = -2 and deltm / pred = 0.5 give
            // 0.5.
            ce.newt1_zenrara_rat = gd != 0.0 && pred > 0.0 ? (f0 - fnew) / (-gd * deltm / pred) : CEngine.newt1_zenrara_DefaultRat;
            // next method, and the derivatives it needs at the new point
            method = forced >= 0 ? forced : (ce.got[56] != 0 && *iter < ce.igot[56] ? 2 : 1);
            // BFGS and steepest descent need only the gradient.
            ce.glo_iorder = method == 2 ? 2 : 1;
            fctgr_scaled(zscal, n, x_L, f, g_L, &lind, passValue, ce);
            // x is already the accepted point when the evaluation there fails.
            if (lind != 0)
            {
                *ind = 2;
                break;
            }
            if (method == 1)
            {
                // BFGS update of E with s = x - za, y = g - zb
                sy = 0.0;
                for (i = 0; i < n; i++)
                {
                    za[i] = x_L[i] - za[i];
                    zb[i] = g_L[i] - zb[i];
                    sy = za[i] * zb[i] + sy;
                }
                // The update is skipped unless s'y is positive beyond rounding relative to |g'd|.
                // This keeps E positive definite.
                if (sy > 1E-12 * Math.Abs(gd))
                {
                    svmult(n, e_L, zb, ey);
                    yey = 0.0;
                    for (i = 0; i < n; i++)
                    {
                        // After the sign change, ey = E y and yey = y'Ey.
                        ey[i] = -ey[i];
                        yey = zb[i] * ey[i] + yey;
                    }
                    if (ntries > 1 && (used == 2 || *iter == 1 && !resume))
                    {
                        // E is still the inverse at one point and its step had to be shortened: scale it
                        // first to the curvature along the step, s'y / y'Ey (Shanno and Phua)
                        double c = sy / yey;
                        for (i = 0; i < nt; i++)
                        {
                            e_L[i] = c * e_L[i];
                        }
                        for (i = 0; i < n; i++)
                        {
                            ey[i] = c * ey[i];
                        }
                        // Scaling E by c makes y'Ey = c y'Ey = s'y.
                        yey = sy;
                    }
                    for (i = 1; i <= n; i++)
                    {
                        for (j = 1; j <= i; j++)
                        {
                            // Inverse BFGS on the lower triangle: E += ((s'y + y'Ey) s s' / s'y -
                            // Ey s' - s y'E) / s'y.
                            e_L[(i - 1) * i / 2 + j - 1] += ((sy + yey) * za[i - 1] * za[j - 1] / sy - ey[i - 1] * za[j - 1] - za[i - 1] * ey[j - 1]) / sy;
                        }
                    }
                }
            }
            if (technical)
            {
                XmlElement row = packager.StartRow(historyBody, "");
                packager.IPrint(row, *iter, 0);
                packager.IPrint(row, used, 0);
                // Eigenvalues are printed only when second derivatives were evaluated, that is for
                // method 2.
                if (method == 2)
                {
                    // eigenvalues works on a copy, so the second derivatives in g stay intact.
                    memmove(wpack, g_L + n, (uint)(nt * 8));
                    eigenvalues(n, wpack, eig, z1, z1 + n, z1 + 2 * n, z1 + 3 * n);
                    int negative = 0;
                    for (i = 0; i < n; i++)
                    {
                        if (eig[i] < 0.0)
                        {
                            negative++;
                        }
                    }
                    packager.IPrint(row, negative, 0);
                    // eig[0] is the smallest and eig[n - 1] the largest. A non-positive smallest
                    // prints 1.7e307 as the condition number.
                    PrintNumberOrEllipsis(row, eig[0] > 0.0 ? eig[n - 1] / eig[0] : 1.7e307, packager);
                    packager.FPrint(row, eig[0], 0);
                }
                else
                {
                    packager.Sprint(row, "", 0);
                    packager.Sprint(row, "", 0);
                    packager.Sprint(row, "", 0);
                }
                packager.FPrint(row, ce.newt1_zenrara_diam, 0);
                packager.FPrint(row, fdisp(*f, ce), 0);
                packager.IPrint(row, ntries, 0);
                packager.FPrint(row, ce.newt1_zenrara_rat, 0);
            }
        }
        // results in the original coordinates, with the derivatives at the estimate
        unscit(zscal, x_L, n);
        // A stopped or abandoned run skips the final evaluation and leaves glo_ModelIsIdentified
        // as it was.
        if (*ind != 7 && *ind != 22)
        {
            ce.glo_iorder = 2;
            // Evaluated in original coordinates, so the returned derivatives are unscaled.
            fctgr_TransformedF(n, x_L, f, g_L, &lind, passValue, ce);
            if (lind == 0)
            {
                // wgen receives the generalised inverse; only kbad, the dropped count, is kept.
                ChsingNoDeterminant(n, g_L + n, wgen, z1, 1E-10, &kbad, z1 + n);
                ce.glo_ModelIsIdentified = kbad;
            }
        }
        if (technical)
        {
            PrintIterationSummary(ce.xo.Xml_ModelNotesChildOf(ce.xo.Xml_CurrentSubmodelNode()), counts, counts + 20, counts + 40, packager);
        }
        memmove(xout, x_L, (uint)(n * 8));
        free(w);
    }
}
