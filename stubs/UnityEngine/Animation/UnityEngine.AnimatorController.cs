// Stand-in for Unity (UnityEngine): animator controllers, built in code by the host (states, events, transitions).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class RuntimeAnimatorController : Object
    {
    }

    public partial class AnimatorController : RuntimeAnimatorController
    {
        public readonly List<AnimatorState> states = new List<AnimatorState>();
        internal readonly List<Transition> transitions = new List<Transition>();

        internal sealed class Transition
        {
            public string from;
            public int to, trigger, boolName;
            public bool hasTrigger, hasBool, boolValue;
        }

        // The first state added is the default state. next: the state a non-looping state goes on to at its end.
        public AnimatorState AddState(string name, float length, bool loop = false, string next = null, params StateMachineBehaviour[] behaviours)
        {
            var state = new AnimatorState(name, length, loop, next, behaviours);
            states.Add(state);
            return state;
        }

        // from: a state name, or "" / "Any" for any state. Taken when the trigger is set and/or the bool has the value.
        public AnimatorController AddTransition(string from, string to, string trigger = null, string boolName = null, bool boolValue = true)
        {
            transitions.Add(new Transition
            {
                from = from == "Any" ? "" : from ?? "", to = Animator.StringToHash(to),
                hasTrigger = trigger != null, trigger = trigger != null ? Animator.StringToHash(trigger) : 0,
                hasBool = boolName != null, boolName = boolName != null ? Animator.StringToHash(boolName) : 0, boolValue = boolValue,
            });
            return this;
        }

        internal AnimatorState Find(int hash) => states.Find(s => s.shortNameHash == hash || s.fullPathHash == hash);
    }

    public partial class AnimatorState
    {
        public readonly string name;
        public readonly float length;
        public readonly bool loop;
        public readonly string next;
        public readonly StateMachineBehaviour[] behaviours;
        public readonly int shortNameHash, fullPathHash;
        internal readonly List<(float time, string method, object arg)> events = new List<(float, string, object)>();

        public AnimatorState(string name, float length, bool loop = false, string next = null, params StateMachineBehaviour[] behaviours)
        {
            this.name = name;
            this.length = length;
            this.loop = loop;
            this.next = next;
            this.behaviours = behaviours ?? new StateMachineBehaviour[0];
            shortNameHash = Animator.StringToHash(name);
            fullPathHash = Animator.StringToHash("Base Layer." + name);
        }

        // An animation event: at time (seconds into the state) the method is sent to every MonoBehaviour of the animator's object.
        public AnimatorState AddEvent(float time, string method, object arg = null)
        {
            int i = events.FindLastIndex(e => e.time <= time) + 1;
            events.Insert(i, (time, method, arg));
            return this;
        }
    }
}
