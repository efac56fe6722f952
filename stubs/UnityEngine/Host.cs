// Stand-in for the Unity player loop: messages, frames on a virtual clock, coroutines, Invoke, Destroy, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine {
	internal interface IAsyncDone { bool isDone { get; } }

	public static class Host {
		/// <summary>
		/// Every frame advances the virtual clock by this fixed step, so deltaTime is always the
		/// same, unlike Unity, where frame length varies.
		/// </summary>
		public static float frameTime = 1f / 30f;
		public static bool quitRequested;
		public static List<string> openedUrls = new List<string>();

		static readonly List<Component> components = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(MonoBehaviour target, string method, double due)> invokes = new List<(MonoBehaviour, string, double)>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<(int frame, Action action)> later = new List<(int, Action)>();
		static readonly List<Task> requests = new List<Task>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		internal static double time;
		static bool inFrame;
		static readonly List<Coroutine> inputEnds = new List<Coroutine>();

		public static void Frame() {
			// Input (a tap) comes between frames here but within a frame in Unity, whose end comes before the next frame.
			Coroutine[] ends = inputEnds.ToArray();
			inputEnds.Clear();
			inFrame = true;
			foreach (Coroutine co in ends)
				if (!co.done && co.wait == Coroutine.Wait.EndOfFrame) Step(co);
			Time.frameCount++;
			time += frameTime;
			Time.deltaTime = frameTime;
			for (int i = 0; i < components.Count; i++) {
				if (components[i] is MonoBehaviour mb && mb.m_Awoken && !mb.m_Started && !mb.m_Destroyed && mb.enabled && mb.m_GameObject.activeInHierarchy) {
					mb.m_Started = true;
					Send(mb, "Start");
				}
			}
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && mb.m_Started && !mb.m_Destroyed && mb.enabled && mb.m_GameObject.activeInHierarchy) Send(mb, "Update");
			// Blocks the frame for up to 15 seconds of real time until tracked tasks finish, which
			// Unity never does; tasks still running are kept for the next frame.
			WaitRequests();
			foreach (Coroutine co in coroutines.ToArray())
				if (!co.done && Ready(co)) Step(co);
			foreach (var l in later.FindAll(l => l.frame < Time.frameCount)) {
				later.Remove(l);
				try { l.action(); } catch (Exception e) { Debug.LogException(e); }
			}
			var due = invokes.FindAll(v => v.due <= time + 1e-6);
			due.Sort((a, b) => a.due.CompareTo(b.due));
			foreach (var v in due) {
				invokes.Remove(v);
				if (v.target.m_Destroyed) continue;
				MethodInfo m = FindMethod(v.target.GetType(), v.method, 0);
				if (m == null) Debug.LogError("Trying to Invoke method: " + v.target.GetType().Name + "." + v.method + " couldn't be called.");
				else Call(v.target, m, Array.Empty<object>());
			}
			foreach (Coroutine co in coroutines.ToArray())
				if (!co.done && co.wait == Coroutine.Wait.EndOfFrame) Step(co);
			while (destroyQueue.Count > 0) {
				Object[] q = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in q) DestroyNow(o);
			}
			components.RemoveAll(c => c.m_Destroyed);
			coroutines.RemoveAll(co => co.done);
			inFrame = false;
		}

		public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }
		/// <summary>
		/// Runs whole frames until the virtual clock reaches the target, with no real waiting;
		/// Wait(0.1f) at 30 frames a second runs 3 frames.
		/// </summary>
		public static void Wait(float seconds) {
			double end = time + seconds;
			while (time + 1e-6 < end) Frame();
		}

		public static void SendFocus(bool focus) { SendAll("OnApplicationFocus", focus); }
		public static void SendPause(bool pause) { SendAll("OnApplicationPause", pause); }
		public static void SendQuit() { SendAll("OnApplicationQuit"); }
		static void SendAll(string message, params object[] args) {
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Send(mb, message, args);
		}

		public static IEnumerable<T> FindAll<T>() {
			List<T> r = new List<T>();
			foreach (Component c in components)
				if (!c.m_Destroyed && c is T t) r.Add(t);
			return r;
		}

		public static void Reset() {
			foreach (Component c in components) {
				c.m_Destroyed = true;
				c.m_GameObject.m_Destroyed = true;
			}
			components.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			later.Clear();
			lock (requests) requests.Clear();
			time = 0;
			Time.frameCount = 0;
			Time.deltaTime = 0;
			quitRequested = false;
			openedUrls.Clear();
			Debug.unityLogger.logHandler = Debug.defaultHandler;
			Application.ResetState();
			Resources.ResetState();
			PlayerPrefs.ResetState();
			Web.ResetClient();
			Purchasing.StandardPurchasingModule.answerPaidForTests = false;
		}

		internal static void NextFrame(Action action) { later.Add((Time.frameCount, action)); }
		internal static void TrackRequest(Task t) { lock (requests) requests.Add(t); }
		static void WaitRequests() {
			Task[] pending;
			lock (requests) { pending = requests.ToArray(); requests.Clear(); }
			if (pending.Length == 0) return;
			try { Task.WaitAll(pending, 15000); } catch (Exception) { }
			lock (requests) foreach (Task t in pending) if (!t.IsCompleted) requests.Add(t);
		}

		internal static void Register(Component c) { components.Add(c); }

		internal static void Awake(Component c) {
			if (c is MonoBehaviour mb && !mb.m_Awoken && !mb.m_Destroyed) {
				mb.m_Awoken = true;
				Send(mb, "Awake");
			}
		}

		static void AwakeTree(GameObject go) {
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray()) Awake(c);
			foreach (Transform t in go.transform) AwakeTree(t.m_GameObject);
		}

		/// <summary>
		/// Only Awake is sent on activation, and only coroutines stop on deactivation; Unity would
		/// also send OnEnable and OnDisable.
		/// </summary>
		internal static void ActivationChanged(GameObject go, bool was) {
			bool now = go.activeInHierarchy;
			if (now && !was) AwakeTree(go);
			else if (was && !now)
				foreach (Coroutine co in coroutines)
					if (!co.done && !co.owner.m_GameObject.activeInHierarchy) co.done = true;
		}

		internal static void MakeLive(GameObject go) {
			if (go.m_Live) return;
			go.m_Live = true;
			foreach (Component c in go.m_Components) Register(c);
			foreach (Transform t in go.transform) MakeLive(t.m_GameObject);
		}

		internal static void Send(MonoBehaviour mb, string message, params object[] args) {
			MethodInfo m = FindMethod(mb.GetType(), message, args.Length);
			if (m != null) Call(mb, m, args);
		}

		static void Call(Component target, MethodInfo m, object[] args) {
			try { m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
		}

		static MethodInfo FindMethod(Type type, string name, int argc) {
			if (methods.TryGetValue((type, name, argc), out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == argc) { found = m; break; }
			methods[(type, name, argc)] = found;
			return found;
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float delay) { invokes.Add((target, method, time + delay)); }

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			if (routine == null) { Debug.LogError("Host::StartCoroutine null routine"); return null; }
			if (!owner.m_GameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static bool Ready(Coroutine co) {
			if (Time.frameCount <= co.lastFrame) return false;
			switch (co.wait) {
				case Coroutine.Wait.Frame: return true;
				case Coroutine.Wait.Seconds: return time + 1e-6 >= co.resumeTime;
				case Coroutine.Wait.Async: return ((IAsyncDone)co.waitObj).isDone;
				default: return false;
			}
		}

		static void Step(Coroutine co) {
			if (co.done) return;
			if (co.owner.m_Destroyed || !co.owner.m_GameObject.activeInHierarchy) { co.done = true; return; }
			co.lastFrame = Time.frameCount;
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e, co.owner); more = false; }
			if (!more) {
				co.done = true;
				Coroutine w = co.waiter;
				co.waiter = null;
				if (w != null && !w.done) Step(w);
				return;
			}
			object cur = co.routine.Current;
			co.wait = Coroutine.Wait.Frame;
			if (cur is IEnumerator nested) cur = StartCoroutine(co.owner, nested);
			switch (cur) {
				case WaitForSeconds s: co.wait = Coroutine.Wait.Seconds; co.resumeTime = time + s.m_Seconds; break;
				// Uses the same virtual clock as WaitForSeconds, unlike Unity, where realtime
				// waits follow unscaled real time.
				case WaitForSecondsRealtime s: co.wait = Coroutine.Wait.Seconds; co.resumeTime = time + s.m_Seconds; break;
				case WaitForEndOfFrame _: co.wait = Coroutine.Wait.EndOfFrame; if (!inFrame) inputEnds.Add(co); break;
				case IAsyncDone _: co.wait = Coroutine.Wait.Async; co.waitObj = cur; break;
				case Coroutine child when !child.done: co.wait = Coroutine.Wait.Child; child.waiter = co; break;
			}
		}

		internal static void ScheduleDestroy(Object obj) {
			if ((object)obj == null || obj.m_Destroyed) return;
			destroyQueue.Add(obj);
		}

		/// <summary>
		/// Marks objects destroyed and unlinks them without sending OnDestroy or OnDisable, which
		/// Unity would send.
		/// </summary>
		static void DestroyNow(Object o) {
			if (o.m_Destroyed) return;
			if (o is GameObject go) {
				foreach (Transform child in go.transform) DestroyNow(child.m_GameObject);
				go.transform.m_Parent?.m_Children.Remove(go.transform);
				foreach (Component c in go.m_Components) c.m_Destroyed = true;
				go.m_Destroyed = true;
			} else if (o is Transform t) {
				DestroyNow(t.m_GameObject);
			} else if (o is Component c) {
				c.m_Destroyed = true;
				c.m_GameObject?.m_Components.Remove(c);
			} else o.m_Destroyed = true;
		}

		internal static Object Instantiate(Object original) {
			if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject g) return Clone(g);
			if (original is Component c) return Clone(c.m_GameObject).GetComponent(c.GetType());
			Debug.LogError("Host::Instantiate unsupported " + original.GetType().Name);
			return null;
		}

		/// <summary>
		/// Clones only the source's own components, not its child objects, and gives the copy no
		/// parent, unlike Unity, which copies the whole hierarchy; each new component gets its
		/// values from Prefabs.Fill and the prefab setup rather than from the source component's
		/// fields.
		/// </summary>
		static GameObject Clone(GameObject src) {
			GameObject go = new GameObject(src.m_Name + "(Clone)", false);
			go.m_ActiveSelf = src.m_ActiveSelf;
			foreach (Component sc in src.m_Components) {
				if (sc is Transform || sc.m_Destroyed) continue;
				Component c = go.AddComponent(sc.GetType());
				Prefabs.Fill(c, new HashSet<Type> { c.GetType() });
			}
			if (src.m_PrefabSetup != null) {
				Component main = go.GetComponent(src.m_PrefabType);
				try { src.m_PrefabSetup(main); } catch (Exception e) { Debug.LogException(e); }
				Prefabs.FillArrays(main);
			}
			MakeLive(go);
			ActivationChanged(go, false);
			return go;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal enum Wait { Frame, Seconds, EndOfFrame, Async, Child }
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		internal Wait wait;
		internal object waitObj;
		internal double resumeTime;
		internal int lastFrame;
		internal Coroutine waiter;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public class WaitForSecondsRealtime {
		internal float m_Seconds;
		public WaitForSecondsRealtime(float time) { m_Seconds = time; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
}
