/*
 * Lays out one group's bootstrap results as XML tables and matrices, and supplies the numeric
 * helpers used around the bootstrap. These helpers convert packed covariances to correlations,
 * split moments, sort covariance entries into covariances and variances, gather parameters and
 * submatrices, compute squared multiple correlations, standardize weights, split effects and scale
 * standard errors. Results arrive through an array of thing_to_bootstrap entries reached by fixed
 * offsets from one pointer, each entry carrying a count, values and several address fields. Many
 * helpers shift a pointer back by one so Fortran-style 1-based indices can be used directly.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PXMLPackager3;
//       Program boot_main
//     ***************************************************
//      MAIN SUBROUTINE FOR ZENRARA BOOSTRAPPING AND POSTERIOR PREDICTIVE DISTRIBUTION ANALYSIS
//     ***************************************************
internal partial class Module1
{
	/// <summary>
	/// Writes one group's bootstrap bounds in a fixed order. Scalar tables come first, each opened
	/// with StartTableH, given a header by boot_bounds_header and filled one row per estimate. Then
	/// come the matrix sections through PrintBootstrapBounds, and last the user estimand matrices.
	/// Each kind of estimate is read from the ttboots entry at a fixed offset, with the position
	/// inside that entry passed as the row index.
	/// </summary>
	internal unsafe static void PrintGroupBootstrapBounds(XmlElement SectionNode, bool BiasCorrected, group_record ThisGroup, int groupNumber1, int ConfidenceIntervalType, int nrep, int mp, int mm, int mac, int mc, int mv, int msmc, int me, int mf, int mu, int mo, thing_to_bootstrap* ttboots, int* lp_L, int* lm_L, int* lac_L, int* lc_L, int* lv_L, int* lsmc_L, int* le_L, int* lf_L, int* lu_L, int* lo_L, int* lmumo_L, int* ipathl_L, int* ipathr_L, int* icovl_L, int* icovr_L, ref List<ZenraraVariable> vnam_L, int longn, CEngine.FBootUserCallBack_EstimandLabelDelegate BootUserCallBack_EstimandLabel, CEngine ce)
	{
		int j;
		//      BootstrapMeaningfulNumbers for individual  group ...
		int j1;
		XmlElement tab;
		XmlOutputter xo;
		int jp;
		CXMLPackager3 packager;
		XmlElement HeaderNode = default; 
		XmlElement ScalarsNode;
		int* ssmc_l, sac_l, sv_l, sm_l;
		XmlElement PageNode;
		XmlElement TableBodyNode = default;
		PageNode = null;

		xo = ce.xo;
		packager = xo.packager;
		// These four lists are shifted back one element so they can be indexed from 1, e.g.
		// sm_l[1] reads lm_L[0]; the other lists are indexed with an explicit "- 1" instead.
		sm_l = lm_L - 1;
		sv_l = lv_L - 1;
		sac_l = lac_L - 1;
		ssmc_l = lsmc_L - 1;
		ScalarsNode = xo.Xml_ScalarsChildOf(SectionNode);
		//C     ..................parameters
		if ((ttboots + 16)->count > 0)
		{
			tab = packager.StartTableH(ScalarsNode, ref PageNode, ref TableBodyNode, ref HeaderNode, 6, ClassLibrary1.rr.xr("567_Model parameters:"), "same", 567);
			boot_bounds_header(HeaderNode, xo);
			for (j = 1; j <= (ttboots + 16)->count; j++)
			{
				// Parameter rows carry only a numbered label from make_label and an empty second
				// name, since no variable pair is known for them.
				boot_bounds_row(tab, new ZenraraVariable(make_label(ClassLibrary1.rr.xr("568_Parameter"), j)), new ZenraraVariable(""), 3/*type_of_stats*/, longn, ttboots + 16, j, nrep, xo);
			}
		}
		//C     ................... regression weights
		if (mp > 0)
		{
			tab = packager.StartTableH(ScalarsNode, ref PageNode, ref TableBodyNode, ref HeaderNode, 6, ClassLibrary1.rr.xr("569_Regression Weights:"), "same", 569);
			boot_bounds_header(HeaderNode, xo);
			for (j1 = 1; j1 <= mp; j1++)
			{
				// lp_L maps the j1-th weight to a 1-based path number jp whose left and right
				// variables name the row, but the bootstrap position passed on is j1, the place in
				// the table, not jp.
				jp = lp_L[j1 - 1];
				PrintVariablePair(tab, ipathl_L[jp - 1], ipathr_L[jp - 1], ref vnam_L, 1, longn, ttboots, j1, nrep, xo);
			}
		}
		if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0)
		{
			if (mp > 0)
			{
				//C     -----------------------standardized weights-----------------------
				tab = packager.StartTableH(ScalarsNode, ref PageNode, ref TableBodyNode, ref HeaderNode, 6, ClassLibrary1.rr.xr("813_Standardized Regression Weights:"), "same", 813);
				boot_bounds_header(HeaderNode, xo);
				for (j1 = 1; j1 <= mp; j1++)
				{
					jp = lp_L[j1 - 1];
					// Standardized weights reuse the raw weights' path list and row positions but
					// read from the entry at ttboots + 2.
					PrintVariablePair(tab, ipathl_L[jp - 1], ipathr_L[jp - 1], ref vnam_L, 1, longn, ttboots + 2, j1, nrep, xo);
				}
			}
		}
		//C     .............means
		if (mm > 0)
		{
			tab = packager.StartTableH(ScalarsNode, ref PageNode, ref TableBodyNode, ref HeaderNode, 6, ClassLibrary1.rr.xr("571_Means:"), "same", 571);
			boot_bounds_header(HeaderNode, xo);
			for (j1 = 1; j1 <= mm; j1++)
			{
				j = ipathl_L[sm_l[j1] - 1];
				// Means and intercepts sit in the same entry as the regression weights, after
				// them: mean j1 is at position mp + j1 and intercept j1 at mp + mm + j1, so with
				// mp = 3 and mm = 2 the first intercept is position 6.
				PrintVariablePair(tab, j, j, ref vnam_L, 3/*type_of_stats*/, longn, ttboots, j1 + mp, nrep, xo);
			}
		}
		//C     .............intercepts
		if (mac > 0)
		{
			tab = packager.StartTableH(ScalarsNode, ref PageNode, ref TableBodyNode, ref HeaderNode, 6, ClassLibrary1.rr.xr("572_Intercepts:"), "same", 572);
			boot_bounds_header(HeaderNode, xo);
			for (j1 = 1; j1 <= mac; j1++)
			{
				j = ipathl_L[sac_l[j1] - 1];
				PrintVariablePair(tab, j, j, ref vnam_L, 3/*type_of_stats*/, longn, ttboots, j1 + mm + mp, nrep, xo);
			}
		}
		//C     -------------------------covariances
		if (mc > 0)
		{
			tab = packager.StartTableH(ScalarsNode, ref PageNode, ref TableBodyNode, ref HeaderNode, 6, ClassLibrary1.rr.xr("573_Covariances:"), "same", 573);
			boot_bounds_header(HeaderNode, xo);
			for (j1 = 1; j1 <= mc; j1++)
			{
				jp = lc_L[j1 - 1];
				// Covariances and variances share the entry at ttboots + 1; covariance j1 is at
				// position j1 and variance j1 at mc + j1, and each row is named by the
				// icovl_L/icovr_L pair of the listed entry.
				PrintVariablePair(tab, icovl_L[jp - 1], icovr_L[jp - 1], ref vnam_L, 2/*type_of_stats*/, longn, ttboots + 1, j1, nrep, xo);
			}
		}
		if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0)
		{
			if (mc > 0)
			{
				//C     -------------------------correlations
				tab = packager.StartTableH(ScalarsNode, ref PageNode, ref TableBodyNode, ref HeaderNode, 6, ClassLibrary1.rr.xr("574_Correlations:"), "same", 574);
				boot_bounds_header(HeaderNode, xo);
				for (j1 = 1; j1 <= mc; j1++)
				{
					jp = lc_L[j1 - 1];
					PrintVariablePair(tab, icovl_L[jp - 1], icovr_L[jp - 1], ref vnam_L, 2/*type_of_stats*/, longn, ttboots + 3, j1, nrep, xo);
				}
			}
		}
		//C     -------------------------variances
		if (mv > 0)
		{
			tab = packager.StartTableH(ScalarsNode, ref PageNode, ref TableBodyNode, ref HeaderNode, 6, ClassLibrary1.rr.xr("575_Variances:"), "same", 575);
			boot_bounds_header(HeaderNode, xo);
			for (j1 = 1; j1 <= mv; j1++)
			{
				// Variances are looked up through the 1-based sv_l, so sv_l[j1] reads lv_L[j1 -
				// 1].
				jp = sv_l[j1];
				PrintVariablePair(tab, icovl_L[jp - 1], icovr_L[jp - 1], ref vnam_L, 3/*type_of_stats*/, longn, ttboots + 1, j1 + mc, nrep, xo);
			}
		}
		//C     ------------------------------squared multiple correlations
		if (ce.got[47] != 0 && msmc > 0)
		{
			tab = packager.StartTableH(ScalarsNode, ref PageNode, ref TableBodyNode, ref HeaderNode, 6, ClassLibrary1.rr.xr("576_Squared Multiple Correlations:"), "same", 576);
			boot_bounds_header(HeaderNode, xo);
			for (j1 = 1; j1 <= msmc; j1++)
			{
				jp = ssmc_l[j1];
				// The squared-multiple-correlation list holds variable numbers directly, so the
				// same number names both sides of the row.
				PrintVariablePair(tab, jp, jp, ref vnam_L, 3/*type_of_stats*/, longn, ttboots + 4, j1, nrep, xo);
			}
		}
		//C     ------------------------------for user estimands as scalars
		if ((ttboots + 17)->count > 0)
		{
			// The user scalar table needs both a nonzero count in the entry at ttboots + 17 and a
			// label callback. The loop covers every cell of the NColumns by NRows grid and skips
			// cells whose label comes back empty. Cell j is read at GroupOffset + j, so each group
			// reads its own slice.
			if (BootUserCallBack_EstimandLabel != null)
			{
				tab = packager.StartTableH(ScalarsNode, ref PageNode, ref TableBodyNode, ref HeaderNode, 6, UserEstimandName(BootUserCallBack_EstimandLabel), "same", 577);
				boot_bounds_header(HeaderNode, xo);
				for (j = 1; j <= FirstCallToBootUser->NColumns * FirstCallToBootUser->NRows; j++)
				{
					string est_Label1 = xLabelForEstimandScalar(j, groupNumber1, BootUserCallBack_EstimandLabel);
					if (est_Label1.Length > 0)
					{
						boot_bounds_row(tab, new ZenraraVariable(est_Label1), new ZenraraVariable(""), 3/*type_of_stats*/, longn, ttboots + 17, FirstCallToBootUser->GroupOffset + j, nrep, xo);
					}
				}
			}
		}
		//C     -------------------------covariance type ConfidenceIntervalType
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, 7, ConfidenceIntervalType, ttboots + 7, mo + mu, mo + mu, ref vnam_L, lmumo_L, lmumo_L, -1, ce);
		//C     -------------------------variance    type ConfidenceIntervalType
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, 8, ConfidenceIntervalType, ttboots + 8, mo + mu, mo + mu, ref vnam_L, lmumo_L, lmumo_L, -1, ce);
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, 9, ConfidenceIntervalType, ttboots + 9, 1, mo + mu, ref vnam_L, lmumo_L, lmumo_L, 0, ce);
		//C     -------mean & intercept & residual variance type ConfidenceIntervalType
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, 10, ConfidenceIntervalType, ttboots + 10, mo, mo, ref vnam_L, lo_L, lo_L, -1, ce);
		//C     -------mean & intercept & residual variance type ConfidenceIntervalType
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, 11, ConfidenceIntervalType, ttboots + 11, mo, mo, ref vnam_L, lo_L, lo_L, -1, ce);
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, 12, ConfidenceIntervalType, ttboots + 12, 1, mo, ref vnam_L, lo_L, lo_L, 0, ce);
		//C     -------mean & intercept & residual variance type ConfidenceIntervalType
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, 13, ConfidenceIntervalType, ttboots + 13, mo, mo, ref vnam_L, lo_L, lo_L, -1, ce);
		//C     -------mean & intercept & residual variance type ConfidenceIntervalType
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, 14, ConfidenceIntervalType, ttboots + 14, mo, mo, ref vnam_L, lo_L, lo_L, -1, ce);
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, 15, ConfidenceIntervalType, ttboots + 15, 1, mo, ref vnam_L, lo_L, lo_L, 0, ce);
		//C       -------regrwts type ConfidenceIntervalType + inv inc means' type_of_stats
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, 6, ConfidenceIntervalType, ttboots + 6, mu, mo, ref vnam_L, lu_L, lo_L, 0, ce);
		//C       -------- cov, var, & resid covariances' type_of_stats
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, (int)EMatrixType.MDESkroneckerMtotalW1, ConfidenceIntervalType, ttboots + 5, me, mf, ref vnam_L, le_L, lf_L, 0, ce);
		//C       -------- MI Value
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, (int)EMatrixType.MDESkroneckerStandardizedMtotalW1, ConfidenceIntervalType, ttboots + 21, me, mf, ref vnam_L, le_L, lf_L, 0, ce);
		//C       -------- D
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, (int)EMatrixType.MDESDirectW1, ConfidenceIntervalType, ttboots + 19, me, mf, ref vnam_L, le_L, lf_L, 0, ce);
		//C       -------- ppp
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, (int)EMatrixType.MDESStandardizedDirectW1, ConfidenceIntervalType, ttboots + 22, me, mf, ref vnam_L, le_L, lf_L, 0, ce);
		//C       -------- EAPE
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, (int)EMatrixType.MDESIndirectW1, ConfidenceIntervalType, ttboots + 20, me, mf, ref vnam_L, le_L, lf_L, 0, ce);
		//C       -------- skewness
		PrintBootstrapBounds(SectionNode, BiasCorrected, ThisGroup, (int)EMatrixType.MDESStandardizedIndirectW1, ConfidenceIntervalType, ttboots + 23, me, mf, ref vnam_L, le_L, lf_L, 0, ce);
		//C     ------------------------------for user estimands as matrices
		if (BootUserCallBack_EstimandLabel != null)
		{
			string est_Label2 = xLabelForEstimandMatrix(groupNumber1, BootUserCallBack_EstimandLabel);
			// User estimand matrices are shown only when the callback yields a nonempty matrix
			// label for this group; SetCurrentCallToAddin has to run before the display calls that
			// rely on it.
			if (est_Label2.Length > 0)
			{
				SetCurrentCallToAddin((CAddins*)FirstCallToBootUser); // data for PrintEstimand_forDLL
				XmlElement EstimandSection = ce.xo.Xml_MatricesChildOf(SectionNode);
				EstimandSection = packager.StartSection(EstimandSection, "matrix", est_Label2, "same", 0);
				// Lower bounds, upper bounds and significance are shown from the matching address
				// of entry 17, each advanced by GroupOffset * 8 to reach this group's slice;
				// BiasCorrected only changes the labels chosen.
				xDisplayEstimandMatrix(EstimandSection, lpMeaningfulBootstrapArrays, FirstCallToBootUser->GroupOffset * 8 + (ttboots + 17)->lower_bounds_address, ClassLibrary1.rr.xr(LowerBoundsLabel(BiasCorrected)), ClassLibrary1.rr.xr(LowerBoundsLabel(BiasCorrected)), LowerBoundsLabel(BiasCorrected), BootUserCallBack_EstimandLabel, groupNumber1, ce);
				xDisplayEstimandMatrix(EstimandSection, lpMeaningfulBootstrapArrays, FirstCallToBootUser->GroupOffset * 8 + (ttboots + 17)->upper_bounds_address, ClassLibrary1.rr.xr(UpperBoundsLabel(BiasCorrected)), ClassLibrary1.rr.xr(UpperBoundsLabel(BiasCorrected)), UpperBoundsLabel(BiasCorrected), BootUserCallBack_EstimandLabel, groupNumber1, ce);
				xDisplayEstimandMatrix(EstimandSection, lpMeaningfulBootstrapArrays, FirstCallToBootUser->GroupOffset * 8 + (ttboots + 17)->significance_address, ClassLibrary1.rr.xr(SignificanceLabel(BiasCorrected)), ClassLibrary1.rr.xr(SignificanceLabel(BiasCorrected)), SignificanceLabel(BiasCorrected), BootUserCallBack_EstimandLabel, groupNumber1, ce);
			}
		}
	}
	/// <summary>
	/// Points diagram_bounds_address of every ttboots entry at its lower bounds (whichBound 1) or
	/// upper bounds (whichBound 2); any other value leaves those addresses as they were. Then it
	/// sets five path-diagram entries to sub-ranges of the first two entries.
	/// </summary>
	internal unsafe static void SelectPathDiagramBounds(int whichBound, thing_to_bootstrap* ttboots, thing_to_bootstrap* ttbootsPathDiagram, int mp, int mm, int mc)
	{
		//   build bootstrap-relevant structures for drawing path diagram
		int j;
		if(whichBound == 1)
		{
			j = 0;
			// The ttboots array ends with an entry whose count is -1; the check skips an array
			// holding only that terminator, and the loop stops on reaching it.
			if(ttboots->count != -1)
            {
				thing_to_bootstrap* entry = ttboots;
				do
				{
					entry->diagram_bounds_address = entry->lower_bounds_address;
					j = j + 1;
					entry = ttboots + j;
				} while(entry->count != -1);
			}
		} else if(whichBound == 2)
		{
            j = 0;
			if(ttboots->count != -1)
			{
				thing_to_bootstrap* entry = ttboots;
				do
				{
					entry->diagram_bounds_address = entry->upper_bounds_address;
					j = j + 1;
					entry = ttboots + j;
				} while(entry->count != -1);
			}
		}
		// Diagram entries 0 to 2 start in entry 0 at offsets of 0, mp and mp + mm elements, and
		// entries 3 and 4 start in entry 1 at 0 and mc elements, matching the positions
		// PrintGroupBootstrapBounds reads; each element is 8 address units, so with mp = 4 and mm
		// = 2 entry 2 starts 48 units in.
		ttbootsPathDiagram->diagram_bounds_address = ttboots->diagram_bounds_address;
		(ttbootsPathDiagram + 1)->diagram_bounds_address = mp * 8 + ttboots->diagram_bounds_address;
		(ttbootsPathDiagram + 2)->diagram_bounds_address = (mp + mm) * 8 + ttboots->diagram_bounds_address;
		(ttbootsPathDiagram + 3)->diagram_bounds_address = (ttboots + 1)->diagram_bounds_address;
		(ttbootsPathDiagram + 4)->diagram_bounds_address = mc * 8 + (ttboots + 1)->diagram_bounds_address;
	}
	/// <summary>
	/// covar and corr hold lower triangles packed row by row, row j having j + 1 entries, so n = 3
	/// uses 6 slots. The result at each slot is that covariance divided by the two standard
	/// deviations.
	/// </summary>
	internal unsafe static void CorrelationsFromCovariances(double* corr, double* covar, int n)
	{
		int iup;
		int j, i;
		//        ...........................calculates the correlations from a covariance matrix
		double* inverseSds = (double*)malloc((uint)n << 3);
		int diag = 0;
		for(i = 0; i < n; i++)
		{
			inverseSds[i] = 1.0 / Math.Sqrt(covar[diag]);
			// Row i's diagonal is followed by i + 1 more slots before the next diagonal, so the
			// diagonals of n = 3 are found at 0, 2 and 5.
			diag = diag + i + 2;
		}
		iup = 0;
		for(j = 0; j < n; j++)
		{
			for(i = 0; i <= j; i++)
			{
				*(corr + iup) = covar[iup] * inverseSds[j] * inverseSds[i];
				iup++;
            }
		}
		free(inverseSds);
		return;
	}
	/// <summary>
	/// Fills covar (and for dac != 0 also mean) from the packed moments, optionally writing them
	/// out with puml, and derives correlations when standardized results are requested. Writing
	/// happens only when ce.punch_point is set and gotflags_BootMoments is on.
	/// </summary>
	internal unsafe static void SplitAndPunchMoments(string sampleOrImplied, double* moments_L, int n, int dac, double* covar, double* mean, double* corr, CEngine ce)
	{
		double* pd;
		uint remaining;
		int punch;
		List<ZenraraVariable> none;
		none = new List<ZenraraVariable>();
		if(ce.punch_point != null && ce.gotflags_BootMoments)
		{
			punch = 1;
		} else
		{
			punch = 0;
		}
		if(dac == 0)
		{
			// With dac == 0 the moments are just the packed n by n covariance triangle, e.g. n = 4
			// gives 10 values, copied as they stand.
			int npacked = (n + 1) * n / 2;
			if (npacked > 0)
			{
				pd = covar;
				// The pointer difference lets each write read moments_L at the same offset as the
				// covar slot being filled.
				long distanceToMoments = moments_L - pd;
				remaining = (uint)npacked;
				do
				{
					*pd = *(pd + distanceToMoments);
					pd += 1;
					remaining = remaining - 1;
				} while (remaining > 0);
			}
			if (punch != 0)
			{
				puml(n, n, covar, wsTypeOfMoments(sampleOrImplied,                                "covariances"), "", -1, ref none, ref none, 0, 0, 0, ce);
			}
			if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0)
			{
				// Correlations are derived only after covar is filled, since they are computed
				// from it.
				CorrelationsFromCovariances(corr, covar, n);
				if (punch != 0)
				{
					puml(n, n, corr, wsTypeOfMoments(sampleOrImplied,                                "correlations"), "", -1, ref none, ref none, 0, 0, 0, ce);
				}
			}
			return;
		}
		// With dac nonzero the moments span n rows but the written covariances and correlations
		// are n - 1 square and the means 1 by n - 1, so the later calls use n - 1.
		mom_to_covmean(n, moments_L, mean, covar);
		if (punch != 0)
		{
			puml(n - 1, n - 1, covar, wsTypeOfMoments(sampleOrImplied,                                "covariances"), "", -1, ref none, ref none, 0, 0, 0, ce);
			puml(1, n - 1, mean, wsTypeOfMoments(sampleOrImplied,                                "means"), "", 0, ref none, ref none, 0, 0, 0, ce);
		}
		if (ce.got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] != 0)
		{
			CorrelationsFromCovariances(corr, covar, n - 1);
			if (punch != 0)
			{
				puml(n - 1, n - 1, corr, wsTypeOfMoments(sampleOrImplied,                                "correlations"), "", -1, ref none, ref none, 0, 0, 0, ce);
			}
		}
		return;
	}
	//        .........................separate covariances from variances
	unsafe internal static void ClassifyCovariancesAndVariances(int ncov, int* icclas_L, int* icovl_L, int* icovr_L, int* mv, int* mc, int* ivtype_L)
	{
		// Fills icclas_L with 1-based entry numbers: first each entry whose left and right
		// variables differ, counted into *mc, then each entry whose two sides match and whose
		// variable's ivtype is not 1, counted into *mv. For pairs (1,2), (2,2), (3,3) with
		// ivtype[3] = 1 the result is icclas = [1, 2], mc = 1, mv = 1.
		int j;
		int* pivtype, picovl, picovr;
		int* picclas;
		int ivar, icov;
		int jcov;
		int rightOffset;
		picovl = icovl_L - 1;
		picclas = icclas_L - 1;
		pivtype = ivtype_L - 1;
		picovr = icovr_L - 1;
		*mv = 0;
		*mc = 0;
		j = 0;
		//....for covarinaces:
		icov = 1;
		if (1 <= ncov)
		{
			int* pleft = picovl + 1;
			// rightOffset is the distance between the two arrays, so *(pleft + rightOffset) reads
			// icovr_L at the position pleft reads in icovl_L.
			rightOffset = (int)(picovr - picovl);
			do
			{
				if (*pleft != *(pleft + rightOffset))
				{
					j = j + 1;
					picclas[j] = icov;
				}
				icov = icov + 1;
				pleft = pleft + 1;
			} while (icov <= ncov);
		}
		*mc = j;
		jcov = 1;
		//....for Variances:
		if (1 <= ncov)
		{
			int* pleft = picovl + 1;
			rightOffset = (int)(picovr - picovl);
			do
			{
				ivar = *pleft;
				if (ivar == *(pleft + rightOffset) && pivtype[ivar] != 1)
				{
					j = j + 1;
					picclas[j] = jcov;
				}
				jcov = jcov + 1;
				pleft = pleft + 1;
			} while (jcov <= ncov);
		}
		*mv = j - *mc;
		return;
	}
	//helper procedure to copy parameters to work array
	unsafe internal static void CopyListedParameters(double* theta_L, int* ith_L, int* list_L, int nlist, double* xout_L)
	{
		// Gathers through two levels of 1-based indices: output i is theta at ith[list[i]], so
		// list[1] = 3 and ith[3] = 7 give xout_L[0] = theta_L[6].
		int i;
		double* ptheta, pout;
		int* pith, plist;
		ptheta = theta_L - 1;
		pith = ith_L - 1;
		plist = list_L - 1;
		pout = xout_L - 1;
		for (i = 1; i <= nlist; i++)
		{
			pout[i] = ptheta[pith[plist[i]]];
		}
	}
	/// <summary>
	/// Copies an nrow by ncol block out of the nsigma-wide row-major vv2_KK, taking source row
	/// isel[i] and column jsel[j] (both 1-based) and writing the output row-major with stride ncol,
	/// filled one column at a time. For nsigma = 5, isel[i] = 2 and jsel[j] = 3 the source index is
	/// 7.
	/// </summary>
	unsafe internal static void SelectSubmatrix(int nsigma, int nrow, int ncol, int* isel_L, int* jsel_L, double* vv2_KK, double* xout_KK)
	{
		int i, j;
		double* pcol, pcell;
		int stride;
		int* pjsel, pisel;
		pjsel = jsel_L - 1;
		pisel = isel_L - 1;
		j = 1;
		if (1 <= ncol)
		{
			pcol = xout_KK;
			do
			{
				i = 1;
				if (1 <= nrow)
				{
					stride = ncol;
					pcell = pcol;
					do
					{
						*pcell = *(vv2_KK + ((pisel[i] - 1) * nsigma + pjsel[j]) - 1);
						i = i + 1;
						pcell = pcell + stride;
					} while (i <= nrow);
				}
				j = j + 1;
				pcol = pcol + 1;
			} while (j <= ncol);
		}
		return;
	}
	//helper procedure to compute squared multiple correlagions, which are not calculated in the same procedure that calculates them for the sample.
	unsafe internal static void SquaredMultipleCorrelations(int* iupnt_L, double* theta_L, double* swork_L, int* ipathl_L, int* ipathr_L, int* ithp_L, int* ipfrom_L, int* list_L, int nlist, double* xout_L)
	{
		// For each listed variable the result is 1 - pathvar / sum, with sum the variable's swork
		// value. A positive iupnt gives pathvar as theta at that index. Otherwise -iupnt names
		// path k, and pathvar is the swork value of the path's right variable times the squared
		// loading. It is further multiplied by theta for the path leading into the left variable
		// when that variable differs from the listed one.
		int i, j, k, iup, ivar;
		double loading, sum, pathvar;
		int* pipath;
		int* pipathr;
		int* pipathl;
		int* pifrom;
		int* pilist;
		int* piupnt;
		int* pithp;
		double* ptheta;
		double* pswork;
		double* pxout;
		pipathr = ipathr_L - 1;
		pipathl = ipathl_L - 1;
		pifrom = ipfrom_L - 1;
		pilist = list_L - 1;
		piupnt = iupnt_L - 1;
		pithp = ithp_L - 1;
		ptheta = theta_L - 1;
		pswork = swork_L - 1;
		pxout = xout_L - 1;
		i = 1;
		if (1 <= nlist)
		{
			int* pentry = pilist + 1;
			do
			{
				// find variable index (after reordering according to iupnt)
				ivar = *pentry;
				iup = piupnt[ivar];
				if (iup > 0)
				{
					pathvar = ptheta[iup];
				} else
				{
					//find loading (only of exogenous vars)
					k = -iup;
					loading = ptheta[pithp[k]];
					pathvar = pswork[pipathr[k]] * (loading * loading);
					//find error term (which is "from" var for loading)
					pipath = pipathl + k;
					// find index for "from" variable (after reordering)
					j = *pipath;
					if (j != ivar)
					{
						// multiply by error term
						pathvar = ptheta[pithp[pifrom[j]]] * pathvar;
					}
				}
				// r^2 = 1 - ss(&err.trms)/ss(total)
				sum = pswork[ivar];
				// A zero total would divide by zero, so the result is set to 1 instead.
				if (sum != 0)
				{
					pxout[i] = 1 - pathvar / sum;
				} else
				{
					pxout[i] = 1;
				}
				i = i + 1;
				pentry = pentry + 1;
			} while (i <= nlist);
		}
	}
	//helper procedure for calculating standardized estimates
	unsafe internal static void CopyAndStandardizeWeights(group_record ThisGroup, int me, int mf, int* RowSubset, int* ColumnSubset, double* sd, double* unstandardized, double* standardized)
	{
		// Copies me * mf values into standardized and standardizes the copy in place with
		// StandardizeWeights, so unstandardized is only read here.
		int i;
		int count = me * mf;
		for (i = 0; i < count; i++)
		{
			standardized[i] = unstandardized[i];
		}
		StandardizeWeights(ThisGroup, me, mf, RowSubset, ColumnSubset, sd, standardized);
	}
	//helper procedure for calculating the direct and indirect effects
	unsafe internal static void CootDirectAndIndirect(int nsigma, int me, int mf, int* RowSubset, int* ColumnSubset, int* ipathl_L, int* ipathr_L, int* ithp_L, double* theta_L, int npath, int dac, double* total, double* direct, double* indirect)
	{
		// Direct effects are rebuilt from the paths, with dac reduced to a 0/1 flag, and indirect
		// effects are the elementwise remainder of the totals, e.g. total 0.5 and direct 0.3 give
		// 0.2.
		int i;
		int dacFlag;
		if (dac == 0)
		{
			dacFlag = 0;
		} else
		{
			dacFlag = 1;
		}
		DirectEffectsFromPaths(nsigma, me, mf, RowSubset, ColumnSubset, ipathl_L, ipathr_L, ithp_L, theta_L, npath, dacFlag, direct);
		int count = me * mf;
		for (i = 0; i < count; i++)
		{
			indirect[i] = total[i] - direct[i];
		}
	}
	unsafe internal static void PrintVariablePairStandardErrors(XmlElement TableBodyNode, int ivn1, int ivn2, ref List<ZenraraVariable> vnam_L, int itype, int longn, thing_to_bootstrap* ttboots, int indexp1, int nrep, CEngine ce)
	{
		// Variable numbers are 1-based, so the names are read at ivn1 - 1 and ivn2 - 1.
		boot_standard_errors_row(TableBodyNode, vnam_L[ivn1 - 1], vnam_L[ivn2 - 1], itype, longn, ttboots, indexp1, nrep, ce);
	}
	//helper procedure to scale an array by a factor
	unsafe internal static void ScaleArray(double* x, int n, double f, CEngine ce)
	{
		int i;
		for (i = 0; i < n; i++)
		{
			// Scales in place over the first n elements.
			x[i] = x[i] * f;
		}
	}
	/// <summary>
	/// When the entry has values, multiplies them by sqrt(nbootf), prints and stows them as
	/// standard errors, then divides by the same factor so bb-&gt;values returns to its earlier
	/// scale, apart from rounding; with nbootf = 4 the values are doubled for output and halved
	/// afterwards.
	/// </summary>
	unsafe internal static void PrintBootstrapStandardErrors(XmlElement ParentNode, group_record ThisGroup, int MatrixType, thing_to_bootstrap* bb, int nrows, int ncols, ref List<ZenraraVariable> vnam_L, int* l1, int* l2, int nbootf, int nbig, CEngine ce)
	{
		double scale;
		string matrixName;
		XmlOutputter xo = ce.xo;
		if (bb->count > 0)
		{
			matrixName = CEngine.MatrixNames[MatrixType];
			scale = Math.Sqrt(nbootf);
			ScaleArray(bb->values, bb->count, scale, ce);
			print_matrix(xo.Xml_MatricesChildOf(ParentNode), nrows, ncols, bb->values, matrixName, "641_Standard Errors", nbig, ref vnam_L, ref vnam_L, l1, l2, 1, ce);
			ThisGroup.archiver.stow(MatrixType, CMatrixArchiver.xxtype.MC_STANDARDERRORS, nbig, nrows, ncols, bb->values, l1, l2);
			ScaleArray(bb->values, bb->count, 1.0 / scale, ce);
		}
	}
}
