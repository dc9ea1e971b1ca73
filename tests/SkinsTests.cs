/*
 * Checks the four guard skins added to EnforcerBody: their fields, their order after the body's
 * own two skins, and their bakes. It also checks that each way the body can be unfit logs one
 * warning a skin and adds none, and that a missing unlockable leaves the skins without one.
 * Console output is captured to read the log.
 */
using System;
using System.IO;
using System.Linq;
using BastionGuardEnforcer;
using Example;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class SkinsTests
	{
		private static readonly string[] metals = { "Steel", "Gold", "Bronze", "Silver" };

		public SkinsTests()
		{
			// The availability is static and stays available once made so; a fresh one per test
			// makes callbacks handed to it wait for this test's SetBodyPrefabs.
			BodyCatalog.availability = new ResourceAvailability();
		}

		[Fact]
		public void TheFourGuardSkinsAreAddedInOrderAndBakeTheirOwnRenderers()
		{
			var body       = Program.BuildEnforcerBody();
			var model      = body.GetComponent<ModelLocator>().modelTransform.gameObject;
			var controller = model.GetComponent<ModelSkinController>();
			// Index 1 is the mastery skin, which each guard skin must name as its only base skin.
			var baseSkin   = controller.skins[1];

			Program.StartGame(body);
			var createdAfter           = ScriptableObject.CreateInstance<SkinDef>();
			// Created the plain way, it bakes in Awake while rendererInfos is still null, so its
			// bake stays empty; the guard skins' bakes must hold their renderers all the same.
			createdAfter.rendererInfos = new CharacterModel.RendererInfo[1];

			// The catalog must hold the very array the controller ends with.
			Assert.Same(controller.skins, BodyCatalog.skins[(int) BodyCatalog.FindBodyIndex(body)]);
			Assert.Equal(metals.Select(metal => "Guard " + metal), controller.skins.Skip(2).Select(skin => skin.name));
			foreach(var (skin, metal) in controller.skins.Skip(2).Zip(metals))
			{
				Assert.Equal($"Guard {metal}Icon", skin.icon.name);
				Assert.Equal($"FENBEVIK_SKIN_GUARD_{metal.ToUpperInvariant()}_NAME", skin.nameToken);
				Assert.Same(model, skin.rootObject);
				Assert.Equal(new[] { baseSkin }, skin.baseSkins);
				Assert.Equal("Bastion Guard", skin.unlockableDef.cachedName);
				// Renderer infos and mesh replacements pair up index for index, as Main reads
				// them.
				Assert.Equal(Program.rendererNames, skin.rendererInfos.Select(info => info.renderer.name));
				// For Steel: Body Steel, Armour Steel, Shield Steel, Wood Steel.
				Assert.Equal(new[] { "Body", "Armour", "Shield", "Wood" }.Select(part => $"{part} {metal}"), skin.rendererInfos.Select(info => info.defaultMaterial.name));
				Assert.Equal(Program.rendererNames, skin.meshReplacements.Select(replacement => replacement.renderer.name));
				Assert.Equal(new[] { "meshEnforcerBody", "meshEnforcerArmour", "meshEnforcerShieldMetal", "meshEnforcerShieldWood" }, skin.meshReplacements.Select(replacement => replacement.mesh.name));
				Assert.Empty(skin.gameObjectActivations);
				Assert.Empty(skin.minionSkinReplacements);
				Assert.Empty(skin.projectileGhostReplacements);
				Assert.Equal(skin.rendererInfos, skin.Bake().rendererInfos);
			}
			Assert.Empty(createdAfter.Bake().rendererInfos);
		}

		/// <summary>
		/// Each row breaks the body one way and gives the tail of the warning expected for every
		/// metal; a single skin leaves no index 1 for the base skin.
		/// </summary>
		[Theory]
		[InlineData("no EnforcerBody", "skin because \"EnforcerBody\" doesn't exist")]
		[InlineData("no ModelLocator", "skin to \"EnforcerBody\" because it doesn't have \"ModelLocator\" component")]
		[InlineData("no ModelSkinController", "skin to \"EnforcerBody\" because it doesn't have \"ModelSkinController\" component")]
		[InlineData("a single skin", "skin to \"EnforcerBody\"\n[Warning:Bastion Guard Enforcer] Field causing issue: Base Skins\n[Error:Bastion Guard Enforcer] System.IndexOutOfRangeException")]
		[InlineData("no meshSexforcerShieldGlass", "skin to \"EnforcerBody\"\n[Warning:Bastion Guard Enforcer] Field causing issue: Renderer Infos\n[Error:Bastion Guard Enforcer] System.InvalidOperationException")]
		public void ASkinThatCannotBeBuiltIsLoggedAndNotAdded(string fault, string logged)
		{
			var body       = Program.BuildEnforcerBody();
			var model      = body.GetComponent<ModelLocator>().modelTransform.gameObject;
			var controller = model.GetComponent<ModelSkinController>();
			switch(fault)
			{
				case "no EnforcerBody":
					body.name = "CommandoBody";
					break;
				case "no ModelLocator":
					// The new body lacks a ModelLocator; controller still points at the old model,
					// whose skins must stay untouched.
					body = new GameObject("EnforcerBody");
					break;
				case "no ModelSkinController":
					body.GetComponent<ModelLocator>().modelTransform = new GameObject("mdlEnforcer").transform;
					break;
				case "a single skin":
					controller.skins = controller.skins.Take(1).ToArray();
					break;
				case "no meshSexforcerShieldGlass":
					// Children come after the parent's own components, so Last() is the final
					// renderer, meshSexforcerShieldGlass.
					model.GetComponentsInChildren<Renderer>(true).Last().name = "meshShieldGlass";
					break;
			}
			var skinsBefore = controller.skins;

			var output = Capture(() => Program.StartGame(body));

			foreach(var metal in metals)
			{
				Assert.Contains($"[Warning:Bastion Guard Enforcer] Failed to add \"Guard {metal}\" {logged}", output);
			}
			Assert.Same(skinsBefore, controller.skins);
			Assert.DoesNotContain(BodyCatalog.skins.SelectMany(skins => skins), skin => skin.name.StartsWith("Guard"));
		}

		[Fact]
		public void WithoutTheBastionGuardUnlockableTheSkinsAreAddedWithNone()
		{
			var body = Program.BuildEnforcerBody();
			ContentManager.unlockableDefs = Array.Empty<UnlockableDef>();
			new GameObject("BepInEx_Manager").AddComponent<BastionGuardEnforcerPlugin>();

			var output = Capture(() => BodyCatalog.SetBodyPrefabs(new[] { body }));

			Assert.Equal("", output);
			// Two own skins plus four guard skins.
			Assert.Equal(6, BodyCatalog.skins[0].Length);
			Assert.All(BodyCatalog.skins[0].Skip(2), skin => Assert.Null(skin.unlockableDef));
		}

		private static string Capture(Action action)
		{
			var console = Console.Out;
			var output  = new StringWriter();
			Console.SetOut(output);
			// Restoring the writer in finally keeps later output out of it even when the action
			// throws.
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}
	}
}
