/*
 * On each particle collision with this object, emits one splash particle at every reported
 * intersection point, reusing a buffer grown to the colliding system's safe event size.
 */
using UnityEngine;

public class WaterSplash : MonoBehaviour
{
    public ParticleSystem SplashSystem;

    ParticleSystem.CollisionEvent[] collisionEvents = new ParticleSystem.CollisionEvent[16];

    public void OnParticleCollision(GameObject other)
    {
        var ps = other.GetComponent<ParticleSystem>();
        // The buffer only grows, never shrinks, so later collisions reuse the allocation.
        int safeLength = ps.safeCollisionEventSize;
        if (collisionEvents.Length < safeLength)
            collisionEvents = new ParticleSystem.CollisionEvent[safeLength];

        int numCollisionEvents = ps.GetCollisionEvents(gameObject, collisionEvents);

        for (int i = 0; i < numCollisionEvents; ++i)
        {
            // Each splash has zero velocity and the splash system's start size, lifetime and
            // colour.
            SplashSystem.Emit(collisionEvents[i].intersection, Vector3.zero, SplashSystem.startSize, SplashSystem.startLifetime, (Color32)SplashSystem.startColor);
        }
    }
}
