/*
 * Keeps a static cache of the local player, achievements and leaderboards, and forwards the public
 * actions to one backend chosen once in the static constructor: an Android bridge outside the
 * editor, or a fake backend stored in PlayerPrefs inside the editor. The Android and fake backends
 * report back through the private OnLoaded, OnLocalPlayerUpdated, OnAchievementsUpdated and
 * OnLeaderboardsUpdated handlers. Those handlers parse the JSON into the cached objects through
 * the Process methods and then raise the public events. The fake backend ignores or rejects most
 * calls until a login has completed. A third backend built on Playtomic is also defined; it writes
 * into the caches and load state directly.
 */
using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

using Object = UnityEngine.Object;

namespace DORDETEC
{
    public static partial class Gaming
    {
        /// <summary>
        /// Raised by ChangeLoadState with the new state, and only when the state actually changes.
        /// </summary>
        public static event Action<LoadStates> LoadStateChanged = null;
        /// <summary>
        /// Raised after each refresh in the Update context, and once after a successful load when
        /// at least one achievement is cached.
        /// </summary>
        public static event Action AchievementsUpdated = null;
        /// <summary>
        /// Raised after each refresh in the Update context, and once after a successful load when
        /// at least one leaderboard is cached.
        /// </summary>
        public static event Action LeaderboardsUpdated = null;


        /// <summary>
        /// Reflects the state driven through OnLoaded and ChangeLoadState; the fake backend keeps a
        /// separate state of its own.
        /// </summary>
        public static LoadStates LoadState { get { return Gaming.loadState; } }
        /// <summary>
        /// A single instance that ProcessLocalPlayer updates in place, so references held by
        /// callers stay current.
        /// </summary>
        public static LocalPlayer LocalPlayer { get { return Gaming.localPlayer; } }

        /// <summary>
        /// ToArray builds a new array on every read, so callers cannot change the cached lists
        /// through these properties.
        /// </summary>
        public static Achievement[] Achievements { get { return Gaming.achievements.ToArray(); } }
        public static Leaderboard[] Leaderboards { get { return Gaming.leaderboards.ToArray(); } }

        /// <summary>
        /// Delay handed to Loop.Delay by the fake backend for each simulated reply; it is read at
        /// the moment each reply is scheduled, so changing it affects later calls only.
        /// </summary>
        public static float FakeDelay = 1.0f;

        /// <summary>
        /// Loaded once from Resources and may be null; the config lookups and the fake JSON
        /// builders check for that.
        /// </summary>
        private static GamingConfig gamingConfig;
        private static LoadStates loadState = LoadStates.NotLoaded;
        private static LocalPlayer localPlayer = new LocalPlayer();
        private static List<Achievement> achievements = new List<Achievement>();
        /// <summary>
        /// Keyed by the configured achievement id, or by the platform id when no config entry
        /// matched.
        /// </summary>
        private static Dictionary<string, Achievement> achievementsByAchievementId = new Dictionary<string, Achievement>();
        /// <summary>
        /// Keyed by the id the backend reports; ProcessAchievements uses it to tell new
        /// achievements from refreshed ones.
        /// </summary>
        private static Dictionary<string, Achievement> achievementsByPlatformId = new Dictionary<string, Achievement>();
        private static List<Leaderboard> leaderboards = new List<Leaderboard>();
        /// <summary>
        /// Keyed by the configured leaderboard id, or by the platform id when no config entry
        /// matched.
        /// </summary>
        private static Dictionary<string, Leaderboard> leaderboardsByLeaderboardId = new Dictionary<string, Leaderboard>();
        /// <summary>
        /// Keyed by the id the backend reports; ProcessLeaderboards uses it to tell new
        /// leaderboards from refreshed ones.
        /// </summary>
        private static Dictionary<string, Leaderboard> leaderboardsByPlatformId = new Dictionary<string, Leaderboard>();
        /// <summary>
        /// Chosen once in the static constructor and never replaced afterwards.
        /// </summary>
        private static IGamingImpl impl;


        /// <summary>
        /// Static field initializers run before this body, so the collections already exist when a
        /// backend is constructed, and gamingConfig is assigned before CreateImplementation runs.
        /// </summary>
        static Gaming()
        {
            gamingConfig = Resources.Load<GamingConfig>("DORDETEC/GamingConfig");
            impl = CreateImplementation();
        }


        #region Multiple Platform Implementation


        /// <summary>
        /// Contract each backend fulfils. Most methods return nothing: results reach Gaming later
        /// through its private handlers, or, in the Playtomic backend, through direct writes to the
        /// caches. GetPlatformId maps a config entry to the id that backend uses.
        /// </summary>
        private interface IGamingImpl
        {
            void Login(bool isUserInitiated);
            void Logout();

            void UpdateLocalPlayer();

            string GetPlatformId(GamingConfig.Achievement achievement);
            void ShowAchievementsUi();
            void UpdateAchievements();
            void UnlockAchievement(string platformId);
            void IncrementAchievement(string platformId, int amount);
            void SetAchievement(string platformId, int value);

            string GetPlatformId(GamingConfig.Leaderboard leaderboard);
            void ShowLeaderboardsUi();
            void ShowLeaderboardUi(string platformId);
            void UpdateLeaderboards();
            void PostScore(string platformId, long score, string scoreTag);
        }


        /// <summary>
        /// Forwards each call by method name to a Java object; that object answers through the
        /// callbacks registered in the constructor.
        /// </summary>
        private class AndroidGamingImpl : IGamingImpl, IDisposable
        {
            private AndroidJavaObject javaInstance = null;


            public AndroidGamingImpl()
            {
                // Each entry pairs a callback name with a value built by
                // InteropUtils.CreateResponseCallback around one of Gaming's static handlers; the
                // Java side receives the whole set as a single JSON string through init.
                var callbacks = new JsonObject();
                callbacks.Add("onLoaded", InteropUtils.CreateResponseCallback<GamingErrors, JsonObject>(OnLoaded, true));
                callbacks.Add("onLocalPlayerUpdated", InteropUtils.CreateResponseCallback<GamingErrors, JsonObject>(OnLocalPlayerUpdated, true));
                callbacks.Add("onAchievementsUpdated", InteropUtils.CreateResponseCallback<GamingErrors, JsonArray>(OnAchievementsUpdated, true));
                callbacks.Add("onLeaderboardsUpdated", InteropUtils.CreateResponseCallback<GamingErrors, JsonArray>(OnLeaderboardsUpdated, true));

                // The Java object comes from a static getGaming method; init is the last step of
                // construction, so every later call finds the callbacks already registered.
                javaInstance = new AndroidJavaClass("com.alvelin.sjunity.GameActivity").CallStatic<AndroidJavaObject>("getGaming");
                javaInstance.Call("init", callbacks.ToString());
            }


            /// <summary>
            /// Releases the Java reference and clears the field, so calling Dispose a second time
            /// does nothing.
            /// </summary>
            public void Dispose()
            {
                if (javaInstance != null)
                {
                    javaInstance.Dispose();
                    javaInstance = null;
                }
            }


            #region Managing Login


            /// <summary>
            /// Both calls pass straight through to the Java object; the login flag is sent
            /// unchanged.
            /// </summary>
            public void Login(bool isUserInitiated) { javaInstance.Call("login", isUserInitiated); }
            public void Logout() { javaInstance.Call("logout"); }


            #endregion


            #region Managing Local Player


            public void UpdateLocalPlayer() { javaInstance.Call("updateLocalPlayer"); }


            #endregion


            #region Managing Achievements


            /// <summary>
            /// Android maps config entries to their Google Play id, so achievements cached from
            /// this backend carry that id as platformId.
            /// </summary>
            public string GetPlatformId(GamingConfig.Achievement config) { return config.GooglePlayId; }
            public void ShowAchievementsUi() { javaInstance.Call("showAchievementsUi"); }
            public void UpdateAchievements() { javaInstance.Call("updateAchievements"); }
            public void UnlockAchievement(string platformId) { javaInstance.Call("unlockAchievement", platformId); }
            public void IncrementAchievement(string platformId, int amount) { javaInstance.Call("incrementAchievement", platformId, amount); }
            public void SetAchievement(string platformId, int value) { javaInstance.Call("setAchievement", platformId, value); }


            #endregion


            #region Managing Leaderboards


            /// <summary>
            /// Leaderboards are likewise identified by their Google Play id on Android.
            /// </summary>
            public string GetPlatformId(GamingConfig.Leaderboard config) { return config.GooglePlayId; }
            public void ShowLeaderboardsUi() { javaInstance.Call("showLeaderboardsUi"); }
            public void ShowLeaderboardUi(string platformId) { javaInstance.Call("showLeaderboardUi", platformId); }
            public void UpdateLeaderboards() { javaInstance.Call("updateLeaderboards"); }
            /// <summary>
            /// A null score tag is sent as an empty string.
            /// </summary>
            public void PostScore(string platformId, long scoreValue, string scoreTag) { javaInstance.Call("postScore", platformId, scoreValue, scoreTag ?? string.Empty); }


            #endregion
        }


        /// <summary>
        /// Editor backend that simulates a signed-in player. Progress and scores persist in
        /// PlayerPrefs under keys built from KeyFormat, and replies arrive on the next tick or
        /// after Gaming.FakeDelay.
        /// </summary>
        private class FakeGamingImpl : IGamingImpl
        {
            /// <summary>
            /// Prefix for every PlayerPrefs key this backend writes; {0} receives the part that is
            /// specific to the key.
            /// </summary>
            private const string KeyFormat = "DORDETEC.Gaming.Fake.{0}";


            /// <summary>
            /// State of the simulated session, kept apart from Gaming.loadState; it gates every
            /// simulated call.
            /// </summary>
            private LoadStates loadState = LoadStates.NotLoaded;
            /// <summary>
            /// Fixed player data reported on load and by UpdateLocalPlayer.
            /// </summary>
            private JsonObject localPlayerJson = new JsonObject
            {
                { "playerId", "FAKE_GAMING_PLAYER_ID" },
                { "displayName", "Fake Player" },
                { "title", "Cool Game Debugger" },
            };


            #region Managing Login


            /// <summary>
            /// Nonzero once a login has succeeded; it lets a later automatic login succeed too,
            /// until Logout clears it.
            /// </summary>
            private static readonly string IsLoginSavedKey = string.Format(KeyFormat, "IsLoginSaved");

            public void Login(bool isUserInitiated)
            {
                // The work is deferred to the next tick, so OnLoaded never fires inside the
                // caller's own Login call.
                Loop.NextTick(() =>
                {
                    // Login is ignored while loading or already loaded, so repeated calls do not
                    // restart the delay.
                    if (this.loadState != LoadStates.NotLoaded) return;

                    this.loadState = LoadStates.Loading;
                    // PendingAction makes Gaming switch to Loading for the length of the simulated
                    // wait.
                    OnLoaded(GamingErrors.PendingAction, null);

                    Loop.Delay(() =>
                    {
                        // Example: on a first launch with isUserInitiated false and no saved flag,
                        // GetInt returns 0, so the login fails with NotLoggedIn; after one
                        // user-initiated login the flag is 1 and later silent logins succeed.
                        if (isUserInitiated || PlayerPrefs.GetInt(IsLoginSavedKey) != 0)
                        {
                            this.loadState = LoadStates.Loaded;
                            PlayerPrefs.SetInt(IsLoginSavedKey, 1);
                            PlayerPrefs.Save();

                            // Sends the three sections OnLoaded reads: localPlayer, achievements
                            // and leaderboards.
                            OnLoaded(GamingErrors.None, new JsonObject
                            {
                                { "localPlayer", this.localPlayerJson },
                                { "achievements", CreateAchievementsJson() },
                                { "leaderboards", CreateLeaderboardsJson() },
                            });
                        }
                        else
                        {
                            // The session goes back to NotLoaded, so a later Login can try again.
                            this.loadState = LoadStates.NotLoaded;
                            OnLoaded(GamingErrors.NotLoggedIn, null);
                        }
                    }, Gaming.FakeDelay);
                });
            }


            public void Logout()
            {
                Loop.NextTick(() =>
                {
                    // Only a loaded session can log out; clearing the saved flag makes the next
                    // automatic login fail.
                    if (this.loadState != LoadStates.Loaded) return;

                    this.loadState = LoadStates.NotLoaded;
                    PlayerPrefs.SetInt(IsLoginSavedKey, 0);
                    PlayerPrefs.Save();

                    // NotLoggedIn drives Gaming's own state to NotLoaded.
                    OnLoaded(GamingErrors.NotLoggedIn, null);
                });
            }


            #endregion


            #region Managing Local Player


            public void UpdateLocalPlayer()
            {
                // Uses only the delay, with no tick guard; the session state is checked when the
                // delay ends, not when the method is called.
                Loop.Delay(() =>
                {
                    if (this.loadState != LoadStates.Loaded)
                    {
                        // OnLocalPlayerUpdated drops errors, so a call made before login has no
                        // visible effect.
                        OnLocalPlayerUpdated(GamingErrors.NotLoggedIn, null);
                        return;
                    }

                    OnLocalPlayerUpdated(GamingErrors.None, this.localPlayerJson);
                }, Gaming.FakeDelay);
            }


            #endregion


            #region Managing Achievements


            /// <summary>
            /// In the fake backend the platform id is the configured achievement id, so both cache
            /// keys hold the same value.
            /// </summary>
            public string GetPlatformId(GamingConfig.Achievement achievement) { return achievement.AchievementId; }


            public void ShowAchievementsUi()
            {
                // Does nothing before login; after login it only logs.
                if (this.loadState != LoadStates.Loaded) return;

                Debug.Log("Gaming would show achievements UI here, but that functionality is not implemented for the fake backend.");
            }


            /// <summary>
            /// Keys follow KeyFormat. For example, platform id "X" and property "CurrentValue" give
            /// "DORDETEC.Gaming.Fake.Achievement.X.CurrentValue".
            /// </summary>
            private string GetAchievementKey(string platformId, string property) { return string.Format(KeyFormat, "Achievement." + platformId + "." + property); }


            private JsonArray CreateAchievementsJson()
            {
                var achievementsJson = new JsonArray();
                // A null config yields an empty array rather than an error.
                for (int i = 0; gamingConfig != null && i < gamingConfig.Achievements.Length; i++)
                {
                    var config = gamingConfig.Achievements[i];
                    var platformId = GetPlatformId(config);
                    // A missing key reads as 0, so an achievement that was never touched starts
                    // with zero progress.
                    var currentValue = PlayerPrefs.GetInt(GetAchievementKey(platformId, "CurrentValue"));

                    achievementsJson.Add(new JsonObject
                    {
                        { "platformId", platformId },
                        { "achievementType", config.TargetValue <= 1 ? (int)AchievementTypes.Standard : (int)AchievementTypes.Incremental },
                        { "name", platformId },
                        { "description", "This is the fake description for achievement " + platformId + "." },
                        { "state", currentValue < Mathf.Max(config.TargetValue, 1) ? (int)AchievementStates.Revealed : (int)AchievementStates.Unlocked },
                        { "currentValue", Mathf.Clamp(currentValue, 0, Mathf.Max(config.TargetValue, 1)) },
                        { "targetValue", Mathf.Max(config.TargetValue, 1) },
                    });
                }
                return achievementsJson;
            }


            /// <summary>
            /// Sends a fresh snapshot of every configured achievement after the delay.
            /// </summary>
            public void UpdateAchievements()
            {
                Loop.Delay(() =>
                {
                    // When the session is not loaded the handler still runs, but
                    // OnAchievementsUpdated ignores the error.
                    if (this.loadState != LoadStates.Loaded) OnAchievementsUpdated(GamingErrors.NotLoggedIn, null);
                    else OnAchievementsUpdated(GamingErrors.None, CreateAchievementsJson());
                }, Gaming.FakeDelay);
            }


            public void UnlockAchievement(string platformId)
            {
                Loop.Delay(() =>
                {
                    if (this.loadState != LoadStates.Loaded) return;
                    // The lookup goes through Gaming by achievement id, which matches here because
                    // platform and achievement ids are equal; unknown ids are ignored.
                    var achievement = Gaming.GetAchievement(platformId);
                    if (achievement == null) return;

                    var currentValueKey = GetAchievementKey(platformId, "CurrentValue");
                    // The saved progress becomes the achievement's TargetValue; no reply is sent,
                    // so the cache only changes on the next UpdateAchievements.
                    PlayerPrefs.SetInt(currentValueKey, achievement.TargetValue);
                    PlayerPrefs.Save();
                }, Gaming.FakeDelay);
            }


            public void IncrementAchievement(string platformId, int amount)
            {
                Loop.Delay(() =>
                {
                    if (this.loadState != LoadStates.Loaded) return;
                    var achievement = GetAchievement(platformId);
                    if (achievement == null) return;

                    var currentValueKey = GetAchievementKey(platformId, "CurrentValue");
                    // Example: saved 8, amount 5 and TargetValue 10 give 10; saved 2 and amount -5
                    // give 0.
                    PlayerPrefs.SetInt(currentValueKey, Mathf.Clamp(PlayerPrefs.GetInt(currentValueKey) + amount, 0, achievement.TargetValue));
                    PlayerPrefs.Save();
                }, Gaming.FakeDelay);
            }


            public void SetAchievement(string platformId, int value)
            {
                Loop.Delay(() =>
                {
                    if (this.loadState != LoadStates.Loaded) return;
                    var achievement = GetAchievement(platformId);
                    if (achievement == null) return;

                    var currentValueKey = GetAchievementKey(platformId, "CurrentValue");
                    // The saved value is the lower bound, so progress never goes down: with saved
                    // 3 and target 10, value 2 keeps 3, value 7 gives 7 and value 12 gives 10.
                    PlayerPrefs.SetInt(currentValueKey, Mathf.Clamp(value, PlayerPrefs.GetInt(currentValueKey), achievement.TargetValue));
                    PlayerPrefs.Save();
                }, Gaming.FakeDelay);
            }


            #endregion


            #region Managing Leaderboards


            public string GetPlatformId(GamingConfig.Leaderboard leaderboard) { return leaderboard.LeaderboardId; }
            /// <summary>
            /// Same key scheme as achievements, under a Leaderboard segment.
            /// </summary>
            public string GetLeaderboardKey(string platformId, string property) { return string.Format(KeyFormat, "Leaderboard." + platformId + "." + property); }


            public void ShowLeaderboardsUi()
            {
                if (this.loadState != LoadStates.Loaded) return;

                Debug.Log("Gaming would show leaderboards UI here, but that functionality is not implemented for the fake backend.");
            }


            public void ShowLeaderboardUi(string platformId)
            {
                if (this.loadState != LoadStates.Loaded) return;

                Debug.Log("Gaming would show leaderboard UI for '" + platformId + "' here, but that functionality is not implemented for the fake backend.");
            }


            /// <summary>
            /// Produces one entry per configured leaderboard with a single all-time public
            /// standing. A stored score gives rank 1; without one, rank and score are 0 and the tag
            /// is empty.
            /// </summary>
            private JsonArray CreateLeaderboardsJson()
            {
                var leaderboardsJson = new JsonArray();
                for (int i = 0; gamingConfig != null && i < gamingConfig.Leaderboards.Length; i++)
                {
                    var config = gamingConfig.Leaderboards[i];

                    var scoreKey = GetLeaderboardKey(GetPlatformId(config), "Score");
                    long score = 0;
                    long rank = 0;
                    string scoreTag = string.Empty;
                    // HasKey tells a posted score apart from a score that was never posted.
                    if (PlayerPrefs.HasKey(scoreKey))
                    {
                        score = PlayerPrefs.GetInt(scoreKey);
                        rank = 1;
                        scoreTag = PlayerPrefs.GetString(GetLeaderboardKey(GetPlatformId(config), "ScoreTag"));
                    }

                    // The order is fixed to LargerIsBetter, and the name is the configured
                    // leaderboard id.
                    leaderboardsJson.Add(
                        new JsonObject
                        {
                            { "platformId", GetPlatformId(config) },
                            { "name", config.LeaderboardId },
                            { "order", (int)LeaderboardOrders.LargerIsBetter },
                            {
                                "standings",
                                new JsonArray
                                {
                                    new JsonObject
                                    {
                                        { "timeScope", (int)LeaderboardTimeScopes.AllTime },
                                        { "playerScope", (int)LeaderboardPlayerScopes.Public },
                                        { "rank", rank },
                                        { "score", score },
                                        { "scoreTag", scoreTag },
                                    }
                                }
                            },
                        });
                }
                return leaderboardsJson;
            }


            /// <summary>
            /// Sends a snapshot of every configured leaderboard after the delay, or NotLoggedIn
            /// when the session is not loaded.
            /// </summary>
            public void UpdateLeaderboards()
            {
                Loop.Delay(() =>
                {
                    if (this.loadState != LoadStates.Loaded) OnLeaderboardsUpdated(GamingErrors.NotLoggedIn, null);
                    else OnLeaderboardsUpdated(GamingErrors.None, CreateLeaderboardsJson());
                }, Gaming.FakeDelay);
            }


            /// <summary>
            /// Unlike the other fake calls, this writes immediately, with no load-state check and
            /// no reply; the score appears on the next load or UpdateLeaderboards. PlayerPrefs
            /// stores ints, so the long is cast.
            /// </summary>
            public void PostScore(string platformId, long score, string scoreTag)
            {
                // The key follows KeyFormat. For example, platform id "X" gives
                // "DORDETEC.Gaming.Fake.Leaderboard.X.Score".
                PlayerPrefs.SetInt(GetLeaderboardKey(platformId, "Score"), (int)score);
                PlayerPrefs.SetString(GetLeaderboardKey(platformId, "ScoreTag"), scoreTag);
                PlayerPrefs.Save();
            }


            #endregion
        }


        private partial class PlaytomicGamingImpl : IGamingImpl
        {
            /// <summary>
            /// Same prefix as the fake backend, so both read and write the same PlayerPrefs entries
            /// for matching ids.
            /// </summary>
            private const string KeyFormat = "DORDETEC.Gaming.Fake.{0}";

            /// <summary>
            /// Registers one leaderboard straight into Gaming's caches, with platform id "derp" and
            /// id "Main"; UpdateLeaderboard later finds it by "Main".
            /// </summary>
            public PlaytomicGamingImpl()
            {
                var leaderboard = new Leaderboard
                {
                    platformId = "derp",
                    leaderboardId = "Main",
                };
                leaderboards.Add(leaderboard);
                leaderboardsByPlatformId.Add(leaderboard.platformId, leaderboard);
                leaderboardsByLeaderboardId.Add(leaderboard.leaderboardId, leaderboard);
            }

            /// <summary>
            /// Indexed by the integer value of a LeaderboardTimeScopes, so its order has to follow
            /// that enum.
            /// </summary>
            static string[] ScopeToMode = { "alltime", "last7days", "today" };

            #region IGamingImpl

            /// <summary>
            /// Drives Gaming's state directly and synchronously, so listeners see Loading and then
            /// Loaded within this one call.
            /// </summary>
            public void Login(bool isUserInitiated)
            {
                Gaming.ChangeLoadState(LoadStates.Loading);
                Playtomic.Initialize("YOUR_PLAYTOMIC_PUBLIC_KEY", "YOUR_PLAYTOMIC_PRIVATE_KEY", "http://playtomic-server.example/");
                Gaming.ChangeLoadState(LoadStates.Loaded);
            }

            /// <summary>
            /// Only changes Gaming's state; no request is made.
            /// </summary>
            public void Logout() { Gaming.ChangeLoadState(LoadStates.NotLoaded); }

            public void UpdateLocalPlayer() { }

            public string GetPlatformId(GamingConfig.Achievement achievement) { return achievement.AchievementId; }

            public void ShowAchievementsUi()
            {
                // Checks Gaming's own state, since this backend keeps none of its own.
                if (Gaming.loadState != LoadStates.Loaded) return;

                Debug.Log("Gaming would show achievements UI here, but that functionality is not implemented for the fake backend.");
            }

            private string GetAchievementKey(string platformId, string property) { return string.Format(KeyFormat, "Achievement." + platformId + "." + property); }

            public void UpdateAchievements()
            {
                Playtomic.Achievements.List(null, (achievements, response) => {
                });
            }

            public void UnlockAchievement(string platformId) {}

            public void IncrementAchievement(string platformId, int amount) {}

            public void SetAchievement(string platformId, int value) {}

            public string GetPlatformId(GamingConfig.Leaderboard leaderboard) { return leaderboard.LeaderboardId; }

            public string GetLeaderboardKey(string platformId, string property) { return string.Format(KeyFormat, "Leaderboard." + platformId + "." + property); }


            public void ShowLeaderboardsUi()
            {
                if (Gaming.loadState != LoadStates.Loaded) return;

                Debug.Log("Gaming would show leaderboards UI here, but that functionality is not implemented for the fake backend.");
            }

            /// <summary>
            /// Refreshes the standings before logging.
            /// </summary>
            public void ShowLeaderboardUi(string platformId)
            {
                if (Gaming.loadState != LoadStates.Loaded) return;
                UpdateLeaderboards();

                Debug.Log("Gaming would show leaderboard UI for '" + platformId + "' here, but that functionality is not implemented for the fake backend.");
            }

            /// <summary>
            /// Three separate requests; each reply writes only the slot for its own scope.
            /// </summary>
            public void UpdateLeaderboards()
            {
                UpdateLeaderboard(LeaderboardTimeScopes.Today);
                UpdateLeaderboard(LeaderboardTimeScopes.ThisWeek);
                UpdateLeaderboard(LeaderboardTimeScopes.AllTime);
            }

            void UpdateLeaderboard(LeaderboardTimeScopes scope)
            {
                // Read once, so the reply filter compares against the same id that was sent in the
                // request.
                var userId = UserId;
                // Asks for the top 10 of the "highscores" table, highest first, with one entry per
                // player.
                var options = new PLeaderboardOptions {
                    table = "highscores",
                    playerid = userId,
                    perpage = 10,
                    highest = true,
                    allowduplicates = false,
                    mode = ScopeToMode[(int)scope],
                };
                Playtomic.Leaderboards.List(options, (scores, numscores, response) => {
                    if (response.success) {
                        var leaderboard = Gaming.GetLeaderboard("Main");
                        // Rank -1 marks that the player was not found in the returned page; in
                        // that case the stored standing is left as it was.
                        var standing = new LeaderboardStanding {
                            rank = -1
                        };
                        foreach (var score in scores) {
                            // If the player appears more than once, the last match wins.
                            if (score.playerid == userId) {
                                standing = new LeaderboardStanding {
                                    rank = score.rank,
                                    score = score.points,
                                };
                            }
                            Debug.Log(score.playername + ": " + score.points);
                        }
                        if (standing.rank >= 0) {
                            // Only TimeScope is set, so the slot uses the default player scope.
                            var v = new LeaderboardVariant {
                                TimeScope = scope,
                            };
                            // Writes straight into the cached leaderboard; no update event is
                            // raised here.
                            leaderboard.standings[v.Index] = standing;
                        }
                    }
                });
            }

            /// <summary>
            /// Sends the score to the server and, without waiting for the reply, also stores it
            /// locally under the fake-style keys; when the server replies, all three scopes are
            /// refreshed.
            /// </summary>
            public void PostScore(string platformId, long score, string scoreTag)
            {
                Debug.Log("Posting score "+score);
                var parameters = new PlayerScore {
                    playerid = UserId, playername = UserId, points = (int)score,
                    table = "highscores", allowduplicates = true,
                };
                Playtomic.Leaderboards.Save(parameters, (r) => {
                    Debug.Log("Score posting: " + (r.success? "Success!" : r.errormessage));
                    UpdateLeaderboards();
                });
                PlayerPrefs.SetInt(GetLeaderboardKey(platformId, "Score"), (int)score);
                PlayerPrefs.SetString(GetLeaderboardKey(platformId, "ScoreTag"), scoreTag);
                PlayerPrefs.Save();
            }

            #endregion
        }


        /// <summary>
        /// Editor runs get the fake backend; every other run gets the Android one.
        /// </summary>
        private static IGamingImpl CreateImplementation()
        {
            if (!Application.isEditor)
            {
                return new AndroidGamingImpl();
            }
            return new FakeGamingImpl();
        }


        #endregion


        #region Managing Login


        /// <summary>
        /// For the Android and fake backends, the outcome arrives later through OnLoaded.
        /// </summary>
        public static void Login(bool isUserInitiated) { impl.Login(isUserInitiated); }
        public static void Logout() { impl.Logout(); }


        /// <summary>
        /// Central handler for login results. None fills the caches (when a state object comes with
        /// it) and moves to Loaded, PendingAction moves to Loading, and any other error moves to
        /// NotLoaded. A None result with a null stateJson still counts as loaded.
        /// </summary>
        private static void OnLoaded(GamingErrors err, JsonObject stateJson)
        {
            if (err == GamingErrors.None)
            {
                if (stateJson != null)
                {
                    // The Load context keeps the Process methods from raising events or per-item
                    // OnUpdated calls; the events are raised below instead.
                    ProcessLocalPlayer((JsonObject)(stateJson["localPlayer"]), ProcessingContexts.Load);
                    ProcessAchievements((JsonArray)(stateJson["achievements"]), ProcessingContexts.Load);
                    ProcessLeaderboards((JsonArray)(stateJson["leaderboards"]), ProcessingContexts.Load);
                }

                // We invoke these updated methods since a lot of initialization really begins after the state is loaded
                if (Achievements.Length > 0 && AchievementsUpdated != null) AchievementsUpdated();
                if (Leaderboards.Length > 0 && LeaderboardsUpdated != null) LeaderboardsUpdated();
                // The state changes last, so LoadStateChanged listeners find the caches already
                // filled.
                ChangeLoadState(LoadStates.Loaded);
            }
            else if (err == GamingErrors.PendingAction)
            {
                ChangeLoadState(LoadStates.Loading);
            }
            else
            {
                ChangeLoadState(LoadStates.NotLoaded);
            }
        }


        /// <summary>
        /// Equal states are dropped, so listeners see only real transitions. Example: a fake login
        /// gives Loading and then Loaded, two events; a second PendingAction while already Loading
        /// adds none.
        /// </summary>
        private static void ChangeLoadState(LoadStates nextLoadState)
        {
            if (loadState == nextLoadState) return;

            loadState = nextLoadState;
            if (LoadStateChanged != null) LoadStateChanged(nextLoadState);
        }


        #endregion


        #region Managing Local Player


        /// <summary>
        /// The result arrives through OnLocalPlayerUpdated.
        /// </summary>
        public static void UpdateLocalPlayer() { impl.UpdateLocalPlayer(); }


        /// <summary>
        /// Errors are dropped silently; the cached player keeps its previous values.
        /// </summary>
        private static void OnLocalPlayerUpdated(GamingErrors err, JsonObject localPlayerJson)
        {
            if (err != GamingErrors.None) return;

            ProcessLocalPlayer(localPlayerJson, ProcessingContexts.Update);
        }


        /// <summary>
        /// Only keys present in the JSON overwrite fields, so a partial object leaves the other
        /// fields as they were.
        /// </summary>
        private static void ProcessLocalPlayer(JsonObject localPlayerJson, ProcessingContexts context)
        {
            // Update cached local player
            if (localPlayerJson.ContainsKey("playerId")) localPlayer.playerId = (string)localPlayerJson["playerId"];
            if (localPlayerJson.ContainsKey("displayName")) localPlayer.displayName = (string)localPlayerJson["displayName"];
            if (localPlayerJson.ContainsKey("title")) localPlayer.title = (string)localPlayerJson["title"];

            // Notify local player of updates on updates   
            if (context == ProcessingContexts.Update) localPlayer.OnUpdated();
        }


        #endregion


        #region Managing Achievements


        /// <summary>
        /// Looks up by configured achievement id, not by platform id; an unknown id returns null.
        /// </summary>
        public static Achievement GetAchievement(string achievementId)
        {
            Achievement achievement = null;
            achievementsByAchievementId.TryGetValue(achievementId, out achievement);
            return achievement;
        }

        public static void ShowAchievementsUi() { impl.ShowAchievementsUi(); }
        public static void UpdateAchievements() { impl.UpdateAchievements(); }


        /// <summary>
        /// A null achievement is logged and ignored; otherwise the backend receives the
        /// achievement's platform id.
        /// </summary>
        public static void UnlockAchievement(Achievement achievement)
        {
            if (achievement == null)
            {
                Debug.LogError("Gaming unable to unlock null achievement.");
                return;
            }

            impl.UnlockAchievement(achievement.platformId);
        }


        /// <summary>
        /// The default step is 1; any amount, including a negative one, is passed to the backend
        /// unchanged.
        /// </summary>
        public static void IncrementAchievement(Achievement achievement, int amount = 1)
        {
            if (achievement == null)
            {
                Debug.LogError("Gaming unable to increment null achievement.");
                return;
            }

            impl.IncrementAchievement(achievement.platformId, amount);
        }


        /// <summary>
        /// The backend decides how the value is applied; the fake backend never lowers saved
        /// progress.
        /// </summary>
        public static void SetAchievement(Achievement achievement, int value)
        {
            if (achievement == null)
            {
                Debug.LogError("Gaming unable to set null achievement.");
                return;
            }

            impl.SetAchievement(achievement.platformId, value);
        }


        /// <summary>
        /// Scans the config linearly and compares each entry through the backend's GetPlatformId,
        /// so Android matches Google Play ids and the fake backend matches achievement ids. The
        /// first match wins; the result is null when there is no config or no match.
        /// </summary>
        private static GamingConfig.Achievement GetAchievementConfig(string platformId)
        {
            if (gamingConfig == null) return null;

            for (int i = 0; i < gamingConfig.Achievements.Length; i++)
            {
                var config = gamingConfig.Achievements[i];
                if (impl.GetPlatformId(config) == platformId) return config;
            }

            return null;
        }


        /// <summary>
        /// Errors are dropped; the cached achievements stay unchanged.
        /// </summary>
        private static void OnAchievementsUpdated(GamingErrors err, JsonArray achievementsJson)
        {
            if (err != GamingErrors.None) return;
            ProcessAchievements(achievementsJson, ProcessingContexts.Update);
        }


        /// <summary>
        /// Matches each entry by platform id: unknown ones are created and registered in all three
        /// collections, and known ones are refreshed in place. In both cases only keys present in
        /// the JSON overwrite fields.
        /// </summary>
        private static void ProcessAchievements(JsonArray achievementsJson, ProcessingContexts context)
        {
            var updatedAchievements = new List<Achievement>();

            Debug.Log("Gaming loading updates for " + achievementsJson.Count + " achievements.");
            for (int i = 0; i < achievementsJson.Count; i++)
            {
                var achievementJson = (JsonObject)(achievementsJson[i]);
                var platformId = (string)(achievementJson["platformId"]);

                // Update the cached achievement
                Achievement achievement = null;
                if (!achievementsByPlatformId.TryGetValue(platformId, out achievement))
                {
                    Debug.Log("Gaming initializing achievement '" + platformId + "'.");

                    var config = GetAchievementConfig(platformId);
                    string achievementId;
                    if (config == null)
                    {
                        Debug.LogWarning("Gaming got achivement with platformId '" + platformId + "' that did not have matching achievement configured.");
                        // Without a config entry, the platform id doubles as the achievement id,
                        // so GetAchievement still finds the achievement by that id.
                        achievementId = platformId;
                    }
                    else
                    {
                        achievementId = config.AchievementId;
                    }

                    achievement = new Achievement { platformId = platformId, achievementId = achievementId };
                    achievements.Add(achievement);
                    achievementsByPlatformId.Add(platformId, achievement);
                    // Dictionary.Add throws on a duplicate key, so two platform ids that resolve
                    // to the same achievement id stop processing here.
                    achievementsByAchievementId.Add(achievementId, achievement);
                }
                else
                {
                    // Only achievements that already existed receive OnUpdated below; new ones are
                    // announced through the AchievementsUpdated event alone.
                    updatedAchievements.Add(achievement);
                }

                if (achievementJson.ContainsKey("achievementType")) achievement.achievementType = achievementJson["achievementType"].ToEnum<AchievementTypes>();
                if (achievementJson.ContainsKey("name")) achievement.name = (string)achievementJson["name"];
                if (achievementJson.ContainsKey("description")) achievement.description = (string)achievementJson["description"];
                if (achievementJson.ContainsKey("state")) achievement.state = achievementJson["state"].ToEnum<AchievementStates>();
                // Convert.ChangeType accepts whatever numeric type the JSON parser produced, such
                // as long or double.
                if (achievementJson.ContainsKey("currentValue")) achievement.currentValue = (int)Convert.ChangeType(achievementJson["currentValue"], typeof(int));
                if (achievementJson.ContainsKey("targetValue")) achievement.targetValue = (int)Convert.ChangeType(achievementJson["targetValue"], typeof(int));
            }

            // Notify achievements on updates   
            if (context == ProcessingContexts.Update)
            {
                // The global event fires first, then the per-achievement notifications, and both
                // only in the Update context.
                if (AchievementsUpdated != null) AchievementsUpdated();
                for (int i = 0; i < updatedAchievements.Count; i++) updatedAchievements[i].OnUpdated();
            }
        }


        #endregion


        #region Managing Leaderboards


        /// <summary>
        /// Looks up by configured leaderboard id, not by platform id; an unknown id returns null.
        /// </summary>
        public static Leaderboard GetLeaderboard(string leaderboardId)
        {
            Leaderboard leaderboard = null;
            leaderboardsByLeaderboardId.TryGetValue(leaderboardId, out leaderboard);
            return leaderboard;
        }

        public static void UpdateLeaderboards() { impl.UpdateLeaderboards(); }


        public static void ShowLeaderboardsUi() { impl.ShowLeaderboardsUi(); }


        public static void ShowLeaderboardUi(Leaderboard leaderboard)
        {
            impl.ShowLeaderboardUi(leaderboard.platformId);
        }


        /// <summary>
        /// A null scoreTag is passed through; the Android backend sends it as an empty string.
        /// </summary>
        public static void PostScore(Leaderboard leaderboard, long scoreValue, string scoreTag)
        {
            impl.PostScore(leaderboard.platformId, scoreValue, scoreTag);
        }


        /// <summary>
        /// Same linear scan as GetAchievementConfig, matching leaderboards through the backend's
        /// GetPlatformId.
        /// </summary>
        private static GamingConfig.Leaderboard GetLeaderboardConfig(string platformId)
        {
            if (gamingConfig == null) return null;

            for (int i = 0; i < gamingConfig.Leaderboards.Length; i++)
            {
                var config = gamingConfig.Leaderboards[i];
                if (impl.GetPlatformId(config) == platformId) return config;
            }

            return null;
        }


        /// <summary>
        /// Errors are dropped; the cached leaderboards stay unchanged.
        /// </summary>
        private static void OnLeaderboardsUpdated(GamingErrors err, JsonArray leaderboardsJson)
        {
            if (err != GamingErrors.None) return;
            ProcessLeaderboards(leaderboardsJson, ProcessingContexts.Update);
        }


        /// <summary>
        /// Uses the same create-or-refresh scheme as ProcessAchievements and also fills the
        /// standings.
        /// </summary>
        private static void ProcessLeaderboards(JsonArray leaderboardsJson, ProcessingContexts context)
        {
            var updatedLeaderboards = new List<Leaderboard>();

            Debug.Log("Gaming loading updates for " + leaderboardsJson.Count + " leaderboards.");
            for (int i = 0; i < leaderboardsJson.Count; i++)
            {
                var leaderboardJson = (JsonObject)(leaderboardsJson[i]);
                var platformId = (string)(leaderboardJson["platformId"]);

                // Update the cached leaderboard
                Leaderboard leaderboard = null;
                if (!leaderboardsByPlatformId.TryGetValue(platformId, out leaderboard))
                {
                    Debug.Log("Gaming initializing leaderboard '" + platformId + "'.");

                    var config = GetLeaderboardConfig(platformId);
                    string leaderboardId;
                    if (config == null)
                    {
                        Debug.LogWarning("Gaming got leaderboard with platformId '" + platformId + "' that did not have matching leaderboard configured.");
                        leaderboardId = platformId;
                    }
                    else
                    {
                        leaderboardId = config.LeaderboardId;
                    }

                    leaderboard = new Leaderboard { platformId = platformId, leaderboardId = leaderboardId };
                    leaderboards.Add(leaderboard);
                    leaderboardsByPlatformId.Add(platformId, leaderboard);
                    // Dictionary.Add throws on a duplicate key, so two platform ids that resolve
                    // to the same leaderboard id stop processing here.
                    leaderboardsByLeaderboardId.Add(leaderboardId, leaderboard);
                }
                else
                {
                    // Only leaderboards that already existed receive OnUpdated below.
                    updatedLeaderboards.Add(leaderboard);
                }

                if (leaderboardJson.ContainsKey("name")) leaderboard.name = (string)leaderboardJson["name"];
                if (leaderboardJson.ContainsKey("order")) leaderboard.order = leaderboardJson["order"].ToEnum<LeaderboardOrders>();
                // Only the standings listed in the JSON are replaced; other slots keep their
                // earlier values.
                if (leaderboardJson.ContainsKey("standings"))
                {
                    var standingsJson = (JsonArray)leaderboardJson["standings"];
                    for (int s = 0; s < standingsJson.Count; s++)
                    {
                        var standingJson = (JsonObject)(standingsJson[s]);
                        // The time scope and player scope of each standing pick its slot through
                        // LeaderboardVariant.Index.
                        var variant = new LeaderboardVariant
                        {
                            TimeScope = standingJson["timeScope"].ToEnum<LeaderboardTimeScopes>(),
                            PlayerScope = standingJson["playerScope"].ToEnum<LeaderboardPlayerScopes>(),
                        };

                        // Rank and score are converted from whatever numeric type the JSON parser
                        // produced.
                        leaderboard.standings[variant.Index] = new LeaderboardStanding
                        {
                            rank = (long)Convert.ChangeType(standingJson["rank"], typeof(long)),
                            score = (long)Convert.ChangeType(standingJson["score"], typeof(long)),
                        };
                    }
                }
            }

            // Notify leaderboards on updates   
            if (context == ProcessingContexts.Update)
            {
                // The global event fires first, then the per-leaderboard notifications, and both
                // only in the Update context.
                if (LeaderboardsUpdated != null) LeaderboardsUpdated();
                for (int i = 0; i < updatedLeaderboards.Count; i++) updatedLeaderboards[i].OnUpdated();
            }
        }


        #endregion


        /// <summary>
        /// Load suppresses notifications while OnLoaded fills the caches; Update raises them after
        /// a refresh.
        /// </summary>
        private enum ProcessingContexts { Load, Update }
    }
}
