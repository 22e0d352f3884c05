/*
 * Shows floating combat numbers and messages from pooled text objects, with one pool per TextType.
 * Start creates the pools under a shared container. It then subscribes to resolved attack and
 * skill events on Game.gameStream, turns each event's defence and health changes into ShowText
 * calls, and picks the text type from the target and its resistances. ShowText takes an object
 * from the matching pool, places it near the hit point with a random offset, and runs a DOTween
 * sequence. When the sequence completes, the object is deactivated, which returns it to the pool.
 * Reset returns every pool to its reset state and only works after Start has built the pools.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.Assertions;
using UniRx;
using DG.Tweening;
using TMPro;
using UnityEngine.U2D;

public class CombatTextSystem : MonoBehaviour {
    /// <summary>
    /// COUNT is not a text kind but the number of kinds. It sizes textPools and bounds the loop in
    /// Start, so textPrefabs and settings.fontSizes need one entry per earlier value, in enum
    /// order.
    /// </summary>
    public enum TextType { 
        DAMAGE, 
        HEALING, 
        GOLD, 
        EXP, 
        DAMAGE_TAKEN,       // "Player taken damage"
        SYSTEM_MESSAGE,     // "Could not perform that action"
        MORE_DAMAGE,        // "Target takes more damage"
        LESS_DAMAGE,        // "Target takes less damage"
        COUNT }

    [System.Serializable]
    public class Settings {
        public float fontSize = 16f;
        public float collectibleFontSize = 12f;
        public float scrollHeight = 5f;
        public float scrollTime = 1f;
        public float fadeTime = 0.2f;
        
        /// <summary>
        /// Spread of the random jitter: ShowText adds Random.Range(-1, 1) times this value, so 0.5
        /// moves the text up to 0.5 units either way.
        /// </summary>
        public float horizontalVariance;
        public float verticalVariance;
        
        public float horizontalOffset;
        public float verticalOffset;

        /// <summary>
        /// Indexed by (int)TextType in ShowText and multiplied by fontScale there, so every type up
        /// to COUNT needs an entry.
        /// </summary>
        public float[] fontSizes;
    }

    public Settings  settings;
    
    /// <summary>
    /// Assigned in Start rather than Awake, so it stays unassigned until this component's Start has
    /// run.
    /// </summary>
    public static CombatTextSystem current;
    [SerializeField] private GameObject[] textPrefabs;

    private ObjectPool[] textPools; // Each text has its own pool.

    private GameObject damageTextPrefab;
    private ObjectPool damageTextPool;

    /// <summary>
    /// Plain "{0}" format, so amounts are shown as bare integers with no sign or grouping added.
    /// </summary>
    private string numberFormat = "{0}";

    private void Start() {
        current = this;

        GameObject combatTextcontainer = new GameObject("Combat Text Container");
        combatTextcontainer.transform.SetParent(gameObject.transform, true);
        // The container copies the world camera's rotation, and pooled texts are parented to it,
        // so they inherit that orientation.
        combatTextcontainer.transform.rotation = Game.instance.worldCamera.transform.rotation;

        // Pools exist only after Start, so any ShowText or Reset call made earlier has no pools to
        // use.
        textPools = new ObjectPool[(int)TextType.COUNT];

        for (int i = 0; i < (int)TextType.COUNT; i++) {
            // Each pool starts with four inactive objects and can grow. IsActive treats an object
            // active in the hierarchy as in use, so a text goes back to the pool as soon as its
            // tween's OnComplete deactivates it.
            textPools[i] = ObjectPool.Create( textPrefabs[i] , new ObjectPool.Settings {
                initialSize = 4,
                canGrow = true,
                OnCreate = (GameObject obj) => {
                    obj.SetActive( false );
                    obj.transform.SetParent(combatTextcontainer.transform, false);
                },
                IsActive = (GameObject obj) => obj.activeInHierarchy,
                OnReset = (GameObject obj) => {
                    obj.SetActive( false );
                    obj.transform.SetParent(combatTextcontainer.transform, false);
                }
            });
        }

        // All three subscriptions below use AddTo(this), so they are disposed together with this
        // component.
        var events = Game.gameStream.EventsOfType<CombatEvent>();

        //Handle damage numbers being shown whenever she attacks something
        events.Where(e => e.type == CombatEvent.EventType.ATTACK_RESOLVED)
              .Where(ce => ce.target as Player != Game.instance.player)
              .Subscribe(ce => {
                    // Resistance picks the colour variant: below 0 gives MORE_DAMAGE, above 0
                    // gives LESS_DAMAGE, and exactly 0 keeps DAMAGE.
                    var textTypeToDisplay = TextType.DAMAGE;

                    if (ce.target.GetCombatData().physicalResistance.Value < 0) {
                        textTypeToDisplay = TextType.MORE_DAMAGE;
                    }
                    if (ce.target.GetCombatData().physicalResistance.Value > 0) {
                        textTypeToDisplay = TextType.LESS_DAMAGE;
                    }

                    // Losses arrive as negative deltas. For example, defence -3 and health -5 sum
                    // to -8, which is negated to show "8".
                    if ( ce.summary.target.defence < 0 || ce.summary.target.health < 0 )
                    {
                        int damage = ce.summary.target.defence + ce.summary.target.health;

                        ShowText( textTypeToDisplay , numberFormat , -damage , ce.target.GetHitbox().transform.position );
                    }

                    // A positive health delta is shown as a separate HEALING text, so one event
                    // can produce both a damage and a healing number.
                    if ( ce.summary.target.health > 0 )
                    {
                        ShowText( TextType.HEALING, numberFormat , ce.summary.target.health , ce.target.GetHitbox().transform.position );
                    }
               }).AddTo(this);
        
        //Handle damage numbers being shown whenever she's used a skill
        events.Where(e => e.type == CombatEvent.EventType.SKILL_RESOLVED)
              .Where(ce => ce.target as Player != Game.instance.player)
              .Subscribe(ce => {
                    // Same rules as the attack handler, except that skills compare magical
                    // resistance instead of physical.
                    var textTypeToDisplay = TextType.DAMAGE;

                    if (ce.target.GetCombatData().magicalResistance.Value < 0) 
                    {
                        textTypeToDisplay = TextType.MORE_DAMAGE;
                    }
                    if (ce.target.GetCombatData().magicalResistance.Value > 0) 
                    {
                        textTypeToDisplay = TextType.LESS_DAMAGE;
                    }

                   if (ce.summary.target.defence < 0 || ce.summary.target.health < 0)
                   {
                       int damage = ce.summary.target.defence + ce.summary.target.health;

                       ShowText( textTypeToDisplay , numberFormat , -damage, ce.target.GetHitbox().transform.position );
                   }
                   if (ce.summary.target.health > 0)
                   {
                       ShowText( TextType.HEALING, numberFormat, ce.summary.target.health, ce.target.GetHitbox().transform.position );
                   }
               }).AddTo(this);

        //Handle damage numbers being shown above pet
        Observable.Merge(events.Where(e => e.type == CombatEvent.EventType.ATTACK_RESOLVED), events.Where(e => e.type == CombatEvent.EventType.SKILL_RESOLVED))
              .Where(ce => ce.target as Player == Game.instance.player)
              .Subscribe(ce => {
                   // For the player the sum is not negated, so defence -3 and health -5 display as
                   // "-8" using DAMAGE_TAKEN.
                   if (ce.summary.target.defence < 0 || ce.summary.target.health < 0) 
                   {
                       int damage = ce.summary.target.defence + ce.summary.target.health;

                       ShowText( TextType.DAMAGE_TAKEN , numberFormat , damage, ce.target.GetHitbox().transform.position );
                   }

                   if (ce.summary.target.health > 0) 
                   {
                       ShowText( TextType.HEALING, numberFormat, ce.summary.target.health, ce.target.GetHitbox().transform.position );
                   }
               }).AddTo(this);
    }


    public void ShowText( TextType textType , string text , Vector3 position , float fontScale = 1f ) {
        // A falsy object from the pool means nothing could be supplied, and the call shows
        // nothing.
        GameObject textObj = textPools[(int)textType].Get();
        if ( !textObj ) {
            return;
        }
        textObj.SetActive(true);
        // With horizontalOffset 0 and horizontalVariance 0.5, x lands anywhere in [-0.5, 0.5]. The
        // vertical offset works the same way on y.
        Vector3 offset = new Vector3( settings.horizontalOffset + UnityEngine.Random.Range( -1f , 1f ) * settings.horizontalVariance , settings.verticalOffset + UnityEngine.Random.Range( -1f , 1f ) * settings.verticalVariance , 0);

        textObj.transform.position = position + offset;

        float fontSize = settings.fontSizes[(int)textType] * fontScale;
        TextMeshPro textMeshPro = null;

        // EXP prefabs are driven through ExpText rather than TextMeshPro, so textMeshPro stays
        // null on that path and only the EXP case uses expText.
        if ( textType != TextType.EXP ) {
            textMeshPro = textObj.GetComponent<TextMeshPro>();
            textMeshPro.fontSize = fontSize;
            textMeshPro.text = text;
        }

        switch (textType) {
            case CombatTextSystem.TextType.DAMAGE:
            case CombatTextSystem.TextType.HEALING:
            case CombatTextSystem.TextType.GOLD:
            case CombatTextSystem.TextType.MORE_DAMAGE:
            case CombatTextSystem.TextType.LESS_DAMAGE:
                {
                    // Rises by verticalOffset + scrollHeight over scrollTime, then fades over
                    // fadeTime; the defaults give 1 + 0.2 seconds in all. On completion the
                    // position and alpha are reset so the reused object starts visible.
                    DOTween.Sequence()
                        .Append(textObj.transform.DOMoveY(textObj.transform.position.y + settings.verticalOffset + settings.scrollHeight, settings.scrollTime))
                        .Append(DOTween.To((v) => textMeshPro.alpha = v, 1, 0, settings.fadeTime))
                        .OnComplete(() => {
                            textObj.SetActive(false);
                            textObj.transform.position = Vector3.zero;
                            textMeshPro.alpha = 1f;
                        });

                    break;
                }
            case CombatTextSystem.TextType.DAMAGE_TAKEN:
            case CombatTextSystem.TextType.SYSTEM_MESSAGE:
                {
                    //Adjust starting pos to be over pet's HP bar, which is at .25 on Y axis
                    textObj.transform.position = textObj.transform.position + new Vector3(0, -1.25f, 0);

                    // Sinks rather than rises. At the same time the font pops to 1.05x over 40% of
                    // scrollTime, and the shrink to 0.1x and the fade are each set, through
                    // SetDelay, to begin 40% into scrollTime.
                    DOTween.Sequence()
                        .Append(textObj.transform
                            .DOMoveY(textObj.transform.position.y - (settings.verticalOffset * .5f) - settings.scrollHeight, settings.scrollTime))
                        .Join(textMeshPro.DOFontSize(1.05f * fontSize, settings.scrollTime * .4f).SetEase(Ease.OutCubic))
                        .Join(textMeshPro.DOFontSize(.1f * fontSize, settings.scrollTime * .9f).SetEase(Ease.InCubic).SetDelay(settings.scrollTime * .4f))
                        .Join(DOTween.To((v) => textMeshPro.alpha = v, 1, 0, settings.scrollTime).SetDelay(settings.scrollTime * .4f))
                        .OnComplete(() => {
                            textObj.SetActive(false);
                            textObj.transform.position = Vector3.zero;
                            textMeshPro.alpha = 1f;
                        });
                    break;
                }
            case CombatTextSystem.TextType.EXP:
                {
                    // Size and text are set before Center so the centering uses the final content.
                    ExpText expText = textObj.GetComponent<ExpText>();

                    expText.SetFontSize(fontSize);
                    expText.SetText(text);
                    expText.Center();

                    DOTween.Sequence()
                        .Append(textObj.transform.DOMoveY(textObj.transform.position.y + settings.verticalOffset + settings.scrollHeight, settings.scrollTime))
                        .Append(DOTween.To((v) => expText.SetAlpha(v), 1, 0, settings.fadeTime))
                        .OnComplete(() => {
                            textObj.SetActive(false);
                            textObj.transform.position = Vector3.zero;
                            expText.SetAlpha(1f);
                        });
                    break;
                }
            default:
                break;
        }
    }

    public void ShowText(TextType textType, string format, int amount, Vector3 position, float fontScale = 1f) {
        // Formats the integer into the given format, then delegates to the string overload.
        string text = string.Format(format, amount);
        ShowText(textType, text, position, fontScale);
    }

    public void Reset() {
        // Each pool's OnReset deactivates its objects and reparents them to the container.
        for ( int i = 0 ; i < textPools.Length ; i++ ) {
            textPools[i].Reset();
        }
    }
}
