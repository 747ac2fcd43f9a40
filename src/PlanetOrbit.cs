using UnityEngine;
using Peldaro;
using Kernys.Bson;
using System.Collections.Generic;

/// <summary>
/// 행성의 궤도. 기본 속도와 랜덤 방향 정보를 가짐.
/// </summary>
public class PlanetOrbit : Peldaro.MonoBehaviour {

	/// <summary>
	/// Orbit identity used for sync, disabled-orbit checks, destroyed-object records and reserved
	/// obstacle info; -1 until assigned.
	/// </summary>
	public int Index = -1;
	public float Radius = 2.0f;
	public bool Clockwise = true;
	public Vector3 Offset;
	public float PositionOffset;
	public Color ActiveColorValue;
	public float FastTime;
	public float SlowTime;

	public int ChangeInterval;
	public int[] RandomIntervals;
	public int ChangeDirection;
	public int[] RandomDirections;

	/// <summary>
	/// Signed angular speed: negative when clockwise, so Rotate turns the z axis the right way.
	/// </summary>
	private float _degreePerSec;
	private float _timePerCircle; // 360도 회전하는 시간

	private int _randomIntervalIndex;
	private int _randomDirectionIndex;
	private int _changeSpeedCount;
	private int _changeDirectionCount;

	private bool _useFastTime = true;

	/// <summary>
	/// Rotation advances only while running and not synchronizing; a sync in progress takes over
	/// Update entirely.
	/// </summary>
	private bool _running;
	private float _runningTime;
	private float _changedTime;

	// 내가 아닌 다른 유저의 화면을 위해서 궤도 각도를 싱크시키기 위한 변수. Game에서 관리됨.
	private float _syncAngle;
	private float _syncSpeed;
	private float _syncStartedAt;
	private float _syncRunningTime; // 싱크를 위해 서버에서 받은 _runningTime 값

	// 싱크하기 위한 각도
	private Quaternion _to;
	private Quaternion _from;

	private Game _game;

	private bool _synchronizing;
	private float _multiplier = 1.0f; // 시간 배수. 교차로 인해 감속처리.

	/// <summary>
	/// Objects on this orbit as (position, name) pairs, kept sorted by GameUtils.InsertToObjects so
	/// list neighbours are orbit neighbours. Names carry the kind as prefix: "Item", "Satellite",
	/// "Obstacle".
	/// </summary>
	private List<KeyValuePair<Vector3, string>> _objects;

	// 자주 부르는 함수는 캐싱 처리
	private Transform _thisTransform;
	private Item _lastGetItem;

	void Awake ()
	{
		_thisTransform = transform;
		_objects = new List<KeyValuePair<Vector3, string>>();
	}

	// Use this for initialization
	void Start ()
	{
		_game = GameObject.Find("Game").GetComponent<Game>();
	}

	/// <summary>
	/// 시계방향과 빠르기 설정.
	/// </summary>
	/// <param name="fast">빠른 회전의 활성화</param>
	/// <param name="clockwise">시계방향</param>

	public void SetupSpeedAndDirection(bool fast, bool clockwise)
	{
		_useFastTime = fast;
		Clockwise = clockwise;
		// FastTime and SlowTime must be non-zero, or the degrees per second and GetSpeed divide by
		// zero. Example: 6 seconds per circle gives 60 degrees per second, -60 when clockwise.
		_timePerCircle = _useFastTime ? this.FastTime : this.SlowTime;
		_degreePerSec = 360.0f / _timePerCircle * (Clockwise ? -1 : 1); // 1초동안 이동할 각도
	}

	/// <summary>
	/// 궤도 변화.
	/// </summary>
	private void ChangeOrbit()
	{
		// Speed and direction are reconsidered once per full circle time since the last change,
		// not every frame.
		if (_timePerCircle <= _runningTime - _changedTime)
		{
			GameUtils.ChangeSpeedAndDirection(ref _useFastTime, ref Clockwise, ChangeInterval, RandomIntervals, ref _randomIntervalIndex, ChangeDirection, RandomDirections, ref _randomDirectionIndex, ref _changeSpeedCount, ref _changeDirectionCount, Index);

			// Reset the reference before recomputing so the next change waits a whole circle at
			// the new speed.
			_changedTime = _runningTime;
			SetupSpeedAndDirection(_useFastTime, Clockwise); // completed speed & clockwise
		}
	}

	void Update()
	{
		if (_synchronizing)
		{
			// Sync eases from the local rotation to the received angle at a constant angular
			// speed, then hands running time over to the received value.
			if (Quaternion.Angle(_thisTransform.localRotation, _to) > 0f) {
				var distCovered = (Time.time - _syncStartedAt) * _syncSpeed; // 이동한 거리
				// Fraction of the rotation done. The rotation still differs from _to here, so
				// _syncAngle is not 0; the NaN check below stays as a guard.
				var progress = distCovered / _syncAngle; // 얼마만큼 진행했는지 비율 계산
				var newQ = Quaternion.Lerp (_from, _to, progress);
				if(!GameUtils.IsNaN(newQ))
					_thisTransform.localRotation = newQ;

				if (progress >= 1.0f) {
					DoneSync ();
				}
			}
			else
			{
				DoneSync ();
			}
		}
		else if (_running)
		{
			// Running time advances before ChangeOrbit so the circle check sees this frame's time.
			_runningTime += Time.deltaTime;
			ChangeOrbit();

			// The multiplier slows or speeds only the visible rotation; running time still
			// advances at full rate.
			float delta = _degreePerSec * Time.deltaTime * _multiplier;
			_thisTransform.Rotate(0.0f, 0.0f, delta);
		}
	}

	private void DoneSync()
	{
		// Snap exactly to the target so the eased rotation leaves no leftover error.
		_thisTransform.localRotation = _to;
		// Adopt the sender's running time only at the end, so speed changes stay in step with the
		// other screen.
		_runningTime = _syncRunningTime;
		_synchronizing = false;
		_game.DoneSyncOrbit(Index);
	}

	public float GetRunningTime()
	{
		return _runningTime;
	}

	public void SetRunningTime(float time)
	{
		_runningTime = time;
	}

	public int GetChangeSpeedCount()
	{
		return _changeSpeedCount;
	}

	public int GetChangeDirectionCount()
	{
		return _changeDirectionCount;
	}

	public bool GetClockwise()
	{
		return Clockwise;
	}

	public float GetSpeed()
	{
		// Linear speed along the circle. Example: radius 100 and 10 seconds per circle give about
		// 62.8 units per second.
		float circleLength = 2.0f * Mathf.PI * Radius;
		return circleLength / _timePerCircle;
	}

	public void Run()
	{
		_running = true;
	}

	public void Stop()
	{
		_running = false;
	}

	public void SetMultiplier(float value)
	{
		_multiplier = value;
	}

	/// <summary>
	/// 궤도 색 활성화.
	/// </summary>
	public void ActiveColor()
	{
		PeldaroTweenManager.tweenColor(gameObject, 0.2f, 0.0f, gameObject.GetComponent<UISprite>().color,
			new Color (ActiveColorValue.r, ActiveColorValue.g, ActiveColorValue.b));
	}

	/// <summary>
	/// 궤도 색 비활성화.
	/// </summary>
	public void DeactiveColor(GameBackgroundType bgType)
	{
		Color deactiveColor = GameUtils.GetDeactiveOrbitColor(bgType);
		PeldaroTweenManager.tweenColor(gameObject, 0.2f, 0.0f, gameObject.GetComponent<UISprite>().color, deactiveColor);
		// Only for an orbit marked disabled are satellites greyed and leftover items destroyed.
		if (GameManager.IsDisabledOrbit(Index))
		{
			foreach (Transform child in gameObject.transform)
			{
				if(child.gameObject.CompareTag("Satellite"))
					PeldaroTweenManager.tweenColor(child.gameObject, 0.2f, 0.0f, child.gameObject.GetComponent<UISprite>().color, deactiveColor);
				else if(child.gameObject.CompareTag("Item"))
				{
					_game.DestroyObjectOnGame(child.gameObject);
				}
			}
		}
	}

	public void RemoveItems()
	{
		// 궤도에 남아있는 오브젝트 지우기
		foreach (Transform child in gameObject.transform)
		{
			if (child.gameObject.CompareTag("Item"))
			{
				_game.DestroyObjectOnGame(child.gameObject);
			}
		}
	}

	private void PrintObjects()
	{
		Debug.Log("-----------------------------------" + Index + "-------------------------------------");
		for (int i = 0; i < _objects.Count; i++)
		{
			Debug.Log(i + ":" + _objects[i].Key + ", " + _objects[i].Value);
		}
		Debug.Log("--------------------------------------------------------------------------");
	}

	/// <summary>
	/// 궤도에 남아있는 오브젝트 갯수 파악.
	/// </summary>
	/// <param name="prefix">오브젝트 prefix</param>
	/// <returns>갯수</returns>
	public int GetObjectCount(string prefix)
	{
		int ret = 0;
		for (int i =0; i<_objects.Count; i++)
		{
			if (_objects[i].Value.StartsWith(prefix))
				ret++;
		}
		return ret;
	}

	/// <summary>
	/// 충돌 처리.
	/// </summary>
	/// <param name="index1">인덱스 1</param>
	/// <param name="index2">인덱스 2</param>
	/// <returns>처리 수준</returns>
	private GameDistanceParticleType ProcessCollision(int index1, int index2, bool mine)
	{
		// Both entries must still have a scene object with a CircleCollider2D, since Find and
		// GetComponent are not checked here.
		Vector3 pos1 = _objects[index1].Key;
		GameObject go1 = GameObject.Find(_objects[index1].Value);
		float radius1 = go1.GetComponent<CircleCollider2D> ().radius; // 아이템, 인공위성의 반경
		Vector3 pos2 = _objects[index2].Key;
		GameObject go2 = GameObject.Find(_objects[index2].Value);
		float radius2 = go2.GetComponent<CircleCollider2D> ().radius; // 아이템, 인공위성의 반경

		// Gap is the arc distance along the orbit minus both collider radii; below 0 the objects
		// overlap.
		float circleDistance = GameUtils.GetCircleDistance(pos1, pos2, Radius);
		float gapDistance = circleDistance - radius1 - radius2;
		if(gapDistance < 0.0f)
		{
			// Item을 획득
			if(_objects[index1].Value.StartsWith("Item"))
			{
				// Items are only collected by the local player or in AI games; an opponent's
				// overlap with an item just scores Good.
				if (mine || GameManager.gameType == GameType.AI)
				{
					_lastGetItem = GameObject.Find (_objects [index1].Value).GetComponent<Item> ();
					return GameDistanceParticleType.GetItem;
				}
				else
				{
					return GameDistanceParticleType.Good;
				}
			}
			else if (_objects[index2].Value.StartsWith("Item"))
			{
				if (mine || GameManager.gameType == GameType.AI)
				{
					_lastGetItem = GameObject.Find (_objects [index2].Value).GetComponent<Item> ();
					return GameDistanceParticleType.GetItem;
				}
				else
				{
					return GameDistanceParticleType.Good;
				}
			}
			else
			{
				return GameDistanceParticleType.Oops;
			}
		}
		else
		{
			if(_objects[index1].Value.StartsWith("Item") || _objects[index2].Value.StartsWith("Item"))
			{
				return GameDistanceParticleType.Good;
			}
			else
			{
				// Near-miss scoring: gap under 5 is Incredible, under 10 Excellent, under 20
				// Great, otherwise Good. Relies on those enum values ranking higher as the result
				// is picked by Max.
				if(gapDistance < 5.0f)
				{
					return GameDistanceParticleType.Incredible;
				}
				else if(gapDistance < 10.0f)
				{
					return GameDistanceParticleType.Excellent;
				}
				else if(gapDistance < 20.0f)
				{
					return GameDistanceParticleType.Great;
				}
				else
				{
					return GameDistanceParticleType.Good;
				}
			}
		}
	}

	/// <summary>
	/// 궤도안에 위성 추가.
	/// </summary>
	/// <param name="pos">위성 위치</param>
	/// <param name="sateName">위성 이름</param>
	/// <param name="mine">내 거</param>
	/// <returns>성공 여부</returns>
	public GameDistanceParticleType TryAddSatellite(Vector3 pos, string sateName, bool mine)
	{
		// 오브젝트가 모두 정렬되도록 삽입
		int insertIndex = GameUtils.InsertToObjects(_objects, pos, sateName);

		PrintObjects ();

		if (_objects.Count >= 2)
		{
			// Neighbours wrap around, since the list follows the circle: the first entry's left is
			// the last one and vice versa. With two entries both neighbours are the same object.
			int leftIndex = (insertIndex < 1 ? _objects.Count - 1 : insertIndex - 1);
			int rightIndex = (insertIndex >= _objects.Count - 1 ? 0 : insertIndex + 1);

			GameDistanceParticleType left = ProcessCollision (leftIndex, insertIndex, mine);
			GameDistanceParticleType right = ProcessCollision (insertIndex, rightIndex, mine);

			// Any overlap with a non-item rejects the drop, and the new satellite is removed from
			// the list again.
			if (left == GameDistanceParticleType.Oops || right == GameDistanceParticleType.Oops)
			{
				RemoveObjectByName (sateName);
				_lastGetItem = null;
				return GameDistanceParticleType.Oops;
			}
			else
			{
				// 아이템 먹었을 경우 처리.
				if (_lastGetItem != null)
				{
					_game.GetItem (mine, _lastGetItem);
					// 폭탄의 경우 위성 궤도에 놓지 않음
					if (_lastGetItem.Type == GameItemTypes.EraseBalls)
					{
						_lastGetItem = null;
						return GameDistanceParticleType.Bomb;
					}
					_lastGetItem = null;
				}

				// The better of the two neighbour results is reported.
				return (GameDistanceParticleType) Mathf.Max ((int)left, (int)right);
			}
		}
		else
		{
			// A lone object has nothing to collide with.
			return GameDistanceParticleType.Good;
		}
	}

	public void RemoveObjectByName(string name)
	{
		for (int i = 0; i < _objects.Count; i++)
		{
			if (_objects[i].Value == name)
			{
				_objects.RemoveAt (i);
				break;
			}
		}
	}


	/// <summary>
	/// 무적 상태 위성 추가.
	/// </summary>
	/// <param name="pos">위성 위치</param>
	/// <param name="sateName">위성 이름</param>
	/// <param name="mine">내 거</param>
	/// <returns>성공 여부</returns>
	public GameDistanceParticleType AddUnbeatableSatellite(Vector3 pos, string sateName, bool mine)
	{
		// 오브젝트가 모두 정렬되도록 삽입
		int insertIndex = GameUtils.InsertToObjects(_objects, pos, sateName);

		PrintObjects ();

		if (_objects.Count >= 2)
		{
			int leftIndex = (insertIndex < 1 ? _objects.Count - 1 : insertIndex - 1);
			int rightIndex = (insertIndex >= _objects.Count - 1 ? 0 : insertIndex + 1);

			// An unbeatable satellite stays in place; instead the neighbour it overlaps is
			// recorded as destroyed and removed.
			GameDistanceParticleType left = ProcessCollision (leftIndex, insertIndex, mine);
			GameDistanceParticleType right = ProcessCollision (insertIndex, rightIndex, mine);

			// 아이템 먹었을 경우 처리.
			if (_lastGetItem != null)
			{
				_game.GetItem (mine, _lastGetItem);
				// 폭탄의 경우 위성 궤도에 놓지 않음
				if (_lastGetItem.Type == GameItemTypes.EraseBalls)
				{
					_lastGetItem = null;
					return GameDistanceParticleType.Bomb;
				}
				_lastGetItem = null;
			}

			if (left == GameDistanceParticleType.Oops && right == GameDistanceParticleType.Oops)
			{
				// On overlap on both sides only one neighbour is destroyed, the one with the
				// larger list index.
				if (Mathf.Max (leftIndex, rightIndex) == rightIndex)
				{
					GameObject rightGo = GameObject.Find (_objects [rightIndex].Value);
					GameManager.AddDestroyedObject (rightGo, Index, _runningTime);
					_game.DestroyObjectOnGame (rightGo);
				}
				else
				{
					GameObject leftGo = GameObject.Find (_objects [leftIndex].Value);
					GameManager.AddDestroyedObject (leftGo, Index, _runningTime);
					_game.DestroyObjectOnGame (leftGo);
				}
				return GameDistanceParticleType.Oops;
			}
			else if (left == GameDistanceParticleType.Oops)
			{
				GameObject leftGo = GameObject.Find (_objects [leftIndex].Value);
				GameManager.AddDestroyedObject (leftGo, Index, _runningTime);
				_game.DestroyObjectOnGame (leftGo);
				return GameDistanceParticleType.Oops;
			}
			else if (right == GameDistanceParticleType.Oops)
			{
				GameObject rightGo = GameObject.Find (_objects [rightIndex].Value);
				GameManager.AddDestroyedObject (rightGo, Index, _runningTime);
				_game.DestroyObjectOnGame (rightGo);
				return GameDistanceParticleType.Oops;
			}
			else
			{
				return (GameDistanceParticleType) Mathf.Max ((int)left, (int)right);
			}
		}
		else
		{
			return GameDistanceParticleType.Good;
		}
	}

	/// <summary>
	/// 궤도안에 아이템 추가.
	/// </summary>
	/// <param name="itemIndex">아이템 인덱스</param>
	/// <param name="pos">아이템 위치</param>
	public void AddItem(int itemIndex, Vector3 pos)
	{
		// 오브젝트가 모두 정렬되도록 삽입. item의 경우, 빈 공간에 추가하므로, 검증하지 않음.
		GameUtils.InsertToObjects(_objects, pos, "Item" + itemIndex);
	}

	/// <summary>
	/// 궤도에 놓인 아이템 위치 목록.
	/// </summary>
	/// <returns>위치 목록</returns>
	public List<Vector3> GetItemPositions()
	{
		List<Vector3> ret = new List<Vector3>();

		for (int i = 0; i < _objects.Count; i++)
		{
			if (_objects [i].Value.StartsWith ("Item"))
			{
				ret.Add (_objects [i].Key);
			}
		}
		return ret;
	}

	/// <summary>
	/// 궤도안에 아이템 삭제.
	/// </summary>
	/// <param name="itemIndex">아이템 인덱스</param>
	public void RemoveItem(int itemIndex)
	{
		for (int i = 0; i < _objects.Count; i++)
		{
			if (_objects[i].Value == "Item" + itemIndex)
			{
				_objects.RemoveAt (i);
				return;
			}
		}
	}

	/// <summary>
	/// 궤도안에 위성 삭제.
	/// </summary>
	/// <param name="sateIndex">위성 인덱스</param>
	public void RemoveSate(int sateIndex)
	{
		for (int i = 0; i < _objects.Count; i++)
		{
			if (_objects[i].Value == "Satellite" + sateIndex)
			{
				_objects.RemoveAt (i);
				return;
			}
		}
	}

	public void AddObject(string objectName, Vector3 pos)
	{
		// 오브젝트가 모두 정렬되도록 삽입
		GameUtils.InsertToObjects(_objects, pos, objectName);
	}

	/// <summary>
	/// 궤도에 장애물 추가.
	/// </summary>
	/// <param name="pos">위치</param>
	/// <param name="objectName">장애물 이름</param>
	/// <returns>추가 성공</returns>
	public bool TryAddObstacle(string objectName, Vector3 pos)
	{
		// 오브젝트가 모두 정렬되도록 삽입
		int insertIndex = GameUtils.InsertToObjects(_objects, pos, objectName);

		if (_objects.Count >= 2)
		{
			int leftIndex = (insertIndex < 1 ? _objects.Count - 1 : insertIndex - 1);
			int rightIndex = (insertIndex >= _objects.Count - 1 ? 0 : insertIndex + 1);

			// Used both as the radius of a neighbour whose scene object no longer exists and as
			// the clearance the new obstacle needs, so each side needs neighbour radius + 30 of
			// arc distance.
			float failRadius = 30.0f; // 본 객체를 못찾을 경우 임시 반경

			// 왼쪽 처리
			Vector3 leftPos = _objects[leftIndex].Key;
			GameObject leftGo = GameObject.Find(_objects[leftIndex].Value);
			float leftRadius = leftGo != null ? leftGo.GetComponent<CircleCollider2D> ().radius : failRadius; // 장애물(삭제된 경우 실패 반경 사용)의 반경

			// 오른쪽 처리
			Vector3 rightPos = _objects[rightIndex].Key;
			GameObject rightGo = GameObject.Find(_objects[rightIndex].Value);
			float rightRadius = rightGo != null ? rightGo.GetComponent<CircleCollider2D> ().radius : failRadius; // 장애물(삭제된 경우 실패 반경 사용)의 반경

			Vector3 insertedPos = _objects[insertIndex].Key;
			float leftCircleDistance = GameUtils.GetCircleDistance(leftPos, insertedPos, Radius);
			float rightCircleDistance = GameUtils.GetCircleDistance(insertedPos, rightPos, Radius);
			if(leftCircleDistance < (leftRadius + failRadius) || rightCircleDistance < (rightRadius + failRadius))
			{
				// 지우고 실패할 경우 실패 리턴
				RemoveObjectByName (objectName);
				return false;
			}
		}

		// 2개보다 적은 경우 실패 안한 것으로 간주
		return true;
	}

	public void RemoveObstacles()
	{
		// Iterates backwards so RemoveAt does not skip entries.
		for (int i = _objects.Count - 1; i >= 0; i--)
		{
			if (_objects [i].Value.StartsWith ("Obstacle"))
			{
				_objects.RemoveAt (i);
			}
		}
	}

	public void RemoveObstacle(int obstacleIndex)
	{
		for (int i = 0; i < _objects.Count; i++)
		{
			if (_objects[i].Value == "Obstacle" + obstacleIndex)
			{
				_objects.RemoveAt (i);
				return;
			}
		}
	}

	/// <summary>
	/// 궤도의 특정 위치에 해당하는 런타임 목록 튜플 리스트.
	/// </summary>
	/// <param name="point">위치</param>
	/// <param name="requiredCount">요구갯수</param>
	/// <param name="south">남쪽 여부</param>
	/// <returns>튜플</returns>
	public List<float> GetTimesAtPosition(Vector3 point, int requiredCount, bool south)
	{
		return GameUtils.GetTimesAtPosition(point, Radius, _runningTime, _thisTransform.localRotation.eulerAngles.z,
			_useFastTime, Clockwise, ChangeDirection, _randomDirectionIndex, RandomDirections, ChangeInterval, _randomIntervalIndex, RandomIntervals,
			_changeSpeedCount, _changeDirectionCount, FastTime, SlowTime, requiredCount, Index, south);
	}

	/// <summary>
	/// 오브젝트에 충돌이 없는 오브젝트 놓을 수 있는 위치들 리턴.
	/// </summary>
	/// <param name="count">요구갯수</param>
	/// <returns>위치들</returns>
	public List<Vector3> GetSortedAvailableCenterPositions(int count)
	{
		return GameUtils.GetSortedAvailableCenterPositions(_objects, Radius, count);
	}

	/// <summary>
	/// 런타임에 궤도의 현재 위이 각도 계산.
	/// </summary>
	/// <param name="time">런타임</param>
	/// <returns>각도</returns>
	public float GetAngleAt(float time)
	{
		// Predicts the angle by replaying the same speed and direction rules forward from the
		// current angle and counters.
		return GameUtils.GetAngleAfter(time - _runningTime, _thisTransform.eulerAngles.z, _useFastTime, FastTime, SlowTime, Clockwise,
			ChangeInterval, RandomIntervals, _randomIntervalIndex, ChangeDirection, RandomDirections, _randomDirectionIndex, _changeSpeedCount, _changeDirectionCount, Index);
	}

	/// <summary>
	/// 현재 각도(휴리스틱)에서 일정 시점이 감안된 가상의 튜플 위치 계산.
	/// </summary>
	/// <param name="time">런타임</param>
	/// <param name="south">남쪽 여부</param>
	/// <returns>튜플</returns>
	public Vector3 GetPositionAt(float time, bool south)
	{
		// The angle is mirrored via 360 minus it; south flips the position to the opposite side of
		// the centre.
		Vector3 pos = GameUtils.GetPosition(360.0f - GetAngleAt(time), Radius);
		if (south)
			return new Vector3 (-pos.x, -pos.y, pos.z);
		else
			return pos;
	}

	/// <summary>
	/// 런타임에서 거리가 가까울 수 있는-튜플 유무.
	/// </summary>
	/// <param name="time">런타임</param>
	/// <param name="south">남쪽 여부</param>
	/// <returns>튜플</returns>
	public bool AvailableAt(float time, bool south)
	{
		Vector3 pos = GetPositionAt(time, south);
		// Minimum separation as an angle: 80 units of arc on this radius. Example: radius 200
		// gives 360 / (2π·200 / 80) ≈ 22.9 degrees.
		float minDegree = 360.0f / (2.0f * Mathf.PI * Radius / (40.0f * 2.0f)); // 40 : 반경 80의 최소 객체 간의 거리
		for (int i = 0; i < _objects.Count; i++)
		{
			// Vector3.Angle ignores direction, so the range covers both sides of each object.
			float angle = Vector3.Angle(_objects[i].Key, pos);
			if (minDegree > angle)
				return false;
		}

		return true;
	}

	/// <summary>
	/// 궤도를 복제함.
	/// </summary>
	/// <returns>궤도 복제정보(BSON)</returns>
	public BSONObject GetSyncInfo()
	{
		BSONObject map = new BSONObject ();
		map ["index"] = Index;
		map ["runningTime"] = (double)_runningTime;
		map ["clockwise"] = new BSONValue(Clockwise);
		map ["degreePerSec"] = (double)_degreePerSec;
		map ["useFastTime"] = new BSONValue(_useFastTime);
		map ["timePerCircle"] = (double)_timePerCircle;
		map ["randomIntervalIndex"] = _randomIntervalIndex;
		map ["randomDirectionIndex"] = _randomDirectionIndex;
		map ["changeSpeedCount"] = _changeSpeedCount;
		map ["changeDirectionCount"] = _changeDirectionCount;
		map ["changedTime"] = (double)_changedTime;
		map ["multiplier"] = (double)_multiplier;

		// Angle is sent as the local z Euler angle and rebuilt on the receiver with
		// Quaternion.Euler.
		map ["degree"] = (double)_thisTransform.localRotation.eulerAngles.z;
		return map;
	}

	/// <summary>
	/// 다른 사용자의 화면처럼 궤도를 구성함. 복제된 정보로 인해 동기화가 종료되면 Game에 알림.
	/// </summary>
	/// <param name="info">궤도 복제 정보</param>
	public void SyncOrbit(BSONObject info)
	{
		Clockwise = info ["clockwise"].boolValue;
		// Field names and types must match GetSyncInfo; doubles are cast back to float.
		_degreePerSec = (float)(double)info ["degreePerSec"];
		_useFastTime = info ["useFastTime"].boolValue;
		_timePerCircle = (float)(double)info ["timePerCircle"];
		_randomIntervalIndex = (int)info ["randomIntervalIndex"];
		_randomDirectionIndex = (int)info ["randomDirectionIndex"];
		_changeSpeedCount = (int)info ["changeSpeedCount"];
		_changeDirectionCount = (int)info ["changeDirectionCount"];
		_changedTime = (float)(double)info ["changedTime"];
		_multiplier = (float)(double)info ["multiplier"];

		_syncRunningTime = (float)(double)info ["runningTime"];
		_syncStartedAt  = Time.time;
		_to = Quaternion.Euler(new Vector3 (0, 0, (float)(double)info ["degree"]));
		_from = _thisTransform.localRotation;
		_syncAngle = Quaternion.Angle (_from, _to);
		// The rotation is spread over the difference in running times. If both are equal this
		// divides by zero and the sync finishes on the next frame.
		_syncSpeed = _syncAngle / Mathf.Abs(_syncRunningTime - _runningTime);
		_synchronizing = true;
	}

	/// <summary>
	/// 궤도의 가용 위치들을 장애물 위치로 예약.
	/// </summary>
	/// <param name="remainCount">가용 위치에서 랜덤하게 제외할 갯수</param>
	/// <returns>예약된 장애물 정보 배열</returns>
	public BSONArray ReserveAvailableObstaclePoints(int remainCount)
	{
		BSONArray ret = new BSONArray ();
		List<Vector3> exclude = new List<Vector3>();

		List<Vector3> idealPoints = GameUtils.GetAllAvailablePositions(_objects, Radius);
		// Only when there are more free spots than remainCount are remainCount of them dropped at
		// random; otherwise every spot is reserved.
		if (idealPoints.Count > remainCount)
		{
			// 가용 위치가 더 많으면 랜덤하게 제외
			for (int i = 0; i < remainCount; i++)
			{
				if (idealPoints.Count > 0)
				{
					int index = Random.Range (0, idealPoints.Count);
					idealPoints.RemoveAt (index);
				}
			}
		}

		for (int i = 0; i < idealPoints.Count; i++)
		{
			Vector3 idealPoint = idealPoints [i];

			// Duplicate positions produce only one obstacle.
			if (!exclude.Contains(idealPoint))
			{
				exclude.Add (idealPoint);

				// Each reserved spot takes a new id from GameManager, and the name follows the
				// "Obstacle" prefix used by RemoveObstacles.
				int obstacleId = GameManager.GetObstacleId();
				BSONObject obj = new BSONObject();
				obj ["p.x"] = (double)idealPoint.x;
				obj ["p.y"] = (double)idealPoint.y;
				obj ["p.z"] = (double)idealPoint.z;
				obj ["obstacleIndex"] = obstacleId;
				obj ["obstacleName"] = "Obstacle" + obstacleId;
				obj ["orbitIndex"] = Index;
				ret.Add (obj);

				Debug.Log ("ReserveAvailabePoint: " + idealPoint);
			}
		}

		return ret;
	}

	/// <summary>
	/// 궤도의 위성 정보 가져오기.
	/// </summary>
	/// <param name="count">최대 갯수(위성이 이상일 때 랜덤하게 고름)</param>
	/// <returns>목록</returns>
	public BSONArray GetRandomSateInfo(int count)
	{
		BSONArray ret = new BSONArray ();
		foreach (Transform child in _thisTransform.transform)
		{
			if (child.gameObject.CompareTag ("Satellite"))
			{
				ret.Add (child.gameObject.GetComponent<Satellite> ().ToMap ());
			}
		}

		// Drops random entries until at most count remain; count of 0 or less empties the list.
		while (ret.Count > count)
		{
			int index = Random.Range(0, ret.Count);
			ret.RemoveAt (index);
		}
		return ret;
	}
}
