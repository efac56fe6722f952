/*
 * Shows and edits a stored drug's active substance. For a catalogue-linked item, setInfo
 * overwrites si.substance with the first base substance the database returns, on every call. For
 * other items the saved text stays. Editing is free text on the Russian keyboard.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class StorageElemSubstance : StorageElement {
    public override void setInfo(StorageItem si, int number, int count, EventDelegateNumber del)
    {
        base.setInfo(si, number, count, del);

        if (si.drugId > 0)
        {
            List<Belbetra.Substance> subs = Belbetra.DatabaseController.instance.getBaseSubstancesForDrug(si.drugId);
            if (subs.Count > 0)
            {
                si.substance = subs[0].SubstanceName;
            }
        }

        title.text = Localization.localize("str_storage_substance");
        value.text = si.substance;
    }

    public override void showEditPopup()
    {
        KeyboardPopup kp = KeyboardPopup.push();
        kp.title.text = title.text;
        kp.placeholder.text = string.Empty;

        // Prefilled from the label, which setInfo set to si.substance.
        kp.setCurText(value.text);
        kp.setKeybourdType(KeyboardType.KeyboardTypeAlphabetRU);
        kp.setCurrnetField(number, count);

        kp.setEndDel(delegate (int next, string result)
        {
            si.substance = result;
            value.text = si.substance;

            del.Invoke(next);
        });
    }
}
