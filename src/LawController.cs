/*
 * Computes a regional markup percentage for a drug from a three-band coefficient table and applies
 * it to a base cost together with a fixed 1.1 factor. Drugs not flagged important, and calls
 * without a coefficient table, get zero percent and keep their base cost.
 */
using UnityEngine;

public class LawController {
    public LawController () {
    }

    /// <summary>
    /// Bands are cost ≤ 50, ≤ 500 and above, and psychoactive drugs use their own pair in each
    /// band. The result is the sum of the pair, in percent. For example, with base cost 120 and a
    /// non-psychoactive drug, the result is NormCoef2 + NormOptCoef2.
    /// </summary>
    public static float getRegionPercent (bool isImportantDrug, bool isPsychoactive, float baseCost,
                                          Belbetra.RegionCostCoef rcc) {
        if (!isImportantDrug || rcc == null) {
            return 0.0f;
        }
        float coef = 0.0f;
        float optCoef = 0.0f;

        if (baseCost <= 50.0f) {
            if (isPsychoactive) {
                coef = rcc.PsychoactiveCoef1;
                optCoef = rcc.PsychoactiveOptCoef1;
            } else {
                coef = rcc.NormCoef1;
                optCoef = rcc.NormOptCoef1;
            }
        } else if (baseCost <= 500.0f) {
            if (isPsychoactive) {
                coef = rcc.PsychoactiveCoef2;
                optCoef = rcc.PsychoactiveOptCoef2;
            } else {
                coef = rcc.NormCoef2;
                optCoef = rcc.NormOptCoef2;
            }
        } else {
            if (isPsychoactive) {
                coef = rcc.PsychoactiveCoef3;
                optCoef = rcc.PsychoactiveOptCoef3;
            } else {
                coef = rcc.NormCoef3;
                optCoef = rcc.NormOptCoef3;
            }
        }
            
        return coef + optCoef;
    }

    public static float ComputeRealCost (bool isImportantDrug, bool isPsychoactive, float baseCost,
                                         Belbetra.RegionCostCoef rcc) {
        if (!isImportantDrug || rcc == null) {
            return baseCost;
        }
        float percent = getRegionPercent(isImportantDrug, isPsychoactive, baseCost, rcc);
        return getRealCost(baseCost, percent);
    }

    public static float getRealCost (float baseCost, float p) {
        // For base 100 and p 25, the result is 100 × 1.25 × 1.1 = 137.5. The 1.1 factor applies
        // whenever this method is reached, but ComputeRealCost returns the bare base cost for
        // drugs that are not important.
        return baseCost * (1.0f + p / 100.0f) * 1.1f;
    }
}
