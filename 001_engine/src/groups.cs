using System.Collections.Generic;

partial class Module1
{
    // A fresh group: its variable list, its input, and its "%" constant when the means model is on.
    internal static void initgr(CEngine ce)
    {
        // Each group gets its own input appended here, so groups and their inputs are created in
        // step.
        ce.parse1_this_group.VariableVector = new List<ZenraraVariable>();
        ce.GroupInputs.Add(new CEngine.GroupInput());
        if (ce.got[22] != 0)
        {
            // With the means model on, "%" becomes the first variable of every new group.
            add_mean_structure(ce);
        }
    }

    // Closes the current group: it keeps its counts and sample size (raw data give their number
    // of cases when no sample size was stated), and the data-form commands start afresh.
    internal static void close_group(CEngine ce)
    {
        group_record g = ce.parse1_this_group;
        CEngine.GroupInput gi = ce.CurrentInput();
        g.nsize = ce.parse1_nsamp;
        // A stated sample size wins; the number of raw cases is used only when none was stated
        // (0).
        if (g.nsize == 0 && gi.Cases.Count > 0)
        {
            g.nsize = gi.Cases.Count;
        }
        ce.glo_nstot += g.nsize;
        g.nv = ce.parse1_nv;
        g.npath = ce.parse1_npath;
        g.ncov = ce.parse1_ncov;
        g.nobs = ce.parse1_nobs;
        g.got_vcount = ce.got[52];
        g.igot_vcount = ce.igot[52];
        g.got_ovcount = ce.got[53];
        g.igot_ovcount = ce.igot[53];
        g.got_uvcount = ce.got[54];
        g.igot_uvcount = ce.igot[54];
        // These flags are cleared so that the next group does not inherit this group's count
        // statements.
        ce.got[52] = ce.got[53] = ce.got[54] = 0;
        for (int k = 2; k <= 7; k++)
        {
            ce.got[k] = 0;
        }
    }

    // The mean structure for the current group: the constant "%" is its first variable.
    internal static void add_mean_structure(CEngine ce)
    {
        group_record g = ce.parse1_this_group;
        // Insert "%" only if it is not already first, so a second call adds no second constant.
        if (g.VariableVector.Count == 0 || !eqi(g.VariableVector[0].sname(), "%"))
        {
            ZenraraVariable constant = new ZenraraVariable();
            constant.setName("%");
            constant.setRole(1);
            g.VariableVector.Insert(0, constant);
            // nv counts "%" as a variable; the count checks in FinishInput subtract needmo for
            // this.
            ce.parse1_nv++;
            g.nv = ce.parse1_nv;
        }
        g.needmo = 1;
        g.indac = 1;
    }
}
