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

	/// <summary>Applied at once to the button's own widget.</summary>
	public Color defaultColor
	{
		set
		{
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
	/// <summary>Nothing scrolls here.</summary>
	public void CenterOn(Transform target)
	{
	}
}

public class UITextList : MonoBehaviour
{
	string mText;

	/// <summary>Appends a line; the lines so far, joined by '\n', become the text of the first UILabel
	/// on this object or its children.</summary>
	public void Add(string text)
	{
		mText = mText == null ? text : mText + "\n" + text;
		UILabel label = GetComponentInChildren<UILabel>();
		if (label != null) label.text = mText;
	}
}
