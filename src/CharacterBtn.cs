/*
 * A button that passes its stored index to a single callback when clicked, with helpers to lock it
 * and recolor its background and text.
 */
using UnityEngine;
using UnityEngine.UI;

public delegate void CharacterBtnDel(int index);

public class CharacterBtn : MonoBehaviour
{
	public Image backImg, borderImg;
	public Text text;		
	public RectTransform rt;
    public Button btn;

	CharacterBtnDel del;
	int index;

	/// <summary>
	/// The index comes back unchanged in click, so one handler can serve many buttons.
	/// </summary>
	public void setDelegate(CharacterBtnDel _del, int _index)
	{
		del = _del;
		index = _index;
	}

	public void click()
	{
		if (del != null)
		{
			del(index);
		}
	}

    public void lockBtn()
    {
        btn.interactable = false;
    }

    public void setBackImgColor(Color c)
    {
        backImg.color = c;
    }

    public void setTextColor(Color c)
    {
        text.color = c;
    }

}
