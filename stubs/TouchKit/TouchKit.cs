// Stand-in for Prime31 TouchKit (Prime31.TouchKit): gesture recognizers; no touch screen, so no touches arrive.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31.TouchKit
{
    public enum TKGestureRecognizerState { Possible, Began, Changed, FailedOrEnded }

    [Flags]
    public enum TKSwipeDirection { Left = 1, Right = 2, Up = 4, Down = 8 }

    public partial struct TKRect
    {
        public float x, y, width, height;
        public TKRect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public partial class TKTouch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 previousPosition;
        public TouchPhase phase;
    }

    public partial class TouchKit : MonoBehaviour
    {
        static TouchKit _instance;
        public Vector2 designTimeResolution = new Vector2(1920f, 1080f);
        internal readonly List<TKAbstractGestureRecognizer> gestureRecognizers = new List<TKAbstractGestureRecognizer>();

        public static TouchKit instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("TouchKit");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<TouchKit>();
                }
                return _instance;
            }
        }

        public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer) => instance.gestureRecognizers.Add(recognizer);

        public static void removeGestureRecognizer(TKAbstractGestureRecognizer recognizer)
        {
            if (_instance != null) _instance.gestureRecognizers.Remove(recognizer);
        }
    }

    public abstract partial class TKAbstractGestureRecognizer
    {
        public TKGestureRecognizerState state = TKGestureRecognizerState.Possible;
        public int zIndex;
        public TKRect? boundaryFrame;
        protected List<TKTouch> _trackingTouches = new List<TKTouch>();

        protected virtual bool touchesBegan(List<TKTouch> touches) => false;
        protected virtual void touchesMoved(List<TKTouch> touches) { }
        protected virtual void touchesEnded(List<TKTouch> touches) { }
        protected virtual void fireRecognizedEvent() { }
    }

    public partial class TKSwipeRecognizer : TKAbstractGestureRecognizer
    {
        public event Action<TKSwipeRecognizer> gestureRecognizedEvent;
        public TKSwipeDirection completedSwipeDirection;

        /// <summary>
        /// The directions to detect are ignored in this stub, unlike TouchKit, which keeps them to
        /// decide which swipes it reports.
        /// </summary>
        public TKSwipeRecognizer(TKSwipeDirection swipesToDetect) { }

        protected override void fireRecognizedEvent() => gestureRecognizedEvent?.Invoke(this);
    }
}
