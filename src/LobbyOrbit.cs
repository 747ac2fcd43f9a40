/*
 * Spins this transform about z at a constant rate taken from the seconds per full circle. SpeedUp
 * sets 2 s per circle and SpeedDown restores TimePerCircle.
 */
using UnityEngine;

public class LobbyOrbit : Peldaro.MonoBehaviour
{

    private Transform ThisTransform;
    public float Radius = 2f;
    public bool Clockwise = true;
    public float TimePerCircle;
    private float DegreePerSec;

	// Use this for initialization
	void Start ()
	{
	    SetDegree(TimePerCircle);
	}
	
	// Update is called once per frame
	void Update ()
	{
	    // Negated so that a positive rate, meaning Clockwise, turns clockwise.
	    var offset = -DegreePerSec*Time.deltaTime;

        ThisTransform.Rotate(0f, 0f, offset);
	}

    void SetDegree(float timePerCircle)
    {
        ThisTransform = transform;
        // Example: 10 s per circle gives 36 degrees per second, and the sign flips when Clockwise
        // is false.
        DegreePerSec = 360f / timePerCircle * (Clockwise ? 1 : -1);
    }

    public void SpeedUp()
    {
        SetDegree(2f);
    }

    public void SpeedDown()
    {
        SetDegree(TimePerCircle);
    }
}
