/*
 * On Start, places SpawnCount decorations at random points inside the BoxCollider. Each one is
 * picked by weighted chance from Decorations and parented to this object.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class DecorateQuad : MonoBehaviour
{
    public Decoration[] Decorations;

    [System.Serializable]
    public class Decoration{
        public Transform Model;
        public float Probability = 1f;
    }

    private BoxCollider spawnInside;
    public int SpawnCount = 5;

    public void Start()
    {
        spawnInside = GetComponent<BoxCollider>();
        float totalProb = 0;
        for (int i = 0; i < Decorations.Length; i++)
        {
            totalProb += Decorations[i].Probability;
        }
        
        for (int i = 0; i < SpawnCount; i++)
        {
            // Find decoration
            Decoration dec = null;
            // Weighted pick: with weights 1 and 3 the total is 4; a roll of 2.5 becomes 1.5 after
            // the first weight and -1.5 after the second, so the second is chosen.
            float rndProb = UnityEngine.Random.Range(0, totalProb);
            for (int j = 0; j < Decorations.Length; j++)
            {
                rndProb -= Decorations[j].Probability;
                if (rndProb <= 0)
                {
                    dec = Decorations[j];
                    break;
                }
            }
            // An empty Decorations array leaves dec null, and that spawn is skipped.
            if (dec == null) continue;
            var newDec = Instantiate(dec.Model);
            // Random offsets in [-0.5, 0.5] scaled by the box size fall inside the collider's
            // local box, which is then turned into a world position.
            newDec.position = transform.TransformPoint(spawnInside.center + Vector3.Scale(spawnInside.size, new Vector3(UnityEngine.Random.value - 0.5f, UnityEngine.Random.value - 0.5f, UnityEngine.Random.value - 0.5f)));
            newDec.parent = transform;
        }
    }
}
