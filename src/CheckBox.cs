/*
 * An on/off switch. Setting isActive moves the knob, recolors the back and shows the yes or no
 * label; click flips the state and tells the listener. Clicks do nothing while isInterected is
 * false.
 */
using UnityEngine;
using UnityEngine.UI;

public delegate void CheckBoxEventDelegate(CheckBox checkBox);

public class CheckBox : MonoBehaviour
{
	private CheckBoxEventDelegate changeStateDel;

	public bool _isActive = false;
	public Image point, back;
	public Text yesLabel, noLabel;

	/// <summary>
	/// Set by setNoLabel so that Start does not overwrite a custom off label with the localized
	/// default.
	/// </summary>
	bool noLabelChanged = false;

	public bool isActive
	{
		get
		{
			return _isActive;			
		}
		set
		{
			_isActive = value; 
			setImgState();
		}
	}

    public bool isInterected = true;

	public void Start()
	{
		setImgState();
		yesLabel.text = Localization.localize("str_filter_on");
		if (!noLabelChanged)
		{
			noLabel.text = Localization.localize("str_filter_off");
		}
    }

	public void setNoLabel(string txt)
	{
		noLabelChanged = true;
		noLabel.text = txt;
    }

	public void click()
	{
        if (isInterected)
        {
            isActive = !isActive;
			setImgState();
            if (changeStateDel != null)
            {
                changeStateDel(this);
            }
        }
	}

	public void setChangeStateDel(CheckBoxEventDelegate _changeStateDel)
	{
		changeStateDel = _changeStateDel;
	}

	void setImgState()
	{
		// Off puts the knob at x -21.6 on a gray back; on puts it at +21.6 on a green back,
		// keeping its y.
		if (!isActive)
		{
			point.rectTransform.anchoredPosition = new Vector2 (-21.60f, point.rectTransform.anchoredPosition.y);
			back.color = new Color (0.7058824f, 0.7058824f, 0.7058824f);
		} else
		{
			point.rectTransform.anchoredPosition = new Vector2 (21.60f, point.rectTransform.anchoredPosition.y);
			back.color = new Color (0.54901963f, 0.78431374f, 0.40392157f);
		}
		yesLabel.gameObject.SetActive(isActive);
		noLabel.gameObject.SetActive(!isActive);
	}
}
