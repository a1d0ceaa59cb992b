// Stand-in for Unity's UI, events, EventSystem and TextMeshPro: values change on the user's
// input or by code, and events fire on a change only, never when code sets a text.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        Action listeners;

        public void AddListener(Action call) => listeners += call;

        public void Invoke() => listeners?.Invoke();
    }

    public class UnityEvent<T0>
    {
        Action<T0> listeners;

        public void AddListener(Action<T0> call) => listeners += call;

        public void Invoke(T0 arg0) => listeners?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    public class Selectable : Component
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    // onEndEdit fires when the user ends an edit
    public class InputField : Selectable
    {
        public string text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    }

    public class Toggle : Selectable
    {
        bool on = true; // a new Toggle is on, as in Unity
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Component
    {
        public static EventSystem current;
        public GameObject currentSelectedGameObject;

        /// <summary>
        /// Unity sets current when the EventSystem is enabled; here construction does it.
        /// </summary>
        public EventSystem()
        {
            current = this;
        }
    }
}

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text = "";
    }

    // TextMeshPro's input field has the same members
    public class TMP_InputField : UnityEngine.UI.InputField { }

    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        public class OptionData
        {
            public string text;
        }

        int current;
        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public int value
        {
            get => current;
            set
            {
                if (value != current && options.Count > 0)
                {
                    current = Math.Max(0, Math.Min(options.Count - 1, value));
                    onValueChanged.Invoke(current);
                }
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            current = 0;
        }

        public void AddOptions(List<string> optionNames) => optionNames.ForEach(name => options.Add(new OptionData { text = name }));
    }
}
