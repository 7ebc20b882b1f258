// Fitting a model: fit_model (FitAllModels, FitModelByNumber, FitModelByNameW), one_more_iteration (OneMoreIteration),
// covan (the minimiser on the current parameters), and the model output: resou (results),
// summa (estimates, admissibility and stability), infout (standard errors), covest_out (covariances
// of the estimates).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using ClassLibrary1;
using PXMLPackager3;

partial class Module1
{
    // Fits the current parameter set theta[0..glo_ntheta) (the fixed tail after it) with the
    // minimiser; flag 0 is a quiet fit (covan_quiet). The inverse-Hessian approximation is kept in
    // fw_w3 so that a resumed call (NewtResume) goes on from it. Returns the minimiser's ind.
    internal static unsafe int covan(double* theta_L, double* f, int flag, int* iterations, CEngine.F_PassValueDelegate passValue, CEngine ce)
    {
        int n = ce.glo_ntheta;
        int ind = 0;
        // Tolerances are passed to the minimiser only when they were set.
        if (ce.got[11] != 0) ce.setMtestEpsmt(ce.fgot[11]);
        if (ce.got[40] != 0) ce.setMtestDeltmt(ce.fgot[40]);
        // The function evaluations read the parameters through this pointer, so it must point at
        // theta before the minimiser starts.
        ce.fctgr_theta_L = theta_L;
        // y holds 2n + 1 doubles: n for y, and the remaining n + 1 from y + n.
        double* y = (double*)malloc((uint)((2 * n + 1) * 8));
        newt_zenrara(n, theta_L, y, ce.fw_g_L, ce.fw_h_L, y + n, ce.fw_w3_L, f, &ind, iterations, passValue, ce);
        free(y);
        return ind;
    }

    // The model's CMIN, number of parameters, degrees of freedom and p.
    internal static void fit_store(double f, model m, CEngine ce)
    {
        m.f = fdisp(f, ce);
        m.nparams = ce.glo_ntheta;
        m.ndf = ce.glo_ndfm - ce.glo_ntheta;
        // -1 marks "no probability" (no df, or p-values not available); resou prints the level
        // only when it is >= 0.
        m.probability = m.ndf > 0 && CanComputePValues(ce) != 0 ? chi(m.f, m.ndf) : -1.0;
        // Old noncentrality values are cleared first, so a model that cannot be tested keeps none.
        noncentrality_reset(m);
        if (CanTestModel(ce) != 0) ComputeNoncentrality(m);
    }

    // Fits model m: the baseline parameters with the model's equality constraints, then its output.
    // Returns the minimiser's ind (0 converged, 1 limit, 2 no decrease, 3 bad start, 7 stopped, 22 abandoned).
    internal static unsafe int fit_model(model m, int nth, List<CParameter> ParameterVectorBaseline, double* theta_L, double* th_baseline, int* int_baseline, CEngine.FBootUserCallBack_InitializeDelegate init, CEngine.FBootUserCallBack_CalculateEstimandDelegate calc, CEngine.FBootUserCallBack_EstimandLabelDelegate label, CEngine.F_PassValueDelegate passValue, CEngine ce)
    {
        int i, k, ind, iterations = 0;
        double f = 0.0;
        // the baseline, as SaveBaselineModel saved it
        ce.glo_ntheta = nth;
        ce.ParameterVector = CopyParameterVector(ParameterVectorBaseline);
        // This copies the fixed tail (glo_nconst) after the nth free parameters as well.
        memmove(theta_L, th_baseline, (uint)((ce.glo_nconst + nth) * 8));
        k = 0;
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            // int_baseline holds, group by group, ithc (ncov entries) then ithp (npath entries);
            // the reads must follow the order in which the baseline was saved.
            memmove(g.ithc, int_baseline + k, (uint)(g.ncov * 4));
            k += g.ncov;
            memmove(g.ithp, int_baseline + k, (uint)(g.npath * 4));
            k += g.npath;
        }
        // the model's equality constraints
        int ntrain = CountEqualityConstraints(m);
        // 2 ntrain + 1 ints: the equality pairs, plus one more so the request is never for zero.
        int* xtrain = (int*)malloc((uint)((2 * ntrain + 1) * 4));
        CollectEqualityPairs(m, xtrain);
        // The map starts as the identity, 1-based; RemoveEqualizedParameters rewrites it and
        // lowers ntheta.
        int[] map = new int[nth];
        for (i = 0; i < nth; i++)
        {
            map[i] = i + 1;
        }
        int ntheta = ce.glo_ntheta;
        RemoveEqualizedParameters(ntrain, xtrain, &ntheta, ce.glo_nconst, theta_L, ref ce.ParameterVector, map, nth, ce);
        ce.glo_ntheta = ntheta;
        ce.ParameterIndexMap = map;
        free(xtrain);

        ce.xo.Xml_SetCurrentSubmodel(m.index);
        // The fit runs between make_all_unbiassed and make_all_biassed, and the output after
        // make_all_biassed uses the biased form.
        make_all_unbiassed(ce);
        ce.TimeAtMinimizationStart = second();
        ind = covan(theta_L, &f, 1, &iterations, passValue, ce);
        ce.TimeAtMinimizationEnd = second();
        switch (ind)
        {
            case 0:
                add_result_note(rr.xr("11522_Minimum was achieved"), 0, ce);
                break;
            case 1:
                add_result_note(rr.xr("11523_The iteration limit was reached."), 0, ce);
                break;
            case 2:
                add_result_note(rr.xr("11524_Minimization was unsuccessful: no smaller value of the discrepancy could be found."), 0, ce);
                break;
            case 3:
                add_result_note(rr.xr("11525_The start values give a model that cannot be evaluated."), 0, ce);
                break;
            // This covers 7 (stopped), 22 (abandoned) and any other code.
            default:
                add_result_note(rr.xr("11526_Minimization was interrupted."), 0, ce);
                break;
        }
        // Codes from 21 up leave the model's stored fit untouched.
        if (ind < 21)
        {
            fit_store(f, m, ce);
            fit_measures_at(m, theta_L, ce);
        }
        PrintFitSummary(ind, f, m, theta_L, passValue, ce);
        estimate_matrices(ind, theta_L, ce);
        make_all_biassed(ce);
        // Bootstrapping needs a converged fit.
        if (ind == 0 && (ce.got[42] != 0 || ce.got[80] != 0))
        {
            boot_main(m, theta_L, init, calc, label, passValue, ce);
        }
        return ind;
    }

    // One iteration of the minimiser on the most recent model, from the current parameters
    // (TutorNewParam); with NewtResume it goes on from the previous call's state. 0 when converged.
    internal static unsafe int one_more_iteration(double* theta_L, model m, CEngine.F_PassValueDelegate passValue, CEngine ce)
    {
        int ind, iterations = 0;
        double f = 0.0;
        // got[48] and igot[48] are forced to 1 for this call only. The finally block restores
        // them, and the bias, even when covan throws.
        int hold = ce.got[48], ihold = ce.igot[48];
        ce.got[48] = 1;
        ce.igot[48] = 1;
        make_all_unbiassed(ce);
        try
        {
            ind = covan(theta_L, &f, 1, &iterations, passValue, ce);
        }
        finally
        {
            make_all_biassed(ce);
            ce.got[48] = hold;
            ce.igot[48] = ihold;
        }
        if (ind < 21)
        {
            fit_store(f, m, ce);
        }
        return ind;
    }

    // The model's result: the discrepancy, and with a chi-square its df and probability.
    internal static unsafe void resou(double f, model m, int k, CEngine ce)
    {
        XmlOutputter xo = ce.xo;
        CXMLPackager3 packager = xo.packager;
        XmlElement node = xo.Xml_ResultChildOf(xo.Xml_ModelNotesChildOf(xo.Xml_CurrentSubmodelNode()));
        if (FitFunctionHasChiSquare(ce) != 0)
        {
            packager.FPrintMacro1(packager.AddLine(node, "", 0), rr.xr("11527_Chi-square = %1"), m.f, 0);
            packager.AddLine(node, su.Macro(rr.xr("11528_Degrees of freedom = %1"), m.ndf), 0);
            if (m.probability >= 0.0)
            {
                packager.FPrintMacro1(packager.AddLine(node, "", 0), rr.xr("11529_Probability level = %1"), m.probability, 0);
            }
        }
        else
        {
            packager.FPrintMacro1(packager.AddLine(node, "", 0), rr.xr("11530_Discrepancy = %1"), m.f, 0);
            packager.AddLine(node, su.Macro(rr.xr("11528_Degrees of freedom = %1"), m.ndf), 0);
        }
    }

    // One table of estimates: kind 1 paths not from the constant, 2 means, 3 intercepts,
    // 4 covariances, 5 variances.
    internal static unsafe void summa_table(XmlElement parent, string caption, int kind, group_record g, double* theta_L, CEngine ce)
    {
        CXMLPackager3 packager = ce.xo.packager;
        XmlElement page = null, body = null, header = null;
        // Kinds 1 to 3 walk the paths, kinds 4 and 5 the covariances.
        int i, n = kind <= 3 ? g.npath : g.ncov;
        for (i = 0; i < n; i++)
        {
            int l = kind <= 3 ? g.ipathl[i] : g.iicovl[i];
            int r = kind <= 3 ? g.ipathr[i] : g.iicovr[i];
            int ith = kind <= 3 ? g.ithp[i] : g.ithc[i];
            // A path from the constant (indac) is a mean, or an intercept when the variable's role
            // is 2.
            bool fromConstant = r == g.indac;
            bool take;
            switch (kind)
            {
                case 1: take = !fromConstant; break;
                case 2: take = fromConstant && g.VariableVector[l - 1].role() != 2; break;
                case 3: take = fromConstant && g.VariableVector[l - 1].role() == 2; break;
                case 4: take = l != r; break;
                // The constant's own entry is not a variance.
                default: take = l == r && l != g.indac; break;
            }
            if (!take)
            {
                continue;
            }
            // The table is started at its first row, so a kind with no rows prints nothing.
            if (page == null)
            {
                packager.StartTableH(parent, ref page, ref body, ref header, 3, caption, "same", 0);
                XmlElement head = packager.StartRow(header, "");
                packager.Sprint(head, "", 0);
                packager.SprintClass(head, rr.xr("11531_Estimate"), 0, "B2");
                packager.SprintClass(head, rr.xr("11532_Label"), 0, "B2");
            }
            XmlElement row = packager.StartRow(body, "");
            pictur(row, ' ', g.VariableVector[l - 1], g.VariableVector[r - 1], kind == 1 ? 1 : kind == 4 ? 2 : 3, g.longest_vname_length, ce.xo);
            packager.FPrint(row, theta_L[ith - 1], 0);
            packager.SprintLeft(row, parnam(ith, ce), 0);
        }
    }

    // The estimates of each group; admissible when each group's covariance matrix of the exogenous
    // variables (those with a variance) is positive semidefinite, stable when the direct effects
    // of every non-recursive block have a stability index below 1 (stability_check).
    internal static unsafe void summa(double* theta_L, model m, bool print, ref int AdmissResult, ref int StabilityResult, CEngine.F_PassValueDelegate passValue, CEngine ce)
    {
        XmlOutputter xo = ce.xo;
        int i, j, lev;
        AdmissResult = 1;
        StabilityResult = 1;
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            xo.Xml_SetCurrentGroup(g.index);
            if (print)
            {
                XmlElement sc = xo.Xml_ScalarsChildOf(xo.Xml_EstimatesChildOf(xo.Xml_CurrentSubmodelGroupNode()));
                summa_table(sc, rr.xr("569_Regression Weights:"), 1, g, theta_L, ce);
                summa_table(sc, rr.xr("571_Means:"), 2, g, theta_L, ce);
                summa_table(sc, rr.xr("572_Intercepts:"), 3, g, theta_L, ce);
                summa_table(sc, rr.xr("573_Covariances:"), 4, g, theta_L, ce);
                summa_table(sc, rr.xr("575_Variances:"), 5, g, theta_L, ce);
            }

            int ns = g.nsigma;
            double* phi = (double*)malloc((uint)(ns * ns * 8));
            // The first part is the packed triangle of np <= ns rows; after it come np eigenvalues
            // and four work arrays of np each, all within 5 ns + 1.
            double* w = (double*)malloc((uint)(((ns + 1) * ns / 2 + 5 * ns + 1) * 8));
            int* pick = (int*)malloc((uint)((ns + 1) * 4));
            phiset(phi, ns, g.ncov, g.icovl, g.icovr, g.ithc, theta_L);
            int np = 0;
            // The exogenous variables are those whose variance in phi is nonzero, picked 1-based.
            for (i = 1; i <= ns; i++)
            {
                if (phi[(i - 1) * ns + i - 1] != 0.0)
                {
                    pick[np++] = i;
                }
            }
            for (i = 0; i < np; i++)
            {
                for (j = 0; j <= i; j++)
                {
                    w[(i + 1) * i / 2 + j] = phi[(pick[j] - 1) * ns + pick[i] - 1];
                }
            }
            // With no exogenous variances the group stays admissible.
            if (np > 0)
            {
                double* eig = w + (np + 1) * np / 2;
                eigenvalues(np, w, eig, eig + np, eig + 2 * np, eig + 3 * np, eig + 4 * np);
                // The tolerance is relative: with |eig[np - 1]| = 1e6, only eig[0] < -1e-6 counts
                // as negative.
                if (eig[0] < -1E-12 * Math.Max(1.0, Math.Abs(eig[np - 1])))
                {
                    AdmissResult = 0;
                    if (print)
                    {
                        xo.ModelGroupNote(rr.xr("11533_This solution is not admissible."), 0);
                    }
                }
            }
            free(phi);
            free(w);
            free(pick);

            for (lev = 1; lev <= g.nlevel; lev++)
            {
                int nx = g.nxsize[lev - 1];
                // Levels without non-recursive paths are skipped.
                if (g.nqsize[lev - 1] <= 0)
                {
                    continue;
                }
                double* bmat = (double*)malloc((uint)(nx * nx * 8));
                double* work = (double*)malloc((uint)(2 * nx * 8));
                // nqlow and nxlow are 1-based, hence the - 1 in these offsets.
                if (stability_check(bmat, nx, theta_L, g.ipathl + g.nqlow[lev - 1] - 1, g.ipathr + g.nqlow[lev - 1] - 1, g.ithp + g.nqlow[lev - 1] - 1, g.nqsize[lev - 1], g.nxlow[lev - 1] - 1, work, ref g.VariableVector, print ? 1 : 0, ce) == 0)
                {
                    StabilityResult = 0;
                }
                free(bmat);
                free(work);
            }
        }
    }

    // Standard errors of the free parameters from the expected second derivatives that the
    // minimiser left in fw_g (after the gradient): Cov = (n H)^-1, n = CorrectedSampleSize, with the
    // critical ratio and its two-sided normal probability.
    internal static unsafe void infout(int ntheta, double* theta_L, CEngine ce)
    {
        XmlOutputter xo = ce.xo;
        CXMLPackager3 packager = xo.packager;
        int n = ntheta, k, kbad = 0;
        double det;
        if (n < 1 || CanComputeStandardErrors(ce) == 0)
        {
            return;
        }
        double* inv = (double*)malloc((uint)(((n + 1) * n / 2 + n) * 8));
        // The second derivatives start at fw_g_L + n, after the n gradient entries. When kbad is
        // nonzero no table is printed.
        chvers(n, ce.fw_g_L + n, inv, inv + (n + 1) * n / 2, &det, 1E-300, &kbad);
        if (kbad == 0)
        {
            double nst = CorrectedSampleSize(ce);
            XmlElement page = null, body = null, header = null;
            packager.StartTableH(xo.Xml_ScalarsChildOf(xo.Xml_EstimatesChildOf(xo.Xml_CurrentSubmodelNode())), ref page, ref body, ref header, 6, rr.xr("11534_Parameters:"), "same", 0);
            XmlElement head = packager.StartRow(header, "");
            packager.Sprint(head, "", 0);
            packager.SprintClass(head, rr.xr("11531_Estimate"), 0, "B2");
            packager.SprintClass(head, "S.E.", 0, "B2");
            packager.SprintClass(head, "C.R.", 0, "B2");
            packager.SprintClass(head, "P", 0, "B2");
            packager.SprintClass(head, rr.xr("11532_Label"), 0, "B2");
            for (k = 1; k <= n; k++)
            {
                // (k + 1) k / 2 - 1 is the diagonal entry for 1-based k; for example k = 3 gives
                // entry 5.
                double se = Math.Sqrt(inv[(k + 1) * k / 2 - 1] / nst);
                XmlElement row = packager.StartRow(body, "");
                packager.IPrint(row, k, 0);
                packager.FPrint(row, theta_L[k - 1], 0);
                packager.FPrint(row, se, 0);
                packager.FPrint(row, theta_L[k - 1] / se, 0);
                packager.FPrint(row, two_sided_p(theta_L[k - 1] / se), 0);
                packager.SprintLeft(row, parnam(k, ce), 0);
            }
            if (ce.got[35] != 0 || ce.got[36] != 0 || ce.got[37] != 0)
            {
                covest_out(n, theta_L, inv, nst, ce);
            }
        }
        free(inv);
    }

    // The covariances (got[35]) and correlations (got[36]) of the estimates, Cov = inv / nst, and the
    // critical ratios for the differences between parameters (got[37]), (t_i - t_j) / sqrt(var i +
    // var j - 2 cov ij), 0 on the diagonal; rows and columns are labelled by the parameter names.
    internal static unsafe void covest_out(int n, double* theta_L, double* inv, double nst, CEngine ce)
    {
        XmlElement node = ce.xo.Xml_MatricesChildOf(ce.xo.Xml_EstimatesChildOf(ce.xo.Xml_CurrentSubmodelNode()));
        List<ZenraraVariable> names = new List<ZenraraVariable>();
        int i, j, p = (n + 1) * n / 2;
        // One block holds cov (p doubles), x (p doubles) and lab (n ints); freeing cov releases
        // all of it.
        double* cov = (double*)malloc((uint)(2 * p * 8 + n * 4));
        double* x = cov + p;
        int* lab = (int*)(x + p);
        for (i = 0; i < p; i++)
        {
            cov[i] = inv[i] / nst;
        }
        for (i = 0; i < n; i++)
        {
            names.Add(new ZenraraVariable(parnam(i + 1, ce)));
            lab[i] = i + 1;
        }
        if (ce.got[35] != 0)
        {
            print_matrix(node, n, n, cov, "11535_Covariances of Estimates", "", -1, ref names, ref names, lab, lab, 1, ce);
        }
        if (ce.got[36] != 0)
        {
            // x is printed as correlations before the critical ratios overwrite it.
            CorrelationsFromCovariances(x, cov, n);
            print_matrix(node, n, n, x, "11536_Correlations of Estimates", "", -1, ref names, ref names, lab, lab, 1, ce);
        }
        if (ce.got[37] != 0)
        {
            for (i = 0; i < n; i++)
            {
                for (j = 0; j <= i; j++)
                {
                    // For 0-based i, (i + 3) i / 2 is the diagonal entry; i = 2 gives 5. The
                    // denominator is var(t_i - t_j).
                    x[(i + 1) * i / 2 + j] = i == j ? 0.0 : (theta_L[i] - theta_L[j]) / Math.Sqrt(cov[(i + 3) * i / 2] + cov[(j + 3) * j / 2] - 2.0 * cov[(i + 1) * i / 2 + j]);
                }
            }
            print_matrix(node, n, n, x, "11537_Critical Ratios for Differences between Parameters", "", -1, ref names, ref names, lab, lab, 1, ce);
        }
        free(cov);
    }

    // A line of the result notes; the remark level and the second text are not used.
    internal static unsafe void result_remark(int remark_level, string StringForAmo, string StringForAmp, int HelpID, CEngine ce)
    {
        add_result_note(StringForAmo, HelpID, ce);
    }

    // The punch file: the model name before a value, then the value with its label.
    internal static unsafe void punch_model_name(model m, CEngine ce)
    {
        punch_write(m.name + "\t", ce);
    }

    internal static unsafe void punchout(char* label, double x, CEngine ce)
    {
        // The "R" format with the invariant culture writes a value that reads back exactly, with a
        // '.' decimal point in every locale.
        punch_write(new string(label) + "\t" + x.ToString("R", CultureInfo.InvariantCulture) + "\n", ce);
    }

    // One element (i, j) of a pattern matrix in the punch file.
    internal static unsafe void punch_pattern_element(int i, int j, int k, CEngine ce)
    {
        punch_write(i.ToString(CultureInfo.InvariantCulture) + "\t" + j.ToString(CultureInfo.InvariantCulture) + "\t" + k.ToString(CultureInfo.InvariantCulture) + "\n", ce);
    }

    internal static unsafe void punch_write(string s, CEngine ce)
    {
        // Without a punch file nothing is written.
        if (ce.punch_point != null)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            FileOf(ce.punch_point).Write(bytes, 0, bytes.Length);
        }
    }

    // Before exit: the fit workspace.
    internal static unsafe void zenrara_cleanup(CEngine ce)
    {
        FreeFitWorkspace(ce);
        // Only fw_h_L is freed here. Every workspace pointer is then set to null, so a later null
        // test sees no workspace.
        free(ce.fw_h_L);
        ce.fw_g_L = ce.fw_h_L = ce.fw_w1_L = ce.fw_w2_L = ce.fw_w3_L = null;
        ce.fw_za_L = ce.fw_zb_L = ce.fw_zscal_L = ce.fw_bbb_L = ce.fw_bwork_L = null;
    }
}
