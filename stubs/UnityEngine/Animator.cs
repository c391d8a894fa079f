// Stand-in for Unity's engine: Animator as plain state, with the controller asset's events (headless).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// No clips play. The events that a controller asset would fire are registered in code: on entry
    /// (when the Animator becomes active and enabled) or after a trigger, each calling a method by name
    /// on the Animator's object after a delay in game time, scaled by speed.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        sealed class AnimationEvent
        {
            internal string trigger, method; // trigger null: on entry
            internal float delay;
        }

        sealed class Pending
        {
            internal string method;
            internal float left;
        }

        List<AnimationEvent> events = new List<AnimationEvent>();
        [NonSerialized] List<Pending> pending = new List<Pending>();
        [NonSerialized] HashSet<string> triggers = new HashSet<string>();
        [NonSerialized] Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public float speed { get; set; } = 1f;

        /// <summary>Not Unity API: when the Animator becomes active and enabled, calls method after delay.</summary>
        public void AddEntryEvent(string method, float delay) => events.Add(new AnimationEvent { method = method, delay = delay });

        /// <summary>Not Unity API: after SetTrigger(trigger), calls method after delay.</summary>
        public void AddTriggerEvent(string trigger, string method, float delay)
            => events.Add(new AnimationEvent { trigger = trigger, method = method, delay = delay });

        /// <summary>A trigger that no event consumes stays set (GetBool reads it).</summary>
        public void SetTrigger(string name)
        {
            if (!live) return;
            if (!Schedule(name)) triggers.Add(name);
        }

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => triggers.Contains(name) || (bools.TryGetValue(name, out var b) && b);

        bool Schedule(string trigger)
        {
            bool any = false;
            foreach (var e in events)
                if (e.trigger == trigger) { pending.Add(new Pending { method = e.method, left = e.delay }); any = true; }
            return any;
        }

        // Disabling resets the controller to its entry state, as Unity does by default.
        internal override void Enable()
        {
            base.Enable();
            pending.Clear();
            triggers.Clear();
            Schedule(null);
            Engine.animators.Add(this);
        }

        internal override void Disable()
        {
            base.Disable();
            pending.Clear();
            Engine.animators.Remove(this);
        }

        internal void Tick()
        {
            foreach (var p in pending.ToArray())
            {
                if (!live) return;
                p.left -= Time.deltaTime * speed;
                if (p.left > 0f) continue;
                pending.Remove(p);
                gameObject.SendMessage(p.method);
            }
        }
    }
}
