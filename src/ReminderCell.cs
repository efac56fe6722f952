/*
 * Fills a list cell with one reminder's name and dose, its three daily dose times, a drug picture
 * and its open or closed state. setReminder stores the reminder and calls updateInfo, which can be
 * called again to redraw from the same object.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class ReminderCell : CellBase {
    public Text nameLabel;
    public Text endTimeValue;
    public Text endTimeLabel;
    public Text info1Label;
    public Text info2Label;
    public Text info3Label;

    public Image info1Image;
    public Image info2Image;
    public Image info3Image;

    public Image drugImage;

    public Image stateIcon;

    private Reminder reminder;

    public ReminderCell() : base(CellType.ReminderCellType) {

    }

    public void setReminder(Reminder _reminder, Reminders _remindersWin) {
        reminder = _reminder;
        endTimeLabel.text = Localization.localize("str_reminder_end");
        updateInfo();
    }

    public void updateInfo() {
        nameLabel.text = reminder.namesDoseStr();

        // An active slot is blue and shows its time; an inactive slot is grey and shows the
        // no-dose text. Times are minutes converted by Utils.minToHMStr.
        info1Image.color = reminder.isTime1Active() ? WinManager.getBlueColor() : new Color(0.7f, 0.7f, 0.7f);
        info2Image.color = reminder.isTime2Active() ? WinManager.getBlueColor() : new Color(0.7f, 0.7f, 0.7f);
        info3Image.color = reminder.isTime3Active() ? WinManager.getBlueColor() : new Color(0.7f, 0.7f, 0.7f);

        info1Label.text = reminder.isTime1Active() ? Utils.minToHMStr(reminder.time_1) : Localization.localize("str_no_dose");
        info2Label.text = reminder.isTime2Active() ? Utils.minToHMStr(reminder.time_2) : Localization.localize("str_no_dose");
        info3Label.text = reminder.isTime3Active() ? Utils.minToHMStr(reminder.time_3) : Localization.localize("str_no_dose");

        // The picture comes from the reminder's first name, so names must be non-empty; an id of
        // zero or less, or a null sprite, falls back to the no-photo icon.
        int drugId = Belbetra.DatabaseController.instance.getDrugIdForName(reminder.names[0]);
        var drugSprite = WinManager.createDrugImgSprite(drugId);
        if(drugId>0 && drugSprite!=null) {
            drugImage.sprite = drugSprite;
        } else {
            drugImage.sprite = WinManager.instance.getSprite("icon_no_foto", "nullImg");
        }

        // An active reminder with numberOfReceptions above zero shows green and its end date,
        // createTime plus days_length. The date uses the "M" month-day pattern of the ru-RU
        // culture inside a rich-text colour tag; any other reminder shows red and the closed text.
        if(reminder.numberOfReceptions>0 && reminder.active) {
            stateIcon.color = WinManager.getGreenColor();
            endTimeValue.text = "<color=#"+WinManager.getBlueColorHex()+">"+reminder.createTime.AddDays(reminder.days_length).ToString("M", new CultureInfo("ru-RU"))+"</color>";
        } else {
            stateIcon.color = WinManager.getRedColor();
            endTimeValue.text = "<color=#" + WinManager.getRedColorHex() + ">" +Localization.localize("str_closed")+ "</color>";
        }
    }

}
