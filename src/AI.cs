/*
 * Schedules and fires the computer opponent's shot in AI games. SetTurn starts a chain of delayed
 * stages: after a random pause, CallbackStartTurn1 may answer the opponent's item with a counter
 * item, and CallbackStartTurn2 then searches for a target time. getAvailableOrbitTime and
 * CheckExternalOrbits pick the earliest future time at which a free position lines up with every
 * outer orbit, and GoShoot turns that into a launch time. Update waits for that time and calls
 * Shoot. SetTurn must run first because it sets _sate, which the later stages read.
 */
using UnityEngine;
using System.Collections.Generic;

public class AI : MonoBehaviour {

	public GameObject SatelliteGuide;

	private Game _game;

	private bool _myTurn;

	/// <summary>
	/// Orbit running time at which Update fires; negative when no target was found, so the shot
	/// goes on the next frame.
	/// </summary>
	private float _shootingTime;

	/// <summary>
	/// Each delayed stage has its own object, passed as the owner of its delayed tween job.
	/// </summary>
	private GameObject _delayedJobSetTurn;
	private GameObject _delayedJobCallbackStartTurn1;
	private GameObject _delayedJobCallbackStartTurn2;

	private Satellite _sate;

	/// <summary>
	/// Counter-item budget per kind, decremented on each use; InitItemCounts restores all three to
	/// 2.
	/// </summary>
	private int _itemInvincibleCount = 2;
	private int _itemPlusTimeCount = 2;
	private int _itemSlowOrbitCount = 2;

	/// <summary>
	/// Set by CheckExternalOrbits and read, then reset, by Shoot; stays zero when no target was
	/// found.
	/// </summary>
	private Vector3 _candidatePoint = Vector3.zero;

	// Use this for initialization
	void Start () {

		_game = GameObject.Find("Game").GetComponent<Game>();
		
		_delayedJobSetTurn = new GameObject("_delayedJobSetTurn");
		_delayedJobCallbackStartTurn1 = new GameObject("_delayedJobCallbackStartTurn1");
		_delayedJobCallbackStartTurn2 = new GameObject("_delayedJobCallbackStartTurn2");
	}
	
	// Update is called once per frame
	void Update () {
	
		if (GameManager.gameState > GameState.StartingGame && GameManager.gameType == GameType.AI)
		{
			if (_myTurn)
			{
				if (GameManager.GetOrbitRunningTime() >= _shootingTime)
				{
					// Overshoot past the planned time, e.g. running time 10.52 against a shooting
					// time of 10.5 gives 0.02.
					float dt = GameManager.GetOrbitRunningTime() - _shootingTime;
					
					GameObject satelliteObj = GameManager.GetFirstOppSateOnSlot();
					Satellite sate = satelliteObj.GetComponent<Satellite>();
					
					// No speed correction when the shooting time is zero or negative, i.e. no
					// target was found.
					if (_shootingTime > 0)
						sate.AdjustSpeed(dt);
					
					Debug.Log("---------------Shoot diff: " + dt);
					Shoot();
				}
			}
		}
	}

	void InitItemCounts()
	{
		_itemInvincibleCount = 2;
		_itemPlusTimeCount = 2;
		_itemSlowOrbitCount = 2;
	}

	void GoShoot(float availableOrbitTime)
	{
		// Zero means recompute now, because the orbits kept moving during any delay before this
		// call.
		if (availableOrbitTime == 0)
			availableOrbitTime = this.getAvailableOrbitTime();
		
		// Launch early by the travel time: an available time of 12.0 with a reach time of 1.5
		// gives 10.5.
		this._shootingTime = availableOrbitTime - _sate.GetReachOrbitTime(_sate.OrbitIndex);
		this._myTurn = true;
	}

	void CallbackStartTurn2()
	{
		float availableOrbitTime = this.getAvailableOrbitTime();
		
		if (availableOrbitTime > 0)
		{
			this.GoShoot(availableOrbitTime);
		}
		else if (PeldaroNetwork.userLevel > 10 && _itemInvincibleCount > 0)
		{
			// Use random item
			PeldaroNetwork.UseItem(-1, GameItemTypes.UnbeatableBall, -1, new Kernys.Bson.BSONArray(), 2);
			_itemInvincibleCount--;
			
			float delay = Random.Range(2, 3);
			
			EventDelegate ed = new EventDelegate(this, "GoShoot");
			// Zero makes GoShoot recompute the target time when the delay ends.
			ed.parameters[0].value = 0;
			
			PeldaroTweenManager.tweenDelayedJob(_delayedJobCallbackStartTurn2, delay, ed);
		}
		else
		{
			// availableOrbitTime is 0 here, so GoShoot recomputes; if it is still 0, the shot
			// fires at once at the zero point.
			this.GoShoot(availableOrbitTime);
		}
	}

	void CallbackStartTurn1(Kernys.Bson.BSONObject obj)
	{		
		float itemDelay = 0.2f;
		
		if (obj != null && obj.ContainsKey("itemInfo"))
		{
			Kernys.Bson.BSONObject itemObj = (Kernys.Bson.BSONObject)obj["itemInfo"];
			GameItemTypes itemType = (GameItemTypes)(int)itemObj["itemType"];

			// The integer Random.Range(0,2) returns 0 or 1, so this is a 50% chance.
			if (PeldaroNetwork.userLevel > 10 && Random.Range(0,2) < 1)
			{ 
				switch (itemType)
				{
				case GameItemTypes.SpeedUpOrbits:
					if (_itemSlowOrbitCount > 0)
					{
						PeldaroNetwork.UseItem(-1, GameItemTypes.SlowOrbit, -1, new Kernys.Bson.BSONArray(), 2);
						_itemSlowOrbitCount--;
						// The integer range adds 3 or 4 seconds.
						itemDelay += Random.Range(3, 5);
					}
					break;

				case GameItemTypes.SpeedUpTime:
					if (_itemPlusTimeCount > 0)
					{
						PeldaroNetwork.UseItem(-1, GameItemTypes.PlusTime, -1, new Kernys.Bson.BSONArray(), 2);
						_itemPlusTimeCount--;
						// The integer range adds 3 to 7 seconds.
						itemDelay += Random.Range(3, 8);
					}
					break;
				}
			}
		}

		// Stage 2 is always scheduled, after at least 0.2 seconds.
		PeldaroTweenManager.tweenDelayedJob(_delayedJobCallbackStartTurn1, itemDelay, new EventDelegate(CallbackStartTurn2));
	}
	
	/// <summary>
	/// Does nothing when no opponent satellite is on the slot.
	/// </summary>
	public void SetTurn(Kernys.Bson.BSONObject obj)
	{
		GameObject satelliteObj = GameManager.GetFirstOppSateOnSlot();
		
		if (satelliteObj != null)
		{
			_sate = satelliteObj.GetComponent<Satellite>();
			
			CircleCollider2D collider = satelliteObj.GetComponent<CircleCollider2D>();
			collider.isTrigger = true;
			
			// The integer range gives a 1 or 2 second pause.
			int startDelay = Random.Range(1,3);

			EventDelegate ed = new EventDelegate(this, "CallbackStartTurn1");
			ed.parameters[0].value = obj;
				
			PeldaroTweenManager.tweenDelayedJob(_delayedJobSetTurn, startDelay, ed);
		}
	}
	
	void Shoot() {
		_game.ShootOppSate(_candidatePoint, true);
		_candidatePoint = Vector3.zero;
		_myTurn = false;
	}
	
	float getAvailableOrbitTime()
	{
		GameObject satelliteObj = GameManager.GetFirstOppSateOnSlot();
		if (satelliteObj == null) return 0;
				
		int	   orbitIndex		  = satelliteObj.GetComponent<Satellite>().OrbitIndex;
		PlanetOrbit  orbit        = GameManager.GetPlanetOrbit(orbitIndex);
		List<Vector3> candidates  = orbit.GetSortedAvailableCenterPositions(10);
		List<Vector3> itemPositions = orbit.GetItemPositions();
		
		float reachTime = _sate.GetReachOrbitTime(_sate.OrbitIndex);
		// Earliest time a shot fired now could reach the satellite's orbit.
		float presentTimeInOrbit = orbit.GetRunningTime() + reachTime;
		
		// Clears the guide markers drawn on the previous turn.
		DestroyAllByTag("SatelliteDebug");

		List<Vector3> targetCandidates = new List<Vector3>();
		// timeDictionary is sorted by time
		SortedDictionary<float, Vector3> timeDictionary = new SortedDictionary<float, Vector3>();
		
		// Expect future position of target satellite
		if (itemPositions.Count > 0)
		{
			// Item positions go in first, so they keep any arrival time they share with a free
			// position.
			foreach (Vector3 p in itemPositions)
			{
				targetCandidates.Add(p);
			}
			
			foreach (Vector3 p in candidates)
			{
				targetCandidates.Add(p);
			}
		}
		else 
		{
			foreach (Vector3 p in candidates)
			{
				targetCandidates.Add(p);
			}
		}

		for (int i=0; i < targetCandidates.Count; i++)
		{
			List<float> cts = orbit.GetTimesAtPosition(targetCandidates[i], 1, GameManager.OppPositionSouth);
			for (int j=0; j<cts.Count; j++)
			{
				// The first position seen for a time is kept; past times are dropped.
				if (cts[j] > presentTimeInOrbit && timeDictionary.ContainsKey(cts[j]) == false)
					timeDictionary.Add(cts[j], targetCandidates[i]);
			}
		}
		
		return CheckExternalOrbits(timeDictionary, orbitIndex, reachTime);
	}

	float CheckExternalOrbits(SortedDictionary<float, Vector3> timeDictionary, int orbitIndex, float reachTime)
	{
		// Keys ascend, so the first entry that passes is the earliest hit.
		foreach(KeyValuePair<float, Vector3> entry in timeDictionary)
		{
			bool hitSuccess = true;
			
			for (int i=orbitIndex+1;i<GameManager.CurrentOrbitCount;i++)
			{
				// Launch time is entry.Key minus reachTime; the shot crosses orbit i at launch
				// time plus that orbit's reach time, and that crossing must be free.
				if (!GameManager.GetPlanetOrbit(i).AvailableAt(entry.Key - reachTime + _sate.GetReachOrbitTime(i), GameManager.OppPositionSouth))
				{
					hitSuccess = false;
					break;
				}
			}
			
			if (hitSuccess)
			{
				// Guide markers are drawn outside the production phase.
				if (PeldaroSettings.Phase != PeldaroSettings.PeldaroPhase.Production)
				{
					GameObject dg = (GameObject)Instantiate(SatelliteGuide);
					dg.transform.parent = GameManager.GetOrbitGo(orbitIndex).transform;
					dg.transform.localPosition = entry.Value;
					dg.transform.localScale = Vector3.one;
	
	
					for (int i=orbitIndex+1;i<GameManager.CurrentOrbitCount;i++)
					{
						Vector3 pd = GameManager.GetPlanetOrbit(i).GetPositionAt(entry.Key - reachTime + _sate.GetReachOrbitTime(i), GameManager.OppPositionSouth);
						
						GameObject pdg = (GameObject)Instantiate(SatelliteGuide);
						pdg.transform.parent = GameManager.GetOrbitGo(i).transform;
						pdg.transform.localPosition = pd;
						pdg.transform.localScale = Vector3.one;
					}
				}

				_candidatePoint = entry.Value;
				return entry.Key;
			}
		}

		// Zero tells callers that no target time was found.
		return 0.0f;
	}

	void DestroyAllByTag(string tag)
	{
		GameObject[] gos = GameObject.FindGameObjectsWithTag(tag);
		foreach (GameObject go in gos)
		{
			Object.Destroy(go);
		}
	}
}
