// Stand-in for Rewired (Rewired): the gamepad/keyboard; the host is the device (DefineAction, Press, Hold, SetAxis, Connect).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum UpdateLoopType { Update, FixedUpdate, OnGUI }
    public enum AxisRange { Full, Positive, Negative }

    public partial class InputAction
    {
        public int id;
        public string name;
        public int[] categoryIds;
    }

    public static partial class ReInput
    {
        internal static readonly Dictionary<int, InputAction> actions = new Dictionary<int, InputAction>();
        public static readonly PlayerHelper players = new PlayerHelper();
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

        static ReInput() { EngineLoop.TimeAdvanced += () => players.Tick(); }

        // Host: the action table (Rewired's input manager data): an action is bound in the maps of these categories.
        public static void DefineAction(int id, string name, params int[] categoryIds)
        {
            actions[id] = new InputAction { id = id, name = name, categoryIds = categoryIds };
        }

        public static int GetActionId(string name)
        {
            foreach (var a in actions.Values) if (a.name == name) return a.id;
            return -1;
        }

        // Host: the device of player 0. Press = down for the next frame, up the frame after.
        public static void Press(int actionId) { players.GetPlayer(0).Device(actionId).pulse = true; }
        public static void Hold(int actionId, bool down) { players.GetPlayer(0).Device(actionId).held = down; }
        public static void SetAxis(int actionId, float value) { players.GetPlayer(0).Device(actionId).axis = value; }

        // Host: a pad plugged in or pulled out as Rewired does it: player 0 gets (loses) the joystick, then the events.
        public static void Connect(string name, Guid hardwareTypeGuid)
        {
            players.GetPlayer(0).controllers.Joysticks.Add(new Joystick { name = name, hardwareTypeGuid = hardwareTypeGuid });
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs());
        }

        public static void Disconnect()
        {
            var joysticks = players.GetPlayer(0).controllers.Joysticks;
            if (joysticks.Count == 0) return;
            ControllerPreDisconnectEvent?.Invoke(new ControllerStatusChangedEventArgs());
            joysticks.RemoveAt(0);
            ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs());
        }

        public partial class PlayerHelper
        {
            readonly List<Player> list = new List<Player>();

            public Player GetPlayer(int playerId)
            {
                while (list.Count <= playerId) list.Add(new Player(list.Count));
                return list[playerId];
            }

            internal void Tick() { foreach (var p in list.ToArray()) p.Tick(); }
        }
    }

    public partial class Player
    {
        internal class ActionState { public bool held, pulse, prev, cur; public float axis, value; }

        public readonly int id;
        public string name;
        public readonly ControllerHelper controllers;
        readonly HashSet<int> enabledCategories = new HashSet<int>();
        readonly Dictionary<int, ActionState> states = new Dictionary<int, ActionState>();
        readonly List<KeyValuePair<int, Action<InputActionEventData>>> delegates = new List<KeyValuePair<int, Action<InputActionEventData>>>();

        internal Player(int id)
        {
            this.id = id;
            name = "Player" + id;
            controllers = new ControllerHelper(this);
        }

        internal ActionState Device(int actionId)
        {
            if (!ReInput.actions.ContainsKey(actionId)) throw new KeyNotFoundException("Rewired: no action " + actionId);
            return State(actionId);
        }

        ActionState State(int actionId)
        {
            if (!states.TryGetValue(actionId, out var s)) states[actionId] = s = new ActionState();
            return s;
        }

        bool Enabled(int actionId) =>
            ReInput.actions.TryGetValue(actionId, out var a) && enabledCategories.Overlaps(a.categoryIds);

        internal void Tick()
        {
            foreach (var pair in states)
            {
                var s = pair.Value;
                bool on = Enabled(pair.Key);
                s.prev = s.cur;
                s.cur = on && (s.held || s.pulse || s.axis != 0f);
                s.value = on ? (s.axis != 0f ? s.axis : (s.cur ? 1f : 0f)) : 0f;
                s.pulse = false;
            }
            foreach (var d in delegates.ToArray())
            {
                if (!states.TryGetValue(d.Key, out var s) || !(s.cur || s.prev) || !Enabled(d.Key)) continue;
                try { d.Value(new InputActionEventData(this, d.Key)); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>
        /// The update loop argument is ignored, and every delegate runs from Tick, while Rewired
        /// calls each delegate in the loop that is passed. The delegate also runs only while the
        /// action is down or on the frame it is released (see Tick).
        /// </summary>
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, int actionId)
        {
            delegates.Add(new KeyValuePair<int, Action<InputActionEventData>>(actionId, callback));
            State(actionId);
        }

        public bool GetButton(int actionId) => Enabled(actionId) && State(actionId).cur;
        public bool GetButtonDown(int actionId) => Enabled(actionId) && State(actionId).cur && !State(actionId).prev;
        public bool GetButtonUp(int actionId) => Enabled(actionId) && !State(actionId).cur && State(actionId).prev;
        public float GetAxis(int actionId) => Enabled(actionId) ? State(actionId).value : 0f;
        public bool GetButton(string actionName) => GetButton(ReInput.GetActionId(actionName));
        public bool GetButtonDown(string actionName) => GetButtonDown(ReInput.GetActionId(actionName));
        public bool GetButtonUp(string actionName) => GetButtonUp(ReInput.GetActionId(actionName));

        public partial class ControllerHelper
        {
            public readonly MapHelper maps;
            public readonly IList<Joystick> Joysticks = new List<Joystick>();
            public int joystickCount => Joysticks.Count;

            internal ControllerHelper(Player player) { maps = new MapHelper(player); }

            public partial class MapHelper
            {
                readonly Player player;
                internal MapHelper(Player player) { this.player = player; }

                public void SetMapsEnabled(bool state, int categoryId)
                {
                    if (state) player.enabledCategories.Add(categoryId);
                    else player.enabledCategories.Remove(categoryId);
                }

                /// <summary>
                /// A map is always made up here, with the element id equal to the action id, while
                /// Rewired returns null when no map holds the action and takes the element id from
                /// the real binding.
                /// </summary>
                public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps) =>
                    new ActionElementMap { actionId = actionId, elementIdentifierId = actionId };
            }
        }
    }

    public partial struct InputActionEventData
    {
        readonly Player player;
        public readonly int actionId;

        internal InputActionEventData(Player player, int actionId)
        {
            this.player = player;
            this.actionId = actionId;
        }

        public bool GetButton() => player.GetButton(actionId);
        public bool GetButtonDown() => player.GetButtonDown(actionId);
        public bool GetButtonUp() => player.GetButtonUp(actionId);
        public float GetAxis() => player.GetAxis(actionId);
    }

    public partial class ActionElementMap
    {
        public int actionId;
        public int elementIdentifierId;
    }

    public partial class Controller
    {
        public string name;
        public Guid hardwareTypeGuid;
    }

    public partial class Joystick : Controller { }

    public partial class ControllerStatusChangedEventArgs : EventArgs { }
}
