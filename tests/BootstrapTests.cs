using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

public static unsafe class BootstrapTestsData
{
    // Matrix k of group 1 (n values) from the archive.
    internal static double[] Get(CEngine ce, int k, CMatrixArchiver.xxtype what, int n = 1)
    {
        var x = new double[n];
        fixed (double* p = x) Assert.Equal(0, ce.GetMatrix(1, k, what, p, 1));
        return x;
    }

    // 200 cases of y = .5 x + e, x ~ N(0, 1), e ~ N(0, .75) (Box-Muller on System.Random(11)).
    internal static string[] Cases(int n = 200)
    {
        var r = new Random(11);
        Func<double> z = () => Math.Sqrt(-2 * Math.Log(1 - r.NextDouble())) * Math.Cos(2 * Math.PI * r.NextDouble());
        return Enumerable.Range(0, n).Select(i => { double x = z(); return $"{x:R} {.5 * x + Math.Sqrt(.75) * z():R}"; }).ToArray();
    }

    internal static CEngine Regression(string report, Action<CEngine> options, params string[] model)
    {
        var ce = new CEngine();
        ce.zz_InputvariablesW("x y");
        ce.RawdataCommand();
        foreach (var line in Cases()) Assert.Equal(0, ce.zz_DataW(line));
        foreach (var line in model.Length > 0 ? model : new[] { "y = (b) x + (1) e", "x (vx)", "e (ve)" }) ce.zz_StructureW(line);
        options(ce);
        ce.punchpath = Path.Combine(Path.GetTempPath(), report);
        return ce;
    }

    internal static XmlDocument Fit(CEngine ce, CEngine.FBootUserCallBack_InitializeDelegate init = null, CEngine.FBootUserCallBack_CalculateEstimandDelegate calc = null, CEngine.FBootUserCallBack_EstimandLabelDelegate label = null)
    {
        Assert.Equal(0, ce.SaveBaselineModel(null));
        Assert.Equal(0, ce.FitAllModels(null, init, calc, label, null));
        ce.ClosePunchPoint();
        var doc = new XmlDocument();
        doc.Load(ce.punchpath);
        return doc;
    }

    // The biased covariances (sxx, sxy, syy) of the 1000 samples that the bootstrap draws from the
    // seed: the same Wichmann-Hill stream through Ranf, case = floor(u * 200).
    internal static double[][] Samples(int seed, int size = 200)
    {
        var rng = new CEngine();
        rng.zz_Seed(seed);
        var data = Cases().Select(l => l.Split(' ').Select(double.Parse).ToArray()).ToArray();
        return Enumerable.Range(0, 1000).Select(b =>
        {
            var pick = Enumerable.Range(0, size).Select(k => data[(int)(rng.Ranf() * 200)]).ToArray();
            double mx = pick.Average(c => c[0]), my = pick.Average(c => c[1]);
            return new[] { pick.Average(c => (c[0] - mx) * (c[0] - mx)), pick.Average(c => (c[0] - mx) * (c[1] - my)), pick.Average(c => (c[1] - my) * (c[1] - my)) };
        }).ToArray();
    }

    internal static double[] Column(XmlDocument doc, string caption, int td) =>
        doc.SelectNodes(td == 0 ? caption : $"//table[caption='{caption}']/tbody/tr/td[{td}]").Cast<XmlNode>().Select(n => double.Parse(n.InnerText, System.Globalization.CultureInfo.InvariantCulture)).ToArray();

}

public class BootstrapTests
{
    // The bootstrap SEs of b, vx, ve on normal data are near the ML SEs (theory: SE of a bootstrap
    // SE from 200 samples is about 5%); the same seed gives the same report numbers.
    [Fact]
    public void StandardErrorsAreNearTheMlOnesAndRepeatWithTheSeed()
    {
        var ce = BootstrapTestsData.Regression("zenrara-boot-se.xml", c => { c.zz_Seed(7); c.NeedMatrix(10, CMatrixArchiver.xxtype.MC_STANDARDERRORS); });
        var doc = BootstrapTestsData.Fit(ce);
        var ml = BootstrapTestsData.Column(doc, "Parameters:", 3);
        var boot = BootstrapTestsData.Column(doc, "Model parameters:", 4);
        Assert.Equal(3, boot.Length);
        for (int i = 0; i < 3; i++) Assert.InRange(boot[i] / ml[i], 0.8, 1.25);
        var again = BootstrapTestsData.Column(BootstrapTestsData.Fit(BootstrapTestsData.Regression("zenrara-boot-se2.xml", c => { c.zz_Seed(7); c.NeedMatrix(10, CMatrixArchiver.xxtype.MC_STANDARDERRORS); })), "Model parameters:", 4);
        Assert.Equal(boot, again);
    }
}

public unsafe class BootstrapBoundsTests
{
    // PC bounds of the sample covariances, redone here: the same seed through Ranf picks the cases
    // of 1000 samples (case = floor(u * 200)); biased covariances, sorted; ranks 50 and 950.
    [Fact]
    public void PcAndBcBoundsBracketTheEstimateAndGetMatrixReturnsThem()
    {
        var ce = BootstrapTestsData.Regression("zenrara-boot-ci.xml", c =>
        {
            c.zz_Seed(7);
            c.NeedMatrix(13, CMatrixArchiver.xxtype.MC_PCLOWERBOUNDS);
            c.NeedMatrix(13, CMatrixArchiver.xxtype.MC_BCLOWERBOUNDS);
            c.NeedMatrix(14, CMatrixArchiver.xxtype.MC_PCLOWERBOUNDS);
        });
        BootstrapTestsData.Fit(ce);
        var est = BootstrapTestsData.Get(ce, 13, CMatrixArchiver.xxtype.MC_ESTIMATES, 3);
        var pcl = BootstrapTestsData.Get(ce, 13, CMatrixArchiver.xxtype.MC_PCLOWERBOUNDS, 3);
        var pcu = BootstrapTestsData.Get(ce, 13, CMatrixArchiver.xxtype.MC_PCUPPERBOUNDS, 3);
        var bcl = BootstrapTestsData.Get(ce, 13, CMatrixArchiver.xxtype.MC_BCLOWERBOUNDS, 3);
        var bcu = BootstrapTestsData.Get(ce, 13, CMatrixArchiver.xxtype.MC_BCUPPERBOUNDS, 3);
        for (int i = 0; i < 3; i++)
        {
            Assert.InRange(est[i], pcl[i], pcu[i]);
            Assert.InRange(est[i], bcl[i], bcu[i]);
        }
        // the correlation r_xy (element 1 of matrix 14) too
        Assert.InRange(BootstrapTestsData.Get(ce, 14, CMatrixArchiver.xxtype.MC_ESTIMATES, 3)[1], BootstrapTestsData.Get(ce, 14, CMatrixArchiver.xxtype.MC_PCLOWERBOUNDS, 3)[1], BootstrapTestsData.Get(ce, 14, CMatrixArchiver.xxtype.MC_PCUPPERBOUNDS, 3)[1]);
        var samples = BootstrapTestsData.Samples(7);
        var s = Enumerable.Range(0, 3).Select(i => samples.Select(v => v[i]).ToArray()).ToArray();
        for (int i = 0; i < 3; i++)
        {
            Array.Sort(s[i]);
            Assert.Equal(s[i][49], pcl[i], 10);
            Assert.Equal(s[i][949], pcu[i], 8);
        }
    }
}

public unsafe class BootstrapUserEstimandTests
{
    // b * vx is the model's covariance of x and y; the model is saturated, so it is the biased sample
    // covariance in every sample. Redone as in the bounds test: its SE and PC bounds (ranks 50, 950).
    [Fact]
    public void UserEstimandGetsItsStandardErrorAndBounds()
    {
        CEngine ce = null;
        ce = BootstrapTestsData.Regression("zenrara-boot-user.xml", c => { c.zz_Seed(7); c.zz_Confidencepc(90); c.NeedMatrix(16, CMatrixArchiver.xxtype.MC_STANDARDERRORS); });
        var doc = BootstrapTestsData.Fit(ce,
            (ref int r, ref int c) => { r = 1; c = 1; return 0; },
            (g, b, count) => { ce.resultMatrixTemp[0] = ce.ParameterValue(ce.ParameterNumberW("b")) * ce.ParameterValue(ce.ParameterNumberW("vx")); return 0; },
            (kind, i, ch, g) => ch < 3 ? (kind == 0 ? "BVX" : "bvx")[ch] : 0);
        var s = BootstrapTestsData.Samples(7).Select(v => v[1]).ToArray();
        Array.Sort(s);
        double se = Math.Sqrt(s.Sum(v => (v - s.Average()) * (v - s.Average())) / 999);
        string user = "table[caption='User-defined estimands:']/tbody/tr/td";
        Assert.Equal(Math.Round(se, 3), BootstrapTestsData.Column(doc, "//section[@kind='bootstrapstandarderrors']//" + user + "[4]", 0)[0]);
        Assert.Equal(new[] { Math.Round(s[49], 3), Math.Round(s[949], 3) }, new[] { 4, 5 }.Select(td => BootstrapTestsData.Column(doc, "//section[@kind='bootstrappc']//" + user + $"[{td}]", 0)[0]));
        Assert.Equal(3, doc.SelectNodes("//section[@kind='bootstrappc']//section[@caption='BVX']/table").Count);
    }
}

public class MonteCarloTests
{
    static CEngine Summary(bool montecarlo)
    {
        var ce = new CEngine();
        ce.SamplesizeCommand(200);
        ce.zz_InputvariablesW("x y");
        ce.Covariances();
        ce.zz_DataW("1");
        ce.zz_DataW("0.5 1");
        foreach (var line in new[] { "y = (b) x + (1) e", "x (vx)", "e (ve)" }) ce.zz_StructureW(line);
        if (montecarlo) ce.zz_Montecarlo(1);
        ce.NeedMatrix(16, CMatrixArchiver.xxtype.MC_STANDARDERRORS);
        ce.punchpath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zenrara-montecarlo.xml");
        return ce;
    }

    // Monte Carlo draws normal samples of 200 from the sample moments, so it needs no raw data; its
    // samples' SEs are near the ML SEs (1000 samples: the SE of an SE is about 2%).
    [Fact]
    public void MonteCarloGivesItsSamplesResultsWithoutRawData()
    {
        var ce = Summary(true);
        var doc = BootstrapTestsData.Fit(ce);
        var ml = BootstrapTestsData.Column(doc, "Parameters:", 3);
        var mc = BootstrapTestsData.Column(doc, "Model parameters:", 4);
        Assert.Equal(3, mc.Length);
        for (int i = 0; i < 3; i++) Assert.InRange(mc[i] / ml[i], 0.9, 1.1);
        Assert.Contains("Bootstrap samples used: 1000;", doc.InnerText);

        ce = Summary(false);
        Assert.Equal(0, ce.SaveBaselineModel(null));
        Assert.NotEqual(0, ce.FitAllModels(null, null, null, null, null));
        Assert.StartsWith("Bootstrapping needs the raw data of", ce.GetQErrorDescription());

        // Monte Carlo samples have no raw data for an ADF weight: Bootadf needs ADF estimation
        ce = Summary(true);
        ce.zz_Bootadf(1);
        Assert.Equal(0, ce.SaveBaselineModel(null));
        Assert.Equal(2, ce.FitAllModels(null, null, null, null, null));
        Assert.Equal("With Monte Carlo samples, the ADF discrepancy of Group Number 1 needs ADF estimation.", ce.GetQErrorDescription());
    }
}

public class BootverifyTests
{
    // z, missing in 3 of the 11 cases, is not in the model: every case is drawn, and Bootverify
    // lists how often each of the 11 is in a sample (11 draws).
    [Fact]
    public void CasesMissingOnlyAVariableOutsideTheModelAreDrawn()
    {
        var ce = new CEngine();
        ce.zz_Missing();
        ce.MeansAndIntercepts();
        ce.zz_InputvariablesW("x y z");
        ce.RawdataCommand();
        foreach (var line in new[] { "1 2 .", "2 1.5 1", "3 4 .", "4 3.5 2", "5 6 3", "2.5 3 .", "3.5 3 1", "6 5 2", "1 2.5 3", "1.5 2.5 4", "4.5 5 1" })
            Assert.Equal(0, ce.zz_DataW(line));
        foreach (var line in new[] { "y = (a) + (b) x + (1) e", "x = (mx)", "x (vx)", "e (ve)" }) ce.zz_StructureW(line);
        ce.zz_Bootverify(1);
        ce.NeedMatrix(16, CMatrixArchiver.xxtype.MC_STANDARDERRORS);
        ce.punchpath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zenrara-bootverify.xml");
        var line1 = BootstrapTestsData.Fit(ce).SelectSingleNode("//line[starts-with(., 'Bootstrap sample 1, group 1:')]").InnerText;
        var counts = line1.Substring(line1.IndexOf(':') + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        Assert.Equal(11, counts.Length);
        Assert.Equal(11, counts.Sum());
    }
}

public class PermutationTests
{
    // Correlations r_xy .5, r_yz .6, r_xz .35 (N 200). A chain fits by the partial correlation of
    // its ends given its middle: middle y .072 (CMIN = -200 ln(1 - .072^2) = 1.04, df 1), middle z
    // .387, middle x .524. Of the 6 orders of the variables, 2 put each variable in the middle.
    static double P(bool detail, params string[] model)
    {
        var ce = new CEngine();
        ce.SamplesizeCommand(200);
        ce.zz_InputvariablesW("x y z");
        ce.Covariances();
        foreach (var line in new[] { "1", ".5 1", ".35 .6 1" }) ce.zz_DataW(line);
        foreach (var line in model) ce.zz_StructureW(line);
        Assert.Equal(0, ce.zz_Seed(3));
        Assert.Equal(0, ce.zz_Permute(60));
        if (detail) ce.zz_Permutedetail(1);
        ce.punchpath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zenrara-permute.xml");
        var doc = BootstrapTestsData.Fit(ce);
        // Permutedetail: each permutation's order of the variables and its fit
        var lines = doc.SelectNodes("//section[@kind='permutationtest']/*").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        Assert.Equal(detail ? 60 : 0, lines.Count(l => l.Contains(", Group 1")));
        Assert.Equal(detail ? 60 : 0, lines.Count(l => l.StartsWith("iterations=")));
        string line1 = doc.SelectSingleNode("//section[@kind='permutationtest']").InnerText;
        return double.Parse(System.Text.RegularExpressions.Regex.Match(line1, @"p = ([0-9.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    // The chain through y fits: only its own 2 orders can fit as well, so p <= 1/3 (give or take the
    // random permutations); x as the common cause of y and z (the chain through x, CMIN 63.8) fits
    // worst: the 4 other orders fit better, so p >= 2/3.
    [Fact]
    public void PermutationTestReportsPForAModelThatFitsAndOneThatDoesNot()
    {
        Assert.InRange(P(true, "y = (a) x + (1) e1", "z = (c) y + (1) e2"), 0.0, 0.45);
        Assert.InRange(P(false, "y = (a) x + (1) e1", "z = (c) x + (1) e2"), 0.55, 1.0);
    }
}

public class BootstrapDiscrepancyTests
{
    // The regression is saturated, so a sample's implied moments are its own moments S_b: the mean of
    // N F_ML = N (log|S_b| - log|S| + tr(S S_b^-1) - 2) over the samples, redone from the Ranf stream
    // (near 3: N F_ML is asymptotically chi-square with p(p+1)/2 = 3 df).
    [Fact]
    public void BootmlShowsTheDistributionOfTheMlDiscrepancy()
    {
        var doc = BootstrapTestsData.Fit(BootstrapTestsData.Regression("zenrara-bootml.xml", c => { c.zz_Seed(5); c.zz_Bootml(1); c.NeedMatrix(16, CMatrixArchiver.xxtype.MC_STANDARDERRORS); }));
        var m = System.Text.RegularExpressions.Regex.Match(doc.InnerText, @"ML discrepancy \(implied vs pop\).*?N = 1000.*?Mean = (\d+\.\d{3})", System.Text.RegularExpressions.RegexOptions.Singleline);
        var all = BootstrapTestsData.Samples(5);
        var cases = BootstrapTestsData.Cases().Select(l => l.Split(' ').Select(double.Parse).ToArray()).ToArray();
        double mx = cases.Average(c => c[0]), my = cases.Average(c => c[1]);
        double a = cases.Average(c => (c[0] - mx) * (c[0] - mx)), h = cases.Average(c => (c[0] - mx) * (c[1] - my)), d = cases.Average(c => (c[1] - my) * (c[1] - my));
        double mean = all.Average(v =>
        {
            double det = v[0] * v[2] - v[1] * v[1];
            return 200 * (Math.Log(det / (a * d - h * h)) + (a * v[2] - 2 * h * v[1] + d * v[0]) / det - 2);
        });
        Assert.Equal(Math.Round(mean, 3), double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture));
    }
}

public class BollenStineTests
{
    static double P(params string[] model)
    {
        var ce = new CEngine();
        ce.zz_InputvariablesW("x1 x2 x3 x4");
        ce.RawdataCommand();
        foreach (var line in FitTests.Raw) ce.zz_DataW(line);
        foreach (var line in model) ce.zz_StructureW(line);
        ce.zz_Bootbs(1);
        ce.NeedMatrix(16, CMatrixArchiver.xxtype.MC_STANDARDERRORS);
        ce.punchpath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zenrara-bollenstine.xml");
        var m = System.Text.RegularExpressions.Regex.Match(BootstrapTestsData.Fit(ce).InnerText, @"Bollen-Stine bootstrap p = (\d\.\d{3})");
        return double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    // Samples of the data transformed to fit the model exactly: the share that fits worse than the
    // model. The one-factor model fits the 40 cases (CMIN .186, df 2, ML p .91; with normal data the
    // Bollen-Stine p is near the ML one); x1 uncorrelated with
    // x2..x4 does not (CMIN 51.2, df 5, ML p 8e-10; the correlations of x1 are .54 to .64).
    [Fact]
    public void BollenStinePIsLargeForAFittingModelAndSmallForAPoorOne()
    {
        Assert.InRange(P("x1 = (1) F + (1) e1", "x2 = F + (1) e2", "x3 = F + (1) e3", "x4 = F + (1) e4"), 0.8, 1.0);
        Assert.InRange(P("x1 = (1) F + (1) e1", "x2 = (0) F + (1) e2", "x3 = (0) F + (1) e3", "x4 = (0) F + (1) e4"), 0.0, 0.01);
    }
}

public unsafe class BootfactorTests
{
    // Bootfactor 4: samples of 4 N = 800 cases, standard errors times sqrt 4 (redone from the Ranf
    // stream); confidence intervals are not reported then.
    [Fact]
    public void BootfactorScalesTheStandardErrorsAndDropsTheBounds()
    {
        var ce = BootstrapTestsData.Regression("zenrara-bootfactor.xml", c => { c.zz_Seed(9); c.zz_Bootfactor(4); c.NeedMatrix(13, CMatrixArchiver.xxtype.MC_PCLOWERBOUNDS); });
        var doc = BootstrapTestsData.Fit(ce);
        var se = BootstrapTestsData.Get(ce, 13, CMatrixArchiver.xxtype.MC_STANDARDERRORS, 3);
        var samples = BootstrapTestsData.Samples(9, 800);
        for (int i = 0; i < 3; i++)
        {
            var v = samples.Select(x => x[i]).ToArray();
            Assert.Equal(2 * Math.Sqrt(v.Sum(x => (x - v.Average()) * (x - v.Average())) / 999), se[i], 10);
        }
        Assert.Contains("Bootstrap confidence intervals are not reported because you specified a bootfactor value greater than 1.", doc.InnerText);
        Assert.Null(doc.SelectSingleNode("//section[@kind='bootstrappc']"));
    }
}

public class BootstrapSeedTests
{
    // The SEs of the sample covariances of two models depend only on the samples: every model starts
    // from the seed (COriginalRNG), so they are the same; with Specran the second model goes on with
    // the stream and gets other samples.
    static string[][] SampleCovarianceSes(bool specran)
    {
        var doc = BootstrapTestsData.Fit(BootstrapTestsData.Regression("zenrara-specran.xml", c =>
        {
            c.zz_Seed(4);
            if (specran) c.zz_Specran(1);
            c.zz_ModelW("one", "b = 0.5");
            c.zz_ModelW("two", "b = 0.6");
            c.NeedMatrix(13, CMatrixArchiver.xxtype.MC_STANDARDERRORS);
        }));
        return doc.SelectNodes("//table[caption='Sample Covariances - Standard Errors']").Cast<XmlNode>().Select(t => t.SelectNodes("tbody/tr/td[@class='number']").Cast<XmlNode>().Select(n => n.InnerText).ToArray()).ToArray();
    }

    [Fact]
    public void EveryModelGetsTheSameSamplesUnlessSpecran()
    {
        var same = SampleCovarianceSes(false);
        Assert.Equal(2, same.Length);
        Assert.Equal(same[0], same[1]);
        var other = SampleCovarianceSes(true);
        Assert.Equal(same[0], other[0]);
        Assert.NotEqual(other[0], other[1]);
    }
}

public unsafe class BootstrapEffectsTests
{
    // The effect of x on y (e is a unique variable, left out) is b = sxy / sxx in every sample:
    // total = direct, indirect 0; its PC bounds redone from the Ranf stream (ranks 50, 950). The
    // standardized total effect is r_xy, so its bounds are those of the sample correlation (to the
    // minimiser's precision).
    [Fact]
    public void EffectsGetTheirBounds()
    {
        var ce = BootstrapTestsData.Regression("zenrara-boot-effects.xml", c =>
        {
            c.zz_Seed(7);
            foreach (int k in new[] { 4, 5, 7, 10, 14, 19, 20, 21 }) c.NeedMatrix(k, CMatrixArchiver.xxtype.MC_PCLOWERBOUNDS);
        });
        var doc = BootstrapTestsData.Fit(ce);
        var b = BootstrapTestsData.Samples(7).Select(v => v[1] / v[0]).OrderBy(v => v).ToArray();
        var lo = CMatrixArchiver.xxtype.MC_PCLOWERBOUNDS;
        var up = CMatrixArchiver.xxtype.MC_PCUPPERBOUNDS;
        Assert.Equal(b[49], BootstrapTestsData.Get(ce, 5, lo)[0], 1e-5);    // b is refitted: to the minimiser's precision
        Assert.Equal(b[949], BootstrapTestsData.Get(ce, 5, up)[0], 1e-5);
        Assert.Equal(BootstrapTestsData.Get(ce, 5, up), BootstrapTestsData.Get(ce, 19, up));
        Assert.Equal(new[] { 0.0 }, BootstrapTestsData.Get(ce, 20, up).Select(v => Math.Round(v, 12)));
        // the indirect effect is 0 in every sample: its two-tailed p is not applicable (1.7e307), printed "..."
        Assert.Equal("...", doc.SelectSingleNode("//table[caption='Indirect Effects - Two Tailed Significance (PC)']/tbody/tr/td[2]").InnerText);
        Assert.Equal(BootstrapTestsData.Get(ce, 14, lo, 3)[1], BootstrapTestsData.Get(ce, 21, lo)[0], 1e-5);
        // the implied covariances of all variables (x, y: e is unique) are those of the observed ones
        Assert.Equal(BootstrapTestsData.Get(ce, 10, lo, 3), BootstrapTestsData.Get(ce, 7, lo, 3));
    }
}
