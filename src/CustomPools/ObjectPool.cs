using System.Collections.Generic;
using UnityEngine.Events;

namespace CustomPools
{
    /// <summary>
    /// Keeps released objects for reuse, so borrowing after a release makes no new instance.
    /// </summary>
    /// <typeparam name="T">The pooled type, created with its parameterless constructor.</typeparam>
    public class ObjectPool<T> where T : new()
    {
        private readonly Stack<T> inactive = new Stack<T>();
        private readonly UnityAction<T> actionOnGet;
        private readonly UnityAction<T> actionOnRelease;

        /// <summary>
        /// The number of objects handed out and not yet released.
        /// </summary>
        public int CountActive { get; private set; }

        /// <param name="actionOnGet">Runs on each object handed out; may be null.</param>
        /// <param name="actionOnRelease">Runs on each object given back; may be null.</param>
        public ObjectPool(UnityAction<T> actionOnGet, UnityAction<T> actionOnRelease)
        {
            this.actionOnGet = actionOnGet;
            this.actionOnRelease = actionOnRelease;
        }

        public T Get()
        {
            T element = inactive.Count > 0 ? inactive.Pop() : new T();
            CountActive++;
            if (actionOnGet != null) actionOnGet(element);
            return element;
        }

        public void Release(T element)
        {
            if (actionOnRelease != null) actionOnRelease(element);
            inactive.Push(element);
            CountActive--;
        }
    }
}
