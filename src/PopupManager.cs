/*
 * Base class for popups: showPopup records the depth, activates the object, sets its UIPanel depth
 * and scales the popup child from zero to one over 0.5 s. closePopup scales it back and
 * deactivates the object when that tween ends.
 */
using UnityEngine;

/// <summary>
/// Popup manager.
/// </summary>
public class PopupManager : Peldaro.MonoBehaviour {
	public AudioClip closeSound;
	/// <summary>
	/// The depth from the last showPopup; LobbyPopupManager compares it to find the topmost popup.
	/// </summary>
	public int baseDepth;
	public GameObject popup;

	public float x;

	/// <summary>
	/// Shows the popup.
	/// </summary>
	/// <param name="depth">Depth.</param>
	public void showPopup(int depth) {
		this.baseDepth = depth;
		this.gameObject.SetActive (true);
		this.GetComponent<UIPanel> ().depth = depth;
		// Scale starts at zero so the bounce-in always grows the popup from nothing.
		this.popup.transform.localScale = Vector3.zero;
		PeldaroTweenManager.tweenScale (this.popup, 0.5f, AnimationCurveType.BounceInType2, Vector3.one, null);
	}

	/// <summary>
	/// Closes the popup.
	/// </summary>
	public void closePopup() {
		PeldaroTweenManager.tweenScale(this.popup, 0.5f, AnimationCurveType.BounceOutType2, Vector3.zero
		                            , new EventDelegate(callbackClosePopup));
		if (closeSound != null) {
			GameUtils.Sound(closeSound);
		}
	}
	private void callbackClosePopup() {
		NGUITools.SetActive(this.gameObject, false);
	}
}
