/*
 * Adds two alternate skins to the game's MageBody character from an asset bundle embedded in the
 * plugin assembly. Awake loads the bundle into a static field that every later asset lookup reads.
 * It then gives the bundle material the game's shader, hooks language loading to supply the skin
 * names, and defers skin building until the body catalog is ready. Skin building briefly turns
 * SkinDef.Awake into a no-op, maps bundle meshes and materials onto the character's renderers by
 * index, and appends each skin to both the model's skin controller and the catalog's skin table.
 */
using BepInEx;

using R2API;
using R2API.Utils;
using EnigmaticThunder;
using EnigmaticThunder.Util;

using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;

using System;

using System.Runtime.CompilerServices;



using UnityEngine;
using RoR2;

using System.Collections.Generic;
using System.Reflection;

using UnityEngine.Rendering;
using System.IO;


namespace StarFireArtificerPlumpVersion
{
	[BepInPlugin("com.LorbeZo.StarFireArtificerPlumpVersion", "StarFireArtificer+PlumpVersion", "1.0")]

	public class StarFireArtificerPlumpVersionPlugin : BaseUnityPlugin
	{
		/// <summary>
		/// Assigned once in Awake, so nothing may load assets from it before Awake runs.
		/// </summary>
		private static AssetBundle assetBundle;

		internal static StarFireArtificerPlumpVersionPlugin Instance { get; private set; }
		/// <summary>
		/// Yields null while Instance is unset; Awake sets Instance first so the catch blocks below
		/// can log.
		/// </summary>
		internal static BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;

		// The Awake() method is run at the very start when the game is initialized.
		private void Awake()
		{
			Instance = this;
			
			// The resource name must match the embedded bundle exactly; the using block disposes
			// the stream after LoadFromStream has read it.
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("StarFireArtificerPlumpVersion.lorbezostarfireartificerplumpversion"))
			{
				assetBundle = AssetBundle.LoadFromStream(stream);
			}
			
			// Skin building looks up body prefabs and writes BodyCatalog.skins, so it waits for
			// the catalog instead of running here.
			BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
			
			// The handler receives the original LoadStrings and the instance, so it can let the
			// game's strings load before adding its own.
			HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));

			
			// Runs after the bundle is assigned; the skins later load the same material path.
			ReplaceShaders();
		}
		private static readonly List<Material> materialsWithRoRShader = new List<Material>();
		//This replaces the shaders on our mods assetbundle materials with the shaders used by the game (otherwise materials would appear pink)
		//Effectively taking the job of ECM
		private static void ReplaceShaders()
		{
			//This is a list of all materials in our assetBundle that use the HGStandard shader
			materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/StarFire.mat", "Hopoo Games/Deferred/Standard"));
		}
		
		
		/// <summary>
		/// If the path is absent, LoadAsset yields null and the shader assignment throws;
		/// Shader.Find yields null for an unknown shader name.
		/// </summary>
		private static Material LoadMaterialWithReplacedShader(string materialPath, string shaderName)
		{
			Material material = assetBundle.LoadAsset<Material>(materialPath);
			material.shader = Shader.Find(shaderName);

			return material;
		}

		private static void LanguageLoadStrings(Action<Language> orig, Language self)
		{
			// Calling the original first fills the game's token table before these two entries are
			// set, so the load does not replace them.
			orig(self);
			self.SetStringByToken("LORBEZO_SKIN_STARFIRESKIN_NAME", "StarFire");
			self.SetStringByToken("LORBEZO_SKIN_STARFIRESKINBIG_NAME", "StarFirePlump");
		}

		/// <summary>
		/// Never calls orig, so while hooked the game's SkinDef.Awake logic is skipped entirely.
		/// </summary>
		private static void Nothing(Action<SkinDef> orig, SkinDef self)
		{
		}
		private static void BodyCatalogInit()
		{
			//Skin methods
			MethodInfo skinDefAwake = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
			// CreateInstance runs Awake at once, before the skin's fields are filled, so Awake is
			// suppressed while the skins are built.
			HookEndpointManager.Add(skinDefAwake, new Action<Action<SkinDef>, SkinDef>(Nothing));

			AddMageBodyStarFireSkinSkin();
			AddMageBodyStarFireSkinBIGSkin();

			// A new delegate to the same static method compares equal to the one added, which
			// identifies the hook to remove; afterwards SkinDefs created elsewhere run Awake
			// normally.
			HookEndpointManager.Remove(skinDefAwake, new Action<Action<SkinDef>, SkinDef>(Nothing));
		}
		private static void AddMageBodyStarFireSkinSkin()
		{
			string targetCharacter = "MageBody";
			string newSkinName = "StarFireSkin";

			try
			{

				GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(targetCharacter);
				ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
				GameObject modelObject = modelLocator.modelTransform.gameObject;
				ModelSkinController skinController = modelObject.GetComponent<ModelSkinController>();
				// Passing true includes inactive renderers; the indices below depend on this exact
				// order, and an out-of-range index throws into the catch.
				Renderer[] renderers = modelObject.GetComponentsInChildren<Renderer>(true);

				SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();

				newSkin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Icons\StarFireSkinIcon.png");
				newSkin.name = newSkinName;
				newSkin.nameToken = "LORBEZO_SKIN_STARFIRESKIN_NAME";
				newSkin.rootObject = modelObject;

				// Index 0 of the controller's skin list is the base this skin builds on; the
				// larger variant uses index 1.
				newSkin.baseSkins = new SkinDef[]
				{
		skinController.skins[0]
				};

				newSkin.unlockableDef = null;

				newSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();

				newSkin.rendererInfos = new CharacterModel.RendererInfo[]
				{
		new CharacterModel.RendererInfo
		{
			// Only renderer 7 gets the bundle material with shadows on; renderers 2 and 5 get a
			// null material with shadow casting off.
			defaultMaterial = assetBundle.LoadAsset<Material>(@"Assets/StarFire.mat"),
			defaultShadowCastingMode = ShadowCastingMode.On,
			ignoreOverlays = false,
			renderer = renderers[7]
		},
		new CharacterModel.RendererInfo
		{
			defaultMaterial = null,
			defaultShadowCastingMode = ShadowCastingMode.Off,
			ignoreOverlays = false,
			renderer = renderers[2]
		},
		new CharacterModel.RendererInfo
		{
			defaultMaterial = null,
			defaultShadowCastingMode = ShadowCastingMode.Off,
			ignoreOverlays = false,
			renderer = renderers[5]
		}
				};

				newSkin.meshReplacements = new SkinDef.MeshReplacement[]
				{
		new SkinDef.MeshReplacement
		{
			// Renderer 7 receives the body mesh, and renderers 6, 0, 1, 4 and 3 all receive the
			// same cape mesh asset.
			mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Meshes\5_Body_1_0_0.mesh"),
			renderer = renderers[7]
		},
		new SkinDef.MeshReplacement
		{
			mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Meshes\MageCapeMesh.mesh"),
			renderer = renderers[6]
		},
		new SkinDef.MeshReplacement
		{
			mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Meshes\MageCapeMesh.mesh"),
			renderer = renderers[0]
		},
		new SkinDef.MeshReplacement
		{
			mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Meshes\MageCapeMesh.mesh"),
			renderer = renderers[1]
		},
		new SkinDef.MeshReplacement
		{
			mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Meshes\MageCapeMesh.mesh"),
			renderer = renderers[4]
		},
		new SkinDef.MeshReplacement
		{
			mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Meshes\MageCapeMesh.mesh"),
			renderer = renderers[3]
		}
				};

				newSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();

				newSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

				// Array.Resize allocates a new array and copies the old entries: with two existing
				// skins it grows to three, and the new skin lands at index 2.
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = newSkin;

				// The catalog still holds the old array after Resize, so its entry for this body
				// is pointed at the new one.
				BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
			}
			catch (Exception e)
			{
				InstanceLogger.LogWarning($"Failed to add \"{newSkinName}\" skin to \"{targetCharacter}\"");
				InstanceLogger.LogError(e);
			}
		}
		/// <summary>
		/// Builds the larger variant the same way, differing only in icon, name token, base skin
		/// index and body mesh.
		/// </summary>
		private static void AddMageBodyStarFireSkinBIGSkin()
		{
			string targetCharacter = "MageBody";
			string newSkinName = "StarFireSkinBIG";

			try
			{

				GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(targetCharacter);
				ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
				GameObject modelObject = modelLocator.modelTransform.gameObject;
				ModelSkinController skinController = modelObject.GetComponent<ModelSkinController>();
				Renderer[] renderers = modelObject.GetComponentsInChildren<Renderer>(true);

				SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();

				newSkin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Icons\StarFireSkinBIGIcon.png");

				newSkin.name = newSkinName;
				newSkin.nameToken = "LORBEZO_SKIN_STARFIRESKINBIG_NAME";
				newSkin.rootObject = modelObject;

				// Requires the controller to hold at least two skins; otherwise the index throws
				// and the catch logs the failure.
				newSkin.baseSkins = new SkinDef[]
				{
		skinController.skins[1]
				};

				newSkin.unlockableDef = null;

				newSkin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();

				newSkin.rendererInfos = new CharacterModel.RendererInfo[]
				{
		new CharacterModel.RendererInfo
		{
			defaultMaterial = assetBundle.LoadAsset<Material>(@"Assets/StarFire.mat"),
			defaultShadowCastingMode = ShadowCastingMode.On,
			ignoreOverlays = false,
			renderer = renderers[7]
		},
		new CharacterModel.RendererInfo
		{
			defaultMaterial = null,
			defaultShadowCastingMode = ShadowCastingMode.Off,
			ignoreOverlays = false,
			renderer = renderers[2]
		},
		new CharacterModel.RendererInfo
		{
			defaultMaterial = null,
			defaultShadowCastingMode = ShadowCastingMode.Off,
			ignoreOverlays = false,
			renderer = renderers[5]
		}
				};

				newSkin.meshReplacements = new SkinDef.MeshReplacement[]
				{
		new SkinDef.MeshReplacement
		{
			mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Meshes\Body.mesh"),
			renderer = renderers[7]
		},
		new SkinDef.MeshReplacement
		{
			mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Meshes\MageCapeMesh.mesh"),
			renderer = renderers[6]
		},
		new SkinDef.MeshReplacement
		{
			mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Meshes\MageCapeMesh.mesh"),
			renderer = renderers[0]
		},
		new SkinDef.MeshReplacement
		{
			mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Meshes\MageCapeMesh.mesh"),
			renderer = renderers[1]
		},
		new SkinDef.MeshReplacement
		{
			mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Meshes\MageCapeMesh.mesh"),
			renderer = renderers[4]
		},
		new SkinDef.MeshReplacement
		{
			mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\StarFireArtificerPlumpVersion\Meshes\MageCapeMesh.mesh"),
			renderer = renderers[3]
		}
				};

				newSkin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();

				newSkin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

				// When the first skin succeeded this appends after it, so with two original skins
				// this one lands at index 3.
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = newSkin;

				BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
			}
			catch (Exception e)
			{
				InstanceLogger.LogWarning($"Failed to add \"{newSkinName}\" skin to \"{targetCharacter}\"");
				InstanceLogger.LogError(e);
			}
		}

		
	}
	
}
