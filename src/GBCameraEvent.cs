/*
 * Camera request published on the game stream: a move or a shake, with a position and a strength
 * string in info.
 */
using UnityEngine;

public struct GBCameraEvent : IGameStreamEvent {
    public enum EventType {
        Move,
        Shake
    }

    public class EventInfo {
        public Vector3 position;
        public string strength;
    }

    public EventType type;
    public EventInfo info;
}
