/*
 * Eases the attached camera's orthographicSize toward a target over 0.1 seconds. ZoomIn and
 * ZoomOut set the target and restart the clock. For example, 0.05 seconds after ZoomIn from 1, the
 * size is 0.9.
 */
using UnityEngine;

public class ZoomCamera : MonoBehaviour {

	float _from;
	float _to;
	float _changeStartedAt = 0;
	float _duration = 0.1f;

	Camera _thisCamera;

	void Awake()
	{
		_thisCamera = this.gameObject.GetComponent<Camera> ();

		_from = _thisCamera.orthographicSize;
		_to = _thisCamera.orthographicSize;
	}

	void Update()
	{
		if (_thisCamera.orthographicSize != _to) {
			var progress = (Time.time - _changeStartedAt) / _duration;
			_thisCamera.orthographicSize = Mathf.Lerp (_from, _to, progress);

			// Snapping to the target stops further lerping, because Update only works while the
			// size differs from _to.
			if (progress >= 1) {
				_thisCamera.orthographicSize = _to;
				_from = _to;
			}
		}
	}

	public void ZoomIn()
	{
		Debug.Log ("ZoomIn");
		_to = 0.8f;
		_changeStartedAt = Time.time;
	}

	public void ZoomOut()
	{
		_to = 1;
		_changeStartedAt = Time.time;
	}
}
