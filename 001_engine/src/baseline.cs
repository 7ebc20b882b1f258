using System;
using System.Xml;
using ClassLibrary1;
using PXMLPackager3;

partial class Module1
{
    // After the data: the student limit on the number of parameters (set by nbc).
    internal static void check_student_limit(CEngine ce)
    {
        // A StudentMaxParam of 0 or below means there is no limit.
        if (0 < ce.StudentMaxParam && ce.glo_ntheta > ce.StudentMaxParam)
        {
            throw new QError(2, su.Macro(rr.xr("11517_The model has %1 parameters. This version allows at most %2."), ce.glo_ntheta, ce.StudentMaxParam), ce.xo);
        }
    }

    // The parameter list (zz_Parmlist): one row for each place a parameter occurs.
    internal static unsafe void parmlist(CEngine ce)
    {
        CXMLPackager3 packager = ce.xo.packager;
        XmlElement section = packager.StartSection(ce.xo.Xml_GlobalSummaryNode(), "parmlist", rr.xr("11518_Parameter list"), "same", 0);
        XmlElement page = null, body = null;
        packager.StartTable(section, ref page, ref body, 5, "", "", 0);
        // Indices 1..glo_ntheta are parameters, and the next glo_nconst are fixed values. Each
        // index is looked up in every group, in group order.
        for (int ith = 1; ith <= ce.glo_ntheta + ce.glo_nconst; ith++)
        {
            for (group_record g = ce.first_group; g != null; g = g.next)
            {
                pathcov(body, g.name, ith, g.npath, g.ipathl, g.ipathr, g.ithp, g.ncov, g.iicovl, g.iicovr, g.ithc, g.VariableVector, g.longest_vname_length, ce);
            }
        }
    }

    // The picture of a parameter: 1 "y <--- x", 2 "a <--> b", 3 "a"; names padded with k to longn.
    internal static void pictur(XmlElement node, int k, ZenraraVariable var1, ZenraraVariable var2, int itype, int longn, XmlOutputter xo)
    {
        // k is the pad character. For longn 5 and pad ' ', the picture of y and x is "y    <---
        // x". Trailing pad is trimmed, which matters for type 3.
        string a = var1.sname().PadRight(longn, (char)k);
        string b = var2.sname().PadRight(longn, (char)k);
        string s = itype == 1 ? a + "<--- " + b : itype == 2 ? a + "<--> " + b : a;
        xo.packager.SprintLeft(node, s.TrimEnd((char)k), 0);
    }

    // One side of a model's equality constraint: it must be a parameter or a fixed value.
    internal static void check_constraint_side(model m, int side, CEngine ce)
    {
        // Valid sides are 1..glo_ntheta + glo_nconst. Only sides within ParameterVector are marked
        // as used.
        if (side < 1 || side > ce.glo_ntheta + ce.glo_nconst)
        {
            throw new QError(1, su.Macro(rr.xr("11519_A constraint of model %1 refers to no parameter."), m.name), ce.xo);
        }
        if (side <= ce.ParameterVector.Count)
        {
            ce.ParameterVector[side - 1].setUsed();
        }
    }

    // Before the main loop: a report node for each model and group, the method heading, the parameter summary, the convergence criteria (Crit1, Crit2), and the fit workspace.
    internal static unsafe void prepare_fitting(CEngine ce)
    {
        CXMLPackager3 packager = ce.xo.packager;
        for (model m = ce.first_model; m != null; m = m.next)
        {
            ce.xo.Xml_NewSubmodelNode(m.name, "same");
        }
        ce.xo.Xml_CreateModelGroupNodes();
        method_heading(ce.xo.Xml_GlobalSummaryNode(), ce);
        XmlElement section = packager.StartSection(ce.xo.Xml_GlobalSummaryNode(), "parametersummary", rr.xr("11520_Parameter Summary"), "same", 0);
        XmlElement page = null, body = null, header = null;
        packager.StartTableH(section, ref page, ref body, ref header, 7, "", "", 0);
        XmlElement row = packager.StartRow(header, "");
        foreach (string s in new[] { "", "Weights", "Covariances", "Variances", "Means", "Intercepts", "Total" })
        {
            packager.SprintLeft(row, s, 0);
        }
        parameter_summary_row(body, "Fixed", 0, ce);
        parameter_summary_row(body, "Labeled", 2, ce);
        parameter_summary_row(body, "Unlabeled", 1, ce);

        // The convergence settings change only when their option was given. Otherwise the earlier
        // values stay.
        if (ce.got[11] != 0) ce.setMtestEpsmt(ce.fgot[11]);
        if (ce.got[40] != 0) ce.setMtestDeltmt(ce.fgot[40]);

        int n = ce.glo_ntheta;
        // nh = n + n(n+1)/2, so 4 parameters give 4 + 10 = 14 doubles. Sizes are in bytes, at 8
        // bytes per double.
        int nh = n + (n + 1) * n / 2;
        int nb = ce.kbcom_nbmax1;
        // bwork must hold the largest square the fit uses: at least kbcom_nbmax1, and at least
        // each group's nsigma.
        for (group_record g = ce.first_group; g != null; g = g.next)
        {
            nb = Math.Max(nb, g.nsigma);
        }
        ce.fw_g_L = (double*)malloc((uint)(nh * 8));
        ce.fw_h_L = (double*)malloc((uint)(nh * 8));
        ce.fw_w1_L = (double*)malloc((uint)(nh * 8));
        ce.fw_w2_L = (double*)malloc((uint)(nh * 8));
        ce.fw_w3_L = (double*)malloc((uint)(nh * 8));
        ce.fw_za_L = (double*)malloc((uint)(n * 8));
        ce.fw_zb_L = (double*)malloc((uint)(n * 8));
        ce.fw_zscal_L = (double*)malloc((uint)(n * 8));
        ce.fw_bbb_L = (double*)malloc((uint)(ce.kbcom_nbmax * 8));
        ce.fw_bwork_L = (double*)malloc((uint)(nb * nb * 8));
    }

    // Renumbers parameter indices after parameter upper is set equal to lower (or lower to the
    // fixed value upper): the removed one becomes the kept one, and the indices above it move down.
    internal static unsafe void renumber_parameters(int ntheta, int lower, int upper, int* list, int n, CEngine ce)
    {
        // When upper is a parameter, upper is removed and lower is kept. When upper is a fixed
        // value, lower is removed and every use of it then points to that fixed value.
        int removed = upper <= ntheta ? upper : lower;
        int kept = upper <= ntheta ? lower : upper;
        for (int i = 0; i < n; i++)
        {
            // Replacing before shifting means a kept index above the removed one also moves down.
            // With ntheta 5, lower 2 and upper 4, the list {4, 5, 3} becomes {2, 4, 3}.
            if (list[i] == removed) list[i] = kept;
            if (list[i] > removed) list[i]--;
        }
    }

    internal static unsafe void renumber_parameters(int ntheta, int lower, int upper, int[] list, int n, CEngine ce)
    {
        fixed (int* p = list)
        {
            renumber_parameters(ntheta, lower, upper, p, n, ce);
        }
    }
}
