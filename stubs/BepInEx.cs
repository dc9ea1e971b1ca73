// Stand-in for the BepInEx plugin loader (BepInEx, BepInEx.Logging): the plugin attribute, the plugin's base
// class and its log source, which writes to the console. Loading plugins from disk is the example's part.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public string Name { get; }

		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.Name = Name;
		}
	}

	public class BaseUnityPlugin : MonoBehaviour
	{
		protected BepInEx.Logging.ManualLogSource Logger { get; }

		protected BaseUnityPlugin()
		{
			Logger = new BepInEx.Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
		}
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		private readonly string sourceName;

		public ManualLogSource(string sourceName)
		{
			this.sourceName = sourceName;
		}

		public void LogWarning(object data)
		{
			Console.WriteLine($"[Warning:{sourceName}] {data}");
		}

		public void LogError(object data)
		{
			Console.WriteLine($"[Error:{sourceName}] {data}");
		}
	}
}
