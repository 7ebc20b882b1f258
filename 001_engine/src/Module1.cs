/*
 * Bridges a native-style engine and managed code: it fills function-pointer tables that expose
 * group data and kept fit results to add-ins, builds the bootstrap add-in and its per-matrix
 * descriptors, and runs the bootstrap estimand callbacks. It also does numeric work on packed
 * lower-triangular moment matrices (bias rescaling, weight matrices, restoring backups, a
 * step-halving line search) and writes iteration summaries and bootstrap bounds through the XML
 * packager. Most helpers act on the engine's current group (via GetExportCurrentGroup) or walk its
 * group list from first_group through next, so they depend on that state being set first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;


using PXMLPackager3;
using ClassLibrary1;

internal partial class Module1
{
    #region FallbackToNativeOnInterop

    unsafe static internal void delete(void* p) { free(p); }

    #endregion
    #region UserNative


    internal unsafe static void delete(void* pointer, void* place)
    {

    }

#pragma warning restore 1591

    // Provide managed code equivalents for some unmanaged methods.

    internal static unsafe bool ErrorCategoryEquivalent(std.error_category* category, std.error_code* _Code, int _Errval)
    {
        // Equivalent only when the code's category is the very same category object (pointer
        // identity) and its stored value equals _Errval.
        return category == _Code->_Mycat && _Code->_Myval == _Errval;
    }

    internal static unsafe bool ErrorConditionEquals(std.error_condition* self, std.error_condition* _Right)
    {
        // Two conditions are equal when both the category pointer and the value match; categories
        // are compared by address, not by content.
        return self->_Mycat == _Right->_Mycat && self->_Myval == _Right->_Myval;
    }

    /// <summary>
    /// Fills the caller's storage in place and returns the same pointer, so the call can be chained
    /// in an expression.
    /// </summary>
    internal static unsafe std.error_condition* ConstructErrorCondition(std.error_category* category, std.error_condition* condition, int _Errval)
    {
        condition->_Myval = _Errval;
        condition->_Mycat = category;

        return condition;
    }


    internal static bool eqi(
    string stringA,
    string stringB)
    {
        // compare strings, ignoring case
        return string.Equals(stringA, stringB, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Each of these group accessors reads a fresh value from the engine's current export group, so
    /// results follow whichever group is current at the time of the call.
    /// </summary>
    internal static int GroupSampleSize(CEngine ce)
    {
        return GetExportCurrentGroup(ce).nsize;
    }

    internal static int GroupVariableCount(CEngine ce)
    {
        return GetExportCurrentGroup(ce).nv;
    }
    internal static int GroupObservedVariableCount(CEngine ce)
    {
        return GetExportCurrentGroup(ce).nobsvm;
    }

    unsafe internal static double* GroupSampleMoments(CEngine ce)
    {
        return GetExportCurrentGroup(ce).scov;
    }
    internal static unsafe CAddins* InitAddins(CAddins* addins)
    {
        return addins;
    }
    internal static unsafe CCallsToZenrara* InitCallsToZenrara(CCallsToZenrara* calls)
    {
        // Treats the table as an array of pointer-sized slots; slot order is the layout callers
        // expect, so moving an entry changes which function they invoke.
        nint* slots = (nint*)calls;
        slots[1] = fu;
        slots[2] = (nint)(delegate*<XmlElement, int, int, double*, string, string, CEngine.FBootUserCallBack_EstimandLabelDelegate, int, CEngine, int>)&MatrixOut;
        slots[3] = (nint)(delegate*<XmlElement, int, double*, string, string, int*, CEngine, int>)&SymmetricMatrixOut;
        slots[0] = (nint)(delegate*<CEngine, int>)&NumberOfGroups;
        return calls;
    }

    internal static unsafe CCallsToZenraraG* InitCallsToZenraraG(CCallsToZenraraG* calls)
    {
        // Fills five consecutive slots; InitFitGroupCallsToZenrara places this block at slot 4, so
        // these land at slots 4 to 8 of the larger table.
        nint* slots = (nint*)calls;
        slots[0] = (nint)(delegate*<CEngine, int>)&GroupSampleSize;
        slots[1] = (nint)(delegate*<CEngine, int>)&GroupVariableCount;
        slots[2] = (nint)(delegate*<CEngine, int>)&GroupObservedVariableCount;
        slots[3] = (nint)(delegate*<CEngine, double*>)&GroupSampleMoments;
        slots[4] = fv;
        return calls;
    }


    internal static unsafe void InstallBuiltins()
    {
        // Asks for 16 bytes, enough for the int that ConstructBootstrapAddins writes at offset 12.
        CBootstrapAddins* allocated = (CBootstrapAddins*)@new(16);
        bool constructed = false;
        CBootstrapAddins* addin;

        // The constructed flag lets the finally block free the allocation only when construction
        // threw, so a failed build does not leak and a successful one is not freed.
        try
        {
            if (allocated != null)
            {
                addin = ConstructBootstrapAddins(allocated);
                constructed = true;
            }
            else
            {
                // A failed allocation is not an error here; a null add-in pointer is registered
                // instead.
                addin = null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete(allocated);
            }
        }

        // The add-in becomes the first boot-user callback; the owned argument is passed but
        // RegisterBootstrapAddins does not read it.
        RegisterBootstrapAddins(addin, 1);
    }


    internal static unsafe void FreeAddinLibraries()
    {
        // Clears both first-call pointers after cleanup, so later code sees no registered add-in
        // instead of a pointer to released state.
        CleanupAllAddins();
        FirstCallToBootUser = null;
        FirstCallToFitAddin = null;
    }


    internal static unsafe void SetCurrentCallToAddin(CAddins* p)
    {
        CurrentCallToAddin = p;
    }


    internal static unsafe std.basic_string* ConstructString(std.basic_string* self, sbyte* _Ptr)
    {
        // Size and capacity are zeroed before TidyString so it starts from an empty string rather
        // than from whatever the storage held.
        self->_Mysize = 0;
        self->_Myres = 0;
        TidyString(self, false, 0u);
        uint len;

        // Finds the NUL terminator by hand; an empty C string gives length 0, and "abc" gives end
        // minus start = 3.
        if(*_Ptr == 0)
        {
            len = 0;
        }
        else
        {
            sbyte* end = _Ptr;

            do
            {
                end++;
            } while (*end != 0);
            len = (uint)(end - _Ptr);
        }

        AssignString(self, _Ptr, len);
        return self;
    }

    internal static unsafe void DestroyString(std.basic_string* self)
    {
        TidyString(self, true, 0u);
    }


    internal static unsafe CBootstrapAddins* ConstructBootstrapAddins(CBootstrapAddins* self)
    {
        // Initializes the shared add-in part first, then zeroes the int at offset 12, the
        // bootstrap-specific field.
        InitAddins((CAddins*)self);
        ((int*)self)[3] = 0;
        return self;
    }


    internal static unsafe void RegisterBootstrapAddins(CBootstrapAddins* addins, Int32 owned)
    {
        FirstCallToBootUser = addins;
    }


    internal static unsafe UBMatrix* ConstructUBMatrix(
    UBMatrix* matrix,
    thing_to_bootstrap* bb,
    int known,
    int n,
    int NRows,
    int NColumns,
    int* RowVariable,
    int* ColumnVariable)
    {
        // The shared bootstrap entry counts n only when the element is known; otherwise it is 0,
        // which makes PrintBootstrapBounds print nothing for it, while the descriptor itself still
        // records n.
        if(known != 0)
        {
            bb->count = n;
        }
        else
        {
            bb->count = 0;
        }

        matrix->entry = bb;
        matrix->known = known;
        matrix->count = n;
        matrix->NRows = NRows;
        matrix->NColumns = NColumns;
        matrix->RowVariable = RowVariable;
        matrix->ColumnVariable = ColumnVariable;
        return matrix;
    }

    internal static unsafe UBPath* ConstructUBPath(
    UBPath* path,
    thing_to_bootstrap* bb,
    int known,
    int n,
    int* toVariable,
    int* fromVariable)
    {
        // Same rule as ConstructUBMatrix: bb->count is n when known, else 0; path->count is always
        // n.
        if(known != 0)
        {
            bb->count = n;
        }
        else
        {
                bb->count = 0;
        }

        path->entry = bb;
        path->known = known;
        path->count = n;
        path->toVariable = toVariable;
        path->fromVariable = fromVariable;
        return path;
    }

    internal static unsafe UBCov* ConstructUBCov(
    UBCov* cov,
    thing_to_bootstrap* bb,
    int known,
    int n,
    int* VariableA,
    int* VariableB,
    int* UVariableA,
    int* UVariableB)
    {
        // Same known-gated count as the other descriptor constructors; the covariance descriptor
        // keeps both plain and U variable index arrays.
        if(known != 0)
        {
            bb->count = n;
        }
        else
        {
            bb->count = 0;
        }

        cov->entry = bb;
        cov->count = n;
        cov->known = known;
        cov->VariableA = VariableA;
        cov->VariableB = VariableB;
        cov->UVariableA = UVariableA;
        cov->UVariableB = UVariableB;
        return cov;
    }

    internal static unsafe UBmvc* ConstructUBmvc(
    UBmvc* mvc,
    thing_to_bootstrap* bb,
    int known,
    int n,
    int* Variable,
    int* UVariable)
    {
        // Same known-gated count rule; the descriptor keeps one plain and one U variable index
        // array.
        if(known != 0)
        {
            bb->count = n;
        }
        else
        {
            bb->count = 0;
        }

        mvc->entry = bb;
        mvc->known = known;
        mvc->count = n;
        mvc->Variable = Variable;
        mvc->UVariable = UVariable;
        return mvc;
    }
    /// <summary>
    /// These accessors return the values the engine kept for the current fit; the two End functions
    /// always return null.
    /// </summary>
    internal static unsafe double* KeptSampleMoments(CEngine ce)
    {
        return ce.sKeep;
    }

    internal static unsafe double* NoSampleMomentsEnd()
    {
        return null;
    }
    internal static unsafe double* KeptImpliedMoments(CEngine ce)
    {
        return ce.sigKeep;
    }
    internal static unsafe double* NoImpliedMomentsEnd()
    {
        return null;
    }
    unsafe internal static double* KeptWeightMatrix(CEngine ce)
    {
        return ce.LSWeightMatrixKeep;
    }
    internal static double KeptGroupWeight(CEngine ce)
    {
        return ce.GroupWeightKeep;
    }
    internal static double KeptGFINumerator(CEngine ce)
    {
        return ce.GFINumeratorKeep;
    }
    internal static double KeptGFIDenominator(CEngine ce)
    {
        return ce.GFIDenominatorKeep;
    }
    internal static unsafe CFitGroupCallsToZenrara* InitFitGroupCallsToZenrara(CFitGroupCallsToZenrara* calls)
    {
        // Builds the fit-group table by reusing the two smaller initializers: slots 0 to 3 from
        // InitCallsToZenrara, 4 to 8 from InitCallsToZenraraG, then the kept fit results in slots
        // 9 to 16.
        nint* slots = (nint*)calls;
        InitCallsToZenrara((CCallsToZenrara*)calls);
        InitCallsToZenraraG((CCallsToZenraraG*)(slots + 4));
        slots[9] = (nint)(delegate*<CEngine, double*>)&KeptSampleMoments;
        slots[10] = gc;
        slots[11] = (nint)(delegate*<CEngine, double*>)&KeptImpliedMoments;
        slots[12] = gd;
        slots[13] = (nint)(delegate*<CEngine, double*>)&KeptWeightMatrix;
        slots[14] = (nint)(delegate*<CEngine, double>)&KeptGroupWeight;
        slots[15] = (nint)(delegate*<CEngine, double>)&KeptGFINumerator;
        slots[16] = (nint)(delegate*<CEngine, double>)&KeptGFIDenominator;

        return calls;
    }

    /// <summary>
    /// Rescales the packed moment matrix by factor; when means are part of the moments only the
    /// covariance part is scaled and the means stay unchanged.
    /// </summary>
    unsafe internal static void ScaleMoments(double* scov_L, int nobsvm, int needmo, double factor)
    {
        int i;

        if (needmo != 0)
        {
            double* scov_L_mo;
            double* means;
            int lower_tri_size;

            // With means, moments cover nobsvm - 1 variables; for nobsvm = 4 that is 3 means and a
            // packed triangle of 4*3/2 = 6 covariances.
            means = (double*)malloc((uint)((nobsvm - 1)*8));
            lower_tri_size = (nobsvm*(nobsvm - 1))/2;

            scov_L_mo = (double*)malloc((uint)(lower_tri_size*8));

            // Splits moments into means and covariances, scales the covariances, then rebuilds the
            // moments into scov_L in place.
            mom_to_covmean(nobsvm, scov_L, means, scov_L_mo);

            for (i = 0; i < lower_tri_size; i++)
               scov_L_mo[i] *= factor;

            covmean_to_mom(nobsvm, scov_L, means, scov_L_mo);

            free(scov_L_mo);
            free(means);
        }
        else
        {
            // Without means every packed entry is scaled; nobsvm = 3 gives 3*4/2 = 6 entries.
            for (i = 0; i < (nobsvm*(nobsvm + 1))/2; i++)
               scov_L[i] *= factor;
        }
    }

    internal static unsafe void make_unbiassed(double* scov_L, int nobsvm, int needmo, int nsize, CEngine ce)
    {
        // Runs only when the second byte of BiasTracker is nonzero; the factor nsize/(nsize-1)
        // turns divide-by-n moments into divide-by-(n-1), e.g. 100/99 for nsize = 100.
        if(((byte*)ce.BiasTracker)[1] != 0)
        {
            ScaleMoments(scov_L, nobsvm, needmo, (double)nsize/(double)(nsize - 1));
        }
    }

    internal static unsafe void make_biassed(double* scov_L, int nobsvm, int needmo, int nsize, CEngine ce)
    {
        // Inverse of make_unbiassed under the same flag: (nsize-1)/nsize, e.g. 99/100 for nsize =
        // 100.
        if (((byte*)ce.BiasTracker)[1] != 0)
        {
            ScaleMoments(scov_L, nobsvm, needmo, (double)(nsize - 1)/(double)nsize);
        }
    }
    internal static unsafe void make_all_unbiassed(CEngine ce)
    {

        // Applies make_unbiassed to every group in list order; the flag is checked here and again
        // inside, so both must be set for anything to change.
        if (((byte*)ce.BiasTracker)[1] != 0)
        {
            group_record current_group;

            current_group = ce.first_group;

            while (current_group != null)
            {
                make_unbiassed(current_group.scov, current_group.nobsvm, current_group.needmo, current_group.nsize, ce);
                current_group = current_group.next;
            }
        }
    }


    internal static unsafe void make_all_biassed(CEngine ce)
    {

        // Applies make_biassed to every group under the same flag as make_all_unbiassed.
        if (((byte*)ce.BiasTracker)[1] != 0)
        {
            group_record  current_group;

            current_group = ce.first_group;

            while (current_group != null)
            {
                make_biassed(current_group.scov, current_group.nobsvm, current_group.needmo, current_group.nsize, ce);
                current_group = current_group.next;
            }
        }
    }




    /// <summary>
    /// Builds a diagonal weight matrix in packed lower-triangular form, row by row, returning 1 as
    /// soon as a variance is not above 1E-25 and 0 on success.
    /// </summary>
    internal static unsafe Int32 sls_weight_matrix(Int32 nobsvm, double* scov_L, double* weight_L)
    {
        Int32 row;
        Int32 column;
        Int32 index = -1;

        for (row = 1; row <= nobsvm; row++)
        {
            // Zeros row's entries; afterward index points at the last one written, which is that
            // row's diagonal (for nobsvm = 2 the diagonals are at 0 and 2).
            for (column = row; column >= 1; column--)
            {
                weight_L[++index] = 0.0;
            }

            // A failed check returns with later rows left unwritten, so the caller must not use
            // weight_L when the result is 1.
            if (!(scov_L[index] > 1E-25))
            {
                return 1;
            }

            // Each diagonal weight is the inverse of the matching sample variance; off-diagonal
            // weights stay 0.
            weight_L[index] = 1.0/(scov_L[index]);
        }

        return 0;
    }
    /// <summary>
    /// Fills the packed identity matrix using the same row walk as sls_weight_matrix; it always
    /// returns 0.
    /// </summary>
    internal static unsafe Int32 uls_weight_matrix(Int32 nobsvm, double* weight_L)
    {
        int row;
        int column;
        int index = -1;

        for (row = 1; row <= nobsvm; row++)
        {
            for (column = row; column >= 1; column--)
            {
            weight_L[++index] = 0.0;
            }

            weight_L[index] = 1.0;
        }

        return 0;
    }

    internal static unsafe CAutoDouble* ConstructAutoDouble(CAutoDouble* self, Int32 size)
    {
    uint bytes;


        // 536870911 is the largest count whose size*8 fits in a uint; larger or negative sizes
        // (negative ones become huge after the cast) request uint.MaxValue bytes instead of
        // wrapping.
        if ((uint)size <= 536870911U)
        {
            bytes = (uint)(size*8);
        }
        else
        {
            bytes = uint.MaxValue;
        }

        self->ptr = heap_alloc(bytes);

        return self;
    }


    internal static unsafe void DestroyAutoDouble(CAutoDouble* self)
    {
        heap_free(self->ptr);
    }
    /// <summary>
    /// Copies each group's backup moments and, when the weight size is positive, its backup weight
    /// matrix back over the working copies.
    /// </summary>
    internal static unsafe void RestoreBackupMoments(CEngine ce)
    {
        group_record gr;
        for (gr = ce.first_group; gr != null; gr = gr.next)
        {
            int weight_size;
            Int32 scov_size;

            Int32 nobsvm = gr.nobsvm;
            // Packed triangle size; nobsvm = 3 gives 6 doubles.
            scov_size = (nobsvm + 1)*nobsvm/2;

            memmove(gr.scov, gr.scov_b, (uint)(scov_size*8));

            weight_size = weight_matrix_size(ce);

            // weight_matrix_size gives 1 for a weight the size of the moments and 2 for a packed
            // square over the moments (scov_size 6 gives 21); other values are used as the count
            // itself, and zero or less skips the copy.
            if (weight_size == 1)
            {
                weight_size = scov_size;
            }
            else
            {
                if (weight_size == 2)
                {
                    weight_size = (scov_size + 1)*scov_size/2;
                }
            }

            if (weight_size > 0)
            {
                memmove(gr.weight, gr.weight_b, (uint)(weight_size*8));
            }

        }
    }

    internal static unsafe void HalvingLineSearch(Int32 n,
        double* x_L ,
        double* y_L,
        double* g_L ,
        double* h_L ,
        double* d_L ,
        double f0,
        double* f,
        Int32* ind,
        double* deltm,
        CEngine.F_PassValueDelegate passValue,
        CEngine ce)
    {
        // The step size is measured by the largest absolute component of the direction d_L, and
        // deltm reports that times the current step factor.
        double largestStep = 0.0;
        double stepFactor = 1.0;
        int i;
        int attempt;

        for (i = 0; i < n; i++)
        {
            double size = System.Math.Abs(d_L[i]);
            largestStep = largestStep > size ? largestStep : size;
        }

        // Tries at most 25 steps, halving each time, so the smallest trial step is 2^-24 of the
        // full direction.
        for (attempt = 1; attempt <= 25; attempt++)
        {
            *deltm = stepFactor*largestStep;

            for (i = 0; i < n; i++)
            {
                y_L[i] = d_L[i]*stepFactor + x_L[i];
            }

            // The trial point y_L = x_L + stepFactor*d_L is evaluated; ind 0 means the value in f
            // is usable, any other result just halves the step.
            fctgr_TransformedF(n, y_L, f, h_L, ind, passValue, ce);

            if (*ind == 0)
            {
                double fNew = *f;

                // Any strict decrease below f0 is accepted at once.
                if (fNew < f0)
                {
                    return;
                }

                // Once the step is below 1E-10, a change that is negligible (absolute when f0 is
                // near zero, relative otherwise) is also accepted, so the search stops instead of
                // shrinking further.
                if (*deltm < 1E-10)
                {
                    if (System.Math.Abs(f0) < 1E-16)
                    {
                        if (System.Math.Abs(fNew - f0) < 1E-16)
                        {
                            return;
                        }
                    }
                    else if (System.Math.Abs((fNew - f0)/f0) < 1E-16)
                    {
                        return;
                    }
                }
            }

            stepFactor *= 0.5;
        }

        *ind = 2;
    }
    // VB: support for breaking out a bootstrap estimation method

    internal static Int32 AskAfterMethod1Interrupt(Int32 original_ind)
    {

        // Only codes 7 and 8 prompt the user; Yes maps to 8, No to 7, and any other code passes
        // through unchanged.
        switch (original_ind)
        {
            case 7:
            case 8:
                {
                    if (msgbox(ClassLibrary1.rr.xr("833_You have interrupted estimation method 1 for a bootstrap sample. Do you want to try the more effective method 2 on the same bootstrap sample? If you answer 'No', no more bootstrap samples will be generated."), (uint)MessageBoxButtons.YesNo | (uint)MessageBoxIcon.Question) == (int)DialogResult.Yes)
                        return 8;
                    else
                        return 7;
                }
            default:
                {
                    return original_ind;
                }
        }
    }
    internal static Int32 AskAfterMethod2Interrupt(Int32 original_ind)
    {
        // Same 7/8 handling as AskAfterMethod1Interrupt, with a prompt about continuing with the
        // remaining bootstrap samples.
        switch (original_ind)
        {
            case 7:
            case 8:
                {
                    if (msgbox(ClassLibrary1.rr.xr("834_You have interrupted estimation method 2 for a bootstrap sample. After abandoning the current bootstrap sample, do you want to continue with any remaining bootstrap samples?"), (uint)MessageBoxButtons.YesNo | (uint)MessageBoxIcon.Question) == (int)DialogResult.Yes)
                        return 8;
                    else
                        return 7;
                }
            default:
                {
                    return original_ind;
                }
        }
    }

    unsafe internal static void TransformSampleVector(double* x, int nobsvm, group_record g)
    {
        // Passes x through ltrivec with scov_chinv first and sig_chsqrt second; the order matters
        // because matrix products generally do not commute.
        ltrivec(nobsvm, g.scov_chinv, x);
        ltrivec(nobsvm, g.sig_chsqrt, x);
    }
    internal static unsafe void PrintIterationSummary(
        XmlElement ParentNode,
        Int32* nitsim_L,
        Int32* nitbfg_L,
        Int32* nitnewt_L,
        CXMLPackager3 packager)
    {
        XmlElement header = null;
        XmlElement unused1;
        XmlElement unused2 = null;
        XmlElement body;
        XmlElement row;
        XmlElement totalRow;
        unused1 = null;

        // Pointers are moved back one place so the arrays can be indexed from 1; entries 1 to 19
        // are per-iteration counts and entry 20 is the total, so each array needs 20 elements.
        Int32* sim = nitsim_L - 1;
        Int32* bfg = nitbfg_L - 1;
        Int32* newt = nitnewt_L - 1;

        // Four-column table: iteration number, then counts for methods 0, 1 and 2.
        body = packager.StartTableH(ParentNode, ref unused1, ref unused2, ref header, 4, "", "same", 538);
        row = packager.StartRow(header, "");
        packager.SprintClass(row, ClassLibrary1.rr.xr("918_Iterations"), 0, "B2");
        packager.SprintClass(row, ClassLibrary1.rr.xr("919_Method 0"), 0, "B2");
        packager.SprintClass(row, ClassLibrary1.rr.xr("920_Method 1"), 0, "B2");
        packager.SprintClass(row, ClassLibrary1.rr.xr("921_Method 2"), 0, "B2");

        for (int i = 1; i < 20; i++)
        {
            row = packager.StartRow(body, "");
            packager.IPrint(row, i, 0);
            packager.IPrint(row, sim[i], 0);
            packager.IPrint(row, bfg[i], 0);
            packager.IPrint(row, newt[i], 0);
        }

        totalRow = packager.StartRow(body, "");
        packager.Sprint(totalRow, ClassLibrary1.rr.xr("877_Total"), 0);
        packager.IPrint(totalRow, sim[20], 0);
        packager.IPrint(totalRow, bfg[20], 0);
        packager.IPrint(totalRow, newt[20], 0);
    }

    internal static void ShowModel(string model_name)
    {
    }

    unsafe internal static void GetMatrixDimensions(
        UBMatrix* aUBMatrix,
        int* nrows,
        int* ncolumns)
    {
        nrows[0] = aUBMatrix->NRows;
        ncolumns[0] = aUBMatrix->NColumns;
    }

    unsafe internal static void GetMatrixRowCount(
        UBMatrix* aUBMatrix,
        int* nrows)
    {
        nrows[0] = aUBMatrix->NRows;
    }
    unsafe internal static void GetPathCount(
        UBPath* aUBPath,
        int* nElements)
    {
        nElements[0] = aUBPath->count;
    }

    internal static unsafe void GetCovarianceCount(
        UBCov* aUBCov,
        int* nCovs)
    {
        nCovs[0] = aUBCov->count;

    }
    unsafe internal static void GetMvcCount(
        UBmvc* aUBmvc,
        int* nElements)
    {
        nElements[0] = aUBmvc->count;
    }

    internal static unsafe int xCalculateEstimand(
        double* resultMatrix,
        CEngine.FBootUserCallBack_CalculateEstimandDelegate BootUserCallBack_CalculateEstimand,
        int bootstrapSampleNumber,
        CEngine ce)
    {
        ce.resultMatrixTemp = resultMatrix;
        // Sends a 1-based group number and 0 as the last argument to ask for estimand values;
        // resultMatrixTemp is set first so the callback can reach the caller's buffer.
        Int32 status = BootUserCallBack_CalculateEstimand(GetExportCurrentGroup(ce).index + 1, bootstrapSampleNumber, 0);

        if (status == -1)
        {
            throw new QError(2, "BOOT_ESTIMAND_ERROR", -1, ce.xo);
        }

        return 0; // Note: This is not the same thing as the return of BootUserCallBack_CalculateEstimand, for what that's worth.
    }

    internal static unsafe int xCountEstimands(
        double* resultMatrix,
        CEngine.FBootUserCallBack_CalculateEstimandDelegate BootUserCallBack_CalculateEstimand,
        int bootstrapSampleNumber,
        CEngine ce)
    {
        ce.resultMatrixTemp = resultMatrix;
        // Passing -1 as the last argument asks the callback for the number of estimands instead of
        // their values; -1 back is treated as an error.
        Int32 count = BootUserCallBack_CalculateEstimand(GetExportCurrentGroup(ce).index + 1, bootstrapSampleNumber, -1);
        if (count == -1)
        {
            throw new QError(2, "BOOT_ESTIMAND_ERROR", 1, ce.xo);
        }

        return count;

    }

    internal static string xLabelForEstimandScalar(
        int estimandIndex1,
        int groupNumber1,
        CEngine.FBootUserCallBack_EstimandLabelDelegate BootUserCallBack_EstimandLabel)
    {
        // The scalar label passes 1 and the 1-based estimand index; the matrix label passes 0 and
        // index 0.
        return MakeEstimandLabelFromCharacters(1, estimandIndex1, groupNumber1, BootUserCallBack_EstimandLabel);
    }

    unsafe internal static string xLabelForEstimandMatrix(
        int groupNumber1,
        CEngine.FBootUserCallBack_EstimandLabelDelegate BootUserCallBack_EstimandLabel)
    {
        return MakeEstimandLabelFromCharacters(0, 0, groupNumber1, BootUserCallBack_EstimandLabel);
    }

    // METHOD:    UserEstimandName

    internal static string UserEstimandName(
        CEngine.FBootUserCallBack_EstimandLabelDelegate BootUserCallBack_EstimandLabel)
    {
        return ClassLibrary1.rr.xr("11318_User-defined estimands") + ":";
    }

    internal static Int32 xInitialize(
        ref Int32 nRows,
        ref Int32 nColumns,
        CEngine.FBootUserCallBack_InitializeDelegate BootUserCallBack_Initialize)
    {
        // Row and column counts come back through the ref parameters; the status is always 0.
        BootUserCallBack_Initialize(ref nRows, ref nColumns);

        return 0;
    }

    internal static Int32 xCleanup()
    {
        return 0;
    }
    internal static string make_label(string aString, Int32 n)
    {
        // Appends a space and the number, so ("Group", 3) gives "Group 3".
        return aString + string.Format(" {0}",n);
    }

    internal static void PrintNumberOrEllipsis(
        XmlElement RowNode,
        double x,
        PXMLPackager3.CXMLPackager3 packager)
    {
        // Entries equal to exactly 1.7e307 are shown as "..." instead of a number.
        if (x != 1.7e307)
        {
            packager.FPrint(RowNode, x, 0);
        }
        else
        {
            packager.Sprint(RowNode, "...", 0);
        }
    }

    unsafe internal static void PrintVariablePair(
        XmlElement TableBodyNode,
        Int32 ivn1,
        Int32 ivn2,
        ref List<ZenraraVariable> vnam_L,
        Int32 itype,
        Int32 longn,
        thing_to_bootstrap* ttboots,
        Int32 indexp1,
        Int32 nrep,
        XmlOutputter xo)
    {
        // Variable numbers are 1-based, so 1 is subtracted before indexing vnam_L.
        boot_bounds_row(TableBodyNode, vnam_L[ivn1 - 1], vnam_L[ivn2 - 1], itype, longn, ttboots, indexp1, nrep, xo);
    }
    internal static string UpperBoundsLabel(bool BiasCorrected)
    {
        // The three label functions return the same two key pairs, picked by BiasCorrected: BC
        // labels when true, PC labels when false.
        if (BiasCorrected)
        {
            return "565_Upper Bounds (BC)";
        }
        else
        {
            return "836_Upper Bounds (PC)";
        }
    }
    internal static string LowerBoundsLabel(bool BiasCorrected)
    {
        if (BiasCorrected)
        {
            return "564_Lower Bounds (BC)";
        }
        else
        {
            return "835_Lower Bounds (PC)";
        }
    }
    internal static string SignificanceLabel(bool BiasCorrected)
    {

        if (BiasCorrected)
        {
            return "837_Two Tailed Significance (BC)";
        }
        else
        {
            return "566_Two Tailed Significance (PC)";
        }
    }

    unsafe internal static void PrintBootstrapBounds(
        XmlElement ParentNode,
        bool BiasCorrected,
        group_record ThisGroup,
        Int32 MatrixType,
        Int32 ConfidenceIntervalType,
        thing_to_bootstrap* bb,
        Int32 nrows,
        Int32 ncols,
        ref List<ZenraraVariable> vnam_L,
        Int32* rowMap,
        Int32* columnMap,
        Int32 nbig,
        CEngine ce)
    {
    PXMLPackager3.CXMLPackager3 packager;
    int shape;
    string matrixName;
    XmlElement section;
    XmlElement tables;
    matrixName = CEngine.MatrixNames[MatrixType];

        // Nothing is printed or stored when the entry count is 0, which is the case for elements
        // built with known = 0.
        if (bb->count > 0)
        {
            tables = ce.xo.Xml_MatricesChildOf(ParentNode);
            packager = ce.xo.packager;
            section = packager.StartSection(tables, "matrix", rr.xr(matrixName), "same", 0);

            // Prints lower bounds, upper bounds and two-tailed significance, in that order, under
            // one section for this matrix type.
            print_matrix(section, nrows, ncols,
                bb->lower_bounds, matrixName,
                LowerBoundsLabel(BiasCorrected), nbig, ref vnam_L, ref vnam_L, rowMap, columnMap, 1, ce);

            print_matrix(section, nrows, ncols,
                bb->upper_bounds,
                matrixName,
                UpperBoundsLabel(BiasCorrected), nbig, ref vnam_L, ref vnam_L, rowMap, columnMap, 1, ce);

            print_matrix(section, nrows, ncols,
                bb->two_tail_significance, matrixName,
                SignificanceLabel(BiasCorrected), nbig, ref vnam_L, ref vnam_L, rowMap, columnMap, 1, ce);

            shape = 0;

            if(nbig != 0)
            {
                shape = ~shape;
            }

            // A type of 82 stores the bounds under the PC archive kinds and any other value under
            // the BC kinds; significance is printed but not stored.
            if (ConfidenceIntervalType == 82)
            {
                ThisGroup.archiver.stow(MatrixType, CMatrixArchiver.xxtype.MC_PCLOWERBOUNDS, shape, // Note: (nbig != 0) ---> -1, (nbig == 0) ---> 0, FWIW
                    nrows, ncols, bb->lower_bounds,
                    rowMap, columnMap);

                ThisGroup.archiver.stow(MatrixType, CMatrixArchiver.xxtype.MC_PCUPPERBOUNDS, shape,
                    nrows, ncols, bb->upper_bounds,
                    rowMap, columnMap);
            }
            else
            {
                ThisGroup.archiver.stow(MatrixType, CMatrixArchiver.xxtype.MC_BCLOWERBOUNDS, shape,
                    nrows, ncols, bb->lower_bounds,
                    rowMap, columnMap);

                ThisGroup.archiver.stow(MatrixType, CMatrixArchiver.xxtype.MC_BCUPPERBOUNDS, shape,
                    nrows, ncols, bb->upper_bounds,
                    rowMap, columnMap);
            }
        }
    }

    #endregion
}
