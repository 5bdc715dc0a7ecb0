/*
 * Loads an asset bundle embedded as a manifest resource in the plugin assembly and hands out
 * GameObject prefabs from it by name. The first Prefab call triggers a single load attempt. Every
 * later call reuses the loaded bundle, or returns null without retrying if the load failed. Each
 * prefab that is found passes through RebindShaders once and is kept in a dictionary, so later
 * requests skip both the bundle lookup and the shader pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace PeakRoulette
{
    /// <summary>
    /// Laedt das in die DLL eingebettete AssetBundle und liefert dessen Prefabs. Nach dem Laden
    /// werden die Shader aller Materialien ueber ihren Namen an die zur Laufzeit vorhandenen
    /// Shader neu gebunden. Ohne Bundle liefert Prefab null.
    /// </summary>
    public static class BundleAssets
    {
        const string ResourceName = "PeakRoulette.Assets.peakroulette.bundle";

        static AssetBundle _bundle;
        /// <summary>
        /// Set before the first load attempt, so a missing or broken bundle is not reloaded or
        /// logged again on every call.
        /// </summary>
        static bool _tried;
        static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        public static GameObject Table => Prefab("RouletteTable");
        public static GameObject Chip => Prefab("Chip");

        public static GameObject Prefab(string name)
        {
            // The null check also catches cached prefabs that Unity has destroyed; those are
            // fetched from the bundle again.
            if (Prefabs.TryGetValue(name, out var cached) && cached != null)
                return cached;
            if (!_tried)
            {
                _tried = true;
                try
                {
                    Load();
                }
                catch (Exception e)
                {
                    RouletteLog.Error($"[Bundle] Laden fehlgeschlagen: {e}");
                }
            }
            if (_bundle == null)
                return null;
            var prefab = _bundle.LoadAsset<GameObject>(name);
            // A missing name is not cached, so each request for it repeats the lookup and the
            // warning that lists all asset names.
            if (prefab == null)
            {
                RouletteLog.Warning($"[Bundle] Prefab '{name}' nicht im Bundle. Inhalt: "
                    + string.Join(", ", _bundle.GetAllAssetNames()));
                return null;
            }
            // Rebinding changes the prefab's shared materials, so the change applies to every
            // instance later spawned from it.
            RebindShaders(prefab);
            Prefabs[name] = prefab;
            return prefab;
        }

        static void Load()
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName);
            if (stream == null)
            {
                RouletteLog.Warning("[Bundle] Kein eingebettetes Bundle in der DLL.");
                return;
            }
            // LoadFromMemory takes a byte array, so the resource stream is first copied into
            // memory. The KB figure logged below uses integer division, so 1536 bytes shows as 1.
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            var bytes = buffer.ToArray();
            _bundle = AssetBundle.LoadFromMemory(bytes);
            if (_bundle == null)
            {
                RouletteLog.Warning($"[Bundle] AssetBundle.LoadFromMemory lieferte null ({bytes.Length} Bytes).");
                return;
            }
            RouletteLog.Info($"[Bundle] Geladen: {bytes.Length / 1024} KB, Inhalt: "
                + string.Join(", ", _bundle.GetAllAssetNames()));
        }

        static void RebindShaders(GameObject prefab)
        {
            // Renderers can share materials, so the set makes each material be checked once and
            // keeps the logged count to distinct materials. Inactive children are included.
            var seen = new HashSet<Material>();
            int rebound = 0;
            foreach (var renderer in prefab.GetComponentsInChildren<Renderer>(true))
                foreach (var material in renderer.sharedMaterials)
                {
                    if (material == null || !seen.Add(material) || material.shader == null)
                        continue;
                    // Looks up a shader with the same name among those the running game knows. If
                    // one exists and is a different object, the material switches to it; otherwise
                    // it keeps the bundle's shader.
                    var live = Shader.Find(material.shader.name);
                    if (live != null && live != material.shader)
                    {
                        material.shader = live;
                        rebound++;
                    }
                }
            RouletteLog.Debug($"[Bundle] {prefab.name}: {seen.Count} Materialien, {rebound} Shader neu gebunden.");
        }
    }
}
