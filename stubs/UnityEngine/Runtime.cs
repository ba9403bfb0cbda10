// Stand-in for the Unity engine's player loop (no Unity here): object registry, lifecycle calls, frames, Invoke, deferred Destroy and the main-thread SynchronizationContext.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>Host API (not in Unity): runs frames and resets the engine between tests.</summary>
    public static class PlayerLoop
    {
        /// <summary>One frame: time, posted work, Start, Update, due invokes, due destroys; then pressed keys are cleared.</summary>
        public static void Frame(float deltaTime = 1f / 30f)
        {
            try
            {
                Engine.WithContext(() =>
                {
                    Time.time += deltaTime;
                    Time.deltaTime = deltaTime;
                    Input.BeginFrame();
                    Engine.context.RunPosted();
                    foreach (MonoBehaviour script in Engine.Scripts(s => s.isOn && !s.started))
                    {
                        if (script.isOn && !script.started)
                        {
                            script.started = true;
                            Engine.Call(script, "Start");
                        }
                    }
                    foreach (MonoBehaviour script in Engine.Scripts(s => s.isOn && s.started))
                    {
                        if (script.isOn)
                        {
                            Engine.Call(script, "Update");
                        }
                    }
                    Engine.RunInvokes();
                    Engine.RunDestroys();
                });
            }
            finally
            {
                Input.EndFrame();
            }
        }

        /// <summary>OnApplicationQuit on every script of active scene objects.</summary>
        public static void Quit()
        {
            Engine.Scripts(s => true).ForEach(s => Engine.Call(s, "OnApplicationQuit"));
        }

        /// <summary>OnApplicationPause(paused) on every script of active scene objects.</summary>
        public static void Pause(bool paused)
        {
            Engine.Scripts(s => true).ForEach(s => Engine.Call(s, "OnApplicationPause", paused));
        }

        /// <summary>Removes every object without callbacks; clears pending invokes, destroys, posted work, keys, time and Application.lastOpenedURL.</summary>
        public static void Reset()
        {
            Engine.objects.ToList().ForEach(Engine.MarkDestroyed);
            Engine.invokes.Clear();
            Engine.pendingDestroys.Clear();
            Engine.context.Clear();
            Input.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Application.lastOpenedURL = null;
        }

        /// <summary>Marks the tree under root (also children added later) as a prefab asset: no lifecycle calls, not found by Find*.</summary>
        public static void MakePrefab(GameObject root)
        {
            root.prefabRoot = true;
            Engine.Refresh(root);
        }
    }

    /// <summary>Queues posted work for the next frame, as Unity's main-thread context does.</summary>
    internal sealed class EngineSynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        internal void RunPosted()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out Action work); n--)
            {
                work();
            }
        }

        internal void Clear() => queue.Clear();
    }

    internal static class Engine
    {
        internal sealed class PendingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float rate;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        internal static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        internal static readonly EngineSynchronizationContext context = new EngineSynchronizationContext();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Snapshot of active scene objects, in creation order.</summary>
        internal static List<GameObject> LiveObjects() => objects.FindAll(go => go.IsLive);

        /// <summary>Snapshot of the scripts on active scene objects that match the filter.</summary>
        internal static List<MonoBehaviour> Scripts(Func<MonoBehaviour, bool> filter) => LiveObjects().SelectMany(go => go.components).OfType<MonoBehaviour>().Where(filter).ToList();

        /// <summary>Brings every script in the tree in line with its object's state: Awake once, then OnEnable/OnDisable.</summary>
        internal static void Refresh(GameObject root)
        {
            foreach (MonoBehaviour script in root.Subtree(true).SelectMany(go => go.components).OfType<MonoBehaviour>().ToList())
            {
                Refresh(script);
            }
        }

        internal static void Refresh(MonoBehaviour script)
        {
            if (!script.awoken && !script.destroyed && script.gameObject.IsLive)
            {
                script.awoken = true;
                Call(script, "Awake");
            }
            if (!(script.awoken && !script.destroyed && script.enabled && script.gameObject.IsLive))
            {
                Disable(script);
            }
            else if (!script.isOn)
            {
                script.isOn = true;
                Call(script, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour script)
        {
            if (script.isOn)
            {
                script.isOn = false;
                Call(script, "OnDisable");
            }
        }

        /// <summary>The most derived instance method of that name and parameter count, any visibility.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (!methods.TryGetValue(key, out MethodInfo found))
            {
                for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
                }
                methods[key] = found;
            }
            return found;
        }

        internal static void Call(MonoBehaviour script, string name, params object[] args)
        {
            MethodInfo m = FindMethod(script.GetType(), name, args.Length);
            if (m != null)
            {
                Call(script, m, args);
            }
        }

        /// <summary>Runs script code; exceptions reach the caller unwrapped.</summary>
        internal static void Call(MonoBehaviour script, MethodInfo m, object[] args)
        {
            WithContext(() => m.Invoke(script, BindingFlags.DoNotWrapExceptions, null, args != null && args.Length > 0 ? args : null, null));
        }

        /// <summary>Runs the action with the engine's SynchronizationContext current, then restores the previous one.</summary>
        internal static void WithContext(Action action)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Due invokes in order of due time; a repeating one catches up when a frame spans several periods.</summary>
        internal static void RunInvokes()
        {
            foreach (PendingInvoke pending in invokes.FindAll(i => i.due <= Time.time).OrderBy(i => i.due))
            {
                while (invokes.Contains(pending) && pending.due <= Time.time)
                {
                    if (pending.rate < 0f || Object.IsNull(pending.target))
                    {
                        invokes.Remove(pending);
                    }
                    else
                    {
                        pending.due += pending.rate;
                    }
                    if (!Object.IsNull(pending.target))
                    {
                        Call(pending.target, pending.method);
                    }
                }
            }
        }

        internal static void RunDestroys()
        {
            List<KeyValuePair<Object, float>> due;
            while ((due = pendingDestroys.FindAll(p => p.Value <= Time.time)).Count > 0)
            {
                pendingDestroys.RemoveAll(p => p.Value <= Time.time);
                foreach (KeyValuePair<Object, float> p in due)
                {
                    DestroyNow(p.Key);
                }
            }
        }

        private static void DestroyNow(Object target)
        {
            if (Object.IsNull(target))
            {
                return;
            }
            if (target is GameObject go)
            {
                go.Subtree(true).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList().ForEach(Disable);
                go.rectTransform.parentTransform?.children.Remove(go.rectTransform);
                go.rectTransform.parentTransform = null;
                go.Subtree(true).ForEach(MarkDestroyed);
            }
            else if (target is Transform)
            {
                Debug.LogError("Destroying the Transform of a GameObject is not allowed.");
            }
            else if (target is Component component)
            {
                if (component is MonoBehaviour script)
                {
                    Disable(script);
                }
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            else
            {
                target.destroyed = true;
            }
        }

        internal static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            go.components.ForEach(c => c.destroyed = true);
            objects.Remove(go);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }
}
