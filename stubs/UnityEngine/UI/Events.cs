// Stand-in for the Unity engine (headless, no renderer): UnityEngine.Events (runtime listeners only).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public partial class UnityEvent
    {
        [NonSerialized] private List<UnityAction> calls = new List<UnityAction>();
        private List<UnityAction> Calls => calls ??= new List<UnityAction>();
        public void AddListener(UnityAction call) => Calls.Add(call);
        public void RemoveAllListeners() => Calls.Clear();
        public void Invoke() { foreach (var c in Calls.ToArray()) c(); }
    }

    [Serializable]
    public partial class UnityEvent<T0>
    {
        [NonSerialized] private List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        private List<UnityAction<T0>> Calls => calls ??= new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => Calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in Calls.ToArray()) c(arg0); }
    }
}
