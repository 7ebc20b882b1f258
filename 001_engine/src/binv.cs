/*
 * Dense matrix routines that work in place on raw double arrays laid out column by column, with
 * element (r,c) at offset (r-1)+(c-1)*stride. Index arrays from the caller hold 1-based values,
 * and many routines move a pointer back by one so those values can be added to it directly.
 * Packed-triangle converters and builders driven by index arrays turn the parameter vector theta
 * into square matrices, and binv inverts one through invert_full. The block multipliers apply a
 * small matrix to part of a larger one through a scratch buffer, and the level drivers run them
 * alongside path routines in a set order. adf_residual and fctgr_gamma chain these steps for a
 * group, and two helpers pass result text to the engine's XML output.
 */
using System;

internal partial class Module1
{
    /// <summary>
    /// Unpacks a lower triangle stored row by row in s_L (n(n+1)/2 values) into a full symmetric
    /// n×n matrix whose columns are ia apart, writing each value at both (r,c) and (c,r). Example
    /// n=2, s={a,b,c}: x(1,1)=a, x(2,1)=x(1,2)=b, x(2,2)=c.
    /// </summary>
    internal static unsafe void movsx(double* s_L, double* x_KK, int n, int ia)
    {
        int j;
        int r;
        int i;
        double* pr;
        double* pc;
        double* colstart;
        double* rowstart;

        // j counts packed values consumed and is never reset, so s_L is read strictly in sequence
        // across all rows.
        j = 0;
        r = 1;

        if (1 <= n)
        {
            colstart = x_KK;
            rowstart = x_KK;

            do
            {
                if (1 <= r)
                {
                    // pc walks down column r one element at a time while pr walks along row r in
                    // steps of ia, so the mirrored positions get the same value.
                    pc = colstart;
                    pr = rowstart;
                    i = r;
                    do
                    {
                        j = j + 1;
                        *pr = *(s_L + j - 1);
                        *pc = *(s_L + j - 1);
                        pr = pr + ia;
                        pc++;
                        i = i - 1;
                    } while (i > 0);
                }

                r = r + 1;
                colstart = colstart + ia;
                rowstart++;
            } while (r <= n);
        }
    }

    /// <summary>
    /// Packs column c, rows 1..c, for c=1..n, into s_L in sequence, so only the upper triangle of
    /// x_KK is read. Example n=2: s = {x(1,1), x(1,2), x(2,2)}. For a symmetric x this matches the
    /// order movsx reads, so the two form a round trip.
    /// </summary>
    internal static unsafe void movxs(double* x_KK, double* s_L, int n, int ia)
    {
        int j;
        int c;
        double* pc;
        double* colstart;
        int i;

        j = 0;
        c = 1;

        if (1 <= n)
        {
            colstart = x_KK;

            do
            {
                if (1 <= c)
                {
                    pc = colstart;
                    i = c;
                    do
                    {
                        j = j + 1;
                        *(s_L + j - 1) = *pc;
                        pc++;
                        i = i - 1;
                    } while (i > 0);
                }

                c = c + 1;
                colstart = colstart + ia;
            } while (c <= n);
        }
    }

    /// <summary>
    /// Zeroes the n×n matrix x_KK, then writes theta(ithc[i]) at (icovl[i], icovr[i]) and its
    /// mirror for each of the ncov entries. The three index arrays are read from position 0 but
    /// hold 1-based values. A later entry naming the same pair overwrites an earlier one.
    /// </summary>
    internal static unsafe void phiset(double* x_KK, int n, int ncov, int* icovl_L, int* icovr_L, int* ithc_L, double* theta_L)
    {
        int i;
        int j, l;
        double* pc;
        double* colstart;
        double value;
        int m;
        double* theta;

        theta = theta_L - 1;
        if (1 <= n)
        {
            colstart = x_KK;
            // The clearing loop uses n as the column stride, so here x_KK must be exactly n×n,
            // with no separate leading dimension as in movsx.
            for (l = n; l > 0; l--)
            {
                pc = colstart;
                for (j = n; j > 0; j--)
                {
                    *pc = 0.0;
                    pc++;
                }
                colstart += n;
            }
        }

        if (1 <= ncov)
        {
            i = 0;
            do
            {
                // theta was shifted back one, so ithc[i]=3 reads theta_L[2].
                value = *(theta + *(ithc_L + i));
                l = *(icovl_L + i);
                m = *(icovr_L + i);
                *(x_KK + (m - 1) * n + l - 1) = value;
                *(x_KK + (l - 1) * n + m - 1) = value;

                i++;
            } while (i < ncov);
        }
    }

    /// <summary>
    /// Inverts x_KK by Gauss–Jordan elimination with full pivoting, done in place in y_KK and then
    /// copied back so both arrays end holding the inverse. kbad is set to 1 when the largest
    /// remaining pivot magnitude is below 1e-40, otherwise to 0. For n&gt;1, x_KK is reused as
    /// scratch: entries 0..n-1 record each step's pivot row and entries n..2n-1 its pivot column.
    /// That is why the input is first copied to y_KK.
    /// </summary>
    internal static unsafe void invert_full(int n, double* x_KK, double* y_KK, int* kbad)
    {
        double f, candidate;
        double* p;
        double* p1;
        double* p2;
        double* rowj;
        double* pivcol;
        double* colj;
        double* p6;
        double* p8;
        double* rowm;
        double* rowstart;
        int i, j, k, l, m;
        int l13, l14, coloff;

        if (1 <= n)
        {
            rowstart = y_KK;
            l14 = n;
            do
            {
                p8 = rowstart;
                l13 = n;
                do
                {
                    *p8 = *(x_KK + (p8 - y_KK));
                    p8 += n;
                    l13--;
                } while (l13 > 0);
                rowstart++;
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
                coloff = 0;
                rowj = y_KK;
                colj = y_KK;
                pivcol = x_KK + n;
                do
                {
                    *(x_KK + j - 1) = j;
                    *pivcol = j;
                    // coloff is (j-1)*n, so p1 addresses the diagonal element (j,j) of the working
                    // matrix.
                    p1 = y_KK + coloff + j - 1;
                    f = Math.Abs(*p1);
                    m = j;
                    // Searches rows m and columns i from j to n for the largest magnitude. The
                    // strict comparison keeps the first maximum met, starting from the diagonal.
                    if (j <= n)
                    {
                        p6 = p1;
                        do
                        {
                            i = j;
                            p2 = p6;
                            do
                            {
                                candidate = Math.Abs(*p2);
                                if (f < candidate)
                                {
                                    f = candidate;
                                    *(x_KK + j - 1) = m;
                                    *pivcol = i;
                                }
                                i++;
                                p2 += n;
                            } while (i <= n);
                            m++;
                            p6++;
                        } while (m <= n);
                    }

                    // On this return y_KK is partly reduced, and x_KK's first 2n entries hold
                    // pivot records instead of the input.
                    if (f < 1.0E-40)
                    {
                        *kbad = 1;
                        return;
                    }

                    k = (int)*(x_KK + j - 1);
                    i = (int)*pivcol;

                    // Swaps row j with pivot row k by stepping n to move across columns.
                    p = rowj;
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

                    // Swaps column j with pivot column i. After both swaps the chosen pivot sits
                    // at p1.
                    p = colj;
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

                    // Clears column j from every other row m. With f = y(m,j)/pivot, each y(m,i)
                    // becomes y(m,i) - f*y(j,i), and y(m,j) itself becomes -f, which is that row's
                    // entry of the inverse under this in-place scheme.
                    m = 1;
                    p = y_KK;
                    p8 = colj;
                    do
                    {
                        if (m != j)
                        {
                            f = *p8 / *p1;
                            i = 1;
                            rowm = p;
                            p2 = rowj;
                            do
                            {
                                if (i == j)
                                {
                                    *rowm = -f;
                                }
                                else
                                {
                                    *rowm = *rowm - f * *p2;
                                }

                                i++;
                                p2 += n;
                                rowm += n;
                            } while (i <= n);
                        }

                        m++;
                        p8++;
                        p++;
                    } while (m <= n);

                    // The pivot is set to 1 before row j is scaled by 1/pivot, so y(j,j) ends as
                    // 1/pivot.
                    f = 1.0 / *p1;
                    *p1 = 1.0;
                    p = rowj;
                    l = n;
                    do
                    {
                        *p = f * *p;
                        p += n;
                        l--;
                    } while (l > 0);

                    j++;
                    colj += n;
                    coloff = n + coloff;
                    pivcol++;
                    rowj++;
                }
                while (j <= n);

                // Undoes the swaps in reverse step order. Row j is exchanged with the step's pivot
                // column and column j with its pivot row, because the roles are transposed in the
                // inverse. Example diag(2,4): step 1 picks 4 and swaps to diag(4,2), giving
                // diag(0.25,0.5); undoing step 1 swaps rows and columns 1 and 2, giving
                // diag(0.5,0.25).
                rowstart = y_KK + n - 1;
                p6 = y_KK + (n - 1) * n;
                pivcol = x_KK + n * 2 - 1;
                l14 = n;
                do
                {
                    i = (int)*pivcol;
                    k = (int)*(x_KK + (rowstart - y_KK));
                    if (1 <= n)
                    {
                        p2 = y_KK + i - 1;
                        p1 = rowstart;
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
                    pivcol--;
                    rowstart--;
                    l14--;
                } while (l14 > 0);
            }
        }

        // Copies the inverse back, so after success x_KK and y_KK hold the same values.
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

    /// <summary>
    /// Builds the identity minus the path coefficients and inverts it in place through invert_full.
    /// Stored path indices are reduced by nofset to give matrix positions, and the error flag from
    /// the inversion is returned in ierr.
    /// </summary>
    internal static unsafe void binv(double* b_KK, int n, double* theta_L, int* ipathl_L, int* ipathr_L, int* ithp_L, int npath, double* bwork_KK, int nofset, int* ierr)
    {
        int* pr;
        int j, coloff;
        long lofs, thofs;
        double* pc;
        double* rowstart;
        int cols;

        // These shifts let 1-based values from the index arrays be added to the pointers directly.
        ipathl_L--;
        ipathr_L--;
        ithp_L--;

        if (1 <= n)
        {
            rowstart = b_KK;
            for (int rows = n; rows > 0; rows--)
            {
                pc = rowstart;
                for (cols = n; cols > 0; cols--)
                {
                    *pc = 0.0;
                    pc += n;
                }

                rowstart++;
            }
        }

        j = 1;
        if (1 <= n)
        {
            coloff = 0;
            do
            {
                *(b_KK + coloff + j - 1) = 1.0;
                j++;
                coloff += n;
            } while (j <= n);
        }

        if (1 <= npath)
        {
            pr = ipathr_L + 1;
            // The offsets between arrays let the single pointer pr read the same position of
            // ipathr, ipathl and ithp.
            thofs = ithp_L - ipathr_L;
            lofs = ipathl_L - ipathr_L;
            j = npath;
            do
            {
                *(b_KK + (*pr - nofset - 1) * n + *(pr + lofs) - nofset - 1) = -(*(theta_L + *(pr + thofs) - 1));
                pr++;
                j--;
            } while (j > 0);
        }

        // bwork_KK must hold n×n values. On success b_KK and bwork_KK both hold the inverse.
        invert_full(n, b_KK, bwork_KK, ierr);
    }

    /// <summary>
    /// Appends text with its HelpID as a line under the result element of the current submodel's
    /// model notes.
    /// </summary>
    internal static unsafe void add_result_note(string text, int HelpID, CEngine ce)
    {
        System.Xml.XmlElement node;

        node = ce.xo.Xml_ResultChildOf(ce.xo.Xml_ModelNotesChildOf(ce.xo.Xml_CurrentSubmodelNode()));
        ce.xo.packager.AddLine(node, text, HelpID);
    }

    /// <summary>
    /// Forwards to result_remark only when UtilitySubroutines.gPhysicalPrint is set; otherwise it
    /// does nothing.
    /// </summary>
    internal static unsafe void remark_when_printing(
        int remark_level,
        int key,
        string StringForAmo,
        string StringForAmp,
        int HelpID,
        CEngine ce)
    {
        if (UtilitySubroutines.gPhysicalPrint)
            result_remark(remark_level, StringForAmo, StringForAmp, HelpID, ce);
        return;
    }

    /// <summary>
    /// Replaces each of the nx columns of an nb-row block starting at x_KK (columns nx apart) by B
    /// times that column, where B is nb×nb and stored column by column. bwork needs nb entries.
    /// Every new entry depends on the whole old column, so results are staged there before being
    /// written back. Example column (u,v): (B11u+B12v, B21u+B22v).
    /// </summary>
    internal static unsafe void gaml_block(
        double* x_KK,
        int nx,
        double* b_KK,
        int nb,
        double* bwork_L)
    {
        int j, jout;
        int terms;
        double* px;
        double* pb;
        int cols;
        double* xcol;
        double* pout;
        double* brow;

        bwork_L--;

        xcol = x_KK;
        for (cols = nx; cols > 0; cols--)
        {
            j = 1;
            if (1 <= nb)
            {
                brow = b_KK;
                do
                {
                    *(bwork_L + j) = 0.0;
                    px = xcol;
                    pb = brow;
                    terms = nb;
                    do
                    {
                        *(bwork_L + j) = *pb * *px + *(bwork_L + j);
                        px++;
                        pb += nb;
                        terms--;
                    } while (terms > 0);

                    brow++;
                    j++;
                }
                while (j <= nb);
            }

            jout = 1;
            if (1 <= nb)
            {
                pout = xcol;
                do
                {
                    *pout = *(bwork_L + jout);
                    pout++;
                    jout++;
                }
                while (jout <= nb);
            }

            xcol += nx;
        }

        return;
    }

    /// <summary>
    /// Replaces each of the nx rows of an nb-column block starting at x_KK by that row times the
    /// transpose of B. New entry j is the sum over t of B(j,t)*x(row,t), and columns are nx apart.
    /// Rows are staged in bwork for the same reason as in gaml_block.
    /// </summary>
    internal static unsafe void gampr_block(
        double* x_KK,
        int nx,
        double* b_KK,
        int nb,
        double* bwork_L)
    {
        int j, jout;
        int terms;
        double* px;
        double* pb;
        int rows;
        double* xrow;
        double* pout;
        double* brow;

        bwork_L--;
        xrow = x_KK;
        for (rows = nx; rows > 0; rows--)
        {
            j = 1;
            if (1 <= nb)
            {
                brow = b_KK;
                do
                {
                    *(bwork_L + j) = 0.0;
                    pb = brow;
                    px = xrow;
                    terms = nb;
                    do
                    {
                        *(bwork_L + j) = *pb * *px + *(bwork_L + j);
                        px += nx;
                        pb += nb;
                        terms--;
                    } while (terms > 0);

                    j++;
                    brow++;
                }
                while (j <= nb);
            }

            jout = 1;
            if (1 <= nb)
            {
                pout = xrow;
                do
                {
                    *pout = *(bwork_L + jout);
                    jout++;
                    pout = pout + nx;
                }
                while (jout <= nb);
            }

            xrow++;
        }
    }

    /// <summary>
    /// Like gaml_block but multiplies each column by the transpose of B. New entry j is the sum
    /// over t of B(t,j)*x(t), read down column j of B.
    /// </summary>
    internal static unsafe void gampl_block(
        double* x_KK,
        int nx,
        double* b_KK,
        int nb,
        double* bwork_L)
    {
        int j, jout;
        int terms;
        double* px;
        double* bcol;
        double* xcol;
        double* p4;
        int cols;

        bwork_L--;

        xcol = x_KK;
        for (cols = nx; cols > 0; cols--)
        {
            j = 1;
            if (1 <= nb)
            {
                bcol = b_KK;
                do
                {
                    *(bwork_L + j) = 0.0;
                    px = xcol;
                    p4 = bcol;
                    terms = nb;
                    do
                    {
                        *(bwork_L + j) = *p4 * *px + *(bwork_L + j);
                        px++;
                        p4++;
                        terms--;
                    } while (terms > 0);

                    j++;
                    bcol = bcol + nb;
                }
                while (j <= nb);
            }

            jout = 1;
            if (nb >= 1)
            {
                p4 = xcol;
                do
                {
                    *p4 = *(bwork_L + jout);
                    jout++;
                    p4++;
                } while (jout <= nb);
            }

            xcol += nx;
        }

        return;
    }

    /// <summary>
    /// Like gampr_block but multiplies each row by B itself. New entry j is the sum over t of
    /// x(row,t)*B(t,j).
    /// </summary>
    internal static unsafe void gamr_block(
        double* x_KK,
        int nx,
        double* b_KK,
        int nb,
        double* bwork_L)
    {
        int j, jout;
        int terms;
        double* pb;
        double* px;
        double* pout;
        int rows;
        double* xrow;
        double* bcol;

        bwork_L--;
        xrow = x_KK;
        for (rows = nx; rows > 0; rows--)
        {
            j = 1;
            if (1 <= nb)
            {
                bcol = b_KK;
                do
                {
                    *(bwork_L + j) = 0.0;
                    pb = bcol;
                    px = xrow;
                    terms = nb;
                    do
                    {
                        *(bwork_L + j) = *pb * *px + *(bwork_L + j);
                        pb++;
                        px = px + nx;
                        terms--;
                    } while (terms > 0);

                    j++;
                    bcol = bcol + nb;
                }
                while (j <= nb);
            }

            jout = 1;
            if (1 <= nb)
            {
                pout = xrow;
                do
                {
                    *pout = *(bwork_L + jout);
                    jout++;
                    pout = pout + nx;
                }
                while (jout <= nb);
            }

            xrow = xrow + 1;

        }

        return;
    }

    /// <summary>
    /// For each level from first to last, runs gaml_paths on that level's path range. When nblow is
    /// positive, it then left-multiplies the rows from nxlow by the level's block in bbb. The level
    /// arrays are read from index m-1, and the shifted path and bbb pointers make k and blow
    /// 1-based start positions. A blow of zero or less skips the block.
    /// </summary>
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
        int blow;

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
                gaml_paths(x_KK, nx, *(npsize_L + m - 1), ipathl_L + k, ipathr_L + k, ithp_L + k, theta_L);
                blow = *(nblow_L + m - 1);
                if (blow > 0)
                {
                    // Offsetting by nxlow-1 inside each column makes the block start at row nxlow.
                    gaml_block(x_KK + *(nxlow_L + m - 1) - 1, nx, bbb_L + blow, *(nxsize_L + m - 1), bwork_L);
                }

                m++;
            }
        }

        return;
    }

    /// <summary>
    /// Same level order and pairing as gaml, but the block starts at column nxlow and multiplies
    /// rows by the transpose of the level block.
    /// </summary>
    internal static unsafe void gampr(double* x_KK, int nx, int nlevel, int* nxlow_L, int* nxsize_L, int* nplow_L, int* npsize_L, int* nblow_L, int* ipathl_L, int* ipathr_L, int* ithp_L, double* bbb_L, double* bwork_L, double* theta_L)
    {
        int k;
        int m;
        int blow;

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
                gampr_paths(x_KK, nx, *(npsize_L + m - 1), ipathl_L + k, ipathr_L + k, ithp_L + k, theta_L);
                blow = *(nblow_L + m - 1);
                if (blow > 0)
                {
                    gampr_block(x_KK + (*(nxlow_L + m - 1) - 1) * nx, nx, bbb_L + blow, *(nxsize_L + m - 1), bwork_L);
                }

                m++;
            }
        }

        return;
    }

    /// <summary>
    /// Runs the levels from last to first, the reverse of gaml. Within a level the block step,
    /// which multiplies rows of the column block from nxlow by the level block, comes before the
    /// path step.
    /// </summary>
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
        int blow;

        ipathl_L--;
        ipathr_L--;
        ithp_L--;
        bbb_L--;

        if (nlevel >= 1)
        {
            m = nlevel;
            for (int j = nlevel; j > 0; j--)
            {
                blow = *(nblow_L + m - 1);
                if (blow > 0)
                {
                    gamr_block(x_KK + (*(nxlow_L + m - 1) - 1) * nx, nx, bbb_L + blow, *(nxsize_L + m - 1), bwork_L);
                }

                k = *(nplow_L + m - 1);
                gamr_paths(x_KK, nx, *(npsize_L + m - 1), ipathl_L + k, ipathr_L + k, ithp_L + k, theta_L);
                m--;
            }
        }

        return;
    }

    /// <summary>
    /// Same reversed order as gamr, block before paths. The block starts at row nxlow and each
    /// column is multiplied by the transpose of the level block.
    /// </summary>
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
        int blow;

        ipathl_L--;
        ipathr_L--;
        ithp_L--;
        bbb_L--;

        if (nlevel >= 1)
        {
            m = nlevel;
            for (int j = nlevel; j > 0; j--)
            {
                blow = *(nblow_L + m - 1);
                if (blow > 0)
                {
                    gampl_block(x_KK + *(nxlow_L + m - 1) - 1, nx, bbb_L + blow, *(nxsize_L + m - 1), bwork_L);
                }
                
                k = *(nplow_L + m - 1);
                gampl_paths(x_KK, nx, *(npsize_L + m - 1), ipathl_L + k, ipathr_L + k, ithp_L + k, theta_L);
                m--;
            }
        }

        return;
    }

    /// <summary>
    /// Copies vv2 into vv3, passes it through reducx and packs its leading nobsvm triangle into
    /// vva. After showing that through interact_show_sig, it subtracts scov and hands the result
    /// with weight_L to ltrivec. scov and vva are shifted to be read 1-based.
    /// </summary>
    internal static unsafe void adf_residual(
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
        double* scov = scov_L - 1;
        double* vva = vva_L - 1;

        // Number of packed entries in an nobsvm×nobsvm triangle, for example 6 when nobsvm is 3.
        int ntri = this_group.nobsvm * (this_group.nobsvm + 1) / 2;

        // vv3 = vv2
        // vva = vva - scov
        // vva is in lower triangular form

        int nsigma2 = nsigma * nsigma;

        // vv2 is copied and every later step here is given vv3 or vva, never vv2.
        if (nsigma2 > 0)
        {
            double* p = vv3_KK;
            long offset = vv2_KK - vv3_KK;
            uint count = (uint)nsigma2;

            do
            {
                *(p) = *(p + offset);
                p++;
                count--;
            } while (count > 0);
        }


        reducx(vv3_KK, this_group.nobsvm, nsigma, indobs_L);

        // Packs the top-left nobsvm×nobsvm triangle of vv3, using nsigma as the column stride.
        movxs(vv3_KK, vva_L, this_group.nobsvm, nsigma);

        interact_show_sig(vva_L, this_group, passValue, ce);

        // Residual per packed entry; the loop bound equals ntri.
        for (int i = 1; i <= (this_group.nobsvm + 1) * this_group.nobsvm / 2; i++)
        {
            *(vva + i) -= *(scov + i);
        }

        ltrivec(ntri, weight_L, vva_L);

        return;
    }


    /// <summary>
    /// Clears vv3 to nsigma×nsigma and sets it to the identity. It then runs gaml on it, so vv3
    /// ends as what gaml produces from the identity. Finally both vv2 and vv3 go through
    /// reduce_rows with the same nobsv and indobs.
    /// </summary>
    internal static unsafe void fctgr_gamma(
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
            double* colstart = vv3_KK;

            for (int j1 = nsigma; j1 > 0; --j1)
            {
                double* p = colstart;

                for (int j0 = nsigma; j0 > 0; --j0) 
                { 
                    *p = 0.0; 
                    p++;
                }

                colstart += nsigma;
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

        // vv2 is not otherwise touched here and comes in from the caller as given.
        reduce_rows(vv2_KK, nobsv, nsigma, indobs_L);

        reduce_rows(vv3_KK, nobsv, nsigma, indobs_L);
        
        return;
    }
}
