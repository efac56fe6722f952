/*
 * Runs the popup where the user picks a star grade and types the text of a review for one drug,
 * either a new review or an edit of their own. The caller pushes it, then calls setReviewId to
 * pass the existing review or null, the drug id and a callback. On send, the popup checks that a
 * grade was chosen and works out a weight from where the drug sits in the user's saved lists. It
 * logs an analytics event, calls the server to add or update, passes the grade, sender and text to
 * the callback at once, and closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public delegate void ReviewSendPopupDel(int stars, string sender, string text);

public class ReviewSendPopup : Popup
{
    public Text placeholder;
    public Image cursor;
    public InputField inputField;
    /// <summary>
    /// Taken from the input field's own object in Start and given focus there, so typing can start
    /// without a tap.
    /// </summary>
    Mopsicus.Plugins.MobileInput.MobileInput mobInput;
    public Text sendBtnLabel;
    public Image[] starsImage;

    ReviewData myReview;
    int drugId;
    /// <summary>
    /// Called in sendBtnClicked before the popup closes, with the grade, the resolved sender name
    /// and the typed text.
    /// </summary>
    ReviewSendPopupDel sendDelegate;

    /// <summary>
    /// Holds the grade that will be sent; 0 means no star is chosen and blocks sending.
    /// </summary>
    int starChoisen;
    /// <summary>
    /// Time in seconds since the blink cycle restarted; it only advances while the field is empty.
    /// </summary>
    float cursorBlinkT;
    const float cursorBlinkPeriod = 1.5f;

    // Start
    public static ReviewSendPopup push()
    {
        return WinManager.instance.PushWin("Prefabs/popup/ReviewSendPopup").GetComponent<ReviewSendPopup>();
    }

    void Start()
    {
        Debug.Log("CommentSendPopup Start ");
        base.Start();
        sendBtnLabel.text = Localization.localize("str_send");
        placeholder.text = string.Empty;
        isAutoHide = false;

        mobInput = inputField.GetComponent<Mopsicus.Plugins.MobileInput.MobileInput>();
        mobInput.SetFocus(true);
    }

    void Update()
    {
        base.Update();
        // With a period of 1.5 s, the cursor stays hidden while the timer is at or below 0.75 s
        // and shows above it, then the timer resets past 1.5 s. This gives a blink of 0.75 s off
        // and 0.75 s on while nothing is typed.
        if(inputField.text.Length == 0)
        {
            cursorBlinkT += Time.deltaTime;
            cursor.gameObject.SetActive(cursorBlinkT > cursorBlinkPeriod * 0.5f);
            if(cursorBlinkT > cursorBlinkPeriod)
            {
                cursorBlinkT = 0f;
            }
        }
        else if(cursor.IsActive())
        {
            cursor.gameObject.SetActive(false);
        }
    }

    // Logic

    public void setReviewId(ReviewData _myReview, int _drugId, ReviewSendPopupDel _sendDelegate)
    {
        Debug.Log("CommentSendPopup setReviewId _myReview.id = " + (myReview != null ? myReview.id.ToString() : "null"));
        sendDelegate = _sendDelegate;
        myReview = _myReview;
        drugId = _drugId;

        // An existing review pre-fills its grade and text so the user edits it; with null, all
        // stars start empty and the field keeps its text.
        if (myReview != null)
        {
            Debug.Log("myReview.grade = " + myReview.grade);
            starClicked(myReview.grade);
            inputField.text = myReview.text;
        }
        else
        {
            starClicked(0);
        }
    }

    int getReviewWeight()
    {
        // The lists are checked in order and the first match wins. A drug that is both in
        // reminders and in favorites gets 20, not 10, and a drug in none of them gets 5.
        int weight = 5;
        if (Saves.isInReminders(drugId))
        {
            weight = 20;
        }
        else if (Saves.isInStorage(drugId))
        {
            weight = 15;
        }
        else if (Saves.isInFavorite(drugId))
        {
            weight = 10;
        }

        return weight;
    }

    // UI

    public void starClicked(int stars)
    {
        starChoisen = stars;
        // Star i is filled when i < stars, so stars = 3 fills the first three images and stars = 0
        // fills none.
        for (int i = 0; i < starsImage.Length; i++)
        {
            starsImage[i].sprite = WinManager.instance.getSprite(i <= stars - 1 ? "favoritRemove" : "favoritAdd", "nullImg");
        }
    }

    public void sendBtnClicked()
    {
        // Without a grade nothing is sent and the popup stays open; only a warning is shown.
        if(starChoisen == 0)
        {
            WarningPopup wp = WarningPopup.push();
            wp.setText(Localization.localize("str_rating_required"), true);
            // The keyboard height comes in screen pixels, while the warning moves in canvas units.
            // With a canvas 1920 high on a 960-pixel screen, k is 2, so a 300-pixel keyboard lifts
            // the warning's end position by 600 units.
            float k = WinManager.instance.canvasSize.y / Screen.height;
            wp.setAnimationEndPosDelta(-(Utils.getKeyboardHeight() * k));
            return;
        }

        string sender = Saves.getActiveProfile().name;
        // The active profile's default name is swapped for a localized sender name, so that
        // literal does not appear as the author.
        if (sender.Equals("Вы"))
        {
            sender = Localization.localize("str_default_review_sender_name");
        }
        int weight = getReviewWeight();

        // A review passed in through setReviewId is updated by its id; otherwise a new one is
        // added for the drug.
        if (myReview != null)
        {
            string my_review_updated = "review_updated";
            Dictionary<string, object> my_review_updatedParameters = new Dictionary<string, object>();
            my_review_updatedParameters.Add("sender", sender);
            my_review_updatedParameters.Add("text", inputField.text);
            my_review_updatedParameters.Add("user_id", Saves.userId);
            my_review_updatedParameters.Add("drug_id", drugId);
            my_review_updatedParameters.Add("grade", starChoisen);
            my_review_updatedParameters.Add("weight", weight);
            Analitycs.sendEvent(my_review_updated, my_review_updatedParameters);

            // The server result is ignored here; the list is refreshed by the caller's callback
            // instead.
            ServerConnector.updateReview(myReview.id, starChoisen, weight, sender, inputField.text, (result) => {
            });
        }
        else
        {
            string my_review_sent = "review_sent";
            Dictionary<string, object> my_review_sentParameters = new Dictionary<string, object>();
            my_review_sentParameters.Add("sender", sender);
            my_review_sentParameters.Add("text", inputField.text);
            my_review_sentParameters.Add("user_id", Saves.userId);
            my_review_sentParameters.Add("drug_id", drugId);
            my_review_sentParameters.Add("grade", starChoisen);
            my_review_sentParameters.Add("weight", weight);
            Analitycs.sendEvent(my_review_sent, my_review_sentParameters);

            ServerConnector.addReview(drugId, starChoisen, weight, sender, inputField.text, (result) => {
            });
        }

        // The callback runs right after the request is started, not after the server answers, so
        // the caller shows the change at once.
        sendDelegate(starChoisen, sender, inputField.text);
        backClicked();
    }
}
