/*
 * Trigger pickup that grants a touching animal a magnet and then destroys itself.
 */
using UnityEngine;

public class Magnet : MonoBehaviour
{
    protected void OnTriggerEnter(Collider other)
    {
        var target = other.GetComponent<Animal>();
        if (target != null)
        {
            collider.enabled = false;
            target.GrantMagnet();
            Destroy(gameObject);
        }
    }
}
