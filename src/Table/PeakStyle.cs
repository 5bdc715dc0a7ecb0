/*
 * Builds cached, colored materials in the game's own look. It clones a loaded material that uses
 * the game's standard shader and overrides its color and surface values. The template is searched
 * once across all loaded materials. If the config switch is off, no template exists, or cloning
 * throws, a copy of the given URP material is colored instead. Every result is stored under its
 * key, so each key yields one shared material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeakRoulette.Table
{
    /// <summary>
    /// Materialien im Look des Spiels. Als Vorlage dient ein geladenes Material mit dem Shader
    /// W/Peak_Standard (bevorzugt eines mit Moebel- oder Holznamen); dessen Kopie wird eingefaerbt.
    /// Ohne Vorlage oder bei Fehlern entsteht ein URP-Material.
    /// </summary>
    public static class PeakStyle
    {
        const string ShaderName = "W/Peak_Standard";

        /// <summary>
        /// Not a ranking: the first loaded material whose name contains any of these words wins, in
        /// the order Resources returns the materials.
        /// </summary>
        static readonly string[] PreferredNames =
        {
            "Kiosk", "Counter", "Desk", "Table", "Chair", "Bench", "Crate", "Box", "Wood",
        };

        static readonly Dictionary<string, Material> Cache = new Dictionary<string, Material>();
        static Material _template;
        /// <summary>
        /// Set on the first access, so a search that finds nothing is not repeated and Template
        /// then stays null.
        /// </summary>
        static bool _searched;

        /// <summary>Config PeakShader; aus = die glatten URP-Materialien.</summary>
        public static bool Enabled => Plugin.PeakShader == null || Plugin.PeakShader.Value;

        public static Material Template
        {
            get
            {
                if (_template != null || _searched)
                    return _template;
                _searched = true;
                try
                {
                    Material fallback = null;
                    foreach (var material in Resources.FindObjectsOfTypeAll<Material>())
                    {
                        if (material == null || material.shader == null || material.shader.name != ShaderName)
                            continue;
                        // Skips runtime instance copies and materials with _UseAlpha switched on.
                        if (material.name.Contains("(Instance)") || material.GetFloat("_UseAlpha") > 0.5f)
                            continue;
                        // The first eligible material is kept as the fallback in case none matches
                        // a preferred name.
                        if (fallback == null)
                            fallback = material;
                        foreach (var name in PreferredNames)
                        {
                            if (material.name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                _template = material;
                                break;
                            }
                        }
                        if (_template != null)
                            break;
                    }
                    if (_template == null)
                        _template = fallback;
                    RouletteLog.Info(_template != null
                        ? $"[Style] PEAK-Vorlage: '{_template.name}'"
                        : "[Style] Kein Material mit W/Peak_Standard geladen - URP-Fallback.");
                }
                catch (Exception e)
                {
                    RouletteLog.Warning($"[Style] Vorlagensuche fehlgeschlagen: {e.Message}");
                }
                return _template;
            }
        }

        /// <summary>Material im PEAK-Look; ohne Vorlage oder bei Fehlern der URP-Fallback.</summary>
        public static Material Styled(string key, Material urpFallback, Color color, float smoothness, float metallic)
        {
            // The first call for a key fixes its color, smoothness and metallic values; later
            // calls with the same key but other values get the cached material unchanged. A cached
            // material that Unity has destroyed is rebuilt.
            if (Cache.TryGetValue(key, out var cached) && cached != null)
                return cached;
            Material material = null;
            // Enabled is read only when a key is first built, so toggling PeakShader later does
            // not change materials already cached.
            var template = Enabled ? Template : null;
            if (template != null)
            {
                try
                {
                    material = new Material(template);
                    material.name = "PeakRoulette_" + key;
                    // Removes the template's base texture, UV2 use and vertex-color influence, so
                    // the clone shows the given color; the white tint leaves that color unchanged.
                    material.SetTexture("_BaseTexture", null);
                    material.SetFloat("_BaseTexAmount", 0f);
                    material.SetFloat("_UseUV2", 0f);
                    material.DisableKeyword("_USEUV2_ON");
                    material.SetColor("_BaseColor", color);
                    material.SetColor("_Tint", Color.white);
                    material.SetFloat("_BaseSmooth", smoothness);
                    material.SetFloat("_BaseMetallic", metallic);
                    material.SetFloat("_Triplanar1On", 1f);
                    material.SetFloat("_Triplanar2On", 1f);
                    material.SetFloat("_Triplanar3On", 1f);
                    material.SetFloat("_VertexColorAmount", 0f);
                    material.SetFloat("_Interactable", 0f);
                    material.EnableKeyword("_INTERACTABLE_ON");
                }
                catch (Exception e)
                {
                    RouletteLog.Warning($"[Style] Klonen fehlgeschlagen: {e.Message}");
                    // A half-configured clone is discarded, which sends this key to the URP path
                    // below.
                    material = null;
                }
            }
            if (material == null)
            {
                // The URP path uses different property names from the template path: _Smoothness
                // and _Metallic.
                material = new Material(urpFallback);
                material.name = "PeakRoulette_" + key + "_URP";
                material.SetColor("_BaseColor", color);
                material.SetFloat("_Smoothness", smoothness);
                material.SetFloat("_Metallic", metallic);
                material.EnableKeyword("_EMISSION");
                material.SetColor("_EmissionColor", Color.black);
            }
            Cache[key] = material;
            return material;
        }
    }
}
