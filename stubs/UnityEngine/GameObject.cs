// Stand-in for UnityEngine.GameObject: components (a script's serialized defaults), activation with its messages, and Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isPrefab;
		internal bool active = true;

		/// <summary>
		/// Any string is accepted here; Unity throws when a tag that is not defined is set.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			components.Add(new Transform { gameObject = this });
			Host.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		// A prefab and everything under it stays out of the scene: no messages, and Find doesn't see it.
		internal bool inScene { get { return !destroyed && !Root().isPrefab; } }

		GameObject Root() { return transform.parent == null ? this : transform.parent.gameObject.Root(); }

		public void SetActive(bool value)
		{
			if (value == active)
				return;
			var tree = Host.Subtree(this);
			var before = tree.ToDictionary(g => g, g => g.activeInHierarchy);
			active = value;
			if (!inScene)
				return;
			foreach (var g in tree.Where(g => before[g] != g.activeInHierarchy))
			{
				foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
				{
					if (g.activeInHierarchy)
						Host.Wake(b, true);
					else
						Host.Sleep(b);
				}
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(required.type) == null)
					AddComponent(required.type);
			}
			var component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			if (component is MonoBehaviour)
				SerializedDefaults(component);
			components.Add(component);
			Host.Wake(component, false);
			return component;
		}

		// Unity's serializer never leaves a script's public string, array or List field null: "" and empty instead.
		static void SerializedDefaults(Component script)
		{
			foreach (var f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => !f.IsInitOnly && f.GetValue(script) == null))
			{
				var type = f.FieldType;
				if (type == typeof(string))
					f.SetValue(script, "");
				else if (type.IsArray)
					f.SetValue(script, Array.CreateInstance(type.GetElementType(), 0));
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
					f.SetValue(script, Activator.CreateInstance(type));
			}
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		internal Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

		/// <summary>
		/// Searches inactive children too, unlike Unity, whose GetComponentInChildren skips
		/// inactive objects by default.
		/// </summary>
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

		internal T[] GetComponentsInChildren<T>() { return Host.Subtree(this).SelectMany(g => g.components.OfType<T>()).ToArray(); }

		public static GameObject Find(string name)
		{
			// A name with '/' is matched whole here, whereas Unity reads it as a hierarchy path.
			return Host.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
	}
}
