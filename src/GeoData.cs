/*
 * Parses a JSON location lookup response into five string fields; callers must check that status
 * equals SuccessResult before they use the other fields.
 */
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class GeoData
{
    public const string SuccessResult = "success";

    public string status { get; set; }
    public string country { get; set; }
    public string city { get; set; }
    public string regionName { get; set; }
    public string query { get; set; }

    public static GeoData FromString(string dataStr)
    {
        Dictionary<string, object> data = Json.Deserialize(dataStr) as Dictionary<string, object>;
        GeoData res = new GeoData();

        // A missing key, a JSON null value or a body that is not an object throws from these
        // lookups, so callers wrap this method in try/catch.
        res.status = data["status"].ToString();
        res.country = data["country"].ToString();
        res.city = data["city"].ToString();
        res.regionName = data["regionName"].ToString();
        res.query = data["query"].ToString();

        return res;
    }
}
