/*
 * Shows and edits a stored drug's price. setInfo prints it with a "р" suffix, or leaves it blank
 * when zero or less. showEditPopup opens a numeric keyboard, parses the result back into si.cost,
 * and then hands the next field index to the owner's delegate.
 */
using UnityEngine;
using UnityEngine.UI;

public class StorageElemCost : StorageElement {
    public override void setInfo(StorageItem si, int number, int count, EventDelegateNumber del)
    {
        base.setInfo(si, number, count, del);

        title.text = Localization.localize("str_storage_cost");
        value.text = si.cost > 0 ? si.cost.ToString() + "р" : string.Empty;
    }

    public override void showEditPopup()
    {
        KeyboardPopup kp = KeyboardPopup.push();
        kp.title.text = title.text;
        kp.placeholder.text = string.Empty;

        // Prefilled with two decimals; for example, 12.5 becomes "12.50".
        kp.setCurText(si.cost > 0 ? si.cost.ToString("f2") : string.Empty);
        kp.setKeybourdType(KeyboardType.KeyboardTypeNumbers);
        kp.setCurrnetField(number, count);

        kp.setEndDel(delegate (int next, string result)
        {
            try
            {
                if (result.Length > 0)
                {
                    si.cost = (float)System.Convert.ToDouble(result);
                }
            }
            catch
            {
            }

            value.text = si.cost > 0 ? si.cost.ToString("f2") + "р" : string.Empty;

            del.Invoke(next);
        });
    }
}
