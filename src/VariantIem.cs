/*
 * A list row whose click runs the delegate its owner sets with setDel.
 */
using UnityEngine;
using UnityEngine.UI;

public class VariantIem : MonoBehaviour {

	public Text text;
	public Image point;
	public RectTransform rt;

	private EventDelegate del;

	public void setDel(EventDelegate _del) {
		del = _del;
	}

	public void click() {
		del ();
	}
}
