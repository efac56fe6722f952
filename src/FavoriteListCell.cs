/*
 * Fills one row of the favorites list from a drug record: its name, its icon, a computed cost, and
 * the first substance, symptom and category found in the database. Tapping the row opens the
 * drug's info window. The favorite action removes the drug from saved favorites and then calls
 * back the owner, which on the favorites screen rebuilds the list.
 */
using System;
using System.Collections.Generic;
using Belbetra;
using UnityEngine;
using UnityEngine.UI;


public class FavoriteListCell : CellBase
{
    public Text  nameLabel;
    public Text  formLabel;
    public Text  costLabel;
    public Text  categoryLabel;
    public Text  symptomeLabel;
    public Text  substanceLabel;
    public Image categoryImage;
    public Image symptomeImage;
    public Image substanceImage;
    public Image drugImage;

    /// <summary>
    /// Set by the owning list through setFavoriteDelegate. It may stay null, in which case the
    /// removal happens with no callback.
    /// </summary>
    private BtnClickDelegate favoriteClickDelegate;

    private DrugSmallData drug;

    public FavoriteListCell():base(CellType.FavoriteListCellType)
    {}

    /// <summary>
    /// Costs are shown rounded to a whole number, so 12.6 becomes "13". Zero, negative values and
    /// values at or above int.MaxValue show "NA".
    /// </summary>
    public void setCostToLabel(float c)
    {
        if (c > 0 && c < int.MaxValue)
        {
            costLabel.text = c.ToString("f0");
        }
        else
        {
            costLabel.text = "NA";
        }
    }

    public void setDrug(DrugSmallData _drug)
    {
        drug = _drug;

        nameLabel.text = drug.Name.ToUpper();
        drugImage.sprite = WinManager.createDrugImgSprite(drug.DrugId);

        // The drug counts as important when any of its manufacturer links carries the flag. That
        // single flag goes into the cost rule together with the psychoactive flag, the minimum
        // cost and the active profile's region.
        List<ManufacturerLink> links = _drug.LoadManufacturersForForm();
        bool importantDrug = false;
        foreach (ManufacturerLink ml in links)
        {
            if (ml.ImportantDrug)
            {
                importantDrug = true;
                break;
            }
        }

        setCostToLabel(LawController.ComputeRealCost(importantDrug, drug.Psychoactive, drug.MinCost, Saves.getActiveProfile().regionData));

        var substancies = DatabaseController.instance.getBaseSubstancesForDrug(drug.DrugId);

        // Only the first entry of each lookup is shown. When a lookup is empty, its icon is hidden
        // and the label keeps whatever text the prefab had.
        if (substancies.Count > 0)
        {
            substanceLabel.text = substancies[0].SubstanceName;
        }
        else
        {
            substanceImage.gameObject.SetActive(false);
        }

        var symptomes = DatabaseController.instance.getBaseSymptomeForDrugId(drug.DrugId);

        if (symptomes.Count > 0)
        {
            symptomeLabel.text = symptomes[0].SymptomName;
        }
        else
        {
            symptomeImage.gameObject.SetActive(false);
        }

        var categories = DatabaseController.instance.getCategoriesForDrugId(drug.DrugId);

        if (categories.Count > 0)
        {
            categoryLabel.text = categories[0].CategoryName;
        }
        else
        {
            categoryImage.gameObject.SetActive(false);
        }


        formLabel.text = string.Empty;
    }

    public override void clicked()
    {
        DrugInfoWin win = WinManager.instance.PushWin(WinType.WinTypeDrugInfoWin).GetComponent<DrugInfoWin>();

        // "favorites" tells the info window which screen it was opened from.
        win.setDrugData(drug.DrugId, "favorites", string.Empty);
    }

    public void faforiteClicked()
    {
        // The saved list changes before the callback runs, so a callback that rebuilds from saved
        // favorites no longer sees this drug.
        Saves.removeFromFavorite(drug.DrugId);

        if (favoriteClickDelegate != null)
        {
            favoriteClickDelegate();
        }
    }

    public void setFavoriteDelegate(BtnClickDelegate _btnClickDelegate)
    {
        favoriteClickDelegate = _btnClickDelegate;
    }

}
