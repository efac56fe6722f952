/*
 * Shows and edits when a stored drug was bought, in "dd.MM.yyyy" form. A year below the cut-off in
 * the check counts as unset: the label stays blank and the picker opens without a preset date.
 */
using UnityEngine;
using UnityEngine.UI;

public class StorageElemPurchaseDate : StorageElement {
    public override void setInfo(StorageItem si, int number, int count, EventDelegateNumber del)
    {
        base.setInfo(si, number, count, del);

        title.text = Localization.localize("str_storage_purchase_date");
        
        value.text = string.Empty;
        if (si.boughtTime.Year >= 2017)
        {
            value.text = si.boughtTime.ToString("dd.MM.yyyy");
        }
    }

    public override void showEditPopup()
    {
        DatePickerPopup dpp = DatePickerPopup.push();
        dpp.title.text = title.text;

        if (si.boughtTime.Year >= 2017)
        {
            dpp.setDate(si.boughtTime.ToString("dd.MM.yyyy"));
        }

        dpp.setCurrnetField(number, count);

        dpp.setEndDel(delegate (int next, string result)
        {
            // Expects the picker's result in the same pattern that setDate receives; ParseExact
            // throws on any other text. The invariant culture keeps parsing independent of the
            // device locale.
            si.boughtTime = System.DateTime.ParseExact(result, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            value.text = result;

            del.Invoke(next);
        });
    }
}
