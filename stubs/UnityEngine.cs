// Stand-in for the Unity engine, not Unity's code: objects, scripts, frames, coroutines, input, maths, plain box physics, and sound, effect, UI and text parts that keep what is set on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Numerics = System.Numerics;

namespace UnityEngine
{
	public static class Engine
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private record Routine(MonoBehaviour Owner, IEnumerator Body)
		{
			public float ResumeAt;
		}

		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly HashSet<GameObject> s_doomed = new HashSet<GameObject>();
		private static readonly List<Routine> s_routines = new List<Routine>();

		public static void Reset()
		{
			s_objects.Clear();
			s_doomed.Clear();
			s_routines.Clear();
			Physics.s_contacts.Clear();
			Time.time = 0f;
			Time.deltaTime = Time.fixedDeltaTime;
			Input.Hold(new KeyCode[0], 0f, 0f);
			Input.EndFrame();
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
			Application.quitRequested = false;
			Random.InitState(0);
		}

		public static void Step()
		{
			Time.time += Time.deltaTime;
			var routines = s_routines.ToList();
			var scripts = Object.FindObjectsOfType<MonoBehaviour>().ToList();
			// Awake and Start run at the next Step for each newly found active script, including
			// instantiated copies, unlike Unity, which calls Awake during Instantiate.
			var fresh = scripts.Where(s => !s.m_woken).ToList();
			fresh.ForEach(s => s.m_woken = true);
			fresh.ForEach(s => Send(s, "Awake"));
			fresh.ForEach(s => Send(s, "Start"));
			foreach (var script in scripts.Where(s => s.gameObject.activeInHierarchy))
				Send(script, "Update");

			// A coroutine whose owner is inactive is only paused here and resumes on reactivation,
			// unlike Unity, which stops it when the object is deactivated.
			foreach (var routine in routines.Where(r => r.Owner.gameObject.activeInHierarchy && Time.time >= r.ResumeAt - 0.001f))
				Advance(routine);

			// Physics runs once per frame after Update and coroutines, using deltaTime and sending
			// only OnCollisionEnter. Unity instead steps physics at a fixed interval before
			// Update.
			Physics.Step();

			foreach (var doomed in s_doomed)
			{
				Remove(doomed);
				doomed.transform.parent?.m_children.Remove(doomed.transform);
			}
			s_doomed.Clear();
			s_routines.RemoveAll(r => r.Owner.gameObject.m_destroyed);
			Input.EndFrame();
		}

		internal static void Send(GameObject target, string message, params object[] args)
		{
			foreach (var script in target.m_components.OfType<MonoBehaviour>())
				Send(script, message, args);
		}

		private static void Send(MonoBehaviour script, string message, params object[] args)
		{
			script.GetType().GetMethod(message, Members)?.Invoke(script, args);
		}

		internal static void Run(MonoBehaviour owner, IEnumerator body)
		{
			var routine = new Routine(owner, body);
			s_routines.Add(routine);
			Advance(routine);
		}

		private static void Advance(Routine routine)
		{
			if (!routine.Body.MoveNext())
				s_routines.Remove(routine);
			else
				routine.ResumeAt = Time.time + (routine.Body.Current is WaitForSeconds wait ? wait.seconds : 0f);
		}

		private static void Remove(GameObject target)
		{
			target.m_destroyed = true;
			s_objects.Remove(target);
			foreach (var child in target.transform.m_children)
				Remove(child.gameObject);
		}

		internal static GameObject Clone(GameObject original, Transform parent)
		{
			var copies = new Dictionary<object, object>();
			var clone = Copy(original, parent, copies);
			foreach (var script in copies.Values.OfType<MonoBehaviour>())
			{
				script.m_woken = false;
				for (var type = script.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
					foreach (var field in type.GetFields(Members | BindingFlags.DeclaredOnly))
						if (field.GetValue(script) is object value && copies.TryGetValue(value, out var copy))
							field.SetValue(script, copy);
			}
			return clone;
		}

		private static GameObject Copy(GameObject original, Transform parent, Dictionary<object, object> copies)
		{
			var clone = new GameObject { layer = original.layer, tag = original.tag };
			clone.SetActive(original.activeSelf);
			clone.transform.SetParent(parent);
			clone.transform.m_localPosition = original.transform.m_localPosition;
			clone.transform.m_localRotation = original.transform.m_localRotation;
			copies[original] = clone;
			copies[original.transform] = clone.transform;
			foreach (var component in original.m_components.Skip(1))
				copies[component] = clone.Attach(component.Copy());
			foreach (var child in original.transform.m_children)
				Copy(child.gameObject, clone.transform, copies);
			return clone;
		}
	}

	public sealed class SerializeField : Attribute
	{
	}

	public class Object
	{
		internal bool m_destroyed;

		/// <summary>
		/// Only GameObjects can be destroyed here; any other Object fails the cast, unlike Unity,
		/// which also destroys components and assets.
		/// </summary>
		public static void Destroy(Object obj) => Engine.s_doomed.Add((GameObject)obj);

		public static GameObject Instantiate(GameObject original, Transform parent = null) => Engine.Clone(original, parent);

		public static T FindFirstObjectByType<T>() => FindObjectsOfType<T>().FirstOrDefault();

		public static T[] FindObjectsOfType<T>() =>
			Engine.s_objects.Where(o => o.activeInHierarchy).SelectMany(o => o.m_components.OfType<T>()).ToArray();
	}

	public class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		private bool m_active = true;

		public int layer;
		public string tag = "Untagged";

		public GameObject()
		{
			transform = AddComponent<Transform>();
			Engine.s_objects.Add(this);
		}

		public Transform transform { get; }
		public bool activeSelf => m_active;
		public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) => m_active = value;

		public T AddComponent<T>() where T : Component, new() => Attach(new T());

		internal T Attach<T>(T component) where T : Component
		{
			component.m_gameObject = this;
			m_components.Add(component);
			return component;
		}

		public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

		public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject.transform;
		public string tag => m_gameObject.tag;

		public T GetComponent<T>() => m_gameObject.GetComponent<T>();

		public T GetComponentInChildren<T>() where T : class =>
			GetComponent<T>() ?? transform.m_children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

		internal virtual Component Copy() => (Component)MemberwiseClone();
	}

	public class MonoBehaviour : Component
	{
		internal bool m_woken;

		public void StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);
	}

	public record WaitForSeconds(float seconds);

	public class Transform : Component
	{
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = Quaternion.identity;

		public Transform parent { get; private set; }
		public int childCount => m_children.Count;
		public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);
		public Vector3 right => rotation * new Vector3(1f, 0f, 0f);

		public Vector3 position
		{
			get => parent == null ? m_localPosition : parent.position + parent.rotation * m_localPosition;
			set => m_localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
		}

		public Quaternion rotation
		{
			get => parent == null ? m_localRotation : parent.rotation * m_localRotation;
			set => m_localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
		}

		public Transform GetChild(int index) => m_children[index];

		public void Translate(Vector3 translation, Space relativeTo) => position += translation;

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public void SetParent(Transform parent)
		{
			var (p, r) = (position, rotation);
			this.parent?.m_children.Remove(this);
			this.parent = parent;
			parent?.m_children.Add(this);
			SetPositionAndRotation(p, r);
		}
	}

	public static class Time
	{
		/// <summary>
		/// Settable here, so tests can change the frame length; in Unity it is read-only.
		/// </summary>
		public static float deltaTime { get; set; }
		public static float fixedDeltaTime => 0.02f;
		public static float time { get; internal set; }
	}

	public enum KeyCode
	{
		Space,
		A,
		D,
		E,
		Q,
		S,
		W,
		Escape,
		Mouse0,
	}

	public static class Input
	{
		private static HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_heldBefore = new HashSet<KeyCode>();
		private static float s_mouseX, s_mouseY;

		public static void Hold(IEnumerable<KeyCode> keys, float mouseX, float mouseY)
		{
			s_held = new HashSet<KeyCode>(keys);
			s_mouseX = mouseX;
			s_mouseY = mouseY;
		}

		internal static void EndFrame() => s_heldBefore = new HashSet<KeyCode>(s_held);

		public static bool GetKey(KeyCode key) => s_held.Contains(key);

		public static bool GetKeyDown(KeyCode key) => s_held.Contains(key) && !s_heldBefore.Contains(key);

		/// <summary>
		/// Every axis name other than "Mouse X" returns the mouse Y value, unlike Unity, which
		/// throws for an axis that is not set up.
		/// </summary>
		public static float GetAxis(string axisName) => axisName == "Mouse X" ? s_mouseX : s_mouseY;
	}

	public enum CursorLockMode
	{
		None,
		Locked,
	}

	public static class Cursor
	{
		public static CursorLockMode lockState;
		public static bool visible = true;
	}

	public static class Application
	{
		public static bool runInBackground;
		public static bool quitRequested { get; internal set; }

		public static void Quit() => quitRequested = true;
	}

	public static class Random
	{
		private static System.Random s_random = new System.Random(0);

		public static float value => (float)s_random.NextDouble();

		public static void InitState(int seed) => s_random = new System.Random(seed);

		public static int Range(int minInclusive, int maxExclusive) => s_random.Next(minInclusive, maxExclusive);

		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
	}

	public static class Mathf
	{
		public const float Rad2Deg = 180f / MathF.PI;

		public static int FloorToInt(float f) => (int)MathF.Floor(f);

		public static float Pow(float f, float p) => MathF.Pow(f, p);
	}

	public record struct Vector2(float x, float y)
	{
		public static Vector2 zero => default;
	}

	public record struct Vector3(float x, float y, float z)
	{
		internal Vector3(Numerics.Vector3 v) : this(v.X, v.Y, v.Z)
		{
		}

		public static Vector3 zero => default;
		public static Vector3 up => new Vector3(0f, 1f, 0f);
		public static Vector3 down => new Vector3(0f, -1f, 0f);

		public float magnitude => Numeric.Length();
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
		internal Numerics.Vector3 Numeric => new Numerics.Vector3(x, y, z);

		public override string ToString() => $"({x}, {y}, {z})";

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.Numeric + b.Numeric);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.Numeric - b.Numeric);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.Numeric * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.Numeric / d);
	}

	public record struct Vector4(float x, float y, float z, float w);

	public struct Quaternion
	{
		private readonly Numerics.Quaternion m_value;

		private Quaternion(Numerics.Quaternion value) => m_value = value;

		public static Quaternion identity => new Quaternion(Numerics.Quaternion.Identity);

		public Vector3 eulerAngles
		{
			get
			{
				Vector3 f = this * new Vector3(0f, 0f, 1f), r = this * new Vector3(1f, 0f, 0f), u = this * Vector3.up;
				bool straightUpOrDown = MathF.Abs(f.y) > 0.9999f;
				return new Vector3(
					Degrees(MathF.Asin(Math.Clamp(-f.y, -1f, 1f))),
					Degrees(straightUpOrDown ? MathF.Atan2(-r.z, r.x) : MathF.Atan2(f.x, f.z)),
					Degrees(straightUpOrDown ? 0f : MathF.Atan2(r.y, u.y)));
			}
		}

		private static float Degrees(float radians) => (radians * Mathf.Rad2Deg % 360f + 360f) % 360f;

		public static Quaternion Euler(float x, float y, float z) =>
			new Quaternion(Numerics.Quaternion.CreateFromYawPitchRoll(y / Mathf.Rad2Deg, x / Mathf.Rad2Deg, z / Mathf.Rad2Deg));

		/// <summary>
		/// The up vector is ignored and roll is always zero, unlike Unity, which uses upwards to
		/// orient the result.
		/// </summary>
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) =>
			Euler(-MathF.Asin(forward.normalized.y) * Mathf.Rad2Deg, MathF.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0f);

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) =>
			new Quaternion(Numerics.Quaternion.Lerp(a.m_value, b.m_value, Math.Clamp(t, 0f, 1f)));

		public static Quaternion Inverse(Quaternion rotation) => new Quaternion(Numerics.Quaternion.Inverse(rotation.m_value));

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.m_value * b.m_value);

		public static Vector3 operator *(Quaternion rotation, Vector3 point) =>
			new Vector3(Numerics.Vector3.Transform(point.Numeric, rotation.m_value));
	}

	public record struct Color(float r, float g, float b, float a = 1f)
	{
		public static Color red => new Color(1f, 0f, 0f);
		public static Color green => new Color(0f, 1f, 0f);
		public static Color blue => new Color(0f, 0f, 1f);
		public static Color cyan => new Color(0f, 1f, 1f);
		public static Color white => new Color(1f, 1f, 1f);

		public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);

		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
	}

	public record struct Color32(byte r, byte g, byte b, byte a);

	public enum Space
	{
		World,
	}

	public enum ForceMode
	{
		Impulse,
	}

	public class Rigidbody : Component
	{
		internal Vector3 m_velocity;

		public float mass = 1f;
		public bool isKinematic;

		public void AddForce(Vector3 force, ForceMode mode) => m_velocity += force / mass;
	}

	public class BoxCollider : Component
	{
		public bool enabled = true;
		public Vector3 size = new Vector3(1f, 1f, 1f);

		internal float top => transform.position.y + size.y / 2f;
		internal bool moving => GetComponent<Rigidbody>() is { isKinematic: false };

		internal bool Touches(BoxCollider other)
		{
			var gap = Numerics.Vector3.Abs((transform.position - other.transform.position).Numeric) - (size + other.size).Numeric / 2f;
			return gap.X <= 0.001f && gap.Y <= 0.001f && gap.Z <= 0.001f;
		}

		internal bool Hit(Ray ray, float maxDistance)
		{
			var half = size.Numeric / 2f;
			var direction = ray.direction.normalized.Numeric;
			var toLow = (transform.position.Numeric - half - ray.origin.Numeric) / direction;
			var toHigh = (transform.position.Numeric + half - ray.origin.Numeric) / direction;
			var near = Numerics.Vector3.Min(toLow, toHigh);
			var far = Numerics.Vector3.Max(toLow, toHigh);
			float enter = MathF.Max(MathF.Max(near.X, near.Y), near.Z), exit = MathF.Min(MathF.Min(far.X, far.Y), far.Z);
			return enter <= exit && exit >= 0f && enter <= maxDistance;
		}

		internal static IEnumerable<BoxCollider> Enabled() => Object.FindObjectsOfType<BoxCollider>().Where(c => c.enabled);
	}

	public record Collision(GameObject gameObject)
	{
		public Transform transform => gameObject.transform;
	}

	public record struct Ray(Vector3 origin, Vector3 direction);

	public static class Physics
	{
		internal static HashSet<(BoxCollider, BoxCollider)> s_contacts = new HashSet<(BoxCollider, BoxCollider)>();

		public static bool Raycast(Ray ray, float maxDistance, int layerMask) =>
			BoxCollider.Enabled().Any(c => (layerMask >> c.gameObject.layer & 1) == 1 && c.Hit(ray, maxDistance));

		internal static void Step()
		{
			var colliders = BoxCollider.Enabled().ToList();
			var ground = colliders.Where(c => c.GetComponent<Rigidbody>() == null).ToList();
			foreach (var body in Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic))
			{
				var box = body.GetComponent<BoxCollider>();
				float before = body.transform.position.y;
				body.m_velocity.y -= 9.81f * Time.deltaTime;
				body.transform.position += body.m_velocity * Time.deltaTime;
				foreach (var floor in ground.Where(g => before > g.top && box.top - box.size.y < g.top && box.Touches(g)))
				{
					body.transform.position = body.transform.position with { y = floor.top + box.size.y / 2f };
					body.m_velocity = Vector3.zero;
				}
			}

			var moving = colliders.Where(c => c.moving).ToHashSet();
			var contacts = new HashSet<(BoxCollider, BoxCollider)>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					var (a, b) = (colliders[i], colliders[j]);
					if ((moving.Contains(a) || moving.Contains(b)) && a.Touches(b) && contacts.Add((a, b)) && !s_contacts.Contains((a, b)))
					{
						Engine.Send(a.gameObject, "OnCollisionEnter", new Collision(b.gameObject));
						Engine.Send(b.gameObject, "OnCollisionEnter", new Collision(a.gameObject));
					}
				}
			s_contacts = contacts;
		}
	}

	public class AudioSource : Component
	{
		public Audio.AudioResource resource;

		public bool isPlaying { get; private set; }

		/// <summary>
		/// isPlaying stays true once set, unlike Unity, where it turns false when the sound ends.
		/// </summary>
		public void Play() => isPlaying = true;
	}
}

namespace UnityEngine.Audio
{
	public class AudioResource : Object
	{
	}
}

namespace UnityEngine.VFX
{
	public class VisualEffect : Component
	{
		private Dictionary<string, object> m_values = new Dictionary<string, object>();

		public void SetUInt(Utility.ExposedProperty nameID, uint i) => m_values[nameID.name] = i;

		public void SetVector4(Utility.ExposedProperty nameID, Vector4 v) => m_values[nameID.name] = v;

		public uint GetUInt(Utility.ExposedProperty nameID) => (uint)m_values[nameID.name];

		public Vector4 GetVector4(Utility.ExposedProperty nameID) => (Vector4)m_values[nameID.name];

		internal override Component Copy()
		{
			var copy = (VisualEffect)base.Copy();
			copy.m_values = new Dictionary<string, object>(m_values);
			return copy;
		}
	}
}

namespace UnityEngine.VFX.Utility
{
	public record ExposedProperty(string name)
	{
		public static implicit operator ExposedProperty(string name) => new ExposedProperty(name);
	}
}

namespace UnityEngine.UI
{
	public class Button : Component
	{
		public class ButtonClickedEvent
		{
			private event Action m_listeners;

			public void AddListener(Action call) => m_listeners += call;

			public void Invoke() => m_listeners?.Invoke();
		}

		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
	}
}

namespace TMPro
{
	public class TMP_Text : UnityEngine.Component
	{
		public string text;
	}
}
