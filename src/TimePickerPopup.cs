/*
 * Shows a popup that picks a time of day in 5-minute steps. push splits a minute count into hour
 * and minute, Start fills two pickers with 24 hours and 12 five-minute marks, and okClicked hands
 * the picked pair to the callback and then closes. push sets the fields right after the window is
 * created, before Unity runs Start, so Start can show the given time.
 */
using UnityEngine;
using UnityEngine.UI;

public delegate void TimePickerPopupDelegate(int hour, int minutes);

public class TimePickerPopup : Popup
{
    public Text title;

    public PickerView hourPicker;
    public PickerView minutesPicker;

    public Text minutesLabel;
    public Text hoursLabel;
    public Text btnLabel;

    TimePickerPopupDelegate del;

    int pickedHour;
    int pickedMinutes;

    /// <summary>
    /// Создаём выбор времени
    /// </summary>
    /// <param name="titleStr">титлер сверху</param>
    /// <param name="_del">делегат, куда вернется выбранное время</param>
    /// <returns></returns>
    public static TimePickerPopup push(string titleStr, TimePickerPopupDelegate _del, int _activeTime = 0)
    {
        var pop = WinManager.instance.PushWin("Prefabs/popup/TimePickerPopup").GetComponent<TimePickerPopup>();
        pop.isAutoHide = false;

        pop.title.text = titleStr;
        // A minute count of 570 gives hour 9 and minute 30.
        pop.pickedHour = _activeTime/60;
        pop.pickedMinutes = _activeTime % 60;

        pop.del = _del;
        return pop;
    }

    public override void Start()
    {
        base.Start();

        btnLabel.text = Localization.localize("str_ok");

        hoursLabel.text = Localization.localize("str_hours");
        minutesLabel.text = Localization.localize("str_minuts");

        hourPicker.itemStep = 30;
        hourPicker.Init();
        // The items are added as 0 to 23 in order, so the item index equals the hour.
        hourPicker.setDelegate(new PickerViewItemChanged((int itemId) =>
        {
            //записываем выбранный код
            pickedHour = itemId;
        }));

        for (int i = 0; i<24;i++)
        {
            hourPicker.AddItem(i.ToString());
        }
        hourPicker.setCurrentItemImmediately(pickedHour);

        minutesPicker.itemStep = 30;
        minutesPicker.Init();
        // Index times 5 gives the minutes, so item 7 gives 35.
        minutesPicker.setDelegate(new PickerViewItemChanged((int itemId) =>
        {
            //записываем выбранный код
            pickedMinutes = itemId * 5;
        }));

        for (int i = 0; i < 12; i++)
        {
            minutesPicker.AddItem((i * 5).ToString());
        }

        // A starting minute that is not a multiple of 5, such as 37, shows item 7 (35), but
        // pickedMinutes stays 37 until the picker changes.
        minutesPicker.setCurrentItemImmediately(pickedMinutes / 5);
    }

    public void okClicked()
    {
        // del is called with no null check, before the popup closes.
        del(pickedHour, pickedMinutes);
        backClicked();
    }
}
