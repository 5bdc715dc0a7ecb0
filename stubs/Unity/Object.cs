// Stand-in for the Unity engine: objects, scene membership, Instantiate, Destroy and lookups.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        static int _nextId;

        internal bool Destroyed;
        internal int InstanceId = NextId();

        public virtual string name { get; set; } = "";

        public Object()
        {
            Live.Add(this);
        }

        internal static int NextId() => ++_nextId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.Destroyed;
            bool bNull = b is null || b.Destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => InstanceId;

        /// <summary>A deep copy of the object, its components and its children, placed in the world.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = Copy(original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.SendAwake();
            return copy;
        }

        /// <summary>A deep copy under the parent, keeping the original's local placement.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = Copy(original);
            copy.transform.SetParent(parent, false);
            copy.SendAwake();
            return copy;
        }

        static GameObject Copy(GameObject original)
        {
            var copy = original.CloneTree(null);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            // Destruction takes effect at once, so the object compares equal to null right away;
            // Unity delays destruction until after the current Update loop.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            Live.Remove(this);
            Destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = (target as GameObject) ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.Persistent = true;
        }

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            // sortMode is ignored: results come in the order objects joined Live, while Unity
            // sorts them by instance ID when asked for InstanceID.
            var found = new List<T>();
            foreach (var obj in Live.ToArray())
            {
                var go = (obj as GameObject) ?? (obj as Component)?.gameObject;
                if (obj is T match && go != null && go.InScene && go.activeInHierarchy) found.Add(match);
            }
            return found.ToArray();
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public class ScriptableObject : Object
    {
    }
}
