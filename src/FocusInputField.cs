/*
 * Declares an InputField subclass with no members, so it behaves exactly like its base.
 */
using UnityEngine.UI;

public class FocusInputField : InputField
{
}
