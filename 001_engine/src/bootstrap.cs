unsafe partial class Module1
{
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
        
        System.Xml.XmlElement e, tab, g, tab2;
        int k; 
        System.Xml.XmlElement tabscalar; 
        int ie6;
        XmlOutputter xo = ce.xo;
        PXMLPackager3.CXMLPackager3 packager = xo.packager;

        e = null;
        tab = null;
        g = null;
        tab2 = null;
        int* sm_l = lm_L - 1, sv_l = lv_L - 1,
              sac_l = lac_L - 1, ssmc_l = lsmc_L - 1;
        ie6 = ce.igot[49];
        System.Xml.XmlElement boot = packager.StartSection(xo.Xml_BootstrapChildOf(xo.Xml_CurrentSubmodelGroupNode()), "bootstrapstandarderrors", ClassLibrary1.rr.xr("36_Bootstrap standard errors"), "same", 0);
        tabscalar = xo.Xml_ScalarsChildOf(boot);

        if (ttboots[16].rounded_K > 0)
        {


            tab = packager.StartTableH(
                tabscalar, ref e, ref tab2, ref g,
                8, // cols
                ClassLibrary1.rr.xr("642_Model parameters:"), "same", 642);
            akp(g, xo);
            for (i = 1; i <= ttboots[16].rounded_K; i++)
            {
                akn(tab, new ZenraraVariable(make_label(ClassLibrary1.rr.xr("643_Parameter"), i)),
                    new ZenraraVariable(""), 3, longn, ttboots + 16, i, nrep, ce);
            } // i
        }

        if (mp > 0)
        {

            tab = packager.StartTableH(
                tabscalar, ref e, ref tab2, ref g,
                8, // cols
                ClassLibrary1.rr.xr("569_Regression Weights:"), "same", 569);
            akp(g, xo);

            for (i = 1; i <= mp; i++)
            {
                k = lp_L[i - 1];
                ako(tab, ipathl_L[k - 1], ipathr_L[k - 1],
                    ref vnam_L, 1,
                    longn, ttboots, i, nrep, ce);
            } // i
        }

        if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0 && mp > 0)
        {
            tab = packager.StartTableH(
                tabscalar, ref e, ref tab2, ref g,
                8, // cols
                ClassLibrary1.rr.xr("813_Standardized Regression Weights:"), "same", 813);
            akp(g, xo);
            for (i = 1; i <= mp; i++)
            {
                k = lp_L[i - 1];
                ako(tab, ipathl_L[k - 1], ipathr_L[k - 1],
                    ref vnam_L, 1, longn, ttboots + 2, i, nrep, ce);
            } // i
        }

        if (mm > 0)
        {


            tab = packager.StartTableH(
                tabscalar, ref e, ref tab2, ref g,
                8, // cols
                ClassLibrary1.rr.xr("571_Means:"), "same", 571);
            akp(g, xo);
            for (i = 1; i <= mm; i++)
            {
                k = ipathl_L[sm_l[i] - 1];
                ako(tab, k, k, ref vnam_L, 3,
                    longn, ttboots, i + mp, nrep, ce);
            } // i
        }

        if (mac > 0)
        {


            tab = packager.StartTableH(
                tabscalar, ref e, ref tab2, ref g,
                8, // cols
                ClassLibrary1.rr.xr("572_Intercepts:"), "same", 572);
            akp(g, xo);
            for (i = 1; i <= mac; i++)
            {
                k = ipathl_L[sac_l[i] - 1];
                ako(tab, k, k, ref vnam_L, 3,
                    longn, ttboots, mm + mp + i, nrep, ce);
            } // i
        }

        if (mc > 0)
        {


            tab = packager.StartTableH(
                tabscalar, ref e, ref tab2, ref g,
                8, // cols
                ClassLibrary1.rr.xr("573_Covariances:"), "same", 573);
            akp(g, xo);
            for (i = 1; i <= mc; i++)
            {
                k = lc_L[i - 1];
                ako(tab, icovl_L[k - 1], icovr_L[k - 1],
                    ref vnam_L, 2,
                    longn, ttboots + 1, i, nrep, ce);
            } // i
        }

        if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0 && mc > 0)
        {
            tab = packager.StartTableH(
                tabscalar, ref e, ref tab2, ref g,
                8, // cols
                ClassLibrary1.rr.xr("574_Correlations:"), "same", 574);
            akp(g, xo);
            for (i = 1; i <= mc; i++)
            {
                k = lc_L[i - 1];
                ako(tab, icovl_L[k - 1], icovr_L[k - 1],
                    ref vnam_L, 2, longn, ttboots + 3, i, nrep, ce);
            } // i
        }

        if (mv > 0)
        {


            tab = packager.StartTableH(
                tabscalar, ref e, ref tab2, ref g,
                8, // cols
                ClassLibrary1.rr.xr("575_Variances:"), "same", 575);
            akp(g, xo);
            for (i = 1; i <= mv; i++)
            {
                k = sv_l[i];
                ako(tab, icovl_L[k - 1], icovr_L[k - 1],
                    ref vnam_L, 3,
                    longn, ttboots + 1, mc + i, nrep, ce);
            } // i
        }

        if (ce.got[47] != 0 && msmc > 0)

        {

            tab = packager.StartTableH(
                tabscalar, ref e, ref tab2, ref g,
                8, // cols
                ClassLibrary1.rr.xr("576_Squared Multiple Correlations:"), "same", 576);
            akp(g, xo);
            for (i = 1; i <= msmc; i++)
            {
                k = ssmc_l[i];
                ako(tab, k, k, ref vnam_L, 3,
                    longn, ttboots + 4, i, nrep, ce);
            } // i
        }

        if (ttboots[17].rounded_K > 0)
        {
            #region Bootstrap of user-defined estimands
            if (BootUserCallBack_EstimandLabel != null)
            {
                i = 0;
                for (int k1 = 1; k1 <= FirstCallToBootUser->WEK * FirstCallToBootUser->VAL; k1++)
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
                        tab = xo.Xml_ScalarsChildOf(xo.Xml_EstimatesChildOf(xo.Xml_CurrentSubmodelGroupNode()));
                        tab = packager.StartTable(
                            tab, ref e, ref tab2,
                            8, // cols
                            UserEstimandName(BootUserCallBack_EstimandLabel), "same", 0);
                        for (int p1 = 1; p1 <= FirstCallToBootUser->WEK * FirstCallToBootUser->VAL; p1++)
                        {
                            string est_name = xLabelForEstimandScalar(p1, groupNumber1, BootUserCallBack_EstimandLabel);
                            if (est_name.Length > 0)
                            {
                                akq(tab, est_name /*outrs*/, "" /*outc1*/, 3 /*outnames_what_ColNameIs_number*/, longn /*outc1long*/, ttboots + 17, FirstCallToBootUser->NT1TI + p1, nrep, xo);
                            }
                        }
                    }
                    tab = packager.StartTableH(
                        tabscalar, ref e, ref tab2, ref g,
                        8, // cols
                        UserEstimandName(BootUserCallBack_EstimandLabel), "same", 577);
                    akp(g, xo);
                    for (int p1 = 1; p1 <= FirstCallToBootUser->WEK * FirstCallToBootUser->VAL; p1++)
                    {
                        string est_name = xLabelForEstimandScalar(p1, groupNumber1, BootUserCallBack_EstimandLabel);
                        if (est_name.Length > 0)
                        {
                            akn(tab, new ZenraraVariable(est_name), new ZenraraVariable(""), 3, longn, ttboots + 17, FirstCallToBootUser->NT1TI + p1, nrep, ce);
                        }
                    }
                }
            }
            #endregion
        }




        aks(boot, ThisGroup, 7, ttboots + 7, mo + mu, mo + mu,
             ref vnam_L, lmumo_L, lmumo_L,
            ie6, -1, ce);
        aks(boot, ThisGroup, 8, ttboots + 8, mo + mu, mo + mu,
             ref vnam_L, lmumo_L, lmumo_L,
            ie6, -1, ce);
        aks(boot, ThisGroup, 9, ttboots + 9, 1, mo + mu,
             ref vnam_L, lmumo_L, lmumo_L,
            ie6, 0, ce);
        aks(boot, ThisGroup, 10, ttboots + 10, mo, mo,
             ref vnam_L, lo_L, lo_L,
            ie6, -1, ce);
        aks(boot, ThisGroup, 11, ttboots + 11, mo, mo,
             ref vnam_L, lo_L, lo_L,
            ie6, -1, ce);
        aks(boot, ThisGroup, 12, ttboots + 12, 1, mo,
             ref vnam_L, lo_L, lo_L,
            ie6, 0, ce);
        aks(boot, ThisGroup, 13, ttboots + 13, mo, mo,
             ref vnam_L, lo_L, lo_L,
            ie6, -1, ce);
        aks(boot, ThisGroup, 14, ttboots + 14, mo, mo,
             ref vnam_L, lo_L, lo_L,
            ie6, -1, ce);
        aks(boot, ThisGroup, 15, ttboots + 15, 1, mo,
             ref vnam_L, lo_L, lo_L,
            ie6, 0, ce);
        aks(boot, ThisGroup, 6, ttboots + 6, mu, mo,
             ref vnam_L, lu_L, lo_L,
            ie6, 0, ce);
        aks(boot, ThisGroup, (int)EMatrixType.MDESkroneckerMtotalW1, ttboots + 5, me, mf,
             ref vnam_L, le_L, lf_L,
            ie6, 0, ce);
        aks(boot, ThisGroup, (int)EMatrixType.MDESkroneckerStandardizedMtotalW1, ttboots + 21, me, mf,
             ref vnam_L, le_L, lf_L,
            ie6, 0, ce);
        aks(boot, ThisGroup, (int)EMatrixType.MDESDirectW1, ttboots + 19, me, mf,
             ref vnam_L, le_L, lf_L,
            ie6, 0, ce);
        aks(boot, ThisGroup, (int)EMatrixType.MDESStandardizedDirectW1, ttboots + 22, me, mf,
             ref vnam_L, le_L, lf_L,
            ie6, 0, ce);
        aks(boot, ThisGroup, (int)EMatrixType.MDESIndirectW1, ttboots + 20, me, mf,
             ref vnam_L, le_L, lf_L,
            ie6, 0, ce);
        aks(boot, ThisGroup, (int)EMatrixType.MDESStandardizedIndirectW1, ttboots + 23, me, mf,
             ref vnam_L, le_L, lf_L,
            ie6, 0, ce);
    }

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
        int* m; long j; int i_1;
        // Compute number of possibly independent units
        *msmc = 0;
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
            su_l[i] = 1;
        } // i
        for (i = 1; i <= nobsvm; ++i)
        {
            su_l[indobs_L[i - 1]] = 0;
        } // i
        if (nsigma >= 1)
        {
            m = su_l + 1;
            j = sipfrom_l - su_l;
            i_1 = nsigma;
            do
            {
                if (m[j] > 0)
                {
                    *m = 0;
                }
                ++m;
                --i_1;
            } while (i_1 > 0);
        }
        *mu = 0;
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
            if (sivtype_l[indobs_L[i - 1]] != 1)
            {
                ++(*mo);
                so_l[*mo] = indobs_L[i - 1];
            }
        } // i
    } // rclist


    static internal void start_clock(int k, CEngine ce)
    {
        double timenow = second();
        double difftime = timenow - ce.cclock_told;
        ce.cclock_ctime[ce.cclock_kold] = ce.cclock_ctime[ce.cclock_kold] + difftime;
        ce.cclock_ctime2[ce.cclock_kold] = ce.cclock_ctime2[ce.cclock_kold] + difftime * difftime;
        ++(ce.cclock_ktime[k]);
        ce.cclock_kold = k; ce.cclock_told = timenow;
    } // start_clock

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

    static internal string akt(string s)
    {
        int something = s.IndexOf('_');
        if (something != -1)
        {
            return s.Substring(something + 1);
        }
        else
        {
            return s;
        }
    }

    static internal string aku(string s)
    {
        if (s.StartsWith(" ")) { return s.Substring(1); }
        else { return s; }
    }

    static internal int aky(string s)
    {
        int i_1 = s.IndexOf('_');
        if (i_1 == -1) { return 0; }
        if (!int.TryParse(s.Substring(0, i_1), out int result))
            return 0;
        else
            return result;
    }
    static internal int akz(int StringNumber, int* x, int* y)
    {
        int i_15;
        int i;
        i = 1;
        i_15 = x[0];
        while (i_15 != 0)
        {
            if (i_15 == StringNumber) { break; }
            ++i; i_15 = x[i - 1];
        }
        if (i_15 != 0) { return (y[i - 1]); }
        else { return (0); }
    } // akz

    static internal System.Xml.XmlElement ppml(System.Xml.XmlElement ParentNode, int m, int n, double* x_L,
                      string UntranslatedTitle1,
                      string UntranslatedTitle2,
                      int nbig, ref System.Collections.Generic.List<ZenraraVariable> labr_L,
                      ref System.Collections.Generic.List<ZenraraVariable> labc_L,
                      int* indobr_L, int* indobc_L, int labfl,
                      CEngine ce)
    {
        return ppml(ParentNode, m, n, x_L,
                      UntranslatedTitle1,
                      UntranslatedTitle2,
                      nbig, ref labr_L,
                      ref labc_L,
                      indobr_L, indobc_L, labfl, null, 0, ce);
    }


    #region Rolled-up routines to give a formatted name for a single double.
    static internal unsafe void alphan_english(char* x, double* farg, int* key, int maxChars)
    {
        alb(x, farg, key, maxChars, true);
    } // alphan

    static internal unsafe void alphan_current_locale(char* x, double* farg, int* key, int maxChars)
    {
        alb(x, farg, key, maxChars, false);
    } // alphan
    #endregion


    #region "Helper" functions that really shouldn't be needed, but I replicated the way Fortran does business
    static internal int nsigma_val(group_record G)
    {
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

    static internal group_record alc(int i, CEngine ce)
    {

        group_record next_group_1 = null;
        next_group_1 = ce.first_group;
        if (1 < i)
        {
            for (int k_21 = 2; k_21 <= i; ++k_21)
            {
                next_group_1 = next_group_1.next;
            }
        }
        return (next_group_1);
    } // alc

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

    static internal unsafe void ale(int doub, int ith, int jth, double t, double* grad2_L)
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
    } // ale
    #endregion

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

    static internal unsafe void alf(double* x_KK, int n, int nbig, int* map_L)
    {
        int* k = map_L - 1;
        int i = 0;
        var xkk = x_KK;
        for (int j = 1; j <= nbig; ++j)
        {
            for (int m = 1; m <= n; ++m)
            {
                xkk[m - 1] = x_KK[k[m] + i - 1];
            }
            xkk = xkk + nbig;
            i = nbig + i;
        }
    } // alf

    static internal unsafe void expanx(double* x_KK, int n, int nbig, int* map_L)
    {
        int i, j, k, ic, kc;
        var adc = x_KK + (nbig * nbig - nbig);
        var adx = x_KK + (n * nbig - nbig);
        i = n;
        j = nbig;
        if (nbig >= 1)
        {
            while (true)
            {
                if (i > 0 && map_L[i - 1] == j)
                {
                    for (k = 1; k <= n; k++)
                    {
                        adc[k - 1] = adx[k - 1];
                    }
                    --i; adx = adx - nbig;
                }
                else
                {
                    for (k = 1; k <= n; k++) adc[k - 1] = 0.0;
                }
                --j; adc = adc - nbig;
                if (j < 1) break;
            }
        }
        ic = n;
        kc = nbig;
        if (nbig >= 1)
        {
            var adc2 = x_KK + (nbig - 1);
            var adx2 = x_KK + (n - 1);
            while (true)
            {
                if (ic > 0 && map_L[ic - 1] == kc)
                {
                    for (k = 1; k <= nbig; ++k)
                    {
                        adc2[(k - 1) * nbig] = adx2[(k - 1) * nbig];
                    }
                    --ic;
                    adx2 = adx2 - 1;
                }
                else
                {
                    for (k = 1; k <= nbig; ++k) adc2[(k - 1) * nbig] = 0.0;
                }
                --kc; adc2 = adc2 - 1;
                if (kc < 1) break;
            } // while true
        } // if nbig >= 1
    } // expanx

    static internal unsafe void phir(double* x_KK, double* y_KK, int n, int ncov,
           int* icovl_L, int* icovr_L, int* ithc_L, double* theta_L)
    {
        int j;
        double* theta_s = theta_L - 1;

        int i = 0;
        if (1 <= n)
        {
            var y_1 = y_KK;
            int l_1 = n;
            while (true)
            {
                var y_2 = y_1;
                int i_1 = n;
                while (true)
                {
                    *(y_2) = 0.0;
                    y_2 = y_2 + 1;
                    --i_1;
                    if (i_1 <= 0) break;
                }
                y_1 = y_1 + n;
                --l_1;
                if (l_1 <= 0) break;
            }
        }
        j = ncov;
        if (1 <= ncov)
        {
            while (true)
            {
                var kl = icovl_L[i];
                var k2 = icovr_L[i];
                var th = theta_s[ithc_L[i]];
                if (1 <= n)
                {
                    var y2 = y_KK + (kl - 1) * n;
                    var y1 = x_KK + (k2 - 1) * n;
                    var ieta = n;
                    while (true)
                    {
                        *y2 = *y1 * th + *y2;
                        y1 = y1 + 1;
                        y2 = y2 + 1;
                        --ieta;
                        if (ieta <= 0) break;
                    }
                }
                if (kl != k2 && 1 <= n)
                {
                    var y2 = y_KK + (k2 - 1) * n;
                    var y1 = x_KK + (kl - 1) * n;
                    var ieta = n;
                    while (true)
                    {
                        *y2 = *y1 * th + *y2;
                        y1 = y1 + 1;
                        y2 = y2 + 1;
                        --ieta;
                        if (ieta <= 0) break;
                    }
                }
                ++i;
                --j;
                if (j <= 0) break;
            }
        }
    }

    static internal unsafe void alg(double* x_L, double *y_KK, int n,
        int ncov, int* icovl_L, int* icovr_L, 
        int* ithc_L, double *theta_L)
    {
        int j, ia, k;
        double *theta_s = theta_L - 1;

        int l, m, i;
        if (1 <= n)
        {
            var y_ = y_KK;
            l = n;
            while (true)
            {
                var y_2 = y_;
                m = n;
                while (true)
                {
                    *(y_2) = 0.0;
                    y_2 = y_2 + 1;
                    --m;
                    if (m <= 0) break;
                }
                y_ = y_ + n;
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
                var k2 = icovr_L[i];
                var th = theta_s[ithc_L[i]];
                ia = (k2 - 1) * k2 / 2;
                if (1 <= k2)
                {
                    var y2 = y_KK + (kl - 1) * n;
                    var lj = k2;
                    while (true)
                    {
                        ia = ia + 1;
                        *y2 = x_L[ia - 1] * th + *y2;
                        y2 = y2 + 1;
                        --lj;
                        if (lj <= 0) break;
                    }
                }
                j = k2 + 1;
                if (j <= n)
                {
                    var y2 = y_KK + (kl - 1) * n + j - 1;
                    while (true)
                    {
                        ia = j + ia - 1;
                        *y2 = x_L[ia - 1] * th + *y2;
                        ++j;
                        y2 = y2 + 1;
                        if (j > n) break;
                    }
                }
                if (kl != k2)
                {
                    ia = (kl - 1) * kl / 2;
                    if (1 <= kl)
                    {
                        var y2 = y_KK + (k2 - 1) * n;
                        var inc1 = kl;
                        while (true)
                        {
                            ia = ia + 1;
                            *y2 = x_L[ia - 1] * th + *y2;
                            y2 = y2 + 1;
                            --inc1;
                            if (inc1 <= 0) break;
                        }
                    }
                    j = kl + 1;
                    if (j <= n)
                    {
                        var y2 = y_KK + (k2 - 1) * n + j - 1;
                        while (true)
                        {
                            ia = j + ia - 1;
                            *y2 = x_L[ia - 1] * th + *y2;
                            ++j;
                            y2 = y2 + 1;
                            if (j > n) break;
                        }
                    }
                }
                ++i;
                --k;
                if (k <= 0) break;
            }
        }
    } // alg


    static internal unsafe void phil(double* x_KK, double* y_KK, int n, int ncov,
           int* icovl_L, int* icovr_L, int* ithc_L, double* theta_L)
    {
        int j, l, k;
        double* theta_s = theta_L - 1;
        var y_ = y_KK;
        int i;
        if (1 <= n)
        {
            l = n;
            while (true)
            {
                var y_2 = y_;
                k = n;
                while (true)
                {
                    *(y_2) = 0.0;
                    y_2 = y_2 + 1;
                    --k;
                    if (k <= 0) break;
                }
                y_ = y_ + n;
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
                var k2 = icovr_L[i];
                var th = theta_s[ithc_L[i]];
                if (1 <= n)
                {
                    var y2 = y_KK + kl - 1;
                    var iev = x_KK + k2 - 1;
                    l = n;
                    while (true)
                    {
                        *y2 = *iev * th + *y2;
                        iev = iev + n;
                        y2 = y2 + n;
                        --l;
                        if (l <= 0) break;
                    }
                }
                if (kl != k2 && 1 <= n)
                {
                    var y2 = y_KK + k2 - 1;
                    var iev = x_KK + kl - 1;
                    k = n;
                    while (true)
                    {
                        *y2 = th * *iev + *y2;
                        iev = iev + n;
                        y2 = y2 + n;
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
