// Stand-in for Unity's UnityEngine.Events: UnityEvent, UnityEvent<T...>, UnityAction delegates.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase CloneEvent();

        public override string ToString()
        {
            return base.ToString() + " " + GetType().FullName;
        }
    }

    [Serializable]
    public abstract class UnityEventBase<TAction> : UnityEventBase where TAction : Delegate
    {
        protected List<TAction> listeners = new List<TAction>();

        public void AddListener(TAction call)
        {
            listeners.Add(call);
        }

        /// <summary>
        /// The copy keeps listeners added with AddListener, unlike Unity, where such runtime
        /// listeners are not serialized, so an instantiated copy starts without them.
        /// </summary>
        internal override UnityEventBase CloneEvent()
        {
            UnityEventBase<TAction> copy = (UnityEventBase<TAction>)MemberwiseClone();
            copy.listeners = new List<TAction>(listeners);
            return copy;
        }

        // Like the engine's event system: a throwing listener is logged and ends this invocation.
        protected void Each(Action<TAction> call)
        {
            try
            {
                foreach (TAction a in listeners.ToArray())
                {
                    call(a);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            Each(a => a());
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0)
        {
            Each(a => a(arg0));
        }
    }
}
