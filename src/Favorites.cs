/*
 * Runs a screen with two tabs that share one scroll view: a storage list that can be searched,
 * filtered and sorted, and a favorites list read straight from saved data. Each tab destroys the
 * cells in `cells` and builds new ones, placing rows 110 units apart and sizing the scroll content
 * to match. fill reopens whichever tab was last active; it runs when the window becomes active,
 * and again after a 0.01 s Invoke whenever a cell reports a change. On the storage tab,
 * applyFilters chains the search source, the filter popup's state and the chosen sort, then hands
 * the result to showStorages.
 */
using System.Collections.Generic;
using System;
using Belbetra;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Orderings for the storage tab, chosen in the sort popup. The field starts at CategoryAlphabet,
/// the default value, until the user picks another.
/// </summary>
public enum SortType
{
	CategoryAlphabet,
	SymptomeAlphabet,
	ExpiredDate
}

public class Favorites : Window
{
    public ScrollRect            scroll;
    public RectTransform         scrollRT;
	public Text                  noDrugsInFavorites;
    public Text                  expiredLabel;

    public Button                addBtn;
    public Text                  addBtnLabel;

    public RectTransform         filtersHolder;
    public Text                  filterLabel;
    public Text                  sortLabel;

    private TherapyScenarioBtn   storageBtn;
    private TherapyScenarioBtn   favoritesBtn;

    private SortType             sortType;
    /// <summary>
    /// Null until the filter popup returns a state. While it is null, no item is filtered out.
    /// </summary>
    private StorageFilterState   currentState;

    /// <summary>
    /// Cells of whichever tab is showing. Both tabs destroy all of them before building their own
    /// rows.
    /// </summary>
    private List<CellBase>       cells = new List<CellBase>();

    public override void Start()
    {
        base.Start();

        titleBar.setTitle(Localization.localize("str_my_belbetra"));

        titleBar.setSearchPlaceholder(Localization.localize("str_input_category"));
        titleBar.setSearchAreaShift(20f);
        titleBar.searchAreaMoveCoef = 0f;
        titleBar.showInputField();
        titleBar.hideSettingsBtn();

        titleBar.hideLogo();
        titleBar.hideTitle();

        titleBar.shiftSearchField(55);
        titleBar.activeTitleBarPosShift = -58f;

        titleBar.inputField.image.rectTransform.offsetMin = new Vector2(60, titleBar.inputField.image.rectTransform.offsetMin.y);
        titleBar.inputField.image.rectTransform.offsetMax = new Vector2(-30, titleBar.inputField.image.rectTransform.offsetMax.y);

        // Search edits go through TextChanged, and submitting does nothing extra.
        titleBar.setSearchTextChanged((newText) => { TextChanged(newText); });
        titleBar.setSubmitSearch((newText) => { });
        titleBar.setInputFieldInfo(string.Empty);
        titleBar.setSearchPlaceholder(Localization.localize("str_search"));

        addBtnLabel.text = Localization.localize("str_add_drug_to_storage");
        filterLabel.text = Localization.localize("str_filters");
        sortLabel.text = Localization.localize("str_sort");

        // The two tab buttons. Each handler unmarks the other tab's button, and fill marks the
        // chosen one.
        storageBtn  = createTopBtn(Localization.localize("str_belbetra").ToUpper(),    0, 65, storageClicked);
        favoritesBtn = createTopBtn(Localization.localize("str_favorites").ToUpper(), 1, 65, favoritesClicked);
    }

    private bool _isFavorites;
    /// <summary>
    /// Setting the flag also animates the add button in (storage tab) or out (favorites tab), even
    /// when the value does not change.
    /// </summary>
    private bool isFavorites
    {
        get
        {
            return _isFavorites;
        }
        set
        {
            _isFavorites = value;
            showAddBtn(!_isFavorites);
        }
    }

    /// <summary>
    /// Reopens the last active tab with its button marked. Delayed rebuilds requested by cells also
    /// come through here, so the list picks up saved data the cell changed.
    /// </summary>
    private void fill()
    {
        if (isFavorites)
        {
            favoritesBtn.setBtnChoisen(true);
            favoritesClicked();
        }
        else
        {
            storageBtn.setBtnChoisen(true);
            storageClicked();
        }
    }

    private void storageClicked()
    {
        isFavorites = false;

        filtersHolder.gameObject.SetActive(!isFavorites);
        // The storage tab shows the filter bar, and its scroll area's top edge sits lower (-160)
        // than on the favorites tab (-105).
        scrollRT.offsetMax = new Vector2(scrollRT.offsetMax.x, -160f);
        favoritesBtn.setBtnChoisen(false);
        titleBar.showInputField();
        titleBar.hideLogo();

        applyFilters();
    }

    /// <summary>
    /// Holds the query only while it has at least three characters. Otherwise it stays empty, so
    /// the whole saved storage list is used.
    /// </summary>
    private string searchText = string.Empty;


    private void applyFilters()
    {
        List<StorageItem> items = null;

        // Three or more characters switch the source to search results; shorter text lists
        // everything saved.
        if (searchText.Length >= 3)
        {
            items = StorageSearchController.instance.GetVariants(searchText);
        }
        else
        {
            items = Saves.getStorageItems();
        }

        var storageItems = new List<StorageItem>();

        if (currentState != null)
        {
            foreach (var item in items)
            {
                // An item is dropped when any excluded group matches it: unchosen dietary
                // supplements, unchosen homeopathy, unchosen prescription-only drugs (in the item's
                // form), or a form whose flag is false.
                bool excluded = false;

                if (!currentState.dietarySupplementChoisen && item.drugFullData != null && item.drugFullData.DietarySupplement)
                {
                    excluded = true;
                }

                if (!currentState.homeopathyChoisen && item.drugFullData != null && item.drugFullData.Homeopathy)
                {
                    excluded = true;
                }

                if (!currentState.onlyForRecipeChoisen && item.drugFullData != null && item.drugFullData.ManufacturerNames.Exists(m => m.OnlyForRecipe && m.FormName == item.form))
                {
                    excluded = true;
                }

                // Only forms mapped to false in the dictionary exclude an item. Forms absent from
                // the dictionary pass.
                foreach (var form in currentState.formsChoisen)
                {
                    if (form.Value == false && item.form.Equals(form.Key))
                    {
                        excluded = true;
                    }
                }

                if (excluded == false)
                {
                    storageItems.Add(item);
                }
            }
        }
        else
        {
            storageItems.AddRange(items);
        }

        switch (sortType)
        {
            case SortType.CategoryAlphabet:
                sortStorageCategory(storageItems);
                break;

            case SortType.SymptomeAlphabet:
                sortStorageSymptome(storageItems);
                break;

            case SortType.ExpiredDate:

                sortStorageExparationDate(storageItems);
                break;

        }

        showStorages(storageItems);
    }

    private void showStorages(List<StorageItem> storageItems)
    {
        // The empty-state label is shared with the favorites tab, so its text is set again on
        // every rebuild.
        noDrugsInFavorites.text = Localization.localize("str_no_drugs_in_belbetra");

        noDrugsInFavorites.gameObject.SetActive(storageItems.Count == 0);
        expiredLabel.gameObject.SetActive(false);

        foreach (var c in cells)
        {
            Destroy(c.gameObject);
        }

        cells.Clear();

        // Becomes true at the first expired item in expiry order; from then on every row moves
        // down 40 units to leave room for the expired label. Example: rows 0 and 1 unexpired and
        // row 2 the first expired put the label at -220, row 2 at -260 and row 3 at -370.
        bool expiredSep = false;

        int row = 0;
        foreach (var storageItem in storageItems)
        {
            // The divider is placed only in expiry order, where sortStorageExparationDate puts all
            // expired items after the unexpired ones.
            if (sortType==SortType.ExpiredDate)
            {
                if (!expiredSep)
                {
                    if ((storageItem.expirationTime - Utils.localTime()).TotalMinutes < 0)
                    {
                        expiredSep = true;

                        expiredLabel.gameObject.SetActive(true);

                        expiredLabel.rectTransform.anchoredPosition = new Vector2(0, -row * 110);
                    }
                }
            }

            GameObject obj =PrefabWorkController.Instantiate("Prefabs/elements/storageListCell");
            StorageListCell cell = obj.GetComponent<StorageListCell>();
            cells.Add(cell);
            cell.setStorageItem(storageItem);

            // Tapping a row opens the actions for that item. A change reported by the cell
            // rebuilds the active tab after a short delay.
            cell.setDelegate(() =>
            {
                StorageActions.push(storageItem);
            });

            cell.setUpdateDelegate(() =>
            {
                // Calling Invoke by name with a 0.01 s delay runs the rebuild later, not inside
                // the cell's own callback, which would destroy that cell while its handler is
                // running.
                Invoke("fill", 0.01f);
            });

            obj.transform.SetParent(scroll.content, false);

            cell.rt.anchoredPosition = new Vector2(0, -row * 110 - (expiredSep ? 40 : 0));
            ++row;
        }

        // Height is the row count times 110 plus 40, the 40 covering the divider gap whether or
        // not it shows. For example, 4 rows give 480.
        scroll.content.sizeDelta = new Vector2(scroll.content.sizeDelta.x, storageItems.Count * 110 + 40);
    }


    /// <summary>
    /// Unexpired items first, then higher search weight, then later expiry first, so already
    /// expired items gather at the bottom where the divider expects them.
    /// </summary>
    private void sortStorageExparationDate(List<StorageItem> items)
    {
        items.Sort(delegate(StorageItem p1, StorageItem p2)
        {
            bool expired1 = (p1.expirationTime - Utils.localTime()).TotalMinutes < 0;
            bool expired2 = (p2.expirationTime - Utils.localTime()).TotalMinutes < 0;
            if (expired1 != expired2)
            {
                return expired1.CompareTo(expired2);
            }

            if (p1.searchWeight != p2.searchWeight)
            {
                return p2.searchWeight.CompareTo(p1.searchWeight);
            }

            return p2.expirationTime.CompareTo(p1.expirationTime);
        });
    }

    private void sortStorageCategory(List<StorageItem> items)
    {
        // Orders by ascending search weight, then by category name with string.CompareTo. Items
        // without full drug data compare as an empty name, so they come before named ones.
        items.Sort(delegate(StorageItem p1, StorageItem p2)
        {
            if (p1.searchWeight != p2.searchWeight)
            {
                return p1.searchWeight.CompareTo(p2.searchWeight);
            }

            return (p1.drugFullData == null ? "" : p1.drugFullData.categoryName).CompareTo(p2.drugFullData == null ? "" : p2.drugFullData.categoryName);
        });
    }

    private void sortStorageSymptome(List<StorageItem> items)
    {
        // Same scheme as the category sort, keyed on the base symptom name.
        items.Sort(delegate(StorageItem p1, StorageItem p2)
        {
            if (p1.searchWeight != p2.searchWeight)
            {
                return p1.searchWeight.CompareTo(p2.searchWeight);
            }

            return (p1.drugFullData == null ? "" : p1.drugFullData.baseSymptomName).CompareTo(p2.drugFullData == null ? "" : p2.drugFullData.baseSymptomName);
        });
    }

    /// <summary>
    /// The favorites tab ignores search, filters and sort. Rows follow the order returned by
    /// Saves.getFavorits, and each is resolved to a drug record by id.
    /// </summary>
    private void favoritesClicked()
    {
        titleBar.showLogo();
        titleBar.hideInputField();
        isFavorites = true;

        filtersHolder.gameObject.SetActive(!isFavorites);
        scrollRT.offsetMax = new Vector2(scrollRT.offsetMax.x, -105);
        storageBtn.setBtnChoisen(false);

        var favorites = Saves.getFavorits();

        foreach (var c in cells)
        {
            Destroy(c.gameObject);
        }

        cells.Clear();

        noDrugsInFavorites.gameObject.SetActive(favorites.Count==0);
        noDrugsInFavorites.text = Localization.localize("str_no_drugs_in_favorites");
        expiredLabel          .gameObject.SetActive(false);

        // With no favorites, no cells are built and only the empty-state label shows.
        if (favorites.Count == 0)
        {
            return;
        }

        int row = 0;
        foreach (var favoriteData in favorites)
        {
            var obj      = PrefabWorkController.Instantiate("Prefabs/elements/favoritsListCell");
            var cell     = obj.GetComponent<FavoriteListCell>();

            cells.Add(cell);

            DrugSmallData drug = DatabaseController.instance.getDrugSmallDataForId(favoriteData.drugId);

            cell.setDrug(drug);
            cell.setFavoriteDelegate( () =>
            {
                Invoke("fill", 0.01f);
            }
            );

            obj.transform.SetParent(scroll.content, false);

            cell.rt.anchoredPosition = new Vector2(0, -row * 110);
            ++row;
        }

        scroll.content.sizeDelta = new Vector2(scroll.content.sizeDelta.x, favorites.Count * 110);
    }

    /// <summary>
    /// Slides the add button to y 55 when shown or 0 when hidden. Over the same animation time, it
    /// moves the scroll viewport's bottom edge to 50 or 0.
    /// </summary>
    public void showAddBtn(bool show = true)
    {
        var btnAnim = new AnimatedObject(addBtn.image.rectTransform, AnimationController.animTime);
        btnAnim.setPosAnimationParam(new Vector2(0, addBtn.image.rectTransform.anchoredPosition.y), new Vector2(0, show ? 55 : 0));
        AnimationController.instance.Add(btnAnim);

        var scrollAnim = new AnimatedObject(scroll.viewport, AnimationController.animTime);
        scrollAnim.setBottomPosAnimationParam(scroll.viewport.offsetMin.y, (show ? 50 : 0));
        AnimationController.instance.Add(scrollAnim);
    }

    public void sortClicked()
    {
        // The popup returns the chosen order, and the list is rebuilt keeping the current search
        // and filters.
        StorageSortPopup.push(sortType, (st) =>
        {
            sortType = st;
            applyFilters();
        });
    }

    public void filterClicked()
    {
        // The popup starts from the current state, which is null on first use, and its result
        // replaces that state.
        StorageFilter.push(currentState, (_currentState) =>
        {
            currentState = _currentState;
            applyFilters();
        });
    }

    public void addClicked()
    {
        Analitycs.sendEvent("drug_add_to_storage_tapped");
        AddDrugToStorage.push();
    }

    public void TextChanged(string text)
    {
        // A double space is collapsed, written back to the field, and this call returns without
        // searching. Each "  " pair becomes one space, so "a   b" (three spaces) becomes "a  b".
        if (text.IndexOf("  ") > -1)
        {
            text = text.Replace("  ", " ");
            titleBar.inputField.text = text;
            return;
        }
        if (text.Length >= 3)
        {
            searchText = text;
            applyFilters();
            return;
        }
        else
        {
            // Dropping below three characters rebuilds only when a search was active, so typing
            // the first two characters leaves the list alone.
            if (searchText.Length >= 3)
            {
                searchText = string.Empty;
                applyFilters();
            }
        }
    }

    public override void active()
    {
        base.active();

        fill();
    }

    /// <summary>
    /// Releases the icon sprites stored under "drugIcon_" plus each favorite's id when the window
    /// goes away.
    /// </summary>
    public override void willDisappear()
    {
        var favoritesLocal = Saves.getFavorits();

        for (int i = 0; i < favoritesLocal.Count; ++i)
        {
            WinManager.instance.removeSprite("drugIcon_" + favoritesLocal[i].drugId);
        }
    }
}
