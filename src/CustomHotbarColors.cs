/*
 * Plugin entry point. Awake publishes the logger, binds the settings, applies every Harmony patch
 * in the assembly and then hands each hotbar already in the scene to HotbarStyler.Ensure.
 * OnDestroy removes those patches and destroys every HotbarStyler component it finds.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace CustomHotbarColors
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    internal class CustomHotbarColors : BaseUnityPlugin
    {
        public const string PluginGUID = "solrorio.CustomHotbarColors";

        public const string PluginName = "CustomHotbarColors";

        public const string PluginVersion = "0.1.0";

        internal static BepInEx.Logging.ManualLogSource Log;

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            Log.LogInfo("CustomHotbarColors has landed");

            HotbarConfig.Bind(Config);

            _harmony = new Harmony(PluginGUID);
            // PatchAll scans this assembly for [HarmonyPatch] classes, which includes the
            // HotkeyBar.OnEnable postfix.
            _harmony.PatchAll();

            // The hotbar may already be up when the mod loads: the OnEnable patch only catches
            // bars that are enabled after that moment.
            foreach (HotkeyBar bar in Object.FindObjectsByType<HotkeyBar>(FindObjectsSortMode.None))
            {
                HotbarStyler.Ensure(bar);
            }
        }

        private void OnDestroy()
        {
            // Null-conditional in case Awake threw before the Harmony instance was created.
            _harmony?.UnpatchSelf();

            foreach (HotbarStyler styler in Object.FindObjectsByType<HotbarStyler>(FindObjectsSortMode.None))
            {
                Object.Destroy(styler);
            }
        }
    }
}
