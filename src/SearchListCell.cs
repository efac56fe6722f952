/*
 * Renders one row of a search list, either a history entry or a live search result. The SearchData
 * overload sets the title and a localized type label and hides the alternate-name line. The
 * ItemInfo overload highlights the query inside the item name and alternate names through
 * lightingText, and raises the title when the alternate line is shown. lightingText marks matched
 * characters and wraps runs of them in color tags for the Text component's rich text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SearchListCell : CellBase {
    public Text titleLabel;
    public Text missSpellingLabel;
    public Text infoLabel;

    public SearchListCell() : base(CellType.SearchListCellType) {
    }

    public void setContent(SearchData searchData) {
        Debug.Log("setContent ");
        titleLabel.text = searchData.getStringForTexts();
        
        string itemType = string.Empty;
        
        // A type without a case leaves the label empty.
        switch (searchData.type) {
        case HystorySearchType.ByAnalog:
            itemType    = Localization.localize("str_analogs");
            break;
        case HystorySearchType.ByDrug:
            itemType = Localization.localize("str_drug");
            break;
        case HystorySearchType.BySubstance:
            itemType    = Localization.localize("str_substance");
            break;
        case HystorySearchType.BySymptome:
            itemType    = Localization.localize("str_symptome");
            break;
        case HystorySearchType.ByCategory:
            itemType = Localization.localize("str_category");
            break;
        }
        // Puts the title back at y 0, since the ItemInfo overload may have moved it to 7.
        titleLabel.rectTransform.anchoredPosition = new Vector2(titleLabel.rectTransform.anchoredPosition.x, 0);
        
        missSpellingLabel.gameObject.SetActive(false);
        infoLabel.text = itemType;
    }

    /// <summary>
    /// Marks every position of stringForLight covered by a three-character slice of lightText, then
    /// wraps each run of consecutive marked positions in a color tag. For example, "Aspirin" with
    /// "spi" marks 1, 2 and 3 and returns "A&lt;color=#E23462FF&gt;spi&lt;/color&gt;rin".
    /// </summary>
    string lightingText(string stringForLight, string lightText, bool wordLight = false){
        
        string res = stringForLight;
        
        List<int> lightSymbols = new List<int>();
        
        for (int i = 0; i < lightText.Length; i++) {
            // Only positions followed by two more characters start a slice, so a query shorter
            // than three characters marks nothing unless wordLight is set.
            if (i < lightText.Length - 2) {
                string findingStr    = (lightText[i].ToString() + lightText[i + 1] + lightText[i + 2]).ToLower();
                // The slice is lowercased like the text it is matched against.
                if (stringForLight.ToLower().Contains(findingStr)) {
                    // Slices containing a space are skipped, so matches never span a space in the
                    // query.
                    if (lightText[i] != ' ' && lightText[i+1] != ' ' && lightText[i+2] != ' '){
                        int findingIndex     = 0;
                        // Finds every occurrence, stepping three past each match; IndexOf returns
                        // -1 after the last one, which ends the loop.
                        do {
                            findingIndex = res.ToLower().IndexOf(findingStr, findingIndex);
                            if (findingIndex >= 0) {
                                if (lightSymbols.Contains(findingIndex + 0) == false)
                                    lightSymbols.Add(findingIndex + 0);
                                if (lightSymbols.Contains(findingIndex + 1) == false)
                                    lightSymbols.Add(findingIndex + 1);
                                if (lightSymbols.Contains(findingIndex + 2) == false)
                                    lightSymbols.Add(findingIndex + 2);
                                findingIndex = findingIndex + 3;
                            }
                        }while (findingIndex >= 0);
                    }
                }
            }

            // With wordLight, characters that are equal, ignoring case, at the same position in
            // both strings are marked too.
            if ((wordLight == true) && (i < stringForLight.Length) && (char.ToLower (lightText[i]) == char.ToLower (stringForLight[i]))){
                if (lightSymbols.Contains(i) == false)
                    lightSymbols.Add(i);
            }
        }
        lightSymbols.Sort();
        if (lightSymbols.Count > 0) {
            List<string> runs = new List<string>();
            
            int runStart = lightSymbols[0];
            int runStop = lightSymbols[0];
            // A gap of more than one index closes the current run and starts the next; the last
            // run is added after the loop.
            for (int i = 0; i < lightSymbols.Count; i++) {
                if (lightSymbols[i] - runStop > 1) {
                    string addString = res.Substring(runStart, runStop - runStart + 1);
                    runs.Add(addString);
                    runStart = lightSymbols[i];
                }
                runStop = lightSymbols[i];
            }
            
            if (runStart != -1)
                if (runStop != runStart) {
                    string addString = res.Substring(runStart, runStop - runStart + 1);
                    runs.Add(addString);
                    runStart = -1;
                }

            
            // Each run's text is located by its first occurrence in the current result and wrapped
            // there.
            foreach (string str in runs) {
                int runIndex = res.IndexOf(str);
                int runEnd = runIndex + str.Length;
                string before = res.Substring(0, runIndex);
                string run = res.Substring(runIndex, runEnd - runIndex);
                string after = res.Substring(runEnd, res.Length - runEnd);
                res = before + "<color=#E23462FF>" + run + "</color>" + after;
            }
        }
        return res;
    }

    /// <summary>
    /// Resets the tapped state and fills the row for a live search result; lightText is the query,
    /// trimmed before matching.
    /// </summary>
    public void setContent(Belbetra.ItemInfo itemInfo, string lightText) {
        _isTapped = false;

        lightText = lightText.Trim();

        // ItemNameForLight only decides whether to highlight; the text that gets highlighted is
        // ItemName.
        if (!System.String.IsNullOrEmpty(itemInfo.ItemNameForLight)) {
            titleLabel.text = lightingText(itemInfo.ItemName, lightText);
        }
        else {
            titleLabel.text = itemInfo.ItemName;
        }

        // The alternate-name line appears when there are alternate names and the query, ignoring
        // case, is not the item name itself. The title then moves up to y 7 to make room.
        if ((!System.String.IsNullOrEmpty(itemInfo.NamesForSearchLight)) && (itemInfo.ItemName.ToLower().Equals(lightText.ToLower()) == false)){
            missSpellingLabel.gameObject.SetActive(true);
            missSpellingLabel.text = lightingText(itemInfo.NamesForSearchLight, lightText);
            titleLabel.rectTransform.anchoredPosition = new Vector2(titleLabel.rectTransform.anchoredPosition.x, 7);
        }
        else {
            missSpellingLabel.gameObject.SetActive(false);
            titleLabel.rectTransform.anchoredPosition = new Vector2(titleLabel.rectTransform.anchoredPosition.x, 0);
        }

        string itemType = string.Empty;

        // These type labels are fixed literals rather than Localization lookups like the other
        // overload; other types leave the label empty.
        switch (itemInfo.itemType) {
            case Belbetra.ItemType.ItemTypeDrug:
                itemType    = "Лекарство";
                break;
            case Belbetra.ItemType.ItemTypeSubstance:
                itemType    = "Вещество";
                break;
            case Belbetra.ItemType.ItemTypeSymptome:
                itemType    = "Симптом";
                break;
            case Belbetra.ItemType.ItemTypeCategory:
                itemType    = "Категория";
                break;
        }
        infoLabel.text = itemType;
    }
}
