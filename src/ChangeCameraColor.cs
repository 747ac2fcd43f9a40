using UnityEngine;

/// <summary>
/// Fades the camera background to a target colour over _duration seconds.
/// </summary>
public class ChangeCameraColor : MonoBehaviour
{
	Color _from ;
		
	Color _to ;
	
	Camera _thisCamera;
	
	//time at which the change started
	private float _changeStartedAt;
	//take 1 second
	private float _duration = 1f;

	void Awake ()
	{
		_thisCamera = this.gameObject.GetComponent<Camera>();

		// From equals to, so there is no fade at start.
		_from = _thisCamera.backgroundColor;
		_to = _thisCamera.backgroundColor;
	}

	//custom update loop
	void Update ()
	{
		//check if the current color != the target 		
		if(_thisCamera.backgroundColor != _to)
		{
			//(Time.time - _changeStartedAt) = time since ChangeColor was called 
			//then, divide by how long it should take (duration). now you got between 0 and 1. 
			float interpolate = (Time.time - _changeStartedAt) / _duration;
			//interpolate between the start and target colors with interpolate as control param.
			_thisCamera.backgroundColor = Color.Lerp(_from,_to, interpolate);
			//cant go over 1
			if(interpolate >= 1)
			{
				_thisCamera.backgroundColor = _to;
				// The next fade starts from this colour; ChangeColor does not reset _from.
				_from = _to;
			}
		}

	}
	
	public void ChangeColor(GameBackgroundType bgType)
	{                     
	    //time 
		_changeStartedAt = Time.time;
		_to = GameUtils.GetBackgroundColor(bgType);

		GameManager.SetBackgroundType(bgType);
		GameManager.UpdateOrbitColor(bgType);
	}
}
