// The engine's random numbers: the Wichmann-Hill generator (AS 183) behind CEngine.Ranf and zz_Seed.
using System;

partial class Module1
{
    // Wichmann & Hill (1982), Applied Statistics 31, 188-190: three multiplicative congruential
    // generators summed modulo 1. The sum is never an integer (the moduli are prime), so u is in (0, 1).
    internal static unsafe double WichmanUniform(CWichmanRNG* rng)
    {
        // Each state stays below its modulus, so every product stays under about 5.2 million.
        rng->s1 = 171 * rng->s1 % 30269;
        rng->s2 = 172 * rng->s2 % 30307;
        rng->s3 = 170 * rng->s3 % 30323;
        double u = rng->s1 / 30269.0 + rng->s2 / 30307.0 + rng->s3 / 30323.0;
        // The sum lies in (0, 3); subtracting its floor keeps the fraction.
        return u - Math.Floor(u);
    }

    // The one seed (1..29999, zz_Seed) starts all three generators, as the constructor's 1,1,1 does for seed 1.
    // COriginalRNG keeps it: the bootstrap and the permutation test of every model start from it.
    internal static unsafe void SeedWichmanRNG(int seed, CEngine ce)
    {
        ce.originalRNG->seed = seed;
        // A seed of 0 would hold every generator at 0; seeds up to 29999 lie below every modulus.
        ce.wichmanRNG->s1 = ce.wichmanRNG->s2 = ce.wichmanRNG->s3 = seed;
    }

    // A standard normal deviate by inversion of one uniform; WichmanUniform is inside (0, 1), so normdev1 never reports.
    internal static unsafe double g_sn_inverse(CWichmanRNG* rng)
    {
        return normdev1(WichmanUniform(rng), null);
    }
}
