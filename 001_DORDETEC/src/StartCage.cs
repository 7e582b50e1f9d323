/*
 * Holds the hero animal in the start cage, then releases it for the run, and fades the cage in or
 * out. Bind resets the cage and pins the animal in a fixed caged pose. BeginRound starts the smash
 * animation, after which Update spins the animal's visuals. Once AnimalFreeTime passes, Update
 * resets the runner and unpauses it.
 */
using UnityEngine;

public class StartCage : MonoBehaviour
{
    Vector3 startPosition;
    Quaternion startRotation;

    public Transform AnimalParent;
    bool wasPlayerFree;

    public float StartAnimationTime;
    public float StartAnimationSpeed;
    public float IdleAnimationSpeed;

    /// <summary>
    /// NaN means no round has begun. AnimalFreeTime is then NaN and IsAnimalFree stays false,
    /// because comparisons with NaN are false.
    /// </summary>
    float smashTime = float.NaN;
    /// <summary>
    /// The start clip length scaled by playback speed. For example, time 2 at speed 4 frees the
    /// animal 0.5 s after the smash.
    /// </summary>
    public float AnimalFreeTime { get { return smashTime + StartAnimationTime / StartAnimationSpeed; } }
    public bool IsAnimalFree { get { return Time.time > AnimalFreeTime; } }

    public AudioClip SmashClip;

    public GameManager GameManager;
    public bool FadedOut { get; set; }
    public float FadeOutLerp { get; set; }
    public Animal Hero;

    public void Start()
    {
        startPosition = transform.position;
        startRotation = transform.rotation;

        if (GameManager == null)
        {
            GameManager = FindObjectOfType<GameManager>();
        }

        FadedOut = false;
        FadeOutLerp = 0;
    }

    public void BeginRound(Animal animal)
    {
        smashTime = Time.time;
        animation.Play("start");
        foreach (AnimationState anim in animation)
        {
            anim.speed = StartAnimationSpeed;
        }

        wasPlayerFree = false;

        // Layer weight 0 here and 1 in Bind turn animator layer 1 off during the round and on
        // while caged.
        animal.Visuals.Animator.SetLayerWeight(1, 0);
    }

    public void Bind(Animal animal)
    {
        smashTime = float.NaN;

        transform.position = startPosition;
        transform.rotation = startRotation;

        animation.Play("loop");
        foreach (AnimationState anim in animation)
        {
            anim.speed = IdleAnimationSpeed;
        }

        animal.Visuals.Animator.SetLayerWeight(1, 1);

        Hero = animal;
        Debug.Log("Bound to " + animal);
    }

    public void Update()
    {
        var animal = Hero;
        if (animal != null)
        {
            if (!IsAnimalFree)
            {
                // FadeOutLerp also moves the held animal from a point one radius behind
                // AnimalParent to a point above the cage.
                animal.transform.position = Vector3.Lerp(
                    AnimalParent.TransformPoint(animal.Radius * -1, 0, 0),
                    transform.TransformPoint(0, animal.Radius * .6f, 0), FadeOutLerp);

                // Before BeginRound, the animal is posed from AnimalParent and its CagedRotation.
                if (float.IsNaN(smashTime))
                {
                    animal.transform.localRotation = Quaternion.AngleAxis(45, Vector3.up) * this.AnimalParent.localRotation * Quaternion.AngleAxis(90, Vector3.forward)
                        * Quaternion.AngleAxis(animal.CagedRotation - 55, Vector3.up);

                    animal.transform.localScale = this.AnimalParent.localScale;
                }
                else
                {
                    const float unfurlTime = .3f;
                    const float unfurlDuration = .5f;

                    // The visuals start a full turn 0.3 s after the smash and finish it 0.5 s
                    // later.
                    float unfurlLerp = Mathf.Clamp01((Time.time - smashTime - unfurlTime) / unfurlDuration);

                    animal.transform.rotation = Quaternion.identity;
                    animal.Visuals.transform.rotation = Quaternion.AngleAxis(unfurlLerp * -360, Vector3.forward);
                }

                this.wasPlayerFree = false;
            }
            else
            {
                // wasPlayerFree makes the release steps run only on the first free frame after
                // each caging.
                if (!wasPlayerFree)
                {
                    animal.ResetRunner();
                    animal.Paused = false;
                    animal.transform.rotation = Quaternion.identity;
                    wasPlayerFree = true;
                }
            }

            // The smash sound plays 0.3 s before release, only in the single frame that crosses
            // that moment. NaN comparisons keep it silent before any round.
            var startDeltaTime = Time.time - Time.deltaTime;
            var startTime = Time.time;
            var audioTime = AnimalFreeTime - .3f;
            if (startDeltaTime < audioTime && startTime >= audioTime && SmashClip != null)
            {
                AudioSource.PlayClipAtPoint(SmashClip, transform.position);
            }
        }

        const float fadeTime = .4f;
        const float fadePower = 2.0f;

        // Moves FadeOutLerp toward 1 when FadedOut is set and toward 0 otherwise, over 0.4 s.
        // Nothing is done once it arrives.
        if (FadedOut && FadeOutLerp < 1 || !FadedOut && FadeOutLerp > 0)
        {
            FadeOutLerp = Mathf.Clamp01(FadeOutLerp + (FadedOut ? 1 : -1) * Time.deltaTime / fadeTime);
            var t = Easing.PowerInOut(1, 0, fadePower, FadeOutLerp);
            foreach (var r in this.GetComponentsInChildren<Renderer>())
            {
                // Renderers are hidden at t 0. While partly transparent they use a late render
                // queue of 4000, and 2000 once fully opaque.
                r.enabled = t > 0;
                r.material.color = Color.white * t;
                r.material.renderQueue = t < 1 ? 4000 : 2000;
            }
        }
    }
}
