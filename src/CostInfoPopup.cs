/*
 * A popup that explains a drug's price for the active profile's region: base cost, regional markup
 * percent and resulting cost, each with a localized label. It slides in from the bottom and out at
 * the top, and setData makes it hide itself after 3 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using Belbetra;

public class CostInfoPopup : Popup
{

    public Text baseCostLabel;
    public Text addCostLabel;
    public Text resultCostLabel;

    public Text baseCostValueLabel;
    public Text addCostValueLabel;
    public Text resultCostValueLabel;

    public Text sourceLabel;
    
	public override Window.eTranslation appearTranslation
	{
		get
		{
			return eTranslation.TranslationBottom;
		}
	}
	public override Window.eTranslation disappearTranslation
	{
		get
		{
			return eTranslation.TranslationTop;
		}
	}
    public static CostInfoPopup push()
    {
        return WinManager.instance.PushWin(@"Prefabs/popup/CostInfoPopup").GetComponent<CostInfoPopup>();
    }

    public void setData(bool isImportantDrug, bool isPsychoactive, float baseCost)
    {
		desapearTime = 3f;
		isAutoHide = true;
        Belbetra.RegionCostCoef activeRegion = Saves.getActiveProfile().regionData;
        // The markup percent depends on whether the drug is important or psychoactive, on the base
        // cost and on the region; getRealCost then applies it to the base cost.
        float percent = LawController.getRegionPercent(isImportantDrug, isPsychoactive, baseCost, activeRegion);

        baseCostLabel.text = Localization.localize("str_base_cost");
        addCostLabel.text = Localization.localize("str_add_cost") + " (" + activeRegion.RegionName + ")";
        resultCostLabel.text = Localization.localize("str_real_cost");

        // Amounts are shown with two decimals followed directly by the ruble suffix.
        baseCostValueLabel.text = baseCost.ToString("f2") + "руб.";
        addCostValueLabel.text = percent.ToString("f2") + "%";
        resultCostValueLabel.text = LawController.getRealCost(baseCost, percent).ToString("f2") + "руб.";

        sourceLabel.text = Localization.localize("str_cost_source");
    }

}
