/*
 * A static store for the state of one match, shared by every caller: most scalar values live in
 * the single _gameInfo object and are exposed as properties, while orbits and satellites are kept
 * in lists. _orbitInfos, _orbitGos and _planetOrbits are all read by orbit index, so the entries
 * for one orbit must sit at the same position in each list. Each player also has a slot queue of
 * satellites waiting to be shot. The front entry sets the base orbit from which every queued
 * satellite is laid out along the y axis, and the position is negated for the south side. Orbit
 * helpers forward to the PlanetOrbit at an index. Id generators and a log of destroyed objects
 * support syncing with the other side.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Kernys.Bson;


using Random = UnityEngine.Random;

/// <summary>
/// Plain data holder for one ranking row; the constructor copies each argument into the field of
/// the same name.
/// </summary>
public class GameRankInfo
{
	public int rank;
	public int userId;
	public string name;
	public string profileUrl;
	public int score;

	public GameRankInfo(int rank, int userId, string name, string profileUrl, int score)
	{
		this.rank = rank;
		this.userId = userId;
		this.name = name;
		this.profileUrl = profileUrl;
		this.score = score;
	}
}

/// <summary>
/// Initialize resets only the game state, the counters, the lists and ShootCount, so other
/// _gameInfo values such as level, coin, hearts and user data keep their previous values.
/// </summary>
public static class GameManager
{
	/// <summary>
	/// Largest radius passed to AddOrbitInfo so far; Initialize sets it back to 0.
	/// </summary>
	private static float _maxOrbitDistance = 0;
	/// <summary>
	/// Capacity of each slot queue, and also the number of queued satellites shown at once on
	/// orbits with a radius of 400 or less.
	/// </summary>
	private static int _sateSlotSize = 2;
	
	//save whole gameInfo to restart game
	internal static GameInfo _gameInfo = new GameInfo();
	/// <summary>
	/// Indexed by orbit index in the order AddOrbitInfo was called.
	/// </summary>
	internal static List<OrbitInfo> _orbitInfos = new List<OrbitInfo>();

	/// <summary>
	/// Parallel to _planetOrbits, because AddOrbitGoAndPlanetOrbit appends to both in one call.
	/// </summary>
	internal static List<GameObject> _orbitGos = new List<GameObject>();
	internal static List<PlanetOrbit> _planetOrbits = new List<PlanetOrbit>();
	/// <summary>
	/// Queue of my waiting satellites; index 0 is the front, the one the slot layout and timeouts
	/// are based on.
	/// </summary>
	internal static List<GameObject> _mySlotSateGos = new List<GameObject>();
	internal static List<GameObject> _oppSlotSateGos = new List<GameObject>();

	/// <summary>
	/// Records built by AddDestroyedObject, each holding an object name, a destroy time and an
	/// orbit index.
	/// </summary>
	internal static BSONArray _destroyedObjects = new BSONArray();

	private static GameBackgroundType _backgroundType = GameBackgroundType.Basic;
	/// <summary>
	/// A negative value means no preferred orbit, and GetAvailableOrbitIndex then skips its
	/// preference branch.
	/// </summary>
	private static int _nextOrbitIndex = -1;

	private static int _lastObstacleIndex = 0;
	private static int _lastSateIndex = 0;
	/// <summary>
	/// AI satellite indexes start at 3000 and, unlike GetSateId, are not offset by the player id.
	/// </summary>
	private static int _lastAISateIndex = 3000;
	
	private static int _neutralSateIndex = 0;
	/// <summary>
	/// Orbit that was active at the previous UpdateOrbitColor call; -1 means none yet.
	/// </summary>
	private static int _lastShootOrbitIndex = -1;
	
	/// <summary>
	/// Chooses whose front satellite UpdateOrbitColor treats as the active orbit.
	/// </summary>
	public static bool MyTurnForColor = false;
	public static bool InitialOrbitFast = true;

	/// <summary>
	/// Call this before a new match, so that id counters restart and the lists don't keep
	/// GameObjects from the previous match.
	/// </summary>
	public static void Initialize()
	{
		_gameInfo.gameState = GameState.InLobby;
		_backgroundType = GameBackgroundType.Basic;

		_lastSateIndex = 0;
		_lastAISateIndex = 3000;
		_lastObstacleIndex = 0;
		_neutralSateIndex = 0;
		
		_maxOrbitDistance = 0;
		_nextOrbitIndex = -1;
		_lastShootOrbitIndex = -1;
		
		_orbitGos.Clear();
		_planetOrbits.Clear();
		_orbitInfos.Clear();
		_mySlotSateGos.Clear();
		_oppSlotSateGos.Clear();

		_destroyedObjects.Clear();
		// Goes through the property, so the value is written into _gameInfo.
		ShootCount = 0;
	}

	public static int SateSlotSize
	{
		get { return _sateSlotSize; }
	}

	public static List<GameObject> MySlotSateGos
	{
		get { return _mySlotSateGos; }
		set { _mySlotSateGos = value; }
	}
	
	public static List<GameObject> OppSlotSateGos
	{
		get { return _oppSlotSateGos; }
		set { _oppSlotSateGos = value; }
	}
	
	/// <summary>
	/// Returns null on an empty queue, so callers that chain GetComponent on the result need at
	/// least one queued satellite.
	/// </summary>
	public static GameObject GetFirstMySateOnSlot()
	{
		if (_mySlotSateGos.Count > 0)
		{
			return _mySlotSateGos[0];
		}
		return null;
	}

	/// <summary>
	/// UpdateOrbitColor uses this to keep an orbit enabled while a waiting satellite on my side
	/// still belongs to it.
	/// </summary>
	public static bool RemainSateOnMySlot(int orbitIndex)
	{
		for(int i=0;i<_mySlotSateGos.Count;i++)
		{
			if (_mySlotSateGos[i].GetComponent<Satellite>().OrbitIndex == orbitIndex)
			{
				return true;
			}
		}
		return false;
	}
	
	public static bool RemainSateOnOppSlot(int orbitIndex)
	{
		for(int i=0;i<_oppSlotSateGos.Count;i++)
		{
			if (_oppSlotSateGos[i].GetComponent<Satellite>().OrbitIndex == orbitIndex)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Serializes each queued satellite with Satellite.ToMap, front first.
	/// </summary>
	public static BSONArray GetMySateInfoOnSlot()
	{
		BSONArray result = new BSONArray();
		foreach(GameObject sateGo in _mySlotSateGos)
		{
			Satellite sate = sateGo.GetComponent<Satellite>();
			result.Add(sate.ToMap());
		}
		return result;
	}

	public static GameObject GetFirstOppSateOnSlot()
	{
		if (_oppSlotSateGos.Count > 0)
		{
			return _oppSlotSateGos[0];
		}
		return null;
	}

	/// <summary>
	/// Only drops the front entry; the remaining satellites keep their positions until
	/// ShiftMySatesOnSlot lays them out again.
	/// </summary>
	public static void RemoveFirstMySateOnSlot()
	{
		if (_mySlotSateGos.Count > 0)
		{
			_mySlotSateGos.RemoveAt(0);
		}
		else
		{
			Debug.LogError("There is no more sate.");
		}
	}

	public static void RemoveFirstOppSateOnSlot()
	{
		if (_oppSlotSateGos.Count > 0)
		{
			_oppSlotSateGos.RemoveAt(0);
		}
		else
		{
			Debug.LogError("There is no more sate.");
		}
	}

	/// <summary>
	/// Large orbits show only the front satellite. For example, with a base radius of 450 only slot
	/// 0 is visible, while with a radius of 300 and a slot size of 2, slots 0 and 1 are visible.
	/// </summary>
	private static bool ShowableSateOnSlot(int baseOrbitIndex, int slotIndex)
	{
		float radius = GetOrbitInfo(baseOrbitIndex).radius;
		if (radius > 400f)
		{
			return (slotIndex == 0);
		}
		return (slotIndex < _sateSlotSize);
	}
	
	/// <summary>
	/// Returns null without changes when the queue is full. The position is measured from the front
	/// satellite's orbit, but the color comes from the new satellite's own orbit radius.
	/// </summary>
	public static GameObject AddSateToMySlot(GameObject parentGo, GameObject sateGo, int orbitIndex, int sateIndex)
	{
		if (_mySlotSateGos.Count >= (_sateSlotSize))
		{
			Debug.LogError("Cannot add sate more");
			return null;
		}

		int baseOrbitIndex = orbitIndex;
		if (_mySlotSateGos.Count > 0)
		{
			baseOrbitIndex = GetFirstMySateOnSlot().GetComponent<Satellite>().OrbitIndex;
		}
		// The new satellite takes the next free slot index, which equals the current count.
		Vector3 slotPosition = GetMySateSlotPosition(baseOrbitIndex, _mySlotSateGos.Count);
		
		UISprite sateSprite = sateGo.GetComponent<UISprite>();
		OrbitInfo oi = GetOrbitInfo(orbitIndex);
		sateSprite.color = GameUtils.GetSateColor(true, oi.radius);
		
		Satellite sate = sateGo.GetComponent<Satellite>();
		sate.OrbitIndex = orbitIndex;
		sate.SateIndex = sateIndex;
		sate.Mine = true;

		if (!ShowableSateOnSlot(baseOrbitIndex, _mySlotSateGos.Count))
		{
			// The satellite is still queued while hidden; ShiftMySatesOnSlot shows it once it
			// moves into a visible slot.
			sate.Hide();
		}
		
		sateGo.name = "Satellite" + sate.SateIndex;
		sateGo.transform.parent = parentGo.transform;
		sateGo.transform.localPosition = slotPosition;
		sateGo.transform.localScale = Vector3.one;
		// Setting To and From to the resting position leaves the satellite with no movement
		// pending.
		sate.To = sateGo.transform.localPosition;
		sate.From = sateGo.transform.localPosition;
		_mySlotSateGos.Add(sateGo);
		return sateGo;
	}

	/// <summary>
	/// Mirrors AddSateToMySlot for the opponent queue, with Mine false, the opponent color and
	/// positions on the opponent's side.
	/// </summary>
	public static GameObject AddSateToOppSlot(GameObject parentGo, GameObject sateGo, int orbitIndex, int sateIndex)
	{
		if (_oppSlotSateGos.Count >= (_sateSlotSize))
		{
			Debug.LogError("Cannot add sate more");
			return null;
		}
		
		int baseOrbitIndex = orbitIndex;
		if (_oppSlotSateGos.Count > 0)
		{
			baseOrbitIndex = GetFirstOppSateOnSlot().GetComponent<Satellite>().OrbitIndex;
		}
		Vector3 slotPosition = GetOppSateSlotPosition(baseOrbitIndex, _oppSlotSateGos.Count);
		
		UISprite sateSprite = sateGo.GetComponent<UISprite>();
		OrbitInfo oi = GetOrbitInfo(orbitIndex);
		sateSprite.color = GameUtils.GetSateColor(false, oi.radius);
		
		Satellite sate = sateGo.GetComponent<Satellite>();
		sate.OrbitIndex = orbitIndex;
		sate.SateIndex = sateIndex;
		sate.Mine = false;
		
		if (!ShowableSateOnSlot(baseOrbitIndex, _oppSlotSateGos.Count))
		{
			sate.Hide();
		}

		sateGo.name = "Satellite" + sate.SateIndex;
		sateGo.transform.parent = parentGo.transform;
		sateGo.transform.localPosition = slotPosition;
		sateGo.transform.localScale = Vector3.one;
		sate.To = sateGo.transform.localPosition;
		sate.From = sateGo.transform.localPosition;
		_oppSlotSateGos.Add(sateGo);
		return sateGo;
	}

	/// <summary>
	/// After the front changes, each entry's slot position and visibility is recomputed from the
	/// new front's orbit, and the satellite is moved there with Satellite.Move.
	/// </summary>
	public static void ShiftMySatesOnSlot()
	{
		if (_mySlotSateGos.Count > 0)
		{
			int orbitIndex = GetFirstMySateOnSlot().GetComponent<Satellite>().OrbitIndex;
			for (int j = 0; j < _mySlotSateGos.Count; j++)
			{
				Satellite sate = _mySlotSateGos[j].GetComponent<Satellite>();
				if (ShowableSateOnSlot(orbitIndex, j))
				{
					sate.Show();
				}
				else
				{
					sate.Hide();
				}
				sate.Move(GetMySateSlotPosition(orbitIndex, j));
			}
		}
	}

	/// <summary>
	/// Opponent counterpart of ShiftMySatesOnSlot.
	/// </summary>
	public static void ShiftOppSatesOnSlot()
	{
		if (_oppSlotSateGos.Count > 0)
		{
			int orbitIndex = GetFirstOppSateOnSlot().GetComponent<Satellite>().OrbitIndex;
			for (int j = 0; j < _oppSlotSateGos.Count; j++)
			{
				Satellite sate = _oppSlotSateGos[j].GetComponent<Satellite>();
				if (ShowableSateOnSlot(orbitIndex, j))
				{
					sate.Show();
				}
				else
				{
					sate.Hide();
				}
				sate.Move(GetOppSateSlotPosition(orbitIndex, j));
			}
		}
	}

	public static bool IsMyTurn
	{
		get { return gameState == GameState.MyTurn; }
	}

	/// <summary>
	/// Index 0 of the active side's queue is read without a count check, so that queue must not be
	/// empty. The active front gets an alpha tween with 1f, and every other visible satellite on
	/// both sides gets 0.2f; hidden satellites are left alone.
	/// </summary>
	public static void UpdateSateSlotAlpha(bool myTurn)
	{
		float time = 0.2f;
		if (myTurn)
		{
			if ((_mySlotSateGos[0].GetComponent<Satellite>().IsHide() == false))	PeldaroTweenManager.tweenAlpha(_mySlotSateGos[0], time, 0f, 1f);
			for (int i = 1; i < _mySlotSateGos.Count; i++)
			{
				if ((_mySlotSateGos[i].GetComponent<Satellite>().IsHide() == false)) PeldaroTweenManager.tweenAlpha(_mySlotSateGos[i], time, 0f, 0.2f);
			}
			for (int i = 0; i < _oppSlotSateGos.Count; i++)
			{
				if ((_oppSlotSateGos[i].GetComponent<Satellite>().IsHide() == false)) PeldaroTweenManager.tweenAlpha(_oppSlotSateGos[i], time, 0f, 0.2f);
			}
		}
		else
		{
			for (int i = 0; i < _mySlotSateGos.Count; i++)
			{
				if ((_mySlotSateGos[i].GetComponent<Satellite>().IsHide() == false)) PeldaroTweenManager.tweenAlpha(_mySlotSateGos[i], time, 0f, 0.2f);
			}
			if ((_oppSlotSateGos[0].GetComponent<Satellite>().IsHide() == false)) PeldaroTweenManager.tweenAlpha(_oppSlotSateGos[0], time, 0f, 1f);
			for (int i = 1; i < _oppSlotSateGos.Count; i++)
			{
				if ((_oppSlotSateGos[i].GetComponent<Satellite>().IsHide() == false)) PeldaroTweenManager.tweenAlpha(_oppSlotSateGos[i], time, 0f, 0.2f);
			}
		}
	}

	/// <summary>
	/// Slots start 244 units beyond the base orbit and are 75 apart. For example, radius 300 and
	/// slot 1 give 300 + 244 + 75 = 619.
	/// </summary>
	private static float GetSateSlotDistance(int baseOrbitIndex, int slotIndex)
	{
		return GetOrbitInfo(baseOrbitIndex).radius + 244 + 75 * slotIndex;
	}

	public static Vector3 GetMySateSlotPosition(int baseOrbitIndex, int slotIndex)
	{
		float distance = GetSateSlotDistance(baseOrbitIndex, slotIndex);
		// On the south side the same distance is used with a negative y, so the example gives
		// -619.
		if(MyPositionSouth) distance *= -1;
		return new Vector3(0, distance, 0);
	}
	
	public static Vector3 GetOppSateSlotPosition(int baseOrbitIndex, int slotIndex)
	{
		float distance = GetSateSlotDistance(baseOrbitIndex, slotIndex);
		if(OppPositionSouth) distance *= -1;
		return new Vector3(0, distance, 0);
	}

	/// <summary>
	/// Returns mySpeed unchanged.
	/// </summary>
	public static float GetOppSpeed(int baseOrbitIndex, float mySpeed)
	{
		return (mySpeed);
	}

	/// <summary>
	/// These properties store their values in _gameInfo rather than in fields of this class.
	/// </summary>
	public static int CurrentLevel
	{
		get { return _gameInfo.currentLevel; }
		set { _gameInfo.currentLevel = value; }
	}

	public static int CurrentOrbitCount
	{
		get { return _gameInfo.currentOrbitCount; }
		set { _gameInfo.currentOrbitCount = value; }
	}

	public static int SateOrder
	{
		get { return _gameInfo.sateOrder; }
		set { _gameInfo.sateOrder = value; }
	}

	public static float TurnStartAt
	{
		get { return _gameInfo.turnStartAt; }
		set { _gameInfo.turnStartAt = value; }
	}
    
	public static GameState gameState
	{
		get { return _gameInfo.gameState; }
		set { _gameInfo.gameState = value; }
	}

	public static int CurrentPlayerId
	{
		get { return _gameInfo.currentPlayerId; }
		set { _gameInfo.currentPlayerId = value; }
	}
	
	public static int ShootCount
	{
		get { return _gameInfo.shootCount; }
		set { _gameInfo.shootCount = value; }
	}

	public static int Coin
	{
		get { return _gameInfo.coin; }
		set { _gameInfo.coin = value; }
	}
	
	/// <summary>
	/// The new orbit's index is its position in _orbitInfos.
	/// </summary>
	public static void AddOrbitInfo(OrbitInfo oi)
	{
		_maxOrbitDistance = Mathf.Max(oi.radius, _maxOrbitDistance);
		_orbitInfos.Add(oi);
	}

	/// <summary>
	/// An index at or past the count returns null. A negative index passes the check and makes the
	/// list indexer throw.
	/// </summary>
	public static OrbitInfo GetOrbitInfo(int index)
	{
		if (_orbitInfos.Count > index)
		{
			return _orbitInfos[index];
		}
		return null;
	}

	/// <summary>
	/// With initial set, the satellite is registered as a plain object named "Satellite" plus its
	/// SateIndex, and Oops is returned in every case. Otherwise PlanetOrbit either places it
	/// unconditionally or tries to place it, and its result is returned.
	/// </summary>
	public static GameDistanceParticleType AddSate(int orbitIndex, GameObject sateGo, bool unbeatable, bool initial)
	{
		Satellite sateScript = sateGo.GetComponent<Satellite>();
		if (initial)
		{
			GetPlanetOrbit(orbitIndex).AddObject("Satellite" + sateScript.SateIndex, sateGo.transform.localPosition);
			return GameDistanceParticleType.Oops;
		}
		else if (unbeatable)
		{
			return GetPlanetOrbit(orbitIndex).AddUnbeatableSatellite(sateGo.transform.localPosition, sateGo.name, sateScript.Mine);
		}
		else
		{
			return GetPlanetOrbit(orbitIndex).TryAddSatellite(sateGo.transform.localPosition, sateGo.name, sateScript.Mine);
		}
	}

	public static void AddItem(int orbitIndex, int itemIndex, Vector3 pos)
	{
		GetPlanetOrbit(orbitIndex).AddItem(itemIndex, pos);
	}

	public static void RemoveItem(int orbitIndex, int itemIndex)
	{
		GetPlanetOrbit(orbitIndex).RemoveItem(itemIndex);
	}

	public static bool TryAddObstacle(string obstacleName, int orbitIndex, Vector3 pos)
	{
		return GetPlanetOrbit(orbitIndex).TryAddObstacle(obstacleName, pos);
	}

	public static void AddObject(string objectName, int orbitIndex, Vector3 pos)
	{
		GetPlanetOrbit(orbitIndex).AddObject(objectName, pos);
	}

	/// <summary>
	/// GetPlanetOrbit bounds by CurrentOrbitCount, not by the list size, so CurrentOrbitCount must
	/// not exceed the number of registered PlanetOrbits.
	/// </summary>
	public static void RemoveObstacles()
	{
		for (int i = 0; i < CurrentOrbitCount; i++)
		{
			GetPlanetOrbit(i).RemoveObstacles();
		}
	}
	
	/// <summary>
	/// The orbit holding the obstacle isn't known here, so every orbit is asked to remove it.
	/// </summary>
	public static void RemoveObstacle(int obstacleIndex)
	{
		for (int i = 0; i < CurrentOrbitCount; i++)
		{
			GetPlanetOrbit(i).RemoveObstacle(obstacleIndex);
		}
	}

	public static void RemoveObject(string name)
	{
		for (int i = 0; i < CurrentOrbitCount; i++)
		{
			GetPlanetOrbit(i).RemoveObjectByName(name);
		}
	}

	public static void RemoveSate(Satellite sate)
	{
		GetPlanetOrbit(sate.OrbitIndex).RemoveSate(sate.SateIndex);
	}

	/// <summary>
	/// Indexes _planetOrbits directly, with no CurrentOrbitCount check.
	/// </summary>
	public static BSONArray GetRandomSateInfo(int orbitIndex, int count)
	{
		return _planetOrbits[orbitIndex].GetRandomSateInfo(count);
	}


	/// <summary>
	/// Each child is deactivated and reactivated before a looping blink alpha tween starts on the
	/// orbit.
	/// </summary>
	public static void StartBlinkOrbits()
	{
		Debug.Log("++++++++++++++++++++++++++++++++++++StartBlinkOrbits");
		foreach(GameObject go in _orbitGos)
		{
			foreach(Transform c in go.transform)
			{
				c.gameObject.SetActive(false);
				c.gameObject.SetActive(true);
			}
			PeldaroTweenManager.tweenAlpha(go, 1f, 0f, UITweener.Style.Loop, AnimationCurveType.Blink, 0f, 1f);
		}
	}
	
	/// <summary>
	/// Replaces the blink with a single ease-in-out alpha tween on each orbit.
	/// </summary>
	public static void StopBlinkOrbits()
	{
		Debug.Log("------------------------------------StopBlinkOrbits");
		foreach(GameObject go in _orbitGos)
		{
			PeldaroTweenManager.tweenAlpha(go, 0.2f, 0f, UITweener.Style.Once, UITweener.Method.EaseInOut, 1f);
		}
	}

	public static float GetOrbitRadius(int index)
	{
		return GetOrbitInfo(index).radius;
	}

	public static int GetOrbitChangeSpeedCount(int index)
	{
		return _planetOrbits[index].GetChangeSpeedCount();
	}

	/// <summary>
	/// Returns the z Euler angle of the orbit's local rotation in degrees, which Unity reports in
	/// the range 0 to 360.
	/// </summary>
	public static float GetOrbitDegree(int index)
	{
		return _orbitGos[index].transform.localRotation.eulerAngles.z;
	}

	public static bool GetOrbitClockwise(int index)
	{
		return _planetOrbits[index].GetClockwise();
	}

	/// <summary>
	/// One entry per orbit in index order; SyncOrbit applies entry i to orbit i, so both sides need
	/// the same orbit order.
	/// </summary>
	public static BSONArray GetOrbitSyncInfo()
	{
		BSONArray result = new BSONArray();
		for (int i = 0; i < CurrentOrbitCount; i++)
		{
			result.Add(GetPlanetOrbit(i).GetSyncInfo());
		}
		return result;
	}

	public static void SyncOrbit(BSONArray infos)
	{
		for (int i = 0; i < infos.Count; i++)
		{
			BSONObject map = (BSONObject) infos[i];
			GetPlanetOrbit(i).SyncOrbit(map);
		}
	}
	
	/// <summary>
	/// A negative value clears the preference.
	/// </summary>
	public static void SetNextOrbitIndex(int orbitIndex)
	{
		_nextOrbitIndex = orbitIndex;
	}
	
	/// <summary>
	/// If not initial, and either the player id isn't 1 or ai is set, a set preference wins while
	/// its orbit can still generate. Otherwise the first orbit that can is returned, or the last
	/// orbit. Initial calls, or SateOrder 0, take the first orbit that can still generate.
	/// Otherwise a roll of 0 to 99 weights the first three such orbits 60/25/15, or two of them
	/// 60/40. For example, remaining orbits [1,3,4] and a roll of 70 give 3.
	/// </summary>
	public static int GetAvailableOrbitIndex(bool initial, bool ai = false)
	{
		if (!initial && (PeldaroNetwork.PlayerId != 1 || ai))
		{
			if (_nextOrbitIndex >= 0)
			{
				if (!_orbitInfos[_nextOrbitIndex].RemainGenSate())
				{
					for(int i=0;i<_orbitInfos.Count;i++)
					{
						if (_orbitInfos[i].RemainGenSate())
						{
							return i;
						}
					}
					return (_orbitInfos.Count - 1);
				}
				else
				{
					return _nextOrbitIndex;
				}
			}
		}
		if (initial || SateOrder == 0)
		{
			for (int i = 0; i < _orbitInfos.Count; i++)
			{
				if (_orbitInfos[i].RemainGenSate())
				{
					return i;
				}
			}
		}
		else
		{
			List<int> existOrbitIndexes = new List<int>();
			for (int i = 0; i < _orbitInfos.Count; i++)
			{
				if (_orbitInfos[i].RemainGenSate())
				{
					existOrbitIndexes.Add(i);
				}
			}

			int random = Random.Range(0, 100);
			if (existOrbitIndexes.Count > 2)
			{
				if (random < 60)
				{
					return existOrbitIndexes[0];
				}
				else if (random < 85)
				{
					return existOrbitIndexes[1];
				}
				return existOrbitIndexes[2];
			}
			else if (existOrbitIndexes.Count > 1)
			{
				if (random < 60)
				{
					return existOrbitIndexes[0];
				}
				return existOrbitIndexes[1];
			}
			else if (existOrbitIndexes.Count > 0)
			{
				return existOrbitIndexes[0];
			}
		}
		// Fallback when no orbit can still generate satellites.
		return _orbitInfos.Count - 1;
	}

	public static void IncreaseGenSateCount(int orbitIndex)
	{
		_orbitInfos[orbitIndex].IncreaseGenSateCount();
	}

	/// <summary>
	/// OppPositionSouth is derived from this value, so the two players are always on opposite
	/// sides.
	/// </summary>
	public static bool MyPositionSouth
	{
		get { return _gameInfo.myPositionSouth; }
		set { _gameInfo.myPositionSouth = value; }
	}

	public static bool OppPositionSouth
	{
		get { return !_gameInfo.myPositionSouth; }
	}

	public static GameType gameType
	{
		get { return _gameInfo.gameType; }
		set { _gameInfo.gameType = value; }
	}

	/// <summary>
	/// Run, SetMultiplier and Stop are applied to orbits 0 through CurrentOrbitCount - 1.
	/// </summary>
	public static void RunOrbits()
	{
		for (int i = 0; i < CurrentOrbitCount; i++)
		{
			_planetOrbits[i].Run();
		}
	}
	
	public static void MultiplyOrbits(float value)
	{
		for (int i = 0; i < CurrentOrbitCount; i++)
		{
			_planetOrbits[i].SetMultiplier(value);
		}
	}

	public static void StopOrbits()
	{
		for (int i = 0; i < CurrentOrbitCount; i++)
		{
			_planetOrbits[i].Stop();
		}
	}

	/// <summary>
	/// Orbit 0 alone is read, so at least one PlanetOrbit must be registered.
	/// </summary>
	public static float GetOrbitRunningTime()
	{
		return _planetOrbits[0].GetRunningTime();
	}

	/// <summary>
	/// Returns null for an index at or past CurrentOrbitCount.
	/// </summary>
	public static GameObject GetOrbitGo(int index)
	{
		if (index >= CurrentOrbitCount)
		{
			return null;
		}
		return _orbitGos[index];
	}
	
	/// <summary>
	/// The orbit GameObject and its PlanetOrbit get the same index, and that index should match the
	/// orbit's OrbitInfo.
	/// </summary>
	public static void AddOrbitGoAndPlanetOrbit(GameObject orbitGo, PlanetOrbit planetOrbit)
	{
		_orbitGos.Add(orbitGo);
		_planetOrbits.Add(planetOrbit);
	}

	public static PlanetOrbit GetPlanetOrbit(int index)
	{
		if (index >= CurrentOrbitCount)
		{
			return null;
		}
		return _planetOrbits[index];
	}

	public static int MyHeartCount
	{
		get { return _gameInfo.myHeartCount; }
		set { _gameInfo.myHeartCount = value; }
	}
	
	
	public static int OppHeartCount
	{
		get { return _gameInfo.oppHeartCount; }
		set { _gameInfo.oppHeartCount = value; }
	}

	/// <summary>
	/// The id is PlayerId * 1000 plus a post-incremented counter. For example, player 2 with
	/// counter 5 gets 2005 and the counter becomes 6.
	/// </summary>
	public static int GetObstacleId()
	{
		return (PeldaroNetwork.PlayerId * 1000 + _lastObstacleIndex++);
	}
	
	public static int GetSateId()
	{
		Debug.Log("PlayerId: " + PeldaroNetwork.PlayerId + ",lastSateIndex:" + _lastSateIndex);
		return (PeldaroNetwork.PlayerId * 1000 + _lastSateIndex++);
	}

	public static int GetAISateIndex()
	{
		return (_lastAISateIndex++);
	}

	/// <summary>
	/// Neutral ids count up from 0 with no player offset.
	/// </summary>
	public static int GetNeutralSateId()
	{
		return _neutralSateIndex++;
	}

	/// <summary>
	/// Only acts once the state is past StartingGame; it reads the first satellite of whichever slot
	/// MyTurnForColor selects, so that slot must not be empty here.
	/// </summary>
	public static void UpdateOrbitColor(GameBackgroundType bgType)
	{
		if (gameState > GameState.StartingGame)
		{
			int orbitIndex = -1;
			if (MyTurnForColor)
			{
				orbitIndex = GetFirstMySateOnSlot().GetComponent<Satellite>().OrbitIndex;
			}
			else
			{
				orbitIndex = GetFirstOppSateOnSlot().GetComponent<Satellite>().OrbitIndex;
			}
			Debug.Log("_lastShootOrbitIndex: " + _lastShootOrbitIndex + ",orbitIndex:" + orbitIndex);
			Debug.Log("UpdateOrbitColor: " + bgType);
			
			// When the active orbit changed, the previous orbit is disabled only if it can't
			// generate more satellites and no waiting satellite on either side still belongs to
			// it.
			if (orbitIndex >= 0 && _lastShootOrbitIndex != orbitIndex && _lastShootOrbitIndex >= 0)
			{
				if (_orbitInfos[_lastShootOrbitIndex].RemainGenSate() == false)
				{
					if (RemainSateOnMySlot(_lastShootOrbitIndex) == false && RemainSateOnOppSlot(_lastShootOrbitIndex) == false)
					{
						DisableOrbit(_lastShootOrbitIndex);
					}
				}
			}
		
			// Only the active orbit is highlighted; every other orbit gets the deactive color for
			// bgType.
			for (int i = 0; i < CurrentOrbitCount; i++)
			{
				if (i == orbitIndex)
				{
					_planetOrbits[i].ActiveColor();
				}
				else
				{
					_planetOrbits[i].DeactiveColor(bgType);
				}
			}
			
			
			// Recorded so the next call can tell whether the active orbit changed.
			_lastShootOrbitIndex = orbitIndex;
		}
	}

	/// <summary>
	/// Gives the point on the orbit nearest the shooter's side. For example, radius 300 gives y =
	/// -300 for a south player and 300 otherwise.
	/// </summary>
	public static Vector3 GetTargetPosition(bool mine, int orbitIndex)
	{
		bool south = mine && MyPositionSouth || !mine && OppPositionSouth;
		float y = south ? (-1 * GetOrbitRadius(orbitIndex)) : GetOrbitRadius(orbitIndex);
		return new Vector3(0, y, 0);
	}

	/// <summary>
	/// The opponent queue must not be empty here.
	/// </summary>
	public static float GetOppSateReachOrbitTime()
	{
		Satellite sate = GetFirstOppSateOnSlot().GetComponent<Satellite>();
		return sate.GetReachOrbitTime(sate.OrbitIndex);
	}

	public static void ReserveObjectPosition(int orbitIndex, string objectName, Vector3 pos)
	{
		_planetOrbits[orbitIndex].AddObject(objectName, pos);
	}

	public static BSONArray ReserveAvailableObstaclePoints(int orbitIndex, int remainCount)
	{
		// A negative orbit index returns null instead of indexing the list.
		if (orbitIndex < 0) return null;
		return _planetOrbits[orbitIndex].ReserveAvailableObstaclePoints(remainCount);
	}

	/// <summary>
	/// Works only on an orbit's first visit, and marks it visited first, so any later call returns
	/// null even if nothing was generated. It asks for max(nextSateCount, current "Satellite"
	/// object count) sorted centre positions and drops random ones until nextSateCount remain. For
	/// example, nextSateCount 2 with 3 satellites requests 3 positions and drops one. If fewer come
	/// back, all are kept.
	/// </summary>
	public static BSONArray ReserveAvailableAdditionalSatePoints(int orbitIndex)
	{
		if (_orbitInfos[orbitIndex].isVisited == false)
		{
			VisitOrbit(orbitIndex);
			if (_orbitInfos[orbitIndex].nextSateCount > 0)
			{
				int newGenCount = Mathf.Max(_orbitInfos[orbitIndex].nextSateCount, GetObjectCount(orbitIndex, "Satellite"));
				Debug.Log ("----------------------------------------------ReserveAvailableAdditionalSatePoints: " + newGenCount);
			    List<Vector3> points = GetSortedCenterPositions(orbitIndex, newGenCount);
				while(_orbitInfos[orbitIndex].nextSateCount < points.Count)
				{
				    int random = Random.Range(0, points.Count);
					points.RemoveAt(random);
				}

				BSONArray result = new BSONArray();
			    for(int i=0;i<points.Count;i++)
			    {
			        // Every reserved point gets a fresh neutral id, written with its coordinates
			        // and orbit into one record.
			        int sateIndex = GameManager.GetNeutralSateId();
				    BSONObject sateInfo = new BSONObject();
				    Vector3 point = points[i];
				    sateInfo["p.x"] = point.x;
				    sateInfo["p.y"] = point.y;
				    sateInfo["p.z"] = point.z;
				    sateInfo["orbitIndex"] = orbitIndex;
				    sateInfo["sateIndex"] = sateIndex;
				    result.Add(sateInfo);
			    }
			    return result;
				
			}
		}
		return null;
	}

	public static void VisitOrbit(int orbitIndex)
	{
		_orbitInfos[orbitIndex].isVisited = true;
	}

	public static void DisableOrbit(int orbitIndex)
	{
		_orbitInfos[orbitIndex].isDisabled = true;
	}

	public static bool IsDisabledOrbit(int orbitIndex)
	{
		return _orbitInfos[orbitIndex].isDisabled;
	}

	public static int OppUserId
	{
		get { return _gameInfo.oppUserId; }
		set { _gameInfo.oppUserId = value; }
	}

	public static string OppUserName
	{
		get { return _gameInfo.oppUserName; }
		set { _gameInfo.oppUserName = value; }
	}

	/// <summary>
	/// Timeout of the opponent's front satellite's orbit, or 0 when the queue is empty.
	/// </summary>
	public static int GetOppTimeout()
	{
		if (_oppSlotSateGos.Count > 0)
		{
			int orbitIndex = _oppSlotSateGos[0].GetComponent<Satellite>().OrbitIndex;
			return GetOrbitInfo(orbitIndex).timeout;
		}
		return 0;
	}
	
	public static int GetMyTimeout()
	{
		if (_mySlotSateGos.Count > 0)
		{
			int orbitIndex = _mySlotSateGos[0].GetComponent<Satellite>().OrbitIndex;
			return GetOrbitInfo(orbitIndex).timeout;
		}
		return 0;
	}

	public static float GetTurnTimeout(int orbitIndex)
	{
		return _orbitInfos[orbitIndex].timeout;
	}
	
	/// <summary>
	/// Returns -1 when the queue has no satellite at slotIndex.
	/// </summary>
	public static int GetNextMyOrbitIndex(int slotIndex)
	{
		if (_mySlotSateGos.Count > slotIndex)
		{
			return _mySlotSateGos[slotIndex].GetComponent<Satellite>().OrbitIndex;
		}
		return -1;
	}
	
	public static int GetNextOppOrbitIndex(int slotIndex)
	{
		if (_oppSlotSateGos.Count > slotIndex)
		{
			return _oppSlotSateGos[slotIndex].GetComponent<Satellite>().OrbitIndex;
		}
		return -1;
	}
	
	/// <summary>
	/// The destroy time is the orbit running time passed in by the caller, stored with the object's
	/// current name.
	/// </summary>
	public static void AddDestroyedObject(GameObject go, int orbitIndex, float runningTime)
	{
		BSONObject data = new BSONObject();
		data["objectName"] = go.name;
		data["destroyedTime"] = runningTime;
		data["orbitIndex"] = orbitIndex;
		Debug.Log("AddDestroyedObject: " + go.name);
		_destroyedObjects.Add(data);
	}
	
	/// <summary>
	/// Returns a new array holding the same record objects, so ClearDestroyedObjects afterwards
	/// leaves the returned array intact.
	/// </summary>
	public static BSONArray GetDestroyedObjects()
	{
		Debug.Log("GetDestroyedObjects: " + _destroyedObjects.Count);
		BSONArray result = new BSONArray();
		foreach(BSONObject m in _destroyedObjects)
		{
			result.Add(m);
		}
		return result;
	}
	
	public static void ClearDestroyedObjects()
	{
		_destroyedObjects.Clear();
	}

	public static List<Vector3> GetSortedCenterPositions(int orbitIndex, int count)
	{
		return _planetOrbits[orbitIndex].GetSortedAvailableCenterPositions(count);
	}

	public static GameBackgroundType GetBackgroundType()
	{
		return _backgroundType;
	}

	public static void SetBackgroundType(GameBackgroundType bgType)
	{
		_backgroundType = bgType;
	}

	/// <summary>
	/// Forwards prefix to PlanetOrbit.GetObjectCount; ReserveAvailableAdditionalSatePoints passes
	/// "Satellite" to count satellites.
	/// </summary>
	public static int GetObjectCount(int orbitIndex, string prefix)
	{
		return _planetOrbits[orbitIndex].GetObjectCount(prefix);
	}

	public static int GetGenSateCount(int orbitIndex)
	{
		return _orbitInfos[orbitIndex].genSateCount;
	}
	
}
