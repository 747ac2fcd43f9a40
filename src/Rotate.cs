using UnityEngine;

public class Rotate : MonoBehaviour 
{

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Spins clockwise about the local z axis through its own position at 400 degrees per
		// second, whatever the frame rate.
		transform.RotateAround(transform.position, new Vector3(0, 0, 1), -400f * Time.deltaTime);
	}
}
