/*
 * Builds an on-screen keyboard from tables of key rows and uses it to edit one text value.
 * setKeybourdType destroys the current keys, takes rows from one of four builder methods and lays
 * the keys out row by row inside alphabetPlaceAnchor; each key's click delegate passes its index
 * in btns to clickBtn. clickBtn edits the shown text according to the key's label, copies the text
 * into the inherited result field and, for the Готово key, calls the inherited save. Because the
 * delegates hold indices into btns, that list has to keep the order in which the keys were
 * created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public delegate void KeyboardBtnDel(string text);

public enum KeyboardType
{
	KeyboardTypeNumbers,
	KeyboardTypeAlphabetRU,
	KeyboardTypeDate,
	KeyboardTypeAlphabetEN
}

public enum CharBtnType
{
	Normal,
	RedBtn
}

/// <summary>
/// One key: its label, its width as a fraction of the row's usable width, and its style. A length
/// of 0 means the key sets no width of its own, and the row layout supplies one instead.
/// </summary>
class CharBtnInfo {
	public CharBtnType type;
	public string str;
	public float length;

	public CharBtnInfo( string _str, float _length = 0, CharBtnType _type = CharBtnType.Normal ){
		type = _type;
		str = _str;
		length = _length;
	}
}

/// <summary>
/// One keyboard row: its keys in left-to-right order and its height in layout units, which is 90
/// when none is given.
/// </summary>
class CharBtnLineInfo {
	public List <CharBtnInfo> btns;
	public float height;

	public CharBtnLineInfo(){
		height = 90;
		btns = new List <CharBtnInfo>();
	}

	public CharBtnLineInfo( float _height ){
		height = _height;
		btns = new List <CharBtnInfo>();
	}

	public void Add( CharBtnInfo ch ){
		btns.Add (ch);
	}

	public int Count { get { return btns.Count; } }
}

public class KeyboardPopup : PrevNextPopup {

	public Text text;
	public Text placeholder;

	public KeyboardBtnDel keyboardBtnDel;

	public RectTransform alphabetPlaceAnchor;
	/// <summary>
	/// Every key created for the current layout, in creation order; a key's position here is the
	/// number its click delegate passes to clickBtn.
	/// </summary>
	private List <CharacterBtn> btns = new List <CharacterBtn>();

	private List <CharBtnLineInfo> datalistLines = new List <CharBtnLineInfo>();

	/// <summary>
	/// Cap on the typed text length, checked by clickBtn for spaces and characters; backspace and
	/// addStr do not check it.
	/// </summary>
	private int maxLength = 50;

	public KeyboardPopup () : base() {}

	new public static KeyboardPopup push(){
		return (WinManager.instance.PushWin ("Prefabs/popup/Keyboard").GetComponent<KeyboardPopup> ());
	}

	/// <summary>
	/// Sets the shown text and result together, as clickBtn does after each key; the placeholder is
	/// not refreshed here but in setCurrnetField.
	/// </summary>
	public void setCurText( string str ){
		text.text = str;
		result = str;
	}

	public void setBtnDel( KeyboardBtnDel _keyboardBtnDel ){
		keyboardBtnDel = _keyboardBtnDel;
	}

	/// <summary>
	/// The placeholder is shown only while the text is empty.
	/// </summary>
	public override void setCurrnetField (int _current, int count) {
		base.setCurrnetField (_current, count);
		placeholder.gameObject.SetActive (text.text.Length == 0);
	}

	public void setKeybourdType(KeyboardType type ){
		foreach( CharacterBtn btn in btns ){
			// Unity's Destroy removes the objects at the end of the frame, while the list is
			// cleared at once so that new indices start from 0.
			Destroy( btn.gameObject ); 
		}
		btns.Clear ();

		datalistLines.Clear ();
		switch (type) {
		//Цифровая
		case KeyboardType.KeyboardTypeNumbers:
			datalistLines = getNumberChars();
			break;
		// Алфавит русский
		case KeyboardType.KeyboardTypeAlphabetRU:
			datalistLines = getKeyboardRUChars();
			break;
		case KeyboardType.KeyboardTypeDate:
			datalistLines = getDateChars();
			break;
		// Алфавит английский
		case KeyboardType.KeyboardTypeAlphabetEN:
			datalistLines = getKeyboardENChars();
			break;
		}

		// cursorY starts at 0 and decreases with each row, so later rows sit below earlier ones.
		float cursorY = 0;
		for (int lineCounter = 0; lineCounter < datalistLines.Count; lineCounter++) {
			float btnWidth = 0;
			float btnHeight = 0;
			float curX = 0;
			// Usable width is the anchor width minus a 5-unit gap between neighbouring keys; for
			// example, a width of 500 with 10 keys gives 500 - 9*5 = 455.
			float len = alphabetPlaceAnchor.rect.width - (datalistLines [lineCounter].Count - 1) * 5;
			// Equal widths are used only when the first key has no length of its own, giving 455 /
			// 10 = 45.5 per key in the example. A later key with length 0 keeps the width of the
			// key before it.
			if (datalistLines [lineCounter].Count > 0 && datalistLines [lineCounter].btns [0].length == 0)
				btnWidth = len / datalistLines [lineCounter].Count;
			
			// Every builder gives a nonzero height; a row with height 0 would get keys of zero
			// height.
			if (datalistLines [lineCounter].height != 0) {
				btnHeight = datalistLines [lineCounter].height;
			}

			for (int btnCounter = 0; btnCounter < datalistLines [lineCounter].Count; btnCounter++) {
				GameObject go = PrefabWorkController.Instantiate ("Prefabs/elements/CharacterBtn");
				go.transform.SetParent (alphabetPlaceAnchor.transform, false);
				CharacterBtn btn = go.GetComponent<CharacterBtn> ();
				btns.Add (btn);
				// The index is a local declared inside the loop, so each delegate captures its own
				// value rather than the last one.
				int btnIndex = btns.Count - 1;
				btn.setDelegate (delegate(int num) {
					clickBtn (num);
				}, btnIndex);
				
				btn.text.text = datalistLines [lineCounter].btns [btnCounter].str;
				// Single-character labels are shown in upper case, and because clickBtn appends
				// the label text, typed letters come out in upper case too; longer labels such as
				// Пробел and Готово stay unchanged.
				if (btn.text.text.Length == 1) {
					btn.text.text = btn.text.text.ToUpper ();
				}

				if (datalistLines [lineCounter].btns [btnCounter].type == CharBtnType.RedBtn) {
					btn.setBackImgColor (WinManager.getRedColor ());
					btn.setTextColor (Color.white);
				}

				// A sized key takes its fraction of the usable width. In each builder the sized
				// fractions add up to one, e.g. 2/13 + 4/13 + 2/13 + 2/13 + 3/13 in the Russian
				// bottom row, so the row fills the width.
				if (datalistLines [lineCounter].btns [btnCounter].length != 0) {
					btnWidth = datalistLines [lineCounter].btns [btnCounter].length * len;
				}

				btn.rt.sizeDelta = new Vector2 (btnWidth, btnHeight);
				btn.rt.anchoredPosition = new Vector2 (curX, cursorY);

				// Advance past the key and a 5-unit gap; the next row moves down by the row height
				// plus the same gap.
				curX += btnWidth + 5f;
			}
			cursorY -= btnHeight + 5f;
		}
	}

	/// <summary>
	/// Acts on the label of the clicked key: &lt; removes the last character and does nothing on
	/// empty text, Пробел appends a space, Готово changes nothing, and any other label is appended.
	/// Result is updated before save is called, so save sees the final text.
	/// </summary>
	void clickBtn( int i ){
		if (btns [i].text.text.Equals ("<")) {
			if (text.text.Length > 0) {
				text.text = text.text.Substring (0, text.text.Length - 1);
			}
		} else if (btns [i].text.text.Equals ("Пробел")) {
			if (text.text.Length < maxLength) {
				text.text = text.text + " ";
			}
		} else if (btns [i].text.text.Equals ("Готово")) {
		} else {
			if (text.text.Length < maxLength) {
				text.text = text.text + btns [i].text.text;
			}
		}

		placeholder.gameObject.SetActive(text.text.Length == 0);
		result = text.text;
		if (btns [i].text.text.Equals ("Готово")) {
			save ();
		}
	}

	/// <summary>
	/// Appends without the maxLength check and without updating result or the placeholder; those
	/// change on the next key press.
	/// </summary>
	public void addStr( string str ){
		text.text = text.text + str;
	}

	/// <summary>
	/// Date keypad: two rows of five equal-width digits, then a row with backspace, slash and the
	/// red Готово key taking 1/3, 1/6 and 1/2 of the width.
	/// </summary>
	private List <CharBtnLineInfo> getDateChars(){
		List <CharBtnLineInfo> datalistLines = new List <CharBtnLineInfo>();

		CharBtnLineInfo charBtnLineInfoFirst = new CharBtnLineInfo (45);
		datalistLines.Add (charBtnLineInfoFirst);

		charBtnLineInfoFirst.Add (new CharBtnInfo ("1"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("2"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("3"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("4"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("5"));

		CharBtnLineInfo charBtnLineInfoSecond = new CharBtnLineInfo (45);
		datalistLines.Add (charBtnLineInfoSecond);

		charBtnLineInfoSecond.Add (new CharBtnInfo ("6"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("7"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("8"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("9"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("0"));

		CharBtnLineInfo charBtnLineInfoThird = new CharBtnLineInfo (45);
		datalistLines.Add (charBtnLineInfoThird);

		charBtnLineInfoThird.Add (new CharBtnInfo ("<", 0.333333333333f));
		charBtnLineInfoThird.Add (new CharBtnInfo ("/", 0.16666667f));
		charBtnLineInfoThird.Add (new CharBtnInfo ("Готово", 0.5f, CharBtnType.RedBtn));

		return datalistLines;
	}

	/// <summary>
	/// Same shape as the date keypad, with a dot in place of the slash and widths of 0.4, 0.2 and
	/// 0.4.
	/// </summary>
	private List <CharBtnLineInfo> getNumberChars(){
		List <CharBtnLineInfo> datalistLines = new List <CharBtnLineInfo>();

		CharBtnLineInfo charBtnLineInfoFirst = new CharBtnLineInfo (45);
		datalistLines.Add (charBtnLineInfoFirst);

		charBtnLineInfoFirst.Add (new CharBtnInfo ("1"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("2"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("3"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("4"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("5"));

		CharBtnLineInfo charBtnLineInfoSecond = new CharBtnLineInfo (45);
		datalistLines.Add (charBtnLineInfoSecond);

		charBtnLineInfoSecond.Add (new CharBtnInfo ("6"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("7"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("8"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("9"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("0"));

		CharBtnLineInfo charBtnLineInfoThird = new CharBtnLineInfo (45);
		datalistLines.Add (charBtnLineInfoThird);

		charBtnLineInfoThird.Add (new CharBtnInfo ("<", 0.4f));
		charBtnLineInfoThird.Add (new CharBtnInfo (".", 0.2f));
		charBtnLineInfoThird.Add (new CharBtnInfo ("Готово", 0.4f, CharBtnType.RedBtn));

		return datalistLines;
	}

	/// <summary>
	/// Five rows: digits at height 35, then letter rows at 40. The first three rows divide the
	/// width equally among 10, 11 and 11 keys.
	/// </summary>
	private List <CharBtnLineInfo> getKeyboardRUChars(){
		List <CharBtnLineInfo> datalistlines = new List <CharBtnLineInfo>();

		CharBtnLineInfo charBtnLineInfoFirst = new CharBtnLineInfo (35);
		datalistlines.Add (charBtnLineInfoFirst);
		charBtnLineInfoFirst.Add (new CharBtnInfo ("1"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("2"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("3"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("4"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("5"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("6"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("7"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("8"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("9"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("0"));

		CharBtnLineInfo charBtnLineInfoSecond = new CharBtnLineInfo (40);
		datalistlines.Add (charBtnLineInfoSecond);
		charBtnLineInfoSecond.Add (new CharBtnInfo ("й"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("ц"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("у"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("к"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("е"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("н"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("г"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("ш"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("щ"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("з"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("х"));

		CharBtnLineInfo charBtnLineInfoThird = new CharBtnLineInfo (40);
		datalistlines.Add (charBtnLineInfoThird);
		charBtnLineInfoThird.Add (new CharBtnInfo ("ф"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("ы"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("в"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("а"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("п"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("р"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("о"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("л"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("д"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("ж"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("э"));

		CharBtnLineInfo charBtnLineInfoFourth = new CharBtnLineInfo (40);
		datalistlines.Add (charBtnLineInfoFourth);
		// Nine letters at one eleventh each plus a double-width backspace make eleven elevenths,
		// the full width.
		charBtnLineInfoFourth.Add (new CharBtnInfo ("я", 1.0f / 11.0f));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("ч", 1.0f / 11.0f));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("с", 1.0f / 11.0f));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("м", 1.0f / 11.0f));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("и", 1.0f / 11.0f));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("т", 1.0f / 11.0f));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("ь", 1.0f / 11.0f));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("б", 1.0f / 11.0f));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("ю", 1.0f / 11.0f));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("<", 2.0f / 11.0f));

		CharBtnLineInfo charBtnLineInfoFifth = new CharBtnLineInfo (40);
		datalistlines.Add (charBtnLineInfoFifth);
		charBtnLineInfoFifth.Add (new CharBtnInfo ("/", 0.15384616f));
		charBtnLineInfoFifth.Add (new CharBtnInfo ("Пробел", 0.30769232f));
		charBtnLineInfoFifth.Add (new CharBtnInfo (".", 0.15384616f));
		charBtnLineInfoFifth.Add (new CharBtnInfo (",", 0.15384616f));
		charBtnLineInfoFifth.Add (new CharBtnInfo ("Готово", 0.23076923f, CharBtnType.RedBtn));

		return datalistlines;
	}

	/// <summary>
	/// Same five-row shape; the letter rows hold 10, 9 and 7 equal-width keys, so keys get wider on
	/// shorter rows, and backspace moves to the bottom row.
	/// </summary>
	private List <CharBtnLineInfo> getKeyboardENChars(){
		List <CharBtnLineInfo> datalistlines = new List <CharBtnLineInfo>();

		CharBtnLineInfo charBtnLineInfoFirst = new CharBtnLineInfo (35);
		datalistlines.Add (charBtnLineInfoFirst);
		charBtnLineInfoFirst.Add (new CharBtnInfo ("1"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("2"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("3"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("4"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("5"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("6"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("7"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("8"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("9"));
		charBtnLineInfoFirst.Add (new CharBtnInfo ("0"));

		CharBtnLineInfo charBtnLineInfoSecond = new CharBtnLineInfo (40);
		datalistlines.Add (charBtnLineInfoSecond);
		charBtnLineInfoSecond.Add (new CharBtnInfo ("q"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("w"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("e"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("r"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("t"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("y"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("u"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("i"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("o"));
		charBtnLineInfoSecond.Add (new CharBtnInfo ("p"));

		CharBtnLineInfo charBtnLineInfoThird = new CharBtnLineInfo (40);
		datalistlines.Add (charBtnLineInfoThird);
		charBtnLineInfoThird.Add (new CharBtnInfo ("a"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("s"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("d"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("f"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("g"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("h"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("j"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("k"));
		charBtnLineInfoThird.Add (new CharBtnInfo ("l"));

		CharBtnLineInfo charBtnLineInfoFourth = new CharBtnLineInfo (40);
		datalistlines.Add (charBtnLineInfoFourth);
		charBtnLineInfoFourth.Add (new CharBtnInfo ("z"));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("x"));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("c"));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("v"));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("b"));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("n"));
		charBtnLineInfoFourth.Add (new CharBtnInfo ("m"));

		CharBtnLineInfo charBtnLineInfoFifth = new CharBtnLineInfo (40);
		datalistlines.Add (charBtnLineInfoFifth);
		charBtnLineInfoFifth.Add (new CharBtnInfo ("<", 0.15384616f));
		charBtnLineInfoFifth.Add (new CharBtnInfo ("/", 0.15384616f));
		charBtnLineInfoFifth.Add (new CharBtnInfo ("Пробел", 0.30769232f));
		charBtnLineInfoFifth.Add (new CharBtnInfo (".", 0.07692308f));
		charBtnLineInfoFifth.Add (new CharBtnInfo (",", 0.07692308f));
		charBtnLineInfoFifth.Add (new CharBtnInfo ("Готово", 0.23076923f, CharBtnType.RedBtn));
	
		return datalistlines;
	}
}
