/*
 * Popup for choosing one string from a list with a PickerView. push stores the title, variants,
 * start index and callback right after the window is created. Start, which runs later, builds the
 * picker from them. okClicked passes the picked index to the callback and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PickerVariantsPopup : Popup
{
	public Text		title;
	public PickerView variantPicker;
	public Text		btnLabel;

	private List<string> variants;

	private PickerViewItemChanged del;
	/// <summary>
	/// Changed only by the picker's callback. setCurrentItemImmediately fires that callback only
	/// when the index differs from 0, and with activVar 0 this field keeps 0, which is still
	/// correct.
	/// </summary>
	private int pickedItem;
	private int activVar;

	public static PickerVariantsPopup push(string titleStr,List<string> _variants,PickerViewItemChanged _del,int _activVar = 0)
	{
		PickerVariantsPopup win = WinManager.instance.PushWin ("Prefabs/popup/PickerVariantsPopup").GetComponent<PickerVariantsPopup>();
		win.isAutoHide = false;
		win.title.text = titleStr;
		win.variants = _variants;
		win.activVar = _activVar;
		win.del = _del;
		return win;
	}

	public override void Start ()
	{
		base.Start ();
		btnLabel.text = Localization.localize("str_ready");
		// Must be set before AddItem, because each row's size and position are computed from
		// itemStep.
		variantPicker.itemStep = 30;
		variantPicker.Init ();
		variantPicker.setDelegate((int itemId) => { 
			pickedItem = itemId;
		});
		for (int i = 0; i < variants.Count; ++i)
			variantPicker.AddItem (variants[i]);
		variantPicker.setCurrentItemImmediately (activVar);
	}

	public void okClicked()
	{
		del (pickedItem);
		backClicked ();
	}
}
