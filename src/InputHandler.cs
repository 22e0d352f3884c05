/*
 * Turns Rewired input for player 0 into game actions. Each frame, axes 0 and 1 are read into move
 * and passed to the player's Move unless the game is paused. Button actions arrive through input
 * event delegates that publish PlayerAction, SkillAction or InventoryAction messages on
 * Game.gameStream. Which map categories are enabled depends on currentState: SetInputState records
 * the outgoing state and calls UpdateInputMaps, which disables every managed category and then
 * enables only those of the new state. Stream subscriptions for windows, inventory, minimap,
 * system menu and death drive those state changes, and controller connect and disconnect events
 * refresh HasController and the enabled maps.
 */
using System;
using UnityEngine;
using Rewired;
using Rewired.Data.Mapping;
using UniRx;

public class InputHandler : MonoBehaviour
{
    public Vibration[] vibrations;
    /// <summary>
    /// Rewired player 0, fetched in Awake; almost every other method dereferences it, so none of
    /// them may run before Awake.
    /// </summary>
    private Rewired.Player player;
    [SerializeField]
    private HardwareJoystickTemplateMap dualAnalogGamepadMap;
    /// <summary>
    /// State to return to when a confirmation window closes or Activate runs; each SetInputState
    /// and each Deactivate overwrites it.
    /// </summary>
    private InputState previousState;
    /// <summary>
    /// First joystick, refreshed whenever a controller is detected; GetGlyph reads its hardware
    /// GUID.
    /// </summary>
    private Controller controller;
    /// <summary>
    /// Layer mask for the GameTrigger layer, built in Awake and tested in Interact.
    /// </summary>
    private int gameTriggerMask;
    /// <summary>
    /// True only when the first joystick's hardware GUID matches one in dualAnalogGamepadMap, so an
    /// unrecognised joystick still reads as no controller.
    /// </summary>
    public BoolReactiveProperty HasController = new BoolReactiveProperty(false);
    /// <summary>
    /// Raw axis values from the latest Update; z is never written here, and the vector is
    /// normalized only where it is passed on.
    /// </summary>
    public Vector3 move = Vector3.zero;
    /// <summary>
    /// Starts at Worldmap, which matches the category 2 maps that Start enables.
    /// </summary>
    private InputState currentState = InputState.Worldmap;

    public Sprite GetGlyphByAction(int actionId)
    {
        // Resolves the action id to the element identifier of its first mapping, then delegates to
        // GetGlyph.
        return GetGlyph(player.controllers.maps.GetFirstElementMapWithAction(actionId, true).elementIdentifierId);
    }

    public Sprite GetGlyph(int elementIdentifierId)
    {
        // With a recognised gamepad the glyph is looked up by that joystick's hardware GUID; the
        // fallback lookup passes Guid.Empty instead.
        bool hasController = GetHasController();
        if (hasController)
        {
            // Refreshes the cached joystick as a side effect of a glyph lookup.
            controller = player.controllers.Joysticks[0];
            return ControllerGlyphs.GetGlyph(controller.hardwareTypeGuid, elementIdentifierId, AxisRange.Full);
        }
        return ControllerGlyphs.GetGlyph(Guid.Empty, elementIdentifierId, AxisRange.Full);
    }

    private void Awake()
    {
        player = ReInput.players.GetPlayer(0);
        // The controller check reads player, so it must come after player is assigned.
        HasController.Value = GetHasController();
        if (HasController.Value)
        {
            controller = player.controllers.Joysticks[0];
            UpdateInputMaps();
        }
        // Controller changes after startup are handled through these static ReInput events.
        ReInput.ControllerConnectedEvent += OnControllerConnected;
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
        ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;
        gameTriggerMask = LayerMask.GetMask(GameObjectLayer.GameTrigger);
    }

    private void Start()
    {
        // Repeats the Awake check, so a controller that appeared between Awake and Start is still
        // picked up.
        HasController.Value = GetHasController();
        if (HasController.Value)
        {
            controller = player.controllers.Joysticks[0];
            UpdateInputMaps();
        }
        // Enables the Worldmap category directly without resetting, so categories enabled earlier
        // are left as they are.
        player.controllers.maps.SetMapsEnabled(true, 2);
        // Each delegate runs in the Update loop for one action id; every handler below checks for
        // button-down itself.
        player.AddInputEventDelegate(Attack, UpdateLoopType.Update, 2);
        player.AddInputEventDelegate(Interact, UpdateLoopType.Update, 16);
        player.AddInputEventDelegate(Dash, UpdateLoopType.Update, 36);
        player.AddInputEventDelegate(ToggleMinimap, UpdateLoopType.Update, 18);
        player.AddInputEventDelegate(ToggleInventory, UpdateLoopType.Update, 17);
        player.AddInputEventDelegate(ToggleFlying, UpdateLoopType.Update, 41);
        player.AddInputEventDelegate(SortEquipment, UpdateLoopType.Update, 51);
        // Action ids 12 to 15 all share UseSkill, which tells them apart by e.actionId;
        // EquipSkill, Select, Page and SystemControls follow the same pattern.
        player.AddInputEventDelegate(UseSkill, UpdateLoopType.Update, 12);
        player.AddInputEventDelegate(UseSkill, UpdateLoopType.Update, 13);
        player.AddInputEventDelegate(UseSkill, UpdateLoopType.Update, 14);
        player.AddInputEventDelegate(UseSkill, UpdateLoopType.Update, 15);
        player.AddInputEventDelegate(EquipSkill, UpdateLoopType.Update, 46);
        player.AddInputEventDelegate(EquipSkill, UpdateLoopType.Update, 47);
        player.AddInputEventDelegate(EquipSkill, UpdateLoopType.Update, 48);
        player.AddInputEventDelegate(EquipSkill, UpdateLoopType.Update, 49);
        player.AddInputEventDelegate(CancelEquipSkill, UpdateLoopType.Update, 50);

        // Each subscription maps one game event to an input state; SetInputState already calls
        // UpdateInputMaps, so the second call applies the same maps again.
        Game.gameStream.EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.MODAL_WINDOW_OPENED)
            .Subscribe(e =>
            {
                SetInputState(InputState.Window);
                UpdateInputMaps();
            });
        Game.gameStream.EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.MODAL_WINDOW_CLOSED)
            .Subscribe(e =>
            {
                SetInputState(InputState.Worldmap);
                UpdateInputMaps();
            });
        Game.gameStream.EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.CONFIRMATION_WINDOW_OPENED)
            .Subscribe(e =>
            {
                SetInputState(InputState.UI_Confirmation);
                UpdateInputMaps();
            });
        Game.gameStream.EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED)
            .Subscribe(e =>
            {
                // Returns to the state that was active before the confirmation opened, e.g.
                // Inventory, then UI_Confirmation, then Inventory again. This works only if no
                // other state change happens while the confirmation is open, because each
                // SetInputState overwrites previousState.
                SetInputState(previousState);
                UpdateInputMaps();
            });
        Game.gameStream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.OPEN_INVENTORY)
            .Subscribe(e =>
            {
                SetInputState(InputState.Inventory);
                UpdateInputMaps();
            });
        Game.gameStream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.CLOSE_INVENTORY)
            .Subscribe(e =>
            {
                SetInputState(InputState.Worldmap);
                UpdateInputMaps();
            });
        Game.gameStream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.OPEN_MINIMAP)
            .Subscribe(e =>
            {
                SetInputState(InputState.Minimap);
                UpdateInputMaps();
            });
        Game.gameStream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.CLOSE_MINIMAP)
            .Subscribe(e =>
            {
                SetInputState(InputState.Worldmap);
                UpdateInputMaps();
            });
        Game.gameStream.EventsOfType<PlayerEvent>()
            .Where(e => e.type == PlayerEvent.EventType.OPENED_SYSTEM_MENU)
            .Subscribe(e =>
            {
                SetInputState(InputState.UI_Overlay);
                UpdateInputMaps();
            });
        Game.gameStream.EventsOfType<PlayerEvent>()
            .Where(e => e.type == PlayerEvent.EventType.CLOSED_SYSTEM_MENU)
            .Subscribe(e =>
            {
                SetInputState(InputState.Worldmap);
                UpdateInputMaps();
            });

        // UI navigation delegates are registered here; they respond only while a map category
        // containing their actions is enabled.
        player.AddInputEventDelegate(Select, UpdateLoopType.Update, 23);
        player.AddInputEventDelegate(Select, UpdateLoopType.Update, 24);
        player.AddInputEventDelegate(Select, UpdateLoopType.Update, 25);
        player.AddInputEventDelegate(Select, UpdateLoopType.Update, 26);
        player.AddInputEventDelegate(Enter, UpdateLoopType.Update, 22);
        player.AddInputEventDelegate(Cancel, UpdateLoopType.Update, 27);
        player.AddInputEventDelegate(Yes, UpdateLoopType.Update, 33);
        player.AddInputEventDelegate(No, UpdateLoopType.Update, 34);
        player.AddInputEventDelegate(Square, UpdateLoopType.Update, 54);
        player.AddInputEventDelegate(Page, UpdateLoopType.Update, 29);
        player.AddInputEventDelegate(Page, UpdateLoopType.Update, 31);
        player.AddInputEventDelegate(Page, UpdateLoopType.Update, 30);
        player.AddInputEventDelegate(Page, UpdateLoopType.Update, 32);
        player.AddInputEventDelegate(SystemControls, UpdateLoopType.Update, 37);
        player.AddInputEventDelegate(SystemControls, UpdateLoopType.Update, 38);
        player.AddInputEventDelegate(SystemControls, UpdateLoopType.Update, 39);
        player.AddInputEventDelegate(SystemControls, UpdateLoopType.Update, 40);

        Game.gameStream.EventsOfType<PlayerEvent>()
            .Where(e => e.type == PlayerEvent.EventType.DIE)
            .Subscribe(e =>
            {
                // A DIE event acts only when the player object reports being dead.
                if (Game.instance.player.IsDead)
                {
                    // State None leaves every managed category disabled, blocking all mapped
                    // actions until the wake animation ends.
                    SetInputState(InputState.None);
                    // Take(1) ends this subscription after the first WAKE_ANIM_END, so each death
                    // adds exactly one handler, which restores Worldmap; previousState is then
                    // None.
                    Game.gameStream.EventsOfType<PlayerEvent>()
                        .Where(wake => wake.type == PlayerEvent.EventType.WAKE_ANIM_END)
                        .Take(1)
                        .Subscribe(wake => SetInputState(InputState.Worldmap));
                }
            });
    }

    private void Update()
    {
        // Reading before processing makes Move use this frame's axes.
        GetInput();
        ProcessInput();
    }

    private void GetInput()
    {
        move.x = player.GetAxis(0);
        move.y = player.GetAxis(1);
    }

    private bool IsGamePaused()
    {
        // Either pause flag blocks movement, attack, dash, flying and skills; the UI handlers
        // ignore both.
        return Game.instance.gameData.system.IsAnimationPaused.Value || Game.instance.gameData.system.IsPaused.Value;
    }

    private void ProcessInput()
    {
        if (!IsGamePaused())
        {
            // Normalizing gives every non-zero input unit length, e.g. (1,1) becomes about
            // (0.707,0.707) and a partial (0.3,0) becomes (1,0); zero input stays zero.
            Game.instance.player.Move(move.normalized);
        }
    }

    private void Attack(InputActionEventData e)
    {
        // Presses over a UI element do not attack, and the attack direction is the current
        // normalized move.
        if (e.GetButtonDown() && !EventSystemUtils.IsPointerOverUIObject() && !IsGamePaused())
        {
            Game.instance.player.Attack(move.normalized);
        }
    }

    private void ToggleMinimap(InputActionEventData e)
    {
        if (e.GetButtonDown())
        {
            Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.TOGGLE_MINIMAP });
        }
    }

    private void ToggleInventory(InputActionEventData e)
    {
        if (e.GetButtonDown())
        {
            // Not gated by pause, so the inventory can be toggled while the game is paused.
            Game.gameStream.Publish(new InventoryAction { type = InventoryAction.ActionType.TOGGLE, tab = InventoryWindow.TabType.None });
        }
    }

    private void ToggleFlying(InputActionEventData e)
    {
        if (e.GetButtonDown() && !IsGamePaused())
        {
            Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.TOGGLE_FLYING });
        }
    }

    private void UseSkill(InputActionEventData e)
    {
        // Casting needs the skill-casting flag as well as an unpaused game.
        if (e.GetButtonDown() && !IsGamePaused() && Game.instance.gameData.system.IsSkillCastingEnabled)
        {
            int slot;
            // Action ids 12 to 15 map to equipped slots 0 to 3, e.g. action 14 uses equipped[2];
            // any other id returns without publishing.
            switch (e.actionId)
            {
                case 12:
                    slot = 0;
                    break;
                case 13:
                    slot = 1;
                    break;
                case 14:
                    slot = 2;
                    break;
                case 15:
                    slot = 3;
                    break;
                default:
                    return;
            }
            Game.gameStream.Publish(new SkillAction { type = SkillAction.ActionType.USE, skill = Game.instance.gameData.player.skills.equipped[slot] });
        }
    }

    private void EquipSkill(InputActionEventData e)
    {
        // Not gated by pause; ids 46 to 49 become slots 0 to 3, and only the slot number is
        // published, not a skill.
        if (e.GetButtonDown())
        {
            int slot;
            switch (e.actionId)
            {
                case 46:
                    slot = 0;
                    break;
                case 47:
                    slot = 1;
                    break;
                case 48:
                    slot = 2;
                    break;
                case 49:
                    slot = 3;
                    break;
                default:
                    return;
            }
            Game.gameStream.Publish(new SkillAction { type = SkillAction.ActionType.INVENTORY_EQUIP_SLOT, slot = slot });
        }
    }

    private void CancelEquipSkill(InputActionEventData e)
    {
        if (e.GetButtonDown() && e.actionId == 50)
        {
            Game.gameStream.Publish(new SkillAction { type = SkillAction.ActionType.INVENTORY_EQUIP_CANCEL });
        }
    }

    private void Interact(InputActionEventData e)
    {
        if (e.GetButtonDown())
        {
            // With a recognised gamepad, ENTER is published only when the Triggers feature flag is
            // set and the player's rigidbody touches a GameTrigger collider; without one, every
            // press publishes ENTER.
            if (HasController.Value)
            {
                if (Game.instance.HasFeatureControlFlag(FeatureControls.Triggers) && Game.instance.player.rb.IsTouchingLayers(gameTriggerMask))
                {
                    Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.ENTER });
                }
            }
            else
            {
                Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.ENTER });
            }
        }
    }

    private void Dash(InputActionEventData e)
    {
        if (e.GetButtonDown() && !IsGamePaused())
        {
            Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.DASH });
        }
    }

    private void UpdateInputMaps()
    {
        // Clearing first leaves only the current state's categories enabled, e.g. going from
        // Inventory to Worldmap disables 3 and 4 before enabling 2.
        ResetInputMaps();
        switch (currentState)
        {
            // None keeps every managed category disabled.
            case InputState.None:
                break;
            case InputState.Worldmap:
                player.controllers.maps.SetMapsEnabled(true, 2);
                break;
            case InputState.Minimap:
                // Minimap, Inventory and Window all share category 4.
                player.controllers.maps.SetMapsEnabled(true, 5);
                player.controllers.maps.SetMapsEnabled(true, 4);
                break;
            case InputState.Inventory:
                player.controllers.maps.SetMapsEnabled(true, 3);
                player.controllers.maps.SetMapsEnabled(true, 4);
                break;
            case InputState.InventorySkillEquip:
                player.controllers.maps.SetMapsEnabled(true, 11);
                break;
            case InputState.Window:
                player.controllers.maps.SetMapsEnabled(true, 4);
                break;
            case InputState.UI_Confirmation:
                player.controllers.maps.SetMapsEnabled(true, 8);
                break;
            case InputState.UI_Overlay:
                player.controllers.maps.SetMapsEnabled(true, 10);
                break;
            // Reached only by an InputState value that has no case here.
            default:
                Debug.LogError("did you forget to set the map in UpdateInputMaps?");
                break;
        }
    }

    private void ResetInputMaps()
    {
        // Lists every category UpdateInputMaps can enable; a category enabled there but missing
        // here would stay enabled across state changes.
        player.controllers.maps.SetMapsEnabled(false, 2);
        player.controllers.maps.SetMapsEnabled(false, 5);
        player.controllers.maps.SetMapsEnabled(false, 3);
        player.controllers.maps.SetMapsEnabled(false, 11);
        player.controllers.maps.SetMapsEnabled(false, 4);
        player.controllers.maps.SetMapsEnabled(false, 8);
        player.controllers.maps.SetMapsEnabled(false, 10);
    }

    private void OnControllerConnected(ControllerStatusChangedEventArgs e)
    {
        Debug.Log("DEBUG! InputHandler controller connected!");
        HasController.Value = GetHasController();
        // Any joystick is cached as controller, even an unrecognised one, while HasController
        // reports only recognised ones.
        bool hasJoystick = player.controllers.joystickCount > 0;
        if (hasJoystick)
        {
            controller = player.controllers.Joysticks[0];
            UpdateInputMaps();
            HasController.Value = GetHasController();
        }
        UpdateInputMaps();
    }

    private void OnControllerDisconnected(ControllerStatusChangedEventArgs e)
    {
        Debug.Log("DEBUG! InputHandler controller disconnected!");
        HasController.Value = GetHasController();
        // Reapplies the current state's maps after the controller list changes.
        UpdateInputMaps();
    }

    private void OnControllerPreDisconnect(ControllerStatusChangedEventArgs e)
    {
        Debug.Log("DEBUG! InputHandler controller predisconnected!");
    }

    private void Enter(InputActionEventData e)
    {
        // Enter, Cancel, Yes, No and Square publish on button-down without any pause check.
        if (e.GetButtonDown())
        {
            Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_NEXT });
        }
    }

    private void Cancel(InputActionEventData e)
    {
        if (e.GetButtonDown())
        {
            Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_CLOSE });
        }
    }

    private void Yes(InputActionEventData e)
    {
        if (e.GetButtonDown())
        {
            Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_YES });
        }
    }

    private void No(InputActionEventData e)
    {
        if (e.GetButtonDown())
        {
            Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_NO });
        }
    }

    private void Square(InputActionEventData e)
    {
        if (e.GetButtonDown())
        {
            Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_SQUARE });
        }
    }

    private void Select(InputActionEventData e)
    {
        if (e.GetButtonDown())
        {
            // Ids 23 to 26 become up, right, down and left in that order; other ids publish
            // nothing.
            switch (e.actionId)
            {
                case 23:
                    Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_UP });
                    break;
                case 24:
                    Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_RIGHT });
                    break;
                case 25:
                    Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_DOWN });
                    break;
                case 26:
                    Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_LEFT });
                    break;
            }
        }
    }

    private void Page(InputActionEventData e)
    {
        if (e.GetButtonDown())
        {
            // Ids 29 and 31 page left, ids 30 and 32 page right; 31 and 32 publish the LEFT2 and
            // RIGHT2 variants.
            switch (e.actionId)
            {
                case 29:
                    Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_PAGE_LEFT });
                    break;
                case 31:
                    Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_PAGE_LEFT2 });
                    break;
                case 30:
                    Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_PAGE_RIGHT });
                    break;
                case 32:
                    Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_PAGE_RIGHT2 });
                    break;
            }
        }
    }

    private void SystemControls(InputActionEventData e)
    {
        if (e.GetButtonDown())
        {
            // Ids 37 to 40 become system up, down, enter and pause; other ids publish nothing.
            switch (e.actionId)
            {
                case 37:
                    Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_SYSTEM_UP });
                    break;
                case 38:
                    Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_SYSTEM_DOWN });
                    break;
                case 39:
                    Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_SYSTEM_ENTER });
                    break;
                case 40:
                    Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_SYSTEM_PAUSE });
                    break;
            }
        }
    }

    private void SortEquipment(InputActionEventData e)
    {
        if (e.GetButtonDown())
        {
            Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.SORT_EQUIP });
        }
    }

    public void SetInputState(InputState state)
    {
        // Saving the outgoing state lets a closing confirmation or Activate return to it; setting
        // the same state twice makes previousState equal to the current state.
        previousState = currentState;
        currentState = state;
        UpdateInputMaps();
    }

    public bool IsInputState(InputState state)
    {
        return currentState == state;
    }

    public Vector3 GetAxis()
    {
        // Returns the raw axes, not normalized.
        return move;
    }

    public void Deactivate()
    {
        // The enabled guard stops a second call from overwriting the saved state. Disabling the
        // component stops Update from moving the player, and clearing the maps stops mapped
        // actions.
        if (enabled)
        {
            enabled = false;
            previousState = currentState;
            ResetInputMaps();
        }
    }

    public void Activate()
    {
        if (!enabled)
        {
            enabled = true;
            // Restores the state saved by Deactivate and re-enables its maps.
            currentState = previousState;
            UpdateInputMaps();
        }
    }

    private bool GetHasController()
    {
        // Only the first joystick is checked; the result is true when its hardware GUID equals the
        // GUID of any joystick listed in the template map, and false with no joystick or no match.
        bool hasJoystick = player.controllers.joystickCount > 0;
        if (hasJoystick)
        {
            Joystick joystick = player.controllers.Joysticks[0];
            int[] joystickIds = dualAnalogGamepadMap.GetJoystickIds();
            for (int i = 0; i < joystickIds.Length; i++)
            {
                Guid guid = dualAnalogGamepadMap.GetJoystickGuid(joystickIds[i]);
                if (joystick.hardwareTypeGuid.Equals(guid))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Serializable so that each preset's fields can be edited in the Inspector.
    /// </summary>
    [Serializable]
    public class Vibration
    {
        public Strength strength;
        public float amplitudeLow;
        public float frequencyLow;
        public float amplitudeHigh;
        public float frequencyHigh;
        public float duration;

        public enum Strength
        {
            Low = 0,
            Medium = 1,
            High = 2,
        }
    }

    /// <summary>
    /// Values are explicit and not in declaration order, e.g. L2 is 4 and Bottom_Row_1 is 6, while
    /// None is -1.
    /// </summary>
    public enum Button
    {
        None = -1,
        Bottom_Row_1 = 6,
        Bottom_Row_2 = 7,
        Top_Row_1 = 8,
        Top_Row_2 = 9,
        L1 = 10,
        R1 = 11,
        L2 = 4,
        R2 = 5,
        Left_Thumbstick = 14,
        Right_Thumbstick = 15,
        Switch_Minus = 12,
        Switch_Plus = 13,
    }

    /// <summary>
    /// Each value selects which map categories UpdateInputMaps enables.
    /// </summary>
    public enum InputState
    {
        None = 0,
        Worldmap = 1,
        Inventory = 2,
        InventorySkillEquip = 3,
        Minimap = 4,
        Window = 5,
        UI_Confirmation = 6,
        UI_Overlay = 7,
    }
}
