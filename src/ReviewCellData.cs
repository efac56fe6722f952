/*
 * List cell for a review whose height grows with the review text and, when expanded, with its
 * comments.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class ReviewCellData : CellData {
	
	public ReviewCellData(ReviewData _rd, int _drugId, float _posY) {
		rd = _rd;
		drugId = _drugId;
		posY = _posY;
	}

	public ReviewData rd {
		get;
		private set;
	}

	public int drugId;

	public float getCellBaseHeight() {

		int baseHeight = 53; 	//логотип

		// Estimates the text height with a floor of 30. A 200-character review gives 94, so the
		// base height is 53 + 94 + 40 = 187.
		int textHeight = Mathf.Max(30, (int)(rd.text.Length * 0.47f));

		int bottomHeight = 40; //кнопки внизу

		return baseHeight + textHeight + bottomHeight;
	}

    public bool isActive;
    public List<CommentData> comments;

    public override float getCellHeight()
    {
        int comment_height = 0;
        if (isActive && comments != null)
        {
            foreach(CommentData commentData in comments)
            {
                comment_height += commentData.cellHeight();
            }
        }

        return getCellBaseHeight() + comment_height;
    }

}
