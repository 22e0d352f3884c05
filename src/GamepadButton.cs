/*
 * Chooses and shows a button glyph sprite depending on whether a controller is connected and on
 * which platform the game runs. Start subscribes UpdateGlyph to the input's HasController stream
 * and also calls it once with the current value. With hideIfInCombat set, it also hides the whole
 * object while the player is in combat. Per-platform overrides are searched first; when none
 * matches, the glyph falls back to the no-controller override, the configured button, or the
 * sprite the Image started with.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class GamepadButton : MonoBehaviour
{
    /// <summary>
    /// None means the original sprite of the Image is kept.
    /// </summary>
    [SerializeField] private InputHandler.Button buttonId = InputHandler.Button.None;
    [SerializeField] private bool overrideIfNoController;
    [SerializeField] private InputHandler.Button overrideButtonId;
    [SerializeField] private Sprite overrideSprite;
    [SerializeField] private bool hideIfNoController;
    [SerializeField] private bool hideIfController;
    [SerializeField] private bool hideIfInCombat;

    /// <summary>
    /// platforms and buttonIds are parallel arrays read at the same index, so buttonIds must be at
    /// least as long as platforms.
    /// </summary>
    [Header("Platform Overrides")]
    [SerializeField] PlatformType[] platforms;
    [SerializeField] InputHandler.Button[] buttonIds;

    private Image icon;
    private Sprite originalSprite;


    private void Awake()
    {
        icon = GetComponent<Image>();
        // The authored sprite is saved as the fallback for None buttons.
        originalSprite = icon.sprite;
    }

    private void Start()
    {
        // AddTo ties the subscription's lifetime to this object.
        Game.instance.input.HasController.Subscribe(v => UpdateGlyph(v)).AddTo(this);
        if (hideIfInCombat)
            Game.instance.gameData.player.combat.isInCombat.Subscribe(v => icon.gameObject.SetActive(!v)).AddTo(this);
        UpdateGlyph(Game.instance.input.HasController.Value);
    }

    private void UpdateGlyph(bool hasController)
    {
        if (platforms != null && buttonIds != null)
        {
            for (int i = 0; i < platforms.Length; ++i)
            {
                var platform = platforms[i];
                // This local hides the serialized buttonId field within the loop.
                var buttonId = buttonIds[i];

                if (platform == PlatformType.Switch && Application.platform == RuntimePlatform.Switch)
                    icon.sprite = Game.instance.input.GetGlyph((int)buttonId);
                else if (platform == PlatformType.PS4 && Application.platform == RuntimePlatform.PS4)
                {
                    // On PS4 an override of None restores the authored sprite rather than looking
                    // up a glyph.
                    if (buttonId == InputHandler.Button.None)
                        icon.sprite = originalSprite;
                    else
                        icon.sprite = Game.instance.input.GetGlyph((int)buttonId);
                }
                else if (platform == PlatformType.PC && (Application.platform == RuntimePlatform.WindowsPlayer ||
                    Application.platform == RuntimePlatform.OSXPlayer ||
                    Application.platform == RuntimePlatform.WindowsEditor ||
                    Application.platform == RuntimePlatform.OSXEditor ||
                    Application.platform == RuntimePlatform.LinuxPlayer))
                    icon.sprite = Game.instance.input.GetGlyph((int)buttonId);
                else
                    continue;

                // The first matching platform wins, and returning here skips the visibility and
                // native-size steps below.
                return;
            }
        }

        var sprite = originalSprite;
        // The no-controller override comes first; its sprite is used when set, and otherwise the
        // glyph for overrideButtonId.
        if (!hasController && overrideIfNoController)
            sprite = overrideSprite != null ? overrideSprite : Game.instance.input.GetGlyph((int)overrideButtonId);
        else if (buttonId != InputHandler.Button.None)
            sprite = Game.instance.input.GetGlyph((int)buttonId);

        icon.sprite = sprite;
        // Shown with a controller unless hideIfController is set, and shown without one unless
        // hideIfNoController is set.
        icon.enabled = (hasController && !hideIfController) || (!hasController && !hideIfNoController);
        // The Image is resized to the chosen sprite's own pixel size.
        icon.SetNativeSize();
    }
}
