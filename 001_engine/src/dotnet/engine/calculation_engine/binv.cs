using System;

internal partial class Module1
{
    internal static unsafe void movsx(double* s_L, double* x_KK, int n, int ia)
    {
        int j;
        int i2;
        int i;
        double* p1;
        double* p;
        double* p2;
        double* p3;

        j = 0;
        i2 = 1;

        if (1 <= n)
        {
            p2 = x_KK;
            p3 = x_KK;

            do
            {
                if (1 <= i2)
                {
                    p = p2;
                    p1 = p3;
                    i = i2;
                    do
                    {
                        j = j + 1;
                        *p1 = *(s_L + j - 1);
                        *p = *(s_L + j - 1);
                        p1 = p1 + ia;
                        p++;
                        i = i - 1;
                    } while (i > 0);
                }

                i2 = i2 + 1;
                p2 = p2 + ia;
                p3++;
            } while (i2 <= n);
        }
    }

    internal static unsafe void movxs(double* x_KK, double* s_L, int n, int ia)
    {
        int j;
        int i2;
        double* p;
        double* p1;
        int i;

        j = 0;
        i2 = 1;

        if (1 <= n)
        {
            p1 = x_KK;

            do
            {
                if (1 <= i2)
                {
                    p = p1;
                    i = i2;
                    do
                    {
                        j = j + 1;
                        *(s_L + j - 1) = *p;
                        p++;
                        i = i - 1;
                    } while (i > 0);
                }

                i2 = i2 + 1;
                p1 = p1 + ia;
            } while (i2 <= n);
        }
    }

    internal static unsafe void phiset(double* x_KK, int n, int ncov, int* icovl_L, int* icovr_L, int* ithc_L, double* theta_L)
    {
        int i;
        int j, l;
        double* p;
        double* p1;
        double f;
        int m;
        double* pt;

        pt = theta_L - 1;
        if (1 <= n)
        {
            p1 = x_KK;
            for (l = n; l > 0; l--)
            {
                p = p1;
                for (j = n; j > 0; j--)
                {
                    *p = 0.0;
                    p++;
                }
                p1 += n;
            }
        }

        if (1 <= ncov)
        {
            i = 0;
            do
            {
                f = *(pt + *(ithc_L + i));
                l = *(icovl_L + i);
                m = *(icovr_L + i);
                *(x_KK + (m - 1) * n + l - 1) = f;
                *(x_KK + (l - 1) * n + m - 1) = f;

                i++;
            } while (i < ncov);
        }
    }

    internal static unsafe void alh(int n, double* x_KK, double* y_KK, int* kbad)
    {
        double f, f7;
        double* p;
        double* p1;
        double* p2;
        double* p3;
        double* p4;
        double* p5;
        double* p6;
        double* p8;
        double* p9;
        double* p16;
        int i, j, k, l, m;
        int l13, l14, l15;

        if (1 <= n)
        {
            p16 = y_KK;
            l14 = n;
            do
            {
                p8 = p16;
                l13 = n;
                do
                {
                    *p8 = *(x_KK + (p8 - y_KK));
                    p8 += n;
                    l13--;
                } while (l13 > 0);
                p16++;
                l14--;
            } while (l14 > 0);
        }

        if (n == 1)
        {
            if (Math.Abs(*y_KK) < 1.0E-40)
            {
                *kbad = 1;
                return;
            }
            *y_KK = 1.0 / *y_KK;
        }
        else
        {
            j = 1;
            if (1 <= n)
            {
                l15 = 0;
                p3 = y_KK;
                p5 = y_KK;
                p4 = x_KK + n;
                do
                {
                    *(x_KK + j - 1) = j;
                    *p4 = j;
                    p1 = y_KK + l15 + j - 1;
                    f = Math.Abs(*p1);
                    m = j;
                    if (j <= n)
                    {
                        p6 = p1;
                        do
                        {
                            i = j;
                            p2 = p6;
                            do
                            {
                                f7 = Math.Abs(*p2);
                                if (f < f7)
                                {
                                    f = f7;
                                    *(x_KK + j - 1) = m;
                                    *p4 = i;
                                }
                                i++;
                                p2 += n;
                            } while (i <= n);
                            m++;
                            p6++;
                        } while (m <= n);
                    }

                    if (f < 1.0E-40)
                    {
                        *kbad = 1;
                        return;
                    }

                    k = (int)*(x_KK + j - 1);
                    i = (int)*p4;

                    p = p3;
                    p8 = y_KK + k - 1;
                    l = n;
                    do
                    {
                        f = *p8;
                        *p8 = *p;
                        *p = f;
                        p8 += n;
                        p += n;
                        l--;
                    } while (l > 0);

                    p = p5;
                    p8 = y_KK + (i - 1) * n;
                    l = n;
                    do
                    {
                        f = *p8;
                        *p8 = *p;
                        *p = f;
                        p8++;
                        p++;
                        l--;
                    } while (l > 0);

                    m = 1;
                    p = y_KK;
                    p8 = p5;
                    do
                    {
                        if (m != j)
                        {
                            f = *p8 / *p1;
                            i = 1;
                            p9 = p;
                            p2 = p3;
                            do
                            {
                                if (i == j)
                                {
                                    *p9 = -f;
                                }
                                else
                                {
                                    *p9 = *p9 - f * *p2;
                                }

                                i++;
                                p2 += n;
                                p9 += n;
                            } while (i <= n);
                        }

                        m++;
                        p8++;
                        p++;
                    } while (m <= n);

                    f = 1.0 / *p1;
                    *p1 = 1.0;
                    p = p3;
                    l = n;
                    do
                    {
                        *p = f * *p;
                        p += n;
                        l--;
                    } while (l > 0);

                    j++;
                    p5 += n;
                    l15 = n + l15;
                    p4++;
                    p3++;
                }
                while (j <= n);

                p16 = y_KK + n - 1;
                p6 = y_KK + (n - 1) * n;
                p4 = x_KK + n * 2 - 1;
                l14 = n;
                do
                {
                    i = (int)*p4;
                    k = (int)*(x_KK + (p16 - y_KK));
                    if (1 <= n)
                    {
                        p2 = y_KK + i - 1;
                        p1 = p16;
                        l = n;
                        do
                        {
                            f = *p1;
                            *p1 = *p2;
                            *p2 = f;
                            p1 += n;
                            p2 += n;
                            l--;
                        } while (l > 0);

                        p2 = y_KK + (k - 1) * n;
                        p1 = p6;
                        l = n;
                        do
                        {
                            f = *p1;
                            *p1 = *p2;
                            *p2 = f;
                            p1++;
                            p2++;
                            l--;
                        } while (l > 0);
                    }

                    p6 -= n;
                    p4--;
                    p16--;
                    l14--;
                } while (l14 > 0);
            }
        }

        if (1 <= n)
        {
            p1 = x_KK;
            l13 = n;
            do
            {
                p2 = p1;
                l14 = n;
                do
                {
                    *p2 = *(y_KK + (p2 - x_KK));
                    p2 = p2 + n;
                    l14--;
                } while (l14 > 0);

                p1++;
                l13--;
            } while (l13 > 0);
        }

        *kbad = 0;
        return;
    }

    internal static unsafe void binv(double* b_KK, int n, double* theta_L, int* ipathl_L, int* ipathr_L, int* ithp_L, int npath, double* bwork_KK, int nofset, int* ierr)
    {
        int* p;
        int j, j5;
        long j4, j6;
        double* p1;
        double* p8;
        int j9;

        ipathl_L--;
        ipathr_L--;
        ithp_L--;

        if (1 <= n)
        {
            p8 = b_KK;
            for (int j1 = n; j1 > 0; j1--)
            {
                p1 = p8;
                for (j9 = n; j9 > 0; j9--)
                {
                    *p1 = 0.0;
                    p1 += n;
                }

                p8++;
            }
        }

        j = 1;
        if (1 <= n)
        {
            j5 = 0;
            do
            {
                *(b_KK + j5 + j - 1) = 1.0;
                j++;
                j5 += n;
            } while (j <= n);
        }

        if (1 <= npath)
        {
            p = ipathr_L + 1;
            j6 = ithp_L - ipathr_L;
            j4 = ipathl_L - ipathr_L;
            j = npath;
            do
            {
                *(b_KK + (*p - nofset - 1) * n + *(p + j4) - nofset - 1) = -(*(theta_L + *(p + j6) - 1));
                p++;
                j--;
            } while (j > 0);
        }

        alh(n, b_KK, bwork_KK, ierr);
    }

    internal static unsafe void ali(string aString, int HelpID, CEngine ce)
    {
        System.Xml.XmlElement node;

        node = ce.xo.Xml_ResultChildOf(ce.xo.Xml_ModelNotesChildOf(ce.xo.Xml_CurrentSubmodelNode()));
        ce.xo.packager.AddLine(node, aString, HelpID);
    }

    internal static unsafe void alk(
        int remark_level,
        int key,
        string StringForAmo,
        string StringForAmp,
        int HelpID,
        CEngine ce)
    {
        if (UtilitySubroutines.gPhysicalPrint)
            alj(remark_level, StringForAmo, StringForAmp, HelpID, ce);
        return;
    }

    internal static unsafe void alq(
        double* x_KK,
        int nx,
        double* b_KK,
        int nb,
        double* bwork_L)
    {
        int j, j1;
        int j2;
        double* p;
        double* p1;
        int j3;
        double* p4;
        double* p6;
        double* p8;

        bwork_L--;

        p4 = x_KK;
        for (j3 = nx; j3 > 0; j3--)
        {
            j = 1;
            if (1 <= nb)
            {
                p8 = b_KK;
                do
                {
                    *(bwork_L + j) = 0.0;
                    p = p4;
                    p1 = p8;
                    j2 = nb;
                    do
                    {
                        *(bwork_L + j) = *p1 * *p + *(bwork_L + j);
                        p++;
                        p1 += nb;
                        j2--;
                    } while (j2 > 0);

                    p8++;
                    j++;
                }
                while (j <= nb);
            }

            j1 = 1;
            if (1 <= nb)
            {
                p6 = p4;
                do
                {
                    *p6 = *(bwork_L + j1);
                    p6++;
                    j1++;
                }
                while (j1 <= nb);
            }

            p4 += nx;
        }

        return;
    }

    internal static unsafe void alr(
        double* x_KK,
        int nx,
        double* b_KK,
        int nb,
        double* bwork_L)
    {
        int j, j1;
        int j2;
        double* p;
        double* p1;
        int j3;
        double* p5;
        double* p6;
        double* p7;

        bwork_L--;
        p5 = x_KK;
        for (j3 = nx; j3 > 0; j3--)
        {
            j = 1;
            if (1 <= nb)
            {
                p7 = b_KK;
                do
                {
                    *(bwork_L + j) = 0.0;
                    p1 = p7;
                    p = p5;
                    j2 = nb;
                    do
                    {
                        *(bwork_L + j) = *p1 * *p + *(bwork_L + j);
                        p += nx;
                        p1 += nb;
                        j2--;
                    } while (j2 > 0);

                    j++;
                    p7++;
                }
                while (j <= nb);
            }

            j1 = 1;
            if (1 <= nb)
            {
                p6 = p5;
                do
                {
                    *p6 = *(bwork_L + j1);
                    j1++;
                    p6 = p6 + nx;
                }
                while (j1 <= nb);
            }

            p5++;
        }
    }

    internal static unsafe void als(
        double* x_KK,
        int nx,
        double* b_KK,
        int nb,
        double* bwork_L)
    {
        int j, j1;
        int j2;
        double* p;
        double* p2;
        double* p3;
        double* p4;
        int j3;

        bwork_L--;

        p3 = x_KK;
        for (j3 = nx; j3 > 0; j3--)
        {
            j = 1;
            if (1 <= nb)
            {
                p2 = b_KK;
                do
                {
                    *(bwork_L + j) = 0.0;
                    p = p3;
                    p4 = p2;
                    j2 = nb;
                    do
                    {
                        *(bwork_L + j) = *p4 * *p + *(bwork_L + j);
                        p++;
                        p4++;
                        j2--;
                    } while (j2 > 0);

                    j++;
                    p2 = p2 + nb;
                }
                while (j <= nb);
            }

            j1 = 1;
            if (nb >= 1)
            {
                p4 = p3;
                do
                {
                    *p4 = *(bwork_L + j1);
                    j1++;
                    p4++;
                } while (j1 <= nb);
            }

            p3 += nx;
        }

        return;
    }

    internal static unsafe void alt(
        double* x_KK,
        int nx,
        double* b_KK,
        int nb,
        double* bwork_L)
    {
        int j, j1;
        int j2;
        double* p;
        double* p1;
        double* p2;
        int j3;
        double* p6;
        double* p7;

        bwork_L--;
        p6 = x_KK;
        for (j3 = nx; j3 > 0; j3--)
        {
            j = 1;
            if (1 <= nb)
            {
                p7 = b_KK;
                do
                {
                    *(bwork_L + j) = 0.0;
                    p = p7;
                    p1 = p6;
                    j2 = nb;
                    do
                    {
                        *(bwork_L + j) = *p * *p1 + *(bwork_L + j);
                        p++;
                        p1 = p1 + nx;
                        j2--;
                    } while (j2 > 0);

                    j++;
                    p7 = p7 + nb;
                }
                while (j <= nb);
            }

            j1 = 1;
            if (1 <= nb)
            {
                p2 = p6;
                do
                {
                    *p2 = *(bwork_L + j1);
                    j1++;
                    p2 = p2 + nx;
                }
                while (j1 <= nb);
            }

            p6 = p6 + 1;

        }

        return;
    }

    internal static unsafe void gaml(
        double* x_KK,
        int nx,
        int nlevel,
        int* nxlow_L,
        int* nxsize_L,
        int* nplow_L,
        int* npsize_L,
        int* nblow_L,
        int* ipathl_L,
        int* ipathr_L,
        int* ithp_L,
        double* bbb_L,
        double* bwork_L,
        double* theta_L)
    {
        int k;
        int m;
        int l9;

        ipathl_L--;
        ipathr_L--;
        ithp_L--;
        bbb_L--;

        if (1 <= nlevel)
        {
            m = 1;
            for (int j = nlevel; j > 0; j--)
            {
                k = *(nplow_L + m - 1);
                alm(x_KK, nx, *(npsize_L + m - 1), ipathl_L + k, ipathr_L + k, ithp_L + k, theta_L);
                l9 = *(nblow_L + m - 1);
                if (l9 > 0)
                {
                    alq(x_KK + *(nxlow_L + m - 1) - 1, nx, bbb_L + l9, *(nxsize_L + m - 1), bwork_L);
                }

                m++;
            }
        }

        return;
    }

    internal static unsafe void gampr(double* x_KK, int nx, int nlevel, int* nxlow_L, int* nxsize_L, int* nplow_L, int* npsize_L, int* nblow_L, int* ipathl_L, int* ipathr_L, int* ithp_L, double* bbb_L, double* bwork_L, double* theta_L)
    {
        int k;
        int m;
        int l9;

        ipathl_L--;
        ipathr_L--;
        ithp_L--;
        bbb_L--;

        if (1 <= nlevel)
        {
            m = 1;
            for (int j = nlevel; j > 0; j--)
            {
                k = *(nplow_L + m - 1);
                aln(x_KK, nx, *(npsize_L + m - 1), ipathl_L + k, ipathr_L + k, ithp_L + k, theta_L);
                l9 = *(nblow_L + m - 1);
                if (l9 > 0)
                {
                    alr(x_KK + (*(nxlow_L + m - 1) - 1) * nx, nx, bbb_L + l9, *(nxsize_L + m - 1), bwork_L);
                }

                m++;
            }
        }

        return;
    }

    internal static unsafe void gamr(
        double* x_KK,
        int nx,
        int nlevel,
        int* nxlow_L,
        int* nxsize_L,
        int* nplow_L,
        int* npsize_L,
        int* nblow_L,
        int* ipathl_L,
        int* ipathr_L,
        int* ithp_L,
        double* bbb_L,
        double* bwork_L,
        double* theta_L)
    {
        int k;
        int m;
        int l9;

        ipathl_L--;
        ipathr_L--;
        ithp_L--;
        bbb_L--;

        if (nlevel >= 1)
        {
            m = nlevel;
            for (int j = nlevel; j > 0; j--)
            {
                l9 = *(nblow_L + m - 1);
                if (l9 > 0)
                {
                    alt(x_KK + (*(nxlow_L + m - 1) - 1) * nx, nx, bbb_L + l9, *(nxsize_L + m - 1), bwork_L);
                }

                k = *(nplow_L + m - 1);
                alp(x_KK, nx, *(npsize_L + m - 1), ipathl_L + k, ipathr_L + k, ithp_L + k, theta_L);
                m--;
            }
        }

        return;
    }

    internal static unsafe void gampl (
        double* x_KK,
        int    nx,
        int    nlevel,
        int* nxlow_L,
        int* nxsize_L,
        int* nplow_L,
        int* npsize_L,
        int* nblow_L,
        int* ipathl_L,
        int* ipathr_L,
        int* ithp_L,
        double* bbb_L,
        double* bwork_L,
        double* theta_L)
    {
        int k;
        int m;
        int l9;

        ipathl_L--;
        ipathr_L--;
        ithp_L--;
        bbb_L--;

        if (nlevel >= 1)
        {
            m = nlevel;
            for (int j = nlevel; j > 0; j--)
            {
                l9 = *(nblow_L + m - 1);
                if (l9 > 0)
                {
                    als(x_KK + *(nxlow_L + m - 1) - 1, nx, bbb_L + l9, *(nxsize_L + m - 1), bwork_L);
                }
                
                k = *(nplow_L + m - 1);
                alo(x_KK, nx, *(npsize_L + m - 1), ipathl_L + k, ipathr_L + k, ithp_L + k, theta_L);
                m--;
            }
        }

        return;
    }

    internal static unsafe void adf_steps_4_6(
        int nsigma,
        int* indobs_L,
        double* scov_L,
        double* vva_L,
        double* vv2_KK,
        double* vv3_KK,
        group_record         this_group,
        double* weight_L,
        CEngine.F_PassValueDelegate passValue,
        CEngine ce)
    {
        double* scov_L_1 = scov_L - 1;
        double* vva_L_1 = vva_L - 1;

        int ntri = this_group.nobsvm * (this_group.nobsvm + 1) / 2;

        // vv3 = vv2
        // vva = vva - scov
        // vva is in lower triangular form

        int nsigma2 = nsigma * nsigma;

        if (nsigma2 > 0)
        {
            double* p1 = vv3_KK;
            long i0 = vv2_KK - vv3_KK;
            uint j0 = (uint)nsigma2;

            do
            {
                *(p1) = *(p1 + i0);
                p1++;
                j0--;
            } while (j0 > 0);
        }


        reducx(vv3_KK, this_group.nobsvm, nsigma, indobs_L);

        movxs(vv3_KK, vva_L, this_group.nobsvm, nsigma);

        interact_show_sig(vva_L, this_group, passValue, ce);

        for (int i = 1; i <= (this_group.nobsvm + 1) * this_group.nobsvm / 2; i++)
        {
            *(vva_L_1 + i) -= *(scov_L_1 + i);
        }

        ltrivec(ntri, weight_L, vva_L);

        return;
    }


    internal static unsafe void adf_steps_7_8(
        int nsigma,
        int* ipathl_L,
        int* ipathr_L,
        int* ithp_L,
        int* indobs_L,
        int* nxsize_L,
        int* nxlow_L,
        int* nplow_L,
        int* npsize_L,
        int* nblow_L,
        double* theta_L,
        double* vv2_KK,
        double* vv3_KK,
        double* bbb_L,
        double* bwork_L,
        group_record         this_group)
    {
        int nobsv = this_group.nobsvm;

        // Clear vv3.
        if (1 <= nsigma)
        {
            double* p1 = vv3_KK;

            for (int j1 = nsigma; j1 > 0; --j1)
            {
                double* p = p1;

                for (int j0 = nsigma; j0 > 0; --j0) 
                { 
                    *p = 0.0; 
                    p++;
                }

                p1 += nsigma;
            }
        }


        // Form identity matrix vv3.
        if (1 <= nsigma)
        {
            int j1 = 1;
            int j0= 0;

            do
            {
                *(vv3_KK + j0 + j1 - 1) = 1.0;

                ++j1;
                j0 += nsigma;

            } while (j1 <= nsigma);
        }

        gaml(
                  vv3_KK,
                  nsigma,
             this_group.nlevel,
                 nxlow_L, 
                 nxsize_L,
                 nplow_L, 
                 npsize_L, 
                 nblow_L, 
                 ipathl_L, 
                 ipathr_L, 
                 ithp_L,
                  bbb_L,
                 bwork_L,
                 theta_L);

        reduce_rows(vv2_KK, nobsv, nsigma, indobs_L);

        reduce_rows(vv3_KK, nobsv, nsigma, indobs_L);
        
        return;
    }
}
