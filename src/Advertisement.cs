/*
 * Keeps one cached advertisement per AdvType slot, restoring both from PlayerPrefs in Init and
 * refreshing them from the server in StartSession. Each refresh fetches the ad record and
 * downloads its image only when the slot is empty or holds a different id. The image is written
 * under persistentDataPath/adv, and the slot is replaced and saved only if the image loads into at
 * least one image. Init should run before StartSession so the id comparison sees the saved ads and
 * skips downloading them again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public enum AdvType
{
	main,
	search
}

//-----------------------------------------------
public class Advertisement : MonoBehaviour
{
    public static Advertisement instanse;

    /// <summary>
    /// Null until restored or downloaded; getCurAdv returns these as they are, so callers must
    /// handle null.
    /// </summary>
    private AdvCashedData advCashedMain;
    private AdvCashedData advCashedSearch;

    public void Awake()
    {
        instanse = this;
    }

    public void Init()
    {
        // A missing or malformed saved string makes FromString fail; the exception is swallowed,
        // so that slot stays null and the other slot is still restored.
        try {
            advCashedMain = AdvCashedData.FromString(PlayerPrefs.GetString("advCashedMain", string.Empty));
        }catch{
            Debug.Log("Advertisement::StartSession advCashedMain exception");
        }
        try {
            advCashedSearch = AdvCashedData.FromString(PlayerPrefs.GetString("advCashedSearch", string.Empty));
        }catch{
            Debug.Log("Advertisement::StartSession advCashedSearch exception ");
        }
    }
    public void StartSession()
    {
        loadMainAdv();
        loadSearchAdv();
    }

    public void loadMainAdv()
    {
        loadAdv(AdvType.main);
    }
    public void loadSearchAdv()
    {
        loadAdv(AdvType.search);
    }

    private void loadAdv(AdvType type)
    {
        ServerConnector.getAdv(type, (Dictionary<string, object> d) => {
            if(d!=null)
            {
                AdvCashedData acd = AdvCashedData.FromServerResponse(d);
                // A matching id means the image is already on disk, so nothing is fetched; the
                // slot is read here, when the response arrives, not when the request was made.
                if (getCurAdv(type)==null || getCurAdv(type).id != acd.id)
                {
                    ServerConnector.loadImage(acd.imgUrl, (byte[] res) => {
                        if(res!=null)
                        {
                            System.IO.Directory.CreateDirectory(Application.persistentDataPath+"/adv/");

                            // The file name is the ad id, so a later ad with the same id
                            // overwrites the same file.
                            acd.imgPath = Application.persistentDataPath+"/adv/"+acd.id.ToString()+".jpg"; 

                            File.WriteAllBytes(acd.imgPath,res);

                            acd.loadImage();

                            // An empty image list leaves the previous ad in place and saves
                            // nothing.
                            if(acd.images.Count >0 )
                            {
                                setCurAdv(type, acd);
                            }
                        }
                    });
                }
            }
        });
    }

    public AdvCashedData getCurAdv(AdvType type)
    {
        switch (type)
        {
        case AdvType.main:
            return advCashedMain;
        case AdvType.search:
            return advCashedSearch;
        }
        return null;
    }
    private void setCurAdv(AdvType type, AdvCashedData acd)
    {
        switch (type)
        {
        case AdvType.main:
            advCashedMain = acd;
            // The ToString output is what Init later parses back with FromString.
            PlayerPrefs.SetString("advCashedMain", acd.ToString());
            PlayerPrefs.Save();
            break;
        case AdvType.search:
            advCashedSearch = acd;
            PlayerPrefs.SetString("advCashedSearch", acd.ToString());
            PlayerPrefs.Save();
            break;
        }
    }
}
