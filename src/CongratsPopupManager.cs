/*
 * Shows a reward popup for a granted item: showPopup turns on only the icon matching the item
 * type, opens the base popup, and restarts every tweener from its start. It then creates a holder
 * GameObject and schedules a sound and particle burst on it 2.5 seconds later. closePopup shrinks
 * the popup to zero and deactivates it when that tween ends, destroys the holder, and stops the
 * particles.
 */
using UnityEngine;

public class CongratsPopupManager : PopupManager {

	public GameObject slowOrbit;
	public GameObject plusTime;
	public UITweener[] tweeners;
	public ParticleSystem ParticleCircle;
	public AudioClip GetFreeItemSound;

	private GameObject _delayedJobParticle;

	/// <summary>
	/// *** Show CongratsPopup ***
	/// depth:instantiated popup show depth
	/// </summary>
	/// 
	/// <example>
	/// call = PeldaroPopupManager.showPopup("CongratsPopup", "UIRoot", 2);
	/// </example>
	public void showPopup(int depth, GameItemTypes type) {
		Debug.Log ("Congrats:" + type);
		this.slowOrbit.SetActive (type == GameItemTypes.SlowOrbit);
		this.plusTime.SetActive (type == GameItemTypes.PlusTime);
		showPopup(depth);
		for (int i = 0; i < tweeners.Length; i++)
		{
			tweeners [i].ResetToBeginning ();
			tweeners [i].PlayForward ();
		}

		// Removes the holder left by an earlier showing, so at most one holder exists at a time.
		if (_delayedJobParticle != null)
			Destroy (_delayedJobParticle);

		_delayedJobParticle = new GameObject ("_delayedJobParticle");
		PeldaroTweenManager.tweenDelayedJob (_delayedJobParticle, 2.5f,  new EventDelegate (()=>{
			PlayParticle();
		}));
	}

	private void PlayParticle()
	{
		NGUITools.PlaySound(this.GetFreeItemSound);
		// Calling Stop before Play restarts the effect from the beginning even if a previous burst
		// is still running.
		this.ParticleCircle.Stop();
		this.ParticleCircle.Play();
	}

	private void StopParticle()
	{
		this.ParticleCircle.Stop();
	}

	private void callbackClosePopup()
	{
		NGUITools.SetActive(gameObject, false);
	}

	private void closePopup() {
		PeldaroTweenManager.tweenScale(this.popup, 0.5f, AnimationCurveType.BounceOutType2, Vector3.zero, new EventDelegate (()=>{
			callbackClosePopup();
		}));
		if(this.closeSound != null) GameUtils.Sound(this.closeSound);

		if (_delayedJobParticle != null)
			Destroy (_delayedJobParticle);

		StopParticle ();
	}
}
