/*
 * Builds scene objects in code: plain and UI GameObjects under a parent, buttons wired to a named
 * method, and inactive panels. Fields are set and read by name through reflection. Prefab runs
 * Fill over a tree before handing it to EngineHost. Fill walks every component's [SerializeField]
 * fields. Placeholder makes a child object, component or asset for each empty field and fills that
 * new object in turn, so fields nested inside placeholders are filled too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// What the engine's editor does for a scene: makes objects, sets their inspector fields and
    /// wires buttons. Inspector fields left empty get an object named after the field, carrying
    /// the component type the field names; art is a blank placeholder.
    /// </summary>
    internal static class Build
    {
        /// <summary>
        /// Parents with worldPositionStays false, so x and y are local to the parent. z is always
        /// 0. A null parent leaves the object at the scene root.
        /// </summary>
        public static GameObject Obj(string name, Transform parent, float x, float y, params Type[] components)
        {
            var go = new GameObject(name, components);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(x, y, 0);
            return go;
        }

        /// <summary>
        /// RectTransform is put ahead of the requested components, so the object gets a
        /// RectTransform instead of a plain Transform. No position is set.
        /// </summary>
        public static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Returns the RtlText typed as Text. The empty default leaves the label blank.
        /// </summary>
        public static Text Label(string name, Transform parent, string text = "") =>
            Ui(name, parent, typeof(UPersian.Components.RtlText)).GetComponent<UPersian.Components.RtlText>().With(t => t.text = text);

        /// <summary>
        /// Runs the setter on the object and hands the same object back, so a setting can be made
        /// inside one expression.
        /// </summary>
        public static T With<T>(this T obj, Action<T> set)
        {
            set(obj);
            return obj;
        }

        /// <summary>A UI button named after the method it calls on the target.</summary>
        public static GameObject Button(string method, Transform parent, Object target, string name = null)
        {
            // The object is named after the method unless a name is given. Image and Button come
            // from the Ui component list.
            var go = Ui(name ?? method, parent, typeof(Image), typeof(Button));
            go.GetComponent<Button>().onClick.AddPersistentCall(target, method);
            return go;
        }

        public static GameObject Panel(string name, Transform parent)
        {
            // Panels start inactive.
            var go = Ui(name, parent, typeof(Image));
            go.SetActive(false);
            return go;
        }

        public static void Set(object target, string field, object value) => FindField(target.GetType(), field).SetValue(target, value);

        /// <summary>
        /// The cast throws InvalidCastException if the field holds another type.
        /// </summary>
        public static T Get<T>(object target, string field) => (T)FindField(target.GetType(), field).GetValue(target);

        /// <summary>
        /// DeclaredOnly on each type in the base chain finds private fields declared in base
        /// classes, which a single GetField on the derived type would not return. The exception
        /// names the starting type, not the class where the search ended.
        /// </summary>
        private static FieldInfo FindField(Type type, string field)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(field, flags);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, field);
        }

        /// <summary>Fills the empty inspector fields of the tree, then takes it out of the scene as
        /// an original for Instantiate.</summary>
        public static GameObject Prefab(GameObject root)
        {
            Fill(root);
            return EngineHost.MakePrefab(root);
        }

        public static GameObject Prefab(string name, params Type[] components) =>
            Prefab(new GameObject(name, components));

        public static GameObject UiPrefab(string name, params Type[] components) =>
            Prefab(Ui(name, null, components));

        /// <summary>Gives every empty [SerializeField] object field in the tree a placeholder.</summary>
        public static void Fill(GameObject root)
        {
            // Children that exist before this call are filled first. Placeholders added below are
            // filled inside Placeholder instead.
            foreach (Transform child in root.transform) Fill(child.gameObject);
            foreach (var c in root.GetComponents<Component>())
            {
                // Stops at the engine's own assembly, so fields of MonoBehaviour and the engine's
                // base classes are never touched.
                for (var t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        // Public fields without [SerializeField] are skipped. Unity's overloaded
                        // != makes a destroyed object count as empty. Non-Object values such as
                        // ints or lists fall through, and Placeholder returns null for them.
                        if (!f.IsDefined(typeof(SerializeField), false) || f.GetValue(c) is Object o && o != null) continue;
                        var value = Placeholder(f.Name, f.FieldType, root);
                        if (value != null) f.SetValue(c, value);
                    }
                }
            }
        }

        private static object Placeholder(string name, Type type, GameObject owner)
        {
            // A placeholder under a UI object is made as a UI object itself.
            var ui = owner.transform is RectTransform;
            if (type == typeof(GameObject))
            {
                var go = ui ? Ui(name, owner.transform) : Obj(name, owner.transform, 0, 0);
                Fill(go);
                return go;
            }
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                // Fields of RectTransform or Graphic type (Image, Text) need a RectTransform even
                // under a non-UI owner.
                var rect = ui || type == typeof(RectTransform) || typeof(Graphic).IsAssignableFrom(type);
                var go = rect ? Ui(name, owner.transform) : Obj(name, owner.transform, 0, 0);
                // Transform fields get the new object's own transform, because an object already
                // has one and AddComponent cannot add another.
                var c = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
                Fill(go);
                return c;
            }
            // For non-component assets such as sprites, the true argument lets a non-public
            // parameterless constructor be used.
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var asset = (Object)Activator.CreateInstance(type, true);
                asset.name = name;
                return asset;
            }
            return null;
        }

        public static List<T> List<T>(params T[] items) => new List<T>(items);

        /// <summary>
        /// Makes a plain serializable object, allowing a non-public constructor, and sets each
        /// named field through Set, which throws if a name is missing.
        /// </summary>
        public static object NewSerializable(Type type, params (string field, object value)[] fields)
        {
            var obj = Activator.CreateInstance(type, true);
            foreach (var (field, value) in fields) Set(obj, field, value);
            return obj;
        }
    }
}
