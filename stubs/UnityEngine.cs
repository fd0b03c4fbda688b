// Stand-in for the engine (UnityEngine): plain objects with only the members that the plug-in and the host call.
// Nothing is rendered; the asset bundle is a text file that names one asset a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }

		// The engine sends each new component or ScriptableObject its Awake, public or not.
		internal static T SendAwake<T>(T created)
		{
			created.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(created, BindingFlags.DoNotWrapExceptions, null, null, null);
			return created;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new()
		{
			return SendAwake(new T());
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
	}

	public class MonoBehaviour : Component
	{
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();

		public void SetParent(Transform parent)
		{
			parent.children.Add(this);
		}
	}

	public class GameObject : Object
	{
		private readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public Transform transform { get; }

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { name = name, gameObject = this };
			components.Add(component);
			return SendAwake(component);
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		// The object's own components, then its children's, depth first in child order; all objects count as active.
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return ComponentsInChildren().OfType<T>().ToArray();
		}

		private IEnumerable<Component> ComponentsInChildren()
		{
			return components.Concat(transform.children.SelectMany(child => child.gameObject.ComponentsInChildren()));
		}
	}

	public class Renderer : Component
	{
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		public Shader shader;
	}

	public class Sprite : Object
	{
	}

	public class Mesh : Object
	{
	}

	public class AssetBundle : Object
	{
		private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static AssetBundle LoadFromStream(Stream stream)
		{
			AssetBundle bundle = new AssetBundle();
			foreach (string assetName in new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				bundle.assets[assetName] = null;
			}
			return bundle;
		}

		// An asset is made, blank, on its first load; later loads of that name give the same object.
		public T LoadAsset<T>(string name) where T : Object, new()
		{
			if (!assets.TryGetValue(name, out Object asset))
			{
				return null;
			}
			return (assets[name] = asset ?? new T { name = name }) as T;
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off,
		On
	}
}
