/*
 * A user profile kept as a row in the local SQLite table and mirrored on a server. Saves handles
 * local storage and ServerConnector handles the server. The needCreate and needDelete flags mark
 * pending server work, and a server_id of -1 means the server has no copy. ToDict and FromDict
 * nest each SearchData's own dictionary. addSearch records searches, and serverUpdate replays
 * pending server calls asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using MiniJSON;
using UnityEngine;

using SQLite4Unity3d;

[Table("Profiles")]
public class Profile
{

	/// <summary>
	/// A new profile starts with needCreate set and no server id, so its first serverUpdate creates
	/// it. _regionCCId is written directly, so regionData stays unset until regionCCId is assigned.
	/// </summary>
	public Profile() {
		name = string.Empty;
		age = 0;
		gender = 1;
		_regionCCId = 0;
		needDelete = false;
		needCreate = true;
		server_id = -1;
		createTime = DateTime.UtcNow;
    }

	[PrimaryKey, AutoIncrement]
	public int id { get; set; }

	public int server_id { get; set; }

	public string name { get; set; }
	public int age { get; set; }
	public int gender { get; set; }

	public int _regionCCId;
	public Belbetra.RegionCostCoef regionData;

	/// <summary>
	/// Each assignment also reloads regionData through DatabaseController.instance, so that
	/// singleton must already exist.
	/// </summary>
	public int regionCCId {
		get {
			return _regionCCId;
		}
		set {
			_regionCCId = value;
			regionData = Belbetra.DatabaseController.instance.getRegionCCForId(regionCCId);
		}
	}

	public DateTime createTime { get; set; }

	public bool needDelete { get; set; }
	public bool needCreate { get; set; }

	public List<SearchData> historyOfSearches = new List<SearchData>();

	public void loadSearches() {
		historyOfSearches = Saves.getSearchesForProfile(id);
	}

	public override string ToString() {
		return Json.Serialize (ToDict ());
	}	

	public Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("id", id);
		data.Add("server_id", server_id);
		data.Add("name", name);
		data.Add("age", age);
		data.Add("gender", gender);
		data.Add("regionCCId", regionCCId);

		data.Add("needDelete", needDelete ? 1 : 0);
		data.Add("needCreate", needCreate ? 1 : 0);

		List<object> searches = new List<object>();
		foreach(SearchData sd in historyOfSearches) {
			searches.Add(sd.ToDict());
		}
		data.Add("historyOfSearches", searches);

		// Uses the invariant pattern without leading zeros, so 5 March 2021 14:07:09 becomes
		// "5/3/2021 14:07:09"; FromDict parses the same pattern.
		data.Add("createTime", string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", createTime));

		return data;
	}

	/// <summary>
	/// The id, age, name, gender and historyOfSearches keys must be present or the indexer throws;
	/// the other keys fall back to defaults.
	/// </summary>
	public static Profile FromDict(Dictionary<string, object> data) {
		Profile p = new Profile();
		p.id = Convert.ToInt32(data["id"]);
		p.age = Convert.ToInt32(data["age"]);
		p.name = data["name"].ToString();
		p.gender = Convert.ToInt32(data["gender"]);
		if (data.ContainsKey("server_id")) {
			p.server_id = Convert.ToInt32(data["server_id"]);
		}
		if (data.ContainsKey("needDelete")) {
			p.needDelete = Convert.ToInt32(data["needDelete"]) == 1;
		}
		if (data.ContainsKey("needCreate")) {
			p.needCreate = Convert.ToInt32(data["needCreate"]) == 1;
		}
		if (data.ContainsKey("createTime")) {
			p.createTime = DateTime.ParseExact(data["createTime"].ToString(), "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		}
		else {
			p.createTime = Saves.firstStartTime;
		}

		if(data.ContainsKey("regionCCId")) {
			p.regionCCId = Convert.ToInt32(data["regionCCId"]);
		}
		else {
			p.regionCCId = Belbetra.DatabaseController.instance.getRegionCCIdForName("г.Москва");
		}

		List<object> searches = (List<object>)data["historyOfSearches"];
		foreach(object o in searches) {
			SearchData sd = SearchData.FromDict((Dictionary<string, object>)o);
			// Child dictionaries carry no profileId, so each search is tied to this profile here.
			sd.profileId = p.id;
			p.historyOfSearches.Add(sd);
		}

		return p;
	}

	/// <summary>
	/// A search is dropped when a saved one has the same calendar date and the same texts in the
	/// same order, so searching "aspirin" twice in one day keeps one entry.
	/// </summary>
	public void addSearch(SearchData sd) {
		foreach(SearchData saved in historyOfSearches) {
			if(saved.searchTime.Day == sd.searchTime.Day) {
				if(saved.searchTime.Month == sd.searchTime.Month) {
					if(saved.searchTime.Year == sd.searchTime.Year) {
						if(saved.texts.Count == sd.texts.Count) {
							bool sameTexts = true;
							for(int ti = 0; ti < saved.texts.Count; ti++) {
								if(!saved.texts[ti].Equals(sd.texts[ti])) {
									sameTexts = false;
								}
							}
							if(sameTexts) {
								return;
							}
						}
					}
				}
			}
		}

		// The search is pushed to the server only for a synced profile, one with a server id and
		// nothing pending; the callback result is ignored.
		if (server_id > 0 && !needDelete && !needCreate) {
			ServerConnector.createSearchHistory(this, sd, delegate(bool error) {});
		}
		historyOfSearches.Add(sd);
		sd.profileId = id;
		Saves.instance.conn.Insert(sd);
		// Keeps at most five entries: adding a sixth deletes the oldest, at index 0, from both the
		// table and the list.
		if(historyOfSearches.Count > 5) {
			Saves.instance.conn.Execute("DELETE FROM SearchDatas WHERE id=?", historyOfSearches[0].id);
			historyOfSearches.RemoveAt(0);
		}
		Saves.saveProfile(this, true);
	}

	public void markAsUpdated() {
		needDelete = true;
		needCreate = true;
		serverUpdate();
	}

	/// <summary>
	/// Creation starts only inside a successful delete callback, and server_id is -1 in between. A
	/// failed call leaves its flag set for a later retry. The profile is saved only once a positive
	/// id arrives.
	/// </summary>
	public void serverUpdate() {
		if (needDelete) {
			ServerConnector.deleteProfile(server_id, delegate (bool deleted) {	
				if (deleted) {
					needDelete = false;
					server_id = -1;

					ServerConnector.createProfile(this, delegate (int sid) {
						if (sid > 0) {
							needCreate = false;
							server_id = sid;
							Saves.saveProfile(this, false);
						}
					});
				}
			});
		}
		else if (needCreate) {
			ServerConnector.createProfile(this, delegate (int sid) {
				if (sid > 0) {
					needCreate = false;
					server_id = sid;
					Saves.saveProfile(this, false);
				}
			});
		}
	}

}
