/*
 * Applies spacingX and spacingY to the attached UILabel at start, skipping zeros so the label
 * keeps its own spacing; without a UILabel nothing changes.
 */
using UnityEngine;

public class UILabel_LineSpacing : MonoBehaviour {

	public int spacingX;
    public int spacingY;

	// Use this for initialization
	void Start () {
		var label = this.GetComponent<UILabel>();
        if( label != null )
        {
            if( spacingX != 0 )
            {
                label.spacingX = spacingX;
            }
            if(spacingY != 0 )
            {
                label.spacingY = spacingY;
            }
        }
	}
}
