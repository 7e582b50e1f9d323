/*
 * Trigger pickup that grants a touching animal a score multiplier and then destroys itself.
 */
using UnityEngine;

public class ScoreMultiplier : MonoBehaviour
{
    protected void OnTriggerEnter(Collider other)
    {
        var target = other.GetComponent<Animal>();
        if (target != null)
        {
            collider.enabled = false;
            target.GrantScoreMultiplier();
            Destroy(gameObject);
        }
    }
}
