// The default models (FitDefaultModels): the saturated model's fit measures, the independence and
// zero models of each estimation method, and the fit-measure tables of the report.
using System;
using System.Linq;
using System.Xml;
using ClassLibrary1;
using PXMLPackager3;

partial class Module1
{
    // One group's contribution to RMR and GFI at the implied moments sig (packed, order nobsvm).
    // GFI = 1 - tr[(K^-1 (S - Sigma))^2] / tr[(K^-1 S)^2], K^-1 = Sigma^-1 for ML and the weight
    // for least squares; ADF/WLS use the norms of L (s - sigma) and L s.
    internal static unsafe void fit_measures(model m, double* weight, double* scov, double* sig, int nobsvm, double gfact, CEngine ce)
    {
        int i, kbad = 0;
        // Packed lower triangle with the diagonal: nobsvm = 3 gives nt = 6.
        int nt = (nobsvm + 1) * nobsvm / 2;
        double det, num = 0.0, den = 0.0;
        // One block holds r and k (nt doubles each), and w gets the last nt + nobsvm + 1 doubles
        // as chvers's work space; the single free at the end releases all three.
        double* r = (double*)malloc((uint)((3 * nt + nobsvm + 1) * 8));
        double* k = r + nt;
        double* w = k + nt;
        for (i = 0; i < nt; i++)
        {
            r[i] = scov[i] - sig[i];
            // RMR pools all groups without the group weight: squared residuals add to rmsr_n and
            // the moment count to rmsr_d, and fit_summary takes sqrt(rmsr_n / rmsr_d).
            m.rmsr_n = r[i] * r[i] + m.rmsr_n;
        }
        m.rmsr_d += nt;
        if (kf_adf_wls(ce) != 0)
        {
            // ltrivec overwrites the vector it is given, so scov is copied into k first and the
            // caller's moments keep their values.
            memmove(k, scov, (uint)(nt * 8));
            ltrivec(nt, weight, r);
            ltrivec(nt, weight, k);
            for (i = 0; i < nt; i++)
            {
                num = r[i] * r[i] + num;
                den = k[i] * k[i] + den;
            }
        }
        else
        {
            if (ce.glo_kftype == 0)
            {
                // For ML, k becomes the inverse of the implied moments; if chvers sets kbad, num
                // and den stay 0 and this group adds nothing to GFI.
                chvers(nobsvm, sig, k, w, &det, 1E-300, &kbad);
            }
            else
            {
                memmove(k, weight, (uint)(nt * 8));
            }
            if (kbad == 0)
            {
                num = trace_product_squared(k, r, nobsvm);
                den = trace_product_squared(k, scov, nobsvm);
            }
        }
        // GFI is 1 - gfi_n / gfi_d over all groups, with each group weighted by gfact: sums of 0.2
        // and 4.0 give 0.95.
        m.gfi_n = gfact * num + m.gfi_n;
        m.gfi_d = gfact * den + m.gfi_d;
        // Each call overwrites these, so only the last group's inputs and terms remain on ce; the
        // pointers refer to the caller's buffers.
        ce.sKeep = scov;
        ce.sigKeep = sig;
        ce.LSWeightMatrixKeep = weight;
        ce.nKeep = nobsvm;
        ce.GroupWeightKeep = gfact;
        ce.GFINumeratorKeep = num;
        ce.GFIDenominatorKeep = den;
        free(r);
    }

    // The fit measures of a fitted model: each group's implied moments at theta.
    internal static unsafe void fit_measures_at(model m, double* theta_L, CEngine ce)
    {
        int ierr;
        FitMakeAllPreCallsToAddin(m.AddinFitMeasures);
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            int ns = g.nsigma;
            // Two ns x ns work matrices, then the packed sig: ns = 5 and nobsvm = 3 need 2*25 + 6
            // = 56 doubles.
            double* vv2 = (double*)malloc((uint)((2 * ns * ns + (g.nobsvm + 1) * g.nobsvm / 2) * 8));
            double* sig = vv2 + 2 * ns * ns;
            SetExportCurrentGroup(g, ce);
            fctgr_sigma(theta_L, g, vv2, vv2 + ns * ns, sig, &ierr, ce);
            // A group whose implied moments fail adds to neither numerator nor denominator of RMR
            // and GFI.
            if (ierr == 0)
            {
                fit_measures(m, g.weight, g.scov, sig, g.nobsvm, gfactfun(g, ce), ce);
            }
            free(vv2);
        }
        FitMakeAllPostCallsToAddin(m.AddinFitMeasures);
    }

    // No fit-measure add-ins are installed here: the values start at 0 and stay there.
    internal static unsafe void FitMakeAllPreCallsToAddin(double* AddinFitMeasures)
    {
        for (int i = 0; i < NAddinFitMeasures; i++)
        {
            AddinFitMeasures[i] = 0.0;
        }
    }

    internal static unsafe void FitMakeAllPostCallsToAddin(double* AddinFitMeasures)
    {
    }

    // The moments of a null model: the diagonal, and with a mean structure ("%" first) the sample
    // means and their products off the diagonal.
    internal static unsafe void null_sigma(int n, int needmo, double* s, double* diagonal, double* packed)
    {
        int i, j;
        // Element (i, j) sits at (i+1)i/2 + j, so s[(i+1)i/2] is variable i times "%". With
        // needmo, (i, j) for j >= 1 gets the product of the two, e.g. (2, 1) at 4 is s[3]*s[1];
        // without it, every off-diagonal is 0. diagonal must be filled before the call.
        for (i = 0; i < n; i++)
        {
            for (j = 0; j < i; j++)
            {
                packed[(i + 1) * i / 2 + j] = needmo == 0 ? 0.0 : j == 0 ? s[(i + 1) * i / 2] : s[(i + 1) * i / 2] * s[(j + 1) * j / 2];
            }
            packed[(i + 1) * i / 2 + i] = diagonal[i];
        }
    }

    // The model's CMIN, df and p from the internal discrepancy f and its number of parameters.
    internal static void null_store(model m, double f, int nparams, CEngine ce)
    {
        m.f = fdisp(f, ce);
        m.nparams = nparams;
        m.ndf = ce.glo_ndfm - nparams;
        // A p of -1 stands for no value when df <= 0 or p-values can't be computed; fit_summary
        // turns it into double.MinValue.
        m.probability = m.ndf > 0 && CanComputePValues(ce) != 0 ? chi(m.f, m.ndf) : -1.0;
    }

    // The ML independence model in closed form: Sigma = diag(S) (free means with a mean structure).
    internal static unsafe model fit_null_model(int k, string name, double* diagonal, double* sig, CEngine ce)
    {
        model m = model_create(name, ce);
        int np, nparams = 0;
        double f = 0.0;
        FitMakeAllPreCallsToAddin(m.AddinFitMeasures);
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            SetExportCurrentGroup(g, ce);
            double gfact = gfactfun(g, ce);
            // This call fills diagonal, which null_sigma reads two lines below, so the order must
            // stay. sig is reused by each group.
            f = gfact * VgaussianWithMeanstructure(g.nobsvm, g.scov, &np, diagonal, g.needmo) + f;
            nparams += np;
            null_sigma(g.nobsvm, g.needmo, g.scov, diagonal, sig);
            fit_measures(m, g.weight, g.scov, sig, g.nobsvm, gfact, ce);
        }
        FitMakeAllPostCallsToAddin(m.AddinFitMeasures);
        null_store(m, f, nparams, ce);
        return m;
    }

    // A null model of the least-squares and ADF/WLS methods: fn gives each group's diagonal, and the
    // discrepancy is the method's at that Sigma: 1/4 gfact tr[(W(S - Sigma))^2] or
    // 1/2 gfact |L(s - sigma)|^2.
    internal static unsafe model null_model(string name, delegate*<int, double*, int*, double*, double*, CEngine, void> fn, double* diagonal, double* sig, CEngine ce)
    {
        model m = model_create(name, ce);
        int i, np, nparams = 0;
        double f = 0.0;
        FitMakeAllPreCallsToAddin(m.AddinFitMeasures);
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            int p = g.nobsvm;
            int nt = (p + 1) * p / 2;
            double gfact = gfactfun(g, ce);
            // This must come before fn: VgaussianNullWithMeanstructure reads needmo from the
            // current group.
            SetExportCurrentGroup(g, ce);
            fn(p, g.scov, &np, diagonal, sig, ce);
            nparams += np;
            null_sigma(p, g.needmo, g.scov, diagonal, sig);
            double* r = (double*)malloc((uint)(nt * 8));
            for (i = 0; i < nt; i++)
            {
                // The sign is the reverse of fit_measures, but only squares enter the discrepancy.
                r[i] = sig[i] - g.scov[i];
            }
            if (kf_adf_wls(ce) != 0)
            {
                ltrivec(nt, g.weight, r);
                double sum = 0.0;
                for (i = 0; i < nt; i++)
                {
                    sum = r[i] * r[i] + sum;
                }
                f = gfact * 0.5 * sum + f;
            }
            else
            {
                f = trace_product_squared(g.weight, r, p) * (gfact * 0.25) + f;
            }
            free(r);
            fit_measures(m, g.weight, g.scov, sig, p, gfact, ce);
        }
        FitMakeAllPostCallsToAddin(m.AddinFitMeasures);
        null_store(m, f, nparams, ce);
        return m;
    }

    // Free means and a diagonal covariance matrix on the moment matrix s ("%" first): the implied
    // diagonal is s itself, and the value 1/2 (n + sum log v_i) with v_i = s_ii - m_i^2.
    internal static unsafe double VgaussianLogLikelihood(int n, double* s, int* nparams, double* diagonal, int needmo)
    {
        double sum = 0.0;
        diagonal[0] = s[0];
        for (int i = 1; i < n; i++)
        {
            double mean = s[(i + 1) * i / 2];
            diagonal[i] = s[(i + 1) * i / 2 + i];
            sum = Math.Log(diagonal[i] - mean * mean) + sum;
        }
        *nparams = 2 * (n - 1);
        // nparams = 2(n - 1), a mean and a variance for each variable after "%": n = 3 gives 4.
        // Each v_i must be positive, or Math.Log gives -infinity or NaN.
        return (n + sum) * 0.5;
    }

    // The GLS and ADF/WLS independence models take the Gaussian (ML) estimate, diag(S).
    internal static unsafe void VgaussianNullNoMeanStructure(int n, double* s, int* nparams, double* diagonal, double* dummy, CEngine ce)
    {
        VgaussianNoMeanStructure(n, s, nparams, diagonal, 0);
    }

    internal static unsafe void VgaussianNullWithMeanstructure(int n, double* s, int* nparams, double* diagonal, double* dummy, CEngine ce)
    {
        // needmo comes from the current group, so SetExportCurrentGroup must already point at the
        // group whose s is passed.
        VgaussianWithMeanstructure(n, s, nparams, diagonal, GetExportCurrentGroup(ce).needmo);
    }

    // The fit-measure tables of every fitted model (CMIN; RMR, GFI; the baseline comparisons with
    // the independence model; NCP; RMSEA; HOELTER), then the nested model comparisons, whose
    // indices need the independence model (IRLS has none).
    internal static unsafe void fit_summary(model null_model, model saturated_model, CEngine ce)
    {
        CXMLPackager3 packager = ce.xo.packager;
        XmlElement section = packager.StartSection(ce.xo.Xml_GetRootNode(), "", rr.xr("11650_Model Fit"), rr.xr("11651_Model Fit Summary"), 0);
        bool test = CanTestModel(ce) != 0;
        int n = CorrectedSampleSize(ce);
        int table;
        for (table = 0; table < 6; table++)
        {
            string[] heads = table == 0 ? new[] { "CMIN", "NPAR", "CMIN", "DF", "P", "CMIN/DF" }
                : table == 1 ? new[] { "RMR, GFI", "RMR", "GFI" }
                : table == 2 ? new[] { rr.xr("11652_Baseline Comparisons"), "NFI", "RFI", "IFI", "TLI", "CFI" }
                : table == 3 ? new[] { "NCP", "NCP", "LO 90", "HI 90" }
                : table == 4 ? new[] { "RMSEA", "RMSEA", "LO 90", "HI 90", "PCLOSE" }
                : new[] { "HOELTER", "HOELTER .05", "HOELTER .01" };
            // Table 2 needs the independence model, and tables 3 to 5 a testable model; a skipped
            // table gets no heading or rows.
            if ((table == 2 && null_model == null) || (table >= 3 && !test))
            {
                continue;
            }
            XmlElement body = packager.LittleStartTable(section, heads.Length, heads[0], "same", 0);
            XmlElement row = packager.StartRow(body, "");
            packager.SprintLeftClass(row, rr.xr("695_Model"), 0, "B1");
            for (int h = 1; h < heads.Length; h++)
            {
                packager.SprintClass(row, heads[h], 0, "B2");
            }
            for (model m = ce.first_model; m != null; m = m.next)
            {
                // A model with negative nparams gets no row in any table.
                if (m.nparams < 0)
                {
                    continue;
                }
                double df = m.ndf;
                double[] x;
                switch (table)
                {
                    case 0:
                        // double.MinValue marks a cell without a value: a p of -1 from null_store,
                        // or CMIN/DF when df <= 0.
                        x = new[] { m.nparams, m.f, df, m.probability >= 0.0 ? m.probability : double.MinValue, df > 0 ? m.f / df : double.MinValue };
                        break;
                    case 1:
                        // rmsr_n = 0.6 over rmsr_d = 6 gives RMR = sqrt(0.1), about 0.316.
                        x = new[] { m.rmsr_d > 0 ? Math.Sqrt(m.rmsr_n / m.rmsr_d) : double.MinValue, m.gfi_d > 0 ? 1.0 - m.gfi_n / m.gfi_d : double.MinValue };
                        break;
                    case 2:
                        x = new[] { NormedFitIndex(null_model, m, null_model), RelativeFitIndex(null_model, m, null_model), IncrementalFitIndex(null_model, m, null_model), TuckerLewisIndex(null_model, m, null_model), ComparativeFitIndex(null_model, m, null_model) };
                        break;
                    case 3:
                    case 4:
                        ComputeNoncentrality(m);
                        x = new[] { m.noncentrality, m.noncentrality_lo, m.noncentrality_hi };
                        if (table == 4)
                        {
                            // RMSEA = sqrt(NCP / n / df): NCP 10, n 200 and df 5 give 0.1. PCLOSE
                            // is the right tail at noncentrality n * 0.05^2 * df, here 2.5.
                            x = df > 0 ? new[] { Math.Sqrt(x[0] / n / df), Math.Sqrt(x[1] / n / df), Math.Sqrt(x[2] / n / df), practicalChinRightTail(m.f, m.ndf, n * 0.0025 * df) } : new[] { double.MinValue, double.MinValue, double.MinValue, double.MinValue };
                        }
                        else if (df <= 0)
                        {
                            x = new[] { double.MinValue, double.MinValue, double.MinValue };
                        }
                        break;
                    default:
                        int correct = ce.got[58] != 0 ? ce.glo_ngroup : ce.igot[61];
                        x = new[] { CriticalSampleSize(0.05, df, m.f, ce.glo_nstot, correct), CriticalSampleSize(0.01, df, m.f, ce.glo_nstot, correct) };
                        // A negative critical sample size becomes an empty cell.
                        x = x.Select(v => v < 0.0 ? double.MinValue : v).ToArray();
                        break;
                }
                row = packager.StartRow(body, "");
                packager.SprintLeftClass(row, m.name, 0, "B3");
                for (int h = 0; h < x.Length; h++)
                {
                    // heads[0] is the table title, so value h is labelled heads[h + 1].
                    fixed (char* label = heads[h + 1])
                    {
                        // Integer output for both HOELTER values, and in the CMIN table for NPAR
                        // (h = 0) and DF (h = 2).
                        if (table == 5 || (table == 0 && h != 1 && h < 3))
                        {
                            OutputIntegerValue(row, m, label, x[h], 0, ce);
                        }
                        else
                        {
                            OutputValue(row, m, label, x[h], 0, ce);
                        }
                    }
                }
            }
        }
        if (null_model != null)
        {
            PrintNestedModelComparisons(null_model, saturated_model, ce);
        }
    }
}
