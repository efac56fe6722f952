/*
 * Analog search page with a title bar search field and a fixed column of popular drug names as
 * quick buttons. Typing three or more characters asks SpellCheckerOnlyTree for matching drugs and
 * lists them as cells. An empty result offers a full search instead. Tapping a quick button or a
 * suggestion logs Search_start and opens analog results. The title bar reports its bottom movement
 * so the scroll viewport can follow it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Belbetra;

public class AnalogSearches : SearchBase
{
	public ScrollRect scroll;

	public override void Start()
	{
		base.Start ();

		titleBar.setSearchTextChanged (TextChanged);
		titleBar.setSearchPlaceholder (Localization.localize ("str_input_drug_name"));
		titleBar.setInputFieldInfo (string.Empty);
		titleBar.setSearchAreaShift (20);
		titleBar.searchAreaMoveCoef = 0;
		titleBar.bottomPosMoveDel = delegate(float h) 
		{
			// Keeps the viewport top 125 units down, shifted by the title bar's offset h. With h =
			// 0 it sits at -125.
			scroll.viewport.offsetMax = new Vector2(scroll.viewport.offsetMax.x, -125 + h);
		};

		setVariants ();
	}
	public override void active ()
	{
		base.active ();
		// Activating this page also marks search as active in the main menu.
		MainMenu.instance.activeSearch ();
	}
	void setVariants()
	{
		List<string> variants = new List<string>(){"Нурофен", "Бепантен", "Линекс", "Анальгин", "Парацетамол", "Но-шпа", "Омез 10 мг", "Лазолван", "АЦЦ", "Терафлю Бро", "Флюкостат", "Арбидол", "Витрум", "Магне В6", "Мезим форте", "Амброксол"};
		int i = 0;
		foreach (string variant in variants) 
		{
			GameObject go = PrefabWorkController.Instantiate ("Prefabs/elements/searchVarBtn");
			SearchVarBtn svb = go.GetComponent<SearchVarBtn> ();
			svb.dropParams ();
			svb.txtLabel.text = variant;
			svb.setImg("arrowNext");
			svb.setImgColor(new Color(0.5f, 0.5f, 0.5f));
			svb.setImgScale (0.25f);
			svb.setDelegate (delegate () {
				Analitycs.sendEvent ("Search_start", new Dictionary<string, object> () { {"search_type", "analog_search"}, {"from", "analog_page"}, {"search_keyword", svb.txtLabel.text} });
				// The drug id is looked up by the button's label at tap time.
				DrugListWin.showForAnalogs(DatabaseController.instance.getDrugIdForName(svb.txtLabel.text), svb.txtLabel.text, HystorySearchType.AnalogBySubstance);
			});

			go.transform.SetParent (scroll.content, false);
			// Rows sit 50 units apart, starting 30 from the top; the third row (i = 2) lands at
			// -130. With 16 names the content height becomes 16*50+30 = 830.
			svb.rt.anchoredPosition = new Vector2(0, -(i*50 + 30));
			i++;
		}
		scroll.content.sizeDelta = new Vector2 (scroll.content.sizeDelta.x, variants.Count*50 + 30);
	}
	public void TextChanged(string text)
	{
		// Collapses double spaces and writes the text back to the field, returning without a
		// search. Three spaces shrink to a double space, as in "a   b" to "a  b", so one pass may
		// not remove every run.
		if (text.IndexOf ("  ") > -1) 
		{
			text = text.Replace ("  ", " ");
			titleBar.inputField.text = text;
			return;
		}
		// Old cells are cleared on every change, so text shorter than three characters leaves the
		// list empty.
		titleBar.clearCells ();

			if(text.Length >= 3)
			{
				List<ItemInfo> list = SpellCheckerOnlyTree.instance.GetVariants(text, ItemType.ItemTypeDrug, 0.7f);
				if (list.Count == 0) 
				{
					// When nothing matches, the offered action clears the bar and runs a full
					// search on the typed text.
					titleBar.showNothingFound(delegate () {
						Analitycs.sendEvent ("Search_start", new Dictionary<string, object> () { {"search_type", "analog_search"}, {"event_type", "nothig_found"}, {"search_keyword", text} });
						titleBar.clearSearches();
						titleBar.clearCells();
						DrugListWin.showForFullSearch(text);
					});
				}
				foreach(ItemInfo item in list)
				{
					// Picking a suggestion clears the bar's searches and passes the item to
					// SearchProcess with the "analog_search" tag.
					titleBar.addCell(item, text, delegate(ItemInfo ii) {
						titleBar.clearSearches ();
						SearchProcess(ii, "analog_search", text);
					});
				}
			}
	}
}
