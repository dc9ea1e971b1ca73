// Stand-in for MonoMod's HookEndpointManager (MonoMod.RuntimeDetour.HookGen), handing on to Lib.Harmony.
// While hooks of the form Action<Action<T>, T> are added to a method, every call of it runs the last one
// added instead; each hook's orig runs the hook added before it, and the first one's the method's own body.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen
{
	public static class HookEndpointManager
	{
		private static readonly Harmony                                 harmony = new Harmony("MonoMod.RuntimeDetour.HookGen.HookEndpointManager");
		private static readonly Dictionary<MethodBase, List<Delegate>> hooks   = new Dictionary<MethodBase, List<Delegate>>();
		/// <summary>
		/// The method whose next call runs its own body, set by the innermost orig.
		/// </summary>
		[ThreadStatic]
		private static MethodBase                                       bypassed;

		public static void Add(MethodBase method, Delegate hookDelegate)
		{
			if(!hooks.TryGetValue(method, out var methodHooks))
			{
				hooks[method] = methodHooks = new List<Delegate>();
				harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
			}
			methodHooks.Add(hookDelegate);
		}

		public static void Remove(MethodBase method, Delegate hookDelegate)
		{
			if(hooks.TryGetValue(method, out var methodHooks))
			{
				methodHooks.Remove(hookDelegate);
			}
		}

		private static bool Prefix(object __instance, MethodBase __originalMethod)
		{
			var methodHooks = hooks[__originalMethod];
			if(__originalMethod == bypassed || methodHooks.Count == 0)
			{
				bypassed = null;
				return true;
			}
			RunHook(__originalMethod, methodHooks.ToArray(), methodHooks.Count - 1, __instance);
			return false;
		}

		private static void RunHook(MethodBase method, Delegate[] methodHooks, int index, object self)
		{
			if(index < 0)
			{
				bypassed = method;
				method.Invoke(self, null);
				return;
			}
			Action<object> next = instance => RunHook(method, methodHooks, index - 1, instance);
			var            orig = Delegate.CreateDelegate(methodHooks[index].Method.GetParameters()[0].ParameterType, next.Target, next.Method);
			methodHooks[index].DynamicInvoke(orig, self);
		}
	}
}
