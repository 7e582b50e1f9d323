/*
 * Tutorials are components that each lay out an island, watch the player's animal for a goal, and
 * draw a chef character with a speech bubble. Awake caches the IslandBuilder on the same object.
 * Generate has the subclass's BuildIsland fill that builder, then finishes the island and tags it
 * with this tutorial. Activate stores the composer and animal, clears IsDone and runs the
 * OnActivate hook, and Deactivate runs OnDeactivate before dropping the animal. NotifyUIActive
 * records when the UI turned on or off; ActiveTimer and GetUIActivation turn that into animation
 * progress for the subclasses' DrawUI calls to DrawChef.
 */
using UnityEngine;
using System;

[Serializable]
public class TutorialChef {
    /// <summary>
    /// Each pivot is scaled with its texture and subtracted from the chef's screen position to get
    /// that texture's top-left corner.
    /// </summary>
    public Vector2 BodyPivot;
    public Texture2D BodyTexture;
    public Vector2 HeadPivot;
    public Texture2D HeadTexture;
    public Vector2 QuotePivot;
    public Texture2D QuoteTexture;
    public Vector2 PropPivot;
    public Texture2D PropTexture;
    public string Text;
    public float HeadScale = 1;
}

public abstract class BaseTutorial : MonoBehaviour {
    private IslandBuilder islandBuilder;

    public bool IsDone;

    public bool IsUIActive;
    public float TimeUIActiveChanged;
    public UIStyle QuoteStyle;

    protected IslandBuilder IslandBuilder { get { return islandBuilder; } }
    private Composer composer;
    /// <summary>
    /// Seconds since the UI was switched on, or null while it is off; callers substitute a large
    /// value so animations count as finished.
    /// </summary>
    public float? ActiveTimer { get { return !IsUIActive ? (float?) null : Time.time - TimeUIActiveChanged; } }
    private Animal animal;
    protected Animal Animal { get { return animal; } }

    public abstract void BuildIsland();

    protected void Awake() {
        islandBuilder = GetComponent<IslandBuilder>();
    }

    public void Activate(Composer composer, Animal animal) {
        this.composer = composer;
        this.animal = animal;
        IsDone = false;
        OnActivate();
    }

    protected virtual void OnActivate() {}

    public void Deactivate() {
        OnDeactivate();
        // Subclass Update methods check Animal for null, so clearing it stops their progress
        // checks.
        animal = null;
    }

    protected virtual void OnDeactivate() {}

    public virtual IslandBuilder.Result Generate(int x, int y) {
        BuildIsland();
        var result = islandBuilder.Finish(new Vector2(x, y));
        result.Island.Tutorial = this;
        return result;
    }

    public virtual void DrawUI() {
        
    }

    protected void DrawChef(TutorialChef chef, float animTime, Vector2 pos, float scale, Vector2 quoteScale) {
        float shakeTime = Mathf.Max(animTime - 0.1f, 0);
        // The head wobble starts 0.1 s after animTime 0 and decays by a factor of 0.005 per
        // second; at shakeTime 0.5 it is 0.0707 × sin(10) × -10 ≈ 0.38 degrees.
        float shake = Mathf.Pow(0.005f, shakeTime)*Mathf.Sin(shakeTime*20)*-10;
        if (chef.BodyTexture != null) {
            using (var bodyGroup = new UIUtility.Group(UnityHelper.ToRect(pos - chef.BodyPivot * scale, UnityHelper.Size(chef.BodyTexture) * scale))) {
                GUI.DrawTexture(bodyGroup, chef.BodyTexture);
            }
        }

        if (chef.PropTexture != null) {
            using (var propGroup = new UIUtility.Group(UnityHelper.ToRect(pos - chef.PropPivot * scale, UnityHelper.Size(chef.PropTexture)*scale))) {
                GUI.DrawTexture(propGroup, chef.PropTexture);
            }
        }

        if (chef.HeadTexture != null) {
            using (var headGroup = new UIUtility.Group(UnityHelper.ToRect(pos - chef.HeadPivot * scale, UnityHelper.Size(chef.HeadTexture) * scale))) {
                using (new UIUtility.GUIScale(pos, chef.HeadScale)) {
                    using (new UIUtility.GUIRotate(pos, shake)) {
                        GUI.DrawTexture(headGroup, chef.HeadTexture);
                    }
                }
            }
        }

        // The speech bubble appears only once the shake has started.
        if (shakeTime > 0) {
            // A negative quoteScale component swaps the texture coordinates on that axis,
            // mirroring the bubble texture to match its mirrored rect.
            var flip = Rect.MinMaxRect(quoteScale.x > 0 ? 0 : 1, quoteScale.y > 0 ? 0 : 1, quoteScale.x > 0 ? 1 : 0, quoteScale.y > 0 ? 1 : 0);

            using (var quoteGroup = new UIUtility.Group(RectEx.ScaleAroundPivot(UnityHelper.ToRect(pos - chef.QuotePivot * scale, (chef.QuoteTexture != null ? UnityHelper.Size(chef.QuoteTexture) : Vector2.zero) * scale), quoteScale, pos))) {
                // The bubble grows from scale 0 and rotates in from -50 degrees over the first 0.4
                // s of the shake.
                using (new UIUtility.GUIScale(pos, Easing.PowerOut(0, 1, 4, Mathf.Clamp01(shakeTime/0.4f)))) {
                    using (new UIUtility.GUIRotate(pos, Easing.PowerOut(-50, 0, 4, Mathf.Clamp01(shakeTime/0.4f)))) {
                        if (chef.QuoteTexture != null) {
							GUI.DrawTextureWithTexCoords(quoteGroup, chef.QuoteTexture, flip);
                        }
                        // Padding for each side is picked by the mirroring direction, so the text
                        // inset follows the flipped bubble.
                        var pad = new Vector4(quoteScale.x > 0 ? 50 : 10, quoteScale.y > 0 ? 0 : 15, quoteScale.x > 0 ? 0 : 40, quoteScale.y > 0 ? 15 : 0);
                        using (new UIUtility.SkinWrapping(QuoteStyle.Style, true)) {
                            using (new UIUtility.GUIColor(Color.black)) {
                                using (var quoteArea = quoteGroup.Inset(pad.x, pad.y, pad.z, pad.w)) {
                                    // The text height is measured at the inset width, so the
                                    // anchored inner rect is exactly as tall as the wrapped text.
                                    var h = QuoteStyle.CalcHeight(chef.Text, quoteArea.width);
                                    using (var quoteInner = quoteArea.Anchor(new Vector2(quoteArea.width, h))) {
                                        QuoteStyle.Draw(quoteInner, chef.Text);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void NotifyUIActive(bool enabled) {
        IsUIActive = enabled;
        TimeUIActiveChanged = Time.time;
    }

    public float GetUIActivation(float duration, float offset = 0) {
        // The offset delays only the fade-in. Example: duration 0.4, offset 0.4, switched on at
        // t=10; at t=10.6 this gives (10.6 − 10.4)/0.4 = 0.5. When switched off it returns 1 −
        // progress, falling from 1 to 0 straight away.
        var ac = Mathf.Clamp01((Time.time - (TimeUIActiveChanged + (IsUIActive ? offset : 0))) / duration);
        return IsUIActive ? ac : 1 - ac;
    }
}
