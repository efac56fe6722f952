using UnityEngine;

public class LawController {
    public LawController () {
    }

    /// <summary>
    /// Returns the regional markup percent for an essential drug, chosen by cost band (up to 50, up
    /// to 500, above 500) and by whether the drug is psychoactive. It is the sum of the two
    /// coefficients for that band.
    /// </summary>
    public static float getRegionPercent (bool isImportantDrug, bool isPsychoactive, float baseCost,
                                          Belbetra.RegionCostCoef rcc) {
        if (!isImportantDrug || rcc == null) {
            return 0.0f;
        }
        float p1 = 0.0f;
        float p2 = 0.0f;

        if (baseCost <= 50.0f) {
            if (isPsychoactive) {
                p1 = rcc.PsychoactiveCoef1;
                p2 = rcc.PsychoactiveOptCoef1;
            } else {
                p1 = rcc.NormCoef1;
                p2 = rcc.NormOptCoef1;
            }
        } else if (baseCost <= 500.0f) {
            if (isPsychoactive) {
                p1 = rcc.PsychoactiveCoef2;
                p2 = rcc.PsychoactiveOptCoef2;
            } else {
                p1 = rcc.NormCoef2;
                p2 = rcc.NormOptCoef2;
            }
        } else {
            if (isPsychoactive) {
                p1 = rcc.PsychoactiveCoef3;
                p2 = rcc.PsychoactiveOptCoef3;
            } else {
                p1 = rcc.NormCoef3;
                p2 = rcc.NormOptCoef3;
            }
        }
            
        return p1 + p2;
    }

    public static float ComputeRealCost (bool isImportantDrug, bool isPsychoactive, float baseCost,
                                         Belbetra.RegionCostCoef rcc) {
        // Non-essential drugs, or a missing region, keep their base cost, with no 10% factor
        // applied.
        if (!isImportantDrug || rcc == null) {
            return baseCost;
        }
        float percent = getRegionPercent(isImportantDrug, isPsychoactive, baseCost, rcc);
        return getRealCost(baseCost, percent);
    }

    /// <summary>
    /// Applies the percent markup and then a fixed factor of 1.1. For example, base 100 with p = 20
    /// gives 100 * 1.2 * 1.1 = 132.
    /// </summary>
    public static float getRealCost (float baseCost, float p) {
        return baseCost * (1.0f + p / 100.0f) * 1.1f;
    }
}
