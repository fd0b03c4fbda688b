// Does the host's part in the game's order: the body prefabs, the plug-in, a language, the body catalog's start-up;
// then prints MageBody's skins.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

// Each body gets two skins of its own, and MageBody is second, so its BodyIndex, which is its
// position in this array, is 1.
GameObject[] bodyPrefabs = { Host.BuildBody("CommandoBody", 2), Host.BuildBody("MageBody", 2) };
// Because the plug-in loads before Init, any callback it queues with
// BodyCatalog.availability.CallWhenAvailable runs inside Init's MakeAvailable, after skins is
// filled.
Host.LoadPlugin();
Language language = new Language(new Dictionary<string, string> { ["MAGEBODY_SKIN0_NAME"] = "Default", ["MAGEBODY_SKIN1_NAME"] = "Mastery" });
// LoadStrings replaces the string table with a fresh copy of the language's own strings.
language.LoadStrings();
BodyCatalog.Init(bodyPrefabs);

string Describe(UnityEngine.Object asset) => asset?.name ?? "none";
// Init filled BodyCatalog.skins in prefab order, so the prefab's index picks MageBody's array.
foreach (SkinDef skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(BodyCatalog.FindBodyPrefab("MageBody"))])
{
	Console.WriteLine($"{skin.name} \"{language.GetString(skin.nameToken)}\" base skin: {Describe(skin.baseSkins?[0])}, icon: {Describe(skin.icon)}");
	// The body's own skins leave rendererInfos and meshReplacements null, so they count as empty.
	foreach (CharacterModel.RendererInfo info in skin.rendererInfos ?? [])
	{
		Console.WriteLine($"\t{info.renderer.name}: material {Describe(info.defaultMaterial)}, shader {Describe(info.defaultMaterial?.shader)}, shadows {info.defaultShadowCastingMode}");
	}
	foreach (SkinDef.MeshReplacement replacement in skin.meshReplacements ?? [])
	{
		Console.WriteLine($"\t{replacement.renderer.name}: mesh {Describe(replacement.mesh)}");
	}
}
