// Stand-in for Unity's 2D scene components: renderers (SpriteRenderer, SpriteMask), 2D physics
// (Collider2D, BoxCollider2D, Rigidbody2D turning by its angular velocity) and the Animator (a
// state whose normalized time grows over a 1 s clip). Nothing is drawn or collides; the player
// reads their state. Not Unity's code; written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class SpriteMask : Renderer { }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D { }

    // Inertia 1: a torque of T changes the angular velocity by T degrees per second, and each
    // physics step turns the object about z by angularVelocity * dt.
    public class Rigidbody2D : Component
    {
        public float angularVelocity;
        const float inertia = 1f;

        public void AddTorque(float torque) => angularVelocity += torque / inertia;

        internal override void EnginePhysicsStep(float dt)
        {
            if (angularVelocity != 0f) transform.Rotate(0f, 0f, angularVelocity * dt);
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => state == name;
    }

    // Every state's clip lasts 1 s; normalizedTime keeps growing past 1 as a looping clip's does.
    public class Animator : Behaviour
    {
        [NonSerialized] string state = "";
        [NonSerialized] float time;
        [NonSerialized] readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            state = stateName;
            time = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo { state = state, normalizedTime = time };

        public void SetInteger(string name, int value) => ints[name] = value;

        internal override void EngineAnimationStep(float dt) => time += dt;
    }
}
