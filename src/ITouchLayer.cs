/*
 * A touch-input layer fed TouchKit touches, ticked each frame, with a reset hook.
 */
using System.Collections.Generic;
using Prime31.TouchKit;

public interface ITouchLayer
{
    bool handlesCancelledTouchMove { get; }
    bool OnTouchesBegan(List<TKTouch> touches);
    bool OnTouchesMoved(List<TKTouch> touches);
    void OnTouchesEnded(List<TKTouch> touches);
    void Update();
    void LateUpdate();
    void OnReset();
}
