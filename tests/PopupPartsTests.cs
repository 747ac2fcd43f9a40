/*
 * Builds NGUI popups on a bare host with no server and checks what PeldaroPopupManager and
 * EULAPopupManager create from their inputs. Root resets the host, gives it fresh data and
 * registered scenes, then adds the UIRoot object that the popups attach to, so each test starts
 * from the same empty scene. Frames advances the host in fixed 0.02 s steps so deferred setup and
 * destroys take effect. Children are then found by slash path and their components compared with
 * the values passed in.
 */
using System.IO;
using Kernys.Bson;
using UnityEngine;
using Xunit;
using static Harness;

public class PopupPartsTests
{
	static GameObject Root()
	{
		Host.Reset();
		Host.DataPath = Harness.NewData();
		Scenes.Register();
		return new GameObject("UIRoot");
	}

	static void Frames(int n)
	{
		for (int i = 0; i < n; i++) Host.Step(0.02f);
	}

	static T Part<T>(GameObject popup, string path) where T : Component
	{
		var t = popup.transform.Find(path);
		// Returns null for a missing path, so callers can assert on absence.
		return t == null ? null : t.GetComponent<T>();
	}

	static BSONObject Widget(string type, int x, int align, string data)
	{
		var w = new BSONObject();
		// Every widget shares y 40, width 300 and height 60, and only type, x, align and data
		// vary, so the two widgets can be told apart by pivot and position.
		w["ui_type"] = type; w["x"] = x; w["y"] = 40; w["width"] = 300; w["height"] = 60; w["align"] = align; w["data"] = data;
		return w;
	}

	[Fact]
	public void NoticeFromServerDataMakesItsWidgetsAndTwoButtonPopupsRunTheirButtons()
	{
		var root = Root();
		var image = Path.Combine(Host.DataPath, "banner.png");
		File.WriteAllBytes(image, new byte[] { 7, 8, 9 });
		var notice = new BSONObject();
		notice["width"] = 700; notice["height"] = 500; notice["title"] = "News";
		var widgets = new BSONArray();
		widgets.Add(Widget("label", -100, 0, "Event today"));
		widgets.Add(Widget("image", 120, 2, "file://" + image));
		notice["ui_objects"] = widgets;

		// Depth 5 becomes the panel depth, and width and height size the Popup sprite.
		var popup = PeldaroPopupManager.showNotice("UIRoot", 5, notice);
		Frames(2);
		Assert.Same(root.transform, popup.transform.parent);
		Assert.Equal(5, popup.GetComponent<UIPanel>().depth);
		Assert.Equal(700, Part<UISprite>(popup, "Popup").width);
		Assert.Equal(500, Part<UISprite>(popup, "Popup").height);
		Assert.Equal("News", Part<UILabel>(popup, "Popup/TitleLabel").text);
		// A notice has no label on Button1, and Button1's right anchor is -350, minus half the 700
		// width; Button2 reads OK.
		Assert.Null(popup.transform.Find("Popup/Button1/Button1Label"));
		Assert.Equal(-350, Part<UISprite>(popup, "Popup/Button1").rightAnchor.absolute);
		Assert.Equal("OK", Part<UILabel>(popup, "Popup/Button2/Button2Label").text);
		var body = popup.transform.Find("Popup/Body");
		var label = body.GetComponentInChildren<UILabel>();
		Assert.Equal("Event today", label.text);
		// align 0 gives a Left pivot and align 2 a Right pivot, and x and y become the local
		// position.
		Assert.Equal(UIWidget.Pivot.Left, label.pivot);
		Assert.Equal(new Vector3(-100, 40, 0), label.transform.localPosition);
		var picture = body.GetComponentInChildren<UITexture>();
		Assert.Equal(UIWidget.Pivot.Right, picture.pivot);
		// The image keeps the given 300 by 60 size and gets depth 10002.
		Assert.Equal(new[] { 300, 60, 10002 }, new[] { picture.width, picture.height, picture.depth });
		Assert.Equal(new byte[] { 7, 8, 9 }, ((Texture2D)picture.mainTexture).EncodeToPNG());

		popup.transform.Find("Popup/Button2").gameObject.SendMessage("OnClick");
		Frames(1);
		// A destroyed GameObject compares false, so clicking OK removed the notice within one
		// frame.
		Assert.False(popup);

		GameObject yes = null, no = null;
		var ask = PeldaroPopupManager.showPopup2Button("UIRoot", 7, 800, 600, "Quit?", "Really?", "Yes", "No", go => yes = go, go => no = go);
		Frames(1);
		Assert.Equal("Really?", Part<UILabel>(ask, "Popup/BodyLabel").text);
		Assert.Equal(10, Part<UILabel>(ask, "Popup/BodyLabel").spacingY);
		Assert.Equal("Yes", Part<UILabel>(ask, "Popup/Button1/Button1Label").text);
		Assert.Equal("No", Part<UILabel>(ask, "Popup/Button2/Button2Label").text);
		// Clicking the second button calls only the no callback, passing it the popup itself; the
		// popup stays alive until RemovePopupAll destroys it.
		ask.transform.Find("Popup/Button2").gameObject.SendMessage("OnClick");
		Frames(1);
		Assert.Same(ask, no);
		Assert.Null(yes);
		Assert.True(ask);
		PeldaroPopupManager.RemovePopupAll();
		Assert.False(ask);
	}

	[Fact]
	public void EulaPopupClosesOnlyWhenBothAgreementsAreChecked()
	{
		var root = Root();
		var eula = new GameObject("EULAPopup");
		eula.transform.parent = root.transform;
		eula.AddComponent<UIPanel>();
		var manager = eula.AddComponent<EULAPopupManager>();
		// The checkbox sprites sit at the nested paths under each text list, and their alpha shows
		// whether each agreement is checked.
		var terms = Child(Child(Child(eula, "EULATextList"), "CheckBox"), "Sprite").AddComponent<UISprite>();
		var privacy = Child(Child(Child(eula, "PrivacyTextList"), "CheckBox"), "Sprite").AddComponent<UISprite>();
		Frames(1);

		manager.OnAgreeEULA();
		manager.OnAgreePrivacyPolicy();
		// Each agree call flips its box, so one call each leaves both at 0 and a second EULA call
		// brings terms to 1.
		Assert.Equal(new[] { 0f, 0f }, new[] { terms.alpha, privacy.alpha });
		manager.OnAgreeEULA();
		Assert.Equal(1f, terms.alpha);
		// With only the terms checked, CloseAfterCheck keeps the EULA popup and opens a two-button
		// warning under UIRoot at depth 15.
		manager.CloseAfterCheck();
		Frames(1);
		Assert.True(eula);
		var warning = (Component)Assert.Single(Object.FindObjectsOfType(typeof(TwoButtonPopupManager)));
		Assert.Same(root.transform, warning.transform.parent);
		Assert.Equal(15, warning.GetComponent<UIPanel>().depth);
		Assert.Equal("게임약관과 개인정보 취급방침에 모두 동의가 필요합니다.", Part<UILabel>(warning.gameObject, "Popup/BodyLabel").text);

		manager.OnAgreePrivacyPolicy();
		Assert.Equal(1f, privacy.alpha);
		// With both checked the EULA popup is destroyed and no second warning appears; Single
		// still finds the first one.
		manager.CloseAfterCheck();
		Frames(1);
		Assert.False(eula);
		Assert.Single(Object.FindObjectsOfType(typeof(TwoButtonPopupManager)));
	}
}
