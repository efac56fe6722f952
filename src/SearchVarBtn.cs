/*
 * A list cell drawn as a button with a left icon, a right image, text, a progress fill and a top
 * or bottom divider line. dropParams returns it to its default look and 50-unit height.
 * setGreenHighLighted switches to a green, 70-unit highlighted look, and selfHeight reports the
 * height for the current state.
 */
using UnityEngine;
using UnityEngine.UI;

public class SearchVarBtn : CellBase {
	public Text txtLabel;
	public Image leftImg;
	public Image rightImg;
	public Image filler;
	public Image topLineImg;
	public Image bottomLineImg;
	public string nameStr;
	public bool isHistoryShows;

    public RectTransform anchor;



    /// <summary>
    /// Height reported for the cell: dropParams sets it from selfHeight, and hideShowClicked resets
    /// it when the history is hidden.
    /// </summary>
    public float realHeight;

    bool isHighlighted = false;
    bool isTopLine = false;
    /// <summary>
    /// Returns whichever divider setTopLine made visible, so colour changes go to the line that is
    /// shown.
    /// </summary>
    Image lineImg{get{ 
            if (isTopLine == true)
                return topLineImg;
            return bottomLineImg;}}

	public SearchVarBtn() : base(CellType.SearchVarBtnCellType){
	}

    /// <summary>
    /// Order matters: setTopLine runs before setLineImgColor so the colour lands on the bottom
    /// line, and isHighlighted is cleared before selfHeight is read, giving 50. The red assigned to
    /// leftImg at the end replaces the blue set earlier.
    /// </summary>
    public override void dropParams(){
        base.dropParams();
        setTopLine(false);

        setLeftImg("wheelCircle", 0);
        setProgress(0);
        setLeftImgColor(WinManager.getBlueColor());
        setTextColor(new Color(0, 0, 0));
        setLineImgColor(WinManager.getBlueColor());

        isHighlighted = false;
        realHeight = selfHeight ();
        filler.color = WinManager.getBlueColor();
        // setLeftShift adds to the current position, so a shift of 0 leaves the icon and text
        // where they are.
        setLeftShift (0);

        img.rectTransform.sizeDelta = new Vector2 (0, selfHeight ());
        txtLabel.color = new Color(0 / 255f, 0 / 255f, 0 / 255f);
        leftImg.color = WinManager.getRedColor();
        img.color = new Color(255 / 255f, 255 / 255f, 255 / 255f);
    }

    public void setImgColor(Color clr){
        rightImg.color = clr;
    }

    /// <summary>
    /// Scales from the sprite's own size, so repeated calls do not compound; 0.5 on a 40x40 sprite
    /// gives 20x20.
    /// </summary>
    public void setImgScale(float f){
        rightImg.rectTransform.sizeDelta = new Vector2 (rightImg.sprite.rect.width * f, rightImg.sprite.rect.height * f);
    }
    public void setImg(string spriteName){
        rightImg.sprite = WinManager.instance.getSprite (spriteName, "nullImg");
        rightImg.rectTransform.sizeDelta = new Vector2 (rightImg.sprite.rect.width, rightImg.sprite.rect.height);
    }

    public void setLeftImg(string spriteName, float setSizeCoeff = 0){
        leftImg.sprite = WinManager.instance.getSprite (spriteName, "nullImg");
        // A coefficient of 0 means a fixed 15x15 size instead of the scaled sprite size.
        if (setSizeCoeff != 0)
            leftImg.rectTransform.sizeDelta = new Vector2 (leftImg.sprite.rect.width * setSizeCoeff,
                leftImg.sprite.rect.height * setSizeCoeff);
        else
            leftImg.rectTransform.sizeDelta = new Vector2 (15, 15);
    }
    public void setLeftImgColor(Color clr){
        leftImg.color = clr;
    }

    public void setTopLine(bool _isTopLine = true){
        isTopLine = _isTopLine;
        topLineImg.gameObject.SetActive (isTopLine);
        bottomLineImg.gameObject.SetActive (!isTopLine);
    }

    public void setLineImgColor(Color clr){        
        lineImg.color = clr;
    }
    public void setText(string str){
        nameStr = str;
        txtLabel.text = nameStr;
    }
    public void setTextColor(Color clr){
        txtLabel.color = clr;
    }
    public void setProgress(float p){
        filler.fillAmount = p;
    }
    /// <summary>
    /// Offsets accumulate across calls; shifting by 10 twice moves the icon and text 20 to the
    /// right.
    /// </summary>
    public void setLeftShift(float s) {
        leftImg.rectTransform.anchoredPosition = new Vector2(leftImg.rectTransform.anchoredPosition.x + s, leftImg.rectTransform.anchoredPosition.y);
        txtLabel.rectTransform.anchoredPosition = new Vector2(txtLabel.rectTransform.anchoredPosition.x + s, txtLabel.rectTransform.anchoredPosition.y);
    }
    /// <summary>
    /// Destroys every child under anchor, resets realHeight to the base height when the history was
    /// showing, then flips the flag.
    /// </summary>
    public void hideShowClicked() {
        foreach (Transform t in anchor.transform) {
            GameObject.Destroy(t.gameObject);
        }
        if (isHistoryShows == true)
            realHeight = selfHeight();
        isHistoryShows = !isHistoryShows;
    }

    public void setGreenHighLighted(){
        img.color = new Color (82f / 255f, 209f / 255f, 114f / 255f, 255f / 255f);
        isHighlighted = true;
        img.rectTransform.sizeDelta = new Vector2 (0, selfHeight ());
        txtLabel.color = new Color(255 / 255f, 255 / 255f, 255 / 255f);
        leftImg.color = new Color(255 / 255f, 255 / 255f, 255 / 255f);
    }

    public int selfHeight(){
        return isHighlighted == true ? 70 : 50;
    }
}
