/*
 * Configures a generic popup with up to two buttons by finding child widgets by name, and can also
 * build notice content from a BSON description. Each button runs its delegate with the popup
 * object, or destroys the popup when no delegate was given.
 */
using UnityEngine;
using Kernys.Bson;

public class TwoButtonPopupManager : PopupManager {

	public PeldaroPopupManager.PopupButtonDelegate button1Delegate;
	public PeldaroPopupManager.PopupButtonDelegate button2Delegate;
	public void OnButton1() {
		if (button1Delegate != null) {
			button1Delegate (gameObject);
		} else {
			Destroy (gameObject);
		}
	}
	
	public void OnButton2() {
		if (button2Delegate != null) {
			button2Delegate (gameObject);
		} else {
			Destroy (gameObject);
		}
	}

	public void setPopup(int width, int height, string title, string body, string button1, string button2, PeldaroPopupManager.PopupButtonDelegate _button1Delegate, PeldaroPopupManager.PopupButtonDelegate _button2Delegate) {
		UISprite[] sprites = base.GetComponentsInChildren<UISprite> (); 
		foreach (UISprite sprite in sprites) {
			// Only the first sprite named Popup is resized.
			if (sprite.gameObject.name.Equals("Popup")) {
				sprite.width = width;
				sprite.height = height;
				break;
			}
		}

		UILabel[] labels = base.GetComponentsInChildren<UILabel> ();
		foreach (UILabel label in labels) {
			if (label.gameObject.name.Equals("TitleLabel")) {
				label.text = title;
			} else if (label.gameObject.name.Equals("BodyLabel")) {
				label.text = body;
				label.spacingY = 10;
			} else if (label.gameObject.name.Equals("Button1Label")) {
				// With no first button, the label is removed and its button's right anchor is set
				// to -width/2, for example -300 for width 600.
				if (button1 == null) {
					Object.Destroy(label.gameObject);
					UISprite sprite = label.transform.parent.GetComponent<UISprite>();
					if (sprite != null) {
						sprite.rightAnchor.absolute = -width/2;
					}
				} else {
					label.text = button1;
				}
				
			} else if (label.gameObject.name.Equals("Button2Label")) {
				if (button2 == null) {
					// With no second button, its whole button object, the label's parent, is
					// removed.
					Object.Destroy(label.gameObject.transform.parent.gameObject);
				} else {
					label.text = button2;
				}
			}
		}

		// Null delegates are stored too, so those buttons then fall back to destroying the popup.
		button1Delegate = _button1Delegate;
		button2Delegate = _button2Delegate;
	}

	public void setNotice(BSONObject obj) {
		Transform popupBodyPanel = transform.FindChild("Popup/Body");
		BSONArray uiObjects = (BSONArray)obj["ui_objects"];
		// Each entry needs integer x, y, width and height, plus a ui_type and data; types other
		// than label or image are skipped.
		for (int i=0; i<uiObjects.Count;i++) {
			BSONObject ui = (BSONObject)uiObjects[i];
			int x = (int)ui["x"];
			int y = (int)ui["y"];
			int width = (int)ui["width"];
			int height = (int)ui["height"];
			GameObject uiObject;
			
			string ui_type = (string)ui["ui_type"];
			if(ui_type == "label"){
				uiObject = (GameObject)Instantiate(Resources.Load("Popup/LabelPrefab", typeof(GameObject)));
				UILabel label = uiObject.GetComponent<UILabel>();
				
				// Align 0 pins the left edge and 2 the right; any other value keeps the prefab's
				// pivot.
				if(ui["align"] == 0){
					label.pivot = UIWidget.Pivot.Left;
				}else if(ui["align"] == 2){
					label.pivot = UIWidget.Pivot.Right;
				}
				
				label.width = width;
				label.height = height;
				label.text = (string)ui["data"];
				uiObject.transform.parent = popupBodyPanel;
				uiObject.transform.localScale = new Vector3(1f, 1f, 1f);
				uiObject.transform.localPosition = new Vector3(x, y);
			}else if(ui_type == "image"){
				uiObject = new GameObject();
				uiObject.layer = popupBodyPanel.gameObject.layer;
				UITexture texture = uiObject.AddComponent<UITexture>();
				if(ui["align"] == 0){
					texture.pivot = UIWidget.Pivot.Left;
				}else if(ui["align"] == 2){
					texture.pivot = UIWidget.Pivot.Right;
				}
				texture.width = width;
				texture.height = height;
				// A fixed high depth so the texture draws above the popup body.
				texture.depth = 10002;
				uiObject.transform.parent = popupBodyPanel;
				uiObject.transform.localScale = new Vector3(1f, 1f, 1f);
				uiObject.transform.localPosition = new Vector3(x, y);
				
				string imageUrl = (string)ui["data"];
				// The image URL in data is loaded by a coroutine, so the texture fills in later.
				StartCoroutine(ImageLoader.loadImage(texture, imageUrl));
			}
		}
	}
}
