/*
 * Turns a trigger contact with an animal into one message sent to the obstacle's own components.
 * The animal's HitObstacle answer picks OnTrample, OnIgnored or OnHit. OnPoolObtain re-arms the
 * collider and any child JumpOverDetector.
 */
using UnityEngine;

[RequireComponent(typeof(Obstacle))]
public class
DangerousObstacle : MonoBehaviour
{
    public string Identifier;

    protected void OnTriggerEnter(Collider other)
    {
        var animal = other.GetComponent<Animal>();
        if (animal != null)
        {
            var hitResponse = animal.HitObstacle(this);
            // Disabled so a single obstacle reacts to only one contact until the pool hands it out
            // again.
            collider.enabled = false;

            switch (hitResponse)
            {
                case Animal.HitResponses.Destroy:
                    SendMessage("OnTrample", animal);
                    break;

                case Animal.HitResponses.Ignore:
                    SendMessage("OnIgnored", animal);
                    break;

                case Animal.HitResponses.TakeDamage:
                // TakeDamage and any unlisted response both count as a plain hit.
                default:
                    SendMessage("OnHit", animal);
                    break;
            }

            // Once struck, the obstacle can no longer count as jumped over.
            var detector = GetComponentInChildren<JumpOverDetector>();
            if (detector != null)
            {
                detector.enabled = false;
            }
        }
    }

    public void OnPoolObtain()
    {
        collider.enabled = true;
        var detector = GetComponentInChildren<JumpOverDetector>();
        if (detector != null)
        {
            detector.enabled = true;
        }
    }
}
