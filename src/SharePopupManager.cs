/*
 * Opens share targets through Application.OpenURL: Facebook feed and Twitter intent URLs with each
 * parameter escaped, plus SMS and mail URIs carrying a fixed message.
 */
using UnityEngine;

public class SharePopupManager : PopupManager {

	public void OnShareFacebook() {
		Application.OpenURL ("http://www.facebook.com/dialog/feed?app_id=YOUR_FACEBOOK_APP_ID&link="+WWW.EscapeURL("https://play.google.com/store/apps/details?id=com.welvatro.game.spacedarts")+"&name="+WWW.EscapeURL("Marvel Marble")+"&caption="+WWW.EscapeURL("Marvel Marble")+"&description="+WWW.EscapeURL("Test your concentration ability with Marvel Marble!")+"&picture="+WWW.EscapeURL("http://share.example/picture")+"&redirect_uri="+WWW.EscapeURL("http://www.facebook.com/"));
	}

	public void OnShareTwitter() {
		Application.OpenURL ("http://twitter.com/intent/tweet?text="+WWW.EscapeURL("Test your concentration ability with Marvel Marble!\nhttp://share.example/app")+"&url="+WWW.EscapeURL("https://play.google.com/store/apps/details?id=com.welvatro.game.spacedarts")+"&related="+WWW.EscapeURL("")+"&lang="+WWW.EscapeURL(""));
	}
	
	public void OnShareSMS() {
		// The SMS and mail bodies are passed unescaped.
		Application.OpenURL ("sms:?body=Test your concentration ability with Marvel Marble!\nhttp://share.example/app");
	}

	public void OnShareMail() {
		Debug.Log ("Share Mail");
		Application.OpenURL ("mailto:?subject=Marvel Marble&body=Test your concentration ability with Marvel Marble!\nhttp://share.example/app");
	}
}
