/*
 * A drug the user keeps in storage, saved as a SQLite row and converted to and from a MiniJSON
 * dictionary. Assigning drugId loads the full drug data. initForSearch splits names into tokens
 * for searching. serverUpdate creates the item on the server and then records its server_id.
 * Equality and hashing use id alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using MiniJSON;
using SQLite4Unity3d;
using UnityEngine;

[Table("StorageItems")]
public class StorageItem : IEquatable<StorageItem> {

    /// <summary>
    /// Only id is compared, so two unsaved items, both with id -1, are equal.
    /// </summary>
    public bool Equals(StorageItem other) {
        if (object.ReferenceEquals(other, null)) return false;
        if (object.ReferenceEquals(this, other)) return true;

        return id.Equals(other.id);
    }
    public override int GetHashCode() {
        return id.GetHashCode();
    }

    /// <summary>
    /// Assigning drugId = 0 here runs its setter, so getDrugFullData(0) is called on every
    /// construction.
    /// </summary>
    public StorageItem() {
		id = -1;
		server_id = -1;
		drugId = 0;
		drugName = string.Empty;
		form = string.Empty;
		packag = string.Empty;
		manufacturer = string.Empty;
		boughtTime = DateTime.MinValue;
		cost = 0.0f;
		dosage = string.Empty;
		residue = 0;
		substance = string.Empty;
		expirationTime = DateTime.MinValue;
		recieptName = string.Empty;
		createTime = DateTime.MinValue;
		needDelete = false;
		needCreate = true;
	}

	[PrimaryKey, AutoIncrement]
	public int id {
		get;
		set;
	}

	public int server_id {
		get;
		set;
	}

	private int _drugId;
	public Belbetra.DrugFullData drugFullData;

	public int drugId {
		get {
			return _drugId;
		}
		// Negative ids skip the lookup and keep whatever drugFullData already holds.
		set {
			_drugId = value;
			if (_drugId > -1) {
				drugFullData = Belbetra.DrugFullData.getDrugFullData(_drugId);						
			}
			
		}
	}

	[MaxLength(512)]
	public string drugName {
		get;
		set;
	}

	[MaxLength(512)]
	public string form {
		get;
		set;
	}

	[MaxLength(512)]
	public string packag {
		get;
		set;
	}

	[MaxLength(512)]
	public string manufacturer {
		get;
		set;
	}

	public DateTime boughtTime { get; set; }

	public float cost {
		get;
		set;
	}

	[MaxLength(512)]
	public string dosage {
		get;
		set;
	}

	public int residue {
		get;
		set;
	}

	[MaxLength(512)]
	public string substance {
		get;
		set;
	}

	public DateTime expirationTime { get; set; }

	[MaxLength(512)]
	public string recieptName {
		get;
		set;
	}

	public DateTime createTime {
		get;
		set;
	}

	public bool needDelete { get; set; }
	public bool needCreate { get; set; }

	public float searchWeight;

	public List<string> NamesForSearchList = new List<string>();
	public List<string> NameList = new List<string>();

	/// <summary>
	/// Lowercases, splits on commas and spaces, trims, and keeps tokens longer than two characters,
	/// so "Aspirin Cardio, 100 mg" gives aspirin, cardio and 100. Name tokens go to NameList, and
	/// category tokens go to NamesForSearchList when drug data exists. Neither list is cleared, so
	/// a second call appends again.
	/// </summary>
	public void initForSearch() {
		string[] tokens = drugName.ToLower().Split(new char[] { ',', ' ' });
		for (int i = 0; i < tokens.Length; i++) {
			string aword = tokens[i].Trim();
			if (aword.Length > 2) {
				NameList.Add(aword);
			}
		}

		if (drugFullData != null) {
			tokens = drugFullData.categoryName.ToLower().Split(new char[] { ',', ' ' });
			for (int i = 0; i < tokens.Length; i++) {
				string aword = tokens[i].Trim();
				if (aword.Length > 2) {
					NamesForSearchList.Add(aword);
				}
			}
		}
	}

	/// <summary>
	/// Replaces null strings with empty ones so that code such as initForSearch can call string
	/// methods on them.
	/// </summary>
	public void checkForNull() {
		if (drugName == null) {
			drugName = string.Empty;
		}
		if (form == null) {
			form = string.Empty;
		}
		if (packag == null) {
			packag = string.Empty;
		}
		if (manufacturer == null) {
			manufacturer = string.Empty;
		}
		if (dosage == null) {
			dosage = string.Empty;
		}
		if (substance == null) {
			substance = string.Empty;
		}
		if (recieptName == null) {
			recieptName = string.Empty;
		}
	}

	public static StorageItem FromDict(Dictionary<string, object> data) {
        Debug.Log(Json.Serialize(data));

        StorageItem si = new StorageItem();
		si.id = Convert.ToInt32(data["id"]);
		if (data.ContainsKey("server_id")) {
			si.server_id = Convert.ToInt32(data["server_id"]);
		}
		si.drugId = Convert.ToInt32(data["drugId"]);
		si.drugName = data["drugName"].ToString();
		si.form = data["form"].ToString();
		// packag may arrive as text or as a number. A number above zero gains a unit suffix, so 10
		// gives "10 шт."; zero or less gives an empty string.
		if (data["packag"] is string) {
			si.packag = data["packag"].ToString();
		} else {
			int num = Convert.ToInt32(data["packag"]);
			si.packag = num > 0 ? num.ToString() + " шт." : string.Empty;
		}

		si.manufacturer = data["manufacturer"].ToString();
		si.cost = (float)Convert.ToDouble(data["cost"]);
		if (data.ContainsKey("dosage") && data["dosage"] != null) {
			si.dosage = data["dosage"].ToString();
		}
		// Reads the "recidue" key, the same key that ToDict writes.
		si.residue = Convert.ToInt32(data["recidue"]);
		if (data.ContainsKey("substance") && data["substance"] != null) {
			si.substance = data["substance"].ToString();
		}
		if (data.ContainsKey("recieptName") && data["recieptName"] != null) {
			si.recieptName = data["recieptName"].ToString();
		}

		// needDelete is neither read nor written in the dictionary form.
		if (data.ContainsKey("needCreate")) {
			si.needCreate = Convert.ToInt32(data["needCreate"]) == 1;
		}

		// All three dates are required in d/M/yyyy HH:mm:ss, or parsing throws. A default MinValue
		// round-trips as "1/1/0001 00:00:00".
		si.createTime = DateTime.ParseExact(data["createTime"].ToString(), "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		si.expirationTime = DateTime.ParseExact(data["expirationTime"].ToString(), "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		si.boughtTime = DateTime.ParseExact(data["boughtTime"].ToString(), "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		return si;
	}

	public Dictionary<string, object> ToDict() {
		Dictionary<string, object> data = new Dictionary<string, object>();

		data.Add("id", id);
		data.Add("server_id", server_id);
		data.Add("drugId", drugId);
		data.Add("drugName", drugName);
		data.Add("form", form);
		data.Add("packag", packag);
		data.Add("manufacturer", manufacturer);
		data.Add("cost", (double)cost);
		data.Add("dosage", dosage);
		data.Add("recidue", residue);
		data.Add("substance", substance);
		data.Add("recieptName", recieptName);

		data.Add("needCreate", needCreate ? 1 : 0);

		data.Add("createTime", string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", createTime));
		data.Add("expirationTime", string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", expirationTime));
		data.Add("boughtTime", string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", boughtTime));

		return data;
	}

	/// <summary>
	/// Only creation is handled. A positive server id clears needCreate and is saved through
	/// Saves.updateStorageItem, while a failed call leaves the flag set for another attempt.
	/// </summary>
	public void serverUpdate() {
		if (needCreate) {
			ServerConnector.createDrugInStorage(this, delegate(int sid) {
				if (sid > 0) {
					needCreate = false;
					server_id = sid;
					Saves.updateStorageItem(this);
				}
			});
		}
	}
}
