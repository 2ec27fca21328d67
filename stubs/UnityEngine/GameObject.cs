// Stand-in for the Unity engine (UnityEngine): GameObject, the holder of components in the scene hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] private bool active = true;
        [NonSerialized] private Transform transformComponent;

        /// <summary>
        /// The layer is a plain field here with no range check, where Unity's property accepts only
        /// 0 to 31; Physics indexes a 32 by 32 table and shifts a layer mask by it.
        /// </summary>
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.Register(this);
            bool rect = Array.Exists(components, t => t == typeof(RectTransform));
            transformComponent = (Transform)Engine.Attach(this, rect ? typeof(RectTransform) : typeof(Transform), false);
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                {
                    AddComponent(type);
                }
            }
        }

        // Used by the clone: an object with the given transform type and nothing else, not yet registered for messages.
        internal GameObject(string name, bool rect, bool active)
        {
            this.name = name;
            this.active = active;
            Engine.Register(this);
            transformComponent = (Transform)Engine.Attach(this, rect ? typeof(RectTransform) : typeof(Transform), false);
        }

        public Transform transform
        {
            get { return transformComponent; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !active)
                {
                    return false;
                }
                Transform parent = transformComponent.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value || destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            active = value;
            Engine.HierarchyChanged(this, was);
        }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            return Engine.Attach(this, type, true);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            Collect(result, false, false);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            Collect(result, true, includeInactive);
            return result.Count > 0 ? result[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            Collect(result, true, includeInactive);
            return result.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformComponent; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        // Depth first, this object first; children that are inactive are skipped unless asked for, as in Unity.
        private void Collect<T>(List<T> result, bool children, bool includeInactive)
        {
            if (!children || includeInactive || activeInHierarchy)
            {
                foreach (Component c in components)
                {
                    if (c is T t && !c.destroyed)
                    {
                        result.Add(t);
                    }
                }
            }
            if (children)
            {
                foreach (Transform child in transformComponent.children)
                {
                    if (includeInactive || child.gameObject.activeSelf)
                    {
                        child.gameObject.Collect(result, true, includeInactive);
                    }
                }
            }
        }
    }
}
