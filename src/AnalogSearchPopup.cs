/*
 * Popup that starts an analog search for one drug, either by active substances or by symptoms.
 * setDrugData must be called before a button is tapped, because both handlers read the stored
 * name, id and active form id. Each handler logs a Search_start event carrying the drug name as
 * the keyword. It then opens DrugListWin in analog mode with the matching HystorySearchType.
 */
using System.Collections.Generic;
using UnityEngine.UI;

public class AnalogSearchPopup : Popup
{
	private string drugName;
	private int drugId;
	private int activeFormId;

	public Text title;
	public Text analogBySubstancesLabel;
	public Text analogBySymptomesLabel;

	public static AnalogSearchPopup push()
	{
		return WinManager.instance.PushWin ("Prefabs/popup/AnalogSearchPopup").GetComponent<AnalogSearchPopup> ();
	}
	public override void Start()
	{
		base.Start ();
		isAutoHide = false;
		title.text = Localization.localize ("str_find_analog");
		analogBySubstancesLabel.text = Localization.localize ("str_analogs_by_Substances");
		analogBySymptomesLabel.text = Localization.localize ("str_analogs_by_Symptomes");
	}
	/// <summary>
	/// Stores the drug whose analogs the buttons will search; nothing else is passed in.
	/// </summary>
	public void setDrugData(string _drugName, int _drugId, int _activeFormId)
	{
		drugName = _drugName;
		drugId = _drugId;
		activeFormId = _activeFormId;
	}
	public void analogSubstClicked()
	{
		UnityEngine.Debug.Log ("analogSubstClicked");
		Analitycs.sendEvent ("Search_start", new Dictionary<string, object> () { {"search_type", "analog_search_by_substance"}, {"from", "drug_analog_search"}, {"search_keyword", drugName} });
		// Unlike the handlers in AddDrugToStorage, this popup is not dismissed before the list
		// opens.
		DrugListWin.showForAnalogs (drugId, drugName, HystorySearchType.AnalogBySubstance, true, activeFormId);
	}
	public void analogSymptClicked()
	{
		UnityEngine.Debug.Log ("analogSymptClicked");
		Analitycs.sendEvent ("Search_start", new Dictionary<string, object> () { {"search_type", "analog_search_by_symptome"}, {"from", "drug_analog_search"}, {"search_keyword", drugName} });
		DrugListWin.showForAnalogs (drugId, drugName, HystorySearchType.AnalogBySymptome, true, activeFormId);
	}
}
