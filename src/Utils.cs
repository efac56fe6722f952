using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Utils
{
	private const string randomChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
	private static System.Random random = new System.Random();

	public static DateTime localTime() {
		return DateTime.Now;
	}

	/// <summary>
	/// Random int from min to max, both included.
	/// </summary>
	public static int RandomValue(int min, int max) {
		return random.Next(min, max + 1);
	}

	public static string getRandomStr(int len) {
		StringBuilder sb = new StringBuilder(len);
		for (int i = 0; i < len; i++)
			sb.Append(randomChars[random.Next(randomChars.Length)]);
		return sb.ToString();
	}

	/// <summary>
	/// Minutes after midnight as "H:MM".
	/// </summary>
	public static string minToHMStr(int minutes) {
		return (minutes / 60) + ":" + (minutes % 60).ToString("00");
	}

	public static bool IsDigitsOnly(string str) {
		foreach (char c in str) {
			if (c < '0' || c > '9')
				return false;
		}
		return true;
	}

	public static string pathToStreamingAssets() {
		return Application.streamingAssetsPath;
	}

	/// <summary>
	/// Height of the on-screen keyboard in screen pixels, 0 when it is hidden.
	/// </summary>
	public static float getKeyboardHeight() {
		return TouchScreenKeyboard.visible ? TouchScreenKeyboard.area.height : 0;
	}

	public static void setOpacity(float alpha, RectTransform rt) {
		setOpacity(alpha, (Transform)rt);
	}

	private static void setOpacity(float alpha, Transform t) {
		Graphic g = t.GetComponent<Graphic>();
		if (g != null) {
			Color c = g.color;
			c.a = alpha;
			g.color = c;
		}
		foreach (Transform child in t)
			setOpacity(alpha, child);
	}

	/// <summary>
	/// Compares dotted versions part by part; "" is older than any version.
	/// </summary>
	private static int compareVersions(string a, string b) {
		if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
			return (string.IsNullOrEmpty(a) ? 0 : 1) - (string.IsNullOrEmpty(b) ? 0 : 1);
		string[] pa = a.Split('.');
		string[] pb = b.Split('.');
		for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++) {
			int va = 0, vb = 0;
			if (i < pa.Length)
				int.TryParse(pa[i], out va);
			if (i < pb.Length)
				int.TryParse(pb[i], out vb);
			if (va != vb)
				return va.CompareTo(vb);
		}
		return 0;
	}

	/// <summary>
	/// The app version is at least the server's minimum.
	/// </summary>
	public static bool isRightVersion(string minVersion) {
		return compareVersions(Application.version, minVersion) >= 0;
	}

	/// <summary>
	/// The copy saved under this version is current for the app version.
	/// </summary>
	public static bool isVersionGreat(string savedVersion) {
		return compareVersions(savedVersion, Application.version) >= 0;
	}

	/// <summary>
	/// Version a is newer than version b.
	/// </summary>
	public static bool isGreatVersion(string a, string b) {
		return compareVersions(a, b) > 0;
	}

	private static string toHex(byte[] bytes) {
		StringBuilder sb = new StringBuilder(bytes.Length * 2);
		foreach (byte b in bytes)
			sb.Append(b.ToString("x2"));
		return sb.ToString();
	}

	public static string CalculateHMACSHA256Hash(string data, string key) {
		using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
			return toHex(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
	}

	public static string CalculateMD5Hash(string input) {
		using (MD5 md5 = MD5.Create())
			return toHex(md5.ComputeHash(Encoding.UTF8.GetBytes(input)));
	}

	/// <summary>
	/// A random 16 character IV, sent beside the data.
	/// </summary>
	public static string GenerateKeyIV() {
		return getRandomStr(16);
	}

	/// <summary>
	/// AES-256-CBC of the text; the key is the SHA-256 of the base64 key's bytes, so a key of any
	/// length is a valid AES key. Returns the cipher text in base64.
	/// </summary>
	public static string EncryptString(string plainText, string keyBase64, string iv) {
		using (Aes aes = Aes.Create()) {
			aes.Key = SHA256.HashData(Convert.FromBase64String(keyBase64));
			aes.IV = Encoding.ASCII.GetBytes(iv);
			byte[] plain = Encoding.UTF8.GetBytes(plainText);
			return Convert.ToBase64String(aes.EncryptCbc(plain, aes.IV, PaddingMode.PKCS7));
		}
	}

	public static DateTime ConvertFromUnixTimestamp(this double seconds) {
		return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
	}
}
