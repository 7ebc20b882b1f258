/*
 * Computes, for one group, a weighted least-squares discrepancy together with its gradient and a
 * cross-product second-order term, and builds the derivative matrix those use. It orders variables
 * into levels by repeated peeling, then permutes the variables, renumbers indices and records
 * per-level sizes and parameter numbers in the group record. Packed lower-triangle routines solve
 * a linear system and invert a matrix with its determinant. Small helpers trim strings, reverse or
 * sort integer lists and look up names case-insensitively. Most routines shift their pointer
 * arguments back by one so the loops can index from 1, as in the numeric code they follow.
 */
using System;
using System.Collections.Generic;
using ClassLibrary1;

internal partial class Module1
{
    /// <summary>
    /// Adds gfact * 0.5 * (sum of squared residuals in vva_L) to f[0]. When ce.glo_iorder is at
    /// least 1 it also adds gfact times delta-transpose times the residual to grad_L. At 2 or more
    /// it adds gfact times the packed delta-transpose-delta to grad2_L. f, grad_L and grad2_L are
    /// accumulated and never cleared here, so the caller must zero them before the first group.
    /// ind[0] is set to 0 on every call.
    /// </summary>
    internal static unsafe void fctgr_adf(int ntheta, int nsigma, double gfact, int* icovl_L, int* icovr_L, int* ithc_L, int* ipathl_L, int* ipathr_L, int* ithp_L, int* indobs_L, int* nxsize_L, int* nxlow_L, int* nplow_L, int* npsize_L, int* nblow_L, double* scov_L, double* theta_L, double* grad_L, double* grad2_L, int* ind, double* f, double* vva_L, double* vv2_KK, double* vv3_KK, double* bbb_L, double* bwork_L, group_record this_group, double* weight_L, double* delta_L, CEngine.F_PassValueDelegate passValue, CEngine ce)
    {
        int i, j, k, n, m;
        n = this_group.nobsvm;
        // Naug counts the distinct elements of a symmetric n x n matrix: n = 3 gives 6.
        var Naug = (n + 1) * n / 2;
        ind[0] = 0;
        // The sum below reads the first Naug entries of vva_L as adf_residual leaves them.
        adf_residual(nsigma, indobs_L, scov_L, vva_L, vv2_KK, vv3_KK, this_group, weight_L, passValue, ce);
        var fsum = 0.0;
        for (j = 0; j < Naug; j++)
        {
            var dval = vva_L[j];
            fsum += dval * dval;
        }
        f[0] += gfact * 0.5 * fsum;


        // glo_iorder selects how much is computed: below 1, only the function value.
        if (ce.glo_iorder < 1)
            return;

        // vv2_KK and vv3_KK, which fctgr_delta reads, pass through fctgr_gamma first, so this call
        // must come before the gradient.
        fctgr_gamma(nsigma, ipathl_L, ipathr_L, ithp_L, indobs_L, nxsize_L, nxlow_L, nplow_L, npsize_L, nblow_L, theta_L, vv2_KK, vv3_KK, bbb_L, bwork_L, this_group);

        /* compute gradient */
        fctgr_delta(ntheta, nsigma, icovl_L, icovr_L, ithc_L, ipathl_L, ipathr_L, ithp_L, vv2_KK, vv3_KK, this_group, delta_L);

        // delta_L holds one column of Naug entries per parameter, column j starting at j * Naug.
        // Each column is transformed in place with weight_L before it is used.
        for (i = 0; i < Naug * ntheta; i += Naug)
            ltrivec(Naug, weight_L, delta_L + i);
        // i is never reset, so after column j's Naug products it already points at column j + 1.
        for (i = j = 0; j < ntheta; j++)
        {
            fsum = 0.0;
            for (k = 0; k < Naug; k++)
                fsum += vva_L[k] * delta_L[i++];
            grad_L[j] += fsum * gfact;
        }

        if (ce.glo_iorder < 2)
            return;

        // grad2_L is a packed lower triangle filled row by row: (0,0), (1,0), (1,1), and so on.
        // With ntheta = 2 it takes 3 entries.
        for (j = m = 0; j < ntheta; j++)
            for (k = 0; k <= j; k++)
            {
                var pdelj = delta_L + Naug * j;
                var pdelk = delta_L + Naug * k;
                var dot = 0.0;
                for (i = 0; i < Naug; i++)
                    dot += pdelj[i] * pdelk[i];
                grad2_L[m++] += dot * gfact;
            }
    }

    // delta (Naug x ntheta, column j-1 for parameter j <= ntheta) := d vech(Sigma_obs) / d theta.
    internal static unsafe void fctgr_delta(int ntheta, int nsigma, int* icovl_L, int* icovr_L, int* ithc_L, int* ipathl_L, int* ipathr_L, int* ithp_L, double* vv2_KK, double* vv3_KK, group_record this_group, double* delta_L)
    {
        int i, j, k, m, n;
        // Shifting by one lets parameter and variable numbers, which start at 1, index these
        // arrays directly.
        var icovl = icovl_L - 1;
        var icovr = icovr_L - 1;
        var ithc = ithc_L - 1;
        var ipathl = ipathl_L - 1;
        var ipathr = ipathr_L - 1;
        var ithp = ithp_L - 1;
        n = this_group.nobsvm;
        var Naug = (n + 1) * n / 2;
        for (i = 0; i < Naug * ntheta; i++)
            delta_L[i] = 0.0;

        // ithc gives each covariance its parameter number; numbers above ntheta are skipped. lj
        // starts at that parameter's column and advances once per (naug, m) pair, walking the
        // lower triangle row by row in the same order as Naug.
        for (i = 1; i <= this_group.ncov; i++)
        {
            j = ithc[i];
            if (j > ntheta)
                continue;
            var kj = icovl[i];
            k = icovr[i];
            var lj = (j - 1) * Naug;
            for (int naug = 1; naug <= n; naug++)
                for (m = 1; m <= naug; ++m)
                    if (kj == k)
                    {
                        delta_L[lj] = vv3_KK[(kj - 1) * nsigma + naug - 1] * vv3_KK[(k - 1) * nsigma + m - 1] + delta_L[lj];
                        ++lj;
                    }
                    else
                    {
                        delta_L[lj] = vv3_KK[(kj - 1) * nsigma + m - 1] * vv3_KK[(k - 1) * nsigma + naug - 1] + vv3_KK[(kj - 1) * nsigma + naug - 1] * vv3_KK[(k - 1) * nsigma + m - 1] + delta_L[lj];
                        ++lj;
                    }
        }
        // Each free path adds the symmetric product of row ipathr of vv2_KK with row ipathl of
        // vv3_KK. Both matrices are row-major with stride nsigma.
        for (i = 1; i <= this_group.npath; i++)
        {
            j = ithp[i];
            if (j > ntheta)
                continue;
            int kj = ipathr[i];
            int lx = ipathl[i];
            int lj = (j - 1) * Naug;
            for (int naug = 1; naug <= n; ++naug)
                for (m = 1; m <= naug; ++m)
                {
                    delta_L[lj] = vv2_KK[(kj - 1) * nsigma + naug - 1] * vv3_KK[(lx - 1) * nsigma + m - 1] + vv3_KK[(lx - 1) * nsigma + naug - 1] * vv2_KK[(kj - 1) * nsigma + m - 1] + delta_L[lj];
                    ++lj;
                }
        }
    }
    /// <summary>
    /// Reads one wide line. Returns null when fgetws does, otherwise strips a single trailing
    /// newline in place.
    /// </summary>
    internal static unsafe char* fgetwsRemoveNewline(char* buf, int buflen, _iobuf* infile)
    {
        if (fgetws(buf, buflen, infile) == null)
            return null;
        var ptr = buf;
        while (*ptr != 0)
            ptr++;
        // now take the difference of the 2 pointers, subtract 1, and see if the char is new line
        var diff = (int)(ptr - buf);
        if (buf[diff - 1] == '\n')
            buf[diff - 1] = (char)0;
        return buf;
    }
    /// <summary>
    /// Gives one fewer than nobsvm when needmo is nonzero.
    /// </summary>
    internal static int observed_count(group_record g)
    {
        int n;

        if (g.needmo != 0)
            n = g.nobsvm - 1;
        else
            n = g.nobsvm;
        return n;
    }
    /// <summary>
    /// Gives 0 when glo_kftype is 0. Otherwise gives 1 when kf_adf_wls returns 0 and 2 when it
    /// returns anything else.
    /// </summary>
    internal static int weight_matrix_size(CEngine ce)
    {
        if (ce.glo_kftype == 0)
            return 0;
        return kf_adf_wls(ce) == 0 ? 1 : 2;
    }
    /// <summary>
    /// o is both input and output. A variable ends with o = 1 only if o was 0, some path into it
    /// has parameter number ntheta + 1, its e flag is nonzero and fewer than two paths point at it.
    /// w_L and iwork_L are scratch arrays of nv entries.
    /// </summary>
    internal static unsafe void mark_orphans(int* o_L, int* e_L, int* w_L, int* iwork_L, int* ipathr_L, int* ithp_L, int* icovr_L, int* ithc_L, int nv, int npath, int ncov, int ntheta, int nlab, CEngine ce)
    {
        int i;
        int j;
        int k;
        var o = o_L - 1;
        var e = e_L - 1;
        var marked = w_L - 1;
        var npaths = iwork_L - 1;
        var ipathr = ipathr_L - 1;
        var ithp = ithp_L - 1;
        /* zero adjustments counters */
        for (i = 1; i <= nv; ++i)
        {
            marked[i] = 0;
            npaths[i] = 0;
        }

        if (npath > 0)
        {
            var idelta = ntheta + 1;
            // Mark the target (right hand side) of each path whose parameter
            // index is ntheta + 1, and count the paths to each target.
            for (j = 1; j <= npath; j++)
            {
                if (ithp[j] == idelta)
                    marked[ipathr[j]] = 1;
                npaths[ipathr[j]] += 1;
            }
        }
        // Search list of variables and set orphans to 1, else set to 0.
        for (j = 1; j <= nv; ++j)
        {
            var exogenous = e[j];
            if (o[j] == 0 && marked[j] != 0 && exogenous != 0 && npaths[j] < 2)
                k = 1;
            else
                k = 0;
            o[j] = k;
        }
    }
    /// <summary>
    /// Gives 1 when all n entries are zero, and also when n is 0 or less.
    /// </summary>
    internal static unsafe int all_zero(int* x_L, int n)
    {
        var x = x_L - 1;
        for (int i = 1; i <= n; i++)
            if (x[i] != 0)
                return 0;
        return 1;
    }
    internal static unsafe void peel_level(int nv, int npath, int* ipathl_L, int* ipathr_L, int ncov, int* icovl_L, int* icovr_L, int* a_L, int* b_L, int* d_L, int* e_L, int* o_L, int* u_L, int* w_L)
    {
        int i;
        var a = a_L - 1;
        var b = b_L - 1;
        // peel_sinks and peel_back run in this order on the shared flag arrays.
        peel_sinks(nv, u_L, e_L, d_L, w_L, a_L, npath, ipathl_L, ipathr_L);
        peel_back(nv, d_L, a_L, b_L, w_L, o_L, npath, ipathl_L, ipathr_L);
        if (nv == -1)
        {
            amc(-1, a_L, b_L, ncov, icovl_L, icovr_L);
            return;
        }
        // b ends as a copy of a for all nv variables.
        for (i = 1; i <= nv; i++)
            b[i] = a[i];
    }
    /// <summary>
    /// Reverses in place with n / 2 swaps: n = 5 swaps 1 with 5 and 2 with 4, leaving 3 in place. n
    /// &lt;= 1 does nothing.
    /// </summary>
    internal static unsafe void reverse_ints(int* list_L, int n)
    {
        var list = list_L - 1;
        if (n > 1)
        {
            var j = n / 2;
            var ilast = list + n;
            for (int i = 1; i <= j; i++, ilast--)
            {
                var itemp = list[i];
                list[i] = *ilast;
                *ilast = itemp;
            }
        }
    }
    /// <summary>
    /// u marks variables still unplaced. Each round, variables flagged in d are appended to map
    /// from position 1 upward, and those flagged in b are placed from position nv downward. The
    /// counts for the round go to nxsize and nesize. Rounds stop when every unplaced variable has a
    /// nonzero e flag.
    /// </summary>
    internal static unsafe void order_by_level(int nv, int npath, int* ipathl_L, int* ipathr_L, int ncov, int* icovl_L, int* icovr_L, int* map_L, int* nlevel, int* nxsize_L, int* nesize_L, int* nxsiz0, int* a_L, int* b_L, int* d_L, int* e_L, int* o_L, int* u_L, int* w_L)
    {
        int j;
        int k;
        int l;
        int* map = map_L - 1;
        int* b = b_L - 1;
        int* e = e_L - 1;
        var u = u_L - 1;
        var d = d_L - 1;
        var nxsize = nxsize_L - 1;
        var nesize = nesize_L - 1;
        *nlevel = 0;
        var nstart = 0;
        var nend = nv + 1;
        for (j = 1; j <= nv; j++)
            u[j] = 1;
        while (true)
        {
            // peel_level reads u and leaves the d and b flags that the loop below reads.
            peel_level(nv, npath, ipathl_L, ipathr_L, ncov, icovl_L, icovr_L, a_L, b_L, d_L, e_L, o_L, u_L, w_L);
            int nold = nstart;
            var nnew = nend;
            for (j = 1; j <= nv; j++)
            {
                if (d[j] != 0)
                    map[++nstart] = j;
                if (b[j] != 0)
                    map[--nend] = j;
            }
            *nlevel += 1;
            nxsize[*nlevel] = nstart - nold;
            nesize[*nlevel] = nnew - nend;
            // A variable stays unplaced only if it was unplaced and was flagged in neither d nor b
            // this round.
            for (j = 1; j <= nv; j++)
            {
                if (u[j] != 0 && b[j] == 0 && d[j] == 0)
                    u[j] = 1;
                else
                    u[j] = 0;
            }
            var more = false;
            for (l = 1; l <= nv; l++)
            {
                if (u[l] != 0 && e[l] == 0)
                {
                    more = true;
                    break;
                }
            }
            if (!more)
                break;
        }
        // Leftover unplaced variables follow the front part of map, and nxsiz0 counts them.
        j = nstart;
        for (k = 1; k <= nv; k++)
        {
            if (u[k] != 0)
                map[++nstart] = k;
        }
        *nxsiz0 = nstart - j;

        /* reorder map so * exogenous x-variables, if any, are first,
         * then endogenous x-variables, * e-variables */
        reverse_ints(map_L, nstart);
        // Also reverse the order of the sizes of these lists..
        reverse_ints(nxsize_L, *nlevel);
        // Only map[1..nstart] and the level sizes are reversed, so the last level found comes
        // first. The back part of map keeps its order.
        reverse_ints(nesize_L, *nlevel);
    }
    /// <summary>
    /// Applies map in place by following cycles, so that new position i holds old element map[i].
    /// map is reset to the identity as it goes. Example: map = [2, 3, 1] turns (v1, v2, v3) into
    /// (v2, v3, v1).
    /// </summary>
    internal static unsafe void permute_variables(ref System.Collections.Generic.List<ZenraraVariable> variables, int* map_L, int n)
    {

        var map = map_L - 1;
        for (int i = 1; i <= n; i++)
        {
            var k = map[i];
            if (k == i)
                continue;

            var j = i;
            var temp = variables[i - 1];
            while (k != i)
            {
                variables[j - 1] = variables[k - 1];
                map[j] = j;
                j = k;
                k = map[k];
            }
            map[j] = j;
            variables[j - 1] = temp;
        }
    }
    /// <summary>
    /// Replaces each positive entry of k by map[entry]. Zero and negative entries are kept.
    /// </summary>
    internal static unsafe void renumber_indices(int* map_L, int n, int* k_L)
    {

        var map = map_L - 1;
        if (n <= 0)
            return;
        var k = k_L - 1;
        for (int j = 1; j <= n; j++)
        {
            var jold = k[j];
            if (jold > 0)
                k[j] = map[jold];
        }
    }
    /// <summary>
    /// Numbers above ntheta are shifted up by cresrv_nresrv. Negative numbers get fresh numbers
    /// after ntheta from the counter ce.cdone_ndone, which persists across calls. With ntheta = 5
    /// and the counter at 0, the first two negatives become 6 and 7. A shifted value is positive,
    /// so it never reaches the second test.
    /// </summary>
    internal static unsafe void number_fixed_parameters(int* ith_L, int n, int ntheta, CEngine ce)
    {

        var ith = ith_L - 1;

        for (int i = 1; i <= n; i++)
        {
            if (ith[i] > ntheta)
                ith[i] = ce.cresrv_nresrv + ith[i];
            if (ith[i] < 0)
                ith[i] = (ce.cdone_ndone += 1) + ntheta;
        }
    }
    internal static unsafe void level_structure(int ntheta, int* npath, int ncov, int* icovl_L, int* icovr_L, int* icovx_L, int* ithc_L, int* iicovl_L, int* iicovr_L, int* ipathl_L, int* ipathr_L, int* ipathx_L, int* ithp_L, int nlevel, int nxsiz0, int* ncsiz0, int* nxsize_L, int* ncsize_L, int* npsize_L, int* nesize_L, int* nxlow_L, int* nclow_L, int* nplow_L, int* nqlow_L, int* nqsize_L, group_record this_group, CEngine ce)
    {

        int j, i;

        var icovl = icovl_L - 1;
        var icovr = icovr_L - 1;
        var nqlow = nqlow_L - 1;
        var nplow = nplow_L - 1;
        var nqsize = nqsize_L - 1;
        var npsize = npsize_L - 1;
        var nclow = nclow_L - 1;
        var ncsize = ncsize_L - 1;

        // Scratch space for sort_by_level: nlevel four-byte ints, released at the end of the
        // method.
        int* x = (int*)malloc((uint)(nlevel << 2));

        /* reverse relevant entries to make left and right */
        for (i = 1; i <= ncov; i++)
        {
            var jr = icovr[i];
            var jl = icovl[i];
            if (jl < jr)
            {
                var itemp = jl;
                icovl[i] = jr;
                icovr[i] = itemp;
            }
        }

        /* reorder ithc_L, ithp_L */
        sort_by_level(nlevel, nxsize_L, nesize_L, nxlow_L, x, npath, ipathl_L, ipathr_L, ithp_L, ncov, icovl_L, icovr_L, ithc_L, iicovl_L, iicovr_L, nqlow_L, nqsize_L, nplow_L, npsize_L, nclow_L, ncsize_L, ncsiz0, nxsiz0, ce);

        this_group.ncov = ncov;
        this_group.npath = *npath;
        this_group.ncsiz0 = *ncsiz0;
        this_group.nxsiz0 = nxsiz0;
        this_group.nlevel = nlevel;
        // nsigma_val is called after the counts above are stored in this_group.
        this_group.nsigma = nsigma_val(this_group);
        // Covariances in the leading ncsiz0 block get level 0. Those in level i's range, nclow[i]
        // to nclow[i] + ncsize[i] - 1, get level i.
        if (*ncsiz0 > 0)
        {
            var icovx = icovx_L - 1;
            for (i = 1; i <= *ncsiz0; i++)
                icovx[i] = 0;
        }
        if (nlevel > 0)
        {
            int low;
            var icovx = icovx_L - 1;
            for (i = 1; i <= nlevel; i++)
            {
                var size = ncsize[i];
                if (size > 0)
                {
                    low = nclow[i];
                    for (j = low; j <= low + size - 1; j++)
                        icovx[j] = i;
                }
            }
        }

        number_fixed_parameters(ithc_L, ncov, ntheta, ce);
        number_fixed_parameters(ithp_L, *npath, ntheta, ce);
        var ipathx = ipathx_L - 1;
        // ipathx records the level of each path in the nplow/npsize ranges and the nqlow/nqsize
        // ranges.
        for (i = 1; i <= nlevel; i++)
        {
            var itemp = nplow[i];
            for (j = itemp; j <= npsize[i] + itemp - 1; j++)
                ipathx[j] = i;
        }
        for (i = 1; i <= nlevel; i++)
        {
            var itemp = nqlow[i];
            for (j = itemp; j <= nqsize[i] + itemp - 1; j++)
                ipathx[j] = i;
        }

        /* Use ipathx_L to see if model nonrecursive */
        i = 0;
        int isum = 0, isum3 = 0;
        // The loop adds nqsize over odd levels into i and over even levels into isum3. When nlevel
        // is odd, the last level goes into isum. Together they cover every level, so any nonzero
        // nqsize counts as nonrecursive.
        for (j = 1; j <= nlevel - 1; j += 2)
        {
            i = nqsize[j] + i;
            isum3 = nqsize[j + 1] + isum3;
        }
        if (j <= nlevel)
            isum = nqsize[j];
        if (isum3 + i + isum > 0)
            ce.xo.GroupNote(rr.xr("609_The model is nonrecursive."), 609);
        else
            ce.xo.GroupNote(rr.xr("610_The model is recursive."), 610);

        free(x);
    }
    /// <summary>
    /// Exchange sort into ascending ka; kb entries move with their partners. Equal keys can change
    /// relative order. Fewer than two pairs returns unchanged.
    /// </summary>
    internal static unsafe void sort_pairs(int n, int* ka_L, int* kb_L)
    {
        int j;

        var ka = ka_L - 1;
        var kb = kb_L - 1;
        if (n < 1)
            return;
        var n1 = n - 1;
        if (n1 < 1)
            return;
        for (var i = 1; i <= n1; i++)
        {
            for (j = i + 1; j <= n; j++)
            {
                int temp;
                if (ka[i] > ka[j])
                {
                    temp = ka[i];
                    ka[i] = ka[j];
                    ka[j] = temp;
                    temp = kb[i];
                    kb[i] = kb[j];
                    kb[j] = temp;
                }
            }
        }
    }
    /// <summary>
    /// s is a packed lower triangle in which element (i, j), with j &lt;= i, sits at (i - 1) * i /
    /// 2 + j. For n = 3, (2, 1) is at 2. Every element outside the pivot row and column gains s(i,
    /// npivot) * s(j, npivot).
    /// </summary>
    internal static unsafe void pivot_update(double* s_L, int n, int npivot)
    {
        var s = s_L - 1;
        for (int i = 1; i <= n; i++)
        {
            if (i == npivot)
                continue;
            var i2 = (i - 1) * i / 2;
            var i3 = i2;
            // The pivot-column element is read from row i when i is past the pivot, and otherwise
            // from the pivot row, since only j <= i is stored.
            double dval = (i > npivot) ?
                s[(i2 + npivot)] : s[(npivot - 1) * npivot / 2 + i];
            int j;
            for (j = 1; j <= i; j++)
            {
                ++i3;
                if (j == npivot)
                    continue;
                var t_val = (j > npivot) ?
                    s[(j - 1) * j / 2 + npivot] : s[(npivot - 1) * npivot / 2 + j];
                s[i3] += t_val * dval;
            }
        }
    }
    /// <summary>
    /// Overwrites trailing spaces with NUL until it meets another character. An all-blank string
    /// becomes empty.
    /// </summary>
    internal static unsafe void trim_trailing_blanks(sbyte* s)
    {
        var end = s;
        while (*end != 0)
            end++;
        if (end == s)
            return;
        while (true)
        {
            --end;
            if (*end != ' ')
                return;
            *end = (sbyte)'\0';
            if (end == s)
                break;
        }
    }
    internal static int nkreal(int k)
    {
        return k;
    }

    internal static int nkint(int k)
    {
        // For positive k this rounds k / 2 up: 1 gives 1, 2 gives 1, 3 gives 2.
        return (k - 1) / 2 + 1;
    }
    /// <summary>
    /// Returns the 1-based position of the first ordinal case-insensitive name match, or 0 when
    /// there is none.
    /// </summary>
    internal static int VariableIndex(string name, List<ZenraraVariable> variables)
    {
        for (int i = 0; i < variables.Count; i++)
            if (String.Equals(variables[i].sname(), name, StringComparison.OrdinalIgnoreCase))
                return i + 1;
        return 0;
    }
    /// <summary>
    /// Writes the 1-based position of the first ordinal case-insensitive label match to *idx, or 0
    /// when there is none.
    /// </summary>
    internal static unsafe void ParameterLabelIndex(string label, ref List<CParameter> parameters, int* idx)
    {
        for (int i = 0; i < parameters.Count; i++)
            if (String.Equals(parameters[i].label(), label, StringComparison.OrdinalIgnoreCase))
            {
                *idx = i + 1;
                return;
            }

        *idx = 0;
        return;
    }
    // n the order of the matrix
    // a_L pointer to the matrix, which must be positive definite.  *a_L is actually an array of doubles of length n(n+1)/2, holding its packed triangle
    // err The statistical routine may declare an error if a diagonal element in the Cholesky decomposition is less than this value.
    // *ind The value of *ind is zero when no error is declared.  It is one if an error is diagnosed.
    // x_L On entry x_L is a pointer to the order n vector, b, of constant terms of the simultaneous equations
    // On exit it has been replaced by the vector, x, of solution values.
    internal static unsafe void chsolv(int n, double* a_L, double* x_L, double err, int* ind)
    {
        int i, j, k;
        var a = a_L - 1;
        var x = x_L - 1;
        double y, s, wc;
        int n1;
        int roff, rj, r;
        int kl;
        // Forward elimination in place: each later row's multiplier s replaces a(j, i), the lower
        // rows are reduced and b is updated. a and x are overwritten, and on failure they are left
        // part-way through.
        for (i = 1; i <= n - 1; i++)
        {
            y = a[(i - 1) * i / 2 + i];
            // Any pivot below err, including a negative one, ends the routine with *ind = 1.
            if (y < err)
            {
                *ind = 1;
                return;
            }
            wc = 1.0 / y;
            x[i] = x[i] * wc;
            for (j = i + 1; j <= n; j++)
            {
                var ji = (j - 1) * j / 2 + i;
                s = a[ji] * wc;
                for (r = j; r <= n; r++)
                {
                    roff = (r - 1) * r / 2;
                    rj = roff + j;
                    a[rj] = a[rj] - a[(i + roff)] * s;
                }
                // x[i] has already been divided by the pivot, so this subtracts the original x[i]
                // * a(j, i) / y.
                x[j] = x[j] - (x[i] * a[ji]);
                a[ji] = s;
            }
        }
        k = n + 1;

        // k * n / 2 with k = n + 1 is the last diagonal element, n(n + 1) / 2.
        y = a[k * n / 2];
        if (y < err)
        {
            *ind = 1;
            return;
        }

        x[n] = x[n] / y;
        // Back substitution uses the stored multipliers, from row n - 1 up to row 1.
        for (k = 2; k <= n; k++)
        {
            kl = n + 1 - k;
            for (n1 = n; n1 > kl; n1--)
                x[kl] = x[kl] - a[(n1 - 1) * n1 / 2 + kl] * x[n1];
        }
        *ind = 0;
        return;
    }
    /// <summary>
    /// Inverts a packed symmetric matrix by n pivot steps, rotating storage so the next pivot is
    /// always y[1]. x is left unchanged, z_L is scratch for n entries and *det is the product of
    /// the pivots. For [a; b c] with D = ac - b^2, the result is [c/D; -b/D a/D] and *det = D.
    /// *kbad = 1 when any pivot is below eps.
    /// </summary>
    internal static unsafe void chvers(int n, double* x_L, double* y_L, double* z_L, double* det, double eps, int* kbad)
    {
        int nt, step, i;
        var y = y_L - 1;
        var x = x_L - 1;
        var z = z_L - 1;
        double pivot;
        nt = (n + 1) * n / 2;
        for (i = 1; i <= nt; i++)
            y[i] = x[i];
        *det = 1.0;
        for (step = 1; step <= n; step++)
        {
            pivot = y[1];
            if (pivot < eps)
            {
                *kbad = 1;
                return;
            }
            *det = *det * pivot;
            pivot = 1.0 / pivot;
            // Gathers the pivot column: its elements sit at packed positions 1, 2, 4, 7, and so
            // on.
            for (int j = 1, k = 1; j <= n; j++)
            {
                k = j + k - 1;
                z[j] = y[k];
            }
            int m = 1, l = 0;
            for (int i1 = 2; i1 <= n; i1++)
            {
                ++m;
                for (int j1 = 2; j1 <= i1; j1++)
                {
                    l = l + 1;
                    ++m;
                    y[l] = y[m] - z[j1] * (pivot * z[i1]);
                }
            }
            for (int j = 2; j <= n; j++)
            {
                ++l;
                y[l] = -(z[j] * pivot);
            }
            y[nt] = -pivot;
        }
        // The steps build the negated inverse, so the final pass flips every sign.
        for (int j = 1; j <= nt; j++)
            y[j] = -y[j];
        *kbad = 0;
        return;
    }
    /// <summary>
    /// Passes the arguments straight to _vswprintf and returns its result.
    /// </summary>
    internal static unsafe int vswprintf(char* _String, char* _Format, sbyte* _Ap)
    {
        return _vswprintf(_String, _Format, _Ap);
    }
    /// <summary>
    /// Frees the buffer in ptr; the struct itself is not freed.
    /// </summary>
    internal static unsafe void DestroyAutoInt(CAutoInt* self)
    {
        heap_free(self->ptr);
    }
}
