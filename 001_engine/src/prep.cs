using System;
using System.Collections.Generic;

partial class Module1
{
    // Builds each group's model structure (variables in level order, paths and covariances sorted
    // by level, the level tables), the start values and the fixed values in theta, and the
    // parameter summary.
    internal static unsafe void prep(double* theta_L, CEngine ce)
    {
        ce.cdone_ndone = 0;
        ce.cresrv_nresrv = 0;
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            int nv = g.nv;
            // One int per variable plus one spare, four bytes each: nv = 10 gives 44 bytes.
            uint size = (uint)((nv + 1) * 4);
            int* a = (int*)malloc(size), b = (int*)malloc(size), d = (int*)malloc(size), e = (int*)malloc(size);
            int* o = (int*)malloc(size), u = (int*)malloc(size), w = (int*)malloc(size), map = (int*)malloc(size);
            int* inv = (int*)malloc(size), nxsize = (int*)malloc(size), nesize = (int*)malloc(size);
            int nlevel, nxsiz0;

            mark_exogenous(e, nv, g.ipathl, g.npath);
            order_by_level(nv, g.npath, g.ipathl, g.ipathr, g.ncov, g.icovl, g.icovr, map, &nlevel, nxsize, nesize, &nxsiz0, a, b, d, e, o, u, w);
            reverse_ints(map, nxsiz0);   // the exogenous block in its first order, so that "%" stays first
            // inv inverts map. map holds the old 1-based number at each new position, and inv
            // holds the new number at each old one: map = {3, 1, 2} gives inv = {2, 3, 1}. map
            // must be a permutation of 1..nv, or some inv entries stay unset.
            for (int i = 1; i <= nv; i++)
            {
                inv[map[i - 1] - 1] = i;
            }
            // Every index array is renumbered with the same inv before level_structure compares
            // indices against the level ranges.
            renumber_indices(inv, g.npath, g.ipathl);
            renumber_indices(inv, g.npath, g.ipathr);
            renumber_indices(inv, g.ncov, g.icovl);
            renumber_indices(inv, g.ncov, g.icovr);
            renumber_indices(inv, g.ncov, g.iicovl);
            renumber_indices(inv, g.ncov, g.iicovr);
            renumber_indices(inv, g.nobsvm, g.indobs);
            // reducx, reduce_rows and expanx take indobs ascending: the observed variables (and their data columns) in the new order.
            int[] obs = new int[g.nobsvm], col = (int[])ce.GroupInputs[g.index].DataColumn.Clone();
            for (int i = 0; i < g.nobsvm; i++) obs[i] = g.indobs[i];
            // The new numbers are sorted stably, and indobs is permuted to ascending order by the
            // result.
            int[] oorder = StableOrder(obs);
            Permute(g.indobs, oorder);
            // col is a copy, so reads see the old column order while DataColumn is rewritten in
            // place. Only entries from needmo on carry a data column here.
            for (int i = g.needmo; i < g.nobsvm; i++) ce.GroupInputs[g.index].DataColumn[i - g.needmo] = col[oorder[i] - g.needmo];
            // VariableVector follows the same map, so the names keep matching the new numbers.
            permute_variables(ref g.VariableVector, map, nv);

            // At least one entry, so nlevel = 0 still gets a nonzero allocation.
            uint lsize = (uint)(Math.Max(nlevel, 1) * 4);
            g.nxsize = (int*)malloc(lsize);
            g.nxlow = (int*)malloc(lsize);
            g.nplow = (int*)malloc(lsize);
            g.npsize = (int*)malloc(lsize);
            g.nqlow = (int*)malloc(lsize);
            g.nqsize = (int*)malloc(lsize);
            g.nclow = (int*)malloc(lsize);
            g.ncsize = (int*)malloc(lsize);
            g.nblow = (int*)malloc(lsize);
            g.icovx = (int*)malloc((uint)(g.ncov * 4));
            g.ipathx = (int*)malloc((uint)(g.npath * 4));
            // nxsize is copied because the local one is freed at the end of each group.
            for (int m = 0; m < nlevel; m++)
            {
                g.nxsize[m] = nxsize[m];
            }
            ce.xo.Xml_SetCurrentGroup(g.index);
            int npath = g.npath;
            int ncsiz0;
            level_structure(ce.glo_ntheta, &npath, g.ncov, g.icovl, g.icovr, g.icovx, g.ithc, g.iicovl, g.iicovr, g.ipathl, g.ipathr, g.ipathx, g.ithp, nlevel, nxsiz0, &ncsiz0, g.nxsize, g.ncsize, g.npsize, nesize, g.nxlow, g.nclow, g.nplow, g.nqlow, g.nqsize, g, ce);
            ComputeBlockSizes(nlevel, g.nblow, g.nxsize, g.nqsize, ce);

            free(a); free(b); free(d); free(e); free(o); free(u); free(w); free(map); free(inv); free(nxsize); free(nesize);
        }
        SummarizeGroupVariables(ce);

        // Start values by the kind of parameter, then the user's; then the fixed values.
        int ntheta = ce.glo_ntheta;
        // One entry per free parameter and per constant, plus one spare.
        int* iclass = (int*)malloc((uint)((ntheta + ce.glo_nconst + 1) * 4));
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            ClassifyParameters(g.ncov, g.icovl, g.icovr, g.ithc, g.npath, g.ipathr, g.ithp, iclass, g.VariableVector);
        }
        // The order matters: defaults by class come first, then the user's start values (keys
        // 1-based) overwrite them.
        InsertStartValuesInTheta(ntheta, iclass, theta_L, ce);
        free(iclass);
        foreach (KeyValuePair<int, double> start in ce.StartValues)
        {
            theta_L[start.Key - 1] = start.Value;
        }
        // Fixed values go after the ntheta free parameters, in list order, so theta_L must hold
        // ntheta plus one entry per dubl record.
        int k = ntheta;
        for (dubl* p = ce.dubl_first; p != null; p = p->next)
        {
            theta_L[k++] = p->val;
        }

        // isumf is cleared once, before any group is summarized.
        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                ce.isumf[i, j] = 0;
            }
        }
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            sumpat(g.npath, g.ipathl, g.ipathr, g.ithp, ref g.VariableVector, ce);
            sumcov(g.ncov, g.icovl, g.icovr, g.ithc, ce);
        }
    }

    // One step of the level peeling: d marks the unassigned (u) endogenous (not e) variables
    // that no other unassigned variable depends on, except through a feedback loop with them;
    // a marks none, so every variable stays in the system.
    internal static unsafe void peel_sinks(int nv, int* u_L, int* e_L, int* d_L, int* w_L, int* a_L, int npath, int* ipathl_L, int* ipathr_L)
    {
        // reach is an nv by nv 0/1 matrix in which row v marks what v reaches. It costs nv*nv*4
        // bytes, which is 40,000 for nv = 100.
        int* reach = (int*)malloc((uint)(nv * nv * 4));
        for (int i = 0; i < nv * nv; i++) reach[i] = 0;
        for (int v = 1; v <= nv; v++)
        {
            d_L[v - 1] = 0;
            a_L[v - 1] = 0;
            if (u_L[v - 1] == 0 || e_L[v - 1] != 0)
            {
                continue;
            }
            // w: the unassigned endogenous variables reachable from v along paths (cause to effect).
            int* row = reach + (v - 1) * nv;
            // w serves as a queue. Each variable enters it at most once because its row mark is
            // set first, so w needs nv entries.
            int n = 0;
            w_L[n++] = v;
            row[v - 1] = 1;
            for (int q = 0; q < n; q++)
            {
                int from = w_L[q];
                for (int p = 0; p < npath; p++)
                {
                    int to = ipathl_L[p];
                    if (ipathr_L[p] == from && row[to - 1] == 0 && u_L[to - 1] != 0 && e_L[to - 1] == 0)
                    {
                        row[to - 1] = 1;
                        w_L[n++] = to;
                    }
                }
            }
        }
        for (int v = 1; v <= nv; v++)
        {
            if (u_L[v - 1] == 0 || e_L[v - 1] != 0)
            {
                continue;
            }
            // v is a sink when everything it reaches also reaches v back. With paths 1 to 2, 2 to
            // 1 and 2 to 3, variable 3 is a sink and 1 and 2 are not. Skipped variables keep d =
            // 0.
            int sink = 1;
            for (int x = 1; x <= nv && sink != 0; x++)
            {
                if (reach[(v - 1) * nv + x - 1] != 0 && reach[(x - 1) * nv + v - 1] == 0)
                {
                    sink = 0;
                }
            }
            d_L[v - 1] = sink;
        }
        free(reach);
    }

    // The second step of the level peeling: no variable is put at the back (a stays zero), so
    // the unique variables stay in the system of variables.
    internal static unsafe void peel_back(int nv, int* d_L, int* a_L, int* b_L, int* w_L, int* o_L, int npath, int* ipathl_L, int* ipathr_L)
    {
        for (int v = 0; v < nv; v++)
        {
            a_L[v] = 0;
        }
    }

    // peel_level calls this only for nv == -1: there is nothing to do.
    internal static unsafe void amc(int k, int* a_L, int* b_L, int ncov, int* icovl_L, int* icovr_L)
    {
    }

    // Sorts paths and covariances by level (variables in level order: 1..nxsiz0 exogenous, then
    // the level blocks), and fills the level tables: nxlow, nplow/npsize (paths into the level
    // from earlier variables), nqlow/nqsize (paths within the level), nclow/ncsize (covariances
    // of the level), ncsiz0 (covariances of the exogenous block). Positions are 1-based.
    internal static unsafe void sort_by_level(int nlevel, int* nxsize_L, int* nesize_L, int* nxlow_L, int* x, int* npath, int* ipathl_L, int* ipathr_L, int* ithp_L, int ncov, int* icovl_L, int* icovr_L, int* ithc_L, int* iicovl_L, int* iicovr_L, int* nqlow_L, int* nqsize_L, int* nplow_L, int* npsize_L, int* nclow_L, int* ncsize_L, int* ncsiz0, int nxsiz0, CEngine ce)
    {
        // Exogenous variables are 1..nxsiz0, so level 1 starts right after them: nxsiz0 = 3 and
        // nxsize = {2, 4} give nxlow = {4, 6}.
        int low = nxsiz0 + 1;
        for (int m = 0; m < nlevel; m++)
        {
            nxlow_L[m] = low;
            low += nxsize_L[m];
        }
        int np = *npath;
        int[] plevel = new int[np];
        for (int p = 0; p < np; p++)
        {
            int l = LevelOf(ipathl_L[p], nlevel, nxlow_L, nxsize_L);
            // between-level paths of level l sort as 2l-1, within-level ones as 2l
            plevel[p] = 2 * l - (LevelOf(ipathr_L[p], nlevel, nxlow_L, nxsize_L) < l ? 1 : 0);
        }
        // The sort is stable, so paths with the same key keep their input order.
        int[] porder = StableOrder(plevel);
        Permute(ipathl_L, porder);
        Permute(ipathr_L, porder);
        Permute(ithp_L, porder);
        int pos = 1;
        for (int m = 0; m < nlevel; m++)
        {
            nplow_L[m] = pos;
            npsize_L[m] = 0;
            // Keys are taken in ascending order: each level gets its 2l-1 run, then its 2l run. A
            // level with no such paths gets size 0 and a low equal to the next position.
            while (pos <= np && plevel[porder[pos - 1]] == 2 * (m + 1) - 1) { npsize_L[m]++; pos++; }
            nqlow_L[m] = pos;
            nqsize_L[m] = 0;
            while (pos <= np && plevel[porder[pos - 1]] == 2 * (m + 1)) { nqsize_L[m]++; pos++; }
        }

        int[] clevel = new int[ncov];
        for (int c = 0; c < ncov; c++)
        {
            clevel[c] = LevelOf(icovl_L[c], nlevel, nxlow_L, nxsize_L);   // icovl >= icovr
        }
        int[] corder = StableOrder(clevel);
        Permute(icovl_L, corder);
        Permute(icovr_L, corder);
        Permute(ithc_L, corder);
        Permute(iicovl_L, corder);
        Permute(iicovr_L, corder);
        // Level-0 covariances (both variables exogenous, since icovl >= icovr) sort first and are
        // counted as ncsiz0.
        pos = 1;
        while (pos <= ncov && clevel[corder[pos - 1]] == 0) pos++;
        *ncsiz0 = pos - 1;
        for (int m = 0; m < nlevel; m++)
        {
            nclow_L[m] = pos;
            ncsize_L[m] = 0;
            while (pos <= ncov && clevel[corder[pos - 1]] == m + 1) { ncsize_L[m]++; pos++; }
        }
    }

    /// <summary>
    /// Returns the level 1..nlevel of variable v, or 0 when v lies in no level block, as the
    /// exogenous block 1..nxsiz0 does.
    /// </summary>
    private static unsafe int LevelOf(int v, int nlevel, int* nxlow_L, int* nxsize_L)
    {
        for (int m = 0; m < nlevel; m++)
        {
            if (v >= nxlow_L[m] && v < nxlow_L[m] + nxsize_L[m]) return m + 1;
        }
        return 0;
    }

    /// <summary>
    /// Returns the indices of key ordered by key. OrderBy is a stable sort, so ties keep index
    /// order: key = {2, 1, 2} gives {1, 0, 2}.
    /// </summary>
    private static int[] StableOrder(int[] key)
    {
        return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Range(0, key.Length), i => key[i]));
    }

    /// <summary>
    /// x[i] becomes the old x[order[i]]. The copy comes first so reads never see values already
    /// moved. Only the first order.Length entries change.
    /// </summary>
    private static unsafe void Permute(int* x, int[] order)
    {
        int[] old = new int[order.Length];
        for (int i = 0; i < order.Length; i++) old[i] = x[i];
        for (int i = 0; i < order.Length; i++) x[i] = old[order[i]];
    }
}
