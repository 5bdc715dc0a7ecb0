// Stand-in for the Unity engine: GameObject with children, components, layer and active flag.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class GameObject : Object
    {
        readonly List<Component> _components = new List<Component>();

        /// <summary>Part of an asset (a bundle's prefab) rather than a scene.</summary>
        internal bool IsAsset;
        internal bool Persistent;

        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool InScene => !IsAsset && !Destroyed;

        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable is sent, and there is no Awake on first
        /// activation, which Unity sends.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            // Only Awake is sent; Unity follows it with OnEnable for an enabled behaviour.
            if (activeInHierarchy && !IsAsset) Messages.Send(c, "Awake");
            return c;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            _components.Add(c);
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(_components.OfType<T>());
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.Collect(found, includeInactive);
        }

        internal void RemoveComponent(Component c)
        {
            if (!_components.Remove(c)) return;
            // This is sent even when the object was never active; Unity sends OnDestroy only to
            // objects that were once active.
            Messages.Send(c, "OnDestroy");
            c.MarkDestroyed();
        }

        internal void DestroyTree()
        {
            if (Destroyed) return;
            for (int i = transform.childCount - 1; i >= 0; i--)
                transform.GetChild(i).gameObject.DestroyTree();
            foreach (var c in _components.ToArray())
                if (!(c is Transform)) RemoveComponent(c);
            transform.SetParent(null, false);
            transform.MarkDestroyed();
            MarkDestroyed();
        }

        /// <summary>Deep copy of this object, its components and its children.</summary>
        internal GameObject CloneTree(Transform parent)
        {
            var copy = new GameObject(name) { layer = layer, activeSelf = activeSelf };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (var c in _components)
                if (!(c is Transform)) copy.Attach(c.CloneComponent());
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.CloneTree(copy.transform);
            return copy;
        }

        internal void SendAwake()
        {
            if (!activeInHierarchy) return;
            foreach (var c in _components.ToArray()) Messages.Send(c, "Awake");
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SendAwake();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Every type gets a MeshRenderer and a BoxCollider; Unity adds a MeshFilter and a
            // collider matching the shape, such as a SphereCollider for a sphere.
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject != null ? gameObject.name : base.name;
            set { if (gameObject != null) gameObject.name = value; else base.name = value; }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>Field-by-field copy for Instantiate; the copy is a new live object.</summary>
        internal virtual Component CloneComponent()
        {
            var copy = (Component)MemberwiseClone();
            copy.Destroyed = false;
            copy.InstanceId = NextId();
            Live.Add(copy);
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }
}
