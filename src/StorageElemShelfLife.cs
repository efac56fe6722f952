/*
 * Shows and edits a stored drug's expiry date in "dd.MM.yyyy" form, the same way as the purchase
 * date. A year below the cut-off in the check counts as unset, which leaves the label blank and
 * the picker without a preset.
 */
using UnityEngine;
using UnityEngine.UI;

public class StorageElemShelfLife : StorageElement {
    public override void setInfo(StorageItem si, int number, int count, EventDelegateNumber del)
    {
        base.setInfo(si, number, count, del);

        title.text = Localization.localize("str_storage_shelf_life");

        value.text = string.Empty;

        if (si.expirationTime.Year >= 2017)
        {
            value.text = si.expirationTime.ToString("dd.MM.yyyy");
        }
    }

    public override void showEditPopup()
    {
        DatePickerPopup dpp = DatePickerPopup.push();
        dpp.title.text = title.text;
  
        if (si.expirationTime.Year >= 2017)
        {
            dpp.setDate(si.expirationTime.ToString("dd.MM.yyyy"));
        }
        dpp.setCurrnetField(number, count);

        dpp.setEndDel(delegate (int next, string result)
        {
            // ParseExact with the invariant culture expects the picker's result in the
            // day.month.year pattern and throws on any other.
            si.expirationTime = System.DateTime.ParseExact(result, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            value.text = result;

            del.Invoke(next);
        });
    }
}
