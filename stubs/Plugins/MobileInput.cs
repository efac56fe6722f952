// Stand-in for the Mopsicus MobileInput plug-in (native text input over an InputField): keeps the focus it is given.
using UnityEngine;

namespace Mopsicus.Plugins.MobileInput {
	public class MobileInput : MonoBehaviour {
		public bool isFocused { get; private set; }

		public void SetFocus(bool isFocus) {
			Debug.Log("MobileInput::SetFocus " + isFocus);
			isFocused = isFocus;
		}
	}
}
