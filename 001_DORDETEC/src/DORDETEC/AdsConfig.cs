/*
 * A component that holds ad settings: the tags and test device ids sent with each request, and
 * per-platform ids for the main interstitial, from which Ads picks one.
 */
using UnityEngine;

namespace DORDETEC
{
    [AddComponentMenu("")]
    public class AdsConfig : MonoBehaviour
    {
        [System.Serializable]
        public class Interstitial
        {
            public string IntersitialId;
            public string AndroidAdMobId;
            public string IOSAdMobId;
            public string WPAdMobId;
        }

        public string[] Tags;
        public string[] TestDevices;
        public Interstitial MainInterstitial;
    }
}
