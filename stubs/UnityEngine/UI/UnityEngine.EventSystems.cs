// Stand-in for Unity (UnityEngine.EventSystems): event data, pointer handlers and an EventSystem the host clicks through.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public partial class BaseEventData
    {
        /// <summary>
        /// The event system is dropped here; Unity keeps it so the data can reach the current input
        /// module.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public InputButton button { get; set; }
        public int pointerId { get; set; }
        public int clickCount { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
    }

    public partial struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public partial class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;
        private static GameObject s_Hovered;

        public static EventSystem current
        {
            get
            {
                // Unlike Unity, where current is null when no EventSystem exists, this getter
                // creates one that survives scene loads.
                if (s_Current == null)
                {
                    var go = new GameObject("EventSystem");
                    DontDestroyOnLoad(go);
                    s_Current = go.AddComponent<EventSystem>();
                }
                return s_Current;
            }
            set => s_Current = value;
        }

        private void OnEnable() { if (s_Current == null) s_Current = this; }

        // The host's pointer is over a UI object only during a Click.
        public bool IsPointerOverGameObject() => s_Hovered != null && s_Hovered.activeInHierarchy;
        /// <summary>
        /// The pointer id is ignored, unlike Unity, which checks that one pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => IsPointerOverGameObject();

        /// <summary>
        /// Unlike Unity, no raycast runs at eventData.position: the list holds only the object
        /// hovered during a Click, or nothing.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (IsPointerOverGameObject()) raycastResults.Add(new RaycastResult { gameObject = s_Hovered });
        }

        // Host: a tap on target as Unity delivers it: enter, down, up, click, exit. False when the target
        // is inactive or a CanvasGroup above it does not block raycasts (the pointer cannot reach it).
        public static bool Click(GameObject target)
        {
            if (!CanHit(target)) return false;
            var data = NewData();
            Hover(target, data);
            GameObject press = ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            GameObject clickHandler = GetEventHandler<IPointerClickHandler>(target);
            if (press == null) press = clickHandler;
            data.pointerPress = press;
            Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
            if (press != null && press == clickHandler)
                Execute<IPointerClickHandler>(press, h => h.OnPointerClick(data));
            Hover(null, data);
            return true;
        }

        private static PointerEventData NewData() => new PointerEventData(current) { button = PointerEventData.InputButton.Left, clickCount = 1, pointerId = -1 };

        private static bool CanHit(GameObject target) =>
            target != null && target.activeInHierarchy && CanvasGroup.AllowedBy(target, g => g.blocksRaycasts);

        // Moves the pointer: exit the old object and its parents, enter the new ones, up to the shared parent.
        private static void Hover(GameObject target, PointerEventData data)
        {
            var oldChain = Chain(s_Hovered);
            var newChain = Chain(target);
            s_Hovered = target;
            data.pointerEnter = target;
            foreach (var go in oldChain)
                if (!newChain.Contains(go)) Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
            foreach (var go in newChain)
                if (!oldChain.Contains(go)) Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
        }

        private static List<GameObject> Chain(GameObject go)
        {
            var list = new List<GameObject>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) list.Add(t.gameObject);
            return list;
        }

        private static List<T> Handlers<T>(GameObject go) where T : class
        {
            var list = new List<T>();
            if (go == null) return list;
            foreach (var c in go.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        // Sends to every enabled component of go implementing T; a throwing handler is logged, as in Unity.
        public static bool Execute<T>(GameObject go, Action<T> functor) where T : class, IEventSystemHandler
        {
            var handlers = Handlers<T>(go);
            foreach (var h in handlers)
            {
                if (h is Behaviour b && !b.isActiveAndEnabled) continue;
                try { functor(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static GameObject GetEventHandler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> functor) where T : class, IEventSystemHandler
        {
            var handler = GetEventHandler<T>(go);
            if (handler != null) Execute(handler, functor);
            return handler;
        }
    }
}
