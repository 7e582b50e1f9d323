/*
 * HeadObject variant whose existing instance lives in the animal visuals' HeadHive slot. AttachNew
 * fills that slot with a clone of this prefab.
 */
using UnityEngine;

public class HeadHive : HeadObject
{
    override protected HeadObject GetExisting(Animal animal)
    {
        return animal.Visuals.HeadHive;
    }

    override protected HeadObject AttachNew(Animal animal)
    {
        return animal.Visuals.HeadHive = Instantiate(this);
    }
}
