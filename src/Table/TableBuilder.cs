/*
 * Builds a playable roulette table from the bundled prefab. Build instantiates the prefab and
 * swaps its marked materials for styled copies. It then fills a RouletteTable component with named
 * child transforms, lamp materials, effects, text and audio sources, and adds the colliders, bet
 * spots and wheel trigger that players interact with. Initialize is called only after every field
 * is set. The highlight material and the font are cached in static fields and shared by all tables
 * built in the process.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace PeakRoulette.Table
{
    public static class TableBuilder
    {
        private static readonly Color BodyColor = new Color(0.85f, 0.65f, 0.15f);
        private static readonly Color TrimColor = new Color(0.45f, 0.10f, 0.10f);
        private static readonly Color Glow = new Color(1.0f, 0.85f, 0.25f);

        private static TMP_FontAsset _font;
        private static bool _fontSearched;
        private static Material _highlightMaterial;
        /// <summary>
        /// Scales the prefab-space sizes in SpotSize to metres: for example 80 × 0.001015625 =
        /// 0.08125 m.
        /// </summary>
        private const float PxToM = 0.001015625f;
        /// <summary>
        /// Height of the playing surface in local metres; the body collider and the bet spots are
        /// placed from it.
        /// </summary>
        private const float TableTop = 0.8f;

        /// <summary>
        /// Throws if the bundle's table prefab or a required child (WheelPivot, BallPivot,
        /// BallPivot/Ball, TitleAnchor, MessageAnchor) is missing. Optional children such as Dolly
        /// and the FX systems are left null instead.
        /// </summary>
        public static RouletteTable Build(int id, Vector3 position, Quaternion rotation, bool airport = false)
        {
            var prefab = BundleAssets.Table;
            if (prefab == null) throw new Exception("Tisch-Prefab fehlt (Bundle nicht geladen).");

            var root = UnityEngine.Object.Instantiate(prefab, position, rotation);
            root.name = "PeakRoulette_Table_" + id;

            // Runs before any child objects are added; the objects created later copy root.layer
            // explicitly.
            SetLayerRecursive(root.transform, LayerMask.NameToLayer("Default"));

            // Prefab bringt seine Unity-Materialien mit; sie werden durch
            // eigene Instanzen ersetzt.
            Material bodyMat = null, trimMat = null, lampMat = null, marqueeMat = null;
            var hoverRenderers = new List<Renderer>();
            var wheelRenderers = new List<Renderer>();
            var lamps = new List<Renderer>();
            // Each prefab material is matched by name. The first renderer that uses it creates one
            // styled copy, and later matches reuse that copy, so all body parts of one table share
            // a single material instance.
            foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer is ParticleSystemRenderer) continue;
                var shared = renderer.sharedMaterials;
                bool changed = false;
                for (var i = 0; i < shared.Length; i++)
                {
                    var mat = shared[i];
                    if (mat == null) continue;
                    switch (mat.name)
                    {
                        case "M_Body":
                            bodyMat = bodyMat != null ? bodyMat : PeakStyle.Styled("Body", mat, BodyColor, 0.55f, 0.4f);
                            shared[i] = bodyMat; changed = true;
                            hoverRenderers.Add(renderer);
                            break;
                        case "M_Trim":
                            trimMat = trimMat != null ? trimMat : PeakStyle.Styled("Trim", mat, TrimColor, 0.6f, 0.5f);
                            shared[i] = trimMat; changed = true;
                            hoverRenderers.Add(renderer);
                            break;
                        // The lamp material is only recorded, not replaced. Renderers named
                        // "Lamp_…" are collected and get the off-state material later; other
                        // renderers using M_Lamp keep the prefab material.
                        case "M_Lamp":
                            lampMat = mat;
                            if (renderer.name.StartsWith("Lamp_", StringComparison.Ordinal))
                                lamps.Add(renderer);
                            break;
                        case "M_Marquee":
                            marqueeMat = marqueeMat != null ? marqueeMat : Emissive(mat, Glow, Glow);
                            shared[i] = marqueeMat; changed = true;
                            break;
                    }
                }
                // The array is assigned back only when something changed, because sharedMaterials
                // returns a copy and editing it alone has no effect.
                if (changed) renderer.sharedMaterials = shared;        // Instanzen statt Prefab-Assets
                // These renderers glow when the wheel is hovered; see WheelInteract.
                if (renderer.name == "Bowl" || renderer.name == "BowlSlope" || renderer.name == "WheelHead")
                    wheelRenderers.Add(renderer);
            }

            // Stays null when the chip prefab is absent or has no M_Chip renderer.
            Material chipMat = null;
            var chip = BundleAssets.Chip;
            if (chip != null)
            {
                foreach (var r in chip.GetComponentsInChildren<Renderer>(true))
                {
                    if (r.sharedMaterial != null && r.sharedMaterial.name == "M_Chip") { chipMat = r.sharedMaterial; break; }
                }
            }

            // Falls back to a plain URP Lit material when the prefab has no lamp material. All
            // three lamp states are copies of that one source.
            Material source = lampMat != null ? lampMat : new Material(Shader.Find("Universal Render Pipeline/Lit"));
            Material litOff = Emissive(source, Glow * 0.35f, Glow * 0.15f);
            Material litOnMat = Emissive(source, Glow, Glow * 1.6f);
            Material brightMat = Emissive(source, Color.white, Glow * 4f);
            foreach (var cap in lamps) cap.sharedMaterial = litOff;

            var marquee = root.GetComponentInChildren<Light>(true);
            if (marquee != null) marquee.color = Glow;

            var table = root.AddComponent<RouletteTable>();
            table.Id = id;
            table.IsAirport = airport;
            table.WheelPivot = Require(root, "WheelPivot");
            table.BallPivot = Require(root, "BallPivot");
            table.Ball = Require(root, "BallPivot/Ball");
            table.Dolly = root.transform.Find("Dolly");
            table.ChipPrefab = chip;
            table.ChipMaterial = chipMat;
            table.Lights = lamps.ToArray();
            table.LightOff = litOff;
            table.LightOn = litOnMat;
            table.LightBright = brightMat;
            table.MarqueeLight = marquee;
            table.HoverRenderers = hoverRenderers.ToArray();
            table.HoverGlow = Glow;
            table.FxCoins = FindFx(root, "FX_Coins");
            table.FxLose = FindFx(root, "FX_Lose");
            table.FxBallDrop = FindFx(root, "FX_BallDrop");
            table.FxConfetti = FindFx(root, "FX_Confetti");
            table.FxRays = FindFx(root, "FX_Rays");
            table.FxSparkle = FindFx(root, "FX_Sparkle");

            // Keys without a matching child transform get no anchor, and therefore no bet spot
            // later.
            for (byte key = 0; key < RouletteRules.KeyCount; key++)
            {
                var anchor = root.transform.Find(RouletteRules.AnchorName(key));
                if (anchor != null) table.Anchors[key] = anchor;
            }

            var titleAnchor = Require(root, "TitleAnchor");
            var messageAnchor = Require(root, "MessageAnchor");
            // The text objects use a 0.01 scale, so a width of 70 becomes 0.7 m. Either text can
            // be null if its creation failed.
            table.TitleText = Text(root, "TitleText", titleAnchor.localPosition,
                widthCm: 70f, heightCm: 20f, minSize: 40f, maxSize: 120f, color: Glow);
            table.MessageText = Text(root, "MessageText", messageAnchor.localPosition,
                widthCm: 56f, heightCm: 8f, minSize: 20f, maxSize: 60f,
                color: new Color(1f, 0.85f, 0.4f));

            // A centre height of 0.4 with a size height of TableTop makes the box span local y 0
            // to 0.8, the table top.
            var bounds = root.AddComponent<BoxCollider>();
            bounds.center = new Vector3(0f, 0.4f, 0f);
            bounds.size = new Vector3(2.46f, TableTop, 1.1f);

            // A separate trigger object over the wheel carries WheelInteract, so hovering and
            // spinning are handled apart from the table body and the bet spots.
            var wheel = new GameObject("WheelInteract");
            wheel.transform.SetParent(root.transform, false);
            wheel.transform.localPosition = new Vector3(0.68f, 0.98f, 0f);
            wheel.layer = root.layer;
            wheel.AddComponent<BoxCollider>().size = new Vector3(0.92f, 0.36f, 0.92f);
            var interact = wheel.AddComponent<WheelInteract>();
            interact.Table = table;
            interact.HoverRenderers = wheelRenderers.ToArray();

            // Runs after the anchors are filled; one spot and one highlight are created per found
            // key.
            foreach (var kv in table.Anchors)
                BuildSpot(root, table, kv.Key, kv.Value);

            var spatial = root.AddComponent<AudioSource>();
            spatial.spatialBlend = 1f;
            spatial.rolloffMode = AudioRolloffMode.Linear;
            // With linear rolloff, full volume reaches out to 2 m and drops to silence at 28 m.
            spatial.minDistance = 2f;
            spatial.maxDistance = 28f;
            spatial.playOnAwake = false;
            spatial.dopplerLevel = 0f;
            table.Audio = spatial;

            var loopHolder = new GameObject("LoopAudio");
            loopHolder.transform.SetParent(root.transform, false);
            loopHolder.transform.localPosition = new Vector3(0.68f, 0.95f, 0f);
            var loopSource = loopHolder.AddComponent<AudioSource>();
            loopSource.spatialBlend = 1f;
            loopSource.rolloffMode = AudioRolloffMode.Linear;
            loopSource.minDistance = 1.5f;
            loopSource.maxDistance = 18f;
            loopSource.playOnAwake = false;
            loopSource.loop = true;
            loopSource.volume = 0.6f;
            loopSource.dopplerLevel = 0f;
            table.LoopAudio = loopSource;

            // Gemurmel am oberen Tischrand, nur auf kurze Distanz hoerbar.
            var ambientHolder = new GameObject("AmbientAudio");
            ambientHolder.transform.SetParent(root.transform, false);
            ambientHolder.transform.localPosition = new Vector3(0f, 1.90f, -0.4f);
            var ambient = ambientHolder.AddComponent<AudioSource>();
            ambient.spatialBlend = 1f;
            ambient.rolloffMode = AudioRolloffMode.Custom;
            ambient.minDistance = 1f;
            ambient.maxDistance = 18f;
            // The curve's x is distance divided by maxDistance. At 0.12 × 18 = 2.16 m the volume
            // is 0.6, and at 0.4 × 18 = 7.2 m it is 0.22, so most of the sound stays close to the
            // table.
            ambient.SetCustomCurve(AudioSourceCurveType.CustomRolloff, new AnimationCurve(
                new Keyframe(0f, 1f), new Keyframe(0.12f, 0.6f), new Keyframe(0.4f, 0.22f),
                new Keyframe(0.75f, 0.06f), new Keyframe(1f, 0f)));
            ambient.playOnAwake = false;
            ambient.loop = true;
            // Starts muted.
            ambient.volume = 0f;
            ambient.dopplerLevel = 0f;
            ambient.spread = 20f;
            table.AmbientAudio = ambient;
            RouletteAudio.Route(spatial);
            RouletteAudio.Route(loopSource);
            RouletteAudio.Route(ambient);

            // Called last so the table sees every assigned reference.
            table.Initialize();
            return table;
        }

        /// <summary>
        /// Returns the width and depth of a bet field, in metres. Key 0 gets a tall 90×300 field
        /// and 1–36 get 80×100. Keys from Column1 upward are tested before Dozen1, so only keys
        /// between Dozen1 and Column1 get 320×70. All other keys get 160×70.
        /// </summary>
        private static Vector2 SpotSize(byte key) =>
            key == 0 ? new Vector2(90f, 300f) * PxToM
            : key <= 36 ? new Vector2(80f, 100f) * PxToM
            : key >= RouletteRules.Column1 ? new Vector2(90f, 100f) * PxToM
            : key >= RouletteRules.Dozen1 ? new Vector2(320f, 70f) * PxToM
            : new Vector2(160f, 70f) * PxToM;

        private static void BuildSpot(GameObject root, RouletteTable table, byte key, Transform anchor)
        {
            var local = anchor.localPosition;
            var size = SpotSize(key);

            var spotGo = new GameObject("Spot_" + RouletteRules.AnchorName(key));
            spotGo.transform.SetParent(root.transform, false);
            // The 0.03 m tall collider centred 0.015 above the top spans 0.80 to 0.83 m, so it
            // sits on the surface.
            spotGo.transform.localPosition = new Vector3(local.x, TableTop + 0.015f, local.z);
            spotGo.layer = root.layer;
            spotGo.AddComponent<BoxCollider>().size = new Vector3(size.x, 0.03f, size.y);
            var spot = spotGo.AddComponent<BetSpot>();
            spot.Table = table;
            spot.Key = key;

            var hl = GameObject.CreatePrimitive(PrimitiveType.Cube);
            hl.name = "Highlight";
            var col = hl.GetComponent<Collider>();
            // Removes the cube's own collider, leaving the spot's BoxCollider as the only one at
            // that place.
            if (col != null) UnityEngine.Object.Destroy(col);
            hl.transform.SetParent(root.transform, false);
            // At 0.809 with a thickness of 0.003, the highlight covers 0.8075–0.8105 m, just above
            // the table top and inside the spot collider.
            hl.transform.localPosition = new Vector3(local.x, TableTop + 0.009f, local.z);
            hl.transform.localScale = new Vector3(size.x, 0.003f, size.y);
            hl.layer = root.layer;
            var renderer = hl.GetComponent<Renderer>();
            renderer.sharedMaterial = HighlightMaterial();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Starts hidden. BetSpot holds the reference for switching it on.
            hl.SetActive(false);
            spot.Highlight = hl;
        }

        /// <summary>
        /// Creates the transparent highlight material once and reuses it for every spot on every
        /// table.
        /// </summary>
        private static Material HighlightMaterial()
        {
            if (_highlightMaterial != null) return _highlightMaterial;
            var mat = new Material(Shader.Find("Universal Render Pipeline/Unlit")
                ?? Shader.Find("Universal Render Pipeline/Lit"));
            mat.name = "PeakRoulette_Highlight";
            var c = new Color(1f, 0.9f, 0.3f, 0.45f);
            mat.SetColor("_BaseColor", c);
            mat.SetColor("_Color", c);
            mat.SetFloat("_Surface", 1f);
            mat.SetFloat("_Blend", 0f);
            mat.SetFloat("_ZWrite", 0f);
            // 5 and 10 are the BlendMode values SrcAlpha and OneMinusSrcAlpha; with ZWrite off and
            // queue 3000 this gives ordinary alpha blending at 45 % opacity.
            mat.SetInt("_SrcBlend", 5);
            mat.SetInt("_DstBlend", 10);
            mat.SetOverrideTag("RenderType", "Transparent");
            mat.renderQueue = 3000;
            mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            _highlightMaterial = mat;
            return mat;
        }

        private static Transform Require(GameObject root, string path)
        {
            var found = root.transform.Find(path);
            // Missing required parts stop the build instead of producing a table with null pivots.
            if (found == null) throw new Exception("'" + path + "' fehlt im Prefab");
            return found;
        }

        private static ParticleSystem FindFx(GameObject root, string name)
        {
            var t = root.transform.Find(name);
            // Returns null when the child or its ParticleSystem is absent.
            return t != null ? t.GetComponent<ParticleSystem>() : null;
        }

        // Emissive Instanz: Farbe und Emission direkt am kopierten Material setzen.
        private static Material Emissive(Material proto, Color color, Color emission)
        {
            // Copies the prototype, so the prefab asset stays unchanged. Both _BaseColor and
            // _Color are set, so the colour applies whichever of the two the shader reads.
            var mat = new Material(proto);
            mat.SetColor("_BaseColor", color);
            mat.SetColor("_Color", color);
            mat.EnableKeyword("_EMISSION");
            mat.SetColor("_EmissionColor", emission);
            return mat;
        }

        private static void SetLayerRecursive(Transform t, int layer)
        {
            t.gameObject.layer = layer;
            for (var i = 0; i < t.childCount; i++) SetLayerRecursive(t.GetChild(i), layer);
        }

        private static TMP_Text Text(GameObject parent, string name, Vector3 localPos,
            float widthCm, float heightCm, float minSize, float maxSize, Color color)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPos;
            // Turns the text 180° around Y so it faces the prefab's front.
            go.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            go.transform.localScale = Vector3.one * 0.01f;
            try
            {
                var tmp = go.AddComponent<TextMeshPro>();
                var font = GetFont();
                if (font != null) tmp.font = font;
                tmp.rectTransform.sizeDelta = new Vector2(widthCm, heightCm);
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.enableAutoSizing = true;
                tmp.fontSizeMin = minSize;
                tmp.fontSizeMax = maxSize;
                // Auto-sizing starts at the maximum and shrinks to fit the rectangle, but never
                // below minSize; overflow is truncated.
                tmp.fontSize = maxSize;
                tmp.color = color;
                tmp.textWrappingMode = TextWrappingModes.Normal;
                tmp.overflowMode = TextOverflowModes.Truncate;
                tmp.characterSpacing = 2f;
                tmp.text = "";
                return tmp;
            }
            catch (Exception e)
            {
                // Logs the failure and removes the half-built object, so the caller receives null
                // rather than an exception.
                RouletteLog.Warning("[Builder] Text '" + name + "' konnte nicht angelegt werden: " + e.Message);
                UnityEngine.Object.Destroy(go);
                return null;
            }
        }

        // Bevorzugt den Daruma-Font; sonst der erste Font, der kein Icon-, Emoji- oder Sprite-Font ist.
        public static TMP_FontAsset GetFont()
        {
            // A found font is cached for all later calls. When none is found, the flag stays false
            // and the next call searches again.
            if (_font != null || _fontSearched) return _font;
            try
            {
                TMP_FontAsset fallback = null;
                foreach (var asset in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                {
                    if (asset == null) continue;
                    var lowerName = asset.name.ToLowerInvariant();
                    // A name match wins immediately. Otherwise the first font without icon, emoji
                    // or sprite in its name is kept.
                    if (lowerName.Contains("daruma")) { _font = asset; break; }
                    if (fallback == null && !lowerName.Contains("icon")
                        && !lowerName.Contains("emoji") && !lowerName.Contains("sprite"))
                        fallback = asset;
                }
                if (_font == null) _font = fallback;
                if (_font != null)
                {
                    _fontSearched = true;
                    RouletteLog.Debug("[Builder] Font: " + _font.name);
                }
            }
            catch (Exception e) { RouletteLog.Warning("[Builder] Font-Suche fehlgeschlagen: " + e.Message); }
            return _font;
        }
    }
}
