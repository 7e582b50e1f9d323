/*
 * Fires once per object when an animal passes through this trigger. It unlocks the jump-over
 * achievement named by the animal's archetype, if one is set.
 */
using UnityEngine;

public class JumpOverDetector : MonoBehaviour
{
    protected void OnTriggerEnter(Collider other)
    {
        var animal = other.GetComponent<Animal>();
        if (animal != null)
        {
            // DangerousObstacle disables this component on a collision, and this disable stops any
            // later pass from counting.
            collider.enabled = false;
            var id = animal.Features.Archetype.JumpOverHiveAchievement;
            if (!string.IsNullOrEmpty(id))
            {
                Social.UnlockAchievement(id);
            }
        }
    }
}
