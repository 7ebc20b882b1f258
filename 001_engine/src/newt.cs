/*
 * Numeric and bookkeeping routines for a CEngine. They cover helpers on symmetric matrices stored
 * as packed lower triangles (row by row, so element (i,j) with i>=j sits at i*(i-1)/2+j-1,
 * zero-based), a random nudge of a direction vector, and a run of fw_z that restores each group's
 * scov afterwards. They also build null and saturated models, write rows for a parameter table,
 * and help parsing with groups, names and settings. Most routines read or write the engine's
 * parallel got, igot and fgot arrays, or walk the group_record list from first_group through next.
 * Two pairs must run in order, each sharing one saved slot on the engine: newt_killspread_init
 * before newt_killspread_recover, and ArgumentsPart1 before ArgumentsPart2.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ClassLibrary1;
using PXMLPackager3;

internal partial class Module1
{
	/// <summary>
	/// Adds centered random noise to direction, scaled to 5% of the direction's root mean square,
	/// then rescales the vector so its mean square is 1. noise is n doubles of caller scratch that
	/// ends holding the centered draws. Example: direction (3,4) has rms sqrt(12.5)=3.54, so the
	/// noise gets rms 0.177, and the sum is rescaled until its squares total 2.
	/// </summary>
	internal static unsafe void jiggle(int n, double* direction, double* noise, CEngine ce)
	{
		int k;
		double noiseRms = default(double);
		double rms = 0.0;
		double sum = default(double);
		double* d = default(double*);
		int j = default(int);
		double remaining = default(double);
		int i = 0;
		if (n > 0)
		{
			do
			{
				double component = direction[i];
				rms = component * component + rms;
				i++;
			}
			while (i < n);
		}
		double count = n;
		rms = Math.Sqrt(rms / count);
		// A near-zero direction falls back to rms 1 so the noise still gets a usable size.
		if (rms < 1E-05)
		{
			rms = 1.0;
		}
		sum = 0.0;
		j = 0;
		if (n > 0)
		{
			do
			{
				// Each draw is g_sn_inverse of the engine's wichmanRNG, so the generator advances
				// n times per call.
				double draw = g_sn_inverse(ce.wichmanRNG);
				noise[j] = draw;
				sum = draw + sum;
				j++;
			}
			while (j < n);
		}
		sum /= count;
		noiseRms = 0.0;
		k = 0;
		if (n > 0)
		{
			do
			{
				// Subtracting the mean makes the draws sum to zero before their rms is taken.
				double centered = noise[k] - sum;
				noise[k] = centered;
				noiseRms = centered * centered + noiseRms;
				k++;
			}
			while (k < n);
		}
		noiseRms = Math.Sqrt(noiseRms / count);
		// If every draw was equal, the centered noise is all zero and direction is left as it was.
		if (noiseRms != 0.0)
		{
			double noiseScale = rms * 0.05 / noiseRms;
			sum = 0.0;
			if (n > 0)
			{
				d = direction;
				// noiseOffset is the byte distance between the arrays, so the one moving pointer d
				// reads noise[i] and updates direction[i]; remaining counts down as a double.
				long noiseOffset = (long)((byte*)noise - (byte*)direction);
				remaining = n;
				do
				{
					double jiggled = *(double*)((byte*)d + noiseOffset) * noiseScale + d[0];
					d[0] = jiggled;
					sum = jiggled * jiggled + sum;
					d += 1;
					remaining -= 1.0;
				}
				while (remaining > 0.0);
			}
			if (sum != 0.0)
			{
				// Multiplying by sqrt(n / sum of squares) brings the mean square of direction to
				// exactly 1.
				sum = Math.Sqrt(count / sum);
				k = 0;
				if (n > 0)
				{
					do
					{
						direction[k] = direction[k] * sum;
						k++;
					}
					while (k < n);
				}
			}
		}
	}

	/// <summary>
	/// When got[60] is set, copies every group's packed scov (nobsvm*(nobsvm+1)/2 values, e.g. 6
	/// for nobsvm 3) into one malloc buffer in list order; otherwise it does nothing. The first
	/// loop totals the size, the second copies.
	/// </summary>
	internal static unsafe void newt_killspread_init(CEngine ce)
	{
		if (ce.got[60] == 0)
		{
			return;
		}
		ce.newta_NBackedUpMoments = 0;
		group_record firstGroup = ce.first_group;
		group_record g = firstGroup;
		if (g != null)
		{
			int total = 0;
			do
			{
				int nobsvm = g.nobsvm;
				total = (nobsvm + 1) * nobsvm / 2 + total;
				ce.newta_NBackedUpMoments = total;
				g = g.next;
			}
			while (g != null);
		}
		ce.newta_BackedUpMoments = (double*)malloc((uint)(ce.newta_NBackedUpMoments * 8));
		int pos = 0;
		group_record source = firstGroup;
		if (source != null)
		{
			do
			{
				int nobsvm = source.nobsvm;
				int size = (nobsvm + 1) * nobsvm / 2;
				int i = 0;
				if (i < size)
				{
					do
					{
						ce.newta_BackedUpMoments[pos] = source.scov[i];
						pos++;
						i++;
					}
					while (i < size);
				}
				source = source.next;
			}
			while (source != null);
		}
	}

	/// <summary>
	/// Reverses newt_killspread_init: copies each block back into scov in the same group order,
	/// then frees the buffer. It relies on the list and every nobsvm being unchanged since init,
	/// and likewise does nothing unless got[60] is set.
	/// </summary>
	internal static unsafe void newt_killspread_recover(CEngine ce)
	{
		if (ce.got[60] == 0)
		{
			return;
		}
		int pos = 0;
		group_record target = ce.first_group;
		if (target != null)
		{
			do
			{
				int nobsvm = target.nobsvm;
				int size = (nobsvm + 1) * nobsvm / 2;
				int i = 0;
				if (i < size)
				{
					double* saved = ce.newta_BackedUpMoments + pos;
					// pos moves past this group's block so the next group reads its own values.
					pos = size + pos;
					do
					{
						target.scov[i] = saved[0];
						saved += 1;
						i++;
					}
					while (i < size);
				}
				target = target.next;
			}
			while (target != null);
		}
		free(ce.newta_BackedUpMoments);
	}

	/// <summary>
	/// Runs fw_z with the engine's fw_za_L, fw_zb_L and fw_zscal_L between backup and restore, so
	/// when got[60] is set any change fw_z makes to the groups' scov is undone afterwards.
	/// </summary>
	internal static unsafe void newt_killspread(int n, double* x_L, double* y_L, double* g_L, double* h_L, double* d_L, double* e_L, double* f, int* ind, int* iter, CEngine.F_PassValueDelegate passValue, CEngine ce)
	{
		newt_killspread_init(ce);
		fw_z(ce.fw_za_L, ce.fw_zb_L, ce.fw_zscal_L, n, x_L, y_L, g_L, h_L, d_L, e_L, f, ind, iter, passValue, ce);
		newt_killspread_recover(ce);
	}

	/// <summary>
	/// With glo_kftype nonzero and either got[48] clear or igot[48] above 1, runs newt_killspread
	/// twice: first with glo_kftype 0, got[48]=1, igot[48]=100 and slot 56 cleared, then with the
	/// saved settings. Both passes get the same x_L, y_L and other buffers. Every other case runs
	/// it once.
	/// </summary>
	internal static unsafe void newt_zenrara(int n, double* x_L, double* y_L, double* g_L, double* h_L, double* d_L, double* e_L, double* f, int* ind, int* iter, CEngine.F_PassValueDelegate passValue, CEngine ce)
	{
		if (ce.glo_kftype != 0)
		{
			int kftype = ce.glo_kftype;
			int iterationsGiven = ce.got[48];
			if (iterationsGiven == 0 || ce.igot[48] > 1)
			{
				int iterationLimit = ce.igot[48];
				int fisherGiven = ce.got[56];
				int fisherIterations = ce.igot[56];
				// These overrides hold only for the first pass; the five saved values are written
				// back before the second.
				ce.glo_kftype = 0;
				ce.got[48] = 1;
				ce.igot[48] = 100;
				ce.got[56] = 0;
				ce.igot[56] = 0;
				newt_killspread(n, x_L, y_L, g_L, h_L, d_L, e_L, f, ind, iter, passValue, ce);
				ce.glo_kftype = kftype;
				ce.got[48] = iterationsGiven;
				ce.igot[48] = iterationLimit;
				ce.got[56] = fisherGiven;
				ce.igot[56] = fisherIterations;
				newt_killspread(n, x_L, y_L, g_L, h_L, d_L, e_L, f, ind, iter, passValue, ce);
			}
			else
			{
				newt_killspread(n, x_L, y_L, g_L, h_L, d_L, e_L, f, ind, iter, passValue, ce);
			}
		}
		else
		{
			newt_killspread(n, x_L, y_L, g_L, h_L, d_L, e_L, f, ind, iter, passValue, ce);
		}
	}

	/// <summary>
	/// Sets d = -E*g for an n by n symmetric E held as a packed lower triangle. Entry (i,j) is read
	/// with row = max(i,j) and column = min(i,j); for n=3, (2,3) becomes row 3, column 2, index
	/// 3*2/2+2-1 = 4, the fifth packed element.
	/// </summary>
	internal static unsafe void svmult(int n, double* e_L, double* g_L, double* d_L)
	{
		int i = 1;
		if (1 <= n)
		{
			double* d = d_L;
			do
			{
				d[0] = 0.0;
				int j = 1;
				int row = default(int);
				int column = default(int);
				do
				{
					int bound = j;
					if (i > bound)
					{
						bound = i;
					}
					row = bound;
					bound = j;
					if (i < j)
					{
						bound = i;
					}
					column = bound;
					d[0] = d[0] - e_L[(row - 1) * row / 2 + column - 1] * g_L[j - 1];
					j++;
				}
				while (j <= n);
				i++;
				d += 1;
			}
			while (i <= n);
		}
	}

	/// <summary>
	/// Inverts the packed symmetric matrix x into y by n pivot sweeps, computing no determinant; z
	/// is n doubles of scratch and s keeps each variable's starting diagonal. A pivot whose ratio
	/// to that diagonal is below eps is rejected and counted in kbad. For [[a,b],[b,c]] the second
	/// ratio is (ac-b*b)/(ac), and with no rejection y ends as [c,-b,a]/(ac-b*b).
	/// </summary>
	internal static unsafe void ChsingNoDeterminant(int n, double* x_L, double* y_L, double* z_L, double eps, int* kbad, double* s_L)
	{
		// Shifting each pointer back by one lets the loops use 1-based indices.
		double* x = x_L - 1;
		double* y = y_L - 1;
		double* z = z_L - 1;
		double* s = s_L - 1;
		*kbad = 0;
		int m = (n + 1) * n / 2;
		for (int i = 1; i <= m; i++)
		{
			y[i] = x[i];
		}
		for (int i = 1; i <= n; i++)
		{
			double diag = y[(i + 1) * i / 2];
			s[i] = diag;
			// A non-positive diagonal is replaced by 1 so the pivot ratio never divides by it.
			if (diag <= 0.0)
			{
				s[i] = 1.0;
			}
		}
		int g = n + 1;
		for (int k = 1; k <= n; k++, g--)
		{
			double f = y[1];
			if (f / s[k] < eps)
			{
				(*kbad)++;
				f = 0.0;
			}
			else
			{
				f = 1.0 / f;
			}
			// rowStart runs 1, 2, 4, 7, ..., the packed index of (j,1), so z receives the current
			// first column.
			int rowStart = 1;
			for (int j = 1; j <= n; j++)
			{
				rowStart = j + rowStart - 1;
				z[j] = y[rowStart];
			}
			int c = 1;
			int e = 0;
			// Rejected pivot: z is zeroed up to g-1 and rescaled by sqrt(s[k]/s[i-g+1]) beyond, an
			// entry of the shifted block survives only where both its z values are below eps, and
			// with f at 0 the row and column written below are zero.
			if (f == 0.0)
			{
				for (int v = 1; v <= g - 1; v++)
				{
					z[v] = 0.0;
				}
				for (int i = g; i <= n; i++)
				{
					z[i] = Math.Sqrt(s[k] / s[i - g + 1]) * Math.Abs(z[i]);
				}
				for (int a = 2; a <= n; a++)
				{
					c++;
					for (int t = 2; t <= a; t++)
					{
						e++;
						c++;
						y[e] = 0.0;
						if (z[a] < eps && z[t] < eps)
						{
							y[e] = y[c];
						}
					}
				}
			}
			else
			{
				// Accepted pivot: the remaining block shifts up and left by one while the pivot's
				// outer product is removed, one elimination step.
				for (int a = 2; a <= n; a++)
				{
					c++;
					for (int t = 2; t <= a; t++)
					{
						e++;
						c++;
						y[e] = y[c] - z[t] * (z[a] * f);
					}
				}
			}
			// The pivot's row and diagonal move to the last position, so after n sweeps every
			// variable is back in its own place.
			for (int r = 2; r <= n; r++)
			{
				y[e + r - 1] = -(z[r] * f);
			}
			y[m] = -f;
		}
		// The sweeps build the negative inverse; this sign flip gives the inverse.
		for (int i = 1; i <= m; i++)
		{
			y[i] = -y[i];
		}
	}

	/// <summary>
	/// Returns trace(A*B) for two packed symmetric matrices, the sum of a_ij*b_ij over all i,j. The
	/// packed sum holds each off-diagonal pair once, so it is doubled, and the diagonal, doubled
	/// with it, is subtracted once. For n=2: a11*b11 + 2*a21*b21 + a22*b22.
	/// </summary>
	internal static unsafe double tr2(double* a_L, double* b_L, int n)
	{
		double diagonalSum = default(double);
		double product = default(double);
		double sum = 0.0;
		int rowStart = 0;
		int row = 1;
		if (1 <= n)
		{
			double* a = default(double*);
			long bOffset = default(long);
			int remaining = default(int);
			do
			{
				if (1 <= row)
				{
					a = a_L + rowStart - 1;
					bOffset = (long)((byte*)b_L - (byte*)a_L);
					remaining = row;
					rowStart += row;
					do
					{
						a += 1;
						product = *(double*)((byte*)a + bOffset) * a[0];
						sum = product + sum;
						remaining--;
					}
					while (remaining > 0);
				}
				// After a row's inner loop, product holds its last term, the diagonal a_ii*b_ii.
				diagonalSum = product + diagonalSum;
				row++;
			}
			while (row <= n);
		}
		return sum + sum - diagonalSum;
	}

	/// <summary>
	/// Copies the first nobsvm entries of indob1 into indobs, counted with the old nobsvm, then
	/// swaps the values of nobsvm and nobsv1.
	/// </summary>
	internal static unsafe void unhide(int* indobs_L, int* indob1_L, ref int nobsvm, int* nobsv1)
	{
		int i = 1;
		if (1 <= nobsvm)
		{
			int* target = indobs_L;
			long sourceOffset = (long)((byte*)indob1_L - (byte*)indobs_L);
			do
			{
				target[0] = *(int*)((byte*)target + sourceOffset);
				i++;
				target += 1;
			}
			while (i <= nobsvm);
		}
		int previous = nobsvm;
		nobsvm = *nobsv1;
		*nobsv1 = previous;
	}

	/// <summary>
	/// The factor saturate passes to fit_measures for group G. With got[58] set it is
	/// (nsize-1)/(glo_nstot-glo_ngroup), else nsize/glo_nstot; nsize 100, glo_nstot 150 and two
	/// groups give 99/148 or 100/150.
	/// </summary>
	internal static double gfactfun(group_record G, CEngine ce)
	{
		if (ce.got[58] != 0)
		{
			return (double)(G.nsize - 1) / (double)(ce.glo_nstot - ce.glo_ngroup);
		}
		return (double)G.nsize / (double)ce.glo_nstot;
	}

	/// <summary>
	/// Copies the n diagonal elements of packed s into diagonal and returns (n + sum of their
	/// logs)/2; nparams becomes n-1 when needmo is nonzero, else n.
	/// </summary>
	internal static unsafe double VgaussianNoMeanStructure(int n, double* s, int* nparams, double* diagonal, int needmo)
	{
		double sum = 0.0;
		double* element = s;
		if (0 < n)
		{
			// element advances 2, 3, 4, ... doubles, landing on packed indices 0, 2, 5, 9, the
			// diagonal; shifted indexed by step/8, starting at 2, writes diagonal[0], diagonal[1],
			// ... in turn.
			int step = 16;
			double* shifted = diagonal - 2;
			int remaining = n;
			do
			{
				double variance = element[0];
				sum = Math.Log(variance) + sum;
				shifted[(uint)step / 8u] = variance;
				element = (double*)((byte*)element + step);
				step += 8;
				remaining--;
			}
			while (remaining > 0);
		}
		if (needmo != 0)
		{
			nparams[0] = n - 1;
		}
		else
		{
			nparams[0] = n;
		}
		return ((double)n + sum) * 0.5;
	}

	/// <summary>
	/// Nonzero needmo goes to VgaussianLogLikelihood; zero uses the no-mean version.
	/// </summary>
	internal static unsafe double VgaussianWithMeanstructure(int n, double* s, int* nparams, double* diagonal, int needmo)
	{
		if (needmo != 0)
		{
			return VgaussianLogLikelihood(n, s, nparams, diagonal, needmo);
		}
		return VgaussianNoMeanStructure(n, s, nparams, diagonal, 0);
	}

	internal static unsafe void VindependenceNoMeanStructure(int nobsvm, int* nparams, double* diagonal)
	{
		for (int i = 0; i < nobsvm; i++)
		{
			diagonal[i] = 0.0;
		}
		nparams[0] = 0;
	}

	/// <summary>
	/// Copies the diagonal of packed s out with the same stepping as VgaussianNoMeanStructure,
	/// without logs, and sets nparams to n; dummy and ce give it the shape null_model takes.
	/// </summary>
	internal static unsafe void VautoregressiveNoMeanStructure(int n, double* s, int* nparams, double* diagonal, double* dummy, CEngine ce)
	{
		double* element = s;
		if (0 < n)
		{
			int step = 16;
			double* shifted = diagonal - 2;
			int remaining = n;
			do
			{
				shifted[(uint)step / 8u] = element[0];
				element = (double*)((byte*)element + step);
				step += 8;
				remaining--;
			}
			while (remaining > 0);
		}
		nparams[0] = n;
	}

	/// <summary>
	/// Same body as VautoregressiveNoMeanStructure.
	/// </summary>
	internal static unsafe void VuncorrelatedNoMeanStructure(int n, double* s, int* nparams, double* diagonal, double* dummy, CEngine ce)
	{
		double* element = s;
		if (0 < n)
		{
			int step = 16;
			double* shifted = diagonal - 2;
			int remaining = n;
			do
			{
				shifted[(uint)step / 8u] = element[0];
				element = (double*)((byte*)element + step);
				step += 8;
				remaining--;
			}
			while (remaining > 0);
		}
		nparams[0] = n;
	}

	internal static unsafe void VzeroNoMeanStructure(int n, double* s, int* nparams, double* diagonal, double* dummy, CEngine ce)
	{
		for (int i = 0; i < n; i++)
		{
			diagonal[i] = 0.0;
		}
		nparams[0] = 0;
	}

	/// <summary>
	/// Builds the baseline model for glo_kftype, or null when got[60] is set. diagonal and sigma
	/// are scratch sized for the largest nobsvm, shared by each call and freed before returning.
	/// For kftype 2, 3 and 4 a second model from VzeroNoMeanStructure is built but not returned;
	/// kftype 1 and unlisted values return null.
	/// </summary>
	internal static unsafe model null_models(CEngine ce)
	{
		if (ce.got[60] != 0)
		{
			return null;
		}
		int maxNobsvm = 0;
		group_record g = ce.first_group;
		if (g != null)
		{
			do
			{
				int nobsvm = g.nobsvm;
				maxNobsvm = ((maxNobsvm > nobsvm) ? maxNobsvm : nobsvm);
				g = g.next;
			}
			while (g != null);
		}
		double* diagonal = (double*)malloc((uint)(maxNobsvm * 8));
		double* sigma = (double*)malloc((uint)((maxNobsvm + 1) * maxNobsvm / 2 * 8));
		model result = default(model);
		switch (ce.glo_kftype)
		{
		case 0:
		{
			result = fit_null_model(0, ClassLibrary1.rr.xr("727_Independence model"), diagonal, sigma, ce);
			break;
		}
		case 2:
		{
			result = null_model(ClassLibrary1.rr.xr("727_Independence model"), &VuncorrelatedNoMeanStructure, diagonal, sigma, ce);
			null_model(ClassLibrary1.rr.xr("728_Zero model"), &VzeroNoMeanStructure, diagonal, sigma, ce);
			break;
		}
		case 3:
		{
			result = null_model(ClassLibrary1.rr.xr("727_Independence model"), &VautoregressiveNoMeanStructure, diagonal, sigma, ce);
			null_model(ClassLibrary1.rr.xr("728_Zero model"), &VzeroNoMeanStructure, diagonal, sigma, ce);
			break;
		}
		case 4:
		{
			result = null_model(ClassLibrary1.rr.xr("727_Independence model"), &VgaussianNullNoMeanStructure, diagonal, sigma, ce);
			null_model(ClassLibrary1.rr.xr("728_Zero model"), &VzeroNoMeanStructure, diagonal, sigma, ce);
			break;
		}
		case 6:
		case 5:
		{
			result = null_model(ClassLibrary1.rr.xr("727_Independence model"), &VgaussianNullWithMeanstructure, diagonal, sigma, ce);
			break;
		}
		case 1:
			break;
		}
		free(sigma);
		free(diagonal);
		return result;
	}

	/// <summary>
	/// Builds the saturated model, or null when got[60] is set: for each group fit_measures gets
	/// g.scov in both moment slots, between the add-in pre and post calls, then f, ndf and
	/// probability are fixed and nparams is glo_ndfm.
	/// </summary>
	internal static unsafe model saturate(string stringModelName, CEngine ce)
	{
		if (ce.got[60] != 0)
		{
			return null;
		}
		model m = model_create(stringModelName, ce);
		FitMakeAllPreCallsToAddin(m.AddinFitMeasures);
		group_record g = ce.first_group;
		if (g != null)
		{
			do
			{
				SetExportCurrentGroup(g, ce);
				fit_measures(m, g.weight, g.scov, g.scov, g.nobsvm, gfactfun(g, ce), ce);
				g = g.next;
			}
			while (g != null);
		}
		FitMakeAllPostCallsToAddin(m.AddinFitMeasures);
		m.f = 0.0;
		m.nparams = ce.glo_ndfm;
		m.ndf = 0;
		m.probability = -1.0;
		return m;
	}

	/// <summary>
	/// Returns 1 when sname begins with '%' (character 37), else 0; pathcov treats such a variable
	/// as a constant.
	/// </summary>
	internal static int varconst(ZenraraVariable v)
	{
		if (v.sname()[0] != 37)
		{
			return 0;
		}
		return 1;
	}

	/// <summary>
	/// Adds a table row for each path and covariance whose parameter number equals ith. Each list
	/// is parallel int arrays of 1-based vname_L indices, with ithp_L and ithc_L giving parameter
	/// numbers. A path from a constant is Mean for role 1 or 4, else Icept; other paths are Regr. A
	/// covariance of a variable with itself is Var, else Cov.
	/// </summary>
	internal static unsafe void pathcov(XmlElement TableBodyNode, string groupname, int ith, int npath, int* ipathl_L, int* ipathr_L, int* ithp_L, int ncov, int* icovl_L, int* icovr_L, int* ithc_L, List<ZenraraVariable> vname_L, int longn, CEngine ce)
	{
		XmlOutputter xo = ce.xo;
		CXMLPackager3 packager = xo.packager;
		if (0 < npath)
		{
			int* pathLeft = ipathl_L;
			// Byte offsets divided by 4, the size of an int, reach the matching entries of ithp_L
			// and ipathr_L from the one moving pointer.
			long ithpOffset = (long)((byte*)ithp_L - (byte*)ipathl_L);
			long pathRightOffset = (long)((byte*)ipathr_L - (byte*)ipathl_L);
			int remainingPaths = npath;
			do
			{
				if (pathLeft[ithpOffset / 4] == ith)
				{
					XmlElement row = packager.StartRow(TableBodyNode, "");
					packager.IPrint(row, ith, 0);
					ZenraraVariable leftVariable = vname_L[pathLeft[0] - 1];
					ZenraraVariable rightVariable = vname_L[pathLeft[pathRightOffset / 4] - 1];
					if (varconst(rightVariable) != 0)
					{
						pictur(row, 32, leftVariable, leftVariable, 3, longn, xo);
						switch (leftVariable.role())
						{
						case 1:
						case 4:
							packager.SprintLeft(row, "Mean", 0);
							break;
						default:
							packager.SprintLeft(row, "Icept", 0);
							break;
						}
					}
					else
					{
						pictur(row, 32, leftVariable, rightVariable, 1, longn, xo);
						packager.SprintLeft(row, "Regr", 0);
					}
					packager.SprintLeft(row, parnamString(ith, ce), 0);
					packager.SprintLeft(row, groupname, 0);
				}
				pathLeft += 1;
				remainingPaths--;
			}
			while (remainingPaths > 0);
		}
		if (0 >= ncov)
		{
			return;
		}
		int* covLeft = icovl_L;
		long ithcOffset = (long)((byte*)ithc_L - (byte*)icovl_L);
		long covRightOffset = (long)((byte*)icovr_L - (byte*)icovl_L);
		int remainingCovs = ncov;
		do
		{
			if (covLeft[ithcOffset / 4] == ith)
			{
				XmlElement row = packager.StartRow(TableBodyNode, "");
				packager.IPrint(row, ith, 0);
				ZenraraVariable leftVariable = vname_L[covLeft[0] - 1];
				ZenraraVariable rightVariable = vname_L[covLeft[covRightOffset / 4] - 1];
				if (covLeft[0] == covLeft[covRightOffset / 4])
				{
					pictur(row, 32, leftVariable, rightVariable, 3, longn, xo);
					packager.SprintLeft(row, "Var", 0);
				}
				else
				{
					pictur(row, 32, leftVariable, rightVariable, 2, longn, xo);
					packager.SprintLeft(row, "Cov", 0);
				}
				packager.SprintLeft(row, parnamString(ith, ce), 0);
				packager.SprintLeft(row, groupname, 0);
			}
			covLeft += 1;
			remainingCovs--;
		}
		while (remainingCovs > 0);
	}

	internal static unsafe char* wcsstr(char* _Str, char* _SubStr)
	{
		return crt_wcsstr(_Str, _SubStr);
	}

	internal static unsafe void istextEmptyCheck(char* s, XmlOutputter xo)
	{
		char* end = s;
		if (*s != 0)
		{
			do
			{
				end++;
			}
			while (*end != 0);
		}
		if (end - s != 0)
		{
			return;
		}
		throw new QError(1, ClassLibrary1.rr.xr("748_You must supply a non-empty string when you use this method."), xo);
	}

	/// <summary>
	/// Saves got, igot and fgot at DollarCommandIndex into one slot on the engine, marks the
	/// setting given with 0 and 0.0, and returns 0. A second call before ArgumentsPart2 overwrites
	/// the slot.
	/// </summary>
	internal static int ArgumentsPart1(int DollarCommandIndex, CEngine ce)
	{
		ce.Arguments0_KeepDollarCommandIndex = DollarCommandIndex;
		ce.Arguments0_KeepGot = ce.got[DollarCommandIndex];
		ce.Arguments0_KeepIgot = ce.igot[DollarCommandIndex];
		ce.Arguments0_KeepFgot = ce.fgot[DollarCommandIndex];
		ce.got[DollarCommandIndex] = 1;
		ce.igot[DollarCommandIndex] = 0;
		ce.fgot[DollarCommandIndex] = 0.0;
		return 0;
	}

	/// <summary>
	/// Restores the three values saved by the latest ArgumentsPart1.
	/// </summary>
	internal static void ArgumentsPart2(CEngine ce)
	{
		ce.got[ce.Arguments0_KeepDollarCommandIndex] = ce.Arguments0_KeepGot;
		ce.igot[ce.Arguments0_KeepDollarCommandIndex] = ce.Arguments0_KeepIgot;
		ce.fgot[ce.Arguments0_KeepDollarCommandIndex] = ce.Arguments0_KeepFgot;
	}

	internal static unsafe void alphan(int* itype, double* farg, char* x)
	{
		char* end = x;
		if (*x != 0)
		{
			do
			{
				end++;
			}
			while (*end != 0);
		}
		alphan_current_locale(x, farg, itype, (int)(end - x));
	}

	/// <summary>
	/// Empty x gives key 0 and farg 0. A trailing '?' (character 63) is cut by writing a zero into
	/// the caller's buffer, and a key of 2 becomes 3 only when no '?' was present.
	/// </summary>
	internal static unsafe void alphan2(int* key, double* farg, char* x)
	{
		if (*x == 0)
		{
			key[0] = 0;
			farg[0] = 0.0;
			return;
		}
		char* end = x;
		do
		{
			end++;
		}
		while (*end != 0);
		int last = (int)(end - x) - 1;
		int endsWithQuestionMark;
		if (x[last] == 63)
		{
			endsWithQuestionMark = 1;
			x[last] = '\0';
		}
		else
		{
			endsWithQuestionMark = 0;
		}
		alphan(key, farg, x);
		if (key[0] == 2 && endsWithQuestionMark == 0)
		{
			key[0] = 3;
		}
	}

	/// <summary>
	/// Clears got[82] and got[83] with a note when got[49] is set and igot[49] is not 1, and clears
	/// got[42] with a note when glo_kftype is 6.
	/// </summary>
	internal static void aflag(CEngine ce)
	{
		if (ce.got[49] != 0 && ce.igot[49] != 1 && (ce.got[82] != 0 || ce.got[83] != 0))
		{
			ce.got[82] = 0;
			ce.got[83] = 0;
			ce.xo.GlobalNote(ClassLibrary1.rr.xr("11391_Bootstrap confidence intervals are not reported because you specified a bootfactor value greater than 1."), 0);
		}
		if (ce.glo_kftype != 6)
		{
			return;
		}
		if (ce.got[42] != 0)
		{
			ce.got[42] = 0;
			ce.xo.GlobalNote(ClassLibrary1.rr.xr("744_You requested bootstrap sampling, but Zenrara does not allow bootstrapping together with WLS estimation."), 0);
		}
	}

	internal static int ArgumentInteger(int DollarCommandIndex, int x, CEngine ce)
	{
		int status = ArgumentsPart1(DollarCommandIndex, ce);
		if (status == 0)
		{
			ce.igot[DollarCommandIndex] = x;
			ce.fgot[DollarCommandIndex] = x;
		}
		return status;
	}

	/// <summary>
	/// Status becomes 1 for x of 0 or below and goes to ArgumentError with the positivity message:
	/// x=0 returns 1, x=5 returns 0.
	/// </summary>
	internal static int ArgumentPositiveInteger(int DollarCommandIndex, int x, CEngine ce)
	{
		int status = ArgumentInteger(DollarCommandIndex, x, ce);
		if (status < 1)
		{
			status = ((x > 0) ? status : 1);
		}
		ArgumentError(DollarCommandIndex, status, ClassLibrary1.rr.xr("746_Argument must be positive."), ce);
		return status;
	}

	/// <summary>
	/// As above but only negatives fail: x=-1 returns 1, x=0 returns 0.
	/// </summary>
	internal static int ArgumentNonNegativeInteger(int DollarCommandIndex, int x, CEngine ce)
	{
		int status = ArgumentInteger(DollarCommandIndex, x, ce);
		if (status < 1)
		{
			status = ((x >= 0) ? status : 1);
		}
		ArgumentError(DollarCommandIndex, status, ClassLibrary1.rr.xr("747_Argument must be non-negative."), ce);
		return status;
	}

	internal static int ArgumentDouble(int DollarCommandIndex, double x, CEngine ce)
	{
		int status = ArgumentsPart1(DollarCommandIndex, ce);
		if (status == 0)
		{
			// The cast truncates toward zero: 2.9 stores 2, -2.9 stores -2.
			ce.igot[DollarCommandIndex] = (int)x;
			ce.fgot[DollarCommandIndex] = x;
		}
		return status;
	}

	internal static int ArgumentString(int DollarCommandIndex, CEngine ce)
	{
		return ArgumentsPart1(DollarCommandIndex, ce);
	}

	/// <summary>
	/// Appends a group_record and makes it parse1_this_group, which must be the list's tail. Its
	/// index is 0-based, per-group parse counters and glo_gotac reset, and it gets a numbered name
	/// and output node before initgr.
	/// </summary>
	internal static void newgroup(CEngine ce)
	{
		ce.glo_ngroup++;
		if (ce.first_group == null)
		{
			group_record newGroup = new group_record();
			ce.first_group = newGroup;
			ce.parse1_this_group = newGroup;
		}
		else
		{
			ce.parse1_this_group.next = new group_record();
			ce.parse1_this_group = ce.parse1_this_group.next;
		}
		ce.parse1_this_group.next = null;
		ce.parse1_this_group.index = ce.glo_ngroup - 1;
		ce.parse1_nv = 0;
		ce.parse1_npath = 0;
		ce.parse1_ncov = 0;
		ce.parse1_nsamp = 0;
		ce.parse1_nobs = 0;
		ce.parse1_n_observedvariables = 0;
		ce.parse1_n_unobservedvariables = 0;
		ce.glo_gotac = 0;
		string groupName = (ce.parse1_this_group.name = ClassLibrary1.su.Macro(ClassLibrary1.rr.xr("123_Group Number %1"), ce.glo_ngroup));
		ce.xo.Xml_NewGroupNode(groupName, groupName);
		initgr(ce);
	}

	/// <summary>
	/// Copies y into x condensing spaces: leading, trailing and any beside a SpecialCh character
	/// are dropped, other runs kept. With SpecialCh ',', '  a ,  b  ' becomes 'a,b'. x needs room
	/// for y's length plus the terminator.
	/// </summary>
	internal static unsafe void conden(char* x, char* y, char* SpecialCh)
	{
		int outputLength = 0;
		char* end = y;
		if (*y != 0)
		{
			do
			{
				end++;
			}
			while (*end != 0);
		}
		int inputLength = (int)(end - y);
		int i = 0;
		if (i < inputLength)
		{
			do
			{
				if (wcschr(SpecialCh, y[i]) != null && outputLength > 0)
				{
					for (char* tail = x + outputLength - 1; *tail == 32; tail--)
					{
						outputLength--;
						if (outputLength <= 0)
						{
							break;
						}
					}
				}
				if (y[i] != 32 || (outputLength > 0 && wcschr(SpecialCh, x[outputLength - 1]) == null))
				{
					x[outputLength] = y[i];
					outputLength++;
				}
				i++;
			}
			while (i < inputLength);
			if (outputLength > 0)
			{
				for (char* tail = x + outputLength - 1; *tail == 32; tail--)
				{
					outputLength--;
					if (outputLength <= 0)
					{
						break;
					}
				}
			}
		}
		x[outputLength] = '\0';
	}

	/// <summary>
	/// Returns the validator's code and disposes the converter even if the validator throws.
	/// </summary>
	internal static unsafe int validVariableName(char* variableName, XmlOutputter xo)
	{
		AnyWidthString anyWidthString = new AnyWidthString(variableName, xo);
		try
		{
			return spssValidateVarname(anyWidthString.multi());
		}
		finally
		{
			anyWidthString.Dispose();
		}
	}

	/// <summary>
	/// Codes 1 to 6 each throw QError with their own message; code 3 selects case 2, too long. Any
	/// other code passes unless the name is empty.
	/// </summary>
	internal static unsafe void getVariableNameIfValid(char* variableName, XmlOutputter xo)
	{
		switch (validVariableName(variableName, xo) - 1)
		{
		case 0:
			throw new QError(2, su.Macro(ClassLibrary1.rr.xr("11349_The variable name '%1' is invalid because it begins with '#'."), uu.StringConvert(variableName)), 856, xo);
		case 1:
			throw new QError(2, su.Macro(ClassLibrary1.rr.xr("11350_The variable name '%1' is invalid because it begins with '$'."), uu.StringConvert(variableName)), 856, xo);
		case 2:
			throw new QError(2, su.Macro(ClassLibrary1.rr.xr("11351_The variable name '%1' is invalid because it is too long."), uu.StringConvert(variableName)), 856, xo);
		case 3:
			throw new QError(2, su.Macro(ClassLibrary1.rr.xr("11352_The variable name '%1' is invalid because it contains an invalid character."), uu.StringConvert(variableName)), 856, xo);
		case 4:
			throw new QError(2, su.Macro(ClassLibrary1.rr.xr("11353_The variable name '%1' is invalid because it is an SPSS reserved word."), uu.StringConvert(variableName)), 856, xo);
		case 5:
			throw new QError(2, su.Macro(ClassLibrary1.rr.xr("11354_The variable name '%1' is invalid because it begins with an invalid character."), uu.StringConvert(variableName)), 856, xo);
		default:
		{
			char* end = variableName;
			if (*variableName != 0)
			{
				do
				{
					end++;
				}
				while (*end != 0);
			}
			if (end - variableName == 0)
			{
				throw new QError(1, ClassLibrary1.rr.xr("749_An empty string cannot be used as a variable name."), xo);
			}
			break;
		}
		}
	}

	/// <summary>
	/// Returns the first group other than parse1_this_group whose name matches sGroupName ignoring
	/// case (ordinal), or null.
	/// </summary>
	internal static group_record findothergroup(string sGroupName, CEngine ce)
	{
		for (group_record g = ce.first_group; g != null; g = g.next)
		{
			if (g != ce.parse1_this_group && string.Equals(g.name, sGroupName, StringComparison.OrdinalIgnoreCase))
			{
				return g;
			}
		}
		return null;
	}
}
