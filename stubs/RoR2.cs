// Stand-in for the game (RoR2): it holds the data that the plug-in reads and writes, and runs no game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
	public enum BodyIndex
	{
	}

	// Runs each callback when the resource becomes available, or at once if it already is.
	public struct ResourceAvailability
	{
		private bool available;
		private Action onAvailable;

		public void CallWhenAvailable(Action callback)
		{
			if (available)
			{
				callback();
			}
			else
			{
				onAvailable += callback;
			}
		}

		public void MakeAvailable()
		{
			available = true;
			onAvailable?.Invoke();
			onAvailable = null;
		}
	}

	public static class BodyCatalog
	{
		private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

		public static ResourceAvailability availability;

		// One array of skins a body, at the body's index.
		public static SkinDef[][] skins = Array.Empty<SkinDef[]>();

		// The game's start-up: takes the body prefabs, fills skins from each body's ModelSkinController,
		// then makes the catalog available.
		public static void Init(GameObject[] newBodyPrefabs)
		{
			bodyPrefabs = newBodyPrefabs;
			skins = bodyPrefabs.Select(body => body.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>().skins).ToArray();
			availability.MakeAvailable();
		}

		public static GameObject FindBodyPrefab(string bodyName)
		{
			return Array.Find(bodyPrefabs, body => body.name == bodyName);
		}

		public static BodyIndex FindBodyIndex(GameObject bodyPrefab)
		{
			return (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
		}
	}

	public class Language
	{
		private readonly Dictionary<string, string> ownStrings;
		private Dictionary<string, string> strings = new Dictionary<string, string>();

		public Language(Dictionary<string, string> ownStrings)
		{
			this.ownStrings = ownStrings;
		}

		// Loads the language's own strings afresh. Kept from inlining, so that a hook on it holds at every call.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadStrings()
		{
			strings = new Dictionary<string, string>(ownStrings);
		}

		public void SetStringByToken(string token, string localizedString)
		{
			strings[token] = localizedString;
		}

		public string GetString(string token)
		{
			return strings.TryGetValue(token, out string localizedString) ? localizedString : token;
		}
	}

	public class SkinDef : ScriptableObject
	{
		public Sprite icon;
		public string nameToken;
		public GameObject rootObject;
		public SkinDef[] baseSkins;
		public UnlockableDef unlockableDef;
		public GameObjectActivation[] gameObjectActivations;
		public CharacterModel.RendererInfo[] rendererInfos;
		public MeshReplacement[] meshReplacements;
		public MinionSkinReplacement[] minionSkinReplacements;
		public ProjectileGhostReplacement[] projectileGhostReplacements;

		// Stands for the game's baking of the skin from its fields, which fails on a new, still empty SkinDef.
		private void Awake()
		{
			if (rootObject == null)
			{
				throw new InvalidOperationException($"SkinDef \"{name}\" has no rootObject to bake");
			}
		}

		public struct GameObjectActivation
		{
		}

		public struct MeshReplacement
		{
			public Renderer renderer;
			public Mesh mesh;
		}

		public struct MinionSkinReplacement
		{
		}

		public struct ProjectileGhostReplacement
		{
		}
	}

	public class UnlockableDef : ScriptableObject
	{
	}

	public class CharacterModel : MonoBehaviour
	{
		public struct RendererInfo
		{
			public Renderer renderer;
			public Material defaultMaterial;
			public ShadowCastingMode defaultShadowCastingMode;
			public bool ignoreOverlays;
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
}
