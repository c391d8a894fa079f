// Stand-in for Unity's engine: MonoBehaviour and coroutines with their yield instructions (plain state, headless).
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Lifecycle messages are found by name and called through Engine, and a coroutine is a record
    /// that Engine steps and that stopping only marks as done. StartCoroutine by name on an
    /// inactive object is handed to Engine with no routine here. Unity instead logs an error and
    /// starts nothing.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            if (!gameObject.activeInHierarchy) return Engine.StartCoroutine(this, null, methodName);
            var m = Engine.FindMethod(GetType(), methodName, value != null, value);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            return Engine.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in Engine.coroutines)
                if (c.owner == this && c.routine == routine) c.done = true;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in Engine.coroutines)
                if (c.owner == this && c.method == methodName) c.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in Engine.coroutines)
                if (c.owner == this) c.done = true;
        }

        internal override void AwakeOnce()
        {
            if (awoken) return;
            awoken = true;
            Engine.Call(this, "Awake");
        }

        internal override void Enable() { base.Enable(); Engine.Call(this, "OnEnable"); }
        internal override void Disable() { base.Disable(); Engine.Call(this, "OnDisable"); }
        internal override void OnDeactivate() { base.OnDeactivate(); StopAllCoroutines(); }

        internal override void OnDestroyed()
        {
            StopAllCoroutines();
            if (awoken) Engine.Call(this, "OnDestroy");
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal string method;
        internal object wait;      // what the routine last yielded
        internal double until;     // WaitForSeconds: game time to resume at
        internal int frame;        // frame of the last step: a wait ends on a later frame
        internal bool done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double until;
        public WaitForSecondsRealtime(float time) { until = Time.unscaledNow + time; }
        public override bool keepWaiting => Time.unscaledNow < until;
    }
}
