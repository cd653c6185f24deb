// A stand-in for BepInEx, the mod loader, which the package registry here does not serve: the
// plugin attribute and base class, the paths, the log and the chainloader that loads plugins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
            Logger = new ManualLogSource(metadata.Name);
        }
    }

    public static class Paths
    {
        /// <summary>
        /// Settable here so the host can point them at any folder; in BepInEx the setters are
        /// private and the loader fills these paths in at start.
        /// </summary>
        public static string PluginPath { get; set; }
        public static string ConfigPath { get; set; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string _sourceName;
        public ManualLogSource(string sourceName) { _sourceName = sourceName; }
        /// <summary>
        /// Writes straight to the console; in BepInEx a log source raises an event and the
        /// registered listeners decide where a message goes.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_sourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{_sourceName}] {data}");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        static readonly ManualLogSource Log = new ManualLogSource("BepInEx");
        static GameObject _manager;

        /// <summary>Creates the plugin on the manager object, so its Awake runs, and registers it. A GUID already registered is skipped.</summary>
        public static BaseUnityPlugin LoadPlugin(Type type, string location)
        {
            BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
            if (PluginInfos.ContainsKey(metadata.GUID)) { Log.LogInfo($"Skipping {metadata.Name}: {metadata.GUID} is loaded already"); return null; }
            _manager = _manager ?? new GameObject("BepInEx_Manager");
            var info = new PluginInfo { Metadata = metadata, Location = Path.GetFullPath(location) };
            PluginInfos[metadata.GUID] = info;
            info.Instance = (BaseUnityPlugin)_manager.AddComponent(type);
            return info.Instance;
        }

        /// <summary>Loads each top-level plugin class of every enabled .dll under Paths.PluginPath, as BepInEx does at game start.</summary>
        public static void LoadPlugins()
        {
            foreach (string file in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories))
            {
                try
                {
                    foreach (Type type in Assembly.Load(File.ReadAllBytes(file)).GetTypes())
                        if (!type.IsNested && type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.GetCustomAttribute<BepInPlugin>() != null)
                            LoadPlugin(type, file);
                }
                catch (Exception ex) { Log.LogError($"Could not load {Path.GetFileName(file)}: {ex.Message}"); }
            }
        }
    }
}
