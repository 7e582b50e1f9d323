/*
 * Steps through an ordered list of island builders, generating one island per Generate call after
 * a random horizontal gap. OnWillGenerate and OnGenerated wrap each generation for subclasses.
 */
using System;
using System.Linq;
using UnityEngine;

public class Sequence : MonoBehaviour
{
    Composer composer;
    public int CurrentElementIndex;
    public Element[] Elements;

    public int GapMin, GapMax;
    public int InteriorGapModifier;

    protected void Awake()
    {
        // Needs a parent transform; the composer is read from it.
        composer = transform.parent.GetComponent<Composer>();
    }

    public void Activate()
    {
        CurrentElementIndex = 0;
    }

    public void Deactivate()
    {
        
    }

    public bool IsDone()
    {
        // Done once the index leaves the array, including for an empty Elements array.
        return CurrentElementIndex < 0 || CurrentElementIndex >= Elements.Length;
    }

    public IslandBuilder.Result Generate(int y, Vector2 position)
    {
        // CurrentElement is null once the sequence is done, so callers must check IsDone first.
        var element = CurrentElement;
        var builder = element.Builder;
        builder.AutoSurfaceYStart = y;

        // Uniform gap between GapMin and GapMax, e.g. 2 and 6 with value 0.5 gives 4. After the
        // first element InteriorGapModifier is added, and the gap is never below 1.
        float gap = GapMin + UnityEngine.Random.value * (GapMax - GapMin);

        if (CurrentElementIndex > 0)
            gap += InteriorGapModifier;

        gap = Mathf.Max(gap, 1);

        OnWillGenerate(element);
        // Called directly, so the element's builder must start with an empty Surface or this
        // throws.
        builder.AutoGenerateSurface();

        var result = builder.Finish(position + new Vector2(gap, 0));

        OnGenerated(result);

        // Advanced after the hooks, so OnGenerated still sees the index of the element just built.
        CurrentElementIndex++;

        return result;
    }

    [Serializable]
    public class Element
    {
        public IslandBuilder Builder;
    }

    public Element CurrentElement
    {
        get { return CurrentElementIndex >= 0 && CurrentElementIndex < Elements.Length ? Elements[CurrentElementIndex] : null; }
    }

    protected virtual void OnWillGenerate(Element el)
    {
    }

    protected virtual void OnGenerated(IslandBuilder.Result res)
    {

    }
}
