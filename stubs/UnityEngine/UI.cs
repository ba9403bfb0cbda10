// Stand-in for the Unity engine's UI and event types (no Unity here): Graphic, Text, Image, RawImage, Button, Toggle, InputField, UnityEvent;
// also the empty UnityEngine.EventSystems and UnityEngine.SocialPlatforms namespaces and the SQLite4Unity3d plug-in's namespace, which the scripts only import.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        /// <summary>Calls the listeners with the engine's SynchronizationContext current.</summary>
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                Engine.WithContext(() => call());
            }
        }

        /// <summary>A copy with its own listener list; listeners bound to an original object are bound to its copy.</summary>
        internal UnityEvent CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEvent)MemberwiseClone();
            copy.listeners = new List<UnityAction>();
            foreach (UnityAction call in listeners)
            {
                object target = Object.Map(call.Target, map);
                bool rebind = target != call.Target && call.GetInvocationList().Length == 1;
                copy.listeners.Add(rebind ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, call.Method) : call);
            }
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform => (RectTransform)transform;

        public bool IsActive() => gameObject.activeInHierarchy && enabled;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        private static Texture whiteTexture;

        public Texture texture { get; set; }

        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The texture, or a white 4x4 texture when none is set.</summary>
        public Texture mainTexture => texture != null ? texture : whiteTexture ?? (whiteTexture = new Texture(4, 4));
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine.EventSystems
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class NamespaceMarker
    {
    }
}

namespace SQLite4Unity3d
{
    internal static class NamespaceMarker
    {
    }
}
