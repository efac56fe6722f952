/*
 * A list cell that shows one comment's sender, date and text, sized to the comment's height.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CommentCell : CellBase
{
    public Text userNameLabel;
    public Text dateLabel;
    public Text commentsLabel;

    public CommentData cd
    {
        get; private set;
    }

    public CommentCell() : base(CellType.CommentListCellType)
    {

    }

    public void setCommentData(CommentData _cd)
    {
        cd = _cd;
        userNameLabel.text = cd.sender;
        // The day is printed without padding, the month with two digits and the year with four.
        dateLabel.text = String.Format("{0:d.MM.yyyy}", cd.created);
                
        commentsLabel.text = cd.text;

        // The row's height comes from cd.cellHeight(); its width is kept.
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, cd.cellHeight());
    }

}
