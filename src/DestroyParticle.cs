using UnityEngine;

public class DestroyParticle : MonoBehaviour {
	private float startedAt;
	public float destoryTime = 5.0f;
	// Use this for initialization
	void Start () {
		startedAt = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		// Destroys the object once destoryTime seconds have passed since Start.
		if (startedAt + destoryTime < Time.time)
		{
			Destroy (gameObject);
		}
	}
}
