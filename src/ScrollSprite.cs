/*
 * Scrolls every child sprite right by speed each frame, wrapping any sprite past x 2000 back to
 * -2000.
 */
using UnityEngine;

public class ScrollSprite : MonoBehaviour {

	float width = 2000;
	public float speed;

	public bool	running;

	void Update() {
		if (running) {
			UISprite[] sprites = gameObject.GetComponentsInChildren<UISprite> ();
			foreach (UISprite sprite in sprites) {
				Vector3 vec = sprite.gameObject.transform.localPosition;
				Vector3 vec2 = new Vector3(vec.x+speed, vec.y, vec.z);
				// For example, x 1998 plus speed 5 gives 2003, which wraps to -2000.
				if (vec2.x > width) {
					vec2.x = -width;
				}
				sprite.gameObject.transform.localPosition = vec2;
			}
		}
	}
}
