/*
 * Pulses the renderer's alpha on a sine wave between AlphaMin and AlphaMax, one cycle every Period
 * seconds. A random starting phase keeps copies from pulsing together.
 */
using System;
using UnityEngine;

public class FadeInOut : MonoBehaviour
{    
	private Material material;

    public float AlphaMin;
    public float AlphaMax;
    public float Period;

    private float timer;
    
    
    void Start()
    {
		material = new Material(renderer.material);
		renderer.material = material;

        timer = UnityEngine.Random.value * Period;
    }

    void Update()
    {
        timer = (timer + Time.deltaTime) % Period;

        // Maps the phase to 0..1, for example 0.5 at timer 0 and 1 at a quarter Period.
        float delta = Mathf.Sin(2*Mathf.PI * timer/Period) * 0.5f + 0.5f;
        material.color = new Color(1, 1, 1, Mathf.Lerp(AlphaMin, AlphaMax, delta));
    }
}
