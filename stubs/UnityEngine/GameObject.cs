// Stand-in for the Unity engine's GameObject (no Unity here): a named, tagged node that holds components and one RectTransform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly RectTransform rectTransform;
        internal bool active = true;
        internal bool prefabRoot;

        /// <summary>
        /// Any string is accepted as a tag, whereas Unity throws for a tag that is not defined in
        /// the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, whereas a GameObject made with new in Unity
            // gets a plain Transform.
            rectTransform = new RectTransform();
            rectTransform.gameObject = this;
            components.Add(rectTransform);
            Engine.objects.Add(this);
        }

        public Transform transform => rectTransform;

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                Transform p = rectTransform.parentTransform;
                return active && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        /// <summary>True for a scene object that is active in the hierarchy: its scripts get lifecycle calls.</summary>
        internal bool IsLive => !destroyed && activeInHierarchy && !InPrefab;

        internal bool InPrefab => prefabRoot || (rectTransform.parentTransform != null && rectTransform.parentTransform.gameObject.InPrefab);

        /// <summary>
        /// This only compares strings, whereas Unity reports an error when the tag is not defined.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (active != value)
            {
                active = value;
                Engine.Refresh(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            if (typeof(Transform).IsAssignableFrom(typeof(T)))
            {
                throw new InvalidOperationException("A GameObject has exactly one Transform.");
            }
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour script)
            {
                Engine.Refresh(script);
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Depth-first, self first, only on objects active in the hierarchy.</summary>
        public T GetComponentInChildren<T>() => Subtree(false).SelectMany(go => go.components).OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => Subtree(includeInactive).SelectMany(go => go.components).OfType<T>().ToArray();

        /// <summary>This object and its descendants, depth first (inactive branches skipped unless asked for).</summary>
        internal List<GameObject> Subtree(bool includeInactive)
        {
            var result = new List<GameObject>();
            if (includeInactive || activeInHierarchy)
            {
                AddSubtree(this, includeInactive, result);
            }
            return result;
        }

        private static void AddSubtree(GameObject go, bool includeInactive, List<GameObject> result)
        {
            result.Add(go);
            foreach (Transform child in go.rectTransform.children)
            {
                if (includeInactive || child.gameObject.active)
                {
                    AddSubtree(child.gameObject, includeInactive, result);
                }
            }
        }

        /// <summary>Calls the named method (any visibility) on every script of this object.</summary>
        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour script)
                {
                    MethodInfo m = Engine.FindMethod(script.GetType(), methodName, 1) ?? Engine.FindMethod(script.GetType(), methodName, 0);
                    if (m != null)
                    {
                        received = true;
                        Engine.Call(script, m, m.GetParameters().Length == 1 ? new[] { value } : null);
                    }
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>Finds an active scene object by name, or by a path "A/B/C" of names up its parents.</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return null;
            }
            foreach (GameObject go in Engine.LiveObjects())
            {
                Transform t = go.rectTransform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t.gameObject.name == parts[i])
                {
                    t = t.parentTransform;
                    i--;
                }
                if (i < 0 && (!name.StartsWith("/") || t == null))
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) => Engine.LiveObjects().Find(go => go.tag == tag);

        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.LiveObjects().FindAll(go => go.tag == tag).ToArray();
    }
}
