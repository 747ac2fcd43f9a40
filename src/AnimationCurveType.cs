using UnityEngine;

/// <summary>
/// Unity stores enum fields by number; append new curve types only.
/// </summary>
public enum AnimationCurveType
{
	PingPongOnce,
	Shake,
	BlockLetterScale,
	BlockBackgroundScale,
	BlockTypeScaleAndRotation,
	ParticleText,
	BounceInType2,
	BounceOutType2,
	Blink
}
