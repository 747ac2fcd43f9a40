using UnityEngine;

public class RotateObject : MonoBehaviour
{
    public Vector3 x;

	// Use this for initialization
	void Start ()
	{
        
	}
	
	// Update is called once per frame
	void Update ()
	{
        // Adds x degrees every frame, so the speed depends on the frame rate.
        transform.Rotate(x);
	}
}
