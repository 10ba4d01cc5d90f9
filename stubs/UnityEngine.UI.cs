/*
 * Stand-in for the Unity engine's events and UI controls: what the scripts read and set, with no
 * drawing and no input of their own; a host delivers clicks.
 */
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction _calls;

        public void AddListener(UnityAction call) => _calls += call;

        public void Invoke() => _calls?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> _calls;

        public void AddListener(UnityAction<T0> call) => _calls += call;

        public void Invoke(T0 arg0) => _calls?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    public class Slider : Selectable
    {
        private float _value;

        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        // Kept within 0..1; listeners hear of a change only.
        public float value
        {
            get => _value;
            set
            {
                value = Math.Clamp(value, 0f, 1f);
                if (value != _value)
                {
                    _value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class Text : Behaviour
    {
        public string text { get; set; }
    }

    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
    }
}
