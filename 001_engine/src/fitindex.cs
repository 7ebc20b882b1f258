/*
 * Computes fit statistics and helper values for the models and groups held by a CEngine, and
 * writes comparison rows into XML tables. The engine keeps its models, groups and dubl records in
 * singly linked lists, and most methods here walk one of those lists by following next until null.
 * Equality constraints are gathered into flat int pair buffers. Those buffers are used to drop
 * tied parameters and to decide which pairs of models are nested, and each nested pair is printed
 * with its CMIN difference and the NFI, IFI, RFI and TLI indices. double.MinValue works as a blank
 * marker: the index functions return it when a result is undefined, and the output helpers print
 * it as an empty cell.
 */
#pragma warning disable 160

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using ClassLibrary1;
using PXMLPackager3;


internal partial class Module1
{
	/// <summary>
	/// Lays out the block by hand: a CCallsToZenrara at byte 0, a CCallsToZenraraG at byte 32, then
	/// 28 pointer slots from byte 72 to 288 in 8-byte steps, all set to null. It returns the same
	/// pointer so the call can be chained. DeleteBootstrapArrays releases exactly these slots, so
	/// the two offset lists must stay in step.
	/// </summary>
	internal static unsafe CMeaningfulBootstrapArrays* InitBootstrapArrays(CMeaningfulBootstrapArrays* arrays)
	{
		InitCallsToZenrara((CCallsToZenrara*)arrays);
		InitCallsToZenraraG((CCallsToZenraraG*)((byte*)arrays + 32));
		*(void**)((byte*)arrays + 72) = null;
		*(void**)((byte*)arrays + 80) = null;
		*(void**)((byte*)arrays + 88) = null;
		*(void**)((byte*)arrays + 96) = null;
		*(void**)((byte*)arrays + 104) = null;
		*(void**)((byte*)arrays + 112) = null;
		*(void**)((byte*)arrays + 120) = null;
		*(void**)((byte*)arrays + 128) = null;
		*(void**)((byte*)arrays + 136) = null;
		*(void**)((byte*)arrays + 144) = null;
		*(void**)((byte*)arrays + 152) = null;
		*(void**)((byte*)arrays + 160) = null;
		*(void**)((byte*)arrays + 168) = null;
		*(void**)((byte*)arrays + 176) = null;
		*(void**)((byte*)arrays + 184) = null;
		*(void**)((byte*)arrays + 192) = null;
		*(void**)((byte*)arrays + 200) = null;
		*(void**)((byte*)arrays + 208) = null;
		*(void**)((byte*)arrays + 216) = null;
		*(void**)((byte*)arrays + 224) = null;
		*(void**)((byte*)arrays + 232) = null;
		*(void**)((byte*)arrays + 240) = null;
		*(void**)((byte*)arrays + 248) = null;
		*(void**)((byte*)arrays + 256) = null;
		*(void**)((byte*)arrays + 264) = null;
		*(void**)((byte*)arrays + 272) = null;
		*(void**)((byte*)arrays + 280) = null;
		*(void**)((byte*)arrays + 288) = null;
		return arrays;
	}

	internal static unsafe void DeleteBootstrapArrays(CMeaningfulBootstrapArrays* arrays)
	{
		// Releases the same 28 slots that InitBootstrapArrays nulled, from byte 72 through 288; a
		// slot added to one method must be added to the other.
		delete(*(void**)((byte*)arrays + 72));
		delete(*(void**)((byte*)arrays + 80));
		delete(*(void**)((byte*)arrays + 88));
		delete(*(void**)((byte*)arrays + 96));
		delete(*(void**)((byte*)arrays + 104));
		delete(*(void**)((byte*)arrays + 112));
		delete(*(void**)((byte*)arrays + 120));
		delete(*(void**)((byte*)arrays + 128));
		delete(*(void**)((byte*)arrays + 136));
		delete(*(void**)((byte*)arrays + 144));
		delete(*(void**)((byte*)arrays + 152));
		delete(*(void**)((byte*)arrays + 160));
		delete(*(void**)((byte*)arrays + 168));
		delete(*(void**)((byte*)arrays + 176));
		delete(*(void**)((byte*)arrays + 184));
		delete(*(void**)((byte*)arrays + 192));
		delete(*(void**)((byte*)arrays + 200));
		delete(*(void**)((byte*)arrays + 208));
		delete(*(void**)((byte*)arrays + 216));
		delete(*(void**)((byte*)arrays + 224));
		delete(*(void**)((byte*)arrays + 232));
		delete(*(void**)((byte*)arrays + 240));
		delete(*(void**)((byte*)arrays + 248));
		delete(*(void**)((byte*)arrays + 256));
		delete(*(void**)((byte*)arrays + 264));
		delete(*(void**)((byte*)arrays + 272));
		delete(*(void**)((byte*)arrays + 280));
		delete(*(void**)((byte*)arrays + 288));
	}

	/// <summary>
	/// Treats any value below the threshold as the blank marker; double.MinValue, which this file
	/// returns for undefined results, lies well below it.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CloseToLEAVE_BLANK(double x)
	{
		int result;
		if (x < -8.988465674311579E+307)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	/// <summary>
	/// Subtracts glo_ngroup when got[58] is set, and otherwise subtracts igot[61], from the total
	/// sample count glo_nstot.
	/// </summary>
	internal static int CorrectedSampleSize(CEngine ce)
	{
		if (ce.got[58] != 0)
		{
			return ce.glo_nstot - ce.glo_ngroup;
		}
		return ce.glo_nstot - ce.igot[61];
	}

	/// <summary>
	/// Fit types 0, 1 and 4 always report a chi-square; any other type has one only when kf_adf_wls
	/// returns nonzero.
	/// </summary>
	internal static int FitFunctionHasChiSquare(CEngine ce)
	{
		int result;
		switch (ce.glo_kftype)
		{
		case 0:
		case 1:
		case 4:
			result = 1;
			break;
		default:
			if (kf_adf_wls(ce) == 0)
			{
				result = 0;
			}
			else
			{
				result = 1;
			}
			break;
		}
		return result;
	}

	internal static int CanComputePValues(CEngine ce)
	{
		return FitFunctionHasChiSquare(ce);
	}

	/// <summary>
	/// Needs a chi-square. When got[23] is set, it also needs got[60] set and SaturatedOK to be
	/// true.
	/// </summary>
	internal static int CanTestModel(CEngine ce)
	{
		int result;
		if (FitFunctionHasChiSquare(ce) != 0)
		{
			if (ce.got[23] == 0 || (ce.got[60] != 0 && SaturatedOK(ce)))
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
		}
		else
		{
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Runs at most once per model, because the attempt flag is set before any work is done. The
	/// point estimate is f minus ndf, with bounds taken at 0.05 and 0.95 from
	/// general_find_noncentrality, and all three values are clamped at zero. For example, f = 30
	/// and ndf = 10 give 20; f = 8 and ndf = 10 give -2, which is clamped to 0.
	/// </summary>
	internal static unsafe void ComputeNoncentrality(model m)
	{
		if (m.NoncentralityHasBeenAttempted == 0)
		{
			m.NoncentralityHasBeenAttempted = 1;
			double upper;
			int width;
			double chiSquare;
			double df;
			int ndf = m.ndf;
			if (ndf > 0)
			{
				df = ndf;
				chiSquare = m.f;
				m.noncentrality = chiSquare - df;
				width = wd;
				m.noncentrality_lo = general_find_noncentrality(df, 0.05, chiSquare, width);
				upper = general_find_noncentrality((double)m.ndf, 0.95, m.f, width);
				m.noncentrality_hi = upper;
				if (m.noncentrality < 0.0)
				{
					m.noncentrality = 0.0;
				}
				if (m.noncentrality_lo < 0.0)
				{
					m.noncentrality_lo = 0.0;
				}
				if (upper < 0.0)
				{
					m.noncentrality_hi = 0.0;
				}
			}
			else
			{
				m.noncentrality = 0.0;
				m.noncentrality_lo = 0.0;
				m.noncentrality_hi = 0.0;
			}
		}
	}

	/// <summary>
	/// Reads next before calling Dispose, so disposing a group cannot break the walk to the
	/// following one.
	/// </summary>
	internal static void DisposeGroups(CEngine ce)
	{
		group_record nextGroup = ce.first_group;
		while (nextGroup != null)
		{
			group_record next_group = nextGroup.next;
			nextGroup.Dispose();
			nextGroup = next_group;
		}
	}

	internal static void WalkModelList(CEngine ce)
	{
		model nextModel = ce.first_model;
		while (nextModel != null)
		{
			nextModel = nextModel.next;
		}
	}

	/// <summary>
	/// Saves each node's next pointer before deleting the node, because the node's memory is gone
	/// once delete returns.
	/// </summary>
	internal static unsafe void DeleteDublList(CEngine ce)
	{
		dubl* current = ce.dubl_first;
		while (current != null)
		{
			dubl* next = current->next;
			delete(current);
			current = next;
		}
	}

	internal static void DeleteFile(string fileName)
	{
		File.Delete(fileName);
	}

	/// <summary>
	/// Valid numbers run from 1 to glo_nconst + glo_ntheta inclusive; any other value throws QError
	/// code 1.
	/// </summary>
	internal static void CheckParameterNumber(int ParameterNumber, CEngine ce)
	{
		if (ParameterNumber < 1 || ParameterNumber > ce.glo_nconst + ce.glo_ntheta)
		{
			throw new QError(1, su.Macro(rr.xr("717_%1 is not a valid parameter number."), ParameterNumber), ce.xo);
		}
	}

	/// <summary>
	/// Acts only when the command has not already been set, so a value set earlier wins over the
	/// default. It stores the value as both an integer and a float.
	/// </summary>
	internal static void SetCommandDefault(int CommandNumber, int value, CEngine ce)
	{
		if (ce.got[CommandNumber] == 0)
		{
			ce.got[CommandNumber] = 1;
			ce.igot[CommandNumber] = value;
			ce.fgot[CommandNumber] = value;
		}
	}

	internal static void zenrara_exit(int return_code, CEngine ce)
	{
		zenrara_cleanup(ce);
		exit(return_code);
	}

	/// <summary>
	/// Stops at the first group whose needmo is nonzero, returning 1; it returns 0 for an empty
	/// list.
	/// </summary>
	internal static int AnyGroupNeedsMoments(CEngine ce)
	{
		group_record nextGroup = ce.first_group;
		while (nextGroup != null)
		{
			if (nextGroup.needmo != 0)
			{
				return 1;
			}
			nextGroup = nextGroup.next;
		}
		return 0;
	}

	internal static void dout123(XmlElement RowNode, double x, int HelpID, CXMLPackager3 packager)
	{
		if (CloseToLEAVE_BLANK(x))
		{
			packager.Sprint(RowNode, "", 0);
		}
		else
		{
			packager.FPrint(RowNode, x, HelpID);
		}
	}

	/// <summary>
	/// Compares the input, ignoring case, with the rr.xr strings for four model names and returns
	/// the matching fixed English name. Any other string is returned unchanged.
	/// </summary>
	internal static string UntranslateModelName(string TranslatedString)
	{
		string saturatedName = rr.xr("710_Saturated model");
		if (string.Equals(TranslatedString, saturatedName, StringComparison.OrdinalIgnoreCase))
		{
			return "Saturated model";
		}
		string independenceName = rr.xr("727_Independence model");
		if (string.Equals(TranslatedString, independenceName, StringComparison.OrdinalIgnoreCase))
		{
			return "Independence model";
		}
		string zeroName = rr.xr("728_Zero model");
		if (string.Equals(TranslatedString, zeroName, StringComparison.OrdinalIgnoreCase))
		{
			return "Zero model";
		}
		string nullName = rr.xr("711_Null model");
		if (string.Equals(TranslatedString, nullName, StringComparison.OrdinalIgnoreCase))
		{
			return "Null model";
		}
		return TranslatedString;
	}

	/// <summary>
	/// Writes the value to the XML row, then passes the model name and the labelled value to the
	/// punch routines.
	/// </summary>
	internal static unsafe void OutputValue(XmlElement RowNode, model m, char* label, double x, int HelpID, CEngine ce)
	{
		dout123(RowNode, x, HelpID, ce.xo.packager);
		punch_model_name(m, ce);
		punchout(label, x, ce);
	}

	internal static unsafe void OutputIntegerValue(XmlElement RowNode, model m, char* label, double x, int HelpID, CEngine ce)
	{
		XmlOutputter xo = ce.xo;
		if (CloseToLEAVE_BLANK(x))
		{
			xo.packager.Sprint(RowNode, "", HelpID);
		}
		else
		{
			// Adds 0.01 before truncating, so a stored 2.9999 prints as 3 instead of 2.
			xo.packager.IPrint(RowNode, (int)(x + 0.01), HelpID);
		}
		punch_model_name(m, ce);
		punchout(label, x, ce);
	}

	internal static void dout93(XmlElement RowNode, double x, CXMLPackager3 packager)
	{
		if (CloseToLEAVE_BLANK(x))
		{
			packager.Sprint(RowNode, "", 0);
		}
		else
		{
			packager.FPrint(RowNode, x, 0);
		}
	}

	internal static void dout103(XmlElement RowNode, double x, CXMLPackager3 packager)
	{
		if (CloseToLEAVE_BLANK(x))
		{
			packager.Sprint(RowNode, "", 0);
		}
		else if (!(x > 99999.0) && !(x < -9999.0))
		{
			packager.FPrint(RowNode, x, 0);
		}
		else
		{
			packager.FPrint(RowNode, x, 0);
		}
	}

	/// <summary>
	/// Carries blanks forward: if either operand is blank, the product is double.MinValue rather
	/// than a huge product of the marker.
	/// </summary>
	internal static double MultiplyUnlessBlank(double x, double y)
	{
		double result;
		if (!CloseToLEAVE_BLANK(x) && !CloseToLEAVE_BLANK(y))
		{
			result = x * y;
		}
		else
		{
			result = double.MinValue;
		}
		return result;
	}

	/// <summary>
	/// Maps a negative index past the ntheta range. For example, i = -2 with glo_ntheta = 10
	/// becomes 12; values of zero or more are left unchanged.
	/// </summary>
	internal static void ResolveNegativeIndex(ref int i, CEngine ce)
	{
		if (i < 0)
		{
			i = ce.glo_ntheta - i;
		}
	}

	/// <summary>
	/// Only equality constraints (element_type 1) carry index pairs; all other constraint types are
	/// skipped.
	/// </summary>
	internal static void ResolveConstraintIndices(model m, CEngine ce)
	{
		constraint nextConstraint = m.first_constraint;
		while (nextConstraint != null)
		{
			if (nextConstraint.element_type == 1)
			{
				ResolveNegativeIndex(ref nextConstraint.equal_pair.left, ce);
				ResolveNegativeIndex(ref nextConstraint.equal_pair.right, ce);
			}
			nextConstraint = nextConstraint.next;
		}
	}

	internal static void ResolveAllConstraintIndices(CEngine ce)
	{
		model nextModel = ce.first_model;
		while (nextModel != null)
		{
			ResolveConstraintIndices(nextModel, ce);
			nextModel = nextModel.next;
		}
	}

	internal static void ApplyEqualityConstraints(CEngine ce)
	{
		model nextModel = ce.first_model;
		if (nextModel != null)
		{
			do
			{
				constraint nextConstraint = nextModel.first_constraint;
				if (nextConstraint != null)
				{
					do
					{
						switch (nextConstraint.element_type)
						{
						case 1:
							check_constraint_side(nextModel, nextConstraint.equal_pair.left, ce);
							check_constraint_side(nextModel, nextConstraint.equal_pair.right, ce);
							break;
						}
						nextConstraint = nextConstraint.next;
					}
					while (nextConstraint != null);
				}
				nextModel = nextModel.next;
			}
			while (nextModel != null);
		}
	}

	/// <summary>
	/// Walks the xtrain pairs in order. For each pair of distinct indices it renumbers the group
	/// path and covariance index arrays, the pairs that have not been processed yet and the
	/// old-to-new map, and then removes one parameter slot.
	/// </summary>
	internal static unsafe void RemoveEqualizedParameters(int ntrain, int* xtrain, int* ntheta, int nconst, double* theta_L, ref List<CParameter> ParameterVector, int[] mapOldParameterIndexToNewParameterIndex, int nOldParameters, CEngine ce)
	{
		if (0 < ntrain)
		{
			int offset = 0;
			// Points at the second entry of the current pair, so pair[-1] is the first entry and
			// pair + 1 starts the entries that follow this pair.
			int* pair = xtrain + 1;
			int remaining = ntrain;
			do
			{
				int first = pair[-1];
				int second = *pair;
				int lower = Math.Min(first, second);
				int upper = Math.Max(first, second);
				if (lower != upper)
				{
					group_record nextGroup = ce.first_group;
					if (nextGroup != null)
					{
						do
						{
							renumber_parameters(*ntheta, lower, upper, nextGroup.ithp, nextGroup.npath, ce);
							renumber_parameters(*ntheta, lower, upper, nextGroup.ithc, nextGroup.ncov, ce);
							nextGroup = nextGroup.next;
						}
						while (nextGroup != null);
					}
					// Renumbers the entries that follow the current pair: there are 2*ntrain -
					// offset - 2 of them, which keeps later pairs consistent with the removal
					// being made now.
					renumber_parameters(*ntheta, lower, upper, pair + 1, (ntrain << 1) - offset - 2, ce);
					renumber_parameters(*ntheta, lower, upper, mapOldParameterIndexToNewParameterIndex, nOldParameters, ce);
					int thetaCount = *ntheta;
					// Removes the higher index when it lies inside the ntheta range. When it lies
					// beyond that range, the lower index is removed instead.
					int removed = (upper <= thetaCount) ? upper : lower;
					int index = removed;
					// Shifts theta_L down one place from the removed slot, across ntheta + nconst
					// entries. For example, ntheta = 5, nconst = 2 and removed = 4 copy entries
					// 4..6 into 3..5, after which ntheta becomes 4.
					if (index < thetaCount + nconst)
					{
						do
						{
							theta_L[index - 1] = theta_L[index];
							index++;
						}
						while (index < *ntheta + nconst);
					}
					*ntheta = *ntheta - 1;
					ParameterVector.RemoveAt(removed - 1);
				}
				offset += 2;
				pair += 2;
				remaining--;
			}
			while ((uint)remaining > 0u);
		}
	}

	/// <summary>
	/// Type-1 constraints count one pair each; type-2 constraints add the count of the model they
	/// refer to, found by recursion.
	/// </summary>
	internal static int CountEqualityConstraints(model m)
	{
		int count = 0;
		constraint nextConstraint = m.first_constraint;
		if (nextConstraint != null)
		{
			do
			{
				switch (nextConstraint.element_type)
				{
				case 1:
					count = count + 1;
					break;
				case 2:
					count = CountEqualityConstraints(nextConstraint.other_model) + count;
					break;
				}
				nextConstraint = nextConstraint.next;
			}
			while (nextConstraint != null);
		}
		return count;
	}

	/// <summary>
	/// Writes each equality pair as two ints, in the same order that CountEqualityConstraints
	/// counts them, and returns the position just past the last write. The buffer therefore needs
	/// twice that count of ints.
	/// </summary>
	internal static unsafe int* CollectEqualityPairs(model m, int* xtrain)
	{
		constraint nextConstraint = m.first_constraint;
		if (nextConstraint != null)
		{
			do
			{
				switch (nextConstraint.element_type)
				{
				case 1:
					*xtrain = nextConstraint.equal_pair.left;
					xtrain++;
					*xtrain = nextConstraint.equal_pair.right;
					xtrain++;
					break;
				case 2:
					xtrain = CollectEqualityPairs(nextConstraint.other_model, xtrain);
					break;
				}
				nextConstraint = nextConstraint.next;
			}
			while (nextConstraint != null);
		}
		return xtrain;
	}

	/// <summary>
	/// Finds the smallest sample size whose scaled chi-square drives chi(...) down to alpha or
	/// below, or returns -1. First it steps upward from df / chiPerCase in steps of sqrt(2df) /
	/// chiPerCase + 1, then it bisects while keeping low above alpha and high at or below it. For
	/// example, chi2 = 10, nstot = 101 and correct = 1 give chiPerCase = 0.1, a start of 10 and a
	/// step of 15.
	/// </summary>
	internal static double CriticalSampleSize(double alpha, double df, double actual_chi2, int nstot, int correct)
	{
		double chiPerCase = actual_chi2 / (double)(nstot - correct);
		// Gives up, returning -1, when df is below 0.5 or when chiPerCase is tiny next to df,
		// since the search would then run very far.
		if (!(df < 0.5) && !(chiPerCase < df * 1E-07))
		{
			int low = (int)(df / chiPerCase);
			if (low > 10000000)
			{
				return -1.0;
			}
			int step = (int)(Math.Sqrt(df + df) / chiPerCase + 1.0);
			int size = step + low;
			while (chi((double)size * chiPerCase, df) > alpha)
			{
				low = size;
				if (size > 10000000)
				{
					return -1.0;
				}
				size = step + size;
			}
			int high = size;
			while (high - low > 1)
			{
				size = (high + low) / 2;
				if (chi((double)size * chiPerCase, df) > alpha)
				{
					low = size;
					if (size > 10000000)
					{
						return -1.0;
					}
				}
				else
				{
					high = size;
				}
			}
			// high is the first size that meets alpha; correct - 1 is added back so the result is
			// on the same scale as nstot.
			return (double)(correct + high - 1);
		}
		return -1.0;
	}

	/// <summary>
	/// Computes (f1/df1 - f2/df2) / (f3/df3). For example, f1 = 60, df1 = 20, f2 = 10, df2 = 10 and
	/// f3 = 400, df3 = 40 give (3 - 1) / 10 = 0.2. Any zero df or a zero f3 makes the result the
	/// blank marker.
	/// </summary>
	internal static double RelativeFitIndex(model m1, model m2, model m3)
	{
		double result;
		int ndf1;
		int ndf2;
		int ndf3;
		double f3;
		if ((ndf1 = m1.ndf) != 0 && (ndf2 = m2.ndf) != 0 && (ndf3 = m3.ndf) != 0 && (f3 = m3.f) != 0.0)
		{
			result = (m1.f / (double)ndf1 - m2.f / (double)ndf2) / (f3 / (double)ndf3);
		}
		else
		{
			result = double.MinValue;
		}
		return result;
	}

	/// <summary>
	/// Same as RelativeFitIndex except that the denominator is f3/df3 - 1. With the same numbers
	/// the result is 2 / 9, about 0.222.
	/// </summary>
	internal static double TuckerLewisIndex(model m1, model m2, model m3)
	{
		double result;
		int ndf1;
		int ndf2;
		int ndf3;
		double f3;
		if ((ndf1 = m1.ndf) != 0 && (ndf2 = m2.ndf) != 0 && (ndf3 = m3.ndf) != 0 && (f3 = m3.f) != 0.0)
		{
			result = (m1.f / (double)ndf1 - m2.f / (double)ndf2) / (f3 / (double)ndf3 - 1.0);
		}
		else
		{
			result = double.MinValue;
		}
		return result;
	}

	/// <summary>
	/// Uses noncentralities f - ndf clamped at zero and returns (max(nc1, nc2) - nc2) / max(nc3,
	/// nc2). For example, nc1 = 5, nc2 = 2 and nc3 = 50 give 3/50 = 0.06. The result is blank if
	/// any model has a negative nparams or if both nc3 and nc2 are zero.
	/// </summary>
	internal static double ComparativeFitIndex(model m1, model m2, model m3)
	{
		double result;
		if (m1.nparams >= 0 && m2.nparams >= 0 && m3.nparams >= 0)
		{
			double excess = m1.f - (double)m1.ndf;
			double nc1;
			if (excess > 0.0)
			{
				nc1 = excess;
			}
			else
			{
				nc1 = 0.0;
			}
			excess = m2.f - (double)m2.ndf;
			double nc2;
			if (excess > 0.0)
			{
				nc2 = excess;
			}
			else
			{
				nc2 = 0.0;
			}
			excess = m3.f - (double)m3.ndf;
			double nc3;
			if (excess > 0.0)
			{
				nc3 = excess;
			}
			else
			{
				nc3 = 0.0;
			}
			double larger12;
			if (nc1 > nc2)
			{
				larger12 = nc1;
			}
			else
			{
				larger12 = nc2;
			}
			double larger32;
			if (nc3 > nc2)
			{
				larger32 = nc3;
			}
			else
			{
				larger32 = nc2;
			}
			if (larger32 == 0.0)
			{
				result = double.MinValue;
			}
			else
			{
				result = (larger12 - nc2) / larger32;
			}
		}
		else
		{
			result = double.MinValue;
		}
		return result;
	}

	/// <summary>
	/// Returns (f1 - f2) / f3. It is blank when f3 is zero or when any model has a negative
	/// nparams, which is how unfitted models are marked.
	/// </summary>
	internal static double NormedFitIndex(model m1, model m2, model m3)
	{
		double result;
		if (m1.nparams >= 0 && m2.nparams >= 0 && m3.nparams >= 0)
		{
			double f = m3.f;
			if (f == 0.0)
			{
				result = double.MinValue;
			}
			else
			{
				result = (m1.f - m2.f) / f;
			}
		}
		else
		{
			result = double.MinValue;
		}
		return result;
	}

	/// <summary>
	/// Returns (f1 - f2) / (f3 - df2), using the second model's df. It is blank when that
	/// denominator is zero or when any nparams is negative.
	/// </summary>
	internal static double IncrementalFitIndex(model m1, model m2, model m3)
	{
		double result;
		if (m1.nparams >= 0 && m2.nparams >= 0 && m3.nparams >= 0)
		{
			double df2 = (double)m2.ndf;
			double f = m3.f;
			if (f == df2)
			{
				result = double.MinValue;
			}
			else
			{
				result = (m1.f - m2.f) / (f - df2);
			}
		}
		else
		{
			result = double.MinValue;
		}
		return result;
	}

	/// <summary>
	/// Decides whether every pair in set 1 is forced by the pairs in set 2. Set 1 is appended after
	/// set 2 in xtrain2, so xtrain2 needs room for both sets. Each pair (from, to) of set 2, in
	/// order, then rewrites every later occurrence of from as to, and set 1 holds if each of its
	/// appended pairs ends up equal. For example, set 2 = (3,5),(5,7) and set 1 = (3,7): the
	/// appended pair becomes (5,7) and then (7,7), so the result is 1.
	/// </summary>
	internal static unsafe int ConstraintsAreImplied(int* xtrain1, int ntrain1, int* xtrain2, int ntrain2)
	{
		if (ntrain1 == 0)
		{
			return 1;
		}
		// The byte count is ntrain1 << 3 because each pair is two 4-byte ints.
		memmove(xtrain2 + ntrain2 * 2, xtrain1, (uint)(ntrain1 << 3));
		int position = 0;
		int total;
		if (0 < ntrain2)
		{
			total = ntrain2 + ntrain1;
			int remaining = ntrain2;
			do
			{
				int from = xtrain2[position];
				position++;
				int to = xtrain2[position];
				position++;
				int index = position;
				while (index < total + total)
				{
					if (xtrain2[index] == from)
					{
						xtrain2[index] = to;
					}
					index++;
				}
				remaining--;
			}
			while ((uint)remaining > 0u);
		}
		int pairIndex = ntrain2;
		total = ntrain2 + ntrain1;
		while (pairIndex < total)
		{
			if (xtrain2[pairIndex * 2] != xtrain2[pairIndex * 2 + 1])
			{
				return 0;
			}
			pairIndex++;
		}
		return 1;
	}

	/// <summary>
	/// For each assumed model, and for each other model with fewer parameters whose constraints
	/// make the assumed model's constraints hold, prints a row giving the differences in DF and
	/// CMIN, a p value and four indices. The null model serves as the baseline for every index. The
	/// null and saturated models are never compared.
	/// </summary>
	internal static unsafe void PrintNestedModelComparisons(model null_model, model saturated_model, CEngine ce)
	{
		CXMLPackager3 packager = ce.xo.packager;
		XmlElement tableNode = null;
		XmlElement sectionNode = null;
		int maxPairs = 0;
		model nextModel = ce.first_model;
		model next_model;
		if (nextModel != null)
		{
			do
			{
				next_model = nextModel.next;
				nextModel = next_model;
			}
			while (next_model != null);
		}
		next_model = ce.first_model;
		if (next_model != null)
		{
			do
			{
				int count = CountEqualityConstraints(next_model);
				maxPairs = ((maxPairs <= count) ? count : maxPairs);
				next_model = next_model.next;
			}
			while (next_model != null);
		}
		// pairs1 holds up to maxPairs pairs. pairs2 is twice as large because
		// ConstraintsAreImplied appends the first set after the second.
		int* pairs1 = (int*)malloc((uint)(maxPairs << 3));
		int* pairs2 = (int*)malloc((uint)(maxPairs * 16));
		int npairs1;
		int tableStarted;
		model assumed;
		int sectionStarted = 0;
		assumed = ce.first_model;
		if (assumed != null)
		{
			do
			{
				if (assumed != null_model && assumed != saturated_model)
				{
					int* end1 = CollectEqualityPairs(assumed, pairs1);
					npairs1 = (int)((end1 - pairs1) / 2);
					tableStarted = 0;
					model other = ce.first_model;
					if (other != null)
					{
						do
						{
							if (other != null_model && other != saturated_model && other != assumed)
							{
								int nparams = assumed.nparams - other.nparams;
								if (nparams > 0)
								{
									int* end2 = CollectEqualityPairs(other, pairs2);
									int npairs2 = (int)((end2 - pairs2) / 2);
									if (npairs2 > 0 && ConstraintsAreImplied(pairs1, npairs1, pairs2, npairs2) != 0)
									{
										// The section is created on the first comparison found and
										// is shared by every table. Each assumed model gets its
										// own table, created lazily, so models with no nested
										// comparison print nothing.
										if (sectionStarted == 0)
										{
											sectionNode = packager.StartSection(ce.xo.Xml_GetRootNode(), "", rr.xr("56_Model Comparison"), rr.xr("57_Nested Model Comparisons"), 960);
											sectionStarted = 1;
										}
										if (tableStarted == 0)
										{
											tableNode = packager.LittleStartTable(sectionNode, 8, su.Macro(rr.xr("698_Assuming model %1 to be correct:"), assumed.name), "same", 0);
											XmlElement rowNode = packager.StartRow(tableNode, "");
											packager.SprintLeftClass(rowNode, rr.xr("695_Model"), 0, "B1");
											packager.SprintClass(rowNode, rr.xr("904_DF"), 0, "B2");
											packager.SprintClass(rowNode, "CMIN", 0, "B2");
											packager.SprintClass(rowNode, rr.xr("351_P"), 0, "B2");
											XmlElement nfiNode = packager.SprintClass(rowNode, "NFI", 0, "B2");
											packager.AddPiece(nfiNode, "br", "Delta-1", 0);
											XmlElement ifiNode = packager.SprintClass(rowNode, "IFI", 0, "B2");
											packager.AddPiece(ifiNode, "br", "Delta-2", 0);
											XmlElement rfiNode = packager.SprintClass(rowNode, "RFI", 0, "B2");
											packager.AddPiece(rfiNode, "br", "rho-1", 0);
											XmlElement tliNode = packager.SprintClass(rowNode, "TLI", 0, "B2");
											packager.AddPiece(tliNode, "br", "rho2", 0);
											tableStarted = 1;
										}
										XmlElement row = packager.StartRow(tableNode, "");
										packager.SprintLeftClass(row, other.name, 0, "B3");
										packager.IPrint(row, nparams, 0);
										// other has fewer parameters than assumed, so its f is
										// expected to be higher; the row shows that difference
										// against the parameter-count difference.
										double x = other.f - assumed.f;
										dout93(row, x, packager);
										// When the fit type has no chi-square, the p cell is
										// printed blank through the double.MinValue marker.
										if (CanComputePValues(ce) != 0)
										{
											dout93(row, chi(x, (double)nparams), packager);
										}
										else
										{
											dout93(row, double.MinValue, packager);
										}
										dout93(row, NormedFitIndex(other, assumed, null_model), packager);
										dout93(row, IncrementalFitIndex(other, assumed, null_model), packager);
										dout93(row, RelativeFitIndex(other, assumed, null_model), packager);
										dout93(row, TuckerLewisIndex(other, assumed, null_model), packager);
									}
								}
							}
							other = other.next;
						}
						while (other != null);
					}
				}
				assumed = assumed.next;
			}
			while (assumed != null);
		}
		free(pairs2);
		free(pairs1);
	}

	/// <summary>
	/// Unlinks every model whose nparams is -1. previous moves forward only past models that are
	/// kept, so runs of removed models next to each other are all skipped.
	/// </summary>
	internal static void RemoveUnfittedModels(CEngine ce)
	{
		model nextModel = ce.first_model;
		model next;
		if (nextModel != null)
		{
			model previous = null;
			do
			{
				next = nextModel.next;
				if (nextModel.nparams == -1)
				{
					if (previous != null)
					{
						previous.next = nextModel.next;
					}
					else
					{
						ce.first_model = nextModel.next;
					}
				}
				else
				{
					previous = nextModel;
				}
				nextModel = next;
			}
			while (next != null);
		}
	}

	/// <summary>
	/// Gives each level with a positive nqsize a 1-based start offset into one combined store of
	/// square blocks of nxsize squared entries; any other level gets 0. For example, nxsize values
	/// 3, 2 and 2, where the second level's nqsize is 0, give starts 1, 0 and 10, a total of 13 and
	/// a largest block of 9. The engine maxima only ever grow.
	/// </summary>
	internal static unsafe void ComputeBlockSizes(int nlevel, int* nblow_L, int* nxsize_L, int* nqsize_L, CEngine ce)
	{
		int total = 0;
		int largest = 0;
		for (int level = 0; level < nlevel; level++)
		{
			if (nqsize_L[level] > 0)
			{
				nblow_L[level] = total + 1;
				int size = nxsize_L[level] * nxsize_L[level];
				total = size + total;
				largest = Math.Max(largest, size);
			}
			else
			{
				nblow_L[level] = 0;
			}
		}
		ce.kbcom_nbmax = Math.Max(ce.kbcom_nbmax, total);
		ce.kbcom_nbmax1 = Math.Max(ce.kbcom_nbmax1, largest);
	}

	internal static void SummarizeGroupVariables(CEngine ce)
	{
		group_record nextGroup = ce.first_group;
		if (nextGroup != null)
		{
			do
			{
				summarize_variable_names(ref nextGroup.longest_vname_length, ref nextGroup.indac, ref nextGroup.VariableVector, nextGroup.nv);
				nextGroup = nextGroup.next;
			}
			while (nextGroup != null);
		}
	}

	/// <summary>
	/// Fails when the group is null, or when the matrix has neither a row map nor a column map.
	/// Either failure records its reason on the engine before the error is rethrown to the caller.
	/// </summary>
	internal static unsafe CArchivedMatrix GetArchivedMatrix(group_record g, int MatrixNumber, CEngine ce)
	{
		CArchivedMatrix result;
		try
		{
			if (g == null)
			{
				throw new QError(2, rr.xr("718_There is no such group."), ce.xo);
			}
			CArchivedMatrix matrix = g.archiver.mx(MatrixNumber);
			if (matrix.m_RowMap == null && matrix.m_ColumnMap == null)
			{
				throw new QError(2, rr.xr("719_This matrix is not available. Be sure to use the NeedEstimates method."), ce.xo);
			}
			result = matrix;
		}
		catch (QError ex)
		{
			ce.SetQErrorDescription(ex.ShowReason);
			throw;
		}
		return result;
	}

	/// <summary>
	/// Without moments, copies the nv(nv+1)/2 packed entries unchanged and sets the means to zero;
	/// for nv = 3 that is 6 entries. Returns 0 on success, or the value from UsualCatch when a
	/// QError is raised.
	/// </summary>
	internal static unsafe int MomentsToCovariances(int needmo, int nv, double* RawMoments, double* Covariances, double* Means, CEngine ce)
	{
		try
		{
			if (needmo != 0)
			{
				mom_to_covmean(nv, RawMoments, Means, Covariances);
			}
			else
			{
				int index = 0;
				while (index < (nv + 1) * nv / 2)
				{
					Covariances[index] = RawMoments[index];
					index = index + 1;
				}
				index = 0;
				while (index < nv)
				{
					Means[index] = 0.0;
					index = index + 1;
				}
			}
			return 0;
		}
		catch (QError ex)
		{
			return ce.UsualCatch(ex);
		}
	}

	/// <summary>
	/// Clears gPhysicalPrint for the duration and sets it again at the end. The resou and summa
	/// steps run only when ind is below 21, and infout runs only when the fit type has a chi-square
	/// and glo_ModelIsIdentified is zero.
	/// </summary>
	internal static unsafe void PrintFitSummary(int ind, double f, model m, double* theta_L, CEngine.F_PassValueDelegate passValue, CEngine ce)
	{
		gPhysicalPrint = false;
		if (ind < 21)
		{
			resou(f, m, 1, ce);
		}
		set_parnam_user(false, ce);
		if (ind < 21)
		{
			summa(theta_L, m, true, ref ce.MostRecentModel_AdmissResult, ref ce.MostRecentModel_StabilityResult, passValue, ce);
		}
		bool hasChiSquare;
		switch (ce.glo_kftype)
		{
		case 0:
		case 1:
		case 4:
			hasChiSquare = true;
			break;
		default:
			hasChiSquare = kf_adf_wls(ce) != 0;
			break;
		}
		if (hasChiSquare && ce.glo_ModelIsIdentified == 0)
		{
			infout(ce.glo_ntheta, theta_L, ce);
		}
		gPhysicalPrint = true;
	}

	internal static unsafe void FreeFitWorkspace(CEngine ce)
	{
		free(ce.fw_bwork_L);
		free(ce.fw_bbb_L);
		free(ce.fw_zscal_L);
		free(ce.fw_zb_L);
		free(ce.fw_za_L);
		free(ce.fw_w3_L);
		free(ce.fw_w2_L);
		free(ce.fw_w1_L);
		free(ce.fw_g_L);
	}

	/// <summary>
	/// Builds a new list with the same elements in the same order, so adding to or removing from
	/// one list leaves the other unchanged.
	/// </summary>
	internal static List<CParameter> CopyParameterVector(List<CParameter> oldParameterVector)
	{
		List<CParameter> list = new List<CParameter>();
		int index = 0;
		int count = oldParameterVector.Count;
		if (0 < count)
		{
			do
			{
				list.Add(oldParameterVector[index]);
				index = index + 1;
			}
			while (index < count);
		}
		return list;
	}

	/// <summary>
	/// Counts the nonnegative terms of the recurrence q_i = d_i - cut - e_i / q_(i-1), the
	/// Sturm-sequence count for a symmetric tridiagonal matrix whose squared off-diagonal entries
	/// are in offDiagonal. A zero term ends the current run, and the count restarts two positions
	/// further on from diagonal[index].
	/// </summary>
	internal static unsafe int naboveFunction(double* diagonal, double* offDiagonal, int n, double cut)
	{
		int index = 0;
		int count = 0;
		int last = n - 1;
		do
		{
			double q = diagonal[index] - cut;
			while (true)
			{
				if (q >= 0.0)
				{
					count = count + 1;
				}
				if (q == 0.0)
				{
					break;
				}
				index = index + 1;
				if (index > last)
				{
					return count;
				}
				q = diagonal[index] - cut - offDiagonal[index] / q;
			}
			index = index + 2;
		}
		while (index < n);
		return count;
	}

	/// <summary>
	/// Bisects [bot, top] at its midpoint. If fewer than k terms are counted at the midpoint, top
	/// moves down to it; otherwise bot moves up. For example, bot = 0, top = 8 and k = 1 test 4.
	/// Returns false when the moving bound already equals the midpoint, meaning the interval can no
	/// longer shrink.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool NarrowBound(int n, double* diagonal, double* offDiagonal, int k, double* bot, double* top)
	{
		double cut = (*bot + *top) * 0.5;
		bool result;
		if (naboveFunction(diagonal, offDiagonal, n, cut) < k)
		{
			int changed;
			if (*top != cut)
			{
				changed = 1;
			}
			else
			{
				changed = 0;
			}
			result = changed != 0;
			*top = cut;
		}
		else
		{
			int changed;
			if (*bot != cut)
			{
				changed = 1;
			}
			else
			{
				changed = 0;
			}
			result = changed != 0;
			*bot = cut;
		}
		return result;
	}

	/// <summary>
	/// Brackets two values by bisection: bot1/top1 with k = n and bot2/top2 with k = 1. It returns
	/// the ratio of their midpoints, or 0 when the k = n bracket cannot be shown to be positive.
	/// tolerance is 10 to the power -nsig, so nsig = 3 gives 0.001.
	/// </summary>
	internal static unsafe double condi(int n, double* diagonal, double* offDiagonal, double* bot1, double* top1, double* bot2, double* top2, int nsig)
	{
		double tolerance = 1.0;
		if (0 < nsig)
		{
			int remaining = nsig;
			do
			{
				tolerance = tolerance * 0.1;
				remaining = remaining - 1;
			}
			while ((uint)remaining > 0u);
		}
		// Pushes the k = n bracket above zero. It returns 0 if top1 is not positive, or if the
		// interval shrinks below 1e-30 while bot1 is still at or below zero.
		while (true)
		{
			double top = *top1;
			if (top <= 0.0)
			{
				return 0.0;
			}
			double bot = *bot1;
			if (!(bot <= 0.0))
			{
				break;
			}
			if (top - bot < 1E-30)
			{
				return 0.0;
			}
			if (!NarrowBound(n, diagonal, offDiagonal, n, bot1, top1))
			{
				break;
			}
		}
		// These three loops move the brackets apart: bot2 is raised to at least bot1, top1 is
		// lowered to at most top2, and both brackets are narrowed until top1 no longer exceeds
		// bot2. Each loop stops early once bisection cannot move a bound.
		while (*bot2 < *bot1)
		{
			if (!NarrowBound(n, diagonal, offDiagonal, 1, bot2, top2))
			{
				break;
			}
		}
		while (*top1 > *top2)
		{
			if (!NarrowBound(n, diagonal, offDiagonal, n, bot1, top1))
			{
				break;
			}
		}
		while (*top1 > *bot2)
		{
			bool largestChanged = NarrowBound(n, diagonal, offDiagonal, n, bot1, top1);
			bool smallestChanged = NarrowBound(n, diagonal, offDiagonal, 1, bot2, top2);
			if (!largestChanged && !smallestChanged)
			{
				break;
			}
		}
		double lowBot = *bot2;
		double highTop = *top1;
		double lowerRatio = lowBot / highTop;
		double lowTop = *top2;
		double highBot = *bot1;
		// Keeps narrowing whichever bracket is wider relative to its size until the ratio's upper
		// bound, top2/bot1, and lower bound, bot2/top1, agree to within tolerance.
		if (!((lowTop / highBot - lowerRatio) / lowerRatio < tolerance))
		{
			do
			{
				if ((highTop - highBot) / (highBot + highTop) > (lowTop - lowBot) / (lowTop + lowBot))
				{
					NarrowBound(n, diagonal, offDiagonal, n, bot1, top1);
				}
				else
				{
					NarrowBound(n, diagonal, offDiagonal, 1, bot2, top2);
				}
				lowBot = *bot2;
				highTop = *top1;
				lowerRatio = lowBot / highTop;
				lowTop = *top2;
				highBot = *bot1;
			}
			while (!((lowTop / highBot - lowerRatio) / lowerRatio < tolerance));
		}
		return (*bot2 + *top2) / (*bot1 + *top1);
	}
}
