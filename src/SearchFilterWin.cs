/*
 * Narrows a list of found drugs with checkbox filters and reports the result. setSearchData takes
 * the list and splits it into drugs whose overlap equals the given count and the rest. It then
 * sets each checkbox's starting state, fills the three form checkboxes from the most common forms
 * and runs updateSearchData once. Every checkbox change calls updateSearchData again, which
 * rebuilds the filtered list from the shared split lists and refreshes the count on the filter
 * button and title. The search button hands the filtered list to the delegate stored by
 * setDelegates, and the show button calls the other stored delegate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Belbetra;

/// <summary>
/// Receives the filtered drug list when the filter button is pressed while the filtered count is
/// not zero.
/// </summary>
public delegate void SearchFilterDelegate(List<ManufacturerFindedData>  drugInfo);

public class SearchFilterWin : Window {

    public RectTransform filters;
    public Text searchLabel;
    public Text searchBtnLabel;
    public Text showBtnLabel;
    public Button searchBtn;
    public Button showBtn;
    public Image btnBackground;

    public Text fullFitLabel;
    public Text partialFitLabel;
    public Text form1Label;
    public Text form2Label;
    public Text form3Label;
    public Text dietarySupplementLabel;
    public Text onlyForRecipeLabel;
    public Text homeopathyLabel;
    public Text impactOnAttentionLabel;
    public Text allowedWhisPregnancyLabel;
    public Text psychoactiveLabel;
    public Text alcoholLabel;
    public Text sugarLabel;
    public Image topLine;

    public CheckBox fullFitPoint;
    public CheckBox partialFitPoint;
    public CheckBox form1Point;
    public CheckBox form2Point;
    public CheckBox form3Point;
    public CheckBox dietarySupplementPoint;
    public CheckBox onlyForRecipePoint;
    public CheckBox homeopathyPoint;
    public CheckBox impactOnAttentionPoint;
    public CheckBox allowedWhisPregnancyPoint;
    public CheckBox psychoactivePoint;
    public CheckBox alcoholPoint;
    public CheckBox sugarPoint;

    /// <summary>
    /// Form ids matched against each drug's FormId: form3Id holds the most common form, form2Id the
    /// second and form1Id the third. They stay at 0 when fewer forms exist, but the matching
    /// checkbox is then left active, so it excludes nothing.
    /// </summary>
    public int form1Id;
    public int form2Id;
    public int form3Id;
    /// <summary>
    /// Count left after all filters, shown in the title and on the filter button; zero makes
    /// searchBtnClicked do nothing.
    /// </summary>
    int finalDrugsCount;

    SearchFilterData searchFilterData = new SearchFilterData();
    SearchFilterDelegate searchFilterDelegate;
    BtnClickDelegate         showBtnClickDelegate;
    /// <summary>
    /// Unfiltered input; its size is what the show button displays.
    /// </summary>
    List<ManufacturerFindedData> drugInfo;
    /// <summary>
    /// Rebuilt on every updateSearchData call, first by the local flag and form tests, then
    /// replaced by the subset the database keeps.
    /// </summary>
    List<ManufacturerFindedData> drugsAfterFilter = new List<ManufacturerFindedData>();
    /// <summary>
    /// Split made by setSearchData; usedDrugInfo picks from these according to the full and partial
    /// fit checkboxes.
    /// </summary>
    List<ManufacturerFindedData> drugInfoFullOverlap = new List<ManufacturerFindedData>();
    List<ManufacturerFindedData> drugInfoPartialOverlap = new List<ManufacturerFindedData>();

    public override void Start()  {
        base.Start();

        titleBar.hideInputField();
        // The filtered count is set only by setSearchData, so that must run before Start or the
        // title shows 0.
        titleBar.setTitle(Localization.localize("str_found_drugs") + "\n<b>" + finalDrugsCount + "</b>");

        // Every checkbox reports to the same handler, which recomputes the whole result rather
        // than applying a single change.
        fullFitPoint.setChangeStateDel(updateSearchData);
        partialFitPoint.setChangeStateDel(updateSearchData);
        form1Point.setChangeStateDel(updateSearchData);
        form2Point.setChangeStateDel(updateSearchData);
        form3Point.setChangeStateDel(updateSearchData);
        dietarySupplementPoint.setChangeStateDel(updateSearchData);
        onlyForRecipePoint.setChangeStateDel(updateSearchData);
        homeopathyPoint.setChangeStateDel(updateSearchData);
        impactOnAttentionPoint.setChangeStateDel(updateSearchData);
        allowedWhisPregnancyPoint.setChangeStateDel(updateSearchData);
        psychoactivePoint.setChangeStateDel(updateSearchData);
        alcoholPoint.setChangeStateDel(updateSearchData);
        sugarPoint.setChangeStateDel(updateSearchData);
    }

    /// <summary>
    /// Must run before the window is used: it fills the split lists that usedDrugInfo reads and
    /// computes the first count.
    /// </summary>
    public void setSearchData(List<ManufacturerFindedData>  _drugInfo, int overlapCount) {
        drugInfo = _drugInfo;

        // A drug is a full fit only when its overlap equals overlapCount exactly. With
        // overlapCount 2, overlaps of 2 go to the full list and overlaps of 1 or 3 go to the
        // partial list.
        foreach (ManufacturerFindedData mfd in drugInfo) {
            if (mfd.ml.overlap == overlapCount)
                drugInfoFullOverlap.Add(mfd);
            else
                drugInfoPartialOverlap.Add(mfd);
        }

        // With no partial fits the fit choice has nothing to choose between, so both fit
        // checkboxes, their labels and the top line are hidden and the filters block moves to y 0.
        // fullFitPoint is left active so usedDrugInfo still returns every drug.
        if (drugInfoPartialOverlap.Count == 0) {
            topLine.gameObject.SetActive(false);
            fullFitPoint.isActive = true;
            fullFitPoint.gameObject.SetActive(false);
            partialFitPoint.gameObject.SetActive(false);
            fullFitLabel.gameObject.SetActive(false);
            partialFitLabel.gameObject.SetActive(false);
            filters.anchoredPosition = new Vector2(filters.anchoredPosition.x, 0);
        }
        else {
            // More than three full fits: start with full fits only, while partial fits stay
            // selectable.
            if (drugInfoFullOverlap.Count > 3) {
                fullFitPoint.isActive = true;
                partialFitPoint.isActive = false;
            }
            else {
                // No full fits: the full fit checkbox is switched off, made non-interactive and
                // relabelled, so partial fits are the only source.
                if (drugInfoFullOverlap.Count == 0) {
                    fullFitPoint.isActive = false;
                    fullFitPoint.isInterected = false;
                    fullFitPoint.setNoLabel(Localization.localize("str_no") + "  ");
                    partialFitPoint.isActive = true;
                }
                else {
                    fullFitPoint.isActive = true;
                    partialFitPoint.isActive = true;
                }
            }
        }

        // All property and form filters start on, so nothing is excluded until the user unticks
        // one.
        form1Point.isActive = true;
        form2Point.isActive = true;
        form3Point.isActive = true;
        dietarySupplementPoint.isActive = true;
        onlyForRecipePoint.isActive = true;
        homeopathyPoint.isActive = true;
        impactOnAttentionPoint.isActive = true;
        allowedWhisPregnancyPoint.isActive = true;
        psychoactivePoint.isActive = true;
        alcoholPoint.isActive = true;
        sugarPoint.isActive = true;

        searchLabel.text = Localization.localize("str_search");
        // Shows the unfiltered total, whereas the filter button shows the filtered count.
        showBtnLabel.text = Localization.localize("str_show") + " (" + drugInfo.Count + ")";
        fullFitLabel.text = Localization.localize("str_full_fit");
        partialFitLabel.text = Localization.localize("str_partial_fit");
        dietarySupplementLabel.text = Localization.localize("str_dietary_supplement_s");
        onlyForRecipeLabel.text = Localization.localize("str_only_for_recipe_s");
        homeopathyLabel.text = Localization.localize("str_homeopathy_s");
        impactOnAttentionLabel.text = Localization.localize("str_impact_on_attention_s");
        allowedWhisPregnancyLabel.text = Localization.localize("str_allowed_whis_pregnancy_s");
        psychoactiveLabel.text = Localization.localize("str_psychoactive_s");
        alcoholLabel.text = Localization.localize("str_alcohol_s");
        sugarLabel.text = Localization.localize("str_sugar_s");

        // Sorted by _count in descending order, so index 0 is the most frequent form.
        List<Belbetra.FormUseFrequncy> mostCommon = Belbetra.DatabaseController.instance.getMostCommon(drugInfo);
        mostCommon.Sort((Belbetra.FormUseFrequncy fuf1, Belbetra.FormUseFrequncy fuf2) => {
            return fuf2._count.CompareTo(fuf1._count);
        });

        // Forms are assigned in reverse: the most common goes to form3, the next to form2 and the
        // third to form1. A missing form hides its checkbox; with two forms, only form1Point is
        // hidden.
        if (mostCommon.Count >= 1) {
            form3Label.text = mostCommon[0].FormName;
            form3Id = mostCommon[0].FormId;
        }
        else {
            form3Label.text = string.Empty;
            form3Point.gameObject.SetActive(false);
        }

        if (mostCommon.Count >= 2) {
            form2Label.text = mostCommon[1].FormName;
            form2Id = mostCommon[1].FormId;
        }
        else {
            form2Label.text = string.Empty;
            form2Point.gameObject.SetActive(false);
        }

        if (mostCommon.Count >= 3) {
            form1Label.text = mostCommon[2].FormName;
            form1Id = mostCommon[2].FormId;
        }
        else {
            form1Label.text = string.Empty;
            form1Point.gameObject.SetActive(false);
        }

        // Null marks an internal call, so no analytics event is sent; this computes the first
        // filtered count.
        updateSearchData(null);
    }

    public void searchBtnClicked() {
        // The button is greyed at zero, and this check makes a press do nothing in that state.
        if (finalDrugsCount != 0) {
            Debug.Log("searchBtnClicked drugsAfterFilter ");
            searchFilterDelegate(drugsAfterFilter);
        }

    }

    public void showBtnClicked() {
        showBtnClickDelegate();
    }

    /// <summary>
    /// Concatenates full fits, then partial fits, depending on which fit checkboxes are on. Both
    /// off gives an empty list and a count of 0.
    /// </summary>
    List<ManufacturerFindedData> usedDrugInfo() {
        List<ManufacturerFindedData> drugInfoArray = new List<ManufacturerFindedData>();
        if (fullFitPoint.isActive)
            drugInfoArray.AddRange(drugInfoFullOverlap);

        if (partialFitPoint.isActive)
            drugInfoArray.AddRange(drugInfoPartialOverlap);

        return drugInfoArray;
    }

    public void updateSearchData(CheckBox cb) {
        
        // Only user toggles send an event, carrying the checkbox object's name and its new state.
        if(cb != null)
        {
            string eventName = "filter_clicked";
            Dictionary<string, object> noteParameters = new Dictionary<string, object>();
            noteParameters.Add("filter_type", cb.gameObject.name);
            noteParameters.Add("filter_status", cb.isActive ? "on" : "off");
            Analitycs.sendEvent(eventName, noteParameters);
        }


        // Copies every checkbox state; the form flags are stored too, though the loop below reads
        // the form checkboxes directly.
        searchFilterData.dietarySupplementChecked = dietarySupplementPoint.isActive;
        searchFilterData.onlyForRecipeChecked = onlyForRecipePoint.isActive;
        searchFilterData.homeopathyChecked = homeopathyPoint.isActive;
        searchFilterData.impactOnAttentionChecked = impactOnAttentionPoint.isActive;
        searchFilterData.allowedWhisPregnancyChecked = allowedWhisPregnancyPoint.isActive;
        searchFilterData.psychoactiveChecked = psychoactivePoint.isActive;
        searchFilterData.alcoholChecked = alcoholPoint.isActive;
        searchFilterData.sugarChecked = sugarPoint.isActive;
        searchFilterData.form1Checked = form1Point.isActive;
        searchFilterData.form2Checked = form2Point.isActive;
        searchFilterData.form3Checked = form3Point.isActive;
        
        drugsAfterFilter.Clear();

        foreach (ManufacturerFindedData mfd in usedDrugInfo()) {
            // Each term passes when its filter is on or the drug lacks that property, so an
            // unticked filter drops drugs that have it. For example, with alcohol unticked and
            // mfd.ml.Alcohol true, the term is false || false, the conjunction fails and the drug
            // is dropped. An unticked form checkbox drops drugs whose FormId equals that form's
            // id.
            bool dataForDelete = !((searchFilterData.alcoholChecked      || !mfd.ml.Alcohol) &&
                                 (searchFilterData.allowedWhisPregnancyChecked || !mfd.ml.allowedWhisPregnancy) &&
                                 (searchFilterData.impactOnAttentionChecked || !mfd.ml.ImpactOnAttention) &&
                                 (searchFilterData.onlyForRecipeChecked || !mfd.ml.OnlyForRecipe) &&
                                 (searchFilterData.sugarChecked || !mfd.ml.Sugar) &&
                                 (form1Point.isActive || form1Id != mfd.ml.FormId) &&
                                 (form2Point.isActive || form2Id != mfd.ml.FormId) &&
                                 (form3Point.isActive || form3Id != mfd.ml.FormId));
            if(!dataForDelete)
                drugsAfterFilter.Add(mfd);
        }
        // The three remaining flags are checked in the database; the result is the ids to keep,
        // and only drugs in it survive.
        List<int> keptIds = DatabaseController.instance.getDrugIdsWhisFilter(drugsAfterFilter, 
                                                                               searchFilterData.dietarySupplementChecked,
                                                                               searchFilterData.homeopathyChecked,
                                                                               searchFilterData.psychoactiveChecked);


        // Keeps the order of drugsAfterFilter and only drugs whose DrugId appears in keptIds; the
        // new list then replaces the field.
        List<ManufacturerFindedData> keptData = new List<ManufacturerFindedData>();
        foreach (ManufacturerFindedData mfd in drugsAfterFilter) {
            if (keptIds.Contains (mfd.ml.DrugId)){
                keptData.Add(mfd);
            }
        }
        drugsAfterFilter = keptData;
        finalDrugsCount = drugsAfterFilter.Count;

        // A zero result greys the filter button; otherwise the button gets the blue colour and
        // shows the count.
        if (finalDrugsCount == 0) {
            searchBtnLabel.text = Localization.localize("str_show_with_filter") + " (0)";
            searchBtn.image.color = new Color(0.5f, 0.5f, 0.5f);
        }
        else {
            searchBtnLabel.text = Localization.localize("str_show_with_filter") + " (" + finalDrugsCount.ToString() + ")";
            searchBtn.image.color = new Color(0.27005872f, 0.7123288f, 0.93542075f);
        }
        // On the first call from setSearchData, titleBar may not be set yet; Start then writes the
        // title from finalDrugsCount.
        if (titleBar != null)
            titleBar.setTitle(Localization.localize("str_found_drugs") + "\n<b>" + finalDrugsCount + "</b>");
    }

    /// <summary>
    /// Both delegates are called directly by the button handlers, so they must be set before either
    /// button is pressed.
    /// </summary>
    public void setDelegates(SearchFilterDelegate _searchFilterDelegate, BtnClickDelegate _showBtnClickDelegate) {
        searchFilterDelegate = _searchFilterDelegate;
        showBtnClickDelegate = _showBtnClickDelegate;
    }
}
