/*
 * Checks that starting the game gives each material in the plugin's embedded bundle the shader
 * loaded by address.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BastionGuardEnforcer;
using Example;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class StartTests
	{
		public StartTests()
		{
			BodyCatalog.availability = new ResourceAvailability();
		}

		[Fact]
		public void StartGivesTheBundlesSixteenMaterialsTheGamesHGStandardShader()
		{
			Program.StartGame(Program.BuildEnforcerBody());

			var shader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
			var bundle = (AssetBundle) typeof(BastionGuardEnforcerPlugin).GetField("assetBundle", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			var listed = new StreamReader(typeof(BastionGuardEnforcerPlugin).Assembly.GetManifestResourceStream("BastionGuardEnforcer.fenbevikbastionguardenforcer")).ReadToEnd();
			// The embedded resource lists one asset path a line; only the .mat paths name
			// materials.
			var paths  = listed.Split('\n').Where(path => path.EndsWith(".mat")).ToArray();
			// Sixteen is four parts (body, armour, shield, wood) for each of four metals.
			Assert.Equal(16, paths.Length);
			// Both loaders hand back one instance per path, so Assert.Same sees the shader set at
			// start.
			Assert.All(paths, path => Assert.Same(shader, bundle.LoadAsset<Material>(path).shader));
		}
	}
}
