/*
 * Helpers that drive UI tweener components on a GameObject (position, scale, rotation, width and
 * height, alpha, color, fill amount and slider value), plus setters that change depth or position
 * at once. Overloads taking a name find the object with GameObject.Find. Shorter overloads supply
 * a zero delay, Style.Once and often the object's current value as the start, then call a fuller
 * overload. Each full overload reuses the tween component already on the object or adds one, sets
 * its fields, resets it, replaces its finish callbacks with the given one, if any, and plays it
 * forward. GetAnimationCurve supplies the preset curves for overloads that take an
 * AnimationCurveType.
 */
using UnityEngine;

/// <summary>
/// Names for the preset motion curves built by PeldaroTweenManager.GetAnimationCurve. Undefined and
/// PingPongDouble have no curve and yield null.
/// </summary>
public enum AnimationCurveType
{
    Undefined,
    PingPongOnce,
    PingPongDouble,
    Shake,
    BlockBackgroundScale,
    BlockLetterScale,
    BlockTypeScaleAndRotation,
    ParticleText,
    BounceInType2,
    BounceOutType2,

    Blink
}

/// <summary>
/// Each kind of tween lives in one component per object. Starting a second tween of the same kind
/// on an object restarts that component with the new settings and drops the first tween and its
/// callback.
/// </summary>
public class PeldaroTweenManager : MonoBehaviour 
{
	/// <summary>
	/// Builds a fresh AnimationCurve on every call, so no two tweens share one curve instance. Keys
	/// are (time, value) pairs over time 0 to 1. Keyframe(time, value) gives each key flat
	/// tangents, so the curve eases in and out of every key rather than running straight between
	/// them.
	/// </summary>
	public static AnimationCurve GetAnimationCurve(AnimationCurveType type)
	{
		switch (type) 
		{
		// Rises from 0 to 1 at curve time 0.5 and falls back to 0. A tween using it reaches its to
		// value halfway through and ends where it started.
		case AnimationCurveType.PingPongOnce:
			Keyframe[] pingpongOnceKeys = new Keyframe[3];
			pingpongOnceKeys [0] = new Keyframe (0.0f, 0.0f);
			pingpongOnceKeys [1] = new Keyframe (0.5f, 1.0f);
			pingpongOnceKeys [2] = new Keyframe (1.0f, 0.0f);
			return new AnimationCurve(pingpongOnceKeys);
		// Goes to +1 at a quarter, -1 at half, then back to 0 over the second half. tweenShake
		// uses it so the target swings to both sides of its start.
		case AnimationCurveType.Shake:
			Keyframe[] shakeKeys = new Keyframe[4];
			shakeKeys [0] = new Keyframe (0.0f, 0.0f);
			shakeKeys [1] = new Keyframe (0.25f, 1.0f);
			shakeKeys [2] = new Keyframe (0.50f, -1.0f);
			shakeKeys [3] = new Keyframe (1.0f, 0.0f);
			return new AnimationCurve(shakeKeys);
		// Overshoots to 1.17 at curve time 0.8, then settles at 1. A scale tween from 0 to 1
		// therefore grows to 1.17 before ending at exactly 1.
		case AnimationCurveType.BlockBackgroundScale:
			Keyframe[] blockBackgroundScaleKeys = new Keyframe[3];
			blockBackgroundScaleKeys [0] = new Keyframe (0.0f, 0.0f);
			blockBackgroundScaleKeys [1] = new Keyframe (0.8f, 1.17f);
			blockBackgroundScaleKeys [2] = new Keyframe (1.0f, 1.0f);
			return new AnimationCurve(blockBackgroundScaleKeys);
		// Same 1.17 overshoot as the background curve, but it passes 0.5 at the midpoint, so it
		// climbs at a steadier rate toward the peak.
		case AnimationCurveType.BlockLetterScale:
			Keyframe[] blockLetterScaleKeys = new Keyframe[4];
			blockLetterScaleKeys [0] = new Keyframe (0.0f, 0.0f);
			blockLetterScaleKeys [1] = new Keyframe (0.5f, 0.5f);
			blockLetterScaleKeys [2] = new Keyframe (0.8f, 1.17f);
			blockLetterScaleKeys [3] = new Keyframe (1.0f, 1.0f);
			return new AnimationCurve(blockLetterScaleKeys);
		// Reaches only 0.2 by curve time 0.8, then jumps to 1 by 0.9 and holds. Most of the change
		// happens within one tenth of the curve.
		case AnimationCurveType.BlockTypeScaleAndRotation:
			Keyframe[] blockTypeScaleAndRotationKeys = new Keyframe[4];
			blockTypeScaleAndRotationKeys [0] = new Keyframe (0.0f,0.0f);
			blockTypeScaleAndRotationKeys [1] = new Keyframe (0.8f,0.2f);
			blockTypeScaleAndRotationKeys [2] = new Keyframe (0.9f,1.0f);
			blockTypeScaleAndRotationKeys [3] = new Keyframe (1.0f, 1.0f);
			return new AnimationCurve(blockTypeScaleAndRotationKeys);
		// Starts at 0.2 rather than 0, so the tween begins a fifth of the way along. It overshoots
		// to 1.2 at time 0.2 and sits at 1 from time 0.4 on.
		case AnimationCurveType.ParticleText:
			Keyframe[] particleTextKeys = new Keyframe[4];
			particleTextKeys [0] = new Keyframe (0f,0.2f);
			particleTextKeys [1] = new Keyframe (0.2f,1.2f);
			particleTextKeys [2] = new Keyframe (0.4f,1.0f);
			particleTextKeys [3] = new Keyframe (1.0f, 1.0f);
			return new AnimationCurve(particleTextKeys);
		// A slight overshoot to 1.05 at the midpoint before settling at 1.
		case AnimationCurveType.BounceInType2:
			Keyframe[] bounceInKeys2 = new Keyframe[3];
			bounceInKeys2 [0] = new Keyframe (0.0f, 0.0f);
			bounceInKeys2 [1] = new Keyframe (0.5f, 1.05f);
			bounceInKeys2 [2] = new Keyframe (1.0f, 1.0f);
			return new AnimationCurve(bounceInKeys2);
		// Dips just below the start, to -0.05 at the midpoint, then rises to 1.
		case AnimationCurveType.BounceOutType2:
			Keyframe[] bounceOutKeys2 = new Keyframe[3];
			bounceOutKeys2 [0] = new Keyframe (0.0f, 0.0f);
			bounceOutKeys2 [1] = new Keyframe (0.5f, -0.05f);
			bounceOutKeys2 [2] = new Keyframe (1.0f, 1.0f);
			return new AnimationCurve(bounceOutKeys2);
		// Rises to 1 in the first tenth, holds until 0.5, drops to 0 by 0.6 and stays there.
		// Unlike the other curves, it ends at 0.
		case AnimationCurveType.Blink:
			Keyframe[] blinkKeys = new Keyframe[5];
			blinkKeys [0] = new Keyframe (0.0f, 0.0f);
			blinkKeys [1] = new Keyframe (0.10f, 1.0f);
			blinkKeys [2] = new Keyframe (0.50f, 1.0f);
			blinkKeys [3] = new Keyframe (0.60f, 0.0f);
			blinkKeys [4] = new Keyframe (1.0f, 0.0f);
			return new AnimationCurve(blinkKeys);
		// When the curve-based overloads assign this null, they also clear any curve left on a
		// reused component.
		default:
			return null;
		}
	}

	/// <summary>
	/// GameObject.Find only finds active objects and returns null otherwise. The GameObject
	/// overload then dereferences the result, so the name must match an active object. The same
	/// applies to every name-based overload here that does not check for null.
	/// </summary>
	public static void tweenHeight(string targetName, float duration, UITweener.Method method, int to, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);
		tweenHeight (target, duration, method, to, callback);
	}
	/// <summary>
	/// Animates the widget's height from its current value to `to`. An object without a UIWidget is
	/// ignored, and its callback never fires.
	/// </summary>
	public static void tweenHeight(GameObject target, float duration, UITweener.Method method, int to, EventDelegate callback)
	{
		UIWidget widget = target.GetComponent<UIWidget> ();
		if (widget == null)
			return;

		TweenHeight tweenObj = target.GetComponent<TweenHeight> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenHeight> ();
		}

		// Because this reads the live height, a call made mid-tween starts from wherever the
		// previous run left the widget.
		tweenObj.from = widget.height;
		tweenObj.to = to;
		tweenObj.style = UITweener.Style.Once;
		tweenObj.method = method;
		tweenObj.duration = duration;
		// The reset comes after from, to and duration are set. This way the reused component
		// restarts at the beginning of this run instead of resuming where an earlier run stopped.
		tweenObj.ResetToBeginning ();

		// The reused component keeps its finish list between calls. Clearing it first means only
		// this call's callback fires. A null callback leaves the list empty.
		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	public static void tweenWidthAndHeight(string targetName, float duration, UITweener.Method method, int width, int height, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);
		tweenWidthAndHeight (target, duration, method, width, height, callback);
	}
	/// <summary>
	/// Runs separate height and width tweens with the same duration and method. An object without a
	/// UIWidget is left untouched.
	/// </summary>
	public static void tweenWidthAndHeight(GameObject target, float duration, UITweener.Method method, int width, int height, EventDelegate callback)
	{
		UIWidget widget = target.GetComponent<UIWidget> ();
		if (widget == null)
			return;
		TweenHeight tweenHeight = target.GetComponent<TweenHeight> ();
		if (tweenHeight == null)
		{
			tweenHeight = target.AddComponent<TweenHeight> ();
		}

		tweenHeight.from = widget.height;
		tweenHeight.to = height;
		tweenHeight.style = UITweener.Style.Once;
		tweenHeight.method = method;
		tweenHeight.duration = duration;
		tweenHeight.ResetToBeginning ();

		// Drops finish callbacks left by tweenHeight so they don't fire again on this run.
		tweenHeight.onFinished.Clear ();
		tweenHeight.PlayForward ();

		TweenWidth tweenWidth = target.GetComponent<TweenWidth> ();
		if (tweenWidth == null)
		{
			tweenWidth = target.AddComponent<TweenWidth> ();
		}

		tweenWidth.from = widget.width;
		tweenWidth.to = width;
		tweenWidth.style = UITweener.Style.Once;
		tweenWidth.method = method;
		tweenWidth.duration = duration;
		tweenWidth.ResetToBeginning ();

		// Only the width tween carries the callback, so it is attached once, not once per
		// dimension.
		tweenWidth.onFinished.Clear ();
		if(callback!=null)
			tweenWidth.AddOnFinished (callback);

		tweenWidth.PlayForward ();
	}

	/// <summary>
	/// Moves the target vertically by addedY from where it stands now. With localPosition (10, 20,
	/// 0) and addedY 30, it tweens to (10, 50, 0). A second call mid-tween adds to the partly moved
	/// position.
	/// </summary>
	public static void tweenAddPositionY(string targetName, float duration, UITweener.Method method, float addedY, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);
		tweenAddPositionY (target, duration, method, addedY, callback);
	}
	/// <summary>
	/// Same relative move as the overload below, but the tween starts after delay seconds.
	/// </summary>
	public static void tweenAddPositionY(GameObject target, float duration, float delay, UITweener.Method method, float addedY, EventDelegate callback)
	{
		Vector3 to = new Vector3 (target.transform.localPosition.x, target.transform.localPosition.y + addedY, target.transform.localPosition.z);

		tweenPosition (target, duration, delay, UITweener.Style.Once, method, target.transform.localPosition, to, callback);
	}
	public static void tweenAddPositionY(GameObject target, float duration, UITweener.Method method, float addedY, EventDelegate callback)
	{
		Vector3 to = new Vector3 (target.transform.localPosition.x, target.transform.localPosition.y + addedY, target.transform.localPosition.z);

		tweenPosition (target, duration, 0.0f, UITweener.Style.Once, method, target.transform.localPosition, to, callback);
	}

	/// <summary>
	/// Starts from the object's current local position.
	/// </summary>
	public static void tweenPosition(string targetName, float duration, UITweener.Method method, Vector3 to, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);

		tweenPosition (target, duration, 0.0f, UITweener.Style.Once, method, target.transform.localPosition, to, callback);
	}
	public static void tweenPosition(string targetName, float duration, UITweener.Method method, Vector3 from, Vector3 to, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);
		tweenPosition (target, duration, 0.0f, UITweener.Style.Once, method, from, to, callback);
	}
	public static void tweenPosition(string targetName, float duration, UITweener.Style style, UITweener.Method method, Vector3 from, Vector3 to, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);
		tweenPosition (target, duration, 0.0f, style, method, from, to, callback);
	}
	/// <summary>
	/// callback may be omitted. The tween then ends with an empty finish list.
	/// </summary>
	public static void tweenPosition(GameObject target, float duration, UITweener.Method method, Vector3 to, EventDelegate callback = null)
	{
		tweenPosition (target, duration, 0.0f, UITweener.Style.Once, method, target.transform.localPosition, to, callback);
	}
	public static void tweenPosition(GameObject target, float duration, UITweener.Method method, Vector3 from, Vector3 to, EventDelegate callback)
	{
		tweenPosition (target, duration, 0.0f, UITweener.Style.Once, method, from, to, callback);
	}
	public static void tweenPosition(GameObject target, float duration, float delay, UITweener.Method method, Vector3 from, Vector3 to, EventDelegate callback)
	{
		tweenPosition (target, duration, delay, UITweener.Style.Once, method, from, to, callback);
	}
	/// <summary>
	/// Every position overload that takes a UITweener.Method ends here. The shorter ones pass
	/// transform.localPosition as from. Easing comes from method alone.
	/// </summary>
	public static void tweenPosition(GameObject target, float duration, float delay, UITweener.Style style, UITweener.Method method, Vector3 from, Vector3 to, EventDelegate callback)
	{
		TweenPosition tweenObj = target.GetComponent<TweenPosition> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenPosition> ();
		}

		tweenObj.from = from;
		tweenObj.to = to;
		tweenObj.style = style;
		// The TweenPosition component is shared with the curve overload and tweenShake, which
		// leave a curve on it. Without this line, that old curve would still shape this tween.
		tweenObj.animationCurve = null;
		tweenObj.method = method;
		tweenObj.duration = duration;
		tweenObj.delay = delay;
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	public static void tweenPosition(GameObject target, float duration, AnimationCurveType type, Vector3 to, EventDelegate callback)
	{
		tweenPosition (target, duration, 0.0f, UITweener.Style.Once, type, target.transform.localPosition, to, callback);
	}
	/// <summary>
	/// Shapes the tween with a preset curve. method is not assigned here, so the reused component
	/// keeps whatever method it last had.
	/// </summary>
	public static void tweenPosition(GameObject target, float duration, float delay, UITweener.Style style, AnimationCurveType type, Vector3 from, Vector3 to, EventDelegate callback)
	{
		TweenPosition tweenObj = target.GetComponent<TweenPosition> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenPosition> ();
		}

		tweenObj.from = from;
		tweenObj.to = to;
		tweenObj.style = style;
		tweenObj.animationCurve = GetAnimationCurve (type);
		tweenObj.duration = duration;
		tweenObj.delay = delay;
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	public static void tweenScale(string targetName, float duration, UITweener.Method method, Vector3 to, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);
		tweenScale (target, duration, method, to, callback);
	}
	public static void tweenScale(string targetName, float duration, UITweener.Method method, Vector3 from, Vector3 to, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);
		tweenScale (target, duration, method, from, to, callback);
	}
	public static void tweenScale(string targetName, float duration, float delay, UITweener.Method method, Vector3 to, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);
		tweenScale (target, duration, delay, method, to, callback);
	}
	/// <summary>
	/// Starts from the object's current localScale.
	/// </summary>
	public static void tweenScale(string targetName, float duration, UITweener.Style style, UITweener.Method method, Vector3 to, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);
		tweenScale (target, duration, 0.0f, style, method, target.transform.localScale, to, callback);
	}
	public static void tweenScale(GameObject target, float duration, UITweener.Method method, Vector3 from, Vector3 to, EventDelegate callback)
	{
		tweenScale (target, duration, 0.0f, UITweener.Style.Once, method, from, to, callback);
	}
	public static void tweenScale(GameObject target, float duration, UITweener.Method method, Vector3 to, EventDelegate callback)
	{
		tweenScale (target, duration, 0.0f, UITweener.Style.Once, method, target.transform.localScale, to, callback);
	}
	public static void tweenScale(GameObject target, float duration, float delay, UITweener.Method method, Vector3 to, EventDelegate callback = null)
	{
		tweenScale (target, duration, delay, UITweener.Style.Once, method, target.transform.localScale, to, callback);
	}
	public static void tweenScale(GameObject target, float duration, float delay, UITweener.Method method, Vector3 from, Vector3 to, EventDelegate callback)
	{
		tweenScale (target, duration, delay, UITweener.Style.Once, method, from, to, callback);
	}
	/// <summary>
	/// Every scale overload that takes a UITweener.Method ends here. Like the position version, it
	/// clears any curve that a curve-based call left on the shared component.
	/// </summary>
	public static void tweenScale(GameObject target, float duration, float delay, UITweener.Style style, UITweener.Method method, Vector3 from, Vector3 to, EventDelegate callback)
	{
		TweenScale tweenObj = target.GetComponent<TweenScale> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenScale> ();
		}

		tweenObj.from = from;
		tweenObj.to = to;
		tweenObj.duration = duration;
		tweenObj.delay = delay;
		tweenObj.style = style;
		tweenObj.animationCurve = null;
		tweenObj.method = method;
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	/// <summary>
	/// The name must match an active object. The start is that object's current localScale.
	/// </summary>
	public static void tweenScale(string targetName, float duration, AnimationCurveType type, Vector3 to, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);
		tweenScale (target, duration, 0.0f, UITweener.Style.Once, type, target.transform.localScale, to, callback);
	}
	public static void tweenScale(GameObject target, float duration, AnimationCurveType type, Vector3 to, EventDelegate callback)
	{
		tweenScale (target, duration, 0.0f, UITweener.Style.Once, type, target.transform.localScale, to, callback);
	}
	public static void tweenScale(GameObject target, float duration, float delay, AnimationCurveType type, Vector3 from, Vector3 to, EventDelegate callback)
	{
		tweenScale (target, duration, delay, UITweener.Style.Once, type, from, to, callback);
	}
	public static void tweenScale(GameObject target, float duration, float delay, AnimationCurveType type, Vector3 to, EventDelegate callback)
	{
		tweenScale (target, duration, delay, UITweener.Style.Once, type, target.transform.localScale, to, callback);
	}
	/// <summary>
	/// Curve-based scale; method keeps the component's previous value. With BlockBackgroundScale,
	/// from (0,0,0) and to (1,1,1), the scale grows to about 1.17 late in the tween and ends at 1.
	/// </summary>
	public static void tweenScale(GameObject target, float duration, float delay, UITweener.Style style, AnimationCurveType type, Vector3 from, Vector3 to, EventDelegate callback)
	{
		TweenScale tweenObj = target.GetComponent<TweenScale> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenScale> ();
		}

		tweenObj.from = from;
		tweenObj.to = to;
		tweenObj.duration = duration;
		tweenObj.delay = delay;
		tweenObj.style = style;
		tweenObj.animationCurve = GetAnimationCurve (type);
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	public static void tweenRotation(GameObject target, float duration, UITweener.Method method, Vector3 from, Vector3 to, EventDelegate callback)
	{
		tweenRotation (target, duration, 0.0f, UITweener.Style.Once, method, from, to, callback);
	}
	/// <summary>
	/// from and to are Euler angles in degrees. The curve is cleared for the same reason as in the
	/// position tween.
	/// </summary>
	public static void tweenRotation(GameObject target, float duration, float delay, UITweener.Style style, UITweener.Method method, Vector3 from, Vector3 to, EventDelegate callback)
	{
		TweenRotation tweenObj = target.GetComponent<TweenRotation> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenRotation> ();
		}

		tweenObj.from = from;
		tweenObj.to = to;
		tweenObj.duration = duration;
		tweenObj.delay = delay;
		tweenObj.style = style;
		tweenObj.animationCurve = null;
		tweenObj.method = method;
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	public static void tweenRotation(GameObject target, float duration, AnimationCurveType type, Vector3 from, Vector3 to, EventDelegate callback)
	{
		tweenRotation (target, duration, 0.0f, UITweener.Style.Once, type, from, to, callback);
	}
	/// <summary>
	/// Curve-based rotation. As with the other curve overloads, method is not assigned and keeps
	/// its previous value.
	/// </summary>
	public static void tweenRotation(GameObject target, float duration, float delay, UITweener.Style style, AnimationCurveType type, Vector3 from, Vector3 to, EventDelegate callback)
	{
		TweenRotation tweenObj = target.GetComponent<TweenRotation> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenRotation> ();
		}

		tweenObj.from = from;
		tweenObj.to = to;
		tweenObj.duration = duration;
		tweenObj.delay = delay;
		tweenObj.style = style;
		tweenObj.animationCurve = GetAnimationCurve (type);
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	/// <summary>
	/// Moves between from and from + delta under the Shake curve. It uses the same TweenPosition
	/// component as the position tweens, so it replaces any position tween running on the object.
	/// With from (0,0,0) and delta (5,0,0), x goes out toward 5, back through 0 to -5, and returns
	/// to 0.
	/// </summary>
	public static void tweenShake(GameObject target, float duration, Vector3 from, Vector3 delta, EventDelegate callback)
	{
		TweenPosition tweenObj = target.GetComponent<TweenPosition> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenPosition> ();
		}

		tweenObj.from = from;
		tweenObj.to = new Vector3(from.x + delta.x, from.y + delta.y, from.z + delta.z);
		tweenObj.style = UITweener.Style.Once;
		tweenObj.method = UITweener.Method.EaseInOut;
		tweenObj.animationCurve = GetAnimationCurve (AnimationCurveType.Shake);
		// delay is not set here, so a delay left by an earlier position tween on this component
		// still applies.
		tweenObj.duration = duration;
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	public static void tweenPanelAlpha(string targetName, float duration, float to, EventDelegate callback)
	{
		tweenPanelAlpha (targetName, duration, 0.0f, to, callback);
	}
	public static void tweenPanelAlpha(string targetName, float duration, float delay, float to, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);
		tweenPanelAlpha (target, duration, delay, to, callback);
	}
	public static void tweenPanelAlpha(GameObject target, float duration, float to, EventDelegate callback)
	{
		tweenPanelAlpha (target, duration, 0.0f, to, callback);
	}
	/// <summary>
	/// Fades a UIPanel's alpha linearly from its current value to `to`. Without a UIPanel it
	/// returns before adding any component, and the callback never fires.
	/// </summary>
	public static void tweenPanelAlpha(GameObject target, float duration, float delay, float to, EventDelegate callback)
	{
		UIPanel panel = target.GetComponent<UIPanel> ();
		if (panel == null)
			return;

		TweenPanelAlpha tweenObj = target.GetComponent<TweenPanelAlpha> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenPanelAlpha> ();
		}

		tweenObj.from = panel.alpha;
		tweenObj.to = to;
		tweenObj.style = UITweener.Style.Once;
		tweenObj.method = UITweener.Method.Linear;
		tweenObj.duration = duration;
		tweenObj.delay = delay;
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	public static void tweenAlpha(string targetName, float duration, float delay, float to, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);
		tweenAlpha (target, duration, delay, UITweener.Style.Once, UITweener.Method.Linear, to, callback);
	}
	public static void tweenAlpha(GameObject target, float duration, float delay, float to, EventDelegate callback = null)
	{
		tweenAlpha (target, duration, delay, UITweener.Style.Once, UITweener.Method.Linear, to, callback);
	}
	/// <summary>
	/// Starts from the TweenAlpha component's current value rather than from a parameter, so a fade
	/// started mid-fade continues from where the alpha is.
	/// </summary>
	public static void tweenAlpha(GameObject target, float duration, float delay, UITweener.Style style, UITweener.Method method, float to, EventDelegate callback = null)
	{
		TweenAlpha tweenObj = target.GetComponent<TweenAlpha> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenAlpha> ();
		}

		tweenObj.from = tweenObj.value;
		tweenObj.to = to;
		tweenObj.delay = delay;
		tweenObj.style = style;
		tweenObj.animationCurve = null;
		tweenObj.method = method;
		tweenObj.duration = duration;
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	/// <summary>
	/// Takes an explicit from and shapes the fade with a preset curve; method is not assigned. With
	/// Blink, from 0 and to 1, the alpha rises to 1, holds, and is back at 0 when the tween ends.
	/// </summary>
	public static void tweenAlpha(GameObject target, float duration, float delay, UITweener.Style style, AnimationCurveType type, float from, float to, EventDelegate callback = null)
	{
		TweenAlpha tweenObj = target.GetComponent<TweenAlpha> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenAlpha> ();
		}

		tweenObj.from = from;
		tweenObj.to = to;
		tweenObj.delay = delay;
		tweenObj.style = style;
		tweenObj.animationCurve = GetAnimationCurve (type);
		tweenObj.duration = duration;
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	public static void tweenColor(string targetName, float duration, Color to, EventDelegate callback)
	{
		GameObject target = GameObject.Find (targetName);
		tweenColor (target, duration, 0.0f, to, callback);
	}
	/// <summary>
	/// Only to is set. from keeps whatever the reused component held, or its default on a newly
	/// added component.
	/// </summary>
	public static void tweenColor(GameObject target, float duration, float delay, Color to, EventDelegate callback)
	{
		TweenColor tweenObj = target.GetComponent<TweenColor> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenColor> ();
		}

		tweenObj.to = to;
		tweenObj.delay = delay;
		tweenObj.style = UITweener.Style.Once;
		tweenObj.method = UITweener.Method.Linear;
		tweenObj.duration = duration;
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	/// <summary>
	/// Sets both ends, so the color starts at from whatever earlier runs left.
	/// </summary>
	public static void tweenColor(GameObject target, float duration, float delay, Color from, Color to, EventDelegate callback = null)
	{
		TweenColor tweenObj = target.GetComponent<TweenColor> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenColor> ();
		}

		tweenObj.from = from;
		tweenObj.to = to;
		tweenObj.delay = delay;
		tweenObj.style = UITweener.Style.Once;
		tweenObj.method = UITweener.Method.Linear;
		tweenObj.duration = duration;
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	/// <summary>
	/// Starts from the sprite's current fillAmount and eases in and out. The object must carry a
	/// UISprite, whose fillAmount is read directly.
	/// </summary>
	public static void tweenFillAmount(GameObject target, float duration, float delay, float to, EventDelegate callback)
	{
		UISprite sprite = target.GetComponent<UISprite> ();

		tweenFillAmount (target, duration, delay, UITweener.Style.Once, UITweener.Method.EaseInOut, sprite.fillAmount, to, callback);
	}
	/// <summary>
	/// Shares its TweenFillAmount component with tweenDelayedJob, so on one object the two
	/// overwrite each other's settings.
	/// </summary>
	public static void tweenFillAmount(GameObject target, float duration, float delay, UITweener.Style style, UITweener.Method method, float from, float to, EventDelegate callback)
	{
		TweenFillAmount tweenObj = target.GetComponent<TweenFillAmount> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenFillAmount> ();
		}

		tweenObj.from = from;
		tweenObj.to = to;
		tweenObj.delay = delay;
		tweenObj.style = style;
		tweenObj.method = method;
		tweenObj.duration = duration;
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	/// <summary>
	/// Drives a TweenSliderValue between two explicit values, with the same reuse and callback
	/// handling as the other tweens.
	/// </summary>
	public static void tweenSliderValue(GameObject target, float duration, float delay, UITweener.Style style, UITweener.Method method, float from, float to, EventDelegate callback)
	{
		TweenSliderValue tweenObj = target.GetComponent<TweenSliderValue> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenSliderValue> ();
		}

		tweenObj.from = from;
		tweenObj.to = to;
		tweenObj.delay = delay;
		tweenObj.style = style;
		tweenObj.method = method;
		tweenObj.duration = duration;
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}

	/// <summary>
	/// Sets the position at once, with no tween. The name must match an active object.
	/// </summary>
	public static void localPosition(string targetName, Vector3 to)
	{
		GameObject target = GameObject.Find (targetName);
		target.transform.localPosition = to;
	}

	/// <summary>
	/// Does nothing when no active object has this name or the object has no UIPanel. widgetDepth
	/// below follows the same rule for UIWidget.
	/// </summary>
	public static void panelDepth(string targetName, int to)
	{
		GameObject target = GameObject.Find (targetName);
		if (target != null) {
			panelDepth (target, to);
		}
	}
	public static void panelDepth(GameObject target, int to)
	{
		UIPanel panel = target.GetComponent<UIPanel> ();
		if (panel != null) {
			panel.depth = to;
		}
	}
	public static void widgetDepth(string targetName, int to)
	{
		GameObject target = GameObject.Find (targetName);
		if (target != null) {
			widgetDepth (target, to);
		}
	}
	public static void widgetDepth(GameObject target, int to)
	{
		UIWidget widget = target.GetComponent<UIWidget> ();
		if (widget != null) {
			widget.depth = to;
		}
	}
	/// <summary>
	/// Uses a zero-length TweenFillAmount as a timer: once delay seconds pass, the tween finishes
	/// and the callback fires. Its from, to, style and method are left as they were.
	/// </summary>
	public static void tweenDelayedJob(GameObject target, float delay, EventDelegate callback)
	{
		TweenFillAmount tweenObj = target.GetComponent<TweenFillAmount> ();
		if (tweenObj == null)
		{
			tweenObj = target.AddComponent<TweenFillAmount> ();
		}

		tweenObj.duration = 0.0f;
		tweenObj.delay = delay;
		tweenObj.ResetToBeginning ();

		tweenObj.onFinished.Clear ();
		if(callback!=null)
			tweenObj.AddOnFinished (callback);

		tweenObj.PlayForward ();
	}
}
