/*
 * Represents one comment with its author, text and creation time, built either locally through the
 * public constructor or from a server dictionary through FromDictionary. cellHeight estimates a
 * display height from the text length.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class CommentData
{

    public int id { get; private set; }
    public int user_id { get; private set; }
    public string sender { get; private set; }
    public string text { get; private set; }
    public int drug_review_id { get; private set; }
    public System.DateTime created { get; private set; }

    /// <summary>
    /// Used only by FromDictionary, which then sets every property.
    /// </summary>
    CommentData()
    {

    }
    /// <summary>
    /// Local comments keep id and drug_review_id at 0 and are stamped with Utils.localTime.
    /// </summary>
    public CommentData(int _user_id, string _sender, string _text)
    {
        text = _text;
        user_id = _user_id;
        sender =_sender;
        created = Utils.localTime();
    }
    private string createdStr;
    

    public static CommentData FromDictionary(Dictionary<string, object> data)
    {
        CommentData cd = new CommentData();
        cd.id = System.Convert.ToInt32(data["id"]);
        cd.user_id = System.Convert.ToInt32(data["user_id"]);
        cd.drug_review_id = System.Convert.ToInt32(data["drug_review_id"]);
        cd.sender = data["sender"].ToString();
        cd.text = data["text"].ToString();
        cd.createdStr = data["created"].ToString();
        // Month and day may be unpadded but time parts need two digits; any other layout makes
        // ParseExact throw FormatException.
        cd.created = System.DateTime.ParseExact(cd.createdStr, "yyyy-M-d HH:mm:ss", CultureInfo.InvariantCulture);
        return cd;
    }

    public int cellHeight()
    {
        int height = 30;

        // 30 plus at least 40: 100 characters give 74, so 104 in all; 20 characters give 14,
        // raised to 40, so 70.
        return height + Mathf.Max(40, (int)(text.Length * 0.74f));
    }
}
