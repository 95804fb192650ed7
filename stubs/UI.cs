// A plain stand-in for the Unity engine's UI, not the engine itself: texts, images, buttons,
// toggles and sliders with their events. The host presses them in place of a pointer.
using System;

namespace UnityEngine.Events
{

    public class UnityEvent
    {

        private Action itsCalls;

        public void AddListener(Action theCall) { itsCalls += theCall; }

        public void Invoke() { itsCalls?.Invoke(); }

    }


    public class UnityEvent<T>
    {

        private Action<T> itsCalls;

        public void AddListener(Action<T> theCall) { itsCalls += theCall; }

        public void Invoke(T theValue) { itsCalls?.Invoke(theValue); }

    }

}


namespace UnityEngine.UI
{

    using UnityEngine.Events;


    public class Text : Behaviour
    {

        public string text = "";

    }


    public class Image : Behaviour
    {

    }


    public class Selectable : Behaviour
    {

        public bool interactable = true;

    }


    public class Button : Selectable
    {

        public UnityEvent onClick = new UnityEvent();

    }


    public class Toggle : Selectable
    {

        private bool isChecked;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => isChecked;
            set { if (isChecked != value) { isChecked = value; onValueChanged.Invoke(value); } }
        }

    }


    public class Slider : Selectable
    {

        private float itsValue;

        /// <summary>
        /// Assigning these bounds does not clamp the current value again here, unlike Unity, whose
        /// minValue and maxValue setters clamp the value and notify listeners at once.
        /// </summary>
        public float minValue = 0;
        public float maxValue = 1;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get => itsValue;
            set { float theOld = itsValue; SetValueWithoutNotify(value); if (theOld != itsValue) onValueChanged.Invoke(itsValue); }
        }

        public void SetValueWithoutNotify(float theValue) { itsValue = Math.Clamp(theValue, minValue, maxValue); }

    }

}
