// Stand-in for the Unity engine: Rigidbody2D, a body that moves its transform by its velocity each physics step (no collision response).
using System;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public float gravityScale = 1f;
        public bool isKinematic;

        [NonSerialized] public Vector2 velocity;

        [NonSerialized] bool moveRequested;
        [NonSerialized] Vector2 moveTarget;

        public Rigidbody2D()
        {
            Physics2D.EnsureHooked();
            Physics2D.Register(this);
        }

        /// <summary>The body's place in 2D; setting it moves the transform at once and keeps its z.</summary>
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>Moves the body to the position at the next physics step.</summary>
        public void MovePosition(Vector2 target)
        {
            moveTarget = target;
            moveRequested = true;
        }

        /// <summary>
        /// One physics step: a dynamic body gains gravity and moves by its velocity; a kinematic body only follows MovePosition.
        /// </summary>
        internal void Step(float dt)
        {
            bool move = moveRequested;
            moveRequested = false;

            if (!isKinematic)
                velocity += Physics2D.gravity * gravityScale * dt;

            if (move) position = moveTarget;
            else if (!isKinematic && velocity != Vector2.zero) position += velocity * dt;
        }
    }
}
