// Stand-in for Unity's MonoBehaviour and coroutines (UnityEngine): the life cycle messages are called by the
// frame loop in Engine.cs; coroutines run after Update and wait on null, WaitForSeconds, WWW, Coroutine
// or a nested IEnumerator. Written from the calls in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public class CustomYieldInstruction : YieldInstruction { public virtual bool keepWaiting => false; }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }
    /// <summary>
    /// Coroutine.Step has no special case for this, so a routine yielding it resumes at its next
    /// step, as with null; Unity instead resumes it at the end of the same frame.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A running coroutine; done once its routine has no more steps.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour Owner;
        internal readonly string MethodName;
        internal float WaitUntil;
        internal object Waiting;
        internal bool Done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method) { Owner = owner; Stack.Push(routine); MethodName = method; }

        /// <summary>Runs the routine until it yields something to wait for; false once finished.</summary>
        internal bool Step()
        {
            if (Done) return false;
            if (Waiting is Coroutine c && !c.Done) return true;
            if (Waiting is WWW w && !w.isDone) return true;
            if (Waiting is CustomYieldInstruction y && y.keepWaiting) return true;
            if (Time.time < WaitUntil) return true;
            Waiting = null;
            while (Stack.Count > 0)
            {
                var top = Stack.Peek();
                if (!top.MoveNext()) { Stack.Pop(); continue; }
                var cur = top.Current;
                if (cur is IEnumerator nested) { Stack.Push(nested); continue; }
                if (cur is WaitForSeconds s) WaitUntil = Time.time + s.Seconds - 1e-4f;
                Waiting = cur;
                return true;
            }
            Done = true;
            return false;
        }
    }

    /// <summary>Base of the game's scripts.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started, _enabledCalled;
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => Begin(routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) throw new ArgumentException($"Coroutine '{methodName}' couldn't be started: no such method on {GetType().Name}");
            var args = m.GetParameters().Length == 0 ? null : new[] { value };
            return Begin((IEnumerator)m.Invoke(this, args), methodName);
        }

        Coroutine Begin(IEnumerator routine, string method)
        {
            var c = new Coroutine(this, routine, method);
            if (c.Step()) _coroutines.Add(c);
            return c;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in _coroutines) if (c.MethodName == methodName) c.Done = true;
            _coroutines.RemoveAll(c => c.Done);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.Done = true; _coroutines.Remove(routine); } }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in _coroutines) if (c.Stack.Contains(routine)) c.Done = true;
            _coroutines.RemoveAll(c => c.Done);
        }
        public void StopAllCoroutines() { foreach (var c in _coroutines) c.Done = true; _coroutines.Clear(); }

        /// <summary>
        /// Runs as a coroutine, so StopAllCoroutines also cancels a pending Invoke, unlike Unity,
        /// where only CancelInvoke does.
        /// </summary>
        public void Invoke(string methodName, float time) => StartCoroutine(InvokeLater(methodName, time));
        IEnumerator InvokeLater(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Engine.Call(this, methodName);
        }

        public static void print(object message) => Debug.Log(message);
    }
}
