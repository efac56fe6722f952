/*
 * Popup for picking how storage is sorted. push stores the current SortType and a callback; Start
 * marks the current option and makes each item move the mark, report its type and close the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Belbetra;
using System;

public class StorageSortPopup : Popup {

	public Text title;
	public VariantIem[] variantIems;
	SortType sortType;
	Action<SortType> choiseSort;

	public static StorageSortPopup push(SortType _sortType,Action<SortType> _choiseSort) {
		GameObject o = WinManager.instance.PushWin("Prefabs/popup/StorageSortPopup");
		StorageSortPopup sp = o.GetComponent<StorageSortPopup>();

		sp.sortType = _sortType;
		sp.choiseSort = _choiseSort;

		return sp;
	}

	public override void Start() {

		base.Start();

		isAutoHide = false;

		title.text = Localization.localize("str_sort");

		// Items map to SortType by array index, so their order must match the enum; getSortName
		// returns an empty string for a value without a case.
		for (int i = 0;i < variantIems.Length;i++) {
			variantIems[i].point.gameObject.SetActive((int)sortType == i);
			variantIems[i].text.text = getSortName((SortType)i);

			// Copies the index for the click delegate.
			int cutI = i;
			variantIems[i].setDel(delegate{
				for (int i2 = 0;i2 < variantIems.Length;i2++) {
					variantIems[i2].point.gameObject.SetActive(cutI == i2);
				}

				sortType = (SortType)cutI;

				choiseSort(sortType);

				backClicked();
			});
		}
	}

	public static string getSortName(SortType _sortType) {
		switch (_sortType) {
		case SortType.CategoryAlphabet:
			return Localization.localize("str_sort_category_alphabet");
		case SortType.SymptomeAlphabet:
			return Localization.localize("str_sort_symptome_alphabet");
		case SortType.ExpiredDate:
			return Localization.localize("str_sort_exparation_date");
		}
		return string.Empty;
	}
}
