/*
 * Cell shown when a search finds nothing. It shows a localized message and a search button, and
 * the button's click goes to a delegate that the owner supplies through setSearchDelegate.
 */
using UnityEngine;
using UnityEngine.UI;

public class NothingFoundCell : CellBase {

	public Text		nothingFoundTextLabel;
	public Text		searchBtnLabel;
	public Image	searchIcon;
	public Button	searchBtn;

    protected BtnClickDelegate btnSearchClickDelegate;

	public NothingFoundCell():base(CellType.NothingFoundCellType)
	{

	}

    public void setSearchDelegate(BtnClickDelegate _btnSearchClickDelegate)
    {
        btnSearchClickDelegate = _btnSearchClickDelegate;
    }

	void Start()
	{
		nothingFoundTextLabel.text = Localization.localize("str_nothing_found_need_full_search");
		searchBtnLabel.text = Localization.localize("str_search");
	}

	public void searchBtnClicked()
	{
        // Clicks that arrive before setSearchDelegate has been called are ignored.
        if (btnSearchClickDelegate != null)
            btnSearchClickDelegate();
	}
}
