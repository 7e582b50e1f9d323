/*
 * Trigger pickup that adds one to a touching animal's bubble counter and then destroys itself.
 */
using UnityEngine;

public class BubblePickup : MonoBehaviour 
{
    protected void OnTriggerEnter(Collider other)
    {
        var target = other.GetComponent<Animal>();
        if (target != null)
        {
            collider.enabled = false;
            target.SetBubbleCounter(target.BubbleCounter + 1);
            Destroy(gameObject);
        }
    }    
}
