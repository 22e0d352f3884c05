/*
 * Reacts to events on the shared game stream on the player's behalf: catnap healing, minimap
 * toggling, collectible pickups, teleport camera moves, defence regeneration outside combat, and
 * the path from death to respawn. Awake caches the combat values, Start sets up the subscriptions,
 * Update advances defence regeneration each frame, and Catnap runs as a coroutine. The one-shot
 * subscriptions nested inside the catnap and death handlers go into subs, and Reset disposes them
 * and stops any running coroutine. The top-level subscriptions made in Start are not added to
 * subs.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UniRx;

public class PlayerManager : MonoBehaviour
{
    /// <summary>
    /// Cleared on combat ENTER and set again on EXIT. It only gates whether the timer advances in
    /// Update.
    /// </summary>
    private bool defenceRegenEnabled = true;
    private CompositeDisposable subs = new CompositeDisposable();

    private IntReactiveProperty currentDefence;
    private IntStat maxDefence;
    private float defenceRegenTime;
    private float defenceRegenDelay;
    /// <summary>
    /// Seconds counted toward the next defence gain. After each gain it drops back to
    /// defenceRegenDelay rather than zero, so the delay is paid once and later gains come every
    /// defenceRegenTime seconds. With a delay of 3 and a time of 1, gains land at 4s, 5s, 6s and so
    /// on.
    /// </summary>
    private float defenceRegenTimeElapsed;

    private void Awake()
    {
        // currentDefence and maxDefence are kept as live references, but the regen time and delay
        // are copied once as floats.
        currentDefence = Game.instance.gameData.player.combat.currentDefence;
        maxDefence = Game.instance.gameData.player.combat.defence;
        defenceRegenTime = Game.instance.gameData.player.combat.defenceRegenTime.Value;
        defenceRegenDelay = Game.instance.gameData.player.combat.defenceRegenDelay.Value;
    }

    void Start()
    {
        GameStream gameStream = Game.gameStream;
        PlayerData data = Game.instance.gameData.player;

        var playerActions = gameStream.EventsOfType<PlayerAction>();
        var playerEvents = gameStream.EventsOfType<PlayerEvent>();

        playerActions.Where(a => a.type == PlayerAction.ActionType.CATNAP).Subscribe(a =>
        {
            Game.instance.player.Sleep();

            // Take(1) completes after the first SLEEP_ANIM_END, and the completion callback starts
            // the coroutine, so healing begins only once the sleep animation has finished.
            gameStream.EventsOfType<PlayerEvent>().Where(e => e.type == PlayerEvent.EventType.SLEEP_ANIM_END).Take(1).Subscribe(_ => { }, () => {
                StartCoroutine(Catnap());
            }).AddTo(subs);
        });

        playerActions.Where(e => e.type == PlayerAction.ActionType.TOGGLE_MINIMAP).Where(e => Game.instance.gameData.system.CanOpenMinimap && !Game.instance.sceneManager.IsInTransition).Subscribe(e => {
            // Even when opening is allowed, the toggle is dropped while the minimap is animating,
            // while the skill UI is open, or outside the overworld. Otherwise it publishes OPEN or
            // CLOSE, based on the current opened flag.
            if (Game.instance.gameData.system.IsMinimapOpening || Game.instance.gameData.system.IsMinimapClosing || Game.instance.gameData.system.IsSkillUIOpened || Game.instance.sceneManager.currentScene.type != SceneType.Overworld)
                return;

            var isOpened = Game.instance.gameData.system.IsMinimapOpened;
            gameStream.Publish(new PlayerAction { type = isOpened ? PlayerAction.ActionType.CLOSE_MINIMAP : PlayerAction.ActionType.OPEN_MINIMAP});
        });

        string stringFormat = "+{0}";
        // One builder is reused by every collect event. Its Length is set to zero before each
        // append, so a value of 25 yields "+25".
        var sb = new StringBuilder(stringFormat);
        playerEvents.Where(e => e.type == PlayerEvent.EventType.COLLECT).Subscribe(e => {
            sb.Length = 0;

            var colInfo = e.collectibleInfo.collectible;
            switch (colInfo.type) {
                case Collectible.Type.GOLD:
                // Invisible gold is handled exactly like gold: it shows floating text and adds to
                // the gold total.
                case Collectible.Type.INVISIBLE_GOLD:
                    var val = sb.AppendFormat(stringFormat, colInfo.value);
                    CombatTextSystem.current.ShowText(CombatTextSystem.TextType.GOLD, val.ToString(), colInfo.GetPosition(), 1);
                    data.currency.gold.Value += colInfo.value;
                    break;
                case Collectible.Type.EXP:
                    val = sb.AppendFormat(stringFormat, colInfo.value);
                    CombatTextSystem.current.ShowText(CombatTextSystem.TextType.EXP, val.ToString(), colInfo.GetPosition(), 1);

                    // With the LevelOne modifier active, the XP text is still shown but no XP is
                    // added.
                    if (!MewGameManager.Instance.IsModifierActive(MewGameModifiers.LevelOne)) {
                        data.progression.xp.Value += colInfo.value;
                    }

                    break;
            }
        });

        playerEvents.Where(e => e.type == PlayerEvent.EventType.TELEPORTED).Subscribe(e => {
            Game.instance.player.StopMove();
            gameStream.Publish(new GBCameraEvent { type = GBCameraEvent.EventType.Move, info = new GBCameraEvent.EventInfo { position = Game.instance.gameData.player.worldmap.position.Value } });
        });

        gameStream.EventsOfType<CombatEvent>().Where(e => e.type == CombatEvent.EventType.ENTER).Subscribe(e => {
            // Zeroing the timer on entering combat means the full delay must pass again after the
            // fight before the next gain.
            defenceRegenEnabled = false;
            defenceRegenTimeElapsed = 0;
        });

        gameStream.EventsOfType<CombatEvent>().Where(e => e.type == CombatEvent.EventType.EXIT).Subscribe(e => {
            defenceRegenEnabled = true;
        });

        gameStream.EventsOfType<PlayerEvent>().Where(e => e.type == PlayerEvent.EventType.DIED).Subscribe(e => {
            // Stays false from death until the WAKE_ANIM_END after respawn.
            Game.instance.gameData.system.GameStarted = false;

            gameStream.EventsOfType<PanelSystemEvent>().Where(e2 => e2.type == PanelSystemEvent.EventType.HIDDEN).Take(1).Subscribe(e2 => {
                Game.instance.audioManager.StopMusic(0.5f);
                Game.instance.audioManager.PlayOverworldMusic();

                Game.instance.questManager.ResetQuest();
                if (Game.instance.saveManager.IsSavedGame) {
                    Game.instance.saveManager.ReloadSave();
                }

                // This is registered before the scene exit and respawn calls below, so it is
                // already listening when the wake animation ends.
                gameStream.EventsOfType<PlayerEvent>().Where(e3 => e3.type == PlayerEvent.EventType.WAKE_ANIM_END).Take(1).Subscribe(e3 => {
                    Game.instance.questManager.ReloadQuest();
                    Game.instance.questManager.RestartQuest();

                    Game.instance.gameData.system.GameStarted = true;
                }).AddTo(subs);

                // Cave, Dungeon and IceCave exit the subscene and publish EXITED before
                // respawning. A plain Subscene exits without that event. Overworld and None
                // respawn at once, and any other scene type gets no respawn here.
                switch (Game.instance.sceneManager.currentScene.type) {
                    case SceneType.Cave:
                    case SceneType.Dungeon:
                    case SceneType.IceCave:
                        Game.instance.worldmapManager.ExitSubscene(() => {
                            gameStream.Publish(new CaveEvent { type = CaveEvent.EventType.EXITED });
                            Game.instance.player.Respawn();
                        });
                        break;
                    case SceneType.Subscene:
                        Game.instance.worldmapManager.ExitSubscene(() => {
                            Game.instance.player.Respawn();
                        });
                        break;
                    case SceneType.Overworld:
                    case SceneType.None:
                        Game.instance.player.Respawn();
                        break;
                }
            }).AddTo(subs);
        });

        gameStream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.RESET).Subscribe(e => {
            Reset();
        });
    }

    void Update()
    {
        bool IsGameNotPaused() => !Game.instance.gameData.system.IsPaused.Value && !Game.instance.gameData.system.IsAnimationPaused.Value;

        // The timer advances only when nothing is paused, regeneration is enabled and defence is
        // below max.
        if (IsGameNotPaused() && defenceRegenEnabled && currentDefence.Value < maxDefence.Value) {
            defenceRegenTimeElapsed += Time.deltaTime;
        }
        
        if (defenceRegenTimeElapsed >= defenceRegenDelay + defenceRegenTime) {
            // The gain is clamped to the range from 0 to maxDefence.
            currentDefence.Value = Mathf.Clamp(currentDefence.Value + Formula.GetDefenceRegenRate(maxDefence.Value), 0, maxDefence.Value);
            defenceRegenTimeElapsed = defenceRegenDelay;
        }
    }

    IEnumerator Catnap()
    {
        CombatData c = Game.instance.gameData.player.combat;
        // Both per-tick amounts are 20% of the maximum, rounded up and fixed when the nap starts.
        // For example, hp 47 gives 9.4, which rounds up to 10 per tick.
        int heal = Mathf.CeilToInt(0.2f * c.hp.Value);
        int maxMana = Game.instance.gameData.player.combat.maxMana.Value;
        int regen = Mathf.CeilToInt(0.2f * maxMana);

        // The loop ticks every half second until both health and mana are full. Mana refills
        // silently, while each health tick plays a sound and shows text.
        while (c.currentHealth.Value < c.hp.Value || c.currentMana.Value < maxMana) {

            if (heal > 0 && c.currentHealth.Value < c.hp.Value) {
                Game.instance.audioManager.PlayEffect(SoundEffect.CatnapHeal);
                CombatTextSystem.current.ShowText(CombatTextSystem.TextType.HEALING, string.Format("+{0}", heal), Game.instance.player.GetHitbox().transform.position, 1);
                c.currentHealth.Value = Mathf.Min(c.currentHealth.Value + heal, c.hp.Value);
            }

            if (regen > 0) {
                c.currentMana.Value = Mathf.Min(c.currentMana.Value + regen, maxMana);
            }

            yield return new WaitForSeconds(0.5f);
        }
        // SLEPT is published before Wake is called.
        Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.SLEPT });
        Game.instance.player.Wake();
    }

    public void Reset()
    {
        // Clear disposes the nested one-shot subscriptions. StopAllCoroutines ends a running
        // catnap, which then never publishes SLEPT or calls Wake.
        subs.Clear();
        StopAllCoroutines();
    }
}
