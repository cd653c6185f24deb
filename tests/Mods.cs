using BepInEx;
using UnityEngine;

namespace InGameModManager.Tests
{
    /// <summary>
    /// Read by Mono.Cecil from a copy of this assembly left as .dll.disabled, which takes the first
    /// class carrying BepInPlugin; it is no BaseUnityPlugin, so the chainloader never loads it.
    /// </summary>
    [BepInPlugin("test.offline", "Offline Mod", "2.0.0")]
    public class OfflineMod { }

    /// <summary>Loaded by the chainloader from a copy of this assembly left as .dll.</summary>
    [BepInPlugin("test.live", "Live Mod", "1.0.0")]
    public class LiveMod : BaseUnityPlugin
    {
        private void Awake()
        {
            Config.Bind("General", "Enabled", true, "Live toggle");
            Config.Bind("Keys", "Hotkey", KeyCode.K, "Action key");
        }
    }
}
