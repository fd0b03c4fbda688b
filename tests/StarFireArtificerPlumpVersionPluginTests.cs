// The plug-in's jobs, joined as the host joins it (example/Host.cs), then the rules that they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using StarFireArtificerPlumpVersion;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

// The plug-in's static state, the catalog and the hooks are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// All tests share one process-wide catalog, availability and set of hooks, so each test rebuilds
/// what it checks.
/// </summary>
public class StarFireArtificerPlumpVersionPluginTests
{
	private const string MeshFolder = @"Assets\SkinMods\StarFireArtificerPlumpVersion\Meshes\";

	private static void LoadPlugin()
	{
		// Resetting to default makes the availability unavailable, with no callbacks queued, so
		// callbacks from an earlier test's plug-in don't run at the next Init.
		BodyCatalog.availability = default;
		Host.LoadPlugin();
	}

	// Another body, then MageBody; the plug-in; the catalog's start-up. Gives MageBody's skins.
	private static SkinDef[] StartGame(int mageOwnSkinCount)
	{
		// MageBody comes second, so it lands at BodyCatalog.skins[1].
		GameObject[] bodyPrefabs = { Host.BuildBody("CommandoBody", 2), Host.BuildBody("MageBody", mageOwnSkinCount) };
		LoadPlugin();
		BodyCatalog.Init(bodyPrefabs);
		// Init puts this same controller array into BodyCatalog.skins, so the skins added at
		// start-up show through either one.
		return bodyPrefabs[1].GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>().skins;
	}

	private static Material BundledMaterial()
	{
		// LoadAsset gives back the same object for each load of a name, so this is the very
		// material the plug-in's skins hold.
		AssetBundle assetBundle = (AssetBundle)typeof(StarFireArtificerPlumpVersionPlugin).GetField("assetBundle", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		return assetBundle.LoadAsset<Material>("Assets/StarFire.mat");
	}

	private static void AssertRenderers(SkinDef skin, string bodyMesh)
	{
		// GetComponentsInChildren walks depth first in child order, and only BuildBody's eight
		// children have a Renderer, so renderers[n] is the child named Renderer{n}.
		Renderer[] renderers = skin.rootObject.GetComponentsInChildren<Renderer>(true);
		Assert.Equal("Hopoo Games/Deferred/Standard", skin.rendererInfos[0].defaultMaterial.shader.name);
		// The tuples are compared in order, so the order of rendererInfos matters as well as what
		// they contain.
		Assert.Equal(new[] { (renderers[7], BundledMaterial(), ShadowCastingMode.On), (renderers[2], null, ShadowCastingMode.Off), (renderers[5], null, ShadowCastingMode.Off) },
			skin.rendererInfos.Select(info => (info.renderer, info.defaultMaterial, info.defaultShadowCastingMode)));
		string cape = MeshFolder + "MageCapeMesh.mesh";
		// The body mesh differs from skin to skin, but the same cape mesh goes on five renderers
		// in this order.
		Assert.Equal(new[] { (renderers[7], MeshFolder + bodyMesh), (renderers[6], cape), (renderers[0], cape), (renderers[1], cape), (renderers[4], cape), (renderers[3], cape) },
			skin.meshReplacements.Select(replacement => (replacement.renderer, replacement.mesh.name)));
	}

	[Fact]
	public void LoadingThePluginGivesTheBundledMaterialTheGameShader()
	{
		LoadPlugin();
		Assert.Equal("Hopoo Games/Deferred/Standard", BundledMaterial().shader.name);
	}

	[Fact]
	public void ALanguageLoadedAfterThePluginKeepsItsOwnStringsAndNamesBothSkins()
	{
		LoadPlugin();
		Language language = new Language(new Dictionary<string, string> { ["OWN_TOKEN"] = "Own" });
		language.LoadStrings();
		Assert.Equal("Own", language.GetString("OWN_TOKEN"));
		Assert.Equal("StarFire", language.GetString("LORBEZO_SKIN_STARFIRESKIN_NAME"));
		Assert.Equal("StarFirePlump", language.GetString("LORBEZO_SKIN_STARFIRESKINBIG_NAME"));
	}

	[Fact]
	public void TheCatalogStartUpAddsTheStarFireSkinToMageBody()
	{
		SkinDef[] skins = StartGame(2);
		Assert.Same(skins, BodyCatalog.skins[1]);
		Assert.Equal(new[] { "MageBodySkin0", "MageBodySkin1", "StarFireSkin" }, skins.Take(3).Select(skin => skin.name));
		// StarFireSkin builds on MageBody's first own skin, and the plump skin builds on its
		// second.
		Assert.Same(skins[0], Assert.Single(skins[2].baseSkins));
		Assert.Equal(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Icons\StarFireSkinIcon.png", skins[2].icon.name);
		AssertRenderers(skins[2], "5_Body_1_0_0.mesh");
	}

	[Fact]
	public void TheCatalogStartUpAddsTheStarFirePlumpSkinAfterIt()
	{
		SkinDef[] skins = StartGame(2);
		Assert.Equal("StarFireSkinBIG", skins[3].name);
		Assert.Same(skins[1], Assert.Single(skins[3].baseSkins));
		AssertRenderers(skins[3], "Body.mesh");
	}

	[Fact]
	public void ASkinThatFailsIsOnlyLoggedAndTheNextIsStillTried()
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			// With no own skins, both additions fail, yet the array stays empty and a warning is
			// still expected for each skin.
			Assert.Empty(StartGame(0));
		}
		finally
		{
			// Restoring the console in finally keeps a failed assertion from leaving later tests'
			// output redirected.
			Console.SetOut(console);
		}
		Assert.Contains("[Warning:StarFireArtificer+PlumpVersion] Failed to add \"StarFireSkin\" skin to \"MageBody\"", log.ToString());
		Assert.Contains("[Warning:StarFireArtificer+PlumpVersion] Failed to add \"StarFireSkinBIG\" skin to \"MageBody\"", log.ToString());
		Assert.Contains("[Error  :StarFireArtificer+PlumpVersion] System.IndexOutOfRangeException", log.ToString());
	}

	[Fact]
	public void SkinDefAwakeIsSkippedOnlyWhileTheSkinsAreBuilt()
	{
		StartGame(2);
		// CreateInstance sends Awake through SendAwake, and Awake throws for the null rootObject,
		// so after start-up a new SkinDef still fails this way.
		Assert.Throws<InvalidOperationException>(() => ScriptableObject.CreateInstance<SkinDef>());
	}
}
