// Stand-in for the Unity engine's component types (no Unity here): Component, Behaviour, MonoBehaviour, Transform, RectTransform, AudioSource, Animator.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Array.FindAll(gameObject.GetComponentsInChildren<Component>(includeInactive), type.IsInstanceOfType);

        /// <summary>Lets a component detach private state from its original after Instantiate's MemberwiseClone.</summary>
        internal virtual void OnCloned()
        {
        }
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag != value)
                {
                    enabledFlag = value;
                    if (this is MonoBehaviour script)
                    {
                        Engine.Refresh(script);
                    }
                }
            }
        }
    }

    /// <summary>Base of scripts; the engine finds Awake, OnEnable, Start, Update, ... by name.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool isOn;
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.PendingInvoke { target = this, method = methodName, due = Time.time + time, rate = -1f });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f)
            {
                throw new ArgumentException("Invoke repeat rate has to be larger than 0.00001F");
            }
            Engine.invokes.Add(new Engine.PendingInvoke { target = this, method = methodName, due = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.target == this && i.method == methodName);
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Transform parent => parentTransform;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// The worldPositionStays argument is ignored because the stub keeps no positions, whereas
        /// Unity uses it to keep the child's world position, rotation and scale.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentTransform)
            {
                return;
            }
            for (Transform t = parent; t != null; t = t.parentTransform)
            {
                if (t == this)
                {
                    throw new InvalidOperationException("A Transform cannot become a child of itself or of its descendants.");
                }
            }
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            Engine.Refresh(gameObject);
        }

        /// <summary>Finds a descendant by a relative path of child names; inactive children count too.</summary>
        public Transform Find(string path) => Find(this, path.Split('/'), 0);

        private static Transform Find(Transform t, string[] parts, int index)
        {
            if (index == parts.Length)
            {
                return t;
            }
            foreach (Transform child in t.children)
            {
                if (child.gameObject.name == parts[index])
                {
                    Transform found = Find(child, parts, index + 1);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge
        {
            Left
        }

        /// <summary>Settable so a host can give the layout a size.</summary>
        public Rect rect = new Rect(0f, 0f, 100f, 100f);

        internal RectTransform()
        {
        }

        /// <summary>From the left edge, the one edge the scripts use, size is the width.</summary>
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            // The inset is ignored and only the width changes, whereas Unity also moves the
            // anchors and position by the inset from that edge.
            rect.width = size;
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>No sound here.</summary>
        public void Play()
        {
        }
    }

    public class Animator : Behaviour
    {
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();

        /// <summary>
        /// Any name is accepted and stored, whereas Unity warns about a parameter its controller
        /// lacks; an unknown name read back gives false.
        /// </summary>
        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;

        internal override void OnCloned() => bools = new Dictionary<string, bool>(bools);
    }
}
