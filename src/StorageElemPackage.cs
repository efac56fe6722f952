/*
 * Shows and edits a stored drug's package. As with dosage, an empty package is filled from the
 * first distinct non-empty package name in the catalogue data, when that data is loaded, and the
 * item keeps it. Editing is free text on the Russian keyboard.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class StorageElemPackage : StorageElement {
    public override void setInfo(StorageItem si, int number, int count, EventDelegateNumber del)
    {
        base.setInfo(si, number, count, del);

        title.text = Localization.localize("str_storage_packag");

        // Only an empty value is replaced, so a package typed earlier survives each refresh.
        if (si.packag.Length == 0 && si.drugFullData != null)
        {
            List<string> packages = new List<string>();

            foreach (Belbetra.ManufacturerLinkFullData md in si.drugFullData.ManufacturerNames)
            {
                if (!packages.Contains(md.PackageName) && md.PackageName != null && md.PackageName.Length > 0)
                {
                    packages.Add(md.PackageName);
                }
            }

            if (packages.Count >= 1)
            {
                si.packag = packages [0];
            }
        }
        value.text = si.packag;
    }

    public override void showEditPopup()
    {
        KeyboardPopup kp = KeyboardPopup.push();
        kp.title.text = title.text;
        kp.placeholder.text = string.Empty;

        kp.setCurText(si.packag);
        kp.setKeybourdType(KeyboardType.KeyboardTypeAlphabetRU);
        kp.setCurrnetField(number, count);
        kp.setCurrnetField(number, count);

        kp.setEndDel(delegate (int next, string result)
        {
            // Stored as typed, so an empty entry clears the package.
            si.packag = result;
            value.text = si.packag;

            del.Invoke(next);
        });
    }
}
