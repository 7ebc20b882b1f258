// Printers of the bootstrap (standard errors, confidence bounds, user estimands), the punch file of
// the bootstrap samples, and the small pieces that the bootstrap and the permutation test call:
// kuci_read (a KUCI record), permute_adf_weight (permuting an ADF weight matrix), normal_theory_covcov/elliptical_theory_covcov (moment covariances).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using ClassLibrary1;
using PXMLPackager3;

partial class Module1
{
    // The three label cells of a row: "y <--- x" (itype 1), "a <--> b" (2), "a" (3).
    internal static void boot_label(XmlElement row, string a, string b, int itype, CXMLPackager3 packager)
    {
        // Row cells are always three, so label columns line up whatever itype is. For itype 3 both
        // the arrow and the second name are blank.
        packager.SprintLeft(row, a, 0);
        packager.SprintLeft(row, itype == 1 ? "<---" : itype == 2 ? "<-->" : "", 0);
        packager.SprintLeft(row, itype == 3 ? "" : b, 0);
    }

    // Header of the 6-column table of confidence bounds.
    internal static unsafe void boot_bounds_header(XmlElement header, XmlOutputter xo)
    {
        XmlElement row = xo.packager.StartRow(header, "");
        boot_label(row, "", "", 3, xo.packager);
        xo.packager.SprintClass(row, rr.xr("11800_Lower"), 0, "B2");
        xo.packager.SprintClass(row, rr.xr("11801_Upper"), 0, "B2");
        xo.packager.SprintClass(row, "P", 0, "B2");
    }

    // One row of bounds: element indexp1 of ttboots (lower, upper, two-tailed p).
    internal static unsafe void boot_bounds_row(XmlElement TableBodyNode, ZenraraVariable var1, ZenraraVariable var2, int itype, int longn, thing_to_bootstrap* ttboots, int indexp1, int nrep, XmlOutputter xo)
    {
        XmlElement row = xo.packager.StartRow(TableBodyNode, "");
        boot_label(row, var1.sname(), var2.sname(), itype, xo.packager);
        // indexp1 is 1-based; the arrays of ttboots are 0-based.
        xo.packager.FPrint(row, ttboots->lower_bounds[indexp1 - 1], 0);
        xo.packager.FPrint(row, ttboots->upper_bounds[indexp1 - 1], 0);
        PrintNumberOrEllipsis(row, ttboots->two_tail_significance[indexp1 - 1], xo.packager);
    }

    // Header of the 8-column table of standard errors.
    internal static unsafe void boot_standard_errors_header(XmlElement header, XmlOutputter xo)
    {
        XmlElement row = xo.packager.StartRow(header, "");
        boot_label(row, "", "", 3, xo.packager);
        foreach (string s in new[] { "SE", "SE-SE", rr.xr("11802_Mean"), rr.xr("11803_Bias"), "SE-Bias" })
        {
            xo.packager.SprintClass(row, s, 0, "B2");
        }
    }

    // One row of standard errors. values holds e standard errors, then e means and e sample
    // estimates of the nrep samples; the standard error is scaled by the root of the bootfactor.
    internal static unsafe void boot_standard_errors_row(XmlElement TableBodyNode, ZenraraVariable var1, ZenraraVariable var2, int itype, int longn, thing_to_bootstrap* ttboots, int indexp1, int nrep, CEngine ce)
    {
        CXMLPackager3 packager = ce.xo.packager;
        // values has three blocks of count entries: standard errors, bootstrap means, then sample
        // estimates. Element indexp1 sits at the same offset in each block.
        int e = ttboots->count;
        double se = ttboots->values[indexp1 - 1];
        double mean = ttboots->values[e + indexp1 - 1];
        // The bootfactor scales only the two SE columns.
        double scale = Math.Sqrt(ce.igot[49]);
        XmlElement row = packager.StartRow(TableBodyNode, "");
        boot_label(row, var1.sname(), var2.sname(), itype, packager);
        packager.FPrint(row, se * scale, 0);
        // SE-SE is the approximate standard error of a standard error. For example, nrep = 201
        // gives se * scale / 20.
        packager.FPrint(row, se * scale / Math.Sqrt(2.0 * (nrep - 1)), 0);
        packager.FPrint(row, mean, 0);
        // Bias is the mean of the bootstrap samples minus the sample estimate in the third block.
        packager.FPrint(row, mean - ttboots->values[2 * e + indexp1 - 1], 0);
        // SE-Bias is the standard error of a mean of nrep values. For example, nrep = 100 gives se
        // / 10.
        packager.FPrint(row, se / Math.Sqrt(nrep), 0);
    }

    // A user estimand and its sample estimate.
    internal static unsafe void boot_estimate_row(XmlElement TableBodyNode, string label1, string label2, int itype, int longn, thing_to_bootstrap* ttboots, int indexp1, int nrep, XmlOutputter xo)
    {
        XmlElement row = xo.packager.StartRow(TableBodyNode, "");
        boot_label(row, label1, label2, itype, xo.packager);
        // Only the sample estimate is shown, which is the third block at offset 2 * count.
        xo.packager.FPrint(row, ttboots->values[2 * ttboots->count + indexp1 - 1], 0);
    }

    // A label from the EstimandLabel callback, one character per call until 0.
    internal static unsafe string MakeEstimandLabelFromCharacters(int kind, int estimandIndex1, int groupNumber1, CEngine.FBootUserCallBack_EstimandLabelDelegate BootUserCallBack_EstimandLabel)
    {
        StringBuilder sb = new StringBuilder();
        // With no callback the label is empty.
        if (BootUserCallBack_EstimandLabel == null)
        {
            return "";
        }
        for (int i = 0; ; i++)
        {
            // i is the character position within the label. Any value of 0 or below ends it; each
            // positive value becomes one UTF-16 unit.
            int c = BootUserCallBack_EstimandLabel(kind, estimandIndex1, i, groupNumber1);
            if (c <= 0)
            {
                break;
            }
            sb.Append((char)c);
        }
        return sb.ToString();
    }

    // The matrix of user estimands at matrixAddress, shaped by the current add-in (NRows rows, NColumns
    // columns), through MatrixOut in the call table of the bootstrap arrays.
    internal static unsafe void xDisplayEstimandMatrix(XmlElement node, CMeaningfulBootstrapArrays* arrays, nint matrixAddress, string title1, string title2, string key, CEngine.FBootUserCallBack_EstimandLabelDelegate BootUserCallBack_EstimandLabel, int groupNumber1, CEngine ce)
    {
        CBootstrapAddins* shape = (CBootstrapAddins*)CurrentCallToAddin;
        // The pointer in calls.s2 is called through this exact signature, so the target must take
        // these argument types in this order.
        var matrixOut = (delegate*<XmlElement, int, int, double*, string, string, CEngine.FBootUserCallBack_EstimandLabelDelegate, int, CEngine, int>)arrays->calls.s2;
        matrixOut(node, shape->NRows, shape->NColumns, (double*)matrixAddress, key, "", BootUserCallBack_EstimandLabel, groupNumber1, ce);
    }

    // The built-in bootstrap add-in is the only one.
    internal static unsafe void CleanupAllAddins()
    {
        delete(FirstCallToBootUser);
    }

    // An m x n matrix to the punch file: its title, then its rows (the lower triangle when nbig == -1).
    internal static unsafe void puml(int m, int n, double* x_L, string UntranslatedTitle1, string UntranslatedTitle2, int nbig, ref List<ZenraraVariable> labr_L, ref List<ZenraraVariable> labc_L, int a9, int a10, int a11, CEngine ce)
    {
        StringBuilder sb = new StringBuilder(rr.xr(UntranslatedTitle1));
        if (UntranslatedTitle2.Length > 0)
        {
            sb.Append(" - ").Append(rr.xr(UntranslatedTitle2));
        }
        sb.Append('\n');
        for (int i = 0; i < m; i++)
        {
            // When nbig is -1, x_L is packed lower by rows, so row i holds i + 1 values. For
            // example, element (2, 1) is at 3 + 1 = 4.
            int nj = nbig == -1 ? i + 1 : n;
            for (int j = 0; j < nj; j++)
            {
                double v = nbig == -1 ? x_L[(i + 1) * i / 2 + j] : x_L[i * n + j];
                // Round-trip format and invariant culture keep '.' as the decimal point and let
                // the value be read back exactly.
                sb.Append(j > 0 ? "\t" : "").Append(v.ToString("R", CultureInfo.InvariantCulture));
            }
            sb.Append('\n');
        }
        punch_write(sb.ToString(), ce);
    }

    // Reads the next nvars doubles of the KUCI file.
    internal static unsafe void kuci_read(_iobuf* fp, int nvars, double* x, XmlOutputter xo)
    {
        // Each double takes 8 bytes, so a record is nvars * 8 bytes.
        byte[] b = new byte[nvars * 8];
        int got = 0, k;
        // Read may return fewer bytes than asked; keep reading until the record is full or it
        // returns 0 at end of file.
        while (got < b.Length && (k = FileOf(fp).Read(b, got, b.Length - got)) > 0)
        {
            got += k;
        }
        // A partial record at end of file is an error, not a short read.
        if (got < b.Length)
        {
            throw new QError(2, rr.xr("11804_The file of bootstrap estimates cannot be read."), xo);
        }
        for (int i = 0; i < nvars; i++)
        {
            // BitConverter uses machine byte order, the same order kuci_write uses.
            x[i] = BitConverter.ToDouble(b, i * 8);
        }
    }

    // Writes nvars doubles at the current position of the KUCI file.
    internal static unsafe void kuci_write(_iobuf* fp, int nvars, double* x)
    {
        byte[] b = new byte[nvars * 8];
        for (int i = 0; i < nvars; i++)
        {
            BitConverter.GetBytes(x[i]).CopyTo(b, i * 8);
        }
        FileOf(fp).Write(b, 0, b.Length);
    }

    // The wmi == 2 twin of permute0: the weight matrix (packed, order (n+1)n/2) of the moments,
    // whose rows and columns are pairs of variables, remapped through the 0-based map.
    internal static unsafe void permute_adf_weight(double* weight, double* weight_p, int* maptemp, int nobsvm, XmlOutputter xo)
    {
        // ns is the number of moments; the weight matrix has (ns + 1) * ns / 2 packed entries.
        int ns = (nobsvm + 1) * nobsvm / 2;
        int* pair = (int*)malloc((uint)(ns * 4));
        int i, j, k = 0;
        for (i = 0; i < nobsvm; i++)
        {
            for (j = 0; j <= i; j++)
            {
                // Max and min put the pair into lower-triangle order before it is packed.
                int a = Math.Max(maptemp[i], maptemp[j]), b = Math.Min(maptemp[i], maptemp[j]);
                // pair[k] is the packed index that moment k had before remapping. For example,
                // nobsvm = 2 with map {1, 0} gives pair = {2, 1, 0}.
                pair[k++] = (a + 1) * a / 2 + b;
            }
        }
        k = 0;
        for (i = 0; i < ns; i++)
        {
            for (j = 0; j <= i; j++)
            {
                int a = Math.Max(pair[i], pair[j]), b = Math.Min(pair[i], pair[j]);
                // Each entry is fetched by the remapped row and column moments, again in
                // lower-triangle order.
                weight[k++] = weight_p[(a + 1) * a / 2 + b];
            }
        }
        free(pair);
    }

    // Normal theory covariances of the sample covariances: s_ik s_jl + s_il s_jk, over pairs (packed).
    internal static unsafe void normal_theory_covcov(int* ipick, double** x, int nvariables, int ncases, double* original_covar, double* original_means, double* covcov)
    {
        int i, j, k, l, ls = 0;
        for (i = 0; i < nvariables; i++)
        {
            for (j = 0; j <= i; j++)
            {
                for (k = 0; k <= i; k++)
                {
                    // Pairs (k, l) run up to (i, j) in packed order, so covcov is the packed lower
                    // triangle over moments. For example, p = 2 gives 3 moments and 6 entries.
                    for (l = 0; l <= (k == i ? j : k); l++)
                    {
                        covcov[ls++] = CovFromMom(0, original_covar, i + 1, k + 1) * CovFromMom(0, original_covar, j + 1, l + 1)
                            + CovFromMom(0, original_covar, i + 1, l + 1) * CovFromMom(0, original_covar, j + 1, k + 1);
                    }
                }
            }
        }
    }

    // Elliptical theory: (1 + kappa)(s_ik s_jl + s_il s_jk) + kappa s_ij s_kl, with Mardia's
    // kurtosis b2 of the ipick-weighted cases giving kappa = b2 / (p (p + 2)) - 1.
    internal static unsafe void elliptical_theory_covcov(int* ipick, double** x, int nvariables, int ncases, double* original_covar, int type_of_cov, double* covcov, int* ind, CEngine ce)
    {
        int p = nvariables, h = (p + 1) * p / 2, i, j, k, l, ls = 0, kbad = 0;
        // One block holds cov (h), inv (h), means (p), d (p) and z (p + 1).
        double* cov = (double*)malloc((uint)((2 * h + 3 * p + 1) * 8));
        double* inv = cov + h, means = inv + h, d = means + p, z = d + p;
        double det, b2 = 0.0, n = 0.0;
        product_moment_covariance(ipick, x, p, ncases, cov, means);
        // A nonzero kbad skips the kurtosis loop and sets kappa to 0, which leaves the normal
        // theory values unchanged.
        chvers(p, cov, inv, z, &det, 1E-300, &kbad);
        *ind = kbad;
        for (k = 0; k < ncases && kbad == 0; k++)
        {
            double q = 0.0;
            for (i = 0; i < p; i++)
            {
                d[i] = x[i][k] - means[i];
            }
            for (i = 0; i < p; i++)
            {
                for (j = 0; j < p; j++)
                {
                    q += d[i] * CovFromMom(0, inv, i + 1, j + 1) * d[j];
                }
            }
            // ipick[k] counts case k that many times. q is its squared Mahalanobis distance, and
            // b2 sums q squared.
            b2 += ipick[k] * q * q;
            n += ipick[k];
        }
        // For normal data the mean of q squared is p (p + 2), which makes kappa 0. For example, p
        // = 2 gives 8.
        double kappa = kbad == 0 ? b2 / n / (p * (p + 2.0)) - 1.0 : 0.0;
        // The loop below scales these normal theory values in place, so it must visit entries in
        // the same order as normal_theory_covcov.
        normal_theory_covcov(ipick, x, p, ncases, original_covar, null, covcov);
        for (i = 0; i < p; i++)
        {
            for (j = 0; j <= i; j++)
            {
                for (k = 0; k <= i; k++)
                {
                    for (l = 0; l <= (k == i ? j : k); l++)
                    {
                        covcov[ls] = (1.0 + kappa) * covcov[ls] + kappa * CovFromMom(0, original_covar, i + 1, j + 1) * CovFromMom(0, original_covar, k + 1, l + 1);
                        ls++;
                    }
                }
            }
        }
        free(cov);
    }
}
