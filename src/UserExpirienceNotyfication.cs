/*
 * SQLite row describing one notification: push text, a type string, an item id, a date-free flag,
 * a search keyword and type, button text and a show time, with no logic of its own.
 */
using System;

using UnityEngine;

using SQLite4Unity3d;

[Table("UserExpirienceNotyfications")]
public class UserExpirienceNotyfication {

	public UserExpirienceNotyfication() {
	}

	[PrimaryKey, AutoIncrement]
	public int id {
		get;
		set;
	}

	public string push_text {
		get;
		set;
	}

	public string notyf_type {
		get;
		set;
	}

	public int item_id {
		get;
		set;
	}

	public bool is_date_free {
		get;
		set;
	}

	public string search_keyword {
		get;
		set;
	}

	public string search_type {
		get;
		set;
	}

	public string button_text {
		get;
		set;
	}

	public DateTime show_time {
		get;
		set;
	}
}
