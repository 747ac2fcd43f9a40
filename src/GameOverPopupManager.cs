/*
 * Drives the end-of-match popup: SetGameOverData reads the winner and reward from a BSON result,
 * shows the win or lose presentation and remembers the outcome for rematch requests. A rewarded-ad
 * button grants an item, alternating between SlowOrbit and PlusTime. A finished ad is reported
 * through PeldaroNetwork.WatchAd, and OnWatchAd shows the matching congratulation popup. Lobby and
 * rematch actions go through the Game and LobbyPopupManager found in Awake.
 */
using UnityEngine;


#region References


using Peldaro;
using UnityEngine.Advertisements;
using Kernys.Bson;
#endregion

public class GameOverPopupManager : PopupManager {

	public AudioClip ResultWinSound;
	public AudioClip ResultLoseSound;
	public GameObject freeItemButtonGO;

	public UISprite GameOverTopBarSprite;
	public GameObject GameOverWinGo;
	public GameObject GameOverLoseGo;
	public ParticleBox GameOverWinParticleBox;
	public ParticleBox GameOverLoseParticleBox;
	public Animator GameOverLoseAstronaut;
	public Animator GameOverWinAstronaut;
	public UILabel GameOverCoinCountLabel;
	public UIButton PlayAgainButton;

	Game _game;
	public LobbyPopupManager popupManager;

	/// <summary>
	/// Result of the last SetGameOverData call, passed to the rematch popup.
	/// </summary>
	bool _lastWin = true;

	#region Event & Delegate
	void Awake ()
	{
		// Looks up scene objects by name; popupManager is overwritten here even if it was assigned
		// in the Inspector.
		this._game = GameObject.Find("Game").
			GetComponent<Game>();
		this.popupManager = GameObject.Find("Popups").
			GetComponent<LobbyPopupManager>();
	}

	public void DisablePlayAgainButton() {
		this.PlayAgainButton.isEnabled = false;
	}

	public void SetGameOverData(BSONObject obj) {
		int winnerId = (int)obj["winnerId"];
		int earnedCoin = (int)obj["rewardCoin"];

		this.PlayAgainButton.isEnabled = true;

		Debug.Log("winnerId: " + winnerId + ", myUserId: " + PeldaroNetwork.userId);

		// Only the presence of the penalty key matters, not its value; a penalised result hides
		// the free item offer.
		bool isPenalty = obj.ContainsKey("penalty");

		if (isPenalty) {
			this.freeItemButtonGO.SetActive(false);
		}
		else
		{
			this.freeItemButtonGO.SetActive(true);
		}

		if (PeldaroNetwork.userId == winnerId) {
			this._lastWin = true;
			NGUITools.PlaySound(this.ResultWinSound);

			this.GameOverTopBarSprite.color =
				GameUtils.GetAdBarColor(GameResultType.Win);

			// The unused panel is parked far off-screen at y 20000 rather than deactivated.
			this.GameOverWinGo.transform.localPosition = new Vector3(0, -200, 0);
			this.GameOverLoseGo.transform.localPosition = new Vector3(0, 20000, 0);

			this.GameOverWinParticleBox.StartParticle();
			this.GameOverWinAstronaut.Play("AstronautWin");
		}

		else {
			this._lastWin = false;
			NGUITools.PlaySound(this.ResultLoseSound);

			this.GameOverTopBarSprite.color = 
				GameUtils.GetAdBarColor(GameResultType.Lose);

			this.GameOverWinGo.transform.localPosition = new Vector3(0, 20000, 0);
			this.GameOverLoseGo.transform.localPosition = new Vector3(0, -200, 0);

			this.GameOverLoseParticleBox.StartParticle();
			this.GameOverLoseAstronaut.Play("AstronautLose");
		}

		this.GameOverCoinCountLabel.text = earnedCoin.ToString();
	}

	public void OnClickGetFreeItem() {
		// Hidden before the readiness check, so the button also disappears when no ad is ready.
		freeItemButtonGO.SetActive(false);

		if (Advertisement.isReady ("rewardedVideoZone")) {
			Advertisement.Show ("rewardedVideoZone",
				new ShowOptions { pause = true,
					resultCallback = (result) => {
						// The flag flips on every ad result, whether or not the ad finished: an
						// unset key reads 0, so the first reward is PlusTime, the next SlowOrbit,
						// and so on.
						if(PlayerPrefs.GetInt("itemToGetIsSlowOrbit") == 1) {
							this.OnUnityAdAdFinished(result,
								GameItemCode.SlowOrbit);
							PlayerPrefs.SetInt("itemToGetIsSlowOrbit", 0);
						}
						else {
							this.OnUnityAdAdFinished(result,
								GameItemCode.PlusTime);
							PlayerPrefs.SetInt("itemToGetIsSlowOrbit", 1);
						}
					} 
				}
			);
		}
	}

	void OnUnityAdAdFinished(ShowResult result, GameItemCode code) {
		Debug.Log ("GameOverPopup.OnUnityAdAdFinished:" + code);
		// Skipped or failed ads send nothing and show a cancel notice instead.
		if (result == ShowResult.Finished) {
			PeldaroNetwork.WatchAd(code);
		} else {
			this.popupManager.showOneButtonPopup ("Ad watch canceled", "Close",
				null);
		}
	}

	void OnWatchAd(Kernys.Bson.BSONObject obj) {
		Debug.Log ("GameOverPopup.OnWatchAd");
		string itemCode = (string)obj ["itemCode"];
		// itemCode arrives as a string; codes other than PlusTime and SlowOrbit show no popup.
		int itemCodeInt = int.Parse (itemCode);
		if (itemCodeInt == (int)GameItemCode.PlusTime) {
			this.popupManager.showCongratsPopup (GameItemTypes.PlusTime);
		} else if (itemCodeInt == (int)GameItemCode.SlowOrbit) {
			this.popupManager.showCongratsPopup (GameItemTypes.SlowOrbit);
		}
	}

	public void MoveToLobby() {
		this.closePopup();
		this._game.InitLobby();
	}

	public void OnClickRematch() {
		this.popupManager.
			showRematchPopup(this._lastWin,
				GameManager.OppUserId,
				GameManager.OppUserName);
	}

	void OnJoin(BSONObject obj) {
		this.closePopup();
	}
	#endregion

}
