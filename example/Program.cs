// The start: does the plugin loader's and the game's part on the stand-ins in stubs/, then prints what the
// plugin added to EnforcerBody.
using System;
using System.Collections.Generic;
using BastionGuardEnforcer;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace Example
{
	public static class Program
	{
		public static readonly string[] rendererNames = { "meshEnforcer", "meshEnforcerPauldron", "meshEnforcerShield", "meshSexforcerShieldGlass" };

		public static void Main()
		{
			var body     = BuildEnforcerBody();
			var language = StartGame(body);
			foreach(var skin in BodyCatalog.skins[(int) BodyCatalog.FindBodyIndex(body)])
			{
				Console.WriteLine($"{language.GetStringByToken(skin.nameToken)}: icon {skin.icon?.name ?? "none"}, base skin {skin.baseSkins?[0].name ?? "none"}, unlockable {skin.unlockableDef?.cachedName ?? "none"}");
				for(var i = 0; i < (skin.rendererInfos?.Length ?? 0); i++)
				{
					var info = skin.rendererInfos[i];
					Console.WriteLine($"  {info.renderer.name}: material {info.defaultMaterial.name} on {info.defaultMaterial.shader?.name}, mesh {skin.meshReplacements[i].mesh.name}");
				}
			}
		}

		/// <summary>
		/// The game's EnforcerBody: a ModelLocator whose model has a ModelSkinController with two skins and,
		/// below it, the four renderers that the plugin names.
		/// </summary>
		public static GameObject BuildEnforcerBody()
		{
			var body                                         = new GameObject("EnforcerBody");
			var model                                        = new GameObject("mdlEnforcer");
			model.transform.parent                           = body.transform;
			body.AddComponent<ModelLocator>().modelTransform = model.transform;
			foreach(var rendererName in rendererNames)
			{
				new GameObject(rendererName).AddComponent<Renderer>().gameObject.transform.parent = model.transform;
			}
			model.AddComponent<ModelSkinController>().skins  = new[] { NamedSkin("skinEnforcerDefault", "ENFORCER_SKIN_DEFAULT_NAME"), NamedSkin("skinEnforcerMastery", "ENFORCER_SKIN_MASTERY_NAME") };
			return body;
		}

		/// <summary>
		/// The loader's and the game's start: the unlockables, the plugin added as the loader adds it, the body
		/// catalog, and an English language loaded after them.
		/// </summary>
		public static Language StartGame(params GameObject[] bodies)
		{
			var unlockable                = ScriptableObject.CreateInstance<UnlockableDef>();
			unlockable.cachedName         = "Bastion Guard";
			ContentManager.unlockableDefs = new[] { unlockable };
			new GameObject("BepInEx_Manager").AddComponent<BastionGuardEnforcerPlugin>();
			BodyCatalog.SetBodyPrefabs(bodies);
			var language                  = new Language(new Dictionary<string, string> { { "ENFORCER_SKIN_DEFAULT_NAME", "Default" }, { "ENFORCER_SKIN_MASTERY_NAME", "Mastery" } });
			language.LoadStrings();
			return language;
		}

		private static SkinDef NamedSkin(string name, string nameToken)
		{
			var skin       = ScriptableObject.CreateInstance<SkinDef>();
			skin.name      = name;
			skin.nameToken = nameToken;
			return skin;
		}
	}
}
