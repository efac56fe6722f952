using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps the window stack, hosts the app's global coroutines, caches sprites and gives the colours.
/// </summary>
public class WinManager : MonoBehaviour
{
	public static WinManager instance;

	public RectTransform winContainer;
	public Vector2 canvasSize = new Vector2(1080, 1920);
	public Vector2 canvasScale { get { return new Vector2(Screen.width / canvasSize.x, Screen.height / canvasSize.y); } }

	private List<Window> windows = new List<Window>();
	private static Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
	private static HashSet<int> drugImgsLoading = new HashSet<int>();

	void Awake() {
		instance = this;
		sprites.Clear();
		drugImgsLoading.Clear();
	}

	/// <summary>
	/// Opens SearchPage as the bottom window.
	/// </summary>
	public Coroutine StartSession() {
		return StartCoroutine(startSession());
	}

	private IEnumerator startSession() {
		PushWin(WinType.WinTypeSearchPage);
		yield return null;
	}

	public GameObject PushWin(WinType type) {
		return PushWin("Prefabs/windows/" + type.ToString().Substring("WinType".Length));
	}

	/// <summary>
	/// Puts a new window on the stack and returns it before its Start runs, so the caller can set
	/// it up first.
	/// </summary>
	public GameObject PushWin(string prefabPath) {
		Debug.Log("WinManager::PushWin " + prefabPath);
		GameObject go = GameObject.Instantiate(Resources.Load(prefabPath) as GameObject);
		go.transform.SetParent(winContainer, false);
		Window w = go.GetComponent<Window>();
		Window prev = getTopWindow();
		windows.Add(w);
		if (prev != null)
			prev.disactive();
		w.willAppear();
		return go;
	}

	/// <summary>
	/// Called when a window has slid in: the one below is hidden unless the new one lets it show.
	/// </summary>
	public void windowAppeared(Window w) {
		int index = windows.IndexOf(w);
		if (index > 0 && !w.isTranspirent)
			windows[index - 1].gameObject.SetActive(false);
	}

	public void PullWin() {
		Window top = getTopWindow();
		if (top != null)
			PullWin(top);
	}

	/// <summary>
	/// Takes the window off the stack at once and slides it out; a new top window that was hidden
	/// under it is shown and activated again.
	/// </summary>
	public void PullWin(Window w) {
		int index = windows.IndexOf(w);
		if (index < 0)
			return;
		Debug.Log("WinManager::PullWin " + w.name);
		bool wasTop = index == windows.Count - 1;
		windows.RemoveAt(index);
		w.willDisappear();
		w.disappear();
		Window top = getTopWindow();
		if (wasTop && top != null) {
			if (!top.gameObject.activeSelf) {
				top.gameObject.SetActive(true);
				top.willAppear();
				top.active();
			}
		}
	}

	public void pullAllButBottom() {
		while (windows.Count > 1)
			PullWin();
	}

	public Window getTopWindow() {
		return windows.Count > 0 ? windows[windows.Count - 1] : null;
	}

	public GameObject getTopWindowGO() {
		Window top = getTopWindow();
		return top != null ? top.gameObject : null;
	}

	public void sendSignalToTopWin(string signal) {
		Window top = getTopWindow();
		if (top != null)
			top.processSignal(signal);
	}

	/// <summary>
	/// The phone's back key goes to the top window.
	/// </summary>
	public void esqapeClicked() {
		Window top = getTopWindow();
		if (top != null)
			top.esqapeClicked();
	}

	public void tryToQuit() {
		TwoBtnPopUp.push(Localization.localize("str_attention"), Localization.localize("str_quit_question"),
			Localization.localize("str_no"), Localization.localize("str_ok"), null, () => {
				Application.Quit();
			});
	}

	public Sprite getSprite(string name, string fallback) {
		if (!sprites.ContainsKey(name)) {
			Sprite sp = Resources.Load("Sprites/" + name) as Sprite;
			if (sp == null)
				return name == fallback ? blankSprite() : getSprite(fallback, fallback);
			sprites.Add(name, sp);
		}
		return sprites[name];
	}

	private Sprite blankSprite() {
		if (!sprites.ContainsKey("")) {
			Texture2D tex = new Texture2D(1, 1);
			sprites.Add("", Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f)));
		}
		return sprites[""];
	}

	public void removeSprite(string name) {
		sprites.Remove(name);
	}

	/// <summary>
	/// The drug's photo, or null while it is loading; the top window gets "drug_img_loaded" when it
	/// arrives.
	/// </summary>
	public static Sprite createDrugImgSprite(int drugId) {
		string name = "drugIcon_" + drugId;
		if (sprites.ContainsKey(name))
			return sprites[name];
		if (drugImgsLoading.Add(drugId))
			instance.StartCoroutine(loadDrugImg(drugId, name));
		return null;
	}

	private static IEnumerator loadDrugImg(int drugId, string name) {
		WWW www = new WWW(Utils.pathToStreamingAssets() + "/drugImgs/" + drugId + ".jpg");
		yield return www;
		drugImgsLoading.Remove(drugId);
		Sprite sp = spriteFromBytes(string.IsNullOrEmpty(www.error) ? www.bytes : null);
		if (sp != null) {
			sprites[name] = sp;
			instance.sendSignalToTopWin("drug_img_loaded");
		} else {
			Debug.Log("WinManager::loadDrugImg no photo for drug " + drugId);
		}
	}

	private static Sprite spriteFromBytes(byte[] bytes) {
		Texture2D tex = new Texture2D(2, 2);
		if (bytes == null || !tex.LoadImage(bytes))
			return null;
		return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
	}

	public static Sprite getSpriteFromPath(string name, string path) {
		if (!sprites.ContainsKey(name)) {
			Sprite sp = spriteFromBytes(File.Exists(path) ? File.ReadAllBytes(path) : null);
			if (sp == null)
				return null;
			sprites.Add(name, sp);
		}
		return sprites[name];
	}

	/// <summary>
	/// The same for a file in streaming assets, which some platforms only reach through WWW.
	/// </summary>
	public static Sprite getSpriteFromPathStreamingPath(string name, string path) {
		if (!sprites.ContainsKey(name)) {
			WWW www = new WWW(path);
			while (!www.isDone) {}
			Sprite sp = spriteFromBytes(string.IsNullOrEmpty(www.error) ? www.bytes : null);
			if (sp == null)
				return null;
			sprites.Add(name, sp);
		}
		return sprites[name];
	}

	public static Color getBlueColor() {
		return new Color(0.270f, 0.712f, 0.935f);
	}

	public static Color getRedColor() {
		return new Color(0.918f, 0.294f, 0.294f);
	}

	public static Color getGreenColor() {
		return new Color(0.396f, 0.773f, 0.325f);
	}

	private static string toHex(Color c) {
		return ((int)(c.r * 255)).ToString("X2") + ((int)(c.g * 255)).ToString("X2") + ((int)(c.b * 255)).ToString("X2");
	}

	public static string getBlueColorHex() {
		return toHex(getBlueColor());
	}

	public static string getRedColorHex() {
		return toHex(getRedColor());
	}
}
