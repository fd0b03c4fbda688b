// Stand-in for MonoMod's HookEndpointManager (MonoMod.RuntimeDetour.HookGen), Add and Remove only, hooking for real through Lib.Harmony.
// A hook is a delegate (orig, self): while hooks are on a method, each call of it runs the newest, whose orig runs
// the one before it, and the first one's orig the method's own body.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen
{
	public static class HookEndpointManager
	{
		private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
		private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

		// Set by the innermost orig so that the next call of the method runs its own body.
		[ThreadStatic]
		private static MethodBase ownBodyToRun;

		public static void Add(MethodBase method, Delegate hookDelegate)
		{
			if (!hooks.TryGetValue(method, out List<Delegate> methodHooks))
			{
				hooks[method] = methodHooks = new List<Delegate>();
				harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
			}
			methodHooks.Add(hookDelegate);
		}

		public static void Remove(MethodBase method, Delegate hookDelegate)
		{
			if (hooks.TryGetValue(method, out List<Delegate> methodHooks))
			{
				methodHooks.Remove(hookDelegate);
			}
		}

		private static bool Prefix(object __instance, MethodBase __originalMethod)
		{
			Delegate[] methodHooks = hooks[__originalMethod].ToArray();
			if (ownBodyToRun == __originalMethod || methodHooks.Length == 0)
			{
				ownBodyToRun = null;
				return true;
			}
			Run(__originalMethod, methodHooks, methodHooks.Length - 1, __instance);
			return false;
		}

		private static void Run(MethodBase method, Delegate[] methodHooks, int index, object self)
		{
			if (index < 0)
			{
				ownBodyToRun = method;
				method.Invoke(self, BindingFlags.DoNotWrapExceptions, null, null, null);
				return;
			}
			MethodInfo invoke = methodHooks[index].GetType().GetMethod("Invoke");
			object orig = typeof(HookEndpointManager).GetMethod(nameof(Orig), BindingFlags.Static | BindingFlags.NonPublic)
				.MakeGenericMethod(invoke.GetParameters()[1].ParameterType)
				.Invoke(null, new object[] { method, methodHooks, index - 1 });
			invoke.Invoke(methodHooks[index], BindingFlags.DoNotWrapExceptions, null, new[] { orig, self }, null);
		}

		private static Action<T> Orig<T>(MethodBase method, Delegate[] methodHooks, int index)
		{
			return self => Run(method, methodHooks, index, self);
		}
	}
}
