// Stand-in for Unity's Object.Instantiate: deep-clones a GameObject hierarchy with its components, remapping references inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, typeof(Object), map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root;
            List<Component> pairs = new List<Component>();
            EngineHost.Suspend(true);
            try
            {
                root = CloneTree(source, map, pairs);
                for (int i = 0; i < pairs.Count; i += 2)
                {
                    CopyFields(pairs[i], pairs[i + 1], typeof(Component), map);
                }
                root.name = source.name + "(Clone)";
                if (parent != null)
                {
                    root.tf.SetParent(parent, false);
                }
                else
                {
                    root.tf.position = source.tf.position;
                    root.tf.rotation = source.tf.rotation;
                }
            }
            finally
            {
                EngineHost.Suspend(false);
            }
            EngineHost.Activate(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<Component> pairs)
        {
            GameObject go = new GameObject(src.name);
            if (src.tf is RectTransform)
            {
                go.AddComponent<RectTransform>();
            }
            go.active = src.active;
            go.tag = src.tag;
            map[src] = go;
            map[src.tf] = go.tf;
            go.tf.localPosition = src.tf.localPosition;
            go.tf.localRotation = src.tf.localRotation;
            go.tf.localScale = src.tf.localScale;
            if (src.tf is RectTransform r)
            {
                RectTransform t = (RectTransform)go.tf;
                t.sizeDelta = r.sizeDelta;
                t.anchorMin = r.anchorMin;
                t.anchorMax = r.anchorMax;
                t.pivot = r.pivot;
            }
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.components.Add(copy);
                EngineHost.Added(copy);
                map[c] = copy;
                pairs.Add(c);
                pairs.Add(copy);
            }
            foreach (Transform child in src.tf.children)
            {
                GameObject cc = CloneTree(child.gameObject, map, pairs);
                cc.tf.parentTf = go.tf;
                go.tf.children.Add(cc.tf);
            }
            return go;
        }

        static void CopyFields(object from, object to, Type stop, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != stop && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    // Every instance field, private ones included, is copied in this stub unless
                    // marked NonSerialized. Unity copies only the fields it serializes (public or
                    // SerializeField), so in a Unity clone the other fields keep their initial
                    // values rather than the original's.
                    if (!f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        f.SetValue(to, Copy(f.GetValue(from), map));
                    }
                }
            }
        }

        static object Copy(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (map.TryGetValue(value, out object mapped))
            {
                return mapped;
            }
            if (value is Object)
            {
                return value;
            }
            if (value is UnityEventBase e)
            {
                return e.CloneEvent();
            }
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Copy(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in (IList)value)
                {
                    copy.Add(Copy(item, map));
                }
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && !(value is Delegate))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                map[value] = copy;
                CopyFields(value, copy, typeof(object), map);
                return copy;
            }
            // A reference of any type that is not handled above is shared between original and
            // clone in this stub, whereas Unity does not copy such fields when it clones.
            return value;
        }
    }
}
