// Stand-in for Unity's player loop: simulated frames of a fixed step, the scripts' messages in Unity's order,
// coroutines, deferred Destroy, and Instantiate copying an object as Unity's serialization does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public static class Host
	{
		public static float deltaTime = 1f / 60f;

		internal static int frame;
		internal static double now;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
		static readonly List<Action> deferred = new List<Action>();

		/// <summary>Empties the scene and starts time again; PlayerPrefs are kept, as on a device.</summary>
		public static void Reset()
		{
			foreach (var g in objects)
			{
				g.destroyed = true;
				g.components.ForEach(c => c.destroyed = true);
			}
			objects.Clear();
			routines.Clear();
			doomed.Clear();
			deferred.Clear();
			frame = 0;
			now = 0;
			Input.Reset();
			Application.Reset();
			Random.Reset();
			Social.Reset();
			Analytics.Analytics.Reset();
			HutongGames.PlayMaker.FsmVariables.Reset();
			VoxelBusters.NativePlugins.NPBinding.Reset();
		}

		/// <summary>Makes an object that is kept out of the scene, as a prefab is; build its children under it.</summary>
		public static GameObject Prefab(string name)
		{
			return new GameObject(name) { isPrefab = true };
		}

		/// <summary>The key is down in the next frame and up in the one after.</summary>
		public static void Press(KeyCode key) { Input.Press(key); }

		public static void Run(float seconds)
		{
			var end = now + seconds - 1e-6;
			while (now < end)
				Frame();
		}

		/// <summary>
		/// Only Start and Update are sent each frame; unlike Unity, FixedUpdate and LateUpdate
		/// never run here.
		/// </summary>
		public static void Frame()
		{
			frame++;
			now = frame * (double)deltaTime;
			Input.NextFrame();
			var calls = deferred.ToArray();
			deferred.Clear();
			foreach (var call in calls)
				call();
			foreach (var b in Behaviours().Where(b => !b.started))
			{
				if (Live(b))
				{
					b.started = true;
					var routine = Send(b, "Start") as IEnumerator;
					if (routine != null)
						StartCoroutine(b, routine);
				}
			}
			foreach (var b in Behaviours().Where(b => b.started))
			{
				if (Live(b))
					Send(b, "Update");
			}
			foreach (var r in routines.ToArray())
			{
				if (routines.Contains(r) && r.frame < frame && now >= r.resumeAt - 1e-6)
					Step(r);
			}
			foreach (var d in doomed.ToArray())
			{
				if (now >= d.Value - 1e-6)
				{
					doomed.Remove(d);
					Kill(d.Key);
				}
			}
		}

		// Runs an action at the start of the next frame, as a reply from outside the game arrives.
		internal static void Defer(Action call) { deferred.Add(call); }

		internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => g.inScene).ToList(); }

		internal static List<GameObject> Subtree(GameObject root)
		{
			var list = new List<GameObject> { root };
			foreach (var child in root.transform.children)
				list.AddRange(Subtree(child.gameObject));
			return list;
		}

		static List<MonoBehaviour> Behaviours() { return SceneObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList(); }

		static bool Live(MonoBehaviour b) { return !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy; }

		internal static void LevelLoaded(int level)
		{
			foreach (var b in Behaviours().Where(Live))
				Send(b, "OnLevelWasLoaded", level);
		}

		internal static void Wake(Component c, bool enable)
		{
			var b = c as MonoBehaviour;
			if (b == null || !b.gameObject.inScene || !b.gameObject.activeInHierarchy)
				return;
			if (!b.awoken)
			{
				b.awoken = true;
				Send(b, "Awake");
			}
			else if (!enable)
				return;
			if (b.enabled)
				Send(b, "OnEnable");
		}

		// A behaviour turned off: OnDisable, and the coroutines of an object that goes inactive stop.
		internal static void Sleep(MonoBehaviour b)
		{
			if (b.awoken && b.enabled && b.gameObject.activeInHierarchy)
				Send(b, "OnDisable");
			routines.RemoveAll(r => r.owner == (object)b);
		}

		internal static object Send(Component c, string message, params object[] args)
		{
			for (var t = c.GetType(); t != null; t = t.BaseType)
			{
				var method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
				if (method == null)
					continue;
				try
				{
					// An exception from a message reaches the caller here, while Unity logs it and
					// goes on with the other scripts.
					return method.Invoke(c, args);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
			return null;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var r = new Coroutine { owner = owner, routine = routine };
			routines.Add(r);
			Step(r);
			return r;
		}

		/// <summary>
		/// Only WaitForSeconds delays a coroutine; any other yielded value, even a Coroutine,
		/// resumes it next frame, whereas Unity waits for a yielded Coroutine to finish.
		/// </summary>
		static void Step(Coroutine r)
		{
			if (!r.routine.MoveNext())
			{
				routines.Remove(r);
				return;
			}
			var wait = r.routine.Current as WaitForSeconds;
			r.frame = frame;
			r.resumeAt = now + (wait == null ? 0 : wait.seconds);
		}

		internal static void Destroy(Object obj, float t)
		{
			if (obj != null)
				doomed.Add(new KeyValuePair<Object, double>(obj, now + t));
		}

		static void Kill(Object obj)
		{
			if (obj == null)
				return;
			var g = obj as GameObject;
			if (g == null)
			{
				var c = (Component)obj;
				if (c is MonoBehaviour)
					Sleep((MonoBehaviour)c);
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			var tree = Subtree(g);
			foreach (var b in tree.SelectMany(x => x.components.OfType<MonoBehaviour>()).ToList())
			{
				Sleep(b);
				if (b.awoken)
					Send(b, "OnDestroy");
			}
			foreach (var x in tree)
			{
				x.destroyed = true;
				foreach (var c in x.components)
					c.destroyed = true;
				objects.Remove(x);
			}
			g.transform.SetParent(null, false);
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion rotation)
		{
			var component = original as Component;
			var source = component == null ? (GameObject)original : component.gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var copy = CopyTree(source, null, map);
			copy.name = source.name + "(Clone)";
			if (position.HasValue)
			{
				copy.transform.position = position.Value;
				copy.transform.rotation = rotation;
			}
			foreach (var pair in map.ToList())
			{
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
			}
			foreach (var c in Subtree(copy).SelectMany(g => g.components).ToList())
				Wake(c, false);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject from, Transform parent, Dictionary<object, object> map)
		{
			var to = new GameObject(from.name) { tag = from.tag, layer = from.layer, active = from.active };
			map[from] = to;
			map[from.transform] = to.transform;
			to.transform.SetParent(parent, false);
			to.transform.localPosition = from.transform.localPosition;
			to.transform.rotation = from.transform.rotation;
			to.transform.localScale = from.transform.localScale;
			foreach (var c in from.components.Skip(1))
			{
				var made = (Component)Activator.CreateInstance(c.GetType(), true);
				made.gameObject = to;
				if (c is Behaviour)
					((Behaviour)made).isEnabled = ((Behaviour)c).isEnabled;
				to.components.Add(made);
				map[c] = made;
			}
			foreach (var child in from.transform.children)
				CopyTree(child.gameObject, to.transform, map);
			return to;
		}

		// Public fields of the game's scripts, and all the state of these stand-ins, as Unity serializes them.
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Public fields marked NonSerialized are copied too, though Unity leaves them
					// out of a clone.
					if (f.IsPublic || t.Assembly == typeof(Host).Assembly)
						f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
			}
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null)
				return null;
			object done;
			var type = value.GetType();
			// Delegates are shared with the original here; Unity does not serialize them, so its
			// clone would not carry them over.
			if (type.IsValueType || value is string || value is Delegate)
				return value;
			// The map keeps shared and cyclic references shared in the copy; Unity's serializer
			// copies a plain class separately at each field that refers to it.
			if (map.TryGetValue(value, out done))
				return done;
			if (value is Object)
				return value;
			var array = value as Array;
			if (array != null)
			{
				var copy = (Array)array.Clone();
				map[value] = copy;
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			var list = value as IList;
			if (list != null)
			{
				var copy = (IList)Activator.CreateInstance(type);
				map[value] = copy;
				foreach (var item in list)
					copy.Add(CopyValue(item, map));
				return copy;
			}
			var plain = RuntimeHelpers.GetUninitializedObject(type);
			map[value] = plain;
			for (var t = type; t != null; t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(plain, CopyValue(f.GetValue(value), map));
			}
			return plain;
		}

		internal static string[] ReadResource(string file)
		{
			return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", file));
		}
	}
}
