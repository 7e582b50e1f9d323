/*
 * Animates a follower's visuals from the Follower's events. Walking tilts the body to the slope of
 * the path, and time in the air levels it. Landing from a jump or skipping on water adds a full
 * roll, which the eased tilt then spins through. Start varies jump height and jump distance for
 * each instance.
 */
using UnityEngine;

public class FollowerAnimal : MonoBehaviour
{
    public AnimalVisuals AnimalVisuals;

    public float JumpHeightVariance;
    public float JumpDistanceVariance;

    public float CurrentTilt;
    public float TargetTilt;
    public float TiltRate;

    public PathingNode.Transitions LastTransition;

    protected void Awake()
    {
        var follower = GetComponent<Follower >();
        // Subscribed in Awake, so the handlers are in place before any Follower Update runs.
        follower.Updated += OnFollowerUpdated;
        follower.Skipped += OnFollowerSkipped;
    }

    protected void Start()
    {
        var follower = GetComponent<Follower>();
        follower.JumpHeight += Random.Range(-this.JumpHeightVariance, this.JumpHeightVariance);
        follower.JumpDistance += Random.Range(-this.JumpDistanceVariance, this.JumpDistanceVariance);

        this.AnimalVisuals.Animator.Play("Running");
    }

    protected void Update()
    {
        // Tilt is in radians and is eased toward TargetTilt each frame.
        CurrentTilt = Easing.PowerEase(CurrentTilt, TargetTilt, 1.5f, TiltRate * Time.deltaTime);

        this.AnimalVisuals.transform.localRotation = Quaternion.EulerRotation(0, 0, CurrentTilt);
    }

    public void CreateVisuals(AnimalVisuals prefab)
    {
        if (AnimalVisuals != null)
        {
            Destroy(AnimalVisuals.gameObject);
            this.AnimalVisuals = null;
        }
        this.AnimalVisuals = Instantiate(prefab);
        this.AnimalVisuals.transform.parent = this.transform;
        this.AnimalVisuals.transform.localPosition = new Vector3(0, 0.5f, 0);
        this.AnimalVisuals.transform.localRotation = Quaternion.identity;
    }

    void OnFollowerUpdated(Follower.UpdateInfo info)
    {
        if (info.Transition == PathingNode.Transitions.Walk)
        {
            if (this.LastTransition == PathingNode.Transitions.Jump)
            {
                Roll();
            }

            // The slope angle of this frame's movement, in radians.
            this.TargetTilt = Mathf.Atan2(info.Delta.y, info.Delta.x);

            this.AnimalVisuals.Animator.SetBool("IsGrounded",true);
        }
        else
        {
            this.TargetTilt = 0;
            this.AnimalVisuals.Animator.SetBool("IsGrounded", false);
        }

        this.AnimalVisuals.Animator.SetFloat("VelocityY", info.Delta.y/Time.deltaTime);
        this.LastTransition = info.Transition;
    }

    void OnFollowerSkipped()
    {
        Roll();
    }

    void Roll()
    {
        // Adding a full turn leaves the pose the same but makes the easing spin once. Above 4π the
        // tilt wraps into the range 2π to 4π: 5π becomes 2π + π = 3π.
        this.CurrentTilt += Mathf.PI * 2;
        if (this.CurrentTilt > Mathf.PI * 4)
        {
            CurrentTilt = Mathf.PI * 2 + CurrentTilt % (Mathf.PI * 2);
        }
    }
}
