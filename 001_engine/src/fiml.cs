// Full-information ML for incomplete raw data (zz_Missing, got[60]): miss finds the missing-value
// patterns; fctgr_TransformedF adds one ML term per pattern through fiml_pattern.
using System.Collections.Generic;
using System.Linq;
using ClassLibrary1;

public partial class CEngine
{
    // The cases of a group that have the same observed variables.
    internal class MissPattern
    {
        public int[] map;      // the observed rows of scov, 1-based and increasing ("%" = row 1 always)
        public double[] moments;     // the moments of (1, observed values) of those cases, packed
        public double share;       // their share of the group's cases
    }

    // The patterns of each group (by index), set by miss.
    internal List<MissPattern>[] MissPatterns;
}

partial class Module1
{
    // For each group: the missing-value patterns of its raw data with their moments, and as the
    // starting moments in scov (restored after every fit by newt_killspread) the moments of all
    // available pairs of values. A group given by its moments is one complete pattern. The mean
    // structure is needed (needmo), since every case contributes its means; the ML constant detsuf
    // is 0, so that CMIN is the function of the log likelihood less SaturatedFit.
    internal static unsafe void miss(CEngine ce)
    {
        // One list per group index, filled in group order below; groups given by moments get a
        // single complete pattern.
        ce.MissPatterns = new List<CEngine.MissPattern>[ce.glo_ngroup];
        // With detsuf 0 for the run and for every group (below), no constant term is added to the
        // ML function.
        ce.detsuc_detsuf = 0.0;
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            CEngine.GroupInput gi = ce.GroupInputs[g.index];
            List<CEngine.MissPattern> pats = ce.MissPatterns[g.index] = new List<CEngine.MissPattern>();
            // Row 1 of scov is the constant, so p counts it. The packed lower triangle has ns
            // entries; for example p = 3 gives ns = 6.
            int p = g.nobsvm;
            int ns = (p + 1) * p / 2;
            int i, j, k;
            if (g.needmo == 0)
            {
                throw new QError(1, su.Macro(rr.xr("11540_%1: estimation with missing values needs MeansAndIntercepts."), g.name), ce.xo);
            }
            g.detsuf = 0.0;
            // With no cases the group's moments stand for one pattern that observes every row,
            // with share 1.
            if (gi.Cases.Count == 0)
            {
                double[] all = new double[ns];
                for (i = 0; i < ns; i++) all[i] = g.scov[i];
                pats.Add(new CEngine.MissPattern { map = Enumerable.Range(1, p).ToArray(), moments = all, share = 1.0 });
                continue;
            }
            double[] z = new double[p];
            double[] sum = new double[ns];
            int[] cnt = new int[ns];
            int[] n = new int[gi.Cases.Count];
            foreach (double[] c in gi.Cases)
            {
                List<int> map = new List<int>();
                for (i = 1; i <= p; i++)
                {
                    // z[0] is the constant 1; row i >= 2 reads data column DataColumn[i - 2]. A
                    // value is missing only when it equals the missing-value marker exactly.
                    z[i - 1] = i == 1 ? 1.0 : c[gi.DataColumn[i - 2]];
                    if (z[i - 1] != dbGetZenraraMissingValue()) map.Add(i);
                }
                // Maps are built in increasing row order, so SequenceEqual finds the same set of
                // observed rows.
                CEngine.MissPattern pt = pats.Find(q => q.map.SequenceEqual(map));
                if (pt == null)
                {
                    pt = new CEngine.MissPattern { map = map.ToArray(), moments = new double[(map.Count + 1) * map.Count / 2] };
                    pats.Add(pt);
                }
                // There are never more patterns than cases, so n, sized by the case count, holds
                // one count per pattern.
                n[pats.IndexOf(pt)]++;
                // k walks the pattern's own packed triangle, while sum and cnt use the full-order
                // index (r - 1) r / 2 + c - 1. For example, map {1, 3} sends k = 0, 1, 2 to full
                // entries 0, 3 and 5.
                for (i = 1, k = 0; i <= map.Count; i++)
                {
                    for (j = 1; j <= i; j++, k++)
                    {
                        double zz = z[map[i - 1] - 1] * z[map[j - 1] - 1];
                        pt.moments[k] += zz;
                        sum[(map[i - 1] - 1) * map[i - 1] / 2 + map[j - 1] - 1] += zz;
                        cnt[(map[i - 1] - 1) * map[i - 1] / 2 + map[j - 1] - 1]++;
                    }
                }
            }
            for (k = 0; k < pats.Count; k++)
            {
                // A pattern exists only once a case was added to it, so n[k] >= 1 here.
                for (i = 0; i < pats[k].moments.Length; i++) pats[k].moments[i] /= n[k];
                pats[k].share = (double)n[k] / gi.Cases.Count;
            }
            for (i = 0; i < ns; i++)
            {
                // A pair never observed together gets 0. scov_b keeps these moments because
                // fiml_pattern overwrites g.scov.
                g.scov[i] = cnt[i] > 0 ? sum[i] / cnt[i] : 0.0;
                g.scov_b[i] = g.scov[i];
            }
        }
    }

    // One pattern's ML term gf/2 (log|Sigma_oo| + tr(S_o Sigma_oo^-1)) on its observed rows o, with
    // gf := gf * the pattern's share of the cases; g.scov := S_o and v := Sigma_oo^-1, both put into
    // order nobsvm with zeros elsewhere, so that the ML derivatives of fctgr_TransformedF apply as
    // they are. double.MaxValue when Sigma_oo is not positive definite.
    internal static unsafe double fiml_pattern(CEngine.MissPattern pt, group_record g, double* sig, double* work, double* v, double* gf, CEngine ce)
    {
        int k = pt.map.Length, kt = (k + 1) * k / 2, i, j, a, b;
        // sk, vk and sc share one block of 3 kt doubles, so the single free(sk) releases all
        // three.
        double* sk = (double*)malloc((uint)(3 * kt * 8));
        double* vk = sk + kt;
        double* sc = vk + kt;   // tr2 wants its two matrices in the same heap
        double fg;
        *gf = *gf * pt.share;
        for (i = 1; i <= k; i++)
        {
            for (j = 1; j <= i; j++)
            {
                a = pt.map[i - 1];
                b = pt.map[j - 1];
                // Sigma_oo is gathered from the full-order sig through map; sc takes the pattern's
                // moments, which are already in the pattern's order.
                sk[(i - 1) * i / 2 + j - 1] = sig[(a - 1) * a / 2 + b - 1];
                sc[(i - 1) * i / 2 + j - 1] = pt.moments[(i - 1) * i / 2 + j - 1];
            }
        }
        fg = ml_kernel(k, sc, sk, work, *gf, vk, ce);
        // Every row outside the pattern must read as zero in v and g.scov, so both are cleared in
        // full before the scatter.
        for (i = 0; i < (g.nobsvm + 1) * g.nobsvm / 2; i++)
        {
            v[i] = 0.0;
            g.scov[i] = 0.0;
        }
        for (i = 1; i <= k; i++)
        {
            for (j = 1; j <= i; j++)
            {
                a = pt.map[i - 1];
                b = pt.map[j - 1];
                v[(a - 1) * a / 2 + b - 1] = vk[(i - 1) * i / 2 + j - 1];
                g.scov[(a - 1) * a / 2 + b - 1] = sc[(i - 1) * i / 2 + j - 1];
            }
        }
        free(sk);
        return fg;
    }
}
