/*
 * Switches tabs when a header is clicked: it reports the clicked header's name through the
 * delegate, resets every header under TabHead to idle colors before highlighting the clicked one,
 * and raises the matching body panel.
 */
using UnityEngine;

public class TabManager : MonoBehaviour 
{
	public delegate void TabSelected( string selectedObjName );
	
	public TabSelected tabSelectedDelegate;
	public int baseDepth;
	public void didSelectTabItem( GameObject obj )
	{
		if( tabSelectedDelegate!=null ) tabSelectedDelegate( obj.name );
	
		//왼쪽 head tab background reset
		UISprite[] headerSpriteList;
		headerSpriteList = transform.FindChild("TabHead").GetComponentsInChildren<UISprite>();
		foreach( UISprite sprite in headerSpriteList )
		{
			sprite.color = new Color(18f/255f, 22f/255f, 53f/255f);
		}
		
		UILabel[] tabNameLabelList;
		tabNameLabelList = transform.FindChild("TabHead").GetComponentsInChildren<UILabel>();
		foreach( UILabel label in tabNameLabelList )
		{
			label.color = new Color(128f/255f, 135f/255f, 183f/255f);
		}
		
		//왼쪽 head tab background 선택된것만 active color로 바꿈.
		obj.GetComponent<UISprite>().color = new Color(58f/255f, 65f/255f, 95f/255f);
		obj.GetComponentInChildren<UILabel>().color = new Color(255f/255f, 117f/255f, 33f/255f);
		
		//탭 background 숨김
		UIPanel[] bodyPaneList;
		bodyPaneList = transform.FindChild("TabBody").GetComponentsInChildren<UIPanel>();
		foreach( UIPanel panel in bodyPaneList )
		{
			// A body panel matches when its GameObject name equals the header's; it gets baseDepth
			// and all others -1, so with no match every panel is pushed to -1.
			if( panel.gameObject.name == obj.name ){
				panel.depth = baseDepth;
			}
			else{
				panel.depth = -1;
			}
		}
	}
}
