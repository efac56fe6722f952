/*
 * Camera capture window opened only after the Android camera permission is granted. push starts a
 * coroutine that stores the success delegate and then either opens the window at once or requests
 * the permission. When access is allowed, the pushed window is handed to that delegate; a denial
 * shows a warning popup. Start starts the QR decoder's camera. photoClicked hands the current
 * frame's pixels and size to the delegate set by setDel, then closes the window, and closing stops
 * the camera.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public delegate void PhotoDelegate(Color[] pixels, int w, int h);
public delegate void QPhotoWinCreateDel(PhotoWin w);

public class PhotoWin : Window
{
    public Text info;
    private Color[] pixels;

	private PhotoDelegate del;

    /// <summary>
    /// Static because the permission callbacks are static and take no arguments. A second push
    /// before the user answers replaces it.
    /// </summary>
    private static QPhotoWinCreateDel successDel;

    public static void push(QPhotoWinCreateDel successDel)
    {
        WinManager.instance.StartCoroutine(_push(successDel));
    }

    private static IEnumerator _push(QPhotoWinCreateDel _successDel)
    {
        successDel = _successDel;
        if(IsPermitted())
        {
            OnAllow();
        }
        else
        {
            RequestPermission();
        }
        // All the work happens before the first yield; the coroutine only ends here.
        yield return null;
    }

    public static bool IsPermitted()
    {
        return UniAndroidPermission.IsPermitted(AndroidPermission.CAMERA);
    }

    public static void RequestPermission()
    {
        UniAndroidPermission.RequestPermission(AndroidPermission.CAMERA, OnAllow, OnDeny, OnDenyAndNeverAskAgain);
    }

    static void OnAllow()
    {
        successDel(WinManager.instance.PushWin(WinType.WinTypePhotoWin).GetComponent<PhotoWin>());
    }

    static void OnDeny()
    {
        WarningPopup.push().setText(Localization.localize("str_need_access_to_camera"), true);
    }

    static void OnDenyAndNeverAskAgain()
    {
        WarningPopup.push().setText(Localization.localize("str_need_access_to_camera"), true);
    }

    /// <summary>
    /// Empty override, so this window has no title bar.
    /// </summary>
    protected override void createTitleBar()
	{

	}

	public override void Start()
	{
        base.Start();
        info.text = Localization.localize("str_photo_reciept_info");
        if(QRCodeDecodeController.instance != null)
        {
            QRCodeDecodeController.instance.needDecode = false;
            // If starting the camera throws, a camera-access warning is shown instead of the
            // exception propagating.
            try
            {
                QRCodeDecodeController.instance.StartWork();
            }
            catch
            {
                WarningPopup.push().setText(Localization.localize("str_need_access_to_camera"), true);
            }
            
        }
	}

	public void setDel(PhotoDelegate _del)
	{
		del = _del;
	}

	public void photoClicked()
	{
        // setDel must have been called before the photo button is pressed.
        del(QRCodeDecodeController.instance.getColors(), QRCodeDecodeController.instance.getW(),
            QRCodeDecodeController.instance.getH());

        // Goes through the override below, which stops the camera before the window closes.
        backClicked(); 
	}

    public override void backClicked()
    {
        if (QRCodeDecodeController.instance != null)
        {
            QRCodeDecodeController.instance.StopWork();
        }
        base.backClicked();
    }
}
