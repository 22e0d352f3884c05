// Stand-in for Unity (UnityEngine): the Animator, a small timed state machine, and StateMachineBehaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public partial struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == shortNameHash || hash == fullPathHash;
        }
    }

    public partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public partial class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        public float speed = 1f;
        /// <summary>
        /// This stub stores cullingMode but never reads it, so states keep advancing when nothing
        /// is visible. In Unity, CullCompletely stops updating an offscreen animator.
        /// </summary>
        public AnimatorCullingMode cullingMode;

        private static readonly List<Animator> running = new List<Animator>();
        private bool registered, initialized, entered;
        private AnimatorState current, pending;
        private float pendingTime, time, lastEventTime;
        private int loops, version;
        private readonly HashSet<int> triggers = new HashSet<int>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<AnimatorState, StateMachineBehaviour[]> instances = new Dictionary<AnimatorState, StateMachineBehaviour[]>();

        static Animator() { EngineLoop.AfterUpdate += Tick; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set { m_Controller = value; instances.Clear(); Clear(); if (registered) Init(); }
        }

        public bool isInitialized => initialized;

        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char ch in name ?? "") { hash ^= ch; hash *= 16777619; }
            return (int)hash;
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => triggers.Add(id);
        public void ResetTrigger(int id) => triggers.Remove(id);
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(int id) => bools.TryGetValue(id, out var v) && v;
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(StringToHash(stateName), layer, normalizedTime);

        // Taken at the animator's next update (exit the current state, enter this one); kept for the first enable if disabled.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var state = (m_Controller as AnimatorController)?.Find(stateNameHash);
            if (state == null) { Debug.LogWarning("Animator.Play: state could not be found"); return; }
            pending = state;
            pendingTime = normalizedTime;
        }

        /// <summary>
        /// layerIndex is ignored, because this stub runs a single layer. Unity returns the state of
        /// the layer you ask for.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (current == null) return default;
            float n = current.length > 0f ? loops + time / current.length : 1f;
            return new AnimatorStateInfo
            {
                shortNameHash = current.shortNameHash, fullPathHash = current.fullPathHash,
                normalizedTime = n,
            };
        }

        private void OnEnable()
        {
            registered = true;
            if (!running.Contains(this)) running.Add(this);
            if (!initialized) Init();
        }

        private void OnDisable()
        {
            registered = false;
            running.Remove(this);
            Clear();
        }

        private void Clear()
        {
            initialized = false;
            current = null;
            entered = false;
            version++;
            triggers.Clear();
            bools.Clear();
            floats.Clear();
        }

        // Starts in the state played while disabled, else the default (first) state; OnStateEnter comes at the first update.
        private void Init()
        {
            var c = m_Controller as AnimatorController;
            if (c == null || c.states.Count == 0) return;
            var state = pending ?? c.states[0];
            float t = pending != null ? pendingTime : 0f;
            pending = null;
            initialized = true;
            Enter(state, t);
        }

        private static void Tick()
        {
            float dt = Time.deltaTime;
            foreach (var a in running.ToArray())
                if (a != null && a.registered && a.gameObject.activeInHierarchy) a.Advance(dt);
        }

        private void Advance(float dt)
        {
            if (!initialized) Init();
            // A speed of zero or less freezes the current state here. Unity plays states backward
            // when speed is negative.
            if (speed <= 0f) return;
            dt *= speed;
            for (int guard = 0; guard < 32; guard++)
            {
                if (!initialized || !registered || current == null) return;
                if (pending != null)
                {
                    var p = pending;
                    pending = null;
                    if (!float.IsNegativeInfinity(pendingTime) || p != current) ChangeState(p, pendingTime);
                    continue;
                }
                if (!entered) { entered = true; Call(0); continue; }
                // A matching transition switches state within the same update, with no blend
                // duration or exit time. Unity transitions can cross-fade over a duration and wait
                // for an exit time.
                if (TryTransition(out var target)) { ChangeState(target, 0f); continue; }

                var state = current;
                int v = version;
                float end = state.length, over = 0f;
                time += dt;
                dt = 0f;
                if (!state.loop && time >= end) { over = time - end; time = end; }
                while (state.loop && end > 0f && time >= end && v == version)
                {
                    Fire(state, end);
                    if (v != version) break;
                    time -= end;
                    loops++;
                    lastEventTime = -1f;
                }
                if (v == version) Fire(state, time);
                if (v != version) continue;
                Call(1);
                if (v != version) continue;
                var next = state.loop || time < end || state.next == null ? null : ((AnimatorController)m_Controller).Find(StringToHash(state.next));
                if (next == null) return;
                ChangeState(next, 0f);
                dt = over;
            }
        }

        private void ChangeState(AnimatorState state, float normalizedTime)
        {
            int v = version;
            if (entered) Call(2);
            if (v == version) Enter(state, normalizedTime);
        }

        private void Enter(AnimatorState state, float normalizedTime)
        {
            current = state;
            loops = 0;
            time = float.IsNegativeInfinity(normalizedTime) ? 0f : Math.Max(0f, normalizedTime) * state.length;
            if (!state.loop) time = Math.Min(time, state.length);
            lastEventTime = time > 0f ? time : -1f;
            entered = false;
            version++;
        }

        private bool TryTransition(out AnimatorState target)
        {
            target = null;
            var c = (AnimatorController)m_Controller;
            for (int pass = 0; pass < 2; pass++)
                foreach (var t in c.transitions)
                {
                    bool any = t.from.Length == 0;
                    if (any != (pass == 0) || !any && t.from != current.name) continue;
                    if (!t.hasTrigger && !t.hasBool || t.hasTrigger && !triggers.Contains(t.trigger) || t.hasBool && GetBool(t.boolName) != t.boolValue) continue;
                    var to = c.Find(t.to);
                    if (to == null || any && !t.hasTrigger && to == current) continue;
                    if (t.hasTrigger) triggers.Remove(t.trigger);
                    target = to;
                    return true;
                }
            return false;
        }

        // Animation events whose time is in (last fired, upTo], sent by name to the object's MonoBehaviours.
        private void Fire(AnimatorState state, float upTo)
        {
            int v = version;
            foreach (var e in state.events)
            {
                if (e.time <= lastEventTime || e.time > upTo) continue;
                lastEventTime = e.time;
                gameObject.SendMessage(e.method, e.arg, SendMessageOptions.DontRequireReceiver);
                if (v != version) return;
            }
            lastEventTime = upTo;
        }

        private void Call(int kind)
        {
            var state = current;
            if (!instances.TryGetValue(state, out var list))
                instances[state] = list = Array.ConvertAll(Array.FindAll(state.behaviours, b => b != null), b => Instantiate(b));
            var info = GetCurrentAnimatorStateInfo(0);
            foreach (var b in list)
            {
                try
                {
                    if (kind == 0) b.OnStateEnter(this, info, 0);
                    else if (kind == 1) b.OnStateUpdate(this, info, 0);
                    else b.OnStateExit(this, info, 0);
                }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
