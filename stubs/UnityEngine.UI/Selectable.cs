// Stand-in for UnityEngine.UI's Selectable, Button, Toggle and Slider (headless: clicks come from StandIn.Engine.Click).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool canInteract = true;

        public bool interactable { get { return canInteract; } set { canInteract = value; } }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private readonly ButtonClickedEvent clicked = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return clicked; } }
    }

    public class Toggle : Selectable
    {
        [SerializeField] private bool on;
        private readonly UnityEvent<bool> changed = new UnityEvent<bool>();

        public UnityEvent<bool> onValueChanged { get { return changed; } }

        /// <summary>Setting a new value calls onValueChanged, as in the engine.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on != value)
                {
                    on = value;
                    changed.Invoke(value);
                }
            }
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] private float current;
        private readonly UnityEvent<float> changed = new UnityEvent<float>();

        public UnityEvent<float> onValueChanged { get { return changed; } }

        /// <summary>Kept within the default range 0..1; setting a new value calls onValueChanged, as in the engine.</summary>
        public float value
        {
            get { return current; }
            set
            {
                float clamped = Math.Clamp(value, 0f, 1f);
                if (current != clamped)
                {
                    current = clamped;
                    changed.Invoke(clamped);
                }
            }
        }
    }
}
