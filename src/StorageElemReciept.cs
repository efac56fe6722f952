/*
 * Lets a stored drug carry a photo of its receipt, saved as a PNG under the app's persistent data
 * path in "recipts". Clicking shows the saved photo when its file exists. Otherwise, once the drug
 * name and purchase date are filled in, it opens the photo window and writes whatever picture
 * comes back. The value label is always blank.
 */
using UnityEngine;
using UnityEngine.UI;

public class StorageElemReciept : StorageElement {
    public override void setInfo(StorageItem si, int number, int count, EventDelegateNumber del)
    {
        base.setInfo(si, number, count, del);

        title.text = Localization.localize("str_storage_reciept");
        value.text = string.Empty;
    }

    public override void showEditPopup()
    {
        string folder = Application.persistentDataPath + "/recipts/";
        // A stored name whose file no longer exists is handled as no receipt at all.
        if (si.recieptName.Length == 0 || !System.IO.File.Exists(folder + si.recieptName))
        {
            if (si.drugName.Length == 0 || si.boughtTime.Year < 2017)
            {
                WarningPopup pop = WarningPopup.push();
                pop.setText(Localization.localize("str_you_mast_input_drug_name_and_purchase_date"), true);
            }
            else
            {
                // Cleared before the photo window opens, so if no picture is delivered the item is
                // left without a receipt.
                si.recieptName = string.Empty;
                PhotoWin.push(delegate(PhotoWin pw)
                {
                    pw.setDel(delegate(Color[] pixels, int w, int h)
                        {
                            // The texture is built from the raw pixels only to encode the PNG, and
                            // is destroyed right after writing.
                            Texture2D tex = new Texture2D(w, h);
                            tex.SetPixels(pixels);
                            tex.Apply();

                            System.IO.Directory.CreateDirectory(folder);

                            // Example: drug "Aspirin" bought 5 Mar 2018 gives
                            // "Aspirin_18-03-05.png"; a second receipt for the same drug and day
                            // overwrites it. Characters not allowed in a file name, such as '/',
                            // become '_'.
                            string name = string.Join("_", si.drugName.Split(System.IO.Path.GetInvalidFileNameChars())) + "_" + si.boughtTime.ToString("yy-MM-dd") + ".png";
                            System.IO.File.WriteAllBytes(folder + name, tex.EncodeToPNG());
                            Destroy(tex);

                            si.recieptName = name;
                        });
                });
            }
        }
        else
        {
            WinManager.instance.PushWin(WinType.WinTypeViewPhoto).GetComponent<ViewPhoto> ().setPath(folder + si.recieptName);
        }
    }
}
