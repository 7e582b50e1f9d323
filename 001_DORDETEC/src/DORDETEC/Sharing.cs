/*
 * Shares to social targets through a single web implementation, which builds a Facebook
 * feed-dialog or Twitter intent URL from a SharePayload and opens it with Application.OpenURL. The
 * supported targets are read once from the implementation in the static constructor and cached
 * both as an ordered list and as a set. Share refuses any target not in the set and logs an error.
 * An optional Facebook app id and Twitter related handles come from a SharingConfig resource.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace DORDETEC {
public static class Sharing {
	private static List<ShareTargets> supportedShareTargets = new List<ShareTargets>();
	private static HashSet<ShareTargets> supportedShareTargetsSet = new HashSet<ShareTargets>();
	public static readonly ShareTargets[] AllShareTargets = (ShareTargets[])System.Enum.GetValues(typeof(ShareTargets));

	private static SharingConfig config = Resources.Load<SharingConfig>("DORDETEC/Sharing");
	private static ISharingImpl impl = CreateImplementation();

	/// <summary>
	/// Static field initializers run in textual order before this body, so config is loaded and
	/// impl is created before impl.LoadShareTargets is called.
	/// </summary>
	static Sharing() {
		foreach (var shareTarget in impl.LoadShareTargets()) {
			supportedShareTargets.Add(shareTarget);
			supportedShareTargetsSet.Add(shareTarget);
		}
	}

	public static ShareTargets[] SupportedShareTargets {
		get {
			// Returns a copy, so callers cannot alter the cached list.
			return supportedShareTargets.ToArray();
		}
	}

	public static bool IsShareTargetSupported(ShareTargets shareTarget) {
		return supportedShareTargetsSet.Contains(shareTarget);
	}

	private static ISharingImpl CreateImplementation() {
		return new WebSharingImpl();
	}

	public static void Share(ShareTargets shareTarget, SharePayload sharePayload) {
		if (!supportedShareTargetsSet.Contains(shareTarget)) {
			Debug.LogError("Share target " + shareTarget + " is not supported on this platform.");
			return;
		}

		impl.Share(shareTarget, sharePayload);
	}

	public static string GetRedirectUrlFallback(ShareTargets shareTarget) {
		switch (shareTarget) {
			case ShareTargets.Facebook: return "https://facebook.com";
			case ShareTargets.Twitter: return "https://twitter.com";
		}

		// Any other target gets about:blank as its redirect.
		return "about:blank";
	}

	public static string GetPlatformDisplayName(RuntimePlatform? platform = null) {
		var p = platform.HasValue ? platform.Value : Application.platform;

		// Three platforms have fixed names; for any other, a trailing Player suffix is removed, so
		// OSXPlayer becomes OSX, and a name without the suffix is returned as is.
		switch (p) {
			case RuntimePlatform.WP8Player: return "WP8";
			case RuntimePlatform.IPhonePlayer: return "iOS";
			case RuntimePlatform.Android: return "Android";
			default:
				var name = p.ToString();

				if (name.EndsWith("Player")) {
					name = name.Substring(0, name.Length - "Player".Length);
				}

				return name;
		}
	}

	public static string GetPlatformHashtag(RuntimePlatform? platform = null) {
		return GetPlatformDisplayName(platform);
	}

	private interface ISharingImpl {
		ShareTargets[] LoadShareTargets();
		void Share(ShareTargets shareTarget, SharePayload sharePayload);
	}

	private class WebSharingImpl : ISharingImpl {
		#region ISharingImpl implementation

		public ShareTargets[] LoadShareTargets() {
			return new ShareTargets[] { ShareTargets.Facebook, ShareTargets.Twitter };
		}

		public void Share(ShareTargets shareTarget, SharePayload sharePayload) {
			if (shareTarget == ShareTargets.Facebook) {
				var parameters = new Dictionary<string, string>();

				// Each parameter is added only when its value is non-empty, so absent payload
				// fields are left out of the query string rather than sent blank.
				if (config != null && !string.IsNullOrEmpty(config.FacebookAppId)) { parameters.Add("app_id", config.FacebookAppId); }

				if (!string.IsNullOrEmpty(sharePayload.Title)) { parameters.Add("name", sharePayload.Title); }
				if (!string.IsNullOrEmpty(sharePayload.Caption)) { parameters.Add("caption", sharePayload.Caption); }
				if (!string.IsNullOrEmpty(sharePayload.MessageBody)) { parameters.Add("description", sharePayload.MessageBody); }

				var redirectUrl = sharePayload.GetRedirectUrlOrFallback(ShareTargets.Facebook);

				if (!string.IsNullOrEmpty(redirectUrl)) { parameters.Add("redirect_uri", redirectUrl); }

				var linkUrl = sharePayload.GetLinkUrlOrFallback();

				if (!string.IsNullOrEmpty(linkUrl)) { parameters.Add("link", linkUrl); }
				if (!string.IsNullOrEmpty(sharePayload.ImageUrl)) { parameters.Add("picture", sharePayload.ImageUrl); }

				OpenUrl("https://www.facebook.com/dialog/feed", parameters);
			}
			else if (shareTarget == ShareTargets.Twitter) {
				var parameters = new Dictionary<string, string>();

				if (!string.IsNullOrEmpty(sharePayload.MessageBody)) { parameters.Add("text", sharePayload.MessageBody); }

				var url = sharePayload.GetLinkUrlOrFallback();

				if (!string.IsNullOrEmpty(url)) { parameters.Add("url", url); }
				if (sharePayload.Hashtags != null && sharePayload.Hashtags.Length > 0) { parameters.Add("hashtags", string.Join(",", sharePayload.Hashtags)); }
				// Hashtags and related handles are each joined with commas into a single
				// parameter, so tags a and b give hashtags=a,b before escaping.
				if (config != null && config.TwitterRelatedHandles.Length > 0) { parameters.Add("related", string.Join(",", config.TwitterRelatedHandles)); }

				OpenUrl("https://twitter.com/intent/tweet", parameters);
			}
			else {
				throw new System.NotImplementedException();
			}
		}

		#endregion

		/// <summary>
		/// Appends parameters as key=value pairs, the first after ? and the rest after &amp;,
		/// escaping only the values; a title of a b becomes name=a%20b.
		/// </summary>
		private void OpenUrl(string path, Dictionary<string, string> parameters) {
			var builder = new StringBuilder();
			var index = 0;

			builder.Append(path);

			foreach (var kvp in parameters) {
				builder.Append(index == 0 ? '?' : '&');
				builder.Append(kvp.Key);
				builder.Append('=');
				builder.Append(System.Uri.EscapeDataString(kvp.Value));
				++index;
			}

			Application.OpenURL(builder.ToString());
		}
	}
}
}
