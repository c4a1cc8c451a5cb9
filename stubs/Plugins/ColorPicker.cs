// Stand-in for the uCPf colour picker component: holds a colour; setting `color` (the user's pick) raises OnChange, Show does not.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace uCPf
{
    public class ColorPicker : MonoBehaviour
    {
        [Serializable]
        public class ColorEvent : UnityEvent<Color> { }

        public ColorEvent OnChange = new ColorEvent();
        private Color current = Color.white;

        public Color color
        {
            get => current;
            set
            {
                current = value;
                OnChange.Invoke(value);
            }
        }

        public void Show(Color c) => current = c;
    }
}
