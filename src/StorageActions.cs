/*
 * Pops up the action sheet for one stored drug. push opens the prefab and binds the item, which
 * titles the popup with the drug name in upper case. Both buttons log a "StorageItem_managed"
 * analytics event before acting. Remove deletes the item by id and reactivates the window beneath,
 * and change reopens the item in its editor window.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class StorageActions : Popup {
    public Text titleLabel;
    public Text removeLabel;
    public Text changeLabel;

    private StorageItem si;

    public static StorageActions push (StorageItem _si)
    {
        StorageActions sa = WinManager.instance.PushWin("Prefabs/popup/StorageActions").GetComponent<StorageActions>();
        sa.setStorageItem(_si);

        return sa;
    }

    public override void Start()
    {
        base.Start();

        removeLabel.text = Localization.localize("str_remove");
        changeLabel.text = Localization.localize("str_change");

        // Set after base.Start runs, so it overrides whatever the base set.
        isAutoHide = false;
    }

    void setStorageItem(StorageItem _si)
    {
        si = _si;
        titleLabel.text = si.drugName.ToUpper();
    }

    public void removeClicked()
    {
        const string eventName = "StorageItem_managed";
        var param = new Dictionary<string, object>{
            { "manage_type", "remove" }
        };

        Analitycs.sendEvent(eventName, param);

        Saves.removeStorageItem(si.id);
        backClicked();
        // Runs after backClicked, so the window reactivated is the one on top once this popup is
        // dismissed.
        WinManager.instance.getTopWindowGO().GetComponent<Window>().active();
    }

    public void changeClicked()
    {
        const string eventName = "StorageItem_managed";
        var param = new Dictionary<string, object>{
            { "manage_type", "change" }
        };

        Analitycs.sendEvent(eventName, param);

        backClicked();
        StorageItemWin siw = WinManager.instance.PushWin(WinType.WinTypeStorageItemWin).GetComponent<StorageItemWin>();
        siw.setStorageItem(si, false);
    }
}
