/*
 * Builds the game's screen interface on two canvases: a world-map HUD window, an inventory window,
 * a panel system and a skill UI. Load replaces any existing HUD window, while the other pieces are
 * instantiated anew on each call. It also converts points between screen, world and canvas space
 * using the game's world camera and the canvas camera.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine.UI;

public class GuiSystem : MonoBehaviour
{
    [SerializeField]
    private Canvas m_Canvas;

    [SerializeField]
    private Canvas m_Canvas2;

    private Game m_Game;

    private CatQuest.UI.Window m_CurrentWindow;
    private PanelSystem m_PanelSystem;

    public PanelSystem panelSystem { get { return m_PanelSystem; } }

    [SerializeField]
    private GameObject m_PanelSystemPrefab;

    [SerializeField]
    private GameObject m_InventoryWindowPrefab;

    [SerializeField]
    private GameObject m_WorldMapHudPrefab;

    [SerializeField]
    private GameObject m_SkillUIPrefab;

    public void Initialize(Game game)
    {
        m_Game = game;
        // Initialize must run first, because Load and WorldToCanvasPoint read the game stored
        // here.
        Load(m_Game.state);
    }

    public void Load(Game.State state)
    {
        if(m_CurrentWindow)
        {
            Destroy(m_CurrentWindow.gameObject);
            m_CurrentWindow = null;
        }

        var windowGo = Instantiate(m_WorldMapHudPrefab);
        m_CurrentWindow = windowGo.GetComponent<CatQuest.UI.Window>();
        // Without a Window component on the HUD prefab, nothing else is built.
        if(null == m_CurrentWindow)
        {
            Debug.LogWarning("Missing UI root.");
            return;
        }

        var original = m_WorldMapHudPrefab.transform as RectTransform;
        var rt = m_CurrentWindow.transform as RectTransform;
        // SetParent keeps the world position here, so the prefab's rect values are copied back
        // afterwards.
        rt.SetParent(m_Canvas.transform);
        rt.sizeDelta = original.sizeDelta;   // Note: sizeDelta and anchorPosition must be assigned before positions for anchor to work
        rt.localPosition = original.localPosition;
        rt.anchoredPosition = original.anchoredPosition;
        rt.localScale = original.localScale;

        m_CurrentWindow.Initialize(m_Game);
        m_CurrentWindow.Show();

        var window = Instantiate(m_InventoryWindowPrefab);
        InventoryWindow iw = window.GetComponent<InventoryWindow>();
        RectTransform inventoryTransform = iw.transform as RectTransform;
        inventoryTransform.SetParent(m_Canvas.transform, false);

        iw.Initialize(Game.instance.gameData.player.inventory);
        
        m_PanelSystem = Instantiate(m_PanelSystemPrefab).GetComponent<PanelSystem>();
        RectTransform panelTransform = m_PanelSystem.transform as RectTransform;
        panelTransform.SetParent(m_Canvas.transform, false);

        // Only the skill UI is placed on the second canvas.
        Instantiate(m_SkillUIPrefab, m_Canvas2.transform, false);

        var gameStream = Game.gameStream;
        var playerActs = gameStream.EventsOfType<PlayerAction>();
        
        // The inventory starts hidden and is then shown or hidden through OPEN_INVENTORY and
        // CLOSE_INVENTORY player actions.
        window.SetActive(false);
        playerActs.Where(a => a.type == PlayerAction.ActionType.OPEN_INVENTORY).Subscribe(e => {
            iw.Show();
        });
        playerActs.Where(a => a.type == PlayerAction.ActionType.CLOSE_INVENTORY).Subscribe(e => {
            iw.Hide();
        });
   }

    public T InstantiateElement<T>(T prefab, Vector3 screenPosition) where T : Component, ICanvasElement
    {
        // The screen point is turned into a world position through the canvas camera, so the
        // element lands under that screen point.
        Vector3 newPos = m_Canvas.worldCamera.ScreenToWorldPoint(screenPosition);
        var element = Instantiate(prefab);
        element.transform.SetParent(m_Canvas.transform);
        // Parenting keeps the world transform and can change the local scale, so the prefab's
        // scale is restored.
        element.transform.localScale = prefab.transform.localScale;
        element.transform.position = newPos;
        return element;
    }

    public Vector3 WorldToCanvasPoint(Vector3 worldPoint)
    {
        // Goes from the world camera to the screen, then from the screen back to world space
        // through the canvas camera, giving the canvas position that sits over the world point.
        Vector3 screenPos = m_Game.worldCamera.WorldToScreenPoint(worldPoint);
        Vector3 newPos = m_Canvas.worldCamera.ScreenToWorldPoint(screenPos);
        return newPos;
    }
}
