// Stand-in for Unity's object model: UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		internal bool m_Destroyed;
		internal string m_Name = "";

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => m_Name;
		internal virtual void SetName(string value) { m_Name = value; }

		public static void Destroy(Object obj) { Host.ScheduleDestroy(obj); }
		public static T Instantiate<T>(T original) where T : Object => (T)Host.Instantiate(original);
		public static Object Instantiate(Object original) => Host.Instantiate(original);

		static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;
		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object other) => other is Object o ? this == o : (other == null && m_Destroyed);
		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		public override string ToString() => name + " (" + GetType().FullName + ")";
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_Live;
		internal Type m_PrefabType;
		internal Action<Component> m_PrefabSetup;
		readonly RectTransform m_Transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool live) {
			m_Name = name;
			// Every GameObject gets a RectTransform here, whereas in Unity only UI objects have
			// one and the others have a plain Transform.
			m_Transform = new RectTransform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			m_Live = live;
			if (live) Host.Register(m_Transform);
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy {
			get {
				if (m_Destroyed || !m_Live || !m_ActiveSelf) return false;
				Transform p = m_Transform.parent;
				return (object)p == null || p.m_GameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value) {
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			Host.ActivationChanged(this, was);
		}

		public T GetComponent<T>() {
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && c is T t) return t;
			return default(T);
		}
		public Component GetComponent(Type type) {
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) {
			if (type == typeof(Transform) || type == typeof(RectTransform)) return m_Transform;
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (m_Live) {
				Host.Register(c);
				if (activeInHierarchy) Host.Awake(c);
			}
			return c;
		}
	}

	public class Component : Object {
		internal GameObject m_GameObject;
		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.transform;
		internal override string GetName() => m_GameObject != null ? m_GameObject.m_Name : m_Name;
		internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.m_Name = value; else m_Name = value; }
		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
	}

	public class Behaviour : Component {
		bool m_Enabled = true;
		/// <summary>
		/// Unity calls OnEnable or OnDisable when this changes; this stub only stores the flag.
		/// </summary>
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour {
		internal bool m_Awoken, m_Started;
		public MonoBehaviour() { }
		public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
		public void Invoke(string methodName, float time) { Host.AddInvoke(this, methodName, time); }
	}

	public class Transform : Component, IEnumerable {
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent { get => m_Parent; set => SetParent(value); }
		public int childCount => m_Children.Count;
		public Transform GetChild(int index) => m_Children[index];
		/// <summary>
		/// Unlike Unity, the world position here is only the sum of local positions up the parent
		/// chain: parent rotation and scale are not applied, and SetParent keeps only the position,
		/// not the rotation or scale.
		/// </summary>
		public Vector3 position {
			get => (object)m_Parent == null ? localPosition : m_Parent.position + localPosition;
			set => localPosition = (object)m_Parent == null ? value : value - m_Parent.position;
		}
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) {
			if ((object)p == m_Parent) return;
			GameObject go = m_GameObject;
			bool was = go.activeInHierarchy;
			Vector3 world = position;
			m_Parent?.m_Children.Remove(this);
			m_Parent = p;
			p?.m_Children.Add(this);
			if (worldPositionStays) position = world;
			if (!go.m_Live && (object)p != null && p.m_GameObject.m_Live) Host.MakeLive(go);
			Host.ActivationChanged(go, was);
		}
		public IEnumerator GetEnumerator() => new List<Transform>(m_Children).GetEnumerator();
	}

	public class RectTransform : Transform {
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100, 100);
		/// <summary>
		/// Unity measures anchoredPosition from the anchor reference point, so it differs from
		/// localPosition when the anchors or the parent's pivot are off-centre; this stub treats
		/// the two as the same x and y.
		/// </summary>
		public Vector2 anchoredPosition { get => new Vector2(localPosition.x, localPosition.y); set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		public Rect rect {
			get {
				Vector2 parent = m_Parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
				Vector2 size = Vector2.Scale(anchorMax - anchorMin, parent) + sizeDelta;
				return new Rect(-size.x * pivot.x, -size.y * pivot.y, size.x, size.y);
			}
		}
		public Vector2 offsetMin {
			get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
			set {
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += Vector2.Scale(d, new Vector2(1, 1) - pivot);
			}
		}
		public Vector2 offsetMax {
			get => anchoredPosition + Vector2.Scale(sizeDelta, new Vector2(1, 1) - pivot);
			set {
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += Vector2.Scale(d, pivot);
			}
		}
	}
}
