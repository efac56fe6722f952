/*
 * Shows and edits a stored drug's dosage. When none is saved and catalogue data is loaded, setInfo
 * writes the first distinct non-empty dosage name, in catalogue order, into the item. Editing is
 * free text on the Russian keyboard.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class StorageElemDosage : StorageElement {
    public override void setInfo(StorageItem si, int number, int count, EventDelegateNumber del)
    {
        base.setInfo(si, number, count, del);

        if (si.dosage.Length == 0 && si.drugFullData != null)
        {
            List<string> dosages = new List<string>();

            // For example, the names null, "5 mg", "", "5 mg", "10 mg" collect as ["5 mg", "10
            // mg"], so "5 mg" becomes the default.
            foreach (Belbetra.ManufacturerLinkFullData md in si.drugFullData.ManufacturerNames)
            {
                if (!dosages.Contains(md.DosageName) && md.DosageName != null && md.DosageName.Length > 0)
                {
                    dosages.Add(md.DosageName);
                }
            }

            if (dosages.Count >= 1)
            {
                si.dosage = dosages [0];
            }
        }

        title.text = Localization.localize("str_storage_dosage");
        value.text = si.dosage;
    }

    public override void showEditPopup()
    {
        KeyboardPopup kp = KeyboardPopup.push();
        kp.title.text = title.text;
        kp.placeholder.text = string.Empty;

        kp.setCurText(si.dosage);
        kp.setKeybourdType(KeyboardType.KeyboardTypeAlphabetRU);
        kp.setCurrnetField(number, count);
        kp.setCurrnetField(number, count);

        kp.setEndDel(delegate (int next, string result)
        {
            // The result is stored as typed, so an empty entry clears the dosage.
            si.dosage = result;
            value.text = si.dosage;

            del.Invoke(next);
        });
    }
}
