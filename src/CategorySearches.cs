/*
 * Category search screen: it lists popular or all categories as tappable rows in a scroll view,
 * and the title bar's search field offers spell-checked category suggestions. Rows with
 * subcategories expand in place by nesting child rows under the row's anchor; leaf rows open a
 * drug list for that category. Each of the two top buttons returns the scroll content to the
 * prefab pool and rebuilds it. createdCatCells keeps the top-level rows so updateScroll can
 * restack them after a row is expanded or collapsed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Belbetra;

public class CategorySearches : SearchBase
{
	public ScrollRect scroll;

	/// <summary>
	/// Only top-level rows are added here; child rows sit under their parent's anchor and move with
	/// it.
	/// </summary>
	List<SearchVarBtn> createdCatCells = new List<SearchVarBtn>();
	private TherapyScenarioBtn popCategoriesBtn;
	private TherapyScenarioBtn allCategoriesBtn;

	public override void Start()
	{
		base.Start();
		titleBar.setSearchTextChanged(TextChanged);
		titleBar.setSearchPlaceholder(Localization.localize("str_input_category"));
		titleBar.setInputFieldInfo("");
		titleBar.setSearchAreaShift(20f);
		titleBar.searchAreaMoveCoef = 0f;
		// Keeps the scroll viewport's top edge 149 units below the top, plus the height h the
		// title bar reports, so the list does not sit under the search area.
		titleBar.bottomPosMoveDel = delegate (float h) 
		{
			scroll.viewport.offsetMax = new Vector2(scroll.viewport.offsetMax.x, -149f + h);
		};

		popCategoriesBtn = createTopBtn(Localization.localize("str_category_pop"), 0, 110, popClicked);
		allCategoriesBtn = createTopBtn(Localization.localize("str_category_all"), 1, 110, allClicked);
		// popClicked fills the list and un-marks the other button; the popular button is marked
		// chosen here.
		popClicked();
		popCategoriesBtn.setBtnChoisen(true);
	}

	public override void active()
	{
		base.active();
		MainMenu.instance.activeSearch();
	}

	string catImage(int catId)
	{
		return "";
	}

	/// <summary>
	/// Takes a row from the pool and clears its old callbacks with dropParams. It then wires the
	/// row as an expander or a leaf and parents it last with worldPositionStays false, so the row
	/// keeps its local layout.
	/// </summary>
	SearchVarBtn CreateCatCell(Belbetra.Category cat, Transform parent)
	{
		GameObject newCell = PrefabWorkController.Instantiate(@"Prefabs/elements/searchVarBtn");
		SearchVarBtn cell = newCell.GetComponent<SearchVarBtn>();
		cell.dropParams();
		cell.txtLabel.text = cat.CategoryName;

		if (cat.icon_name != null && cat.icon_name.Length > 0)
		{
			cell.setLeftImg(cat.icon_name, 0.16f);
            cell.setLeftImgColor(new Color(0.8862745f, 0.20392157f, 0.38431373f));
		}
        
		// A category with children gets a toggle; the child query runs here and again on each
		// expand.
		if (DatabaseController.instance.getCategoriesForAncestor(cat.CategoryId).Count > 0)
		{
			cell.setImg("arrowBottom");
			cell.setDelegate(delegate ()
			{
				cell.hideShowClicked();
				// When the row is open after the toggle, its children are built (recursively, so
				// they can expand too) 50 units apart. realHeight becomes children × 50 +
				// selfHeight, e.g. 3 children give 150 + selfHeight. updateScroll runs either way
				// to restack the rows.
				if (cell.isHistoryShows)
				{
					List<Belbetra.Category> childCats = DatabaseController.instance.getCategoriesForAncestor(cat.CategoryId);
					for (int j = 0; j < childCats.Count; j++)
					{
						SearchVarBtn newChildCell = CreateCatCell(childCats[j], cell.anchor);
						newChildCell.rt.anchoredPosition = new Vector2(0, -j * 50);
						newChildCell.setLeftShift(25);
					}                    
					cell.realHeight = childCats.Count * 50 + cell.selfHeight();
				}
				updateScroll();
			}
			);
		}
		else
		{
			cell.setImg("arrowNext");
			cell.setDelegate(delegate()
			{
				Analitycs.sendEvent("Search_start", new Dictionary<string, object>{{"search_type", "category_search"}, {"from", "category_tap"}, {"search_keyword", cell.txtLabel.text}});
				// The row's own category id is used, so two categories with the same name open
				// their own lists.
				Belbetra.ItemInfo catInfo = new Belbetra.ItemInfo(cat.CategoryId, cell.txtLabel.text, "", Belbetra.ItemType.ItemTypeCategory);
				DrugListWin.showForCategories(catInfo, cell.txtLabel.text);
			}
			);
		}
		cell.setImgColor(new Color(0.5f, 0.5f, 0.5f));
		cell.setImgScale(0.25f);
		cell.transform.SetParent(parent, false);

		return cell;
	}

	/// <summary>
	/// Returns every current row to the pool by always taking child 0 until none remain. It then
	/// lays out popular categories top down from y = -5; each row's selfHeight is added, so the
	/// final ind is the content height.
	/// </summary>
	void popClicked()
	{
		createdCatCells.Clear();
		while (scroll.content.childCount > 0)
		{
			PrefabWorkController.Push(scroll.content.GetChild(0).gameObject);
		}

		allCategoriesBtn.setBtnChoisen(false);

		List<Belbetra.Category> popCats = DatabaseController.instance.getPopCategories();
		// Negating CompareTo reverses the usual ascending order, so the most popular categories
		// come first.
		popCats.Sort(delegate (Belbetra.Category lhs, Belbetra.Category rhs) { return -lhs.IsPopular.CompareTo(rhs.IsPopular); });

		int ind = 5;
		foreach (var cat in popCats)
		{
			var newCell = CreateCatCell(cat, scroll.content.transform);
			newCell.rt.anchoredPosition = new Vector2(0, -ind);
			createdCatCells.Add(newCell);
			ind += newCell.selfHeight();
		}
		scroll.content.sizeDelta = new Vector2(scroll.content.sizeDelta.x, ind);
	}

	/// <summary>
	/// Same rebuild as popClicked, but for root categories (ancestor id 0), sorted by name.
	/// </summary>
	void allClicked()
	{
		createdCatCells.Clear();
		while (scroll.content.childCount > 0)
		{
			PrefabWorkController.Push(scroll.content.GetChild(0).gameObject);
		}

		popCategoriesBtn.setBtnChoisen(false);

		List<Belbetra.Category> allCats = DatabaseController.instance.getCategoriesForAncestor(0);

        allCats.Sort(delegate(Belbetra.Category x, Belbetra.Category y)
                                                    {
                                                        // Whole names are compared,
                                                        // case-insensitively under Russian culture.
                                                        return String.Compare(x.CategoryName,
                                                                      y.CategoryName,
                                                                      new System.Globalization.CultureInfo("ru-RU"),
                                            System.Globalization.CompareOptions.IgnoreCase
                                            );
                                                    }
                     );
		int ind = 5;
		foreach (var cat in allCats)
		{
			var newCell = CreateCatCell(cat, scroll.content.transform);
			newCell.rt.anchoredPosition = new Vector2(0, -ind);
			createdCatCells.Add(newCell);
			ind += newCell.selfHeight();
		}
		scroll.content.sizeDelta = new Vector2(scroll.content.sizeDelta.x, ind);
	}

	/// <summary>
	/// Animates each top-level row over 0.2 s to a y equal to the summed realHeight of the rows
	/// above it, starting at 0. For example, heights 50, 200 and 50 give targets 0, -50 and -250.
	/// The content height gets 50 extra.
	/// </summary>
	public void updateScroll()
	{
		float height = 0;
		foreach (var cell in createdCatCells)
		{
			AnimatedObject ao = new AnimatedObject(cell.rt, 0.2f);
			ao.setPosAnimationParam(cell.rt.anchoredPosition, new Vector2(0, -height));
			AnimationController.instance.Add(ao);
			height += cell.realHeight;
		}
		scroll.content.sizeDelta = new Vector2(scroll.content.sizeDelta.x, height + 50);
	}


	public void TextChanged(string text)
	{
		// A double space is collapsed and written back into the input field, and the method
		// returns without searching this text.
		if (text.IndexOf("  ") > -1)
		{
			text = text.Replace("  ", " ");
			titleBar.inputField.text = text;
			return;
		}

		titleBar.clearCells();
		// Suggestions are fetched only from 3 characters on, with 0.5 passed to the spell checker.
		// When none come back, a nothing-found entry offers a full drug search on the raw text.
		if (text.Length >= 3)
		{
			List<ItemInfo> variants = SpellCheckerOnlyTree.instance.GetVariants(text, ItemType.ItemTypeCategory, 0.5f);
			if (variants.Count == 0)
			{
				titleBar.showNothingFound(
                                          delegate() 
					                          {                                              
						Analitycs.sendEvent("Search_start", new Dictionary<string, object> {
							{ "search_type", "category_search" },
							{ "event_type", "nothig_found" },
							{ "search_keyword", text } });
						titleBar.clearSearches();
						titleBar.clearCells();
						DrugListWin.showForFullSearch(text, null);
					}
				);
			}   
			foreach (var cat in variants)
			{
                // Tapping a suggestion clears the searches and passes the picked item to
                // SearchProcess as a category search.
                titleBar.addCell(cat, text, ii => 
                                                         {
														titleBar.clearSearches();
                                                            SearchProcess(ii, "category_search", text);
                                }
						);
			}
		}
	}
}
