/*
 * Looks up localized UI strings by key in a SQLite database and maps the device language to a
 * two-letter code. The database is copied from StreamingAssets to persistentDataPath when the
 * singleton's connection is first built. The DatabasePath getter deletes the device copy when
 * Utils.isVersionGreat returns false for the saved version. When no copy exists it loads the
 * bundled file, writes it, and records Application.version. localize falls back to the key itself
 * when no row matches.
 */
using System.IO;
using UnityEngine;
using SQLite4Unity3d;

[Table ("TextsStringTable")]
public class TextsStringTable {
    public TextsStringTable () {
    }

    [PrimaryKey]
    public string key {
        get;
        set;
    }

    [MaxLength(2048)]
    public string value {
        get;
        set;
    }
}

public class Localization {
    public SQLiteConnection conn;
    static Localization _instance = null;

    public Localization () {
        conn = new SQLiteConnection(DatabasePath, false);
    }

    public static Localization instance { 
        get { 
            if (_instance == null) {
                _instance = new Localization();
            }
            return _instance; 
        }
    }

    public void StartUnit () {

    }

    private string DatabasePath {
        get {            
            string dataBaseName = "LinesBelbetra.db3"; 
            string resultDviceDb = Application.persistentDataPath + "/" + dataBaseName;
            string resultStreamingDb = Application.streamingAssetsPath + "/" + dataBaseName;
            if (System.IO.File.Exists(resultDviceDb)) {
                // The saved version is compared only when a device copy exists; deleting the copy
                // here forces the fresh copy below.
                if (!Utils.isVersionGreat(Saves.dbLocalizeVersion)) {
                    System.IO.File.Delete(resultDviceDb);
                    Debug.Log("Localization remove old db, old version = " + Saves.dbLocalizeVersion + " new version = " + Application.version);
                }
            }

            if (!File.Exists(resultDviceDb)) {
                // WWW is used because on Android the streaming assets path lies inside the package
                // and cannot be read with File APIs. The empty loop blocks the calling thread
                // until loading ends.
                WWW loadDb = new WWW(resultStreamingDb);
                while (!loadDb.isDone) {

                }
                if (!string.IsNullOrEmpty(loadDb.error)) {
                    Debug.LogError("Can't read " + loadDb.error);
                } else {
                    // The bytes are written and the version is saved only when the read
                    // succeeded, so a failed copy is tried again at the next start.
                    System.IO.File.WriteAllBytes(resultDviceDb, loadDb.bytes);
                    Saves.dbLocalizeVersion = Application.version;
                }
            }
            return resultDviceDb;
        }
    }

    public static string localize(string keyStr) {
        // A null key yields an empty string. A key without a row returns the key unchanged, so
        // localize("str_ready") gives "str_ready" when no translation is stored.
        if (keyStr == null) {
            return string.Empty;
        }
        string res = instance.conn.ExecuteScalar<string>("SELECT value FROM TextsStringTable WHERE key=?", keyStr);
        return res == null? keyStr: res;
    }

    public static string systemLanguage () {
        // Returns ISO 639-1 codes. Norwegian maps to "nb", all three Chinese values share "zh",
        // and every unlisted language returns an empty string.
        switch (Application.systemLanguage) {
        case SystemLanguage.Afrikaans:
            return "af";
        case SystemLanguage.Arabic:
            return "ar";
        case SystemLanguage.Basque:
            return "eu";
        case SystemLanguage.Belarusian:
            return "be";
        case SystemLanguage.Bulgarian:
            return "bg";
        case SystemLanguage.Catalan:
            return "ca";
        case SystemLanguage.Chinese:
            return "zh";
        case SystemLanguage.Czech:
            return "cs";
        case SystemLanguage.Danish:
            return "da";
        case SystemLanguage.Dutch:
            return "nl";
        case SystemLanguage.English:
            return "en";
        case SystemLanguage.Estonian:
            return "et";
        case SystemLanguage.Faroese:
            return "fo";
        case SystemLanguage.Finnish:
            return "fi";
        case SystemLanguage.French:
            return "fr";
        case SystemLanguage.German:
            return "de";
        case SystemLanguage.Greek:
            return "el";
        case SystemLanguage.Hebrew:
            return "he";
        case SystemLanguage.Hungarian:
            return "hu";
        case SystemLanguage.Icelandic:
            return "is";
        case SystemLanguage.Indonesian:
            return "id";
        case SystemLanguage.Italian:
            return "it";
        case SystemLanguage.Japanese:
            return "ja";
        case SystemLanguage.Korean:
            return "ko";
        case SystemLanguage.Latvian:
            return "lv";
        case SystemLanguage.Lithuanian:
            return "lt";
        case SystemLanguage.Norwegian:
            return "nb";
        case SystemLanguage.Polish:
            return "pl";
        case SystemLanguage.Portuguese:
            return "pt";
        case SystemLanguage.Romanian:
            return "ro";
        case SystemLanguage.Russian:
            return "ru";
        case SystemLanguage.Slovak:
            return "sk";
        case SystemLanguage.Slovenian:
            return "sl";
        case SystemLanguage.Spanish:
            return "es";
        case SystemLanguage.Swedish:
            return "sv";
        case SystemLanguage.Thai:
            return "th";
        case SystemLanguage.Turkish:
            return "tr";
        case SystemLanguage.Ukrainian:
            return "uk";
        case SystemLanguage.Vietnamese:
            return "vi";
        case SystemLanguage.ChineseSimplified:
            return "zh";
        case SystemLanguage.ChineseTraditional:
            return "zh";
        default:
            return string.Empty;
        }
    }
}
