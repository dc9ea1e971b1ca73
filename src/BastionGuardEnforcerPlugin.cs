/*
 * Registers four extra skins for the body named EnforcerBody, built from meshes, materials and
 * icons in an asset bundle embedded in the plugin assembly. Start loads that bundle, swaps the
 * shader on sixteen of the bundle's materials for one loaded through Addressables, hooks
 * Language.LoadStrings so the four skin name tokens resolve, and defers skin creation until the
 * body catalog is available. Skin creation temporarily replaces SkinDef.Awake with an empty hook.
 * Four near-identical methods each build a SkinDef and append it to the model's
 * ModelSkinController and to BodyCatalog.skins. A failure inside one skin method is logged and
 * stops only that skin, and TryCatchThrow labels which field assignment failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace BastionGuardEnforcer
{
	/// <summary>
	/// BepInEx reads this attribute to identify and load the plugin, using the three constants
	/// below.
	/// </summary>
	[BepInPlugin(pluginGUID, pluginName, pluginVersion)]
	public class BastionGuardEnforcerPlugin : BaseUnityPlugin
	{
		/// <summary>
		/// Identity passed to BepInPlugin; BepInEx uses the GUID to tell this plugin apart from
		/// others.
		/// </summary>
		public const string pluginGUID    = "com.FenbeVik.BastionGuardEnforcer";
		public const string pluginName    = "Bastion Guard Enforcer";
		public const string pluginVersion = "1.0.1";

		/// <summary>
		/// Set once in Start from the embedded resource, and every asset lookup in this class reads
		/// from it. It must be loaded before ReplaceShaders or any skin method runs.
		/// </summary>
		private                 static AssetBundle assetBundle;
		/// <summary>
		/// Collects each material whose shader ReplaceShaders swapped; in this class entries are
		/// only ever added.
		/// </summary>
		private static readonly List<Material>     materialsWithRoRShader = new List<Material>();

		/// <summary>
		/// Assigned at the start of Start and null until then.
		/// </summary>
		internal static BastionGuardEnforcerPlugin Instance { get ; private set; }
		/// <summary>
		/// The null-conditional yields null instead of throwing when Instance is unset. Callers
		/// below call logging methods on the result directly, so they rely on Start having already
		/// run.
		/// </summary>
		internal static ManualLogSource            InstanceLogger => Instance?.Logger;

		/// <summary>
		/// Unity calls Start once on this component, and all setup happens here.
		/// </summary>
		private void Start()
		{
			// Set first so that InstanceLogger works for everything started below.
			Instance = this;
			// Reads the bundle embedded as a manifest resource in this assembly;
			// GetManifestResourceStream returns null when no resource has that name.
			using (Stream manifestStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BastionGuardEnforcer.fenbevikbastionguardenforcer"))
			{
				assetBundle = AssetBundle.LoadFromStream(manifestStream);
			}
			// Defers skin registration until BodyCatalog is ready, because the skin methods look
			// up the body prefab and body index there.
			BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
			// The detour receives the original method and the Language instance, so
			// LanguageLoadStrings can run the original first and then add its tokens.
			HookEndpointManager.Add(typeof(Language).GetMethod(nameof(Language.LoadStrings)), (Action<Action<Language>, Language>) LanguageLoadStrings);
			// Runs synchronously: the shader load blocks, and the bundle materials are patched
			// before Start returns.
			ReplaceShaders();
		}

		/// <summary>
		/// Each listed path must exist in the bundle. LoadAsset returns null for a missing one, and
		/// the shader assignment then throws, which stops the loop and leaves the later materials
		/// unpatched.
		/// </summary>
		private static void ReplaceShaders()
		{
			// The sixteen paths are four material slots (body, armour, shield, wood) times four
			// finishes. They are the same paths the skin methods load for their renderer infos.
			LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", new []
											{
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Body Steel.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Armour Steel.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Shield Steel.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Wood Steel.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Body Gold.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Armour Gold.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Shield Gold.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Wood Gold.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Body Bronze.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Armour Bronze.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Shield Bronze.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Wood Bronze.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Body Silver.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Armour Silver.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Shield Silver.mat",
												"Assets/Scenes/Enforcer/Bastion Guard/Materials/Wood Silver.mat",
											});
		}

		/// <summary>
		/// WaitForCompletion blocks until the Addressables load finishes, so the shader is ready
		/// before any material is touched. That one shader instance is assigned to every listed
		/// material.
		/// </summary>
		private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
		{
			var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
			foreach(var materialPath in materialPaths)
			{
				var material = assetBundle.LoadAsset<Material>(materialPath);
				// Assigning the shader changes the loaded material object in place; it does not
				// make a new material.
				material.shader = shader;
				materialsWithRoRShader.Add(material);
			}
		}

		/// <summary>
		/// Marks an exception raised inside TryCatchThrow. Message holds the field label and
		/// InnerException the original error, which the skin methods' first catch block logs
		/// separately.
		/// </summary>
		private class FieldException: Exception
		{
			public FieldException(string message, Exception innerException) : base(message, innerException)
			{
			}
		}

		/// <summary>
		/// Calling orig first lets the base strings load. The four tokens are set afterwards so
		/// they are present on each Language whose strings load, and they match the nameToken of
		/// each skin.
		/// </summary>
		private static void LanguageLoadStrings(Action<Language> orig, Language self)
		{
			orig(self);
			self.SetStringByToken("FENBEVIK_SKIN_GUARD_STEEL_NAME", "Guard Steel");
			self.SetStringByToken("FENBEVIK_SKIN_GUARD_GOLD_NAME", "Guard Gold");
			self.SetStringByToken("FENBEVIK_SKIN_GUARD_BRONZE_NAME", "Guard Bronze");
			self.SetStringByToken("FENBEVIK_SKIN_GUARD_SILVER_NAME", "Guard Silver");
		}

		/// <summary>
		/// Replacement body for SkinDef.Awake that never calls orig, so while it is installed Awake
		/// does nothing.
		/// </summary>
		private static void Nothing(Action<SkinDef> orig, SkinDef self)
		{
		}

		/// <summary>
		/// Unity calls Awake on a ScriptableObject during CreateInstance. With the empty hook
		/// installed, the SkinDefs created by the four methods skip SkinDef.Awake, and the hook is
		/// removed once they finish.
		/// </summary>
		private static void BodyCatalogInit()
		{
			// SkinDef.Awake is non-public, so it is found by reflection with the NonPublic and
			// Instance flags.
			var method = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
			HookEndpointManager.Add(method, (Action<Action<SkinDef>, SkinDef>) Nothing);
			// The call order sets the order in which the skins are appended: steel, gold, bronze,
			// silver.
			AddEnforcerBodyGuardSteelSkin();
			AddEnforcerBodyGuardGoldSkin();
			AddEnforcerBodyGuardBronzeSkin();
			AddEnforcerBodyGuardSilverSkin();
			// Removed with the same method and an equal delegate, so HookEndpointManager can match
			// it to the earlier Add. Each skin method handles errors in its body with its own
			// catch blocks, so one failing skin does not skip this line.
			HookEndpointManager.Remove(method, (Action<Action<SkinDef>, SkinDef>) Nothing);
		}

		/// <summary>
		/// Builds one SkinDef and appends it to the skin list. A missing body, ModelLocator or
		/// ModelSkinController logs a warning and returns with nothing changed. Any exception
		/// before the final three lines also leaves the controller and catalog untouched, because
		/// the skin is only appended at the end.
		/// </summary>
		private static void AddEnforcerBodyGuardSteelSkin()
		{
			const string bodyName = "EnforcerBody";
			const string skinName = "Guard Steel";
			try
			{
				var body = BodyCatalog.FindBodyPrefab(bodyName);
				// Uses Unity's bool conversion, so a destroyed object counts as missing just like
				// null.
				if(!body)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
					return;
				}

				var modelLocator = body.GetComponent<ModelLocator>();
				if(!modelLocator)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
					return;
				}

				// modelTransform is read without a check. If it is null, the
				// NullReferenceException goes to the general catch below.
				var model           = modelLocator.modelTransform.gameObject;
				var skinController  = model ? model.GetComponent<ModelSkinController>() : null;
				if(!skinController)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}
				// Passing true includes inactive children, so renderers on disabled parts of the
				// model can still be found by name.
				var renderers = model.GetComponentsInChildren<Renderer>(true);
				// Runs while the empty Awake hook from BodyCatalogInit is installed.
				var skin                    = ScriptableObject.CreateInstance<SkinDef>();
				// Each TryCatchThrow label names the field group in the log if that assignment
				// throws. A missing icon does not throw: LoadAsset returns null and the skin gets
				// no icon.
				TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\BastionGuardEnforcer\Icons\Guard SteelIcon.png"));
				skin.name        			= skinName;
				skin.nameToken   			= "FENBEVIK_SKIN_GUARD_STEEL_NAME";
				skin.rootObject  			= model;
				// Requires at least two existing skins, since index 1 is the second entry. With
				// only one skin, the IndexOutOfRangeException is reported under the label Base
				// Skins.
				TryCatchThrow("Base Skins", () => skin.baseSkins = new []{skinController.skins[1]});
				// FirstOrDefault yields null when no unlockable has that cached name. The skin is
				// then created with no unlockable instead of failing.
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Bastion Guard"));
				// Shared empty arrays keep these fields non-null.
				TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
				// The four entries each pair a bundle material with a renderer found by exact
				// name. First throws InvalidOperationException if a name is absent; that is
				// reported as Renderer Infos, and the whole skin is abandoned.
				TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new []
				{
					new CharacterModel.RendererInfo()
					{
						// This path is one of those ReplaceShaders patched.
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Body Steel.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshEnforcer")
					},
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Armour Steel.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshEnforcerPauldron")
					},
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Shield Steel.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshEnforcerShield")
					},
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Wood Steel.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshSexforcerShieldGlass")
					},
				});
				// Uses the same four renderers as the renderer infos, each given a bundle mesh.
				// These mesh paths are shared by all four skins; only the materials and icon
				// differ.
				TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new[]
				{
					new SkinDef.MeshReplacement()
					{
						// A missing mesh path gives null here without throwing; only a missing
						// renderer name throws.
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerBody.mesh"),
						renderer                   = renderers.First(r => r.name == "meshEnforcer")
					},
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerArmour.mesh"),
						renderer                   = renderers.First(r => r.name == "meshEnforcerPauldron")
					},
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerShieldMetal.mesh"),
						renderer                   = renderers.First(r => r.name == "meshEnforcerShield")
					},
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerShieldWood.mesh"),
						renderer                   = renderers.First(r => r.name == "meshSexforcerShieldGlass")
					},
				});
				TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
				TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

				// Array.Resize allocates a new array one element longer, copies the old entries,
				// and writes it back through ref into the controller's field. For example, 3 skins
				// become 4, and the new skin goes to index 3.
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				// After the resize, index Length - 1 is the new last slot.
				skinController.skins[skinController.skins.Length - 1] = skin;
				// Points the catalog's entry for this body at the controller's new array so both
				// see the added skin. The body index is cast to int to index the array.
				BodyCatalog.skins[(int) BodyCatalog.FindBodyIndex(body)] = skinController.skins;
			}
			catch(FieldException fieldException)
			{
				// Placed before the general catch, which would otherwise also take it. Logs the
				// field label, then the original exception instead of the wrapper.
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogWarning($"Field causing issue: {fieldException.Message}");
				// InnerException keeps the original error and its stack trace.
				InstanceLogger.LogError(fieldException.InnerException);
			}
			catch(Exception e)
			{
				// Catches any other error, such as a null modelTransform or a failure while
				// appending.
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogError(e);
			}
		}

		/// <summary>
		/// Same steps as the steel skin, using the gold icon, token and materials. It runs after
		/// steel, so if the steel skin succeeded it is already in the array this method resizes.
		/// </summary>
		private static void AddEnforcerBodyGuardGoldSkin()
		{
			const string bodyName = "EnforcerBody";
			const string skinName = "Guard Gold";
			try
			{
				var body = BodyCatalog.FindBodyPrefab(bodyName);
				if(!body)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
					return;
				}

				var modelLocator = body.GetComponent<ModelLocator>();
				if(!modelLocator)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
					return;
				}

				var model           = modelLocator.modelTransform.gameObject;
				var skinController  = model ? model.GetComponent<ModelSkinController>() : null;
				if(!skinController)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}
				var renderers = model.GetComponentsInChildren<Renderer>(true);
				var skin                    = ScriptableObject.CreateInstance<SkinDef>();
				TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\BastionGuardEnforcer\Icons\Guard GoldIcon.png"));
				skin.name        			= skinName;
				skin.nameToken   			= "FENBEVIK_SKIN_GUARD_GOLD_NAME";
				skin.rootObject  			= model;
				// Index 1 still refers to the same existing skin, because earlier additions go to
				// the end of the array.
				TryCatchThrow("Base Skins", () => skin.baseSkins = new []{skinController.skins[1]});
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Bastion Guard"));
				TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
				// Same renderer names as the steel skin, paired with the gold materials.
				TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new []
				{
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Body Gold.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshEnforcer")
					},
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Armour Gold.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshEnforcerPauldron")
					},
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Shield Gold.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshEnforcerShield")
					},
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Wood Gold.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshSexforcerShieldGlass")
					},
				});
				TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new[]
				{
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerBody.mesh"),
						renderer                   = renderers.First(r => r.name == "meshEnforcer")
					},
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerArmour.mesh"),
						renderer                   = renderers.First(r => r.name == "meshEnforcerPauldron")
					},
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerShieldMetal.mesh"),
						renderer                   = renderers.First(r => r.name == "meshEnforcerShield")
					},
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerShieldWood.mesh"),
						renderer                   = renderers.First(r => r.name == "meshSexforcerShieldGlass")
					},
				});
				TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
				TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

				// Appends after whatever the earlier methods added: a 3-skin controller with steel
				// added goes from 4 to 5.
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skin;
				BodyCatalog.skins[(int) BodyCatalog.FindBodyIndex(body)] = skinController.skins;
				
			}
			catch(FieldException fieldException)
			{
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogWarning($"Field causing issue: {fieldException.Message}");
				InstanceLogger.LogError(fieldException.InnerException);
			}
			catch(Exception e)
			{
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogError(e);
			}
		}


		/// <summary>
		/// Same steps as the steel skin, using the bronze icon, token and materials; it is the
		/// third skin appended.
		/// </summary>
		private static void AddEnforcerBodyGuardBronzeSkin()
		{
			const string bodyName = "EnforcerBody";
			const string skinName = "Guard Bronze";
			try
			{
				var body = BodyCatalog.FindBodyPrefab(bodyName);
				if(!body)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
					return;
				}

				var modelLocator = body.GetComponent<ModelLocator>();
				if(!modelLocator)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
					return;
				}

				var model           = modelLocator.modelTransform.gameObject;
				var skinController  = model ? model.GetComponent<ModelSkinController>() : null;
				if(!skinController)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}
				var renderers = model.GetComponentsInChildren<Renderer>(true);
				var skin                    = ScriptableObject.CreateInstance<SkinDef>();
				TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\BastionGuardEnforcer\Icons\Guard BronzeIcon.png"));
				skin.name        			= skinName;
				skin.nameToken   			= "FENBEVIK_SKIN_GUARD_BRONZE_NAME";
				skin.rootObject  			= model;
				TryCatchThrow("Base Skins", () => skin.baseSkins = new []{skinController.skins[1]});
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Bastion Guard"));
				TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
				// Same renderer names, paired with the bronze materials that ReplaceShaders
				// patched.
				TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new []
				{
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Body Bronze.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshEnforcer")
					},
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Armour Bronze.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshEnforcerPauldron")
					},
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Shield Bronze.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshEnforcerShield")
					},
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Wood Bronze.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshSexforcerShieldGlass")
					},
				});
				TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new[]
				{
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerBody.mesh"),
						renderer                   = renderers.First(r => r.name == "meshEnforcer")
					},
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerArmour.mesh"),
						renderer                   = renderers.First(r => r.name == "meshEnforcerPauldron")
					},
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerShieldMetal.mesh"),
						renderer                   = renderers.First(r => r.name == "meshEnforcerShield")
					},
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerShieldWood.mesh"),
						renderer                   = renderers.First(r => r.name == "meshSexforcerShieldGlass")
					},
				});
				TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
				TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

				// Appends to the end, so the bronze skin follows any earlier skins that succeeded.
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skin;
				BodyCatalog.skins[(int) BodyCatalog.FindBodyIndex(body)] = skinController.skins;
				
			}
			catch(FieldException fieldException)
			{
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogWarning($"Field causing issue: {fieldException.Message}");
				InstanceLogger.LogError(fieldException.InnerException);
			}
			catch(Exception e)
			{
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogError(e);
			}
		}

		
		/// <summary>
		/// Same steps as the steel skin, using the silver icon, token and materials. It is the last
		/// skin method, and after it BodyCatalogInit removes the Awake hook.
		/// </summary>
		private static void AddEnforcerBodyGuardSilverSkin()
		{
			const string bodyName = "EnforcerBody";
			const string skinName = "Guard Silver";
			try
			{
				var body = BodyCatalog.FindBodyPrefab(bodyName);
				if(!body)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
					return;
				}

				var modelLocator = body.GetComponent<ModelLocator>();
				if(!modelLocator)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
					return;
				}

				var model           = modelLocator.modelTransform.gameObject;
				var skinController  = model ? model.GetComponent<ModelSkinController>() : null;
				if(!skinController)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}
				var renderers = model.GetComponentsInChildren<Renderer>(true);
				var skin                    = ScriptableObject.CreateInstance<SkinDef>();
				TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\BastionGuardEnforcer\Icons\Guard SilverIcon.png"));
				skin.name        			= skinName;
				skin.nameToken   			= "FENBEVIK_SKIN_GUARD_SILVER_NAME";
				skin.rootObject  			= model;
				TryCatchThrow("Base Skins", () => skin.baseSkins = new []{skinController.skins[1]});
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Bastion Guard"));
				TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
				// Same renderer names, paired with the silver materials.
				TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new []
				{
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Body Silver.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshEnforcer")
					},
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Armour Silver.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshEnforcerPauldron")
					},
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Shield Silver.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshEnforcerShield")
					},
					new CharacterModel.RendererInfo()
					{
						defaultMaterial 			  = assetBundle.LoadAsset<Material>("Assets/Scenes/Enforcer/Bastion Guard/Materials/Wood Silver.mat"),
						defaultShadowCastingMode      = ShadowCastingMode.On,
						ignoreOverlays                = false,
						renderer                      = renderers.First(r => r.name == "meshSexforcerShieldGlass")
					},
				});
				TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new[]
				{
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerBody.mesh"),
						renderer                   = renderers.First(r => r.name == "meshEnforcer")
					},
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerArmour.mesh"),
						renderer                   = renderers.First(r => r.name == "meshEnforcerPauldron")
					},
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerShieldMetal.mesh"),
						renderer                   = renderers.First(r => r.name == "meshEnforcerShield")
					},
					new SkinDef.MeshReplacement()
					{
						mesh                       = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\BastionGuardEnforcer\Meshes\meshEnforcerShieldWood.mesh"),
						renderer                   = renderers.First(r => r.name == "meshSexforcerShieldGlass")
					},
				});
				TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
				TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

				// If all four methods succeeded, a controller that began with N skins now has N +
				// 4, with silver last.
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skin;
				BodyCatalog.skins[(int) BodyCatalog.FindBodyIndex(body)] = skinController.skins;
				
			}
			catch(FieldException fieldException)
			{
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogWarning($"Field causing issue: {fieldException.Message}");
				InstanceLogger.LogError(fieldException.InnerException);
			}
			catch(Exception e)
			{
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogError(e);
			}
		}

		/// <summary>
		/// Runs action and rethrows any exception as a FieldException, with message as the label
		/// and the original as the inner exception, so the caller's catch can name the failing
		/// field. The null-conditional makes a null action do nothing.
		/// </summary>
		private static void TryCatchThrow(string message, Action action)
		{
			try
			{
				action?.Invoke();
			}
			catch(Exception e)
			{
				// The original exception, with its stack trace, stays as InnerException, which is
				// what the caller logs.
				throw new FieldException(message, e);
			}
		}
	}
}
