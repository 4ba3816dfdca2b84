// Stand-in for the Unity engine (UnityEngine and UnityEngine.UI), which can't be had here: only the
// members the game calls. It runs the scene's messages, coroutines, 2D triggers and Destroy as Unity
// does. There is no rendering, sound or art: Resources.Load gives a blank placeholder, and
// AudioSource.Play and Text.text print a line.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class SerializeField : System.Attribute { }

	public struct Vector2
	{
		public float x, y;
		public Vector2 (float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => default;
		public static Vector3 operator + (Vector3 a, Vector3 b) => new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator - (Vector3 a, Vector3 b) => new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator * (Vector3 a, float d) => new Vector3 (a.x * d, a.y * d, a.z * d);
		public static implicit operator Vector3 (Vector2 v) => new Vector3 (v.x, v.y, 0f);
		public static implicit operator Vector2 (Vector3 v) => new Vector2 (v.x, v.y);
	}

	// A rotation is kept as its Euler angles.
	public struct Quaternion
	{
		public Vector3 eulerAngles;
		public static Quaternion identity => default;
	}

	public struct Color
	{
		public float r, g, b;
		public Color (float r, float g, float b) { this.r = r; this.g = g; this.b = b; }
	}

	public static class Time
	{
		/// <summary>
		/// Fixed at 1/60 s here, unlike Unity, where it is the measured length of the last frame;
		/// every timing in a run follows from this value.
		/// </summary>
		public static float deltaTime => 1f / 60f;
		public static float fixedDeltaTime, maximumDeltaTime;
		internal static float time;
	}

	public static class Application
	{
		public static int targetFrameRate;
	}

	public static class Screen
	{
		public static int width = 540, height = 960;
	}

	public static class Input
	{
		internal static bool down;
		public static Vector3 mousePosition;
		public static bool GetMouseButtonDown (int button) => button == 0 && down;
	}

	public static class Random
	{
		/// <summary>
		/// Seeded with 1 here, and reseeded by Engine.Clear, so runs repeat exactly; Unity seeds
		/// its generator with an arbitrary value at startup.
		/// </summary>
		internal static System.Random random = new System.Random (1);
		public static int Range (int min, int max) => random.Next (min, max);
	}

	// Kept in a plain file in the working folder, one "key=value" a line.
	public static class PlayerPrefs
	{
		const string Path = "PlayerPrefs.txt";
		static Dictionary<string, int> values;
		static Dictionary<string, int> Values => values ??= System.IO.File.Exists (Path)
			? System.IO.File.ReadAllLines (Path).Select (l => l.Split ('=')).ToDictionary (p => p[0], p => int.Parse (p[1]))
			: new Dictionary<string, int> ();

		public static int GetInt (string key) => Values.TryGetValue (key, out int value) ? value : 0;

		public static void SetInt (string key, int value)
		{
			Values[key] = value;
			// Rewrites the whole file on each SetInt, so values survive between runs and between
			// tests; Unity keeps them in memory until PlayerPrefs.Save or quit.
			System.IO.File.WriteAllLines (Path, Values.Select (p => p.Key + "=" + p.Value));
		}
	}

	public static class Resources
	{
		// There is no art: a blank, inactive placeholder named by its path.
		public static Object Load (string path)
		{
			GameObject placeholder = new GameObject (path);
			placeholder.SetActive (false);
			return placeholder;
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}

#pragma warning disable 660, 661
	public class Object
	{
		internal bool destroyed;

		// Once destroyed, an object compares equal to null.
		public static bool operator == (Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : (object)a == b;
		public static bool operator != (Object a, Object b) => !(a == b);

		/// <summary>
		/// Only GameObjects can be copied here: a component passed in becomes null and the copy
		/// throws. Unity instead copies the component's game object and returns the copied
		/// component.
		/// </summary>
		public static T Instantiate<T> (T original) where T : Object => (T)(Object)Engine.Clone (original as GameObject, null, null, default);
		public static T Instantiate<T> (T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object => (T)(Object)Engine.Clone (original as GameObject, parent, position, rotation);

		// Takes effect at the end of the frame, children with it.
		public static void Destroy (Object obj) => Engine.pending.Add ((GameObject)obj);
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> scene = new List<GameObject> ();
		internal readonly List<Component> components = new List<Component> ();
		public string name;
		public string tag = "Untagged";
		public readonly Transform transform;
		public bool activeSelf { get; private set; } = true;

		public GameObject (string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			scene.Add (this);
		}

		public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// Only sets the flag. Unity also sends Awake to components of an object activated for the
		/// first time, plus OnEnable or OnDisable, and this stub does none of that.
		/// </summary>
		public void SetActive (bool value) => activeSelf = value;

		/// <summary>
		/// A tag that is not defined just gives false here; Unity reports an error for a tag not
		/// defined in the project.
		/// </summary>
		public bool CompareTag (string tag) => this.tag == tag;

		public T AddComponent<T> () where T : Component, new ()
		{
			T component = new T { gameObject = this };
			components.Add (component);
			if (activeInHierarchy) {
				Engine.Send (component, "Awake");
			}
			return component;
		}

		public T GetComponent<T> () => components.OfType<T> ().FirstOrDefault ();

		/// <summary>
		/// Searches inactive children as well, unlike Unity's GetComponentInChildren, which by
		/// default skips components on inactive objects.
		/// </summary>
		public T GetComponentInChildren<T> () => components.OfType<T> ()
			.Concat (transform.children.Select (child => child.gameObject.GetComponentInChildren<T> ()))
			.FirstOrDefault (component => component != null);
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }

		public bool CompareTag (string tag) => gameObject.CompareTag (tag);
		public T GetComponent<T> () => gameObject.GetComponent<T> ();
		public T GetComponentInChildren<T> () => gameObject.GetComponentInChildren<T> ();

		internal Component CloneFor (GameObject owner)
		{
			Component copy = (Component)MemberwiseClone ();
			copy.gameObject = owner;
			return copy;
		}
	}

	// World position = parent's position + localPosition, with no rotation or scale in the sum.
	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform> ();
		private Transform parentTransform;
		public Vector3 localPosition;
		public Quaternion rotation;
		public Vector3 localScale = new Vector3 (1f, 1f, 1f);

		public Vector3 position {
			get => parentTransform is null ? localPosition : parentTransform.position + localPosition;
			set => localPosition = parentTransform is null ? value : value - parentTransform.position;
		}

		public Transform parent {
			get => parentTransform;
			set {
				parentTransform?.children.Remove (this);
				parentTransform = value;
				value?.children.Add (this);
			}
		}

		public int childCount => children.Count;
		public Transform GetChild (int index) => children[index];
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		public void StartCoroutine (IEnumerator routine) => Engine.Resume (this, routine);
	}

	public class SpriteRenderer : Component
	{
		public Color color = new Color (1f, 1f, 1f);
		public bool enabled = true;
	}

	public class ParticleSystem : Component
	{
		public Color startColor;
	}

	// There is no sound: Play prints the source's name.
	public class AudioSource : Component
	{
		public void Play () => System.Console.WriteLine ("sound: " + gameObject.name);
	}

	// A box of this size around the transform's position.
	public class Collider2D : Component
	{
		public Vector2 size = new Vector2 (1f, 1f);
	}

	// Orthographic; the camera's centre is at the screen's centre.
	public class Camera : Component
	{
		public float orthographicSize = 5f;
		public float aspect => (float)Screen.width / Screen.height;

		public static Camera main => GameObject.scene
			.Where (g => g.CompareTag ("MainCamera") && g.activeInHierarchy).Select (g => g.GetComponent<Camera> ()).FirstOrDefault ();

		public Vector3 WorldToScreenPoint (Vector3 point)
		{
			float pixels = Screen.height / (2f * orthographicSize);
			Vector3 d = point - transform.position;
			return new Vector3 (d.x * pixels + Screen.width / 2f, d.y * pixels + Screen.height / 2f, d.z);
		}
	}

	/// <summary>
	/// The stand-in's own: runs frames as the Unity player does, in fixed steps of 1/60 s, with the
	/// host's taps, and clears the scene for a new one.
	/// </summary>
	public static class Engine
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		internal static readonly List<GameObject> pending = new List<GameObject> ();
		private static readonly List<(MonoBehaviour owner, IEnumerator routine, float until)> routines = new List<(MonoBehaviour, IEnumerator, float)> ();
		private static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)> ();
		private static int frame;

		public static void Clear ()
		{
			pending.AddRange (GameObject.scene);
			Flush ();
			routines.Clear ();
			contacts.Clear ();
			frame = 0;
			Time.time = 0f;
			Random.random = new System.Random (1);
		}

		// One frame; tapX, when given, is a tap at that pixel x during it.
		public static void Step (float? tapX = null)
		{
			Time.time = ++frame * Time.deltaTime;
			Input.down = tapX.HasValue;
			if (Input.down) {
				Input.mousePosition = new Vector3 (tapX.Value, Screen.height / 2f, 0f);
			}
			List<Component> live = GameObject.scene.Where (g => g.activeInHierarchy).SelectMany (g => g.components).ToList ();
			foreach (MonoBehaviour behaviour in live.OfType<MonoBehaviour> ().Where (b => !b.started).ToList ()) {
				behaviour.started = true;
				Send (behaviour, "Start");
			}
			SendAll (live, "FixedUpdate");
			Trigger (live.OfType<Collider2D> ().ToList ());
			SendAll (live, "Update");
			foreach (var r in routines.ToList ()) {
				if (r.owner.destroyed) {
					routines.Remove (r);
				} else if (Time.time + 1e-4f >= r.until) {
					routines.Remove (r);
					Resume (r.owner, r.routine);
				}
			}
			Flush ();
		}

		// Runs to the next yield; a WaitForSeconds resumes after that much game time.
		internal static void Resume (MonoBehaviour owner, IEnumerator routine)
		{
			if (routine.MoveNext ()) {
				routines.Add ((owner, routine, Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f)));
			}
		}

		// Messages are called by name, private methods too.
		internal static void Send (Component component, string message, params object[] args)
		{
			component.GetType ().GetMethod (message, Members)?.Invoke (component, BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		private static void SendAll (List<Component> live, string message)
		{
			foreach (MonoBehaviour behaviour in live.OfType<MonoBehaviour> ()) {
				if (behaviour.gameObject.activeInHierarchy) {
					Send (behaviour, message);
				}
			}
		}

		// Both objects get OnTriggerEnter2D when two boxes begin to overlap.
		private static void Trigger (List<Collider2D> colliders)
		{
			var now = new HashSet<(Collider2D, Collider2D)> ();
			for (int i = 0; i < colliders.Count; i++) {
				for (int j = i + 1; j < colliders.Count; j++) {
					Collider2D a = colliders[i], b = colliders[j];
					Vector3 d = a.transform.position - b.transform.position;
					// Any two overlapping boxes trigger here. Unity sends OnTriggerEnter2D only
					// when a collider is a trigger and a Rigidbody2D is involved, and its
					// Collider2D has no size of its own.
					if (System.Math.Abs (d.x) * 2f < a.size.x + b.size.x && System.Math.Abs (d.y) * 2f < a.size.y + b.size.y
						&& now.Add ((a, b)) && !contacts.Contains ((a, b))) {
						a.gameObject.components.ForEach (c => Send (c, "OnTriggerEnter2D", b));
						b.gameObject.components.ForEach (c => Send (c, "OnTriggerEnter2D", a));
					}
				}
			}
			contacts = now;
		}

		private static void Flush ()
		{
			while (pending.Count > 0) {
				GameObject gameObject = pending[0];
				pending.RemoveAt (0);
				Kill (gameObject);
			}
		}

		private static void Kill (GameObject gameObject)
		{
			if (gameObject.destroyed) {
				return;
			}
			gameObject.destroyed = true;
			GameObject.scene.Remove (gameObject);
			gameObject.transform.parent?.children.Remove (gameObject.transform);
			foreach (Component component in gameObject.components) {
				component.destroyed = true;
				Send (component, "OnDestroy");
			}
			foreach (Transform child in gameObject.transform.children.ToList ()) {
				Kill (child.gameObject);
			}
		}

		// Copies the object with its children and components, keeping its active state, and points
		// the copy's references into the original at the copy's own parts.
		internal static GameObject Clone (GameObject original, Transform parent, Vector3? position, Quaternion rotation)
		{
			var map = new Dictionary<object, object> ();
			GameObject copy = Copy (original, parent, map);
			if (position.HasValue) {
				copy.transform.position = position.Value;
				copy.transform.rotation = rotation;
			}
			List<MonoBehaviour> behaviours = map.Values.OfType<MonoBehaviour> ().ToList ();
			foreach (MonoBehaviour behaviour in behaviours) {
				foreach (FieldInfo field in behaviour.GetType ().GetFields (Members)) {
					if (field.GetValue (behaviour) is object value && map.TryGetValue (value, out object inCopy)) {
						field.SetValue (behaviour, inCopy);
					}
				}
			}
			foreach (MonoBehaviour behaviour in behaviours.Where (b => b.gameObject.activeInHierarchy)) {
				Send (behaviour, "Awake");
			}
			return copy;
		}

		private static GameObject Copy (GameObject original, Transform parent, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject (original.name) { tag = original.tag };
			copy.SetActive (original.activeSelf);
			copy.transform.parent = parent;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.rotation = original.transform.rotation;
			copy.transform.localScale = original.transform.localScale;
			map[original] = copy;
			map[original.transform] = copy.transform;
			foreach (Component component in original.components) {
				Component inCopy = component.CloneFor (copy);
				if (inCopy is MonoBehaviour behaviour) {
					behaviour.started = false;
				}
				copy.components.Add (inCopy);
				map[component] = inCopy;
			}
			foreach (Transform child in original.transform.children) {
				Copy (child.gameObject, copy.transform, map);
			}
			return copy;
		}
	}
}

namespace UnityEngine.UI
{
	// There is no screen: setting the text prints it after the object's name.
	public class Text : Component
	{
		private string value;
		public Transform rectTransform => transform;

		public string text {
			get => value;
			set {
				this.value = value;
				System.Console.WriteLine (gameObject.name + ": " + value);
			}
		}
	}
}
