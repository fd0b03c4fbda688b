// The host's part, as the loader and the game do it; the tests join the plug-in through it too.
using RoR2;
using StarFireArtificerPlumpVersion;
using UnityEngine;

public static class Host
{
	// A body prefab as the game holds it: a ModelLocator whose model has a ModelSkinController with the body's own
	// skins, and eight children with a Renderer each.
	public static GameObject BuildBody(string bodyName, int ownSkinCount)
	{
		GameObject body = new GameObject(bodyName);
		GameObject model = new GameObject(bodyName + "Model");
		model.transform.SetParent(body.transform);
		body.AddComponent<ModelLocator>().modelTransform = model.transform;
		for (int index = 0; index < 8; index++)
		{
			new GameObject($"{bodyName}Renderer{index}").AddComponent<Renderer>().gameObject.transform.SetParent(model.transform);
		}
		SkinDef[] skins = new SkinDef[ownSkinCount];
		for (int index = 0; index < ownSkinCount; index++)
		{
			skins[index] = new SkinDef { name = $"{bodyName}Skin{index}", nameToken = $"{bodyName.ToUpperInvariant()}_SKIN{index}_NAME", rootObject = model };
		}
		model.AddComponent<ModelSkinController>().skins = skins;
		return body;
	}

	// Adds the plug-in to a GameObject, as the loader does.
	public static void LoadPlugin()
	{
		new GameObject("BepInEx_Manager").AddComponent<StarFireArtificerPlumpVersionPlugin>();
	}
}
