// Replaces NGUI: button, scroll view, center-on-child and text list, as far as the scripts use them.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public string hoverSprite;
	public string pressedSprite;

	bool mIsEnabled = true;
	string mNormalSprite;
	Color mDefaultColor = Color.white;

	/// <summary>False while the button is switched off or the component disabled.</summary>
	public bool isEnabled
	{
		get { return enabled && mIsEnabled; }
		set { mIsEnabled = value; }
	}

	/// <summary>Also shown at once on the button's own sprite.</summary>
	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			UISprite sprite = GetComponent<UISprite>();
			if (sprite != null) sprite.spriteName = value;
		}
	}

	/// <summary>Also applied at once to the button's own widget.</summary>
	public Color defaultColor
	{
		get { return mDefaultColor; }
		set
		{
			mDefaultColor = value;
			UIWidget widget = GetComponent<UIWidget>();
			if (widget != null) widget.color = value;
		}
	}

	/// <summary>Reached by SendMessage("OnClick") (a tap): runs onClick when the button is enabled.</summary>
	public void OnClick()
	{
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}

public class UIScrollView : MonoBehaviour
{
}

public class UICenterOnChild : MonoBehaviour
{
	public GameObject centeredObject { get; private set; }

	/// <summary>Records the child that is centred (nothing scrolls here).</summary>
	public void CenterOn(Transform target)
	{
		centeredObject = target != null ? target.gameObject : null;
	}
}

public class UITextList : MonoBehaviour
{
	public UILabel textLabel;

	string mText;

	/// <summary>Appends a line; the lines so far, joined by '\n', become the text of textLabel
	/// (or of the first UILabel on this object or its children).</summary>
	public void Add(string text)
	{
		mText = mText == null ? text : mText + "\n" + text;
		UILabel label = textLabel != null ? textLabel : GetComponentInChildren<UILabel>();
		if (label != null) label.text = mText;
	}
}
