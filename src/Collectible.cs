/*
 * A pooled world pickup. Show turns it on and makes it collectable. When the player's collector
 * enters it, it disables its collider and plays the Collect animation, or collects at once if
 * there is no animator or controller. OnCollected flags the spawner, publishes a COLLECT event
 * carrying itself, and hands itself to VFXSystem. Reset clears its state, stops tweens, leaves its
 * grid cell and deactivates. Grid cell callbacks only change alpha.
 */
using DG.Tweening;
using UnityEngine;

// A gold or exp orb in the world. The player's collector touching it plays its collect state, whose end
// (CollectibleCollectStateBehaviour) calls OnCollected: the player gets its value and the orb goes back to the pool.
public class Collectible : MonoBehaviour, IWorldGridCellElement
{
    public enum Type { GOLD, INVISIBLE_GOLD, EXP }

    public Type type;
    public int value;
    public CollectibleSpawner spawner;
    public bool isActive;

    [SerializeField] private Animator m_Animator;

    private Transform m_Transform;
    private Collider2D m_Collider;
    private SpriteRenderer[] m_Renderers;
    /// <summary>
    /// Guards against a second collector contact while the collect animation plays.
    /// </summary>
    private bool m_Collecting;

    /// <summary>
    /// The animator hash is computed once for all instances.
    /// </summary>
    private static readonly int collectHash = Animator.StringToHash("Collect");

    public Animator animator { get { Cache(); return m_Animator; } }
    public Transform cachedTransform { get { Cache(); return m_Transform; } }
    public Collider2D cachedCollider { get { Cache(); return m_Collider; } }
    public SpriteRenderer[] cachedRenderers { get { Cache(); return m_Renderers; } }

    public WorldGridCell cell { get; set; }

    private void Cache()
    {
        // m_Transform doubles as the "already cached" flag. The animator falls back to the first
        // one in children, inactive ones included.
        if (m_Transform != null) return;
        m_Transform = transform;
        m_Collider = GetComponent<Collider2D>();
        m_Renderers = GetComponentsInChildren<SpriteRenderer>(true);
        if (m_Animator == null) m_Animator = GetComponentInChildren<Animator>(true);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        isActive = true;
        // Undoes what OnTriggerEnter2D sets, so a pooled orb can be collected again.
        m_Collecting = false;
        cachedCollider.enabled = true;
        SetVisible(true);
    }

    public void Reset()
    {
        isActive = false;
        m_Collecting = false;
        // Stops any DOTween tweens on the transform before the orb goes back into the pool.
        cachedTransform.DOKill();
        if (cell != null) cell.RemoveElement(this);
        spawner = null;
        if (animator != null) animator.enabled = false;
        gameObject.SetActive(false);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Only the exact collector collider counts, and only once per Show.
        if (!isActive || m_Collecting || other != Game.instance.player.collector) return;

        m_Collecting = true;
        cachedCollider.enabled = false;
        if (animator != null && animator.runtimeAnimatorController != null) {
            animator.enabled = true;
            animator.Play(collectHash, -1, 0f);
        }
        else {
            OnCollected();
        }
    }

    public void OnCollected()
    {
        // The isActive guard makes a call on an inactive orb do nothing.
        if (!isActive) return;
        if (spawner != null) spawner.isCollected = true;

        Game.gameStream.Publish(new PlayerEvent {
            type = PlayerEvent.EventType.COLLECT,
            collectibleInfo = new PlayerEvent.CollectibleInfo { collectible = this }
        });
        VFXSystem.current.ReturnCollectible(this);
    }

    public Vector3 GetPosition()
    {
        return cachedTransform.position;
    }

    public void OnGridCellBecameActive()
    {
        SetVisible(true);
    }

    public void OnGridCellBecameInactive()
    {
        SetVisible(false);
    }

    public void OnGridCellReset()
    {
        OnGridCellBecameInactive();
    }

    private void SetVisible(bool visible)
    {
        for (int i = 0; i < cachedRenderers.Length; i++) {
            // Only alpha changes between 1 and 0. The collider and active state stay as they are.
            cachedRenderers[i].SetAlpha(visible ? 1 : 0);
        }
    }
}
