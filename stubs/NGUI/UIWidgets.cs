// Replaces NGUI: the widgets and panel the scripts read and write (plain data, nothing is drawn).
using UnityEngine;

/// <summary>Common base of widgets and panels: what TweenAlpha writes to.</summary>
public abstract class UIRect : MonoBehaviour
{
	public struct AnchorPoint { public int absolute; }

	public AnchorPoint rightAnchor;

	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public enum Pivot { Left, Center, Right }

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;
	public int depth;
	public int width = 100;
	public int height = 100;

	/// <summary>The alpha of color.</summary>
	public override float alpha
	{
		get { return color.a; }
		set { Color c = color; c.a = value; color = c; }
	}
}

public class UILabel : UIWidget
{
	public string text = "";
	public int fontSize;
	public int spacingX;
	public int spacingY;
}

public class UISprite : UIWidget
{
	public string spriteName;
	public float fillAmount = 1f;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : UIRect
{
	public int depth;
	public override float alpha { get; set; } = 1f;
}
