/*
 * Base popup for stepping through a series of items. It shows previous and next buttons with page
 * labels. Each click closes the popup and then passes the target index and the result field to the
 * delegate set by setEndDel.
 */
using UnityEngine;
using UnityEngine.UI;

public delegate void ResultDel(int next, string result);

public class PrevNextPopup : Popup {

	public Text title;
	public Button nextBtn;
	public Button prevBtn;
    public Button skipBtn;
	public Text nextLabel;
	public Text prevLabel;
    public Text skipLabel;

	protected ResultDel del;
	protected int current;
	protected string result;

	public override void Start ()
	{
		base.Start ();
		isAutoHide = false;
		skipLabel.text = Localization.localize("str_skip");
        skipBtn.gameObject.SetActive(false);
	}

	public void setEndDel(ResultDel _del)
	{
		del = _del;
	}

    public virtual void setCurrnetField(int _current,int count)
	{
		current = _current;
        prevBtn.gameObject.SetActive(current > 0);
        nextBtn.gameObject.SetActive(current < count - 1);
        prevLabel.gameObject.SetActive(current > 0);
        nextLabel.gameObject.SetActive(current < count - 1);
		// Labels show 1-based target pages. At index 0 of 3 the next label reads "2/3"; at index 2
		// the previous label reads "2/3".
		nextLabel.text = (current + 2).ToString () + "/" + count.ToString ();
		prevLabel.text = (current).ToString () + "/" + count.ToString ();
	}

	public void nextBtnClicked()
	{
		// The popup is closed first and the delegate is called after, so setEndDel must have been
		// called before any button works.
		backClicked ();
		del (current + 1,result);
	}

	public void save()
    {
        // Reports the current index unchanged, together with the result.
        backClicked();
        del(current,result);
    }

	public void prevBtnClicked()
	{
		backClicked ();
		del (current - 1,result);
	}
}
