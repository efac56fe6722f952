/*
 * Holds one review, either built locally or parsed from a server dictionary, with setters for
 * editing the text and grade and a comment counter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class ReviewData
{
    /// <summary>
    /// Конструктор для создания отзыва.
    /// </summary>
    public ReviewData(int _user_id, int _grade, string _sender, string _text)
    {
        grade = _grade;
        text = _text;
        user_id = _user_id;
        sender = _sender;
        created = Utils.localTime();
		comments = 0;
    }

	/// <summary>
	/// Used only by FromDictionary, which fills the properties itself.
	/// </summary>
	private ReviewData()
	{
	}

	public int comments { get;private set; }

	public int id { get; private set; }
	public int user_id { get; private set; }
	public string sender { get; private set; }
	public string text { get; private set; }
	public int grade { get; private set; }
	public DateTime created { get; private set; }

	public void increaseCommentsCont() {
		comments++;
	}

	public void setText(string _text) {
        text = _text;
    }
    public void setGrade(int _grade)
    {
        grade = _grade;
    }
    /// <summary>
    /// Copies every field from another instance, including id and the comment count.
    /// </summary>
    public void setData(ReviewData rd){  
        id = rd.id;
        grade = rd.grade;
        text = rd.text;
        user_id = rd.user_id;
        sender = rd.sender;
        created = rd.created;
		comments = rd.comments;
    }

    private string createdStr;
    public static ReviewData FromDictionary(Dictionary<string, object> data)
	{
		ReviewData review = new ReviewData();
		review.id = Convert.ToInt32(data["id"]);
        review.user_id = Convert.ToInt32(data["user_id"]);
        review.grade = Convert.ToInt32(data["grade"]);
        review.sender = string.Empty;
        // The sender and text keys must exist, but a null value becomes an empty string.
        if (data["sender"] != null)
        {
            review.sender = data["sender"].ToString();
        }
        review.text = string.Empty;
        if (data["text"] != null)
        {
            review.text = data["text"].ToString();
        }

        review.createdStr = data["created"].ToString();
        // Server dates put the year first, as in "2021-3-5 14:07:09", unlike the d/M/yyyy pattern
        // of the other conversions; any other format throws FormatException.
        review.created = DateTime.ParseExact(review.createdStr, "yyyy-M-d HH:mm:ss", CultureInfo.InvariantCulture);

		// The comments key is optional, and the count stays 0 when it is absent.
		if (data.ContainsKey("comments")) {
			review.comments = Convert.ToInt32(data["comments"]);
		}

		return review;
	}
}
