/*
 * Shows and edits a stored drug's form. setInfo fills an empty form with the first named form in
 * the catalogue data, as the dosage field does. An item not linked to a catalogue drug (drugId
 * zero or below) is edited on a free-text keyboard. A linked item picks from the catalogue's
 * distinct form names. Both popups are PrevNextPopup, so the field position and end handler are
 * set once for either.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class StorageElemForm : StorageElement {
    public override void setInfo(StorageItem si, int number, int count, EventDelegateNumber del)
    {
        base.setInfo(si, number, count, del);

        if (si.form.Length == 0 && si.drugFullData != null)
        {
            List<string> forms = new List<string>();

            foreach (Belbetra.ManufacturerLinkFullData md in si.drugFullData.ManufacturerNames)
            {
                // Null and empty names are skipped, as for dosage and package, so a missing form
                // can't become the default.
                if (!forms.Contains(md.FormName) && md.FormName != null && md.FormName.Length > 0)
                {
                    forms.Add(md.FormName);
                }
            }

            if (forms.Count >= 1)
            {
                si.form = forms [0];
            }
        }

        title.text = Localization.localize("str_storage_form");
        value.text = si.form;
    }

    public override void showEditPopup()
    {
        PrevNextPopup pnp = null;

        if (si.drugId <= 0)
        {
            KeyboardPopup kp = KeyboardPopup.push();
            kp.title.text = title.text;
            kp.placeholder.text = string.Empty;

            kp.setCurText(si.form);
            kp.setKeybourdType(KeyboardType.KeyboardTypeAlphabetRU);

            pnp = kp;
        }
        else
        {
            // drugFullData must be loaded whenever drugId is positive, because it is read here
            // without a null check.
            List<string> forms = new List<string>();

            foreach (Belbetra.ManufacturerLinkFullData md in si.drugFullData.ManufacturerNames)
            {
                if (!forms.Contains(md.FormName))
                {
                    forms.Add(md.FormName);
                }
            }

            VariantsPopup vp = VariantsPopup.push ();
            vp.title.text = title.text;
            vp.setVariants(forms);

            pnp = vp;
        }

        pnp.setCurrnetField(number, count);

        pnp.setEndDel(delegate (int next, string result)
        {
            // Whatever the chosen popup returns replaces the form and refreshes the label before
            // moving on to field next.
            si.form = result;
            value.text = si.form;

            del.Invoke(next);
        });
    }
}
