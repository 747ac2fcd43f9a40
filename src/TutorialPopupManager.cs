/*
 * Shows the tutorial with its scroll panel one depth above the popup, recentred on the first
 * screen.
 */
using UnityEngine;

public class TutorialPopupManager : PopupManager {
	public UIPanel scrollPanel;

	public GameObject firstScreen;
	public UICenterOnChild cc;

	public void showPopup(int depth)
	{
		scrollPanel.depth = depth + 1;
		
		base.showPopup (depth);
		
		cc.CenterOn (firstScreen.transform);
	}
}
