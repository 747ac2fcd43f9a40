/*
 * Static helpers for a circular-orbit game: clockwise angle and arc math, keeping named points
 * sorted clockwise around a ring and finding open gaps on it, simulating lap timing with speed and
 * direction changes, placing particles, and fixed colour and label lookups. SignedAngle and
 * GetPosition share one convention: degrees measured clockwise from the top of the ring.
 * comparePos and InsertToObjects keep a point list in that order, and the gap finders expect lists
 * built this way. GetTimesAtPosition and GetAngleAfter both advance lap by lap through
 * ChangeSpeedAndDirection. All state lives in the mute flag and the screen-unit cache.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameUtils {
	/// <summary>
	/// Shared by every caller; while true, Sound plays nothing.
	/// </summary>
	public static bool isMuteSound = false;
	public static void Sound(AudioClip clip)
	{
		if (!isMuteSound && clip != null) {
			NGUITools.PlaySound (clip);
		}
	}
	/// <summary>
	/// Milliseconds since the Unix epoch as a double, so fractional milliseconds are kept.
	/// </summary>
	public static double Timestamp() {
		var ts = (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc));
		return ts.TotalMilliseconds;
	}

	/// <summary>
	/// Fractional seconds elapsed since the fixed UTC instant built below.
	/// </summary>
	public static double Timestamp_second_Since2015() {
		var ts = (System.DateTime.UtcNow - new System.DateTime(2015, 1, 1, 0, 0, 0, System.DateTimeKind.Utc));
		return ts.TotalSeconds;
	}

	/// <summary>
	/// Degrees in (-180, 180], counterclockwise from +x, because Math.Atan2 takes dy before dx. For
	/// example, v1 (0,0) and v2 (0,1) give 90.
	/// </summary>
	public static double GetAngle(Vector3 v1, Vector3 v2)
	{
		float dx = v2.x - v1.x;
		float dy = v2.y - v1.y;
		double inRads = Math.Atan2(dy, dx);

		return inRads * 180 / Math.PI;
	}

	/// <summary>
	/// Planar distance; z is ignored.
	/// </summary>
	public static double GetDistance(Vector3 v1, Vector3 v2)
	{
		return Mathf.Sqrt(Mathf.Pow(v2.x - v1.x, 2) + Mathf.Pow(v2.y - v1.y, 2));
	}

	/// <summary>
	/// Arc length clockwise from p1 to p2. With radius 100 and a 90 degree clockwise angle, this is
	/// 2*100*PI*0.25, about 157.
	/// </summary>
	public static float GetCircleDistance(Vector3 p1, Vector3 p2, float radius)
	{
		return 2 * radius * Mathf.PI * (SignedAngle(p1, p2) / 360.0f);
	}

	public static void ShuffleArray(List<string> ar)
	{
		// The int Range overload excludes its upper bound, so rnd lies in 0..i-1.
		for (var i = ar.Count - 1; i > 0; i--) {
			var rnd = UnityEngine.Random.Range(0, i);
			var temp = ar[rnd];
			ar[rnd] = ar[i];
			ar[i] = temp;
		}
	}

	/// <summary>
	/// Vector2.zero marks the cache as not yet computed, so the first GetScreenUnit call fixes the
	/// value for the rest of the run.
	/// </summary>
	static Vector2 ScreenUnit = Vector2.zero;

	static float _sateWidth = 60.0f;

	/// <summary>
	/// Keeps one side at a reference size and scales the other by the screen's height/width ratio.
	/// For a 1080x2340 screen the ratio is about 2.167, which is above 1.778, so the result is
	/// (1080, 2340). A 1080x1920 screen gives a ratio equal to 1.778 and takes the else branch,
	/// which also yields (1080, 1920).
	/// </summary>
	public static Vector2 GetScreenUnit()
	{
		if(ScreenUnit == Vector2.zero)
		{
			var unit = Vector2.zero;
			var width = 1920.0f;
			var height = 1080.0f;

			float defaultRatio = width / height;
			float currentRatio = (float)(Screen.height) / (float)(Screen.width);

			if(defaultRatio < currentRatio)
			{
				unit.x = height;
				unit.y = height * currentRatio;
			}
			else
			{
				unit.y = 1920.0f;
				unit.x = 1920.0f / currentRatio;
			}

			ScreenUnit = unit;

			return unit;
		} else {
			return ScreenUnit;
		}
	}

	/// <summary>
	/// Only the three listed types do anything. Spot resolves to the Vector2 overload because rect
	/// is a Vector2.
	/// </summary>
	public static void GenParticle(GameParticleType type, Transform parent, GameObject particle, Vector2 rect, EventDelegate callback)
	{
		switch (type)
		{
		case GameParticleType.Spot:
			GenSpotParticle (parent, particle, rect);
			break;
		case GameParticleType.Rain:
			GenRainParticle (parent, particle, rect, callback);
			break;
		case GameParticleType.Cloud:
			GenCloudParticle (parent, particle, rect, callback);
			break;
		}
	}

	public static void GenSpotParticle(Transform parent, GameObject particle, Vector3 position)
	{
		particle.transform.parent = parent;
		particle.transform.localScale = Vector3.one;
		particle.transform.localPosition = position;
	}

	/// <summary>
	/// Places the particle at a random integer offset inside a rect centred on the parent. Range
	/// excludes its maximum, so a rect 200 wide gives x in -100..99.
	/// </summary>
	public static void GenSpotParticle(Transform parent, GameObject particle, Vector2 rect)
	{
		int offsetX = UnityEngine.Random.Range ((int)(-rect.x) / 2, (int)rect.x / 2);
		int offsetY = UnityEngine.Random.Range ((int)(-rect.y) / 2, (int)rect.y / 2);

		Vector3 pos = new Vector3 (offsetX, offsetY, 0f);

		particle.transform.parent = parent;
		particle.transform.localScale = Vector3.one;
		particle.transform.localPosition = pos;
	}

	/// <summary>
	/// Starts within 20 units below the rect's top edge and moves linearly to the bottom edge,
	/// drifting at most 20 units sideways. The callback is passed to the tween.
	/// </summary>
	public static void GenRainParticle(Transform parent, GameObject particle, Vector2 rect, EventDelegate callback)
	{
		int offsetX = UnityEngine.Random.Range ((int)(-rect.x) / 2, (int)rect.x / 2);
		int offsetY = UnityEngine.Random.Range ((int)(rect.y / 2 - 20f), (int)rect.y / 2);

		Vector3 startPos = new Vector3 (offsetX, offsetY, 0f);
		Vector3 endPos = new Vector3 (UnityEngine.Random.Range (offsetX - 20, offsetX + 20), -rect.y / 2, 0f);

		particle.transform.parent = parent;
		particle.transform.localScale = Vector3.one;
		particle.transform.localPosition = startPos;

		// The int Range gives a duration argument of 3 or 4.
		PeldaroTweenManager.tweenPosition (particle, UnityEngine.Random.Range (3, 5), UITweener.Method.Linear, endPos, callback);
	}

	/// <summary>
	/// Starts up to 20 units beyond the left edge at a height in the upper half, then moves
	/// horizontally to the right edge at the same height.
	/// </summary>
	public static void GenCloudParticle(Transform parent, GameObject particle, Vector2 rect, EventDelegate callback)
	{
		int offsetX = UnityEngine.Random.Range ((int)(-rect.x) / 2 - 20, (int)(-rect.x) / 2);
		int offsetY = UnityEngine.Random.Range (0, (int)rect.y / 2);

		Vector3 startPos = new Vector3 (offsetX, offsetY, 0f);
		Vector3 endPos = new Vector3 (rect.x / 2, offsetY, 0f);

		particle.transform.parent = parent;
		particle.transform.localScale = Vector3.one;
		particle.transform.localPosition = startPos;

		PeldaroTweenManager.tweenPosition (particle, UnityEngine.Random.Range (3, 5), UITweener.Method.Linear, endPos, callback);
	}

    /// <summary>
    /// Returns the midpoint of the clockwise arc from p1 to p2, or Vector3.zero when the arc is no
    /// longer than 2.2 * _sateWidth (132). Callers treat zero as meaning no room. For example,
    /// radius 100 with p1 at 0 degrees and p2 at 180 gives an arc of about 314, a centre angle of
    /// 90, and the point (100,0,0).
    /// </summary>
    public static Vector3 GetCenterPoint(Vector3 p1, Vector3 p2, float radius)
	{
		var angle = SignedAngle (p1, p2);
		var circleDistance = Mathf.PI * 2 * radius * (angle / 360f);

		if(circleDistance > (_sateWidth*2.2)) {
			var p1Angle = SignedAngle (new Vector3 (0f, radius, 0), p1);
			var centerAngle = p1Angle + (angle / 2.0f);

			return GetPosition (centerAngle, radius);
		} else {
			return Vector3.zero;
		}
	}

	/// <summary>
	/// Spaces points about (_sateWidth + 10) apart along the clockwise arc from p1 to p2, leaving
	/// at least one step of clearance at each end. The divisor is truncated to an int, so a
	/// circumference under 70 makes the integer division throw. With radius 350, space is 360/31 =
	/// 11. For a 50 degree arc the loop adds points at 11, 22 and 33 degrees past p1, then stops
	/// because 17 is not above 22.
	/// </summary>
	public static List<Vector3> GetAvailablePoints(Vector3 p1, Vector3 p2, float radius)
	{
		List<Vector3> result = new List<Vector3>();

		var fullCircleDistance = Mathf.PI * 2 * radius;
		var angle = SignedAngle (p1, p2);
		var space = 360 / (int)(fullCircleDistance / (_sateWidth + 10.0f));

		var p1Angle = SignedAngle (new Vector3 (0f, radius, 0), p1);
		while(angle > (space*2.0f))
		{
			p1Angle += space;
			angle -= space;

			if(angle < space) {
				break;
			}

			result.Add(GetPosition(p1Angle, radius));
		}

		return result;
	}

	/// <summary>
	/// Inverse of SignedAngle from the top. Angle 0 gives (0, radius) and 90 gives (radius, 0).
	/// </summary>
	public static Vector3 GetPosition(float angle, float radius)
	{
		var x = radius * Mathf.Sin (angle * Mathf.PI / 180.0f);
		var y = radius * Mathf.Cos (angle * Mathf.PI / 180.0f);

		return new Vector3 (x, y, 0f);
	}

	/// <summary>
	/// True when basePos comes before comparePos going clockwise from the top. Quadrant order is
	/// compared first. Within a quadrant, x rises through sections 0 and 3 and falls through
	/// sections 1 and 2, which matches a clockwise sweep.
	/// </summary>
	public static bool comparePos(Vector3 basePos, Vector3 comparePos)
	{
		var baseSection = getSection (basePos);
		var compareSection = getSection (comparePos);

		if (baseSection != compareSection)
			return baseSection < compareSection;

		switch (baseSection) {
		case 0:
		case 3:
			return basePos.x < comparePos.x;
		case 1:
		case 2:
			return basePos.x > comparePos.x;
		default:
			Debug.LogError ("Wrong section:" + baseSection);
			break;

		}
		return false;
	}

	private static void printList(List<KeyValuePair<Vector3, string>> basePositions)
	{
		for (var i = 0; i < basePositions.Count; i++) {
			Debug.Log (i + ":" + basePositions [i].Key + "," + basePositions [i].Value);
		}
	}

	/// <summary>
	/// A name already in the list returns its existing index and nothing is inserted. Otherwise pos
	/// goes before the first entry that does not precede it, which keeps the list clockwise-sorted.
	/// </summary>
	public static int InsertToObjects(List<KeyValuePair<Vector3, string>> basePositions, Vector3 pos, string name)
	{
		for (int i = 0; i < basePositions.Count; i++) {
			if (basePositions [i].Value == name) {
				Debug.LogWarning ("Already has object. "+name);
				return i;
			}
		}

		int index = 0;
		for (; index < basePositions.Count; index++) {
			if (!GameUtils.comparePos (basePositions [index].Key, pos))
				break;
		}

		basePositions.Insert (index, new KeyValuePair<Vector3, string> (pos, name));

		return index;
	}

	/// <summary>
	/// Finds where pos would be inserted and returns the clockwise arc between its would-be
	/// neighbours, wrapping at both ends. This is the size of the gap pos falls into, not a
	/// distance from pos. A one-entry list pairs that entry with itself and gives 0. An empty list
	/// has no entry to index.
	/// </summary>
	public static float GetCircleDistance(List<KeyValuePair<Vector3, string>> basePositions, Vector3 pos, float radius)
	{
		int index = 0;
		for (; index < basePositions.Count; index++) {
			if (!GameUtils.comparePos (basePositions [index].Key, pos))
				break;
		}

		var i1 = index == 0 ? basePositions.Count - 1 : index - 1;
		var i2 = index >= basePositions.Count ? 0 : index;

		return GetCircleDistance (basePositions [i1].Key, basePositions [i2].Key, radius);
	}

	/// <summary>
	/// Quadrants clockwise from the top-right. Points on an axis take the first branch that
	/// matches, so (5,0) is section 0 and (0,-5) is section 1.
	/// </summary>
	public static int getSection(Vector3 pos)
	{
		if (pos.x >= 0 && pos.y >= 0) {
			return 0;
		} else if (pos.x >= 0 && pos.y <= 0) {
			return 1;
		} else if (pos.x <= 0 && pos.y <= 0) {
			return 2;
		} else {
			return 3;
		}
	}

	/// <summary>
	/// An empty ring offers its top point. Otherwise each consecutive pair, including
	/// last-to-first, contributes its gap midpoint when GetCenterPoint finds room.
	/// </summary>
	public static List<Vector3> GetAvailableCenterPositions(List<KeyValuePair<Vector3, string>> basePositions, float radius)
	{
		List<Vector3> result = new List<Vector3>();

		if (basePositions.Count == 0) {
			result.Add (new Vector3 (0, radius, 0));
		}
		else if (basePositions.Count == 1) {
			// Swaps x and y of the single point, so (0, r) becomes (r, 0) and (r, 0) becomes (0,
			// r).
			result.Add (new Vector3 (basePositions [0].Key.y, basePositions [0].Key.x, 0));
		} else {

			for (int i = 0; i < basePositions.Count; i++)
			{
				var c = GetCenterPoint (basePositions [i].Key, basePositions [(i == (basePositions.Count - 1)) ? 0 : i + 1].Key, radius);
				if (c != Vector3.zero) {
					result.Add (c);
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Scans consecutive gaps from a random start and wraps around. It returns the midpoint of the
	/// first gap whose arc exceeds 3 * _sateWidth (180), or Vector3.zero after logging a warning.
	/// </summary>
	public static Vector3 GetAvailableCenterPoint(List<KeyValuePair<Vector3, string>> basePositions, float radius)
	{
		// The int Range excludes its maximum, so the start is in 0..Count-2.
		var firstIndex = UnityEngine.Random.Range (0, basePositions.Count - 1);

		for (int i = firstIndex; i < basePositions.Count; i++) {
			var p1 = basePositions [i].Key;
			var p2 = basePositions [(i == basePositions.Count - 1) ? 0 : i + 1].Key;

			var distance = GetCircleDistance (p1, p2, radius);
			if (distance > (_sateWidth * 3)) {
				return GetCenterPoint (p1, p2, radius);
			}
		}

		// Covers the pairs before the random start, completing one full pass.
		for (int i = 0; i < firstIndex; i++) {
			var p1 = basePositions [i].Key;
			var p2 = basePositions [(i == basePositions.Count - 1) ? 0 : i + 1].Key;

			var distance = GetCircleDistance (p1, p2, radius);
			if (distance > (_sateWidth * 3)) {
				return GetCenterPoint (p1, p2, radius);
			}
		}

		Debug.LogWarning ("no more point");
		return Vector3.zero;
	}

	/// <summary>
	/// Fills gaps round by round: each new midpoint is inserted into a copy of the ring under a
	/// unique reserved name, so the next round splits the smaller gaps that remain. It stops once
	/// there are at least count candidates or no gap has room. The candidates are then ranked by
	/// the size of the original-ring gap each one falls into, largest first, and the first count
	/// are returned.
	/// </summary>
	public static List<Vector3> GetSortedAvailableCenterPositions(List<KeyValuePair<Vector3, string>> basePositions, float radius, int count)
	{
		// Working on a copy leaves the caller's list unchanged.
		List<KeyValuePair<Vector3, string>> orbit = new List<KeyValuePair<Vector3, string>> (basePositions);

		List<Vector3> allPositions = new List<Vector3> ();

		int reservedCount = 0;
		// A round adds all of its midpoints, so the total can overshoot count. The trim happens
		// after sorting.
		while (allPositions.Count < count) {
			var centerPositions = GameUtils.GetAvailableCenterPositions (orbit, radius);
			foreach (var pos in centerPositions) {
				InsertToObjects (orbit, pos, "reserved" + (reservedCount++));

				allPositions.Add (pos);
			}

			if (centerPositions.Count == 0)
				break;
		}

		var distanceList = new List<KeyValuePair<Vector3, float>> ();
		for (int i = 0; i < allPositions.Count; i++) {
			// An empty orbit leaves the whole ring as the gap.
			var distance = basePositions.Count == 0 ? 2 * radius * Mathf.PI : GetCircleDistance (basePositions, allPositions [i], radius);


			// Descending insertion sort. A candidate goes before the first strictly smaller
			// distance, so ties keep their generation order.
			int index = 0;
			for (; index < distanceList.Count; index++) {
				if (distance > distanceList [index].Value)
					break;
			}

			distanceList.Insert (index, new KeyValuePair<Vector3, float> (allPositions [i], distance));
		}

		allPositions.Clear ();

		var resultCount = Mathf.Min (distanceList.Count, count);
		for (int i = 0; i < resultCount; i++)
		{
			allPositions.Add (distanceList [i].Key);
		}

		return allPositions;
	}

	/// <summary>
	/// Concatenates the evenly spaced free slots of every consecutive gap, wrapping last-to-first.
	/// Empty and single-entry rings give no slots.
	/// </summary>
	public static List<Vector3> GetAllAvailablePositions(List<KeyValuePair<Vector3, string>> basePositions, float radius)
	{
		List<Vector3> allPositions = new List<Vector3> ();

		for (int i = 0; i < basePositions.Count; i++)
		{
			var p1 = basePositions [i].Key;
			var i2 = ((i == basePositions.Count - 1) ? 0 : i + 1);
		    var p2 = basePositions [i2].Key;

			var positions = GetAvailablePoints (p1, p2, radius);

			for (int j = 0; j < positions.Count; j++) {
				allPositions.Add (positions[j]);
			}
		}

		return allPositions;
	}

	/// <summary>
	/// Predicts the next requiredCount times at which the rotation passes position. The first
	/// candidate comes from the rest of the current lap; after that, each whole lap adds one time.
	/// The counters and flags are value copies, so ChangeSpeedAndDirection advances only this
	/// simulation. Counterclockwise example: baseAngle 90, target 180, lap 4, runningTime 10.
	/// currentAngle is 90, so the first time is 10 + 4*0.25 = 11, and the zero point is reached at
	/// 13.
	/// </summary>
	public static List<float> GetTimesAtPosition(
		Vector3 position, 
		float radius, 
		float runningTime, 
		float baseAngle, 
		bool useFastTime, 
		bool clockwise,

		int changeDirection, 
		int randomDirectionIndex, 
		int[] randomDirections, 

		int changeInterval, 
		int randomIntervalIndex, 
		int[] randomIntervals, 

		int changeSpeedCount,
		int changeDirectionCount,

		float fastTime, 
		float slowTime, 
		int requiredCount,
		int orbitIndex,
		bool south)
	{
		List<float> times = new List<float>();
		// South measures the target from the bottom of the ring instead of the top.
		var targetDotAngle = GameUtils.SignedAngle(new Vector3(0, south ? -radius : radius, 0), position);

		float currentAngle;
		if (clockwise) {
			baseAngle = 360 - baseAngle;
			currentAngle = (baseAngle + targetDotAngle) % 360.0f;
		} else {
			currentAngle = (360 + targetDotAngle - baseAngle) % 360.0f;
		}

		var limitTime = useFastTime ? fastTime : slowTime;

		if (clockwise) {
			if (baseAngle < currentAngle && currentAngle < 360) {
				var remainTime = limitTime * ((360 - currentAngle) / 360.0f);
				times.Add (runningTime + remainTime);
			}
		} else {
			if (0 < currentAngle && currentAngle < 360 - baseAngle) {
				times.Add (runningTime + (limitTime * (currentAngle / 360.0f)));
			}
		}

		// runningTime now marks the end of the current lap, where the speed or direction may
		// change.
		runningTime += (limitTime * ((360 - baseAngle) / 360.0f));

		if (times.Count >= requiredCount) {
			return times;
		}

		// Each lap first applies any change due at its start, then records when the target is
		// reached within it.
		do
		{
			ChangeSpeedAndDirection (ref useFastTime, ref clockwise,
				changeInterval, randomIntervals, ref randomIntervalIndex,
				changeDirection, randomDirections, ref randomDirectionIndex,
				ref changeSpeedCount, ref changeDirectionCount,
				orbitIndex);
			
			limitTime = useFastTime ? fastTime : slowTime;
			if (clockwise)
			{
				times.Add (runningTime + (limitTime * ((360 - targetDotAngle) / 360.0f)));
			}
			else
			{
				times.Add (runningTime + (limitTime * (targetDotAngle / 360.0f)));
			}
			runningTime += limitTime;

		} while (times.Count < requiredCount);

		return times;
	}

	/// <summary>
	/// Returns the angle after time has elapsed. Within the current lap it moves at 360/limitTime
	/// degrees per unit of time. Otherwise it spends the time lap by lap, applying speed and
	/// direction changes at each boundary. Example with both lap times 4, clockwise, baseAngle 90
	/// (inverted to 270): the remainder is 1. time 0.5 gives 315; time 3 leaves 2 of a full lap,
	/// giving 180.
	/// </summary>
	public static float GetAngleAfter(float time,
		float baseAngle, bool useFastTime, float fastTime, float slowTime, bool clockwise,
		int changeInterval, int[] randomIntervals, int randomIntervalIndex,
		int changeDirection, int[] randomDirections, int randomDirectionIndex,
		int changeSpeedCount, int changeDirectionCount, int orbitIndex)
	{
		var limitTime = useFastTime ? fastTime : slowTime;

		//inverse
		baseAngle = 360 - baseAngle;

		var remainTimeToZeroPoint = clockwise ? (limitTime * ((360 - baseAngle) / 360.0f)) : (limitTime * (baseAngle / 360.0f));

		// A zero remainder means a full lap lies ahead.
		if (remainTimeToZeroPoint == 0) {
			remainTimeToZeroPoint = limitTime;
		}

		if (time < remainTimeToZeroPoint) {
			if (clockwise) {
				return (baseAngle + 360.0f * (time / limitTime)) % 360.0f;
			} else {
				return (360.0f + baseAngle - 360.0f * (time / limitTime)) % 360.0f;
			}
		} else {
			limitTime = remainTimeToZeroPoint;

			// The first subtraction removes the partial lap; each later one removes a full lap at
			// the speed then in force.
			do {
				time -= limitTime;
				ChangeSpeedAndDirection (
					ref useFastTime, ref clockwise,
					changeInterval, randomIntervals, ref randomIntervalIndex,
					changeDirection, randomDirections, ref randomDirectionIndex,
					ref changeSpeedCount, ref changeDirectionCount, orbitIndex
				);

				limitTime = useFastTime ? fastTime : slowTime;
			} while (time > limitTime);

			if (clockwise) {
				return 360.0f * (time / limitTime);
			} else {
				return 360.0f * (1.0f - time / limitTime);
			}
		}
	}

	/// <summary>
	/// Called once per lap boundary. A changeInterval of 0 disables every change. A positive value
	/// is a fixed lap count; a negative value takes counts from randomIntervals in a cycle. Each
	/// time the count is reached, the speed toggles and the direction counter advances. The
	/// direction flips when that counter reaches its own fixed or cycled target. With interval 2
	/// and direction 3, speed toggles every 2nd lap and direction flips every 6th.
	/// </summary>
	public static void ChangeSpeedAndDirection(ref bool useFastTime, ref bool clockwise, 
		int changeInterval, int[] randomIntervals, ref int randomIntervalIndex,
		int changeDirection, int[] randomDirections, ref int randomDirectionIndex,
		ref int changeSpeedCount, ref int changeDirectionCount, int orbitIndex)
	{
		if (changeInterval != 0) {
			changeSpeedCount++;

			var expectChangeSpeedCount = changeInterval > 0 ? changeInterval : randomIntervals [randomIntervalIndex];

			if (changeSpeedCount == expectChangeSpeedCount)
			{
				if (changeDirection != 0) {
					var expectChangeDirectionCount = changeDirection > 0 ? changeDirection : randomDirections [randomDirectionIndex];
					changeDirectionCount++;

					if (changeDirectionCount == expectChangeDirectionCount)
					{
						clockwise = !clockwise;

						changeDirectionCount = 0;

						if (changeDirection < 0) {
							randomDirectionIndex++;

							if (randomDirectionIndex >= randomDirections.Length)
							{
								randomDirectionIndex = 0;
							}
						}
					}
				}

				if (changeInterval < 0) {
					randomIntervalIndex++;

					if (randomIntervalIndex >= randomIntervals.Length) {
						randomIntervalIndex = 0;
					}
				}

				changeSpeedCount = 0;
				useFastTime = !useFastTime;
			}
		}
	}

	/// <summary>
	/// Clockwise angle from a to b in [0, 360). Vector3.Angle is unsigned, so a positive cross z,
	/// meaning b lies counterclockwise of a, is mapped to 360 minus the angle. From (0,1) to (1,0)
	/// gives 90; to (-1,0) gives 270.
	/// </summary>
	public static float SignedAngle(Vector3 a, Vector3 b)
	{
		var angle = Vector3.Angle (a, b); // calculate angle

		if (Vector3.Cross (a, b).z > 0) {
			angle = 360 - angle;
		}

		return angle;
	}

	/// <summary>
	/// Eight item types map to 0..7; any other type returns -1.
	/// </summary>
	public static int GetItemPrefabIndex(GameItemTypes type)
	{
		switch (type) {
		case GameItemTypes.PlusHeart:
			return 0;
		case GameItemTypes.EraseBalls:
			return 1;
		case GameItemTypes.SpeedUpOrbits:
			return 2;
		case GameItemTypes.SpeedUpTime:
			return 3;
		case GameItemTypes.SizeUpBall:
			return 4;
		case GameItemTypes.BlinkBalls:
			return 5;
		case GameItemTypes.MakeObstacles:
			return 6;
		case GameItemTypes.SpeedDownBall:
			return 7;
		default:
			return -1;
		}
	}

	/// <summary>
	/// The colour depends only on radius bands: below 300, below 400, and the rest.
	/// </summary>
	public static Color GetSateColor(bool mine, float radius)
	{
		if(radius < 300) {
            return new Color(1.0f, 0.8117647f, 0.23921569f);
		}
		else if(radius < 400) {
            return new Color(0.019607844f, 0.79607844f, 0.89411765f);
		}
		else {
            return new Color(0.85490197f, 0.05882353f, 0.73333335f);
		}
	}

	public static Color GetBackgroundColor(GameBackgroundType type)
	{
		switch (type) {
		case GameBackgroundType.UseMyItem:
                return new Color(0.24705882f, 0.019607844f, 0.5921569f);
		case GameBackgroundType.UseAttackItem:
                return new Color(0.0f, 0.0f, 0.0f);
		case GameBackgroundType.Basic:
		default:
                return new Color(0.11372549f, 0.03137255f, 0.34117648f);
		}
	}

	public static Color GetCountDownEmergencyColor()
	{
		return new Color(1, 0, 0.42352942f);
	}

	public static Color GetCountDownColor(GameCountDownType type)
	{
		switch (type)
        {
		case GameCountDownType.Attacked:
            return new Color(0.7019608f, 0.08627451f, 0.5058824f);
		case GameCountDownType.Normal:
		default:
			return new Color(0.8392157f, 0.8392157f, 1f);
		}
	}

	public static Color GetAdBarColor(GameResultType type)
	{
		switch (type) {
		case GameResultType.Lose:
			return new Color(0.91764706f, 0.4f, 0.32941177f);
		case GameResultType.Win:
		default:
			return new Color(0.45490196f, 0.47058824f, 0.9098039f);
		}
	}

	public static Color GetProfileBGColor(bool on)
	{
		if (on) {
			return new Color (0.3764706f, 0.16078432f, 0.99215686f);
		} else {
			return new Color(0.13725491f, 0.019607844f, 0.48235294f);
		}
	}

	public static Color GetDeactiveOrbitColor(GameBackgroundType bgType)
	{
		switch(bgType) {
		case GameBackgroundType.UseAttackItem:
			return new Color(0.0627451f, 0.0627451f, 0.0627451f);
		case GameBackgroundType.UseMyItem:
			return new Color(0.3254902f, 0.11764706f, 0.63529414f);
		case GameBackgroundType.Basic:
		default:
			return new Color(0.2f, 0.12941177f, 0.40392157f);
		}
	}

	/// <summary>
	/// PlusHeart, EraseBalls and any unlisted type give an empty label.
	/// </summary>
	public static string GetItemString(GameItemTypes itemType)
	{
		switch (itemType) {
		case GameItemTypes.PlusHeart:
			return string.Empty;
		case GameItemTypes.EraseBalls:
			return string.Empty;
		case GameItemTypes.SpeedUpOrbits:
			return "SPIN UP";

		case GameItemTypes.SpeedUpTime:
			return "SPEED UP";
		case GameItemTypes.SizeUpBall:
			return "SIZE UP";
		case GameItemTypes.BlinkBalls:
			return "FADE!";
		case GameItemTypes.MakeObstacles:
			return "BLOCK!";
		case GameItemTypes.SpeedDownBall:
			return "CRAWL!";
		case GameItemTypes.SlowOrbit:
			return "SPIN DOWN!";

		case GameItemTypes.PlusTime:
			return "TIME+20";

		case GameItemTypes.UnbeatableBall:
			return "INVINCIBLE!";

		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Only three item types have a code; every other type returns an empty string.
	/// </summary>
	public static string GetItemCode(GameItemTypes itemType)
    {
		switch (itemType) {
		case GameItemTypes.SlowOrbit:
			return "200";
		case GameItemTypes.PlusTime:
			return "201";
		case GameItemTypes.UnbeatableBall:
			return "202";

		default:
			return string.Empty;
		}
	}

	public static bool IsNaN(Quaternion q) {
		return float.IsNaN(q.x) || float.IsNaN(q.y) || float.IsNaN(q.z) || float.IsNaN(q.w);
	}

	/// <summary>
	/// Coroutine that waits one frame before showing each value from 'from' to 'to' inclusive, with
	/// thousands separators. If from is greater than to, nothing is shown.
	/// </summary>
	public static IEnumerator IncreaseNumber(UILabel label, int from, int to) {
		for (int i = from; i <= to; i++) {
			yield return 0;
			label.text = i.ToString("#,##0");
		}
	}

	public static void Log(object log)
	{
		Debug.Log (log);
	}

	/// <summary>
	/// Any phase not listed falls back to the production identifier.
	/// </summary>
	public static string GetLeaderBoardId()
	{
		switch (PeldaroSettings.Phase)
		{
		case PeldaroSettings.PeldaroPhase.Local:
			return "LEADERBOARD_ID_LOCAL";
		case PeldaroSettings.PeldaroPhase.Alpha:
			return "LEADERBOARD_ID_ALPHA";
		case PeldaroSettings.PeldaroPhase.Production:
		default:
			return "LEADERBOARD_ID_PRODUCTION";
		}
	}
}
