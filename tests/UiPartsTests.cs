/*
 * Tests for the UI components, run in a simulated Unity host. Each test calls Fresh, builds game
 * objects with Child and calls the component methods. It then advances time with Run or Host.Step
 * so that per-frame work, coroutines and tweens run before the assertions. The tests cover tab
 * selection, the animated switch, text and spacing setup, rank cells, guide and gift popups, tween
 * replacement, and the image loader's memory and file caches, which are checked against a local
 * HTTP server.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static Harness;

public class UiPartsTests
{
	/// <summary>
	/// Resets the shared static host and gives it a new data folder, so objects, files and cached
	/// state from earlier tests cannot affect this one.
	/// </summary>
	static void Fresh()
	{
		Host.Reset();
		Host.DataPath = Harness.NewData();
	}

	/// <summary>
	/// Converts 0–255 channel values to Unity's 0–1 floats, so expected colors can be written as
	/// byte values; for example, 255 becomes 1f and 128 becomes about 0.502f.
	/// </summary>
	static Color Rgb(float r, float g, float b)
	{
		return new Color(r / 255f, g / 255f, b / 255f);
	}

	[Fact]
	public void TabsToggleTextListAndLabelSpacingTakeTheirState()
	{
		Fresh();
		var tabs = Child(null, "Tabs").AddComponent<TabManager>();
		tabs.baseDepth = 4;
		string chosen = null;
		tabs.tabSelectedDelegate = name => chosen = name;
		var head = Child(tabs.gameObject, "TabHead");
		// Builds a tab header with a sprite and a child label; the TabBody pages below carry the
		// same names as these headers.
		GameObject Header(string name)
		{
			var h = Child(head, name);
			h.AddComponent<UISprite>();
			Child(h, name + "Label").AddComponent<UILabel>();
			return h;
		}
		var items = Header("Items");
		var marbles = Header("Marbles");
		var body = Child(tabs.gameObject, "TabBody");
		var itemsPage = Child(body, "Items").AddComponent<UIPanel>();
		var marblesPage = Child(body, "Marbles").AddComponent<UIPanel>();
		// After selecting Items and then Marbles, the last selected page sits at baseDepth and the
		// other at -1, and the delegate's last value is the last name.
		tabs.didSelectTabItem(items);
		tabs.didSelectTabItem(marbles);
		Assert.Equal("Marbles", chosen);
		Assert.Equal(new[] { -1, 4 }, new[] { itemsPage.depth, marblesPage.depth });
		Assert.Equal(Rgb(18, 22, 53), items.GetComponent<UISprite>().color);
		Assert.Equal(Rgb(128, 135, 183), items.GetComponentInChildren<UILabel>().color);
		Assert.Equal(Rgb(58, 65, 95), marbles.GetComponent<UISprite>().color);
		Assert.Equal(Rgb(255, 117, 33), marbles.GetComponentInChildren<UILabel>().color);

		var toggleGo = Child(null, "SoundSwitch");
		var switchSprite = toggleGo.AddComponent<UISprite>();
		var knob = Child(toggleGo, "Toggle").transform;
		var toggle = toggleGo.AddComponent<PeldaroToggle>();
		bool? told = null;
		toggle.toggleDelegate = on => told = on;
		// setValue changes the state silently: the sprite shows off, the knob is at 0 and the
		// delegate stays uncalled.
		toggle.setValue(false);
		Assert.Equal("btn_switch_off", switchSprite.spriteName);
		Assert.Equal(0f, knob.localPosition.x);
		Assert.Null(told);
		// togglePosition reports the new value at once, but the sprite changes only when the knob
		// animation ends; at 0.2s the knob is midway, and by 0.6s it rests at 110 with the on
		// sprite.
		toggle.togglePosition();
		Assert.True(told);
		Run(0.2f);
		Assert.Equal("btn_switch_off", switchSprite.spriteName);
		Assert.InRange(knob.localPosition.x, 1f, 109f);
		Run(0.4f);
		Assert.Equal("btn_switch_on", switchSprite.spriteName);
		Assert.Equal(110f, knob.localPosition.x, 3);

		var list = Child(null, "EULATextList").AddComponent<TextList>();
		var listLabel = Child(list.gameObject, "Text").AddComponent<UILabel>();
		listLabel.gameObject.AddComponent<UITextList>();
		// The text asset reaches the label only after a step, and the list also sets the label's
		// spacingY to 12.
		list.textAsset = new TextAsset { text = "Terms\nPrivacy\nEnd" };
		list.label = listLabel;
		var spaced = Child(null, "Spaced").AddComponent<UILabel>();
		spaced.spacingY = 5;
		// UILabel_LineSpacing passes its spacingX to the label while the label's own spacingY of 5
		// is kept.
		spaced.gameObject.AddComponent<UILabel_LineSpacing>().spacingX = 3;
		Host.Step(0.02f);
		Assert.Equal("Terms\nPrivacy\nEnd", listLabel.text);
		Assert.Equal(12, listLabel.spacingY);
		Assert.Equal(new[] { 3, 5 }, new[] { spaced.spacingX, spaced.spacingY });
	}

	[Fact]
	public void RankCellGuestGuideGiftEventAndItemCellAnswerTheirCalls()
	{
		Fresh();
		var picture = Path.Combine(Host.DataPath, "face.png");
		// The assertion on the texture later expects exactly these bytes back.
		File.WriteAllBytes(picture, new byte[] { 4, 5, 6 });
		var cell = Child(null, "RankCell");
		foreach (var name in new[] { "Rank_RankNumLabel", "Rank_Name", "Rank_Score" }) Child(cell, name).AddComponent<UILabel>();
		var face = Child(cell, "Rank_ProfilePicture").AddComponent<UITexture>();
		var rank = cell.AddComponent<RankCellManager>();
		rank.setRankCell(3, "file://" + picture, "Ann", 1200);
		Run(0.1f);
		Assert.Equal("3", cell.transform.Find("Rank_RankNumLabel").GetComponent<UILabel>().text);
		Assert.Equal("Ann", cell.transform.Find("Rank_Name").GetComponent<UILabel>().text);
		Assert.Equal("1200", cell.transform.Find("Rank_Score").GetComponent<UILabel>().text);
		Assert.Equal(new byte[] { 4, 5, 6 }, ((Texture2D)face.mainTexture).EncodeToPNG());
		// deleteProfile drops only the picture; the labels keep their text.
		rank.deleteProfile();
		Assert.Null(face.mainTexture);
		Assert.Equal("Ann", cell.transform.Find("Rank_Name").GetComponent<UILabel>().text);

		string chose = "";
		var guest = Child(null, "GuestGuide").AddComponent<GuestLoginGuideManager>();
		guest.guestDelegate = () => chose += "guest";
		guest.kakaoDelegate = () => chose += "kakao";
		var kakao = Child(null, "KakaoGuide").AddComponent<GuestLoginGuideManager>();
		kakao.kakaoDelegate = () => chose += "+kakao";
		// Each guide calls only its matching delegate, so the combined string also shows the order
		// of the calls; after a step both objects are destroyed, which Unity's overloaded bool
		// conversion reports as false.
		guest.OnGuestLoginAfterGuide();
		kakao.OnKakaoLoginAfterGuide();
		Host.Step(0.02f);
		Assert.Equal("guest+kakao", chose);
		Assert.False(guest.gameObject);
		Assert.False(kakao.gameObject);

		var gift = Child(null, "GiftEventPopup");
		gift.SetActive(false);
		gift.AddComponent<UIPanel>();
		var giftManager = gift.AddComponent<GiftEventPopupManager>();
		giftManager.popup = Child(gift, "GiftEventBody");
		// showPopup activates the inactive object, sets the panel depth to its argument, and by
		// 0.6s has scaled the body to one.
		giftManager.showPopup(6);
		Run(0.6f);
		Assert.True(gift.activeSelf);
		Assert.Equal(6, gift.GetComponent<UIPanel>().depth);
		Assert.Equal(Vector3.one, giftManager.popup.transform.localScale);
		// The output length is marked so that only the lines written by the two handlers are
		// compared; carriage returns are stripped to ignore platform line endings.
		var logged = Harness.Output.Length;
		giftManager.OnRollButton();
		Child(null, "ItemCell").AddComponent<ItemCell>().OnSelectItem();
		Assert.Equal("RollButton\nOnSelectWord\n", Harness.Output.Substring(logged).Replace("\r", ""));
	}

	// The popups' curve tweens and the counter's, satellites' and toggle's method tweens share one tween per kind on an object.
	[Fact]
	public void AMethodTweenAfterACurveTweenMovesPlainlyAndOnlyItsOwnCallbacksRun()
	{
		Fresh();
		var go = Child(null, "Moving");
		var widget = go.AddComponent<UIWidget>();
		// These curve tweens all finish within the 0.3s run.
		PeldaroTweenManager.tweenShake(go, 0.2f, Vector3.zero, new Vector3(10, 0, 0), null);
		PeldaroTweenManager.tweenScale(go, 0.2f, AnimationCurveType.BounceOutType2, Vector3.one, null);
		PeldaroTweenManager.tweenRotation(go, 0.2f, AnimationCurveType.BounceInType2, Vector3.zero, new Vector3(0, 0, 90), null);
		Run(0.3f);
		PeldaroTweenManager.tweenPosition(go, 1f, UITweener.Method.Linear, new Vector3(100, 0, 0));
		PeldaroTweenManager.tweenScale(go, 1f, UITweener.Method.Linear, Vector3.zero, new Vector3(2, 2, 2), null);
		PeldaroTweenManager.tweenRotation(go, 1f, UITweener.Method.Linear, Vector3.zero, new Vector3(0, 0, 40), null);
		Run(0.5f);
		// At 0.5s of a 1s linear tween each value is halfway: x is 50 of 100, scale is 1 on the
		// way from 0 to 2, and the angle is 20 of 40.
		Assert.Equal(50f, go.transform.localPosition.x, 0);
		Assert.Equal(1f, go.transform.localScale.x, 1);
		Assert.Equal(20f, go.transform.eulerAngles.z, 0);
		Run(0.6f);
		Assert.Equal(100f, go.transform.localPosition.x, 3);

		int finished = 0;
		// The callback belongs to this height tween only; the later width-and-height tween passes
		// null, so finished stays at 1.
		PeldaroTweenManager.tweenHeight(go, 0.1f, UITweener.Method.Linear, 50, new EventDelegate(() => finished++));
		Run(0.2f);
		PeldaroTweenManager.tweenWidthAndHeight(go, 0.1f, UITweener.Method.Linear, 20, 30, null);
		Run(0.2f);
		Assert.Equal(1, finished);
		Assert.Equal(new[] { 20, 30 }, new[] { widget.width, widget.height });
	}

	[Fact]
	public void ImageLoaderDownloadsOnceThenServesFromMemoryAndFromItsFile()
	{
		Fresh();
		// Binding to port 0 lets the system choose a free port, which is then released for the
		// HttpListener.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		var port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		var http = new HttpListener();
		http.Prefixes.Add("http://127.0.0.1:" + port + "/");
		http.Start();
		int requests = 0;
		var image = new byte[] { 137, 80, 78, 71, 1, 2, 3 };
		// The background server counts every request and answers /missing.png with 404 while still
		// writing a body; closing the listener throws one of the caught exceptions, which ends the
		// loop.
		Task.Run(() => {
			try {
				while (true) {
					var context = http.GetContext();
					Interlocked.Increment(ref requests);
					if (context.Request.Url.AbsolutePath == "/missing.png") context.Response.StatusCode = 404;
					context.Response.OutputStream.Write(image, 0, image.Length);
					context.Response.Close();
				}
			} catch (HttpListenerException) { } catch (System.ObjectDisposedException) { }
		});
		try {
			// A new GUID makes the URL unique, so no cached file or memory entry can match it
			// before the first load.
			var url = "http://127.0.0.1:" + port + "/profile/" + System.Guid.NewGuid() + ".png";
			UITexture Load()
			{
				var texture = Child(null, "Picture").AddComponent<UITexture>();
				texture.StartCoroutine(ImageLoader.loadImage(texture, url));
				// Polls for up to 3000 steps with short sleeps so the server thread can answer; a
				// failed load leaves mainTexture null and runs the full count.
				for (int i = 0; i < 3000 && texture.mainTexture == null; i++) {
					Host.Step(0.02f);
					Thread.Sleep(1);
				}
				return texture;
			}

			var downloaded = Load();
			// The first load makes one request and leaves exactly one .png file holding the
			// response bytes.
			var file = Assert.Single(Directory.GetFiles(Host.DataPath, "*.png"));
			Assert.Equal(image, ((Texture2D)downloaded.mainTexture).EncodeToPNG());
			Assert.Equal(image, File.ReadAllBytes(file));
			Assert.Equal(1, requests);

			// With the file overwritten, the second load still returns the original bytes, which
			// shows it came from memory.
			File.WriteAllBytes(file, new byte[] { 1 });
			var fromMemory = Load();
			Assert.Equal(image, ((Texture2D)fromMemory.mainTexture).EncodeToPNG());
			// The memory warning clears the memory cache, so the next load reads the overwritten
			// file without a new request.
			Child(null, "Loader").AddComponent<ImageLoader>().ReceivedMemoryWarning("low memory");
			var fromFile = Load();
			Assert.Equal(new byte[] { 1 }, ((Texture2D)fromFile.mainTexture).EncodeToPNG());
			Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(file));
			Assert.Equal(1, requests);

			// A failed download is neither kept in a file nor in memory: the next load asks again.
			url = "http://127.0.0.1:" + port + "/missing.png";
			// Each of the two 404 loads reaches the server, giving 1 + 2 = 3 requests and no new
			// file.
			Load();
			Load();
			Assert.Equal(3, requests);
			Assert.Single(Directory.GetFiles(Host.DataPath, "*.png"));

			// The file is named after a hash of the url that is the same in every run.
			File.WriteAllBytes(Path.Combine(Host.DataPath, "3343044102.png"), new byte[] { 2 });
			// Nothing in the test listens on port 1, so the texture can come only from the file
			// written beforehand.
			url = "http://127.0.0.1:1/profile.png";
			Assert.Equal(new byte[] { 2 }, ((Texture2D)Load().mainTexture).EncodeToPNG());
		} finally {
			// Closing the listener makes GetContext throw, which ends the server task.
			http.Close();
		}
	}
}
