/*
 * Switches a HUD slot between a gold counter and a level label depending on the scene type. In
 * KitCat and Temple scenes it shows the gold icon and amount, and gold changes animate the text
 * only while in those scenes. In Cave, Dungeon and IceCave scenes it shows a localized level label
 * instead. Both elements are hidden at start, on the first scene exit after each such entry, on
 * entering the end scene and on a system reset.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine;

public class WorldMapHUD_GoldCounter : MonoBehaviour
{
    #pragma warning disable 0649, 0169

    [SerializeField]
    private GameObject m_GoldCounterGroup;
    [SerializeField]
    private TextMeshProUGUI m_LevelText;

    #pragma warning restore 0169, 0649

    private IconText m_IconText;
    private Color m_TextColor;
    private Sprite goldIcon;

    private void Awake()
    {
        // Passing true lets the search find the IconText even when its object is inactive.
        this.m_IconText = this.m_GoldCounterGroup.GetComponentInChildren<IconText>(true);
        this.m_TextColor = Color.white;
        this.goldIcon = SpriteLoader.Get("Sprites/ui", "UI_iconGold");
    }

    private void Start()
    {
        // Both elements start hidden until a matching scene is entered.
        this.m_IconText.gameObject.SetActive(false);
        this.m_LevelText.gameObject.SetActive(false);

        // The scene filter drops gold changes outside KitCat and Temple. Each kept change animates
        // the text over 0.25 seconds, with the same start and end colour.
        Game.instance.gameData.player.currency.gold
            .Where(v => Game.instance.sceneManager.currentScene.type == SceneType.KitCat || Game.instance.sceneManager.currentScene.type == SceneType.Temple)
            .Subscribe(v => this.m_IconText.SetTextAnimated(v.ToString(), 0.25f, this.m_TextColor, this.m_TextColor)).AddTo(this);

        Game.gameStream.EventsOfType<SceneEvent>()
            .Where(e => e.type == SceneEvent.EventType.Entered)
            .Where(e => Game.instance.sceneManager.currentScene.type == SceneType.KitCat
                     || Game.instance.sceneManager.currentScene.type == SceneType.Temple)
            .Subscribe(e =>
            {
                this.m_LevelText.gameObject.SetActive(false);
                this.m_IconText.gameObject.SetActive(true);
                // The icon and the current gold are set directly on entry, without animation.
                this.m_IconText.SetIcon(goldIcon);
                this.m_IconText.SetText(Game.instance.gameData.player.currency.gold.Value);
                // Each entry arms a one-shot exit listener that hides both elements. It is not
                // tied to AddTo, so it lives until the next Exited event.
                Game.gameStream.EventsOfType<SceneEvent>()
                    .Where(e2 => e2.type == SceneEvent.EventType.Exited)
                    .Take(1)
                    .Subscribe(e2 =>
                    {
                        this.m_IconText.gameObject.SetActive(false);
                        this.m_LevelText.gameObject.SetActive(false);
                    });
            }).AddTo(this);

        Game.gameStream.EventsOfType<SceneEvent>()
            .Where(e => e.type == SceneEvent.EventType.Entered)
            .Where(e => Game.instance.sceneManager.currentScene.type == SceneType.Cave
                     || Game.instance.sceneManager.currentScene.type == SceneType.Dungeon
                     || Game.instance.sceneManager.currentScene.type == SceneType.IceCave)
            .Subscribe(e =>
            {
                this.m_IconText.gameObject.SetActive(false);
                this.m_LevelText.gameObject.SetActive(true);
                // The localized format string receives the current scene's level as its first
                // argument.
                this.m_LevelText.SetText(string.Format(LocalizationManager.instance.GetString(StringKey.GNR_LEVEL_FORMAT), Game.instance.sceneManager.currentScene.level));

                Game.gameStream.EventsOfType<SceneEvent>()
                .Where(e2 => e2.type == SceneEvent.EventType.Exited)
                .Take(1)
                .Subscribe(e2 =>
                {
                    this.m_IconText.gameObject.SetActive(false);
                    this.m_LevelText.gameObject.SetActive(false);
                });
            }).AddTo(this);

        // The end scene and a system reset hide both elements regardless of the scene type.
        Game.gameStream.EventsOfType<MewGameEvent>()
            .Where(e => e.type == MewGameEvent.EventType.EnterEndScene)
            .Subscribe(e =>
            {
                this.m_IconText.gameObject.SetActive(false);
                this.m_LevelText.gameObject.SetActive(false);
            }).AddTo(this);

        Game.gameStream.EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.RESET)
            .Subscribe(e =>
            {
                this.m_IconText.gameObject.SetActive(false);
                this.m_LevelText.gameObject.SetActive(false);
            }).AddTo(this);
    }
}
