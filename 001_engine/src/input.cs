/*
 * Turns each group's parsed paths, covariances and input names into the 1-based index arrays and
 * parameter numbers the fitting code reads. FinishInput runs once after the last group has been
 * parsed. It closes that group, checks each group, sets variable roles and adds default variances
 * and covariances. It then numbers parameters in two passes over all groups, sets glo_ntheta,
 * resolves the fixed values and builds the observed-variable lists. ParameterKey (a wrapper over
 * alphan2), ParameterIndex and ConstraintSide classify and number parameter texts. They share
 * state through CEngine: ParameterVector, ParameterLabelToIndex, StartValues and the flst value
 * list.
 */
using System.Collections.Generic;
using System.Globalization;
using ClassLibrary1;

partial class Module1
{
    // Reads a number from the first maxChars characters of x. key: 0 empty, 1 not a number, 2 a number.
    internal static unsafe void ReadNumber(char* x, double* farg, int* key, int maxChars, bool english)
    {
        // The scan stops at maxChars or at the first NUL, whichever comes first, so a buffer
        // without a terminator is read no further than maxChars.
        int n = 0;
        while (n < maxChars && x[n] != '\0') n++;
        string s = new string(x, 0, n).Trim();
        *farg = 0.0;
        if (s.Length == 0)
        {
            *key = 0;
            return;
        }
        double value;
        // With english the invariant culture is used, so "1.5" and "1e3" read as 1.5 and 1000;
        // otherwise the current culture decides the decimal separator. NumberStyles.Float allows
        // sign, decimal point and exponent but no thousands separators, so "1,000" is key 1 under
        // the invariant culture.
        if (double.TryParse(s, NumberStyles.Float, english ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture, out value))
        {
            *key = 2;
            *farg = value;
        }
        else
        {
            *key = 1;
        }
    }

    // A parameter text as alphan2 reads it: 0 none, 1 label, 2 start value, 3 fixed value.
    internal static unsafe int ParameterKey(string par, out double value)
    {
        int key = 0;
        double x = 0.0;
        // A null text skips alphan2 and yields key 0 with value 0, which ParameterIndex treats as
        // a new free parameter.
        if (par != null)
        {
            // alphan2 reads a NUL-terminated char pointer, so the text is copied into a stack
            // buffer one char longer than the string.
            char* buf = stackalloc char[par.Length + 1];
            for (int i = 0; i < par.Length; i++) buf[i] = par[i];
            buf[par.Length] = '\0';
            alphan2(&key, &x, buf);
        }
        value = x;
        return key;
    }

    // Finishes the input: closes the last group, adds the default variances and covariances,
    // numbers the parameters of all groups (labelled first, then unlabelled, then the fixed
    // values as ntheta + k), finds the observed variables, and resolves the model constraints.
    internal static unsafe void FinishInput(CEngine ce)
    {
        // Must run first: it sets the last group's nsize and counts, which the checks below read.
        close_group(ce);
        // This runs before any term's fixed value is listed through flst below.
        ce.flst(1.0);   // constant 1 is the value 1

        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            CEngine.GroupInput gi = ce.GroupInputs[g.index];
            List<ZenraraVariable> vv = g.VariableVector;
            // nsize is 0 here only when neither a sample size nor raw data cases were given for
            // the group.
            if (g.nsize < 1)
            {
                throw new QError(1, su.Macro(rr.xr("11506_The sample size of %1 must be at least 1."), g.name), ce.xo);
            }
            if (gi.InputNames.Count == 0)
            {
                throw new QError(1, su.Macro(rr.xr("11507_%1 has no observed variables."), g.name), ce.xo);
            }
            foreach (CEngine.StructureTerm t in gi.Paths)
            {
                // A path whose cause is "%" is a mean or intercept; needmo is set only when
                // add_mean_structure ran for the group.
                if (t.right == "%" && g.needmo == 0)
                {
                    throw new QError(1, su.Macro(rr.xr("11508_A mean or an intercept of %1 needs MeansAndIntercepts."), t.left), ce.xo);
                }
            }
            // Roles: 2 when a path comes into the variable from another variable, else 1.
            foreach (ZenraraVariable v in vv)
            {
                // Roles are reset and rebuilt from the paths, so a variable whose only incoming
                // path is from "%" stays exogenous (role 1).
                v.setRole(1);
            }
            foreach (CEngine.StructureTerm t in gi.Paths)
            {
                if (t.right != "%")
                {
                    vv[VariableIndex(t.left, vv) - 1].setRole(2);
                }
            }
            // Unique variables: unobserved, exogenous, a single path out, fixed at 1.
            bool[] unique = new bool[vv.Count];
            for (int j = 0; j < vv.Count; j++)
            {
                string name = vv[j].sname();
                int nout = 0;
                bool fixed1 = false;
                // Counts the paths leaving the variable. fixed1 is overwritten by each one, so it
                // describes only the last such path, which is the only one when nout is 1.
                // Example: path y <- e with par "1" gives key 3 and x 1, so fixed1 is true.
                foreach (CEngine.StructureTerm t in gi.Paths)
                {
                    if (eqi(t.right, name))
                    {
                        double x;
                        nout++;
                        fixed1 = ParameterKey(t.par, out x) == 3 && x == 1.0;
                    }
                }
                // Observed status is a case-insensitive match against the input names, so an
                // observed error term is never unique.
                unique[j] = vv[j].role() == 1 && name != "%" && nout == 1 && fixed1 && !gi.InputNames.Exists(s => eqi(s, name));
            }
            // Pairs i <= j of exogenous variables, "%" excluded. A variance is added when default
            // variances are on, and a covariance when default covariances are on and neither side
            // is unique. Example: exogenous x1, x2 and unique e1 give var(x1), var(x2), var(e1)
            // and cov(x2, x1), but no covariance with e1.
            for (int j = 0; j < vv.Count; j++)
            {
                if (vv[j].role() != 1 || vv[j].sname() == "%") continue;
                for (int i = 0; i <= j; i++)
                {
                    if (vv[i].role() != 1 || vv[i].sname() == "%") continue;
                    if (i != j && (0 == ce.prep_GenerateDefaultCovariances || unique[i] || unique[j])) continue;
                    if (i == j && 0 == ce.prep_GenerateDefaultVariances) continue;
                    string a = vv[j].sname(), b = vv[i].sname();
                    // A term already given in either order blocks the default. A null par becomes
                    // key 0, that is, a new unlabelled free parameter.
                    if (!gi.Covs.Exists(t => (eqi(t.left, a) && eqi(t.right, b)) || (eqi(t.left, b) && eqi(t.right, a))))
                    {
                        gi.Covs.Add(new CEngine.StructureTerm { left = a, right = b, par = null });
                    }
                }
            }
            if (g.needmo != 0)
            {
                // Par "1" makes the moment of "%" a fixed value rather than a free parameter.
                gi.Covs.Add(new CEngine.StructureTerm { left = "%", right = "%", par = "1" });
            }
        }

        // Labelled parameters, in order of first appearance over all groups.
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            CEngine.GroupInput gi = ce.GroupInputs[g.index];
            foreach (CEngine.StructureTerm t in Terms(gi))
            {
                double x;
                // Only labelled terms are numbered in this pass. It covers every group before any
                // unlabelled number is handed out, so labels take numbers 1..L.
                if (ParameterKey(t.par, out x) != 1) continue;
                int idx;
                ParameterLabelIndex(t.par, ref ce.ParameterVector, &idx);
                // idx 0 means the label is new. Its number is the list length after Add, and the
                // dictionary key is lower-cased, so labels match case-insensitively. Example: "a"
                // in group 1, then "B" and "A" in group 2 give a = 1, b = 2.
                if (idx == 0)
                {
                    ce.ParameterVector.Add(new CParameter(t.par));
                    ce.ParameterLabelToIndex[t.par.ToLower()] = ce.ParameterVector.Count;
                }
            }
        }

        // Unlabelled parameters, and the fixed values as -k until ntheta is known.
        int ntheta = ce.ParameterVector.Count;
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            CEngine.GroupInput gi = ce.GroupInputs[g.index];
            List<ZenraraVariable> vv = g.VariableVector;
            // Recounted because default variances, covariances and the "%" term have been added to
            // the lists since close_group.
            g.nv = vv.Count;
            g.npath = gi.Paths.Count;
            g.ncov = gi.Covs.Count;
            g.ipathl = (int*)malloc((uint)(g.npath * 4));
            g.ipathr = (int*)malloc((uint)(g.npath * 4));
            g.ithp = (int*)malloc((uint)(g.npath * 4));
            g.icovl = (int*)malloc((uint)(g.ncov * 4));
            g.icovr = (int*)malloc((uint)(g.ncov * 4));
            g.iicovl = (int*)malloc((uint)(g.ncov * 4));
            g.iicovr = (int*)malloc((uint)(g.ncov * 4));
            g.ithc = (int*)malloc((uint)(g.ncov * 4));
            for (int i = 0; i < g.npath; i++)
            {
                CEngine.StructureTerm t = gi.Paths[i];
                g.ipathl[i] = VariableIndex(t.left, vv);
                g.ipathr[i] = VariableIndex(t.right, vv);
                g.ithp[i] = ParameterIndex(t.par, ref ntheta, ce);
            }
            for (int i = 0; i < g.ncov; i++)
            {
                CEngine.StructureTerm t = gi.Covs[i];
                // icovl/icovr and iicovl/iicovr start as identical copies of the 1-based variable
                // indices.
                g.icovl[i] = g.iicovl[i] = VariableIndex(t.left, vv);
                g.icovr[i] = g.iicovr[i] = VariableIndex(t.right, vv);
                g.ithc[i] = ParameterIndex(t.par, ref ntheta, ce);
            }
        }
        // glo_ntheta is now the number of free parameters; the negative fixed-value numbers can be
        // resolved only after it is set.
        ce.glo_ntheta = ntheta;
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            for (int i = 0; i < g.npath; i++) ResolveNegativeIndex(ref g.ithp[i], ce);
            for (int i = 0; i < g.ncov; i++) ResolveNegativeIndex(ref g.ithc[i], ce);

            // The observed variables of the model, "%" first, in data order.
            CEngine.GroupInput gi = ce.GroupInputs[g.index];
            List<int> obs = new List<int>();
            List<int> cols = new List<int>();
            // With means, "%" is variable 1, because add_mean_structure inserts it at position 0.
            if (g.needmo != 0) obs.Add(1);
            // Input columns naming no model variable are skipped. DataColumn maps each observed
            // variable other than "%" to its data column. Example: inputs [x, z, y] with model
            // variables x and y give cols [0, 2].
            for (int c = 0; c < gi.InputNames.Count; c++)
            {
                int k = VariableIndex(gi.InputNames[c], g.VariableVector);
                if (k > 0)
                {
                    obs.Add(k);
                    cols.Add(c);
                }
            }
            gi.DataColumn = cols.ToArray();
            g.nobsvm = obs.Count;
            g.indobs = (int*)malloc((uint)(g.nobsvm * 4));
            for (int i = 0; i < g.nobsvm; i++) g.indobs[i] = obs[i];

            // The counts stated by Variablecount, Ovariablecount and Uvariablecount.
            int nvar = g.nv - g.needmo, nobs = g.nobsvm - g.needmo;
            if ((g.got_vcount != 0 && g.igot_vcount != nvar) || (g.got_ovcount != 0 && g.igot_ovcount != nobs) || (g.got_uvcount != 0 && g.igot_uvcount != nvar - nobs))
            {
                throw new QError(1, su.Macro(rr.xr("11521_%1 has %2 variables, %3 observed and %4 unobserved, not as many as the variable counts state."), g.name, nvar, nobs, nvar - nobs), ce.xo);
            }
        }

        // Model constraints: label = label, or label = number.
        foreach (CEngine.PendingConstraint pc in ce.PendingConstraints)
        {
            // The left side must be a known label. The right side may also be a fixed number,
            // stored as the negative of its flst index like the fixed terms above.
            constraint c = constraint_create(pc.m);
            c.element_type = 1;
            c.equal_pair.left = ConstraintSide(pc.left, false, ce);
            c.equal_pair.right = ConstraintSide(pc.right, true, ce);
        }

        SetCommandDefault(61, ce.glo_ngroup, ce);
        aflag(ce);
    }

    /// <summary>
    /// Paths come before covariances, and groups are taken in order; this fixes the
    /// first-appearance order of labels.
    /// </summary>
    private static IEnumerable<CEngine.StructureTerm> Terms(CEngine.GroupInput gi)
    {
        foreach (CEngine.StructureTerm t in gi.Paths) yield return t;
        foreach (CEngine.StructureTerm t in gi.Covs) yield return t;
    }

    // The parameter number of a term: a label's number, a new free parameter, or -k for the k-th fixed value.
    private static int ParameterIndex(string par, ref int ntheta, CEngine ce)
    {
        double x;
        // Key 1 relies on the label pass having filled the dictionary. Key 2 gives a new free
        // parameter whose start value is kept under its number. Example: with ntheta 2, "0.5" sets
        // StartValues[3] = 0.5 and returns 3. Keys 0 and any other value give a new free parameter
        // with no start value.
        switch (ParameterKey(par, out x))
        {
            case 1:
                return ce.ParameterLabelToIndex[par.ToLower()];
            case 3:
                return -ce.flst(x);
            case 2:
                ce.StartValues[++ntheta] = x;
                return ntheta;
            default:
                return ++ntheta;
        }
    }

    private static unsafe int ConstraintSide(string s, bool numberAllowed, CEngine ce)
    {
        double x;
        int key = ParameterKey(s, out x);
        // A number is accepted only where numberAllowed is set. A number elsewhere, or an unknown
        // label, leaves idx 0 and raises error 716.
        if (key == 3 && numberAllowed)
        {
            return -ce.flst(x);
        }
        int idx = 0;
        if (key == 1)
        {
            ParameterLabelIndex(s, ref ce.ParameterVector, &idx);
        }
        if (idx == 0)
        {
            throw new QError(1, su.Macro(rr.xr("716_There is no parameter called '%1'."), s), ce.xo);
        }
        return idx;
    }
}
