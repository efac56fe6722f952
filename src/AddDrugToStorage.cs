/*
 * Offers four ways to add a drug to storage. Each button handler first calls backClicked, then
 * logs an "add_drug_to_storage" analytics event tagged with its type, then opens the next window.
 * The QR and bar code paths push a scanner window and configure it in a callback. The scanned
 * string is handed to a newly pushed StorageItemWin. The manual and database paths push the
 * storage item window directly with nothing prefilled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class AddDrugToStorage : Popup
{
	public Text titleLabel;
	public Text qrCodeLabel;


	public Text barCodeLabel;
	public Text manualLabel;
	public Text fromDatabaseLabel;


	/// <summary>
	/// Builds the popup from its prefab through the window manager and returns the component, so a
	/// caller can use it right away.
	/// </summary>
	public static AddDrugToStorage push()
	{
		return WinManager.instance.PushWin ("Prefabs/popup/AddDrugToStorage").GetComponent<AddDrugToStorage> ();
	}
	public override void Start()
	{
		base.Start ();
		titleLabel.text = Localization.localize ("str_add_drug_to_storage").ToUpper();

		qrCodeLabel.text = Localization.localize ("str_qr_code");
		barCodeLabel.text = Localization.localize ("str_bar_code");
		manualLabel.text = Localization.localize ("str_manual");
		fromDatabaseLabel.text = Localization.localize ("str_find_in_database");


		isAutoHide = false;
	}

	public void qrCodeClicked()
	{
		// backClicked runs before anything else, so this popup is dismissed before the scanner
		// window is pushed.
		backClicked ();
		Analitycs.sendEvent ("add_drug_to_storage", new Dictionary<string, object> () { { "type", "qr_code" } });
		// The callback gets the pushed scanner window, registers the result handler and then
		// switches it to QR mode. Every result pushes a fresh StorageItemWin and passes the string
		// to it through setQrCode.
		QRCodeWin.push (delegate (QRCodeWin qrWin) {
			qrWin.setQREventDelegate (delegate(string res) {
				StorageItemWin siw = WinManager.instance.PushWin(WinType.WinTypeStorageItemWin).GetComponent<StorageItemWin>();
				siw.setQrCode(res);	
			});
			qrWin.setQrMode();
			});
	}
	public void barCodeClicked()
	{
		backClicked ();
		Analitycs.sendEvent ("add_drug_to_storage", new Dictionary<string, object> () { { "type", "bar_code" } });
		// Same flow as qrCodeClicked, but the scanner is put in bar mode; the result still goes
		// through setQrCode.
		QRCodeWin.push (delegate (QRCodeWin qrWin) {
			qrWin.setQREventDelegate (delegate(string res) {
				StorageItemWin siw = WinManager.instance.PushWin(WinType.WinTypeStorageItemWin).GetComponent<StorageItemWin>();
				siw.setQrCode(res);	
			});
			qrWin.setBarMode();
		});
	}
	public void manualClicked()
	{
		backClicked();
		Analitycs.sendEvent ("add_drug_to_storage", new Dictionary<string, object> () { { "type", "manual" } });
		// Opens an empty storage item window.
		WinManager.instance.PushWin(WinType.WinTypeStorageItemWin);
	}
	public void fromDatabaseClicked()
	{
		backClicked();
		Analitycs.sendEvent ("add_drug_to_storage", new Dictionary<string, object> () { { "type", "fromDatabase" } });
		// Pushes the same window as manualClicked; only the analytics type differs.
		WinManager.instance.PushWin(WinType.WinTypeStorageItemWin);
	}
}
