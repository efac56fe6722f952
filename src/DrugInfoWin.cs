/*
 * Shows one drug's detail card. setDrugData loads the drug record, picks the cheapest manufacturer
 * link, fills the labels, cost and badges, starts the rating and official-description requests,
 * and then opens either the review tab or the base tab. setManufacturerInfo is the shared path
 * that stores currentMan and refreshes the cost text, form text and flag icons; the forms tab
 * calls back into it through showMainCellWithManufacturer. The category, substance and symptom
 * buttons either jump straight to a search when there is one entry or fill a pooled drop-down
 * popup. Update runs a timed tween, started by ImageClicked, that enlarges or shrinks the drug
 * picture.
 */
using UnityEngine;
using UnityEngine.UI;
using Belbetra;
using System;
using System.Collections.Generic;



public class DrugInfoWin : Window {
    
	/// <summary>
	/// Set by setDrugData. Start and nearly every handler read it without a null check, so
	/// setDrugData has to run before Start and before any button can be pressed.
	/// </summary>
	private DrugFullData drugData;
	/// <summary>
	/// FormId of the manufacturer link shown now, or -1 when there is none. It is passed to both
	/// analog searches.
	/// </summary>
	private int activeFormId = -1;
	/// <summary>
	/// Search phrase whose space-separated words of two or more characters are colored in the
	/// description by setInfoForCost.
	/// </summary>
	private string searchText = string.Empty;
	public RectTransform infoPopUp;
	public ScrollRect infoPopUpScroll;

	public Image drugImg;
    public Image impactOnAttentionImg;
    public Image sugarImg;
    public Image pregnancyImg;
    public Image shadowImg;
    public Image ageImg;
    public Text ageLabel;
    public Text costLabel;
	public Text factoryFormLabel;
	public Text infoLabel;
	public ScrollRect infoLabelScroll;

	public RectTransform[] dragInfoIcons;

	public RectTransform normalImageParent;
	public RectTransform increasedImageParent;

	/// <summary>
	/// Flips at the end of every tween. While it is false, the next tween enlarges the picture;
	/// while it is true, the next tween shrinks it.
	/// </summary>
	private bool isImageIncreased = false;
	/// <summary>
	/// Counts down from imageAnimDuration to 0. A value above zero means a tween is running, and
	/// ImageClicked ignores taps during that time.
	/// </summary>
	private float imageAnimTime = 0f;
	/// <summary>
	/// Anchored position of the picture just after it is reparented to increasedImageParent. Update
	/// starts the tween from the absolute values of this position, with x negated.
	/// </summary>
	private Vector2 imgAnimStartPos;
	private const float imageAnimDuration = 0.3f;
	public ScrollRect therdTabScroll;
	public Text offDescriptionLabel;


	public TherapyScenarioBtn baseTabBtn;
	public TherapyScenarioBtn factoryTabBtn;
	public TherapyScenarioBtn formTabBtn;
	public TherapyScenarioBtn reviewTabBtn;

	public Text baseTabLabel;
	public Text factoryTabLabel;
	public Text formTabLabel;
	public Text reviewTabLabel;

	public RectTransform baseTab;
	public FormsTab formsTab;
	public RectTransform therdTab;
	public ReviewTab reviewTab;

	public Text categoryLabel;
	public Text categoryValueLabel;
	public RectTransform categoryBtn;
	public Image categoryArrowImg;

	public Text symptomeLabel;
	public Text symptomeValueLabel;
	public RectTransform symptomeBtn;
	public Image symptomeArrowImg;

	public Text substanseLabel;
	public Text substanseValueLabel;
	public RectTransform substanseBtn;
	public Image substanseArrowImg;


	public Text lifeNeededLabel;
	public Text onlyRecipeLabel;
	public RectTransform lifeNeededRt;
	public RectTransform onlyRecipeRt;

	public Text analogSymptBtnLabel;
	public Text analogSubstBtnLabel;

	public Text analogsSearch;

	public Image[] starsImage;
	public RectTransform starsBackground;

	public Text buyText;
	public Button buyBtn;

	/// <summary>
	/// Static, so it is shared by every card. Each main_menu_clicked signal flips it, so the rating
	/// prompt is pushed on every second signal.
	/// </summary>
	private static bool RaitemeViewed = false;

	/// <summary>
	/// The pre-law MinCost, not the computed cost shown in costLabel. costClicked treats 0 as
	/// nothing to explain.
	/// </summary>
	private float showedCost = 0;

	/// <summary>
	/// Manufacturer link currently shown, or null when the drug has none. The vital-drug text, the
	/// badge and the cost popup all depend on its ImportantDrug flag.
	/// </summary>
	private ManufacturerLinkFullData currentMan;

	public DrugInfoWin() {

	}



	public override void Start() {
		base.Start();
		this.titleBar.hideInputField();
		this.titleBar.setTitle(this.drugData.Name);
		this.isImageIncreased = false;
        // Both badges take 40% of the base tab's width and keep their height.
        lifeNeededRt.sizeDelta = new Vector2 (baseTab.rect.width*0.4f, lifeNeededRt.sizeDelta.y);
        onlyRecipeRt.sizeDelta = new Vector2(baseTab.rect.width * 0.4f, onlyRecipeRt.sizeDelta.y);

        baseTabBtn.setDelegate (delegate() {
			this.baseTabClicked();
		});
		factoryTabBtn.setDelegate (delegate() {
			this.factoryTabClicked();
		});
		formTabBtn.setDelegate (delegate() {
			this.descriptionTabClicked();
		});
		reviewTabBtn.setDelegate (delegate() {
			this.reviewTabClicked();
		});

		analogsSearch.text = Localization.localize ("str_find_analog");
		analogSymptBtnLabel.text = Localization.localize ("str_analogs_by_Symptomes");
		analogSubstBtnLabel.text = Localization.localize ("str_analogs_by_Substances");
		baseTabLabel.text = Localization.localize ("str_information");
		factoryTabLabel.text = Localization.localize ("str_drug_form_variants");
		formTabLabel.text = Localization.localize ("str_official_description");
		categoryLabel.text = Localization.localize ("str_category");
		symptomeLabel.text = Localization.localize ("str_symptomes");
		substanseLabel.text = Localization.localize ("str_active_substanse");
		onlyRecipeLabel.text = Localization.localize ("str_only_for_recipe");
		buyText.text = Localization.localize ("str_buy");
	}

	private void baseTabClicked() {
		// Every tab handler marks exactly one button as chosen and activates exactly its own
		// panel. A new tab therefore needs a line in all four handlers.
		baseTabBtn.setBtnChoisen(true);
		factoryTabBtn.setBtnChoisen(false);
		formTabBtn.setBtnChoisen(false);
		reviewTabBtn.setBtnChoisen(false);

		baseTab.gameObject.SetActive(true);
		formsTab.gameObject.SetActive(false);
		therdTab.gameObject.SetActive (false);
		reviewTab.gameObject.SetActive(false);
	}

	private void factoryTabClicked() {
		baseTabBtn.setBtnChoisen(false);
		factoryTabBtn.setBtnChoisen(true);
		formTabBtn.setBtnChoisen(false);
		reviewTabBtn.setBtnChoisen(false);

		baseTab.gameObject.SetActive(false);
		formsTab.gameObject.SetActive(true);
		therdTab.gameObject.SetActive (false);
		reviewTab.gameObject.SetActive(false);

		// The forms tab is refilled on every visit. Picking a row there calls
		// showMainCellWithManufacturer, which switches the base tab to that link.
		this.formsTab.show(drugData, new ShowMainCellWithManufacturerDel(showMainCellWithManufacturer));
	}

	private void descriptionTabClicked() {
		baseTabBtn.setBtnChoisen(false);
		factoryTabBtn.setBtnChoisen(false);
		formTabBtn.setBtnChoisen(true);
		reviewTabBtn.setBtnChoisen(false);

		baseTab.gameObject.SetActive(false);
		formsTab.gameObject.SetActive(false);
		therdTab.gameObject.SetActive (true);
		reviewTab.gameObject.SetActive(false);
	}

	private void reviewTabClicked() {
		// Returns before any button or panel changes, so the tab that was active stays active. If
		// setDrugData takes the deep_link path while offline, no tab gets activated by it.
		if (!ServerConnector.isInternetAvailible) {
			WarningPopup.push().setText(Localization.localize("str_internet_error"), true);
			return;
		}
		baseTabBtn.setBtnChoisen(false);
		factoryTabBtn.setBtnChoisen(false);
		formTabBtn.setBtnChoisen(false);
		reviewTabBtn.setBtnChoisen(true);

		baseTab.gameObject.SetActive(false);
		formsTab.gameObject.SetActive(false);
		therdTab.gameObject.SetActive (false);
		reviewTab.gameObject.SetActive(true);

		// The window passes itself so the review tab can reach back into it.
		reviewTab.show (drugData, this);
	}



	public override void active() {
		base.active();
		// Search and the favorite button are set up again every time this card becomes active,
		// because another window may have changed them.
		MainMenu.instance.activeSearch ();
		titleBar.ShowFavoriteBtn (drugData);
    }

	public override void willDisappear() {
		// The drug's cached sprite is released when the window goes away. The key must match the
		// one used by createDrugImgSprite. A card pulled for an unknown drug has none.
		if (drugData != null)
			WinManager.instance.removeSprite("drugIcon_" + drugData.DrugId);
	}

	public override void disactive() {
		base.disactive();
		// Clears every running animation in AnimationController, including the slide-ins of popup
		// cells started by CreatePopupInfoCell.
		AnimationController.instance.DestroyAllAnimation ();
	}

	// Update is called once per frame
	public override void Update() {
		base.Update();

		// While growing, lerpTime rises from 0 to 1; while shrinking, it falls from 1 to 0. With a
		// duration of 0.3, after 0.1 s of growth imageAnimTime is 0.2 and lerpTime is 1 - 0.2/0.3
		// ≈ 0.33.
		if (imageAnimTime > 0) {
			imageAnimTime -= Time.deltaTime;
			imageAnimTime = Mathf.Clamp (imageAnimTime, 0, imageAnimDuration);
			float lerpTime = 1f - imageAnimTime/imageAnimDuration;
			if (isImageIncreased) {
				lerpTime = imageAnimTime/imageAnimDuration;
			}
			lerpTime = Mathf.Clamp (lerpTime, 0, 1);

			// Position moves toward the parent's origin, the shadow alpha moves toward 0.5, and
			// the size moves from the normal parent's size toward a square of 95% of the enlarged
			// parent's width.
			drugImg.GetComponent<RectTransform> ().anchoredPosition = Vector2.Lerp (new Vector2 (-Mathf.Abs (imgAnimStartPos.x), Mathf.Abs (imgAnimStartPos.y)), new Vector2 (0, 0), lerpTime);

			shadowImg.color = new Color (0f, 0f, 0f, Mathf.Lerp (0f, 0.5f, lerpTime));
			float sizeLerp = Mathf.Lerp (0f, 1f, lerpTime); 
			drugImg.GetComponent<RectTransform>().sizeDelta = Vector2.Lerp(normalImageParent.rect.size, new Vector2(increasedImageParent.rect.size.x*0.95f,increasedImageParent.rect.size.x*0.95f) , sizeLerp);
	
			// The growth case already reparented the picture in ImageClicked. Only the shrink case
			// moves it back here and hides the shadow. Both cases snap the picture to the origin
			// and flip the flag.
			if (imageAnimTime <= 0) {
				if (isImageIncreased) {
					drugImg.transform.SetParent (normalImageParent, true);
					shadowImg.gameObject.SetActive(false);
				}
				drugImg.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, 0);
				isImageIncreased = !isImageIncreased;
			}
		}
	}

	public void setCurrentBaseCost (float cost) {
		this.showedCost = cost;
	}

	public void setCostToLabel(float cost) {
		// Shows a whole-number price, so 123.6 becomes "124". Zero, negative values and values of
		// int.MaxValue or more show NA.
		if (cost > 0 && cost < int.MaxValue) {
			costLabel.text = cost.ToString("f0");
		} else {
			costLabel.text = "NA";
		}
		
	}

	private void setInfoForCost(float realCost) {
        // Builds the text in this order: the vital-drug cost note, which appears only when
        // currentMan has ImportantDrug set, then the description or a fallback, then the
        // consult-a-doctor line.
        infoLabel.text = string.Empty;
        if (this.currentMan != null && this.currentMan.ImportantDrug)
        {
            // Costs of 0.1 or less use the variant without a number. Otherwise realCost is
            // inserted with two decimals. The inserted piece closes the outer color span and
            // reopens it after the number, so the surrounding text keeps its own color.
            if (realCost > 0.1f)
            {
                infoLabel.text = "<color=#999999FF>" + string.Format(Localization.localize("str_description_for_needed_for_life_drugs"), "</color><color=#E23462FF>" + realCost.ToString("f2") + "</color><color=#999999FF>") + "</color>\n\n\t";
            }
            else
            {
                infoLabel.text = "<color=#999999FF>" + Localization.localize("str_description_for_needed_for_life_drugs_no_cost") + "</color>\n\n\t";
            }

        }
        // Info shorter than two characters counts as no description.
        if (this.drugData.Info.Length < 2)
        {
            this.infoLabel.text += Localization.localize("str_there_is_no_description");
        }
        else
        {
            string newText = this.drugData.Info;
            // Each trimmed word of at least two characters colors only its first match, and the
            // match is case-sensitive. For example, the phrase "para 500" on "paracetamol 500 mg"
            // wraps "para" and "500" in color tags.
            if (this.searchText.Length > 1)
            {
                string[] strArr = this.searchText.Split(' ');
                for (int i = 0; i < strArr.Length; i++)
                {
                    string elem = strArr[i];
                    elem = elem.Trim();
                    if (elem.Length > 1)
                    {
                        int startIndex = newText.IndexOf(elem);
                        if (startIndex < 0)
                        {
                            continue;
                        }
                        int endIndex = startIndex + elem.Length;

                        string preText = newText.Substring(0, startIndex);
                        string colorText = newText.Substring(startIndex, endIndex - startIndex);
                        string afterText = newText.Substring(endIndex, newText.Length - endIndex);
                        newText = preText + "<color=#E23462FF>" + colorText + "</color>" + afterText;
                    }
                }
            }
            infoLabel.text += newText;
        }
        this.infoLabel.text += "\n" + Localization.localize("str_before_choise_consult_doctor_info");
        // Content height is estimated at 0.47 per character of the final text, tags included, so
        // 1000 characters give a height of 470.
        infoLabelScroll.content.sizeDelta = new Vector2(infoLabelScroll.content.sizeDelta.x, infoLabel.text.Length * 0.47f);
    }

    public DrugFullData getDrugData() {
		return this.drugData;
	}

	public void setDrugData(int drugId, string searchType, string _searchText = "") {
		this.drugData = DrugFullData.getDrugFullData(drugId);
		this.searchText = _searchText;
		// An unknown id closes this card and returns, leaving every label and field except
		// searchText untouched.
		if (this.drugData == null) {
			WinManager.instance.PullWin ();
			return;
		}

		starsBackground.gameObject.SetActive (false);
		reviewTabLabel.text = Localization.localize ("str_reviews");
		loadReviewData ();
		setOfficialDescription ();
		// When the local store has no official description, it is fetched from the server. A
		// non-empty result is saved and signalled to the top window. processSignal then re-reads
		// the text only if this card is on top at that moment.
		string shownOff = LocalDatabaseController.instance.getOfficialDescription (this.drugData.DrugId);
		if (shownOff.Length == 0) {
			ServerConnector.loadOfficialDescription (drugData.DrugId, delegate(string od) {
				if (od.Length > 0) {
					LocalDatabaseController.instance.setOfficialDescription (drugData.DrugId, od);
					WinManager.instance.sendSignalToTopWin("drug_off_descr_loaded");
				}
			});
		}

		factoryFormLabel.text = string.Empty;
		// Chooses the link with the lowest MinCost, and on ties keeps the earliest one. With costs
		// 50, 30 and 30, the first 30 wins.
		if (this.drugData.ManufacturerNames.Count > 0) {
			ManufacturerLinkFullData minMan = this.drugData.ManufacturerNames[0];
			foreach (ManufacturerLinkFullData man in this.drugData.ManufacturerNames) {
				if (man.MinCost < minMan.MinCost) {
					minMan = man;
				}
			}
			setManufacturerInfo (minMan);
		} else {
			setManufacturerInfo (null);
		}

		// The badge shows for a vital link, a dietary supplement or a homeopathic drug. Its text
		// follows the same priority. When none applies, the text is left unchanged but the badge
		// is hidden.
		lifeNeededRt.gameObject.SetActive ((this.currentMan != null && this.currentMan.ImportantDrug) || this.drugData.DietarySupplement || this.drugData.Homeopathy);
		if (this.currentMan != null && this.currentMan.ImportantDrug) {
			lifeNeededLabel.text = Localization.localize ("str_in_needed_for_life_list");
		} else if (this.drugData.DietarySupplement) {
			lifeNeededLabel.text = Localization.localize ("str_dietary_supplement");

		} else if (this.drugData.Homeopathy) {
			lifeNeededLabel.text = Localization.localize ("str_homeopathy");
		} 

		// These calls run after setManufacturerInfo. They overwrite the info text, showedCost and
		// the cost label with values based on the drug's own MinCost rather than the chosen link's
		// MinCost.
		float realCost = LawController.ComputeRealCost(this.currentMan!= null && this.currentMan.ImportantDrug, this.drugData.Psychoactive, this.drugData.MinCost, Saves.getActiveProfile().regionData);
		setInfoForCost (realCost);
		setCurrentBaseCost (this.drugData.MinCost);
		setCostToLabel (realCost);

		// Category is added only when one exists, and buy_btn_exists only when a link was
		// selected.
		var statParam = new System.Collections.Generic.Dictionary<string, object>
		{
			{ "drug_name", drugData.Name },
			{ "search_type", searchType },
			{ "substance", drugData.MainSubstName},
			{ "symptome", drugData.baseSymptomName}
		};

		if (this.drugData.CategoryNames.Count > 0) {
			statParam.Add ("category", this.drugData.CategoryNames [0].CategoryName);
		}
		if (this.currentMan != null) {
			statParam.Add ("buy_btn_exists", this.currentMan.linkToStore != null);
		}
		Analitycs.sendEvent ("drug_page_open", statParam);


		// Each empty list shows a placeholder in a dimmed color of 0.6 on all three channels.
		if (this.drugData.CategoryNames.Count == 0) {
			categoryValueLabel.text = Localization.localize ("str_will_be_add");
			categoryValueLabel.color = new Color (0.6f, 0.6f, 0.6f);
		} else {
			categoryValueLabel.text = this.drugData.CategoryNames [0].CategoryName;
		}

		if (this.drugData.SubstanceNames.Count == 0) {
			substanseValueLabel.text = Localization.localize ("str_will_be_add");
			substanseValueLabel.color = new Color (0.6f, 0.6f, 0.6f);
		} else {			
			// A substance with Priority 1 is shown. The loop does not stop, so if several have
			// that priority the last one wins. Without any, the first substance is used.
			bool hasMainSubstance = false;
			foreach (SubstanceLinkFullData substData in this.drugData.SubstanceNames) {
				if (substData.Priority == 1) {
					hasMainSubstance = true;
					substanseValueLabel.text = substData.SubstanceName;
				}
			}
			if (!hasMainSubstance) {
				substanseValueLabel.text = this.drugData.SubstanceNames [0].SubstanceName;
			}
		}

		if (this.drugData.baseSymptoms.Count == 0) {
			symptomeValueLabel.text = Localization.localize ("str_will_be_add");
			symptomeValueLabel.color = new Color (0.6f, 0.6f, 0.6f);
		} else {
			symptomeValueLabel.text = this.drugData.baseSymptoms [0].SymptomName;
		}

	

		// When creating the sprite returns null, the previous sprite stays until a drug_img_loaded
		// signal arrives.
		if (this.drugData.ImgData) {
			Sprite image = WinManager.createDrugImgSprite (this.drugData.DrugId);
			if (image != null) {
				drugImg.sprite = image;
			}
		} else {
			drugImg.sprite = WinManager.instance.getSprite ("icon_no_foto", "nullImg");
		}


		// Active icons are laid out left to right from x = 20. If imgW is less than five icon
		// widths, each icon is rescaled to a height of imgW / 5.5, keeping its aspect ratio. With
		// imgW = 110 and a 40×40 icon, the icon becomes 20×20 and the next icon starts at 20 + 22
		// = 42.
		int imgW = (int)(image.rectTransform.rect.width * 0.5f);

		int currX = 20;
		foreach (RectTransform iconImg in this.dragInfoIcons) {
			if (iconImg.gameObject.activeInHierarchy) {
				if (imgW < iconImg.sizeDelta.x * 5) {
					float scaledHeight = imgW / 5.5f;
					iconImg.sizeDelta = new Vector2 (iconImg.sizeDelta.x * scaledHeight / iconImg.sizeDelta.y, scaledHeight);
				}
				iconImg.anchoredPosition = new Vector2 (currX, iconImg.anchoredPosition.y);
				currX += (int)(iconImg.sizeDelta.x * 1.1f);
			}
		}

		// Empties any open popup and resets the three arrows for the new drug's list sizes.
		this.hideInfoPopup();
		if (searchType.Equals ("deep_link")) {
			this.reviewTabClicked ();
		} else {
			this.baseTabClicked ();
		}
	}
		
	public void loadReviewData() {
		// For each star: full when i ≤ starCount - 1, partial at index (int)starCount, and empty
		// otherwise. A rating of 3.4 on five stars fills stars 0 to 2, gives star 3 a fill of 0.4,
		// and leaves star 4 empty. The star row stays hidden until this reply arrives.
		ServerConnector.getDrugRating (drugData.DrugId, delegate(float starCount) {
			starsBackground.gameObject.SetActive(true);
			for (int i = 0; i < starsImage.Length; i++) {
				if (i <= starCount - 1) {
					starsImage [i].fillAmount = 1;
				} else {
					if (i == (int)starCount) {
						starsImage [i].fillAmount = starCount % 1f;
					} else {

						starsImage [i].fillAmount = 0;
					}
				}
			}
		});
		ServerConnector.getDrugReviewCount (drugData.DrugId, delegate(int n) {
			// The review count is appended in brackets to the tab title.
			reviewTabLabel.text = Localization.localize ("str_reviews") + " (" + n.ToString () + ")";
		});
	}

	private void setOfficialDescription() {
		string shownOff = LocalDatabaseController.instance.getOfficialDescription (this.drugData.DrugId);

		// Shows a waiting text until the description is stored locally. This method runs again
		// when drug_off_descr_loaded arrives.
		if (shownOff.Length == 0) {			
			offDescriptionLabel.text = Localization.localize("str_not_ready_wait");
		} else {
			offDescriptionLabel.text = shownOff;
		}
		offDescriptionLabel.text += ("\n" + Localization.localize("str_before_choise_consult_doctor_info"));
		// Height is estimated at 0.5 per character plus 50, so 600 characters give 350.
		therdTabScroll.content.sizeDelta = new Vector2 (therdTabScroll.content.sizeDelta.x, offDescriptionLabel.text.Length * 0.5f + 50f);
	}

	public void showMainCellWithManufacturer(ManufacturerLinkFullData mn) {
		// The base tab's title becomes the manufacturer name, and the base tab is reopened with
		// that link's data.
		baseTabLabel.text = mn.ManufacturerName;
		this.setManufacturerInfo (mn);
		this.baseTabClicked ();
	}

	public void setManufacturerInfo(ManufacturerLinkFullData mn) {
		this.currentMan = mn;
		// A null link resets the cost, form text, form id and flag icons, and hides the buy
		// button. Only this path changes the visibility of ageImg.
		if (mn == null) {
			this.setInfoForCost (0);
			setCurrentBaseCost (0);
			setCostToLabel (0);
			factoryFormLabel.text = string.Empty;
			this.activeFormId = -1;
			this.onlyRecipeRt.gameObject.SetActive (false);
            this.impactOnAttentionImg.gameObject.SetActive(false);
            this.sugarImg.gameObject.SetActive(false);
            this.pregnancyImg.gameObject.SetActive(false);
            this.ageImg.gameObject.SetActive(false);
            Debug.Log (" setManufacturerInfo null");
			this.showBuyBtn (false);
			return;
		}
		// Same cost rule as in setDrugData, but applied to this link's MinCost.
		float realCost = LawController.ComputeRealCost(currentMan.ImportantDrug, this.drugData.Psychoactive, mn.MinCost, Saves.getActiveProfile().regionData);

		setInfoForCost (realCost);
		baseTabLabel.text = mn.ManufacturerName;
		setCurrentBaseCost(mn.MinCost);
		setCostToLabel (realCost);
		// Three lines: form, dosage and package.
		factoryFormLabel.text = mn.FormName + '\n' + mn.DosageName + '\n' + mn.PackageName;
		this.activeFormId = mn.FormId;
        this.onlyRecipeRt.gameObject.SetActive(mn.OnlyForRecipe);
        this.impactOnAttentionImg.gameObject.SetActive(mn.ImpactOnAttention);
        this.sugarImg.gameObject.SetActive(mn.Sugar);
        this.pregnancyImg.gameObject.SetActive(mn.allowedWhisPregnancy);
        ageLabel.text = mn.Age.ToString() + "+";
        Debug.Log (" setManufacturerInfo not null mn.linkToStore = " + mn.linkToStore);
		// The buy button is hidden on both paths.
		this.showBuyBtn (false);
	}

	private void showBuyBtn(bool show) {
		this.buyBtn.gameObject.SetActive (show);
		if (show) {
			// A visible button reserves 60 units at the bottom of all four panels. Every panel
			// takes its x offset from baseTab.
			this.baseTab.offsetMin = new Vector2(this.baseTab.offsetMin.x, 60);
			this.formsTab.rt.offsetMin = new Vector2(this.baseTab.offsetMin.x, 60);
			this.reviewTab.rt.offsetMin = new Vector2(this.baseTab.offsetMin.x, 60);
			this.therdTab.offsetMin = new Vector2(this.baseTab.offsetMin.x, 60);
		} else {
			this.baseTab.offsetMin = new Vector2(this.baseTab.offsetMin.x, 0);
			this.formsTab.rt.offsetMin = new Vector2(this.baseTab.offsetMin.x, 0);
			this.reviewTab.rt.offsetMin = new Vector2(this.baseTab.offsetMin.x, 0);
			this.therdTab.offsetMin = new Vector2(this.baseTab.offsetMin.x, 0);
		}
	}

	public override void processSignal(string signal) {
		Debug.Log ("processSignal signal = " + signal);
		// A null sprite after the load signal shows the loading placeholder rather than the
		// no-photo one.
		if (signal.Equals ("drug_img_loaded")) {
			Sprite image = WinManager.createDrugImgSprite (drugData.DrugId);
			if (image != null) {
				drugImg.sprite = image;
			} else {
				drugImg.sprite = WinManager.instance.getSprite ("icon_load_foto", "nullImg");
			}
		} else if (signal.Equals ("main_menu_clicked")) {
			// Because the flag is static and starts false, the first signal on any card only arms
			// it, and the second one pushes the prompt.
			if (RaitemeViewed) {
				MainMenu.RaitemePush (2.5f);
			}
			RaitemeViewed = !RaitemeViewed;
		} else if (signal.Equals ("drug_off_descr_loaded")) {
			setOfficialDescription();
		}
	}

	public void buyClicked() {		

		// The analytics event is always sent. The store page opens only when the current link has
		// a non-empty URL.
		Dictionary<string, object> param = new Dictionary<string, object>
		{
			{ "drug_name", this.drugData.Name },
			{ "substance", drugData.MainSubstName},
			{ "symptome", drugData.baseSymptomName}
		};
		if (drugData.CategoryNames.Count > 0) {
			param.Add ("category", drugData.CategoryNames [0].CategoryName);
		}
		Analitycs.sendEvent("drug_page_buy_btn_clicked", param);
		if (currentMan != null && currentMan.linkToStore != null && currentMan.linkToStore.Length > 0) {

			Application.OpenURL(currentMan.linkToStore);
		}
	}

	public void ImageClicked() {
		// Ignored without image data or while a tween is running. Before growing, the shadow
		// starts fully transparent. The picture is reparented with its world position kept, so the
		// captured anchoredPosition is relative to the enlarged parent and serves as the tween's
		// starting point.
		if (this.drugData.ImgData && this.imageAnimTime <= 0) {
			this.imageAnimTime = imageAnimDuration;
			if (!isImageIncreased) {
				shadowImg.color = new Color (0, 0, 0, 0);
				shadowImg.gameObject.SetActive (true);
				drugImg.transform.SetParent (increasedImageParent, true);
				imgAnimStartPos = drugImg.GetComponent<RectTransform>().anchoredPosition;
			}
		}
	}

	public void categoryBtnClicked() {
		// With no categories nothing happens. With exactly one, the search opens directly. With
		// more, a popup lists them.
		if (this.drugData.CategoryNames.Count == 0) {
			return;
		}
		if (this.drugData.CategoryNames.Count == 1) {
			Dictionary<string, object> param = new Dictionary<string, object> {
				{"search_type", "category_search"},
				{"from", "drug_page"},
				{"search_keyword", this.drugData.CategoryNames[0].CategoryName}
			};
			Analitycs.sendEvent("Search_start", param);
			DrugListWin.showForCategories (new ItemInfo (this.drugData.CategoryNames [0]), this.drugData.CategoryNames [0].CategoryName);
			return;
		}
		// The popup is placed at the button, and its arrow turns upward until hideInfoPopup runs.
		this.infoPopUp.anchoredPosition = categoryBtn.anchoredPosition;
		this.infoPopUp.gameObject.SetActive (true);
		this.categoryArrowImg.sprite = WinManager.instance.getSprite ("arrowTop", "nullImg"); 

		var existCategory = new System.Collections.Generic.List<string> ();

		int i = 0;
		foreach (Category category in this.drugData.CategoryNames) {
			// The local copy gives each delegate its own category. Names already listed are
			// skipped, so i counts distinct rows.
			Category _category = category;
			if (!existCategory.Contains (_category.CategoryName)) {				
				CreatePopupInfoCell (i, _category.CategoryName, delegate() {
					Dictionary<string, object> param = new Dictionary<string, object> {
						{"search_type", "category_search"},
						{"from", "drug_page"},
						{"search_keyword", _category.CategoryName}
					};
					Analitycs.sendEvent("Search_start", param);
					DrugListWin.showForCategories (new ItemInfo (_category), _category.CategoryName);
				}); 
				existCategory.Add (_category.CategoryName);
				i++;
			}
		}

		// The popup grows by 40 per row up to maxHeight. With a base tab 600 high and the popup at
		// y = -200, maxHeight is 382, so 12 rows (480) scroll inside 382.
		float maxHeight = baseTab.rect.height + infoPopUp.anchoredPosition.y - 40 + 22;
		float contentHeight = i * 40;
		this.infoPopUpScroll.content.sizeDelta = new Vector2 (this.infoPopUpScroll.content.sizeDelta.x, contentHeight);
		if (contentHeight > maxHeight) {
			this.infoPopUpScroll.GetComponent<RectTransform> ().sizeDelta = new Vector2 (this.infoPopUpScroll.viewport.sizeDelta.x, maxHeight);
		} else {
			this.infoPopUpScroll.GetComponent<RectTransform> ().sizeDelta = new Vector2 (this.infoPopUpScroll.viewport.sizeDelta.x, contentHeight);
		}
	}

	public void substanceBtnClicked() {
		if (this.drugData.SubstanceNames.Count == 0) {
			return;
		}
		// Same flow as categories, but a single entry and each row open a search by SubstanceId.
		if (this.drugData.SubstanceNames.Count == 1) {			
			Dictionary<string, object> param = new Dictionary<string, object> {
				{"search_type", "substances_search"},
				{"from", "drug_page"},
				{"search_keyword", this.drugData.SubstanceNames[0].SubstanceName}
			};
			Analitycs.sendEvent("Search_start", param);
			DrugListWin.showForSubstances (this.drugData.SubstanceNames [0].SubstanceId, this.drugData.SubstanceNames [0].SubstanceName);
			return;
		}
		this.infoPopUp.anchoredPosition = substanseBtn.anchoredPosition;
		this.infoPopUp.gameObject.SetActive (true);
		this.substanseArrowImg.sprite = WinManager.instance.getSprite ("arrowTop", "nullImg"); 

		var existSubstance = new System.Collections.Generic.List<string> ();

		int i = 0;
		foreach (SubstanceLinkFullData substance in this.drugData.SubstanceNames) {
			SubstanceLinkFullData _substance = substance;
			if (!existSubstance.Contains (_substance.SubstanceName)) {
				CreatePopupInfoCell (i, _substance.SubstanceName, delegate() {
					Dictionary<string, object> param = new Dictionary<string, object> {
						{"search_type", "substances_search"},
						{"from", "drug_page"},
						{"search_keyword", _substance.SubstanceName}
					};
					Analitycs.sendEvent("Search_start", param);
					DrugListWin.showForSubstances (_substance.SubstanceId, _substance.SubstanceName);
				}); 
				existSubstance.Add (_substance.SubstanceName);
				i++;
			}
		}

		float maxHeight = baseTab.rect.height + infoPopUp.anchoredPosition.y - 40 +22;
		float contentHeight = i * 40;
		this.infoPopUpScroll.content.sizeDelta = new Vector2 (this.infoPopUpScroll.content.sizeDelta.x, contentHeight);
		if (contentHeight > maxHeight) {
			this.infoPopUpScroll.GetComponent<RectTransform> ().sizeDelta = new Vector2 (this.infoPopUpScroll.viewport.sizeDelta.x, maxHeight);
		} else {
			this.infoPopUpScroll.GetComponent<RectTransform> ().sizeDelta = new Vector2 (this.infoPopUpScroll.viewport.sizeDelta.x, contentHeight);
		}
	}

	public void symptomeBtnClicked() {
		if (this.drugData.baseSymptoms.Count == 0) {
			return;
		}
		// The direct jump depends only on baseSymptoms. The popup lists base symptoms followed by
		// additional symptoms, with duplicates removed by name.
		if (this.drugData.baseSymptoms.Count == 1) {
			SymptomeSearches ss = WinManager.instance.PushWin (WinType.WinTypeSymptomeSearches).GetComponent<SymptomeSearches> ();
			ss.startWithSympt( this.drugData.baseSymptoms [0].SymptomName);
			return;
		}
		this.infoPopUp.anchoredPosition = symptomeBtn.anchoredPosition;
		this.infoPopUp.gameObject.SetActive (true);
		this.symptomeArrowImg.sprite = WinManager.instance.getSprite ("arrowTop", "nullImg"); 

		var existSymptom = new System.Collections.Generic.List<string> ();
        var allSymptomList = new System.Collections.Generic.List<Symptom>();
        allSymptomList.AddRange(drugData.baseSymptoms);
        allSymptomList.AddRange(drugData.additionSymptoms);

		int i = 0;
		foreach (Symptom symptome in allSymptomList) {
			Symptom _symptom = symptome;
			if (!existSymptom.Contains (_symptom.SymptomName)) {
				CreatePopupInfoCell (i, _symptom.SymptomName, delegate() {
					SymptomeSearches ss = WinManager.instance.PushWin (WinType.WinTypeSymptomeSearches).GetComponent<SymptomeSearches> ();
					ss.startWithSympt( _symptom.SymptomName);
				}); 
				existSymptom.Add (_symptom.SymptomName);
				i++;
			}
		}

		float maxHeight = baseTab.rect.height + infoPopUp.anchoredPosition.y - 40 + 22;
		float contentHeight = i * 40;
		this.infoPopUpScroll.content.sizeDelta = new Vector2 (this.infoPopUpScroll.content.sizeDelta.x, contentHeight);
		if (contentHeight > maxHeight) {
			this.infoPopUpScroll.GetComponent<RectTransform> ().sizeDelta = new Vector2 (this.infoPopUpScroll.viewport.sizeDelta.x, maxHeight);
		} else {
			this.infoPopUpScroll.GetComponent<RectTransform> ().sizeDelta = new Vector2 (this.infoPopUpScroll.viewport.sizeDelta.x, contentHeight);
		}
	}

	private ListDropDownCell CreatePopupInfoCell( int i,  string str,  BtnClickDelegate bcd)
	{    //создание простой ячейки
		// Takes a pooled cell, hides its top line for the first row and parents it without keeping
		// its world position. The cell starts at the origin and slides to y = -i * 40 over 0.2 s,
		// so row 3 ends at -120.
		GameObject go = PrefabWorkController.Instantiate("Prefabs/elements/searchVarBtnDropDown");

		ListDropDownCell cell = go.GetComponent<ListDropDownCell>();

		cell.showTopLine(i > 0);
		cell.setText(str);

		cell.setDelegate(bcd);
		go.transform.SetParent(this.infoPopUpScroll.content, false);
		cell.rt.anchoredPosition = new Vector2(0, 0);

		AnimatedObject ao = new AnimatedObject(cell.rt, 0.2f, null, null);
		ao.setPosAnimationParam(cell.rt.anchoredPosition, new Vector2(0, -i * 40));
		AnimationController.instance.Add(ao);

		return cell;
	}

	public void hideInfoPopup() {
		// The child count is read once, and each pass hands child 0 to PrefabWorkController.Push.
		int count = this.infoPopUpScroll.content.childCount;
		for (int i = 0; i < count; i++) {
			PrefabWorkController.Push(this.infoPopUpScroll.content.GetChild(0).gameObject);
		}
		this.infoPopUp.gameObject.SetActive (false);

		// All arrows are reset to point down. Lists with one entry or none then get the
		// next-arrow, sized to a fifth of the sprite's rect, matching the click handlers that jump
		// directly in that case.
		categoryArrowImg.sprite = WinManager.instance.getSprite ("arrowBottom", "nullImg"); 
		substanseArrowImg.sprite = WinManager.instance.getSprite ("arrowBottom", "nullImg"); 
		symptomeArrowImg.sprite = WinManager.instance.getSprite ("arrowBottom", "nullImg"); 

		if (this.drugData.CategoryNames.Count <= 1) {					
			categoryArrowImg.sprite = WinManager.instance.getSprite ("arrowNext", "nullImg"); 
			categoryArrowImg.rectTransform.sizeDelta = new Vector2(categoryArrowImg.sprite.rect.width/5f, categoryArrowImg.sprite.rect.height/5f);
		}
		if (this.drugData.baseSymptoms.Count <= 1) {				
			symptomeArrowImg.sprite = WinManager.instance.getSprite ("arrowNext", "nullImg"); 
			symptomeArrowImg.rectTransform.sizeDelta = new Vector2(symptomeArrowImg.sprite.rect.width/5f, symptomeArrowImg.sprite.rect.height/5f);
		}
		if (this.drugData.SubstanceNames.Count <= 1) {	
			substanseArrowImg.sprite = WinManager.instance.getSprite ("arrowNext", "nullImg"); 
			substanseArrowImg.rectTransform.sizeDelta = new Vector2(substanseArrowImg.sprite.rect.width/5f, substanseArrowImg.sprite.rect.height/5f);
		}
	}

	public void analogSubstClicked() {
		Debug.Log ("analogSubstClicked");
		Dictionary<string, object> param = new Dictionary<string, object> {
			{"search_type", "analog_search_by_substance"},
			{"from", "drug_analog_search"},
			{"search_keyword", this.drugData.Name}
		};
		Analitycs.sendEvent("Search_start", param);
		// Passes activeFormId, which is -1 when no link is selected.
		DrugListWin.showForAnalogs (this.drugData.DrugId, this.drugData.Name, HystorySearchType.AnalogBySubstance, true, this.activeFormId);
	}

	public void analogSymptClicked() {
		Debug.Log ("analogSymptClicked");
		Dictionary<string, object> param = new Dictionary<string, object> {
			{"search_type", "analog_search_by_symptome"},
			{"from", "drug_analog_search"},
			{"search_keyword", this.drugData.Name}
		};
		Analitycs.sendEvent("Search_start", param);
		DrugListWin.showForAnalogs (this.drugData.DrugId, this.drugData.Name, HystorySearchType.AnalogBySymptome, true, this.activeFormId);
	}

	public void ageClicked() {
		// These handlers each show one fixed localized warning for the badge that was tapped.
		WarningPopup.push().setText(Localization.localize("str_min_age"), true);
	}

    public void sugarClicked()
    {
        WarningPopup.push().setText(Localization.localize("str_with_sugar"), true);
    }

    public void impactOfAttentionClicked()
    {
        WarningPopup.push().setText(Localization.localize("str_impact_on_attention"), true);
    }

    public void alcoholClicked()
    {
        WarningPopup.push().setText(Localization.localize("str_with_alcohol"), true);
    }

    public void pregnancyClicked()
    {
        WarningPopup.push().setText(Localization.localize("str_forbidden_during_pregnancy"), true);
    }

    public void costClicked() {
		// Does nothing when showedCost is 0. A vital link opens the cost popup with the base cost;
		// any other case shows the average-cost notice.
		if (showedCost == 0) {
			return;
		}
		if (this.currentMan != null && this.currentMan.ImportantDrug) {
			CostInfoPopup.push().setData(this.currentMan.ImportantDrug, drugData.Psychoactive ,showedCost);
		} else {
			WarningPopup.push().setText(Localization.localize("str_avereg_cost"), true);
		}
	}

}
