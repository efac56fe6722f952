/*
 * SQLite row for a shop item: an in-app id, button text and a length string, each limited to 256
 * characters.
 */
using UnityEngine;

using SQLite4Unity3d;

[Table("ShopItems")]
public class ShopItem {

	public ShopItem() {
	}

	[PrimaryKey, AutoIncrement]
	public int id {
		get;
		set;
	}

	[MaxLength(256)]
	public string inapp_id {
		get;
		set;
	}

	[MaxLength(256)]
	public string btn_text {
		get;
		set;
	}

	[MaxLength(256)]
	public string length {
		get;
		set;
	}
}
