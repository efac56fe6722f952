/*
 * A group of buttons with one selected: the selected one is blue with white text, the rest white
 * with blue text. Each button index maps to an element id in elementIds, so activeElement returns
 * the id behind the selected button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public delegate void BtnNumberClickDelegate(int number);

public class CheckBtns : MonoBehaviour
{
	public List<Button> button = new List<Button>();
	public List<Text> btnLabels = new List<Text>();

	private int activeBtn;

    /// <summary>
    /// Room for three buttons; setBtnLabel's btnId and the active index both index into this array.
    /// </summary>
    public int[] elementIds = new int[3];

    public int activeElement
    {
        get
        {
            return elementIds[activeBtn];
        }
    }

	BtnNumberClickDelegate del;

	public void setDelegate(BtnNumberClickDelegate _del)
	{
		del = _del;
	}

    /// <summary>
    /// The selection changes first, so the callback already sees the new active button.
    /// </summary>
    public void btnClicked(int j)
	{
		setActiveBtn(j);
		if (del != null)
		{
			del(j);
		}
	}

	public void setActiveBtn(int j)
	{
		activeBtn = j;
		for (int i = 0; i < button.Count; i++)
		{
            button[i].image.color = (i == j ? WinManager.getBlueColor() : Color.white);
            btnLabels[i].color = (i == j ? Color.white : WinManager.getBlueColor());
		}
	}

	/// <summary>
	/// Paints every button as selected without changing activeBtn.
	/// </summary>
	public void activeAllBtns()
	{
		for (int i = 0; i < button.Count; i++)
		{
            button[i].image.color = WinManager.getBlueColor();
            btnLabels[i].color = Color.white;
        }
	}

    public void setClickable(bool t = false)
    {
        for (int i = 0; i < button.Count; i++)
        {
            button[i].interactable = t;
        }
    }

    public int getActiveBtn()
	{
		return activeBtn;
	}

	public void setBtnLabel(int btnId, int elemId, string str)
	{
        elementIds[btnId] = elemId;
		btnLabels[btnId].text = str;
	}

	public string getActiveBtnLabel()
	{		
		return btnLabels[activeBtn].text;
	}
}
