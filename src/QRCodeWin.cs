/*
 * Opens a camera scanner window once camera permission is granted and passes the decoded text to a
 * delegate. push stores its callback in a static field and runs _push on WinManager's coroutine
 * host. If permission is already granted, or once it is allowed, OnAllow pushes the window and
 * gives it to that callback. Start attaches to the shared decoder and starts it. A finished scan
 * closes the window, which stops the decoder, and then hands the text to the delegate set by
 * setQREventDelegate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public delegate void QRDelegate(string _data);
public delegate void QRCodeWinCreateDel(QRCodeWin w);

public class QRCodeWin : Window {

    public Text info;

    [Space(10)]
    public Image tr;
    public Image tl;
    public Image br;
    public Image bl;

    private QRDelegate del;

    /// <summary>
    /// This is static, so a second push made before the first is allowed replaces the callback that
    /// OnAllow will use.
    /// </summary>
    private static QRCodeWinCreateDel successDel;

    //------ permissions
    public static void push(QRCodeWinCreateDel successDel) {
        WinManager.instance.StartCoroutine(_push(successDel));
    }
    
    private static IEnumerator _push(QRCodeWinCreateDel _successDel) {
        successDel = _successDel;

        if(IsPermitted()) {
            OnAllow();
        } else {
            RequestPermission();
        }

        // All of the work happens before this single yield.
        yield return null;
    }

    public static bool IsPermitted() {
        return UniAndroidPermission.IsPermitted(AndroidPermission.CAMERA);
    }

    public static void RequestPermission() {
        UniAndroidPermission.RequestPermission(AndroidPermission.CAMERA, OnAllow, OnDeny, OnDenyAndNeverAskAgain);
    }

    private static void OnAllow() {
        successDel(WinManager.instance.PushWin(WinType.WinTypeQRCodeWin).GetComponent<QRCodeWin>());
    }

    private static void OnDeny() {
        WarningPopup.push().setText(Localization.localize("str_need_access_to_camera"), true);
    }

    private static void OnDenyAndNeverAskAgain() {
        WarningPopup.push().setText(Localization.localize("str_need_access_to_camera"), true);
    }

    //-----------------

    protected override void createTitleBar() {
    }

    public override void Start() {
        base.Start();
        Debug.Log("QRCodeWin Start 1");
        // The corner markers start at 30% opacity and become fully opaque when a scan succeeds.
        tr.color = new Color(1f, 1f, 1f, 0.3f);
        tl.color = new Color(1f, 1f, 1f, 0.3f);
        br.color = new Color(1f, 1f, 1f, 0.3f);
        bl.color = new Color(1f, 1f, 1f, 0.3f);

        if(QRCodeDecodeController.instance != null) {
            Debug.Log("QRCodeWin Start 2");
            QRCodeDecodeController.instance.needDecode = true;
            QRCodeDecodeController.instance.clearListners();
            QRCodeDecodeController.instance.onQRScanFinished += qrScanFinished;
            Debug.Log("QRCodeWin set onQRScanFinished");
            // If the decoder throws on start, the camera-access warning is shown and the window
            // stays open.
            try {
                QRCodeDecodeController.instance.StartWork();
            } catch {
                WarningPopup.push().setText(Localization.localize("str_need_access_to_camera"), true);
            }
        }
        Debug.Log("QRCodeWin Start 3");
    }

    public void setBarMode() {
        info.text = Localization.localize("str_bar_reciept_info");
    }

    public void setQrMode() {
        info.text = Localization.localize("str_qr_reciept_info");
    }

    public void setQREventDelegate(QRDelegate _del) {
        del = _del;
    }

    private void qrScanFinished(string dataText) {
        Debug.Log("QRCodeWin::qrScanFinished " + dataText);
        tr.color = new Color(1f, 1f, 1f, 1f);
        tl.color = new Color(1f, 1f, 1f, 1f);
        br.color = new Color(1f, 1f, 1f, 1f);
        bl.color = new Color(1f, 1f, 1f, 1f);

        // The window is closed first, which stops the decoder, and only then is the delegate given
        // the text; del must have been set, or invoking it throws NullReferenceException.
        backClicked();
        del(dataText);
    }

    public override void backClicked() {
        if(QRCodeDecodeController.instance != null) {
            QRCodeDecodeController.instance.StopWork();
        }
        base.backClicked();
    }
}
