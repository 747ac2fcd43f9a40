/*
 * Spawns popup prefabs from the Resources "Popup/" folder and parents them under a named scene
 * object. It resets their local position and scale, then applies the requested depth to the
 * PopupManager and to any UIPanel. Every popup it creates is kept in a static set so that
 * RemovePopupAll can destroy them all at once, while RemovePopup destroys a single one.
 * showPopup2Button and showNotice build on showPopup with the "Popup2Button" prefab and configure
 * it through TwoButtonPopupManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Kernys.Bson;

public class PeldaroPopupManager : MonoBehaviour {

	public delegate void SimpleButtonDelegate();
	public delegate void PopupButtonDelegate(GameObject obj);

	static HashSet<GameObject> popupGos = new HashSet<GameObject>();


	// --------------------------------------------------------

	/// <summary>
	/// *** Show Popup ***
	/// popupName:popup name(resources folder on Popup direcotry)
	/// parentName:popup parent name
	/// depth:instantiated popup show depth
	/// </summary>
	/// 
	/// <example>
	/// call = showPopup("PopupWeb", "SceneMain", 1);
	/// 
	/// func onButtonTest (){
	///		call(); -> Call Popup
	///	}
	/// </example>
	public static GameObject showPopup (string popupName, string parentName, int depth) {
		// Resources.Load returns null for a missing prefab and Instantiate then throws, so
		// popupName must name an asset under Resources/Popup.
		GameObject go = (GameObject)Instantiate (Resources.Load("Popup/" + popupName, typeof(GameObject)));
		
		// popup manager setting
		var manager = go.GetComponent<PopupManager>();
		GameObject parent = GameObject.Find (parentName);

		// If the parent is not found, the popup stays at the scene root, and the local position
		// and scale below act in world space.
		if (parent != null) {
			manager.transform.parent = parent.transform;
		} else {
			Debug.Log("Can't find parent");
		}
		
		manager.transform.localPosition = new Vector3(0, 0, 0);
		manager.transform.localScale = new Vector3(1, 1, 1);

		manager.baseDepth = depth;

		var panel = manager.gameObject.GetComponent<UIPanel> ();
		if (panel != null) {
			panel.depth = depth;
		}

		// Because this is a HashSet, the callers that add the same object again still leave a
		// single entry.
		popupGos.Add(go);
		return go;
	}

	public static GameObject showNotice (string parentName, int depth, BSONObject obj) {
		// Width and height are cast from the BSON fields, the body is null, and only the second
		// button is labelled.
		TwoButtonPopupManager manager = showPopup2Button (parentName, depth, (int)obj ["width"], (int)obj ["height"], 
			(string)obj ["title"], null, null, "OK", null, null).GetComponent<TwoButtonPopupManager>();
		manager.setNotice (obj);
		
		if (manager != null) {
			popupGos.Add(manager.gameObject);
			return manager.gameObject;
		}
		return null;
	}

	public static GameObject showPopup2Button (string parentName, int depth, 
	                                           int width, int height, 
	                                           string title, string body, 
	                                           string button1, string button2, 
	                                           PopupButtonDelegate button1Delegate, PopupButtonDelegate button2Delegate) {
		TwoButtonPopupManager manager = showPopup ("Popup2Button", parentName, depth).GetComponent<TwoButtonPopupManager>();

		if (manager != null) {
			manager.setPopup(width, height, title, body, button1, button2, button1Delegate, button2Delegate);
			popupGos.Add(manager.gameObject);
			return manager.gameObject;
		}
		return null;
	}

	/// <summary>
	/// Removes the popup all.
	/// </summary>
	public static void RemovePopupAll()
	{
		// DestroyImmediate removes each popup within this call, and Clear then also drops entries
		// for popups destroyed elsewhere.
		foreach (var go in popupGos) {
			DestroyImmediate(go);
		}
		popupGos.Clear();
	}
	
	public static void RemovePopup(GameObject go)
	{
		if (popupGos.Contains(go)) {
			popupGos.Remove(go);
		}
		// The object is destroyed even when it was never recorded in the set.
		DestroyImmediate (go);
	}
}
