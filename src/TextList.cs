/*
 * Loads textAsset into the child UITextList one line per entry, and sets label spacing to 12.
 */
using UnityEngine;

public class TextList : MonoBehaviour
{
	public TextAsset textAsset;
	public UILabel label;

	void Start()
	{

		if(textAsset != null){

			UITextList uiTextList = GetComponentInChildren<UITextList>();

			// Every newline-separated piece, blank ones included, becomes one entry.
			string[] split = textAsset.text.Split(new char[]{'\n'});
			
			foreach( string str in split ){
				uiTextList.Add( str );
			}

		}

		if(label != null){

			label.spacingY = 12;

		}

	}
}
