/*
 * SQLite row marking a drug as a favorite, keyed by drugId, with serverId holding the server-side
 * record id or -1 until known. It converts to and from MiniJSON dictionaries, and serverUpdate
 * registers an unsynced favorite with the server, then saves the id it returns.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

using SQLite4Unity3d;

[Table("FavoriteTable")]
public class FavoriteData
{
    public FavoriteData()
    {
        // -1 marks a favorite not yet stored on the server; serverUpdate checks for it.
        serverId = -1;
    }
 
	public FavoriteData(int _drugId)
    {
        drugId = _drugId;
        serverId = -1;
    }

    [PrimaryKey]
    public int drugId { get; set; }
    public int serverId { get; set; }

    public static FavoriteData fromJson(string str)
    {
        Dictionary<string, object> dict = Json.Deserialize(str) as Dictionary<string, object>;
        return fromDictionary(dict);
    }

    public static FavoriteData fromDictionary(Dictionary<string, object> data)
    {
        FavoriteData res = new FavoriteData();
        
        res.drugId = Convert.ToInt32(data["drugId"]);
        // Both keys are required; a missing one throws KeyNotFoundException.
        res.serverId = Convert.ToInt32(data["serverId"]);
        
        return res;
    }

    public Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> res = new Dictionary<string, object>();
        res["drugId"] = drugId;
        res["serverId"] = serverId;

        return res;
    }

    public void serverUpdate()
    {
        if (serverId <= 0) //значит это избранный на сервере еще не записан с сервера. 
        {
            // The callback stores only a positive id; zero or a negative reply leaves serverId
            // unchanged, so a later call tries again.
            ServerConnector.addDrugInFavorites(drugId, delegate (int sid) {
                if (sid > 0)
                {
                    serverId = sid; //запишем полученный с сервера id
                    Saves.saveFavoriteItem(this); //обновим запись в базе 
                }
            });
        }
    }
}
