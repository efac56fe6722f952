/*
 * Shows one stored search in a history list and replays it when tapped. setSearch keeps the
 * SearchData and renders its time and joined texts into the label; clicked runs the base click and
 * hands the same data to historyProcess. historyProcess branches on the search type, sends a
 * Search_start analytics event tagged as coming from history for every type except ByDrug, turns
 * the stored names into database ids and opens the matching result window.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Belbetra;


public class HistoryCell : CellBase {
	public Text serchLabel;

	protected SearchData sd;

	public HistoryCell() : base(CellType.HistoryCellType) {}

	public virtual void setSearch(SearchData _sd){
		sd = _sd;
		// The date is written as day and month without leading zeros and a two-digit year, then a
		// colon; the search text is wrapped in a rich-text color tag so it renders in a different
		// color from the date.
		string str = sd.searchTime.ToString("d.M.yy:") + "  <color=#1aa4d8ff>";
		str += sd.getStringForTexts();
		str += "</color>";
		serchLabel.text = str;
	}

	public override void clicked ( ){
		base.clicked ();
		HistoryCell.historyProcess( sd );
	}

	/// <summary>
	/// Static, so a search can be replayed without a cell. Every branch except BySymptome reads
	/// texts[0] with no count check, so those searches must hold at least one text; a type that
	/// matches no branch does nothing.
	/// </summary>
	public static void historyProcess(SearchData sd){
		if (sd.type == HystorySearchType.ByAnalog) {
			

			string eventName = "Search_start";
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("search_type", "analog_search_by_substance");
			parameters.Add("from", "hystory");
			parameters.Add("search_keyword", sd.texts[0]);
			Analitycs.sendEvent(eventName, parameters);

			DrugListWin.showForAnalogs( DatabaseController.instance.getDrugIdForName (sd.texts[0]), sd.texts[0], HystorySearchType.AnalogBySubstance, false, -1);
		} else if (sd.type == HystorySearchType.ByCategory) {

			string eventName = "Search_start";
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("search_type", "category_search");
			parameters.Add("from", "hystory");
			parameters.Add("search_keyword", sd.texts[0]);
			Analitycs.sendEvent(eventName, parameters);

			DrugListWin.showForCategories(new ItemInfo(DatabaseController.instance.getCategoryIdForName (sd.texts [0]), sd.texts [0], string.Empty, ItemType.ItemTypeCategory), sd.texts[0]);
		} else if (sd.type == HystorySearchType.ByDrug){
			DrugInfoWin win= WinManager.instance.PushWin (WinType.WinTypeDrugInfoWin).GetComponent<DrugInfoWin>();
			int drugId = DatabaseController.instance.getDrugIdForName (sd.texts [0]);
			win.setDrugData(drugId, "hystory", string.Empty);

		} else if (sd.type == HystorySearchType.BySubstance){
			string eventName = "Search_start";
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("search_type", "substances_search");
			parameters.Add("from", "hystory");
			parameters.Add("search_keyword", sd.texts[0]);
			Analitycs.sendEvent(eventName, parameters);

			DrugListWin.showForSubstances (DatabaseController.instance.getSubstanceIdForName(sd.texts[0]), sd.texts[0]);
		} else if (sd.type == HystorySearchType.BySymptome) {
			
			// With no texts, nothing is logged or opened.
			if (sd.texts.Count > 0) {
				string eventName = "Search_start";
				Dictionary<string, object> parameters = new Dictionary<string, object>();
				parameters.Add("search_type", "symptom_search");
				parameters.Add("from", "hystory");
				parameters.Add("search_keyword", sd.getStringForTexts());
				Analitycs.sendEvent(eventName, parameters);

				// Ids are looked up in the same order as texts, so the id list and the name list
				// passed below line up by index.
				List<int> symptomIds = new List<int> ();
				foreach (string symptome in sd.texts) {
					symptomIds.Add(DatabaseController.instance.getSymptomIdForName(symptome));
				} 
				DrugListWin.showForSymptoms(sd.getStringForTexts(), symptomIds, sd.texts);
			}
		} else if (sd.type == HystorySearchType.FullSearch) {
			string eventName = "Search_start";
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("search_type", "full_search");
			parameters.Add("from", "hystory");
			parameters.Add("search_keyword", sd.texts[0]);
			Analitycs.sendEvent(eventName, parameters);

			DrugListWin.showForFullSearch (sd.texts[0], null);
		}
	}
}
