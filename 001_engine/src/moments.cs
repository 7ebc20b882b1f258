/*
 * Helpers for a modelling engine that work mostly on symmetric matrices stored as packed lower
 * triangles, where element (r, c) with r ≥ c sits at (r+1)r/2 + c, counting from 0. Moment
 * matrices with a leading constant row are converted to and from means and covariances. Scaled
 * parameter vectors are mapped to actual values around the objective callback. Eigenvalues and
 * histograms are written through the XmlOutputter's packager. The CEngine instance holds the
 * shared state: the linked lists of groups and models, the current group that matrix printing
 * reads labels from, and work buffers. A histogram must go through histogram_init, then
 * histogram_add, then histogram_show, and mkscal must fill the scale vector before scalit, unscit
 * or fctgr_scaled use it.
 */
using System;
using ClassLibrary1;
using PXMLPackager3;
using System.Xml;

internal partial class Module1
{
    /// <summary>
    /// Maps a moment source (sri) and a kind (ccm) to a matrix name, comparing both
    /// case-insensitively. Sample uses MatrixNames 13 to 15, Implied uses 10 to 12, and Implied
    /// (for all variables) uses 7 to 9, each in the order covariances, correlations, means.
    /// Residual and the three Bootstrap sources return fixed prefixed strings. An unmatched value
    /// of either argument yields the empty string.
    /// </summary>
    internal static string wsTypeOfMoments(string sri, string ccm)
    {
        string result;
        if (string.Equals(sri, "Sample", StringComparison.OrdinalIgnoreCase))
        {
            if (string.Equals(ccm, "Covariances", StringComparison.OrdinalIgnoreCase))
            {
                result = CEngine.MatrixNames[13];
            }
            else if (string.Equals(ccm, "Correlations", StringComparison.OrdinalIgnoreCase))
            {
                result = CEngine.MatrixNames[14];
            }
            else if (string.Equals(ccm, "Means", StringComparison.OrdinalIgnoreCase))
            {
                result = CEngine.MatrixNames[15];
            }
            else
            {
                result = "";
            }
        }
        else if (string.Equals(sri, "Residual", StringComparison.OrdinalIgnoreCase))
        {
            if (string.Equals(ccm, "Covariances", StringComparison.OrdinalIgnoreCase))
            {
                result = "614_Residual Covariances";
            }
            else if (string.Equals(ccm, "Correlations", StringComparison.OrdinalIgnoreCase))
            {
                result = "615_Residual Correlations";
            }
            else if (string.Equals(ccm, "Means", StringComparison.OrdinalIgnoreCase))
            {
                result = "616_Residual Means";
            }
            else
            {
                result = "";
            }
        }
        else if (string.Equals(sri, "Implied", StringComparison.OrdinalIgnoreCase))
        {
            if (string.Equals(ccm, "Covariances", StringComparison.OrdinalIgnoreCase))
            {
                result = CEngine.MatrixNames[10];
            }
            else if (string.Equals(ccm, "Correlations", StringComparison.OrdinalIgnoreCase))
            {
                result = CEngine.MatrixNames[11];
            }
            else if (string.Equals(ccm, "Means", StringComparison.OrdinalIgnoreCase))
            {
                result = CEngine.MatrixNames[12];
            }
            else
            {
                result = "";
            }
        }
        else if (string.Equals(sri, "Implied (for all variables)", StringComparison.OrdinalIgnoreCase))
        {
            if (string.Equals(ccm, "Covariances", StringComparison.OrdinalIgnoreCase))
            {
                result = CEngine.MatrixNames[7];
            }
            else if (string.Equals(ccm, "Correlations", StringComparison.OrdinalIgnoreCase))
            {
                result = CEngine.MatrixNames[8];
            }
            else if (string.Equals(ccm, "Means", StringComparison.OrdinalIgnoreCase))
            {
                result = CEngine.MatrixNames[9];
            }
            else
            {
                result = "";
            }
        }
        else if (string.Equals(sri, "Bootstrap Implied", StringComparison.OrdinalIgnoreCase))
        {
            if (string.Equals(ccm, "Covariances", StringComparison.OrdinalIgnoreCase))
            {
                result = "620_Bootstrap Implied Covariances";
            }
            else if (string.Equals(ccm, "Correlations", StringComparison.OrdinalIgnoreCase))
            {
                result = "621_Bootstrap Implied Correlations";
            }
            else if (string.Equals(ccm, "Means", StringComparison.OrdinalIgnoreCase))
            {
                result = "622_Bootstrap Implied Means";
            }
            else
            {
                result = "";
            }
        }
        else if (string.Equals(sri, "Bootstrap Sample", StringComparison.OrdinalIgnoreCase))
        {
            if (string.Equals(ccm, "Covariances", StringComparison.OrdinalIgnoreCase))
            {
                result = "623_Bootstrap Sample Covariances";
            }
            else if (string.Equals(ccm, "Correlations", StringComparison.OrdinalIgnoreCase))
            {
                result = "624_Bootstrap Sample Correlations";
            }
            else if (string.Equals(ccm, "Means", StringComparison.OrdinalIgnoreCase))
            {
                result = "625_Bootstrap Sample Means";
            }
            else
            {
                result = "";
            }
        }
        else if (string.Equals(sri, "Bootstrap Implied (for all variables)", StringComparison.OrdinalIgnoreCase))
        {
            if (string.Equals(ccm, "Covariances", StringComparison.OrdinalIgnoreCase))
            {
                result = "626_Bootstrap Implied (for all variables) Covariances";
            }
            else if (string.Equals(ccm, "Correlations", StringComparison.OrdinalIgnoreCase))
            {
                result = "627_Bootstrap Implied (for all variables) Correlations";
            }
            else if (string.Equals(ccm, "Means", StringComparison.OrdinalIgnoreCase))
            {
                result = "628_Bootstrap Implied (for all variables) Means";
            }
            else
            {
                result = "";
            }
        }
        else
        {
            result = "";
        }
        return result;
    }
    /// <summary>
    /// Adds itarg to the 1-based target list in iwork_L, with its value targ in work_L, unless it
    /// is already there. Two ranges are searched: positions ndone through nsigma, and positions 1
    /// through *nleft. A hit in either returns without any change. Otherwise *nleft grows by one
    /// and the pair is stored at the new last position, so both arrays need room for it.
    /// </summary>
    unsafe static internal void append_new_target(int nsigma, int* nleft, int ndone, int* iwork_L, double* work_L, int itarg, double targ)
    {
        int i;
        for (i = ndone; i <= nsigma; i++)
        {
            if (iwork_L[i - 1] == itarg)
            {
                return;
            }
        }
        for (i = 1; i <= *nleft; i++)
        {
            if (iwork_L[i - 1] == itarg)
            {
                return;
            }
        }
        *nleft = *nleft + 1;
        iwork_L[*nleft - 1] = itarg;
        work_L[*nleft - 1] = targ;
    }
    unsafe static internal void mom_to_means_variances(double* scov_L, int ns, double* wmeans_L, double* work_L, System.Collections.Generic.List<ZenraraVariable> vnam_L)
    {
        int i;
        int k;
        int m;
        // A first variable named "%" marks scov as a packed moment matrix whose row and column 1
        // belong to that constant. In it, entry (i,1) holds a mean and (i,i) holds a raw second
        // moment.
        if (vnam_L[0].sname() == "%")
        {
            k = 1;
            for (i = 2; i <= ns; i++)
            {
                // k tracks the 1-based packed index of the previous diagonal; m = k + 1 is column
                // 1 of row i, and k + i is the new diagonal. For ns = 3, row 2 uses m = 2, k = 3
                // and row 3 uses m = 4, k = 6.
                m = k + 1;
                k = k + i;
                wmeans_L[i - 1] = scov_L[m - 1];
                // The variance is the raw second moment minus the squared mean.
                work_L[i - 1] = scov_L[k - 1] - scov_L[m - 1] * scov_L[m - 1];
            }
            // The constant's own slot gets mean 0 and variance 1.
            wmeans_L[0] = 0.0;
            work_L[0] = 1.0;
        }
        else
        {
            // Without the constant, scov is a plain packed covariance matrix. Only the diagonals
            // at packed positions 1, 3, 6, ... are copied, and wmeans_L is left untouched.
            k = 0;
            for (i = 1; i <= ns; i++)
            {
                k = k + i;
                work_L[i - 1] = scov_L[k - 1];
            }
        }
    }
    unsafe static internal void EigenvaluesOut(XmlElement ParentNode, int n, double* s, bool bStandardized, XmlOutputter xo)
    {
        XmlElement lineNode = null;
        CXMLPackager3 packager = xo.packager;
        int i;
        int helpId;
        // s is an n×n symmetric matrix in packed form, n(n+1)/2 doubles of 8 bytes each. It is
        // copied first, so eigenvalues works on scratch memory rather than on the caller's s.
        uint packedSize = (uint)(n * (n + 1) / 2 * 8);
        double* packed_L = (double*)malloc(packedSize);
        double* eigen_L = (double*)malloc((uint)(n * 8));
        double* work1_L = (double*)malloc((uint)(n * 8));
        double* work2_L = (double*)malloc((uint)(n * 8));
        double* work3_L = (double*)malloc((uint)(n * 8));
        double* work4_L = (double*)malloc((uint)(n * 8));
        memmove(packed_L, s, packedSize);
        eigenvalues(n, packed_L, eigen_L, work1_L, work2_L, work3_L, work4_L);
        // The condition number is the last entry over the first, which reads eigen_L as ascending.
        // It is printed only when the first entry is positive, so there is no division by zero and
        // no negative ratio.
        if (eigen_L[0] > 0.0)
        {
            lineNode = packager.AddLine(ParentNode, " ", 0);
            // Standardized and unstandardized output carry different help ids.
            if (bStandardized)
            {
                helpId = 7603;
            }
            else
            {
                helpId = 7604;
            }
            packager.FPrintMacro1(lineNode, rr.xr("45_Condition number = %1"), eigen_L[n - 1] / eigen_L[0], helpId);
            xo.Xml_SpaceVertical(lineNode);
        }
        if (bStandardized)
        {
            helpId = 7601;
        }
        else
        {
            helpId = 7602;
        }
        lineNode = packager.AddLine(ParentNode, rr.xr("40_Eigenvalues"), helpId);
        xo.Xml_SpaceVertical(lineNode);
        lineNode = packager.AddLine(ParentNode, " ", 0);
        // Eigenvalues are written from index n − 1 down to 0, reversing their stored order, all on
        // one line.
        for (i = n - 1; i >= 0; i--)
        {
            packager.FPrintMacro1(lineNode, "  %1", eigen_L[i], 0);
        }
        // Every buffer allocated above is released before returning.
        free(eigen_L);
        free(packed_L);
        free(work1_L);
        free(work2_L);
        free(work3_L);
        free(work4_L);
    }
    /// <summary>
    /// Splits a packed n×n moment matrix s1_L, whose first row and column are a constant, into n −
    /// 1 means in xmean_L and a packed (n−1)×(n−1) covariance matrix in s_L. k walks s1_L in packed
    /// order, starting past the constant's own entry, while m walks s_L.
    /// </summary>
    unsafe static internal void mom_to_covmean(int n, double* s1_L, double* xmean_L, double* s_L)
    {
        int row;
        int col;
        int k = 1;
        int m = 0;
        for (row = 2; row <= n; row++)
        {
            for (col = 1; col <= row; col++)
            {
                k = k + 1;
                // Column 1 comes first in each row, so the row's mean is stored before that row's
                // covariances need it. Column means were already stored in earlier rows.
                if (col == 1)
                {
                    xmean_L[row - 2] = s1_L[k - 1];
                }
                else
                {
                    m = m + 1;
                    // For n = 3: xmean[0] = s1[1], s[0] = s1[2] − xmean[0]², xmean[1] = s1[3],
                    // s[1] = s1[4] − xmean[1]·xmean[0], and s[2] = s1[5] − xmean[1]².
                    s_L[m - 1] = s1_L[k - 1] - xmean_L[row - 2] * xmean_L[col - 2];
                }
            }
        }
    }
    /// <summary>
    /// Inverse of mom_to_covmean: the same walk writes the means into column 1 and adds the mean
    /// products back onto the covariances.
    /// </summary>
    unsafe static internal void covmean_to_mom(int n, double* s1_L, double* xmean_L, double* s_L)
    {
        int row;
        int col;
        int k = 1;
        int m = 0;
        // The constant's own second moment is 1.
        s1_L[0] = 1.0;
        for (row = 2; row <= n; row++)
        {
            for (col = 1; col <= row; col++)
            {
                k = k + 1;
                if (col == 1)
                {
                    s1_L[k - 1] = xmean_L[row - 2];
                }
                else
                {
                    m = m + 1;
                    s1_L[k - 1] = s_L[m - 1] + xmean_L[row - 2] * xmean_L[col - 2];
                }
            }
        }
    }
    /// <summary>
    /// Lets an optimiser work in scaled units. x_L arrives divided by scale_L and is multiplied
    /// back to actual values for fctgr_TransformedF. It is then divided again, so the caller gets
    /// its own vector back up to rounding.
    /// </summary>
    unsafe static internal void fctgr_scaled(double* scale_L, int n, double* x_L, double* f, double* g_L, int* ind, CEngine.F_PassValueDelegate passValue, CEngine ce)
    {
        int i;
        int j;
        int k;
        for (i = 0; i < n; i++)
        {
            x_L[i] = scale_L[i] * x_L[i];
        }
        fctgr_TransformedF(n, x_L, f, g_L, ind, passValue, ce);
        for (i = 0; i < n; i++)
        {
            x_L[i] = x_L[i] / scale_L[i];
        }
        // Derivatives are rescaled only when *ind is 0 after the call and glo_iorder is non-zero.
        // By the chain rule, each gradient entry picks up its parameter's scale factor.
        if (*ind == 0 && ce.glo_iorder != 0)
        {
            for (i = 0; i < n; i++)
            {
                g_L[i] = scale_L[i] * g_L[i];
            }
            // Any order other than 0 or 1 also scales the packed second derivatives that follow
            // the n gradient entries in g_L, multiplying entry (i,j) by scale_i·scale_j. k starts
            // at n, so for n = 2 the entries at 1-based positions 3, 4 and 5 are (1,1), (2,1) and
            // (2,2).
            if (ce.glo_iorder != 1)
            {
                k = n;
                for (i = 1; i <= n; i++)
                {
                    for (j = 1; j <= i; j++)
                    {
                        k = k + 1;
                        g_L[k - 1] = scale_L[j - 1] * (scale_L[i - 1] * g_L[k - 1]);
                    }
                }
            }
        }
    }
    unsafe static internal void fctgr_scaled_call(double* scale_L, int n, double* x_L, double* f, double* g_L, int* ind, CEngine.F_PassValueDelegate passValue, CEngine ce)
    {
        fctgr_scaled(scale_L, n, x_L, f, g_L, ind, passValue, ce);
    }
    /// <summary>
    /// Fills scale_L with one factor per parameter. When got[45] is non-zero, every factor is 1.
    /// Otherwise magnitude_scales derives the factors from theta_L, using the engine's fw_w1_L and
    /// fw_w2_L work buffers.
    /// </summary>
    unsafe static internal void mkscal(double* theta_L, double* scale_L, int n, CEngine ce)
    {
        int i;
        bool tooSmall = false;
        if (ce.got[45] != 0)
        {
            for (i = 0; i < n; i++)
            {
                scale_L[i] = 1.0;
            }
        }
        else
        {
            magnitude_scales(theta_L, scale_L, (int*)ce.fw_w1_L, ce.fw_w2_L, ce);
        }
        // If any factor is at or below 1e-14, zero and negatives included, all factors are reset
        // to 1, not just that one. This way scalit and fctgr_scaled never divide by a tiny or zero
        // factor.
        for (i = 0; i < n; i++)
        {
            if (scale_L[i] <= 1e-14)
            {
                tooSmall = true;
                break;
            }
        }
        if (tooSmall)
        {
            for (i = 0; i < n; i++)
            {
                scale_L[i] = 1.0;
            }
        }
    }
    /// <summary>
    /// Converts actual values to scaled ones in place; unscit undoes the conversion up to rounding.
    /// </summary>
    unsafe static internal void scalit(double* sscale_L, double* xx_L, int n)
    {
        int i;
        for (i = 0; i < n; i++)
        {
            xx_L[i] = xx_L[i] / sscale_L[i];
        }
    }
    unsafe static internal void unscit(double* sscale_L, double* xx_L, int n)
    {
        int i;
        for (i = 0; i < n; i++)
        {
            xx_L[i] = sscale_L[i] * xx_L[i];
        }
    }
    /// <summary>
    /// Returns whether s is in the engine's stringSpecial1 collection.
    /// </summary>
    static internal bool SpecialContains(string s, CEngine ce)
    {
        return ce.stringSpecial1.Contains(s);
    }

    /// <summary>
    /// Calls Windows GetTempFileNameW with a unique number of 0, so Windows picks a unique name and
    /// creates an empty file under it. FileName must have room for a full path.
    /// </summary>
    unsafe static internal void temp_file_name(char* TempPath, char* FileName, char* Prefix)
    {
        GetTempFileNameW(TempPath, Prefix, 0, FileName);
    }
    /// <summary>
    /// The current group is shared state on ce, and MatrixOut and SymmetricMatrixOut take their
    /// labels from it, so set it before calling them.
    /// </summary>
    internal static void SetExportCurrentGroup(group_record g, CEngine ce)
    {
        ce.currentGroup = g;
    }
    internal static group_record GetExportCurrentGroup(CEngine ce)
    {
        return ce.currentGroup;
    }
    internal static int NumberOfGroups(CEngine ce)
    {
        return ce.glo_ngroup;
    }
    /// <summary>
    /// Prints an NRows×NColumns matrix with the current group's variables as both row and column
    /// labels. It returns 0 in every case.
    /// </summary>
    unsafe internal static int MatrixOut(XmlElement SectionNode, int NRows, int NColumns, double* matrix, string untranslatedTitle1, string untranslatedTitle2, CEngine.FBootUserCallBack_EstimandLabelDelegate BootUserCallBack_EstimandLabel, int groupNumber1, CEngine ce)
    {
        System.Collections.Generic.List<ZenraraVariable> variables = null;
        variables = ce.currentGroup.VariableVector;
        print_matrix(SectionNode, NRows, NColumns, matrix, untranslatedTitle1, untranslatedTitle2, 0, ref variables, ref variables, null, null, 1, BootUserCallBack_EstimandLabel, groupNumber1, ce);
        return 0;
    }
    /// <summary>
    /// Passes n for both dimensions and -1 where MatrixOut passes 0. The same labels array serves
    /// rows and columns.
    /// </summary>
    unsafe internal static int SymmetricMatrixOut(XmlElement SectionNode, int n, double* matrix, string untranslatedTitle1, string untranslatedTitle2, int* labels, CEngine ce)
    {
        System.Collections.Generic.List<ZenraraVariable> variables = null;
        variables = ce.currentGroup.VariableVector;
        print_matrix(SectionNode, n, n, matrix, untranslatedTitle1, untranslatedTitle2, -1, ref variables, ref variables, labels, labels, 1, ce);
        return 0;
    }

    /// <summary>
    /// Walks from ce.first_group along next links to the 1-based GroupNumber; for example,
    /// GroupNumber 3 takes two steps. A number of 1 or less returns the first group without
    /// walking, and a number past the end throws QError.
    /// </summary>
    static internal group_record GroupRecordFromGroupNumber(int GroupNumber, CEngine ce)
    {
        group_record g;
        g = ce.first_group;
        int i = 0;
        int j = GroupNumber - 1;
        if (j > 0)
        {
            while (true)
            {
                g = g.next;
                if (g == null)
                {
                    throw new QError(2, rr.xr("718_There is no such group."), ce.xo);
                }
                i = i + 1;
                if (i >= j)
                {
                    break;
                }
            }
        }
        return g;
    }
    /// <summary>
    /// Builds a QError with a "must be positive" message when Value is zero or negative, but
    /// catches it right here, so nothing propagates to the caller. NaN compares false, so it never
    /// raises the error.
    /// </summary>
    static internal void check_positive(double Value, string Message, CEngine ce)
    {
        try
        {
            if (Value <= 0.0)
            {
                throw new QError(1, su.Macro(rr.xr("671_%1 must be positive."), Message), ce.xo);
            }
        }
        catch (QError) { }
    }

    /// <summary>
    /// Returns trace(ABAB) for symmetric n×n matrices a and b in packed form. Since (AB)ᵀ = BA, the
    /// trace is the sum over i,k of (AB)ik·(BA)ik. Terms with k &lt; i are computed once and
    /// doubled. On the diagonal (BA)ii equals (AB)ii, so those terms are squared. Each entry is an
    /// O(n) sum, so the whole is O(n³).
    /// </summary>
    unsafe static internal double trace_product_squared(double* a, double* b, int n)
    {
        int j;
        int k;
        int i;
        double offDiagonal;
        double diagonal;
        double abik;
        double baik;
        double abii;
        double aValue_L;
        double bValue_L;
        offDiagonal = 0.0;
        diagonal = 0.0;
        for (i = 0; i < n; i++)
        {
            for (k = 0; k < i; k++)
            {
                abik = 0.0;
                for (j = 0; j < n; j++)
                {
                    // Each lookup swaps its indices as needed so that it reads the stored lower
                    // triangle.
                    if (i > j)
                    {
                        aValue_L = a[(i + 1) * i / 2 + j];
                    }
                    else
                    {
                        aValue_L = a[(j + 1) * j / 2 + i];
                    }
                    if (j > k)
                    {
                        bValue_L = b[(j + 1) * j / 2 + k];
                    }
                    else
                    {
                        bValue_L = b[(k + 1) * k / 2 + j];
                    }
                    // After this loop, abik is (AB)ik.
                    abik = bValue_L * aValue_L + abik;
                }
                baik = 0.0;
                for (j = 0; j < n; j++)
                {
                    if (i > j)
                    {
                        bValue_L = b[(i + 1) * i / 2 + j];
                    }
                    else
                    {
                        bValue_L = b[(j + 1) * j / 2 + i];
                    }
                    if (j > k)
                    {
                        aValue_L = a[(j + 1) * j / 2 + k];
                    }
                    else
                    {
                        aValue_L = a[(k + 1) * k / 2 + j];
                    }
                    // After this loop, baik is (BA)ik.
                    baik = aValue_L * bValue_L + baik;
                }
                offDiagonal = baik * abik + offDiagonal;
            }
            abii = 0.0;
            for (k = 0; k < n; k++)
            {
                if (i > k)
                {
                    aValue_L = a[(i + 1) * i / 2 + k];
                }
                else
                {
                    aValue_L = a[(k + 1) * k / 2 + i];
                }
                if (k > i)
                {
                    bValue_L = b[(k + 1) * k / 2 + i];
                }
                else
                {
                    bValue_L = b[(i + 1) * i / 2 + k];
                }
                // After this loop, abii is (AB)ii.
                abii = bValue_L * aValue_L + abii;
            }
            diagonal = abii * abii + diagonal;
        }
        return offDiagonal * 2.0 + diagonal;
    }
    /// <summary>
    /// Resets the running statistics and lays out 15 bins whose centres run evenly from smallest to
    /// top. top is largest, raised where needed to at least smallest + |smallest|·1e-6 and smallest
    /// + 1e-6. This keeps the range from collapsing when largest is not above smallest.
    /// </summary>
    static internal void histogram_init(CHistogram x, double smallest, double largest)
    {
        x.n = 0;
        x.s2 = 0.0;
        x.xbar = 0.0;
        x.d = 0.0;
        double smallish;
        double top;
        double minTopRelative;
        smallish = 1.0E-06;
        double topRelative;
        minTopRelative = Math.Abs(smallest) * smallish + smallest;
        if (largest > minTopRelative)
        {
            topRelative = largest;
        }
        else
        {
            topRelative = minTopRelative;
        }
        double minTopAbsolute;
        minTopAbsolute = smallest + smallish;
        if (topRelative > minTopAbsolute)
        {
            top = topRelative;
        }
        else
        {
            top = minTopAbsolute;
        }
        double delta;
        // There are 14 gaps between 15 centres, and start sits half a step below smallest. For
        // example, smallest = 0 and largest = 14 give step 1, start −0.5 and centres 0 through 14.
        delta = (top - smallest) / (15 - 1);
        x.step = delta;
        x.start = smallest - delta * 0.5;
        int bin;
        bin = 0;
        do
        {
            x.count[bin] = 0;
            bin = bin + 1;
        }
        while (!(bin >= 15));
    }
    /// <summary>
    /// Counts value in its bin and updates the running mean and the sum of squared deviations by
    /// Welford's method. Nothing at all is recorded while step is 0.
    /// </summary>
    static internal void histogram_add(CHistogram x, double value)
    {
        int count;
        double delta;
        double newbar_L;
        double currentBar;
        int bin;
        double step_L;
        step_L = x.step;
        if (step_L != 0.0)
        {
            // Truncation picks the bin, so value is expected inside the range given to
            // histogram_init. top lies 14.5 steps past start and so lands in bin 14.
            bin = (int)((value - x.start) / step_L);
            x.count[bin] = x.count[bin] + 1;
            count = x.n + 1;
            x.n = count;
            if (count == 1)
            {
                x.xbar = value;
                x.d = value;
                x.s2 = 0.0;
            }
            else
            {
                currentBar = x.xbar;
                delta = value - currentBar;
                x.d = delta;
                // For values 2 then 4, the second call gives delta 2, mean 3 and s2 = 2·(4 − 3) =
                // 2.
                newbar_L = delta / count + currentBar;
                x.xbar = newbar_L;
                x.s2 = x.d * (value - newbar_L) + x.s2;
            }
        }
    }

    /// <summary>
    /// Writes a three-column table titled by both strings: a label column, the bin centre and a bar
    /// of stars. Only the titled table is written when no values were added or step is 0.
    /// </summary>
    static internal void histogram_show(XmlElement ParentNode, CHistogram x, string stringTitle1, string stringTitle2, int helptitle, int helpMean, CEngine ce)
    {
        int i;
        int bin;
        int k;
        System.Xml.XmlElement rowNode;
        System.Xml.XmlElement seNode;
        int maxCount;
        int count;
        XmlElement tableNode;
        int roundUp;
        int perStar;
        XmlElement meanNode;
        string title;
        string bar;
        bar = "|*******************************************************";
        title = stringTitle1 + " " + stringTitle2;
        tableNode = (ce.xo.packager.LittleStartTable(ParentNode, 3, title, title, helptitle));
        if (x.n != 0 && x.step != 0.0)
        {
            maxCount = 0;
            k = 0;
            do
            {
                count = x.count[k];
                if (maxCount <= count)
                {
                    maxCount = count;
                }
                k = k + (1);
            }
            while (!(k >= 15));
            // perStar is the count each star stands for, chosen so the tallest bar has at most 20
            // stars. A maxCount of 20 gives 1, 21 gives 2 and 41 gives 3.
            perStar = (maxCount - 1) / 20 + 1;
            bin = 0;
            roundUp = perStar - 1;
            do
            {
                // Counts are rounded up to whole stars and written back into x.count. The raw
                // counts are lost, so later adds or shows work on the scaled values.
                x.count[bin] = (x.count[bin] + roundUp) / perStar;
                bin = bin + (1);
            }
            while (!(bin >= 15));
            rowNode = (ce.xo.packager.StartRow(tableNode, ""));
            ce.xo.packager.Sprint(rowNode, "", 0);
            ce.xo.packager.Sprint(rowNode, "", 0);
            ce.xo.packager.SprintLeft(rowNode, "|--------------------", 0);
            i = 0;
            do
            {
                rowNode = (ce.xo.packager.StartRow(tableNode, ""));
                // Rows 7, 8 and 9 carry the count, the mean and its standard error. The standard
                // error, sqrt(s2 / ((n − 1)n)), is the sample standard deviation over sqrt(n).
                if (i == 7)
                { ce.xo.packager.SprintLeft(rowNode, su.Macro("N = %1", x.n), 7609); }
                else if (i == 8)
                {
                    meanNode = (ce.xo.packager.SprintLeft(rowNode, "", 0));
                    ce.xo.packager.FPrintMacro1(meanNode, rr.xr("46_Mean = %1"), x.xbar, helpMean);
                }
                else if (i == 9)
                {
                    seNode = (ce.xo.packager.SprintLeft(rowNode, "", 0));
                    ce.xo.packager.FPrintMacro1(seNode, rr.xr("47_S. e. = %1"), Math.Sqrt(x.s2 / ((x.n - 1.0) * x.n)), 7610);
                }
                else
                { ce.xo.packager.Sprint(rowNode, "", 0); }
                // The bin centre start + step/2 + i·step equals smallest + i·step.
                ce.xo.packager.FPrint(rowNode, x.start + x.step * 0.5 + i * x.step, 0);
                // The substring keeps the leading bar plus one star per scaled count, using at
                // most 21 of the string's 56 characters.
                ce.xo.packager.SprintLeft(rowNode, bar.Substring(0, (x.count[i]) + 1), 0);
                i = i + (1);
            }
            while (!(i >= 15));
            rowNode = (ce.xo.packager.StartRow(tableNode, ""));
            ce.xo.packager.SprintLeft(rowNode, "", 0);
            ce.xo.packager.SprintLeft(rowNode, "", 0);
            ce.xo.packager.SprintLeft(rowNode, "|--------------------", 0);
        }
    }

    /// <summary>
    /// Reads a covariance from a packed matrix, ordering the indices so that j ≥ i. With needmo
    /// non-zero, mom is a moment matrix whose 0th row and column are the constant, with variables
    /// numbered from 1. The result is the raw moment minus the product of both means from column 0;
    /// for example, ii = 2 and jj = 1 give mom[4] − mom[1]·mom[3]. Otherwise mom is a plain
    /// covariance matrix with 1-based indices.
    /// </summary>
    unsafe static internal double CovFromMom(int needmo, double* mom, int ii, int jj)
    {
        int i;
        int j;
        if (ii > jj)
        {
            j = ii;
            i = jj;
        }
        else
        {
            j = jj;
            i = ii;
        }
        if (needmo != 0)
        {
            int k = (j + 1) * j / 2;
            return mom[k + i] - mom[(i + 1) * i / 2] * mom[k];
        }
        return mom[(j - 1) * j / 2 + i - 1];
    }

    /// <summary>
    /// Reads the mean from column 0 of a moment matrix. A plain covariance matrix holds no means,
    /// so 0 is returned.
    /// </summary>
    unsafe static internal double MeanFromMom(int needmo, double* mom, int i)
    {
        if (needmo != 0)
        {
            return mom[(i + 1) * i / 2];
        }
        return 0.0;
    }
    /// <summary>
    /// Sends group g's moments through passValue: kind 1 for each lower-triangle covariance (j, i),
    /// and, when needmo is set, kind 2 for each mean with its index given twice. With needmo set,
    /// nobsvm counts the constant too, so only n − 1 variables are passed. A null passValue sends
    /// nothing.
    /// </summary>
    unsafe static internal void pass_moments(double* s, group_record g, int GroupNumber, CEngine.F_PassValueDelegate passValue)
    {
        if (passValue != null)
        {
            int j;
            int i;
            double value;
            int n;
            n = g.nobsvm;
            int needmo;
            needmo = g.needmo;
            if (needmo != 0)
            {
                for (j = 1; j <= n - 1; j++)
                {
                    for (i = 1; i <= j; i++)
                    {
                        value = CovFromMom(needmo, s, j, i);
                        passValue(1, GroupNumber, j, i, value);
                    }
                }
                for (i = 1; i <= n - 1; i++)
                {
                    value = MeanFromMom(needmo, s, i);
                    passValue(2, GroupNumber, i, i, value);
                }
            }
            else
            {
                for (j = 1; j <= n; j++)
                {
                    for (i = 1; i <= j; i++)
                    {
                        value = CovFromMom(0, s, j, i);
                        passValue(1, GroupNumber, j, i, value);
                    }
                }
            }
        }
    }
    unsafe static internal int dde_in_use(CEngine ce)
    {
        return ce.use_dde;
    }
    /// <summary>
    /// Only when DDE is on, finds agroup's 1-based position in the group list by reference and
    /// passes its moments under that number. A group absent from the list sends nothing.
    /// </summary>
    unsafe static internal void interact_show_sig(double* sig, group_record agroup, CEngine.F_PassValueDelegate passValue, CEngine ce)
    {
        if (dde_in_use(ce) != 0)
        {
            group_record g;
            int GroupNumber;
            GroupNumber = 0;
            g = ce.first_group;
            while (g != null)
            {
                GroupNumber = GroupNumber + 1;
                if (object.ReferenceEquals(g, agroup))
                {
                    pass_moments(sig, g, GroupNumber, passValue);
                    break;
                }
                g = g.next;
            }
        }
    }

    static internal void interact_send_parametermap(CEngine ce)
    {
        return;
    }

    static internal void StartDebuggingHeap()
    {
    }

    static internal void set_windows_kbd_stop(int k)
    {
        KbdStopRequest = k;
    }

    /// <summary>
    /// Requests size + 5 slots of two bytes each, so size 10 asks for 30 bytes. A count that does
    /// not fit a non-negative int, such as size below −5 or an overflowing sum, is capped at
    /// uint.MaxValue bytes. The struct records size itself, not the padded count, and a is
    /// returned.
    /// </summary>
    unsafe static internal CHugeBuffer* huge_buffer_create(CHugeBuffer* a, int size)
    {
        uint bytes;
        int count;
        count = size + 5;
        if ((uint)count <= 2147483647u)
        {
            bytes = (uint)count << 1;
        }
        else
        {
            bytes = uint.MaxValue;
        }
        a->p = heap_alloc(bytes);
        a->size = size;
        return a;
    }
    /// <summary>
    /// Frees only the block; a-&gt;p and a-&gt;size keep their old values.
    /// </summary>
    unsafe static internal void huge_buffer_free(CHugeBuffer* a)
    {
        heap_free(a->p);
    }
    /// <summary>
    /// Searches the engine's model list linearly and case-insensitively. With duplicate names the
    /// earliest model wins, and null means no match.
    /// </summary>
    static internal model model_find(string name, CEngine ce)
    {
        model m;
        m = ce.first_model;
        while (m != null)
        {
            if (string.Equals(m.name, name, StringComparison.OrdinalIgnoreCase))
            {
                return m;
            }
            m = m.next;
        }
        return null;
    }

    /// <summary>
    /// Appends a new constraint at the tail of m's list, keeping first_constraint and
    /// last_constraint in step. An empty list gets the new constraint as both.
    /// </summary>
    static internal constraint constraint_create(model m)
    {
        constraint c;
        c = new constraint();
        c.next = null;
        constraint last_constraint = m.last_constraint;
        if (last_constraint == null)
        {
            m.last_constraint = c;
            m.first_constraint = c;
        }
        else
        {
            last_constraint.next = c;
            m.last_constraint = c;
        }
        return c;
    }

    static internal void rmsr_gfi_initialize(model m)
    {
        m.rmsr_n = 0.0;
        m.rmsr_d = 0.0;
        m.gfi_n = 0.0;
        m.gfi_d = 0.0;
    }
    static internal void noncentrality_reset(model m)
    {
        m.NoncentralityHasBeenAttempted = 0;
    }
    /// <summary>
    /// Appends a model to ce's list with an index one past the last model's, or 0 for the first,
    /// without checking for an existing name. The model starts with probability double.MinValue,
    /// nparams −1, f 0, is_defined 0, zeroed rmsr and gfi sums and noncentrality not attempted.
    /// </summary>
    unsafe static internal model model_create(string name, CEngine ce)
    {
        model m;
        model last_model;
        m = new model();
        m.next = null;
        m.first_constraint = null;
        m.last_constraint = null;
        last_model = ce.last_model;
        if (last_model == null)
        {
            m.index = 0;
            ce.last_model = m;
            ce.first_model = m;
        }
        else
        {
            m.index = last_model.index + 1;
            ce.last_model.next = m;
            ce.last_model = m;
        }
        m.name = string.Copy(name);
        rmsr_gfi_initialize(m);
        m.probability = double.MinValue;
        m.nparams = -1;
        m.f = 0.0;
        m.is_defined = 0;
        // Allocates room for NAddinFitMeasures doubles of 8 bytes each; this code does not fill
        // them.
        m.AddinFitMeasures = (double*)malloc((uint)(NAddinFitMeasures << 3));
        noncentrality_reset(m);
        return m;
    }
    /// <summary>
    /// Returns the existing model with a case-insensitive name match, or appends a new one.
    /// </summary>
    static internal model model_find_or_create(string name, CEngine ce)
    {
        model m;
        m = model_find(name, ce);
        if (m == null)
        {
            m = model_create(name, ce);
        }
        return m;
    }
    /// <summary>
    /// Removes, in place, leading and trailing blanks (space or tab) and any blanks around '=',
    /// leaving other inner blanks alone. p reads and buf writes, and buf never moves past p. For
    /// example, "  x  =  1  " becomes "x=1".
    /// </summary>
    unsafe static internal void trim_blanks_around_equals(char* s)
    {
        char c;
        char* buf;
        char* p;
        bool skip;
        buf = s;
        p = s;
        // An empty string skips the loop and only has its terminator rewritten.
        if (*s != '\0')
        {
            do
            {
                c = *p;
                skip = false;
                if (c == ' ' || c == '\t')
                {
                    // Nothing has been written yet, so this is a leading blank.
                    if (buf == s)
                    {
                        skip = true;
                    }
                    else
                    {
                        char next = p[1];
                        // A blank just before the end or before '=', or right after a written '=',
                        // is dropped, and any blanks already written just before it are backed
                        // over. In "a  =", the first blank is written and then removed when the
                        // second one sees '='.
                        if (next == '\0' || next == '=' || buf[-1] == '=')
                        {
                            do
                            {
                                char previous = buf[-1];
                                if (previous != ' ' && previous != '\t')
                                {
                                    break;
                                }
                                buf = buf - 1;
                            }
                            while (buf != s);
                            skip = true;
                        }
                    }
                }
                if (!skip)
                {
                    *buf = c;
                    buf = buf + 1;
                }
                p = p + 1;
            }
            while (*p != '\0');
        }
        *buf = '\0';
    }
}
