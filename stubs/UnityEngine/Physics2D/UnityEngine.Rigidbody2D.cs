// Stand-in for Unity (UnityEngine): Rigidbody2D, moved at each fixed step by Physics2D.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    public enum RigidbodySleepMode2D { NeverSleep = 0, StartAwake = 1, StartAsleep = 2 }

    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

    public partial class Rigidbody2D : Component
    {
        public bool simulated = true;
        public RigidbodyConstraints2D constraints;
        public RigidbodySleepMode2D sleepMode = RigidbodySleepMode2D.StartAwake;
        public CollisionDetectionMode2D collisionDetectionMode;
        public Vector2 velocity;
        public float drag;
        public float gravityScale = 1f;

        private bool moveRequested;
        private Vector2 moveTarget;
        internal Vector2 stepVelocity;

        public Vector2 position
        {
            get => transform.position;
            set { var p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }

        public void MovePosition(Vector2 position) { moveRequested = true; moveTarget = position; }

        public void WakeUp() { }

        public bool IsTouchingLayers(int layerMask = Physics2D.AllLayers) => Physics2D.Touching(null, this, layerMask);

        private void OnEnable() { if (!Physics2D.bodies.Contains(this)) Physics2D.bodies.Add(this); }

        private void OnDisable() => Physics2D.bodies.Remove(this);

        /// <summary>
        /// Step adds no gravity to velocity, unlike Unity, where gravityScale scales world gravity
        /// each step.
        /// </summary>
        internal void Step(float dt)
        {
            stepVelocity = Vector2.zero;
            bool move = moveRequested;
            moveRequested = false;
            if (!simulated) return;
            Vector2 from = position, to = from;
            if (move) to = moveTarget;
            else if (velocity.x != 0f || velocity.y != 0f)
            {
                to = from + velocity * dt;
                if (drag > 0f) velocity *= 1f / (1f + dt * drag);
            }
            to = from + Physics2D.Refuse(this, to - from);
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) to.x = from.x;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) to.y = from.y;
            if (to.x == from.x && to.y == from.y) return;
            stepVelocity = (to - from) / dt;
            position = to;
        }
    }
}
