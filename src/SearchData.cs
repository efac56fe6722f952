/*
 * Records one search in a profile's history: its kind, the searched texts, an optional category,
 * the result count and the UTC time. The texts are held twice: as the texts list and as _textsStr
 * joined with '|' for the column behind textsStr. Every constructor and FromDict keep the two in
 * step. ToDict and FromDict give the MiniJSON form nested in Profile's dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

using SQLite4Unity3d;

/// <summary>
/// Stored and serialized as its int value, so reordering members changes how saved searches read
/// back.
/// </summary>
public enum HystorySearchType
{
    ByDrug,
    BySubstance,
    BySymptome,
    ByCategory,
    ByAnalog,
    AnalogBySubstance,
    AnalogBySymptome,
    FullSearch
}

[Table("SearchDatas")]
public class SearchData
{

	public SearchData() {

	}

    public SearchData(HystorySearchType _type, string _text, string _category, int _resultCount) {
        type = _type;
        _textsStr = _text;
        texts.Add(_text);
        searchTime = DateTime.UtcNow;
        category = _category;
        resultCount = _resultCount;
    }


    public SearchData(HystorySearchType _type, List<string> _texts, string _category, int _resultCount)
    {
        type = _type;
        texts = new List<string>(_texts);
        // Joins with '|', so ["aspirin", "ibuprofen"] gives "aspirin|ibuprofen"; an empty list
        // leaves _textsStr null.
        for (int i = 0; i < texts.Count; i++) {
            _textsStr += texts[i];
            if(i < texts.Count - 1) {
                _textsStr += "|";
            }
        }
        searchTime = DateTime.UtcNow;
        category = _category;
        resultCount = _resultCount;
    }

    [PrimaryKey, AutoIncrement]
    public int id { get; set; }

    public int profileId { get; set; }

    private string _textsStr;
    public string textsStr {
        get {
            return _textsStr;
        }
        // Assigning rebuilds texts by splitting on '|'; a null or empty value gives an empty list.
        set {
            _textsStr = value;
            texts.Clear();
            if(_textsStr != null && _textsStr.Length > 0) {
                texts.AddRange(_textsStr.Split('|'));
            }
        }
    }

    public DateTime searchTime { get; set; }

    public HystorySearchType type { get; set; }

	public string category { get; set; }

    public int resultCount { get; set; }

    public List<string> texts = new List<string>();

    public override string ToString() {
        return MiniJSON.Json.Serialize(ToDict());
    }

    /// <summary>
    /// Display form joined with ", ", so the same texts give "aspirin, ibuprofen".
    /// </summary>
    public string getStringForTexts() {
        string joined = string.Empty;
        for(int j = 0; j < texts.Count; j++) {
            joined += texts[j];
            if(j < texts.Count - 1) {
                joined += ", ";
            }
        }
        return joined;
    }

    /// <summary>
    /// id and profileId are left out; Profile.FromDict restores profileId.
    /// </summary>
    public Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();

        List<object> textList = new List<object>();
        foreach (var item in texts)
        {
            textList.Add(item.ToString());
        }
        data.Add("texts", textList);
        data.Add("searchTime", string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", searchTime));
        data.Add("type", (int)type);
		data.Add("category", category);
        data.Add("resultCount", resultCount);

        return data;
    }

    public static SearchData FromDict(Dictionary<string, object> data) {
        SearchData p = new SearchData();
        List<object> textList = (List<object>)data["texts"];
        foreach(object o in textList) {
            p.texts.Add(o.ToString());
        }

        // Writes the backing field directly, because the textsStr setter would clear and re-split
        // the list just filled.
        for (int i = 0; i < p.texts.Count; i++) {
            p._textsStr += p.texts[i];
            if (i < p.texts.Count - 1) {
                p._textsStr += "|";
            }
        }

        p.type = (HystorySearchType)Convert.ToInt32(data["type"]);

        string sTime = data["searchTime"].ToString();
        // An empty time string leaves searchTime at the default DateTime value.
        if (sTime.Length>0) {
            p.searchTime = DateTime.ParseExact(sTime, "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

		// A missing or null category leaves the property null.
		if (data.ContainsKey("category") && data["category"] != null) {
			p.category = data["category"].ToString();
		}

        if (data.ContainsKey("resultCount")) {
            p.resultCount = Convert.ToInt32(data["resultCount"]);
        }
        return p;
    }
}
