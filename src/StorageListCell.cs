/*
 * Fills one storage list row from a stored item: name, form, best-before date, price and residue
 * always, and image, first symptom and first category only for a drug with a database id.
 */
using System.Collections.Generic;
using UnityEngine;
using Belbetra;
using UnityEngine.UI;

public class StorageListCell : CellBase {

	public Text nameLabel;
	public Image drugImage;
	public Text categoryLabel;
	public Text symptomeLabel;
	public Image categoryImage;
	public Image symptomeImage;
	public Text formLabel;
	public Text bestBeforeLabel;
	public Text purchaseLabel;
	public Text residueLabel;
	private BtnClickDelegate storageClickDelegate;
	private StorageItem si;

	public StorageListCell()
		: base(CellType.StorageListCellType)
	{

	}

	public void setStorageItem(StorageItem _si) {
		si = _si;

		nameLabel.text = si.drugName;

		// Without an id both icons are hidden; with one, each icon is hidden only when its lookup
		// is empty.
		if (si.drugId > 0) {

			Sprite imgsprite = WinManager.createDrugImgSprite(si.drugId);
			if (imgsprite != null) {
				drugImage.sprite = imgsprite;
			} else {
				drugImage.sprite = WinManager.instance.getSprite("icon_no_foto", "nullImg");
			}

			List<Symptom> sym = DatabaseController.instance.getBaseSymptomeForDrugId(si.drugId);
			if (sym.Count > 0) {
				symptomeLabel.text = sym[0].SymptomName;
			} else {
				symptomeImage.gameObject.SetActive(false);
			}
				
			List<Category> cat = DatabaseController.instance.getCategoriesForDrugId(si.drugId);
			if (cat.Count > 0) {
				categoryLabel.text = cat[0].CategoryName;
			} else {
				categoryImage.gameObject.SetActive(false);
			}
		} else {
			categoryImage.gameObject.SetActive(false);
			symptomeImage.gameObject.SetActive(false);
		}

		formLabel.text = si.form;

		// Date as yy.MM.dd (15 Mar 2018 gives 18.03.15); cost with two decimals and the "р" suffix
		// (249.5 gives 249.50р).
		bestBeforeLabel.text = string.Format(Localization.localize("str_best_before"), si.expirationTime.ToString("yy.MM.dd"));
		purchaseLabel.text = string.Format(Localization.localize("str_purchase_price"), si.cost.ToString("f2") + "р");
		residueLabel.text = string.Format(Localization.localize("str_residue"), si.residue);
	}

	public void setUpdateDelegate(BtnClickDelegate _btnClickDelegate) {
		storageClickDelegate = _btnClickDelegate;
	}
}
