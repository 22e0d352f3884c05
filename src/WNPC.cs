/*
 * Places an NPC in the world grid and controls its visibility and sorting. The grid calls the cell
 * callbacks, which set sprite alpha at once and switch the animator on or off. Opening and closing
 * the minimap fade the sprites out and back in over half a second, but only for NPCs in an active
 * cell. Each scene activation registers the NPC with the world grid, and the first one also
 * refreshes sorting. On destroy the NPC removes itself from its assigned cell.
 */
using UnityEngine;
using UniRx;
using DG.Tweening;

public class WNPC : MonoBehaviour, IWorldGridCellElement
{
    #region Variables
    [SerializeField]
    private GameObject container;

    private Transform cachedTransform;
    private SpriteRenderer[] renderers;
    private Animator animator;
    #endregion

    #region Properties

    public WorldGridCell cell { get; set; }

    #endregion

    #region Setup

    void Awake()
    {
        cachedTransform = transform;

        renderers = container.GetComponentsInChildren<SpriteRenderer>(true);

        animator = GetComponentInChildren<Animator>();
        // Not culled by visibility; the cell callbacks turn the animator on and off instead.
        animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

        // Take(1) limits this to the first scene activation; registration in Start repeats on
        // every activation.
        Game.gameStream.EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED)
            .Take(1)
            .Subscribe(e => {
                UpdateSorting();
            })
            .AddTo(this);

        Game.gameStream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.OPEN_MINIMAP && gameObject.activeInHierarchy && cell != null && cell.isActive)
            .Subscribe(e => {
                for (int i = 0; i < renderers.Length; i++)
                {
                    // Tweened fade, unlike the instant SetAlpha used by the cell callbacks.
                    renderers[i].DOFade(0, 0.5f);
                }
            })
            .AddTo(this);

        Game.gameStream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.CLOSE_MINIMAP && gameObject.activeInHierarchy && cell != null && cell.isActive)
            .Subscribe(e => {
                for (int i = 0; i < renderers.Length; i++)
                {
                    renderers[i].DOFade(1, 0.5f);
                }
            })
            .AddTo(this);
    }
    void Start()
    {
        Game.gameStream.EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED)
            .Subscribe(e => {
                Game.instance.gameData.world.grid.AddElement(this);
            })
            .AddTo(this);
    }
    void OnEnable()
    {
        // Sorting is refreshed each time the object is re-enabled, in case it moved while
        // inactive.
        UpdateSorting();
    }
    #endregion

    #region Public Methods
    public Vector3 GetPosition()
    {
        return cachedTransform.position;
    }
    public void SetPosition(Vector3 position)
    {
        cachedTransform.position = position;

        // Re-sorts because sorting order depends on the new y position.
        UpdateSorting();
    }
    #endregion

    #region Cell Callbacks

    public void OnGridCellBecameActive()
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].SetAlpha(1);
        }

        animator.enabled = true;
    }
    public void OnGridCellBecameInactive()
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].SetAlpha(0);
        }

        animator.enabled = false;
    }
    public void OnGridCellReset()
    {
        // A reset hides the NPC the same way as an inactive cell.
        OnGridCellBecameInactive();
    }

    #endregion

    #region Private Methods

    void UpdateSorting()
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingLayerName = SortingLayerNames.WorldAssets;
            renderers[i].sortingOrder = Formula.GetSortingOrder(transform.position.y);
        }
    }

    #endregion

    #region Clean Up

    void OnDestroy()
    {
        // cleanup
        if (cell != null)
        {
            cell.RemoveElement(this);
        }
    }

    #endregion
}
