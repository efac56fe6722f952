/*
 * Base for list cells. It holds the cell's transform, image, button, type tag and sort index, and
 * forwards click, touch-down and touch-up to optional callbacks set by the owner. touchDown and
 * touchUp also track whether the cell is pressed, read through isTapped. dropParams clears all
 * three callbacks so a reused cell does not keep its old handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public delegate void BtnClickDelegate();

public enum CellType
{
    AdvListCellType,
    CommentListCellType,
    DrugListCellType,
    FavoriteListCellType,
    FormCostCellType,
    HistoryCellType,
    ListDropDownCellType,
    MailBoxCellType,
    NothingFoundCellType,
    ProfileCellType,
    ReminderCellType,
    ReviewListCellType,
    SearchListCellType,
    SearchVarBtnCellType,
    StorageListCellType
}

public class CellBase : MonoBehaviour
{
    public RectTransform rt;
    public Image img;
    public Button bt;

    protected bool _isTapped;

    protected CellType _type;    

    /// <summary>
    /// Stays -1 until a sorting index is set.
    /// </summary>
    private int _sortingIndex = -1;

    protected BtnClickDelegate btnClickDelegate;
    protected BtnClickDelegate btnTouchUpDelegate;
    protected BtnClickDelegate btnTouchDownDelegate;

    public bool isTapped
    {
        get
        {
            return this._isTapped;
        }
    }

	public int sortingIndex
	{
		get
		{
			return _sortingIndex;
		}
		set
		{
			_sortingIndex = value;
		}
	}

    /// <summary>
    /// Subclasses pass their own CellType here; CommentCell, for example, passes
    /// CommentListCellType.
    /// </summary>
    public CellBase(CellType t)
	{
        type = t;
	}


	public CellType type
    {

        get
        {
            return this._type;
        }
        protected set
        {
            this._type = value;
        }
    }

    public virtual void dropParams()
    {
        btnClickDelegate = null;
        btnTouchUpDelegate = null;
        btnTouchDownDelegate = null;
    }
            
    public virtual void clicked()
    {
        if(btnClickDelegate != null)
        {
            btnClickDelegate();            
        }
    }

    public void setDelegate(BtnClickDelegate _btnClickDelegate)
    {
        btnClickDelegate = _btnClickDelegate;
    }

    /// <summary>
    /// With no argument it disables the button; pass true to enable it.
    /// </summary>
    public void setBtnOff(bool t = false)
    {
        bt.interactable = t;
    }

    /// <summary>
    /// Paints the button image in its highlighted color, or back in its normal color when t is
    /// false.
    /// </summary>
    public void Shine(bool t = true)
    {
        if (t)
            bt.image.color = bt.colors.highlightedColor;
        else
            bt.image.color = bt.colors.normalColor;

    }


    public virtual void touchUp()
    {
        this._isTapped = false;

        if (btnTouchUpDelegate != null)
        {
            btnTouchUpDelegate();
        }
    }

    public void setTouchUpDelegate(BtnClickDelegate _btnTouchUpDelegate)
    {
        btnTouchUpDelegate = _btnTouchUpDelegate;
    }


    public virtual void touchDown()
    {
        this._isTapped = true;

        if (btnTouchDownDelegate != null)
        {
            btnTouchDownDelegate();
        }
    }

    public void setTouchDownDelegate(BtnClickDelegate _btnTouchDownDelegate)
    {
        btnTouchDownDelegate = _btnTouchDownDelegate;
    }        


}
