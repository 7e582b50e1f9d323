/*
 * Beehive obstacle driven by DangerousObstacle's messages. A hit plays the hit animation and
 * sound, puts a hive on the animal's head, hides the bottom half and sends the hive's bee swarm
 * after the animal. Ignoring shows the same break without the head hive or the bees. Update then
 * fades the top half out. OnPoolObtain restores the visuals and spawns a new swarm if the last one
 * was sent away.
 */
using UnityEngine;
using DORDETEC;

public class Hive : MonoBehaviour
{
    public Animator Animator;
    public HeadHive HeadHivePrefab;
    public Swarm SwarmPrefab;

    public SoundGenerator HitSound;
    public SoundGenerator TrampleSound;

    public Renderer HiveTopHalfRenderer;
    public Renderer HiveBottomHalfRenderer;

    /// <summary>
    /// Null means the hive has not been broken since it was obtained from the pool.
    /// </summary>
    float? hitTime;
    public float HitFadeDelay;
    public float HitFadeDuration = .5f;

    /// <summary>
    /// Reads 0 while unbroken.
    /// </summary>
    public float TimeSinceHit { get { return hitTime != null ? Time.time - hitTime.Value : 0; } }

    public Swarm BeesPrefab;
    public Swarm Bees;

    public void OnHit(Animal animal)
    {
        if (Animator != null)
        {
            Animator.Play("Hit");
        }
        
        HitSound.Play(transform.position);
        HeadHivePrefab.InstantiateOrExtend(animal);

        HiveBottomHalfRenderer.enabled = false;
        hitTime = Time.time;

        // Clearing the reference detaches the swarm for good, so OnPoolObtain will create a new
        // one.
        if (Bees != null)
        {
            Bees.Aggro(animal);
            Bees = null;
        }
    }

    public void OnTrample(Animal animal)
    {
        if (Animator != null)
        {
            Animator.Play("Smash");
        }

        TrampleSound.Play(transform.position);
    }

    public void OnIgnored(Animal animal)
    {
        if (Animator != null)
        {
            Animator.Play("Hit");
        }
            
        HitSound.Play(transform.position);
        HiveBottomHalfRenderer.enabled = false;
        hitTime = Time.time;
    }

    public void OnPoolObtain()
    {
        HiveBottomHalfRenderer.enabled = true;
        hitTime = null; 
        // Restores full opacity after an earlier fade.
        HiveTopHalfRenderer.renderer.material.color = Color.white;
        if (Animator != null)
        {
            Animator.Play("Idle");
        }

        if (Bees == null)
        {
            Bees = ManagedPool.Instantiate(BeesPrefab);
            Bees.transform.parent = transform;
            // The bees spawn at the Visuals/HiveAnchor child, which the prefab must contain.
            var spawnPoint = transform.Find("Visuals/HiveAnchor");
            Bees.transform.position = spawnPoint.position;
        }
    }

    public void Update()
    {
        if (hitTime == null)
        {
            return;
        }

        // With HitFadeDelay 1 and HitFadeDuration 0.5, the top half is opaque for one second, at
        // half alpha at 1.25 s, and fully clear from 1.5 s on.
        float t = Mathf.Clamp01((TimeSinceHit - HitFadeDelay) / HitFadeDuration);
        HiveTopHalfRenderer.renderer.material.color = Color.white.CloneAlpha(1 - t);
    }
}
