/*
 * Popup for picking a reminder length in days from numbered buttons, the button at index i
 * standing for i + 1 days. push turns the current length into a button index and stores it with
 * the callback through init; Start then labels the buttons and highlights it, and a click reports
 * the day count and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ReminderLengthPopup : Popup {

    public Text titleLabel;

    public List<Text> btnLabels;
    public List<Image> btnImages;

    BtnNumberClickDelegate del;
    int activeBtnNumber;

    public ReminderLengthPopup() {

    }

    public static ReminderLengthPopup push(BtnNumberClickDelegate _del, int _activeBtnNumber) {
        ReminderLengthPopup rlp = WinManager.instance.PushWin("Prefabs/popup/ReminderLengthPopup").GetComponent<ReminderLengthPopup>();
        // Days become an index: 7 days highlights button 6.
        rlp.init(_del, _activeBtnNumber - 1);
        return rlp;
    }

    public override void Start() {
        base.Start();
        titleLabel.text = Localization.localize("str_length_day");
        isAutoHide = false;

        for (int i = 0; i < btnLabels.Count; i++) {
            btnLabels[i].text = (i + 1).ToString();
        }
        activeBtn(activeBtnNumber);
    }

    void init(BtnNumberClickDelegate _del, int _activeBtnNumber) {
        del = _del;
        activeBtnNumber = _activeBtnNumber;
    }

    void dropBtns() {
        foreach(Text txt in btnLabels) {
            txt.color = new Color(1, 1, 1);
        }

        foreach(Image img in btnImages) {
            img.color = WinManager.getBlueColor();
        }
    }

    void activeBtn(int i) {
        // An index at or past the button count highlights nothing.
        if(i < btnLabels.Count) {
            dropBtns();
            btnLabels[i].color = WinManager.getBlueColor();
            btnImages[i].color = new Color(1, 1, 1);
        }
    }

    public void btnClicked(int i) {
        activeBtn(i);
        del(i + 1);
        backClicked();
    }
}
