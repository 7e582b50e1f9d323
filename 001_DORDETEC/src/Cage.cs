/*
 * Holds a randomly chosen animal model frozen inside a cage obstacle and reacts to
 * DangerousObstacle's messages. A hit or ignore only plays the hit animation and retires the cage.
 * A trample rescues the animal, spawns and immediately collects up to six fruit, and turns the
 * caged model into a follower of the animal.
 */
using System;
using System.Linq;
using UnityEngine;
using DORDETEC;


public class Cage : MonoBehaviour
{
    public Transform AnimalVisualsParent;
    public AnimalVisuals[] AnimalVisualsPrefabs;

    public AnimalVisuals AnimalVisuals;

    public Animation CageAnimation;

    public Fruit[] FruitPrefabs;
    public FollowerAnimal FollowerPrefab;

    public SoundGenerator HitSound;
    public SoundGenerator TrampleSound;

    protected void Start()
    {
        SelectRandomAnimalVisuals();
    }

    /// <summary>
    /// Any earlier model is destroyed first, so pooled reuse never stacks two models. Animator
    /// speed 0 holds the caged pose.
    /// </summary>
    void SelectRandomAnimalVisuals()
    {
        if (AnimalVisuals != null)
        {
            Destroy(AnimalVisuals.gameObject);
            AnimalVisuals = null;
        }

        AnimalVisuals = Instantiate(AnimalVisualsPrefabs[UnityEngine.Random.Range(0, AnimalVisualsPrefabs.Length)]);
        AnimalVisuals.transform.parent = AnimalVisualsParent;
        AnimalVisuals.transform.localPosition = Vector3.zero;
        AnimalVisuals.transform.localRotation = Quaternion.identity;
        AnimalVisuals.Animator.speed = 0;        
    }

    protected void OnHit(Animal animal)
    {
        CageAnimation.Play("cageHit");
        // The two-second delay lets the cage animation play before the object goes away.
        Destroy(gameObject, 2);
        ManagedPool.Instance.MarkUnusable(gameObject);

        HitSound.Play();
    }

    protected void OnTrample(Animal animal)
    {
        CageAnimation.Play("cageDashed");
        Destroy(gameObject, 2);
        ManagedPool.Instance.MarkUnusable(gameObject);

        TrampleSound.Play();

        animal.NotifyRescue();

        // Up to six fruit pieces share FruitFromAnimals by integer division, so their values
        // always add up to the total. With 10: ends are 1,3,5,6,8,10, giving 1,2,2,1,2,2. With 0
        // or less, no fruit is spawned.
        int fruitToSpawn = Mathf.Min(animal.Features.FruitFromAnimals, 6); //cap at 6 fruits
        for (int i = 0; i < fruitToSpawn; i++)
        {
            int start = i * animal.Features.FruitFromAnimals / fruitToSpawn;
            int end = (i + 1) * animal.Features.FruitFromAnimals / fruitToSpawn;

            Fruit spawnedFruit = ManagedPool.Instantiate(FruitPrefabs[UnityEngine.Random.Range(0, FruitPrefabs.Length)]);
            spawnedFruit.transform.position = AnimalVisualsParent.transform.position;
            spawnedFruit.BoostGranted = 1;
            spawnedFruit.FruitGranted = end - start;
            spawnedFruit.transform.parent = transform.parent;
            // The animal collects each fruit at once instead of running into it.
            spawnedFruit.OnAnimalHit(animal);
        }

        FollowerAnimal follower = (FollowerAnimal)Instantiate(FollowerPrefab, AnimalVisualsParent.transform.position, Quaternion.identity);
        // The follower copies the caged model before that model is destroyed below.
        follower.CreateVisuals(AnimalVisuals);
        follower.transform.parent = animal.transform.parent;
        animal.AddFollower(follower.GetComponent<Follower>());

        if (AnimalVisuals != null)
        {
            Destroy(AnimalVisuals.gameObject);
            AnimalVisuals = null;
        }
    }

    protected void OnIgnored(Animal animal)
    {
        // Being ignored has the same result as a hit, with no rescue and no reward.
        OnHit(animal);
    }

    public void OnPoolReused()
    {
        SelectRandomAnimalVisuals();
    }
}
