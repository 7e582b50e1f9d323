/*
 * A static front for loading and showing one interstitial ad. The static constructor picks a
 * backend: on devices it wraps a Java object, and in the editor it uses a fake that answers on the
 * next Loop tick. Both backends report back through OnInterstitialLoad, which turns an error code
 * into a load state, and OnInterstitialFinished, which raises InterstitialFinished. A caller calls
 * LoadInterstitial, waits for InterstitialLoadStateChanged to report Loaded, then calls
 * ShowInterstitial. The config is read once, when the class is first initialized.
 */
using UnityEngine;
using System;
using SimpleJson;

namespace DORDETEC
{
    public static class Ads
    {
        /// <summary>
        /// Read during static initialization. CreateInterstitialJson reads Tags, TestDevices and
        /// MainInterstitial from it on every load request.
        /// </summary>
        private static AdsConfig adsConfig = Resources.Load<AdsConfig>("DORDETEC/AdsConfig");

        /// <summary>
        /// Real advertisement-supplying SDK
        /// </summary>
        private class AndroidAdsImpl : IDisposable, IAdsImpl
        {
            /// <summary>
            /// Owned by this instance. Dispose releases it and sets it to null.
            /// </summary>
            private AndroidJavaObject javaInstance;

            public AndroidAdsImpl()
            {
                // The options JSON carries callbacks built by InteropUtils for the two static
                // handlers, so the Java object can report load and finish results back into this
                // class.
                JsonObject options = new JsonObject();

                options.Add("onInterstitialLoad", InteropUtils.CreateCodeCallback<AdsErrors>(OnInterstitialLoad, true));
                options.Add("onInterstitialFinished", InteropUtils.CreateCodeCallback<InterstitialResults>(OnInterstitialFinished, true));

                javaInstance = new AndroidJavaObject(
                    "com.alvelin.sjunity.Ads",
                    options.ToString());
            }

            public void Dispose()
            {
                if (javaInstance != null)
                {
                    javaInstance.Dispose();

                    javaInstance = null;
                }
            }

            public string GetPlatformId(AdsConfig.Interstitial interstitial)
            {
                return interstitial.AndroidAdMobId;
            }

            public void LoadInterstitial()
            {
                // A new JSON is built on every call, so the current Gender and config values are
                // sent with each request.
                javaInstance.Call("loadInterstitial", CreateInterstitialJson().ToString());
            }

            public void ShowInterstitial()
            {
                javaInstance.Call("showInterstitial");
            }
        }

        /// <summary>
        /// Simulates ad loading and showing in the editor.
        /// </summary>
        private class FakeAdsImpl : IAdsImpl
        {
            /// <summary>
            /// Stands in for the SDK's loaded flag: a load sets it and a show clears it.
            /// </summary>
            private bool isInterstitialLoaded = false;

            public string GetPlatformId(AdsConfig.Interstitial i)
            {
                return i.IntersitialId;
            }
		
            public void LoadInterstitial()
            {
                Loop.NextTick(() =>
                {
                    // A repeated load while already loaded reports nothing, so no duplicate state
                    // change is raised.
                    if (isInterstitialLoaded == false)
                    {
                        isInterstitialLoaded = true;

                        OnInterstitialLoad(AdsErrors.None);
                    }
                });
            }

            public void ShowInterstitial()
            {
                Loop.NextTick(() =>
                {
                    // A show without a prior load does nothing, and no finished event fires.
                    if (isInterstitialLoaded == true)
                    {
                        isInterstitialLoaded = false;

                        Debug.Log("Ads would show interstitial here, but that functionality is not implemented for the fake backend.");

                        // Reporting LoadError moves the state back to NotLoaded, so another load
                        // is needed before the next show.
                        OnInterstitialLoad(AdsErrors.LoadError);

                        // Deferred one more tick, so listeners see the state return to NotLoaded
                        // before the Closed result arrives.
                        Loop.NextTick(() =>
                        {
                            OnInterstitialFinished(InterstitialResults.Closed);
                        });
                    }
                });
            }
        }

        static Genders gender;
        /// <summary>
        /// Sets gender that will be reported to all of the ad supplying SDKs.
        /// </summary>
        public static Genders Gender
        {
            get
            {
                return gender;
            }
            set
            {
                gender = value;
            }
        }

        /// <summary>
        /// Changed only through ChangeInterstitialLoadState, which also raises the change event.
        /// </summary>
        private static LoadStates interstitialLoadState = LoadStates.NotLoaded;
        public static LoadStates InterstitialLoadState
        {
            get
            {
                return interstitialLoadState;
            }
        }
        public static event Action<LoadStates> InterstitialLoadStateChanged;

        public static event Action<InterstitialResults> InterstitialFinished;

        private interface IAdsImpl
        {
            string GetPlatformId(AdsConfig.Interstitial intersitial);
            void LoadInterstitial();
            void ShowInterstitial();
        }

        private static IAdsImpl impl;

        static Ads()
        {
            impl = CreateImplementation();
        }

        /// <summary>
        /// Picks the Android implementation on devices and the fake one in the editor.
        /// </summary>
        private static IAdsImpl CreateImplementation()
        {
            if (Application.isEditor == false)
            {
                return new AndroidAdsImpl();
            }
            else
            {
                return new FakeAdsImpl();
            }
        }

        /// <summary>
        /// Maps backend codes to states. For example, PendingAction gives Loading, and LoadError or
        /// any unlisted code gives NotLoaded.
        /// </summary>
        private static void OnInterstitialLoad(AdsErrors err)
        {
            LoadStates nextState;

            switch (err)
            {
                case AdsErrors.None:

                    nextState = LoadStates.Loaded;

                    break;

                case AdsErrors.PendingAction:

                    nextState = LoadStates.Loading;

                    break;

                case AdsErrors.LoadError:

                    nextState = LoadStates.NotLoaded;

                    break;

                default:

                    nextState = LoadStates.NotLoaded;

                    break;
            }

            ChangeInterstitialLoadState(nextState);
        }

        private static void ChangeInterstitialLoadState(LoadStates next)
        {
            // The event fires only on a real change. For example, two None reports in a row set
            // Loaded once and raise the event once.
            if (interstitialLoadState != next)
            {
                interstitialLoadState = next;

                if (InterstitialLoadStateChanged != null)
                {
                    InterstitialLoadStateChanged(next);
                }
            }
        }

        private static void OnInterstitialFinished(InterstitialResults result)
        {
            if (InterstitialFinished != null)
            {
                InterstitialFinished(result);
            }
        }

        /// <summary>
        /// Builds the load request: the gender, the tags, the test device ids, and the ad id that
        /// the active backend chooses from MainInterstitial.
        /// </summary>
        private static JsonObject CreateInterstitialJson()
        {
            JsonObject json = new JsonObject();

            json.Add("gender", gender);

            JsonArray tags = new JsonArray();

            for (int i = 0; i < adsConfig.Tags.Length; ++i)
            {
                tags.Add(adsConfig.Tags[i]);
            }

            json.Add("tags", tags);

            JsonArray testDevices = new JsonArray();

            for (int i = 0; i < adsConfig.TestDevices.Length; ++i)
            {
                testDevices.Add(adsConfig.TestDevices[i]);
            }

            json.Add("testDevices", testDevices);

            if (adsConfig != null)
            {
                // Gives AndroidAdMobId on devices and IntersitialId in the editor, depending on
                // which backend was created.
                json.Add("adMobId", impl.GetPlatformId(adsConfig.MainInterstitial));
            }

            return json;
        }

        public static void LoadInterstitial()
        {
            impl.LoadInterstitial();
        }

        public static void ShowInterstitial()
        {
            impl.ShowInterstitial();
        }
    }
}
