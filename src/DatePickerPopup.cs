/*
 * A popup with day, month and year pickers that rebuilds the date string in result whenever one of
 * them moves. Day and month are stored zero-based and the year as is. If setDate was not called,
 * Start picks today. Each picker's callback updates one part and rebuilds result in dd.MM.yyyy
 * form.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class DatePickerPopup : PrevNextPopup
{
    public PickerView dayPicker;
    public PickerView monthPicker;
    public PickerView yearPicker;

    public Text dayLabel;
    public Text monthLabel;
    public Text yearLabel;

    public Text readyBtnLabel;

	/// <summary>
	/// -1 means no date was set before Start, so Start fills all three parts from today.
	/// </summary>
	int pickedDay = -1;
	int pickedMonth = -1;
	int pickedYear = -1;

	public static DatePickerPopup push()
	{
		return WinManager.instance.PushWin(@"Prefabs/popup/DatePickerPopup").GetComponent<DatePickerPopup>();
    }

    public override void Start()
    {
        base.Start();
		if (pickedDay < 0 || pickedMonth < 0 || pickedYear < 0)
		{
			System.DateTime dt = System.DateTime.Now;
			pickedDay = dt.Day - 1;
			pickedMonth = dt.Month - 1;
			pickedYear = dt.Year;
		}
        readyBtnLabel.text = Localization.localize("str_ready");

        dayLabel.text = Localization.localize("str_day");
        monthLabel.text = Localization.localize("str_month");
        yearLabel.text = Localization.localize("str_year");

        // Each picker gets its step before Init, then its items, then its starting position.
        dayPicker.itemStep = 30;
        dayPicker.Init();
		dayPicker.setDelegate(delegate(int itemId) 
		    {
				pickedDay = itemId;
				updateResult();
			}
		);
        // Days run from 1 to 31 in every month; updateResult turns an impossible day such as 31.02
        // into the month's last day.
        for (int i = 1; i <= 31; i++)
        {
            dayPicker.AddItem(i.ToString());
        }
		dayPicker.setCurrentItemImmediately(pickedDay);

        monthPicker.itemStep = 30;
        monthPicker.Init();
		monthPicker.setDelegate(delegate(int itemId) 
		    {
				pickedMonth = itemId;
				updateResult();
			}
		);
        List<string> monthNames = new List<string>{"Январь", "Февраль", "Март", "Апрель", "Май", "Июнь", "Июль", "Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь"};
        for (int i = 0; i < 12; i++)
        {
            monthPicker.AddItem(monthNames[i]);
        }
		monthPicker.setCurrentItemImmediately(pickedMonth);

        yearPicker.itemStep = 30;
        yearPicker.Init();
		yearPicker.setDelegate(delegate(int itemId) 
		    {
				// The year picker's item index is an offset from 2017, so item 8 stands for 2025.
				pickedYear = itemId + 2017;
				updateResult();
				}
		);
        // Years 2017 to 2039 are listed, and the starting position is the picked year minus 2017.
        for (int i = 2017; i < 2040; i++)
        {
            yearPicker.AddItem(i.ToString());
        }
		yearPicker.setCurrentItemImmediately(pickedYear - 2017);

		updateResult();
    }


	void updateResult()
	{
		// E.g. day 4, month 2, year 2025 gives "05.03.2025"; day 30, month 1, year 2025 gives
		// "28.02.2025".
		result = Math.Min(pickedDay + 1, DateTime.DaysInMonth(pickedYear, pickedMonth + 1)).ToString("D2") + "." + (pickedMonth + 1).ToString("D2") + "." + pickedYear.ToString();
	}

	/// <summary>
	/// Reads the day from characters 0–1, the month from 3–4 and the year from 6–9, storing day and
	/// month one less. When called before Start, these values pass Start's check and become the
	/// pickers' starting positions.
	/// </summary>
	public void setDate(string result)
	{		
		pickedDay = Convert.ToInt32(result.Substring(0, 2)) - 1;
		pickedMonth = Convert.ToInt32(result.Substring(3, 2)) - 1;
		pickedYear = Convert.ToInt32(result.Substring(6, 4));
		updateResult();
	}
}
