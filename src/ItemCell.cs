using UnityEngine;

public class ItemCell : MonoBehaviour 
{
	void Awake()
	{
	}

	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{

	}
	/// <summary>
	/// The log text says word while the method handles an item.
	/// </summary>
	public void OnSelectItem()
	{
		Debug.Log("OnSelectWord");
	}
}
