/*
 * Shows and edits how many units of a stored drug remain. The count is shown followed by " шт.",
 * or blank when zero or less. The numeric keyboard's result is parsed back into si.residue.
 */
using UnityEngine;
using UnityEngine.UI;

public class StorageElemRecidue : StorageElement {
    public override void setInfo(StorageItem si, int number, int count, EventDelegateNumber del)
    {
        base.setInfo(si, number, count, del);

        title.text = Localization.localize("str_storage_recidue");
        value.text = si.residue > 0 ? si.residue.ToString() + " шт." : string.Empty; 
    }

    public override void showEditPopup()
    {
        KeyboardPopup kp = KeyboardPopup.push();
        kp.title.text = title.text;
        kp.placeholder.text = string.Empty;

        kp.setCurText(si.residue > 0 ? si.residue.ToString() : string.Empty);
        kp.setKeybourdType(KeyboardType.KeyboardTypeNumbers);
        kp.setCurrnetField(number, count);

        kp.setEndDel(delegate (int next, string result)
        {
            try
            {
                // Empty input, or text that Convert.ToInt32 rejects such as "2.5", leaves the old
                // count in place.
                if (result.Length > 0)
                {
                    si.residue = System.Convert.ToInt32(result);
                }
            }
            catch
            {
            }

            value.text = si.residue > 0 ? si.residue.ToString() + " шт." : string.Empty;

            del.Invoke(next);
        });
    }
}
