using System;
using System.Collections.Generic;
using ClassLibrary1;

internal partial class Module1
{
    internal static unsafe void alu(int ntheta, int nsigma, double gfact, int* icovl_L, int* icovr_L, int* ithc_L, int* ipathl_L, int* ipathr_L, int* ithp_L, int* indobs_L, int* nxsize_L, int* nxlow_L, int* nplow_L, int* npsize_L, int* nblow_L, double* scov_L, double* theta_L, double* grad_L, double* grad2_L, int* ind, double* f, double* vva_L, double* vv2_KK, double* vv3_KK, double* bbb_L, double* bwork_L, group_record this_group, double* weight_L, double* delta_L, CEngine.F_PassValueDelegate passValue, CEngine ce)
    {
        int i, j, k, n, m;
        n = this_group.nobsvm;
        var Naug = (n + 1) * n / 2;
        ind[0] = 0;
        adf_steps_4_6(nsigma, indobs_L, scov_L, vva_L, vv2_KK, vv3_KK, this_group, weight_L, passValue, ce);
        var fsum = 0.0;
        for (j = 0; j < Naug; j++)
        {
            var dval = vva_L[j];
            fsum += dval * dval;
        }
        f[0] += gfact * 0.5 * fsum;


        if (ce.glo_iorder < 1)
            return;

        adf_steps_7_8(nsigma, ipathl_L, ipathr_L, ithp_L, indobs_L, nxsize_L, nxlow_L, nplow_L, npsize_L, nblow_L, theta_L, vv2_KK, vv3_KK, bbb_L, bwork_L, this_group);

        /* compute gradient */
        fctgr_delta(ntheta, nsigma, icovl_L, icovr_L, ithc_L, ipathl_L, ipathr_L, ithp_L, vv2_KK, vv3_KK, this_group, delta_L);

        for (i = 0; i < Naug * ntheta; i += Naug)
            ltrivec(Naug, weight_L, delta_L + i);
        for (i = j = 0; j < ntheta; j++)
        {
            fsum = 0.0;
            for (k = 0; k < Naug; k++)
                fsum += vva_L[k] * delta_L[i++];
            grad_L[j] += fsum * gfact;
        }

        if (ce.glo_iorder < 2)
            return;

        for (j = m = 0; j < ntheta; j++)
            for (k = 0; k <= j; k++)
            {
                var pdelj = delta_L + Naug * j;
                var pdelk = delta_L + Naug * k;
                var itemp = 0.0;
                for (i = 0; i < Naug; i++)
                    itemp += pdelj[i] * pdelk[i];
                grad2_L[m++] += itemp * gfact;
            }
    }

    // delta (Naug x ntheta, column j-1 for parameter j <= ntheta) := d vech(Sigma_obs) / d theta.
    internal static unsafe void fctgr_delta(int ntheta, int nsigma, int* icovl_L, int* icovr_L, int* ithc_L, int* ipathl_L, int* ipathr_L, int* ithp_L, double* vv2_KK, double* vv3_KK, group_record this_group, double* delta_L)
    {
        int i, j, k, m, n;
        var icovl_pC2 = icovl_L - 1;
        var icovr_pC3 = icovr_L - 1;
        var ithc_pC4 = ithc_L - 1;
        var ipathl_pC5 = ipathl_L - 1;
        var ipathr_pC6 = ipathr_L - 1;
        var ithp_pC7 = ithp_L - 1;
        n = this_group.nobsvm;
        var Naug = (n + 1) * n / 2;
        for (i = 0; i < Naug * ntheta; i++)
            delta_L[i] = 0.0;

        for (i = 1; i <= this_group.ncov; i++)
        {
            j = ithc_pC4[i];
            if (j > ntheta)
                continue;
            var kj = icovl_pC2[i];
            k = icovr_pC3[i];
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
        for (i = 1; i <= this_group.npath; i++)
        {
            j = ithp_pC7[i];
            if (j > ntheta)
                continue;
            int kj = ipathr_pC6[i];
            int lx = ipathl_pC5[i];
            int lj = (j - 1) * Naug;
            for (int naug = 1; naug <= n; ++naug)
                for (m = 1; m <= naug; ++m)
                {
                    delta_L[lj] = vv2_KK[(kj - 1) * nsigma + naug - 1] * vv3_KK[(lx - 1) * nsigma + m - 1] + vv3_KK[(lx - 1) * nsigma + naug - 1] * vv2_KK[(kj - 1) * nsigma + m - 1] + delta_L[lj];
                    ++lj;
                }
        }
    }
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
    internal static int alx(group_record g)
    {
        int nalx;

        if (g.needmo != 0)
            nalx = g.nobsvm - 1;
        else
            nalx = g.nobsvm;
        return nalx;
    }
    internal static int weight_matrix_size(CEngine ce)
    {
        if (ce.glo_kftype == 0)
            return 0;
        return kf_adf_wls(ce) == 0 ? 1 : 2;
    }
    internal static unsafe void aly(int* o_L, int* e_L, int* w_L, int* iwork_L, int* ipathr_L, int* ithp_L, int* icovr_L, int* ithc_L, int nv, int npath, int ncov, int ntheta, int nlab, CEngine ce)
    {
        int i;
        int j;
        int k;
        var o_pC6 = o_L - 1;
        var e_pC7 = e_L - 1;
        var orphan_pC8 = w_L - 1;
        var iwork_pC9 = iwork_L - 1;
        var ipathr_pC10 = ipathr_L - 1;
        var ithp_pC11 = ithp_L - 1;
        /* zero adjustments counters */
        for (i = 1; i <= nv; ++i)
        {
            orphan_pC8[i] = 0;
            iwork_pC9[i] = 0;
        }

        if (npath > 0)
        {
            var idelta = ntheta + 1;
            // Mark the target (right hand side) of each path whose parameter
            // index is ntheta + 1, and count the paths to each target.
            for (j = 1; j <= npath; j++)
            {
                if (ithp_pC11[j] == idelta)
                    orphan_pC8[ipathr_pC10[j]] = 1;
                iwork_pC9[ipathr_pC10[j]] += 1;
            }
        }
        // Search list of variables and set orphans to 1, else set to 0.
        for (j = 1; j <= nv; ++j)
        {
            var enda = e_pC7[j];
            if (o_pC6[j] == 0 && orphan_pC8[j] != 0 && enda != 0 && iwork_pC9[j] < 2)
                k = 1;
            else
                k = 0;
            o_pC6[j] = k;
        }
    }
    internal static unsafe int alz(int* x_L, int n)
    {
        var pC1 = x_L - 1;
        for (int i = 1; i <= n; i++)
            if (pC1[i] != 0)
                return 0;
        return 1;
    }
    internal static unsafe void amd(int nv, int npath, int* ipathl_L, int* ipathr_L, int ncov, int* icovl_L, int* icovr_L, int* a_L, int* b_L, int* d_L, int* e_L, int* o_L, int* u_L, int* w_L)
    {
        int i;
        var k = a_L - 1;
        var b_pC10 = b_L - 1;
        ama(nv, u_L, e_L, d_L, w_L, a_L, npath, ipathl_L, ipathr_L);
        amb(nv, d_L, a_L, b_L, w_L, o_L, npath, ipathl_L, ipathr_L);
        if (nv == -1)
        {
            amc(-1, a_L, b_L, ncov, icovl_L, icovr_L);
            return;
        }
        for (i = 1; i <= nv; i++)
            b_pC10[i] = k[i];
    }
    internal static unsafe void ame(int* map_L, int n)
    {
        var pC1 = map_L - 1;
        if (n > 1)
        {
            var j = n / 2;
            var ilast = pC1 + n;
            for (int i = 1; i <= j; i++, ilast--)
            {
                var itemp = pC1[i];
                pC1[i] = *ilast;
                *ilast = itemp;
            }
        }
    }
    internal static unsafe void amf(int nv, int npath, int* ipathl_L, int* ipathr_L, int ncov, int* icovl_L, int* icovr_L, int* map_L, int* nlevel, int* nxsize_L, int* nesize_L, int* nxsiz0, int* a_L, int* b_L, int* d_L, int* e_L, int* o_L, int* u_L, int* w_L)
    {
        int j;
        int k;
        int l;
        int* map_pC8 = map_L - 1;
        int* pC9 = b_L - 1;
        int* pC10 = e_L - 1;
        var item_pC7 = u_L - 1;
        var d_pC9 = d_L - 1;
        var nsize_pC12 = nxsize_L - 1;
        var nend_pC12 = nesize_L - 1;
        *nlevel = 0;
        var nstart = 0;
        var nend = nv + 1;
        for (j = 1; j <= nv; j++)
            item_pC7[j] = 1;
        while (true)
        {
            amd(nv, npath, ipathl_L, ipathr_L, ncov, icovl_L, icovr_L, a_L, b_L, d_L, e_L, o_L, u_L, w_L);
            int nold = nstart;
            var nnew = nend;
            for (j = 1; j <= nv; j++)
            {
                if (d_pC9[j] != 0)
                    map_pC8[++nstart] = j;
                if (pC9[j] != 0)
                    map_pC8[--nend] = j;
            }
            *nlevel += 1;
            nsize_pC12[*nlevel] = nstart - nold;
            nend_pC12[*nlevel] = nnew - nend;
            for (j = 1; j <= nv; j++)
            {
                if (item_pC7[j] != 0 && pC9[j] == 0 && d_pC9[j] == 0)
                    item_pC7[j] = 1;
                else
                    item_pC7[j] = 0;
            }
            var more = false;
            for (l = 1; l <= nv; l++)
            {
                if (item_pC7[l] != 0 && pC10[l] == 0)
                {
                    more = true;
                    break;
                }
            }
            if (!more)
                break;
        }
        j = nstart;
        for (k = 1; k <= nv; k++)
        {
            if (item_pC7[k] != 0)
                map_pC8[++nstart] = k;
        }
        *nxsiz0 = nstart - j;

        /* reorder map so * exogenous x-variables, if any, are first,
         * then endogenous x-variables, * e-variables */
        ame(map_L, nstart);
        // Also reverse the order of the sizes of these lists..
        ame(nxsize_L, *nlevel);
        ame(nesize_L, *nlevel);
    }
    internal static unsafe void amg(ref System.Collections.Generic.List<ZenraraVariable> x_L, int* map_L, int n)
    {

        var map_pC2 = map_L - 1;
        for (int i = 1; i <= n; i++)
        {
            var k = map_pC2[i];
            if (k == i)
                continue;

            var j = i;
            var temp = x_L[i - 1];
            while (k != i)
            {
                x_L[j - 1] = x_L[k - 1];
                map_pC2[j] = j;
                j = k;
                k = map_pC2[k];
            }
            map_pC2[j] = j;
            x_L[j - 1] = temp;
        }
    }
    internal static unsafe void amh(int* map_L, int n, int* k_L)
    {

        var map_pC2 = map_L - 1;
        if (n <= 0)
            return;
        var k_pC2 = k_L - 1;
        for (int j = 1; j <= n; j++)
        {
            var jold = k_pC2[j];
            if (jold > 0)
                k_pC2[j] = map_pC2[jold];
        }
    }
    internal static unsafe void amj(int* ithc_L, int ncov, int ntheta, CEngine ce)
    {

        var ithc_pC2 = ithc_L - 1;

        for (int i = 1; i <= ncov; i++)
        {
            if (ithc_pC2[i] > ntheta)
                ithc_pC2[i] = ce.cresrv_nresrv + ithc_pC2[i];
            if (ithc_pC2[i] < 0)
                ithc_pC2[i] = (ce.cdone_ndone += 1) + ntheta;
        }
    }
    internal static unsafe void amk(int ntheta, int* npath, int ncov, int* icovl_L, int* icovr_L, int* icovx_L, int* ithc_L, int* iicovl_L, int* iicovr_L, int* ipathl_L, int* ipathr_L, int* ipathx_L, int* ithp_L, int nlevel, int nxsiz0, int* ncsiz0, int* nxsize_L, int* ncsize_L, int* npsize_L, int* nesize_L, int* nxlow_L, int* nclow_L, int* nplow_L, int* nqlow_L, int* nqsize_L, group_record this_group, CEngine ce)
    {

        int j, i;

        var i1_pC12 = icovl_L - 1;
        var i2_pC12 = icovr_L - 1;
        var nqlow_pC12 = nqlow_L - 1;
        var nplow_pC12 = nplow_L - 1;
        var nqsize_pC12 = nqsize_L - 1;
        var npsize_pC12 = npsize_L - 1;
        var nclow_pC12 = nclow_L - 1;
        var ncsize_pC12 = ncsize_L - 1;

        int* x = (int*)malloc((uint)(nlevel << 2));

        /* reverse relevant entries to make left and right */
        for (i = 1; i <= ncov; i++)
        {
            var jj = i2_pC12[i];
            var jl = i1_pC12[i];
            if (jl < jj)
            {
                var itemp = jl;
                i1_pC12[i] = jj;
                i2_pC12[i] = itemp;
            }
        }

        /* reorder ithc_L, ithp_L */
        ami(nlevel, nxsize_L, nesize_L, nxlow_L, x, npath, ipathl_L, ipathr_L, ithp_L, ncov, icovl_L, icovr_L, ithc_L, iicovl_L, iicovr_L, nqlow_L, nqsize_L, nplow_L, npsize_L, nclow_L, ncsize_L, ncsiz0, nxsiz0, ce);

        this_group.ncov = ncov;
        this_group.npath = *npath;
        this_group.ncsiz0 = *ncsiz0;
        this_group.nxsiz0 = nxsiz0;
        this_group.nlevel = nlevel;
        this_group.nsigma = nsigma_val(this_group);
        if (*ncsiz0 > 0)
        {
            var icovx_pC12 = icovx_L - 1;
            for (i = 1; i <= *ncsiz0; i++)
                icovx_pC12[i] = 0;
        }
        if (nlevel > 0)
        {
            int item;
            var icovx_pC12 = icovx_L - 1;
            for (i = 1; i <= nlevel; i++)
            {
                var itemp1 = ncsize_pC12[i];
                if (itemp1 > 0)
                {
                    item = nclow_pC12[i];
                    for (j = item; j <= item + itemp1 - 1; j++)
                        icovx_pC12[j] = i;
                }
            }
        }

        amj(ithc_L, ncov, ntheta, ce);
        amj(ithp_L, *npath, ntheta, ce);
        var ipathx_pC12 = ipathx_L - 1;
        for (i = 1; i <= nlevel; i++)
        {
            var itemp = nplow_pC12[i];
            for (j = itemp; j <= npsize_pC12[i] + itemp - 1; j++)
                ipathx_pC12[j] = i;
        }
        for (i = 1; i <= nlevel; i++)
        {
            var itemp = nqlow_pC12[i];
            for (j = itemp; j <= nqsize_pC12[i] + itemp - 1; j++)
                ipathx_pC12[j] = i;
        }

        /* Use ipathx_L to see if model nonrecursive */
        i = 0;
        int isum = 0, isum3 = 0;
        for (j = 1; j <= nlevel - 1; j += 2)
        {
            i = nqsize_pC12[j] + i;
            isum3 = nqsize_pC12[j + 1] + isum3;
        }
        if (j <= nlevel)
            isum = nqsize_pC12[j];
        if (isum3 + i + isum > 0)
            ce.xo.GroupNote(rr.xr("609_The model is nonrecursive."), 609);
        else
            ce.xo.GroupNote(rr.xr("610_The model is recursive."), 610);

        free(x);
    }
    internal static unsafe void amo(int n, int* ka_L, int* kb_L)
    {
        int j;

        var ka_pC2 = ka_L - 1;
        var kb_pC2 = kb_L - 1;
        if (n < 1)
            return;
        var n1 = n - 1;
        if (n1 < 1)
            return;
        for (var i = 1; i <= n1; i++)
        {
            for (j = i + 1; j <= n; j++)
            {
                int ptr;
                if (ka_pC2[i] > ka_pC2[j])
                {
                    ptr = ka_pC2[i];
                    ka_pC2[i] = ka_pC2[j];
                    ka_pC2[j] = ptr;
                    ptr = kb_pC2[i];
                    kb_pC2[i] = kb_pC2[j];
                    kb_pC2[j] = ptr;
                }
            }
        }
    }
    internal static unsafe void amp(double* s_L, int n, int npivot)
    {
        var s_pC2 = s_L - 1;
        for (int i = 1; i <= n; i++)
        {
            if (i == npivot)
                continue;
            var i2 = (i - 1) * i / 2;
            var i3 = i2;
            double dval = (i > npivot) ?
                s_pC2[(i2 + npivot)] : s_pC2[(npivot - 1) * npivot / 2 + i];
            int j;
            for (j = 1; j <= i; j++)
            {
                ++i3;
                if (j == npivot)
                    continue;
                var t_val = (j > npivot) ?
                    s_pC2[(j - 1) * j / 2 + npivot] : s_pC2[(npivot - 1) * npivot / 2 + j];
                s_pC2[i3] += t_val * dval;
            }
        }
    }
    internal static unsafe void amv(sbyte* s)
    {
        var pc1 = s;
        while (*pc1 != 0)
            pc1++;
        if (pc1 == s)
            return;
        while (true)
        {
            --pc1;
            if (*pc1 != ' ')
                return;
            *pc1 = (sbyte)'\0';
            if (pc1 == s)
                break;
        }
    }
    internal static int nkreal(int k)
    {
        return k;
    }

    internal static int nkint(int k)
    {
        return (k - 1) / 2 + 1;
    }
    internal static int chrls1Variables(string cand, List<ZenraraVariable> vvector)
    {
        for (int i = 0; i < vvector.Count; i++)
            if (String.Equals(vvector[i].sname(), cand, StringComparison.OrdinalIgnoreCase))
                return i + 1;
        return 0;
    }
    internal static unsafe void chrls1Parameters(string cand, ref List<CParameter> vvector, int* idx)
    {
        for (int i = 0; i < vvector.Count; i++)
            if (String.Equals(vvector[i].label(), cand, StringComparison.OrdinalIgnoreCase))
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
        var a_pC10 = a_L - 1;
        var x_pC11 = x_L - 1;
        double y, s, wc;
        int n1;
        int item1, item2, item3;
        int kl;
        for (i = 1; i <= n - 1; i++)
        {
            y = a_pC10[(i - 1) * i / 2 + i];
            if (y < err)
            {
                *ind = 1;
                return;
            }
            wc = 1.0 / y;
            x_pC11[i] = x_pC11[i] * wc;
            for (j = i + 1; j <= n; j++)
            {
                var vectortemp = (j - 1) * j / 2 + i;
                s = a_pC10[vectortemp] * wc;
                for (item3 = j; item3 <= n; item3++)
                {
                    item1 = (item3 - 1) * item3 / 2;
                    item2 = item1 + j;
                    a_pC10[item2] = a_pC10[item2] - a_pC10[(i + item1)] * s;
                }
                x_pC11[j] = x_pC11[j] - (x_pC11[i] * a_pC10[vectortemp]);
                a_pC10[vectortemp] = s;
            }
        }
        k = n + 1;

        y = a_pC10[k * n / 2];
        if (y < err)
        {
            *ind = 1;
            return;
        }

        x_pC11[n] = x_pC11[n] / y;
        for (k = 2; k <= n; k++)
        {
            kl = n + 1 - k;
            for (n1 = n; n1 > kl; n1--)
                x_pC11[kl] = x_pC11[kl] - a_pC10[(n1 - 1) * n1 / 2 + kl] * x_pC11[n1];
        }
        *ind = 0;
        return;
    }
    internal static unsafe void chvers(int n, double* x_L, double* y_L, double* z_L, double* det, double eps, int* kbad)
    {
        int item1, item2, i;
        var y_pC11 = y_L - 1;
        var x_pC12 = x_L - 1;
        var z_pC12 = z_L - 1;
        double y1;
        item1 = (n + 1) * n / 2;
        for (i = 1; i <= item1; i++)
            y_pC11[i] = x_pC12[i];
        *det = 1.0;
        for (item2 = 1; item2 <= n; item2++)
        {
            y1 = y_pC11[1];
            if (y1 < eps)
            {
                *kbad = 1;
                return;
            }
            *det = *det * y1;
            y1 = 1.0 / y1;
            for (int j = 1, k = 1; j <= n; j++)
            {
                k = j + k - 1;
                z_pC12[j] = y_pC11[k];
            }
            int m = 1, l = 0;
            for (int i1 = 2; i1 <= n; i1++)
            {
                ++m;
                for (int j1 = 2; j1 <= i1; j1++)
                {
                    l = l + 1;
                    ++m;
                    y_pC11[l] = y_pC11[m] - z_pC12[j1] * (y1 * z_pC12[i1]);
                }
            }
            for (int j = 2; j <= n; j++)
            {
                ++l;
                y_pC11[l] = -(z_pC12[j] * y1);
            }
            y_pC11[item1] = -y1;
        }
        for (int j = 1; j <= item1; j++)
            y_pC11[j] = -y_pC11[j];
        *kbad = 0;
        return;
    }
    internal static unsafe int vswprintf(char* _String, char* _Format, sbyte* _Ap)
    {
        return _vswprintf(_String, _Format, _Ap);
    }
    internal static unsafe void ana(CAutoInt* a)
    {
        ayh(a->xi1);
    }
}
