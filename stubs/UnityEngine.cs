// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering, UnityEngine.AddressableAssets): only
// the members that the plugin, the example and the tests call. No renderer, scene or frame loop: objects are
// plain .NET objects, and AddComponent sends Awake and then Start, standing in for the first frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		/// <summary>
		/// As in the engine, an object converts to false when it is missing.
		/// </summary>
		public static implicit operator bool(Object obj)
		{
			return !ReferenceEquals(obj, null);
		}

		/// <summary>
		/// Sends an engine message such as Awake or Start, private or not, where the class has it.
		/// </summary>
		internal static void SendMessage(object target, string message)
		{
			target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(target, null);
		}

		/// <summary>
		/// Names an asset after its file, whichever separator its path uses.
		/// </summary>
		internal static T Named<T>(string path) where T : Object, new()
		{
			return new T { name = Path.GetFileNameWithoutExtension(path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1)) };
		}
	}

	public class GameObject : Object
	{
		private readonly List<Component> components = new List<Component>();

		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			components.Add(component);
			SendMessage(component, "Awake");
			SendMessage(component, "Start");
			return component;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public override string name
		{
			get => gameObject.name;
			set => gameObject.name = value;
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		private           Transform       parentTransform;

		public Transform parent
		{
			get => parentTransform;
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				parentTransform?.children.Add(this);
			}
		}
	}

	public class MonoBehaviour : Component
	{
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new()
		{
			var instance = new T();
			SendMessage(instance, "Awake");
			return instance;
		}
	}

	public class Renderer : Component
	{
	}

	public class Material : Object
	{
		public Shader shader;
	}

	public class Shader : Object
	{
	}

	public class Sprite : Object
	{
	}

	public class Mesh : Object
	{
	}

	/// <summary>
	/// Reads the placeholder bundle: a text file listing one asset path a line. Each listed path gives one
	/// asset named after its file, the same instance on every load.
	/// </summary>
	public class AssetBundle : Object
	{
		private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static AssetBundle LoadFromStream(Stream stream)
		{
			var bundle = new AssetBundle();
			using (var reader = new StreamReader(stream))
			{
				for(var path = reader.ReadLine(); path != null; path = reader.ReadLine())
				{
					bundle.assets[path] = null;
				}
			}
			return bundle;
		}

		public T LoadAsset<T>(string name) where T : Object, new()
		{
			if(!assets.TryGetValue(name, out var asset))
			{
				return null;
			}
			return (T)(assets[name] = asset ?? Named<T>(name));
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		On = 1,
	}
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public struct AsyncOperationHandle<T>
	{
		private readonly T result;

		internal AsyncOperationHandle(T result)
		{
			this.result = result;
		}

		public T WaitForCompletion()
		{
			return result;
		}
	}
}

namespace UnityEngine.AddressableAssets
{
	/// <summary>
	/// The game's content by address: each address loads one asset named after its file, the same instance
	/// every time.
	/// </summary>
	public static class Addressables
	{
		private static readonly Dictionary<object, Object> loaded = new Dictionary<object, Object>();

		public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object, new()
		{
			if(!loaded.TryGetValue(key, out var asset))
			{
				loaded[key] = asset = Object.Named<T>(key.ToString());
			}
			return new AsyncOperationHandle<T>((T)asset);
		}
	}
}
