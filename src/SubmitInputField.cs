/*
 * InputField with an extra onKeyboardDone event for the on-screen keyboard.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SubmitInputField : InputField
{
	[SerializeField]
	private KeyboardDoneEvent m_keyboardDone = new KeyboardDoneEvent();
	public KeyboardDoneEvent onKeyboardDone
	{
		get { return m_keyboardDone; }
		set { m_keyboardDone = value; }
	}

	void Update()
	{
		// Invoked on each frame in which the keyboard reports done and not canceled.
		if (m_Keyboard != null && m_Keyboard.done && !m_Keyboard.wasCanceled)
			m_keyboardDone.Invoke();
	}

	[System.Serializable]
	public class KeyboardDoneEvent : UnityEvent { }
}
