/*
 * Configures a reusable message popup with no, one or two buttons. The Set methods fill labels,
 * toggle button sprites and store callbacks. A button press shrinks the popup, then
 * CloseAndCallback hides it and runs the stored callback 0.1 seconds later. The no-button form
 * closes itself after showingTime.
 */
using UnityEngine;



public class GeneralPopupManager : PopupManager {
	public UILabel BodyLabel;
	public UISprite Button1Sprite;
	public UILabel Button1Label;
	public UISprite Button2Sprite;
	public UILabel Button2Label;
	public UISprite ButtonCenterSprite;
	public UILabel ButtonCenterLabel;
	private EventDelegate _callback1;
	private EventDelegate _callback2;
	/// <summary>
	/// Host for the delayed callback, kept separate because CloseAndCallback deactivates this
	/// popup's own object right after scheduling it.
	/// </summary>
	private GameObject _delayJobCallback;

	#region Event & Delegate
	void Awake() {
		this._delayJobCallback = new GameObject ("DelayedJobCallback1");
	}

	public void SetNoButtonPopup(string body, float showingTime,
		EventDelegate callback) {
		this.BodyLabel.text = body;
		this.Button1Sprite.gameObject.SetActive(false);
		this.Button2Sprite.gameObject.SetActive(false);
		this.ButtonCenterSprite.gameObject.SetActive(false);

		// The caller's callback travels as the parameter of a name-bound delegate to the private
		// CloseAndCallback.
		var delayed = new EventDelegate(this, "CloseAndCallback");
		delayed.parameters[0].value = callback;

		PeldaroTweenManager.tweenDelayedJob(this.popup, showingTime, delayed );
	}

	public void SetOneButtonPopup(string body, string button,
		EventDelegate callback) {
		this.BodyLabel.text = body;
		this.ButtonCenterLabel.text = button;
		// Stored in the same slot that OnButton1 reads.
		this._callback1 = callback;
		this.Button1Sprite.gameObject.SetActive(false);
		this.Button2Sprite.gameObject.SetActive(false);
		this.ButtonCenterSprite.gameObject.SetActive(true);
	}

	public void SetTwoButtonPopup(string body,
		string button1, string button2,
		EventDelegate callback1, EventDelegate callback2) {
		this.BodyLabel.text = body;
		this.Button1Label.text = button1;
		this.Button2Label.text = button2;
		this._callback1 = callback1;
		this._callback2 = callback2;
		this.Button1Sprite.gameObject.SetActive(true);
		this.Button2Sprite.gameObject.SetActive(true);
		this.ButtonCenterSprite.gameObject.SetActive(false);
	}

	public void OnButton1() {
		var eventDelegate = new EventDelegate(this, "CloseAndCallback");
		if(this._callback1 != null) {
			eventDelegate.parameters[0].value = this._callback1;
			// Cleared so a stored callback runs at most once; a later press passes null and only
			// closes the popup.
			this._callback1 = null;
		}
		else {
			eventDelegate.parameters[0].value = null;
		}

		// Shrinks to zero over 0.5 seconds before CloseAndCallback runs.
		PeldaroTweenManager.tweenScale(this.popup, 0.5f,
			AnimationCurveType.BounceOutType2, Vector2.zero,
			eventDelegate);
	}

	public void OnButton2() {
		var eventDelegate = new EventDelegate(this, "CloseAndCallback");
		if(this._callback2 != null) {
			eventDelegate.parameters[0].value = this._callback2;
			this._callback2 = null;
		}
		else {
			eventDelegate.parameters[0].value = null;
		}

		PeldaroTweenManager.tweenScale(this.popup, 0.5f,
			AnimationCurveType.BounceOutType2, Vector2.zero,
			eventDelegate);
	}

	private void CloseAndCallback(EventDelegate callback)
	{
		Debug.Log ("CloseAndCallback : " + callback);
		if(callback != null) {
			Debug.Log ("CloseAndCallback:" + callback);
			// A null callback skips scheduling; the popup is hidden either way.
			PeldaroTweenManager.tweenDelayedJob (this._delayJobCallback, 0.1f, callback);
		}
		gameObject.SetActive (false);
	}
	#endregion
}
