/*
 * Placeholder gift popup: the roll button only logs a message.
 */
#region References

#endregion

using Peldaro;
using UnityEngine;

public class GiftEventPopupManager : PopupManager {
	void Start() {
	}

	public void OnRollButton() {
		Debug.Log ("RollButton");
	}
}
