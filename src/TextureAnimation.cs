/*
 * Plays a lobby motion clip on the attached UITexture: once more than 0.03 s has built up, it
 * loads the next of frames 0 to 100 from Resources, then marks the clip done with frameIndex -1
 * and waits over 10 s before restarting at frame 0.
 */
using UnityEngine;

public class TextureAnimation : MonoBehaviour {
    float delay = 10f;
    int frameIndex;
    UITexture  texture;
    float waitTime;

    float frameSec = 0.03f;
    float frameElapsed;
	// Use this for initialization
	void Start () {

        texture = GetComponent<UITexture>();
	}
	
	// Update is called once per frame
	void Update () {
        if (frameIndex != -1)
        {
            if (frameElapsed > frameSec)
            {
                frameElapsed = 0;
                string path;
                // Paths are padded to three digits, e.g. frame 7 gives motion_lobby_007 and frame
                // 42 gives motion_lobby_042; only 100 reaches the last branch.
                if(frameIndex < 10)
                    path = "Motion/motion_lobby_00" + frameIndex;
                else if(frameIndex < 100)
                    path = "Motion/motion_lobby_0" + frameIndex;
                else
                    path = "Motion/motion_lobby_100";
     
                texture.mainTexture = (Texture)Resources.Load(path);
                frameIndex++;
                if(frameIndex == 101)
                {
                    frameIndex = -1;
                }
            }
            else
            {
                frameElapsed = frameElapsed + Time.deltaTime;
            }
        }
        else
        {
            waitTime = waitTime + Time.deltaTime;
            if(waitTime > delay)
            {
                waitTime = 0;
                frameIndex = 0;
            }
        }
	}
}
