/*
 * Lets the user create or edit one storage entry for a drug. Start shows a search field when there
 * is no item or its name is shorter than 3 characters, and the spell checker's results pick a
 * name; otherwise the field is hidden. setDrugName stores the name and, for a drug found in the
 * database, fills the info panel and the rows. Scanner results come back through setQrCode, and
 * addClicked saves through Saves and closes the window.
 */
using System.Collections.Generic;
using UnityEngine;
using Belbetra;
using System;
using UnityEngine.UI;
using System.Globalization;

public class StorageItemWin : Window {
	public RectTransform scrollRT;
	public RectTransform drugNameRT;
	public Text drugNameLabel;
	public RectTransform drugInfoRT;
	public Text categoryLabel;
	public Text symptomeLabel;
	public Text substanceLabel;
	public Image drugImage;
	public RectTransform categoryRT;
	public RectTransform symptomeRT;
	public RectTransform substanceRT;
	/// <summary>
	/// Picks the Add or Save label; only setStorageItem sets it, and scan handling passes it back
	/// unchanged.
	/// </summary>
	private bool isNew = false;

	/// <summary>
	/// Rows bound to the item by index; addClicked reads the first 9, so the list needs at least
	/// that many.
	/// </summary>
	public List<StorageElement> elements = new List<StorageElement>();

	public Text codeAddInfoLabel;
	public Text qrBtnLabel;
	public Text barBtnLabel;
	public Text addBtnLabel;

	private StorageItem si;

	public override void Start()
	{
		base.Start();

		codeAddInfoLabel.text = Localization.localize("str_add_code_info");
		qrBtnLabel.text = Localization.localize("str_qr_code");
		barBtnLabel.text = Localization.localize("str_bar_code");

		titleBar.setTitle(Localization.localize("str_add_drug_to_storage"));
		titleBar.setBackClickDel(delegate() {
			backClicked();
		});

		// A new window, or an item whose name is too short to have been chosen (such as "ab"),
		// gets the search UI; a name of 3 or more characters is kept and the input is hidden.
		if (si == null || si.drugName.Length < 3) {
			titleBar.setSearchPlaceholder(Localization.localize("str_add_drug_to_storage_placeholder"));
			titleBar.setInputFieldInfo(string.Empty);
			titleBar.shiftSearchField(31);

			titleBar.setSearchTextChanged(TextChanged);

			titleBar.setshowNothigFoundCellDel(delegate(NothingFoundCell cell) {
				cell.searchBtnLabel.text = Localization.localize("str_add");
				cell.searchIcon.gameObject.SetActive(false);
			});

			// Submitted text is accepted only when unambiguous: one match sets that drug, no match
			// keeps the typed text as a free name, and two or more leave the suggestion cells for
			// the user.
			titleBar.setSubmitSearch(delegate(string newText) {
				if (newText.Length > 2) {
					List<ItemInfo> variants = SpellCheckerOnlyTree.instance.GetVariants(newText, ItemType.ItemTypeDrug, 0);
					if (variants.Count == 1) {
						titleBar.clearSearches();
						setDrugName(variants[0].ItemName);
					} else if (variants.Count == 0) {
						titleBar.clearSearches();
						setDrugName(newText);
					}
				}
			});

			// Places both panels one own height above zero, the start from which setDrugName
			// animates them down to -60 and -90.
			drugNameRT.anchoredPosition = new Vector2(0, drugNameRT.sizeDelta.y);
			drugInfoRT.anchoredPosition = new Vector2(0, drugInfoRT.sizeDelta.y);

			scrollRT.offsetMax = new Vector2(0, -100);

			if (si == null) {
				setStorageItem(new StorageItem(), true);
			}
		} else {
			titleBar.hideInputField();
		}
	}

	/// <summary>
	/// checkForNull runs before the name is read; the name is shown only when non-empty, then every
	/// row is redrawn.
	/// </summary>
	public void setStorageItem(StorageItem _si, bool _isNew = false) {
		isNew = _isNew;
		si = _si;
		si.checkForNull();

		if (si.drugName.Length > 0) {
			setDrugName(si.drugName);
		}

		addBtnLabel.text = isNew ? Localization.localize("str_add") : Localization.localize("str_save");

		updateFields();
	}

	void updateFields() {

		// cutI keeps this row's index for its callback, so a row reporting another index opens
		// that row's popup (row 2 reporting 3 opens row 3), while its own index does nothing.
		int i = 0;
		elements.ForEach(delegate(StorageElement elem) {
			int cutI = i;
			elem.setInfo(si, i, elements.Count-1,delegate(int elemNumbr) {
				if (cutI != elemNumbr) {
					elements[elemNumbr].showEditPopup();
				}
			});
			i++;
		});
	}

	/// <summary>
	/// A string known as a barcode fills drug id, name, dosage, form, manufacturer and first base
	/// substance; any other string is split on '&amp;' into pairs for a date and a price.
	/// </summary>
	public void setQrCode(string res) {

		ManufacturerLinkFullData mlfd = DatabaseController.instance.getManufacturerLinkFullDataForBarcode(res);
		bool recognized = false;
		if (mlfd != null) {
			if (si == null) {
				si = new StorageItem();
			}
			si.drugId = mlfd.DrugId;
			si.drugName = si.drugFullData.Name;
			si.dosage = mlfd.DosageName;
			si.form = mlfd.FormName;
			si.manufacturer = mlfd.ManufacturerName;

			List<Substance> ss = DatabaseController.instance.getBaseSubstancesForDrug(mlfd.DrugId);
			if (ss.Count > 0) {
				si.substance = ss[0].SubstanceName;
			}

			recognized = true;

			setStorageItem(si,isNew);
		} else {
			string[] pairs = res.Split('&');
			DateTime purchaseDate = DateTime.MinValue;
			float price = 0;
			double sum;
			foreach (string pair in pairs) {
				// A pair starting with 't' holds the purchase date, whose first 8 characters after
				// "t=" are taken as yyyyMMdd. For example "t=20180315T1200" gives 15 Mar 2018. A
				// pair starting with 's' holds the price, such as "s=249.50" giving 249.5. An
				// empty, short or unreadable pair is skipped.
				if (pair.Length >= 10 && pair[0].Equals('t') && DateTime.TryParseExact(pair.Substring(2, 8),"yyyyMMdd",CultureInfo.InvariantCulture,DateTimeStyles.None,out purchaseDate)) {
					recognized = true;
				} else if (pair.Length > 2 && pair[0].Equals('s') && double.TryParse(pair.Substring(2, pair.Length - 2), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sum)) {
					price = (float)sum;
					recognized = true;
				}
			}
			if (recognized) {
				if (si == null) {
					si = new StorageItem();
				}

				si.cost = price;

				// Dates before 2017, including MinValue when no date was read, leave boughtTime
				// unchanged; cost is still set, so a date-only scan writes 0.
				if (purchaseDate.Year >= 2017) {
					si.boughtTime = purchaseDate;
				}
				setStorageItem(si,isNew);
			}
		}

		// Only digits-only strings warn the user, but every unrecognized string is logged with its
		// raw code.
		if (!recognized) {
			if (Utils.IsDigitsOnly(res))
				WarningPopup.push().setText(Localization.localize("str_bar_code_not_found"),true);
			
			Analitycs.sendEvent("barcode_not_found", new Dictionary<string, object>() { { "code", res } });
		}
	}

	/// <summary>
	/// The scroll area's top animates to -95 for a free-typed name, or to -170 when an id above 0
	/// is found and the info panel slides in; each info row with no data is hidden.
	/// </summary>
	void setDrugName(string drugName) {
		if (titleBar != null) {
			titleBar.hideInputField();
		}

		AnimatedObject ao = new AnimatedObject(drugNameRT, AnimationController.animTime);

		ao.setPosAnimationParam(new Vector2(0,drugNameRT.anchoredPosition.y),new Vector2(0,-60));

		AnimationController.instance.Add(ao);

		int toOffsetMax = -95;

		si.drugName = drugName;
		int drugId = DatabaseController.instance.getDrugIdForName(drugName);
		if (drugId > 0) {
			si.drugId = drugId;

			toOffsetMax = -170;

			ao = new AnimatedObject(drugInfoRT, AnimationController.animTime);

			ao.setPosAnimationParam(new Vector2(0,drugInfoRT.anchoredPosition.y),new Vector2(0,-90));

			AnimationController.instance.Add(ao);

			List<Substance> ss = DatabaseController.instance.getBaseSubstancesForDrug(drugId);
			if (ss.Count > 0) {
				substanceLabel.text = ss[0].SubstanceName;
				substanceRT.gameObject.SetActive(true);
				substanceLabel.gameObject.SetActive(true);
			} else {
				substanceRT.gameObject.SetActive(false);
				substanceLabel.gameObject.SetActive(false);
			}

			List<Symptom> sym = DatabaseController.instance.getBaseSymptomeForDrugId(drugId);
			if (sym.Count > 0) {
				symptomeLabel.text = sym[0].SymptomName;
				symptomeRT.gameObject.SetActive(true);
				symptomeLabel.gameObject.SetActive(true);
			} else {
				symptomeRT.gameObject.SetActive(false);
				symptomeLabel.gameObject.SetActive(false);
			}

			List<Category> cat = DatabaseController.instance.getCategoriesForDrugId(drugId);
			if (cat.Count > 0) {
				categoryLabel.text = cat[0].CategoryName;
				categoryRT.gameObject.SetActive(true);
				categoryLabel.gameObject.SetActive(true);
			} else {
				categoryRT.gameObject.SetActive(false);
				categoryLabel.gameObject.SetActive(false);
			}

			DrugSmallData dsfd = DatabaseController.instance.getDrugSmallDataForId(si.drugId);
			// With image data the sprite or a loading placeholder is shown until processSignal
			// retries; otherwise the no-photo icon.
			if (dsfd.ImgData) {
				Sprite imgsprite = WinManager.createDrugImgSprite(si.drugId);
				if (imgsprite != null) {
					drugImage.sprite = imgsprite;
				} else {
					drugImage.sprite = WinManager.instance.getSprite("icon_load_foto", "nullImg");
				}
			} else {
				drugImage.sprite = WinManager.instance.getSprite("icon_no_foto", "nullImg");
			}

			updateFields();
		} 

		AnimatedObject scrollAO = new AnimatedObject(scrollRT, AnimationController.animTime);

		scrollAO.setTopPosAnimationParam(scrollRT.offsetMin.y,toOffsetMax);

		AnimationController.instance.Add(scrollAO);

		drugNameLabel.text = drugName;
	}

	/// <summary>
	/// Retries the sprite on drug_img_loaded, keeping the loading icon if it is still missing.
	/// </summary>
	public override void processSignal(string signal) {
		Debug.Log("processSignal signal = " + signal);
		if (signal.Equals("drug_img_loaded")) {
			Sprite imgsprite = WinManager.createDrugImgSprite(si.drugId);
			if (imgsprite != null) {
				drugImage.sprite = imgsprite;
			} else {
				drugImage.sprite = WinManager.instance.getSprite("icon_load_foto", "nullImg");
			}
		}
	}

	/// <summary>
	/// Suggestions are rebuilt on each edit and stay empty below 3 characters; both the
	/// nothing-found cell and a variant cell set the name and log Search_start with the keyword.
	/// </summary>
	public void TextChanged(string text) {
		titleBar.clearCells();
		if (text.Length >= 3) {
			List<ItemInfo> variants = SpellCheckerOnlyTree.instance.GetVariants(text, ItemType.ItemTypeDrug, 0);
			if (variants.Count == 0) {
				titleBar.showNothingFound(delegate {
					titleBar.clearSearches();
					setDrugName(text);
					Dictionary<string, object> param = new Dictionary<string, object>();
					param.Add("search_type", "storage");
					param.Add("event_type", "nothig_found");
					param.Add("search_keyword", text);
					Analitycs.sendEvent("Search_start", param);
				});
			}

			foreach (var item in variants) {
				titleBar.addCell(item, text, (ItemInfo ii) => {
					titleBar.clearSearches();
					setDrugName(ii.ItemName);
					Dictionary<string, object> param = new Dictionary<string, object>();
					param.Add("search_type", "storage");
					param.Add("event_type", "hint_tap");
					param.Add("clicked_element", ii.ItemName);
					param.Add("search_keyword", text);
					Analitycs.sendEvent("Search_start", param);
				});
			}
		}
	}

	/// <summary>
	/// Opens the scanner in QR mode; its result goes to setQrCode.
	/// </summary>
	public void qrCodeClicked() {
		QRCodeWin.push(delegate(QRCodeWin qrWin) {
			qrWin.setQREventDelegate(delegate(string res) {
				setQrCode(res);
			});
			qrWin.setQrMode();
		});
	}

	public void barCodeClicked() {
		QRCodeWin.push(delegate(QRCodeWin qrWin) {
			qrWin.setQREventDelegate(delegate(string res) {
				setQrCode(res);
			});
			qrWin.setBarMode();
		});
	}

	/// <summary>
	/// A name is required. If any of the first 9 rows is empty, a popup's first action keeps the
	/// window open and its second saves and closes; otherwise it saves and closes directly.
	/// </summary>
	public void addClicked() {
		if (si.drugName.Length == 0) {
			WarningPopup.push().setText(Localization.localize("str_you_mast_input_drug_name"),true);
			return;
		}

		bool hasEmpty = false;
		for (int i = 0; i < 9; i++) {
			if (elements[i].value.text.Length == 0) {
				hasEmpty = true;
			}
		}

		if (hasEmpty) {
			TwoBtnPopUp.push(Localization.localize("str_add_drug_to_storage"), Localization.localize("str_not_all_fields"),Localization.localize("str_storage_go_back"),
				isNew ? Localization.localize("str_add") : Localization.localize("str_save"), delegate() {

				},delegate() {
					Saves.addOrUpdateStorageItem(si);
					backClicked();
				});
		} else {
			Saves.addOrUpdateStorageItem(si);
			backClicked();
		}
	}

	/// <summary>
	/// Only drugs with a database id above 0 have a detail view.
	/// </summary>
	public void drugClicked()
	{
		if (si.drugId > 0)
		{
			var win = WinManager.instance.PushWin(WinType.WinTypeDrugInfoWin).GetComponent<DrugInfoWin>();
			win.setDrugData(si.drugId, "storage_win", string.Empty);
		}
	}
}
