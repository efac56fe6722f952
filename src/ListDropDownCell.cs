/*
 * List cell showing one label, kept in nameStr, with setters for its text color and for showing
 * the divider line above it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListDropDownCell : CellBase {
	public Text txtLabel;
	public Image topLineImg;

	public string nameStr;

	public ListDropDownCell(): base( CellType.ListDropDownCellType ) {}

	public void setText( string str ){
		nameStr = str;
		txtLabel.text = nameStr;
	}

	public void setTextColor( Color clr ){
		txtLabel.color = clr;
	}

	public void showTopLine( bool s ){
		topLineImg.gameObject.SetActive (s);
	}
}
