// Stand-in for the Unity engine: AssetBundle, reading the placeholder bundle's text form.
// One object per line: "path [x y z] [renderer:MATERIAL] [light] [particles] [collider]";
// "prefab NAME" starts a prefab, "." is the prefab's root, "#" starts a comment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

        /// <summary>The bundle, or null for bytes that are not a bundle.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            // Any zero byte gives null here, so a real binary bundle, which Unity can load, is
            // refused; only the text form is read.
            if (binary == null || binary.Contains((byte)0)) return null;
            var bundle = new AssetBundle();
            var materials = new Dictionary<string, Material>();
            var shader = new Shader("Universal Render Pipeline/Lit");
            GameObject prefab = null;
            foreach (var raw in Encoding.UTF8.GetString(binary).Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words[0] == "prefab" && words.Length == 2)
                {
                    prefab = new GameObject(words[1]);
                    prefab.IsAsset = true;
                    bundle._prefabs[words[1]] = prefab;
                    continue;
                }
                if (prefab == null) return null;
                var go = words[0] == "." ? prefab : Child(prefab, words[0]);
                int next = 1;
                if (words.Length >= 4 && TryNumber(words[1], out var x) && TryNumber(words[2], out var y) && TryNumber(words[3], out var z))
                {
                    go.transform.localPosition = new Vector3(x, y, z);
                    next = 4;
                }
                foreach (var part in words.Skip(next))
                {
                    if (part.StartsWith("renderer:"))
                    {
                        var materialName = part.Substring("renderer:".Length);
                        if (!materials.TryGetValue(materialName, out var material))
                            materials[materialName] = material = new Material(shader) { name = materialName };
                        go.AddComponent<MeshRenderer>().sharedMaterial = material;
                    }
                    else if (part == "light") go.AddComponent<Light>();
                    else if (part == "particles")
                    {
                        go.AddComponent<ParticleSystem>();
                        go.AddComponent<ParticleSystemRenderer>();
                    }
                    else if (part == "collider") go.AddComponent<BoxCollider>();
                    else return null;
                }
            }
            return bundle._prefabs.Count > 0 ? bundle : null;
        }

        static bool TryNumber(string word, out float value) =>
            float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        static GameObject Child(GameObject prefab, string path)
        {
            var parent = prefab.transform;
            foreach (var part in path.Split('/'))
            {
                var child = parent.Find(part);
                if (child == null)
                {
                    var go = new GameObject(part) { IsAsset = true };
                    go.transform.SetParent(parent, false);
                    child = go.transform;
                }
                parent = child;
            }
            return parent.gameObject;
        }

        public T LoadAsset<T>(string name) where T : Object =>
            _prefabs.TryGetValue(name, out var prefab) ? prefab as T : null;

        /// <summary>
        /// Returns prefab names as written; Unity returns the assets' lowercase paths in the
        /// bundle.
        /// </summary>
        public string[] GetAllAssetNames() => _prefabs.Keys.ToArray();
    }
}
