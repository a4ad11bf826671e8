// A plain stand-in for the Unity engine: what the game's scripts call, a frame loop and simple physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
#pragma warning disable 660, 661

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static List<Object> doomed = new List<Object>();
		internal static string pendingLevel;
		internal static float time;
		static List<(MonoBehaviour owner, IEnumerator routine, float at)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		public static void Frame()
		{
			if (pendingLevel != null)
			{
				foreach (var o in objects.Where(o => !o.kept).ToList())
					Object.Destroy(o);
				Sweep();
				Console.WriteLine("scene: " + pendingLevel);
				scenes[pendingLevel]();
				pendingLevel = null;
			}
			var scripts = Scripts();
			// Awake runs here, in the next Frame after a script is added or instantiated, whereas
			// Unity calls Awake at once when an active object is created.
			foreach (var s in scripts.Where(s => !s.awoken))
			{
				s.awoken = true;
				Send(s, "Awake");
			}
			foreach (var s in scripts.Where(s => !s.started))
			{
				s.started = true;
				Send(s, "Start");
			}
			time += Time.deltaTime;
			Run("FixedUpdate");
			Physics();
			Run("Update");
			foreach (var r in routines.ToList())
				if (r.owner.destroyed || time >= r.at)
				{
					routines.Remove(r);
					if (!r.owner.destroyed)
						Resume(r.owner, r.routine);
				}
			GUI.drawn.Clear();
			Run("OnGUI");
			Sweep();
			Input.Clear();
		}

		static void Sweep()
		{
			doomed.ForEach(Object.Kill);
			doomed.Clear();
			objects.RemoveAll(o => o.destroyed);
		}

		static List<MonoBehaviour> Scripts()
		{
			return objects.Where(o => o.Live).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
		}

		static void Run(string message)
		{
			foreach (var s in Scripts().Where(s => s.started && s.enabled))
				Send(s, message);
		}

		static void Send(MonoBehaviour script, string message, params object[] args)
		{
			if (script.destroyed)
				return;
			script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, args);
		}

		static void Touch(Collider a, Collider b, string message)
		{
			foreach (var (self, other) in new[] { (a, b), (b, a) })
				foreach (var s in self.gameObject.components.OfType<MonoBehaviour>().ToList())
					Send(s, message, message == "OnCollisionEnter" ? new Collision { transform = other.transform } : (object)other);
		}

		internal static void Resume(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine.MoveNext())
				routines.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
		}

		static void Physics()
		{
			foreach (var body in objects.Where(o => o.Live).Select(o => o.rigidbody).Where(b => b != null))
			{
				body.velocity += body.force * Time.deltaTime;
				body.transform.position += body.velocity * Time.deltaTime;
				body.force = Vector3.zero;
			}
			var colliders = objects.Where(o => o.Live && (o.rigidbody == null || o.rigidbody.detectCollisions)).SelectMany(o => o.components.OfType<Collider>()).ToList();
			var now = new HashSet<(Collider, Collider)>();
			for (var i = 0; i < colliders.Count; ++i)
				for (var j = i + 1; j < colliders.Count; ++j)
				{
					Collider a = colliders[i], b = colliders[j];
					if (Vector3.Distance(a.transform.position, b.transform.position) < (a.transform.localScale.x + b.transform.localScale.x) / 2)
						now.Add((a, b));
				}
			foreach (var (a, b) in now.Where(p => !touching.Contains(p)))
				Touch(a, b, a.isTrigger || b.isTrigger ? "OnTriggerEnter" : "OnCollisionEnter");
			foreach (var (a, b) in touching.Where(p => !now.Contains(p) && (p.Item1.isTrigger || p.Item2.isTrigger)))
				Touch(a, b, "OnTriggerExit");
			touching = now;
		}
	}

	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		public static Object Instantiate(Object original)
		{
			var map = new Dictionary<Object, Object>();
			var copy = Copy((GameObject)original, map);
			copy.active = true;
			foreach (var c in map.Values.OfType<Component>())
				for (var type = c.GetType(); type != typeof(Component); type = type.BaseType)
					foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (field.GetValue(c) is Object o && map.ContainsKey(o))
							field.SetValue(c, map[o]);
			return copy;
		}

		static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(original.name) { layer = original.layer, active = original.active };
			map[original] = copy;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localScale = original.transform.localScale;
			foreach (var c in original.components.Where(c => !(c is Transform)))
			{
				var clone = (Component)c.MemberwiseClone();
				clone.gameObject = copy;
				if (clone is MonoBehaviour script)
					script.awoken = script.started = false;
				copy.components.Add(clone);
				map[c] = clone;
			}
			foreach (var child in original.transform.children)
				Copy(child.gameObject, map).transform.parent = copy.transform;
			return copy;
		}

		public static void Destroy(Object o)
		{
			Engine.doomed.Add(o);
		}

		internal static void Kill(Object o)
		{
			o.destroyed = true;
			if (o is GameObject g)
			{
				g.components.ForEach(c => c.destroyed = true);
				g.transform.children.ForEach(t => Kill(t.gameObject));
			}
		}

		/// <summary>
		/// The cast to GameObject makes a component argument throw here, while Unity accepts a
		/// component and keeps its GameObject.
		/// </summary>
		public static void DontDestroyOnLoad(Object o)
		{
			((GameObject)o).kept = true;
		}

		public static Object[] FindSceneObjectsOfType(Type type)
		{
			var found = Engine.objects.Where(o => o.Live).SelectMany(o => o.components).Where(type.IsInstanceOfType).ToArray();
			var array = Array.CreateInstance(type, found.Length);
			Array.Copy(found, array, found.Length);
			return (Object[])array;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool kept;
		public int layer;
		public Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		internal bool Live
		{ get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.Live); } }

		public Rigidbody rigidbody
		{ get { return GetComponent<Rigidbody>(); } }

		public Renderer renderer
		{ get { return GetComponent<Renderer>(); } }

		public void SetActive(bool value)
		{
			active = value;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			return GetComponent<T>() ?? transform.children.Select(t => t.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public Transform transform
		{ get { return destroyed ? throw new Exception(name + " is destroyed") : gameObject.transform; } }

		public Rigidbody rigidbody
		{ get { return gameObject.rigidbody; } }

		public Renderer renderer
		{ get { return gameObject.renderer; } }

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			return gameObject.GetComponentInChildren<T>();
		}
	}

	public class MonoBehaviour : Component
	{
		public bool enabled = true;
		internal bool awoken, started;

		public void StartCoroutine(IEnumerator routine)
		{
			Engine.Resume(this, routine);
		}
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent
		{
			get { return parentTransform; }
			// This setter keeps localPosition, so the world position shifts with the new parent;
			// Unity's parent setter keeps the world position instead.
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public Vector3 position
		{
			// Only parent positions are added here, with parent rotation and scale ignored, while
			// Unity's position applies the whole parent transform.
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public void Translate(Vector3 translation)
		{
			localPosition += translation;
		}
	}

	public class Rigidbody : Component
	{
		public bool detectCollisions = true;
		public Vector3 velocity, force;

		public void AddForce(Vector3 f)
		{
			force += f;
		}

		/// <summary>
		/// The force is added in world axes, the same as AddForce, whereas Unity first turns it by
		/// the body's rotation.
		/// </summary>
		public void AddRelativeForce(Vector3 f)
		{
			force += f;
		}
	}

	/// <summary>
	/// This joint only holds its fields and joins no bodies, unlike Unity's hinge.
	/// </summary>
	public class HingeJoint : Component
	{
		public Vector3 anchor, axis;
		public Rigidbody connectedBody;
	}

	public class Collider : Component
	{
		public bool isTrigger;
	}

	public class Collision
	{
		public Transform transform;
	}

	public class Renderer : Component
	{
		public Material material;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Material
	{
		public Color color;

		public Material()
		{
		}

		public Material(Material original)
		{
			color = original.color;
		}
	}

	public class TextMesh : Component
	{
		public string text;
	}

	public class Camera : Component
	{
		/// <summary>
		/// This returns the first Camera found, unlike Unity, which looks for an enabled camera
		/// tagged MainCamera.
		/// </summary>
		public static Camera main
		{ get { return (Camera)Object.FindSceneObjectsOfType(typeof(Camera)).FirstOrDefault(); } }
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Component
	{
		public bool mute;

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			Console.WriteLine("sound: " + clip.name);
		}
	}

	public class GUISkin
	{
	}

	public static class GUI
	{
		public static GUISkin skin;
		public static string clicked;
		public static List<string> drawn = new List<string>();

		public static bool Button(Rect position, string text)
		{
			drawn.Add(text);
			return text == clicked;
		}
	}

	public struct Rect
	{
		/// <summary>
		/// The arguments are dropped, so a Rect here carries no position or size, unlike Unity's.
		/// </summary>
		public Rect(float x, float y, float width, float height)
		{
		}
	}

	public static class Screen
	{
		public static int width = 1024, height = 768;
	}

	public enum KeyCode
	{
		Escape, Return, M, Alpha4, Alpha6, Alpha8
	}

	public static class Input
	{
		public static Dictionary<string, float> axes = new Dictionary<string, float>();
		static HashSet<string> held = new HashSet<string>(), down = new HashSet<string>();

		public static void Set(string name, bool pressed)
		{
			if (!pressed)
				held.Remove(name);
			else if (held.Add(name))
				down.Add(name);
		}

		internal static void Clear()
		{
			down.Clear();
			GUI.clicked = null;
		}

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key.ToString());
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key.ToString());
		}

		public static bool GetKeyDown(string name)
		{
			return down.Contains(name);
		}

		public static bool GetMouseButton(int button)
		{
			return held.Contains("mouse " + button);
		}

		public static float GetAxisRaw(string name)
		{
			return axes.TryGetValue(name, out var value) ? value : 0;
		}

		public static bool GetButton(string name)
		{
			return held.Contains(name);
		}
	}

	public static class Application
	{
		public static bool quit;

		public static void LoadLevel(string name)
		{
			Engine.pendingLevel = name;
		}

		public static void Quit()
		{
			quit = true;
		}
	}

	public static class Time
	{
		public static float timeScale = 1;

		/// <summary>
		/// This is fixed at 0.02 times timeScale, whereas Unity's deltaTime varies from frame to
		/// frame.
		/// </summary>
		public static float deltaTime
		{ get { return 0.02f * timeScale; } }
	}

	public static class Mathf
	{
		public static float Ceil(float f)
		{
			return (float)Math.Ceiling(f);
		}
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		/// <summary>
		/// NextDouble stays below 1, so max is never returned; Unity's float Range can return max.
		/// </summary>
		public static float Range(float min, float max)
		{
			return min + (float)random.NextDouble() * (max - min);
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class SerializeField : Attribute
	{
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z = 0)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero
		{ get { return new Vector3(); } }

		public float magnitude
		{ get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		public Vector3 normalized
		{ get { return magnitude == 0 ? zero : this * (1 / magnitude); } }

		public static float Distance(Vector3 a, Vector3 b)
		{
			return (a - b).magnitude;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return a + -b;
		}

		public static Vector3 operator -(Vector3 a)
		{
			return a * -1;
		}

		public static Vector3 operator *(Vector3 a, float f)
		{
			return new Vector3(a.x * f, a.y * f, a.z * f);
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color gray
		{ get { return new Color(0.5f, 0.5f, 0.5f); } }
	}
}
