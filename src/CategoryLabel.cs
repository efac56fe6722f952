/*
 * Holds a category heading's transform and sets the text it shows.
 */
using UnityEngine;
using UnityEngine.UI;

public class CategoryLabel : MonoBehaviour
{
	public RectTransform rt;
	public Text categoryTextLabel;

	public void setCategoryText(string categoryText)
	{
		categoryTextLabel.text = categoryText;
	}

}
