// Stand-in for the game (RoR2, RoR2.ContentManagement): only what the plugin names and what the host, here the
// example, must call. The host sets the body prefabs and the unlockables, and loads a language.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
	public enum BodyIndex
	{
	}

	/// <summary>
	/// Runs the actions handed to CallWhenAvailable once MakeAvailable is called, or at once after that.
	/// </summary>
	public class ResourceAvailability
	{
		private          bool         available;
		private readonly List<Action> pending = new List<Action>();

		public void CallWhenAvailable(Action callback)
		{
			if(available)
			{
				callback();
				return;
			}
			pending.Add(callback);
		}

		public void MakeAvailable()
		{
			available = true;
			foreach(var callback in pending)
			{
				callback();
			}
			pending.Clear();
		}
	}

	public static class BodyCatalog
	{
		public  static ResourceAvailability availability = new ResourceAvailability();
		public  static SkinDef[][]          skins        = Array.Empty<SkinDef[]>();
		private static GameObject[]         bodyPrefabs  = Array.Empty<GameObject>();

		/// <summary>
		/// The host's call: sets the bodies, takes each one's skins from its model's ModelSkinController, and
		/// makes the catalog available.
		/// </summary>
		public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
		{
			bodyPrefabs = newBodyPrefabs;
			skins       = bodyPrefabs.Select(body => body.GetComponent<ModelLocator>()?.modelTransform?.gameObject.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
			availability.MakeAvailable();
		}

		public static GameObject FindBodyPrefab(string bodyName)
		{
			return bodyPrefabs.FirstOrDefault(body => body.name == bodyName);
		}

		public static BodyIndex FindBodyIndex(GameObject bodyPrefab)
		{
			return (BodyIndex) Array.IndexOf(bodyPrefabs, bodyPrefab);
		}
	}

	public class ModelLocator : MonoBehaviour
	{
		public Transform modelTransform;
	}

	public class ModelSkinController : MonoBehaviour
	{
		public SkinDef[] skins;
	}

	public class CharacterModel
	{
		public struct RendererInfo
		{
			public Material          defaultMaterial;
			public ShadowCastingMode defaultShadowCastingMode;
			public bool              ignoreOverlays;
			public Renderer          renderer;
		}
	}

	public class UnlockableDef : ScriptableObject
	{
		public string cachedName;
	}

	public class SkinDef : ScriptableObject
	{
		public struct GameObjectActivation
		{
		}

		public struct MeshReplacement
		{
			public Mesh     mesh;
			public Renderer renderer;
		}

		public struct MinionSkinReplacement
		{
		}

		public struct ProjectileGhostReplacement
		{
		}

		/// <summary>
		/// What the game applies: the renderer infos and mesh replacements as they stood when the skin was
		/// baked.
		/// </summary>
		public class RuntimeSkin
		{
			public CharacterModel.RendererInfo[] rendererInfos;
			public MeshReplacement[]             meshReplacements;
		}

		public Sprite                        icon;
		public string                        nameToken;
		public GameObject                    rootObject;
		public SkinDef[]                     baseSkins;
		public UnlockableDef                 unlockableDef;
		public GameObjectActivation[]        gameObjectActivations;
		public CharacterModel.RendererInfo[] rendererInfos;
		public MeshReplacement[]             meshReplacements;
		public MinionSkinReplacement[]       minionSkinReplacements;
		public ProjectileGhostReplacement[]  projectileGhostReplacements;
		private RuntimeSkin                  runtimeSkin;

		private void Awake()
		{
			Bake();
		}

		/// <summary>
		/// Bakes the skin the first time it is called, and gives that baked skin on every later call.
		/// </summary>
		public RuntimeSkin Bake()
		{
			return runtimeSkin ?? (runtimeSkin = new RuntimeSkin
			{
				rendererInfos    = rendererInfos?.ToArray() ?? Array.Empty<CharacterModel.RendererInfo>(),
				meshReplacements = meshReplacements?.ToArray() ?? Array.Empty<MeshReplacement>(),
			});
		}
	}

	public class Language
	{
		private readonly Dictionary<string, string> ownStrings;
		private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

		public Language(Dictionary<string, string> ownStrings)
		{
			this.ownStrings = ownStrings;
		}

		/// <summary>
		/// Fills the table anew from the language's own strings, dropping any set since. Not inlined, so that a
		/// hook on it holds for every caller.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void LoadStrings()
		{
			strings.Clear();
			foreach(var pair in ownStrings)
			{
				strings[pair.Key] = pair.Value;
			}
		}

		public void SetStringByToken(string token, string value)
		{
			strings[token] = value;
		}

		/// <summary>
		/// The string for token, or the token itself where the language has none.
		/// </summary>
		public string GetStringByToken(string token)
		{
			return strings.TryGetValue(token, out var value) ? value : token;
		}
	}
}

namespace RoR2.ContentManagement
{
	public static class ContentManager
	{
		public static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();
	}
}
