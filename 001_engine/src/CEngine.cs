/*
 * Wraps a structural equation modelling engine as one stateful object that a host program drives
 * through its public methods in sequence. Option methods record command flags in the parallel got,
 * igot and fgot arrays, or choose the fit function code in glo_kftype. CovPart1 starts the clocks,
 * and SaveBaselineModel reads the data and snapshots the baseline parameters. FitAllModels,
 * FitModelByNumber and FitModelByNameW then fit models against that baseline and record
 * MostRecentModel, which the result accessors read along with the default models and the per-group
 * archived matrices. Most methods catch QError, store its reason through SetQErrorDescription and
 * return its level, and a failure in CovPart1 sets a fatal state that later entry points report
 * before doing any work.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

public partial class CEngine : IDisposable
{
    #region Internal Variables
    CEngine.F_PassValueDelegate thePassValue;
    CEngine.F_ListboxReplaceTextStringDelegate theListboxReplaceText;

    /// <summary>
    /// Library name accepted by zz_UserW; it is written only when the argument check for command 84
    /// returns 0.
    /// </summary>
    string user_libname;
    /// <summary>
    /// Maps a parameter label to its 1-based baseline number. ParameterNumberW lower-cases the
    /// label before the lookup, so a key is found only if it is stored in lower case.
    /// </summary>
    public Dictionary<string, int> ParameterLabelToIndex;
    /// <summary>
    /// When this is null, ParameterNumberW returns the baseline number unchanged; otherwise the
    /// mapped number must not exceed glo_ntheta, or the label is reported as unknown.
    /// </summary>
    public int[] ParameterIndexMap;     // baseline parameter number -> its number in the model fitted last (fit_model)

    public int parse1_anym;
    public int parse1_anynom;
    public int parse1_anynor;
    public int parse1_nv;
    /// <summary>
    /// Group currently being parsed; zz_GroupnameW renames it after checking that no other group
    /// already uses the name.
    /// </summary>
    public group_record parse1_this_group;
    public int parse1_npath;
    public int parse1_ncov;
    public int parse1_nsamp;
    public int parse1_nobs;
    public int parse1_eoflag;
    /// <summary>
    /// Set to 1 by SamplesizeCommand once any group is given a sample size of 1; nothing in this
    /// class resets it.
    /// </summary>
    public int parse1_AnyGroupsWithNOfOneYet;
    public int parse1_n_observedvariables;
    public int parse1_n_unobservedvariables;
    public string project_name;

    public string wls_filename;
    public List<CParameter> ParameterVector;
    public static string[] MatrixNames =
     {
        "",
        "",
        "",
        "",
        "",
        "520_Total Effects",
        "521_Factor Score Weights",
        "522_Implied (for all variables) Covariances",
        "523_Implied (for all variables) Correlations",
        "524_Implied (for all variables) Means",
        "525_Implied Covariances",
        "526_Implied Correlations",
        "527_Implied Means",
        "528_Sample Covariances",
        "529_Sample Correlations",
        "530_Sample Means",
        "",
        "",
        "",
        "531_Direct Effects",
        "532_Indirect Effects",
        "533_Standardized Total Effects",
        "534_Standardized Direct Effects",
        "535_Standardized Indirect Effects"
    };

    /// <summary>
    /// Head of the group list; every per-group loop here follows next from this record.
    /// </summary>
    public group_record first_group;
    public group_record currentGroup;

    /// <summary>
    /// Models form a singly linked list starting at first_model. FitAllModels walks it in order and
    /// stops on reaching saturated_model or null_model, so the models meant to be fitted must come
    /// before those two.
    /// </summary>
    public model first_model;
    public model last_model;
    public model previous_model;

    // leave punch_point public
    public unsafe _iobuf* punch_point;
        // 20140523 this needs to be updated in sync with the version in mmane.c


    model null_model;
    /// <summary>
    /// Together with null_model, built by FitDefaultModels; the fit entry points leave both out of
    /// model numbering and name lookup.
    /// </summary>
    model saturated_model;


    /// <summary>
    /// Limit set by nbc. When positive, SaveBaselineModel rejects any group whose count of observed
    /// model variables exceeds it, allowing one more when the group carries the mean constant; zero
    /// or a negative value disables the check.
    /// </summary>
    public int StudentMaxVar;
    public int StudentMaxParam;

    public unsafe double* LSWeightMatrixKeep;
    public unsafe double* sKeep;
    public unsafe double* sigKeep;
    public int nKeep;
    public double GroupWeightKeep;
    public double GFINumeratorKeep;
    public double GFIDenominatorKeep;
    public unsafe double* resultMatrixTemp;

    /// <summary>
    /// Head and tail of the unmanaged list of distinct fixed values that flst builds; keeping the
    /// tail lets a new value be appended without walking the list a second time.
    /// </summary>
    public unsafe dubl* dubl_first;
    public unsafe dubl* dubl_last;

    public unsafe COriginalRNG* originalRNG;
    public unsafe CWichmanRNG* wichmanRNG;

    /// <summary>
    /// Parameter count captured by SaveBaselineModel after equality constraints are applied; it is
    /// passed to each fit_model call along with the baseline copies below.
    /// </summary>
    private int nth_baseline;
    /// <summary>
    /// Copy of ParameterVector taken at the same point, handed to fit_model so that each model
    /// starts from the same baseline.
    /// </summary>
    private List<CParameter> ParameterVectorBaseline;

    /// <summary>
    /// Working parameter buffer shared with the Module1 routines. ParameterValue, PutParameterValue
    /// and TutorNewParam index it with 1-based parameter numbers, so parameter k sits at offset
    /// k-1. It is first sized for glo_nconst plus glo_ntheta doubles and then enlarged by
    /// cresrv_nresrv.
    /// </summary>
    private unsafe double* theta_L_ForEngine;
    /// <summary>
    /// Snapshot of the first glo_nconst plus nth_baseline doubles of the working buffer, taken
    /// right after the baseline parameter vector is copied.
    /// </summary>
    unsafe double* th_baseline;
    /// <summary>
    /// Per-group parameter numbers concatenated by SaveBaselineModel: each group's covariance
    /// numbers (ithc), then its path numbers (ithp).
    /// </summary>
    unsafe int* ith_baseline;

    /// <summary>
    /// Model most recently passed to fit_model; it is null until a fit method runs.
    /// OneMoreIteration returns -99 while it is null, and the fit statistic accessors read their
    /// values from it.
    /// </summary>
    model MostRecentModel;

    public double TimeAtAbsoluteStart;
    public double TimeAtMinimizationStart;
    public double TimeAtMinimizationEnd;
    public double TimeAtBootstrapStart;
    public double TimeAtBootstrapEnd;

    /// <summary>
    /// Exposed unchanged by Admissible and Stable; nothing in this class writes these two fields.
    /// </summary>
    public int MostRecentModel_AdmissResult;
    public int MostRecentModel_StabilityResult;


    // State

    int EngineState;       // Will check this in all methods. If it's "fatal", return that error number.
    /// <summary>
    /// FatalErrorHasOccurred compares EngineState only with StateFatalErrorHasOccurred, so any
    /// other state value counts as no error.
    /// </summary>
    static int StateUninitialized = 0;
    static int StateFatalErrorHasOccurred = 2;

    public static double newt1_zenrara_DefaultDiam = 9999.0;
    public static double newt1_zenrara_DefaultRat = 9999.0;
    public double newt1_zenrara_diam;
    public double newt1_zenrara_rat;
    public unsafe double* newta_BackedUpMoments;
    public int newta_NBackedUpMoments;
    public int Arguments0_KeepDollarCommandIndex;
    public int Arguments0_KeepGot;
    public int Arguments0_KeepIgot;
    public double Arguments0_KeepFgot;
    public int parse1_nvtot;
    public int prep_GenerateDefaultVariances;
    public int prep_GenerateDefaultCovariances;
    /// <summary>
    /// Values supplied by the caller through SetSaturatedFit and SetIndependenceFit; each integer
    /// flag becomes false only for 0.
    /// </summary>
    public bool PresetDefaultModelFits_SaturatedOK;
    public bool PresetDefaultModelFits_IndependenceOK;
    public double PresetDefaultModelFits_SaturatedFit;
    public double PresetDefaultModelFits_IndependenceFit;
    public bool resou_parnam_user;
    public int second_remark_level;
    public double vsurch_viold;
    public string stringDateTime1;
    public string stringDateTime2;
    public string stringDateTime3;
    public string stringSpecial1;
    public bool SkipStandardizedImpliedMoments;
    public bool gShowRemarks;
    /// <summary>
    /// Fit function code set by the option methods: 0 from zz_Ml, 1 from zz_Irls, 2 from zz_Uls, 3
    /// from zz_Sls, 4 from zz_Gls, 5 from zz_Adf, and 6 from zz_WlsnewW or zz_WlsoldW. Each method
    /// assigns it only when its argument check returns 0.
    /// </summary>
    public int glo_kftype;
    public int glo_ngroup;
    public int glo_ndfm;
    /// <summary>
    /// Count of distinct values in the flst list; flst sets it to 1 when it starts the list and
    /// increments it on each append.
    /// </summary>
    public int glo_nconst;
    public int glo_ntheta;
    public int glo_nstot;
    /// <summary>
    /// Parallel arrays indexed by command number: got holds the on or off flag, and igot and fgot
    /// hold the numeric slots. DollarYesOrNo writes all three at one index and always clears the
    /// numeric slots; NeedMatrix and the WLS methods set got entries directly.
    /// </summary>
    public double[] fgot;
    public int[] got;
    public int[] igot;
    /// <summary>
    /// Set to 1 by MeansAndIntercepts before the mean structure is added.
    /// </summary>
    public int glo_gotac;
    public int glo_iorder;
    public int glo_ModelIsIdentified;
    public int glo_itranf;
    /// <summary>
    /// Booleans set from integer flags by zz_BootParameters, zz_BootMoments and zz_ObservedInfo,
    /// and by NeedBootSampleEstimates; any nonzero input means true.
    /// </summary>
    public bool gotflags_BootParameters;
    public bool gotflags_BootMoments;
    public bool gotflags_ObservedInfo;
    public bool gotflags_BootSampleEstimates;
    public unsafe _iobuf* glio_kupd;
    public unsafe _iobuf* glio_kuiv;
    public unsafe _iobuf* glio_kuhr;
    public unsafe _iobuf* glio_kuda;
    public unsafe _iobuf* glio_kuir;
    public unsafe _iobuf* glio_kumd;
    public unsafe _iobuf* glio_kuci;
    public int kbcom_nbmax;
    public int kbcom_nbmax1;
    public double detsuc_detsuf;
    /// <summary>
    /// Number of extra slots added to the working parameter buffer when SaveBaselineModel enlarges
    /// it.
    /// </summary>
    public int cresrv_nresrv;
    public int cdone_ndone;
    public string punchpath;
    /// <summary>
    /// Unmanaged record written by zz_MLInput, zz_UnbiasedInput, zz_FitML and zz_FitUnbiased; it
    /// must point to a valid record before any of those methods runs.
    /// </summary>
    public unsafe CBiasTracker* BiasTracker;
    public int[,] isumf;
    public double[] cclock_ctime;
    public double[] cclock_ctime2;
    public double cclock_told;
    public int[] cclock_ktime;
    public int cclock_kold;
    public unsafe double* fw_g_L;
    public unsafe double* fw_h_L;
    public unsafe double* fw_w1_L;
    public unsafe double* fw_w2_L;
    public unsafe double* fw_w3_L;
    public unsafe double* fw_za_L;
    public unsafe double* fw_zb_L;
    public unsafe double* fw_zscal_L;
    public unsafe double* fw_bbb_L;
    public unsafe double* fw_bwork_L;
    /// <summary>
    /// Copied unchanged from the argument by RunningLab.
    /// </summary>
    public int use_dde;
    public int interact_show_flag;
    public int gBootstrapActualNreps;
    public CHistogram[] glfit_histogram;
    #endregion Internal Variables



    #region Engine Code Modified for this Engine


    /// <summary>
    /// Cleanup hook called from Dispose(bool) when disposing is true; the body is empty, as is
    /// DestroyUnmanaged's.
    /// </summary>
    private void DestroyManaged()
    {
    }
    private void DestroyUnmanaged()
    {
    }


    /// <summary>
    /// Returns the 1-based position of x in the list of distinct fixed values, appending x when it
    /// is absent. For the list 0.5, 1.0, flst(1.0) returns 2 and changes nothing, while flst(2.0)
    /// appends a node, raises glo_nconst to 3 and returns 3. Nodes come from Module1.malloc and are
    /// linked through next.
    /// </summary>
    public unsafe int flst(double x) {
        /* If this value of x is new, then add it to the (so far) unique list */

        dubl* node, first;
        int count;

        // Empty list: the new node becomes both head and tail, and the count restarts at 1.
        if (null == (first = dubl_first))
        {   node = (dubl*)Module1.malloc((uint)sizeof(dubl));
            node->val = x;
            node->next = null;
            dubl_last  = node;
            dubl_first = node;
            glo_nconst = 1;
            return 1;
        };
        
        count = 0;
        node = first;
        do
        {   
            ++count;
            // Two values match only when they differ by less than 1e-100, so in practice only
            // equal values share a position. A NaN never matches, so each NaN gets a new position.
            if (System.Math.Abs(node->val - x) < 1e-100) return count;
            node = node->next;
        } while (node != null);

        // No match was found, so count now equals the list length and the appended node's position
        // is count + 1.
        node = (dubl*)Module1.malloc((uint)sizeof(dubl));
        node->val = x;
        node->next = null;
        dubl_last->next = node;
        dubl_last = node;
        ++glo_nconst;
        return count + 1;
    } /* flst()  aka: add_fixed_value_to_unique_list */


    /// <summary>
    /// Records a yes/no command. A nonzero tf sets got at the index to 1 and zero sets it to 0;
    /// both cases clear igot and fgot there. It always returns 0, which the zz_ wrappers pass on as
    /// success.
    /// </summary>
    private int DollarYesOrNo(int DollarCommandIndex, int tf) {

        if (0 != tf) {
            got[DollarCommandIndex] = 1;
            igot[DollarCommandIndex] = 0;
            fgot[DollarCommandIndex] = 0.0;
        } else {
            got[DollarCommandIndex] = 0;
            igot[DollarCommandIndex] = 0;
            fgot[DollarCommandIndex] = 0.0;
        }
        return 0;
    }


    /// <summary>
    /// Forwards p to Module1.normdev1 and does no range check of its own.
    /// </summary>
    public double normdev2(double p) {  //  (p > 0.5 && p < 1.0)  4.736124e-13
        return Module1.normdev1(p, xo);
    }




    // Code-generation support functions

    public unsafe int SaveBaselineModel(CEngine.F_ListboxReplaceTextStringDelegate ListboxReplaceText) {

        // Reads the data and fixes the baseline that every later fit starts from. The order of
        // steps matters. Input is finished before the parameter buffer is sized from glo_nconst
        // and glo_ntheta, and prep fills the buffer before the size limit check. The buffer is
        // enlarged before covin is given it, and the baseline copies are taken only after equality
        // constraints are applied. Returns the fatal state if one is already set, the QError level
        // on failure, and 0 otherwise.
        try {

            int FatalErr = FatalErrorHasOccurred();
            if (0 != FatalErr) return FatalErr;

            Module1.SummarizeGroupVariables(this);                     //  clock_setup after fseek
                
            Module1.FinishInput(this);     //    sideways apur to apr   2005/05/05
            theta_L_ForEngine = (double*)Module1.malloc((uint)((glo_nconst + glo_ntheta)*sizeof(double)));
            Module1.start_clock(3, this);

            Module1.prep(theta_L_ForEngine, this);

            // Actually StudentMaxVar does not depend on the data, but StudentMaxParam does, and
            // we still need to call FinishInput first to get the data to predict StudentMaxVar.
            int MaxObs = StudentMaxVar;
            // Only a positive limit is enforced. With StudentMaxVar 8, a group with the mean
            // constant may have nobsvm up to 9 and a group without it up to 8; the first group
            // over its bound stops the method with a level-2 error.
            if (0 < MaxObs) {
                for (group_record g = first_group; g != null; g = g.next) {
                    if (0 != g.needmo) {
                        // Allow one degree of freedom for the extra mean parameter
                        if (g.nobsvm > MaxObs + 1) throw new QError(2, "a", xo);
                    } else {
                        if (g.nobsvm > MaxObs) throw new QError(2, "a", xo);
                    }
                }
            }

            // 20140919 Part of fix for QC 10585, #1
            theta_L_ForEngine =
                (double*)Module1.realloc(theta_L_ForEngine, (uint)((cresrv_nresrv + glo_nconst + glo_ntheta) * sizeof(double)));

            Module1.start_clock(4, this);

            Module1.remark(ListboxReplaceText, 1, ClassLibrary1.rr.xr("709_Reading data"), this);

            // Command 87 is the flag set by zz_WlsnewW, so the WLS file is opened for writing only
            // in that case; zz_WlsoldW clears it.
            if (0 != got[87]) {
                Module1.wls_open_for_write(this);
            }

            Module1.covin(theta_L_ForEngine, this);
            // Command 60 is recorded by zz_Missing, and command 86 by zz_Parmlist.
            if (0 != got[60]) Module1.miss(this);
            Module1.check_student_limit(this);
            if (0 != got[86]) Module1.parmlist(this);
            // When no user model exists, a default model is created so that the fit loops have
            // something to fit.
            if (null == first_model) Module1.model_create(ClassLibrary1.rr.xr("707_Default model"), this);
            Module1.ResolveAllConstraintIndices(this);

            /* reenter here in baseline loop */
            Module1.ApplyEqualityConstraints(this); //  new names in aps

            // The baseline snapshots start here; FitAllModels and the FitModelBy methods pass
            // these same copies to fit_model for every model.
            ParameterVectorBaseline = Module1.CopyParameterVector(ParameterVector);   // parameter vector baseline

            nth_baseline = glo_ntheta;     // glo_ntheta does not depend on the data for the baseline. We can still just do fread
            uint thpLength = (uint)((glo_nconst + nth_baseline) * sizeof(double));
            // Copies the leading glo_nconst + nth_baseline doubles; for 3 constants and 10
            // parameters that is 13 doubles, or 104 bytes.
            th_baseline = (double*)Module1.malloc(thpLength);
            Module1.memmove(th_baseline, theta_L_ForEngine, thpLength);


            // The first pass sums npath + ncov over all groups to size the index buffer.
            int total_npath_ncov = 0;
            for (group_record g = first_group; g != null; g = g.next) {
                total_npath_ncov = g.npath + g.ncov + total_npath_ncov;
            }

            ith_baseline = (int*)Module1.malloc((uint)(total_npath_ncov * sizeof(int)));

            // The second pass packs each group's covariance numbers and then its path numbers.
            // Groups with (ncov 2, npath 3) and (ncov 1, npath 4) give 10 ints, laid out as runs
            // of 2, 3, 1 and 4 entries in that order.
            total_npath_ncov = 0;
            for (group_record g = first_group; g != null; g = g.next) {
                Module1.memmove(ith_baseline + total_npath_ncov, g.ithc, (uint)(g.ncov * sizeof(int)));
                total_npath_ncov = g.ncov + total_npath_ncov;
                Module1.memmove(ith_baseline + total_npath_ncov, g.ithp, (uint)(g.npath * sizeof(int)));
                total_npath_ncov = g.npath + total_npath_ncov;
            }


            // Section main_loop

            Module1.prepare_fitting(this);     //       end of baseline_loop

        } catch (QError qe) {
            return this.UsualCatch(qe);
        }


        return 0;
    }




    /// <summary>
    /// Runs one iteration step on MostRecentModel and returns the step's code negated, so 0 still
    /// means success. Before any fit method has set MostRecentModel, it returns -99 without calling
    /// the iteration routine. A caught QError returns its level without negation.
    /// </summary>
    public unsafe int OneMoreIteration(CEngine.F_PassValueDelegate passValue) {    // new. called repeatedly in the iteration loop

        try {
            int qerr;
            if (null != MostRecentModel) {
                qerr = Module1.one_more_iteration(theta_L_ForEngine, MostRecentModel, passValue, this);
            } else {
                qerr = 99;  // QC 10585 #8
            }
            return -qerr;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }

    }






    // Control commands

    public int MeansAndIntercepts() {
        // glo_gotac is set before add_mean_structure runs, and command 22 is then recorded as on.
        try {
            glo_gotac = 1;
            Module1.add_mean_structure(this);
            return DollarYesOrNo(22, 1);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public void NextgroupCommand() {
        // Closes the current group and opens a new one after ArgumentNone accepts command 1.
        // Because the method is void, it reports failure only through the stored error
        // description.
        try {
            Module1.ArgumentNone(1, this);
            Module1.close_group(this);
            Module1.newgroup(this);
        } catch (QError qe) {
            this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Replaces one group's size and keeps glo_nstot equal to the sum by adding the difference:
    /// changing a group from 100 to 150 when glo_nstot is 300 makes it 350. Nothing is caught here.
    /// </summary>
    public int zz_SetNewSampleSize(int sampleSize, int groupNumber) {
        group_record specificGroup = Module1.GroupRecordFromGroupNumber(groupNumber, this);
        glo_nstot = (sampleSize - specificGroup.nsize) + glo_nstot;
        specificGroup.nsize = sampleSize;
        return 0;
    }

    // Tutorial mode calls this, with backslashes in the string.
    public int zz_GroupnameW(string strNewGroupName) {
        // The uniqueness check runs first, so a duplicate name leaves both the parse record and
        // the stored group name unchanged.
        try {
            // No two groups may have the same name. To make sure, check it.
            if (null != Module1.findothergroup(strNewGroupName, this))
                throw new QError(2, ClassLibrary1.su.Macro(ClassLibrary1.rr.xr("967_The group name, %1, is used for more than one group. Each group must have a unique name"), strNewGroupName), 967, xo);

            // Change the group's name so the code in parse1_c will see this new group name.
            parse1_this_group.name = strNewGroupName;

            // Generate the new passport based on that new group name.
            xo.Xml_SetGroupName(strNewGroupName);

            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Numeric options such as this one go through Module1.ArgumentDouble with their command number
    /// and return its result.
    /// </summary>
    public int zz_Crit1(double x) {
        try {
            return Module1.ArgumentDouble(11, x, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Fit function selectors change glo_kftype only when ArgumentNone returns 0, so a rejected
    /// command leaves the previous choice in place.
    /// </summary>
    public int zz_Uls() {
        try {
            int args = Module1.ArgumentNone(12, this);
            if (0 == args) glo_kftype = 2;
            return args;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Gls() {
        try {
            int args = Module1.ArgumentNone(13, this);
            if (0 == args) glo_kftype = 4;   // GLS_TYPE
            return args;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Time(double x) {
        try {
            return Module1.ArgumentDouble(14, x, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Yes/no options forward their flag to DollarYesOrNo with a fixed command number; any nonzero
    /// tf turns the option on.
    /// </summary>
    public int zz_Technical(int tf) {
        try {
            return DollarYesOrNo(15, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Nonpositive(int tf) {
        try {
            return DollarYesOrNo(23, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Samplemoments(int tf) {
        try {
            return DollarYesOrNo(24, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Unidentified(int tf) {
        try {
            return DollarYesOrNo(30, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Mods(double x) {
        try {
            return Module1.ArgumentDouble(31, x, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Uses the command index from UnknownStrings, the same index that NeedMatrix sets for
    /// standardized matrices.
    /// </summary>
    public int zz_Standardized(int intbool_tf) {
        try {
            return DollarYesOrNo((int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS, intbool_tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Impliedmoments(int intbool_tf) {
        try {
            return DollarYesOrNo(33, intbool_tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Residualmoments(int intbool_tf) {
        try {
            return DollarYesOrNo(34, intbool_tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Covest(int tf) {
        try {
            return DollarYesOrNo(35, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Corest(int tf) {
        try {
            return DollarYesOrNo(36, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Crdiff(int tf) {
        try {
            return DollarYesOrNo(37, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// zz_Bfgs, zz_Gnewt and zz_Xinc pass through only when command 62 (recorded by zz_Fyckma) is
    /// on; otherwise they return 0 and record nothing.
    /// </summary>
    public int zz_Bfgs() {
        try {
            if (0 == got[62])
                return 0;
            else
                return Module1.ArgumentNone(38, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Gnewt() {
        try {
            if (0 == got[62])
                return 0;
            else
                return Module1.ArgumentNone(39, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Crit2(double x) {
        try {
            return Module1.ArgumentDouble(40, x, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Sls() {
        try {
            int args = Module1.ArgumentNone(41, this);
            if (0 == args) glo_kftype = 3;
            return args;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Xinc(double x) {
        try {
            if (0 == got[62])
                return 0;
            else
                return Module1.ArgumentDouble(43, x, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Accepts seeds from 1 to 29999 inclusive. The generator is seeded before the command is
    /// recorded, so a failure in ArgumentInteger still leaves it reseeded. An out-of-range seed
    /// raises a level-2 error, and the catch stores the description and returns the level, as
    /// UsualCatch does.
    /// </summary>
    public int zz_Seed(int x) {
        try {
            if (x >= 1 && x <= 29999) {
                Module1.SeedWichmanRNG(x, this);
                return Module1.ArgumentInteger(44, x, this);
            } else
                throw new QError(2, ClassLibrary1.rr.xr("750_A random number seed must be between 1 and 29999 inclusive."), xo);
        } catch (QError qe) {
            SetQErrorDescription(qe.ShowReason);
            return qe.QErrorLevel;
        }
    }

    public int zz_Noscale(int tf) {
        try {
            return DollarYesOrNo(45, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Smc(int tf) {
        try {
            return DollarYesOrNo(47, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Zero is accepted here, unlike the positive-only counts such as zz_Bootfactor.
    /// </summary>
    public int zz_Iterations(int x) {
        try {
            return Module1.ArgumentNonNegativeInteger(48, x, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Bootfactor(int x) {
        try {
            return Module1.ArgumentPositiveInteger(49, x, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Allimpliedmoments(int tf) {
        try {
            return DollarYesOrNo(50, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Totaleffects(int tf) {
        try {
            return DollarYesOrNo(51, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Variablecount(int i) {
        try {
            return Module1.ArgumentPositiveInteger(52, i, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Ovariablecount(int i) {
        try {
            return Module1.ArgumentPositiveInteger(53, i, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Uvariablecount(int i) {
        try {
            return Module1.ArgumentNonNegativeInteger(54, i, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Factorscores(int tf) {
        try {
            return DollarYesOrNo(55, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Fisher(int i) {
        try {
            return Module1.ArgumentNonNegativeInteger(56, i, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Bootverify(int tf) {
        try {
            return DollarYesOrNo(59, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Montecarlo(int tf) {
        try {
            return DollarYesOrNo(71, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Chicorrect(int i) {
        try {
            return Module1.ArgumentNonNegativeInteger(61, i, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Fyckma() {
        try {
            return Module1.ArgumentNone(62, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Specran(int intbool_tf) {
        try {
            return DollarYesOrNo(63, intbool_tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Stores the flag directly; none of these three methods touch the got arrays.
    /// </summary>
    public int zz_BootParameters(int tf) {
        try {
            gotflags_BootParameters = (0 == tf ? false : true);
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_BootMoments(int tf) {
        try {
            gotflags_BootMoments = (0 == tf ? false : true);
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_ObservedInfo(int tf) {
        try {
            gotflags_ObservedInfo = (0 == tf ? false : true);
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Ml() {
        try {
            int args = Module1.ArgumentNone(66, this);
            if (0 == args) glo_kftype = 0;
            return args;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Irls() {
        try {
            int args = Module1.ArgumentNone(68, this);
            if (0 == args) glo_kftype = 1;
            return args;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Adf() {
        try {
            int args = Module1.ArgumentNone(69, this);
            if (0 == args) glo_kftype = 5;   // ADF_TYPE
            return args;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Normalitycheck(int tf) {
        try {
            return DollarYesOrNo(70, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Bootadf(int tf) {
        try {
            return DollarYesOrNo(72, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Bootml(int tf) {
        try {
            return DollarYesOrNo(73, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Bootgls(int tf) {
        try {
            return DollarYesOrNo(74, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Bootsls(int tf) {
        try {
            return DollarYesOrNo(75, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Bootuls(int tf) {
        try {
            return DollarYesOrNo(76, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Both input choices mark the input type as used, with fMLTypeWasAskedFor 0 for ML and 1 for
    /// unbiased input.
    /// </summary>
    public unsafe int zz_MLInput() {
        try {
            BiasTracker->fMLTypeWasAskedFor = 0;
            BiasTracker->biases_fMLTypeWasUsedLastTime = 1;
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public unsafe int zz_UnbiasedInput() {
        try {
            BiasTracker->fMLTypeWasAskedFor = 1;
            BiasTracker->biases_fMLTypeWasUsedLastTime = 1;
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Both fit choices mark the fit type as used, with fitFMLType 0 for ML and 1 for unbiased.
    /// </summary>
    public unsafe int zz_FitML() {
        try {
            BiasTracker->fitFMLType = 0;
            BiasTracker->biases_fFitFMLTypeWasUsedLastTime = 1;
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public unsafe int zz_FitUnbiased() {
        try {
            BiasTracker->fitFMLType = 1;
            BiasTracker->biases_fFitFMLTypeWasUsedLastTime = 1;
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// A negative count turns command 80 off; zero or more is recorded as the command's value.
    /// </summary>
    public int zz_Permute(int i) {
        try {
            if (i >= 0)
                return Module1.ArgumentNonNegativeInteger(80, i, this);
            else
                return DollarYesOrNo(80, 0);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Bootbs(int tf) {
        try {
            return DollarYesOrNo(81, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Values below 0.001, including zero and negatives, turn the interval off. For example, 90 is
    /// recorded as given and 0.0005 disables the interval; zz_Confidencebc applies the same rule to
    /// command 83.
    /// </summary>
    public int zz_Confidencepc(double x) {   // double
        try {
            if (x < 0.001)
                return DollarYesOrNo(82, 0);
            else
                return Module1.ArgumentDouble(82, x, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Confidencebc(double x) {   // double
        try {
            if (x < 0.001)
                return DollarYesOrNo(83, 0);
            else
                return Module1.ArgumentDouble(83, x, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    // QC 10302 had to change this to send a decent string (UTF16)
    public int zz_UserW(string aString) {  // string
        // The name is stored only when command 84 is accepted, so a rejected call keeps the
        // earlier name.
        try {

            int args = Module1.ArgumentString(84, this);
            if (0 == args) {
                user_libname = aString;
            }
            return args;

        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Parmlist() {
        try {
            return Module1.ArgumentNone(86, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    // QC 10302 had to change this to send a decent string (UTF16)
    public int zz_WlsnewW(string aString) {
        // Selects WLS (code 6), stores the file name and clears command 88, so a later
        // SaveBaselineModel sees command 87 and opens the file for writing.
        try {
            int args = Module1.ArgumentString(87, this);
            if (0 == args) {
                glo_kftype = 6;
                wls_filename = aString;
                got[88] = 0;
            }
            return args;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    // QC 10302 had to change this to send a decent string (UTF16)
    public int zz_WlsoldW(string aString) {
        // Mirror of zz_WlsnewW that clears command 87 instead, so SaveBaselineModel does not open
        // the file for writing.
        try {
            int args = Module1.ArgumentString(88, this);
            if (0 == args) {
                glo_kftype = 6;
                wls_filename = aString;
                got[87] = 0;
            }
            return args;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Wlsbootstrap(int i) {
        try {
            return Module1.ArgumentPositiveInteger(89, i, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Permutedetail(int tf) {
        try {
            return DollarYesOrNo(138, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int zz_Spreadsheet(int tf) {
        try {
            return DollarYesOrNo(141, tf);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Records command 60, which makes SaveBaselineModel call miss and makes FitDefaultModels
    /// create plain default models.
    /// </summary>
    public int zz_Missing() {
        try {
            return Module1.ArgumentNone(60, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }




    /// <summary>
    /// Builds the saturated and independence models and passes both to fit_summary. The
    /// independence model is built between make_all_unbiassed and make_all_biassed, while the
    /// saturated model is built before that bracket.
    /// </summary>
    public int FitDefaultModels() {
        try {

            // Commands 23 and 60 are the flags recorded by zz_Nonpositive and zz_Missing; with
            // either on, both models are created as ordinary named models instead of by saturate
            // and null_models.
            if (0 != got[23] || 0 != got[60])
                saturated_model = Module1.model_create(ClassLibrary1.rr.xr("710_Saturated model"), this);
            else
                saturated_model = Module1.saturate(ClassLibrary1.rr.xr("710_Saturated model"), this);


            Module1.make_all_unbiassed(this);
            if (0 != got[23] || 0 != got[60])
                null_model = Module1.model_create(ClassLibrary1.rr.xr("727_Independence model"), this);
            else
                null_model = Module1.null_models(this);


            Module1.make_all_biassed(this);

            // With missing data, the saturated fit is fixed at f 0 and df 0. If the saturated
            // model has 20 parameters and the independence model 8, df becomes 12; with fits of
            // 150.3 and 40.1, f becomes 110.2 and its chi-square probability is computed. A df
            // that is not positive gives a probability of -1.0.
            if (0 != got[60]
                && Module1.SaturatedOK(this)) {
                    saturated_model.nparams = Module1.SaturatedNparams(this);
                    saturated_model.ndf = 0;
                    saturated_model.f = 0.0;
                    if (Module1.IndependenceOK(this)) {
                        null_model.nparams = Module1.IndependenceNparams(this);
                        null_model.ndf = Module1.SaturatedNparams(this) - Module1.IndependenceNparams(this);
                        null_model.f = Module1.IndependenceFit(this) - Module1.SaturatedFit(this);
                        if (null_model.ndf > 0) {
                            null_model.probability = Module1.chi(null_model.f, null_model.ndf);
                        } else {
                            null_model.probability = -1.0;
                        }
                    }
                }



            Module1.fit_summary(null_model, saturated_model, this);
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }

    }

    public int IsIdentified() {      // A new public method
        return glo_ModelIsIdentified;
    }

    /// <summary>
    /// Counts variables as the caller sees them: when the group has the mean constant, the %
    /// variable is excluded, so nv 6 gives 5.
    /// </summary>
    public int NumberOfVariables(int GroupNumber) {   // not in original DLL
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            if (null == specificGroup) throw new QError(2, ClassLibrary1.rr.xr("664_There is no group with this group number."), xo);
            if (specificGroup.needmo != 0) {
                return specificGroup.nv - 1;
            } else {
                return specificGroup.nv;
            }
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int GetGroupNameW(int GroupNumber, ref string sGroupName) {
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            if (null == specificGroup) throw new QError(2, ClassLibrary1.rr.xr("664_There is no group with this group number."), xo);
            sGroupName = specificGroup.name;
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// VariableNumber is 1-based in the caller's view. With the mean constant present it is moved
    /// up by one, so 1 reads VariableVector[1] rather than the % entry at [0].
    /// </summary>
    public unsafe int VariableNameW(int VariableNumber, int GroupNumber, ref string sVname) {
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            if (null == specificGroup) throw new QError(2, ClassLibrary1.rr.xr("664_There is no group with this group number."), xo);
            /* Skip the % variable! */
            if (specificGroup.needmo != 0) ++VariableNumber;
            sVname = new string(specificGroup.VariableVector[VariableNumber-1].cname()); // variablegetaliasgeneral
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int IsModelVariableW(string sVariableName, int GroupNumber) {   // not in original DLL
        int j;
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            if (null == specificGroup) throw new QError(2, ClassLibrary1.rr.xr("664_There is no group with this group number."), xo);
            // Module1.VariableIndex returns 0 for a name it does not find, which becomes 0 here;
            // any other index gives 1.
            j = Module1.VariableIndex(sVariableName, specificGroup.VariableVector);
            if (0 == j)
                return 0;
            else return 1;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int VariableNumberW(string sVariableName, int GroupNumber) {   // not in original DLL
        int j;
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            if (null == specificGroup) throw new QError(2, ClassLibrary1.rr.xr("664_There is no group with this group number."), xo);
            // Lowered by one when the mean constant is present, to match VariableNameW numbering.
            // A name that is not found therefore returns 0 without the constant and -1 with it.
            j = Module1.VariableIndex(sVariableName, specificGroup.VariableVector);
            if (specificGroup.needmo != 0) j = j - 1;
            return j;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public double ChiSquareProbability(double ChiSquare, double df) {   // not in original DLL
        try {
            // Rejects a df that is not positive through check_positive before computing the
            // probability; a caught error comes back as its level converted to double.
            Module1.check_positive(df, ClassLibrary1.rr.xr("673_Degrees of freedom"), this);
            return Module1.chi(ChiSquare, df);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public unsafe double Ranf() {       // not in original DLL
        return Module1.WichmanUniform(wichmanRNG);
    }

    public int ntheta() {    // not in original DLL
        return glo_ntheta;
    }
    public int nconst() {    // not in original DLL
        return glo_nconst;
    }
    /// <summary>
    /// Per-group counts come straight from the group record, using the same group numbering that
    /// ParameterInfo reports.
    /// </summary>
    public int npath(int GroupNumber) {    // not in original DLL
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            return specificGroup.npath;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }
    public int ncov(int GroupNumber) {    // not in original DLL
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            return specificGroup.ncov;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }
    public int needmo(int GroupNumber) {    // not in original DLL
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            return specificGroup.needmo;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// These accessors read the raw per-group arrays at a zero-based offset with no range check, so
    /// CovNumber must lie in 0 to ncov-1 (and PathNumber in 0 to npath-1 for the path arrays).
    /// </summary>
    public unsafe int iicovl(int CovNumber, int GroupNumber) {    // not in original DLL
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            return *(specificGroup.iicovl + CovNumber);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public unsafe int iicovr(int CovNumber, int GroupNumber) {    // not in original DLL
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            return *(specificGroup.iicovr + CovNumber);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public unsafe int ithc(int CovNumber, int GroupNumber) {    // not in original DLL
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            return *(specificGroup.ithc + CovNumber);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public unsafe int ipathl(int PathNumber, int GroupNumber) {    // not in original DLL
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            return *(specificGroup.ipathl + PathNumber);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public unsafe int ipathr(int PathNumber, int GroupNumber) {    // not in original DLL
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            return *(specificGroup.ipathr + PathNumber);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public unsafe int ithp(int PathNumber, int GroupNumber) {    // not in original DLL
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            return *(specificGroup.ithp + PathNumber);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    // wininit
    public int TutorInitialize() {
        try {

            // Reports the fatal state if CovPart1 set it; otherwise the method returns 0.
            int FatalErr = FatalErrorHasOccurred();
            if (0 != FatalErr) return FatalErr;

            return 0;

        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    // __declspec(dllexport)  wmsetabort
    public void TutorAbort() {
        // Passes stop code 22 to set_windows_kbd_stop; TutorAbortModel passes 21 and Stop passes
        // 1.
        Module1.set_windows_kbd_stop(22);
    }

    // __declspec(dllexport)  wmsetabortmodel
    public void TutorAbortModel(int xNextModelIndex) {
        Module1.set_windows_kbd_stop(21);
    }

    public int Admissible() {      // new method    extern int MostRecentModel_AdmissResult
        return MostRecentModel_AdmissResult;
    }

    public int Stable() {          // new method    extern int MostRecentModel_StabilityResult;
        return MostRecentModel_StabilityResult;
    }

    /// <summary>
    /// Read-and-reset: returns the group's flag and clears it, so a second call returns 0 until the
    /// flag is set again. The two methods below follow the same pattern for their own flags.
    /// </summary>
    public int CouldntComputeImpliedCorrelation(int GroupNumber) {   // was NaNImplCorr
        group_record ThisGroup;
        int RetVal;
        try {
            ThisGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            RetVal = ThisGroup.CouldntComputeImpliedCorrelation; // 20140919 This fixes QC 9551, #2
            ThisGroup.CouldntComputeImpliedCorrelation = 0;
            return RetVal;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int CouldntComputeAllImpliedCorrelation(int GroupNumber) {  // was NaNAllImplCorr
        group_record ThisGroup;
        int RetVal;
        try {
            ThisGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            RetVal = ThisGroup.CouldntComputeAllImpliedCorrelation;  // 20140919 This fixes QC 9551, #3.
            ThisGroup.CouldntComputeAllImpliedCorrelation = 0;
            return RetVal;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int CouldntComputeStandardizedEffect(int GroupNumber) {  // was NaN_Standardized_effect
        group_record ThisGroup;
        int RetVal;
        try {
            ThisGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            RetVal = ThisGroup.CouldntComputeStandardizedEffect;  // 20140919 This fixes QC 9551, #4
            ThisGroup.CouldntComputeStandardizedEffect = 0;
            return RetVal;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }


    public double cmin() {    // CMIN was global
        try {
            // Fit accessors read MostRecentModel directly; a QError caught here returns its level
            // as a double.
            return MostRecentModel.f;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public double CMinSaturated() {  // SaturatedFit is global
        try {
            // Reads the saturated model built by FitDefaultModels; CMinNull reads the independence
            // model in the same way.
            return saturated_model.f;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public double CMinNull() {
        try {
            return null_model.f;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public double detsuf() {    // detsuf was global
        try {
            return detsuc_detsuf;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int npar() {
        try {
            return MostRecentModel.nparams;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int df() {
        // These accessors have no catch and return MostRecentModel's stored fields as they are.
        return MostRecentModel.ndf;
    }

    public double p() {
        return MostRecentModel.probability;
    }

    public double ncp() {
        return MostRecentModel.noncentrality;
    }

    public double ncplo() {
        return MostRecentModel.noncentrality_lo;
    }

    public double ncphi() {
        return MostRecentModel.noncentrality_hi;
    }

    /// <summary>
    /// RMSEA is sqrt(ncp / N / df), with N from CorrectedSampleSize. For ncp 12, N 200 and df 10
    /// that is sqrt(0.006), about 0.0775. The noncentrality is recomputed on each call; a model
    /// that cannot be tested, or that has df 0, gets a level-1 error.
    /// </summary>
    public double rmsea() {
        try {
            if (0 != Module1.CanTestModel(this)) {
                if (MostRecentModel.ndf != 0) // MostRecentModel.ndf is never negative for us
                {
                    Module1.ComputeNoncentrality(MostRecentModel);
                    return System.Math.Sqrt(MostRecentModel.noncentrality / Module1.CorrectedSampleSize(this) / MostRecentModel.ndf);
                }
            }
            throw new QError(1, ClassLibrary1.rr.xr("714_RMSEA is not defined."), xo);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }
        
    /// <summary>
    /// Uses the same formula with the lower noncentrality bound; rmseahi uses the upper bound.
    /// </summary>
    public double rmsealo() {
        try {
            if (0 != Module1.CanTestModel(this)) {
                if (MostRecentModel.ndf != 0) {
                    Module1.ComputeNoncentrality(MostRecentModel);
                    return System.Math.Sqrt(MostRecentModel.noncentrality_lo / Module1.CorrectedSampleSize(this) / MostRecentModel.ndf);
                }
            }
            throw new QError(1, ClassLibrary1.rr.xr("714_RMSEA is not defined."), xo);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public double rmseahi() {
        try {
            if (0 != Module1.CanTestModel(this)) {
                if (MostRecentModel.ndf != 0) {
                    Module1.ComputeNoncentrality(MostRecentModel);
                    return System.Math.Sqrt(MostRecentModel.noncentrality_hi / Module1.CorrectedSampleSize(this) / MostRecentModel.ndf);
                }
            }
            throw new QError(1, ClassLibrary1.rr.xr("714_RMSEA is not defined."), xo);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Passes a noncentrality of N * 0.0025 * df: with N 200 and df 10 that is 5.0, and the result
    /// is the right-tail probability of the model's f under that value.
    /// </summary>
    public double pclose() {
        try {

            if (0 != Module1.CanTestModel(this)) {
                if (MostRecentModel.ndf != 0) {
                    // 0.0025 = 0.05 * 0.05 = 0.05 squared
                    return Module1.practicalChinRightTail(MostRecentModel.f, MostRecentModel.ndf, Module1.CorrectedSampleSize(this) * 0.0025 * MostRecentModel.ndf);
                }
            }
            throw new QError(1, ClassLibrary1.rr.xr("715_pclose is not defined."), xo);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Looks up the lower-cased label and then, if a map exists, translates the baseline number
    /// into the last fitted model's numbering. For a label with baseline number 4 and
    /// ParameterIndexMap[3] equal to 2, it returns 2 when glo_ntheta is at least 2. A mapped number
    /// above glo_ntheta raises a level-1 error, as an unknown label does.
    /// </summary>
    public int ParameterNumberW(string sParameterName) {

        try {
            int k;
            // k is overwritten inside the condition when the map is used, so the value returned is
            // the mapped number.
            if (false == ParameterLabelToIndex.TryGetValue(sParameterName.ToLower(), out k) || (null != ParameterIndexMap && (k = ParameterIndexMap[k - 1]) > glo_ntheta))
                throw new QError(1, ClassLibrary1.su.Macro(ClassLibrary1.rr.xr("716_There is no parameter called '%1'."), sParameterName), xo);


            return k;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int NumberOfParameters() {   // NumberOfParameters
        return glo_ntheta;
    }

    public int ParameterNameW(int ParameterNumber, ref string sVname) {

        try {
            // Valid numbers run from 1 to glo_ntheta; the name comes from Module1.parnam.
            if (ParameterNumber >= 1 && ParameterNumber <= glo_ntheta) {
                sVname = Module1.parnam(ParameterNumber, this);
                return 0;
            } else {
                throw new QError(1, ClassLibrary1.su.Macro(ClassLibrary1.rr.xr("717_%1 is not a valid parameter number."), ParameterNumber), xo);
            }
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public unsafe double ParameterValue(int ParameterNumber) {
        try {
            // CheckParameterNumber validates the number before the buffer is read at offset
            // ParameterNumber-1.
            Module1.CheckParameterNumber(ParameterNumber, this);
            return theta_L_ForEngine[ParameterNumber - 1];
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public unsafe void PutParameterValue(int ParameterNumber, double ParameterValue) {
        try {
            // Writes into the same working buffer that fit_model receives, after the same check;
            // errors only set the description.
            Module1.CheckParameterNumber(ParameterNumber, this);
            theta_L_ForEngine[ParameterNumber - 1] = ParameterValue;
        } catch (QError qe) {
            this.UsualCatch(qe);
        }
    }

    public int GetShape(int GroupNumber, int MatrixNumber, ref int shape, ref int nrows, ref int ncolumns) {
        CArchivedMatrix matrix;
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            if (null == specificGroup) throw new QError(1, ClassLibrary1.rr.xr("718_There is no such group."), xo);


            matrix = specificGroup.archiver.mx(MatrixNumber);
            // Both dimensions being 0 means the matrix was not produced, which raises a level-1
            // error pointing the caller to NeedEstimates.
            if (0 == matrix.m_nrows && 0 == matrix.m_ncolumns) throw new QError(1, ClassLibrary1.rr.xr("719_This matrix is not available. Be sure to use the NeedEstimates method."), xo);


            shape = matrix.m_shape;
            nrows = matrix.m_nrows;
            ncolumns = matrix.m_ncolumns;


            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    // hidden   int NeedMatrix(group_record group , int matrixnumber, xxtype matrixcontents)
    public int NeedMatrix(int MatrixNumber, CMatrixArchiver.xxtype MatrixContents) {
        // Turns on the options a later fit needs to produce a matrix. The contents switch sets the
        // default for command 42 to 1000 and, for percentile or bias-corrected bounds, the default
        // for command 82 or 83 to 90. The number switch turns on the output commands behind that
        // matrix; unlisted numbers and plain estimates add nothing there.
        try {
            CMatrixArchiver archiver = this.first_group.archiver;
            switch (MatrixContents){
                case CMatrixArchiver.xxtype.MC_STANDARDERRORS:
                    Module1.SetCommandDefault(42, 1000, this);
                    break;
                case CMatrixArchiver.xxtype.MC_PCUPPERBOUNDS:   // POINTY CONFIDENCE INTERVAL
                case CMatrixArchiver.xxtype.MC_PCLOWERBOUNDS:
                    Module1.SetCommandDefault(42, 1000, this);
                    Module1.SetCommandDefault(82, 90, this);
                    break;
                case CMatrixArchiver.xxtype.MC_BCUPPERBOUNDS:   // BIAS CORRECTED CONFIDENCE INTERVAL
                case CMatrixArchiver.xxtype.MC_BCLOWERBOUNDS:
                    Module1.SetCommandDefault(42, 1000, this);
                    Module1.SetCommandDefault(83, 90, this);
                    break;
            }

            // Standardized variants add the UnknownStrings index to a base flag: 8, 11 and 14 add
            // it to 50, 33 and 24 respectively, while 7, 9, 10, 12, 13 and 15 set only the base
            // flag.
            switch (MatrixNumber) {
                case 2:
                    got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] = 1;
                    break;
                case 3:
                    got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] = 1;
                    break;
                case 4:
                    got[47] = 1;
                    break;
                case (int)EMatrixType.MDESkroneckerMtotalW1:
                case (int)EMatrixType.MDESDirectW1:
                case (int)EMatrixType.MDESIndirectW1:
                    got[51] = 1;
                    break;
                case 6:
                    got[55] = 1;
                    break;
                case 7:
                    got[50] = 1;
                    break;
                case 8:
                    got[50] = 1;
                    got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] = 1;
                    break;
                case 9:
                    got[50] = 1;
                    break;
                case 10:
                    got[33] = 1;
                    break;
                case 11:
                    got[33] = 1;
                    got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] = 1;
                    break;
                case 12:
                    got[33] = 1;
                    break;
                case 13:
                    got[24] = 1;
                    break;
                case 14:
                    got[24] = 1;
                    got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] = 1;
                    break;
                case 15:
                    // Jumps to case 13, so matrix 15 sets only command 24.
                    goto case 13;
                case (int)EMatrixType.MDESkroneckerStandardizedMtotalW1:
                case (int)EMatrixType.MDESStandardizedDirectW1:
                case (int)EMatrixType.MDESStandardizedIndirectW1:
                    got[(int)UnknownStrings.xZ_ZenraraDSTANDARDIZEDWEIGHTS] = 1;
                    got[51] = 1;
                    break;

            }


            return 0;

        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    // hidden   int NeedBootSampleEstimates(int n1) {
    public void NeedBootSampleEstimates(int MatrixNumber) {
        // can't call t, = get_root() within DLL, so we can't be sure the archiver exists at this time.
        try {

            // Asks for the matrix's estimates and sets the command 42 default of 1000, which
            // NeedMatrix does not set for estimates. It then marks bootstrap sample estimates as
            // wanted.
            NeedMatrix(MatrixNumber, CMatrixArchiver.xxtype.MC_ESTIMATES);
            Module1.SetCommandDefault(42, 1000, this);
            gotflags_BootSampleEstimates = true;
        } catch (QError qe) {
            this.UsualCatch(qe);
        }
    }

    public unsafe double GetSampleCovariance(int GroupNumber, int i, int j) {   // double
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            // Both values are derived by Module1 from the group's moment matrix scov together with
            // needmo.
            return Module1.CovFromMom(specificGroup.needmo, specificGroup.scov, i, j);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public unsafe double GetSampleMean(int GroupNumber, int i) {   // double
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            return Module1.MeanFromMom(specificGroup.needmo, specificGroup.scov, i);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }


    public int NObservedVariablesInModel(int GroupNumber) {   // not in original DLL
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            // Excludes the % variable when the mean constant is present, so nobsvm 5 gives 4.
            if (0 != specificGroup.needmo) {
                return specificGroup.nobsvm - 1;  // No % variable
            } else {
                return specificGroup.nobsvm;
            }
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// k is 1-based. With the constant present, entry k is read (skipping entry 0) and lowered by
    /// one: indobs 1,3,5,6 with k 1 gives 2. Without it, entry k-1 is returned as stored: indobs
    /// 2,4,5 with k 1 gives 2.
    /// </summary>
    public unsafe int IndexOfObservedVariableInModel(int GroupNumber, int k) {   // not in original DLL
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            if (0 != specificGroup.needmo) {
                return *(specificGroup.indobs + k) - 1;
            } else {
                return *(specificGroup.indobs + k - 1);
            }
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public unsafe int GetSampleMoments(int GroupNumber, double* Covariances, double* Means) {   // int
        group_record specificGroup;
        try {
            specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            // The return value is whatever MomentsToCovariances returns; the caller owns both
            // output buffers.
            return Module1.MomentsToCovariances(specificGroup.needmo, specificGroup.nobsvm, specificGroup.scov, Covariances, Means, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    // cgmxe
    public unsafe int GetMatrix(int GroupNumber, int MatrixNumber, CMatrixArchiver.xxtype MatrixContents, double* x, int PackSymmetric) {
        // Copies one archived matrix of the chosen kind into x. Symmetric matrices are stored
        // packed by lower-triangle rows: with PackSymmetric nonzero, the n(n+1)/2 values are
        // copied as they are, and otherwise they are expanded into a full n by n row-major array.
        // Other shapes copy rows times columns values. A kind with no data, or a 0 by 0 matrix,
        // raises a level-2 error.
        double *values = default(double*);   // int

        try {
            int i, j, k, ij;

            group_record specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            if (null == specificGroup)
                throw new QError(2, ClassLibrary1.rr.xr("718_There is no such group."), xo);

            CArchivedMatrix matrix = specificGroup.archiver.mx(MatrixNumber);


            switch (MatrixContents) {
                case CMatrixArchiver.xxtype.MC_ESTIMATES:
                    values = matrix.m_estimates;
                    break;
                case CMatrixArchiver.xxtype.MC_STANDARDERRORS:
                    values = matrix.m_StandardErrors;
                    break;
                case CMatrixArchiver.xxtype.MC_PCUPPERBOUNDS:
                    values = matrix.m_PCUpperBounds;
                    break;
                case CMatrixArchiver.xxtype.MC_PCLOWERBOUNDS:
                    values = matrix.m_PCLowerBounds;
                    break;
                case CMatrixArchiver.xxtype.MC_BCUPPERBOUNDS:
                    values = matrix.m_BCUpperBounds;
                    break;
                case CMatrixArchiver.xxtype.MC_BCLOWERBOUNDS:
                    values = matrix.m_BCLowerBounds;
                    break;
            }

            if (null != values) {
                int nrows = matrix.m_nrows;
                int ncolumns = matrix.m_ncolumns;
                if (nrows != 0 || ncolumns != 0) {
                    if (matrix.m_shape == CArchivedMatrix.ShapeSymmetric)  // QTSHAPE_SYMMETRIC
                    {
                            int nvar = nrows;

                                if (0 != PackSymmetric) {
                                    for (i = 0; i < (nvar + 1) * nvar / 2; i++)
                                            x[i] = values[i];
                                } else {

                                    // k walks the packed values in order while each value lands in
                                    // both mirror positions. For nvar 3, i 2 and j 1 read packed
                                    // index 4 and write x[7] and x[5]; diagonal entries write the
                                    // same cell twice.
                                    k = 0;
                                    for (i = 0; i < nvar; i++) {
                                        for (j = 0; j <= i; j++) {
                                            ij = i * nvar + j;
                                            int ji = j * nvar + i;
                                            double* val = &values[k++];
                                            x[ij] = *val;
                                            x[ji] = *val;
                                        }
                                    }

                                }
                    }
                    else {
        
                        int loopmax = matrix.m_ncolumns * matrix.m_nrows;
                        for (i = 0; i < loopmax; i++)
                            x[i] = values[i];
                    }

                    return 0;
                }
            }

            // Only do this if we didn't already return
            throw new QError(2, ClassLibrary1.rr.xr("719_This matrix is not available. Be sure to use the NeedEstimates method."), xo);


        } catch (QError qe) {
            return this.UsualCatch(qe);
        }

    }

    // cgsce
    public unsafe int GetMatrixElement(int GroupNumber, int MatrixNumber, CMatrixArchiver.xxtype MatrixContents, int row, int column, ref double x) {
        // Reads one element with zero-based indices. For symmetric storage, the larger index
        // selects the packed row, so row 2, column 1 and row 1, column 2 both read packed index 3
        // + 1 = 4. Other shapes use row-major ncolumns * row + column, so row 1, column 2 of a
        // 3-column matrix is index 5. Indices are not range-checked.
        double * values = default(double *);   // int

        try {
            group_record specificGroup = Module1.GroupRecordFromGroupNumber(GroupNumber, this);
            if (null == specificGroup)
                throw new QError(2, ClassLibrary1.rr.xr("718_There is no such group."), xo);


            CArchivedMatrix matrix = specificGroup.archiver.mx(MatrixNumber);

            switch (MatrixContents) {
                case CMatrixArchiver.xxtype.MC_ESTIMATES:
                    values = matrix.m_estimates;
                    break;
                case CMatrixArchiver.xxtype.MC_STANDARDERRORS:
                    values = matrix.m_StandardErrors;
                    break;
                case CMatrixArchiver.xxtype.MC_PCUPPERBOUNDS:
                    values = matrix.m_PCUpperBounds;
                    break;
                case CMatrixArchiver.xxtype.MC_PCLOWERBOUNDS:
                    values = matrix.m_PCLowerBounds;
                    break;
                case CMatrixArchiver.xxtype.MC_BCUPPERBOUNDS:
                    values = matrix.m_BCUpperBounds;
                    break;
                case CMatrixArchiver.xxtype.MC_BCLOWERBOUNDS:
                    values = matrix.m_BCLowerBounds;
                    break;
            }

            if (null != values) {
                int nrows = matrix.m_nrows;
                int ncolumns = matrix.m_ncolumns;
                if (nrows != 0 || ncolumns != 0) {
                    if (matrix.m_shape == CArchivedMatrix.ShapeSymmetric)  // QTSHAPE_SYMMETRIC
                    {
                        if (row > column) {
                            x = values[((row + 1) * row / 2 + column)];
                        } else {
                            x = values[((column + 1) * column / 2 + row)];
                        }

                    } else {

                        x = values[(matrix.m_ncolumns * row + column)];
                    }
                    return 0;
                }
            }

            // Only do this if we didn't already return
            throw new QError(2, ClassLibrary1.rr.xr("719_This matrix is not available. Be sure to use the NeedEstimates method."), xo);


        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// <summary>
    /// Fills x with the squares of the indices (0, 1, 4, 9 for n 4) and reads no engine state.
    /// </summary>
    public unsafe int GetDoubleArray(double* x, int n) {    // not in original DLL
        int i;
        for (i = 0; i < n; ++i)
            x[i] = i * i;
        return 0;
    }


    /// <summary>
    /// Fits each model from first_model in list order and stops at the end of the list or at the
    /// saturated or independence model. The loop also stops after a fit that returns 5, 7 or 22, or
    /// when ZenraraKbdCheck reports 2. The last fit's code is returned negated, or 0 when no model
    /// was fitted.
    /// </summary>
    public unsafe int FitAllModels(CEngine.F_ListboxReplaceTextStringDelegate ListboxReplaceText, CEngine.FBootUserCallBack_InitializeDelegate BootUserCallBack_Initialize, CEngine.FBootUserCallBack_CalculateEstimandDelegate BootUserCallBack_CalculateEstimand, CEngine.FBootUserCallBack_EstimandLabelDelegate BootUserCallBack_EstimandLabel, CEngine.F_PassValueDelegate passValue) {
        try {
            model m;
            int qErr = 0;
            for (m = first_model; null != m && m != saturated_model && m != null_model; m = m.next) {
                MostRecentModel = m;
                qErr = Module1.fit_model(m, nth_baseline, ParameterVectorBaseline, theta_L_ForEngine, th_baseline, ith_baseline, BootUserCallBack_Initialize, BootUserCallBack_CalculateEstimand, BootUserCallBack_EstimandLabel, passValue, this);
                if (qErr == 5) break;
                if (qErr == 7) break;
                if (Module1.ZenraraKbdCheck() == 2) break; // 20130805
                if (qErr == 22) break;
            }
            return -qErr;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }


    public void ClosePunchPoint() {
        Module1.NonpublicClosePunchPoint(this);
    }


    public void note(string aString, int HelpID) {
        xo.GlobalNote(aString, HelpID);
    }

    public void groupnote(string aString) {
        xo.GroupNote(aString, 0);
    }


    /// The following two variables used to be available just by calling pp(buf, d); etc.
    /// 
    /// extern INT student_maxvar;
    /// extern INT student_maxparam;
    public void nbc(int newMaxVar, int newMaxParam) {
        // SaveBaselineModel reads StudentMaxVar for its group size check, so nbc must run before
        // it for the limit to apply.
        StudentMaxVar = newMaxVar;       //* let beg est figure out. >30 var = too big. 
        StudentMaxParam = newMaxParam; 
    }


    /// <param name="ModelNumber">The model number. So, 1 must be used for model 1.</param>
    /// <param name="ListboxReplaceText">For error messages.</param>
    public unsafe int FitModelByNumber(CEngine.F_ListboxReplaceTextStringDelegate ListboxReplaceText, int ModelNumber, CEngine.FBootUserCallBack_InitializeDelegate BootUserCallBack_Initialize, CEngine.FBootUserCallBack_CalculateEstimandDelegate BootUserCallBack_CalculateEstimand, CEngine.FBootUserCallBack_EstimandLabelDelegate BootUserCallBack_EstimandLabel, CEngine.F_PassValueDelegate passValue) {
        // Counts only the models other than the saturated and independence ones, starting at 1. If
        // the list ends first, which includes any ModelNumber of 0 or less, a level-1 error is
        // raised and no model is fitted. Unlike FitAllModels, this lookup finds models placed
        // after the default models.
        try {
            model m;
            int qErr = 0;
            int modelIndexBeingConsidered = 0;
            for (m = first_model; true; m = m.next) {
                if (null == m) throw new QError(1, ClassLibrary1.rr.xr("713_There is no model with this number."), xo);
                if (m != saturated_model && m != null_model) {
                    ++modelIndexBeingConsidered;
                    if (modelIndexBeingConsidered == ModelNumber) {
                        break;
                    }
                }
            }

            MostRecentModel = m;
            qErr = Module1.fit_model(m, nth_baseline, ParameterVectorBaseline, theta_L_ForEngine, th_baseline, ith_baseline, BootUserCallBack_Initialize, BootUserCallBack_CalculateEstimand, BootUserCallBack_EstimandLabel, passValue, this);
            return -qErr;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public unsafe int FitModelByNameW(string sModelName, CEngine.FBootUserCallBack_InitializeDelegate BootUserCallBack_Initialize, CEngine.FBootUserCallBack_CalculateEstimandDelegate BootUserCallBack_CalculateEstimand, CEngine.FBootUserCallBack_EstimandLabelDelegate BootUserCallBack_EstimandLabel, CEngine.F_PassValueDelegate passValue) {
        model m;
        int qErr = 0;
        // Names are compared ordinally, ignoring case, and the first match wins when two models
        // share a name; the default models are never matched.
        try {
            for (m = first_model; true; m = m.next) {
                if (null == m) throw new QError(1, ClassLibrary1.rr.xr("712_There is no model with this name."), xo);
                if (m != saturated_model && m != null_model) {
                    if (String.Equals(m.name, sModelName, StringComparison.OrdinalIgnoreCase)) {
                        break;
                    }
                }
            }

            MostRecentModel = m;
            qErr = Module1.fit_model(m, nth_baseline, ParameterVectorBaseline, theta_L_ForEngine, th_baseline, ith_baseline, BootUserCallBack_Initialize, BootUserCallBack_CalculateEstimand, BootUserCallBack_EstimandLabel, passValue, this);
            return -qErr;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }


    // From dlm.cpp
    public unsafe void TutorNewParam(int ParameterIndex, double NewValue) {
        try {
            // Writes at ParameterIndex-1 without the CheckParameterNumber call that
            // PutParameterValue makes.
            theta_L_ForEngine[ParameterIndex - 1] = NewValue;
        } catch (QError qe) {
            this.UsualCatch(qe);
        }
    }



    /// <summary>
    /// Sets up the clocks at the absolute start of an analysis.
    /// </summary>
    public unsafe int CovPart1() {
        // Starts timing for a run and clears punch_point. A QError here sets the fatal state,
        // after which CovPart1, TutorInitialize and SaveBaselineModel return 2 before doing any
        // work; an existing fatal state likewise skips the work and is returned.
        int FatalErr = FatalErrorHasOccurred();
        if (0 == FatalErr) {
            try
            {
                /* Section     clocktimes */
                punch_point = null;
                TimeAtAbsoluteStart = Module1.second();
                Module1.clkini(this);
                Module1.start_clock(2, this);
            } catch (QError qe) {
                EngineState = StateFatalErrorHasOccurred;       // Fatal error, in case any calls get made after this that try to use FILE* punch_point, etc.
                SetQErrorDescription(qe.ShowReason);
                return qe.QErrorLevel;
            }
        }
        return FatalErr;
    }


    /// <param name="ParameterNumber"></param>
    /// <param name="GroupNumber">1 for the first group, 2 for the second, 3 for the third, etc.</param>
    /// <param name="ParameterType"></param>
    /// <param name="LeftVariable"></param>
    /// <param name="RightVariable"></param>
    public unsafe void ParameterInfo(int ParameterNumber, ref int GroupNumber, ref int ParameterType, ref int LeftVariable, ref int RightVariable) {
       // Finds where a parameter number is used and reports its group (counted from 1), its kind
       // and its variables, searching paths before covariances within each group. Kinds are 1 for
       // a regression weight, 2 for a variance and 3 for an intercept (paths whose right end is
       // the constant slot), 4 for a covariance, and 5 for a covariance whose ends coincide away
       // from the constant. An in-range number that is never found changes only GroupNumber,
       // leaving it at the group count.
       try {
            if (ParameterNumber >= 1 && ParameterNumber <= glo_ntheta) {
                group_record g;
                int npath;
                int* pipathl, pipathr, piicovl, piicovr, pithp, pithc;
                List<ZenraraVariable> vv;
                int constant, covLeft;
                int ncov;
                int ipath_gnumber;
                int l;
                int covRight;
                int icov_gnumber;

                int pathLeft = 0;
                int pathRight = 0;

                GroupNumber = 0;   // Initialize it - MAY BE CHANGED
                for (g = this.first_group; null != g; g = g.next) {
                    npath = g.npath;
                    ncov = g.ncov;  /* ipmnobst:0029 */
                    // Backing the pointers up by one lets them be indexed from 1 up to npath or
                    // ncov directly.
                    pipathl = g.ipathl - 1;  /* since pointer arithmetic, not
                        index arithmetic, is used, these should be adjusted as follows. */
                    pipathr = g.ipathr - 1;
                    piicovl = g.iicovl - 1;
                    piicovr = g.iicovr - 1;
                    pithp = g.ithp - 1;
                    pithc = g.ithc - 1;
                    vv = g.VariableVector;
                    ++GroupNumber;
                    // constant is 1 when the group's first variable is %, and every reported
                    // variable number is shifted down by it.
                    constant = (Module1.eqi(vv[0].sname(), "%") ? 1 : 0);   // c1_cn

                    for (ipath_gnumber = 1; ipath_gnumber <= npath; ++ipath_gnumber) {
                        pathLeft = pipathl[ipath_gnumber];
                        pathRight = pipathr[ipath_gnumber];
                        if (ParameterNumber == pithp[ipath_gnumber]) {
                            LeftVariable = pathLeft - constant;
                            RightVariable = pathRight - constant;
                            // With the % variable present, a path with left end 3 and right end 1
                            // reports LeftVariable 2 and RightVariable 0; role 2 on variable index
                            // 2 makes it an intercept, and any other role makes it a variance.
                            if (pathRight == constant) {  // variance or mean
                                l = pathLeft - 1;
                                if (vv[l].role() == 2) {
                                    ParameterType = 3; // intercept
                                }
                                if (vv[l].role() != 2) {
                                    ParameterType = 2; // variance
                                }
                            } else {  // regression weight
                                ParameterType = 1;
                            }
                            return;
                        }
                    }

                    for (icov_gnumber = 1; icov_gnumber <= ncov; ++icov_gnumber) {
                        covLeft = piicovl[icov_gnumber];
                        covRight = piicovr[icov_gnumber];
                        if (ParameterNumber == pithc[icov_gnumber]) {
                            LeftVariable = covLeft - constant;
                            RightVariable = covRight - constant;
                            // A covariance with exactly one end on the constant, or with both ends
                            // on it, returns without setting ParameterType, so the caller keeps
                            // the value it passed in.
                            if (covLeft == covRight) { // not impossible, because two kinds of covariance: mean and obs
                                if (covLeft != constant) {
                                    ParameterType = 5;
                                }
                            } else if (covLeft != constant && covRight != constant) { // real covariance
                                ParameterType = 4;
                            }
                            return;
                        }
                    }
                }

                return;
            }

            // Only get here if the parameter number is invalid
            throw new QError(1, ClassLibrary1.su.Macro(ClassLibrary1.rr.xr("717_%1 is not a valid parameter number."), ParameterNumber), xo);   // patm_par
        } catch (QError qe) {
            this.UsualCatch(qe);
        }
    } // patm_par


    public void SamplesizeCommand(int i) {
        try {
            // A rejection that ArgumentPositiveInteger raises as a QError skips both assignments
            // below.
            Module1.ArgumentPositiveInteger(2, i, this);
            if (i == 1) {
                parse1_AnyGroupsWithNOfOneYet = 1;
            }
            parse1_nsamp = i;
        } catch (QError qe) {
            this.UsualCatch(qe);
        }
    }

    public int Covariances() {
        try {
            // Data-format commands 3 to 7 take no argument; each only records its command through
            // ArgumentNone.
            return Module1.ArgumentNone(3, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int Correlations() {
        try {
            return Module1.ArgumentNone(4, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int Means() {
        try {
            return Module1.ArgumentNone(5, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int StandarddeviationsCommand()
    {
        try {
            return Module1.ArgumentNone(6, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int RawdataCommand()
    {
        try {
            return Module1.ArgumentNone(7, this);
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }


    public void ShowTitleW(string aString) // wm
    {
        // Adds a Title section under the global summary, with the string as its one line; nothing
        // is caught here, so exceptions propagate to the caller.
        System.Xml.XmlElement section = xo.packager.StartSection(xo.Xml_GlobalSummaryNode(), "", ClassLibrary1.rr.xr("348_Title"), "same", 348);
        xo.packager.AddLine(section, aString, 0);
    }

    public string GetQErrorDescription() {
        // The error accessors pass through to the same error store that UsualCatch and CovPart1
        // write.
        return xo.GetQErrorDescription();
    }

    public int GetQErrorNumber() {
        return xo.GetQErrorNumber();
    }

    public int GetQErrorLevel() {
        return xo.GetQErrorLevel();
    }

    public void InitializeQErrorLevel() {
        xo.InitializeQErrorLevel();
    }

    public void SetQErrorLevel(int i) {
        xo.SetQErrorLevel(i);
    }

    public void SetQErrorNumber(int i) {
        xo.SetQErrorNumber(i);
    }

    public void SetQErrorDescription(string Message) {
        xo.SetQErrorDescription(Message);
    }

    /// <summary>
    /// Common QError handler: it stores the reason text for GetQErrorDescription and returns the
    /// error level as the caller's status code.
    /// </summary>
    public int UsualCatch(QError qe) {
        this.SetQErrorDescription(qe.ShowReason);
        return qe.QErrorLevel;
    }

    public void RunningLab(int tf) {   // new method, because use_dde is global, can't access
        use_dde = tf;
    }

    // __declspec(dllexport)  wmset_windows_kbd_stop
    public void Stop() {
        try {
            Module1.set_windows_kbd_stop(1);
        } catch (QError qe) {
            this.UsualCatch(qe);
        }
    }

    // __declspec(dllexport)  wmmio_no_write
    public void SuppressOutput() {            //  This is the internal method to keep results from being written to the punch file.
        xo.Xml_SuppressOutput();
    }


    // These values are used in mc.cpp in the global methods sta, imp
    public void SkipStandardizedImpliedMomentsMethod(int tf) {
        if (0 == tf)
            SkipStandardizedImpliedMoments = false;
        else
            SkipStandardizedImpliedMoments = true;
    }


    public void testit(String message) {
        MessageBox.Show("From mmane.cpp");                // A MessageBox that works even if the user killed the run window
    }

    // These methods are used in mmane.cpp in the global methods

    public int BootGetNobsvm() {
        // Both methods read the group returned by GetExportCurrentGroup; BootGetIndobs uses a
        // zero-based offset into indobs.
        return Module1.GetExportCurrentGroup(this).nobsvm;
    }

    public unsafe int BootGetIndobs(int index) {
        return *(Module1.GetExportCurrentGroup(this).indobs + index);
    }


    public void NewtResume(int intbool_x) {  // not in original DLL
        bNewtResume = (0 == intbool_x ? false : true);
    }


    public int GenerateDefaultCovariances(int tf) {   // not in original DLL
        try {
            // Any nonzero tf is normalized to 1, here and in GenerateDefaultVariances.
            if (0 == tf) prep_GenerateDefaultCovariances = 0; else prep_GenerateDefaultCovariances = 1;
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    public int GenerateDefaultVariances(int tf) {   // not in original DLL
        try {
            if (0 == tf) prep_GenerateDefaultVariances = 0; else prep_GenerateDefaultVariances = 1;
            return 0;
        } catch (QError qe) {
            return this.UsualCatch(qe);
        }
    }

    /// These two methods allow the caller to replace the values normally calculated for these default models.
    public void SetSaturatedFit(int intbool_OK, double Fit) {    // not in original DLL
        try {
            // Any nonzero intbool_OK becomes true; the fit value is stored as given, here and in
            // SetIndependenceFit.
            PresetDefaultModelFits_SaturatedOK = (0 == intbool_OK ? false : true);
            PresetDefaultModelFits_SaturatedFit = Fit;
        } catch (QError qe) {
            this.UsualCatch(qe);
        }
    }
    public void SetIndependenceFit(int intbool_OK, double Fit) { // not in original DLL
        try {
            PresetDefaultModelFits_IndependenceOK = (0 == intbool_OK ? false : true);
            PresetDefaultModelFits_IndependenceFit = Fit;
        } catch (QError qe) {
            this.UsualCatch(qe);
        }
    }


    private int FatalErrorHasOccurred() {
        // Returns 2 when the fatal state is set and 0 otherwise, so callers can return the value
        // directly as their status.
        return (StateFatalErrorHasOccurred == EngineState) ? StateFatalErrorHasOccurred : 0;
    }

    // From ms.cpp
    double mtest_epsmt;
    /// <summary>
    /// Thresholds for mtest, set through the two setters below; until those run, both fields hold
    /// 0.0.
    /// </summary>
    double mtest_deltmt;
    public double golden_p, golden_p1, golden_p2;
   
    public void setMtestEpsmt(double x){
        mtest_epsmt = x;
    }

    public void setMtestDeltmt(double x) {
        mtest_deltmt = x;
    }

    /// <summary>
    /// Returns 1 only when deltm is at most mtest_deltmt and every |g[i]| for i below n is at most
    /// mtest_epsmt; otherwise it returns 0. With epsmt 1e-5 and deltmt 1e-4, deltm 5e-5 with g
    /// values 1e-6 and -2e-6 gives 1, while a g of 3e-5 or a deltm of 2e-4 gives 0. With n 0, only
    /// the deltm test applies.
    /// </summary>
    public unsafe int mtest(int n, double* g, double deltm) {
        int i, r;

        r = 0;
        if (deltm > mtest_deltmt) {
            return (r);
        }
        for (i = 0; i < n; ++i) {
            if (Module1.fabs(g[i]) > mtest_epsmt) {
                return (r);
            }
        }
        r = 1;
        return (r);
    } // mtest_

    public bool bNewtResume;

    #endregion Engine Code Modified for this Engine

    #region v3_
    /// <summary>
    /// disposing true runs DestroyManaged and false runs DestroyUnmanaged; both have empty bodies,
    /// so Dispose() otherwise only suppresses finalization.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
        if (disposing) {
            this.DestroyManaged();
        } else {
            this.DestroyUnmanaged();
        }
    }

    public void Dispose() {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion v3_


    /// <summary>
    /// SaveBaselineModel passes this callback to Module1.remark along with its progress message.
    /// </summary>
    public unsafe delegate int F_ListboxReplaceTextStringDelegate(int advanceLevel, string message);

    /// <summary>
    /// Callback given to OneMoreIteration and the fit methods, which pass it on unchanged to the
    /// Module1 routines.
    /// </summary>
    public unsafe delegate int F_PassValueDelegate(       // This is the callback definition from the Engine.
        int ICode,
        int IGroup,       // 0 1 2 
        int Row,         // 0 1 m
        int Column,
        double Value
    );

    /// <summary>
    /// Bootstrap callbacks that FitAllModels, FitModelByNumber and FitModelByNameW hand unchanged
    /// to fit_model.
    /// </summary>
    public unsafe delegate int FBootUserCallBack_InitializeDelegate(ref int nRows, ref int nColumns);

    public unsafe delegate int FBootUserCallBack_CalculateEstimandDelegate(int groupNumber, int bootstrapSampleNumber, int countEstimands);

    // Bootstrap Mode 1
    public unsafe delegate int FBootUserCallBack_EstimandLabelDelegate(int selectMatrixElementRowColumn, int estimandIndex1, int charIndex0, int groupNumber1);
}
