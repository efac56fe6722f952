/*
 * SQLite row for an inbox message of one of three kinds named by the type constants:
 * user-experience notifications, info pushes and server mail. The constructors and FromServerData
 * fill the row from their source, setting server_id to -1 unless a server id is given and viewed
 * to false. ToDict and FromDict round-trip a stored row as a dictionary, writing viewed as 1 or 0
 * and createTime as a d/M/yyyy HH:mm:ss string in invariant culture, which FromDict parses back.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using SQLite4Unity3d;

[Table("MessageInfos")]
public class MessageInfo
{
    /// <summary>
    /// These values go into message_type to record which source created the row.
    /// </summary>
    public const string UserExpiriensePushType = "user_exp";
    public const string InfoPushType = "info_push";
    public const string ServerMailType = "server_push";

    /// <summary>
    /// Used by FromServerData and FromDict, which then overwrite most fields; createTime stays at
    /// its default here.
    /// </summary>
    public MessageInfo()
    {
        server_id = -1;
        viewed = false;
        link = string.Empty;
        imgUrl = string.Empty;
        imgPath = string.Empty;
    }

    public MessageInfo(UserExpirienceNotyfication notification)
    {
        button_text = notification.button_text;
        // The id is prefixed, e.g. notification id 12 gives user_exp_push_12.
        custom_id = "user_exp_push_"+notification.id;
        full_text = notification.push_text;
        search_keyword = notification.search_keyword;
        search_type = notification.search_type;
        text = notification.push_text;
        viewed = false;
        message_type = UserExpiriensePushType;
        imgPath = string.Empty;
        createTime = Utils.localTime();
        server_id = -1;
        link = string.Empty;
        imgUrl = string.Empty;
        imgPath = string.Empty;
    }
    public MessageInfo(InfoPushData ipd)
    {
        button_text = ipd.button_sign;
        // push_id is used as is, without the prefix the notification constructor adds.
        custom_id = ipd.push_id;
        full_text = ipd.push_full_text;
        search_keyword = ipd.search_keyword;
        search_type = ipd.search_type;
        text = ipd.push_text;
        viewed = false;
        message_type = InfoPushType;
        imgPath = string.Empty;
        createTime = Utils.localTime();
        server_id = -1;
        link = string.Empty;
        imgUrl = string.Empty;
        imgPath = string.Empty;
    }

    [PrimaryKey,AutoIncrement]
    public int id { get; set; }
    public int server_id { get; set; }
    public string text { get; set; }
    public string full_text { get; set; }
    public string button_text { get; set; }
    public string custom_id { get; set; }
    public string message_type { get; set; }
    public string search_type { get; set; }
    public string search_keyword { get; set; }
    public string link { get; set; }
    public string imgUrl { get; set; }
    public string imgPath { get; set; }
    public bool viewed { get; set; }
    public System.DateTime createTime { get; set; }

    /// <summary>
    /// Maps server keys onto columns: title_text to text, short_text to full_text, banner to
    /// imgUrl. custom_id is the server id as text, e.g. 42 gives "42". The five text keys must be
    /// present and non-null, and the search fields stay empty.
    /// </summary>
    public static MessageInfo FromServerData(Dictionary<string, object> data)
    {
        MessageInfo res = new MessageInfo();
        res.server_id = System.Convert.ToInt32(data["id"]);
        res.custom_id = res.server_id.ToString();

        res.text = data["title_text"].ToString();
        res.full_text = data["short_text"].ToString();
        res.button_text = data["button_text"].ToString();
        res.link = data["link"].ToString();
        res.imgUrl = data["banner"].ToString();

        res.createTime = Utils.localTime();
        res.message_type = ServerMailType;
        res.viewed = false;

        res.search_keyword = string.Empty;
        res.search_type = string.Empty;
        res.imgPath = string.Empty;

        return res;
    }

    public static MessageInfo FromDict(Dictionary<string, object> data)
    {
        MessageInfo res = new MessageInfo();
        // The database key is copied as well, so a restored row keeps its identity.
        res.id = System.Convert.ToInt32(data["id"]);
        res.text = data["text"].ToString();
        res.full_text = data["full_text"].ToString();
        res.button_text = data["button_text"].ToString();
        res.custom_id = data["custom_id"].ToString();
        res.message_type = data["message_type"].ToString();
        res.search_type = data["search_type"].ToString();
        res.search_keyword = data["search_keyword"].ToString();


        // The four server fields are read only when all four keys exist; otherwise they keep the
        // constructor defaults of -1 and empty strings. A null link, imgUrl or imgPath also keeps
        // the empty default.
        if (data.ContainsKey("server_id") && data.ContainsKey("link") && data.ContainsKey("imgUrl") && data.ContainsKey("imgPath"))
        {
            res.server_id = System.Convert.ToInt32(data["server_id"]);
            if (data["link"] != null)
                res.link = data["link"].ToString();

            if (data["imgUrl"] != null)
                res.imgUrl = data["imgUrl"].ToString();

            if (data["imgPath"] != null)
                res.imgPath = data["imgPath"].ToString();
        }
        // Stored as an integer; any value above 0 reads as true.
        res.viewed = System.Convert.ToInt32(data["viewed"]) > 0;
        if (data.ContainsKey("createTime"))
        {
            string time = data["createTime"].ToString();
            // An empty string leaves createTime at the DateTime default.
            if ( time.Length > 0)
                res.createTime = System.DateTime.ParseExact(time, "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        return res;
    }

    public Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> res = new Dictionary<string, object>();
        res.Add("server_id", server_id) ;
        res.Add("id", id) ;
        res.Add("text", text) ;
        res.Add("full_text", full_text) ;
        res.Add("button_text", button_text) ;
        res.Add("custom_id", custom_id) ;
        res.Add("message_type", message_type) ;
        res.Add("search_type", search_type) ;
        res.Add("search_keyword", search_keyword) ;
        res.Add("link", link);
        res.Add("imgUrl", imgUrl);
        res.Add("imgPath", imgPath);
        res.Add("viewed", viewed ? 1 : 0);
        // Invariant culture keeps the / and : separators fixed, so FromDict's ParseExact with the
        // same pattern reads the value back.
        res.Add("createTime", string.Format(CultureInfo.InvariantCulture, "{0:d/M/yyyy HH:mm:ss}", createTime));

        return res;
    }
}
