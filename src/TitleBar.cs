/*
 * Runs a top bar that switches between a resting layout and an active search layout, and lists
 * result or history cells under the search field. Start records the resting positions of the bar,
 * field and buttons, derives the active ones from them, and snaps to the resting layout. Focusing
 * the field calls searchAnim, which computes the active bar position and resets the timer. Update
 * then moves every element over animTime seconds; when it finishes it snaps to the final layout
 * and, if search is active, lists the saved search history. Callers register delegates for text
 * changes, submit, back, bar code and nothing-found, and add cells with addCell; cells come from
 * PrefabWorkController and go back to it in clearCells.
 */
using Belbetra;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared by the text-changed and submit callbacks; both receive the input field's current text.
/// </summary>
public delegate void SearchTextChangedDel(string str);
public delegate void showNothigFoundCellDel(NothingFoundCell cell);
public delegate void cellItemClicked(ItemInfo item);
public delegate void searchCellItemClicked(SearchData item);
public class TitleBar : MonoBehaviour {

	public RectTransform searchArea;
	public RectTransform shadow;
	public RectTransform rt;
	public InputField inputField;
	public Button backBtn;
	public Button closeSearchBtn;
	public Button settingsBtn;
	public Button barCodeBtn;
	public RectTransform logoAnchor;
	public Image logoImg;
	public Text title;
	public Text inputFieldInfo;
	public RectTransform anchorForSearchList;

	public Image redCircleImg;

	public Image serchIco;

	/// <summary>
	/// Cells now shown under anchorForSearchList, in display order; a cell's index sets its
	/// vertical offset, and addCell stops adding at 10.
	/// </summary>
	private List<CellBase> cels = new List<CellBase>();

	private SearchTextChangedDel searchTextChangedDel;
	private SearchTextChangedDel submitSearchDel;
	private showNothigFoundCellDel showNothigFoundCellDel;

	/// <summary>
	/// Length of the show or hide animation in seconds. animTimeDelta starts above it, so nothing
	/// animates until searchAnim resets it to 0.
	/// </summary>
	private float animTime = 0.2f;
	private float animTimeDelta = 1f;

	private EventDelegate barCodeDel;

	/// <summary>
	/// Target search state. During an animation it already holds the new state, and Update reads it
	/// to choose the direction of travel.
	/// </summary>
	private bool isSearchActiv;

	/// <summary>
	/// Added to the active bar Y in searchAnim; shiftSearchField overwrites it.
	/// </summary>
	private float _activeTitleBarPosShift = 0f;

	/// <summary>
	/// Scales the search area's absolute Y when searchAnim computes the active bar position.
	/// </summary>
	private float _searchAreaMoveCoef = 1f;
	public float searchAreaMoveCoef {
		set {
			_searchAreaMoveCoef = value;
		}
	}
	public float activeTitleBarPosShift {
		set {
			_activeTitleBarPosShift = value;
		}
	}

	/// <summary>
	/// Not set in Start; every non-forced searchAnim recomputes it, so it follows the current
	/// search area offset.
	/// </summary>
	private Vector2 activeTitleBarPos;

	private Vector2 activeSearchFieldPos;
	private Vector2 activeSearchFieldSize;
	/// <summary>
	/// Read only in Start, so changes made after Start leave the stored active field size and
	/// position as they are.
	/// </summary>
	public int searchFieldSizeDelta = 40;
	public int searchFieldPosDelta = 20;


	private Vector2 activeCloseSearchBtnPos;
	private Vector2 activeBarCodeBtnPos;

	private Vector2 disactiveTitleBarPos;

	private Vector2 disactiveSearchFieldPos;
	private Vector2 disactiveSearchFieldSize;

	private Vector2 disactiveCloseSearchBtnPos;
	private Vector2 disactiveBarCodeBtnPos;

	private BtnClickDelegate backClickDel;

	/// <summary>
	/// Off by default; while off, SetHistorySearch adds nothing.
	/// </summary>
	private bool isHistorySearchEnabled;

	public void setHistorySearchEnabled(bool t) {
		isHistorySearchEnabled = t;
	}

	private DrugSmallData drugData;

	public Image favoriteImg;

	/// <summary>
	/// During an animation, receives how far the bar has moved from its resting Y toward its active
	/// Y.
	/// </summary>
	public ProcessDelegate bottomPosMoveDel;

	public void Start() {
		// Resting values come from the layout as authored. The active ones are offsets of them, so
		// Start has to run before any animation.
		disactiveTitleBarPos = rt.anchoredPosition;

		activeCloseSearchBtnPos = new Vector2 (closeSearchBtn.image.rectTransform.anchoredPosition.x, closeSearchBtn.image.rectTransform.anchoredPosition.y);
		// The active field takes its Y from the close button, not from itself, and moves left by
		// searchFieldPosDelta: a field at x = 0 with delta 20 goes to -20.
		activeSearchFieldPos = new Vector2 (inputField.image.rectTransform.anchoredPosition.x - searchFieldPosDelta, closeSearchBtn.image.rectTransform.anchoredPosition.y);
		// Width with delta 40: a 300-wide field becomes 260 when active.
		activeSearchFieldSize = new Vector2 (inputField.image.rectTransform.sizeDelta.x - searchFieldSizeDelta, inputField.image.rectTransform.sizeDelta.y);
		// When active, the bar code button sits 100 to the right of its resting spot, while the
		// close button rests 100 to the right and slides back in; the two trade places.
		activeBarCodeBtnPos = new Vector2 (barCodeBtn.image.rectTransform.anchoredPosition.x + 100f, barCodeBtn.image.rectTransform.anchoredPosition.y);

		disactiveCloseSearchBtnPos = new Vector2 (closeSearchBtn.image.rectTransform.anchoredPosition.x + 100f, closeSearchBtn.image.rectTransform.anchoredPosition.y);
		disactiveSearchFieldPos = new Vector2 (inputField.image.rectTransform.anchoredPosition.x, inputField.image.rectTransform.anchoredPosition.y);
		disactiveSearchFieldSize = new Vector2 (inputField.image.rectTransform.sizeDelta.x, inputField.image.rectTransform.sizeDelta.y);
		disactiveBarCodeBtnPos = new Vector2 (barCodeBtn.image.rectTransform.anchoredPosition.x, barCodeBtn.image.rectTransform.anchoredPosition.y);

		// Forced, so the resting layout is applied at once with no animation, and isSearchActiv is
		// set to false.
		searchAnim (false, true);

		shadow.gameObject.SetActive (false);

		redCircleImg.gameObject.SetActive (Saves.isRaitmeBadgeShowed);
	}

	public void setBarCodeDel(EventDelegate _barCodeDel) {
		barCodeDel = _barCodeDel;
	}

	public void setSearchPlaceholder(string str) {
		inputField.placeholder.GetComponent <Text> ().text = str;
	}

	public void setTitle(string str) {
		// Showing a title also hides the logo.
		title.text = str.ToUpper ();
		title.gameObject.SetActive (true);
		logoImg.gameObject.SetActive (false);
	}

	public void hideTitle() {
		title.gameObject.SetActive (false);
	}

	public void showLogo() {
		logoImg.gameObject.SetActive (true);
	}

	public void hideLogo() {
		logoImg.gameObject.SetActive (false);
	}

	public void setInputFieldInfo(string str) {
		inputFieldInfo.text = str;
	}

	public void setInputFieldText(string str) {
		// The text-changed delegate is detached while the text is assigned, so a TextChanged call
		// during the assignment reaches no listener. It is restored afterwards.
		var tmpSearchTextChangedDel = this.searchTextChangedDel;
		setSearchTextChanged (null);

		inputField.text = str;

		setSearchTextChanged (tmpSearchTextChangedDel);

		// The search icon shows when the field is empty or search is inactive; the same rule
		// appears in TextChanged and searchAnim.
		serchIco.gameObject.SetActive (inputField.text.Length == 0 || !isSearchActiv);
	}

	public void shiftSearchField(int dy) {
		searchArea.anchoredPosition = new Vector2(searchArea.anchoredPosition.x, searchArea.anchoredPosition.y + dy);

		// The active bar offset becomes -1.4 times the shift: dy = 10 adds -14 to the active bar Y
		// at the next searchAnim.
		_activeTitleBarPosShift = -dy * 1.4f;//костыль
	}

	public void setSearchTextChanged(SearchTextChangedDel _searchTextChangedDel) {
		searchTextChangedDel = _searchTextChangedDel;
	}

	public void setSubmitSearch(SearchTextChangedDel _submitSearchDel) {
		submitSearchDel = _submitSearchDel;
	}

	/// <summary>
	/// Null data returns at once and changes nothing. Otherwise the favorite icon replaces the
	/// settings button. drugData has to be set here before favoriteClicked or favoriteSet use it.
	/// </summary>
	public void ShowFavoriteBtn(DrugSmallData _drugData) {
		if (_drugData == null)
			return;
		favoriteImg.gameObject.SetActive (true);
		settingsBtn.gameObject.SetActive (false);
		settingsBtn.gameObject.SetActive (false);
		drugData = _drugData;

		favoriteSet ();
	}

	public void hideInputField() {
		searchArea.gameObject.SetActive (false);
	}

	public void showInputField() {
		searchArea.gameObject.SetActive (true);
	}

	public RectTransform getSearchArea() {
		return searchArea;
	}

	/// <summary>
	/// Sets the Y absolutely, unlike shiftSearchField, which adds to it.
	/// </summary>
	public void setSearchAreaShift(float sh) {
		searchArea.anchoredPosition = new Vector2(searchArea.anchoredPosition.x, sh);
	}

	public void hideSettingsBtn() {
		settingsBtn.gameObject.SetActive (false);
	}

	public void showSettingsBtn() {
		settingsBtn.gameObject.SetActive (true);
		barCodeBtn.gameObject.SetActive (false);
	}

	public void hideBarCodeBtn() {
		barCodeBtn.gameObject.SetActive (false);
	}

	/// <summary>
	/// Moves the field 20 left at once and zeroes both deltas; the deltas only affect the active
	/// layout if this runs before Start.
	/// </summary>
	public void showBarCodeBtn() {
		settingsBtn.gameObject.SetActive (false);
		barCodeBtn.gameObject.SetActive (true);
		inputField.image.rectTransform.anchoredPosition = new Vector2 (inputField.image.rectTransform.anchoredPosition.x - 20, inputField.image.rectTransform.anchoredPosition.y);
		searchFieldSizeDelta = 0;
		searchFieldPosDelta = 0;
	}

	public void hideBackBtn() {
		backBtn.gameObject.SetActive (false);
	}

	public void showBackBtn() {
		backBtn.gameObject.SetActive (true);
	}

	public void setBackClickDel(BtnClickDelegate _backClickDel) {
		backClickDel = _backClickDel;
	}

	/// <summary>
	/// searchAnim(false) runs before the text is emptied. If TextChanged runs for the empty text,
	/// isSearchActiv is already false, so history is not listed again. The listener is then told
	/// the text is empty.
	/// </summary>
	public void clearSearches() {
		shadow.gameObject.SetActive (false);
		searchAnim (false);
		clearCells ();
		inputField.text = string.Empty;

		if (searchTextChangedDel != null) {
			searchTextChangedDel (string.Empty);
		}
	}

	/// <summary>
	/// Gives every cell back to the pool and collapses the list height to 0.
	/// </summary>
	public void clearCells() {
		for (int i = 0; i < cels.Count; i++) {
			PrefabWorkController.Push (cels[i].gameObject);
		}

		cels.Clear ();

		anchorForSearchList.sizeDelta = new Vector2(anchorForSearchList.sizeDelta.x, 0);
	}

	/// <summary>
	/// Shows the shadow, appends a pooled cell and places it by index: the third cell (Count 3)
	/// sits at y = -100 and the list grows to 150 high. Releasing any cell clears the whole search.
	/// </summary>
	private SearchListCell createCell() {
		shadow.gameObject.SetActive (true);

		GameObject go = PrefabWorkController.Instantiate ("Prefabs/elements/searchListCell");

		SearchListCell searchCell = go.GetComponent<SearchListCell> ();

		cels.Add (searchCell);

		searchCell.setTouchDownDelegate (() => {
		});

		searchCell.setTouchUpDelegate (() => {
			clearSearches ();
		});

		go.transform.SetParent (anchorForSearchList, false);

		searchCell.rt.anchoredPosition = new Vector2 (0, -(cels.Count - 1) * 50);

		anchorForSearchList.sizeDelta = new Vector2(anchorForSearchList.sizeDelta.x, cels.Count * 50);

		return searchCell;
	}

	public void setshowNothigFoundCellDel(showNothigFoundCellDel _showNothigFoundCellDel) {
		this.showNothigFoundCellDel = _showNothigFoundCellDel;
	}

	/// <summary>
	/// Replaces the list with one cell at the top and a fixed height of 150. The registered
	/// delegate then gets the cell to set up further.
	/// </summary>
	public void showNothingFound(BtnClickDelegate _btnSearchClickDelegate) {
		clearCells ();
		shadow.gameObject.SetActive (true);
		GameObject go = PrefabWorkController.Instantiate ("Prefabs/elements/NothingFound");

		NothingFoundCell nothingFoundCell = go.GetComponent<NothingFoundCell> ();
		cels.Add (nothingFoundCell);
		nothingFoundCell.setSearchDelegate (_btnSearchClickDelegate);
		nothingFoundCell.searchBtnLabel.text = Localization.localize ("str_search");
		nothingFoundCell.searchIcon.gameObject.SetActive (true);

		go.transform.SetParent (anchorForSearchList, false);


		nothingFoundCell.rt.anchoredPosition = new Vector2 (0, 0);

		anchorForSearchList.sizeDelta = new Vector2(anchorForSearchList.sizeDelta.x, 150f);

		if (showNothigFoundCellDel != null) {
			showNothigFoundCellDel (nothingFoundCell);
		}
	}

	/// <summary>
	/// Once 10 cells are shown, further calls are ignored. The lambda captures this item, so each
	/// cell reports its own item; with no callback a click does nothing here.
	/// </summary>
	public void addCell(ItemInfo _itemInfo, string lightText, cellItemClicked callback = null) {
		if (cels.Count >= 10)
			return;
		SearchListCell searchCell = createCell ();

		searchCell.setDelegate (() => {
			if(callback != null) {
				callback(_itemInfo);
			}
		});

		searchCell.setContent (_itemInfo, lightText);
	}

	/// <summary>
	/// Same as the other overload but for SearchData; SetHistorySearch uses this one.
	/// </summary>
	public void addCell(SearchData _itemInfo, searchCellItemClicked callback = null) {
		if (cels.Count >= 10)
			return;
		SearchListCell searchCell = createCell ();

		searchCell.setDelegate (() => {
			if(callback != null) {
				callback(_itemInfo);
			}
		});

		searchCell.setContent (_itemInfo);
	}

	private void Update() {
		// Only newly gained focus starts the show animation; losing focus doesn't hide the search,
		// which happens through clearSearches.
		if(inputField.isFocused != isSearchActiv && inputField.isFocused) {
			searchAnim (inputField.isFocused);
		} 

		if (animTimeDelta < animTime) {
			animTimeDelta += Time.deltaTime;

			// t runs from 1 to 0 when showing and from 0 to 1 when hiding, and t = 1 is the
			// resting layout. Showing, 0.1 s into 0.2 s gives t = 0.5, halfway.
			var t = Mathf.Clamp((isSearchActiv ? (1 - animTimeDelta / animTime) : (animTimeDelta / animTime)), 0, 1);

			closeSearchBtn.image.rectTransform.anchoredPosition = Vector2.Lerp (activeCloseSearchBtnPos, disactiveCloseSearchBtnPos, t);
			barCodeBtn.image.rectTransform.anchoredPosition = Vector2.Lerp (activeBarCodeBtnPos, disactiveBarCodeBtnPos, t);

			rt.anchoredPosition = Vector2.Lerp (activeTitleBarPos, disactiveTitleBarPos, t);

			inputField.image.rectTransform.anchoredPosition = Vector2.Lerp (activeSearchFieldPos, disactiveSearchFieldPos, t);
			inputField.image.rectTransform.sizeDelta = Vector2.Lerp (activeSearchFieldSize, disactiveSearchFieldSize, t);

			if (animTimeDelta >= animTime) {
				// The last frame can stop short of the end, so a forced snap applies the exact
				// final layout. After a show, history cells are then added.
				searchAnim (isSearchActiv, true);

				if (isSearchActiv)
					SetHistorySearch ();
			}

			if (bottomPosMoveDel != null)
				bottomPosMoveDel ((activeTitleBarPos.y - disactiveTitleBarPos.y) * (1-t));
		}
	}

	/// <summary>
	/// When the field is emptied while search is active, history is listed again. The icon rule is
	/// applied afterwards.
	/// </summary>
	public void TextChanged() {
		string text = inputField.text;

		if(searchTextChangedDel != null) {
			searchTextChangedDel (text);
		}

		if (text.Length == 0 && isSearchActiv) {
			SetHistorySearch ();
		}

		serchIco.gameObject.SetActive (inputField.text.Length == 0 || !isSearchActiv);
	}

	public void clearBtnClicked() {
		inputField.text = string.Empty;
	}

	public void OnSubmit() {
		Debug.Log ("TitleBar::OnSubmit");

		if (submitSearchDel != null) {
			submitSearchDel (inputField.text);
		}
	}

	public void backBtnClicked() {
		Debug.Log ("backBtnClicked");

		if (backClickDel != null) {
			// A registered back delegate replaces the default, which pops the current window.
			backClickDel ();
		} else {
			WinManager.instance.PullWin ();
		}
	}

	/// <summary>
	/// Toggles the stored favorite state, sends an analytics event with the item name and shows a
	/// notice. Adding also calls MainMenu.RaitemePush. The icon is refreshed last.
	/// </summary>
	public void favoriteClicked() {
		if (Saves.isInFavorite (drugData.DrugId)) {
			Saves.removeFromFavorite (drugData.DrugId);
			Analitycs.sendEvent ("Drug_favorites_remove", drugData.Name);
			NoticePopup.push ().setContent (Localization.localize ("str_favorites"), Localization.localize ("str_remove_from_favorites"), "thenks", false);
		} else {
			Saves.addToFavorite (drugData.DrugId);
			Analitycs.sendEvent ("Drug_favorites_added", drugData.Name);
			NoticePopup.push ().setContent (Localization.localize ("str_favorites"), Localization.localize ("str_add_to_favorites"), "thenks", false);
			MainMenu.RaitemePush (2.5f);
		}

		favoriteSet ();
	}

	public void barCodeBtnClicked() {
		barCodeDel ();
	}

	public void settingsBtnClicked() {
		// Clears the saved badge flag before opening settings, so the badge stays hidden from then
		// on.
		Saves.isRaitmeBadgeShowed = false;
		redCircleImg.gameObject.SetActive (Saves.isRaitmeBadgeShowed);
		WinManager.instance.PushWin (WinType.WinTypeSettings);
	}

	public void closeSearchBtnClicked() {
		Debug.Log ("TitleBar::closeSearchBtnClicked");

		clearSearches ();
	}

	/// <summary>
	/// Walks the history from its last entry to its first. Because addCell stops at 10, a list of
	/// 15 that starts empty shows entries 14 down to 5. Choosing one clears the search, then passes
	/// the entry to HistoryCell.historyProcess.
	/// </summary>
	private void SetHistorySearch() {

		if (!isHistorySearchEnabled)
			return;

		Profile _profile = Saves.getActiveProfile();

		if (_profile != null) {
			for(int i = 0; i < _profile.historyOfSearches.Count; i++) {
				addCell (_profile.historyOfSearches [_profile.historyOfSearches.Count - i - 1], (SearchData sh) => {
					clearSearches();
					HistoryCell.historyProcess (sh);
				});
			}
		}
	}

	/// <summary>
	/// A non-forced call with an unchanged state does nothing. Non-forced calls only compute the
	/// target and restart the timer, and Update does the moving; forced calls place the bar, close
	/// button and field at once.
	/// </summary>
	private void  searchAnim(bool show, bool force = false){
		if (isSearchActiv == show && !force)
			return;
		isSearchActiv = show;

		serchIco.gameObject.SetActive (inputField.text.Length == 0 || !isSearchActiv);

		if (force) {
			if (show) {
				rt.anchoredPosition = activeTitleBarPos;
				closeSearchBtn.image.rectTransform.anchoredPosition = activeCloseSearchBtnPos;
				inputField.image.rectTransform.anchoredPosition = activeSearchFieldPos;
				inputField.image.rectTransform.sizeDelta = activeSearchFieldSize;

			} else {
				rt.anchoredPosition = disactiveTitleBarPos;
				closeSearchBtn.image.rectTransform.anchoredPosition = disactiveCloseSearchBtnPos;
				inputField.image.rectTransform.anchoredPosition = disactiveSearchFieldPos;
				inputField.image.rectTransform.sizeDelta = disactiveSearchFieldSize;
			}
		} else {
			// Search area at Y -40 with coefficient 1 and shift 0 gives 40 + 58 = 98 for the
			// active bar Y.
			activeTitleBarPos = new Vector2 (rt.anchoredPosition.x, Mathf.Abs(searchArea.anchoredPosition.y) * _searchAreaMoveCoef + 58 + _activeTitleBarPosShift);
			animTimeDelta = 0f;
		}
	}

	/// <summary>
	/// Picks the icon from the stored favorite state; drugData has to be set first.
	/// </summary>
	private void favoriteSet() {
		if (Saves.isInFavorite (drugData.DrugId)) {
			favoriteImg.sprite = WinManager.instance.getSprite("favoritRemove", "nullImg"); 
		}else{
			favoriteImg.sprite = WinManager.instance.getSprite("favoritAdd", "nullImg"); 
		}
	}


}
