/*
 * Shows a timed effect popup for a game item. ShowEffectPopupWithItemType picks the sprite for the
 * item, and ShowPopup raises the panel to the given depth and animates it in. After effectTime
 * seconds a delayed job calls ClosePopup by name, which animates the popup out. The out-tween's
 * completion callback, CallbackClosePopup, then deactivates the object. All in and out tweens last
 * 0.5 seconds.
 */
using UnityEngine;

#region References


#endregion

public class EffectPopupManager : Peldaro.MonoBehaviour {

	/// <summary>
	/// Last depth passed to ShowPopup; it is also written to the UIPanel so the popup draws at that
	/// depth.
	/// </summary>
	public int BaseDepth;
	public GameObject PopupGo;
	public UISprite effectImage;

#region Effect Popup
	public void ShowPopup(int depth, GameItemEffectPopType effectType) {
		this.BaseDepth = depth;
		this.gameObject.SetActive(true);
		GetComponent<UIPanel>().depth = depth;

		float showingTime = 0.5f;

		switch (effectType) {
		// Starts one screen width to the left and slides to the centre; ClosePopup carries it on
		// out to the right.
		case GameItemEffectPopType.CurtainPop:
			this.PopupGo.transform.localPosition = 
				new Vector2(-GameUtils.GetScreenUnit().x, 0);
			this.PopupGo.transform.localScale = Vector2.one;
			PeldaroTweenManager.tweenPosition(this.PopupGo, showingTime, 
				AnimationCurveType.BounceInType2, new Vector2(0, 0), null);
			break;   
		// Starts at the centre at zero scale and grows to full size while rotating; closing
		// reverses both.
		case GameItemEffectPopType.RollingPop:
			this.PopupGo.transform.localPosition = new Vector2(0, 0);
			this.PopupGo.transform.localScale = Vector2.zero;
			PeldaroTweenManager.tweenRotation(this.PopupGo, showingTime, 
				AnimationCurveType.BounceInType2, Vector2.one, Vector2.zero, null);
			PeldaroTweenManager.tweenScale(this.PopupGo, showingTime, 
				AnimationCurveType.BounceInType2, Vector3.one, null);
			break;
		// Unknown types fall through here: the popup drops in from one screen height above and
		// closes by falling to one screen height below.
		case GameItemEffectPopType.TopDownPop:
		default:
			this.PopupGo.transform.localPosition = 
				new Vector2(0, GameUtils.GetScreenUnit().y);
			this.PopupGo.transform.localScale = Vector2.one;
			PeldaroTweenManager.tweenPosition(this.PopupGo, showingTime, 
				AnimationCurveType.BounceInType2, new Vector2(0, 0), null);
			break;
		}
	}

	private void ClosePopup(GameItemEffectPopType effectType) {
		float showingTime = 0.5f;

		switch (effectType) {
		case GameItemEffectPopType.CurtainPop:
			PeldaroTweenManager.tweenPosition(this.PopupGo, showingTime,
				AnimationCurveType.BounceInType2, new Vector2(GameUtils.GetScreenUnit().x, 0),
				new EventDelegate(CallbackClosePopup));
			break;
		case GameItemEffectPopType.RollingPop:
			PeldaroTweenManager.tweenRotation(this.PopupGo, showingTime,
				AnimationCurveType.BounceInType2, Vector2.zero, Vector2.one, null);
			// Only the scale tween carries the close callback; both tweens run 0.5 seconds, so
			// they end together.
			PeldaroTweenManager.tweenScale(this.PopupGo, showingTime,
				AnimationCurveType.BounceInType2, Vector3.zero,
				new EventDelegate(CallbackClosePopup));
			break;
		case GameItemEffectPopType.TopDownPop:
		default:
			PeldaroTweenManager.tweenPosition(this.PopupGo, 0.5f, 
				AnimationCurveType.BounceOutType2, 
				new Vector2(0, -GameUtils.GetScreenUnit().y), 
				new EventDelegate(CallbackClosePopup));
			break;
		}
	}
#endregion

	public void ShowEffectPopupWithItemType(int popupDepth, GameItemTypes itemType, 
		float effectTime) {
		
		GameItemEffectPopType effectType = GameItemEffectPopType.TopDownPop;

		switch (itemType) {
		case GameItemTypes.BlinkBalls:
			effectImage.spriteName = "effect_attack_fade";
			break;   

		case GameItemTypes.SpeedUpOrbits:
			effectImage.spriteName = "effect_attack_spin";
			effectType = GameItemEffectPopType.RollingPop;
			break;

		case GameItemTypes.SpeedUpTime:
			effectImage.spriteName = "effect_attack_speed";
			break;

		case GameItemTypes.SizeUpBall:
			effectImage.spriteName = "effect_attack_size";
			effectType = GameItemEffectPopType.CurtainPop;
			break;

		case GameItemTypes.SpeedDownBall:
			effectImage.spriteName = "effect_attack_crawl";
			effectType = GameItemEffectPopType.CurtainPop;
			break;

		case GameItemTypes.MakeObstacles:
			effectImage.spriteName = "effect_attack_block";
			break;
		// Items without an effect sprite show nothing and schedule no close.
		default:
			return;
		}

		effectType = GameItemEffectPopType.RollingPop;

		this.ShowPopup(popupDepth, effectType);

		// Built by method name so the private ClosePopup can be reached; its single parameter is
		// filled with the effect type for the delayed call.
		var callback = new EventDelegate(this, "ClosePopup");
		callback.parameters[0].value = effectType;

		PeldaroTweenManager.tweenDelayedJob(this.PopupGo, effectTime, callback);
	}

#region Callback Delegates
	private void CallbackClosePopup() {
		NGUITools.SetActive(this.gameObject, false);
	}
#endregion
}
