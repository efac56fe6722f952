/*
 * Shows one form line, made of form name, dosage and package joined by spaces, with its cost
 * rounded to a whole number.
 */
using UnityEngine;
using UnityEngine.UI;

public class FormCostCell : CellBase
{
	public Text formLabel;
	public Text costLabel;
	public RectTransform costHolder;

	public FormCostCell():base(CellType.FormCostCellType)
	{}

	public void setForm(string formName, string dosageName, string packageName, float cost)
	{
            formLabel.text = formName + " " + dosageName + " " + packageName;
			if (cost > 0 && cost < int.MaxValue)
			{
				costLabel.text = cost.ToString("f0");
			}

            // Outside the range above 0 and below int.MaxValue, the cost holder is hidden and
            // costLabel keeps its old text.
            costHolder.gameObject.SetActive(cost > 0 && cost < int.MaxValue);
	}
}
