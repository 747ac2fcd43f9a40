/*
 * Tracks two consent flags that both start as agreed. Each toggle handler flips its flag and shows
 * or hides its checkbox sprite by setting alpha to 1 or 0. CloseAfterCheck destroys the popup only
 * when both flags are true; otherwise it opens a two-button notice at depth 15 under UIRoot.
 */
using UnityEngine;

public class EULAPopupManager : PopupManager {

	/// <summary>
	/// Because both flags start true, the first call to either toggle clears that flag and hides
	/// its sprite.
	/// </summary>
	bool didAgreeOnEULA = true;
	bool didAgreeOnPrivacyPolicy = true;

	void Start () {
	}
	
	/// <summary>
	/// 약관 동의 토글
	/// </summary>
	public void OnAgreeEULA()
	{
		Debug.Log ("OnAgreeEULA");
		didAgreeOnEULA = !didAgreeOnEULA;

		if (didAgreeOnEULA) {
			GameObject.Find("EULATextList/CheckBox/Sprite").GetComponent<UISprite>().alpha = 1.0f;
		}else{
			GameObject.Find("EULATextList/CheckBox/Sprite").GetComponent<UISprite>().alpha = 0.0f;
		}
		
	}

	/// <summary>
	/// 개인정보 동의 토글
	/// </summary>
	public void OnAgreePrivacyPolicy()
	{
		Debug.Log ("OnAgreePrivacyPolicy");
		didAgreeOnPrivacyPolicy = !didAgreeOnPrivacyPolicy;

		if (didAgreeOnPrivacyPolicy) {
			GameObject.Find("PrivacyTextList/CheckBox/Sprite").GetComponent<UISprite>().alpha = 1.0f;
		}else{
			GameObject.Find("PrivacyTextList/CheckBox/Sprite").GetComponent<UISprite>().alpha = 0.0f;
		}

	}

	/// <summary>
	/// 팝업 닫기
	/// </summary>
	public void CloseAfterCheck(){
		if (didAgreeOnEULA && didAgreeOnPrivacyPolicy) {
			Destroy(this.gameObject);
		}else{
			// Only the second button gets a label, and both delegates are null.
			PeldaroPopupManager.showPopup2Button ("UIRoot", 15, 
			                                   900, 800, 
			                                   "게임약관/ 개인정보 취급방침", 
			                                   "게임약관과 개인정보 취급방침에 모두 동의가 필요합니다.", 
			                                   null, "확인", 
			                                   null, null);
		}
	}

}
