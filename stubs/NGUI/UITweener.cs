// Replaces NGUI: UITweener and the tweeners the scripts drive; each frame they write the eased value.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// After delay, runs a factor from 0 to 1 over duration (Loop: again from 0), eases it with method
/// and then animationCurve when one is set, and hands it to the tweener to write. A Once tween
/// ends by applying factor 1, disabling itself and running onFinished, whose callbacks may restart
/// it. A zero duration makes it a timer.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseInOut }
	public enum Style { Once, Loop }

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public AnimationCurve animationCurve;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted;
	float mStartTime;
	float mFactor;

	public void AddOnFinished(EventDelegate del)
	{
		onFinished.Add(del);
	}

	/// <summary>Back to factor 0 (written at once); the delay counts again from the next start.</summary>
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = 0f;
		Sample(0f);
	}

	/// <summary>Enables the tween; after a reset, the delay counts from now. It moves from the next Update.</summary>
	public void PlayForward()
	{
		enabled = true;
		Begin();
	}

	void Begin()
	{
		if (mStarted) return;
		mStarted = true;
		mStartTime = Time.time + delay;
	}

	public void Update()
	{
		Begin();
		if (Time.time < mStartTime - 1e-4f) return;

		mFactor += duration > 0f ? Time.deltaTime / duration : 1f;
		if (style == Style.Once)
		{
			if (duration > 0f && mFactor < 1f - 1e-4f) { Sample(mFactor); return; }
			mFactor = 1f;
			Sample(1f);
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
		else
		{
			mFactor %= 1f;
			Sample(mFactor);
		}
	}

	void Sample(float factor)
	{
		float f = method == Method.EaseInOut ? 0.5f - 0.5f * Mathf.Cos(factor * Mathf.PI) : factor;
		if (animationCurve != null) f = animationCurve.Evaluate(f);
		OnUpdate(f);
	}

	/// <summary>Writes the value at factor f (0 = from, 1 = to; curves may go beyond).</summary>
	protected abstract void OnUpdate(float f);
}

/// <summary>Alpha of the UIWidget or UIPanel on the object (kept here when there is none).</summary>
public class TweenAlpha : UITweener
{
	public float from;
	public float to;

	float mValue = 1f;

	public float value
	{
		get
		{
			UIRect rect = GetComponent<UIRect>();
			return rect != null ? rect.alpha : mValue;
		}
		set
		{
			mValue = value;
			UIRect rect = GetComponent<UIRect>();
			if (rect != null) rect.alpha = value;
		}
	}

	protected override void OnUpdate(float f) { value = Mathf.Lerp(from, to, f); }
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate(float f)
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null) widget.color = Color.Lerp(from, to, f);
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float f) { transform.localPosition = from * (1f - f) + to * f; }
}

public class TweenScale : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float f) { transform.localScale = from * (1f - f) + to * f; }
}

/// <summary>from and to are Euler angles in degrees, interpolated per axis.</summary>
public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float f) { transform.localRotation = Quaternion.Euler(from * (1f - f) + to * f); }
}

public class TweenWidth : UITweener
{
	public int from;
	public int to;

	protected override void OnUpdate(float f)
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null) widget.width = Mathf.RoundToInt(from * (1f - f) + to * f);
	}
}

public class TweenHeight : UITweener
{
	public int from;
	public int to;

	protected override void OnUpdate(float f)
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null) widget.height = Mathf.RoundToInt(from * (1f - f) + to * f);
	}
}

public class TweenPanelAlpha : UITweener
{
	public float from;
	public float to;

	protected override void OnUpdate(float f)
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) panel.alpha = Mathf.Lerp(from, to, f);
	}
}

/// <summary>fillAmount of the UISprite on the object; on an object without one it is only a timer.</summary>
public class TweenFillAmount : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float f)
	{
		UISprite sprite = GetComponent<UISprite>();
		if (sprite != null) sprite.fillAmount = Mathf.Lerp(from, to, f);
	}
}

/// <summary>No slider widget is used by the scripts: only the timing and onFinished take effect.</summary>
public class TweenSliderValue : UITweener
{
	public float from;
	public float to;

	protected override void OnUpdate(float f) { }
}
