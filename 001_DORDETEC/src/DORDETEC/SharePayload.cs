/*
 * Share content with fallbacks: an empty link falls back to the image URL, and an empty redirect
 * falls back to Sharing's per-target default.
 */
namespace DORDETEC {
[System.Serializable]
public class SharePayload {
	public string Title;
	public string MessageBody;
	public string Caption;
	public string ImageUrl;
	public string LinkUrl;
	public string RedirectUrl;
	public string[] Hashtags;

	public string GetLinkUrlOrFallback() {
		return string.IsNullOrEmpty(LinkUrl) ? ImageUrl : LinkUrl;
	}

	public string GetRedirectUrlOrFallback(ShareTargets shareTarget) {
		return string.IsNullOrEmpty(RedirectUrl) ? Sharing.GetRedirectUrlFallback(shareTarget) : RedirectUrl;
	}
}
}
