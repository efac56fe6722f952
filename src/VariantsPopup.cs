/*
 * A single-choice popup. setVariants builds one row per string, marks the first row and puts its
 * text in result; clicking a row moves the marker and result to that row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VariantsPopup : PrevNextPopup {

	public ScrollRect scroll;

	private List<VariantIem> cells = new List<VariantIem>();
	public Text readyBtnLabel;

	public override void Start() {
		base.Start ();

		readyBtnLabel.text = Localization.localize ("str_ready");
	}

	public static VariantsPopup push() {
		GameObject go = WinManager.instance.PushWin ("Prefabs/popup/VariantsPopup");

		VariantsPopup variantsPopup = go.GetComponent<VariantsPopup> ();

		return variantsPopup;
	}

	public void setVariants(List<string> variants) {
		int i = 0;

		foreach (string v in variants) {
			GameObject go = PrefabWorkController.Instantiate ("Prefabs/elements/variant");

			VariantIem variantCell = go.GetComponent<VariantIem> ();
			cells.Add (variantCell);

			variantCell.text.text = v;

			variantCell.point.gameObject.SetActive (false);
			if (i == 0) {
				variantCell.point.gameObject.SetActive (true);
				// An empty list leaves result as it was.
				result = variantCell.text.text;
			}
			// variantCell is declared inside the loop, so each lambda captures its own row.
			variantCell.setDel (() => {
				for (int j = 0; j < cells.Count; j++) {
					cells[j].point.gameObject.SetActive (false);
				}
				variantCell.point.gameObject.SetActive (true);
				result = variantCell.text.text; 
			});

			go.transform.SetParent (scroll.content, false);
			// Rows are 50 apart below a 20 margin: the third row (i = 2) sits at -120, and three
			// rows make the content 170 high.
			variantCell.rt.anchoredPosition = new Vector2 (0, -(i * 50 + 20));
			i++;
		}

		scroll.content.sizeDelta = new Vector2(scroll.content.sizeDelta.x, variants.Count * 50 + 20);
	}
}
