// Stand-in for Unity's UnityEngine.GameObject: components, active state (sending Awake/OnEnable/OnDisable), tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tf;
        internal bool active = true;
        internal bool keep;
        internal bool prefabRoot;

        /// <summary>
        /// Any string is accepted in this stub, unlike Unity, which throws when a tag not defined
        /// in the project is assigned.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            EngineHost.Register(this);
            AddComponent<Transform>();
        }

        public Transform transform
        {
            get { return tf; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = tf; t != null; t = t.parentTf)
                {
                    if (!t.gameObject.active)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal bool IsPrefab
        {
            get { return tf.root.gameObject.prefabRoot; }
        }

        public void SetActive(bool value)
        {
            if (active == value || destroyed)
            {
                return;
            }
            bool wasLive = activeInHierarchy;
            active = value;
            if (value)
            {
                if (activeInHierarchy)
                {
                    EngineHost.Activate(this);
                }
            }
            else if (wasLive)
            {
                EngineHost.Deactivate(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (tf != null && (type == typeof(Transform) || tf is RectTransform))
                {
                    return tf;
                }
                Transform t = (Transform)Activator.CreateInstance(type, true);
                t.Attach(this);
                if (tf != null)
                {
                    t.CopyFrom(tf);
                    components[components.IndexOf(tf)] = t;
                    tf.destroyed = true;
                }
                else
                {
                    components.Add(t);
                }
                tf = t;
                return t;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            EngineHost.Added(c);
            EngineHost.AfterAdd(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(this, typeof(T), list, includeInactive);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, Type type, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    list.Add((T)(object)c);
                }
            }
            foreach (Transform child in go.tf.children.ToArray())
            {
                Collect(child.gameObject, type, list, includeInactive);
            }
        }
    }
}
