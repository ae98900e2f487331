/*
 * Fill walks a component's own classes by reflection. For each public or SerializeField field that
 * is still empty, it asks Make for a value by the field's type and name. Make returns blank
 * one-pixel sprites and textures, empty clips and materials, new child objects (holding a
 * component from Parts) under the component's transform, or lists of sixteen blank sprites or
 * clips. Add chains Child, AddComponent and Fill into one call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace PixCraft.Host
{
    /// <summary>
    /// Sets a component's inspector data in its plainest working form: missing art and sound become blank
    /// placeholders named after the field, and UI parts (texts, images, buttons, panels) become child objects
    /// named after the field.
    /// </summary>
    public static class Inspector
    {
        /// <summary>
        /// Component types that Make puts on a new child object named after the field.
        /// </summary>
        private static readonly Type[] Parts =
        {
            typeof(Text), typeof(Image), typeof(Button), typeof(InputField), typeof(Slider), typeof(Scrollbar), typeof(ScrollRect),
            typeof(CanvasGroup), typeof(AudioSource), typeof(Animator), typeof(ParticleSystem), typeof(LineRenderer), typeof(LensFlare),
            typeof(Light), typeof(Camera)
        };

        /// <summary>A blank picture.</summary>
        public static Sprite Sprite(string name) => SetName(UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f)), name);

        public static T SetName<T>(T o, string name) where T : UnityEngine.Object
        {
            o.name = name;
            return o;
        }

        /// <summary>Fills the empty fields of a component (and of the UI components it is given).</summary>
        public static T Fill<T>(T component, params string[] skip) where T : Component
        {
            // Starts at the runtime type and stops at the first base class from Component's own
            // assembly, so only fields declared by game classes are visited. DeclaredOnly keeps
            // each field to the one class that declares it.
            for (var type = component.GetType(); type != null && type.Assembly != typeof(Component).Assembly; type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields Unity would serialize are filled; private fields without
                    // SerializeField, names in skip and readonly fields are left alone.
                    if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || skip.Contains(f.Name) || f.IsInitOnly)
                    {
                        continue;
                    }
                    var value = f.GetValue(component);
                    // A Unity object counts as filled only if it converts to true, so a destroyed
                    // reference gets filled again. Any other non-null value, including every boxed
                    // value type, counts as filled.
                    if (value is UnityEngine.Object o ? o : value != null)
                    {
                        continue;
                    }
                    // Make returns null for types it has no rule for, such as strings, and the
                    // field then keeps its value.
                    var made = Make(f.FieldType, f.Name, component.transform);
                    if (made != null)
                    {
                        f.SetValue(component, made);
                    }
                }
            }
            return component;
        }

        private static object Make(Type t, string name, Transform parent)
        {
            if (t == typeof(AudioClip)) return SetName(new AudioClip(), name);
            if (t == typeof(Sprite)) return Sprite(name);
            if (t == typeof(Material)) return SetName(new Material(), name);
            if (t == typeof(Texture2D) || t == typeof(Texture)) return SetName(new Texture2D(1, 1), name);
            // A GameObject field becomes a child only when its name starts with "panel" in any
            // case: "panelShop" gets one, but "CloudMesh" stays null.
            if (t == typeof(GameObject) && name.StartsWith("panel", StringComparison.OrdinalIgnoreCase)) return Child(parent, name);
            if (Parts.Contains(t)) return Child(parent, name).AddComponent(t);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                var e = t.GetGenericArguments()[0];
                if (e == typeof(Sprite) || e == typeof(AudioClip))
                {
                    // A List<Sprite> field named "Icons" gets "Icons 0" to "Icons 15"; lists of
                    // other element types come back empty.
                    for (int i = 0; i < 16; i++) list.Add(Make(e, name + " " + i, parent));
                }
                return list;
            }
            return null;
        }

        /// <summary>A new child object.</summary>
        public static GameObject Child(Transform parent, string name, params Type[] components)
        {
            var g = new GameObject(name, components);
            // Passing false keeps the child's local values, so it sits at the parent's origin; a
            // null parent leaves it at the scene root.
            g.transform.SetParent(parent, false);
            return g;
        }

        /// <summary>A new child object with a component, filled.</summary>
        public static T Add<T>(Transform parent, string name, params string[] skip) where T : Component
        {
            var g = Child(parent, name);
            var c = g.GetComponent<T>() ?? g.AddComponent<T>();
            // Only MonoBehaviour types are filled; other components are returned as added.
            return typeof(MonoBehaviour).IsAssignableFrom(typeof(T)) ? Fill(c, skip) : c;
        }
    }
}
