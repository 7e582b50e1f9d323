/*
 * Picks one sequence uniformly at random; an empty array makes the lookup throw.
 */
using System;
using UnityEngine;

public class SequenceTable : MonoBehaviour
{
    public Sequence[] Sequences;

    public Sequence GetRandomSequence()
    {
        return Sequences[UnityEngine.Random.Range(0, Sequences.Length)];
    }
}
