/*
 * Drives the player character in a Unity scene by reading and writing the shared player data under
 * Game.instance.gameData, and by reacting to events on Game.gameStream. Initialize must run before
 * Start, because Start uses the move-marker transform and renderer array that Initialize fills in.
 * Input methods (Move, Attack, Dash, Fly, Land) set animator parameters. The animation callbacks
 * near the end then set the isAttacking, isDashing and can* flags and publish events, and the
 * subscriptions made in Initialize answer those events by tweening the rigidbody. Update ramps the
 * move speed up or down, and FixedUpdate moves the rigidbody along the facing direction at that
 * speed.
 */
using UnityEngine;
using DG.Tweening;
using UniRx;
using Rewired;

/// <summary>
/// The On...Animation methods at the end set the flags that FixedUpdate and the input methods
/// check. Every public flag here can also be written from outside.
/// </summary>
public class Player : MonoBehaviour, ICombatEntity, ICombatAnimationHandler
{
    [SerializeField]
    private Animator animator;
    /// <summary>
    /// Animator parameter hashes. They are 0 until Initialize fills them with
    /// Animator.StringToHash.
    /// </summary>
    private int idleHash;
    private int isRunningHash;
    /// <summary>
    /// Hashed from "Direction" and written as a float: 1 when facing up, 0 otherwise (see the
    /// facing subscription in Start).
    /// </summary>
    private int isFacingBackHash;
    private int isAttackingHash;
    private int hitHash;
    private int dieHash;
    private int wakeHash;
    private int wantsToMoveHash;
    private int isDashingHash;
    private int flyHash;
    private int landHash;

    /// <summary>
    /// Hit-animation throttle. Once Hit is triggered, canPlayHitAnim stays false until Update has
    /// added up playerOnHitAnim.interval seconds in hitAnimElapsed.
    /// </summary>
    private float hitAnimElapsed = 0;
    private bool canPlayHitAnim = false;

    [SerializeField]
    private GameObject playerContainer;
    [SerializeField]
    private GameObject playerMoveMarker;
    /// <summary>
    /// Marker scales. ShowMoveMarker snaps the sprite to startingMoveMarkerScale, grows it to
    /// desiredMoveMarkerScale, then settles back on cachedMoveMarkerScale. For example, with an
    /// original scale of 1, scaleFrom 0.5 and scaleTo 1.2, it pops 0.5 → 1.2 → 1.
    /// </summary>
    private Transform cachedMoveMarkerTransform;
    private Transform cachedMoveMarkerSpriteTransform;
    private Vector3 cachedMoveMarkerScale;
    private Vector3 startingMoveMarkerScale;
    private Vector3 desiredMoveMarkerScale;
    [SerializeField]
    private SpriteRenderer playerMoveMarkerSprite;

    /// <summary>
    /// Behaviour tree built in InitializePlayerBehaviour, with btState created beside it.
    /// </summary>
    private IBTNode behaviour;
    private BTState btState;

    public CircleCollider2D attackRange;

    public CircleCollider2D hitBox;
    public CircleCollider2D collector;

    public Attack attack;
    
    /// <summary>
    /// renderers holds every child SpriteRenderer, inactive ones included. bodySprites is that set
    /// minus excludeSprites, and it is the set BodyTint tints.
    /// </summary>
    private SpriteRenderer[] renderers;
    [SerializeField]
    private SpriteRenderer[] excludeSprites;
    private SpriteRenderer[] bodySprites;

    /// <summary>
    /// Set by MoveTowards and reset to the current position by StopMove. FixedUpdate steers by
    /// facing, not by this point.
    /// </summary>
    public Vector3 moveTarget;
    private Enemy targetedEnemy;

    public Rigidbody2D rb;
    public CircleCollider2D rbSpace;

    /// <summary>
    /// Set and cleared by the attack and dash animation callbacks. While either is true,
    /// FixedUpdate leaves the rigidbody to the charge or dash tween.
    /// </summary>
    public bool isAttacking;
    public bool isDashing;
    public bool canAttack = true;
    public bool canMove = true;
    public bool canDash = true;

    private bool wantsToMove;

    public BodyTint bodyTint { get; private set; }

    private PlayerData playerData;
    private GameValues.PlayerStats playerStats;

    public CircleCollider2D chargeRange;
    /// <summary>
    /// Direction of the attack lunge. Attack sets it, and the ATTACK_START handler uses it when no
    /// enemy is found in chargeRange.
    /// </summary>
    private Vector3 chargeIntent = Vector3.right;

    /// <summary>
    /// Only defaultMask includes LandBoundary. The water-walking and flying masks both contain
    /// Terrain alone.
    /// </summary>
    private int defaultMask;
    private int waterwalkingMask;
    private int flyingMask;
    private int enemyHitboxMask;

    private int landBoundaryLayer;
    private int playerMoverLayer;
    private int playerMoverFlyingLayer;

    [SerializeField]
    private LineRenderer line;
    [SerializeField]
    private LineRenderer line2;
    [SerializeField]
    private SpriteRenderer lineMarker;

    /// <summary>
    /// Each collection holds at most the one pending 0.25 s timer that clears an animator bool.
    /// Clearing it before a new press cancels the old timer, so the window restarts.
    /// </summary>
    CompositeDisposable sub = new CompositeDisposable();
    CompositeDisposable dashCommands = new CompositeDisposable();

    public bool IsDead { get; private set; }

    public bool IsOnWater;

    /// <summary>
    /// One-slot buffer, so the collision handlers only ever look at the first contact.
    /// </summary>
    private ContactPoint2D[] contacts = new ContactPoint2D[1];
    private CircleCollider2D[] targetColliders = new CircleCollider2D[32];
    private int targetCollidersCount = 0;

    private bool isMoveMarkerShown = false;

    private Transform cachedTransform;

    #region Initialization
    /// <summary>
    /// Sets up layers, animator hashes, the behaviour tree and every event subscription. Call it
    /// once before Start.
    /// </summary>
    public void Initialize()
    {
        defaultMask = LayerMask.GetMask(new string[] {
            "Terrain",
            "LandBoundary"
        });
        waterwalkingMask = LayerMask.GetMask(new string[]
        {
            "Terrain"
        });
        flyingMask = LayerMask.GetMask(new string[]
        {
            "Terrain"
        });
        enemyHitboxMask = LayerMask.GetMask(new string[]
        {
            "EnemyHitBox"
        });
        landBoundaryLayer = LayerMask.NameToLayer("LandBoundary");
        playerMoverLayer = LayerMask.NameToLayer("PlayerMover");
        playerMoverFlyingLayer = LayerMask.NameToLayer("PlayerMoverFlying");

        cachedTransform = transform;

        // Properties come first because bodyTint and playerData must exist before the
        // subscriptions below use them. SubscribeWithState receives bodyTint as it is at the time
        // of subscribing.
        InitializePlayerProperties();
        InitializePlayerBehaviour();

        var stream = Game.gameStream;
        var combatStream = stream.EventsOfType<CombatEvent>();
        
        idleHash = Animator.StringToHash("Idle");
        isRunningHash = Animator.StringToHash("IsRunning");
        isFacingBackHash = Animator.StringToHash("Direction");
        isAttackingHash = Animator.StringToHash("IsAttacking");
        hitHash = Animator.StringToHash("Hit");
        dieHash = Animator.StringToHash("Die");
        wakeHash = Animator.StringToHash("Wake");
        wantsToMoveHash = Animator.StringToHash("WantsToMove");
        isDashingHash = Animator.StringToHash("IsDashing");
        flyHash = Animator.StringToHash("Fly");
        landHash = Animator.StringToHash("Land");

        // Keeping the body awake keeps it in the simulation while it stands still, so contact
        // callbacks keep arriving.
        rb.sleepMode = RigidbodySleepMode2D.NeverSleep;

        canPlayHitAnim = !isDashing;
        // Plays Hit only for resolved attacks or skills that target this player while it is alive.
        // The summary must show the target's defence or health below zero, for example defence -3.
        // canPlayHitAnim then blocks further hits until the interval passes.
        combatStream.Where(e => e.type == CombatEvent.EventType.ATTACK_RESOLVED || e.type == CombatEvent.EventType.SKILL_RESOLVED).Where(
            e => !Game.instance.player.IsDead).Subscribe(e =>
            {
                if (e.target is Player && (Player)e.target == this)
                {
                    if (canPlayHitAnim
                        && (e.summary.target.defence < 0 || e.summary.target.health < 0))
                    {
                        animator.SetTrigger(hitHash);
                        hitAnimElapsed = 0.0f;
                        canPlayHitAnim = false;
                    }
                }
            }
        ).AddTo(this);

        var combatAnimStream = stream.EventsOfType<CombatAnimationEvent>();
        // Attack lunge. By default it moves chargeDistance along chargeIntent. If an enemy hitbox
        // lies inside chargeRange, it aims at the first such enemy and shortens the lunge so the
        // circles just meet. For example, an enemy 3 units away with hitbox radius 0.5 and a
        // player hitbox of 0.4 gives 3 - 0.5 - 0.4 = 2.1. Overlapping circles clamp to 0.
        combatAnimStream.Where(e => e.type == CombatAnimationEvent.EventType.ATTACK_START).Subscribe(e =>
        {
            var intent = chargeIntent;
            float range = Game.instance.staticGameData.values.playerStats.chargeDistance;
            var hitBox = this.hitBox;
            
            var colliders = Physics2D.OverlapCircleAll(chargeRange.transform.position, chargeRange.radius, enemyHitboxMask);
            foreach (var collider in colliders)
            {
                var enemy = collider.GetComponentInParent<Enemy>();
                if (enemy)
                {
                    var circleRadius = enemy.GetHitbox() as CircleCollider2D;
                    var vec = enemy.data.worldmap.position.Value - playerData.worldmap.position.Value;
                    intent = vec.normalized;
                    range = Mathf.Max(0, vec.magnitude - circleRadius.radius - hitBox.radius);
                    break;
                }
            }

            // Turning to the lunge direction makes the facing subscription in Start flip the
            // sprite toward the target.
            playerData.worldmap.facing.Value = intent;

            // Kills any running tween on the body so a new lunge or dash does not fight the
            // previous one. The tween runs in fixed update to stay in step with physics.
            rb.DOKill();

            rb.DOMove((Vector2)(cachedTransform.position + intent * range), 0.2f)
                .SetEase(Ease.OutQuad).SetUpdate(UpdateType.Fixed);
        });

        var playerActionStream = stream.EventsOfType<PlayerAction>();
        playerActionStream.Where(a => a.type == PlayerAction.ActionType.DASH).Subscribe(a =>
        {
            Dash();
        });
        

        // Dash direction comes from the input axis. A zero axis falls back to the current facing,
        // so a dash with no input goes straight ahead. The tween is 0.4 s over dashDistance.
        combatAnimStream.Where(e => e.type == CombatAnimationEvent.EventType.DASH_START).Subscribe(e =>
        {
            var direction = Game.instance.input.GetAxis();
            direction = direction.normalized;
            if (direction.x == 0.0f && direction.y == 0.0f)
            {
                direction = playerData.worldmap.facing.Value;
            }
            UpdateFacing(direction);
            var range = Game.instance.staticGameData.values.playerStats.dashDistance;

            rb.DOKill();

            rb.DOMove((Vector2)(cachedTransform.position + direction * range), 0.4f)
                .SetEase(Ease.OutQuad).SetUpdate(UpdateType.Fixed);
        });

        // Flying can only be toggled once unlocked, outside combat and scene transitions, with no
        // take-off or landing in progress, and only in an Overworld scene.
        var toggleFlying = playerActionStream.Where(
                a => a.type == PlayerAction.ActionType.TOGGLE_FLYING
            ).Where(
                e => Game.instance.IsUnlocked(Unlockables.Flying)
                    && !Game.instance.gameData.player.combat.isInCombat.Value
                    && !Game.instance.sceneManager.IsInTransition
                    && !Game.instance.gameData.player.worldmap.isLanding.Value
                    && !Game.instance.gameData.player.worldmap.isTakingOff.Value
                    && Game.instance.sceneManager.currentScene.type == SceneType.Overworld
            );
        
        toggleFlying.Subscribe(a =>
        {
            // Clearing both triggers first stops a leftover trigger from firing after the opposite
            // one.
            animator.ResetTrigger(flyHash);
            animator.ResetTrigger(landHash);

            if (Game.instance.gameData.player.worldmap.isFlying.Value)
            {
                Land();
            }
            else
            {
                Fly();
            }
        });

        playerMoveMarkerSprite.sortingLayerName = SortingLayerNames.WorldAssets;
        playerMoveMarkerSprite.sortingOrder = SortingLayerOrder.MoveMarker;
        playerMoveMarkerSprite.SetAlpha(0.0f);

        // Low-health pulse. With dyingThreshold 0.25 and hp 100, the pulse starts when
        // currentHealth falls below 25 and stops at 25 or above.
        Game.instance.gameData.player.combat.currentHealth.SubscribeWithState<int, BodyTint>(bodyTint, (v, tint) =>
        {
            if (v < Game.instance.staticGameData.values.visuals.playDyingAnim.dyingThreshold * Game.instance.gameData.player.combat.hp.Value)
            {
                tint.Pulse(TintType.LowHealth, Game.instance.staticGameData.values.visuals.playDyingAnim.pulseDuration);
            }
            else
            {
                tint.StopPulse();
            }
        });

        var sceneStream = stream.EventsOfType<SceneEvent>();
        // On entering a scene, a player that is flying, taking off or landing is forced back onto
        // the ground. This means idle animation, ground layer, hitbox and collector on, and
        // walking speed. isLanding goes true and then false inside this handler, so its
        // subscribers see both changes.
        sceneStream.Where(e => e.type == SceneEvent.EventType.Entered).Subscribe(e =>
        {
            var data = Game.instance.gameData.player.worldmap;
            if (data.isFlying.Value || data.isTakingOff.Value || data.isLanding.Value)
            {
                animator.ResetTrigger(flyHash);
                animator.ResetTrigger(landHash);
                data.isTakingOff.Value = false;
                data.isLanding.Value = true;
                data.isFlying.Value = false;
                animator.Play(idleHash, -1, 0.0f);
                gameObject.layer = playerMoverLayer;
                hitBox.gameObject.SetActive(true);
                collector.gameObject.SetActive(true);

                data.maxMoveSpeed.baseValue = Game.instance.staticGameData.values.playerStats.moveSpeed;
                data.isLanding.Value = false;
            }
        });
    }

    private void InitializePlayerProperties()
    {
        // The true argument includes inactive children. The array is passed by ref so the material
        // update can act on it in place.
        renderers = playerContainer.GetComponentsInChildren<SpriteRenderer>(true);
        Formula.UpdateRendererMaterial(ref renderers);
        // The size assumes that each excludeSprites entry is one of the renderers found here and
        // appears once. The loop copies every renderer that matches none of them.
        bodySprites = new SpriteRenderer[renderers.Length - excludeSprites.Length];
        int bodySpritesIndex = 0;
        for (int i = 0; i < renderers.Length; ++i)
        {
            bool contains = false;
            for (int j = 0; j < excludeSprites.Length; ++j)
            {
                if (renderers[i] == excludeSprites[j])
                {
                    contains = true;
                    break;
                }
            }
            if (!contains)
            {
                bodySprites[bodySpritesIndex] = renderers[i];
                ++bodySpritesIndex;
            }
        }
        bodyTint = new BodyTint(ref bodySprites);

        playerData = Game.instance.gameData.player;
        playerStats = Game.instance.staticGameData.values.playerStats;
        
        // maxMana is baseMana plus level / levelToMana, capped at maxMana. For example, level 10
        // with levelToMana 5 and baseMana 3 gives 5.
        Game.instance.gameData.player.progression.level.Subscribe(v =>
        {
            playerData.combat.maxMana.Value = Mathf.Min(playerStats.baseMana + Mathf.Max(0, v / playerStats.levelToMana), playerStats.maxMana);
        });
        // Every level change recomputes base hp, attack and magic, then refills current health and
        // mana to their maximums. The level-up path in Start relies on this.
        playerData.progression.level.Subscribe(level =>
        {
            #region Stats

            playerData.combat.hp.baseValue = Formula.GetStatValue(
                playerStats.baseHealth,
                playerStats.healthMultiplierPerLevel,
                level
            );
            playerData.combat.attack.baseValue = Formula.GetStatValue(
                playerStats.baseAttack,
                playerStats.attackMultiplierPerLevel,
                level
            );
            playerData.combat.magic.baseValue = Formula.GetStatValue(
                playerStats.baseMagic,
                playerStats.magicMultiplierPerLevel,
                level
            );
            playerData.combat.currentHealth.Value = playerData.combat.hp.Value;
            playerData.combat.currentMana.Value = Game.instance.gameData.player.combat.maxMana.Value;
            #endregion
        });

        // Sets the size while keeping the horizontal sign that the facing code uses for flipping.
        // For example, v = 1.5 with a negative x scale tweens to (-1.5, 1.5, 1.5). DOKill stops an
        // earlier size tween from overriding this one.
        playerData.worldmap.size.Subscribe(v => {
            playerContainer.transform.DOKill();
            playerContainer.transform.DOScale(new Vector3(playerContainer.transform.localScale.x > 0.0f ? v : -v, v, v), 0.25f);
        });

        // Each change to unlocks re-evaluates the flag. While WaterWalking is unlocked, the
        // PlayerMover layer ignores LandBoundary colliders; otherwise the collision is restored.
        Game.instance.gameData.player.meta.unlocks.Subscribe(v =>
        {
            var waterWalking = Game.instance.IsUnlocked(Unlockables.WaterWalking);
            Physics2D.IgnoreLayerCollision(playerMoverLayer, landBoundaryLayer, waterWalking);
        });

        playerData.worldmap.maxMoveSpeed.baseValue = Game.instance.staticGameData.values.playerStats.moveSpeed;
        cachedMoveMarkerTransform = playerMoveMarker.transform;
        cachedMoveMarkerSpriteTransform = playerMoveMarkerSprite.transform;
        cachedMoveMarkerScale = cachedMoveMarkerSpriteTransform.localScale;
        // desired and starting scales are derived once from the sprite's original scale; see the
        // field comments.
        desiredMoveMarkerScale = cachedMoveMarkerScale * Game.instance.staticGameData.values.visuals.moveMarkerScaleTo;
        startingMoveMarkerScale = cachedMoveMarkerScale * Game.instance.staticGameData.values.visuals.moveMarkerScaleFrom;
    }
    private void InitializePlayerBehaviour()
    {
        // On pause, movement stops with speed zeroed rather than decelerating. The marker is
        // hidden without animation and the attack and run animations are cleared.
        Game.instance.gameData.system.IsPaused.Subscribe(v =>
        {
            if (v)
            {
                StopMove();
                Game.instance.gameData.player.worldmap.isMoving.Value = false;
                Game.instance.gameData.player.worldmap.currentMoveSpeed.baseValue = 0.0f;
                ShowMoveMarker(show:false, animate:false);
                animator.SetBool(isAttackingHash, false);
                animator.SetBool(isRunningHash, false);
            }
        });

        BTBuilder builder = new BTBuilder();
        bool sensedEnemy = false;
        // Root sequence of the tree: bail out if paused, sense enemies, pick one combat branch in
        // the selector, then a final chase step toward a target out of range.
        behaviour = builder
            .Sequence()
                .Invert().Condition("Paused", (BTState state) => {
                    // Wrapped in Invert, so the tree goes on only while the game is not paused.
                    return Game.instance.IsPaused;
                }).End()
                .Do("SenseEnemy", state => {
                    // sensedEnemy is a local captured by every node below. It is recomputed here
                    // once per tick, before any branch reads it.
                    sensedEnemy = attackRange.IsTouchingLayers(enemyHitboxMask);
                    return BTStatus.Success;
                })
                .Selector()
                    .Sequence()
                        .Selector()
                            .Condition("WantsToMove", state => {
                                // First branch: the player wants to move (set by MoveTowards
                                // during an attack) or no enemy is in attackRange. Then the attack
                                // animation is turned off.
                                return wantsToMove;
                            }).Invert()
                            .Condition("HasSensedEnemy", (BTState state) => {
                                return sensedEnemy;
                            }).End()
                        .End()
                        .Do("StopAttack", state => {
                            animator.SetBool(isAttackingHash, false);
                            return BTStatus.Success;
                        })
                    .End()
                    .Sequence()
                        .Condition("HasTarget", (BTState state) => {
                            // Second branch: a target is selected and attackRange touches its
                            // hitbox. Then stop moving and attack.
                            return targetedEnemy != null;
                        })
                        .Condition("TargetInRange", (BTState state) => {
                            return attackRange.IsTouching(targetedEnemy.GetHitbox());
                        })
                        .Do("Attack", state => {
                            // Stops the player held in Game.instance.player, which is not
                            // necessarily this component.
                            Game.instance.player.StopMove();
                            animator.SetBool(isAttackingHash, true);
                            return BTStatus.Success;
                        })
                    .End()
                    .Sequence()
                        .Condition("HasTarget", (BTState state) => {
                            // Third branch: a target is selected but out of range. Then move
                            // toward its current position.
                            return targetedEnemy != null;
                        })
                        .Invert().Condition("TargetInRange", (BTState state) => {
                            return attackRange.IsTouching(targetedEnemy.GetHitbox());
                        })
                        .End()
                        .Do("Chase", state => {
                            MoveTowards(targetedEnemy.GetPosition());
                            return BTStatus.Success;
                        })
                    .End()
                    .Sequence()
                        .Invert().Condition("IsMoving", state => {
                            // Fourth branch: standing still and bodily touching any enemy hitbox.
                            // Then attack, even with no target selected.
                            return Game.instance.gameData.player.worldmap.isMoving.Value;
                        }).End()
                        .Condition("HasTouchedEnemy", state => {
                            return hitBox.IsTouchingLayers(enemyHitboxMask);
                        })
                        .Do("Attack", state => {
                            Game.instance.player.StopMove();
                            animator.SetBool(isAttackingHash, true);
                            return BTStatus.Success;
                        })
                    .End()
                .End()
                .Sequence()
                    .Invert().Condition("HasSensedEnemy", (BTState state) => {
                        // Final step: no enemy sensed but a target exists, so keep chasing it.
                        return sensedEnemy;
                    }).End()
                    .Condition("HasTarget", (BTState state) => {
                        return targetedEnemy != null;
                    })
                    .Do("Chase", state => {
                        MoveTowards(targetedEnemy.GetPosition());
                        return BTStatus.Success;
                    })
                .End()
            .End()
            .Build();

        btState = new BTState();
    }
    #endregion

    #region Lifecycle
    /// <summary>
    /// Uses cachedMoveMarkerTransform and renderers, both set in Initialize.
    /// </summary>
    void Start()
    {
        // Continuous detection keeps the fast dash and lunge tweens from passing through thin
        // colliders.
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        var stream = Game.gameStream;

        var data = Game.instance.gameData.player.worldmap;
        cachedMoveMarkerTransform.position = data.position.Value;
        data.position.Subscribe(v => {
            // Sorting order is derived from y so the player draws in depth order with other world
            // sprites.
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i].sortingOrder = Formula.GetSortingOrder(v.y);
            }
        });

        // Remembers the last horizontal side, so a purely vertical facing (x == 0) keeps the
        // previous flip. Facing right makes the x scale positive and left makes it negative, and
        // facing up (y > 0) then inverts it. For example, (-0.7, 0.7) goes left to negative, then
        // up to positive.
        bool wasFacingRight = false;
        data.facing.Subscribe(facing =>
        {
            var isBack = facing.y > 0;
            animator.SetFloat(isFacingBackHash, isBack ? 1 : 0);

            bool isFacingRight = facing.x == 0.0f ? wasFacingRight : (facing.x > 0);

            var newPlayerContainerScale = playerContainer.transform.localScale;
            if (isFacingRight)
            {
                if (newPlayerContainerScale.x < 0)
                {
                    newPlayerContainerScale.x *= -1;
                }
            }
            else
            {
                if (newPlayerContainerScale.x > 0)
                {
                    newPlayerContainerScale.x *= -1;
                }
            }
            if (isBack)
            {
                newPlayerContainerScale.x *= -1;
            }
            playerContainer.transform.localScale = newPlayerContainerScale;

            wasFacingRight = isFacingRight;
        });

        data.isMoving.Subscribe(v => {
            animator.SetBool(isRunningHash, v);
        });
        
        var playerData = Game.instance.gameData.player;
        var progression = playerData.progression;
        // Level-up check on every xp change. At levelCap, xp keeps growing with no level-up.
        progression.xp.Subscribe(v =>
        {
            if (IsDead)
            {
                return;
            }

            // The NakedCat modifier switches which formula gives the xp needed for the next level.
            int currentLevel = progression.level.Value;
            int nextLevelXp = (
                MewGameManager.Instance.IsModifierActive(MewGameModifiers.NakedCat)
                ? Formula.MewExpToNextLevel(currentLevel)
                : Formula.ExpToNextLevel(currentLevel)
            );
            if (v >= nextLevelXp
                && currentLevel < Game.instance.staticGameData.values.playerStats.levelCap)
            {
                // Old stats are read before the level increment because the level subscription in
                // InitializePlayerProperties overwrites these base values as soon as the level
                // changes.
                int oldHealth = playerData.combat.hp.baseValue;
                int oldAttack = playerData.combat.attack.baseValue;
                int oldMagic = playerData.combat.magic.baseValue;
                progression.level.Value += 1;
                int newLevel = progression.level.Value;

                GameValues.PlayerStats playerStats = Game.instance.staticGameData.values.playerStats;
                int newHealth = Formula.GetStatValue(
                    playerStats.baseHealth,
                    playerStats.healthMultiplierPerLevel,
                    newLevel
                );
                int newAttack = Formula.GetStatValue(
                    playerStats.baseAttack,
                    playerStats.attackMultiplierPerLevel,
                    newLevel
                );
                int newMagic = Formula.GetStatValue(
                    playerStats.baseMagic,
                    playerStats.magicMultiplierPerLevel,
                    newLevel
                );

                playerData.combat.hp.baseValue = newHealth;
                playerData.combat.currentHealth.Value = playerData.combat.hp.Value;
                playerData.combat.attack.baseValue = newAttack;
                playerData.combat.magic.baseValue = newMagic;
                
                Game.gameStream.Publish(new PlayerEvent
                {
                    type = PlayerEvent.EventType.LEVELED_UP,
                    levelUpInfo = new PlayerEvent.LevelUpInfo
                    {
						newLevel = newLevel,
						oldHealth = oldHealth,
						oldAttack = oldAttack,
						oldMagic = oldMagic,
						newHealth = newHealth,
						newAttack = newAttack,
						newMagic = newMagic
					}
                });

                // Keeps the surplus. For example, 130 xp against 100 needed leaves 30. Writing a
                // different value to xp notifies this subscription again, so a large surplus can
                // cause further level-ups in turn.
                progression.xp.Value = v - nextLevelXp;
                Game.gameStream.Publish(new SaveEvent { type = SaveEvent.EventType.LEVELED_UP });
            }
        });

        var playerActionStream = stream.EventsOfType<PlayerAction>();
        // The sound plays only when the target changes. The old target is unmarked before the new
        // one is marked, so at most one enemy is marked at a time.
        playerActionStream.Where(a => a.type == PlayerAction.ActionType.TARGET_ENEMY).Subscribe(a =>
        {
            if (targetedEnemy != a.enemy)
            {
                Game.instance.audioManager.PlayEffect(SoundEffect.TargetEnemy);
            }

            if (targetedEnemy == null)
            {
                targetedEnemy = a.enemy;
                targetedEnemy.SetTargeted(true);
            }
            else if (targetedEnemy != a.enemy) {
                targetedEnemy.SetTargeted(false);
                targetedEnemy = a.enemy;
                targetedEnemy.SetTargeted(true);
            }
        });

        var enemyStream = stream.EventsOfType<EnemyEvent>();
        // Drops the target when that enemy dies or is deactivated.
        enemyStream.Where(e => (e.type == EnemyEvent.EventType.DIE || e.type == EnemyEvent.EventType.DIED || e.type == EnemyEvent.EventType.DEACTIVATED) && e.enemy == targetedEnemy).Subscribe(e =>
        {
            Untarget();
        });

        playerMoveMarker.SetActive(false);
    }

    /// <summary>
    /// Moves the body along facing at currentMoveSpeed. Because Update ramps the speed down after
    /// isMoving turns false, the player coasts to a stop instead of halting.
    /// </summary>
    void FixedUpdate()
    {
        if (IsDead || Game.instance.IsPaused)
        {
            return;
        }

        var data = Game.instance.gameData.player.worldmap;
        var moveSpeed = data.currentMoveSpeed.Value;
        var facing = data.facing.Value;
        var isMoving = data.isMoving.Value;
        
        if(canMove && !isAttacking && !isDashing)
        {
            // Because facing is normalised, each step is moveSpeed * fixedDeltaTime; for example,
            // speed 4 with a 0.02 s step moves 0.08 units.
            rb.MovePosition(Vector3.MoveTowards(rb.position, rb.position + new Vector2(facing.x, facing.y) * moveSpeed, moveSpeed * Time.fixedDeltaTime));
        }
    }

    private bool isAnimationPaused = false;

    void Update()
    {
        var deltaTime = Time.deltaTime;

        // Animation freezes either through SetAnimation or through the global animation-pause
        // flag.
        animator.speed = (isAnimationPaused || Game.instance.gameData.system.IsAnimationPaused.Value) ? 0 : 1;

        if (Game.instance.gameData.system.IsPaused.Value)
        {
            StopMove();
            ShowMoveMarker(false, false);
            Game.instance.gameData.player.worldmap.currentMoveSpeed.baseValue = 0.0f;
        }

        // Copies the transform into the shared position each frame. GetPosition, the sorting-order
        // subscription and other readers of the data see this value.
        Game.instance.gameData.player.worldmap.position.Value = cachedTransform.position;

        var acceleration = Game.instance.gameData.player.worldmap.acceleration.Value;
        var deceleration = Game.instance.gameData.player.worldmap.deceleration.Value;
        var currentMoveSpeed = Game.instance.gameData.player.worldmap.currentMoveSpeed.Value;
        var maxMoveSpeed = Game.instance.gameData.player.worldmap.maxMoveSpeed.Value;
        // Linear speed ramp, clamped to [0, maxMoveSpeed]. For example, speed 2, acceleration 10
        // and dt 0.1 give 3.
        if (Game.instance.gameData.player.worldmap.isMoving.Value)
        {
            currentMoveSpeed = Mathf.Clamp(currentMoveSpeed + acceleration * deltaTime, 0, maxMoveSpeed);
        }
        else
        {
            currentMoveSpeed = Mathf.Clamp(currentMoveSpeed - deceleration * deltaTime, 0, maxMoveSpeed);
        }
        Game.instance.gameData.player.worldmap.currentMoveSpeed.baseValue = currentMoveSpeed;

        if (!canPlayHitAnim)
        {
            hitAnimElapsed += deltaTime;
            if (hitAnimElapsed >= Game.instance.staticGameData.values.visuals.playerOnHitAnim.interval)
            {
                hitAnimElapsed = 0.0f;
                canPlayHitAnim = true;
            }
        }
    }
    #endregion

    #region Actions
    /// <summary>
    /// When untarget is true, the current target is dropped first. The marker always jumps to pos.
    /// During an attack with wantsToMove set, movement does not start. Instead the flag is raised
    /// and WantsToMove is triggered, which lets the tree's first branch end the attack.
    /// </summary>
    public void MoveTowards(Vector3 pos, bool untarget = false, bool wantsToMove = false)
    {
        if (!canMove)
        {
            return;
        }

        if (untarget)
        {
            Untarget();
        }

        moveTarget = pos;
        cachedMoveMarkerTransform.position = pos;

        if (isAttacking && wantsToMove)
        {
            this.wantsToMove = true;
            animator.SetTrigger(wantsToMoveHash);
        }
        else
        {
            Game.instance.gameData.player.worldmap.isMoving.Value = true;
        }
    }

    /// <summary>
    /// Only clears isMoving. currentMoveSpeed is left to decelerate in Update, so the body glides a
    /// little further.
    /// </summary>
    public void StopMove()
    {
        moveTarget = cachedTransform.position;
        Game.instance.gameData.player.worldmap.isMoving.Value = false;
    }
    #endregion
    

    #region Combat
    public CombatData GetCombatData()
    {
        return Game.instance.gameData.player.combat;
    }

    public void Win()
    {
    }

    /// <summary>
    /// IsDead gates FixedUpdate and xp gains, and makes OnDeathAnimationEnd publish DIED rather
    /// than SLEEP_ANIM_END.
    /// </summary>
    public void Lose()
    {
        IsDead = true;
        animator.SetTrigger(dieHash);
    }

    public Collider2D GetHitbox()
    {
        return hitBox;
    }

    public Attack GetAttack()
    {
        return attack;
    }

    public Vector3 GetPosition()
    {
        return Game.instance.gameData.player.worldmap.position.Value;
    }
    #endregion

    #region Collision Events
    /// <summary>
    /// Stops movement only when the first contact's normal is within 45 degrees of the relative
    /// velocity. Contacts at wider angles leave movement running.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        var contactCount = Physics2D.GetContacts(collision.otherCollider, contacts);
        if (Vector2.Angle(collision.relativeVelocity, contacts[0].normal) < 45.0f) {
            StopMove();
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        var contactCount = Physics2D.GetContacts(collision.otherCollider, contacts);
        if (Vector2.Angle(collision.relativeVelocity, contacts[0].normal) < 45.0f) {
            StopMove();
        }
    }
    #endregion

    #region Event Handler
    /// <summary>
    /// The marker sprite is disabled entirely while an enemy is targeted and is visible only when
    /// show is true with no target. animate plays the three-step scale pop from the field comments.
    /// </summary>
    public void ShowMoveMarker(bool show, bool animate = true)
    {
        playerMoveMarkerSprite.enabled = (targetedEnemy == null);

        var alpha = (show && targetedEnemy == null) ? 1.0f : 0.0f;
        playerMoveMarkerSprite.SetAlpha(alpha);

        if (animate)
        {
            var sequence = DOTween.Sequence();
            sequence
                .AppendCallback(() =>
                {
                    cachedMoveMarkerSpriteTransform.localScale = startingMoveMarkerScale;
                })
                .Append(cachedMoveMarkerSpriteTransform.DOScale(desiredMoveMarkerScale, 0.175f).SetEase(Ease.OutBack))
                .Append(cachedMoveMarkerSpriteTransform.DOScale(cachedMoveMarkerScale, 0.075f).SetEase(Ease.Linear));
        }

        isMoveMarkerShown = show;
    }

    /// <summary>
    /// Returns the player to lastCheckpoint. It untargets, resets facing and animator state, moves,
    /// refills health, defence and mana, then plays the wake animation.
    /// </summary>
    public void Respawn()
    {
        var playerData = Game.instance.gameData.player;
        var worldmapData = playerData.worldmap;

        Game.instance.ResetFeatureControl(FeatureControls.Triggers);

        Untarget();

        worldmapData.facing.Value = Vector3.right;

        animator.SetBool(isRunningHash, false);
        animator.SetBool(isAttackingHash, false);
        animator.SetBool(isDashingHash, false);
        animator.ResetTrigger(dieHash);
        animator.ResetTrigger(wakeHash);
        animator.ResetTrigger(hitHash);
        animator.ResetTrigger(flyHash);
        animator.ResetTrigger(landHash);

        worldmapData.position.Value = worldmapData.lastCheckpoint.Value;

        var stream = Game.gameStream;
        // Waits for one trigger ENTER or 0.25 s, whichever comes first. The completion callback
        // then publishes EXIT in both cases. The subscription is made before TeleportTo so an
        // ENTER raised by the move is caught.
        stream.EventsOfType<WorldMapTriggerEvent>().Where(e => { return e.type == WorldMapTriggerEvent.EventType.ENTER; }).Take(1).Take(System.TimeSpan.FromSeconds(0.25)).Subscribe(e =>
        {
        }, () =>
        {
            Game.gameStream.Publish(new WorldMapTriggerEvent
            {
                type = WorldMapTriggerEvent.EventType.EXIT
            });
        });

        TeleportTo(worldmapData.position.Value);
        
        playerData.combat.currentDefence.Value = playerData.combat.defence.Value;
        playerData.combat.currentHealth.Value = playerData.combat.hp.Value;
        playerData.combat.currentMana.Value = Game.instance.gameData.player.combat.maxMana.Value;
        bodyTint.Reset();

        Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.RESPAWNED });

        // IsDead is cleared last, and the wake animation's callbacks keep input locked until it
        // ends.
        IsDead = false;
        animator.Play(wakeHash, -1, 0.0f);
    }
    #endregion

    #region External
    /// <summary>
    /// Plays the death animation without setting IsDead, so its end publishes SLEEP_ANIM_END.
    /// </summary>
    public void Sleep()
    {
        animator.SetTrigger(dieHash);
    }

    public void Wake()
    {
        animator.SetTrigger(wakeHash);
    }

    /// <summary>
    /// A zero dir stops movement. During an attack movement is forced off, and during a dash facing
    /// stays fixed.
    /// </summary>
    public void Move(Vector3 dir)
    {
        if (!canMove || Game.instance.sceneManager.IsInTransition)
        {
            return;
        }

        if (isAttacking)
        {
            playerData.worldmap.isMoving.Value = false;
            return;
        }

        var isMoving = !(dir.x == 0.0f && dir.y == 0.0f);
        playerData.worldmap.isMoving.Value = isMoving;

        if (isMoving && !isDashing)
        {
            UpdateFacing(dir);
        }
    }

    /// <summary>
    /// A non-zero dir sets the lunge direction; otherwise the current facing is used. IsAttacking
    /// stays set for 0.25 s, and each new call restarts that window.
    /// </summary>
    public void Attack(Vector3 dir)
    {
        if (!canAttack || Game.instance.sceneManager.IsInTransition)
        {
            return;
        }

        if (dir.x != 0.0f || dir.y != 0.0f)
        {
            chargeIntent = dir;
        }
        else
        {
            chargeIntent = playerData.worldmap.facing.Value;
        }

        sub.Clear();
        animator.SetBool(isAttackingHash, true);
        
        Observable.Timer(System.TimeSpan.FromSeconds(0.25)).Subscribe(_ =>
        {
            animator.SetBool(isAttackingHash, false);
        }).AddTo(sub);
    }

    /// <summary>
    /// Cancels the attack bool and holds IsDashing for 0.25 s. The dash movement itself comes from
    /// the DASH_START handler.
    /// </summary>
    public void Dash()
    {
        if (!canDash || Game.instance.sceneManager.IsInTransition)
        {
            return;
        }

        dashCommands.Clear();
        animator.SetBool(isAttackingHash, false);
        animator.SetBool(isDashingHash, true);

        Observable.Timer(System.TimeSpan.FromSeconds(0.25)).Subscribe(_ =>
        {
            animator.SetBool(isDashingHash, false);
        }).AddTo(dashCommands);
    }

    /// <summary>
    /// Triggers take-off and raises top speed to flyingMoveSpeed. isFlying turns true only in
    /// OnTakeOffAnimationExit.
    /// </summary>
    public void Fly()
    {
        if (Game.instance.sceneManager.IsInTransition)
        {
            return;
        }

        if (!Game.instance.gameData.player.worldmap.isFlying.Value)
        {
            animator.SetTrigger(flyHash);
            Game.instance.gameData.player.worldmap.maxMoveSpeed.baseValue = Game.instance.staticGameData.values.playerStats.flyingMoveSpeed;
        }
    }

    /// <summary>
    /// Does nothing unless already flying, so a landing during take-off is ignored.
    /// </summary>
    public void Land()
    {
        if (Game.instance.gameData.player.worldmap.isFlying.Value)
        {
            animator.SetTrigger(landHash);
            Game.instance.gameData.player.worldmap.maxMoveSpeed.baseValue = Game.instance.staticGameData.values.playerStats.moveSpeed;
        }
    }

    private void UpdateFacing(Vector3 dir)
    {
        // Normalising a zero vector yields zero, so callers pass a non-zero dir.
        playerData.worldmap.facing.Value = dir.normalized;
    }

    /// <summary>
    /// Shows the first frame of the wake animation and freezes it through Update's animator.speed
    /// until PlayAnimation is called.
    /// </summary>
    public void SetAnimation()
    {
        animator.Play(wakeHash, -1, 0.0f);
        isAnimationPaused = true;
    }
    public void PlayAnimation() { isAnimationPaused = false; }

    /// <summary>
    /// Rigidbody, transform and shared position are all set together, so no later step copies an
    /// old position back.
    /// </summary>
    public void TeleportTo(Vector3 pos)
    {
        rb.position = pos;
        transform.position = pos;
        Game.instance.gameData.player.worldmap.position.Value = pos;
        Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.TELEPORTED });
    }
    #endregion

    #region Util
    private void Untarget()
    {
        if (targetedEnemy != null)
        {
            targetedEnemy.SetTargeted(false);
            targetedEnemy = null;
        }
    }

    /// <summary>
    /// Parks the body far off-screen and disables the marker. Show re-enables only the marker.
    /// </summary>
    public void Hide()
    {
        playerMoveMarkerSprite.gameObject.SetActive(false);
        rb.position = new Vector2(-1000, 0);
    }

    public void Show()
    {
        playerMoveMarkerSprite.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns the player to a grounded, living, controllable state. It clears flight flags,
    /// restores layers and colliders, resets animator parameters and faces right.
    /// </summary>
    public void Reset()
    {
        bodyTint.Reset();
        Game.instance.gameData.player.worldmap.maxMoveSpeed.baseValue = Game.instance.staticGameData.values.playerStats.moveSpeed;
        Game.instance.gameData.player.worldmap.isFlying.Value = false;
        Game.instance.gameData.player.worldmap.isLanding.Value = false;
        Game.instance.gameData.player.worldmap.isMoving.Value = false;
        Game.instance.gameData.player.worldmap.isTakingOff.Value = false;
        gameObject.layer = playerMoverLayer;
        hitBox.gameObject.SetActive(true);
        collector.gameObject.SetActive(true);

        Game.instance.ResetFeatureControl(FeatureControls.Triggers);

        Untarget();

        animator.SetBool(isRunningHash, false);
        animator.SetBool(isAttackingHash, false);
        animator.SetBool(isDashingHash, false);
        animator.ResetTrigger(dieHash);
        animator.ResetTrigger(wakeHash);
        animator.ResetTrigger(hitHash);
        animator.ResetTrigger(flyHash);
        animator.ResetTrigger(landHash);
        animator.Play(idleHash, -1, 0.0f);

        UpdateFacing(Vector3.right);

        IsDead = false;
        canMove = true;
        canAttack = true;
        canDash = true;
    }
    #endregion

    #region Callbacks

    public void OnAttackAnimationStart()
    {
        // From here until OnAttackAnimationEnd, FixedUpdate stops moving the body. ATTACK_START
        // starts the lunge tween in Initialize.
        isAttacking = true;

        Game.gameStream.Publish(new CombatAnimationEvent { type = CombatAnimationEvent.EventType.ATTACK_START });
    }
    public void OnAttackAnimationUpdate(float progress)
    {
    }
    public void OnAttackAnimationHit()
    {
        // Publishes an ATTACK event with this player as the source.
        Game.gameStream.Publish(new CombatEvent { type = CombatEvent.EventType.ATTACK, source = this, attack = attack });
    }
    public void OnAttackAnimationEnd()
    {
        isAttacking = false;
    }

    public void OnHitAnimationStart()
    {
    }
    public void OnHitAnimationEnd()
    {
    }

    /// <summary>
    /// Locks movement, attack and dash for both death and sleep. A later wake animation unlocks
    /// them.
    /// </summary>
    public void OnDeathAnimationStart()
    {
        canMove = false;
        canAttack = false;
        canDash = false;
        Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.DIE });
    }
    /// <summary>
    /// IsDead tells a real death (set by Lose) from the Sleep animation.
    /// </summary>
    public void OnDeathAnimationEnd()
    {
        if (IsDead)
        {
            Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.DIED });
        }
        else
        {
            Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.SLEEP_ANIM_END });
        }
    }

    public void OnWakeAnimationStart()
    {
        canMove = false;
        canAttack = false;
        canDash = false;
    }
    public void OnWakeAnimationEnd()
    {
        canMove = true;
        canAttack = true;
        canDash = true;
        Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.WAKE_ANIM_END });
        Game.gameStream.Publish(new PlayerEvent { type = PlayerEvent.EventType.WOKE });
    }

    public void OnDashAnimationStart()
    {
        // DASH_START is handled in Initialize, which reads input and tweens the dash.
        isDashing = true;

        Game.gameStream.Publish(new CombatAnimationEvent { type = CombatAnimationEvent.EventType.DASH_START });
    }
    public void OnDashAnimationEnd()
    {
        isDashing = false;
    }

    /// <summary>
    /// Moves to the flying layer and turns off the hitbox and collector, so the player cannot be
    /// hit or collect while airborne. isTakingOff blocks flight toggles.
    /// </summary>
    public void OnTakeOffAnimationEnter()
    {
        Game.instance.gameData.player.worldmap.isTakingOff.Value = true;

        gameObject.layer = playerMoverFlyingLayer;

        hitBox.gameObject.SetActive(false);
        collector.gameObject.SetActive(false);
    }
    public void OnTakeOffAnimationExit()
    {
        Game.instance.gameData.player.worldmap.isTakingOff.Value = false;
        Game.instance.gameData.player.worldmap.isFlying.Value = true;
    }

    public void OnLandAnimationEnter()
    {
        Game.instance.gameData.player.worldmap.isLanding.Value = true;
    }
    public void OnLandAnimationUpdate(float t)
    {
        // Past 85% of the landing, the ground layer is restored early. The hitbox and collector
        // wait for OnLandAnimationExit.
        if (t > 0.85f)
        {
            gameObject.layer = playerMoverLayer;
        }
    }
    public void OnLandAnimationExit()
    {
        Game.instance.gameData.player.worldmap.isLanding.Value = false;
        Game.instance.gameData.player.worldmap.isFlying.Value = false;
        gameObject.layer = playerMoverLayer;
        hitBox.gameObject.SetActive(true);
        collector.gameObject.SetActive(true);
    }
    #endregion

    public void Knockback(Vector3 direction) { }

    public Stats GetStats()
    {
        // A new Stats is built on each call from the current player data fields.
        var d = Game.instance.gameData.player;
        return new Stats
        {
            health = d.combat.hp,
            defence = d.combat.defence,
            attack = d.combat.attack,
            magic = d.combat.magic,
            moveSpeed = d.worldmap.maxMoveSpeed,
            increasedAttackSpeed = d.combat.increasedAttackSpeed,
            physicalResistance = d.combat.physicalResistance,
            magicResistance = d.combat.magicalResistance,
            size = d.worldmap.size,
            physicalBuff = d.combat.physicalBuff,
            magicalBuff = d.combat.magicalBuff
        };
    }
}
