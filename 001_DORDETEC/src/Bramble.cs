/*
 * Switches a bramble among three child visuals (static, stretched, broken) when DangerousObstacle
 * on the same object sends OnHit, OnTrample or OnIgnored. Each handler leaves exactly one child
 * active, fires that child's animator trigger and plays a sound. Only a hit also attaches thorns
 * to the animal.
 */
using UnityEngine;

public class Bramble : MonoBehaviour
{
    public GameObject staticBramble;
    public GameObject stretchBramble;
    public GameObject breakBramble;

    public SoundGenerator HitSound;
    public SoundGenerator TrampleSound;
    public Thorns ThornsPrefab;

    void Start()
    {
        staticBramble.SetActive(true);
        stretchBramble.SetActive(false);
        breakBramble.SetActive(false);
    }

    
    /// <summary>
    /// Pooled brambles keep their animator state, so both animators are also rewound to Idle here,
    /// which Start does not do.
    /// </summary>
    void OnPoolObtain()
    {
        staticBramble.SetActive(true);
        stretchBramble.SetActive(false);
        breakBramble.SetActive(false);

        stretchBramble.GetComponent<Animator>().Play("Idle");
        breakBramble.GetComponent<Animator>().Play("Idle");
    }    


    public void OnHit(Animal animal)
    {
        staticBramble.SetActive(false);
        stretchBramble.SetActive(true);
        breakBramble.SetActive(false);

        stretchBramble.GetComponent<Animator>().SetTrigger("Stretch");

        HitSound.Play(transform.position);

        // Only a real hit hands out thorns, while OnIgnored shows the same stretch and sound
        // without them.
        ThornsPrefab.InstantiateOrExtend(animal);
    }

    public void OnTrample(Animal animal)
    {
        staticBramble.SetActive(false);
        breakBramble.SetActive(true);
        stretchBramble.SetActive(false);

        breakBramble.GetComponent<Animator>().SetTrigger("Break");

        TrampleSound.Play(transform.position);
    }

    public void OnIgnored(Animal animal)
    {
        staticBramble.SetActive(false);
        stretchBramble.SetActive(true);
        breakBramble.SetActive(false);

        stretchBramble.GetComponent<Animator>().SetTrigger("Stretch");

        HitSound.Play(transform.position);
    }
}
