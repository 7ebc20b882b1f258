using System;
using System.Collections.Generic;
using System.IO;

public partial class CEngine
{
    public XmlOutputter xo;

    // The report template that XmlOutputter loads, shipped beside the library.
    public static string DefaultAmosemFilePath()
    {
        // CodeBase is a URI, so LocalPath turns it into a file path before the directory is taken.
        string dir = Path.GetDirectoryName(new Uri(typeof(CEngine).Assembly.CodeBase).LocalPath);
        return Path.Combine(dir, "amosem.xml");
    }

    public CEngine() : this(DefaultAmosemFilePath())
    {
    }

    public unsafe CEngine(string amosemFilePath)
    {
        // got, igot and fgot are indexed directly by option number, so 142 bounds the highest
        // option. The input methods read got[3..7] and got[60]; prepare_fitting reads got[11] and
        // got[40].
        got = new int[142];
        igot = new int[142];
        fgot = new double[142];
        isumf = new int[5, 3];
        cclock_ctime = new double[18];
        cclock_ctime2 = new double[18];
        cclock_ktime = new int[18];
        ParameterVector = new List<CParameter>();
        ParameterLabelToIndex = new Dictionary<string, int>();

        BiasTracker = (CBiasTracker*)Module1.malloc((uint)sizeof(CBiasTracker));
        BiasTracker->fMLTypeWasAskedFor = 1;
        wichmanRNG = (CWichmanRNG*)Module1.malloc((uint)sizeof(CWichmanRNG));
        wichmanRNG->s1 = wichmanRNG->s2 = wichmanRNG->s3 = 1;
        originalRNG = (COriginalRNG*)Module1.malloc((uint)sizeof(COriginalRNG));
        originalRNG->seed = 1;

        gShowRemarks = true;
        stringSpecial1 = "";
        user_libname = wls_filename = project_name = punchpath = "";
        stringDateTime1 = stringDateTime2 = stringDateTime3 = "";
        newt1_zenrara_diam = newt1_zenrara_DefaultDiam;
        newt1_zenrara_rat = newt1_zenrara_DefaultRat;
        mtest_epsmt = 1e-5;
        mtest_deltmt = 1e-3;
        prep_GenerateDefaultCovariances = 1;
        prep_GenerateDefaultVariances = 1;
        Module1.KbdStopRequest = 0;

        // Every input method throws QError with xo, so xo must be set and opened before newgroup
        // runs and before any of them can be called.
        xo = new XmlOutputter(amosemFilePath);
        xo.Xml_Open();
        Module1.newgroup(this);
    }
}
