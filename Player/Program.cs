// The start: does the host's part of the phone and the engine — the paths, the prefab registry, the start
// scene, the frame loop — and delivers the user's taps, typing, notifications and camera reads, one
// command a line from standard input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Player
{
	static readonly Assembly app = typeof(AppLoader).Assembly;
	static Dictionary<FieldInfo, object> statics;

	public static void Main(string[] args) {
		Boot(args.Length > 0 ? args[0] : "data");
		string line;
		while (!Host.quitRequested && (line = Console.ReadLine()) != null) {
			if (line.Trim().Length > 0) {
				// As on the phone, a fault in a handler is logged and the app goes on.
				try {
					Console.Write(Run(line));
				} catch (TargetInvocationException e) {
					Debug.LogException(e.InnerException);
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}
		if (!Host.quitRequested)
			Run("quit");
	}

	static string root() {
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			if (Directory.Exists(Path.Combine(d.FullName, "Assets", "StreamingAssets")))
				return d.FullName;
		return Directory.GetCurrentDirectory();
	}

	/// <summary>
	/// Starts the app as the phone does: a fresh engine and app state, the data folder, the start scene,
	/// frames until the splash is gone. Tests may give another streaming-assets folder (their own catalogue).
	/// </summary>
	public static void Boot(string dataDir, string streamingAssets = null) {
		Host.Reset();
		resetStatics();
		UTNotifications.Manager.Reset();
		Directory.CreateDirectory(dataDir);
		Application.persistentDataPath = Path.GetFullPath(dataDir);
		Application.streamingAssetsPath = streamingAssets ?? Path.Combine(root(), "Assets", "StreamingAssets");
		Resources.resourcesPath = Path.Combine(root(), "Assets", "Resources");
		registerPrefabs();
		Resources.RegisterPrefab("Scene/AppLoader", typeof(AppLoader), c => {
			AppLoader al = (AppLoader)c;
			// The configs come before MainMenu, whose Start is the first to open Saves (and move an older version's reminders).
			al.prefabsForCreateFirst = new[] { "WinManager", "AnimationController", "Logger", "RemindConfig", "InfoPushesConfig", "MainMenu",
				"WebLoader", "ServerConnector", "Analitycs", "Advertisement" }.Select(p => prefab("Prefabs/" + p)).ToArray();
			al.prefabsForCreateLast = new[] { "Store", "QRCodeDecodeController" }.Select(p => prefab("Prefabs/" + p)).ToArray();
		});
		GameObject.Instantiate(prefab("Scene/AppLoader"));
		Host.Frame();
		// The phone gives focus as the app comes up; the app ignores it until loading ends.
		Host.SendFocus(true);
		for (int i = 0; i < 3000 && AppLoader.instance.splash != null; i++)
			Host.Frame();
		Host.Frames(30);
	}

	static GameObject prefab(string path) {
		return (GameObject)Resources.Load(path);
	}

	/// <summary>
	/// Each boot starts from the app's static state as the process began, as a new start of the app would.
	/// </summary>
	static void resetStatics() {
		const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		IEnumerable<FieldInfo> fields = app.GetTypes().Where(t => !t.ContainsGenericParameters)
			.SelectMany(t => t.GetFields(flags)).Where(f => !f.IsLiteral && !f.IsInitOnly);
		if (statics == null) {
			statics = new Dictionary<FieldInfo, object>();
			foreach (FieldInfo f in fields)
				statics[f] = copy(f.GetValue(null));
		}
		foreach (KeyValuePair<FieldInfo, object> s in statics)
			s.Key.SetValue(null, copy(s.Value));
	}

	static object copy(object value) {
		return value is ICollection && value.GetType().GetConstructor(Type.EmptyTypes) != null && value.GetType().IsGenericType
			? Activator.CreateInstance(value.GetType(), value) : value;
	}

	static void registerPrefabs() {
		foreach (string s in new[] { "WinManager", "AnimationController", "Logger", "MainMenu", "WebLoader", "ServerConnector", "Analitycs",
			"Advertisement", "RemindConfig", "InfoPushesConfig", "Store", "QRCodeDecodeController" })
			Resources.RegisterPrefab("Prefabs/" + s, type(s), setup);
		foreach (string s in new[] { "searchVarBtn:SearchVarBtn", "searchVarBtnDropDown:ListDropDownCell", "reminderListCell:ReminderCell",
			"profileListCell:ProfileCell", "CharacterBtn", "CommentCell", "reviewCell:ReviewCell", "storageListCell:StorageListCell",
			"favoritsListCell:FavoriteListCell", "searchListCell:SearchListCell", "NothingFound:NothingFoundCell", "PickerViewElement",
			"historyCell:HistoryCell", "MailBoxCell", "variant:VariantIem", "DrugListCellPref:DrugListCell", "TitleBar", "TherapyScenarioBtn" })
			register("Prefabs/elements/", s);
		foreach (string s in new[] { "TextPopup", "TwoBtnPopUp", "BtnPopup:BtnPopUp", "WarningPopUp:WarningPopup", "NoticePopup",
			"ForceUpdatePopup", "Keyboard:KeyboardPopup", "LoadSavePopup", "CommentSendPopup", "ReviewSendPopup", "RateDrugPopup",
			"raitemePopup:Raiteme", "MailPushPopup", "SubscriptionPopup", "VideoEndsPopup", "AnalogSearchPopup", "CostInfoPopup",
			"VariantsPopup", "ForVariantsPopup", "PickerVariantsPopup", "DatePickerPopup", "TimePickerPopup", "ReminderLengthPopup",
			"ReminderActions", "StorageActions", "StorageSortPopup", "StorageFilterPopup:StorageFilter", "AddDrugToStorage" })
			register("Prefabs/popup/", s);
		foreach (WinType w in Enum.GetValues(typeof(WinType))) {
			string name = w.ToString().Substring("WinType".Length);
			register("Prefabs/windows/", name + ":" + (name == "ReminderEditWin" ? "ReminderEdit" : name == "RemindersWin" ? "Reminders" : name));
		}
	}

	static void register(string dir, string entry) {
		string[] p = entry.Split(':');
		Resources.RegisterPrefab(dir + p[0], type(p[p.Length - 1]), setup);
	}

	static Type type(string name) {
		return app.GetType(name) ?? typeof(QRCodeDecodeController).Assembly.GetType(name) ?? typeof(Slider).Assembly.GetType("UnityEngine.UI." + name);
	}

	/// <summary>
	/// The array lengths and lists the prefabs hold: five stars, three sort choices, four form rows,
	/// three segment buttons, thirty day buttons, ages to 100, a full-screen window container and scroll views,
	/// the ten rows of the storage item editor (the receipt row last), the native input of three popups.
	/// </summary>
	static void setup(Component c) {
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
			if (f.FieldType.IsArray && f.Name == "starsImage")
				f.SetValue(c, new Image[5]);
			else if (f.FieldType == typeof(CheckBtns))
				fillList((CheckBtns)f.GetValue(c), 3);
			else if (f.GetValue(c) is ScrollRect sr)
				sr.viewport.sizeDelta = new Vector2(1080, 1920);
			else if (f.GetValue(c) is ReviewTab || f.GetValue(c) is FormsTab)
				setup((Component)f.GetValue(c));
		}
		if (c is ProfileEdit pe)
			pe.ageSlider.maxValue = 100;
		if (c is ReviewSendPopup || c is CommentSendPopup || c is LoadSavePopup)
			((InputField)c.GetType().GetField("inputField").GetValue(c)).gameObject.AddComponent<Mopsicus.Plugins.MobileInput.MobileInput>();
		if (c is Window)
			((Image)typeof(Window).GetField("image", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c)).rectTransform.sizeDelta = new Vector2(1080, 1920);
		if (c is WinManager wm) {
			wm.winContainer.anchorMin = new Vector2(0, 0);
			wm.winContainer.anchorMax = new Vector2(1, 1);
			wm.winContainer.sizeDelta = new Vector2(0, 0);
		}
		if (c is StorageSortPopup ssp)
			ssp.variantIems = new VariantIem[3];
		if (c is StorageFilter sf) {
			sf.formsLabel = new Text[4];
			sf.formPoint = new CheckBox[4];
		}
		if (c is ReminderLengthPopup rlp) {
			rlp.btnLabels = children<Text>(c, 30);
			rlp.btnImages = children<Image>(c, 30);
		}
		if (c is StorageItemWin siw)
			siw.elements = new[] { "Form", "Dosage", "Package", "Manufacturer", "Substance", "Cost", "Recidue", "PurchaseDate", "ShelfLife", "Reciept" }.Select(n => {
				GameObject go = new GameObject("StorageElem" + n);
				go.transform.SetParent(c.transform, false);
				StorageElement e = (StorageElement)go.AddComponent(type("StorageElem" + n));
				List<Text> t = children<Text>(e, 2);
				e.title = t[0];
				e.value = t[1];
				return e;
			}).ToList();
	}

	static void fillList(CheckBtns cb, int n) {
		if (cb == null)
			return;
		cb.button = children<Button>(cb, n);
		cb.button.ForEach(b => b.image = b.gameObject.AddComponent<Image>());
		cb.btnLabels = children<Text>(cb, n);
	}

	static List<T> children<T>(Component parent, int n) where T : Component {
		List<T> list = new List<T>();
		for (int i = 0; i < n; i++) {
			GameObject go = new GameObject(typeof(T).Name + i);
			go.transform.SetParent(parent.transform, false);
			list.Add(go.AddComponent<T>());
		}
		return list;
	}

	/// <summary>
	/// Runs one command and returns what it prints.
	/// </summary>
	public static string Run(string line) {
		string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string rest = w.Length > 1 ? line.Trim().Substring(w[0].Length).Trim() : "";
		string output = "";
		switch (w[0]) {
		case "tap":
			tap(w[1], w.Skip(2).ToArray());
			break;
		case "type":
			type(w[1], rest.Length > w[1].Length ? rest.Substring(w[1].Length).Trim() : "");
			break;
		case "frames":
			Host.Frames(int.Parse(w[1]));
			break;
		case "wait":
			Host.Wait(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture));
			break;
		case "screen":
			output = screen();
			break;
		case "notification":
			UTNotifications.Manager.Instance.DeliverTap(w.Length > 1 ? int.Parse(w[1]) : 0);
			break;
		case "push":
			bool tapIt = w.Length > 1 && w[1] == "tap";
			UTNotifications.Manager.Instance.DeliverPush(w.Skip(tapIt ? 2 : 1).Select(kv => kv.Split('=', 2))
				.ToDictionary(kv => kv[0], kv => kv.Length > 1 ? kv[1] : ""), tapIt);
			break;
		case "scan":
			QRCodeDecodeController.instance.Scan(rest);
			break;
		case "pause":
			Host.SendFocus(false);
			Host.SendPause(true);
			break;
		case "focus":
			Host.SendPause(false);
			Host.SendFocus(true);
			break;
		case "quit":
			Host.SendQuit();
			Host.quitRequested = true;
			return "";
		default:
			return "unknown command: " + w[0] + "\n";
		}
		Host.Frames(15);
		if (Host.quitRequested)
			Host.SendQuit();
		return output;
	}

	/// <summary>
	/// TYPE[#N]: the N-th live, active instance (from 0), else the one in the top window, else the first.
	/// </summary>
	public static Component find(string spec) {
		string[] p = spec.Split('#');
		Type t = type(p[0]) ?? throw new ArgumentException("no type " + p[0]);
		List<Component> all = Host.FindAll<Component>().Where(c => t.IsInstanceOfType(c) && c.gameObject.activeInHierarchy).ToList();
		if (p.Length > 1)
			return all[int.Parse(p[1])];
		GameObject top = WinManager.instance.getTopWindowGO();
		return all.FirstOrDefault(c => top != null && under(c.transform, top.transform)) ?? all.First();
	}

	static bool under(Transform t, Transform parent) {
		for (; t != null; t = t.parent)
			if (t == parent)
				return true;
		return false;
	}

	static void tap(string spec, string[] args) {
		int dot = spec.LastIndexOf('.');
		Component c = find(spec.Substring(0, dot));
		MethodInfo m = c.GetType().GetMethods().First(mi => mi.Name == spec.Substring(dot + 1) && mi.GetParameters().Length == args.Length);
		m.Invoke(c, m.GetParameters().Select((pi, i) => pi.ParameterType == typeof(Vector2) ? vector(args[i])
			: Convert.ChangeType(args[i], pi.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray());
	}

	/// <summary>
	/// A scroll position or drag point written "x,y".
	/// </summary>
	static Vector2 vector(string arg) {
		float[] xy = arg.Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		return new Vector2(xy[0], xy[1]);
	}

	static void type(string spec, string text) {
		int dot = spec.LastIndexOf('.');
		Component c = find(spec.Substring(0, dot));
		object field = c.GetType().GetField(spec.Substring(dot + 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(c);
		((InputField)field).text = text;
	}

	static string screen() {
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		GameObject top = WinManager.instance.getTopWindowGO();
		sb.Append("windows:");
		foreach (Window win in Host.FindAll<Window>().Where(x => x.transform.parent == WinManager.instance.winContainer))
			sb.Append(" " + win.GetType().Name + (win.gameObject == top ? "*" : ""));
		sb.Append("\n");
		foreach (Text text in Host.FindAll<Text>().Where(x => x.gameObject.activeInHierarchy && under(x.transform, top.transform) && x.text.Length > 0))
			sb.Append("  " + text.name + ": " + text.text.Replace("\n", " ") + "\n");
		return sb.ToString();
	}
}
