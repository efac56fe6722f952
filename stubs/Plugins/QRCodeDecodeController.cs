// Stand-in for the QR code scanner plug-in's QRCodeDecodeController (camera preview and QR decoding). The camera gives a
// blank grey frame; the host (the Player, as the phone's camera) hands over a read code through Scan.
using System;
using UnityEngine;

public class QRCodeDecodeController : MonoBehaviour {
	public static QRCodeDecodeController instance;

	public bool needDecode;
	public event Action<string> onQRScanFinished;
	public bool isWorking { get; private set; }

	private const int width = 640;
	private const int height = 480;

	void Awake() {
		instance = this;
	}

	// The camera cannot start without the permission.
	public void StartWork() {
		if (!UniAndroidPermission.IsPermitted(AndroidPermission.CAMERA)) throw new InvalidOperationException("QRCodeDecodeController::StartWork camera not permitted");
		Debug.Log("QRCodeDecodeController::StartWork needDecode=" + needDecode);
		isWorking = true;
	}

	public void StopWork() {
		Debug.Log("QRCodeDecodeController::StopWork");
		isWorking = false;
	}

	public void clearListners() {
		onQRScanFinished = null;
	}

	public Color[] getColors() {
		Color[] colors = new Color[width * height];
		for (int i = 0; i < colors.Length; i++) colors[i] = new Color(0.5f, 0.5f, 0.5f, 1f);
		return colors;
	}

	public int getW() {
		return width;
	}

	public int getH() {
		return height;
	}

	// Host: the camera reads code. Decoded only while working with needDecode set; returns whether it was.
	public bool Scan(string code) {
		if (!isWorking || !needDecode) {
			Debug.Log("QRCodeDecodeController::Scan ignored (working=" + isWorking + ", needDecode=" + needDecode + ")");
			return false;
		}
		Debug.Log("QRCodeDecodeController::Scan " + code);
		onQRScanFinished?.Invoke(code);
		return true;
	}
}
