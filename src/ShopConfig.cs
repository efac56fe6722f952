/*
 * Opens an SQLite connection to a shop configuration database and reads ShopItems rows through it.
 * The DatabasePath getter runs from the constructor before the connection opens. It deletes the
 * persistent copy when the version check on the stored version fails, and copies the bundled file
 * from streaming assets when no persistent copy exists. The first access to instance therefore
 * does the copy and the open, and every query uses that one connection.
 */
using SQLite4Unity3d;
using System.Collections.Generic;
using UnityEngine;
using Belbetra;

public class ShopConfig : MonoBehaviour
{
	private static ShopConfig _instance = null;

	public SQLiteConnection conn;

	public ShopConfig()
	{
		conn = new SQLiteConnection (DatabasePath, false);
	}

	public static ShopConfig instance
	{
		get {

			if(_instance == null )
			{
				_instance = new ShopConfig();
			}

			return _instance;
		}
	}


	public void StartUnit()
	{
	}

	public List<ShopItem> getAllShopItems()
	{
		return this.conn.Query<ShopItem>("SELECT * FROM ShopItems");
	}


	public ShopItem getShopItemForInappId(string sku)
	{
		// The sku is passed as a bound parameter. With several matching rows only the first
		// returned is used, and no match yields null.
		var list = this.conn.Query<ShopItem>( "SELECT * FROM ShopItems WHERE inapp_id=?" , sku);

		if(list.Count == 0)
			return null;

		return list[0];
	}

	private string DatabasePath {
		get	{
			string dbName = "Shop_config.db3";
			string filepath = Application.persistentDataPath + "/" + dbName;
			string filepath_From_Streaming = Application.streamingAssetsPath + "/" + dbName;

			if (System.IO.File.Exists(filepath) && !Utils.isVersionGreat(Saves.dbShopVersion))
			{
				System.IO.File.Delete(filepath);
				Debug.Log("Localization remove old db, old version = " + Saves.dbShopVersion + " new version = " + Application.version);
			}

			// After a copy the current application version is saved, so the next start compares
			// against it.
			if (!System.IO.File.Exists(filepath))
			{
				WWW loadDb = new WWW(filepath_From_Streaming);
				// Spins until the load completes, so the file exists before the connection opens
				// on it.
				while (!loadDb.isDone) { }
				// then save to Application.persistentDataPath
				if (!string.IsNullOrEmpty(loadDb.error))
				{
					Debug.LogError("Can't read " + loadDb.error);
				}
				System.IO.File.WriteAllBytes(filepath, loadDb.bytes);

				Saves.dbShopVersion = Application.version;
			}
			return filepath;
		}
	}
}
