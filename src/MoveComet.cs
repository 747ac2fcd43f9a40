/*
 * Flies this object in straight lines across the screen at a steady speed. Init picks two
 * different sides, places the start and end points 50 units outside them, and turns the sprite
 * along the path. Update moves it by elapsed distance and calls Init again on arrival.
 */
using UnityEngine;

public class MoveComet : MonoBehaviour
{

    private Vector3 startPos;
    private Vector3 endPos;
    private float moveStartedAt;
    private float moveLength;

    private float offset = 50f;

    Vector3 screen;

    private float Speed = 200f;

	// Use this for initialization
	void Start () {
	    screen = GameUtils.GetScreenUnit();
        Init();
	}
	
	// Update is called once per frame
	void Update () {
        // Progress is distance over path length; a 300-unit path at speed 200 reaches 1 after 1.5
        // s.
        float distanceCovered = (Time.time - moveStartedAt) * Speed;
        float progress = distanceCovered/moveLength;

	    transform.localPosition = Vector3.Lerp(startPos, endPos, progress);

        if(progress >= 1f)
        {
            Init();
        }
	}

    void Init()
    {
        var from = Random.Range(0, 4);
        int to;

        // Draws again until the sides differ, so start and end lie on different edges.
        do
        {
            to = Random.Range(0, 4);
        } while (to == from);

        startPos = getRandom(from);
        endPos = getRandom(to);



        moveStartedAt = Time.time;
        moveLength = Vector3.Distance(startPos, endPos);

        transform.localPosition = startPos;

        var diff = endPos - startPos;
        // Rad2Deg turns radians into degrees. The 90-degree offset points the sprite's up axis
        // along the flight path.
        var angle = Mathf.Atan2(diff.y, diff.x)*Mathf.Rad2Deg - 90f;
        transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
    }

    /// <summary>
    /// Side 3 is the top, 2 the bottom, 1 the left and any other the right, each at a random point
    /// along that edge.
    /// </summary>
    Vector3 getRandom(int side)
    {
        switch(side)
        {
            case 3:
                return new Vector3(Random.Range(-screen.x/2,screen.x/2), screen.y / 2 + offset, 0);
            case 2:
                return new Vector3(Random.Range(-screen.x/2, screen.x/2), -screen.y / 2 - offset, 0);
            case 1:
                return new Vector3(-screen.x / 2 - offset, Random.Range(-screen.y / 2, screen.y / 2), 0);
            default:
                return new Vector3(screen.x / 2 + offset, Random.Range(-screen.y / 2, screen.y / 2), 0);
        }
    }
}
