/*
 * Holds the settings for a text field filled through a keyboard: title, placeholder, start text,
 * keyboard type, maximum length and whether it can be skipped. It also holds the two labels it
 * shows.
 */
using UnityEngine.UI;
using UnityEngine;

public class CustomInputField : MonoBehaviour
{

    public string keyboardTitle;
    public string keyboardPlaceholder;
    public string keyboardStartText;

    public Text placeholderLabel;
    public Text textLabel;

    public KeyboardType type;
    public int maxLength;

    public bool canSkip;

    /// <summary>
    /// Setting text shows the placeholder only while the text is empty, and the text label only
    /// otherwise.
    /// </summary>
    public string text
    {
        get
        {
            return textLabel.text;
        }
        set
        {
            textLabel.text = value;
            placeholderLabel.gameObject.SetActive(textLabel.text.Length == 0);
            textLabel.gameObject.SetActive(textLabel.text.Length != 0);
        }
    }    
}
