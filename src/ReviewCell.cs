/*
 * List cell for one review: author, date, text and star grade, with its comment cells stacked
 * beneath it when the review is expanded. setReviewData fills the labels and sizes the cell, then
 * createComments and setCommentsPos rebuild and place the comment cells; showComments and
 * hideComments animate those same cells open and shut. Taps on the comment and arrow buttons are
 * forwarded to delegates set from outside.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Belbetra;

public class ReviewCell : CellBase {
    public Text userNameLabel;
    public Text dateLabel;
    public Text commentsLabel;
    public Text addCommentLabel;
    public Text textLabel;

    public Image[] starsImage;
    public Image arrowImage;

    public ReviewCellData rcd = null;

    BtnClickDelegate bottomArrowBtnClickDelegate;
    BtnClickDelegate commentBtnClickDelegate;

    List<CommentCell> commentsCells = new List<CommentCell>();

    public ReviewCell() : base(CellType.ReviewListCellType) {
    }

    public void setReviewData(int index, ReviewCellData _rcd) {
        sortingIndex = index;
        rcd = _rcd;
        commentsLabel.text = string.Format(Localization.localize("str_show_comments"), rcd.rd.comments);
        addCommentLabel.text = Localization.localize("str_answer");
        // The current user's own review shows a fixed label in a pink-red color instead of the
        // sender's name.
        if (rcd.rd.user_id == Saves.userId) {
            userNameLabel.text = Localization.localize("str_yours_review");
            userNameLabel.color = new Color(227f / 255, 48f / 255, 97f / 255);
        } else {
            userNameLabel.text = rcd.rd.sender;
            userNameLabel.color = new Color(0, 0, 0);
        }

        dateLabel.text = string.Format("{0:d.MM.yyyy}", rcd.rd.created);
        textLabel.text = rcd.rd.text;
        // Star i gets the first sprite while i is below the grade and the second otherwise, so
        // grade 3 marks stars 0 to 2.
        for (int i = 0; i < starsImage.Length; i++) {
            starsImage[i].sprite = WinManager.instance.getSprite(i <= (rcd.rd.grade - 1) ? "favoritRemove" : "favoritAdd", "nullImg");
        }


        rt.sizeDelta = new Vector2(rt.sizeDelta.x, _rcd.getCellBaseHeight());

        createComments();
        setCommentsPos();
    }

    public void createComments() {
        // Old cells go back to the pool first, so repeated calls don't duplicate them; a collapsed
        // review or one without comments keeps none.
        foreach(CommentCell cc in commentsCells) {
            PrefabWorkController.Push(cc.gameObject);
        }
        commentsCells.Clear();

        if (!rcd.isActive || rcd.comments == null) {
            return;
        }
        // One cell is built per comment, in list order.
        if (commentsCells.Count != rcd.comments.Count) {
            foreach (CommentData cd in rcd.comments) {
                GameObject comment = PrefabWorkController.Instantiate("Prefabs/elements/CommentCell");
                CommentCell cc = comment.GetComponent<CommentCell>();
                cc.setCommentData(cd);
                commentsCells.Add(cc);
            }
        }
    }

    void setCommentsPos() {
        // Cells stack downward from the top by each comment's cellHeight; the arrow is turned 180
        // degrees while expanded.
        int y = 0;
        foreach (CommentCell cc in commentsCells) {
            cc.transform.SetParent(transform, false);
            cc.rt.anchoredPosition = new Vector2(0, -y);
            y += cc.cd.cellHeight();
        }
        arrowImage.rectTransform.localRotation = Quaternion.Euler(0, 0, rcd.isActive ? 180 : 0);
    }

    public void showComments() {
        int y = 0;
        foreach (CommentCell cc in commentsCells) {
            cc.transform.SetParent(transform, false);
            // Each cell slides from y 0 to its stacked offset over 0.2 seconds with no delay.
            AnimatedObject ao = new AnimatedObject(cc.rt, 0.2f);
            ao.timeOut = 0;
            ao.setPosAnimationParam(
            new Vector2(0, 0),
            new Vector2(0, -y)
            );
            AnimationController.instance.Add(ao);
            y += cc.cd.cellHeight();
        }
        arrowImage.rectTransform.localRotation = Quaternion.Euler(0, 0, 180);
    }

    public void hideComments() {
        foreach (CommentCell cc in commentsCells) {
            // Cells slide back to y 0 and are detached when the animation ends; they stay in
            // commentsCells until the next createComments pools them.
            AnimatedObject ao = new AnimatedObject(cc.rt, 0.2f, () => {
                cc.transform.SetParent(null, false);
            });
            ao.timeOut = 0;
            ao.setPosAnimationParam(
            cc.rt.anchoredPosition,
            new Vector2(0, 0)
            );
            AnimationController.instance.Add(ao);
        }
        arrowImage.rectTransform.localRotation = Quaternion.Euler(0, 0, 0);
    }

    public void commentClicked() {
        // Taps are ignored until a delegate is set.
        if(commentBtnClickDelegate != null) {
            commentBtnClickDelegate();
        }
    }

    public void showCommentsClicked() {
        if(bottomArrowBtnClickDelegate != null) {
            bottomArrowBtnClickDelegate();
        }
    }

    public void setBottomArrowDelegate(BtnClickDelegate _btnClickDelegate) {
        bottomArrowBtnClickDelegate = _btnClickDelegate;
    }

    public void setCommentDelegate(BtnClickDelegate _btnClickDelegate) {
        commentBtnClickDelegate = _btnClickDelegate;
    }
}
