// Stand-in for Unity's coroutine machinery (Coroutine, yield instructions, Invoke) and its by-name message calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double until = -1.0;

        readonly float waitTime;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0.0)
                {
                    // Measured on the simulated unscaled clock, not the wall clock Unity reads
                    // through realtimeSinceStartup.
                    until = Time.unscaledClock + waitTime;
                }
                if (!EngineHost.Due(until, false))
                {
                    return true;
                }
                until = -1.0;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal int readyFrame;
        internal double until;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear()
        {
            running.Clear();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            running.Add(co);
            Resume(co);
            return co;
        }

        // Runs the routine (and the IEnumerators it yields, innermost first) to its next real wait.
        static void Resume(Coroutine co)
        {
            co.wait = null;
            while (!co.done)
            {
                if (co.stack.Count == 0)
                {
                    co.done = true;
                    break;
                }
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    break;
                }
                if (co.done)
                {
                    break;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = y;
                co.readyFrame = EngineHost.frame + 1;
                co.until = y is WaitForSeconds w ? Time.clock + w.seconds : 0.0;
                if ((y is CustomYieldInstruction || y is Coroutine) && !Blocked(co))
                {
                    continue;
                }
                return;
            }
            running.Remove(co);
            // A coroutine waiting on this one goes on in the same frame, as in the engine.
            foreach (Coroutine waiter in running.ToArray())
            {
                if (waiter.wait == co && !waiter.done)
                {
                    Resume(waiter);
                }
            }
        }

        static bool Blocked(Coroutine co)
        {
            try
            {
                switch (co.wait)
                {
                    case CustomYieldInstruction custom:
                        return custom.keepWaiting;
                    case Coroutine other:
                        return !other.done;
                    case WaitForFixedUpdate _:
                        return true;
                    default:
                        return EngineHost.frame < co.readyFrame || !EngineHost.Due(co.until, true);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Kill(co);
                return true;
            }
        }

        // fixedStep: one physics step, where coroutines waiting on WaitForFixedUpdate go on; else the per-frame pass.
        internal static void Tick(bool fixedStep)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done || (co.wait is WaitForFixedUpdate) != fixedStep)
                {
                    continue;
                }
                if (!co.owner || !co.owner.gameObject.activeInHierarchy)
                {
                    Kill(co);
                }
                else if (fixedStep || !Blocked(co))
                {
                    Resume(co);
                }
            }
        }

        static void Kill(Coroutine co)
        {
            co.done = true;
            running.Remove(co);
        }

        internal static void Stop(MonoBehaviour owner, object routine)
        {
            if (routine == null)
            {
                return;
            }
            foreach (Coroutine co in running.ToArray())
            {
                if (ReferenceEquals(co.owner, owner) && (co == routine || co.routine == routine))
                {
                    Kill(co);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (ReferenceEquals(co.owner, owner))
                {
                    Kill(co);
                }
            }
        }
    }

    internal static class Messages
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argc)
        {
            if (cache.TryGetValue((type, name, argc), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Any))
                {
                    if (m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            cache[(type, name, argc)] = found;
            return found;
        }

        internal static object Call(object target, string name, object[] args)
        {
            MethodInfo m = Find(target.GetType(), name, args == null ? 0 : args.Length);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }
    }
}
