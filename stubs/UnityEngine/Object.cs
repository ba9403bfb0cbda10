// Stand-in for the Unity engine's Object (no Unity here): null-on-destroy equality, deferred Destroy, Instantiate, FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Destroys at the end of the current frame (or of the next frame when called between frames).</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                Engine.pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            }
        }

        public static T FindObjectOfType<T>() where T : Object => Engine.LiveObjects().SelectMany(go => go.components).OfType<T>().FirstOrDefault();

        /// <summary>Copies the whole tree of a GameObject (or of a component's GameObject) as a scene root.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // Unity can also copy other objects, such as ScriptableObjects or materials, but
                // here anything that is not a GameObject or component throws.
                throw new NotSupportedException("Instantiate supports GameObjects and components only.");
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copies = new List<Component>();
            GameObject root = CloneTree(source, null, map, copies);
            foreach (Component copy in copies)
            {
                RepointFields(copy, map);
            }
            Engine.Refresh(root);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> copies)
        {
            // Copies keep the source's name, whereas Unity adds "(Clone)" to the name of the
            // copied root.
            var go = new GameObject(source.name);
            go.tag = source.tag;
            go.active = source.active;
            go.rectTransform.rect = source.rectTransform.rect;
            map[source] = go;
            map[source.rectTransform] = go.rectTransform;
            if (parent != null)
            {
                go.rectTransform.parentTransform = parent;
                parent.children.Add(go.rectTransform);
            }
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                // Every field is copied, private and non-serialized ones too, and reference
                // objects other than mapped ones, arrays and lists stay shared; Unity copies only
                // serialized fields and deep-copies serializable classes.
                var copy = (Component)c.MemberwiseClone();
                copy.gameObject = go;
                if (copy is MonoBehaviour script)
                {
                    script.awoken = false;
                    script.isOn = false;
                    script.started = false;
                }
                copy.OnCloned();
                go.components.Add(copy);
                map[c] = copy;
                copies.Add(copy);
            }
            foreach (Transform child in source.rectTransform.children)
            {
                CloneTree(child.gameObject, go.rectTransform, map, copies);
            }
            return go;
        }

        private static void RepointFields(Component copy, Dictionary<Object, Object> map)
        {
            for (Type t = copy.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(copy);
                    if (value is Object o)
                    {
                        f.SetValue(copy, Map(o, map));
                    }
                    else if (value is UnityEvent ev)
                    {
                        f.SetValue(copy, ev.CloneFor(map));
                    }
                    else if (value is Array array)
                    {
                        var newArray = (Array)array.Clone();
                        for (int i = 0; i < newArray.Length; i++)
                        {
                            newArray.SetValue(Map(newArray.GetValue(i), map), i);
                        }
                        f.SetValue(copy, newArray);
                    }
                    else if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var newList = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list)
                        {
                            newList.Add(Map(item, map));
                        }
                        f.SetValue(copy, newList);
                    }
                }
            }
        }

        internal static object Map(object value, Dictionary<Object, Object> map) => value is Object o && map.TryGetValue(o, out Object copy) ? copy : value;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
