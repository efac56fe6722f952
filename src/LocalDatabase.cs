/*
 * Stores official description texts for drugs in a SQLite file under persistentDataPath, one row
 * per drug id, through a singleton that opens its connection when first requested. The constructor
 * opens the file and creates the table when it is absent. Reads return an empty string for unknown
 * ids, and writes insert or update depending on a prior read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SQLite4Unity3d;

[Table ("drugOfficialDescription")]
public class DrugOfficialDescription {
    public DrugOfficialDescription () {
    }

    [PrimaryKey]
    public int DrugId {
        get;
        set;
    }

    [MaxLength (8192)]
    public string OfficialDescription {
        get;
        set;
    }
}

public class LocalDatabaseController {
    static LocalDatabaseController _instance = null;

    public SQLiteConnection conn;

    private string DatabasePath {
        get {
            return Application.persistentDataPath + "/localDB.db3";
        }
    }

    private LocalDatabaseController () {

        conn = new SQLiteConnection(DatabasePath, true);
        // GetTableInfo yields no columns for a table that does not exist yet, so the table is
        // created only on first use of a new file.
        if (conn.GetTableInfo("drugOfficialDescription").Count == 0) {
            conn.CreateTable<DrugOfficialDescription>();
        }
    }

    public static LocalDatabaseController instance { 
        get { 
            if (_instance == null) {
                _instance = new LocalDatabaseController();
            }
            return _instance; 
        }
    }

    public void StartDB () {
    }

    private string escapeStr (string str) {
        return str.Replace("'", "''");
    }

    public string getOfficialDescription(int drugId) {
        // Only the text column is selected, so DrugId in the mapped rows keeps its default of 0.
        List<DrugOfficialDescription> items = conn.Query<DrugOfficialDescription> (                                
            "SELECT OfficialDescription FROM drugOfficialDescription WHERE DrugId=?", drugId);
        if (items.Count > 0) {
            return items[0].OfficialDescription;
        }
        return string.Empty;
    }

    public void setOfficialDescription(int drugId, string officialDescription) {
        // Empty texts are never written, so a non-empty read below reliably means the row exists.
        if (officialDescription.Length == 0) {
            return;
        }
        DrugOfficialDescription dod = new DrugOfficialDescription();
        dod.DrugId = drugId;
        dod.OfficialDescription = officialDescription;
        // The read decides between Update and Insert, because inserting an existing primary key
        // would violate the key constraint.
        if (getOfficialDescription(drugId).Length > 0) {
            conn.Update(dod);
        } else {
            conn.Insert(dod);
        }
    }
}
