// Stand-in for Unity's asset side: Resources (files and a prefab registry), prefab instancing of serialized references, PlayerPrefs, TextAsset, Sprite, Texture2D.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine {
	public static class Resources {
		public static string resourcesPath = "Assets/Resources";
		static readonly Dictionary<string, (Type type, Action<Component> setup)> registry = new Dictionary<string, (Type, Action<Component>)>();
		static readonly Dictionary<string, GameObject> templates = new Dictionary<string, GameObject>();
		static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".md" };

		public static void RegisterPrefab(string path, Type componentType, Action<Component> setup = null) {
			registry[path] = (componentType, setup);
			templates.Remove(path);
		}

		/// <summary>
		/// Unity's Resources.Load also returns textures, sprites, audio and other assets from the
		/// Resources folder; this stub returns only a registered prefab template or a TextAsset for
		/// one of the listed text extensions, and null for anything else, such as an image file.
		/// </summary>
		public static Object Load(string path) {
			if (registry.TryGetValue(path, out var entry)) {
				if (!templates.TryGetValue(path, out GameObject t)) {
					t = new GameObject(Path.GetFileName(path), false);
					t.AddComponent(entry.type);
					t.m_PrefabType = entry.type;
					t.m_PrefabSetup = entry.setup;
					templates[path] = t;
				}
				return t;
			}
			string dir = Path.Combine(resourcesPath, Path.GetDirectoryName(path) ?? "");
			if (Directory.Exists(dir))
				foreach (string ext in textExtensions) {
					string file = Path.Combine(dir, Path.GetFileName(path) + ext);
					if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
				}
			return null;
		}

		internal static void ResetState() {
			registry.Clear();
			templates.Clear();
		}
	}

	internal static class Prefabs {
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static bool IsReference(Type t) => (typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject)) && !t.IsAbstract
			&& t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);

		static IEnumerable<FieldInfo> Serialized(Type type) {
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) yield return f;
		}

		// Fills null serialized fields as the prefab's own children and values would.
		internal static void Fill(Component c, HashSet<Type> path) {
			foreach (FieldInfo f in Serialized(c.GetType())) {
				Type ft = f.FieldType;
				if (f.GetValue(c) != null) continue;
				if (IsReference(ft)) {
					if (!path.Contains(ft)) f.SetValue(c, MakeChild(c.m_GameObject, ft, f.Name, path));
				} else if (ft == typeof(string)) f.SetValue(c, "");
				else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
				else if (ft.IsClass && !ft.IsAbstract && !ft.IsGenericType && ft.IsDefined(typeof(SerializableAttribute), false)
					&& ft.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
					&& ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(ft));
			}
		}

		// Fills the null elements of reference arrays that a prefab setup sized.
		internal static void FillArrays(Component c) {
			HashSet<Type> path = new HashSet<Type> { c.GetType() };
			foreach (FieldInfo f in Serialized(c.GetType())) {
				if (!f.FieldType.IsArray || !IsReference(f.FieldType.GetElementType()) || path.Contains(f.FieldType.GetElementType())) continue;
				if (!(f.GetValue(c) is Array a)) continue;
				for (int i = 0; i < a.Length; i++)
					if (a.GetValue(i) == null) a.SetValue(MakeChild(c.m_GameObject, f.FieldType.GetElementType(), f.Name + "_" + i, path), i);
			}
		}

		static object MakeChild(GameObject parent, Type type, string name, HashSet<Type> path) {
			GameObject go = new GameObject(name, false);
			go.transform.SetParent(parent.transform, false);
			if (type == typeof(GameObject)) return go;
			if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
			Component c = go.AddComponent(type);
			HashSet<Type> sub = new HashSet<Type>(path) { type };
			Fill(c, sub);
			return c;
		}
	}

	public static class PlayerPrefs {
		static Dictionary<string, object> prefs;
		static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Dictionary<string, object> Prefs {
			get {
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, object>();
				if (!System.IO.File.Exists(File)) return prefs;
				try {
					using JsonDocument doc = JsonDocument.Parse(System.IO.File.ReadAllText(File));
					foreach (JsonProperty p in doc.RootElement.EnumerateObject()) {
						if (p.Value.ValueKind == JsonValueKind.String) prefs[p.Name] = p.Value.GetString();
						else if (p.Value.TryGetInt32(out int i)) prefs[p.Name] = i;
						else prefs[p.Name] = p.Value.GetSingle();
					}
				} catch (Exception e) { Debug.LogError("PlayerPrefs::load " + e.Message); }
				return prefs;
			}
		}

		public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue) => Prefs.TryGetValue(key, out object v) ? v is float f ? f : v is int i ? i : defaultValue : defaultValue;
		public static void SetString(string key, string value) { Prefs[key] = value ?? ""; }
		public static void SetInt(string key, int value) { Prefs[key] = value; }
		public static void SetFloat(string key, float value) { Prefs[key] = value; }

		/// <summary>
		/// Unity also writes PlayerPrefs to its platform store on its own when the application
		/// quits; this stub persists them only when Save is called, to a JSON file under
		/// persistentDataPath.
		/// </summary>
		public static void Save() {
			Directory.CreateDirectory(Application.persistentDataPath);
			System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Prefs));
		}

		internal static void ResetState() { prefs = null; }
	}

	public class TextAsset : Object {
		readonly byte[] m_Bytes;
		public TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text); }
		public byte[] bytes => m_Bytes;
		public string text => new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true).ReadToEnd();
		public override string ToString() => text;
	}

	public class Sprite : Object {
		internal static readonly Sprite blank = Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, m_Name = texture?.name ?? "" };
	}

	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture {
		Color[] m_Pixels;
		byte[] m_Encoded;

		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}

		public void SetPixels(Color[] colors) {
			if (colors == null || colors.Length != width * height) throw new ArgumentException("Texture2D::SetPixels array size does not match the texture");
			m_Pixels = (Color[])colors.Clone();
			m_Encoded = null;
		}

		/// <summary>
		/// Empty in this stub; in Unity, Apply uploads the pixel changes to the graphics card.
		/// </summary>
		public void Apply() { }

		/// <summary>
		/// Unity decodes the image into pixels; this stub reads only the width and height from the
		/// PNG or JPEG header and keeps the raw bytes, so no pixel content is available.
		/// </summary>
		public bool LoadImage(byte[] data) {
			if (data == null || data.Length < 24) return false;
			int w = 0, h = 0;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') {
				w = BigEndian(data, 16);
				h = BigEndian(data, 20);
			} else if (data[0] == 0xFF && data[1] == 0xD8) {
				for (int i = 2; i + 9 < data.Length;) {
					if (data[i] != 0xFF) return false;
					byte m = data[i + 1];
					if (m == 0xFF) { i++; continue; }
					int len = (data[i + 2] << 8) | data[i + 3];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) {
						h = (data[i + 5] << 8) | data[i + 6];
						w = (data[i + 7] << 8) | data[i + 8];
						break;
					}
					i += 2 + len;
				}
			}
			if (w <= 0 || h <= 0) return false;
			width = w;
			height = h;
			m_Pixels = null;
			m_Encoded = data;
			return true;
		}

		static int BigEndian(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];

		/// <summary>
		/// Unlike Unity, which encodes the texture's current pixels, this stub returns loaded PNG
		/// bytes unchanged and writes white pixels where none were set, including for a texture
		/// loaded from a JPEG.
		/// </summary>
		public byte[] EncodeToPNG() {
			if (m_Pixels == null && m_Encoded != null && m_Encoded[0] == 0x89) return m_Encoded;
			MemoryStream raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--) {
				raw.WriteByte(0);
				for (int x = 0; x < width; x++) {
					Color c = m_Pixels != null ? m_Pixels[y * width + x] : Color.white;
					raw.WriteByte(Byte(c.r)); raw.WriteByte(Byte(c.g)); raw.WriteByte(Byte(c.b)); raw.WriteByte(Byte(c.a));
				}
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
			byte[] ihdr = new byte[13];
			PutBigEndian(ihdr, 0, width);
			PutBigEndian(ihdr, 4, height);
			ihdr[8] = 8;
			ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", Array.Empty<byte>());
			return png.ToArray();
		}

		static byte Byte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255);
		static void PutBigEndian(byte[] d, int o, int v) { d[o] = (byte)(v >> 24); d[o + 1] = (byte)(v >> 16); d[o + 2] = (byte)(v >> 8); d[o + 3] = (byte)v; }

		static void Chunk(Stream s, string type, byte[] data) {
			byte[] head = new byte[8];
			PutBigEndian(head, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			s.Write(head);
			s.Write(data);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++) {
				crc ^= i < 8 ? head[i] : data[i - 8];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			byte[] tail = new byte[4];
			PutBigEndian(tail, 0, (int)~crc);
			s.Write(tail);
		}
	}
}
