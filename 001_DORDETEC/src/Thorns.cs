/*
 * HeadObject variant whose existing instance lives in the animal visuals' Thorns slot. AttachNew
 * fills that slot with a clone of this prefab.
 */
using UnityEngine;

public class Thorns : HeadObject
{
    override protected HeadObject GetExisting(Animal animal)
    {
        return animal.Visuals.Thorns;
    }

    override protected HeadObject AttachNew(Animal animal)
    {
        return animal.Visuals.Thorns = Instantiate(this);
    }
}
