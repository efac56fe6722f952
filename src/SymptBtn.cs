/*
 * Button that runs the delegate set by setDelegate when clicked, doing nothing when none is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class SymptBtn : MonoBehaviour {
	public RectTransform rt;
	public Text text;

	BtnClickDelegate btnClickDelegate;

	public virtual void clicked() {
		if (btnClickDelegate != null) {
			btnClickDelegate();
		}
	}

	public void setDelegate(BtnClickDelegate _btnClickDelegate) {
		btnClickDelegate = _btnClickDelegate;
	}
}
