/*
 * Trigger pickup that grants a touching animal a mega boost of Duration and then destroys itself.
 */
using UnityEngine;

public class MegaBoost : MonoBehaviour
{
    public float Duration;

    protected void OnTriggerEnter(Collider other)
    {
        var target = other.GetComponent<Animal>();
        if (target != null)
        {
            collider.enabled = false;
            target.GrantMegaBoost(Duration);
            Destroy(gameObject);
        }
    }
}
