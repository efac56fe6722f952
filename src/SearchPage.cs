/*
 * Main search screen: labels the three search-mode buttons, wires the title bar's search field,
 * submit action and barcode button, and shows a cached main advertisement each time it appears.
 * Typing three or more characters lists spell-checked variants as cells. Choosing a cell, or
 * submitting text that resolves to exactly one variant, goes to SearchProcess. A scanned barcode
 * opens the drug's info window, or shows a warning when no manufacturer record matches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Belbetra;

public class SearchPage : SearchBase {

    public Text        orChoiseLabel;

    public Text        symptomeSearchLabel;
    public Text        symptomeSearchDescriptionLabel;

    public Text        analogsSearchLabel;
    public Text        analogsSearchDescriptionLabel;

    public Text        categorySearchLabel;
    public Text        categorySearchDescriptionLabel;

    public RectTransform symptBtn;
    public RectTransform analogBtn;
    public RectTransform catBtn;
    public AdvListCell      advListCell;

    public override void Start() {
        base.Start();
        Debug.Log("SearchPage::Start");

        orChoiseLabel.text = Localization.localize("str_choise_method_of_search");
        symptomeSearchLabel.text = Localization.localize("symtom_search");
        symptomeSearchDescriptionLabel.text = Localization.localize("symtom_search_description");
        analogsSearchLabel.text = Localization.localize("analog_search");
        analogsSearchDescriptionLabel.text = Localization.localize("analog_search_description");
        categorySearchLabel.text = Localization.localize("category_search");
        categorySearchDescriptionLabel.text = Localization.localize("category_searchv_description");

        titleBar.setSearchTextChanged(TextChanged);
        // Submit acts only when the full-search lookup with threshold 0.5 returns exactly one
        // item; zero or several matches leave the screen unchanged.
        titleBar.setSubmitSearch((string newText) => {
            List<Belbetra.ItemInfo> data = SpellCheckerOnlyTree.instance.GetVariants(newText, Belbetra.ItemType.ItemTypeFullSearch, 0.5f);
            if (data.Count == 1){
                SearchProcess(data [0], "full_search", newText);
                titleBar.clearSearches();
            }

        });
        titleBar.hideBackBtn();
        titleBar.setInputFieldInfo(Localization.localize("str_search_drugs_in_database"));
        titleBar.setSearchPlaceholder(Localization.localize("str_input_symptom_or_drug_name"));
        titleBar.setHistorySearchEnabled(true);
        titleBar.hideLogo();
        titleBar.shiftSearchField(50);
        titleBar.activeTitleBarPosShift = -80;

        titleBar.showBarCodeBtn();
        // The barcode button pushes the scanner window, whose result callback is set before
        // setBarMode is called.
        titleBar.setBarCodeDel(() => {
            QRCodeWin.push( (QRCodeWin qrWin) => {
                qrWin.setQREventDelegate((string res) => {
                    // A null record means the code is unknown: the code is sent to analytics and a
                    // warning popup is shown.
                    ManufacturerLinkFullData manufLinkFullData = DatabaseController.instance.getManufacturerLinkFullDataForBarcode(res);
                    if (manufLinkFullData != null) {
                        DrugInfoWin drugInfoWin = WinManager.instance.PushWin(WinType.WinTypeDrugInfoWin).GetComponent<DrugInfoWin>();
                        // The drug window gets both the drug id and the full manufacturer record.
                        // The opened drug is then logged to analytics and saved in the active
                        // profile's history as a drug search.
                        drugInfoWin.setDrugData(manufLinkFullData.DrugId, "main_win");
                        drugInfoWin.setManufacturerInfo(manufLinkFullData);

                        string eventName = "Search_start";
                        Dictionary<string, object> noteParameters = new Dictionary<string, object>();
                        noteParameters.Add("search_type", "drug");
                        noteParameters.Add("from", "main_win_hint");
                        noteParameters.Add("search_keyword", drugInfoWin.getDrugData().Name);
                        noteParameters.Add("category", drugInfoWin.getDrugData().categoryName);
                        Analitycs.sendEvent(eventName, noteParameters);
                        
                        Saves.addSearchForActiveProfile(new SearchData(HystorySearchType.ByDrug, drugInfoWin.getDrugData().Name, drugInfoWin.getDrugData().categoryName, 1));
                    } else {
                        string eventName = "barcode_not_found";
                        Dictionary<string, object> noteParameters = new Dictionary<string, object>();
                        noteParameters.Add("code", res);
                        Analitycs.sendEvent(eventName, noteParameters);

                        WarningPopup.push().setText (Localization.localize ("str_bar_code_not_found"));
                    }
                });

                qrWin.setBarMode();
            });
        });
    }

    public override void active() {
        base.active();
        MainMenu.instance.activeSearch();
    }

    public override void disactive() {
        base.disactive();
    }

    public override void willAppear(){
        base.willAppear();
        // Closes any open search on every appearance.
        if (titleBar != null) {
            titleBar.closeSearchBtnClicked();
        }

        AdvCashedData acd = Advertisement.instanse.getCurAdv (AdvType.main);
        Debug.Log("SearchPage::willAppear advCashedData = " + acd);
        // With a cached main ad, the cell is shown, a view is counted on the server with an empty
        // callback and a show event is sent; without one, the cell is hidden.
        if (acd != null) {
            advListCell.gameObject.SetActive (true);
            AdvCellData advCelldata = new AdvCellData (acd);
            advListCell.place = "main";
            advListCell.setAdvData (advCelldata);
            //add view
            ServerConnector.increaseAdvView (advCelldata.acd.id, (bool s) => {});

            string eventName = "advertisment_show";
            Dictionary<string, object> noteParameters = new Dictionary<string, object>();
            noteParameters.Add("place", "main");
            noteParameters.Add("adv_id", advCelldata.acd.id);
            Analitycs.sendEvent(eventName, noteParameters);
        } else {
            advListCell.gameObject.SetActive (false);
        }
        // Loading is requested on every appearance, after the cached ad, if any, has been handled.
        Advertisement.instanse.loadMainAdv ();
    }

    public void analogSearchesClicked() {
        WinManager.instance.PushWin(WinType.WinTypeAnalogSearches);
    }
    public void categorySearchesClicked() {
        WinManager.instance.PushWin(WinType.WinTypeCategorySearches);
    }
    public void symptomeSearchesClicked() {
        WinManager.instance.PushWin(WinType.WinTypeSymptomeSearches);
    }

    public void TextChanged(string text) {
        // Double spaces are collapsed and written back into the field, and this call returns
        // without searching. Replace works on non-overlapping pairs, so three spaces become two.
        if (text.IndexOf("  ") > -1) {
            text = text.Replace("  ", " ");
            titleBar.inputField.text = text;
            return;
        }

        // Old cells are cleared on every change, so text shorter than three characters leaves the
        // list empty.
        titleBar.clearCells();
        if (text.Length >= 3) {
            List<ItemInfo> items = SpellCheckerOnlyTree.instance.GetVariants(text, ItemType.ItemTypeFullSearch, 0.5f);
            if (items.Count == 0) {
                // With no variants, the title bar offers a nothing-found action that logs the
                // query and opens the drug list in full-search mode for the raw text.
                titleBar.showNothingFound(() => {
                    
                    string eventName = "Search_start";
                    Dictionary<string, object> noteParameters = new Dictionary<string, object>();
                    noteParameters.Add("search_type", "main_win");
                    noteParameters.Add("event_type", "nothig_found");
                    noteParameters.Add("search_keyword", text);
                    Analitycs.sendEvent(eventName, noteParameters);
                    
                    titleBar.clearSearches();
                    titleBar.clearCells();
                    DrugListWin.showForFullSearch(text, null);
                });
            }

            if (items.Count > 0) {
                foreach (ItemInfo itemInfo in items) {
                    // Each variant becomes a cell; picking one runs SearchProcess with the typed
                    // text and the source main_win_hint, then clears the search.
                    titleBar.addCell(itemInfo, text, (Belbetra.ItemInfo ii) => {
                        SearchProcess(ii, "main_win_hint", text);
                        titleBar.clearSearches();
                    });
                }
            }
        }
    }

    /// <summary>
    /// This page hides its back button, and escape here asks the window manager to quit.
    /// </summary>
    public override void esqapeClicked() {
        WinManager.instance.tryToQuit();
    }
}
