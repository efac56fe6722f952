/*
 * Base class for one editable row of a stored drug. setInfo records the item, the row's index, the
 * row count and the delegate for moving on; clicked opens the subclass's editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class StorageElement : MonoBehaviour {
    public Text title;
    public Text value;

    protected int number;
    protected int count;

    protected StorageItem si;
    protected EventDelegateNumber del;

    public virtual void setInfo(StorageItem _si,int _number, int _count, EventDelegateNumber _del)
    {
        number = _number;
        count = _count;

        si = _si;
        del = _del;
    }

    public virtual void clicked()
    {
        showEditPopup();
    }

    public virtual void showEditPopup()
    {

    }
}
