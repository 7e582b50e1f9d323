/*
 * Fruit pickup that hands itself to the animal's PickupFruit. It also reports whether it was the
 * last fruit of a shared combo group.
 */
using System;
using UnityEngine;
using DORDETEC;


public class Fruit : MonoBehaviour
{
    [Serializable]
    public class Option
    {
        public Mesh Mesh;
        public Color FruitColor;
    }
    
    public Option[] Options;
    public Color FruitColor = Color.white;

    public int FruitGranted = 1;
    public int BoostGranted = 1;

    public ComboGroup Group;

    /// <summary>
    /// Shared by every fruit in one group, with Counter holding how many of them are still
    /// uncollected.
    /// </summary>
    public class ComboGroup
    {
        public int Counter;
    }

    protected void OnTriggerEnter(Collider other)
    {
        var animal = other.GetComponent<Animal>();
        if (animal != null)
        {
            OnAnimalHit(animal);
        }
    }

    public void OnAnimalHit(Animal animal)
    {
        // Disabled first, so a fruit is never counted twice. This matters because Cage calls
        // OnAnimalHit directly.
        collider.enabled = false;

        bool last = false;
        if (Group != null)
        {
            Group.Counter--;
            // The last fruit is the one that brings the counter to exactly zero.
            if(Group.Counter == 0)
            {
                last = true;
            }
        }

        animal.PickupFruit(this, last);
    }

    /// <summary>
    /// Cage overrides both grant values, so reuse restores the defaults of 1.
    /// </summary>
    public void OnPoolObtain()
    {
        collider.enabled = true;
        FruitGranted = 1;
        BoostGranted = 1;
    }
}
