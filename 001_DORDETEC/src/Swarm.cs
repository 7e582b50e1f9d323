/*
 * Bee swarm that waits on a hive with a random subset of its bees shown until Aggro gives it a
 * target. It then leaves the hive, buzzes and moves toward the target. After LifeTime seconds it
 * plays its death state and returns itself to ManagedPool half a second later. The pool callbacks
 * reset the animator and sound, and cancel a pending return.
 */
using System;
using System.Collections.Generic;
using DORDETEC;
using UnityEngine;

public class Swarm : MonoBehaviour
{
    public Animator Animator;
    /// <summary>
    /// The bees that RandomizeBees chooses from. ActiveBees sets how many of them are shown.
    /// </summary>
    public Transform[] Bees;
    public int ActiveBees;

    public Animal Target;
    public bool IsDead;
    public float LifeTime;
    public float Timer;
    public float MoveSpeed;
    public SoundGenerator BuzzSound;
    public AudioSource BuzzSource;

    protected void OnPoolObtain()
    {
        Animator.Play("Idle");
        Animator.SetBool("IsAngry", false);
        Animator.SetBool("IsDead", false);

        IsDead = false;
        BuzzSource.Stop();

        RandomizeBees();
    }

    /// <summary>
    /// Cancels a pending DestroyMe so a released swarm is not destroyed again after reuse.
    /// </summary>
    protected void OnPoolRelease()
    {
        CancelInvoke();
        Target = null;
    }

    public void Aggro(Animal target)
    {
        Target = target;
        // Reparenting to the target's parent means the swarm no longer moves with the hive.
        transform.parent = target.transform.parent;

        Animator.SetBool("IsAngry", true);
        Timer = LifeTime;

        AudioClip clip;
        float pitch;
        // Buzzing starts only if GetClip succeeds and returns a clip.
        if (BuzzSound.GetClip(out clip, out pitch) && clip != null)
        {
            BuzzSource.clip = clip;
            BuzzSource.pitch = pitch;
            BuzzSource.Play();
        }
    }

    protected void Start()
    {
        RandomizeBees();
    }

    /// <summary>
    /// Draws distinct bees at random, without repeats. If ActiveBees exceeds the number of bees,
    /// all are shown, and if it is 0 or less, none are.
    /// </summary>
    void RandomizeBees()
    {
        List<Transform> active = new List<Transform>();
        List<Transform> dormant = new List<Transform>(Bees);

        for (int i = 0; i < ActiveBees && dormant.Count > 0; i++)
        {
            int dormantIndex = UnityEngine.Random.Range(0, dormant.Count);
            active.Add(dormant[dormantIndex]);
            dormant.RemoveAt(dormantIndex);
        }

        for (int i = 0; i < active.Count; i++)
        {
            active[i].gameObject.SetActive(true);
        }

        for (int i = 0; i < dormant.Count; i++)
        {
            dormant[i].gameObject.SetActive(false);
        }
    }

    protected void Update()
    {
        if (Target != null)
        {
            transform.position = Vector3.MoveTowards(transform.position, Target.transform.position, MoveSpeed * Time.deltaTime);

            // The lifetime counts down only while a target is set. IsDead makes sure StartDeath
            // runs just once.
            Timer -= Time.deltaTime;
            if (!IsDead && Timer <= 0)
            {
                StartDeath();
            }
        }
    }

    void StartDeath()
    {
        IsDead = true;
        Animator.SetBool("IsDead", true);
        Invoke("DestroyMe", .5f);        
    }

    protected void DestroyMe()
    {
        ManagedPool.Destroy(gameObject);
    }
}
