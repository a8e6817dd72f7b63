// Stand-in for the Unity engine: Rigidbody2D, a body that moves its transform by its velocity each physics step (no collision response).
using System;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public class Rigidbody2D : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public float gravityScale = 1f;
        public bool isKinematic;

        [NonSerialized] public Vector2 velocity;
        [NonSerialized] public float angularVelocity;

        [NonSerialized] Vector2 pendingForce;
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

        /// <summary>The body's angle about z, in degrees.</summary>
        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set
            {
                Vector3 e = transform.eulerAngles;
                transform.eulerAngles = new Vector3(e.x, e.y, value);
            }
        }

        /// <summary>Moves the body to the position at the next physics step.</summary>
        public void MovePosition(Vector2 target)
        {
            moveTarget = target;
            moveRequested = true;
        }

        /// <summary>
        /// One physics step: a dynamic body gains gravity and pending forces, loses speed to drag, and
        /// moves by its velocity; a kinematic body only follows MovePosition.
        /// </summary>
        internal void Step(float dt)
        {
            Vector2 force = pendingForce;
            pendingForce = Vector2.zero;
            bool move = moveRequested;
            moveRequested = false;

            if (!isKinematic)
            {
                float m = mass > 0f ? mass : 1f;
                velocity += (Physics2D.gravity * gravityScale + force / m) * dt;
                if (drag > 0f) velocity *= 1f / (1f + drag * dt);
                if (angularDrag > 0f) angularVelocity *= 1f / (1f + angularDrag * dt);
            }

            if (move) position = moveTarget;
            else if (!isKinematic && velocity != Vector2.zero) position += velocity * dt;
            if (!isKinematic && angularVelocity != 0f) rotation += angularVelocity * dt;
        }
    }
}
