// Replaces the Unity scenes "Login" and "Game" and their prefabs: builds in code exactly the objects the scripts look up.
using System.Linq;
using UnityEngine;

/// <summary>
/// The two scenes, the prefabs the scripts Instantiate and the Resources they Load. Names, tags
/// and components are those the scripts look up; art is left blank and sounds are silent (no clips).
/// </summary>
public static class Scenes
{
	static GameObject spot, heart, coinEffect, satellite, item, obstacle, halo, guide, boxParticle, shopRow;
	static GameObject[] orbits, textParticles;

	/// <summary>Makes the prefabs and resources and registers both scenes (again after Host.Reset).</summary>
	public static void Register()
	{
		MakePrefabs();
		Host.RegisterScene("Login", BuildLogin);
		Host.RegisterScene("Game", BuildGame);
	}

	// ---- helpers ----

	static GameObject Obj(string name, GameObject parent)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		return go;
	}

	static T Add<T>(GameObject parent, string name) where T : Component
	{
		return Obj(name, parent).AddComponent<T>();
	}

	static UILabel Label(GameObject parent, string name, string text = "")
	{
		var label = Add<UILabel>(parent, name);
		label.text = text;
		return label;
	}

	/// <summary>A button: a sprite (its art) and a UIButton whose onClick runs the handler.</summary>
	static UIButton Button(GameObject parent, string name, EventDelegate onClick)
	{
		var go = Obj(name, parent);
		go.AddComponent<UISprite>();
		var button = go.AddComponent<UIButton>();
		if (onClick != null) button.onClick.Add(onClick);
		return button;
	}

	static EventDelegate On(EventDelegate.Callback callback)
	{
		return new EventDelegate(callback);
	}

	/// <summary>
	/// A popup: starts inactive (so it wakes on its first show), a UIPanel for its depth and the
	/// child "{name}Body" that the show and close tweens scale.
	/// </summary>
	static T Popup<T>(GameObject parent, string name, out GameObject body) where T : PopupManager
	{
		var go = Obj(name, parent);
		go.SetActive(false);
		go.AddComponent<UIPanel>();
		var manager = go.AddComponent<T>();
		body = Obj(name + "Body", go);
		manager.popup = body;
		return manager;
	}

	// ---- prefabs and resources ----

	static GameObject Prefab(string name, string tag = null)
	{
		var p = Host.Prefab(name);
		if (tag != null) p.tag = tag;
		return p;
	}

	static void MakePrefabs()
	{
		// Decorative spot particles: nothing destroys them, so they remove themselves (5 s).
		spot = Prefab("SpotParticle");
		spot.AddComponent<DestroyParticle>();

		// Grade words, in GameDistanceParticleType order; the label stands for the word's image.
		textParticles = System.Enum.GetNames(typeof(GameDistanceParticleType)).Select(n =>
		{
			var p = Prefab("TextParticle" + n);
			p.AddComponent<UILabel>().text = n;
			return p;
		}).ToArray();

		heart = Prefab("Heart");
		coinEffect = Prefab("GetCoinEffect");
		Label(coinEffect, "GetCoinLabel");

		// A satellite is a 60-unit ball (GameUtils._sateWidth), so its collider radius is 30.
		// Speed: Satellite.AdjustSpeed keeps only speeds above 2000, so the flight speed is
		// 2500 units per second (the 244-unit flight from the slot to the orbit takes ~0.1 s).
		satellite = Prefab("Satellite", "Satellite");
		var sprite = satellite.AddComponent<UISprite>();
		sprite.width = sprite.height = 60;
		satellite.AddComponent<Satellite>().Speed = 2500f;
		satellite.AddComponent<Rigidbody2D>();
		satellite.AddComponent<CircleCollider2D>().radius = 30f;

		// One item prefab serves every item type (Game sets Item.Type); only the art differs.
		item = Prefab("Item", "Item");
		item.AddComponent<UISprite>();
		item.AddComponent<Item>();
		item.AddComponent<CircleCollider2D>().radius = 30f;

		// Obstacles take the 30-unit radius PlanetOrbit.TryAddObstacle assumes for them.
		obstacle = Prefab("Obstacle", "Obstacle");
		obstacle.AddComponent<Obstacle>();
		obstacle.AddComponent<CircleCollider2D>().radius = 30f;

		// Orbits for radius < 300, < 400 and larger (Game.InitOrbit); Game sizes the sprite. The
		// active colour is that of the satellites of that size (GameUtils.GetSateColor).
		orbits = new[] { 200f, 350f, 450f }.Select((r, i) =>
		{
			var p = Prefab("Orbit" + i);
			p.AddComponent<UISprite>();
			p.AddComponent<PlanetOrbit>().ActiveColorValue = GameUtils.GetSateColor(true, r);
			return p;
		}).ToArray();

		halo = Prefab("Halo", "Halo");
		halo.AddComponent<UISprite>();

		guide = Prefab("SatelliteDebug", "SatelliteDebug");

		// Game over particle boxes rain these; the rain tween's callback destroys them.
		boxParticle = Prefab("BoxParticle");
		boxParticle.AddComponent<ParticleInfo>().ParticleType = GameParticleType.Rain;

		// A row of the shop's pack list (AdvenceListContent fills it and wires BuyButton).
		shopRow = Prefab("ShopRow");
		Label(shopRow, "NameLabel");
		Add<UISprite>(shopRow, "ItemSprite");
		Label(shopRow, "PriceLabel");
		Button(shopRow, "BuyButton", null);

		// Resources/Popup/Popup2Button: Popup (resized), Popup/Body (notice widgets), the title,
		// body and two buttons; a button's label sits under its sprite (TwoButtonPopupManager).
		var twoButton = Prefab("Popup2Button");
		twoButton.AddComponent<UIPanel>();
		var manager = twoButton.AddComponent<TwoButtonPopupManager>();
		var popup = Obj("Popup", twoButton);
		popup.AddComponent<UISprite>();
		manager.popup = popup;
		Obj("Body", popup);
		Label(popup, "TitleLabel");
		Label(popup, "BodyLabel");
		Label(Button(popup, "Button1", new EventDelegate(manager, "OnButton1")).gameObject, "Button1Label");
		Label(Button(popup, "Button2", new EventDelegate(manager, "OnButton2")).gameObject, "Button2Label");
		Host.RegisterResource("Popup/Popup2Button", twoButton);

		var labelPrefab = Prefab("LabelPrefab");
		labelPrefab.AddComponent<UILabel>();
		Host.RegisterResource("Popup/LabelPrefab", labelPrefab);
	}

	// ---- shared scene parts ----

	/// <summary>The one, two or no-button popup (both scenes). The centre button is button 1.</summary>
	static GeneralPopupManager GeneralPopup(GameObject parent)
	{
		GameObject body;
		var m = Popup<GeneralPopupManager>(parent, "GeneralPopup", out body);
		m.BodyLabel = Label(body, "PopupBodyLabel");
		var b1 = Button(body, "PopupButton1", On(m.OnButton1));
		m.Button1Sprite = b1.GetComponent<UISprite>();
		m.Button1Label = Label(b1.gameObject, "PopupButton1Label");
		var b2 = Button(body, "PopupButton2", On(m.OnButton2));
		m.Button2Sprite = b2.GetComponent<UISprite>();
		m.Button2Label = Label(b2.gameObject, "PopupButton2Label");
		var bc = Button(body, "PopupButtonCenter", On(m.OnButton1));
		m.ButtonCenterSprite = bc.GetComponent<UISprite>();
		m.ButtonCenterLabel = Label(bc.gameObject, "PopupButtonCenterLabel");
		return m;
	}

	// ---- scene "Login" ----

	static void BuildLogin()
	{
		new GameObject("Login").AddComponent<Login>().SpotParticles = new[] { spot };

		var root = Obj("UIRoot", null);
		var loading = Obj("LoadingPannel", root);
		Label(loading, "StatusLabel");
		Label(root, "VersionLabel");
		Label(root, "BuildPhaseLabel");

		var popups = Add<LobbyPopupManager>(root, "Popups");
		popups.generalPopupManager = GeneralPopup(popups.gameObject);
	}

	// ---- scene "Game" ----

	static void BuildGame()
	{
		// Made first: GameCounter, AI, Satellite, PlanetOrbit and the game over popup find "Game".
		var game = new GameObject("Game").AddComponent<Game>();
		game.Satellites = new[] { satellite };
		game.Items = Enumerable.Repeat(item, 8).ToArray();   // GameUtils.GetItemPrefabIndex 0..7
		game.Orbits = orbits;
		game.SpotParticles = new[] { spot, spot, spot };     // DestroySate uses index 2
		game.TextParticles = textParticles;
		game.TextParticleSounds = new AudioClip[textParticles.Length];
		game.Obstracles = new[] { obstacle };
		game.HeartGo = heart;
		game.GetCoinEffectGo = coinEffect;
		game.SelectedHalos = new[] { halo };

		new GameObject("AI").AddComponent<AI>().SatelliteGuide = guide;
		foreach (var sound in new[] { "SearchingSound", "BGM", "AttackedSound", "CountDownSound" })
			new GameObject(sound).AddComponent<AudioSource>();

		var root = Obj("UIRoot", null);

		// The camera the board is seen through: zoom 1 (ZoomOut), the basic background colour.
		var cameraGo = Obj("GameCamera", root);
		var camera = cameraGo.AddComponent<Camera>();
		camera.orthographicSize = 1f;
		camera.backgroundColor = GameUtils.GetBackgroundColor(GameBackgroundType.Basic);
		cameraGo.AddComponent<ChangeCameraColor>();
		cameraGo.AddComponent<ZoomCamera>();

		// The board: orbits and the satellite slots go here.
		Add<UIPanel>(root, "GamePanel");

		// The match UI.
		var ui = Add<UIPanel>(root, "GameUIPanel").gameObject;
		Label(ui, "GameStatusLabel");
		Add<UILabel>(ui, "GameCounter").gameObject.AddComponent<GameCounter>();
		Label(ui, "GameCoinLabel");
		Label(ui, "TestLevelLabel");
		var me = Obj("MyProfile", ui);
		Add<UISprite>(me, "MyProfileBG");
		Add<UIWidget>(me, "MyProfileAlpha");
		Label(me, "MyShootCountLabel");
		var opp = Obj("OppProfile", ui);
		Add<UISprite>(opp, "OppProfileBG");
		Add<UIWidget>(opp, "OppProfileAlpha");
		Label(opp, "OppProfileNameLabel");
		for (int i = 0; i < 5; i++) {
			Add<UISprite>(me, "MyHeart" + i);
			Add<UISprite>(opp, "OppHeart" + i);
		}
		Label(Button(ui, "PItemPlusTime", On(game.OnClickItemPlusTime)).gameObject, "PItemPlusTimeCount");
		Label(Button(ui, "PItemSlowOrbit", On(game.OnClickItemSlowOrbit)).gameObject, "PItemSlowOrbitCount");
		Label(Button(ui, "PItemUnbeatableBall", On(game.OnClickItemUnbeatableBall)).gameObject, "PItemUnbeatableBallCount");
		Button(ui, "GiveUpButton", On(game.OnClickGiveUpButton));
		Button(ui, "ShootButton", On(game.OnClickShoot));
		Add<UISprite>(ui, "MyAttackEffect");
		Add<UISprite>(ui, "OppAttackEffect");
		Add<ParticleSystem>(ui, "ParticleCircle");
		Obj("GetCoinEffect", ui);

		// The lobby.
		var menu = Add<UIPanel>(root, "MenuPanel").gameObject;
		Add<LobbyOrbit>(menu, "LobbyOrbit").TimePerCircle = 10f;   // any non-zero time per turn
		Label(menu, "LobbyStatusLabel");
		Button(menu, "QuickStartButton", On(game.OnClickQuickStartButton));
		Button(menu, "SoundButton", On(game.OnClickSoundButton));
		Button(menu, "RankButton", On(game.OnClickRank));
		Button(menu, "RateButton", On(game.OnClickRateThisApp));
		var top = Add<UIPanel>(root, "TopMenuPanel").gameObject;
		Label(top, "RankLabel");
		Label(top, "WonCountLabel");
		Label(top, "CoinCountLabel");
		Label(top, "VersionLabel");
		Label(top, "BuildPhaseLabel");

		// The popups.
		var p = Add<LobbyPopupManager>(root, "Popups");
		var pgo = p.gameObject;
		p.game = game;
		game.popupManager = p;
		Button(menu, "ShareButton", On(p.showSharePopup));
		Button(menu, "ShopButton", On(p.showItemShop));
		p.generalPopupManager = GeneralPopup(pgo);
		GameObject body;

		var over = p.gameOverPopup = Popup<GameOverPopupManager>(pgo, "GameOverPopup", out body);
		over.GameOverTopBarSprite = Add<UISprite>(body, "GameOverTopBar");
		over.GameOverWinGo = Obj("GameOverWin", body);
		over.GameOverWinParticleBox = Box(over.GameOverWinGo, "GameOverWinParticleBox");
		over.GameOverWinAstronaut = Add<Animator>(over.GameOverWinGo, "GameOverWinAstronaut");
		over.GameOverLoseGo = Obj("GameOverLose", body);
		over.GameOverLoseParticleBox = Box(over.GameOverLoseGo, "GameOverLoseParticleBox");
		over.GameOverLoseAstronaut = Add<Animator>(over.GameOverLoseGo, "GameOverLoseAstronaut");
		over.GameOverCoinCountLabel = Label(body, "GameOverCoinCountLabel");
		over.freeItemButtonGO = Button(body, "FreeItemButton", On(over.OnClickGetFreeItem)).gameObject;
		over.PlayAgainButton = Button(body, "PlayAgainButton", On(over.OnClickRematch));
		Button(body, "LobbyButton", On(over.MoveToLobby));

		var re = p.rematchManager = Popup<RematchPopupManager>(pgo, "RematchPopup", out body);
		re.gameOverPopup = over;
		re.titleLabel = Label(body, "RematchTitleLabel");
		re.titleGO = re.titleLabel.gameObject;
		re.bodyLabel = Label(body, "RematchBodyLabel");
		re.loadingIndicatorGO = Obj("RematchLoading", body);
		re.loadingIndicatorLabel = Label(re.loadingIndicatorGO, "RematchLoadingLabel");
		re.Button1GO = Button(body, "RematchButton1", On(re.Onbutton1)).gameObject;
		re.button1Label = Label(re.Button1GO, "RematchButton1Label");
		re.Button2GO = Button(body, "RematchButton2", On(re.Onbutton2)).gameObject;
		re.button2Sprite = re.Button2GO.GetComponent<UISprite>();
		Label(re.Button2GO, "RematchButton2Label", "Cancel");

		var shop = p.itemShopManager = Popup<ItemShopManager>(pgo, "ItemShopPopup", out body);
		shop.lobbyPopupManager = p;
		shop.itemTabBtn = Button(body, "ItemTab", On(shop.OnItemTab));
		shop.itemTabBG = shop.itemTabBtn.GetComponent<UISprite>();
		shop.itemTabLabel = Label(shop.itemTabBtn.gameObject, "ItemTabLabel", "Items");
		shop.marbleTabBtn = Button(body, "MarbleTab", On(shop.OnMarbleTab));
		shop.marbleTabBG = shop.marbleTabBtn.GetComponent<UISprite>();
		shop.marbleTabLabel = Label(shop.marbleTabBtn.gameObject, "MarbleTabLabel", "Marbles");
		shop.closeButton = Button(body, "ItemShopCloseButton", On(shop.closePopup)).gameObject;
		shop.loadingIndicator = Obj("ItemShopLoading", body);
		shop.marbleBodyPanel = Add<UIPanel>(body, "MarbleBody");
		shop.itemBodyPanel = Add<UIPanel>(body, "ItemBody");
		var items = shop.itemBodyPanel.gameObject;
		// The header: icons and counts in HighlightItem's order (time, slow, invincible).
		shop.itemIcons = new[] {
			Button(items, "ItemIconTime", On(shop.OnClickHighlight0)),
			Button(items, "ItemIconSlow", On(shop.OnClickHighlight1)),
			Button(items, "ItemIconInvincible", On(shop.OnClickHighlight2)) };
		shop.itemQuantity = new[] {
			shop.itemPlusTimeCountLabel = Label(items, "PlusTimeCountLabel"),
			shop.itemSlowOrbitCountLabel = Label(items, "SlowOrbitCountLabel"),
			shop.itemInvincibleCountLabel = Label(items, "InvincibleCountLabel") };
		shop.itemDescription = Label(items, "ItemDescription");
		// OnWatchAdBtn picks the reward by the button's name and is given the button itself.
		shop.FreeItemTimeButton = WatchAdButton(shop, items, "WatchAdForPlusTime");
		shop.FreeItemTimeButtonLabel = Label(shop.FreeItemTimeButton, "WatchAdForPlusTimeLabel");
		shop.FreeItemSlowButton = WatchAdButton(shop, items, "WatchAdForSlowOrbit");
		shop.FreeItemSlowButtonLabel = Label(shop.FreeItemSlowButton, "WatchAdForSlowOrbitLabel");
		shop.itemListPanel = Add<UIPanel>(items, "ItemList");
		shop.listManager = shop.itemListPanel.gameObject.AddComponent<AdvenceListContent>();
		shop.listManager.itemPrefab = shopRow;
		shop.listManager.shopManager = shop;

		var effect = Obj("EffectPopup", pgo);
		effect.SetActive(false);
		effect.AddComponent<UIPanel>();
		p.effectPopupManager = effect.AddComponent<EffectPopupManager>();
		p.effectPopupManager.PopupGo = Obj("EffectPopupBody", effect);
		p.effectPopupManager.effectImage = Add<UISprite>(p.effectPopupManager.PopupGo, "EffectImage");

		var share = p.sharePopup = Popup<SharePopupManager>(pgo, "SharePopup", out body);
		Button(body, "ShareFacebook", On(share.OnShareFacebook));
		Button(body, "ShareTwitter", On(share.OnShareTwitter));
		Button(body, "ShareSMS", On(share.OnShareSMS));
		Button(body, "ShareMail", On(share.OnShareMail));
		Button(body, "ShareCloseButton", On(share.closePopup));

		var tutorial = p.tutorialPopup = Popup<TutorialPopupManager>(pgo, "TutorialPopup", out body);
		tutorial.scrollPanel = Add<UIPanel>(body, "TutorialScrollPanel");
		tutorial.cc = Add<UICenterOnChild>(tutorial.scrollPanel.gameObject, "TutorialGrid");
		tutorial.firstScreen = Obj("TutorialPage1", tutorial.cc.gameObject);
		Button(body, "TutorialCloseButton", On(tutorial.closePopup));

		var congrats = p.congratsPopup = Popup<CongratsPopupManager>(pgo, "CongratsPopup", out body);
		congrats.slowOrbit = Obj("CongratsSlowOrbit", body);
		congrats.plusTime = Obj("CongratsPlusTime", body);
		congrats.tweeners = new UITweener[0];
		congrats.ParticleCircle = Add<ParticleSystem>(body, "CongratsParticle");
		// Its own (private) closePopup also cancels the pending particle job.
		Button(body, "CongratsCloseButton", new EventDelegate(congrats, "closePopup"));

		var market = p.marketPopup = Popup<MarketPopupManager>(pgo, "MarketPopup", out body);
		Button(body, "MarketGoButton", On(market.GoToAppStore));
		Button(body, "MarketCloseButton", On(market.closePopup));

		// The reconnect popup: inactive, no script of this project opens it. It lives beside the
		// lobby: in the Login scene a login always moves on to this scene and would end it.
		var reconnect = Popup<ReconnectManager>(pgo, "ReconnectPopup", out body);
		reconnect.statusLabel = Label(body, "ReconnectStatusLabel");

		p.popups = new PopupManager[] { p.generalPopupManager, over, re, shop, share, tutorial, congrats, market };
	}

	/// <summary>A particle box: the sprite's size is the area the particles rain over.</summary>
	static ParticleBox Box(GameObject parent, string name)
	{
		var sprite = Add<UISprite>(parent, name);
		sprite.width = 1000;
		sprite.height = 600;
		var box = sprite.gameObject.AddComponent<ParticleBox>();
		box.Particles = new[] { boxParticle };
		return box;
	}

	static GameObject WatchAdButton(ItemShopManager shop, GameObject parent, string name)
	{
		var button = Button(parent, name, new EventDelegate(shop, "OnWatchAdBtn"));
		button.onClick[0].parameters[0].value = button.gameObject;
		return button.gameObject;
	}
}
