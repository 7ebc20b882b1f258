/*
 * Holds the record types for an estimation engine, plus a tolerant floating-point comparison.
 * Variable and parameter records wrap a name, compared case-insensitively and returned as 1/0
 * ints. CMatrixArchiver keeps 24 CArchivedMatrix slots, each able to hold up to six unmanaged
 * double buffers for the same matrix shape. CMatrixArchiver.stow copies caller data into a slot,
 * and mx hands the slot back to readers. group_record owns many unmanaged arrays and one archiver.
 * Its Dispose frees the arrays, then disposes the archiver, which disposes every slot, which
 * releases its buffers through Module1.heap_free.
 */
using System;
using ClassLibrary1;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Returns 1 when f is below f0 or equal to it within a relative tolerance of 1E-15, scaled by
    /// the larger magnitude. Otherwise it returns 0. Example: f = 1.0000000000000002 and f0 = 1
    /// differ by about 2.2E-16, which is under 1E-15, so the result is 1. A NaN in either argument
    /// fails both tests and yields 0.
    /// </summary>
    internal static int ApproxLessOrEqual(double f, double f0)
    {
        // Exact or smaller values return here, before the scale is computed. Two zeros therefore
        // never reach the division with a zero scale.
        if (f <= f0)
        {
            return 1;
        }
        double scale, absF0;
        double absF = Math.Abs(f);
        absF0 = Math.Abs(f0);
        if (absF > absF0)
        {
            scale = absF;
        }
        else
        {
            scale = absF0;
        }
        // Dividing by the larger absolute value makes the tolerance relative. Values around 1E6
        // may then differ by about 1E-9 and still count as equal.
        if (Math.Abs(f - f0) / scale < 1E-15)
        {
            return 1;
        }
        return 0;
    }
    internal static unsafe void TraceValue(char* message, double x)
    {
    }
}
/// <summary>
/// A named variable with an integer role. Both the name and the role take part in equality.
/// </summary>
public class ZenraraVariable
{
    private string m_name;
    private int m_role;
    public unsafe char* cname()
    {
        return Module1.CstrFromString(m_name);
    }
    public string sname()
    {
        return m_name;
    }
    public int role()
    {
        return m_role;
    }
    public void setName(string s)
    {
        // The name is stored as a copy of the argument string.
        m_name = string.Copy(s);
    }
    public unsafe void setName(char* s)
    {
        m_name = uu.StringConvert(s);
    }
    public void setRole(int role)
    {
        m_role = role;
    }
    /// <summary>
    /// The copy constructor duplicates the name string and the role, so the new object shares no
    /// fields with the other one.
    /// </summary>
    public ZenraraVariable(ZenraraVariable other)
    {
        m_name = string.Copy(other.m_name);
        m_role = other.m_role;
    }
    public ZenraraVariable()
    {
        m_name = "";
        m_role = 0;
    }
    public unsafe ZenraraVariable(char* s)
    {
        m_name = uu.StringConvert(s);
        m_role = 0;
    }
    public ZenraraVariable(string s)
    {
        m_name = string.Copy(s);
        m_role = 0;
    }
    /// <summary>
    /// Equality uses an ordinal, case-insensitive name comparison and an exact role match. It
    /// returns 1 or 0 rather than bool, so "X1" with role 2 equals "x1" with role 2, but not "x1"
    /// with role 3.
    /// </summary>
    public int op_Equality(ZenraraVariable other)
    {
        int result;
        if (String.Equals(m_name, other.m_name, StringComparison.OrdinalIgnoreCase) && m_role == other.m_role)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    public int op_LessThan(ZenraraVariable other)
    {
        return 1;
    }
}
/// <summary>
/// A labelled parameter with a used flag. The flag starts at 0 and setUsed only ever sets it to 1;
/// no member clears it.
/// </summary>
public class CParameter
{
    private string m_label;
    private int m_used;
    public CParameter(CParameter c)
    {
        m_label = string.Copy(c.m_label);
        m_used = c.m_used;
    }
    public CParameter()
    {
        m_label = "";
        m_used = 0;
    }
    public CParameter(string s)
    {
        m_label = string.Copy(s);
        m_used = 0;
    }
    public unsafe CParameter(char* s)
    {
        m_label = uu.StringConvert(s);
        m_used = 0;
    }
    public string label()
    {
        return m_label;
    }
    public unsafe void setLabel(char* s)
    {
        m_label = uu.StringConvert(s);
    }
    public int used()
    {
        return m_used;
    }
    public void setUsed()
    {
        m_used = 1;
    }
    /// <summary>
    /// Only the label is compared, ordinally and ignoring case; the used flag plays no part.
    /// </summary>
    public int op_Equality(CParameter other)
    {
        return String.Equals(m_label, other.m_label, StringComparison.OrdinalIgnoreCase) ? 1 : 0;
    }
    public int op_LessThan(CParameter other)
    {
        return 1;
    }
}
/// <summary>
/// One archived matrix: its shape code, dimensions, 1-based row and column maps, and up to six
/// unmanaged value buffers. The buffers are allocated lazily by CMatrixArchiver.stow.
/// </summary>
public class CArchivedMatrix : IDisposable
{
    /// <summary>
    /// These are set by the static constructor: Symmetric is -1 and Rectangular is 0. stow treats
    /// any other shape value as a row stride into the source array.
    /// </summary>
    public static int ShapeSymmetric;
    public static int ShapeRectangular;
    public int m_shape;
    public int m_nrows;
    public int m_ncolumns;
    public unsafe int* m_RowMap;
    public unsafe int* m_ColumnMap;
    public int m_PositionInKuciRecord;
    public unsafe double* m_estimates;
    public unsafe double* m_StandardErrors;
    public unsafe double* m_PCLowerBounds;
    public unsafe double* m_PCUpperBounds;
    public unsafe double* m_BCLowerBounds;
    public unsafe double* m_BCUpperBounds;
    /// <summary>
    /// Every pointer starts null and both dimensions start at 0. stow relies on this to detect a
    /// first use: zero dimensions mean it records the shape, and null maps mean it copies them.
    /// </summary>
    public unsafe CArchivedMatrix()
    {
        m_shape = 0;
        m_nrows = 0;
        m_ncolumns = 0;
        m_estimates = null;
        m_StandardErrors = null;
        m_PCLowerBounds = null;
        m_PCUpperBounds = null;
        m_BCLowerBounds = null;
        m_BCUpperBounds = null;
        m_RowMap = null;
        m_ColumnMap = null;
    }
    private unsafe void FreeBuffers()
    {
        Module1.heap_free(m_estimates);
        Module1.heap_free(m_StandardErrors);
        Module1.heap_free(m_PCLowerBounds);
        Module1.heap_free(m_PCUpperBounds);
        Module1.heap_free(m_BCLowerBounds);
        Module1.heap_free(m_BCUpperBounds);
        Module1.heap_free(m_RowMap);
        Module1.heap_free(m_ColumnMap);
    }
    /// <summary>
    /// Buffers are released only when disposing is true. No finalizer is declared here, so the
    /// memory is released only through an explicit Dispose call.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            FreeBuffers();
        }
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    static CArchivedMatrix()
    {
        ShapeRectangular = 0;
        ShapeSymmetric = -1;
    }
}
/// <summary>
/// Holds a fixed table of 24 archived matrices, indexed by a matrix code.
/// </summary>
public class CMatrixArchiver : IDisposable
{
    /// <summary>
    /// Enumerates four kinds of matrix, though no member of this class reads it.
    /// </summary>
    public enum MomentType
    {
        MB_SAMPLE,
        MB_IMPLIED,
        MB_ALLIMPLIED,
        MB_RESIDUAL
    }
    /// <summary>
    /// Selects which of the six buffers of a slot stow fills.
    /// </summary>
    public enum xxtype
    {
        MC_ESTIMATES = 0,
        MC_STANDARDERRORS = 1,
        MC_PCLOWERBOUNDS = 2,
        MC_PCUPPERBOUNDS = 3,
        MC_BCLOWERBOUNDS = 4,
        MC_BCUPPERBOUNDS = 5
    }
    private CArchivedMatrix[] m_ArchivedMatrices;
    /// <summary>
    /// Every slot is filled up front, so mx and stow never find a null entry for an index from 0 to
    /// 23.
    /// </summary>
    public CMatrixArchiver()
    {
        m_ArchivedMatrices = new CArchivedMatrix[24];
        int index = 0;
        do
        {
            m_ArchivedMatrices[index] = new CArchivedMatrix();
            index++;
        }
        while (index < 24);
    }
    private void Release()
    {
        foreach (CArchivedMatrix matrix in m_ArchivedMatrices)
        {
            matrix.Dispose();
        }
    }
    /// <summary>
    /// Copies a matrix from x into one buffer of the slot MatrixCode; a code of -1 makes the call a
    /// no-op. Shape and dimensions are recorded only on the first call for a slot, and the row and
    /// column maps are copied only while still null. Later calls must therefore pass the same nrows
    /// and ncolumns, because an existing buffer is reused and overwritten at its original size.
    /// </summary>
    public unsafe void stow(int MatrixCode, CMatrixArchiver.xxtype MatrixContents, int shape, int nrows, int ncolumns, double* x, int* RowMap, int* ColumnMap)
    {
        if (MatrixCode != -1)
        {
            CArchivedMatrix matrix = m_ArchivedMatrices[MatrixCode];
            if (matrix.m_nrows == 0 && matrix.m_ncolumns == 0)
            {
                matrix.m_shape = shape;
                matrix.m_nrows = nrows;
                matrix.m_ncolumns = ncolumns;
            }
            double* buffer;
            int count, columnIndex, rowIndex;
            double* dest;
            int columnPos, remaining, rowsLeft, position;
            uint columnBytes;
            if (matrix.m_RowMap == null)
            {
                uint rowBytes;
                // The byte count saturates at uint.MaxValue instead of wrapping. Once nrows
                // exceeds 1073741823, nrows * 4 no longer fits in a uint.
                if ((uint)nrows <= 1073741823u)
                {
                    rowBytes = (uint)(nrows << 2);
                }
                else
                {
                    rowBytes = uint.MaxValue;
                }
                matrix.m_RowMap = (int*)Module1.heap_alloc(rowBytes);
                rowIndex = 0;
                if (0 < nrows)
                {
                    do
                    {
                        matrix.m_RowMap[rowIndex] = RowMap[rowIndex];
                        rowIndex++;
                    }
                    while (rowIndex < nrows);
                }
            }
            if (matrix.m_ColumnMap == null)
            {
                // This applies the same saturation rule to the column map size.
                if ((uint)ncolumns <= 1073741823u)
                {
                    columnBytes = (uint)(ncolumns << 2);
                }
                else
                {
                    columnBytes = uint.MaxValue;
                }
                matrix.m_ColumnMap = (int*)Module1.heap_alloc(columnBytes);
                columnIndex = 0;
                if (0 < ncolumns)
                {
                    do
                    {
                        matrix.m_ColumnMap[columnIndex] = ColumnMap[columnIndex];
                        columnIndex++;
                    }
                    while (columnIndex < ncolumns);
                }
            }
            // This picks up any buffer already stored for the requested content, so repeated stows
            // of that content overwrite it in place.
            buffer = null;
            switch (MatrixContents)
            {
            case CMatrixArchiver.xxtype.MC_ESTIMATES:
                buffer = matrix.m_estimates;
                break;
            case CMatrixArchiver.xxtype.MC_STANDARDERRORS:
                buffer = matrix.m_StandardErrors;
                break;
            case CMatrixArchiver.xxtype.MC_PCLOWERBOUNDS:
                buffer = matrix.m_PCLowerBounds;
                break;
            case CMatrixArchiver.xxtype.MC_PCUPPERBOUNDS:
                buffer = matrix.m_PCUpperBounds;
                break;
            case CMatrixArchiver.xxtype.MC_BCLOWERBOUNDS:
                buffer = matrix.m_BCLowerBounds;
                break;
            case CMatrixArchiver.xxtype.MC_BCUPPERBOUNDS:
                buffer = matrix.m_BCUpperBounds;
                break;
            }
            // A symmetric matrix stores one triangle: nrows = 4 gives (5 * 4) / 2 = 10 values. Any
            // other shape stores nrows * ncolumns values.
            if (shape == CArchivedMatrix.ShapeSymmetric)
            {
                count = (nrows + 1) * nrows / 2;
            }
            else
            {
                count = nrows * ncolumns;
            }
            if (buffer == null)
            {
                int byteCount;
                // 536870911 is the largest count whose size in bytes (count * 8) fits in a uint.
                // Larger counts, or negative ones viewed as uint, become -1, which is
                // uint.MaxValue once cast.
                if ((uint)count <= 536870911u)
                {
                    byteCount = count << 3;
                }
                else
                {
                    byteCount = -1;
                }
                buffer = (double*)Module1.heap_alloc((uint)byteCount);
            }
            // A shape that is neither symmetric nor rectangular is a row stride into x. Each
            // element is gathered through the 1-based row and column maps into a dense nrows by
            // ncolumns buffer.
            if (shape != CArchivedMatrix.ShapeSymmetric && shape != CArchivedMatrix.ShapeRectangular)
            {
                position = 0;
                if (0 < nrows)
                {
                    // The row index is computed as nrows - rowsLeft. It counts 0, 1, ... as
                    // rowsLeft falls from nrows to 1.
                    rowsLeft = nrows;
                    do
                    {
                        columnPos = 0;
                        if (0 < ncolumns)
                        {
                            do
                            {
                                *(double*)(position * 8 + (byte*)buffer) = *(double*)(((RowMap[nrows - rowsLeft] - 1) * shape + *(int*)(columnPos * 4 + (byte*)ColumnMap)) * 8 + (byte*)x - 8);
                                position++;
                                columnPos++;
                            }
                            while (columnPos < ncolumns);
                        }
                        rowsLeft--;
                    }
                    while (rowsLeft != 0);
                }
            }
            else if (0 < count)
            {
                // Symmetric and rectangular data are copied element for element. Because offset is
                // the byte distance from buffer to x, each read takes the same index from x that
                // dest writes.
                dest = buffer;
                long offset = (byte*)x - (byte*)buffer;
                remaining = count;
                do
                {
                    *dest = *(double*)((byte*)dest + offset);
                    dest++;
                    remaining--;
                }
                while (remaining != 0);
            }
            // The possibly new buffer pointer is written back to the field that matches the
            // content kind.
            switch (MatrixContents)
            {
            case CMatrixArchiver.xxtype.MC_ESTIMATES:
                matrix.m_estimates = buffer;
                break;
            case CMatrixArchiver.xxtype.MC_STANDARDERRORS:
                matrix.m_StandardErrors = buffer;
                break;
            case CMatrixArchiver.xxtype.MC_PCLOWERBOUNDS:
                matrix.m_PCLowerBounds = buffer;
                break;
            case CMatrixArchiver.xxtype.MC_PCUPPERBOUNDS:
                matrix.m_PCUpperBounds = buffer;
                break;
            case CMatrixArchiver.xxtype.MC_BCLOWERBOUNDS:
                matrix.m_BCLowerBounds = buffer;
                break;
            case CMatrixArchiver.xxtype.MC_BCUPPERBOUNDS:
                matrix.m_BCUpperBounds = buffer;
                break;
            }
        }
    }
    /// <summary>
    /// Returns the live slot object rather than a copy; MatrixNumber must lie from 0 to 23.
    /// </summary>
    public CArchivedMatrix mx(int MatrixNumber)
    {
        return m_ArchivedMatrices[MatrixNumber];
    }
    /// <summary>
    /// With disposing true, every one of the 24 slots is disposed.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            Release();
        }
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
/// <summary>
/// Per-group working data: counts, a large set of unmanaged index and moment arrays, a variable
/// list, its own matrix archiver, and a next link that chains groups together.
/// </summary>
public class group_record : IDisposable
{
    public int got_vcount;
    public int got_ovcount;
    public int got_uvcount;
    public int igot_vcount;
    public int igot_ovcount;
    public int igot_uvcount;
    public int needmo;
    public int indac;
    public int longest_vname_length;
    public int nobs;
    public int nv;
    public int nsize;
    public int nobsvm;
    public int ncov;
    public int npath;
    public int ncsiz0;
    public int nxsiz0;
    public int nlevel;
    public int nsigma;
    public unsafe int* nbelow;
    public unsafe int* nxsize;
    public unsafe int* nxlow;
    public unsafe int* nplow;
    public unsafe int* npsize;
    public unsafe int* nqlow;
    public unsafe int* nqsize;
    public unsafe int* nblow;
    public unsafe int* nclow;
    public unsafe int* ncsize;
    public unsafe int* indobs;
    public unsafe int* icovx;
    public unsafe int* icovl;
    public unsafe int* icovr;
    public unsafe int* ithc;
    public unsafe int* iicovl;
    public unsafe int* iicovr;
    public unsafe int* ipathx;
    public unsafe int* ipathl;
    public unsafe int* ipathr;
    public unsafe int* ithp;
    public unsafe double* scov;
    public unsafe double* scov_b;
    public double detsuf;
    public unsafe double* sigma_previous;
    public unsafe double* weight;
    public unsafe double* weight_b;
    public unsafe double* boot_mean;
    public unsafe double* boot_scov_sqrt;
    public unsafe double* boot_mean_diff;
    public unsafe double* boot_adf_alternate;
    public unsafe permute_track* ptrack;
    public unsafe double* scov_p;
    public unsafe double* weight_p;
    public unsafe double* scov_chinv;
    public unsafe double* sig_chsqrt;
    public unsafe int* ObservedPermute;

    public List<ZenraraVariable> VariableVector;

    public group_record next;
    public string name;
    /// <summary>
    /// The archiver is readonly and created with the record, so it always exists for Dispose to
    /// release.
    /// </summary>
    public readonly CMatrixArchiver archiver = new CMatrixArchiver();
    public int  KuciFilePosition;
    public int KuciNValues;
    public int index;
    public int CouldntComputeImpliedCorrelation;
    public int  CouldntComputeAllImpliedCorrelation;
    public int CouldntComputeStandardizedEffect;
    private unsafe void FreeArrays()
    {
        Module1.free(nbelow);
        Module1.free(nxsize);
        Module1.free(nxlow);
        Module1.free(nplow);
        Module1.free(npsize);
        Module1.free(nqlow);
        Module1.free(nqsize);
        Module1.free(nblow);
        Module1.free(nclow);
        Module1.free(ncsize);
        Module1.free(indobs);
        Module1.free(icovx);
        Module1.free(icovl);
        Module1.free(icovr);
        Module1.free(ithc);
        Module1.free(iicovl);
        Module1.free(iicovr);
        Module1.free(ipathx);
        Module1.free(ipathl);
        Module1.free(ipathr);
        Module1.free(ithp);
        Module1.free(scov);
        Module1.free(scov_b);
        Module1.free(sigma_previous);
        Module1.free(weight);
        Module1.free(weight_b);
        Module1.free(boot_mean);
        Module1.free(boot_scov_sqrt);
        Module1.free(boot_mean_diff);
        Module1.free(boot_adf_alternate);
        Module1.free(scov_p);
        Module1.free(weight_p);
        Module1.free(scov_chinv);
        Module1.free(sig_chsqrt);
        Module1.free(ObservedPermute);
    }
    /// <summary>
    /// Reports the size of VariableVector as unsigned. The list must have been assigned first,
    /// because it has no initializer.
    /// </summary>
    public uint VariableCount()
    {
        return (uint)VariableVector.Count;
    }
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            // The finally block disposes the archiver even if freeing an array throws.
            try
            {
                FreeArrays();
            }
            finally
            {
                archiver.Dispose();
            }
        }
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
/// <summary>
/// Holds histogram settings and summary values next to a fixed array of 15 integer counts. Every
/// other field keeps its default of zero until it is assigned.
/// </summary>
public class CHistogram
{
    public double start;
    public double step;
    public int[] count;
    public int n;
    public double d;
    public double xbar;
    public double s2;
    public CHistogram()
    {
        count = new int[15];
    }
}
/// <summary>
/// One constraint in a singly linked list owned by a model. It carries an element type, a reference
/// to another model and a left/right index pair.
/// </summary>
public class constraint
{
    public class EqualPair
    {
        public int left;
        public int right;
    }
    public int element_type;
    public model other_model;
    public constraint next;
    /// <summary>
    /// Each constraint gets its own EqualPair at construction. The field is readonly, so the pair
    /// object is never replaced, only its fields are changed.
    /// </summary>
    public readonly EqualPair equal_pair = new EqualPair();
};
/// <summary>
/// A named model with fit statistics and a constraint list running from first_constraint to
/// last_constraint. Models chain to each other through next.
/// </summary>
public class model : IDisposable
{
    public string name;
    public constraint first_constraint;
    public constraint last_constraint;
    public double f;
    public int nparams;
    public int ndf;
    public double probability;
    public double rmsr_n;
    public double rmsr_d;
    public double gfi_n;
    public double gfi_d;
    public int NoncentralityHasBeenAttempted;
    public double noncentrality;
    public double noncentrality_lo;
    public double noncentrality_hi;
    public unsafe double* AddinFitMeasures;
    public int is_defined;
    public int index;
    public model next;
    /// <summary>
    /// AddinFitMeasures starts null and is freed in FreeResources when the model is disposed.
    /// </summary>
    public unsafe model()
    {
        AddinFitMeasures = null;
    }
    private unsafe void FreeResources()
    {
        Module1.free(AddinFitMeasures);
        constraint current = first_constraint;
        if (current != null)
        {
            do
            {
                current = current.next;
            }
            while (current != null);
        }
    }
    /// <summary>
    /// Resources are released only when disposing is true, through the public Dispose.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            FreeResources();
        }
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
};
