/*
 * Chooses which stored drugs to list. StorageFilterState holds three drug-type flags and a map
 * from form name to chosen. push opens the popup and calls init, which stores the previous state
 * and a callback before Unity calls Start. Start ticks the boxes from that state, ranks the forms
 * found among the stored items by how often they occur, and shows up to four of them. The OK
 * button builds a fresh state from the boxes, passes it to the callback and closes the popup.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class StorageFilterState
{
    public bool dietarySupplementChoisen;
    public bool onlyForRecipeChoisen;
    public bool homeopathyChoisen;

    /// <summary>
    /// Its only keys are the forms shown in the popup when OK was pressed; it is empty when fewer
    /// than two forms existed.
    /// </summary>
    public Dictionary<string, bool> formsChoisen = new Dictionary<string, bool>();
}

public class StorageFilter : Popup {
    public Text title;
    public Text drugType;
    public Text dietarySupplementLabel;
    public Text onlyForRecipeLabel;
    public Text homeopathyLabel;
    public CheckBox dietarySupplementPoint;
    public CheckBox onlyForRecipePoint;
    public CheckBox homeopathyPoint;
    public Text formType;
    public Text[] formsLabel;
    public CheckBox[] formPoint;
    public Text applyBtnFilter;

    StorageFilterState currentState;
    Action<StorageFilterState> action;
    List<Belbetra.FormUseFrequncy> formFrequencies = new List<Belbetra.FormUseFrequncy>();

    public static StorageFilter push(StorageFilterState _currentState, Action<StorageFilterState> _action)
    {
        StorageFilter sp = WinManager.instance.PushWin("Prefabs/popup/StorageFilterPopup").GetComponent<StorageFilter>();
        sp.init(_currentState, _action);

        return sp;
    }

    public override void Start ()
    {
        base.Start ();

        isAutoHide = false;

        title.text = Localization.localize("str_filters");
        formType.text = Localization.localize("str_storage_form");
        drugType.text = Localization.localize("str_drug_type");
        dietarySupplementLabel.text = Localization.localize("str_dietary_supplement_s");
        onlyForRecipeLabel.text = Localization.localize("str_only_for_recipe_s");
        homeopathyLabel.text = Localization.localize("str_homeopathy_s");
        applyBtnFilter.text = Localization.localize("str_ok");

        List<StorageItem> items = Saves.getStorageItems();

        // With no previous state, every box starts ticked.
        dietarySupplementPoint.isActive = currentState == null ? true : currentState.dietarySupplementChoisen;
        onlyForRecipePoint.isActive = currentState == null ? true : currentState.onlyForRecipeChoisen;
        homeopathyPoint.isActive = currentState == null ? true : currentState.homeopathyChoisen;

        Dictionary<string, Belbetra.FormUseFrequncy> formCounts = new Dictionary<string, Belbetra.FormUseFrequncy>();

        // item.form is used as a dictionary key, so it must not be null. Equal names share one
        // entry, whose _count grows with each repeat.
        foreach (StorageItem item in items)
        {
            if (formCounts.ContainsKey(item.form))
            {
                formCounts[item.form]._count++;
            }
            else
            {
                formCounts.Add(
                    item.form,
                    new Belbetra.FormUseFrequncy(
                        item.form,
                        0,
                        1
                    )
                );
            }
        }

        formFrequencies.Clear();

        formFrequencies.AddRange(formCounts.Values);
        // Comparing second to first sorts by count with the highest first, so the most common
        // forms fill the top rows.
        formFrequencies.Sort((Belbetra.FormUseFrequncy first, Belbetra.FormUseFrequncy second) => second._count.CompareTo(first._count));

        // Fewer than four forms shrink the popup: three give height 436, two give 394, and zero or
        // one give 268. Four or more keep the prefab's size.
        if (formFrequencies.Count < 4)
        {
            if(formFrequencies.Count == 3)
            {
                rt.sizeDelta = new Vector2(0, 436);
            }
            else if(formFrequencies.Count == 2)
            {
                rt.sizeDelta = new Vector2(0, 394);
            }
            else
            {
                rt.sizeDelta = new Vector2(0, 268);
            }
        }

        // With fewer than two forms there is nothing to choose between, so no form rows are
        // filled.
        if (formFrequencies.Count >= 2)
        {
            // formsLabel and formPoint need at least four entries, or as many as formFrequencies
            // holds if that is fewer.
            for (int i = 0; i < formFrequencies.Count && i < 4; ++i)
            {
                formsLabel [i].text = formFrequencies [i].FormName;

                // A form absent from the previous state's map, such as one added since, starts
                // ticked.
                formPoint[i].isActive = currentState == null ? true : currentState.formsChoisen.ContainsKey(formFrequencies [i].FormName) ? currentState.formsChoisen[formFrequencies [i].FormName] : true;
            }
        }
    }

    void init(StorageFilterState _currentState, Action<StorageFilterState> _action)
    {
        action = _action;

        currentState = _currentState;
    }

    public void applyFilterClicked()
    {
        // A new object replaces the state passed to init, so the caller's earlier state object is
        // not modified.
        currentState = new StorageFilterState();

        currentState.dietarySupplementChoisen = dietarySupplementPoint.isActive;
        currentState.homeopathyChoisen = homeopathyPoint.isActive;
        currentState.onlyForRecipeChoisen = onlyForRecipePoint.isActive;

        currentState.formsChoisen.Clear();

        if (formFrequencies.Count >= 2)
        {
            for (int i = 0; i < formFrequencies.Count && i < 4; ++i)
            {
                currentState.formsChoisen.Add (formFrequencies [i].FormName, formPoint[i].isActive);
            }
        }
        
        action(currentState);
        backClicked();
    }
}
