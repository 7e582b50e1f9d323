/*
 * Target that an animal collects once. Collecting it counts TargetsHit in the run statistics,
 * plays a sound and wiggles the object about its Y axis.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Objective : MonoBehaviour
{
    public bool IsConsumed;
    public float AnimationRate;
    public SoundGenerator PickupSound;

    Quaternion startRotation;

    protected void Start()
    {
        // Records the resting rotation so the wiggle is applied on top of it.
        startRotation = transform.localRotation;
    }

    protected void OnTriggerEnter(Collider other)
    {
        var animal = other.GetComponent<Animal>();
        if (animal != null && !IsConsumed)
        {
            collider.enabled = false;
            StartCoroutine(AnimateVisuals());
            // IsConsumed, along with the disabled collider, keeps the stat from being counted
            // twice.
            IsConsumed = true;
            animal.RunStats.Increment("TargetsHit");            
            PickupSound.Play();
        }
    }

    /// <summary>
    /// Runs for about 1 / AnimationRate seconds while timer rises from 0 to 1. Each frame,
    /// Easing.BubbleEase gives a Y angle, which EulerRotation reads in radians.
    /// </summary>
    IEnumerator AnimateVisuals()
    {
        var timer = 0.0f;
        const float wiggleCount = 3.0f;

        while (timer < 1)
        {
            timer += Time.deltaTime * AnimationRate;
            var delta = Easing.BubbleEase(0, Mathf.PI, 1, wiggleCount, timer);
            transform.localRotation = Quaternion.EulerRotation(0, delta, 0) * startRotation;
            yield return null;
        }
    }
}
