/*
 * Login guide overlay with two choices; each handler invokes its delegate only if one is assigned,
 * then destroys this object, so a guide instance answers one choice.
 */
#region References
#endregion

using UnityEngine;
using Peldaro;

public class GuestLoginGuideManager : UnityEngine.MonoBehaviour {
	public PeldaroPopupManager.SimpleButtonDelegate kakaoDelegate;

	public PeldaroPopupManager.SimpleButtonDelegate guestDelegate;

	public void OnKakaoLoginAfterGuide() {
        if(this.kakaoDelegate != null) {
			this.kakaoDelegate();
		}

		Destroy(gameObject);
	}

	public void OnGuestLoginAfterGuide() {
		if(this.guestDelegate != null) {
			this.guestDelegate();
		}
	
		Destroy(gameObject);
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
