/*
 * Drives the chest reward panel. SetData picks the chest sprites and the reward item,
 * ShowAppearAnimation and ShowOpenAnimation fire animator triggers, and Reset rewinds to a hidden,
 * empty state. OnAppeared and OnOpened pass through to C# subscribers, and while the panel is
 * active any left click publishes a UI_NEXT player action.
 */
using System;
using CatCore;
using CatQuestCE;
using UnityEngine;
using UnityEngine.UI;

public class ChestPanel : MonoBehaviour
{
    [SerializeField] private Image panel;
    [SerializeField] private Animator animator;
    [SerializeField] private GameObject chest;
    [SerializeField] private GameObject icon;
    [SerializeField] private Image item;
    /// <summary>
    /// Animator parameter ids for the Appear and Open triggers, hashed once in Awake so later calls
    /// skip the string lookup.
    /// </summary>
    private int appearTriggerHash;
    private int openTriggerHash;

    private Sprite regularChestBottom;
    private Sprite regularChestTop;

    private Sprite goldChestBottom;
    private Sprite goldChestTop;

    [SerializeField] private Image chestBottom;
    [SerializeField] private Image chestTop;

    public event Action onAppearedEvent;
    public event Action onOpenedEvent;

    void Awake()
    {
        this.appearTriggerHash = Animator.StringToHash("Appear");
        this.openTriggerHash = Animator.StringToHash("Open");
        // Chest and icon start hidden and only become visible through ShowAppearAnimation.
        this.chest.SetActive(false);
        this.icon.SetActive(false);

        regularChestBottom = SpriteLoader.Get("Sprites/ui", "UI_chest_regular_bottom");
        regularChestTop = SpriteLoader.Get("Sprites/ui", "UI_chest_regular_top");
        goldChestBottom = SpriteLoader.Get("Sprites/ui", "UI_chest_gold_bottom");
        goldChestTop = SpriteLoader.Get("Sprites/ui", "UI_chest_gold_top");
        
    }

    void Start()
    {
    }

    void Update()
    {
        // Update only runs while this component is enabled and active, so clicks advance the flow
        // only while the panel is shown.
        if (Input.GetMouseButtonDown(0)) {
            Game.gameStream.Publish(new PlayerAction(){type = PlayerAction.ActionType.UI_NEXT});
        }
    }

    public void SetData(Equipment equipment, ChestType type)
    {
        // Invisible chests reuse the gold art; any other type keeps whatever sprites were set
        // before.
        if (type == ChestType.Regular) {
            chestBottom.sprite = regularChestBottom;
            chestTop.sprite = regularChestTop;

        }
        else if (type == ChestType.Gold || type == ChestType.Invisible) {
            chestBottom.sprite = goldChestBottom;
            chestTop.sprite = goldChestTop;
        }

        item.sprite = SpriteLoader.Get("Sprites/player", equipment.staticData.GetFirstSpriteName());
        // Sizes the item image to the sprite's own pixel rect, so a 64x48 sprite gives a 64x48
        // image.
        item.rectTransform.sizeDelta = item.sprite.rect.size;
    }

    public void ShowAppearAnimation() 
    {
        animator.SetTrigger(appearTriggerHash);
        chest.SetActive(true);
        icon.SetActive(true);
    }

    public void ShowOpenAnimation()
    {
        animator.SetTrigger(openTriggerHash);
    }
    
    public void Reset()
    {
        // Layer -1 plays the first state named Empty found in any layer, and time 0 starts it from
        // its beginning.
        animator.Play("Empty", -1, 0f);
        chest.SetActive(false);
        icon.SetActive(false);
    }

    public void OnAppeared()
    {
        if (onAppearedEvent != null) onAppearedEvent();
    }

    public void OnOpened()
    {
        if (onOpenedEvent != null) onOpenedEvent();
    }



}
