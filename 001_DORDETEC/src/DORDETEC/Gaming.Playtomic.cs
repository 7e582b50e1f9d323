using System;
using UnityEngine;

namespace DORDETEC
{
    public static partial class Gaming
    {
        private partial class PlaytomicGamingImpl
        {
            /// <summary>
            /// The id is made once per device and kept in PlayerPrefs beside the backend's other entries.
            /// </summary>
            private string UserId
            {
                get
                {
                    var key = string.Format(KeyFormat, "UserId");
                    if (!PlayerPrefs.HasKey(key))
                    {
                        PlayerPrefs.SetString(key, Guid.NewGuid().ToString("N"));
                        PlayerPrefs.Save();
                    }
                    return PlayerPrefs.GetString(key);
                }
            }
        }
    }
}
