/*
 * Popup that sends the player to the store listing: showing it schedules GoToAppStore after 3 s
 * through a helper GameObject, and closing destroys that object, which cancels the jump.
 */
using UnityEngine;

public class MarketPopupManager : PopupManager {

	// Use this for initialization
	void Awake () {
	}

	GameObject _delayedJobGoToAppStore = null;
	public void GoToAppStore () {
		Debug.Log ("GoToAppStore");
		Application.OpenURL ("market://details?id=com.example.game.spacedarts");
		closePopup();
	}

	/// <summary>
	/// Any earlier job is destroyed first, so at most one jump is pending.
	/// </summary>
	public void ShowMarketPopup (int depth) {
		if (_delayedJobGoToAppStore != null) {
			Object.Destroy(_delayedJobGoToAppStore);
			_delayedJobGoToAppStore = null;
		}
		_delayedJobGoToAppStore = new GameObject("_delayedJobGoToAppStore");
		PeldaroTweenManager.tweenDelayedJob(_delayedJobGoToAppStore, 3f, new EventDelegate(GoToAppStore));
		showPopup (depth);
	}

	/// <summary>
	/// Hides PopupManager.closePopup with new; it cancels the pending job, then repeats the base
	/// scale-out and sound. A call through a PopupManager reference skips this version.
	/// </summary>
	public new void closePopup() {
		if (_delayedJobGoToAppStore != null) {
			Object.Destroy(_delayedJobGoToAppStore);
			_delayedJobGoToAppStore = null;
		}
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
