/*
 * Supports a model-fitting engine with bootstrap tallies and significance levels, permutation of
 * packed moment matrices, parameter counts and summaries, fit discrepancies, file-path helpers and
 * thin wrappers over a statistics-file reader. boot_tail_counts reads a sample estimate and n
 * replicate vectors from a file and fills per-parameter counts relative to the sample value and to
 * zero. boot_zero_tail_share turns those counts into tail shares, which boot_pc_significance and
 * boot_bc_significance double into two-sided levels. sumpat and sumcov accumulate counts into
 * ce.isumf, which parameter_summary_row later prints. Most routines take 1-based indices into
 * 0-based arrays and packed lower triangles stored row by row.
 */
using System;
using System.Runtime.InteropServices;
using ClassLibrary1;

partial class Module1
{
// Subroutine
    internal unsafe static void boot_tail_counts(_iobuf* fp, int KuciFilePosition, int n, int nvars, double* sample_est, int* nbelow, int* nabove, int* nbelow0, int* nabove0, double* pwork, double* pja0, double* pjb0, int* nabovepja0, int* nbelowpjb0, int* ntiespja0, int* ntiespjb0, int* nties0, double* maxdev, XmlOutputter xo)
    {
        // Origin 0 seeks from the start of the file. The first record read there is the sample
        // estimate, and the n replicate records that follow are read one by one into pwork.
        fseek(fp, KuciFilePosition, 0);
        Module1.kuci_read(fp, nvars, sample_est, xo);
        {
            // Resets every per-parameter accumulator, since the loop below only increments them or
            // raises and lowers the bounds.
            int outer = 1;
            int outer_last = nvars;
            int outer_step = 1;
            while ((outer_step > 0 && outer <= outer_last) || (outer_step < 0 && outer >= outer_last))
            {
                int i = outer;
                {
                    nabove[i - 1] = 0;
                    nbelow[i - 1] = 0;
                    nbelow0[i - 1] = 0;
                    nabove0[i - 1] = 0;
                }
                {
                    // The ±1.7E+307 sentinels let the first nonnegative replicate replace pja0 and
                    // the first nonpositive one replace pjb0.
                    pja0[i - 1] = +1.7E+307;
                    pjb0[i - 1] = -1.7E+307;
                    nabovepja0[i - 1] = 0;
                    nbelowpjb0[i - 1] = 0;
                    ntiespja0[i - 1] = 0;
                    ntiespjb0[i - 1] = 0;
                    nties0[i - 1] = 0;
                    maxdev[i - 1] = 0e0;
                }
                outer += outer_step;
            }
        }
        {
            int outer = 1;
            int outer_last = n;
            int outer_step = 1;
            while ((outer_step > 0 && outer <= outer_last) || (outer_step < 0 && outer >= outer_last))
            {
                int replicate = outer;
                {
                    Module1.kuci_read(fp, nvars, pwork, xo);
                    {
                        int inner = 1;
                        int inner_last = nvars;
                        int inner_step = 1;
                        while ((inner_step > 0 && inner <= inner_last) || (inner_step < 0 && inner >= inner_last))
                        {
                            int i = inner;
                            {
                                // maxdev ends as the largest absolute gap between any replicate
                                // and the sample estimate.
                                double deviate = pwork[i - 1] - sample_est[i - 1];
                                if (System.Math.Abs(deviate) > maxdev[i - 1])
                                    maxdev[i - 1] = System.Math.Abs(deviate);
                                // A replicate equal to the sample estimate counts in both nbelow
                                // and nabove, so their sum can exceed n.
                                if (pwork[i - 1] <= sample_est[i - 1])
                                    nbelow[i - 1]++;
                                if (pwork[i - 1] >= sample_est[i - 1])
                                    nabove[i - 1]++;
                                if (pwork[i - 1] == 0e0)
                                    nties0[i - 1]++;
                                // pjb0 tracks the largest nonpositive replicate seen so far.
                                // Raising it keeps nbelowpjb0 equal to the count of nonpositive
                                // replicates and resets its tie count to 1. Replicates -3, -1, 2,
                                // -1 leave pjb0 = -1, nbelowpjb0 = 3 and ntiespjb0 = 2.
                                if (pwork[i - 1] <= pjb0[i - 1])
                                {
                                    nbelowpjb0[i - 1]++;
                                    nbelow0[i - 1]++;
                                    if (pwork[i - 1] == pjb0[i - 1])
                                        ntiespjb0[i - 1]++;
                                }
                                else if (pwork[i - 1] <= 0e0)
                                {
                                    pjb0[i - 1] = pwork[i - 1];
                                    nbelowpjb0[i - 1]++;
                                    nbelow0[i - 1]++;
                                    ntiespjb0[i - 1] = 1;
                                }
                                // Mirrors the block above: pja0 becomes the smallest nonnegative
                                // replicate and nabovepja0 counts every nonnegative replicate. A
                                // replicate of exactly zero is counted on both sides and in
                                // nties0.
                                if (pwork[i - 1] >= pja0[i - 1])
                                {
                                    nabovepja0[i - 1]++;
                                    nabove0[i - 1]++;
                                    if (pwork[i - 1] == pja0[i - 1])
                                        ntiespja0[i - 1]++;
                                }
                                else if (pwork[i - 1] >= 0e0)
                                {
                                    pja0[i - 1] = pwork[i - 1];
                                    nabovepja0[i - 1]++;
                                    nabove0[i - 1]++;
                                    ntiespja0[i - 1] = 1;
                                }
                            }
                            inner += inner_step;
                        }
                    }
                }
                outer += outer_step;
            }
        }
    }

    /// <summary>
    /// Linear interpolation where the n values are positions and the x values are the quantities
    /// returned. If ntarg equals n1 the result is x1, and if it equals n2 the result is x2.
    /// </summary>
    internal static double interpolate(double x1, double n1, double x2, double n2, double ntarg)
    {
        /* C ========================== INTERPOLAR ======= 11 UGRM 2003 ==== */
        return (ntarg - n1) / (n2 - n1) * (x2 - x1) + x1;
    }

// Subroutine
    internal unsafe static void boot_bc_tails(double pbelow, double confidence, double* pleft, double* pright, XmlOutputter xo)
    {
        // With confidence 90, dev is the negated normdev1 of 0.05. Both interval ends are shifted
        // by twice normdev1 of the share below the sample estimate.
        double mean = normdev1(pbelow, xo) * 2.0, dev = -normdev1((100.0 - confidence) * .005, xo);
        *pleft = darea(mean - dev);
        *pright = 1.0 - darea(mean + dev);
    }

// Subroutine
    internal unsafe static void boot_pc_tails(double confidence, double* pleft, double* pright)
    {
/* C ===================================================== 4 JUN 1992 == */
        *pleft = *pright = (100.0 - confidence) * 0.005 + 1e-12;
    }

    /// <summary>
    /// Estimates the share of replicates lying at or below zero. With a replicate at exactly zero
    /// the raw count is used. With nothing on the near side, the share tied at the closest far-side
    /// value is used. Otherwise the count at zero is interpolated between the far-side count at
    /// pja0 and nbelowpjb0 at pjb0.
    /// </summary>
    internal static double boot_zero_tail_share(int n, int nties0, int nbelow0, int nabovepja0, int ntiespja0, double pja0, int nbelowpjb0, double pjb0)
    {
        double p;
        // Interpolation example: n = 100, pja0 = 0.5, nabovepja0 = 60 with one tie gives a count
        // of 41 at 0.5. With pjb0 = -0.5 and nbelowpjb0 = 40, the count at zero is 40.5 and p =
        // 0.405.
        if (nties0 > 0) /* That is, there is a dedicated 0 on the x-axis */
            p = nbelow0 / Convert.ToDouble(n);
        else if (nbelow0 == 0) /* i.e. no var's to the left of zero */
            p = (n - nabovepja0 + ntiespja0) / Convert.ToDouble(n);
        else if (nbelowpjb0 == 0)
            p = nbelow0 / Convert.ToDouble(n);
        else
            p = interpolate(n - nabovepja0 + ntiespja0, pja0, nbelowpjb0, pjb0, 0) / n;
        return p;
    }

    internal static double boot_pc_significance(int nbelow0, int nabove0, double pja0, double pjb0, int nabovepja0, int nbelowpjb0, int ntiespja0, int ntiespjb0, int nties0, int n)
    {
        double tpar, ppa, ppb, pparb;
        // First call: share of replicates on the low side of zero.
        ppa = boot_zero_tail_share(n, nties0, nbelow0, nabovepja0, ntiespja0, pja0, nbelowpjb0, pjb0);
        // Swapping the below and above arguments makes the same routine return the share on the
        // high side of zero.
        pparb = boot_zero_tail_share(n, nties0, nabove0, nbelowpjb0, ntiespjb0, pjb0, nabovepja0, pja0);
        ppb = ppa < pparb ? ppa : pparb;
        tpar = ppb * 2;
        if (tpar > 1)
            ppa = 1.0;
        else
            ppa = tpar;
        // A level that reaches or is capped at 1 is returned as 1.7E+307 rather than 1.
        if (ppa == 1)
            ppa = 1.7E+307;
        return ppa;
    }

    internal static double boot_bc_significance(int nbelow, int nbelow0, int nabove0, double pja0, double pjb0, int nabovepja0, int nbelowpjb0, int ntiespja0, int ntiespjb0, int nties0, int n, XmlOutputter xo)
    {
/* C======================================================== 23 OCT 2003 == */
        double dpar, ppa, ppb, ppbar;
        double xpar;
        // nbelow counts replicates at or below the sample estimate, including ties, and feeds the
        // bias adjustment applied to both tail shares.
        xpar = normdev1((double)nbelow / (double)n, xo);
        ppb = boot_zero_tail_share(n, nties0, nbelow0, nabovepja0, ntiespja0, pja0, nbelowpjb0, pjb0);
        ppbar = boot_zero_tail_share(n, nties0, nabove0, nbelowpjb0, ntiespjb0, pjb0, nabovepja0, pja0);
        // Only shares strictly between 0 and 1 are adjusted; shares of exactly 0 or 1 pass through
        // unchanged. The upper share uses the opposite sign of 2*xpar.
        if (0 < ppb && ppb < 1)
            ppb = 1.0 - darea(xpar * 2 - normdev1(ppb, xo));
        if (0 < ppbar && ppbar < 1)
            ppbar = 1.0 - darea(xpar * -2 - normdev1(ppbar, xo));
        ppa = ppb < ppbar ? ppb : ppbar;
        dpar = ppa * 2;
        if (dpar > 1)
            xpar = 1.0;
        else
            xpar = dpar;
        // As in the percentile version, the smaller share is doubled, capped at 1, and 1 is
        // returned as 1.7E+307.
        if (xpar == 1)
            xpar = 1.7E+307;
        return xpar;
    }

// Subroutine
    internal unsafe static void permute0(double* s, double* sorig, int* map, int n)
    {
/* C	Remaps the original S75 matrix (stored as sorig) into new s75.	n is	*/
/* C	the number of observed variables (i.e. nobsvm). 3 Mar 2001  */
        int i, j, k, m;
        int mj, mk;
        int* mptr_map;
        // map holds 0-based source variable numbers, one per target row. Target entry (i,j) is
        // read from source entry (map[i], map[j]), reordered so the larger index is the row. With
        // map = {2,0,1}, s[0] comes from source diagonal 2, at packed index 3*2/2+2 = 5.
        k = 0;
        mptr_map = map;
        for (i = 0; i < n; i++)
        {
            for (j = 0; j <= i; j++)
            {
                mj = *mptr_map;
                mk = map[j];
                if (mj > mk)
                    m = mj;
                else
                    m = mk;
                // Packed lower-triangle offset for row m and column min(mj,mk): m(m+1)/2 plus the
                // column.
                s[k] = sorig[(m + 1) * m / 2 + (mj <= mk ? mj : mk)];
                k++;
            }
            mptr_map = &mptr_map[1];
        }
    }


// Subroutine
    internal unsafe static void permute_moments(int wmi, group_record g, int* maptemp, int nobsvm, CEngine ce)
    {
        // The covariance is always permuted. The weight is permuted the same way when wmi is 1,
        // through permute_adf_weight when wmi is 2, and left alone for any other wmi.
        permute0(g.scov, g.scov_p, maptemp, nobsvm);
        if (wmi == 1)
        {
            permute0(g.weight, g.weight_p, maptemp, nobsvm);
        }
        else if (wmi == 2)
        {
            permute_adf_weight(g.weight, g.weight_p, maptemp, nobsvm, ce.xo);
        }
    }

    /// <summary>
    /// Runs covan with remarks and got[15] switched off, then puts both back. On normal return the
    /// caller sees its own settings unchanged.
    /// </summary>
    internal unsafe static int covan_quiet(double* theta_L, double* f, int* iterations, CEngine.F_PassValueDelegate passValue, CEngine ce)
    {
        int Ind;
        bool hold_remarks;
        int hold_check_admiss;
        hold_remarks = (ce.gShowRemarks);
        ce.gShowRemarks = false;
        hold_check_admiss = ce.got[15];
        ce.got[15] = 0;
        Ind = covan(theta_L, f, 0, iterations, passValue, ce);
        ce.gShowRemarks = hold_remarks;
        ce.got[15] = hold_check_admiss;
        return Ind;
    }


    /// <summary>
    /// Writes nothing unless got[138] is set.
    /// </summary>
    internal static void permutation_detail_result(System.Xml.XmlElement ParentNode,  int ind, double f, int admiss_result, int stability_result, int iterations, CEngine ce)
    {
        PXMLPackager3.CXMLPackager3 packager;
        XmlOutputter xo = ce.xo;
        packager = xo.packager;
        if (ce.got[138] != 0)
        {
            {
                System.Xml.XmlElement e = packager.AddLine(ParentNode, rr.xrMacro2("58_iterations=%1 ind=%2", iterations, ind), 0);
                xo.Xml_SpaceHorizontal(e);
                // F and the admissibility and stability words are written only when ind is 0;
                // otherwise only iterations and ind appear.
                if (ind == 0)
                {
                    packager.FPrintMacro1(e, " F=%1 ", fdisp(f, ce), 0);
                    if (admiss_result != 0)
                        packager.AddPiece(e, "", rr.xr("74_Admissible"), 0);
                    else
                        packager.AddPiece(e, "", rr.xr("75_Inadmissible"), 0);
                    packager.AddPiece(e, "", " ", 0);
                    if (stability_result != 0)
                        packager.AddPiece(e, "", rr.xr("76_Stable"), 0);
                    else
                        packager.AddPiece(e, "", rr.xr("77_Unstable"), 0);
                }
            }
        }
    }


    /// <summary>
    /// Prints the permutation map only when got[138] is set.
    /// </summary>
    internal unsafe static void permutation_detail_map(System.Xml.XmlElement ParentNode, int iperm, int group_number, int* maptemp, int nobsvm, int needmo, CEngine ce)
    {
        int ks;
        int ib;
        PXMLPackager3.CXMLPackager3 packager = ce.xo.packager;
        if (ce.got[138] != 0) // GOT138 gives maptemp output
        {
/* C	Printing */
            ib = needmo != 0 ? 1 : 0;
            packager.AddLine(ParentNode, rr.xrMacro2("59_Permutation %1, Group %2",iperm,group_number), 0);
            System.Xml.XmlElement pl = packager.AddLine(ParentNode, " ", 0);
            for (ks = ib; ks < nobsvm; ks++)
            {
                // When needmo is set, element 0 is skipped and each value is reduced by one before
                // the +1. So maptemp 3 prints as 3 with needmo set and as 4 without it.
                packager.AddPiece(pl, "", su.Macro("  %1", maptemp[ks] - ib + 1), 0);
            }
            ce.xo.Xml_SpaceHorizontal(pl);
        }
    }





    /// <summary>
    /// A name that already has any extension is kept as it is. Otherwise ChangeExtension appends
    /// the given extension.
    /// </summary>
    internal static string with_default_extension(string pathName, string extension, XmlOutputter xo)
    {
        string a;
        if (System.IO.Path.HasExtension(pathName))
        {
            a = String.Copy(pathName);
        }
        else
        {
            a = System.IO.Path.ChangeExtension(pathName, extension);
        }
        return a;
    }


    /// <summary>
    /// aprefix, dprefix and tprefix differ only in the base folder taken from xo that is passed to
    /// folder_prefix.
    /// </summary>
    internal static string aprefix(string fileName, string extension, XmlOutputter xo)
    {
        return Module1.folder_prefix(fileName, xo.zenraraPath, extension, xo);
    }


    internal static string dprefix(string fileName, string extension, XmlOutputter xo)
    {
        return Module1.folder_prefix(fileName, xo.dataPath, extension, xo);
    }


    internal static string tprefix(string fileName, string extension, XmlOutputter xo)
    {
        return Module1.folder_prefix(fileName, xo.tempPath, extension, xo);
    }


    internal unsafe static string tprefix(char* fileName, char* extension, XmlOutputter xo)
    {
        return Module1.tprefix(new String(fileName), new String(extension), xo);
    }






    internal static string with_trailing_backslash(string path)
    {
        string a;
        // An empty path comes back empty rather than as a lone backslash.
        if (path.Length>0 && !path.EndsWith("\\"))
        {
            a = path + "\\";
        }
        else
        {
            a = String.Copy(path);
        }
        return a;
    }



    internal static int amosem_file_exists(XmlOutputter xo)
    {
        return Module1.file_exists_in_folder(xo.AmosemFileName, "", xo);
    }

// Subroutine
    internal unsafe static void move_error_covariances(System.Collections.Generic.List<ZenraraVariable> vnames_L, int nv, int* icovl_L, int* icovr_L, int ncov)
    {
        int next_eps;
        int k; int marker;
        int kv;

        // If no variable has role 6, renumbering starts just past the last variable, at nv+1.
        next_eps = nv + 1;
        for (marker = 1; marker <= nv; marker++)
        {
            if (vnames_L[marker - 1].role() == 6 /*eps*/ )
            {
                next_eps = marker;
                break;
            }
        }
        int last_before_eps = next_eps - 1;
        // Each role 4 or role 1 variable before the first role 6 variable takes the next index
        // from that position onward. Every covariance endpoint naming it is rewritten. With nv =
        // 5, first role 6 at 4, and variables 2 and 3 of role 4, endpoints 2 and 3 become 4 and 5.
        for (kv = 1; kv <= last_before_eps; kv++)
        {
            if (vnames_L[kv - 1].role() == 4 /*err*/  || vnames_L[kv - 1].role() == 1 /*dsturb*/ )
            {
                for (k = 1; k<=ncov; k++)
                {
                    if (icovl_L[k-1] == kv)
                    {
                        icovl_L[k - 1] = next_eps;
                    }
                    if (icovr_L[k-1] == kv)
                    {
                        icovr_L[k - 1] = next_eps;
                    }
                }
                // New indices are always greater than any kv still to be visited, so a rewritten
                // endpoint is never matched again in this loop.
                next_eps = next_eps + 1;
            }
        }
    }

// Subroutine
    internal unsafe static void sumpat(int npath, int* ipathl_L, int* ipathr_L, int* ithp_L, ref System.Collections.Generic.List<ZenraraVariable> vnam_L, CEngine ce)
    {
        int i, role_l, role_r;
        int k;
        int ithr;
        int itL, itR;
        for (i = 1; i<= npath; i++)
        {
            ithr = ithp_L[i - 1];
            itL = ipathl_L[i - 1];
            itR = ipathr_L[i - 1];
            role_l = vnam_L[itL - 1].role();
            role_r = vnam_L[itR - 1].role();
            // Paths into a variable named "%" (compared without case) go to row 5 when the left
            // variable has role 2, and to row 4 otherwise. Paths into a role 6 variable are not
            // counted, and all other paths go to row 1.
            if (string.Equals(vnam_L[itR - 1].sname(), "%", StringComparison.OrdinalIgnoreCase)) // CompareIgnoreCase
            {
                if (role_l == 2)
                {
                    k = 5;
                }
                else
                {
                    k = 4;
                }
            }
            else if (role_r == 6)
            {
                continue;
            }
            else
            {
                k = 1;
            }
            // Column 0 is for parameter numbers above glo_ntheta, column 1 for numbers above
            // ParameterVector.Count, and column 2 for the rest. ce.isumf is only added to here,
            // never cleared.
            if (ithr > ce.glo_ntheta)
            {
                ce.isumf[k - 1,0] = ce.isumf[k - 1,0] + 1;
            }
            else if (ithr > ce.ParameterVector.Count)
            {
                ce.isumf[k - 1, 1] = ce.isumf[k - 1, 1] + 1;
            }
            else
            {
                ce.isumf[k-1,2] = ce.isumf[k-1,2] + 1;
            }
        }
    }

// Subroutine
    internal unsafe static void sumcov(int ncov, int* icovl_L, int* icovr_L, int* ithc_L, CEngine ce)
    {
        int i, k, ithc;
        for (i = 1; i <= ncov; i++)
        {
            ithc = ithc_L[i - 1];
            // Row 2 counts covariances between two different variables; row 3 counts variances,
            // where both ends are the same variable.
            if (icovl_L[i - 1] != icovr_L[i - 1])
            {
                k = 2;
            }
            else
            {
                k = 3;
            }
            if (ithc > ce.glo_ntheta)
            {
                ce.isumf[k - 1, 0] = ce.isumf[k - 1, 0] + 1;
            }
            else if (ithc > ce.ParameterVector.Count)
            {
                ce.isumf[k - 1,1] = ce.isumf[k - 1,1] + 1;
            }
            else
            {
                ce.isumf[k-1,2] = ce.isumf[k-1,2] + 1;
            }
        }
    }



    internal static void parameter_summary_row(System.Xml.XmlElement TableBodyNode, string label, int column, CEngine ce)
    {
        int total = 0, i;
        PXMLPackager3.CXMLPackager3 packager = ce.xo.packager;
        System.Xml.XmlElement TableBodyRow = packager.StartRow(TableBodyNode, "");
        // The loop body is empty: the increment clause sums rows 0 to 4 of the chosen column into
        // total.
        for (i = 0; i <= 4; total = total + ce.isumf[i, column], i++)
        {
        }
        packager.SprintClass(TableBodyRow, label, 0, "B3");
        packager.IPrint(TableBodyRow, ce.isumf[0, column], 0);
        packager.IPrint(TableBodyRow, ce.isumf[1, column], 0);
        packager.IPrint(TableBodyRow, ce.isumf[2, column], 0);
        packager.IPrint(TableBodyRow, ce.isumf[3, column], 0);
        packager.IPrint(TableBodyRow, ce.isumf[4, column], 0);
        packager.IPrint(TableBodyRow, total, 0);
    }


// Subroutine
    internal unsafe static void label_count_row(System.Xml.XmlElement TBodyNode, char* label, int k, PXMLPackager3.CXMLPackager3 packager)
    {
        System.Xml.XmlElement TBodyRow = packager.StartRow(TBodyNode, "");
        packager.SprintLeft(TBodyRow, rr.xr(uu.StringConvert(label)), 0);
        packager.IPrint(TBodyRow, k, 0);
    }


// Subroutine
    internal unsafe static void punch_nonzero_pattern(int nv, int* lwork_L, CEngine ce)
    {
        int i, j, k;
        for (i = 1; i <= nv; i++)
        {
            for (j = 1; j <= i; j++)
            {
                // 1-based packed offset: (i,j) with j ≤ i sits at i(i-1)/2 + j, so (3,2) is
                // element 5, index 4.
                k = i * (i - 1) / 2 + j;
                if (lwork_L[k - 1] != 0)
                    punch_pattern_element(i, j, -1, ce); // emit a "1" for non-zero lwork_L elements
            }
        }
    }


// Subroutine
    internal unsafe static void mark_exogenous(int* exogenous, int nv, int* ipathl_L, int npath)
    {
        int j, i;
        for (i = 1; i <= nv; i++)
        {
            exogenous[i - 1] = 1;
        }
        // Any variable that appears on the left end of a path is marked 0; all others stay 1.
        // ipathl_L holds 1-based numbers.
        for (j = 1; j <= npath; j++)
        {
            exogenous[ipathl_L[j - 1] - 1] = 0;
        }
    }

// Function
    internal static int appears_earlier(ref System.Collections.Generic.List<ZenraraVariable> names, int k)
    {
/* C	CHECKS IF STRING(K) APPEARS EARLIER IN STRING.	17 JUL 1991 */
        int i;
        // k is 0-based, and names are compared by exact, case-sensitive string equality.
        for (i = 0; i < k; i++)
        {
            if (names[i].sname() == names[k].sname())
                return 1; // LTRUE (as opposed to 0 for LFALSE
        }
        return 0;
    }

    internal static double SaturatedFit(CEngine ce)
    {
        return ce.PresetDefaultModelFits_SaturatedFit;
    }


    internal static bool SaturatedOK(CEngine ce)
    {
        return ce.PresetDefaultModelFits_SaturatedOK;
    }


    internal static int SaturatedNparams(CEngine ce)
    {
        group_record g1;
        int dof = 0, n1;
        g1 = ce.first_group;
        while (g1 != null)
        {
            n1 = g1.nobsvm;
            // Each group adds (n+2)(n-1)/2, which equals n(n+1)/2 - 1. For n = 3 that is 5.
            dof = (n1 + 2) * (n1 - 1) / 2 + dof;
            g1 = g1.next;
        }
        return dof;
    }


    internal static double IndependenceFit(CEngine ce)
    {
        return ce.PresetDefaultModelFits_IndependenceFit;
    }


    internal static bool IndependenceOK(CEngine ce)
    {
        return ce.PresetDefaultModelFits_IndependenceOK;
    }


    internal static int IndependenceNparams(CEngine ce)
    {
        group_record g1;
        int dof = 0;

        g1 = ce.first_group;
        while (g1 != null)
        {
            // Each group adds nobsvm - 1, so a group of 3 adds 2.
            dof = (g1.nobsvm) + dof - 1;
            g1 = g1.next;
        }
        return dof;
    }

    /// <summary>
    /// k is 1-based; diagonal k of a packed lower triangle is at index k(k+1)/2 - 1, so k = 3 reads
    /// index 5.
    /// </summary>
    internal unsafe static int diagonal_is_zero(double* e_L, int k)
    {
        if (e_L[(k + 1) * k / 2 - 1] == 0)
            return 1;
        else
            return 0;
    }


    /// <summary>
    /// darea is always evaluated at -|X| and doubled, so X and -X give the same result.
    /// </summary>
    internal static double two_sided_p(double X)
    {
        double FArg;
        if (X < 0)
        {
            FArg = X;
        }
        else
        {
            FArg = -X;
        }
        return darea(FArg) * 2;
    }

// Function
    internal static int CanComputeStandardErrors(CEngine ce)
    {
        // Returns 1 only when glo_ModelIsIdentified is 0 or got[30] is set. Even then, kftype must
        // be 0, 1 or 4, or an ADF/WLS type (5 or 6). Types 2 and 3 always return 0.
        if (ce.glo_ModelIsIdentified == 0 || ce.got[30] != 0)
        {
            switch (ce.glo_kftype)
            {
                case 4:
                case 1:
                case 0: 
                    {
                        return 1;
                    }
                default:
                    {
                        if (kf_adf_wls(ce) != 0)
                        {
                            return 1;
                        }
                    }
                    break;
            }
        }
        return 0;
    }

    /// <summary>
    /// Only maximum likelihood gets a level-2 heading. A kftype outside 0 to 6 writes nothing.
    /// </summary>
    internal static void method_heading(System.Xml.XmlElement SectionNode, CEngine ce)
    {
        PXMLPackager3.CXMLPackager3 packager = ce.xo.packager;
        if (ce.glo_kftype == 2)
            packager.AddLine(SectionNode, rr.xr("803_Unweighted Least Squares Estimates"), 803);

        if (ce.glo_kftype == 3)
            packager.AddLine(SectionNode, rr.xr("804_Scale-free Least Squares Estimates"), 804);

        if (ce.glo_kftype == 4)
            packager.AddLine(SectionNode, rr.xr("805_Generalized Least Squares Estimates"), 805);

        if (ce.glo_kftype == 0)
            packager.AddHead2(SectionNode, rr.xr("806_Maximum Likelihood Estimates"), 806);

        if (ce.glo_kftype == 1)
            packager.AddLine(SectionNode, rr.xr("807_Iteratively Reweighted Least Squares Estimates"), 807);

        if (ce.glo_kftype == 5)
            packager.AddLine(SectionNode, rr.xr("808_Asymptotically Distribution-free Estimates"), 808);

        if (ce.glo_kftype == 6)
            packager.AddLine(SectionNode, rr.xr("809_Weighted Least Squares Estimates"), 809);
    }


    internal static void set_parnam_user([MarshalAs(UnmanagedType.U1)] bool tf, CEngine ce)
    {
        ce.resou_parnam_user = tf;
    }


    /// <summary>
    /// The stored label is used only when user naming is off and k is within ParameterVector. When
    /// user naming is on, even those k get generated names.
    /// </summary>
    internal static string parnam(int k, CEngine ce)
    {
        string Nam;

        if ((ce.resou_parnam_user == false) && k <= ce.ParameterVector.Count)
            Nam = ce.ParameterVector[k - 1].label();
        else if (k <= ce.glo_ntheta)
        {
            // Beyond the stored labels, names for k up to glo_ntheta are generated only if
            // got[35], got[36] or got[37] is set. Above glo_ntheta the result is always empty.
            if (ce.got[35] == 0 && ce.got[36] == 0 && ce.got[37] == 0)
                Nam = "";
            else if (ce.resou_parnam_user)
                Nam = "usr-" + Module1.itostring(k);
            else
                Nam = "par_" + Module1.itostring(k);
        }
        else
            Nam = "";
        return Nam;
    }


    internal static string parnamString(int k, CEngine ce)
    {
        return parnam(k, ce);
    }

    /// <summary>
    /// Scales the discrepancy f to the displayed value, 2f times an effective sample count, minus
    /// detsuc_detsuf for maximum likelihood.
    /// </summary>
    internal static double fdisp(double f, CEngine ce)
    {
        double disp;       
        double nst;
        double de;
        if (ce.glo_kftype == 0)
        {
            if (ce.got[58] != 0)
            {
                nst = ce.glo_nstot - ce.glo_ngroup;
                de = ce.detsuc_detsuf;
            }
            else
            {
                // Without got[58], the determinant term is scaled by nst/nstot. For example, nstot
                // = 200 and igot[61] = 0 keep de whole, so f = 0.5 and de = 10 give 2*0.5*200 - 10
                // = 190.
                int nstot = ce.glo_nstot;
                nst = nstot - ce.igot[61];
                de = ce.detsuc_detsuf * nst / nstot;
            }
            disp = (f + f) * nst - de;
        }
        else
        {
            if (ce.got[58] != 0)
                nst = ce.glo_nstot - ce.glo_ngroup;
            else
                nst = ce.glo_nstot - ce.igot[61];
            disp = (f + f) * nst;
        }
        // When got[60] is set and a saturated fit is available, the result is shown relative to
        // the saturated model.
        if (ce.got[60] != 0 && SaturatedOK(ce) == true)
            disp = disp - SaturatedFit(ce);
        return disp;
    }


    internal static double second()
    {
/* C======================================================= 28 JAN 1992 == */
        return clock() / 1000.0;
    }



    internal unsafe static void listbox_replace_text(char* s, int AdvanceLevel, CEngine.F_ListboxReplaceTextStringDelegate ListboxReplaceText)
    {
        string ns = new String(s);
        if (ListboxReplaceText != null)
            ListboxReplaceText(AdvanceLevel, ns);
    }


    internal unsafe static void remark(CEngine.F_ListboxReplaceTextStringDelegate ListboxReplaceText, int advance_level, char* theMessage, CEngine ce)
    {
        // Does nothing unless a callback is supplied and remarks are enabled. This is how
        // covan_quiet silences covan.
        if (ListboxReplaceText != null && ce.gShowRemarks)
        {
            // An advance level of -1 resets second_remark_level to 1; any other value is added to
            // it.
            if (advance_level == -1)
                ce.second_remark_level = 1;
            else
                ce.second_remark_level = ce.second_remark_level + advance_level;
            Module1.listbox_replace_text(theMessage, advance_level, ListboxReplaceText);
            doevents();
        }
    }

    internal static void remark(CEngine.F_ListboxReplaceTextStringDelegate ListboxReplaceText, int advance_level, string stringFormat, double aDouble, int anInt)
    {
    }

    /// <summary>
    /// n1 and n2 are 1-based inclusive bounds within x. The scan stops at the first NUL, then
    /// trailing spaces are trimmed. "ab  " gives 2 and an all-blank field gives 0.
    /// </summary>
    internal unsafe static int iglen(char* x, uint n1, uint n2)
    {
        char* string1 = x + n1 - 1;
        int i;
        int len1 = (int)(n2 - n1) + 1;
        /* C	Find trailing blanks */
        for (i = 0; i < len1; i++)
        {
            if (string1[i] == 0)
                break;
        }
        len1 = i;
        for (i = len1 - 1; i >= 0; i--)
        {
            if (string1[i] != ' ')
                return i + 1;
        }
        return 0;
    }


    internal static int kf_adf_wls(CEngine ce)
    {
        switch (ce.glo_kftype)
        {
            case 5:
            case 6:
                {
                    return 1;
                }
            default:
                return 0;
        }
    }

    /// <summary>
    /// With got[58], a group of 101 out of groups of 101 and 51 gets (101-1)/(152-2) = 100/150;
    /// without it, the weight is nsize/nstot.
    /// </summary>
    internal static double gfact_val(group_record G, CEngine ce)
    {
/* C	combinatorial factor for fitting discrepancy function */
        double temp;
        if (ce.got[58] != 0)
            temp = (double)(G.nsize - 1) / (double)(ce.glo_nstot - ce.glo_ngroup);
        else
            temp = (double)G.nsize / (ce.glo_nstot);
        return temp;
    }

    /// <summary>
    /// Multiplies the group weight by twice the effective total. In the got[58] example this gives
    /// 100/150 * 300 = 200, that is 2*(nsize-1).
    /// </summary>
    internal static double group_cmin_factor(group_record g, CEngine ce)
    {
        /* C	combinatorial factor for fitting discrepancy function */
        double nsm1_or_sum_nsj;
        if (ce.got[58] != 0)
            nsm1_or_sum_nsj = ce.glo_nstot - ce.glo_ngroup;
        else
            nsm1_or_sum_nsj = ce.glo_nstot - ce.igot[61];
        return Module1.gfact_val(g, ce) * (nsm1_or_sum_nsj * 2);
    }





    // Function
    internal static double gfact_val1(group_record g, int unused, CEngine ce)
    {
        // The second argument is ignored.
        return Module1.group_cmin_factor(g, ce);
    }


    /// <summary>
    /// Subtracting the kernel evaluated at sig = scov makes a perfect fit give zero.
    /// </summary>
    internal unsafe static double ml_discrepancy(int nobsvm, double* scov, double* sig, double* workn, double gfact, double* vvb_L, CEngine ce)
    {
        double f_sig;
        double f_sat;
        f_sig = Module1.ml_kernel(nobsvm, scov, sig, workn, gfact, vvb_L, ce);
        f_sat = Module1.ml_kernel(nobsvm, scov, scov, workn, gfact, vvb_L, ce);
        return f_sig - f_sat;
    }



    /// <summary>
    /// Adds gfact/4 times the trace from tr2x to *f, so *f is accumulated rather than overwritten.
    /// </summary>
    internal static unsafe void ls_discrepancy(int nsigma, int nobsvm, double* scov, double* sig, double* weight, double gfact, double* vva_L, double* vv2_L, double* vv3_L, double* f)
    {
        double* pVA;
        double* pS;
        int I;
        int nobsti;
        nobsti = (nobsvm + 1) * nobsvm / 2;
        // Copies nobsti doubles (8 bytes each) of sig into vva_L, which then becomes sig minus
        // scov element by element.
        memmove(vva_L, sig, (uint)(nobsti << 3));
        if (nobsti > 0)
        {
            pVA = vva_L;
            pS = scov;
            I = nobsti;
            do
            {
                pVA[0] = pVA[0] - pS[0];
                pVA = &pVA[1];
                pS = &pS[1];
                I = I - 1;
            } while (I != 0);
        }
        movsx(vva_L, vv2_L, nobsvm, nsigma);
        movsx(weight, vv3_L, nobsvm, nsigma);
        multss(vva_L, vv2_L, vv3_L, nobsvm, nsigma);
        *f = tr2x(vva_L, nobsvm, nsigma) * (gfact * .25) + *f;
    }


    /// <summary>
    /// vva_L starts as a copy of sig and is passed through adf_residual. The sum of squares of its
    /// entries times gfact/2 is then added to *f.
    /// </summary>
    internal static unsafe void adf_discrepancy(int nsigma, int nobsvm, int* indobs, double* scov, double* sig, double gfact, double* f, double* weight, double* vva_L, double* vv2_L, double* vv3_L, group_record g, CEngine.F_PassValueDelegate passValue, CEngine ce)
    {
        int i;
        double f1 = 0;
        int nobsti = (nobsvm + 1) * nobsvm / 2;
        memmove(vva_L, sig, (uint)(nobsti << 3));
        Module1.adf_residual(nsigma, indobs, scov, vva_L, vv2_L, vv3_L, g, weight, passValue, ce);
        for (i = 0; i < nobsti; i++)
        {
            f1 = vva_L[i] * vva_L[i] + f1;
        }
        *f = gfact * 0.5 * f1 + *f;
    }

    // functions to be used with SPSS DLLs

    internal static unsafe void spSetHwnd(HWND__* h)
    {
        hWnd = h;
    }

    internal static int spGetNumberOfVariables()
    {
        return numV;
    }


    internal static unsafe int spGetVariableType(int VariableNumber)
    {
        return typesV[VariableNumber];
    }

    internal static unsafe int testGetVariableType(int VariableNumber)
    {
        return spGetVariableType(VariableNumber);
    }

    internal static unsafe int spGetVariableName(int VariableNumber, sbyte* VariableName, int length)
    {
        strncpy(VariableName, namesV[VariableNumber], (uint)length);
        // Writing a NUL at length-1 caps the name at length-1 characters, so length must be at
        // least 1.
        VariableName[length - 1] = 0; // insert null terminator in case it was not done by original call
        return 0;
    }

    /// <summary>
    /// Returns error unchanged; filename and lineno are not used.
    /// </summary>
    internal static unsafe int spCheckError(int error, sbyte* filename, int lineno)
    {
        return error;
    }


    internal unsafe static int spOpenReadEx(sbyte* filename, sbyte* password, int* SpssHandle)
    {
        // The handle returned through SpssHandle is taken from the static fH after the open call,
        // whatever retcode is.
        int retcode = spssOpenRead(filename, password);
        *SpssHandle = fH;
        return retcode;
    }

    internal static double spSysmisVal()
    {
        return spssSysmisVal();
    }
    /// <summary>
    /// Math.Sqrt returns NaN for negative x.
    /// </summary>
    internal static double MySquareRoot(double x)
    {
        return Math.Sqrt(x);
    }
}
