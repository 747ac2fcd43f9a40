/*
 * Moves one launched ball from its local position to a target on an orbit, then attaches it to
 * that orbit and reports the outcome to Game. Shoot sets the path and start time, Update
 * interpolates by elapsed time, and arrival calls OnOrbit. OnOrbit registers the ball through
 * GameManager.AddSate unless a precomputed result says otherwise. Touching a ball or an obstacle
 * on the way crashes it, or, after SetUnbeatable, destroys the other object instead.
 */
using UnityEngine;
using Kernys.Bson;

public class Satellite : Peldaro.MonoBehaviour
{
	public int SateIndex = -1;
	public int OrbitIndex = -1;
	public bool Mine;
	public Vector3 From;
	public Vector3 To;

	Game _game;

	float _targetTime;
	public float Speed = 100f;
	float _speedMultiplier = 1f;
	float _lastPositionTime;

	bool _onOrbit;

	bool _crash;

	float _shootLength;

	float _shootStartedAt;

	Transform _thisTransform;
	Rigidbody2D _thisRigidbody;

	bool _shooting;
	bool _hide = false;

	Color _originalSpriteColor;
	string _originalSpriteName;
	int _originalSpriteWidth;
	int _originalSpriteHeight;
	UISprite _thisSprite;

	CircleCollider2D _thisCollider;

	/// <summary>
	/// Outcome kind of the last placement; Oops marks a failure or a crash.
	/// </summary>
	GameDistanceParticleType _lastType = GameDistanceParticleType.Oops;

	/// <summary>
	/// Vector3.zero means no precomputed landing spot, so AddSate alone decides the result.
	/// </summary>
	Vector3 _expectedPos;
	bool _expectedResult;

	bool _changingSize;

	bool _unbeatable;

	void Awake()
	{
		_game = GameObject.Find ("Game").GetComponent<Game>();
		_thisTransform = base.transform;
		_thisRigidbody = base.GetComponent<Rigidbody2D> ();

		_thisCollider = base.GetComponent<CircleCollider2D> ();
		_thisSprite = gameObject.GetComponent<UISprite>();
	}

	void Start()
	{
		From = _thisTransform.localPosition;
		To = _thisTransform.localPosition;
	}
	
	void Update()
	{
		// On the orbit the ball keeps a fixed local position under its new parent and moves only
		// with that parent.
		if (_onOrbit) {
			_thisTransform.localPosition = To;
			return;
		}

		if (!_changingSize && !_crash && _shooting && _thisTransform.position != To) {
			// Progress comes from elapsed time, not from per-frame steps: at distance 500 and
			// speed 2500 with multiplier 1, progress reaches 1 after 0.2 s. While a size tween
			// pauses movement the clock keeps running, so the ball jumps ahead afterwards.
			float movement = (Time.time - _shootStartedAt) * (Speed*_speedMultiplier);
			float progress = movement / _shootLength;

			_thisTransform.localPosition = Vector3.Lerp(From, To, progress);

			if (progress >= 1f) {
				_thisTransform.localPosition = To;
				From = To;
				_shooting = false;
				OnOrbit(false);
			}
		}

		if (!_onOrbit && _unbeatable) {
			// 4000 degrees per second, about 67 degrees per frame at 60 fps, with a negative z
			// angle.
			float rotateAngle = 4000 * Time.deltaTime;
			_thisTransform.Rotate (0, 0, -rotateAngle);
		}
	}

	public bool IsOnOrbit {
		get {
			return _onOrbit;
		}
	}

	public void OnOrbit(bool initialLoaded)
	{
		if (OrbitIndex >= 0) {

			// Reparents under the object named Center plus the orbit index, so that object must
			// exist.
			_thisTransform.parent = GameObject.Find ("Center"+OrbitIndex).transform;

			TweenAlpha tweenAlpha = gameObject.GetComponent<TweenAlpha> ();
			if (tweenAlpha != null) {
				Destroy(tweenAlpha);
			}

			if (_expectedPos != Vector3.zero) {
				_thisTransform.localPosition = _expectedPos;
				if (_expectedResult) {
					_lastType = GameManager.AddSate(OrbitIndex, gameObject, _unbeatable, initialLoaded);
				} else {
					_lastType = GameDistanceParticleType.Oops;
				}
			} else {
				_lastType = GameManager.AddSate(OrbitIndex, gameObject, _unbeatable, initialLoaded);
			}

			To = _thisTransform.localPosition;
			_onOrbit = true;
			_thisRigidbody.isKinematic = true;
			_thisRigidbody.velocity = Vector3.zero;
			_thisCollider.enabled = true;
			_thisSprite.alpha = 1f;

			// An initial load places the ball silently; only a live shot restores the look, checks
			// success, animates and reports.
			if (!initialLoaded) {
				if (_unbeatable) {
					_thisSprite.spriteName = _originalSpriteName;
					_thisSprite.color = _originalSpriteColor;
					_thisSprite.width = _originalSpriteWidth;
					_thisSprite.height = _originalSpriteHeight;
				}

				// Oops from AddSate means the placement failed; an unbeatable ball still counts it
				// as Good.
				bool success = _lastType != GameDistanceParticleType.Oops;
				if (!success) {
					if (_unbeatable) {
						Debug.Log ("OnOrbit crash but unbeatable");
						success = true;
						_lastType = GameDistanceParticleType.Good;
					} else {
						Debug.Log ("OnOrbit but... crash");
						Crash ();
					}
				}

				//This anim makes jump
				if (_thisTransform.localScale != Vector3.one) {
					PeldaroTweenManager.tweenScale(gameObject, 0.2f, 0.5f, UITweener.Method.EaseInOut, Vector3.one);	
				}

				SendResult(success, Mine);
			}
		}
	}

	public void SetTrigger(bool on) {
		if (on) {
			_thisCollider.isTrigger = true;
			_thisCollider.enabled = true;
		} else {
			_thisCollider.isTrigger = false;
			_thisCollider.enabled = false;
		}
	}

	public void Shoot(Vector3 expectedPos, bool expectedResult)
	{
		_shootStartedAt = Time.time;
		_shooting = true;

		To = GameManager.GetTargetPosition(Mine, OrbitIndex);
		From = _thisTransform.localPosition;

		_shootLength = Vector3.Distance (From, To);

		_expectedPos = expectedPos;
		_expectedResult = expectedResult;

		// A shot precomputed as a failure gets a trigger collider, so contact raises
		// OnTriggerEnter2D; SendResult turns the trigger off again.
		if (!_expectedResult) {
			_thisCollider.isTrigger = true;
		}
	}

	public void Move(Vector3 to)
	{
		To = to;
		From = to;

		_thisTransform.localPosition = to;
	}

	public void SizeUp(Vector3 scale)
	{
		// Pauses movement until the 0.2 s scale tween calls CompleteChangingSize.
		_changingSize = true;
		PeldaroTweenManager.tweenScale(gameObject, 0.2f, UITweener.Method.EaseInOut, scale, new EventDelegate(CompleteChangingSize));	
	}

	public void SetUnbeatable()
	{
		// Saves the current sprite so that OnOrbit can restore it once an unbeatable shot lands.
		_originalSpriteColor = _thisSprite.color;
		_originalSpriteName = _thisSprite.spriteName;
		_originalSpriteWidth = _thisSprite.width;
		_originalSpriteHeight = _thisSprite.height;

		_thisSprite.spriteName = "ball_power";
		_thisSprite.width = 94;
		_thisSprite.height = 94;
		_unbeatable = true;
	}

	public void CompleteChangingSize()
	{
		_changingSize = false;
	}

	void Crash()
	{
		Debug.Log ("Crash: "+gameObject.name);
		_lastType = GameDistanceParticleType.Oops;
		UISprite sprite = GetComponent<UISprite> ();
		sprite.color = Color.red;

		// Stops the movement in Update, so a crashed ball stays where it was hit.
		_crash = true;
	}

	void OnTriggerEnter2D(Collider2D collision)
	{
		// Balls already on an orbit ignore contacts.
		if (_onOrbit) {
			return;
		}

		// collided with others before orbit
		if (collision.gameObject.CompareTag("Satellite") || 
			collision.gameObject.CompareTag("Obstacle") ) {

			if (_unbeatable) {
				Debug.Log ("-----"+gameObject.name+"-------testtestsetseashfaskjdhfkashdfkhasf:" + collision.gameObject.name);
				int targetOrbitIdx = -1;
				if (collision.gameObject.CompareTag("Satellite")) {
					targetOrbitIdx = collision.gameObject.GetComponent<Satellite>().OrbitIndex;
				} else {
					targetOrbitIdx = collision.gameObject.GetComponent<Obstacle>().OrbitIndex;
				}
				// The unbeatable ball removes the other object and records it with its orbit and
				// the current orbit running time.
				GameManager.AddDestroyedObject(collision.gameObject, targetOrbitIdx, GameManager.GetOrbitRunningTime());
				_game.DestroyObjectOnGame(collision.gameObject);
			} else {
				Crash ();

				SendResult(false, Mine);
			}
		}
	}

	void SendResult(bool success, bool me)
	{
		_game.ShootResult (success, false, me, _thisTransform.localPosition, _lastType);
		gameObject.GetComponent<CircleCollider2D> ().isTrigger = false;
	}

	// 기대되는 궤도 launch 후 회전까지 남은 시간.
	public float GetReachOrbitTime(int orbitIndex)
	{
		// set pivot where satellite should be to target 
		Vector3 target = GameManager.GetTargetPosition(Mine, orbitIndex);

		// distance from center to satellite 
		float dist = Vector3.Distance(_thisTransform.localPosition, target);

		// time moved to destination
		return dist/(Speed*_speedMultiplier);
	}

	// 매번 쏠때 소모되는 시간을 구해 diff 만큼 줄인다
	public void AdjustSpeed(float diff)
	{
		// set pivot where satellite should be to target 
		Vector3 target = GameManager.GetTargetPosition(Mine, OrbitIndex);
		
		// distance from center to satellite 
		float dist = Vector3.Distance(_thisTransform.localPosition, target);
		
		// Example: distance 600, Speed 3000 and multiplier 1 give 0.2 s; diff 0.05 leaves 0.15 s
		// and a new speed of 4000, which is kept. Results of 2000 or less, including the negatives
		// from a diff larger than the travel time, leave Speed unchanged.
		float newTime = dist / (Speed*_speedMultiplier) - diff;
		float newSpeed = dist / newTime / _speedMultiplier;

		if (newSpeed > 2000) {
			Speed = newSpeed;
		} else {
			Debug.LogWarning("did not adjusted, because too low. newSpeed = "+newSpeed);
		}
	}

	public void SetSpeedMultiplier(float m)
	{
		_speedMultiplier = m;
	}

	public bool IsHide()
	{
		return _hide;
	}

	public void Hide()
	{
		_hide = true;
		// Show only clears the flag; alpha returns to 1 when OnOrbit runs.
		this.GetComponent<UISprite> ().alpha = 0;
	}

	public void Show()
	{
		_hide = false;
	}


	public BSONObject ToMap()
	{
		// Serialises the orbit index, the ball index and the object name.
		BSONObject satellite = new BSONObject();
		satellite["orbitIndex"] = OrbitIndex;
		satellite["sateIndex"] = SateIndex;

		satellite["sateName"] = gameObject.name;

		return satellite;
	}
}
