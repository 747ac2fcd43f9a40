/*
 * Drives Triangulate and the GameUtils orbit geometry through polygon triangulation, clockwise
 * angles and positions, clockwise ordering of orbit objects, free ring positions, per-lap speed
 * and direction changes, and the agreement between GetAngleAfter and GetTimesAtPosition. Polygon
 * and Cross are local helpers: Polygon builds inputs and Cross checks the winding and area of each
 * output triangle. The later tests depend on the earlier ones: the orbit tests build their
 * positions with GetPosition, which the SignedAngle test ties to clockwise degrees from straight
 * up.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GeometryTests
{
	/// <summary>
	/// Reads the floats as consecutive x,y pairs and sets z to 0, so the argument count must be
	/// even.
	/// </summary>
	static List<Vector3> Polygon(params float[] xy)
	{
		var points = new List<Vector3>();
		for (int i = 0; i < xy.Length; i += 2) points.Add(new Vector3(xy[i], xy[i + 1], 0));
		return points;
	}

	/// <summary>
	/// Gives the z component of (b-a)×(c-a); with y pointing up, a negative value means a→b→c turns
	/// clockwise. For example, a=(0,0), b=(0,1), c=(1,0) gives 0·0 − 1·1 = −1.
	/// </summary>
	static float Cross(Vector3 a, Vector3 b, Vector3 c)
	{
		return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
	}

	[Theory]
	[InlineData(new float[] { 0, 0, 1, 0, 1, 1, 0, 1 }, 1f)]                        // square
	[InlineData(new float[] { 0, 0, 4, 0, 5, 3, 2, 5, -1, 3 }, 21f)]               // convex pentagon
	[InlineData(new float[] { 0, 0, 2, 0, 2, 1, 1, 1, 1, 2, 0, 2 }, 3f)]             // concave L
	[InlineData(new float[] { 0, 2, 1, 2, 1, 1, 2, 1, 2, 0, 0, 0 }, 3f)]             // the L given clockwise
	[InlineData(new float[] { 0, 0, 6, 0, 6, 4, 3, 1, 0, 4 }, 15f)]                  // deep notch
	public void EveryPolygonIsCoveredExactlyByClockwiseTriangles(float[] xy, float area)
	{
		var points = Polygon(xy);
		var indices = Triangulate.Points(points);
		// A simple polygon of n points splits into n−2 triangles of three indices each, so the
		// square's 4 points give 6 indices.
		Assert.Equal(3 * (points.Count - 2), indices.Length);
		float sum = 0;
		for (int i = 0; i < indices.Length; i += 3) {
			var cross = Cross(points[indices[i]], points[indices[i + 1]], points[indices[i + 2]]);
			Assert.True(cross < 0, "triangle " + i / 3 + " is not clockwise");
			// A clockwise triangle's area is −cross/2; the square's two halves each have cross −1,
			// which sums to 1.
			sum -= cross / 2;
		}
		Assert.Equal(area, sum, 3);
	}

	[Fact]
	public void DegeneratePolygonsGiveNoTriangles()
	{
		// Two points, three collinear points and four collinear points all enclose no area.
		Assert.Empty(Triangulate.Points(Polygon(0, 0, 1, 1)));
		Assert.Empty(Triangulate.Points(Polygon(0, 0, 1, 0, 2, 0)));
		Assert.Empty(Triangulate.Points(Polygon(0, 0, 1, 1, 2, 2, 3, 3)));
	}

	[Fact]
	public void SignedAngleRunsClockwiseFromTheFirstVectorAndGetPositionMatchesIt()
	{
		var up = new Vector3(0, 300, 0);
		// Angles grow clockwise from the first vector, so a vector pointing right is 90 and one
		// pointing left is 270.
		Assert.Equal(90f, GameUtils.SignedAngle(up, new Vector3(300, 0, 0)), 3);
		Assert.Equal(270f, GameUtils.SignedAngle(up, new Vector3(-300, 0, 0)), 3);
		Assert.Equal(180f, GameUtils.SignedAngle(up, new Vector3(0, -300, 0)), 3);
		Assert.Equal(0f, GameUtils.SignedAngle(up, up), 3);
		foreach (var angle in new[] { 10f, 135f, 200f, 300f }) {
			var p = GameUtils.GetPosition(angle, 300);
			Assert.Equal(300f, p.magnitude, 2);
			// GetPosition(angle, r) must put the point r from the origin at that clockwise angle
			// from up, so SignedAngle gives the angle back.
			Assert.Equal(angle, GameUtils.SignedAngle(up, p), 2);
		}
	}

	[Fact]
	public void ObjectsAreInsertedInClockwiseOrderAndANameOnlyOnce()
	{
		var orbit = new List<KeyValuePair<Vector3, string>>();
		foreach (var angle in new[] { 200, 10, 300, 100, 45, 170, 260 })
			GameUtils.InsertToObjects(orbit, GameUtils.GetPosition(angle, 300), "a" + angle);
		// The list stays sorted by clockwise angle whatever the insertion order.
		Assert.Equal(new[] { "a10", "a45", "a100", "a170", "a200", "a260", "a300" }, orbit.Select(o => o.Value));
		// A name already present is not added again; the call returns that name's index (a100 is
		// at 2), and the new position is not used.
		Assert.Equal(2, GameUtils.InsertToObjects(orbit, GameUtils.GetPosition(80, 300), "a100"));
		// At 150 degrees the new name falls between a100 and a170, at index 3, which brings the
		// count from 7 to 8.
		Assert.Equal(3, GameUtils.InsertToObjects(orbit, GameUtils.GetPosition(150, 300), "new"));
		Assert.Equal(8, orbit.Count);
	}

	// The computer aims at these spots, and an orbit's first visit reserves them, on an orbit a bomb may have emptied.
	[Fact]
	public void FreeSpotsOnAnEmptyOrbitLieOnItsRingAndLeaveTheOrbitAsItWas()
	{
		var orbit = new List<KeyValuePair<Vector3, string>>();
		// Asks for three spots on a ring of radius 300; they must be distinct, lie on the ring,
		// and add nothing to the list.
		var spots = GameUtils.GetSortedAvailableCenterPositions(orbit, 300, 3);
		Assert.Equal(3, spots.Distinct().Count());
		Assert.All(spots, p => Assert.Equal(300f, p.magnitude, 2));
		Assert.Empty(orbit);
	}

	/// <summary>
	/// Calls ChangeSpeedAndDirection once per lap, starting fast and clockwise, and records each
	/// lap as F or S followed by c or a.
	/// </summary>
	static string Laps(int changeInterval, int[] intervals, int changeDirection, int[] directions, int laps)
	{
		bool fast = true, clockwise = true;
		int intervalIndex = 0, directionIndex = 0, speedCount = 0, directionCount = 0;
		var s = "";
		for (int i = 0; i < laps; i++) {
			GameUtils.ChangeSpeedAndDirection(ref fast, ref clockwise, changeInterval, intervals, ref intervalIndex,
				changeDirection, directions, ref directionIndex, ref speedCount, ref directionCount, 0);
			s += (fast ? "F" : "S") + (clockwise ? "c " : "a ");
		}
		return s.Trim();
	}

	[Fact]
	public void SpeedAndDirectionChangeAfterFixedOrRandomLapCounts()
	{
		// With a change interval of 0 the speed never changes.
		Assert.Equal("Fc Fc Fc", Laps(0, new int[0], 1, new int[0], 3));
		Assert.Equal("Sc Fc Sc Fc", Laps(1, new int[0], 0, new int[0], 4));
		// With an interval of 2 the speed flips on laps 2, 4, 6 and 8, and the direction flips
		// only on lap 6.
		Assert.Equal("Fc Sc Sc Fc Fc Sa Sa Fa", Laps(2, new int[0], 3, new int[0], 8));
		// Negative intervals take their lap counts from the arrays in turn: the speed changes on
		// laps 1, 4, 5 and 8, which is 1, 3, 1, 3 laps apart.
		Assert.Equal("Sc Sc Sc Fa Sc Sc Sc Fc", Laps(-1, new[] { 1, 3 }, -1, new[] { 2, 1 }, 8));
	}

	[Fact]
	public void AngleAfterStartingOnTheZeroPointRunsAFullLapBeforeChangingSpeed()
	{
		// A fast lap takes 2 s, so 1 s is half a lap (180). At 2.5 s the first 2 s complete a lap,
		// then the slow 3 s lap runs for 0.5 s, which is 60.
		Assert.Equal(180f, GameUtils.GetAngleAfter(1, 0, true, 2, 3, true, 1, new int[0], 0, 0, new int[0], 0, 0, 0, 0), 3);
		Assert.Equal(60f, GameUtils.GetAngleAfter(2.5f, 0, true, 2, 3, true, 1, new int[0], 0, 0, new int[0], 0, 0, 0, 0), 3);
	}

	// The times at which the orbit's zero point reaches a position, and the angle predicted at those
	// times, must agree through every speed and direction change.
	[Theory]
	[InlineData(0f, true, true, 0, new int[0], 0, new int[0], false)]
	[InlineData(0f, true, false, 1, new int[0], 0, new int[0], false)]
	[InlineData(30f, true, false, 0, new int[0], 0, new int[0], false)]
	[InlineData(300f, true, false, 0, new int[0], 0, new int[0], false)]
	[InlineData(300f, false, true, 1, new int[0], 1, new int[0], false)]
	[InlineData(100f, true, false, 2, new int[0], 1, new int[0], true)]
	[InlineData(100f, true, true, -1, new[] { 1, 3, 2 }, -1, new[] { 2, 1 }, false)]
	public void AngleAfterEachTimeAtAPositionIsThatPosition(float baseAngle, bool fast, bool clockwise,
		int changeInterval, int[] intervals, int changeDirection, int[] directions, bool south)
	{
		// fastTime and slowTime are the seconds one lap takes at each speed.
		const float radius = 300, fastTime = 2, slowTime = 3;
		foreach (var target in new[] { 45f, 200f, 350f }) {
			var position = GameUtils.GetPosition(target, radius);
			var times = GameUtils.GetTimesAtPosition(position, radius, 0, baseAngle, fast, clockwise,
				changeDirection, 0, directions, changeInterval, 0, intervals, 0, 0, fastTime, slowTime, 6, 0, south);
			Assert.Equal(6, times.Count);
			Assert.Equal(6, times.Distinct().Count());
			// At one speed the orbit reaches any position within its first lap.
			if (changeInterval == 0) Assert.True(times[0] < (fast ? fastTime : slowTime), "target " + target + " first at " + times[0] + " s");
			foreach (var t in times) {
				// The starting offsets are 0 on both calls, so each call has to recompute the same
				// lap history from scratch.
				var angle = GameUtils.GetAngleAfter(t, baseAngle, fast, fastTime, slowTime, clockwise,
					changeInterval, intervals, 0, changeDirection, directions, 0, 0, 0, 0);
				// The angle turned is turned into a position 360 − angle degrees clockwise from
				// up; for the south case that position is mirrored through the center.
				var at = GameUtils.GetPosition(360 - angle, radius);
				if (south) at = -at;
				// Allows 0.5 units of error on a ring of radius 300.
				Assert.True((at - position).magnitude < 0.5f, "target " + target + " at " + t + " s: " + at);
			}
		}
	}
}
