/*
 * Shows a pooled health bar over each enemy that targets the player or is hit, keeping it
 * positioned and filled until that enemy stops targeting, dies, despawns or deactivates. Start
 * builds the pool and wires every subscription to the game event stream. trackedEnemies holds the
 * enemies that currently own a bar, so none gets two. The whole HUD also fades out while the
 * minimap is open and fades back in when it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class CombatHUD : MonoBehaviour {
    [SerializeField]
    private GameObject hpBarPrefab;
    
    private ObjectPool hpBarPool;
    private CanvasGroup canvasGroup;

    private List<Enemy> trackedEnemies = new List<Enemy>();
    
    /// <summary>
    /// Far offscreen parking spot for bars that are not in use.
    /// </summary>
    private Vector3 hpBarHomePosition = new Vector3(-10000.0f, -10000.0f, 0.0f);

    private void Awake() {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void Start() {
        hpBarPool = ObjectPool.Create(hpBarPrefab, new ObjectPool.Settings {
            initialSize = 3,
            canGrow = true,
            maxSize = -1,
            OnCreate = (obj) => {
                // Passing false keeps the bar's local transform values, so bars sit in the HUD's
                // own space, scaled by the game's uiScale.
                obj.transform.SetParent(gameObject.transform, false);
                obj.transform.localScale = Vector3.one * Game.instance.uiScale;
                obj.transform.localPosition = hpBarHomePosition;
                obj.SetActive(false);
            },
            IsActive = (obj) => obj.activeInHierarchy,
            OnReset = (obj) => {
                obj.SetActive(false);
                obj.transform.localPosition = hpBarHomePosition;
            }
        });
        
        GameStream stream = Game.gameStream;
        // Leaving a scene resets the pool, whose OnReset hides and parks each bar.
        stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.SCENE_DEACTIVATED).Subscribe(_ => hpBarPool.Reset());
        
        // add hp bar on combat
        IObservable<Enemy> targetingEnemies = stream.EventsOfType<EnemyEvent>().
            Where(e => e.type == EnemyEvent.EventType.TARGETED_PLAYER).Select(e => e.enemy);
        IObservable<Enemy> hitEnemies = stream.EventsOfType<CombatEvent>().
            Where(e => e.type == CombatEvent.EventType.ATTACK_RESOLVED ||
                       (e.type == CombatEvent.EventType.SKILL_RESOLVED && e.target is Enemy)).Select(e => e.target as Enemy);
        Observable.Merge(targetingEnemies, hitEnemies).Subscribe(enemy => {
            if (trackedEnemies.Contains(enemy)) return;
            
            if (enemy != null) {
                trackedEnemies.Add(enemy);
                
                // Built per enemy; the first matching end event completes both the health and
                // position subscriptions below.
                IObservable<EnemyEvent> trackingEnded = stream.EventsOfType<EnemyEvent>().Where(e2 => e2.enemy == enemy).
                    Where(e2 => e2.type == EnemyEvent.EventType.UNTARGETED_PLAYER ||
                               e2.type == EnemyEvent.EventType.DIED ||
                               e2.type == EnemyEvent.EventType.DESPAWNED ||
                               e2.type == EnemyEvent.EventType.DEACTIVATED);
                GameObject hpBarGameObject = hpBarPool.Get();
                hpBarGameObject.SetActive(true);
                EnemyHpBar bar = hpBarGameObject.GetComponent<EnemyHpBar>();
                bar.UpdatePosition(enemy.GetPosition());
                bar.UpdateSize(enemy.staticData.size);
                // The initial fill is set without animation; later health changes pass true.
                bar.UpdateBar(enemy.data.combat.currentHealth.Value, enemy.data.combat.hp.Value, false);
                // Example: with a player level of 5 and a threshold of 3, the icon shows for
                // enemies of level 8 and above.
                bar.ShowIcon(enemy.data.bio.level >= Game.instance.gameData.player.progression.level.Value + Game.instance.staticGameData.values.enemy.highLevelThreshold);
                enemy.data.combat.currentHealth.TakeUntil(trackingEnded).Subscribe(v => {
                    bar.UpdateBar(v, enemy.data.combat.hp.Value, true);
                });
                Observable.EveryUpdate().TakeUntil(trackingEnded).Subscribe(_ => {
                    bar.UpdatePosition(enemy.GetPosition());
                }, () => {
                    trackedEnemies.Remove(enemy);
                    bar.gameObject.SetActive(false);
                    bar.transform.localPosition = hpBarHomePosition;
                });
            }
        });
        
        // fade combat hud on minimap
        stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.OPEN_MINIMAP).
            Subscribe(a => canvasGroup.DOFade(0.0f, 0.5f));
        stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.CLOSE_MINIMAP).
            Subscribe(a => canvasGroup.DOFade(1.0f, 0.5f));
        
        stream.EventsOfType<DevAction>().Where(a => a.type == DevAction.ActionType.OPEN_MINIMAP).
            Subscribe(a => canvasGroup.DOFade(0.0f, 0.5f));
        stream.EventsOfType<DevAction>().Where(a => a.type == DevAction.ActionType.CLOSE_MINIMAP).
            Subscribe(a => canvasGroup.DOFade(1.0f, 0.5f));
    }
}
