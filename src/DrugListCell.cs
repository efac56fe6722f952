/*
 * Shows one drug row in a Unity UI list. setDrug fills the labels, badges, stars, cost, image and
 * column colours from a DrugFormCellData, and sets the row height through getCellHeightFor, the
 * same height the data class uses for itself. When search data is present, it cuts a snippet of
 * text around each query word and colours the words. Tap handlers pass the tap on to delegates
 * given by the set…Delegate methods, and do nothing while those are null. setForTitle recolours a
 * filled row as a header, so it must run after setDrug, because it reads data.viewType.
 */
using System.Collections.Generic;
using Belbetra;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picks which of the category, symptom or substance columns setDrug tints blue; DopInfo tints
/// none.
/// </summary>
public enum DrugListCellViewType
{
	DrugListCellViewTypeDopInfo,
	DrugListCellViewTypeAnalogs,
	DrugListCellViewTypeAnalogsForSubs,
	DrugListCellViewTypeAnalogsForSympt,
	DrugListCellViewTypeCategories,
	DrugListCellViewTypeSubstances,
	DrugListCellViewTypeSymptoms
}

public class DrugListCell : CellBase
{
    public Text nameLabel;
    public Text searchInfoLabel;
    public RectTransform dataHolder;

    public Text formLabel;
    public Text costLabel;
    public RectTransform costHolder;

    public Text categoryLabel;
    public Text symptomeLabel;
    public Text substanceLabel;

    public Image categoryImage;
    public Image symptomeImage;
    public Image substanceImage;

    public Text lifeNeededLabel;
    public Text onlyRecipeLabel;

    public RectTransform lifeNeededGO;
    public RectTransform onlyRecipeGO;

    public Image drugImage;
    public Image[] starsImage;
    public Image starsBackground;
    public Image line;
    public Image arrowImg;
    public Image bottomArrowImg;

    public DrugFormCellData data;

    /// <summary>
    /// Keeps the title as it was given to setTitle, before upper-casing.
    /// </summary>
    string _titleString;
    public string titleString
    {
        get { return _titleString; }
        private set { _titleString = value; }
    }

    BtnClickDelegate costClickDelegate;
    BtnClickDelegate raitingClickDelegate;
    BtnClickDelegate bottomArrowBtnClickDelegate;

    public DrugListCell() : base(CellType.DrugListCellType) { }

    public void bottomArrowClicked()
    {
        if (bottomArrowBtnClickDelegate != null)
        {
            bottomArrowBtnClickDelegate();
        }
    }

    public override void clicked()
    {
        if (btnClickDelegate != null)
        {
            btnClickDelegate();
        }
    }
    public void costClicked()
    {
        if (costClickDelegate != null)
        {
            costClickDelegate();
        }
    }
    public void raitingClicked()
    {
        if (raitingClickDelegate != null)
        {
            raitingClickDelegate();
        }
    }

    /// <summary>
    /// Widths are fractions of the row width. For example, a row 590 wide gives each badge 590 /
    /// 2.9 ≈ 203, the cost label 100, and each info label (590 − 130) / 2 = 230.
    /// </summary>
    public void Start()
    {
        lifeNeededGO.sizeDelta = new Vector2(rt.rect.width / 2.9f, lifeNeededGO.sizeDelta.y);
        onlyRecipeGO.sizeDelta = new Vector2(rt.rect.width / 2.9f, onlyRecipeGO.sizeDelta.y);

        costLabel.rectTransform.sizeDelta = new Vector2(rt.rect.width / 5.9f,   costLabel.rectTransform.sizeDelta.y);
        categoryLabel.rectTransform.sizeDelta = new Vector2((rt.rect.width - 130f) / 2,categoryLabel.rectTransform.sizeDelta.y);
        symptomeLabel.rectTransform.sizeDelta = new Vector2((rt.rect.width - 130f) / 2,symptomeLabel.rectTransform.sizeDelta.y);
        substanceLabel.rectTransform.sizeDelta = new Vector2((rt.rect.width - 130f) / 2, substanceLabel.rectTransform.sizeDelta.y);
    }

    public void setTitle(string str)
    {
        titleString = str;
        nameLabel.text = str.ToUpper();
    }

    public void setArrowToBottom(bool toBottom = true)
    {
        bottomArrowImg.gameObject.SetActive(toBottom);
    }

    public void setForm(string str)
    {
        formLabel.text = str.ToUpper();
    }

    public void setCostToLabel(float c)
    {
        // Only a cost in the open range 0 to int.MaxValue is shown, rounded to a whole number, so
        // 12.6 shows as "13". Any other value hides the holder and leaves the old text in place.
        if (c > 0 && c < int.MaxValue) costLabel.text = c.ToString("f0");

        costHolder.gameObject.SetActive(c > 0 && c < int.MaxValue);
    }

    /// <summary>
    /// Rows with no badge use the shorter 105 height. A null manufacturer means only the supplement
    /// and homeopathy flags can add a badge.
    /// </summary>
    public static bool isLowHeight(DrugMidleData _drug, ManufacturerLinkFullData man)
    {
        bool OnlyForRecipe = false;
        bool ImportantDrug = false;
        if (man != null)
        {
            OnlyForRecipe = man.OnlyForRecipe;
            ImportantDrug = man.ImportantDrug;
        }
        return !(OnlyForRecipe || ImportantDrug || _drug.DietarySupplement || _drug.Homeopathy);
    }

    /// <summary>
    /// Gives the height without the search line: 105 or 125.
    /// </summary>
    public static float getCellHeightFor(DrugMidleData _drug, ManufacturerLinkFullData man)
    {
        return (isLowHeight(_drug, man)) ? (105f) : (125f);
    }

    public static float getCellHeightFor(DrugFormCellData dcd)
    {
        // Adds 23 for the search line. For example, a row with a badge and search info is 125 + 23
        // = 148. This matches the 23-unit shift of dataHolder in setDrug.
        return (isLowHeight(dcd.drug, dcd.man)) ? (105 + (dcd.searchInfo != null ? 23 : 0)) : (125 + (dcd.searchInfo != null ? 23 : 0));
    }

    public void setDrug(DrugFormCellData _data)
    {
        data = _data;

        nameLabel.text = data.drug.Name.ToUpper();

        // Moves the top of the data block down 23 units, from −30 to −53, to leave room for the
        // snippet line.
        dataHolder.offsetMax = new Vector2(dataHolder.offsetMax.x, data.searchInfo != null ? -53 : -30);

        if (data.searchInfo != null)
        {
            List<KeyValuePair<int, int>> highlightData = new List<KeyValuePair<int, int>>();
            // The query words are split on spaces, and words of one character are skipped.
            string[] strs = data.searchInfo.NamesForSearchLight.Split(' ');
            foreach (string s0 in strs)
            {
                string s = s0.Trim();
	            if (s.Length > 1)
                {
                    // Only the first match of each word in Info is used, and the match is
                    // case-sensitive.
                    int idx = data.searchInfo.Info.IndexOf(s);
	                if (idx > -1)
	                {
	                    // The window starts at the last space at or before idx − 5, clamped into
	                    // 0..idx. If there is no such space, the −1 result is clamped to 0.
	                    int snippetStart = Mathf.Clamp(data.searchInfo.Info.LastIndexOf(" ", Mathf.Clamp(idx - 5, 0, idx)), 0, idx);
		                // The window ends at the first space at or after the word end plus 5,
		                // clamped into wordEnd..Length. If no space follows, −1 clamps up to the
		                // word end, so the window stops right at the word.
		                int snippetEnd = Mathf.Clamp(data.searchInfo.Info.IndexOf(" ", Mathf.Clamp((idx + s.Length) + 5, 0, data.searchInfo.Info.Length)), (idx + s.Length), data.searchInfo.Info.Length);
		                if (snippetStart >= 0 && snippetEnd > snippetStart)
		                {
			                highlightData.Add(new KeyValuePair<int, int>(snippetStart, snippetEnd));
		                }
	                }
                }
            }
            // Sorting by start means only neighbours can overlap, which the merge loop relies on.
            highlightData.Sort((KeyValuePair<int, int> lho, KeyValuePair<int, int> rho) => {
                return lho.Key.CompareTo(rho.Key);
            });
            for (int j = 0; j < highlightData.Count; j++)
            {
                // After a merge j stays on the merged window, so a third window that also overlaps
                // it joins it too.
                if (j < highlightData.Count - 1)
                {
                    // Touching or overlapping windows become one span, ending at the later of the
                    // two ends, so a window nested inside the first cuts nothing off.
                    if (highlightData[j].Value >= highlightData[j + 1].Key)
                    {
                        KeyValuePair<int, int> merged = new KeyValuePair<int, int>(highlightData[j].Key, Mathf.Max(highlightData[j].Value, highlightData[j + 1].Value));
                        highlightData.RemoveAt(j + 1);
                        highlightData.RemoveAt(j);
                        highlightData.Insert(j, merged);
                        j--;
                    }
                }
            }
            // Each window becomes "...text...", with spaces, commas and periods trimmed from its
            // edges. The windows are joined end to end.
            string str = string.Empty;
            foreach (KeyValuePair<int, int> highlightDatum in highlightData)
            {
                str = string.Concat(new string[]{str, "...", data.searchInfo.Info.Substring(highlightDatum.Key, highlightDatum.Value - highlightDatum.Key).Trim(new char[] { ' ', ',', '.' }), "..."});
            }
            // Colouring works on the built snippet, not on Info, and only the first match of each
            // word in it gets the tag.
            foreach (string s0 in strs)
            {
                string s = s0.Trim();
	            if (s.Length > 1)
                {
	                int idx = str.IndexOf(s);
	                if (idx >= 0)
	                {
	                    int matchEnd = idx + s.Length;
		                if (matchEnd > idx)
		                {
			                string before = str.Substring(0, idx);
			                string match = str.Substring(idx, matchEnd - idx);
			                string after = str.Substring(matchEnd, str.Length - matchEnd);
			                // Unity rich-text colour tag around the matched word.
			                str = before + "<color=#E23462FF>" + match + "</color>" + after;
		                }
	                }
                }
            }
            searchInfoLabel.text = str;
        }
        searchInfoLabel.gameObject.SetActive(data.searchInfo != null);
        // The down arrow shows only when the drug has more than one maker.
        setArrowToBottom(data.drug.manufacturersCount > 1);

        // Badge text order: important drug first, then dietary supplement, then homeopathy. The
        // visibility check below uses the same three conditions.
        if (data.man != null && data.man.ImportantDrug)
        {
            lifeNeededLabel.text = Localization.localize("str_in_needed_for_life_list");
        }
        else if (data.drug.DietarySupplement)
        {
            lifeNeededLabel.text = Localization.localize("str_dietary_supplement");
        }
        else if (data.drug.Homeopathy)
        {
            lifeNeededLabel.text = Localization.localize("str_homeopathy");
        }

        // Whether this badge shows is decided later, from man.OnlyForRecipe.
        onlyRecipeLabel.text = Localization.localize("str_only_for_recipe");

        lifeNeededGO.gameObject.SetActive((data.man != null && data.man.ImportantDrug) || data.drug.DietarySupplement || data.drug.Homeopathy);

        // Uses getCellHeightFor so the view height matches DrugFormCellData.getCellHeight when the
        // row is not expanded.
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, getCellHeightFor(data));

        starsBackground.gameObject.SetActive(false);
        if (data.starCount >= 0f)
        {
            starsBackground.gameObject.SetActive(true);
            for (int i = 0; i < starsImage.Length; i++)
            {
                // For example, starCount 3.4 with 5 images gives stars 0–2 full, star 3 at 0.4 and
                // star 4 empty. With starCount 3.0, star 3 gets fill 0.
                if (i <= data.starCount - 1f)
                {
                    starsImage[i].fillAmount = 1;
                }   
                else if (i == (int)data.starCount)
                {
                    starsImage[i].fillAmount = data.starCount - i;
                }
                else
                {
                    starsImage[i].fillAmount = 0;
                }
            }
        }

        // All three icons are turned back on first, so icons hidden by an earlier setDrug call do
        // not stay hidden.
        substanceImage.gameObject.SetActive(true);
        symptomeImage.gameObject.SetActive(true);
        categoryImage.gameObject.SetActive(true);

        if (data.drug.categoryName.Length > 0)
        {
            categoryLabel.text = data.drug.categoryName;
        }
        else
        {
            categoryLabel.text = string.Empty;
            categoryImage.gameObject.SetActive(false);
        }

        if (data.drug.MainSubstName.Length > 0)
        {
            substanceLabel.text = data.drug.MainSubstName;
        }
        else
        {
            substanceLabel.text = string.Empty;
            substanceImage.gameObject.SetActive(false);
        }

        if (data.drug.baseSymptomName.Length == 0)
        {
            symptomeLabel.text = Localization.localize("str_will_be_add");
            symptomeLabel.color = new Color(0.6f, 0.6f, 0.6f);
            symptomeImage.gameObject.SetActive(false);
        }
        else
        {
            symptomeLabel.text = data.drug.baseSymptomName;
        }

        setCostToLabel(data.RealMinCost);

        bool hasImgName = false;

        // A drug with ImgData tries its own photo first. If the sprite is null, the form icon
        // below is used instead.
        if (data.drug.ImgData)
        {
            Sprite spr = WinManager.createDrugImgSprite(data.drug.DrugId);
            if (spr != null)
            {
                hasImgName = true;
                drugImage.sprite = spr;
                drugImage.color = Color.white;
            }
        }

        if (data.man != null)
        {
            formLabel.text = string.Empty;
            if (data.man.FormName != null)
            {
                formLabel.text = data.man.FormName.ToUpper();
            }
            onlyRecipeGO.gameObject.SetActive(data.man.OnlyForRecipe);                                

            if (!hasImgName)
            {
                string indexForImage = "icon_temporary";
                if (data.man.FormImgName != null && data.man.FormImgName.Length > 0)
                {
                    indexForImage = data.man.FormImgName;
                }

                drugImage.sprite = WinManager.instance.getSprite(indexForImage, "nullImg");
                // Keeps the sprite's aspect ratio at a fixed height. For example, a 60-high image
                // with a 128×64 sprite becomes 120 wide.
                drugImage.rectTransform.sizeDelta = new Vector2(
                    drugImage.rectTransform.sizeDelta.y * 
                    drugImage.sprite.rect.width / 
                    drugImage.sprite.rect.height, 
                    drugImage.rectTransform.sizeDelta.y
                    );
                drugImage.color = WinManager.getBlueColor();
            }
        }
        else
        {
            formLabel.text = string.Empty;
            onlyRecipeGO.gameObject.SetActive(false);
            // With no photo and no form to show, the row takes the fallback icon, not the one
            // a reused row had.
            if (!hasImgName)
            {
                drugImage.sprite = WinManager.instance.getSprite("icon_temporary", "nullImg");
                drugImage.color = WinManager.getBlueColor();
            }
        }

        // All three columns are reset to grey, and the switch then tints the one that matches
        // viewType. Analogs tints substance, the same as Substances.
        categoryImage.color = symptomeImage.color = substanceImage.color = new Color(0.5529412f, 0.5529412f, 0.5529412f);
        categoryLabel.color = symptomeLabel.color = substanceLabel.color = new Color(0.5529412f, 0.5529412f, 0.5529412f);
        line.rectTransform.anchoredPosition = new Vector2(line.rectTransform.anchoredPosition.x, 0);
        line.color = WinManager.getBlueColor();
        switch (data.viewType)
        {
            case DrugListCellViewType.DrugListCellViewTypeDopInfo:
                {
                    break;
                }
            case DrugListCellViewType.DrugListCellViewTypeSymptoms:
            case DrugListCellViewType.DrugListCellViewTypeAnalogsForSympt:
                {
                    symptomeImage.color = symptomeLabel.color = WinManager.getBlueColor();
                    break;
                }
            case DrugListCellViewType.DrugListCellViewTypeCategories:
                {
                    categoryImage.color = categoryLabel.color = WinManager.getBlueColor();
                    break;
                }
            case DrugListCellViewType.DrugListCellViewTypeSubstances:
            case DrugListCellViewType.DrugListCellViewTypeAnalogsForSubs:
                {
                    substanceImage.color = substanceLabel.color = WinManager.getBlueColor();
                    break;
                }
            case DrugListCellViewType.DrugListCellViewTypeAnalogs:
                {
                    substanceImage.color = substanceLabel.color = WinManager.getBlueColor();
                    break;
                }
        }
    }

    /// <summary>
    /// Header style: blue background, white name, form, icons and line. Only the symptom and
    /// substance view types keep a blue column; categories turn white.
    /// </summary>
    public void setForTitle(bool t = true)
    {
        arrowImg.color = new Color(1f, 1f, 1f);
        img.color = WinManager.getBlueColor();
        drugImage.color = new Color(1f, 1f, 1f);

        nameLabel.color = new Color(1f, 1f, 1f);
        formLabel.color = new Color(1f, 1f, 1f);

        categoryImage.color = categoryLabel.color = new Color(1f, 1f, 1f);
        symptomeImage.color = symptomeLabel.color = new Color(1f, 1f, 1f);
        substanceImage.color = substanceLabel.color = new Color(1f, 1f, 1f);

        // setDrug puts the line at 0; here it is raised by the row height less one.
        line.rectTransform.anchoredPosition = new Vector2(line.rectTransform.anchoredPosition.x, rt.sizeDelta.y - 1);
        line.color = new Color(1f, 1f, 1f);

        switch (data.viewType)
        {
            case DrugListCellViewType.DrugListCellViewTypeSymptoms:
            case DrugListCellViewType.DrugListCellViewTypeAnalogsForSympt:
                {
                    symptomeImage.color = symptomeLabel.color = WinManager.getBlueColor();
                    break;
                }
            case DrugListCellViewType.DrugListCellViewTypeSubstances:
            case DrugListCellViewType.DrugListCellViewTypeAnalogsForSubs:
                {
                    substanceImage.color = substanceLabel.color = WinManager.getBlueColor();
                    break;
                }
        }
    }

    /// <summary>
    /// Setting null turns the cost tap off, since costClicked checks for null.
    /// </summary>
    public void setCostDelegate(BtnClickDelegate _btnClickDelegate)
    {
        costClickDelegate = _btnClickDelegate;
    }

    public void setRaitingDelegate(BtnClickDelegate _btnClickDelegate)
    {
        raitingClickDelegate = _btnClickDelegate;
    }

    public void setBottomArrowDelegate(BtnClickDelegate _bottomArrowBtnClickDelegate)
    {
        bottomArrowBtnClickDelegate = _bottomArrowBtnClickDelegate;
    }
}
