/*
 * A selectable scenario button: a tap runs its callback and then marks it selected, which shows
 * the back image and turns the label white, while deselecting hides the image and gives the label
 * a fixed tint.
 */
using UnityEngine;
using UnityEngine.UI;

public class TherapyScenarioBtn : MonoBehaviour
{
    public RectTransform rt;

    public Image backImg;
    public Text btnLabel;

    BtnClickDelegate btnClickDelegate;

    public virtual void clicked()
    {
        if (btnClickDelegate != null)
        {
            btnClickDelegate();
        }

        // Only this button is marked here; other buttons are not touched.
        setBtnChoisen();
    }

    public void setText(string str)
    {
        btnLabel.text = str.ToUpper();
    }

    public void setDelegate(BtnClickDelegate _btnClickDelegate)
    {
        btnClickDelegate = _btnClickDelegate;
    }

    public void setBtnChoisen(bool t = true)
    {
        backImg.gameObject.SetActive(t);

        if (t)
        {
            btnLabel.color = new Color(1, 1, 1);
        }
        else
        {
            btnLabel.color = new Color(174 / 255f, 223 / 255f, 235 / 255f);
        }
    }
}
