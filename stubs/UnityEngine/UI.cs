// Stand-in for the Unity engine's UI, events and event system (the engine is not available
// here): the components keep their values and buttons, sliders and events call their listeners;
// nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>Persistent calls: a target and a method name, as the inspector wires them; an
    /// Instantiate points them at the copy.</summary>
    public abstract class UnityEventBase
    {
        private List<(Object target, string method)> _persistent = new List<(Object, string)>();

        public void AddPersistentCall(Object target, string methodName) => _persistent.Add((target, methodName));

        internal UnityEventBase CloneWith(Func<Object, Object> remap)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy._persistent = _persistent.Select(p => (remap(p.target), p.method)).ToList();
            return copy;
        }

        protected void InvokePersistent(object arg, bool hasArg)
        {
            foreach (var (target, method) in _persistent.ToList())
            {
                if (target == null) continue;
                var m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Where(x => x.Name == method).OrderBy(x => x.GetParameters().Length)
                    .FirstOrDefault(x => x.GetParameters().Length == 0 || hasArg && x.GetParameters().Length == 1);
                if (m == null)
                {
                    Debug.LogError($"{target.GetType().Name} has no public method {method}");
                    continue;
                }
                try
                {
                    m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void Invoke() => InvokePersistent(null, false);
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg) => InvokePersistent(arg, true);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Behaviour
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _value;
        public float minValue;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();

        /// <summary>Setting a new value calls onValueChanged, as the engine's slider does.</summary>
        public float value
        {
            get => _value;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Behaviour
    {
        public string text = "";
    }

    public class ScrollRect : Behaviour
    {
        public bool horizontal = true;
        public bool vertical = true;
    }

    public class VerticalLayoutGroup : Behaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        private static EventSystem _current;

        public static EventSystem current
        {
            get
            {
                // Found with FindObjectOfType on first use and then kept, unlike Unity, where an
                // event system sets current itself when it is enabled.
                if (_current == null) _current = Object.FindObjectOfType<EventSystem>();
                return _current;
            }
        }

        public GameObject currentSelectedGameObject { get; set; }
    }
}
