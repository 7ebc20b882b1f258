unsafe partial class Module1
{
    /// <summary>
    /// Writes one group's bootstrap standard-error tables into a new section under the current
    /// submodel group's bootstrap node. Each parameter kind gets a table only when its count (or
    /// its ttboots entry count) is positive. Slots in ttboots are shared: slot 0 holds regression
    /// weights, then means (rows mp+i), then intercepts (rows mp+mm+i); slot 1 holds covariances,
    /// then variances (rows mc+i). The matrix tables at the end always go through
    /// PrintBootstrapStandardErrors.
    /// </summary>
    static internal void prcoot(
        group_record ThisGroup,
            int groupNumber1, int nrep,
          int mp, int mm, int mac, int mc, int mv, int msmc,
          int me, int mf, int mu, int mo,
          thing_to_bootstrap* ttboots,
      int* lp_L, int* lm_L, int* lac_L, int* lc_L, int* lv_L, int* lsmc_L,
          int* le_L, int* lf_L, int* lu_L, int* lo_L, int* lmumo_L,
          int* ipathl_L, int* ipathr_L, int* icovl_L, int* icovr_L,
     ref System.Collections.Generic.List<ZenraraVariable> vnam_L,
          int longn,
          CEngine.FBootUserCallBack_EstimandLabelDelegate BootUserCallBack_EstimandLabel,
          CEngine ce
        )
    {
        int i; 
        
        System.Xml.XmlElement page, tab, header, body;
        int k; 
        System.Xml.XmlElement scalars; 
        int nbootf;
        XmlOutputter xo = ce.xo;
        PXMLPackager3.CXMLPackager3 packager = xo.packager;

        page = null;
        tab = null;
        header = null;
        body = null;
        // Shifted pointers allow 1-based indexing, so sm_l[1] is lm_L[0]; the loops below run i
        // from 1.
        int* sm_l = lm_L - 1, sv_l = lv_L - 1,
              sac_l = lac_L - 1, ssmc_l = lsmc_L - 1;
        // nbootf is read once from the engine and passed unchanged to every
        // PrintBootstrapStandardErrors call at the end.
        nbootf = ce.igot[49];
        // Every scalar table below is attached to this section's scalars child, so it must be
        // created before any table.
        System.Xml.XmlElement boot = packager.StartSection(xo.Xml_BootstrapChildOf(xo.Xml_CurrentSubmodelGroupNode()), "bootstrapstandarderrors", ClassLibrary1.rr.xr("36_Bootstrap standard errors"), "same", 0);
        scalars = xo.Xml_ScalarsChildOf(boot);

        // Free parameters are labelled only by number ("Parameter" plus i), with an empty second
        // variable name, and read from ttboots slot 16.
        if (ttboots[16].count > 0)
        {


            tab = packager.StartTableH(
                scalars, ref page, ref body, ref header,
                8, // cols
                ClassLibrary1.rr.xr("642_Model parameters:"), "same", 642);
            boot_standard_errors_header(header, xo);
            for (i = 1; i <= ttboots[16].count; i++)
            {
                boot_standard_errors_row(tab, new ZenraraVariable(make_label(ClassLibrary1.rr.xr("643_Parameter"), i)),
                    new ZenraraVariable(""), 3, longn, ttboots + 16, i, nrep, ce);
            } // i
        }

        if (mp > 0)
        {

            tab = packager.StartTableH(
                scalars, ref page, ref body, ref header,
                8, // cols
                ClassLibrary1.rr.xr("569_Regression Weights:"), "same", 569);
            boot_standard_errors_header(header, xo);

            for (i = 1; i <= mp; i++)
            {
                // lp_L maps the i-th listed weight to a path number k; ipathl_L and ipathr_L give
                // the two variables at that path's ends.
                k = lp_L[i - 1];
                PrintVariablePairStandardErrors(tab, ipathl_L[k - 1], ipathr_L[k - 1],
                    ref vnam_L, 1,
                    longn, ttboots, i, nrep, ce);
            } // i
        }

        // Standardized weights reuse the weight path lists but read ttboots slot 2, so row i here
        // lines up with row i of the unstandardized table.
        if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0 && mp > 0)
        {
            tab = packager.StartTableH(
                scalars, ref page, ref body, ref header,
                8, // cols
                ClassLibrary1.rr.xr("813_Standardized Regression Weights:"), "same", 813);
            boot_standard_errors_header(header, xo);
            for (i = 1; i <= mp; i++)
            {
                k = lp_L[i - 1];
                PrintVariablePairStandardErrors(tab, ipathl_L[k - 1], ipathr_L[k - 1],
                    ref vnam_L, 1, longn, ttboots + 2, i, nrep, ce);
            } // i
        }

        if (mm > 0)
        {


            tab = packager.StartTableH(
                scalars, ref page, ref body, ref header,
                8, // cols
                ClassLibrary1.rr.xr("571_Means:"), "same", 571);
            boot_standard_errors_header(header, xo);
            for (i = 1; i <= mm; i++)
            {
                // A mean involves one variable, so the path's left variable is passed as both
                // ends; its bootstrap row follows the mp regression-weight rows in slot 0.
                k = ipathl_L[sm_l[i] - 1];
                PrintVariablePairStandardErrors(tab, k, k, ref vnam_L, 3,
                    longn, ttboots, i + mp, nrep, ce);
            } // i
        }

        if (mac > 0)
        {


            tab = packager.StartTableH(
                scalars, ref page, ref body, ref header,
                8, // cols
                ClassLibrary1.rr.xr("572_Intercepts:"), "same", 572);
            boot_standard_errors_header(header, xo);
            for (i = 1; i <= mac; i++)
            {
                // Intercepts come after weights and means in slot 0, so with mp=3 and mm=2 the
                // first intercept reads row 6.
                k = ipathl_L[sac_l[i] - 1];
                PrintVariablePairStandardErrors(tab, k, k, ref vnam_L, 3,
                    longn, ttboots, mm + mp + i, nrep, ce);
            } // i
        }

        if (mc > 0)
        {


            tab = packager.StartTableH(
                scalars, ref page, ref body, ref header,
                8, // cols
                ClassLibrary1.rr.xr("573_Covariances:"), "same", 573);
            boot_standard_errors_header(header, xo);
            for (i = 1; i <= mc; i++)
            {
                // lc_L gives a covariance-pair index; icovl_L and icovr_L name the two variables,
                // and the rows come from slot 1.
                k = lc_L[i - 1];
                PrintVariablePairStandardErrors(tab, icovl_L[k - 1], icovr_L[k - 1],
                    ref vnam_L, 2,
                    longn, ttboots + 1, i, nrep, ce);
            } // i
        }

        if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0 && mc > 0)
        {
            tab = packager.StartTableH(
                scalars, ref page, ref body, ref header,
                8, // cols
                ClassLibrary1.rr.xr("574_Correlations:"), "same", 574);
            boot_standard_errors_header(header, xo);
            for (i = 1; i <= mc; i++)
            {
                k = lc_L[i - 1];
                // Correlations use the same pairs and row numbers as covariances, read from slot
                // 3.
                PrintVariablePairStandardErrors(tab, icovl_L[k - 1], icovr_L[k - 1],
                    ref vnam_L, 2, longn, ttboots + 3, i, nrep, ce);
            } // i
        }

        if (mv > 0)
        {


            tab = packager.StartTableH(
                scalars, ref page, ref body, ref header,
                8, // cols
                ClassLibrary1.rr.xr("575_Variances:"), "same", 575);
            boot_standard_errors_header(header, xo);
            for (i = 1; i <= mv; i++)
            {
                // Variances are stored as covariance pairs too; they follow the mc covariance rows
                // in slot 1, so row mc+i.
                k = sv_l[i];
                PrintVariablePairStandardErrors(tab, icovl_L[k - 1], icovr_L[k - 1],
                    ref vnam_L, 3,
                    longn, ttboots + 1, mc + i, nrep, ce);
            } // i
        }

        // Squared multiple correlations need both ce.got[47] set and at least one entry; ssmc_l
        // holds variable numbers used directly as both ends.
        if (ce.got[47] != 0 && msmc > 0)

        {

            tab = packager.StartTableH(
                scalars, ref page, ref body, ref header,
                8, // cols
                ClassLibrary1.rr.xr("576_Squared Multiple Correlations:"), "same", 576);
            boot_standard_errors_header(header, xo);
            for (i = 1; i <= msmc; i++)
            {
                k = ssmc_l[i];
                PrintVariablePairStandardErrors(tab, k, k, ref vnam_L, 3,
                    longn, ttboots + 4, i, nrep, ce);
            } // i
        }

        if (ttboots[17].count > 0)
        {
            #region Bootstrap of user-defined estimands
            // User-defined estimands need the label callback; without it slot 17 is not printed.
            if (BootUserCallBack_EstimandLabel != null)
            {
                i = 0;
                // Labels are counted first so that neither table is started when every label is
                // empty.
                for (int k1 = 1; k1 <= FirstCallToBootUser->NColumns * FirstCallToBootUser->NRows; k1++)
                {
                    string est_name = xLabelForEstimandScalar(k1, groupNumber1, BootUserCallBack_EstimandLabel);
                    if (est_name.Length > 0)
                    {
                        i++;
                    }
                }
                if (i > 0 /*Number of bootstraps estimands greater than 0*/)
                {
                    // Do the estimates.
                    {
                        // The estimates table hangs under the estimates node, not the bootstrap
                        // section; it still shares page and body with the tables around it.
                        tab = xo.Xml_ScalarsChildOf(xo.Xml_EstimatesChildOf(xo.Xml_CurrentSubmodelGroupNode()));
                        tab = packager.StartTable(
                            tab, ref page, ref body,
                            8, // cols
                            UserEstimandName(BootUserCallBack_EstimandLabel), "same", 0);
                        for (int p1 = 1; p1 <= FirstCallToBootUser->NColumns * FirstCallToBootUser->NRows; p1++)
                        {
                            string est_name = xLabelForEstimandScalar(p1, groupNumber1, BootUserCallBack_EstimandLabel);
                            if (est_name.Length > 0)
                            {
                                // Row numbers are offset by GroupOffset, so each group reads its
                                // own block of slot 17; unlabelled positions are skipped but still
                                // advance p1.
                                boot_estimate_row(tab, est_name /*outrs*/, "" /*outc1*/, 3 /*outnames_what_ColNameIs_number*/, longn /*outc1long*/, ttboots + 17, FirstCallToBootUser->GroupOffset + p1, nrep, xo);
                            }
                        }
                    }
                    // The standard-error table for the same estimands goes into the bootstrap
                    // scalars, repeating the label scan so both tables list the same rows.
                    tab = packager.StartTableH(
                        scalars, ref page, ref body, ref header,
                        8, // cols
                        UserEstimandName(BootUserCallBack_EstimandLabel), "same", 577);
                    boot_standard_errors_header(header, xo);
                    for (int p1 = 1; p1 <= FirstCallToBootUser->NColumns * FirstCallToBootUser->NRows; p1++)
                    {
                        string est_name = xLabelForEstimandScalar(p1, groupNumber1, BootUserCallBack_EstimandLabel);
                        if (est_name.Length > 0)
                        {
                            boot_standard_errors_row(tab, new ZenraraVariable(est_name), new ZenraraVariable(""), 3, longn, ttboots + 17, FirstCallToBootUser->GroupOffset + p1, nrep, ce);
                        }
                    }
                }
            }
            #endregion
        }




        // Slots 7 to 9 use the combined lmumo_L list for rows and columns; slot 9 prints as a
        // single row of mo+mu columns, and its second-last argument is 0 instead of -1.
        PrintBootstrapStandardErrors(boot, ThisGroup, 7, ttboots + 7, mo + mu, mo + mu,
             ref vnam_L, lmumo_L, lmumo_L,
            nbootf, -1, ce);
        PrintBootstrapStandardErrors(boot, ThisGroup, 8, ttboots + 8, mo + mu, mo + mu,
             ref vnam_L, lmumo_L, lmumo_L,
            nbootf, -1, ce);
        PrintBootstrapStandardErrors(boot, ThisGroup, 9, ttboots + 9, 1, mo + mu,
             ref vnam_L, lmumo_L, lmumo_L,
            nbootf, 0, ce);
        // Slots 10 to 15 follow the same three-call pattern over the lo_L list only, with mo
        // entries.
        PrintBootstrapStandardErrors(boot, ThisGroup, 10, ttboots + 10, mo, mo,
             ref vnam_L, lo_L, lo_L,
            nbootf, -1, ce);
        PrintBootstrapStandardErrors(boot, ThisGroup, 11, ttboots + 11, mo, mo,
             ref vnam_L, lo_L, lo_L,
            nbootf, -1, ce);
        PrintBootstrapStandardErrors(boot, ThisGroup, 12, ttboots + 12, 1, mo,
             ref vnam_L, lo_L, lo_L,
            nbootf, 0, ce);
        PrintBootstrapStandardErrors(boot, ThisGroup, 13, ttboots + 13, mo, mo,
             ref vnam_L, lo_L, lo_L,
            nbootf, -1, ce);
        PrintBootstrapStandardErrors(boot, ThisGroup, 14, ttboots + 14, mo, mo,
             ref vnam_L, lo_L, lo_L,
            nbootf, -1, ce);
        PrintBootstrapStandardErrors(boot, ThisGroup, 15, ttboots + 15, 1, mo,
             ref vnam_L, lo_L, lo_L,
            nbootf, 0, ce);
        // Slot 6 is rectangular: mu rows from lu_L by mo columns from lo_L.
        PrintBootstrapStandardErrors(boot, ThisGroup, 6, ttboots + 6, mu, mo,
             ref vnam_L, lu_L, lo_L,
            nbootf, 0, ce);
        // The six effect matrices all span me rows from le_L by mf columns from lf_L; their
        // ttboots slots (5, 21, 19, 22, 20, 23) are not in kind order.
        PrintBootstrapStandardErrors(boot, ThisGroup, (int)EMatrixType.MDESkroneckerMtotalW1, ttboots + 5, me, mf,
             ref vnam_L, le_L, lf_L,
            nbootf, 0, ce);
        PrintBootstrapStandardErrors(boot, ThisGroup, (int)EMatrixType.MDESkroneckerStandardizedMtotalW1, ttboots + 21, me, mf,
             ref vnam_L, le_L, lf_L,
            nbootf, 0, ce);
        PrintBootstrapStandardErrors(boot, ThisGroup, (int)EMatrixType.MDESDirectW1, ttboots + 19, me, mf,
             ref vnam_L, le_L, lf_L,
            nbootf, 0, ce);
        PrintBootstrapStandardErrors(boot, ThisGroup, (int)EMatrixType.MDESStandardizedDirectW1, ttboots + 22, me, mf,
             ref vnam_L, le_L, lf_L,
            nbootf, 0, ce);
        PrintBootstrapStandardErrors(boot, ThisGroup, (int)EMatrixType.MDESIndirectW1, ttboots + 20, me, mf,
             ref vnam_L, le_L, lf_L,
            nbootf, 0, ce);
        PrintBootstrapStandardErrors(boot, ThisGroup, (int)EMatrixType.MDESStandardizedIndirectW1, ttboots + 23, me, mf,
             ref vnam_L, le_L, lf_L,
            nbootf, 0, ce);
    }

    /// <summary>
    /// Builds three index lists over the nsigma variables and returns their lengths through msmc,
    /// mu and mo. lmsmc_L gets each variable whose iupnt entry is nonzero. lmu_L first serves as a
    /// 1..nsigma flag array and is then compacted into its own list, so it needs room for nsigma
    /// entries. lmo_L gets observed variables whose ivtype is not 1. Example: nsigma=4,
    /// indobs={1,2}, ipfrom={0,0,3,0} leaves only variable 4 flagged, so mu=1 and lmu_L[0]=4.
    /// </summary>
    static internal void rclist(int* msmc, int* mu, int* mo, int* lmsmc_L,
                int* lmu_L, int* lmo_L,
                int* iupnt_L,
                int* ipfrom_L, int* ivtype_L,
                int nobsvm,
                int* indobs_L, int nsigma)
    {
        int* sm_l = lmsmc_L - 1, su_l = lmu_L - 1,
              so_l = lmo_L - 1, siu_l = iupnt_L - 1,
              sipfrom_l = ipfrom_L - 1, sivtype_l = ivtype_L - 1;
        int i;
        int* m; long offset; int remaining;
        // Compute number of possibly independent units
        *msmc = 0;
        // msmc counts up from zero and never passes i, so each write lands at or before the
        // current index.
        for (i = 1; i <= nsigma; ++i)
        {
            if (siu_l[i] != 0)
            {
                ++(*msmc);
                sm_l[*msmc] = i;
            }
        } // i
          // Determine who are independent - dependent variables
        for (i = 1; i <= nsigma; ++i)
        {
            // Every variable starts flagged; the next loop clears each observed one, so indobs_L
            // entries must lie in 1..nsigma.
            su_l[i] = 1;
        } // i
        for (i = 1; i <= nobsvm; ++i)
        {
            su_l[indobs_L[i - 1]] = 0;
        } // i
        // Clears the flag of each variable whose ipfrom entry is positive; offset is the distance
        // between the two shifted arrays, so m[offset] reads ipfrom at the same index m points to
        // in the flag array.
        if (nsigma >= 1)
        {
            m = su_l + 1;
            offset = sipfrom_l - su_l;
            remaining = nsigma;
            do
            {
                if (m[offset] > 0)
                {
                    *m = 0;
                }
                ++m;
                --remaining;
            } while (remaining > 0);
        }
        *mu = 0;
        // Compacts the flags in place into a list of variable numbers; mu never exceeds i, so a
        // flag is read before its slot can be overwritten.
        for (i = 1; i <= nsigma; ++i)
        {
            if (su_l[i] != 0)
            {
                ++(*mu);
                su_l[*mu] = i;
            }
        } // i
        *mo = 0;
        for (i = 1; i <= nobsvm; ++i)
        {
            // Observed variables keep the order of indobs_L; those with ivtype 1 are left out.
            if (sivtype_l[indobs_L[i - 1]] != 1)
            {
                ++(*mo);
                so_l[*mo] = indobs_L[i - 1];
            }
        } // i
    } // rclist


    /// <summary>
    /// Charges the time since the last switch to the slot that was running (kold), adds its square
    /// to ctime2, counts one more entry into slot k, then makes k current. Example: told=10.0, now
    /// 10.5, kold=3 adds 0.5 to ctime[3] and 0.25 to ctime2[3].
    /// </summary>
    static internal void start_clock(int k, CEngine ce)
    {
        double timenow = second();
        double difftime = timenow - ce.cclock_told;
        ce.cclock_ctime[ce.cclock_kold] = ce.cclock_ctime[ce.cclock_kold] + difftime;
        ce.cclock_ctime2[ce.cclock_kold] = ce.cclock_ctime2[ce.cclock_kold] + difftime * difftime;
        ++(ce.cclock_ktime[k]);
        ce.cclock_kold = k; ce.cclock_told = timenow;
    } // start_clock

    /// <summary>
    /// Resets slots 1 to 17, so the clock arrays must be indexable up to 17; slot 1 becomes current
    /// with a count of one.
    /// </summary>
    static internal void clkini(CEngine ce)
    {
        int k;
        ce.cclock_kold = 1; ce.cclock_told = second();
        for (k = 1; k <= 17; ++k)
        {
            ce.cclock_ctime[k] = 0.0; ce.cclock_ctime2[k] = 0.0; ce.cclock_ktime[k] = 0;
        }
        ce.cclock_ktime[1] = 1;
    } // clkini

    static internal int clkask(CEngine ce)
    {
        return ce.cclock_kold;
    }

    static internal string key_text(string s)
    {
        // Only the first underscore splits the key: "36_Bootstrap standard errors" yields
        // "Bootstrap standard errors", and text without one is returned whole.
        int underscore = s.IndexOf('_');
        if (underscore != -1)
        {
            return s.Substring(underscore + 1);
        }
        else
        {
            return s;
        }
    }

    static internal string strip_leading_space(string s)
    {
        // Removes one leading space only; further spaces are kept.
        if (s.StartsWith(" ")) { return s.Substring(1); }
        else { return s; }
    }

    /// <summary>
    /// Returns the numeric prefix before the first underscore, so "642_Model parameters:" gives
    /// 642; a missing underscore or a non-numeric prefix gives 0.
    /// </summary>
    static internal int key_number(string s)
    {
        int underscore = s.IndexOf('_');
        if (underscore == -1) { return 0; }
        if (!int.TryParse(s.Substring(0, underscore), out int result))
            return 0;
        else
            return result;
    }
    /// <summary>
    /// x is a zero-terminated list and y a parallel list of results. Example: x={5,9,0}, y={50,90}:
    /// looking up 9 stops at i=2 and returns y[1]=90. A number not in x, or 0 itself, returns 0.
    /// </summary>
    static internal int lookup_number(int StringNumber, int* x, int* y)
    {
        int current;
        int i;
        i = 1;
        current = x[0];
        while (current != 0)
        {
            if (current == StringNumber) { break; }
            ++i; current = x[i - 1];
        }
        if (current != 0) { return (y[i - 1]); }
        else { return (0); }
    } // lookup_number

    static internal System.Xml.XmlElement print_matrix(System.Xml.XmlElement ParentNode, int m, int n, double* x_L,
                      string UntranslatedTitle1,
                      string UntranslatedTitle2,
                      int nbig, ref System.Collections.Generic.List<ZenraraVariable> labr_L,
                      ref System.Collections.Generic.List<ZenraraVariable> labc_L,
                      int* indobr_L, int* indobc_L, int labfl,
                      CEngine ce)
    {
        // Forwards to the fuller overload, with null and 0 for its two extra trailing arguments.
        return print_matrix(ParentNode, m, n, x_L,
                      UntranslatedTitle1,
                      UntranslatedTitle2,
                      nbig, ref labr_L,
                      ref labc_L,
                      indobr_L, indobc_L, labfl, null, 0, ce);
    }


    #region Rolled-up routines to give a formatted name for a single double.
    static internal unsafe void alphan_english(char* x, double* farg, int* key, int maxChars)
    {
        // The two routines differ only in the last flag passed to ReadNumber.
        ReadNumber(x, farg, key, maxChars, true);
    } // alphan

    static internal unsafe void alphan_current_locale(char* x, double* farg, int* key, int maxChars)
    {
        ReadNumber(x, farg, key, maxChars, false);
    } // alphan
    #endregion


    #region "Helper" functions that really shouldn't be needed, but I replicated the way Fortran does business
    static internal int nsigma_val(group_record G)
    {
        // With levels, the size is the last index of the last level's range: nxlow=5 and nxsize=3
        // give 7; with no levels, nxsiz0 is used.
        int i = G.nlevel;
        int nsigma;
        if (i > 0)
        {
            nsigma = G.nxlow[i - 1] + G.nxsize[i - 1] - 1;
        }
        else
        {
            nsigma = G.nxsiz0;
        }
        return nsigma;
    } // nsigma_val

    static internal group_record nth_group(int i, CEngine ce)
    {

        group_record group = null;
        // Groups are numbered from 1 along the next chain; any i of 1 or less returns the first
        // group.
        group = ce.first_group;
        if (1 < i)
        {
            for (int k = 2; k <= i; ++k)
            {
                group = group.next;
            }
        }
        return (group);
    } // nth_group

    /// <summary>
    /// Returns the trace of A squared for an n-by-n block of a column-major array with leading
    /// dimension ia. For column j, h walks A(j,i) along a row and m walks A(i,j) down the column.
    /// Example: A=[[1,2],[3,4]] gives 1+6+6+16=29. Zero is returned when n is below 1.
    /// </summary>
    static internal unsafe double tr2x(double* x_KK, int n, int ia)
    {
        var hk = x_KK;
        var mk = x_KK;
        double t = 0.0;
        int j = 1;
        if (1 <= n)
        {
            while (true)
            {
                double* h = hk, m = mk;
                int i = n;
                while (true)
                {
                    t = *h * *m + t;
                    m = m + 1;
                    h = h + ia;
                    --i;
                    if (i <= 0) break;
                }
                mk = mk + ia;
                hk = hk + 1;
                ++j;
                if (j > n) break;
            }
        }
        return t;
    }

    /// <summary>
    /// Accumulates t into a packed symmetric matrix that keeps each pair (i,j) once, at i(i-1)/2+j
    /// with i&gt;=j. Example: (3,2) and (2,3) both map to k=5, element 4. A diagonal entry gets 2t
    /// when doub is nonzero.
    /// </summary>
    static internal unsafe void add_to_packed(int doub, int ith, int jth, double t, double* grad2_L)
    {
        int k;
        if (ith > jth)
        {
            k = ((ith - 1) * ith) / 2 + jth;
        }
        else
        {
            k = ((jth - 1) * jth) / 2 + ith;
        }
        if (ith != jth)
        {
            grad2_L[k - 1] = t + grad2_L[k - 1];
        }
        else
        {
            if (doub != 0)
            {
                grad2_L[k - 1] = t + t + grad2_L[k - 1];
            }
            else
            {
                grad2_L[k - 1] = t + grad2_L[k - 1];
            }
        }
    } // add_to_packed
    #endregion

    /// <summary>
    /// Gathers the n-by-n submatrix picked out by the 1-based indices in map_L into the top-left
    /// corner of an nbig-by-nbig column-major array. The leading dimension stays nbig, so result
    /// column j starts j-1 columns in. With an ascending map, each source element is read before
    /// its slot can be written.
    /// </summary>
    static internal unsafe void reducx(double* x_KK, int n, int nbig, int* map_L)
    {
        int j;
        int p = 0;
        var xkk = x_KK;
        j = 1;
        if (1 <= n)
        {
            while (true)
            {
                p = (map_L[j - 1] - 1) * nbig;
                for (int k = 1; k <= n; ++k)
                {
                    xkk[k - 1] = x_KK[(map_L[k - 1] + p) - 1];
                }
                ++j; xkk = xkk + nbig;
                if (j > n) break;
            }
        }
    }

    /// <summary>
    /// For every one of the nbig columns, moves rows map_L[1..n] to the top n rows, giving an
    /// n-by-nbig result with leading dimension nbig.
    /// </summary>
    static internal unsafe void reduce_rows(double* x_KK, int n, int nbig, int* map_L)
    {
        int* pmap = map_L - 1;
        int i = 0;
        var xkk = x_KK;
        for (int j = 1; j <= nbig; ++j)
        {
            for (int m = 1; m <= n; ++m)
            {
                xkk[m - 1] = x_KK[pmap[m] + i - 1];
            }
            xkk = xkk + nbig;
            i = nbig + i;
        }
    } // reduce_rows

    /// <summary>
    /// Undoes reducx: spreads an n-by-n block stored with leading dimension nbig back to full
    /// nbig-by-nbig positions given by an ascending map_L, zeroing unmapped rows and columns. Both
    /// passes run from the last index down, so a source is copied before its slot is reused.
    /// Example: n=2, nbig=3, map={1,3}: the old (2,2) entry lands at (3,3), and row and column 2
    /// become zero.
    /// </summary>
    static internal unsafe void expanx(double* x_KK, int n, int nbig, int* map_L)
    {
        int i, j, k, ic, kc;
        var dst_col = x_KK + (nbig * nbig - nbig);
        var src_col = x_KK + (n * nbig - nbig);
        i = n;
        j = nbig;
        if (nbig >= 1)
        {
            while (true)
            {
                // First pass moves whole columns, touching only the first n rows, because the rows
                // are still compact.
                if (i > 0 && map_L[i - 1] == j)
                {
                    for (k = 1; k <= n; k++)
                    {
                        dst_col[k - 1] = src_col[k - 1];
                    }
                    --i; src_col = src_col - nbig;
                }
                else
                {
                    for (k = 1; k <= n; k++) dst_col[k - 1] = 0.0;
                }
                --j; dst_col = dst_col - nbig;
                if (j < 1) break;
            }
        }
        ic = n;
        kc = nbig;
        if (nbig >= 1)
        {
            // Second pass moves rows across all nbig columns now that the columns are in place;
            // consecutive row elements are nbig apart.
            var dst_row = x_KK + (nbig - 1);
            var src_row = x_KK + (n - 1);
            while (true)
            {
                if (ic > 0 && map_L[ic - 1] == kc)
                {
                    for (k = 1; k <= nbig; ++k)
                    {
                        dst_row[(k - 1) * nbig] = src_row[(k - 1) * nbig];
                    }
                    --ic;
                    src_row = src_row - 1;
                }
                else
                {
                    for (k = 1; k <= nbig; ++k) dst_row[(k - 1) * nbig] = 0.0;
                }
                --kc; dst_row = dst_row - 1;
                if (kc < 1) break;
            } // while true
        } // if nbig >= 1
    } // expanx

    /// <summary>
    /// Forms y = X times Phi for n-by-n column-major matrices, where Phi is symmetric and built
    /// only from ncov listed pairs: pair i sets Phi(kl,kr)=Phi(kr,kl)=theta[ithc_L[i]], with theta
    /// and ithc 1-based. y is zeroed first, then each pair adds th times column kr of X to column
    /// kl of y. Off-diagonal pairs also add the mirror term, and repeated pairs accumulate.
    /// </summary>
    static internal unsafe void phir(double* x_KK, double* y_KK, int n, int ncov,
           int* icovl_L, int* icovr_L, int* ithc_L, double* theta_L)
    {
        int j;
        double* theta_s = theta_L - 1;

        int i = 0;
        if (1 <= n)
        {
            var ycol = y_KK;
            int cols_left = n;
            while (true)
            {
                var yz = ycol;
                int rows_left = n;
                while (true)
                {
                    *(yz) = 0.0;
                    yz = yz + 1;
                    --rows_left;
                    if (rows_left <= 0) break;
                }
                ycol = ycol + n;
                --cols_left;
                if (cols_left <= 0) break;
            }
        }
        j = ncov;
        if (1 <= ncov)
        {
            while (true)
            {
                var kl = icovl_L[i];
                var kr = icovr_L[i];
                var th = theta_s[ithc_L[i]];
                if (1 <= n)
                {
                    var yp = y_KK + (kl - 1) * n;
                    var xp = x_KK + (kr - 1) * n;
                    var left = n;
                    while (true)
                    {
                        *yp = *xp * th + *yp;
                        xp = xp + 1;
                        yp = yp + 1;
                        --left;
                        if (left <= 0) break;
                    }
                }
                // A diagonal pair (kl equals kr) adds once; adding the mirror too would double
                // that variance term.
                if (kl != kr && 1 <= n)
                {
                    var yp = y_KK + (kr - 1) * n;
                    var xp = x_KK + (kl - 1) * n;
                    var left = n;
                    while (true)
                    {
                        *yp = *xp * th + *yp;
                        xp = xp + 1;
                        yp = yp + 1;
                        --left;
                        if (left <= 0) break;
                    }
                }
                ++i;
                --j;
                if (j <= 0) break;
            }
        }
    }

    /// <summary>
    /// Same product as phir, but X is symmetric and packed with element (r,c), r&lt;=c, at
    /// c(c-1)/2+r. This is the layout add_to_packed uses, so column kr is rebuilt from two runs.
    /// </summary>
    static internal unsafe void phir_packed(double* x_L, double *y_KK, int n,
        int ncov, int* icovl_L, int* icovr_L, 
        int* ithc_L, double *theta_L)
    {
        int j, ia, k;
        double *theta_s = theta_L - 1;

        int l, m, i;
        if (1 <= n)
        {
            var ycol = y_KK;
            l = n;
            while (true)
            {
                var yz = ycol;
                m = n;
                while (true)
                {
                    *(yz) = 0.0;
                    yz = yz + 1;
                    --m;
                    if (m <= 0) break;
                }
                ycol = ycol + n;
                --l;
                if (l <= 0) break;
            }
        }
        i = 0;
        k = ncov;
        if (1 <= ncov)
        {
            while (true)
            {
                var kl = icovl_L[i];
                var kr = icovr_L[i];
                var th = theta_s[ithc_L[i]];
                // First run reads rows 1..kr of column kr, which are stored contiguously; for kr=2
                // those are packed elements 2 and 3.
                ia = (kr - 1) * kr / 2;
                if (1 <= kr)
                {
                    var yp = y_KK + (kl - 1) * n;
                    var left = kr;
                    while (true)
                    {
                        ia = ia + 1;
                        *yp = x_L[ia - 1] * th + *yp;
                        yp = yp + 1;
                        --left;
                        if (left <= 0) break;
                    }
                }
                // Rows below kr come from the upper part of later columns: row j of column kr sits
                // at j(j-1)/2+kr, reached by adding j-1 each step, so with kr=2 row 3 is element
                // 5.
                j = kr + 1;
                if (j <= n)
                {
                    var yp = y_KK + (kl - 1) * n + j - 1;
                    while (true)
                    {
                        ia = j + ia - 1;
                        *yp = x_L[ia - 1] * th + *yp;
                        ++j;
                        yp = yp + 1;
                        if (j > n) break;
                    }
                }
                if (kl != kr)
                {
                    ia = (kl - 1) * kl / 2;
                    if (1 <= kl)
                    {
                        var yp = y_KK + (kr - 1) * n;
                        var left = kl;
                        while (true)
                        {
                            ia = ia + 1;
                            *yp = x_L[ia - 1] * th + *yp;
                            yp = yp + 1;
                            --left;
                            if (left <= 0) break;
                        }
                    }
                    j = kl + 1;
                    if (j <= n)
                    {
                        var yp = y_KK + (kr - 1) * n + j - 1;
                        while (true)
                        {
                            ia = j + ia - 1;
                            *yp = x_L[ia - 1] * th + *yp;
                            ++j;
                            yp = yp + 1;
                            if (j > n) break;
                        }
                    }
                }
                ++i;
                --k;
                if (k <= 0) break;
            }
        }
    } // phir_packed


    /// <summary>
    /// Forms y = Phi times X, the left-side counterpart of phir: each pair adds th times row kr of
    /// X to row kl of y, and its mirror when kl differs from kr. Rows are walked with stride n
    /// because the matrices are column-major.
    /// </summary>
    static internal unsafe void phil(double* x_KK, double* y_KK, int n, int ncov,
           int* icovl_L, int* icovr_L, int* ithc_L, double* theta_L)
    {
        int j, l, k;
        double* theta_s = theta_L - 1;
        var ycol = y_KK;
        int i;
        if (1 <= n)
        {
            l = n;
            while (true)
            {
                var yz = ycol;
                k = n;
                while (true)
                {
                    *(yz) = 0.0;
                    yz = yz + 1;
                    --k;
                    if (k <= 0) break;
                }
                ycol = ycol + n;
                --l;
                if (l <= 0) break;
            }
        }
        i = 0;
        j = ncov;
        if (1 <= ncov)
        {
            while (true)
            {
                var kl = icovl_L[i];
                var kr = icovr_L[i];
                var th = theta_s[ithc_L[i]];
                if (1 <= n)
                {
                    var yp = y_KK + kl - 1;
                    var xp = x_KK + kr - 1;
                    l = n;
                    while (true)
                    {
                        *yp = *xp * th + *yp;
                        xp = xp + n;
                        yp = yp + n;
                        --l;
                        if (l <= 0) break;
                    }
                }
                if (kl != kr && 1 <= n)
                {
                    var yp = y_KK + kr - 1;
                    var xp = x_KK + kl - 1;
                    k = n;
                    while (true)
                    {
                        *yp = th * *xp + *yp;
                        xp = xp + n;
                        yp = yp + n;
                        --k;
                        if (k <= 0) break;
                    }
                }
                ++i;
                --j;
                if (j <= 0) break;
            }
        }
    } // phil


} // Module1
