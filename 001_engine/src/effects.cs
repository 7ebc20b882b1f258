/*
 * Numeric and output helpers for a covariance structure model run, kept as static members of the
 * partial class Module1 and working through raw pointers on caller-supplied buffers.
 * ClassifyParameters tags each parameter by the kind of covariance or path entry it appears in,
 * using MergeParameterClass, and InsertStartValuesInTheta turns those tags into start values.
 * EffectsOut copies total effects out of a full matrix, builds direct effects from the path list
 * with DirectEffectsFromPaths, and takes indirect effects as their difference. It sends each
 * matrix through EstimatesMatrixOut, and also standardized by StandardizeWeights when that option
 * is set. covariance_compute and covcov_compute dispatch to packed lower-triangle builders that
 * read make_array's one-row-per-variable case data, and several routines shift a pointer back by
 * one so that 1-based indices address element 0.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ClassLibrary1;

partial class Module1
{                
    /// <summary>
    /// Maps a raw value to the engine's missing sentinel when it is system-missing or matches the
    /// variable's user-missing spec, and otherwise returns it unchanged. Codes 1 to 3 list that
    /// many discrete values, -2 is the inclusive range missingNumber1..missingNumber2, and -3 is
    /// that range plus missingNumber3. Code 0 or any other code recodes only system-missing.
    /// Example: code -2 with 90 and 99 turns 95 and 99 into the sentinel and leaves 100 alone.
    /// </summary>
    internal static unsafe double spRecodeMissingValue(int variableIndex, double x)
    {
        // The four per-variable arrays are parallel and indexed by the same variableIndex.
        int missingFormat = xmissingFormat[variableIndex];
        double missingNumber1 = xmissingNumber1[variableIndex];
        double missingNumber2 = xmissingNumber2[variableIndex];
        double missingNumber3 = xmissingNumber3[variableIndex];
        // System-missing is tested first, so it is recoded whatever missingFormat holds.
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
    /// <summary>
    /// Looks up the stored handle for the zero-based variable position and reads through the file
    /// handle fH; the library's status code is returned unchanged.
    /// </summary>
    internal static unsafe int spGetValueNumericByIndex(int varIndex, double* value)
    {
        return (spssGetValueNumeric(fH, xvarHandle[varIndex], value));
    }
    /// <summary>
    /// Same lookup as the numeric reader; valueSize is passed through as the buffer size.
    /// </summary>
    internal static unsafe int spGetValueCharByIndex(int varIndex, sbyte* value, int valueSize)
    {
        return (spssGetValueChar(fH, xvarHandle[varIndex], value, valueSize));
    }
    /// <summary>
    /// Fixed large sentinel that spRecodeMissingValue substitutes for every kind of missing value.
    /// </summary>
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
    /// <summary>
    /// Fills theta[1..n] from the class codes that ClassifyParameters left in iclass, using the
    /// magnitude so merged (negative) codes count as their largest kind. Code 0 gets 1e-9, 1 gets
    /// 1.0 only when the special option "-oldstart-" is absent and 1e-9 otherwise, 2 gets 0.0, 3
    /// gets 0.1, and 4 or above gets 1.0. Example: a parameter shared by a variance (4) and a path
    /// (3) carries -4 and starts at 1.0.
    /// </summary>
    internal static unsafe void InsertStartValuesInTheta(int n, int* iclass_L, double* theta_L, CEngine ce)
    {
        int i, j;
        bool newStart;

        int* iclass_p;
        double* theta_p;
        // Shifting the base pointers back one lets the loop below use 1-based indices i = 1..n.
        iclass_p = (iclass_L - 1);
        theta_p = (theta_L - 1);

        //flag=False -- previous start values
        newStart = !(SpecialContains("-oldstart-", ce));
        for (i = 1; i <= n; i++)
        {
            j = System.Math.Abs(iclass_p[i]);
            if (j < 1) //free parameter
            {
                theta_p[i] = 0.000000001;
                continue;
            }
            else if (j == 1) //fixed 1
            {
                if (newStart == true)
                {
                    theta_p[i] = 1.0;
                }
                else
                {
                    theta_p[i] = 0.000000001;
                }
                continue;
            }
            else if (j == 2) //fixed to 0.0
            {
                theta_p[i] = 0.0;
                continue;
            }
            else if (j == 3) //both free and equal constrained
            {
                theta_p[i] = 0.1;
                continue;
            }
            else //fixed 1
            {
                theta_p[i] = 1.0;
                continue;
            }
        }
        return;
    }
    /// <summary>
    /// Records kind k for one parameter. An unset slot (0) takes k, the same k leaves it as is, and
    /// a different k stores minus the larger magnitude. Once negative the slot never equals a
    /// positive k again, so later kinds can only raise its magnitude: 3 then 4 gives -4, and a
    /// following 2 keeps -4.
    /// </summary>
    internal static unsafe void MergeParameterClass(int* iclass, int k)
    {
        int current;
        current = *iclass;
        if (current == 0)
        {
            *iclass = k;
        }
        else
        {
            if (current != k)
            {
                *iclass = -(Math.Max(Math.Abs(current), k));
            }
        }
    }
    /// <summary>
    /// Tags each parameter number by where it is used. A covariance entry whose two variable
    /// indices are equal gets 4, one joining distinct variables gets 2, a path whose source index
    /// equals indac gets 1, and any other path gets 3. Slots for parameters not yet seen need to
    /// hold 0, since MergeParameterClass treats 0 as unset.
    /// </summary>
    internal static unsafe void ClassifyParameters(int ncov, int* icovl_L, int* icovr_L, int* ithc_L, int npath, int* ipathr_L, int* ithp_L, int* iclass_L, List<ZenraraVariable> vnam_L)
    {
        int i;
        long ipathr_offset;
        long icovr_offset; //delta(as pointer) between icovr and icovl
        int* icov_p;
        int* icovl_p, icovr_p, ithc_p, ipathr_p, ithp_p, iclass_p;
        int indac;
        long icovl_offset;
        int count;

        icovl_p = (icovl_L - 1);
        icovr_p = (icovr_L - 1);
        ithc_p = (ithc_L - 1);
        ipathr_p = (ipathr_L - 1);
        ithp_p = (ithp_L - 1);
        iclass_p = (iclass_L - 1);
        // icov_p starts at ithc entry 1, that is ithc_L[0].
        icov_p = (ithc_p + 1);
        // These pointer differences let the single walking pointer icov_p read icovl and icovr at
        // the same position as the ithc entry it points to.
        icovr_offset = icovr_p - icovl_p;
        icovl_offset = icovl_p - ithc_p;
        count = ncov;
        // If the first variable is named "%" (compared case-insensitively), source index 1 marks
        // class-1 paths; otherwise index 0 does.
        if (String.Equals(vnam_L[0].sname(), "%", StringComparison.OrdinalIgnoreCase))
        {
            indac = 1;
        }
        else
        {
            indac = 0;
        }

        if (count >= 1)
        {
            do
            {
                // Equal left and right indices mean a diagonal (variance) entry.
                if (*(icov_p + icovl_offset) == *(icov_p + icovl_offset + icovr_offset))
                {
                    MergeParameterClass((iclass_p + *icov_p), 4);
                }
                else
                {
                    MergeParameterClass((iclass_p + *icov_p), 2);
                }
                icov_p++;
            } while (--count > 0);
        }
        if (npath >= 1)
        {
            i = npath;
            // Same offset trick for the path arrays; ithp_p is advanced first so that it addresses
            // ithp entry 1.
            ipathr_offset = ipathr_p - ithp_p;
            ithp_p++;
            do
            {
                if (*(ithp_p + ipathr_offset) == indac)
                {
                    MergeParameterClass((iclass_p + *ithp_p), 1);
                }
                else
                {
                    MergeParameterClass((iclass_p + *ithp_p), 3);
                }
                ithp_p++;
            } while (--i > 0);
        }
    }
    /// <summary>
    /// Finds the longest name among the entries for which varconst returns 0, adds one, and sets
    /// indac by the same "%" test as ClassifyParameters. The first list entry is read even when nv
    /// is 0, so the list must hold at least one entry. Example: counted names of length 3 and 5
    /// give 6.
    /// </summary>
    internal static void summarize_variable_names(ref int longest_vname_length, ref int indac, ref List<ZenraraVariable> vnam_L, int nv)
    {
        longest_vname_length = 0;
        int iv, jv, length;

        if (nv >= 1)
        {
            iv = 0;
            jv = nv;
            do
            {
                if (varconst(vnam_L[iv]) == 0)
                {
                    length = vnam_L[iv].sname().Length;
                    longest_vname_length = Math.Max(longest_vname_length, length);
                }
                iv++;
            } while (--jv > 0);
        }
        // The increment runs even when no name was counted, so the smallest result is 1.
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
    /// <summary>
    /// Builds the n-by-n coefficient matrix for the variables numbered nofset+1..nofset+n and asks
    /// stability_index for its index rho. It returns 0 when rho is at least 1 and 1 otherwise, and
    /// it also returns 1 for n = 0. A negative rho signals a failed computation and returns 1
    /// without printing. With printing on, it writes the index and then the n variable names.
    /// </summary>
    internal static unsafe int stability_check(double* b_KK, int n, double* theta_L, int* ipathl_L, int* ipathr_L, int* ithp_L, int npath, int nofset, double* work1_KK, ref List<ZenraraVariable> vnam_L, int printing, CEngine ce)
    {
        XmlOutputter xo; 
        double rho;
        XmlElement node;

        int stable, ipath;
        double* b_p, bcol_p;
        int* ipathl_p, ipathr_p, ithp_p;
        int stride, cols, k, iv;
        double* theta_p;

        xo = ce.xo;
        stable = 1;
        if (n == 0)
        {
            return (1);
        }
        ipathl_p = (ipathl_L - 1);
        ipathr_p = (ipathr_L - 1);
        ithp_p = (ithp_L - 1);
        theta_p = (theta_L - 1);
        if (n >= 1)
        {
            // Zeroes all n*n entries: the inner loop steps by n and the outer loop moves one
            // element along.
            stride = n;
            bcol_p = b_KK;
            cols = n;
            do
            {
                b_p = (bcol_p);
                k = n;
                do
                {
                    *b_p = 0.0;
                    b_p = b_p + stride;
                } while (--k > 0);
                bcol_p = bcol_p + 1;
            } while (--cols > 0);
        }

        //aggregate loading-----------------------------------------------------
        if (npath >= 1)
        {
            for (ipath = 1; ipath <= npath; ipath++)
            {
                // Each path writes theta at its parameter number into offset (ipathr - nofset - 1)
                // * n + (ipathl - nofset - 1), so both indices must lie in nofset+1..nofset+n.
                // Example: with n = 3 and nofset = 2, a path with ipathr 4 and ipathl 3 writes
                // offset 3. A later path to the same pair overwrites the earlier one.
                b_p = (b_KK + ((*(ipathr_p + ipath) - nofset - 1) * n + *(ipathl_p + ipath) - nofset - 1));
                *b_p = *(theta_p + *(ithp_p + ipath));
            }
        }

        rho = stability_index(n, b_KK, work1_KK);

        if (rho >= 1.0)
        {
            stable = 0;
        }
        // A negative rho can never be 1 or more, so stable is still 1 when this early return is
        // taken.
        if (rho < 0.0)
        {
            //attempt to compute stability index failed
            return (stable);
        }
        if (printing != 0)
        {
            //Hanging print: Stability index for the following variables is %1
            
            xo.packager.FPrintMacro1(xo.ModelGroupNote(" ", 0), rr.xr("773_Stability index for the following variables is %1"), rho, 773);
            if (n >= 1)
            {
                iv = 1;
                // Names come from positions nofset..nofset+n-1 of the zero-based list, the same
                // variables that were placed in the matrix.
                k = nofset - 1;
                do
                {
                    node = xo.ModelGroupNote(vnam_L[k + iv].sname(), 0);
                    // Only the first name gets vertical spacing and so starts a new line; the
                    // later names are separated horizontally.
                    if (iv == 1)
                    {
                        xo.Xml_SpaceVerticalAndHorizontal(node);
                    }
                    else
                    {
                        xo.Xml_SpaceHorizontal(node);
                    }
                } while (iv++ < n);
            }
        }
        return (stable);
    }
    /// <summary>
    /// Copies the rows and columns of the nbig-wide matrix x chosen by map[1..n] into s as a packed
    /// lower triangle, row by row. s receives (1,1), (2,1), (2,2), (3,1) and so on, n(n+1)/2
    /// entries in all. Entry (ir, iq) is read from offset (map[iq]-1)*nbig + map[ir]-1.
    /// </summary>
    internal static unsafe void mvrdxs(double* x_KK, int n, int nbig, int* map_L, double* s_L)
    {
        int ir, iq;
        int* map_p;
        int ka;
        double* s_p;
        map_p = (map_L - 1);
        s_p = (s_L - 1);
        ka = 0;
        for (ir = 1; ir <= n; ir++)
        {
            for (iq = 1; iq <= ir; iq++)
            {
                ka++;
                s_p[ka] = *((x_KK + ((*(map_p + iq) - 1) * nbig + *(map_p + ir)) - 1));
            }
        }
    }
    /// <summary>
    /// Sweeps the n-by-n matrix a on pivot k in place, with a(i,j) at offset (j-1)*n + i-1. A pivot
    /// below eps, which also covers zero and negative pivots, sets ierr = 1 and leaves a unchanged.
    /// Otherwise the pivot becomes z = 1/a(k,k), every other a(i,j) loses a(i,k)*a(k,j)*z, row k is
    /// scaled by z and column k by -z.
    /// </summary>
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
        // This pass must run before the row and column k scaling below, because it reads the
        // unscaled a(i,k) and a(k,j). Skipping j = k keeps column k intact for the rows still to
        // come.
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
        // Row k and column k change only here, once per i; the pivot (i = k) keeps its value
        // 1/a(k,k).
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
    /// <summary>
    /// Writes to the front of induno, in ascending order, the variable numbers 1..nsigma found
    /// neither in indobs[1..nobsvm] nor in kulist[1..nuniq0], and stores their count in nunobs.
    /// Example: nsigma 5, indobs {1,3} and kulist {5} give induno starting 2, 4 with nunobs 2.
    /// Entries past the count keep leftover values.
    /// </summary>
    internal static unsafe void list_unobserved(int nobsvm, int* nunobs, int nsigma, int* indobs_L, int* induno_L, int nuniq0, int* kulist_L)
    {
        int i, j;
        int l, lu, count;

        int* induno_p;
        int* kulist_p, indobs_p;

        induno_p = (induno_L - 1);
        kulist_p = (kulist_L - 1);
        indobs_p = (indobs_L - 1);
        j = 1;
        if (j <= nsigma)
        {
            do
            {
                *(induno_p + j) = j;
            } while (j++ < nsigma);
        }
        i = 1;
        if (i <= nobsvm)
        {
            do
            {
                *(induno_p + *(indobs_p + i)) = 0;
            } while (i++ < nobsvm);
        }
        l = 1;
        if (l <= nuniq0)
        {
            do
            {
                *(induno_p + *(kulist_p + l)) = 0;
            } while (l++ < nuniq0);
        }
        count = 0;
        lu = 1;
        if (lu <= nsigma)
        {
            do
            {
                // Compacting in place works because the write index ++count never passes the read
                // index lu.
                if (*(induno_p + lu) != 0)
                {
                    *(induno_p + ++count) = *(induno_p + lu);
                }
                lu++;
            } while (lu <= nsigma);
        }
        *nunobs = count;
    }
    /// <summary>
    /// Writes 1, 2, ..., n into k_L[0..n-1]; nothing happens for n &lt;= 0.
    /// </summary>
    internal static unsafe void vector_one_to_n(int* k_L, int n)
    {
        int i;
        int* k_p;
        k_p = (k_L - 1);
        i = 1;
        if (i <= n)
        {
            do
            {
                *(k_p + i) = i;
            } while (i++ < n);
        }
    }
    /// <summary>
    /// Fills deriv with a packed lower triangle, rows r = 1..nobsvm and c = 1..r, reading gamma
    /// column-major with nsigma rows. For icl = icr the entry is gamma(c,icl)*gamma(r,icl).
    /// Otherwise it is the symmetric sum gamma(r,icr)*gamma(c,icl) + gamma(c,icr)*gamma(r,icl).
    /// deriv needs nobsvm(nobsvm+1)/2 slots.
    /// </summary>
    internal static unsafe void sigma_derivative_covariance(int nobsvm, int nsigma, double* deriv_L, double* gamma_L, int icl, int icr)
    {
        int rcol, count, lcol;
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
            // lcol and rcol are the start offsets of columns icl and icr; gjr_p points at gamma(r,
            // icl).
            lcol = (icl - 1) * nsigma;
            gjr_p = (gamma_L + ((lcol + r) - 1));
            rcol = (icr - 1) * nsigma;
            if (r >= 1)
            {
                gl_p = (gamma_L + lcol);
                gr_p = (gamma_L + rcol);
                count = r;
                do
                {
                    if (icl == icr)
                    {
                        deriv_L[l] = (*gr_p * (*gjr_p));
                        l++;
                    }
                    else
                    {
                        deriv_L[l] = (*(gamma_L + ((rcol + r) - 1)) * (*gl_p) + (*gr_p) * (*gjr_p));
                        l++;
                    }
                    gr_p = (gr_p + 1);
                    gl_p = (gl_p + 1);
                } while (--count > 0);
            }
            r++;
        } while (r <= nobsvm);
    }
    /// <summary>
    /// Uses the same packed layout as sigma_derivative_covariance, but each entry (r, c) is
    /// gamma(r,ipl)*gpg(c,ipr) + gpg(r,ipr)*gamma(c,ipl). gamma and gpg are both column-major with
    /// nsigma rows, and only the first nobsvm rows of each column are read.
    /// </summary>
    internal static unsafe void sigma_derivative_path(int nobsvm, int nsigma, double* deriv_L, double* gamma_L, double* gpg_L, int ipl, int ipr)
    {
        int lcol, rcol, r, count, l;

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
            lcol = (ipl - 1) * nsigma;
            gil_p = (gamma_L + ((lcol + r) - 1));
            rcol = (ipr - 1) * nsigma;
            gir_p = (gpg_L + ((rcol + r) - 1));
            if (r >= 1)
            {
                gl_p = (gamma_L + lcol);
                gr_p = (gpg_L + rcol);
                count = r;
                do
                {
                    deriv_L[l] = ((*gil_p) * (*gr_p) + (*gir_p) * (*gl_p));
                    l++;
                    gr_p = (gr_p + 1);
                    gl_p = (gl_p + 1);
                } while (--count > 0);
            }
            r++;
        } while (r <= nobsvm);
    }
    /// <summary>
    /// Sums x[i]*y[i] for i = 0..n-1, walking only y_p and reaching x through the fixed difference
    /// between the two pointers; n &lt;= 0 gives 0.
    /// </summary>
    internal static unsafe double dot_product(int n, double* x, double* y)
    {
        double* y_p;
        long offset;
        double sum = 0.0;

        y_p = y;
        offset = x - y;
        if (0 < n)
        {
            do
            {
                sum = (*(y_p + offset) * (*y_p) + sum);
                y_p = ((y_p) + 1);
            } while (--n > 0);
        }
        return sum;
    }
    /// <summary>
    /// Gets standard deviations from a packed lower-triangle moment matrix in which entry (i, j),
    /// 1-based with j &lt;= i, sits at i(i-1)/2 + j - 1. Negative variances are set to 0 so Sqrt
    /// never receives them.
    /// </summary>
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
                    // Diagonal offsets run 0, 2, 5, 9 and so on, the step growing by one each row.
                    j += k + 2;
                    k++;
                } while (k < n);
            }
        }
    }

    /// <summary>
    /// Prints the m-by-n matrix under the current submodel group's estimates matrices node, titled
    /// by the name that the type indexes in CEngine.MatrixNames. It then stores the same data
    /// through the group's archiver as an estimates record.
    /// </summary>
    internal static unsafe void EstimatesMatrixOut(EMatrixType MatrixType, group_record ThisGroup, int m, int n, double* x_L, int nbig, ref List<ZenraraVariable> labr_L, ref List<ZenraraVariable> labc_L, int* indobr_L, int* indobc_L, int labfl, CEngine ce)
    {
        XmlOutputter xo = ce.xo;
        print_matrix(xo.Xml_MatricesChildOf(xo.Xml_EstimatesChildOf(xo.Xml_CurrentSubmodelGroupNode())), m, n, x_L, CEngine.MatrixNames[(int)MatrixType], "", nbig, ref labr_L, ref labc_L, indobr_L, indobc_L, labfl, ce);
        ThisGroup.archiver.stow((int)MatrixType, CMatrixArchiver.xxtype.MC_ESTIMATES, nbig, m, n, x_L, indobr_L, indobc_L);
    }

    /// <summary>
    /// Builds the me-by-mf direct-effects matrix, stored row-major as direct[row*mf + col], from
    /// the path list. Each path whose source is not indac places its theta at (position of its
    /// target in RowSubset, position of its source in ColumnSubset). Paths whose source is absent
    /// from the column subset are skipped, and the row position is used as read. Entries without a
    /// path stay 0, and a later path for the same pair overwrites an earlier one.
    /// </summary>
    internal static unsafe void DirectEffectsFromPaths(int nsigma, int me, int mf, int* RowSubset,int* ColumnSubset,
        int* ipathl_L, int* ipathr_L, int* ithp_L, double* theta_L, int npath, int indac, double* direct)
    {
        int* ithp_p;
        int mtotal, i;
        int* RowMapping;
        int* ColumnMapping;
        int ir, ic;
        int jr, jc;

        // The mapping arrays have nsigma+1 int slots, indexed by variable number minus one. A
        // mapped value is a 1-based position, so a mapped 0 yields -1 below and marks a variable
        // outside the subset.
        RowMapping = (int*)heap_alloc((uint)((nsigma + 1) * 4));
        ColumnMapping = (int*)heap_alloc((uint)((nsigma + 1) * 4));
        MakeVariableMapping(RowMapping, nsigma + 1, RowSubset, me);
        MakeVariableMapping(ColumnMapping, nsigma + 1, ColumnSubset, mf);
        // Equal to me * mf.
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
            ithp_p = (ithp_L);
            do
            {
                // ithp_p - ithp_L is the current path's position, used to read ipathr and ipathl
                // at the same place.
                jc = *(ipathr_L + (ithp_p - ithp_L));
                if (jc != indac)
                {
                    ic = *(ColumnMapping + jc - 1) - 1;
                    if (ic >= 0)
                    {
                        jr = *(RowMapping + *(ipathl_L + (ithp_p - ithp_L)) - 1);
                        ir = jr - 1;
                        direct[(ir * mf + ic)] = *(theta_L + *ithp_p - 1);
                    }
                }
                ithp_p++;
            } while (--npath > 0);

        }
        heap_free(RowMapping);
        heap_free(ColumnMapping);
    }
    /// <summary>
    /// Scales each me-by-mf effect in place by sd(column variable)/sd(row variable). Example: row
    /// sd 2, column sd 4 and effect 0.5 give 1.0. If either sd is not positive, the group's
    /// CouldntComputeStandardizedEffect flag is set. A non-positive row sd makes the effect 0, and
    /// so does a zero column sd.
    /// </summary>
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
    /// <summary>
    /// Produces total, direct and indirect effects for the selected rows and columns and writes
    /// each one out raw, then standardized when the standardized-weights option is set. Totals are
    /// taken from fortran_total, an nsigma-wide row-major matrix, at (row variable, column
    /// variable).
    /// </summary>
    internal static unsafe void EffectsOut(group_record ThisGroup, int indac, int me, int mf, double* fortran_total, int nsigma, 
        ref List<ZenraraVariable> vname_L, int* RowSubset, int* ColumnSubset, int* ipathl_L, int* ipathr_L, int* ithp_L,
        int npath, double* theta_L, double* sd, CEngine ce)
    {
        double* direct;
        int mtotal;
        int i;
        double* indirect, total;
        int ic, ir;
        int jc;
        int jr;
        int ise;

        mtotal = me * mf;
        direct = (double*)heap_alloc((uint)(mtotal * 8));
        indirect = (double*)heap_alloc((uint)(mtotal * 8));
        total = (double*)heap_alloc((uint)(mtotal * 8));
        ise = 0;
        for (ir = 0; ir < me; ir++)
        {
            jr = RowSubset[ir] - 1;
            for (ic = 0; ic < mf; ic++)
            {
                jc = ColumnSubset[ic] - 1;
                // jr and jc are zero-based variable numbers, giving offset jr*nsigma + jc.
                total[ise] = *(fortran_total + (jr * nsigma + jc));
                ise++;
            }
        }
        DirectEffectsFromPaths(nsigma, me, mf, RowSubset, ColumnSubset, ipathl_L, ipathr_L, 
            ithp_L, theta_L, npath, indac, direct);
        // Indirect effects are computed here, before any standardizing, so they come from raw
        // totals. Because every array is later scaled by the same ratios, standardized indirect
        // still equals standardized total minus standardized direct.
        if (0 < mtotal)
        {
            i = 0;
            do
            {
                indirect[i] = total[i] - direct[i];
                i++;
            } while (i < mtotal);

        }
        // Each array is output raw before StandardizeWeights rescales it in place, so this order
        // must be kept. One variable list serves as both row and column labels.
        EstimatesMatrixOut(EMatrixType.MDESkroneckerMtotalW1, ThisGroup, me, mf, total, 0, ref vname_L, ref vname_L, RowSubset, ColumnSubset, 1, ce);
        if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0)
        {
            StandardizeWeights(ThisGroup,me, mf, RowSubset, ColumnSubset, sd, total);
            EstimatesMatrixOut(EMatrixType.MDESkroneckerStandardizedMtotalW1, ThisGroup, me, mf, total, 0, ref vname_L, ref vname_L, RowSubset, ColumnSubset, 1, ce);
        }
        EstimatesMatrixOut(EMatrixType.MDESDirectW1, ThisGroup, me, mf, direct, 0, ref vname_L, ref vname_L, RowSubset, ColumnSubset, 1, ce);
        if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0)
        {
            StandardizeWeights(ThisGroup,me, mf, RowSubset, ColumnSubset, sd, direct);
            EstimatesMatrixOut(EMatrixType.MDESStandardizedDirectW1, ThisGroup, me, mf, direct, 0, ref vname_L, ref vname_L, RowSubset, ColumnSubset, 1, ce);
        }
        EstimatesMatrixOut(EMatrixType.MDESIndirectW1, ThisGroup, me, mf, indirect, 0, ref vname_L, ref vname_L, RowSubset, ColumnSubset, 1, ce);
        if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0)
        {
            StandardizeWeights(ThisGroup,me, mf, RowSubset, ColumnSubset, sd, indirect);
            EstimatesMatrixOut(EMatrixType.MDESStandardizedIndirectW1, ThisGroup, me, mf, indirect, 0, ref vname_L, ref vname_L, RowSubset, ColumnSubset, 1, ce);
        }
        heap_free(total);
        heap_free(direct);
        heap_free(indirect);
    }
    /// <summary>
    /// Sets k[0..n-1] to 1; used as a pick vector, such a vector gives every case weight 1 in
    /// picked_mean and picked_covariance.
    /// </summary>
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
    /// <summary>
    /// Writes the packed lower triangle of an ns-by-ns identity matrix. Here ns =
    /// nvariables(nvariables+1)/2 is the number of distinct covariances, so covcov needs ns(ns+1)/2
    /// slots. Example: 2 variables give ns 3 and the six entries 1, 0, 1, 0, 0, 1.
    /// </summary>
    internal static unsafe void covcov_identity(int nvariables, double* covcov)
    {
        int ns, ij, i, j;
        ns = (nvariables + 1) * nvariables / 2;
        if (0<ns)
        {
            ij=0;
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
                            covcov[ij]=1.0;
                            ij++;
                        }
                        else
                        {
                            covcov[ij]=0.0;
                            ij++;
                        }
                        j++;
                    } while (j <= i);
                }
                i++;
            } while (i < ns);
        }
    }
    /// <summary>
    /// Sums x weighted by ipick[i] and divides by n itself, not by the sum of the weights; n = 0
    /// yields NaN from 0/0.
    /// </summary>
    internal static unsafe double picked_mean(int* ipick, double* x, int n)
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
    /// <summary>
    /// Averages the pick-weighted cross-products of deviations from the given means, with the same
    /// divisor n as picked_mean.
    /// </summary>
    internal static unsafe double picked_covariance(int* ipick, double* x, double xmean, double* y, double ymean ,int n)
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
    /// <summary>
    /// Fills means for every variable, then writes the packed lower triangle of covariances row by
    /// row: (0,0), (1,0), (1,1) and so on. x[i] holds the ncases values of variable i, the layout
    /// that make_array allocates. covar needs nvariables(nvariables+1)/2 slots.
    /// </summary>
    internal static unsafe void product_moment_covariance(int* ipick, double** x, int nvariables, int ncases, double* covar, double* means)
    {
        double* mean_p;
        double** x_p;
        int ij;
        int i, j;
        i=0;
        if (0<nvariables)
        {
            do
            {
                means[i]=picked_mean(ipick, x[i], ncases);
                i++;
            }while (i<nvariables);
        }
        ij=0;
        i=0;
        if (0<nvariables)
        {
            // x_p and mean_p follow row variable i, while x[j] and means[j] give the column
            // variable.
            x_p=x;
            mean_p=means;
            do
            {
                j =0;
                if (0 <= i)
                {
                    do
                    {
                        covar[ij]=picked_covariance(ipick, x_p[0], *mean_p, x[j], means[j],ncases);
                        ij++;
                        j++;
                    } while (j <= i);
                }
                x_p=x_p+1;
                mean_p=mean_p+1;
                i++;
            } while (i < nvariables);
        }
    }
    /// <summary>
    /// Computes packed covariances into a temporary buffer, then scales each entry by the inverse
    /// standard deviations of its row and column. The result is a packed correlation matrix in
    /// corr, and means is filled along the way. A variance of 0 makes its inverse sd infinite.
    /// </summary>
    internal static unsafe void product_moment_correlation(int* ipick, double** x, int nvariables, int ncases, double* corr, double* means)
    {
        int ij, i, j;
        double* inv_sd;
        double inv_sd_i;
        double* covar, corr_p, covar_p;

        covar = (double*)malloc((uint)((nvariables + 1) * nvariables / 2 * 8));
        inv_sd = (double*)malloc((uint)(nvariables * 8));
        product_moment_covariance(ipick, x, nvariables, ncases, covar, means);
        i=0;
        j=0;
        if (0 < nvariables)
        {
            do
            {
                inv_sd[i] = 1.0 / Math.Sqrt(covar[j]);
                // j steps through the diagonal offsets 0, 2, 5, 9 and so on.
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
                    inv_sd_i = inv_sd[i];
                    corr_p = corr+ij;
                    covar_p = covar+ij;
                    // ij jumps to the start of the next row, i + 1 entries further on, while
                    // corr_p and covar_p walk the current row.
                    ij = i + ij+1;
                    do
                    {
                        *corr_p=covar_p[0]*inv_sd_i*inv_sd[j];
                        corr_p++;
                        covar_p++;
                        j++;
                    } while (j <= i);
                }
                i = i + 1;
            } while (i < nvariables);
        }
        free(inv_sd);
        free(covar);
    }
    /// <summary>
    /// Sets ind to 0, or to 7 or 8 when ZenraraKbdCheck returns 1 or 2, and computes the statistics
    /// in either case. type_of_covariance 1 gives covariances and 2 gives correlations; any other
    /// value writes nothing into covar or means.
    /// </summary>
    internal static unsafe void covariance_compute(int* ipick, double** x, int nvariables, int ncases, double* covar, double* means, 
        int type_of_covariance, int* ind)
    {
        int stop;
        *ind=0;
        stop = ZenraraKbdCheck();
        if (stop == 1)
        {
            *ind=7;
        }
        else
        {
            if (stop == 2)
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
    /// <summary>
    /// Number of entries in a packed lower triangle of order nvariables; for example 3 gives 6.
    /// </summary>
    internal static int packed_size(int nvariables)
    {
        return ((nvariables + 1) * nvariables / 2);
    }
    /// <summary>
    /// Chooses how the matrix of covariances among the packed covariances is formed: 1 identity, 2
    /// normal theory, 3 elliptical theory, and other codes write nothing. ind is reset to 0 before
    /// dispatch.
    /// </summary>
    internal static unsafe void covcov_compute(int* ipick, double** x, int nvariables, int ncases, double* original_covar, double* original_means, 
        int type_of_cov, int type_of_covcov, double* covcov, int* ind, CEngine ce)
    {
        *ind =0;
        if (type_of_covcov == 1)
        {
            //identity matrix
            covcov_identity(nvariables, covcov);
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
    /// <summary>
    /// Allocates a table of nvariables row pointers, each row holding ncases doubles, one row per
    /// variable as the covariance routines expect. Release it with destroy_array and the same
    /// nvariables.
    /// </summary>
    internal static unsafe double** make_array(int nvariables, int ncases)
    {
        double** rows;
        int i;
        uint bytes;
        rows = (double**)malloc((uint)((nvariables) * sizeof(double*)));
        if (0 < nvariables)
        {
            bytes = (uint)(ncases * 8);
            i = 0;
            do
            {
                rows[i] = (double*)malloc(bytes);
                i++;
            } while (i < nvariables);
        }
        return rows;
    }
    /// <summary>
    /// Frees each row and then the row table; nvariables must match the count given to make_array.
    /// </summary>
    internal static unsafe void destroy_array(double** rows, int nvariables)
    {
        int i;
        if (0 < nvariables)
        {
            i = 0;
            do
            {
                free(rows[i]);
            } while (++i < nvariables);
        }
        free(rows);
    }
    internal static unsafe void wls_read_cleanup(_iobuf* fp_wls)
    {
        fclose(fp_wls);
    }
    /// <summary>
    /// Computes a lower bound bbot and an upper bound ttop from the diagonal a and the off-diagonal
    /// b, both of length n. It starts from a[n-1] ± |b[n-1]| and widens with a[i] ± (|b[i]| +
    /// |b[i+1]|) for i = 0..n-3, keeping the smallest low and the largest high. Example: n = 4
    /// looks at i = 0, 1 and 3. The loop reuses n as its counter.
    /// </summary>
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
    /// <summary>
    /// Works in place on x with coefficient arrays c and d of length n. The forward pass sets x[0]
    /// /= c[0] and then x[i] = (x[i] - d[i]*x[i-1])/c[i]. Next x[n-1] is divided by c[n-1] once
    /// more. The backward pass then sets x[i] = (x[i] - d[i+1]*x[i+1])/c[i] from i = n-2 down to 0.
    /// </summary>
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
    /// <summary>
    /// Does nothing when jm[3] &lt;= 0 or n &lt;= 0. Otherwise, for each jo it takes
    /// string_L[k_L[jo]] and writes it into stv at jm[4] - ismj[0] - 1, followed by a 0. It then
    /// increments ismj[0], so each character goes one slot lower than the one before.
    /// </summary>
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
