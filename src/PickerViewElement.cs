/*
 * One row of a PickerView. Setting isActive restyles the text: the active row is red and bold, and
 * any other row is black and normal.
 */
using UnityEngine;
using UnityEngine.UI;

public class PickerViewElement : MonoBehaviour
{
    public Text text;
    public RectTransform rt;

    private bool _isActive;

    public void setText(string str)
    {
        text.text = str;
    }

    public bool isActive
    {
        get { return _isActive; }
        set 
        {
            _isActive = value;
            if (_isActive)
            {
                text.color = WinManager.getRedColor();
                text.fontStyle = FontStyle.Bold;
            }
            else
            {
                text.color = new Color(0,0,0);
                text.fontStyle = FontStyle.Normal;
            }      
        }
    }

}
