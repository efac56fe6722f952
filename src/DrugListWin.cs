using System.Collections;
using System.Collections.Generic;
using Belbetra;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The drugs a search found, one row per drug and form, recycling cells as FormsTab does. Each list
/// is written to the active profile's search history when its query ends.
/// </summary>
public class DrugListWin : Window
{
	public ScrollRect scroll;
	public Text filterBtnLabel;

	private HystorySearchType historyType;
	private List<string> historyTexts;
	private string historyCategory = string.Empty;
	private string title = string.Empty;
	private string searchText;
	private string searchType;
	private DrugListCellViewType viewType;
	private int overlapCount;
	private int activeFormId = -1;
	private bool loading;
	private List<ItemInfo> variants;

	private List<ManufacturerFindedData> found = new List<ManufacturerFindedData>();
	private Dictionary<ManufacturerFindedData, DrugFormCellData> rowFor = new Dictionary<ManufacturerFindedData, DrugFormCellData>();
	private Dictionary<int, DrugMidleData> drugs = new Dictionary<int, DrugMidleData>();
	private HashSet<long> foundKeys = new HashSet<long>();
	private HashSet<int> ratingAsked = new HashSet<int>();

	private List<DrugFormCellData> rows = new List<DrugFormCellData>();
	private List<CellBase> cells = new List<CellBase>();
	private List<CellBase> cellsDisActive = new List<CellBase>();
	private DrugListCell header;
	private DrugFormCellData headerData;
	private NothingFoundCell nothingFound;

	static DrugListWin push() {
		return WinManager.instance.PushWin(WinType.WinTypeDrugListWin).GetComponent<DrugListWin>();
	}

	/// <summary>
	/// Drugs linked to the category; when it has none (an unknown id, or a parent category), the
	/// ones whose category search names contain the text.
	/// </summary>
	public static void showForCategories(ItemInfo category, string text) {
		DrugListWin w = push();
		w.historyCategory = category.ItemName;
		w.load(HystorySearchType.ByCategory, new List<string> { category.ItemName }, category.ItemName, DrugListCellViewType.DrugListCellViewTypeCategories,
			"category_search", categoryLinks(category.ItemId, text), 0);
	}

	static IEnumerable<ManufacturerLink> categoryLinks(int categoryId, string text) {
		int n = 0;
		foreach (ManufacturerLink ml in DatabaseController.instance.getDrugsForCategoryI(categoryId)) {
			n++;
			yield return ml;
		}
		if (n == 0 && !string.IsNullOrEmpty(text)) {
			foreach (ManufacturerLink ml in DatabaseController.instance.getDrugsForTextInCategoryI(text))
				yield return ml;
		}
	}

	/// <summary>
	/// The query finds the substance by its name, so the id is not needed.
	/// </summary>
	public static void showForSubstances(int id, string name) {
		push().load(HystorySearchType.BySubstance, new List<string> { name }, name, DrugListCellViewType.DrugListCellViewTypeSubstances,
			"substances_search", DatabaseController.instance.getDrugsDataForSubstanseI(name), 0);
	}

	/// <summary>
	/// Drugs with at least one of the symptoms, most overlapping first; a full fit for the filter
	/// is a drug linked to all of them. The lists are copied, as callers reuse theirs.
	/// </summary>
	public static void showForSymptoms(string text, List<int> ids, List<string> names) {
		push().load(HystorySearchType.BySymptome, new List<string>(names), text, DrugListCellViewType.DrugListCellViewTypeSymptoms,
			"symptom_search", DatabaseController.instance.getDragsForSymptomsI(new List<int>(ids), ids.Count > 1 ? 2 : 0), ids.Count);
	}

	/// <summary>
	/// Analogs by substance or by symptoms; the queries leave out the drug itself. From a drug page
	/// the drug heads the list in the form being viewed, and analogs in that form come first.
	/// </summary>
	public static void showForAnalogs(int drugId, string name, HystorySearchType type, bool fromDrugPage = false, int activeFormId = -1) {
		bool bySympt = type == HystorySearchType.AnalogBySymptome;
		DrugListWin w = push();
		w.activeFormId = activeFormId;
		w.load(HystorySearchType.ByAnalog, new List<string> { name }, Localization.localize("str_analogs") + "\n" + name,
			bySympt ? DrugListCellViewType.DrugListCellViewTypeAnalogsForSympt : DrugListCellViewType.DrugListCellViewTypeAnalogsForSubs,
			bySympt ? "analog_search_by_symptome" : "analog_search_by_substance",
			bySympt ? DatabaseController.instance.getAnalogsForDrugBySymptI(drugId) : DatabaseController.instance.getAnalogsForDrugBySubstI(drugId),
			bySympt ? DatabaseController.instance.getBaseSymptomeForDrugId(drugId).Count : 0);
		if (fromDrugPage)
			w.setHeader(drugId);
	}

	/// <summary>
	/// Searches the descriptions unless the variants are given, then lists their drugs in the
	/// order found.
	/// </summary>
	public static void showForFullSearch(string text, List<ItemInfo> variants = null) {
		DrugListWin w = push();
		w.load(HystorySearchType.FullSearch, new List<string> { text }, text, DrugListCellViewType.DrugListCellViewTypeDopInfo, "full_search", null, 0);
		w.StartCoroutine(w.fullSearch(text, variants));
	}

	IEnumerator fullSearch(string text, List<ItemInfo> _variants) {
		variants = _variants;
		if (variants == null) {
			variants = new List<ItemInfo>();
			yield return StartCoroutine(SpellCheckerOnlyTree.instance.GetVariantsFullSearch(text, variants));
		}
		Debug.Log("DrugListWin::fullSearch variants " + variants.Count);
		new CoroutineWithData(this, DatabaseController.instance.getDrugsForIdI(variants), onResult);
	}

	void load(HystorySearchType type, List<string> texts, string _title, DrugListCellViewType _viewType, string _searchType, IEnumerable source, int _overlapCount) {
		historyType = type;
		historyTexts = texts;
		title = _title;
		viewType = _viewType;
		searchType = _searchType;
		overlapCount = _overlapCount;
		searchText = string.Join(", ", texts.ToArray());
		loading = true;
		Debug.Log("DrugListWin::load " + type + " " + searchText);
		if (source != null)
			new CoroutineWithData(this, source, onResult);
	}

	/// <summary>
	/// One row per drug and form, built as the query yields; null ends the query.
	/// </summary>
	void onResult(object result) {
		if (result == null) {
			loading = false;
			Debug.Log("DrugListWin::onResult found " + found.Count);
			Saves.addSearchForActiveProfile(new SearchData(historyType, historyTexts, historyCategory, found.Count));
			show(found);
			return;
		}
		ManufacturerSearchData msd = result as ManufacturerSearchData;
		ManufacturerLink ml = msd != null ? msd.manufacturerLink : (ManufacturerLink)result;
		// The symptom analogs run a strong and a weak query, which can find the same row twice.
		if (!foundKeys.Add(((long)ml.DrugId << 32) | (uint)ml.FormId))
			return;
		DrugMidleData drug;
		if (!drugs.TryGetValue(ml.DrugId, out drug)) {
			drug = DrugMidleData.getDrugMidleData(ml.DrugId);
			drugs.Add(ml.DrugId, drug);
		}
		ManufacturerFindedData mfd = msd != null ? new ManufacturerFindedData(ml, msd.itemInfo, variants.IndexOf(msd.itemInfo), variants.Count)
			: new ManufacturerFindedData(ml, found.Count, 0);
		found.Add(mfd);
		rowFor.Add(mfd, new DrugFormCellData(new DrugFormFullData(drug, ManufacturerLinkFullData.Load(ml), mfd.searchInfo, ml.overlap, mfd.searchQueueNum, mfd.searchQueueLength),
			0, viewType, sortingWeight));
	}

	float sortingWeight(DrugFormCellData d) {
		if (historyType == HystorySearchType.FullSearch)
			return -d.searchQueueNum;
		return d.searchOverlap + (d.man != null && d.man.FormId == activeFormId ? 0.5f : 0f);
	}

	public override void Start() {
		base.Start();
		titleBar.hideInputField();
		titleBar.setTitle(title);
		filterBtnLabel.text = Localization.localize("str_filters");
	}

	public override void active() {
		base.active();
		MainMenu.instance.activeSearch();
	}

	public override void processSignal(string signal) {
		if (signal == "drug_img_loaded")
			refresh();
	}

	/// <summary>
	/// Lays out the rows, heaviest first and then by name, and creates cells only for the rows
	/// starting inside the viewport; the rest appear on scroll.
	/// </summary>
	void show(List<ManufacturerFindedData> list) {
		foreach (CellBase c in cells)
			PrefabWorkController.Push(c.gameObject);
		foreach (CellBase c in cellsDisActive)
			PrefabWorkController.Push(c.gameObject);
		cells.Clear();
		cellsDisActive.Clear();

		rows.Clear();
		foreach (ManufacturerFindedData mfd in list)
			rows.Add(rowFor[mfd]);
		rows.Sort((DrugFormCellData a, DrugFormCellData b) => {
			if (a.sortingWeight != b.sortingWeight)
				return b.sortingWeight.CompareTo(a.sortingWeight);
			return string.Compare(a.drug.Name, b.drug.Name);
		});

		float top = headerData != null ? DrugListCell.getCellHeightFor(headerData) : 0;
		float currentYPos = top;
		for (int i = 0; i < rows.Count; i++) {
			rows[i].posY = currentYPos;
			if (currentYPos + 20 < scroll.viewport.rect.height)
				addCell(i);
			currentYPos += DrugListCell.getCellHeightFor(rows[i]);
		}
		scroll.content.sizeDelta = new Vector2(scroll.content.sizeDelta.x, currentYPos + 20);
		scroll.content.anchoredPosition = new Vector2(scroll.content.anchoredPosition.x, 0);

		if (rows.Count == 0)
			showNothingFound(top);
	}

	void showNothingFound(float top) {
		if (nothingFound == null) {
			nothingFound = PrefabWorkController.Instantiate("Prefabs/elements/NothingFound").GetComponent<NothingFoundCell>();
			nothingFound.transform.SetParent(scroll.content.transform, false);
		}
		nothingFound.rt.anchoredPosition = new Vector2(0, -top - 20);
		// The full search is offered for the other lists; it is this list's own search otherwise.
		nothingFound.searchBtn.gameObject.SetActive(historyType != HystorySearchType.FullSearch);
		nothingFound.setSearchDelegate(() => {
			Analitycs.sendEvent("Search_start", new Dictionary<string, object> { {"search_type", searchType}, {"event_type", "nothig_found"}, {"search_keyword", searchText} });
			DrugListWin.showForFullSearch(searchText);
		});
	}

	void addCell(int index) {
		DrugListCell cell;
		if (cellsDisActive.Count > 0) {
			cell = (DrugListCell)cellsDisActive[0];
			cellsDisActive.RemoveAt(0);
		} else {
			GameObject obj = PrefabWorkController.Instantiate("Prefabs/elements/DrugListCellPref");
			obj.transform.SetParent(scroll.content.transform, false);
			cell = obj.GetComponent<DrugListCell>();
		}
		setCell(cell, index);
		cells.Add(cell);
	}

	/// <summary>
	/// Binds a cell to a data row and places it at the row's Y; pooled cells get every delegate
	/// again.
	/// </summary>
	void setCell(DrugListCell cell, int index) {
		if (index >= rows.Count)
			return;
		DrugFormCellData d = rows[index];
		d.cell = cell;
		cell.setDrug(d);
		cell.rt.anchoredPosition = new Vector2(0, -d.posY - 20);
		cell.sortingIndex = index;
		cell.setDelegate(() => {
			openDrug(d);
		});
		cell.setCostDelegate(() => {
			costClicked(d);
		});
		// RateDrugPopup closes itself and the window under it, so it goes over the drug's card.
		cell.setRaitingDelegate(() => {
			if (openDrug(d))
				RateDrugPopup.push(d.drug.Name);
		});
		askRating(d);
	}

	void refresh() {
		foreach (CellBase c in cells)
			setCell((DrugListCell)c, c.sortingIndex);
		if (header != null)
			bindHeader();
	}

	/// <summary>
	/// The drug's average grade fills the stars of all its rows; each drug is asked once.
	/// </summary>
	void askRating(DrugFormCellData d) {
		int drugId = d.drug.DrugId;
		if (d.starCount >= 0 || !ratingAsked.Add(drugId))
			return;
		ServerConnector.getDrugRating(drugId, (float rating) => {
			if (this == null)
				return;
			foreach (DrugFormCellData r in rowFor.Values) {
				if (r.drug.DrugId == drugId)
					r.starCount = rating;
			}
			refresh();
		});
	}

	bool openDrug(DrugFormCellData d) {
		Debug.Log("DrugListWin::openDrug " + d.drug.DrugId + " form " + (d.man != null ? d.man.FormId : -1));
		DrugInfoWin w = WinManager.instance.PushWin(WinType.WinTypeDrugInfoWin).GetComponent<DrugInfoWin>();
		w.setDrugData(d.drug.DrugId, searchType, d.searchInfo != null ? d.searchInfo.NamesForSearchLight : string.Empty);
		if (w.getDrugData() == null)
			return false;
		if (d.man != null)
			w.setManufacturerInfo(d.man);
		return true;
	}

	/// <summary>
	/// As on the drug card: a vital drug explains its regulated price, any other priced drug says
	/// the price is an average.
	/// </summary>
	void costClicked(DrugFormCellData d) {
		if (d.RealMinCost <= 0)
			return;
		if (d.man != null && d.man.ImportantDrug)
			CostInfoPopup.push().setData(true, d.drug.Psychoactive, d.man.MinCost);
		else
			WarningPopup.push().setText(Localization.localize("str_avereg_cost"), true);
	}

	/// <summary>
	/// The drug the analogs are for, in the viewed form (the cheapest one), as the list's title
	/// row; a tap offers its analogs by substance or by symptoms.
	/// </summary>
	void setHeader(int drugId) {
		DrugFullData full = DrugFullData.getDrugFullData(drugId);
		if (full == null)
			return;
		ManufacturerLinkFullData man = null;
		foreach (ManufacturerLinkFullData m in full.ManufacturerNames) {
			if ((activeFormId < 0 || m.FormId == activeFormId) && (man == null || m.MinCost < man.MinCost))
				man = m;
		}
		headerData = new DrugFormCellData(full, man, 0, viewType);
		header = PrefabWorkController.Instantiate("Prefabs/elements/DrugListCellPref").GetComponent<DrugListCell>();
		header.transform.SetParent(scroll.content.transform, false);
		header.rt.anchoredPosition = new Vector2(0, -20);
		bindHeader();
	}

	void bindHeader() {
		header.setDrug(headerData);
		header.setForTitle();
		header.setArrowToBottom(false);
		header.setDelegate(() => {
			AnalogSearchPopup.push().setDrugData(headerData.drug.Name, headerData.drug.DrugId, headerData.man != null ? headerData.man.FormId : -1);
		});
		header.setCostDelegate(() => {
			costClicked(headerData);
		});
		header.setRaitingDelegate(null);
	}

	/// <summary>
	/// Prefab-wired. The filter gets the whole list and its full-fit overlap, and the list shows
	/// what it returns.
	/// </summary>
	public void filterClicked() {
		if (loading || found.Count == 0)
			return;
		Debug.Log("DrugListWin::filterClicked " + found.Count);
		SearchFilterWin w = WinManager.instance.PushWin(WinType.WinTypeSearchFilterWin).GetComponent<SearchFilterWin>();
		w.setSearchData(found, overlapCount);
		w.setDelegates((List<ManufacturerFindedData> list) => {
			WinManager.instance.PullWin(w);
			show(list);
		}, () => {
			WinManager.instance.PullWin(w);
			show(found);
		});
	}

	/// <summary>
	/// Prefab-wired to the scroll: cells scrolled out of the viewport are parked off-screen for
	/// reuse, and at most one row is added above and one below per call, as in FormsTab.
	/// </summary>
	public void scrolled(Vector2 pos) {
		if (rows.Count == 0)
			return;
		DrugListCell maxCell = null;
		DrugListCell minCell = null;
		float maxCellCellTopYPos = float.MinValue;
		float minCellCellBottomYPos = float.MaxValue;
		float currentYScrollPos = scroll.content.anchoredPosition.y;
		List<CellBase> cellsToRemove = new List<CellBase>();

		foreach (CellBase c in cells) {
			float cellTopYPos = c.rt.anchoredPosition.y;
			if (cellTopYPos > maxCellCellTopYPos) {
				maxCell = (DrugListCell)c;
				maxCellCellTopYPos = cellTopYPos;
			}
			if (cellTopYPos - c.rt.rect.height < minCellCellBottomYPos) {
				minCellCellBottomYPos = cellTopYPos - c.rt.rect.height;
				minCell = (DrugListCell)c;
			}
			if (-cellTopYPos + c.rt.sizeDelta.y < currentYScrollPos || -cellTopYPos > scroll.viewport.rect.height + currentYScrollPos) {
				cellsToRemove.Add(c);
				cellsDisActive.Add(c);
				c.rt.anchoredPosition = new Vector2(-1000 - Utils.RandomValue(0, 200), -Utils.RandomValue(0, 200));
			}
		}
		if (maxCell == null || minCell == null)
			return;
		foreach (CellBase c in cellsToRemove)
			cells.Remove(c);

		if (-maxCellCellTopYPos > currentYScrollPos && maxCell.sortingIndex > 0)
			addCell(maxCell.sortingIndex - 1);
		if (minCellCellBottomYPos > -currentYScrollPos - scroll.viewport.rect.height && minCell.sortingIndex < rows.Count - 1)
			addCell(minCell.sortingIndex + 1);
	}
}
