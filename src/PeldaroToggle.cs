/*
 * Drives an on/off switch made of a UISprite and a child named "Toggle": setValue snaps both to a
 * state without animation, while togglePosition flips the state, slides the knob over 0.5 s, swaps
 * the sprite halfway, then reports the new state to toggleDelegate. The knob sits at x 110 when
 * on, 0 when off.
 */
using System.Collections;
using UnityEngine;

public class PeldaroToggle : MonoBehaviour
{
    public delegate void ToggleDelegate(bool _isOn);

    public ToggleDelegate toggleDelegate;

	private const float transitionDuration = 0.5f;
	private bool isOn = true;

	void Start () {


    }
    public void setValue(bool _isOn){
        isOn = _isOn;
        if (isOn) {
            GetComponent<UISprite> ().spriteName = "btn_switch_on";
            transform.FindChild ("Toggle").transform.localPosition = new Vector3 (110.0f, 0, 0);
        } else {
            GetComponent<UISprite> ().spriteName = "btn_switch_off";
            transform.FindChild ("Toggle").transform.localPosition = new Vector3 (0, 0, 0);
        }
    }

	public void togglePosition()
	{
		Debug.Log ("TogglePosition");
		Vector3 from, to;
		if (isOn) {
			from = new Vector3 (110.0f, 0, 0);
			to = new Vector3 (0, 0, 0);
		} else {
			from = new Vector3 (0, 0, 0);
			to = new Vector3 (110.0f, 0, 0);
		}

		// Flipped before the coroutine starts, so changePicture and the delegate both read the new
		// state.
		isOn = !isOn;


        StartCoroutine(changePicture());

        PeldaroTweenManager.tweenPosition (transform.FindChild ("Toggle").gameObject, transitionDuration, 0.0f, UITweener.Style.Once, UITweener.Method.EaseInOut, from, to, null);

        if (toggleDelegate != null) {
            toggleDelegate(isOn);
        }
    }

    private IEnumerator changePicture()
    {
        // Waits 0.25 s, half the slide, so the sprite changes mid-motion.
        yield return new WaitForSeconds(transitionDuration / 2.0f);
        if (isOn) {
            GetComponent<UISprite> ().spriteName = "btn_switch_on";
        } else {
            GetComponent<UISprite> ().spriteName = "btn_switch_off";
        }
    }
}
