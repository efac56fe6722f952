/*
 * Shows and edits a stored drug's manufacturer, in the same way as the form field. setInfo writes
 * the first named catalogue manufacturer into an empty item. Edits use a free-text keyboard for an
 * unlinked item (drugId zero or below) and a list of distinct catalogue names otherwise. Either
 * popup reports back through one PrevNextPopup end handler, which stores the result and passes the
 * next field index on.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class StorageElemManufacturer : StorageElement {
    public override void setInfo(StorageItem si, int number, int count, EventDelegateNumber del)
    {
        base.setInfo(si, number, count, del);

        if (si.manufacturer.Length == 0 && si.drugFullData != null)
        {
            List<string> manufs = new List<string>();

            foreach (Belbetra.ManufacturerLinkFullData md in si.drugFullData.ManufacturerNames)
            {
                if (!manufs.Contains(md.ManufacturerName) && md.ManufacturerName != null && md.ManufacturerName.Length > 0)
                {
                    manufs.Add(md.ManufacturerName);
                }
            }

            if (manufs.Count >= 1)
            {
                si.manufacturer = manufs [0];
            }
        }

        title.text = Localization.localize("str_storage_manufacturer");
        value.text = si.manufacturer;
    }

    public override void showEditPopup()
    {
        PrevNextPopup pnp = null;

        if (si.drugId <= 0)
        {
            KeyboardPopup kp = KeyboardPopup.push();
            kp.title.text = title.text;
            kp.placeholder.text = string.Empty;

            kp.setCurText(si.manufacturer);
            kp.setKeybourdType(KeyboardType.KeyboardTypeAlphabetRU);

            pnp = kp;
        }
        else
        {
            // Reads si.drugFullData without a null check, so that data has to be loaded for any
            // positive drugId.
            List<string> manufs = new List<string>();

            // Variants are deduplicated in catalogue order, so the first named one matches the
            // default chosen in setInfo.
            foreach (Belbetra.ManufacturerLinkFullData md in si.drugFullData.ManufacturerNames)
            {
                if (!manufs.Contains(md.ManufacturerName))
                {
                    manufs.Add(md.ManufacturerName);
                }
            }

            VariantsPopup vp = VariantsPopup.push ();
            vp.title.text = title.text;
            vp.setVariants(manufs);

            pnp = vp;
        }

        // The field position and end handler are set once here because both popup types share the
        // PrevNextPopup base.
        pnp.setCurrnetField(number, count);

        pnp.setEndDel(delegate (int next, string result)
        {
            si.manufacturer = result;
            value.text = si.manufacturer;

            del.Invoke(next);
        });
    }
}
