/*
 * Holds one advertisement banner: its id, image source, link, display delay, image count and the
 * sprites loaded for it. FromServerResponse builds a fresh entry from a server reply, while
 * ToDict/ToString and FromString/FromDict round-trip a cached entry through MiniJSON. FromDict
 * also calls loadImage and returns null when no sprite loads, so a non-null result from it holds
 * at least one image.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

public class AdvCashedData
{
    public int id;
    public string imgUrl;
    public string imgPath;
    public string link;
    public int delay;
    public int imgCount;
    /// <summary>
    /// Filled only by loadImage and left out of ToDict, so sprites are reloaded after each restore.
    /// </summary>
    public List<Sprite> images = new List<Sprite>();

    public string imgName
    {
        get
        {
            // Base file name for the banner's images, e.g. id 7 gives adv_7; loadImage appends an
            // index when imgCount is above 1.
            return ("adv_" + id);
        }
    }
    
    /// <summary>
    /// The banner URL becomes imgUrl and imgPath stays empty; delay and imgCount keep their default
    /// of 0 and no images are loaded here.
    /// </summary>
    public static AdvCashedData FromServerResponse(Dictionary<string, object> data)
    {
        AdvCashedData res = new AdvCashedData();
        res.id = Convert.ToInt32(data["id"]);
        res.imgUrl = data["banner"].ToString();
        res.imgPath = string.Empty;
        if (data.ContainsKey("link"))
            res.link = data["link"].ToString();
        
        return res;
    }

    public static AdvCashedData FromString(string str)
    {
        return FromDict(Json.Deserialize(str) as Dictionary<string, object>);
    }

    public static AdvCashedData FromDict(Dictionary<string, object> data)
    {
        AdvCashedData res = new AdvCashedData();
        res.id = Convert.ToInt32(data["id"]);
        res.imgUrl = data["imgUrl"].ToString();
        res.imgPath = data["imgPath"].ToString();
        if (data.ContainsKey("delay"))
            res.delay = Convert.ToInt32(data["delay"]);
        
        if (data.ContainsKey("imgCount"))
            res.imgCount = Convert.ToInt32(data["imgCount"]);

        if(data["link"] != null)
            res.link = data["link"].ToString();

        // Loading at restore time means a cached entry whose image files cannot be read is dropped
        // by returning null.
        res.loadImage();
        if (res.images.Count == 0)
            return null;

        return res;
    }

    public override string ToString()
    {
        return Json.Serialize(ToDict());
    }

    public Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> res = new Dictionary<string, object>();
            res.Add("id", id);
            res.Add("imgUrl", imgUrl);
            res.Add("imgPath", imgPath);
            res.Add("link", link);
            res.Add("delay", delay);
            res.Add("imgCount", imgCount);

        return res;
    }

    public void loadImage()
    {
        // imgCount is clamped to 1..100, so the default 0 still tries one image; imgCount 3 loads
        // adv_7_0, adv_7_1 and adv_7_2, while 0 or 1 loads plain adv_7.
        for (int i = 0; i < Mathf.Clamp(imgCount, 1, 100); i++)
        {
            string name = imgName;
            if (imgCount > 1)
                name += "_" + i;

            string path = imgPath;
            Sprite sp = null;
            // An empty imgPath makes the image be looked up as name.jpg under streaming assets;
            // otherwise the same stored path is passed for every index, with only the name
            // changing.
            if (imgPath.Length == 0)
            {
                path = Utils.pathToStreamingAssets() + "/" + name + ".jpg";
                sp = WinManager.getSpriteFromPathStreamingPath(name, path);
            }
            else
                sp = WinManager.getSpriteFromPath(name, path);

            // Failed loads are skipped, so images can end up with fewer sprites than imgCount.
            if (sp != null)
                images.Add(sp);
        }
    }
}
