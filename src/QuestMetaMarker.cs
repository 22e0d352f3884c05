/*
 * Map marker for a town, shown while one of the town's quests is unlocked and incomplete and the
 * player is not on a side quest. It rechecks this when the marker setting, the side quest flag or
 * meta unlocks change, and on each completed quest. It also grows while the minimap is open. All
 * of its subscriptions end with this component through AddTo.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;

public class QuestMetaMarker : MetaMarker {
    private StaticTownData town;

    protected override void Start() {
        Game.instance.gameData.system.ShowMetaMarkers.AsUnitObservable().Merge(
            Game.instance.gameData.player.quest.isOnSideQuest.AsUnitObservable(),
            Game.instance.gameData.player.meta.unlocks.AsUnitObservable()
        ).Where(v => isEnabled).Subscribe(v => {
            UpdateMarker();
        }).AddTo(this);

        Game.gameStream.EventsOfType<QuestEvent>().Where(e => e.type == QuestEvent.EventType.QUEST_COMPLETE).Subscribe(e => {
            UpdateMarker();
        }).AddTo(this);

        // Shared by both minimap handlers: opening saves the sprite's position and closing moves
        // the sprite back there.
        var cachedSpriteLocalPos = new Vector3();
        Game.gameStream.EventsOfType<PlayerAction>().Where(e => isEnabled).Where(e => e.type == PlayerAction.ActionType.OPEN_MINIMAP)
            .Subscribe(e => {
                cachedSpriteLocalPos = sprite.transform.localPosition;
                // Killing running tweens first lets a close interrupt an unfinished open, and the
                // reverse.
                sprite.transform.DOKill();
                sprite.transform.DOLocalMove(new Vector3(0, 0.3f, 0), 0.5f).SetEase(Ease.InOutCubic);
                transform.DOKill();
                transform.DOScale(3, 0.5f).SetEase(Ease.InOutCubic);
            })
            .AddTo(this);

        Game.gameStream.EventsOfType<PlayerAction>().Where(e => isEnabled).Where(e => e.type == PlayerAction.ActionType.CLOSE_MINIMAP)
            .Subscribe(e => {
                sprite.transform.DOKill();
                sprite.transform.DOLocalMove(cachedSpriteLocalPos, 0.5f).SetEase(Ease.InOutCubic);
                transform.DOKill();
                transform.DOScale(1, 0.5f).SetEase(Ease.InOutCubic);
            })
            .AddTo(this);

        // Set only after the subscriptions exist; every handler above ignores events while it is
        // false.
        isEnabled = true;
    }

    public void SetData(StaticTownData town) {
        this.town = town;
        UpdateMarker();
    }

    private void UpdateMarker() {
        // The first unlocked, incomplete quest decides the result; town must have been set through
        // SetData before this runs.
        for (int i = 0; i < town.questIds.Length; i++) {
            var quest = Game.instance.questManager.GetQuest(town.questIds[i]);
            if (!quest.isComplete && quest.isUnlocked) {
                SetActive(!Game.instance.gameData.player.quest.isOnSideQuest.Value);
                return;
            }
        }
        SetActive(false);
    }

}
