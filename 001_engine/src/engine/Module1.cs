using System;
using System.Collections.Generic;
using System.Xml;
using ClassLibrary1;

partial class Module1
{                
    internal static unsafe double atw(int variableIndex, double x)
    {
        int missingFormat = xmissingFormat[variableIndex];
        double missingNumber1 = xmissingNumber1[variableIndex];
        double missingNumber2 = xmissingNumber2[variableIndex];
        double missingNumber3 = xmissingNumber3[variableIndex];
        if (x == spssSystemMissingValue)
        {
            return (dbGetZenraraMissingValue());
        }
        else
        {
            if (missingFormat != 0)
            {
                if (missingFormat == 1)
                {
                    if (x == missingNumber1)
                    {
                        x = dbGetZenraraMissingValue();
                    }
                }
                else
                {
                    if (missingFormat == 2)
                    {
                        if ((x == missingNumber1) || (x == missingNumber2))
                        {
                            x = dbGetZenraraMissingValue();
                        }
                    }
                    else
                    {
                        if (missingFormat == 3)
                        {
                            if ((x == missingNumber1) || (x == missingNumber2) || (x == missingNumber3))
                            {
                                x = dbGetZenraraMissingValue();
                            }
                        }
                        else
                        {
                            if (missingFormat == -2)
                            {
                                if ((missingNumber1 <= x) && (x <= missingNumber2))
                                {
                                    x = dbGetZenraraMissingValue();
                                }
                            }
                            else
                            {
                                if (missingFormat == -3)
                                {
                                    if (((missingNumber1 <= x) && (x <= missingNumber2)) || (x == missingNumber3))
                                    {
                                        x = dbGetZenraraMissingValue();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return (x);
        }
    }
    internal static unsafe int spGetValueNumericByIndex(int varIndex, double* value)
    {
        return (spssGetValueNumeric(fH, xvarHandle[varIndex], value));
    }
    internal static unsafe int spGetValueCharByIndex(int varIndex, sbyte* value, int valueSize)
    {
        return (spssGetValueChar(fH, xvarHandle[varIndex], value, valueSize));
    }
    internal static double dbGetZenraraMissingValue()
    {
        return 1.7E+308;
    }
    internal static unsafe int spValidateVarname(sbyte* varName)
    {
        int rc = spssValidateVarname(varName);
        //SPSS_OK: The name is valid.
        //SPSS_INVALID_VARNAME:  The name is invalid.
        return (rc);
    }
    internal static unsafe void InsertStartValuesInTheta(int n, int* iclass_L, double* theta_L, CEngine ce)
    {
        int i, j;
        bool flag;

        int* class_L;
        double* new_theta_L;
        class_L = (iclass_L - 1);
        new_theta_L = (theta_L - 1);

        //flag=False -- previous start values
        flag = !(SpecialContains("-oldstart-", ce));
        for (i = 1; i <= n; i++)
        {
            j = System.Math.Abs(class_L[i]);
            if (j < 1) //free parameter
            {
                new_theta_L[i] = 0.000000001;
                continue;
            }
            else if (j == 1) //fixed 1
            {
                if (flag == true)
                {
                    new_theta_L[i] = 1.0;
                }
                else
                {
                    new_theta_L[i] = 0.000000001;
                }
                continue;
            }
            else if (j == 2) //fixed to 0.0
            {
                new_theta_L[i] = 0.0;
                continue;
            }
            else if (j == 3) //both free and equal constrained
            {
                new_theta_L[i] = 0.1;
                continue;
            }
            else //fixed 1
            {
                new_theta_L[i] = 1.0;
                continue;
            }
        }
        return;
    }
    internal static unsafe void aua(int* iclass, int k)
    {
        int mix;
        mix = *iclass;
        if (mix == 0)
        {
            *iclass = k;
        }
        else
        {
            if (mix != k)
            {
                *iclass = -(Math.Max(Math.Abs(mix), k));
            }
        }
    }
    internal static unsafe void aub(int ncov, int* icovl_L, int* icovr_L, int* ithc_L, int npath, int* ipathr_L, int* ithp_L, int* iclass_L, List<ZenraraVariable> vnam_L)
    {
        int i;
        long j;
        long da; //delta(as pointer) between icovr and icovl
        int* icov_p;
        int* icovl_p, icovr_p, ithc_p, ipathr_p, ithp_p, iclass_p;
        int indac;
        long n;
        int n1;

        icovl_p = (icovl_L - 1);
        icovr_p = (icovr_L - 1);
        ithc_p = (ithc_L - 1);
        ipathr_p = (ipathr_L - 1);
        ithp_p = (ithp_L - 1);
        iclass_p = (iclass_L - 1);
        icov_p = (ithc_p + 1);
        da = icovr_p - icovl_p;
        n = icovl_p - ithc_p;
        n1 = ncov;
        if (String.Equals(vnam_L[0].sname(), "%", StringComparison.OrdinalIgnoreCase))
        {
            indac = 1;
        }
        else
        {
            indac = 0;
        }

        if (n1 >= 1)
        {
            do
            {
                if (*(icov_p + n) == *(icov_p + n + da))
                {
                    aua((iclass_p + *icov_p), 4);
                }
                else
                {
                    aua((iclass_p + *icov_p), 2);
                }
                icov_p++;
            } while (--n1 > 0);
        }
        if (npath >= 1)
        {
            i = npath;
            j = ipathr_p - ithp_p;
            ithp_p++;
            do
            {
                if (*(ithp_p + j) == indac)
                {
                    aua((iclass_p + *ithp_p), 1);
                }
                else
                {
                    aua((iclass_p + *ithp_p), 3);
                }
                ithp_p++;
            } while (--i > 0);
        }
    }
    internal static void summa9(ref int longest_vname_length, ref int indac, ref List<ZenraraVariable> vnam_L, int nv)
    {
        longest_vname_length = 0;
        int iv, jv, x;

        if (nv >= 1)
        {
            iv = 0;
            jv = nv;
            do
            {
                if (varconst(vnam_L[iv]) == 0)
                {
                    x = vnam_L[iv].sname().Length;
                    longest_vname_length = Math.Max(longest_vname_length, x);
                }
                iv++;
            } while (--jv > 0);
        }
        longest_vname_length++;

        if (String.Equals(vnam_L[0].sname(), "%", StringComparison.OrdinalIgnoreCase))
        {
            indac = 1;
        }
        else
        {
            indac = 0;
        }
    }
    internal static unsafe int aue(double* b_KK, int n, double* theta_L, int* ipathl_L, int* ipathr_L, int* ithp_L, int npath, int nofset, double* work1_KK, ref List<ZenraraVariable> vnam_L, int printing, CEngine ce)
    {
        XmlOutputter xo; 
        double rho;
        XmlElement nd;

        int ind77, ipath;
        double* kb_K, ksave_K;
        int* indxfp_p, indxfr_p, inthp_p;
        int k1, ncoll, nerrel, nsemob;
        double* theta_LMFO;

        xo = ce.xo;
        ind77 = 1;
        if (n == 0)
        {
            return (1);
        }
        indxfp_p = (ipathl_L - 1);
        indxfr_p = (ipathr_L - 1);
        inthp_p = (ithp_L - 1);
        theta_LMFO = (theta_L - 1);
        if (n >= 1)
        {
            k1 = n;
            ksave_K = b_KK;
            ncoll = n;
            do
            {
                kb_K = (ksave_K);
                nerrel = n;
                do
                {
                    *kb_K = 0.0;
                    kb_K = kb_K + k1;
                } while (--nerrel > 0);
                ksave_K = ksave_K + 1;
            } while (--ncoll > 0);
        }

        //aggregate loading-----------------------------------------------------
        if (npath >= 1)
        {
            for (ipath = 1; ipath <= npath; ipath++)
            {
                kb_K = (b_KK + ((*(indxfr_p + ipath) - nofset - 1) * n + *(indxfp_p + ipath) - nofset - 1));
                *kb_K = *(theta_LMFO + *(inthp_p + ipath));
            }
        }

        rho = stability_index(n, b_KK, work1_KK);

        if (rho >= 1.0)
        {
            ind77 = 0;
        }
        if (rho < 0.0)
        {
            //attempt to compute stability index failed
            return (ind77);
        }
        if (printing != 0)
        {
            //Hanging print: Stability index for the following variables is %1
            
            xo.packager.FPrintMacro1(xo.ModelGroupNote(" ", 0), rr.xr("773_Stability index for the following variables is %1"), rho, 773);
            if (n >= 1)
            {
                nsemob = 1;
                nerrel = nofset - 1;
                do
                {
                    nd = xo.ModelGroupNote(vnam_L[nerrel + nsemob].sname(), 0);
                    if (nsemob == 1)
                    {
                        xo.Xml_SpaceVerticalAndHorizontal(nd);
                    }
                    else
                    {
                        xo.Xml_SpaceHorizontal(nd);
                    }
                } while (nsemob++ < n);
            }
        }
        return (ind77);
    }
    internal static unsafe void mvrdxs(double* x_KK, int n, int nbig, int* map_L, double* s_L)
    {
        int ir, iq;
        int* map_p;
        int ka;
        double* ss_L;
        map_p = (map_L - 1);
        ss_L = (s_L - 1);
        ka = 0;
        for (ir = 1; ir <= n; ir++)
        {
            for (iq = 1; iq <= ir; iq++)
            {
                ka++;
                ss_L[ka] = *((x_KK + ((*(map_p + iq) - 1) * nbig + *(map_p + ir)) - 1));
            }
        }
    }
    internal static unsafe void swp(double* a_KK, int n, int k, double eps, int* ierr)
    {
        int i, j;
        double* ai_KK, ak_KK, akk_KK;
        int kk;
        double z;
        double* aik_KK;

        kk = ((k - 1) * n);
        akk_KK = a_KK + ((kk + k) - 1);
        if (*akk_KK < eps)
        {
            *ierr = 1;
            return;
        }
        *ierr = 0;
        z = 1.0 / *akk_KK;
        *akk_KK = z;
        for (i = 1; i <= n; i++)
        {
            if (i != k)
            {
                ak_KK = (a_KK + (k - 1));
                ai_KK = (a_KK + (i - 1));
                aik_KK = (a_KK + kk + (i - 1));
                for (j = 1; j <= n; j = j + 1)
                {
                    if (j != k)
                    {
                        *ai_KK = (*ai_KK - (*aik_KK) * z * (*ak_KK));
                    }
                    ak_KK = ((ak_KK) + n);
                    ai_KK = ((ai_KK) + n);
                };
            }
        };
        for (i = 1; i <= n; i++)
        {
            ak_KK = (a_KK + (k - 1) + ((i - 1) * n));
            ai_KK = (a_KK + kk + (i - 1));
            if (i != k)
            {
                *ak_KK = (z * (*ak_KK));
                *ai_KK = (-((*ai_KK) * z));
            }
        }
    }
    internal static unsafe void aug(int nobsvm, int* nunobs, int nsigma, int* indobs_L, int* induno_L, int nuniq0, int* kulist_L)
    {
        int i, j;
        int l, lu, ich;

        int* induno_LFO;
        int* kulist_p, indobs_p;

        induno_LFO = (induno_L - 1);
        kulist_p = (kulist_L - 1);
        indobs_p = (indobs_L - 1);
        j = 1;
        if (j <= nsigma)
        {
            do
            {
                *(induno_LFO + j) = j;
            } while (j++ < nsigma);
        }
        i = 1;
        if (i <= nobsvm)
        {
            do
            {
                *(induno_LFO + *(indobs_p + i)) = 0;
            } while (i++ < nobsvm);
        }
        l = 1;
        if (l <= nuniq0)
        {
            do
            {
                *(induno_LFO + *(kulist_p + l)) = 0;
            } while (l++ < nuniq0);
        }
        ich = 0;
        lu = 1;
        if (lu <= nsigma)
        {
            do
            {
                if (*(induno_LFO + lu) != 0)
                {
                    *(induno_LFO + ++ich) = *(induno_LFO + lu);
                }
                lu++;
            } while (lu <= nsigma);
        }
        *nunobs = ich;
    }
    internal static unsafe void auh(int* k_L, int n)
    {
        int i;
        int* kfo_K;
        kfo_K = (k_L - 1);
        i = 1;
        if (i <= n)
        {
            do
            {
                *(kfo_K + i) = i;
            } while (i++ < n);
        }
    }
    internal static unsafe void aui(int nobsvm, int nsigma, double* deriv_L, double* gamma_L, int icl, int icr)
    {
        int ic1, ic2, n;
        int r, l;

        double* gr_p;
        double* gl_p, gjr_p;

        //derm: derv(i) = gamma(i,ip)*gamma(i,is)
        //derp: derv(i) = gamma(i,ip)*gamma(i,is) + gamma(i,ips)*gamma(i,ib)
        l = 0;
        r = 1;
        if (r > nobsvm)
        {
            return;
        }
        do
        {
            n = (icl - 1) * nsigma;
            gjr_p = (gamma_L + ((n + r) - 1));
            ic1 = (icr - 1) * nsigma;
            if (r >= 1)
            {
                gl_p = (gamma_L + n);
                gr_p = (gamma_L + ic1);
                ic2 = r;
                do
                {
                    if (icl == icr)
                    {
                        deriv_L[l] = (*gr_p * (*gjr_p));
                        l++;
                    }
                    else
                    {
                        deriv_L[l] = (*(gamma_L + ((ic1 + r) - 1)) * (*gl_p) + (*gr_p) * (*gjr_p));
                        l++;
                    }
                    gr_p = (gr_p + 1);
                    gl_p = (gl_p + 1);
                } while (--ic2 > 0);
            }
            r++;
        } while (r <= nobsvm);
    }
    internal static unsafe void auj(int nobsvm, int nsigma, double* deriv_L, double* gamma_L, double* gpg_L, int ipl, int ipr)
    {
        int ipl1, ipr1, r, r1, l;

        double* gr_p, gir_p;
        double* gl_p, gil_p;

        //der2m: derv(i) = gamma(i,ips)*gamgm(i,ib) + gpg(i,ips)*gamma(i,ib); ips,ib>0
        //der2p: derv(i) = gamma(i,ips)*gamma(i,ib) + gpg(i,ips)*gamma(i,ib)
        //         + gamma(i,ipsp)*gamma(i,0) + gpg(i,ipsp)*gamma(i,0)
        l = 0;
        r = 1;
        if (r > nobsvm)
        {
            return;
        }
        do
        {
            ipl1 = (ipl - 1) * nsigma;
            gil_p = (gamma_L + ((ipl1 + r) - 1));
            ipr1 = (ipr - 1) * nsigma;
            gir_p = (gpg_L + ((ipr1 + r) - 1));
            if (r >= 1)
            {
                gl_p = (gamma_L + ipl1);
                gr_p = (gpg_L + ipr1);
                r1 = r;
                do
                {
                    deriv_L[l] = ((*gil_p) * (*gr_p) + (*gir_p) * (*gl_p));
                    l++;
                    gr_p = (gr_p + 1);
                    gl_p = (gl_p + 1);
                } while (--r1 > 0);
            }
            r++;
        } while (r <= nobsvm);
    }
    internal static unsafe double auk(int n, double* x, double* y)
    {
        double* f_p;
        long k1;
        double pro = 0.0;

        f_p = y;
        k1 = x - y;
        if (0 < n)
        {
            do
            {
                pro = (*(f_p + k1) * (*f_p) + pro);
                f_p = ((f_p) + 1);
            } while (--n > 0);
        }
        return pro;
    }
    internal static unsafe void SdsFromMomentMatrix(int indac, int n, double* moment, double* sd)
    {
        int i, j, k;
        double variance;
        double temp;
        if (indac == 1)
        {
            sd[0] = 0.0;
            for (i = 2; i <= n; i++)
            {
                temp = moment[(i - 1) * i / 2];
                variance = moment[i * (i - 1) / 2 + i - 1] - temp * temp;
                if (variance < 0)
                {
                    variance = 0.0;
                }
                sd[i - 1] = System.Math.Sqrt(variance);
            }
        }
        else
        {
            j = 0;
            k = 0;
            if (0 < n)
            {
                do
                {
                    variance = moment[j];
                    if (variance >= 0.0)
                    {
                        sd[k] = System.Math.Sqrt(variance);
                    }
                    else
                    {
                        sd[k] = 0.0;
                    }
                    j += k + 2;
                    k++;
                } while (k < n);
            }
        }
    }

    internal static unsafe void aun(EMatrixType MatrixType, group_record ThisGroup, int m, int n, double* x_L, int nbig, ref List<ZenraraVariable> labr_L, ref List<ZenraraVariable> labc_L, int* indobr_L, int* indobc_L, int labfl, CEngine ce)
    {
        XmlOutputter xo = ce.xo;
        ppml(xo.Xml_MatricesChildOf(xo.Xml_EstimatesChildOf(xo.Xml_CurrentSubmodelGroupNode())), m, n, x_L, CEngine.MatrixNames[(int)MatrixType], "", nbig, ref labr_L, ref labc_L, indobr_L, indobc_L, labfl, ce);
        ThisGroup.marcher.stow((int)MatrixType, CMatrixArchiver.xxtype.MC_ESTIMATES, nbig, m, n, x_L, indobr_L, indobc_L);
    }

    internal static unsafe void DirectEffectsFromPaths(int nsigma, int me, int mf, int* RowSubset,int* ColumnSubset,
        int* ipathl_L, int* ipathr_L, int* ithp_L, double* theta_L, int npath, int indac, double* direct)
    {
        int* inthp_p;
        int mtotal, i;
        int* RowMapping;
        int* ColumnMapping;
        int ir, ic;
        int jr, jc;

        RowMapping = (int*)ayn((uint)((nsigma + 1) * 4));
        ColumnMapping = (int*)ayn((uint)((nsigma + 1) * 4));
        MakeVariableMapping(RowMapping, nsigma + 1, RowSubset, me);
        MakeVariableMapping(ColumnMapping, nsigma + 1, ColumnSubset, mf);
        mtotal = (me - 1) * mf + mf - 1 + 1;
        if (mtotal > 0)
        {
            i = 0;
            do
            {
                direct[i] = 0.0;
            } while (++i < mtotal);
        }
        if (0 < npath)
        {
            inthp_p = (ithp_L);
            do
            {
                jc = *(ipathr_L + (inthp_p - ithp_L));
                if (jc != indac)
                {
                    ic = *(ColumnMapping + jc - 1) - 1;
                    if (ic >= 0)
                    {
                        jr = *(RowMapping + *(ipathl_L + (inthp_p - ithp_L)) - 1);
                        ir = jr - 1;
                        direct[(ir * mf + ic)] = *(theta_L + *inthp_p - 1);
                    }
                }
                inthp_p++;
            } while (--npath > 0);

        }
        ayh(RowMapping);
        ayh(ColumnMapping);
    }
    internal static unsafe void StandardizeWeights(group_record ThisGroup,int me, int mf, int* RowSubset, int* ColumnSubset,
        double* sd, double* effect)
    {
        int ir, jr;
        int ic, jc;
        int ise;
        double ratio;
        double denominator;
        ise = 0;
        for (ir = 0; ir < me; ir++)
        {
            jr = *(RowSubset + ir) - 1;
            for (ic = 0; ic < mf; ic++)
            {
                jc = *(ColumnSubset + ic) - 1;
                denominator = sd[jr];
                if (denominator <= 0.0 || sd[jc] <= 0.0)
                {
                    ThisGroup.CouldntComputeStandardizedEffect = 1;
                }

                if (denominator <= 0.0)
                {
                    ratio = 0.0;
                }
                else
                {
                    ratio = sd[jc] / denominator;
                }
                effect[ise] = effect[ise] * ratio;
                ise++;
            }
        }
    }
    internal static unsafe void auo(group_record ThisGroup, int indac, int me, int mf, double* fortran_total, int nsigma, 
        ref List<ZenraraVariable> vname_L, int* RowSubset, int* ColumnSubset, int* ipathl_L, int* ipathr_L, int* ithp_L,
        int npath, double* theta_L, double* sd, CEngine ce)
    {
        double* direct;
        int mtotal;
        int i;
        double* indirect, temp;
        int ic, ir;
        int jc;
        int jr;
        int ise;

        mtotal = me * mf;
        direct = (double*)ayn((uint)(mtotal * 8));
        indirect = (double*)ayn((uint)(mtotal * 8));
        temp = (double*)ayn((uint)(mtotal * 8));
        ise = 0;
        for (ir = 0; ir < me; ir++)
        {
            jr = RowSubset[ir] - 1;
            for (ic = 0; ic < mf; ic++)
            {
                jc = ColumnSubset[ic] - 1;
                temp[ise] = *(fortran_total + (jr * nsigma + jc));
                ise++;
            }
        }
        DirectEffectsFromPaths(nsigma, me, mf, RowSubset, ColumnSubset, ipathl_L, ipathr_L, 
            ithp_L, theta_L, npath, indac, direct);
        if (0 < mtotal)
        {
            i = 0;
            do
            {
                indirect[i] = temp[i] - direct[i];
                i++;
            } while (i < mtotal);

        }
        aun(EMatrixType.MDESkroneckerMtotalW1, ThisGroup, me, mf, temp, 0, ref vname_L, ref vname_L, RowSubset, ColumnSubset, 1, ce);
        if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0)
        {
            StandardizeWeights(ThisGroup,me, mf, RowSubset, ColumnSubset, sd, temp);
            aun(EMatrixType.MDESkroneckerStandardizedMtotalW1, ThisGroup, me, mf, temp, 0, ref vname_L, ref vname_L, RowSubset, ColumnSubset, 1, ce);
        }
        aun(EMatrixType.MDESDirectW1, ThisGroup, me, mf, direct, 0, ref vname_L, ref vname_L, RowSubset, ColumnSubset, 1, ce);
        if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0)
        {
            StandardizeWeights(ThisGroup,me, mf, RowSubset, ColumnSubset, sd, direct);
            aun(EMatrixType.MDESStandardizedDirectW1, ThisGroup, me, mf, direct, 0, ref vname_L, ref vname_L, RowSubset, ColumnSubset, 1, ce);
        }
        aun(EMatrixType.MDESIndirectW1, ThisGroup, me, mf, indirect, 0, ref vname_L, ref vname_L, RowSubset, ColumnSubset, 1, ce);
        if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0)
        {
            StandardizeWeights(ThisGroup,me, mf, RowSubset, ColumnSubset, sd, indirect);
            aun(EMatrixType.MDESStandardizedIndirectW1, ThisGroup, me, mf, indirect, 0, ref vname_L, ref vname_L, RowSubset, ColumnSubset, 1, ce);
        }
        ayh(temp);
        ayh(direct);
        ayh(indirect);
    }
    internal static unsafe void vector_all_ones(int* k, int n)
    {
        int i = 0;
        if (0 < n)
        {
            do
            {
                k[i] = 1;
            } while (++i < n);
        }
    }
    internal static unsafe void aut(int nvariables, double* covcov)
    {
        int h1, ls, i, j;
        h1 = (nvariables + 1) * nvariables / 2;
        if (0<h1)
        {
            ls=0;
            i=0;
            do
            {
                j=0;
                if (0<=i)
                {
                    do
                    {
                        if (i==j)
                        {
                            covcov[ls]=1.0;
                            ls++;
                        }
                        else
                        {
                            covcov[ls]=0.0;
                            ls++;
                        }
                        j++;
                    } while (j <= i);
                }
                i++;
            } while (i < h1);
        }
    }
    internal static unsafe double auv(int* ipick, double* x, int n)
    {
        int i;
        double mean;
        mean=0.0;
        if (0<n)
        {
            i=0;
            do
            {
                mean=ipick[i]*x[i]+mean;
                i++;
            } while (i<n);
        }
        return (mean/n);        
    }
    internal static unsafe double auw(int* ipick, double* x, double xmean, double* y, double ymean ,int n)
    {
        int i;
        double covx;

        covx=0.0;
        if (0<n)
        {
            i=0;
            do
            {
                covx=(x[i]-xmean)*ipick[i]*(y[i]-ymean)+covx;
                i++;
            } while (i<n);
        }
        return (covx/n);
    }
    internal static unsafe void product_moment_covariance(int* ipick, double** x, int nvariables, int ncases, double* covar, double* means)
    {
        double* temp;
        double** vecp;
        int ij;
        int i, j;
        i=0;
        if (0<nvariables)
        {
            do
            {
                means[i]=auv(ipick, x[i], ncases);
                i++;
            }while (i<nvariables);
        }
        ij=0;
        i=0;
        if (0<nvariables)
        {
            vecp=x;
            temp=means;
            do
            {
                j =0;
                if (0 <= i)
                {
                    do
                    {
                        covar[ij]=auw(ipick, vecp[0], *temp, x[j], means[j],ncases);
                        ij++;
                        j++;
                    } while (j <= i);
                }
                vecp=vecp+1;
                temp=temp+1;
                i++;
            } while (i < nvariables);
        }
    }
    internal static unsafe void product_moment_correlation(int* ipick, double** x, int nvariables, int ncases, double* corr, double* means)
    {
        int ij, i, j;
        double* diag;
        double dum1;
        double* covar, coveri, covark;

        covar = (double*)malloc((uint)((nvariables + 1) * nvariables / 2 * 8));
        diag = (double*)malloc((uint)(nvariables * 8));
        product_moment_covariance(ipick, x, nvariables, ncases, covar, means);
        i=0;
        j=0;
        if (0 < nvariables)
        {
            do
            {
                diag[i] = 1.0 / Math.Sqrt(covar[j]);
                j=i+j+2;
                i=i+1;
            } while (i < nvariables);
        }
        ij=0;
        i=0;
        if (0 < nvariables)
        {
            do
            {
                j=0;
                if (0 <= i)
                {
                    dum1 = diag[i];
                    coveri = corr+ij;
                    covark = covar+ij;
                    ij = i + ij+1;
                    do
                    {
                        *coveri=covark[0]*dum1*diag[j];
                        coveri++;
                        covark++;
                        j++;
                    } while (j <= i);
                }
                i = i + 1;
            } while (i < nvariables);
        }
        free(diag);
        free(covar);
    }
    internal static unsafe void covariance_compute(int* ipick, double** x, int nvariables, int ncases, double* covar, double* means, 
        int type_of_covariance, int* ind)
    {
        int ind1;
        *ind=0;
        ind1 = ZenraraKbdCheck();
        if (ind1 == 1)
        {
            *ind=7;
        }
        else
        {
            if (ind1 == 2)
            {
                *ind=8;
            }
        }
        if (type_of_covariance == 1)
        {
            //product_moment_covariance
            product_moment_covariance(ipick, x, nvariables, ncases, covar, means);
        }
        else
        {
            if (type_of_covariance == 2)
            {
                //product_moment_correlation
                product_moment_correlation(ipick, x, nvariables, ncases, covar, means);
            }
        }
    }
    internal static int aux(int nvariables)
    {
        return ((nvariables + 1) * nvariables / 2);
    }
    internal static unsafe void auz(int* ipick, double** x, int nvariables, int ncases, double* original_covar, double* original_means, 
        int type_of_cov, int type_of_covcov, double* covcov, int* ind, CEngine ce)
    {
        *ind =0;
        if (type_of_covcov == 1)
        {
            //identity matrix
            aut(nvariables, covcov);
        }
        else
        {
            if (type_of_covcov == 2)
            {
                //normal theory
                normal_theory_covcov(ipick, x, nvariables, ncases, original_covar, original_means, covcov);
            }
            else
            {
                if (type_of_covcov == 3)
                {
                    //elliptical theory
                    elliptical_theory_covcov(ipick, x, nvariables, ncases, original_covar, type_of_cov, covcov, ind, ce);
                }
            }
        }
    }
    internal static unsafe double** make_array(int nvariables, int ncases)
    {
        double** temp;
        int i;
        uint x;
        temp = (double**)malloc((uint)((nvariables) * sizeof(double*)));
        if (0 < nvariables)
        {
            x = (uint)(ncases * 8);
            i = 0;
            do
            {
                temp[i] = (double*)malloc(x);
                i++;
            } while (i < nvariables);
        }
        return temp;
    }
    internal static unsafe void destroy_array(double** tempp, int nvariables)
    {
        int i;
        if (0 < nvariables)
        {
            i = 0;
            do
            {
                free(tempp[i]);
            } while (++i < nvariables);
        }
        free(tempp);
    }
    internal static unsafe void wls_read_cleanup(_iobuf* fp_wls)
    {
        fclose(fp_wls);
    }
    internal static unsafe void bounds(int n, double* a, double* b, double* bbot, double* ttop)
    {
        double temp;
        double* ai_p, bi_p;
        double top;
        double bot;
        double d;
        double s;
        ai_p = a;
        bi_p = b;
        bot = *(((ai_p) + (n - 1))) - Math.Abs(*(((bi_p) + (n - 1))));

        top = Math.Abs(*(((bi_p) + (n - 1)))) + *(((ai_p) + (n - 1)));
        *bbot = bot;
        *ttop = top;
        if (0 < n - 2)
        {
            do
            {
                temp = Math.Abs(*((bi_p) + 1));
                s = Math.Abs(*(((bi_p))));
                d = temp + s;
                temp = *ai_p - d;
                if (bot < temp)
                {
                    *bbot = bot;
                }
                else
                {
                    *bbot = temp;
                    bot = *bbot;
                }
                s = d + *ai_p;
                if (top > s)
                {
                    *ttop = top;
                }
                else
                {
                    *ttop = s;
                    top = *ttop;
                }
                ai_p = ((ai_p) + 1);
                bi_p = ((bi_p) + 1);
            } while (--n > 2);
        }
    }
    internal static unsafe void ctsolv(double* c, double* d, double* x, int n)
    {
        double* ip, ci, di;
        int j;
        *x = *x / *c;
        if (1 < n)
        {
            ip = x + 1;
            ci = c + 1;
            di = d + 1;
            j = n - 1;
            do
            {
                *ip = (*ip - (*di) * (*(ip - 1))) / *ci;
                ip++;
                ci++;
                di++;
            } while (--j > 0);
        }
        *(x + (n - 1)) = *(x + (n - 1)) / *(c + (n - 1));
        if (-1 < n - 2)
        {
            ip = x + (n - 2);
            ci = c + (n - 2);
            di = d + (n - 1);
            j = n - 1;
            do
            {
                *ip = (*ip - (*di) * (*(ip + 1))) / *ci;
                ip--;
                ci--;
                di--;
            } while (--j > 0);
        }
    }
    internal static unsafe void tout(char* string_L, int* k_L, int n, XmlOutputter xo)
    {
        int j, i, jo;
        if (jm[3] <= 0)
        {
            return;
        }
        if (n <= 0)
        {
            return;
        }
        for (jo = 0; jo < n; jo++)
        {
            j = jm[4] - ismj[0];
            i = k_L[jo];
            stv[j - 1] = string_L[i];
            stv[j - 1 + 1] = 0;
            ismj[0] = ismj[0] + 1;
        };
    }
};
