using UnityEngine;
using DORDETEC;
using System.Collections.Generic;
using System;

public class EndGameUI_New : ContentMenu
{
    public const float MinimumDelay = 0.8f;
    public const float ChefAwakeDelay = 2.5f;
    public const float ChefCelebrationDuration = 0.8f;

    public Social Social;
    public Texture2D TryAgainTrophy;
    public Texture2D BestTrophy;
    public Texture2D DailyBestTrophy;
    public Texture2D[] FruitIcons;
    public Texture2D TrophiesIcon;
    public Texture2D ReplayIcon;
    public Texture2D ScoresIcon;
    public Texture2D UpgradesIcon;
    public Texture2D InfoIcon;
    public Texture2D FacebookIcon;
    public Texture2D TwitterIcon;
    public UIStyle ScoreLabelStyle;
    public UIStyle ScoreValueStyle;
    public UIStyle CountValueStyle;
    public MusicPlayer MusicPlayer;
    public MainMenu MainMenu;
    public GameManager Game;
    public AudioClip StampSound;
    public AudioClip MusicStringsOut;

    public int GameScore;
    public int GameFruit;

    Leaderboard leaderboard;
    long bestScore = 0;
    long dailyBestScore = 0;
    bool hasStamped = false;
    bool hasNewUpgrades = false;

    Dictionary<string,string> animalById = new Dictionary<string,string> {
        {"Lion", "L" },
        {"Pig", "P" },
        {"Rabbit", "r" },
        {"Frog", "F" },
        {"Boar", "a" },
        {"Hippo", "H" },
        {"Cat", "C" },
        {"Bull", "l" },
        {"Bear", "B" },
        {"Dog", "d" },
        {"Rhino", "R" },
        {"Deer", "D" },
        {"Elephant", "E" },
        {"Monkey", "M" },
        {"Crab", "c" },
    };

    public float Delay { get { return this.ContentInDelay; } }
    public float FruitCountLerp { get { return GetInActivationLerp(0.6f, 0.2f + Delay); } }

    // Unity Events

    protected override void Awake()
    {
        if (Game == null)
            Game = FindObjectOfType<GameManager>();
        if (MainMenu == null)
            MainMenu = FindObjectOfType<MainMenu>();
        if (Social == null)
            Social = FindObjectOfType<Social>();
        base.Awake();
    }

    // Override Menu Events

    public override void Activate()
    {
        // Fetched on activation because the game is shutdown after activation.
        GameScore = Game.Score;
        GameFruit = Game.GameFruit;

        // Store initial values of best score before posting the new score
        bestScore = Social.AllTimeHighScore;
        dailyBestScore = Social.IsDailyHighScoreValid ? Social.DailyHighScore : 0;

        Social.PostScore(GameScore);
        hasStamped = false;

        // Unlock hero achievement if appropriate
        var achievement = Game.Hero.Features.Archetype.NoFruitAchievement;
        if (GameFruit == 0 && !string.IsNullOrEmpty(achievement))
            Social.UnlockAchievement(achievement);

        // Setup delay time
        ContentInDelay = Game.Chef.IsAwake ? ChefAwakeDelay : MinimumDelay;

        // Set the music
        MusicPlayer.CurrentTrack = MusicPlayer.Tracks.None;
        if (!MusicPlayer.IsMuted && MusicStringsOut != null)
            AudioSource.PlayClipAtPoint(MusicStringsOut, Vector3.zero);

        var animalSelectList = MainMenu.AnimalSelectList;
        if (animalSelectList != null)
        {
            hasNewUpgrades = animalSelectList.GetHasNewUpgrades();
        }

        base.Activate();
    }

    public void Update()
    {
        if (IsActive)
        {
            // Start game on JumpButtons
            if (Input.GetButtonDown("Jump") && TimeSinceStateChange > 0.2f)
            {
                PopToGame();
                Game.Restart();
            }

            // Update delay timing if chef is about to celebrate
            if (AnimationTime <= ContentInDelay && Game.Chef.IsCelebrating)
                ContentInDelay = Mathf.Min(ContentInDelay, AnimationTime + ChefCelebrationDuration);

            // Transition music
            if (AnimationTime > ContentInDelay && MusicPlayer.CurrentTrack == MusicPlayer.Tracks.None)
                MusicPlayer.CurrentTrack = MusicPlayer.Tracks.Menu;
        }
    }

    public override void DrawMenu()
    {
        base.DrawMenu();

        Rect btnArea, windowRect;
        GetWindowRect(out btnArea, out windowRect);

        // Calculate animating score lerp
        var scoreLerp = Mathf.Clamp01(IsActive ? (AnimationTime - ContentInDelay) / (1 - .1f) : 1.0f);
        var scoreAnim = Mathf.FloorToInt(Easing.PowerOut(0.0f, GameScore, 2.0f, scoreLerp));

        // Draw our trophies and scores buttons
        using (var group = new UIUtility.Group(btnArea))
        {
            // Draw Replay button
            if (DrawButton(UIResources.GetButtonRect(btnArea, 0, 4), 0.15f,
                           ReplayIcon, "play again", ButtonAnimation))
            {
                using(Manager.Hold())
                {
                    PopToMenu();
                    Game.InGameUI.ShowGameOrAd();
                }
            }

            // Trophies button
            var loginSuccess = Gaming.LoadState == LoadStates.Loaded;
            if (DrawButton(UIResources.GetButtonRect(btnArea, 1, 4), 0, TrophiesIcon, "trophies", ButtonAnimation, 0, loginSuccess))
            {
                Gaming.ShowAchievementsUi();
            }

            // Scores button
            if (DrawButton(UIResources.GetButtonRect(btnArea, 2, 4), 0, ScoresIcon, "scores", ButtonAnimation, 0, loginSuccess))
            {
                var leaderboard = Gaming.GetLeaderboard("Main");
                if (leaderboard != null)
                    Gaming.ShowLeaderboardUi(leaderboard);
            }

            if (!loginSuccess)
            {
                var buttonRect0 = UIResources.GetButtonRect(btnArea, 1, 4);
                var buttonRect1 = UIResources.GetButtonRect(btnArea, 2, 4);
                var displayRect = Rect.MinMaxRect(buttonRect0.xMin, buttonRect0.yMin, buttonRect1.xMax, buttonRect1.yMax);

                if (!IsActive)
                    displayRect = displayRect.OffsetN(0.0f, Easing.PowerOut(1.2f, 0.0f, 2.0f, GetActivationLerp(0.3f, 0.0f)));

                float delayScale = IsActive ? GetActivationLerp(0.8f, 0.3f) : 1;
                MainMenu.DrawLoginOverlay(displayRect, delayScale);
            }

            // Local animal upgrades buttons
            var upgradeButton = UIResources.GetButtonRect(btnArea, 3, 4);
            var animalSelectList = MainMenu.AnimalSelectList;
            if (DrawButton(upgradeButton, 0.15f, UpgradesIcon, "upgrades", ButtonAnimation))
            {
                using(Manager.Hold())
                {
                    PopToMenu();
                    Manager.GotoMenu(animalSelectList);
                }
            }
            if(hasNewUpgrades)
            {
                var infoRect = RectEx.MinMaxNormalised(upgradeButton, 0.5f, 0.0f, 0.90f, 0.3f)
                                     .Anchor(InfoIcon.Size(), UIScale.Uniform, new Vector2(0.90f,0.0f));
                using(var anim = WithAnimation(infoRect, ButtonAnimation, 0.15f))
                    if(anim.IsVisible)
                    {
                        var t = Time.time % 2;
                        infoRect = infoRect.ScaleAroundAnchor(1.0f + 0.3f * Mathf.Sin(t * 3.14f * 7 ) * Mathf.Pow(0.01f, t * t));
                        GUI.DrawTexture(infoRect, InfoIcon);
                    }
            }
        }


        // Calculate icon animation offsets, offset by a certain time per icon
        float baseTime = this.ContentInDelay + 0.8f;
        var iconDelay = baseTime + 0.6f;
        float scoreTOff = this.ContentInDelay + 0.2f;
        
        {
            float lerp = GetInActivationLerp(0.3f, iconDelay);

            using (var group = new UIUtility.Group(windowRect))
            using (var rotate = new UIUtility.GUIRotate(group.Bounds.Lerp(0.4f, 0.5f), (1.0f - lerp) * 4.0f * Mathf.Sin(lerp * 3.14f * 6)))
            using (var anim = WithAnimation(group, ContentAnimation))
                if(anim.IsVisible)
                {
                    UIResources.WindowFrame.Draw(group);

                    using (var contentGroup = group.Inset(10))
                    // Section off left region
                    using (var leftRight = contentGroup.WidthSlice(0.4f, false))
                    {
                        // Draw Trophy
                        {
                            var lerpStrophy = GetInActivationLerp(0.6f, baseTime);
                            if (lerpStrophy > 0)
                            {
                                var scaleTrophy = 1f / Easing.PowerIn(0.2f, 1.0f, 7, 0.3f + lerpStrophy * 0.7f);

                                using (new UIUtility.GUIAlpha(Easing.PowerOut(0,1,3, lerpStrophy)))
                                using (new UIUtility.GUIScale(leftRight.center + new Vector2(leftRight.width * 0.3f, 0.0f), scaleTrophy))
                                {
                                    var trophyTex = GameScore >= bestScore ? BestTrophy : 
                                                    GameScore >= dailyBestScore ? DailyBestTrophy : TryAgainTrophy;

                                    if (trophyTex != null)
                                    {
                                        var uv = new Rect(0.2f, 0, 0.6f, 1);

                                        var trophyRect = leftRight.Anchor(Vector2.Scale(trophyTex.Size(), uv.Size()));

                                        GUI.DrawTextureWithTexCoords(trophyRect, trophyTex, uv);
                                    }
                                }

                                if (lerpStrophy >= 0.2f && !hasStamped)
                                {
                                    AudioSource.PlayClipAtPoint(StampSound, Vector3.zero);
                                    hasStamped = true;
                                }
                            }
                        }

                        // Stack the taily bits beside the trophy
                        {
                            var fruitIconOffsets = new Vector3[] {
                                new Vector3(0.0f, -0.1f, 0.7f),
                                new Vector3(-0.2f, 0.12f, 0.7f),
                                new Vector3(0.2f, 0.02f, 0.9f),
                            };

                            using (var subRow = contentGroup.HeightSlice(0.6f, false).Inset(30, 50, 0, 0))
                            using (var fruitSlice = subRow.WidthSlice(subRow.height, false))
                            {
                                // Fruit Stack
                                for (int idx = 0; idx < FruitIcons.Length; idx++)
                                {
                                    var lerpFruit = GetInActivationLerp(0.6f, idx * 0.1f + scoreTOff);
                                    if (lerpFruit <= 0) continue;

                                    var offset = fruitIconOffsets[idx];
                                    offset.y += (Easing.BackEase(0, 1, 0.3f, Easing.PowerOut(0, 1, 4, lerpFruit)) - 1) * 2;
                                    GUI.DrawTexture(fruitSlice.OffsetN(offset.x, offset.y).Bounds.ScaleAroundAnchor(offset.z), FruitIcons[idx]);
                                }

                                // Fruit Counter
                                DrawLabeledCount(subRow.Clone().Inset(-5,0,0,0), "Fruit", Mathf.RoundToInt(Easing.PowerOut(0.0f, GameFruit, 2.0f, FruitCountLerp)));
                            }
                        }

                        // Score labels
                        using (var rightGroup = contentGroup.Clone())
                        using(var splits = rightGroup.Grid(3, 1))
                        {
                            var best = Mathf.Max((int)bestScore, scoreAnim);
                            var daily = Mathf.Max((int)dailyBestScore, scoreAnim);

                            // Colour
                            var highlight = new Color(1.0f, 1.0f, 0.0f);

                            DrawLabeledScore(splits.Cell(), "Distance", scoreAnim);
                            DrawLabeledScore(splits.Cell(), "Best", best, scoreAnim >= bestScore ? highlight : Color.white);
                            DrawLabeledScore(splits.Cell(), "Daily", daily, scoreAnim >= dailyBestScore ? highlight : Color.white);
                        }
                    }

                    float fbScale = GetActivationLerp(0.4f, ContentInDelay + 2.0f),
                          twScale = GetActivationLerp(0.4f, ContentInDelay + 2.2f);

                    if (fbScale > 0)
                    {
                        var fbGroup = group.Anchor(new Vector2(80, 80), new Vector2(1.05f, 0), UIScale.None);
                        using (new UIUtility.GUIScale(fbGroup.center, Easing.BubbleEase(0,1,1,4, fbScale)))
                        using (new UIUtility.GUIRotate(fbGroup.center, -5))
                        {
                            UIResources.WindowFrame.Draw(fbGroup);
                            GUI.DrawTexture(fbGroup, FacebookIcon);

                            if (UIControl.IsClicked(fbGroup))
                                PostFacebookScore();
                        }
                    }

                    if (twScale > 0)
                    {
                        var twGroup = group.Anchor(new Vector2(80, 80), new Vector2(1.05f, 0.48f), UIScale.None);
                        using (new UIUtility.GUIScale(twGroup.center, Easing.BubbleEase(0, 1, 1, 4, twScale)))
                        using (new UIUtility.GUIRotate(twGroup.center, 8))
                        {
                            UIResources.WindowFrame.Draw(twGroup);
                            GUI.DrawTexture(twGroup, TwitterIcon);

                            if (UIControl.IsClicked(twGroup))
                                PostTwitterScore();
                        }
                    }
                }
        }
    }

    // Functions

    string GetAnimalId(string animal)
    {
        string animalId;
        return animalById.TryGetValue(animal, out animalId) ? animalId : "u";
    }

    string GetThemeId(string theme)
    {
        return theme[0].ToString();
    }

    string GetHashedScore(int score, string animal, string theme)
    {
        string value = "" + (((score * (score + 2)) % 14)).ToString("X") + ((score)).ToString("X") + GetAnimalId(animal) + GetThemeId(theme);
        return value;
    }

    void PostFacebookScore()
    {
        var themeMan = FindObjectOfType<ThemeManager>();
        var theme = themeMan != null ? themeMan.CurrentTheme.Name : "Paradise";
        var animal = Game.Hero.name;

        var score = GetHashedScore(GameScore, animal,theme);
        var url = "http://share.example/p/animaldash/i.php?key=" + score;

        var name = "Animal Dash!";
        var caption = "Example Games";
        var desc = animal + " dashed through " + GameScore + "m of " + theme + ", you wont believe what happened next!";
        var redirectTo = "http://facebook.com/";
        var appId = "YOUR_FACEBOOK_APP_ID";
        var img = url;

        // The query is passed apart from the path, which UriBuilder escapes "?" and "#" in.
        var uri = new UriBuilder("https", "www.facebook.com", -1, "/dialog/feed", ("?app_id=" + appId + "&name=" + Uri.EscapeUriString(name) +
            "&caption=" + Uri.EscapeUriString(caption) + "&description=" + Uri.EscapeUriString(desc) + "&redirect_uri=" + Uri.EscapeUriString(redirectTo) +
            "&link=" + Uri.EscapeUriString(url) + "&picture=" + Uri.EscapeUriString(img)));

        Application.OpenURL(uri.Uri.AbsoluteUri);
    }

    void PostTwitterScore()
    {
        var themeMan = FindObjectOfType<ThemeManager>();
        var theme = themeMan != null ? themeMan.CurrentTheme.Name : "Paradise";
        var animal = Game.Hero.name;

        var score = GetHashedScore(GameScore, animal, theme);

        var url = "http://share.example/p/doyouevendrift/t.php?key=" + score;

        var tags = new List<string>
        {
            "AnimalDash",
        };
        var related = "ExampleGamesDev";
        var caption = "Scored " + GameScore + " with #" + animal;

        var appStore = string.Empty;
        #if UNITY_IOS
        appStore = "iOS";
        #elif UNITY_ANDROID
        appStore = "Android";
        #endif

        tags.Add(appStore);

        // As for Facebook; the caption is escaped as data, so its "#" stays in the text.
        var uri = new UriBuilder("https", "twitter.com", -1, "/intent/tweet/", ("?" +
            "text=" + Uri.EscapeDataString(caption) +
            "&url=" + Uri.EscapeUriString(url) +
            "&hashtags=" + Uri.EscapeUriString(string.Join(",", tags.ToArray())) +
            "&related="+ Uri.EscapeUriString(related)));

        Application.OpenURL(uri.Uri.AbsoluteUri);
    }

    /// <summary>
    /// Utility method to draw a label and a count of a number with optional rect slicing.
    /// </summary>
    /// <param name="rect">The rectangle bounds of where you want to draw the content.</param>
    /// <param name="label">The label that appears on the left-hand side.</param>
    /// <param name="count">The number that appears on the right-hand side.</param>
    void DrawLabeledCount(Rect rect, string label, int count)
    {
        var text = count + "";
        var labelSize = ScoreLabelStyle.CalcSize(label);
        var countSize = CountValueStyle.CalcSize(text);

        using (var group = new UIUtility.Group(rect).Anchor(new Vector2(rect.width, labelSize.y + countSize.y), new Vector2(0, 0.5f)))
        {
            using (new UIUtility.SkinAlignment(ScoreLabelStyle.Style, TextAnchor.MiddleLeft))
                ScoreLabelStyle.Draw(group.HeightSlice(labelSize.y, false).Offset(15,5), label);

            using (new UIUtility.SkinAlignment(CountValueStyle.Style, TextAnchor.MiddleLeft))
                CountValueStyle.Draw(group.Clone(), text);
        }
    }

    /// <summary>
    /// Utility method to draw label above a count value with optional rect slicing.
    /// </summary>
    /// <param name="rect">The rectangle bounds of where you want to draw the content.</param>
    /// <param name="label">The label that appears above.</param>
    /// <param name="count">The number that appears below.</param>
    void DrawLabeledScore(Rect rect, string label, int count) { DrawLabeledScore(rect, label, count, Color.white); }
    void DrawLabeledScore(Rect rect, string label, int count, Color color)
    {
        var text = count + "";
        var labelSize = ScoreLabelStyle.CalcSize(label);
        var countSize = ScoreValueStyle.CalcSize(text);

        using (var group = new UIUtility.Group(rect).Anchor(new Vector2(rect.width, labelSize.y + countSize.y)))
        {
            using (var row = group.HeightSlice(labelSize.y, false).Offset(0, 10).HCenter(labelSize.x))
            {
                ScoreLabelStyle.Draw(row, label);
            }

            using (new UIUtility.GUIColor(color))
            using (var row = group.HeightSlice(countSize.y, false))
            {
                ScoreValueStyle.Draw(row.HCenter(countSize.x), text);
            }
        }
    }

    // Auto-Back/Toasting Functions

    public override bool OverrideBack()
    {
        // Auto pop back to main menu if back button is pressed
        PopToMenu();
        return true;
    }

    protected void PopToMenu()
    {
        Manager.PopMenu(2);
        
        if (!(Manager.CurrentMenu is MainMenu))
            Debug.LogError("MainMenu is expected!");
    }

    protected InGameUI PopToGame()
    {
        Manager.PopMenu(1);

        if (!(Manager.CurrentMenu is InGameUI))
            Debug.LogError("InGameUI is expected before EndGameUI!");

        return Manager.CurrentMenu as InGameUI;
    }
}
