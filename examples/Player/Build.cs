/*
 * Creates engine objects from code, as a scene file would: Obj makes a named object with a
 * RectTransform under an optional parent, and Add, Label, Img and Btn build on it to attach one
 * component each. Set and Get reach serialized fields by reflection, walking from the runtime type
 * up through its base classes, so builders can fill private inspector fields. Call turns a named
 * method into a click listener, and Blank makes a one-pixel placeholder sprite.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// What the engine's scene files hold: objects, components and the values the inspector sets.
    /// </summary>
    public static class Build
    {
        /// <summary>
        /// Instance members of any visibility; static members are not matched.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static GameObject Obj(string name, Transform parent = null, bool active = true)
        {
            GameObject go = new GameObject(name);
            // Every built object gets a RectTransform, so GameUIBuilder.Place can position and
            // size it.
            go.AddComponent<RectTransform>();
            if (parent != null)
            {
                // False keeps the local position, rotation and scale as created, so later
                // positions are relative to the parent.
                go.transform.SetParent(parent, false);
            }
            go.SetActive(active);
            return go;
        }

        public static T Add<T>(Transform parent, string name, bool active = true) where T : Component
        {
            return Obj(name, parent, active).AddComponent<T>();
        }

        public static Text Label(Transform parent, string name, string text = "")
        {
            Text label = Add<Text>(parent, name);
            label.text = text;
            return label;
        }

        public static Image Img(Transform parent, string name, bool active = true)
        {
            return Add<Image>(parent, name, active);
        }

        public static Button Btn(Transform parent, string name, UnityAction onClick = null, bool active = true)
        {
            Button button = Obj(name, parent, active).AddComponent<Button>();
            button.gameObject.AddComponent<Image>();
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }
            return button;
        }

        /// <summary>Sets a serialized field, private ones and those of base classes too.</summary>
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                // DeclaredOnly at each level lets private fields of base classes be found; the
                // most derived declaration of the name wins.
                FieldInfo f = t.GetField(field, Any | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static object Get(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Any | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return f.GetValue(target);
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>A persistent listener: the named method of the target, private ones too.</summary>
        public static UnityAction Call(object target, string method, params object[] args)
        {
            // The lookup happens now, so a wrong name fails while the scene is built rather than
            // on click; an overloaded name makes GetMethod throw AmbiguousMatchException.
            MethodInfo m = target.GetType().GetMethod(method, Any);
            if (m == null)
            {
                throw new MissingMethodException(target.GetType().Name, method);
            }
            return () => m.Invoke(target, args);
        }

        public static Sprite Blank(string name)
        {
            // A 1x1 texture used whole, with the pivot at its bottom-left; Show reads the name to
            // pick a tile's shape.
            Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = name;
            return sprite;
        }
    }
}
