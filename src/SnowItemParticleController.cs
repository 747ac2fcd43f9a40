using UnityEngine;

public class SnowItemParticleController : MonoBehaviour 
{
	public ParticleSystem[] particleSystems;

	private int frame;
	private bool isOn;
	/// <summary>
	/// Needs at least three particle systems. It restarts the 100-frame effect and clears leftover
	/// particles.
	/// </summary>
	public void showAnimation()
	{
		gameObject.SetActive(true);
		frame = 0;
		isOn = true;
		particleSystems[0].Clear();
		particleSystems[1].Clear();
		particleSystems[2].Clear();
	}

	/// <summary>
	/// Counts frames, not seconds. Past frame 100 the object is turned off.
	/// </summary>
	void Update () 
	{
		if (isOn == true) {
			frame++;
			if (frame > 100) {
				gameObject.SetActive(false);
				isOn = false;
			}
			else
			{
				// intensity rises from 1 to 50 by frame 50, then falls, reaching 0 at frame 100. At
				// frame 75 it is 25.
				int intensity = 0;
				if(frame > 50)
					intensity = 100 - frame;
				else
					intensity = (frame % 100);


				// Particle cap runs 0 to 25, half of intensity.
				particleSystems[0].maxParticles = intensity / 2;
				particleSystems[1].maxParticles = intensity / 2;
				particleSystems[2].maxParticles = intensity / 2;

				// Alpha peaks at 1.0 when intensity reaches 50. The RGB values are far above 1, which
				// Color clamps when rendering.
				float alpha = intensity / 50.0f;
				particleSystems[0].startColor = new Color(255, 255, 255, alpha);
				particleSystems[1].startColor = new Color(255, 255, 255, alpha);
				particleSystems[2].startColor = new Color(255, 255, 255, alpha);
			}
		}
	}
}
