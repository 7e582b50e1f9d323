/*
 * Simulates the water surface height as a travelling sine wave plus short-lived ripples, and
 * spawns wake effects and splash sounds. A static clock, advanced in Update, drives both the waves
 * and the ripple ages. The static instance set in OnEnable or GetWaveHeightAt lets static callers
 * read that instance's wave settings. Update also removes expired ripples and pushes the wave
 * settings and clock to shaders, so the drawn waves match the heights computed here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Water : MonoBehaviour {
    /// <summary>
    /// This clock is shared by every Water and Ripple, and each enabled Water's Update advances it.
    /// </summary>
    private static float time;

    public Transform RipplePrefab;
    public Transform SkipPrefab;
    public Wake WakePrefab;

    public static float WaterHeight { get; private set; }

    [NonSerialized]
    private List<Ripple> ripples = new List<Ripple>();
    public Vector2 RippleScale = new Vector2(1, 2);

    public QualityManager QualityManager;

    public SoundGenerator SplashSound;

    public bool IsRippling { get { return ripples.Count > 0; } }

    [Serializable]
    public class WaterConfig {
        public Gradient SurfaceGradient = new Gradient() {
            colorKeys = new[] {
                new GradientColorKey(new Color(67/255f, 139/255f, 221/255f) * 0.6f, -0.5f),
                new GradientColorKey(new Color(88/255f, 184/255f, 234/255f) * 0.6f, 0.1f),
                new GradientColorKey(new Color(67/255f, 139/255f, 221/255f) * 0.9f, 1.0f),
            },
        };

        public float WaveHeight = 0.1f;
        public float WaveFrequency = 0.5f;
        public float WaveSpeed = 1.0f;

        public Color FaceColor = new Color(53/255f, 140/255f, 237f/255) * 0.7f;
        public Color FaceGradient = new Color(53/255f, 140/255f, 255f/255f) * 0.7f;
    }

    public WaterConfig Config;

    private static Water instance;

    public void OnEnable() {
        // Water height is taken from the transform once, when the component is enabled.
        WaterHeight = transform.position.y;
        instance = this;
    }

    public static float GetWaveHeightAtStatic(float x) {
        WaterConfig water = instance != null ? instance.Config : null;
        // With no instance or no config, the wave height is 0.
        return water != null ? Mathf.Sin(time * water.WaveSpeed + x * water.WaveFrequency) * water.WaveHeight : 0;
    }

    public float GetWaveHeightAt(float x, float z) {
        // Setting the instance makes the static lookup use this object's config.
        instance = this;
        // The wave fades with depth: full at z ≤ 0, half at z = 1.5 and none from z = 3.
        float at = GetWaveHeightAtStatic(x) * Mathf.Clamp(1 - z/3, 0, 1);
        at += GetRippleHeightOffset(x, z);
        return at;
    }

    public float GetRippleHeightOffset(float x, float z) {
        float height = 0;
        for (int i = 0; i < ripples.Count; i++) {
            var ripple = ripples[i];
            // The depth difference counts only when the ripple's z is below z; otherwise only the
            // x distance matters.
            Vector2 pos = new Vector2((ripple.Position.x - x)/RippleScale.x, Mathf.Min(ripple.Position.z - z, 0)/RippleScale.x);
            // dist is the squared distance, compared against the squared radius.
            float dist = pos.LengthSquared();
            float radius = ripple.RippleSize;
            if (dist < radius*radius) {
                float distN = dist/radius/radius;
                // The envelope rises quickly from 0 at birth, falls to 0 at expiry, and
                // smoothsteps down toward the radius.
                height -= ripple.Amplitude * Mathf.Cos(Mathf.Pow(dist, 0.8f)/1.5f - ripple.TimeAlive*8) * Mathf.SmoothStep(1, 0, distN*3.14f/2) * ripple.TimeAliveN/(ripple.TimeAliveN + 0.05f) * (1 - ripple.TimeAliveN);
            }
        }
        return height;
    }

    private class Ripple {
        public readonly Water Water;

        public Vector3 Position;
        public float TimeCreated;
        public float Duration = 2.0f;
        public float Size = 2.0f;
        public float Amplitude = 0.5f;

        public Ripple(Water water) {
            Water = water;
            TimeCreated = global::Water.time;
        }

        public float TimeAlive {
            get { return global::Water.time - TimeCreated; }
        }
        public float TimeAliveN {
            get { return TimeAlive/Duration; }
        }
        public float RippleSize {
            // The radius grows linearly from 0.5 × Size to 1.5 × Size over the lifetime; for
            // example, Size 2 goes from 1 to 3.
            get { return (TimeAliveN + 0.5f)*Size; }
        }

        public bool Expired {
            get { return TimeAlive > Duration; }
        }
    }

    public void AddRipple(Vector3 pos, float amplitude, float size, float duration, bool isSkip = false) {
        // The height ripple is added only without a quality manager or in high quality; the wake
        // prefab is spawned either way.
        if (this.QualityManager == null || this.QualityManager.HighQuality) {
            ripples.Add(new Ripple(this) {
                Position = pos,
                Amplitude = amplitude,
                Size = size,
                Duration = duration,
            });
        }

        var prefab = isSkip ? this.SkipPrefab : this.RipplePrefab;
        if (prefab != null) {
            var wake = DORDETEC.ManagedPool.Instantiate(prefab);
            // Wakes are parented beside the water rather than under it.
            wake.parent = this.transform.parent;
            wake.gameObject.SetActive(true);
            wake.transform.position = pos;
        }
    }

    public void PlaySplashSound(Vector3 pos, float volumeFactor = 1) {
        if (this.SplashSound != null) {
            var camera = Camera.main;
            var v = camera.WorldToScreenPoint(pos);
            // Only the x and y screen coordinates are tested, so the sound plays only when the
            // point lies within the screen rect.
            if (v.x >= 0 && v.x <= Screen.width && v.y >= 0 && v.y <= Screen.height) {
                this.SplashSound.Play(pos, volumeFactor, 0f);
            }
        }
    }

    public void Update() {
        float delta = Time.deltaTime;
        time += delta;

        for (int i = 0; i < ripples.Count; i++) {
            if (ripples[i].Expired) {
                // The index is stepped back so the ripple shifted into slot i is also checked.
                ripples.RemoveAt(i--);
            }
        }

        // Passes the wave parameters and the wave clock so the shader animates the waves the
        // wave heights read.
        Shader.SetGlobalVector("_WaveConfig", new Vector4(Config.WaveSpeed, Config.WaveFrequency, Config.WaveHeight, time));
    }
}
