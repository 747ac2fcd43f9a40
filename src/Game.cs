/*
 * Runs one client of a two-player orbit-shooting match in Unity, from the lobby through
 * matchmaking, turns and game over. The private On* handlers take BSON messages and move shared
 * state held in the static GameManager and PeldaroNetwork. OnJoin parses the orbits and calls
 * InitGame, which builds the board and, once the game UI has faded in, asks the server to start.
 * startSequence then fills the opponent slot and opens the first turn. Each shot ends in
 * ShootResult, which runs ProcessMyResult or ProcessOppResult to apply items, hearts and coins,
 * refill the slot and send ChangeTurn or ChangeAITurn. Opponent actions that must land at a set
 * moment are queued in two sorted dictionaries, and Update handles one entry from each per frame.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Kernys.Bson;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Scene controller for both the lobby and the match. Start looks up its scene objects by name, so
/// the scene must contain every object it names.
/// </summary>
public class Game : Peldaro.MonoBehaviour
{
    /// <summary>
    /// Only index 0 is used, by InitSatellite, for every satellite.
    /// </summary>
    public GameObject[] Satellites;
    /// <summary>
    /// Indexed by GameUtils.GetItemPrefabIndex in ProcessAddItem.
    /// </summary>
    public GameObject[] Items;
    /// <summary>
    /// Three sizes chosen by orbit radius in InitOrbit, so at least three entries are needed.
    /// </summary>
    public GameObject[] Orbits;
    /// <summary>
    /// Update picks a random entry for lobby sparkles, while DestroySate and DestroyObstacle always
    /// use index 2, so at least three entries are needed.
    /// </summary>
    public GameObject[] SpotParticles;
    /// <summary>
    /// Indexed by the integer value of GameDistanceParticleType in AnimateDistanceParticle.
    /// </summary>
    public GameObject[] TextParticles;
    /// <summary>
    /// AddObstacle picks one of these at random for each obstacle.
    /// </summary>
    public GameObject[] Obstracles;
    public GameObject HeartGo;
    public GameObject GetCoinEffectGo;
    public GameObject SatelliteGuide;

    /// <summary>
    /// Indexed the same way as TextParticles, so both arrays must follow the
    /// GameDistanceParticleType order.
    /// </summary>
    public AudioClip[] TextParticleSounds;
    /// <summary>
    /// Only index 0 is used, by AddHalo.
    /// </summary>
    public GameObject[] SelectedHalos;

    private AudioSource SearchingSoundSource;
    private AudioSource BGMSource;
    private AudioSource _attackedSource;

    public AudioClip StartSound;
    public AudioClip ShootingSound;
    public AudioClip ShootSuccessSound;
    public AudioClip ShootFailureSound;
    public AudioClip GetItemAttackSound;
    public AudioClip GetItemPlusHeartSound;
    public AudioClip GetItemBombSound;
    public AudioClip UseItemSound;
    public AudioClip ItemPlusTimeSound;
    public AudioClip ItemSlowOrbitSound;
    public AudioClip ItemUnbeatableBallSound;
    public AudioClip ItemSpinUpSound;
    public AudioClip ItemSpeedUpSound;
    public AudioClip ItemFadeSound;
    public AudioClip ItemBlockSound;
    public AudioClip ItemSizeUpSound;
    public AudioClip ItemCrawlSound;

    public LobbyPopupManager popupManager;

    private UILabel _gameCoinLabel;
    private UILabel _rankLabel;
    private UILabel _wonCountLabel;
    private UILabel _coinCountLabel;
    private UILabel _myShootCountLabel;
    private UILabel _oppProfileNameLabel;
    private UILabel _lobbyStatusLabel;

    private GameObject _planetGo;
    private GameObject _menuPanelGo;
    private GameObject _topMenuPanelGo;
    private GameObject _gameUIPanelGo;
    private GameObject _gamePanelGo;
    private GameObject _gameCameraGo;
    private GameObject _myProfileGo;
    private GameObject _myProfileAlphaGo;
    private GameObject _oppProfileAlphaGo;
    private GameObject _itemPlusTimeGo;
    private GameObject _itemSlowOrbitGo;
    private GameObject _itemUnbeatableBallGo;
    private GameObject _myProfileBackgroundGo;
    private GameObject _oppProfileBackgroundGo;
    private GameObject _delayedJobChangeTurnGo;
    private GameObject _delayedJobGameOverGo;
    private GameObject _delayedJobStartTurnGo;
    private GameObject _delayedJobAttackedSoundGo;
    private GameObject _giveUpButtonGo;
    private GameObject _gameGetCoinEffectGo;
    private GameObject _soundButtonGo;
    private GameObject _myAttackEffectGo;
    private GameObject _oppAttackEffectGo;

    private UIButton _quickStartButton;

    private Camera _gameCamera;
    private GameCounter _gameCounter;
    private ChangeCameraColor _gameCameraColorChanger;
    private ZoomCamera _gameCameraZoomer;
    private AI _ai;
    private LobbyOrbit _lobbyOrbit;

    /// <summary>
    /// Time of the last lobby sparkle. Together with _particleInterval it makes Update spawn at
    /// most one sparkle per second outside a match.
    /// </summary>
    private float _particleAt = 0;
    private GameObject _particleCircleGo;

    private float _particleInterval = 1.0f;
    /// <summary>
    /// Messages keyed by orbit running time in seconds (USEITEM and DELOBJ). Each key holds a list,
    /// so messages with the same time keep their arrival order.
    /// </summary>
    private SortedDictionary<float, List<BSONObject>> _orbitBaseDelayedMessageDic;
    /// <summary>
    /// Messages keyed by Time.time. Only STARTTURN is acted on.
    /// </summary>
    private SortedDictionary<float, List<BSONObject>> _timeBaseDelayedMessageDic;
    /// <summary>
    /// Set when a guest signs in to Google Play and logs in again as that account. The next OnLogin
    /// then forces a disconnect, and OnDisconnected reconnects to the lobby and clears the flag.
    /// </summary>
    private bool _migration = false;
    /// <summary>
    /// Last opponent change-turn message that was not a timeout. DoneSyncOrbit and ShootResult read
    /// it after the orbits have been synced.
    /// </summary>
    private BSONObject _lastChangeTurnObj;
    /// <summary>
    /// Successful shots of this player in the current match. OnJoin resets it and it is shown on
    /// _myShootCountLabel.
    /// </summary>
    private int _myShootCount;

    /// <summary>
    /// Item hit during the current shot. GetItem refuses a second item while this is set.
    /// ProcessItem applies it and moves it to _lastTurnOrbitItemInfo, which is released on the
    /// following ProcessItem.
    /// </summary>
    private ItemInfo _thisTurnGetOrbitItemInfo;
    private ItemInfo _lastTurnOrbitItemInfo;
    /// <summary>
    /// Placeholder entries for purchased items applied this turn. ProcessItem releases them at the
    /// next turn change.
    /// </summary>
    private List<ItemInfo> _lastTurnPurchaseItemInfos = new List<ItemInfo>();
    /// <summary>
    /// True while orbits are stopped for an item effect. StartMyTurn restarts the orbits and clears
    /// it, and ProcessOppResult delays my turn by a second while it is set.
    /// </summary>
    private bool _stopOrbitForEffect = false;

    /// <summary>
    /// Orbit running time and orbit sync info captured when the shot starts. They are sent with
    /// ChangeTurn so the peer can replay the shot.
    /// </summary>
    private float _myShootTime;
    private BSONArray _myShootOrbitSyncInfo;
    /// <summary>
    /// My satellite from a failed shot. It stays on screen until StartTurn, at the opponent's turn,
    /// destroys it.
    /// </summary>
    private GameObject _crashedMySatellite = null;

    /// <summary>
    /// Whether the give-up button has slid out. The first press only shows it, and a second press
    /// asks for confirmation.
    /// </summary>
    private bool _showingGiveUpButton;

    /// <summary>
    /// Starting hearts for each side. The heart bar shows at most five.
    /// </summary>
    private int _initHeartCount = 3;
    /// <summary>
    /// These purchased-item counts are overwritten in InitGame with the owned count capped at two.
    /// </summary>
    private int _itemSlowOrbitCount = 2;
    private int _itemUnbeatableBallCount = 2;
    private int _itemPlusTimeCount = 2;

    /// <summary>
    /// Per-turn lock for each purchased item. A use sets it, and so does DisableItemButtons on the
    /// opponent's turn. EnableItemButtons clears it when my turn starts.
    /// </summary>
    private bool _itemPlusTimeUsedInThisTurn = false;
    private bool _itemSlowOrbitUsedInThisTurn = false;
    private bool _itemUnbeatableBallUsedInThisTurn = false;

    /// <summary>
    /// Caps rendering at 60 frames per second before any Start runs.
    /// </summary>
    void Awake()
    {
        Application.targetFrameRate = 60;
    }

    /// <summary>
    /// Starts the store and ads, caches scene objects, then builds the lobby. The lookups must come
    /// first because UpdateRankWinAndCoin, InitSound and InitLobby use the cached labels and
    /// objects. GameObject.Find returns null for a missing name, so the chained GetComponent calls
    /// throw if the scene lacks an object.
    /// </summary>
    void Start()
    {
        PeldaroStoreManager.initSoomla();

        if (Advertisement.isSupported) {
            Advertisement.allowPrecache = true;
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
        }

        Debug.Log("Time: " + GameUtils.Timestamp());

        _gameCoinLabel = GameObject.Find("GameCoinLabel").GetComponent<UILabel>();
        _rankLabel = GameObject.Find("RankLabel").GetComponent<UILabel>();
        _wonCountLabel = GameObject.Find("WonCountLabel").GetComponent<UILabel>();
        _coinCountLabel = GameObject.Find("CoinCountLabel").GetComponent<UILabel>();
        _lobbyStatusLabel = GameObject.Find("LobbyStatusLabel").GetComponent<UILabel>();

        _menuPanelGo = GameObject.Find("MenuPanel");
        _topMenuPanelGo = GameObject.Find("TopMenuPanel");
        _gameUIPanelGo = GameObject.Find("GameUIPanel");
        _gamePanelGo = GameObject.Find("GamePanel");
        _quickStartButton = GameObject.Find("QuickStartButton").GetComponent<UIButton>();

        _gameCameraGo = GameObject.Find("GameCamera");
        _gameCamera = _gameCameraGo.GetComponent<Camera>();
        _gameCameraColorChanger = _gameCameraGo.GetComponent<ChangeCameraColor>();
        _gameCameraZoomer = _gameCameraGo.GetComponent<ZoomCamera>();

        _myProfileGo = GameObject.Find("MyProfile");
        _myProfileAlphaGo = GameObject.Find("MyProfileAlpha");
        _oppProfileAlphaGo = GameObject.Find("OppProfileAlpha");
        _myShootCountLabel = GameObject.Find("MyShootCountLabel").GetComponent<UILabel>();
        _oppProfileNameLabel = GameObject.Find("OppProfileNameLabel").GetComponent<UILabel>();

        SearchingSoundSource = GameObject.Find("SearchingSound").GetComponent<AudioSource>();
        BGMSource = GameObject.Find("BGM").GetComponent<AudioSource>();
        _attackedSource = GameObject.Find("AttackedSound").GetComponent<AudioSource>();
        _particleCircleGo = GameObject.Find("ParticleCircle");
        _lobbyOrbit = GameObject.Find("LobbyOrbit").GetComponent<LobbyOrbit>();
        _itemPlusTimeGo = GameObject.Find("PItemPlusTime");
        _itemSlowOrbitGo = GameObject.Find("PItemSlowOrbit");
        _itemUnbeatableBallGo = GameObject.Find("PItemUnbeatableBall");
        _myProfileBackgroundGo = GameObject.Find("MyProfileBG");
        _oppProfileBackgroundGo = GameObject.Find("OppProfileBG");
        _ai = GameObject.Find("AI").GetComponent<AI>();

        UpdateRankWinAndCoin();

        // The queues are created here, and Update only reads them once the peer reaches
        // StartedGame.
        _particleAt = Time.time;
        _orbitBaseDelayedMessageDic = new SortedDictionary<float, List<BSONObject>>();
        _timeBaseDelayedMessageDic = new SortedDictionary<float, List<BSONObject>>();

        _myAttackEffectGo = GameObject.Find("MyAttackEffect");
        _oppAttackEffectGo = GameObject.Find("OppAttackEffect");
        _giveUpButtonGo = GameObject.Find("GiveUpButton");
        _gameCounter = GameObject.Find("GameCounter").GetComponent<GameCounter>();

        _gameGetCoinEffectGo = GameObject.Find("GetCoinEffect");

        // Empty objects used as hosts for delayed-job tweens, one per kind of delayed action, so
        // each delayed action has its own host.
        _delayedJobChangeTurnGo = new GameObject("DelayedJobChangeTurn");
        _delayedJobGameOverGo = new GameObject("DelayedJobChangeTurn");
        _delayedJobStartTurnGo = new GameObject("DelayedJobStartTurn");
        _delayedJobAttackedSoundGo = new GameObject("_delayedJobAttackedSoundGo");

        InitSound();
        InitLobby();

        // Guests skip sign-in at startup. They can still start it later through OnClickRank.
        if (!PeldaroNetwork.isGuest) {
            AuthenticateSocial();
        }
        GameObject.Find("VersionLabel").GetComponent<UILabel>().text = "v" + new TrackedBundleVersion().current.version;

        // Outside Production the build phase name is shown on screen.
        if (PeldaroSettings.Phase != PeldaroSettings.PeldaroPhase.Production){
            GameObject.Find("BuildPhaseLabel").GetComponent<UILabel>().text = PeldaroSettings.Phase.ToString();
        }

        // The tutorial popup is shown only until the "Yes" marker has been stored.
        var showed = PlayerPrefs.GetString("watchedTutorial");
        if (showed == string.Empty || showed != "Yes")
        {
            Debug.Log("showTutorial");
            popupManager.showTutorialPopup();
            PlayerPrefs.SetString("watchedTutorial", "Yes");
        }
    }

    /// <summary>
    /// Applies the saved sound preference. A missing value counts as on and is written back. Any
    /// value other than "off" leaves the volume at 1.
    /// </summary>
    void InitSound()
    {
        _soundButtonGo = GameObject.Find("SoundButton");
        var s = PlayerPrefs.GetString("Sound");
        if (string.IsNullOrEmpty(s)) {
            PlayerPrefs.SetString("Sound", "on");
            AudioListener.volume = 1;
        } else if (s == "off") {
            _soundButtonGo.GetComponent<UIButton>().normalSprite = "btn_sound_off";
            AudioListener.volume = 0;
        } else {
            AudioListener.volume = 1;
        }
    }

    /// <summary>
    /// Toggles sound. Any stored value other than "on", including a missing one, switches it on.
    /// </summary>
    public void OnClickSoundButton()
    {
        var s = PlayerPrefs.GetString("Sound");
        Debug.Log("Sound: " + s);
        if (s == "on") {
            PlayerPrefs.SetString("Sound", "off");
            _soundButtonGo.GetComponent<UIButton>().normalSprite = "btn_sound_off";
            AudioListener.volume = 0;
        } else {
            PlayerPrefs.SetString("Sound", "on");
            _soundButtonGo.GetComponent<UIButton>().normalSprite = "btn_sound_on";
            AudioListener.volume = 1;
        }
    }

    /// <summary>
    /// Makes Play Games the Social platform and signs in. On success a guest stores the Google id
    /// and name and logs in again as "G" plus the id, with _migration set so OnLogin moves the
    /// session over. socialLogined is set on every successful sign-in.
    /// </summary>
    void AuthenticateSocial()
    {
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        GooglePlayGames.PlayGamesPlatform.Activate();
        Social.localUser.Authenticate((bool success) =>
        {
            if (success) {
                if (PeldaroNetwork.isGuest) {
                    Debug.Log("GoogleName :" + Social.localUser.userName);
                    PlayerPrefs.SetString("GoogleID", Social.localUser.id);
                    PlayerPrefs.SetString("GoogleName", Social.localUser.userName);
                    _migration = true;
                    PeldaroNetwork.Login("G" + Social.localUser.id);
                }
                PeldaroNetwork.socialLogined = true;
            } else {
                Debug.Log("Failed to authenticate");
            }
        });
    }

    /// <summary>
    /// Reports the win count to the leaderboard from GameUtils.GetLeaderBoardId. The result is
    /// ignored.
    /// </summary>
    void UpdateScore()
    {
        Social.ReportScore(PeldaroNetwork.userWinCount, GameUtils.GetLeaderBoardId(), (bool success) =>
        {
            if (success) {
            }
        });
    }

    /// <summary>
    /// Without a social login this press only starts sign-in, so the user must press again to see
    /// the leaderboard.
    /// </summary>
    public void OnClickRank()
    {
        if (!PeldaroNetwork.socialLogined) {
            AuthenticateSocial();
        } else {
            GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(GameUtils.GetLeaderBoardId());
        }
    }

    /// <summary>
    /// Handles at most one queued message per frame, and only once the earliest key is strictly
    /// below the orbit running time. Example: two messages at 1.2 with the orbit clock at 1.25 are
    /// handled on two frames, and the key is removed after the second.
    /// </summary>
    void HandleOrbitBaseDelayedMessages()
    {
        if (_orbitBaseDelayedMessageDic.Count <= 0) {
            return;
        }
        var first = _orbitBaseDelayedMessageDic.First();
        if (first.Key < GameManager.GetOrbitRunningTime()) {
            var obj = first.Value[0];
            var cmd = (string)obj["cmd"];
            if (cmd == "USEITEM") {
                HandleUseItem(obj);
            } else if (cmd == "DELOBJ"){
                // A DELOBJ whose object is already gone is dropped without effect.
                var go = GameObject.Find((string)obj["objectName"]);
                if (go != null) {
                    HandleDelObject(go);
                }
            } else {
                // Unknown commands are logged and then removed like handled ones, so they cannot
                // block the queue.
                Debug.LogError("cmd: " + cmd);
            }

            first.Value.RemoveAt(0);
            if (first.Value.Count == 0) {
                _orbitBaseDelayedMessageDic.Remove(first.Key);
            }
        }
    }

    /// <summary>
    /// Same one-per-frame draining as the orbit queue, but against Time.time. Commands other than
    /// STARTTURN are removed silently.
    /// </summary>
    void HandleTimeBaseDelayedMessages()
    {
        if (_timeBaseDelayedMessageDic.Count <= 0) {
            return;
        }
        var first = _timeBaseDelayedMessageDic.First();
        if (first.Key < Time.time) {
            var obj = first.Value[0];
            var cmd = (string)obj["cmd"];
            if (cmd == "STARTTURN") {
                StartTurn();
            }

            first.Value.RemoveAt(0);
            if (first.Value.Count == 0) {
                _timeBaseDelayedMessageDic.Remove(first.Key);
            }
        }
    }

    void Update()
    {
		// During a match the delayed queues are drained. Otherwise lobby sparkles are spawned.
		switch (PeldaroNetwork.peldaroPeer.State) {
        case Peldaro.PeerState.StartedGame:
            HandleOrbitBaseDelayedMessages();
            HandleTimeBaseDelayedMessages();
            break;
        default:
            if (_particleAt + _particleInterval < Time.time) {
				GameUtils.GenSpotParticle(_menuPanelGo.transform, (GameObject)Instantiate(SpotParticles[UnityEngine.Random.Range(0, SpotParticles.Length)]), GameUtils.GetScreenUnit());
                _particleAt = Time.time;
            }
            break;
        }

        // Back key priority: close the top popup, cancel matchmaking, offer to quit from the
        // lobby, or start giving up during a match.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (popupManager.isPopupShown()) {
                popupManager.closeTopPopup(true);
            } else if (PeldaroNetwork.peldaroPeer.State == Peldaro.PeerState.QuickStarting) {
                OnClickQuickStartButton();
            } else if (PeldaroNetwork.peldaroPeer.State == Peldaro.PeerState.Logined) {
                popupManager.showTwoButtonPopup("Do you want to quit the game?", "Okay", "Cancel", new EventDelegate(ExitGame), null);
            } else if (PeldaroNetwork.peldaroPeer.State >= Peldaro.PeerState.StartedGame) {
                OnClickGiveUpButton();
            } else {
                Debug.LogWarning("Unhandled backward: " + PeldaroNetwork.peldaroPeer.State);
            }
        }
    }

    void ExitGame()
    {
        Debug.Log("exit");
        Application.Quit();
    }

    /// <summary>
    /// Only logs whether the connect request was issued. The outcome arrives later through
    /// OnConnected or OnDisconnected.
    /// </summary>
    void ConnectToLobbyServer()
    {
        if (PeldaroNetwork.ConnectToLobbyServer()) {
            Debug.Log("Connecting to game server...");
        } else {
            Debug.LogError("Connection failed");
        }
    }

    /// <summary>
    /// A lobby connection always logs in. A game server connection joins the match only while the
    /// state is StartingGame. An AI game passes the opponent name, PvP passes an empty name, and
    /// any other state goes back to the Login scene.
    /// </summary>
    void OnConnected(Peldaro.ServerConnection type)
    {
        Debug.Log("OnConnected: " + type);

        switch (type) {
        case Peldaro.ServerConnection.LobbyServer:
            // login game
            PeldaroNetwork.Login(null);
            break;
        case Peldaro.ServerConnection.GameServer:
            Debug.Log ("Game.OnConnected: GameServer");
            if (GameManager.gameState == GameState.StartingGame) {
                if (GameManager.gameType == GameType.AI){
                    PeldaroNetwork.Join(GameManager.gameType, GameManager.OppUserName);
                } else {
                    PeldaroNetwork.Join(GameManager.gameType,string.Empty);
                }
            } else {
                Debug.LogError("GameState: " + GameManager.gameState);
                MoveToLogin();
            }
            break;
        }
    }

    /// <summary>
    /// Disconnects are expected hops while Reconnecting is set. Otherwise the client reloads the
    /// Login scene.
    /// </summary>
    void OnDisconnected(Peldaro.ServerConnection type)
    {
        Debug.Log("OnDisconnected: " + type);
        if (PeldaroNetwork.Reconnecting) {
            switch (type) {
            case Peldaro.ServerConnection.LobbyServer:
                // A lobby drop after a guest migration reconnects to the lobby. A drop after
                // OnQuickStart, with the state at StartingGame, moves on to the game server.
                if (_migration) {
                    PeldaroNetwork.ConnectToLobbyServer();
                    _migration = false;
                } else if (GameManager.gameState == GameState.StartingGame) {
                    PeldaroNetwork.ConnectToGameServer();
                } else {
                    Debug.LogError("GameState: " + GameManager.gameState);
                    MoveToLogin();
                }
                break;
            case Peldaro.ServerConnection.GameServer:
                // A game server drop after the match, or from the lobby, such as after
                // OnJoinTimeout, returns to the lobby.
                if (GameManager.gameState == GameState.GameOver || GameManager.gameState == GameState.InLobby){
                    PeldaroNetwork.ConnectToLobbyServer();
                } else if (GameManager.gameState > GameState.StartingGame) {
                    DestroyAllByTag("Satellite");
                    DestroyAllByTag("Orbit"); 
                    Debug.LogError("Disconnected");
                    var gameOverObj = BuildGameOver();
                    var delegator = new EventDelegate(this,"PopupGameOver");
                    delegator.parameters[0].value = gameOverObj;
                    gameOverObj["penalty"] = true;
                    popupManager.showNoButtonPopup("The game is experiencing network problems.",2f, delegator);
                    PeldaroNetwork.ConnectToLobbyServer();
                } else {
                    Debug.LogError("GameState: " + GameManager.gameState);
                }
                break;
            }
        } else {
            MoveToLogin();
        }
    }

    /// <summary>
    /// Builds a game-over payload from the local profile with no winner (id 0), type DisconnectMe
    /// and no reward coins, for when the server cannot send one.
    /// </summary>
    private BSONObject BuildGameOver()
    {
        BSONObject gameOverObj = new BSONObject();
        gameOverObj["winnerId"] = 0;
        gameOverObj["type"] = (int)GameOverType.DisconnectMe;
        gameOverObj["rewardCoin"] = 0;
        BSONObject userObj = new BSONObject();
        userObj["id"] = PeldaroNetwork.userId;
        userObj["winMessage"] = PeldaroNetwork.winMessage;
        userObj["level"] = PeldaroNetwork.userLevel;
        userObj["winCount"] = PeldaroNetwork.userWinCount;
        userObj["loseCount"] = PeldaroNetwork.userLoseCount;
        userObj["coin"] = PeldaroNetwork.userCoin;
        gameOverObj["user"] = userObj;
        return gameOverObj;
    }

    /// <summary>
    /// Formats with thousands separators, for example 12345 becomes "12,345".
    /// </summary>
    void UpdateRankWinAndCoin()
    {
        _rankLabel.text = PeldaroNetwork.userRank.ToString("#,##0");
        _wonCountLabel.text = PeldaroNetwork.userWinCount.ToString("#,##0");
        _coinCountLabel.text = PeldaroNetwork.userCoin.ToString("#,##0");
    }

    /// <summary>
    /// Acts on two statuses only. Other statuses are only logged.
    /// </summary>
    private void OnError(BSONObject obj)
    {
        int status = (int)obj["status"];
        Debug.LogError("OnError: " + status);
        if (status == (int)Peldaro.CommandStatus.userNotLoggedIn) { // invalid peldaro id
            MoveToLogin();
        } else if (status == (int)Peldaro.CommandStatus.GameServerNotFound) {
            // Game-server-not-found only matters while searching. The lobby UI is reset only if
            // the cancel request could be sent.
            if (GameManager.gameState == GameState.SearchingGame) {
                popupManager.showNoButtonPopup("Game server is not available for a while.\n Try again later, please.",3f, null);
                if (PeldaroNetwork.CancelGame()) {
                    CancelSearchingOpponent();
                }
            } else {
                Debug.LogError("OnError GameStates:" + GameManager.gameState);
            }
        }
    }

    /// <summary>
    /// A migration login is thrown away by disconnecting, so the session reconnects under the
    /// Google account. A normal login copies the level, refreshes the labels and reports the score
    /// when socially signed in.
    /// </summary>
    private void OnLogin(BSONObject obj)
    {
        if (_migration) {
            PeldaroNetwork.Reconnecting = true;
            PeldaroNetwork.Disconnect();
        } else {
            var userInfo = (BSONObject)obj["user"];
            GameManager.CurrentLevel = (int)userInfo["level"];
            UpdateRankWinAndCoin();
            if (PeldaroNetwork.socialLogined) {
                UpdateScore();
            }
            // Logins made during a reconnect skip InitLobby. Reconnecting is cleared afterwards so
            // the next unplanned drop goes to the Login scene.
            if (!PeldaroNetwork.Reconnecting) {
                Debug.Log("OnLogin reconnection is false");
                InitLobby();
            }
            PeldaroNetwork.Reconnecting = false;
        }
    }

    /// <summary>
    /// Resets the GameManager state for a new match, syncs the clock and copies every orbit
    /// definition from the join message into GameManager before the board is built.
    /// </summary>
    private void OnJoin(BSONObject obj)
    {
        GameManager.Initialize();
        PeldaroNetwork.SyncTime();
        var gameInfo = (BSONObject)obj["gameInfo"];
        GameManager.CurrentOrbitCount = (int)gameInfo["orbitCount"];
        var playerIndex = (int)gameInfo["index"];
        GameManager.SateOrder = (int)gameInfo["sateOrder"];

        var orbits = (BSONArray) gameInfo["orbits"];
        for (var i=0;i<orbits.Count;i++) {
            var orbitInfo = (BSONObject)orbits[i];
            var orbit = new OrbitInfo();
            orbit.index = (int)orbitInfo["index"];
            orbit.radius = (long)orbitInfo["radius"];
            orbit.defaultSateCount = (int)orbitInfo["defaultSateCount"];
            orbit.maxSateCount = (int)orbitInfo["maxSateCount"];
            orbit.nextSateCount = (int)orbitInfo["nextSateCount"];
            orbit.fastTime = (long)orbitInfo["fastTime"];
            orbit.slowTime = (long)orbitInfo["slowTime"];
            orbit.changeInterval = (int)orbitInfo["changeInterval"];
            orbit.timeout = (int)orbitInfo["timeout"];
            orbit.isVisited = false;
            orbit.isDisabled = false;
            // A negative changeInterval means the message carries a list of random intervals
            // instead.
            if (orbit.changeInterval < 0) {
                BSONArray randomIntervals = (BSONArray)orbitInfo["randomIntervals"];
                orbit.randomIntervals = new int[randomIntervals.Count];
                for (var j=0;j<randomIntervals.Count;j++) {
                    orbit.randomIntervals[j] = (int)randomIntervals[j];
                }
            }
            orbit.clockwise = orbitInfo["clockwise"].boolValue;
            orbit.changeDirection = (int)orbitInfo["changeDirection"];
            // A negative changeDirection likewise means a list of random directions is provided.
            if (orbit.changeDirection < 0) {
                BSONArray randomDirections = (BSONArray)orbitInfo["randomDirections"];
                orbit.randomDirections = new int[randomDirections.Count];
                for (var j=0;j<randomDirections.Count;j++) {
                    orbit.randomDirections[j] = (int)randomDirections[j];
                }
            }
            GameManager.AddOrbitInfo(orbit);
        }
        int currentPlayerId = (int)obj["currentPlayerId"];
        _myShootCount = 0;

        // The starting player takes the south seat with the camera at y -24 unrotated. The other
        // player sits at y +24 with the camera turned 180 degrees, so each player sees their own
        // side at the bottom.
        if (currentPlayerId == PeldaroNetwork.PlayerId) {
            Debug.Log ("------------------------------MyTurn");
            GameManager.MyPositionSouth = true;
            _gameCameraGo.transform.rotation = Quaternion.Euler(new Vector3(0,0,0));
            _gameCameraGo.transform.localPosition = new Vector3(0,-24,0);
        } else {
            Debug.Log ("----------------------------OppTurn");
            GameManager.MyPositionSouth = false;
            _gameCameraGo.transform.rotation = Quaternion.Euler(new Vector3(0,0,180));
            _gameCameraGo.transform.localPosition = new Vector3(0,24,0);
        }
        _gameCounter.SetDirection(GameManager.MyPositionSouth);
        // The counter is first set from orbit 0's timeout.
        _gameCounter.SetTimeout(GameManager.GetOrbitInfo(0).timeout);
        var opponentInfo = (BSONObject)obj["opponent"];
        _myShootCountLabel.text = _myShootCount.ToString();
        _oppProfileNameLabel.text = (string)opponentInfo["name"];
        GameManager.OppUserName = (string)opponentInfo["name"];
        GameManager.OppUserId = (int)opponentInfo["userId"];

        // The player index is passed as InitGame's level, which only feeds the test label.
        InitGame(playerIndex, GameManager.CurrentOrbitCount);
    }

    void DestroyAllByTag(string tag)
    {
        foreach (GameObject go in GameObject.FindGameObjectsWithTag(tag)) {
            Destroy(go);
        }
    }

    /// <summary>
    /// Removes a board object by its tag. Satellites are unregistered from GameManager only while
    /// on an orbit. Objects with other tags are left alone.
    /// </summary>
    public void DestroyObjectOnGame(GameObject go)
    {
        if (go.CompareTag("Satellite")) {
            DestroySate(go, go.GetComponent<Satellite>().IsOnOrbit);
        } else if (go.CompareTag("Obstacle")) {
            DestroyObstacle(go);
        } else if (go.CompareTag("Item")) {
            DestroyItem(go);
        }
    }

    void CallbackDestroy(GameObject go)
    {
        Destroy(go);
    }

    /// <summary>
    /// Shows a sparkle at the satellite's spot in its parent's space, so the satellite must have a
    /// parent. Only on-orbit satellites are removed from GameManager.
    /// </summary>
    void DestroySate(GameObject sateGo, bool onOrbit)
    {
        if (sateGo != null) {
            GameUtils.GenSpotParticle(sateGo.transform.parent.transform, (GameObject)Instantiate(SpotParticles[2]), sateGo.transform.localPosition);
            Debug.Log ("-----------------------------------------------------------------" + sateGo.name);
            if (onOrbit) {
                Satellite sate = sateGo.GetComponent<Satellite>();
                GameManager.RemoveSate(sate);
            }
            Destroy(sateGo);
        }
    }

    /// <summary>
    /// Unregisters the obstacle by its index before destroying it.
    /// </summary>
    void DestroyObstacle(GameObject obstacleGo)
    {
        if (obstacleGo != null) {
            var obstacle = obstacleGo.GetComponent<Obstacle>();
            GameUtils.GenSpotParticle(obstacleGo.transform.parent.transform, (GameObject)Instantiate(SpotParticles[2]), obstacleGo.transform.localPosition);
            GameManager.RemoveObstacle(obstacle.Index);
            Destroy(obstacleGo);
        }
    }

    /// <summary>
    /// Removes the item from GameManager at once, without the pickup animation.
    /// </summary>
    void DestroyItem(GameObject itemGo)
    {
        if (itemGo != null) {
            var item = itemGo.GetComponent<Item>();
            GameManager.RemoveItem(item.OrbitIndex, item.Index);
            Destroy(itemGo);
        }
    }

    /// <summary>
    /// Pickup version: finds "Item" plus the index, raises its depth, scales it to 1.91 over 0.8
    /// seconds and destroys it in CallbackDestroy. A negative orbit index skips the GameManager
    /// removal, and a negative item index does nothing.
    /// </summary>
    void DestroyItem(int orbitIndex, int itemIndex)
    {
        if (itemIndex >= 0) {
            GameObject go = GameObject.Find("Item" + itemIndex);
            if (go) {
                var delegator = new EventDelegate(this, "CallbackDestroy");
                delegator.parameters[0].value = go;
                go.GetComponent<UISprite>().depth = (int)GameDepth.GetItem;
                PeldaroTweenManager.tweenScale(go, 0.8f, UITweener.Method.EaseInOut, new Vector3(1.91f,1.91f,1.91f), delegator);
                if (orbitIndex>=0)
                   GameManager.RemoveItem(orbitIndex, itemIndex);
            }
        }
    }

    public void DestroyFromCallback(GameObject obj)
    {
        Destroy(obj);
    }

    /// <summary>
    /// Builds one orbit object per orbit definition. Each is named "Center" plus its index, the
    /// name other methods use to find it.
    /// </summary>
    void InitOrbit(int orbitCount)
    {
        for (int i=0;i<orbitCount;i++) {
            var orbitInfo = GameManager.GetOrbitInfo(i);
            int idx = 2;
            // Prefab by radius: 250 picks index 0, 350 picks index 1, 450 picks index 2.
            if (orbitInfo.radius < 300) {
                idx = 0;
            }else if (orbitInfo.radius < 400) {
                idx = 1;
            }
            var center = (GameObject)Instantiate(Orbits[idx]);
            center.name = "Center" + i;
            center.tag = "Orbit";
            center.transform.parent = _gamePanelGo.transform;
            center.transform.localPosition = Vector3.zero;
            center.transform.localScale = Vector3.one;
            var orbit = center.GetComponent<PlanetOrbit>();
            orbit.Index = orbitInfo.index;
            orbit.Radius = orbitInfo.radius;
            orbit.FastTime = orbitInfo.fastTime;
            orbit.SlowTime = orbitInfo.slowTime;
            orbit.ChangeDirection = orbitInfo.changeDirection;
            orbit.RandomDirections = orbitInfo.randomDirections;
            orbit.ChangeInterval = orbitInfo.changeInterval;
            orbit.RandomIntervals = orbitInfo.randomIntervals;
            orbit.SetupSpeedAndDirection(GameManager.InitialOrbitFast, orbitInfo.clockwise);
            UISprite orbitSprite = center.GetComponent<UISprite>();
            // The sprite is sized to the diameter, for example radius 350 gives 700.
            orbitSprite.width = orbitSprite.height = (int)(orbitInfo.radius * 2);

            GameManager.AddOrbitGoAndPlanetOrbit(center, orbit);
        }
    }

    /// <summary>
    /// Restores the basic background, hides both attack banners and resets the counter.
    /// HandleReleaseItem calls this after every item release.
    /// </summary>
    void InitGameBackground()
    {
        _gameCameraColorChanger.ChangeColor(GameBackgroundType.Basic);
        PeldaroTweenManager.tweenAlpha(_myAttackEffectGo, 0.1f, 0, 0, null);
        PeldaroTweenManager.tweenAlpha(_oppAttackEffectGo, 0.1f, 0, 0, null);
        _gameCounter.Initialize();
    }

    /// <summary>
    /// Shared reset for entering the lobby and starting a match: both profile highlights off,
    /// give-up button state cleared and camera zoomed out.
    /// </summary>
    void InitCommon()
    {
        InitGameBackground();

        _myProfileAlphaGo.GetComponent<UIWidget>().alpha = 0;
        _myProfileBackgroundGo.GetComponent<UISprite>().color = GameUtils.GetProfileBGColor(false);
        _oppProfileAlphaGo.GetComponent<UIWidget>().alpha = 0;
        _oppProfileBackgroundGo.GetComponent<UISprite>().color = GameUtils.GetProfileBGColor(false);
        _showingGiveUpButton = false;
        _gameCameraZoomer.ZoomOut();
    }

    /// <summary>
    /// Returns the screen to the lobby. The give-up button is parked 234 units left of the profile,
    /// the same spot CloseGiveUpButton uses.
    /// </summary>
    public void InitLobby()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        InitCommon();
        CancelSearchingOpponent();
        _gameCounter.Stop();
        _attackedSource.Stop();
        BGMSource.Play();
        BGMSource.volume = 1.0f;

        GameManager.gameState = GameState.InLobby;
        GameManager.CurrentOrbitCount = 1;
        GameManager.OppUserName = string.Empty;
        PeldaroTweenManager.tweenPanelAlpha(_menuPanelGo, 0.2f, 1, null);
        PeldaroTweenManager.tweenPanelAlpha(_topMenuPanelGo, 0.2f, 1, null);
        PeldaroTweenManager.tweenPanelAlpha(_gamePanelGo, 0.2f, 0, null);
        PeldaroTweenManager.tweenPanelAlpha(_gameUIPanelGo, 0.2f, 0, null);
        var myProfileGoPos = _myProfileGo.transform.localPosition;
        var giveUpGoPos = _giveUpButtonGo.transform.localPosition;
        _giveUpButtonGo.transform.localPosition = new Vector3(myProfileGoPos.x - 234, giveUpGoPos.y, 0);
    }

    /// <summary>
    /// Sets the coin total without animation. InitGame uses it to zero the coins.
    /// </summary>
    void SetCoin(int coin)
    {
        GameManager.Coin = coin;
        _gameCoinLabel.text = GameManager.Coin.ToString("#,##0");
    }

    /// <summary>
    /// Coins for a successful shot. The base grows every two shots through integer division and is
    /// multiplied by the rating. Example: ShootCount 5 with Excellent gives (5 / 2 + 1) * 3 = 9.
    /// </summary>
    int CalcCoin(GameDistanceParticleType type)
    {
        int coinOffset = 1;
        switch (type) {
        case GameDistanceParticleType.Great:
            coinOffset = 2;
            break;
        case GameDistanceParticleType.Excellent:
            coinOffset = 3;
            break;
        case GameDistanceParticleType.Incredible:
            coinOffset = 4;
            break;
        default:
            coinOffset = 1;
            break;
        }
        // ShootCount counts shots by both players, since both result paths increment it.
        return ((GameManager.ShootCount / 2) + 1) * coinOffset;
    }

    /// <summary>
    /// Adds the coins at once, then animates the label from the old total to the new one.
    /// </summary>
    void IncreaseCoin(int getCoin)
    {
        NGUITools.PlaySound(ShootSuccessSound);
        GameManager.Coin += getCoin;
        StartCoroutine(GameUtils.IncreaseNumber(_gameCoinLabel, GameManager.Coin - getCoin, GameManager.Coin));
    }

    /// <summary>
    /// Places each orbit's neutral satellites evenly around it. Example: 6 satellites give
    /// 60-degree steps. Integer division makes 7 give 51. defaultSateCount must be positive,
    /// because 360 / 0 throws.
    /// </summary>
    void LoadInitialSates()
    {
        for (int i = 0; i < GameManager.CurrentOrbitCount;i++) {
            var orbitInfo = GameManager.GetOrbitInfo(i);
            var iv = 360 / orbitInfo.defaultSateCount;
            for (int j=0;j<orbitInfo.defaultSateCount;j++) {
                // init sate
                var neutralSateId = GameManager.GetNeutralSateId();
                var pos = GameUtils.GetPosition(iv * j, orbitInfo.radius);
                var sateGo = InitSatellite(i, neutralSateId, false, GameObject.Find("Center" + i).transform, pos);
                var sate = sateGo.GetComponent<Satellite>();
                sate.OnOrbit(true);
                // Only player 1 registers the neutral satellites with the network.
                if (PeldaroNetwork.PlayerId == 1) {
                    PeldaroNetwork.AddSate(sateGo.name, i, neutralSateId, pos);
                }
            }
        }
    }

    /// <summary>
    /// Records the item my shot or the opponent's shot hit. Only one item is taken per turn. The
    /// owner is this player or, for the opponent, the other of ids 1 and 2.
    /// </summary>
    public void GetItem(bool mine, Item item)
    {
        Debug.Log ("GetItem");

        if (_thisTurnGetOrbitItemInfo != null) {
            Debug.LogError("Cannot get more item.");
            return;
        } 

        var ownerPlayerId = mine ? PeldaroNetwork.PlayerId : (PeldaroNetwork.PlayerId == 1 ? 2 : 1);
        var itemInfo = new ItemInfo(item.Index, item.OrbitIndex, item.Type, ownerPlayerId);
        // Targets are picked now: EraseBalls takes 4 random satellites on the item's orbit, and
        // MakeObstacles reserves 3 points on the opponent's next orbit.
        switch (item.Type) {
        case GameItemTypes.EraseBalls: 
            itemInfo.Satellites = GameManager.GetRandomSateInfo(item.OrbitIndex, 4);
            break;
        case GameItemTypes.MakeObstacles: 
            itemInfo.Obstacles = GameManager.ReserveAvailableObstaclePoints(GameManager.GetNextOppOrbitIndex(0), 3);
            break;
        default:
            break;
        }

        _thisTurnGetOrbitItemInfo = itemInfo;
    }

    /// <summary>
    /// Spawns a server-announced item at its position on orbit "Center" plus its index and
    /// registers it with GameManager.
    /// </summary>
    private void ProcessAddItem(BSONObject obj)
    {
        var orbitIndex = (int)obj["orbitIndex"];
        var type = (GameItemTypes)(int)obj["itemType"];
        var itemIndex = (int)obj["itemIndex"];

        Debug.Log("-----------------------------ProcessAddItem orbitIndex = " + orbitIndex + ", itemType = " + type + ",itemIndex = " + itemIndex);

        var x = (double)obj["x"];
        var y = (double)obj["y"];
        var z = (double)obj["z"];
        var point = new Vector3((float)x,(float)y,(float)z);

        var prefabIndex = GameUtils.GetItemPrefabIndex(type);
        if (prefabIndex < 0) {
            Debug.LogWarning("Unsupported item, type = " + type);
        }

        var itemGo = (GameObject)Instantiate(Items[prefabIndex]);
        itemGo.transform.parent = GameObject.Find("Center" + orbitIndex).transform;
        itemGo.transform.localScale = Vector3.one;
        itemGo.transform.localPosition = point;
        itemGo.name = "Item" + itemIndex.ToString();
        UISprite spt = itemGo.GetComponent<UISprite>();
        spt.depth = (int)GameDepth.Item;
        Item item = itemGo.GetComponent<Item>();
        item.Index = itemIndex;
        item.Type = type;
        item.OrbitIndex = orbitIndex;

        GameManager.AddItem(orbitIndex, itemIndex,point);
    }

    /// <summary>
    /// Builds the board for a new match. Orbits are created before satellites because
    /// LoadInitialSates parents satellites to the "Center" objects.
    /// </summary>
    private void InitGame(int level, int orbitCount)
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (PeldaroSettings.Phase != PeldaroSettings.PeldaroPhase.Production)
            GameObject.Find("TestLevelLabel").GetComponent<UILabel>().text = "Level:" + level.ToString();
        else
            GameObject.Find("TestLevelLabel").GetComponent<UILabel>().text = string.Empty;
        

        InitCommon();
        BGMSource.Stop();
        CancelSearchingOpponent();
        CloseGiveUpButton();
        InitOrbit(orbitCount);
        SetCoin(0);
        LoadInitialSates();

        InitMyHeart(_initHeartCount);
        InitOppHeart(_initHeartCount);

        var maxItemCount = 2;
        // Each purchased item is capped at two per match. For example, 5 owned gives 2 and 1 owned
        // gives 1.
        _itemSlowOrbitCount = PeldaroNetwork.ItemSlowOrbitCount > maxItemCount ? maxItemCount : PeldaroNetwork.ItemSlowOrbitCount;
        _itemUnbeatableBallCount = PeldaroNetwork.ItemInvincibleCount > maxItemCount ? maxItemCount : PeldaroNetwork.ItemInvincibleCount;
        _itemPlusTimeCount = PeldaroNetwork.ItemPlusTimeCount > maxItemCount ? maxItemCount : PeldaroNetwork.ItemPlusTimeCount;

        _thisTurnGetOrbitItemInfo = null;
        _lastTurnOrbitItemInfo = null;

        // Fills my slot with GameManager.SateSlotSize satellites, each bound to an available
        // orbit.
        for (int j=0;j<GameManager.SateSlotSize;j++) {
            var orbitIndex = GameManager.GetAvailableOrbitIndex(true);
            var sateIndex = GameManager.GetSateId();
            var sateGo = InitSatellite(orbitIndex, sateIndex, true, _gamePanelGo.transform, Vector3.zero);
            GameManager.AddSateToMySlot(_gamePanelGo, sateGo, orbitIndex, sateIndex);
        }

        PeldaroTweenManager.tweenPanelAlpha(_menuPanelGo, 0.2f, 0, null);
        PeldaroTweenManager.tweenPanelAlpha(_topMenuPanelGo, 0.2f, 0, null);
        PeldaroTweenManager.tweenPanelAlpha(_gamePanelGo, 0.2f, 1, null);
        // The start request is sent only after the game UI has finished fading in, through
        // FinishInitGame.
        PeldaroTweenManager.tweenPanelAlpha(_gameUIPanelGo, 0.2f, 1, new EventDelegate(FinishInitGame));
    }

    /// <summary>
    /// Collects each current orbit's Euler rotation as doubles under "r.x", "r.y" and "r.z".
    /// </summary>
    BSONArray GetOrbits()
    {
        var orbits = new BSONArray();
        for (int i=0;i<GameManager.CurrentOrbitCount;i++) {
            GameObject orbitGo = GameManager.GetOrbitGo(i);
            var transform = orbitGo.transform;
            BSONObject orbit = new BSONObject();
            orbit["r.x"] = (double)transform.rotation.eulerAngles.x;
            orbit["r.y"] = (double)transform.rotation.eulerAngles.y;
            orbit["r.z"] = (double)transform.rotation.eulerAngles.z;
            orbits.Add(orbit);
        }
        return orbits;
    }

    void FinishInitGame()
    {
        PeldaroNetwork.StartGame(GameManager.GetMySateInfoOnSlot(), GameManager.GetMyTimeout());
    }

    /// <summary>
    /// Creates an off-orbit satellite coloured by owner and orbit radius. From and To both start at
    /// the spawn position, and the orbit's generated-satellite count is increased.
    /// </summary>
    GameObject InitSatellite(int orbitIndex, int sateIndex, bool mine, Transform parent, Vector3 pos)
    {
        var sate = (GameObject)Instantiate(Satellites[0]);
        var sateSpt = sate.GetComponent<UISprite>();
        var orbitInfo = GameManager.GetOrbitInfo(orbitIndex);
        sateSpt.color = GameUtils.GetSateColor(mine, orbitInfo.radius);
        sateSpt.depth = (int)GameDepth.Satelliste;
        Satellite satellite = sate.GetComponent<Satellite>();
        satellite.OrbitIndex = orbitIndex;
        satellite.SateIndex = sateIndex;
        satellite.Mine = mine;
        sate.name = "Satellite" + sateIndex;
        sate.transform.parent = parent;
        sate.transform.localPosition = pos;
        sate.transform.localScale = Vector3.one;
        satellite.To = sate.transform.localPosition;
        satellite.From = sate.transform.localPosition;
        GameManager.IncreaseGenSateCount(orbitIndex);
        return sate;
    }

    private void OnStartGame(BSONObject obj)
    {
        StartCoroutine(startSequence(obj));
    }

    /// <summary>
    /// Runs half a second after the start message. It refreshes the item buttons, fills the
    /// opponent slot, then opens the first turn and plays the start sound.
    /// </summary>
    IEnumerator startSequence(BSONObject obj)
    {
        UpdateItemButtons();
        yield return new WaitForSeconds(0.5f);

        for (int i=0;i<GameManager.SateSlotSize;i++) {
            int sateIndex; 
            int orbitIndex;

            // In PvP the opponent slot comes from the message. Against the AI it is generated
            // locally.
            if (GameManager.gameType == GameType.PvP) {
                BSONObject info = (BSONObject)((BSONArray)obj["oppSatellites"])[i];
                sateIndex = (int)info["sateIndex"];
                orbitIndex = (int)info["orbitIndex"];
            } else {
                sateIndex = GameManager.GetAISateIndex();
                orbitIndex = GameManager.GetAvailableOrbitIndex(true, true);
            }

            var sateGo = InitSatellite(orbitIndex, sateIndex, false, _gamePanelGo.transform, Vector3.zero);
            GameManager.AddSateToOppSlot(_gamePanelGo, sateGo,orbitIndex, sateIndex);
        }

        // The south player starts. It reports the orbit state, starts the orbits and takes the
        // turn.
        if (GameManager.MyPositionSouth) {
            PeldaroNetwork.StartTurn(GameManager.GetOrbitSyncInfo());
            GameManager.RunOrbits();
            SetMyTurn();
        } else {
            SetOppTurn();
            // In an AI game this client runs the orbits and drives the AI itself, starting it with
            // no message.
            if (GameManager.gameType == GameType.AI) {
                GameManager.RunOrbits();
                _ai.SetTurn(null);
            }
        }
        GameManager.UpdateOrbitColor(GameManager.GetBackgroundType());
        NGUITools.PlaySound(StartSound);
    }

    /// <summary>
    /// Adds a selection ring to the satellite in play, tinted halfway to black. A white satellite
    /// gets (0.5, 0.5, 0.5). ProcessMyResult removes rings by the Halo tag.
    /// </summary>
    void AddHalo(GameObject sate)
    {
        var halo = (GameObject)Instantiate(SelectedHalos[0]);
        halo.transform.parent = sate.transform;
        var weightColor = Color.Lerp(sate.GetComponent<UISprite>().color, Color.black, 0.5f);
        halo.GetComponent<UISprite>().color = weightColor;
        halo.transform.localPosition = Vector3.zero;
        halo.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Hands control to this player. It arms the first slot satellite, highlights my profile,
    /// starts the countdown for that satellite's orbit, unlocks the items and marks the satellite
    /// with a halo.
    /// </summary>
    void SetMyTurn()
    {
        GameManager.UpdateSateSlotAlpha(true);
        GameManager.gameState = GameState.MyTurn;
		GameManager.MyTurnForColor = true;
        var sateGo = GameManager.GetFirstMySateOnSlot();
        var sate = sateGo.GetComponent<Satellite>();
        sate.SetTrigger(true);

        PeldaroTweenManager.tweenAlpha(_myProfileAlphaGo, 0.2f, 0, 1, null);
        PeldaroTweenManager.tweenColor(_myProfileBackgroundGo, 0.2f, 0, _myProfileBackgroundGo.GetComponent<UISprite>().color, GameUtils.GetProfileBGColor(true), null);
		PeldaroTweenManager.tweenAlpha(_oppProfileAlphaGo, 0.2f, 0, 0.3f, null);
        PeldaroTweenManager.tweenColor(_oppProfileBackgroundGo, 0.2f, 0, _oppProfileBackgroundGo.GetComponent<UISprite>().color, GameUtils.GetProfileBGColor(false), null);

        var timeout = GameManager.GetTurnTimeout(sate.OrbitIndex);
        _gameCounter.StartCountDown(timeout);
        EnableItemButtons();

        GameManager.UpdateOrbitColor(GameManager.GetBackgroundType());
        AddHalo(sateGo);
    }

    /// <summary>
    /// Dims my profile, highlights the opponent and locks the purchased items.
    /// </summary>
    void SetOppTurn()
    {
        GameManager.UpdateSateSlotAlpha(false);
        GameManager.gameState = GameState.OppTurn;
		GameManager.MyTurnForColor = false;
        PeldaroTweenManager.tweenAlpha(_myProfileAlphaGo, 0.2f, 0, 0.3f, null);
        PeldaroTweenManager.tweenColor(_myProfileBackgroundGo, 0.2f, 0, _myProfileBackgroundGo.GetComponent<UISprite>().color, GameUtils.GetProfileBGColor(false), null);
		PeldaroTweenManager.tweenAlpha(_oppProfileAlphaGo, 0.2f, 0, 1, null);
        PeldaroTweenManager.tweenColor(_oppProfileBackgroundGo, 0.2f, 0, _oppProfileBackgroundGo.GetComponent<UISprite>().color, GameUtils.GetProfileBGColor(true), null);

        DisableItemButtons();
    }

    /// <summary>
    /// Locks items by marking them used for the turn. The counts are left unchanged.
    /// </summary>
    public void DisableItemButtons()
    {
        _itemPlusTimeUsedInThisTurn = true;
        _itemSlowOrbitUsedInThisTurn = true;
        _itemUnbeatableBallUsedInThisTurn = true;

        UpdateItemButtons();
    }

    void EnableItemButtons()
    {
        _itemPlusTimeUsedInThisTurn = false;
        _itemSlowOrbitUsedInThisTurn = false;
        _itemUnbeatableBallUsedInThisTurn = false;

        UpdateItemButtons();
    }

    /// <summary>
    /// Opponent turn starts are queued on Time.time after the delay in milliseconds, for example a
    /// delay of 300 runs 0.3 seconds later. The echo of my own turn start is ignored.
    /// </summary>
    private void OnStartTurn(BSONObject obj)
    {
        Debug.Log("OnStartTurn");

        var playerId = (int)obj["playerId"];
        if (playerId == PeldaroNetwork.PlayerId) {
            return;
        }
        var delay = (long)obj["delay"];
        InsertTimeBaseMessageDic(Time.time + (delay/1000f), obj);
    }

    /// <summary>
    /// Satellites reaching here are treated as on-orbit. Untagged objects are logged and destroyed.
    /// </summary>
    void HandleDelObject(GameObject go)
    {
        if (go.CompareTag("Satellite")) {
            DestroySate(go, true);
        } else if (go.CompareTag("Obstacle")) {
            DestroyObstacle(go);
        } else {
            Debug.LogError("Unexpected destroy objectName : " + go.name);
            Destroy(go);
        }
    }

    /// <summary>
    /// Begins the opponent's turn on this client: starts the orbits, times the countdown from the
    /// opponent's first slot satellite and removes my crashed satellite.
    /// </summary>
    private void StartTurn()
    {
        Debug.Log ("StartTurn");

        GameManager.RunOrbits();
        _gameCameraZoomer.ZoomOut();
        GameManager.UpdateOrbitColor(GameManager.GetBackgroundType());

        var sate = GameManager.GetFirstOppSateOnSlot().GetComponent<Satellite>();
        var timeout = GameManager.GetTurnTimeout(sate.OrbitIndex);
        _gameCounter.StartCountDown(timeout);

        if (_crashedMySatellite != null) {
            DestroySate(_crashedMySatellite, false);
        }
    }

    /// <summary>
    /// Handles change-turn messages in an AI game. A game-over payload ends the match at once.
    /// </summary>
    private void HandleChangeAITurn(BSONObject obj)
    {
        var playerId = (int)obj["playerId"];

        if (obj.ContainsKey("gameOverInfo")) {
            OnGameOver((BSONObject)obj["gameOverInfo"]);
            return;
        }

        // Player 1's shot decides the next orbit index.
        if (playerId == 1) {
            var sateInfo = (BSONObject)obj["sateInfo"];
            var orbitIndex = (int)sateInfo["orbitIndex"];
            GameManager.SetNextOrbitIndex(orbitIndex);
        }

        // gameState가 바뀌기전까지는 메시지를 보낼 수 없음.
        if (PeldaroNetwork.PlayerId == playerId) {
            // Only this client's own turn change is acted on, one second later, through
            // ChangeAITurn.
            var delegator = new EventDelegate(this,"ChangeAITurn");
            delegator.parameters[0].value = obj;
            PeldaroTweenManager.tweenDelayedJob(_delayedJobChangeTurnGo, 1.0f, delegator);
        }
    }

    /// <summary>
    /// Handles a PvP change-turn message. The playerId in it is the shooter's, so an echo of my own
    /// shot only checks for game over.
    /// </summary>
    private void HandleChangeTurn(BSONObject obj)
    {
        var timeout = obj["timeout"].boolValue;
        int playerId = (int)obj["playerId"];
        int orbitIndex = -1;
        int sateIndex = -1;

        if (obj.ContainsKey("sateInfo")) {
            var sateInfo = (BSONObject)obj["sateInfo"];
            orbitIndex = (int)sateInfo["orbitIndex"];
            sateIndex = (int)sateInfo["sateIndex"];
            // Player 1's shot decides the next orbit index.
            if (playerId == 1) {
                Debug.Log("SetNextOrbitIndex:" + orbitIndex);
                GameManager.SetNextOrbitIndex(orbitIndex);
            }
        }
        // playerId is sending player id but it is shooter's
        if (playerId == PeldaroNetwork.PlayerId) {
            if (obj.ContainsKey("gameOverInfo")) {
                OnGameOver((BSONObject)obj["gameOverInfo"]);
            }
            return;
        }

        BSONArray additionalSates = obj.ContainsKey("additionalSates") ? (BSONArray)obj["additionalSates"] : null;

        Debug.Log ("OnChangeTurn:" + playerId);

        // On a timeout the opponent never shot, so the result is applied at once as an Oops
        // failure at the reported position.
        if (timeout) {
            var arrivedPosition = new Vector3((float)(double)obj["p.x"], (float)(double)obj["p.y"], (float)(double)obj["p.z"]);
            BSONObject gameOverInfo = obj.ContainsKey("gameOverInfo") ? (BSONObject)obj["gameOverInfo"] : null;
            ProcessOppResult(false, orbitIndex, sateIndex, false, arrivedPosition, GameDistanceParticleType.Oops, additionalSates, gameOverInfo);
        } else {
            // Otherwise the message is kept, and the orbits are synced to the shooter's state.
            // DoneSyncOrbit continues once orbit 0 reports back.
            _lastChangeTurnObj = obj;
            GameManager.SyncOrbit((BSONArray)obj["syncInfo"]);
        }
    }

    /// <summary>
    /// New items are spawned before the turn is handled, so later lookups by "Item" plus the index
    /// find them. The "ai" key selects the AI path.
    /// </summary>
    private void OnChangeTurn(BSONObject obj)
    {
        if (obj.ContainsKey("addItemInfos")) {
            BSONArray addItemInfos = (BSONArray)obj["addItemInfos"];
            for (int i=0;i<addItemInfos.Count;i++) {
                ProcessAddItem((BSONObject)addItemInfos[i]);
            }
        }

        if (obj.ContainsKey("ai")) {
            HandleChangeAITurn(obj);
        } else {
            HandleChangeTurn(obj);
        }
    }

    /// <summary>
    /// Shows the rating text above the orbit of my first slot satellite and, for scoring ratings, a
    /// coin amount and burst. GetItem ratings are rejected.
    /// </summary>
    void AnimateDistanceParticle(GameDistanceParticleType type, int getCoin, bool sound)
    {
        if (type == GameDistanceParticleType.GetItem) {
            Debug.LogWarning("Invalid condition: " + type);
            return;
        }

        if (sound) {
            NGUITools.PlaySound(TextParticleSounds[(int)type]);
        }

        var sate = GameManager.GetFirstMySateOnSlot().GetComponent<Satellite>();
        // The circle sits at the panel position moved down by the orbit radius minus 120. Radius
        // 350 moves it down 230.
        var modifiedOrbitPosition = _gamePanelGo.transform.localPosition - new Vector3(0,GameManager.GetOrbitRadius(sate.OrbitIndex) -120,0);
        _particleCircleGo.transform.localPosition = modifiedOrbitPosition;

        var particleGo = (GameObject)Instantiate(TextParticles[(int)type]);
        particleGo.transform.parent = _particleCircleGo.transform;
        particleGo.transform.localPosition = Vector3.zero;
        particleGo.transform.localScale = Vector3.one;

        var delegator = new EventDelegate(this, "DestroyFromCallback");
        delegator.parameters[0].value = particleGo;
        PeldaroTweenManager.tweenScale(particleGo, 1.0f, 0, AnimationCurveType.ParticleText, new Vector3(0.2f,0.2f,0.2f), Vector3.one, delegator);

        // Bomb and Oops show text only, without coins or the burst.
        if (type == GameDistanceParticleType.Bomb) {
        } else if (type == GameDistanceParticleType.Oops) {
        } else {
            _particleCircleGo.GetComponent<ParticleSystem>().Play();
            var gainGo = (GameObject)Instantiate(GetCoinEffectGo);
            gainGo.GetComponentInChildren<UILabel>().text = getCoin.ToString("#,##0");
            gainGo.transform.parent = particleGo.transform;
            gainGo.transform.localScale = Vector3.one;
            gainGo.transform.localPosition = new Vector3(0,70,0);
        }
    }

    /// <summary>
    /// Delayed target of ProcessAdditionalSate. It places an opponent-coloured satellite directly
    /// on the orbit.
    /// </summary>
    void AddSate(int orbitIndex, int sateIndex, Vector3 point)
    {
        var sateGo = InitSatellite(orbitIndex, sateIndex, false, GameObject.Find("Center" + orbitIndex).transform, point);        
        sateGo.GetComponent<Satellite>().OnOrbit(true);
    }

    void printList(List<Vector3> points)
    {
        for (int i=0;i<points.Count;i++) {
            Debug.Log(i+":"+points[i]);
        }
    }

    /// <summary>
    /// Adds the listed satellites one by one. Orbits stop and _stopOrbitForEffect is set, so the
    /// next turn waits for the effect.
    /// </summary>
    void ProcessAdditionalSate(BSONArray additionalSates)
    {
        if (additionalSates.Count > 0) {
            _stopOrbitForEffect = true;
            GameManager.StopOrbits();
            for (int i=0;i<additionalSates.Count;i++) {
                var item = (BSONObject)additionalSates[i];
                GameObject delegatorGo = new GameObject("SateMaker" + i);
                EventDelegate delegator = new EventDelegate(this, "AddSate");
                var sateIndex = (int)item["sateIndex"];
                var orbitIndex = (int)item["orbitIndex"];
                var point = new Vector3((float)(double)item["p.x"],(float)(double)item["p.y"],(float)(double)item["p.z"]);
                // Positions are reserved at once, while the satellites appear at i * 0.2 seconds,
                // each on its own host object. Three entries appear at 0, 0.2 and 0.4 seconds.
                GameManager.ReserveObjectPosition(orbitIndex, "Satellite" + sateIndex, point);
                delegator.parameters[0].value = orbitIndex;
                delegator.parameters[1].value = sateIndex;
                delegator.parameters[2].value = point;
                PeldaroTweenManager.tweenDelayedJob(delegatorGo, i * 0.2f, delegator);

                GameManager.VisitOrbit(orbitIndex);
            }
        }
    }

    void ProcessDisableOrbit(int orbitIndex)
    {
    }

    /// <summary>
    /// Resolves my shot. It applies extra satellites and items, scores or loses a heart, refills my
    /// slot and hands the turn over, then sends the full result to the server.
    /// </summary>
    void ProcessMyResult(bool success, bool timeout, Vector3 arrivedPosition, GameDistanceParticleType type)
    {
        Debug.Log ("ProcessMyResult");

        DestroyAllByTag("Halo");
        var getCoin = CalcCoin(type);
        var oppOrbitIndex = GameManager.GetNextOppOrbitIndex(0);
        var sate = GameManager.GetFirstMySateOnSlot().GetComponent<Satellite>();
        var resultOrbitIndex = sate.OrbitIndex;
        var resultSateIndex = sate.SateIndex;
        // Extra satellites are reserved on the opponent's next orbit.
        var additionalSates = GameManager.ReserveAvailableAdditionalSatePoints(oppOrbitIndex);

        //for showing item processResults, myTurn true
        if (additionalSates != null) {
            ProcessAdditionalSate(additionalSates);
        }
        var itemObj = ProcessItem(true);

        // The rating sound is muted when an item was taken, because the item plays its own sound.
        AnimateDistanceParticle(type, getCoin, itemObj == null ? true : false);

        bool endGame = false;
        GameOverType gameOverType = GameOverType.None;
        if (success) {
            _myShootCount++;
            _myShootCountLabel.text = _myShootCount.ToString();
            IncreaseCoin(getCoin);
        } else {
            // A failed satellite is disarmed and kept for StartTurn. Losing the last heart ends
            // the game with Failure.
            _crashedMySatellite = GameManager.GetFirstMySateOnSlot();
            _crashedMySatellite.GetComponent<Satellite>().SetTrigger(false);
            if (!timeout) {
                _gameCameraZoomer.ZoomIn();
            }
            if (!DecreaseMyHeart()) {
                gameOverType = GameOverType.Failure;
                endGame = true;
            }
        }

        GameManager.StopOrbits();
        _gameCounter.Stop();

        BSONObject newSateMap = null;

        // When the game goes on, the slot shifts, a fresh satellite joins at the end and the
        // opponent's turn begins.
        if (!endGame) {
            GameManager.RemoveFirstMySateOnSlot();
            GameManager.ShiftMySatesOnSlot();

            int orbitIndex = GameManager.GetAvailableOrbitIndex(false);
            var sateIndex = GameManager.GetSateId();
            var sateGo = InitSatellite(orbitIndex, sateIndex, true, _gamePanelGo.transform, Vector3.zero);
            GameManager.AddSateToMySlot(_gamePanelGo, sateGo, orbitIndex, sateIndex);
            newSateMap = sateGo.GetComponent<Satellite>().ToMap();

            SetOppTurn();
            GameManager.ShootCount++;
        }

        // for visiting on the other turns.
        if (timeout) {
            _myShootTime = GameManager.GetOrbitRunningTime();
            _myShootOrbitSyncInfo = GameManager.GetOrbitSyncInfo();
        }

        var myOppTimeout = GameManager.GetOppTimeout();
        var destroyedObjects = GameManager.GetDestroyedObjects();

        if (GameManager.gameType == GameType.AI) {
            PeldaroNetwork.ChangeAITurn(GameManager.GetOrbitRunningTime(),
                true,
                arrivedPosition,
                resultOrbitIndex,
                resultSateIndex,
                success,
                newSateMap,
                itemObj,
                myOppTimeout,
                oppOrbitIndex,
                destroyedObjects,
                additionalSates,
                gameOverType
            );
        } else {
            PeldaroNetwork.ChangeTurn(_myShootTime,
                GameManager.GetOrbitRunningTime(), 
                _myShootOrbitSyncInfo, 
                arrivedPosition,
                resultOrbitIndex,
                resultSateIndex,
                success,
                timeout,
                GameManager.Coin,
                newSateMap,
                type,
                itemObj,
                myOppTimeout,
                oppOrbitIndex,
                destroyedObjects,
                additionalSates,
                gameOverType
            );
        }
        // Cleared after sending so the next message reports only objects destroyed in its own
        // turn.
        GameManager.ClearDestroyedObjects();

        GameManager.MyTurnForColor = false;
        GameManager.UpdateOrbitColor(GameManager.GetBackgroundType());
    }

    /// <summary>
    /// Delayed AI handoff: starts the opponent's turn locally and lets the AI play it with the
    /// message.
    /// </summary>
    void ChangeAITurn(BSONObject obj)
    {
        StartTurn();
        _ai.SetTurn(obj);
    }

    /// <summary>
    /// Runs at each turn change. It first releases last turn's purchased effects and orbit item,
    /// then applies the item taken this turn. It returns that item as BSON for the change-turn
    /// message, or null after resetting the counter when no item was taken.
    /// </summary>
    BSONObject ProcessItem(bool myTurn)
    {
        // release the item from the last turn.
        for (var i = _lastTurnPurchaseItemInfos.Count -1;i>=0;i--) {
            HandleReleaseItem(_lastTurnPurchaseItemInfos[i]);
            _lastTurnPurchaseItemInfos.RemoveAt(i);
        }
        if (_lastTurnOrbitItemInfo != null) {
            HandleReleaseItem(_lastTurnOrbitItemInfo);
            _lastTurnOrbitItemInfo = null;
        }

        if (_thisTurnGetOrbitItemInfo != null) {
            HandleGetItem(_thisTurnGetOrbitItemInfo,myTurn);
            _lastTurnOrbitItemInfo = _thisTurnGetOrbitItemInfo;
            _thisTurnGetOrbitItemInfo = null;
            return _lastTurnOrbitItemInfo.ToBSONObject();
        }
        _gameCounter.Initialize();
        return null;
    }

    /// <summary>
    /// Resolves the opponent's shot on this client: applies extra satellites and items, scores,
    /// takes an opponent heart on failure, refills their slot and starts my turn.
    /// </summary>
    void ProcessOppResult(bool success, int newOrbitIndex, int newSateIndex, bool delayed, Vector3 arrivedPosition, GameDistanceParticleType type, BSONArray additionalSates, BSONObject gameOverInfo)
    {
        bool endGame = false;
        GameObject oppShootSatellite = GameManager.GetFirstOppSateOnSlot();
        var oppShootSateScript = oppShootSatellite.GetComponent<Satellite>();
        var resultOrbitIndex = oppShootSateScript.OrbitIndex;
        var resultSateIndex = oppShootSateScript.SateIndex;

        // play opp's turn syncronousily. 
        if (delayed) {
            oppShootSatellite.transform.localPosition = arrivedPosition;
            oppShootSateScript.OnOrbit(false);
        }

        // for showing item processResults, myTurn false
        if (additionalSates != null) {
            ProcessAdditionalSate(additionalSates);
        }
        var itemObj = ProcessItem(false);

        if (success) {
            IncreaseCoin(CalcCoin(type));
        } else {
            if (!DecreaseOppHeart()) {
                endGame = true;
            }
            DestroySate(oppShootSatellite, false);
        }

        if (endGame) {
            GameManager.StopOrbits();
            // lastObj is for "gameOverInfo" variable
            if (GameManager.gameType == GameType.AI) {
                PeldaroNetwork.GameOver(GameOverType.AIFailure);
            } else {
                OnGameOver(gameOverInfo);
            }
            return;
        }

        GameManager.ShootCount++;
        GameManager.RemoveFirstOppSateOnSlot();
        GameManager.ShiftOppSatesOnSlot();

        var sateGo = InitSatellite(newOrbitIndex, newSateIndex, false, _gamePanelGo.transform, Vector3.zero);
        GameManager.AddSateToOppSlot(_gamePanelGo, sateGo, newOrbitIndex, newSateIndex);

        // If an effect stopped the orbits, my turn starts one second later so the effect can play
        // out.
        if (_stopOrbitForEffect) {
            GameManager.MyTurnForColor = true;
            GameManager.UpdateOrbitColor(GameManager.GetBackgroundType());
            PeldaroTweenManager.tweenDelayedJob(_delayedJobStartTurnGo, 1.0f, new EventDelegate(StartMyTurn));
        } else {
            StartMyTurn();
        }

        // In an AI game this client also sends the AI's turn result to the server.
        if (GameManager.gameType == GameType.AI) {
            var oppOrbitIndex = GameManager.GetNextMyOrbitIndex(0);
            var newSateMap = sateGo.GetComponent<Satellite>().ToMap();

            PeldaroNetwork.ChangeAITurn(GameManager.GetOrbitRunningTime(),
                false,
                arrivedPosition,
                resultOrbitIndex,
                resultSateIndex,
                success,
                newSateMap,
                itemObj : itemObj,
                myTimeout: GameManager.GetMyTimeout(),
                oppOrbitIndex: oppOrbitIndex,
                destroyedObjects : GameManager.GetDestroyedObjects(),
                additionalSates: additionalSates,
                gameOverType : endGame ? GameOverType.Failure : GameOverType.None);
            GameManager.ClearDestroyedObjects();
        }
    }

    /// <summary>
    /// Restarts effect-stopped orbits before arming my turn, then reports the orbit state for the
    /// new turn.
    /// </summary>
    void StartMyTurn()
    {
        if (_stopOrbitForEffect) {
            GameManager.RunOrbits();
            _stopOrbitForEffect = false;
        }

        SetMyTurn();
        PeldaroNetwork.StartTurn(GameManager.GetOrbitSyncInfo());
    }

    /// <summary>
    /// Applies only during the owner's own turn: my use while it is my turn, which spends one item,
    /// or the opponent's while it is theirs. It adds 20 to the counter and sets counter speed 1.
    /// </summary>
    bool ProcessPlusTime(int playerId)
    {
        bool applied = false;

        if (playerId == PeldaroNetwork.PlayerId) {
            if (GameManager.gameState == GameState.MyTurn) {
                applied = true;
                _itemPlusTimeCount--;
            } 
        } else if (GameManager.gameState == GameState.OppTurn) {
            applied = true;
        }

        if (applied) {
            NGUITools.PlaySound(ItemPlusTimeSound);
            _gameCounter.AddTime(20);
            _gameCounter.SpeedUpTime(1f);
        }

        return applied;
    }

    /// <summary>
    /// Same turn check as ProcessPlusTime. Orbit speed is halved until HandleReleaseItem restores
    /// factor 1.
    /// </summary>
    bool ProcessSlowOrbit(int playerId)
    {
        bool applied = false;
        if (playerId == PeldaroNetwork.PlayerId) {
            if (GameManager.gameState == GameState.MyTurn) {
                _itemSlowOrbitCount--;
                applied = true;
            } 
        } else if ( GameManager.gameState == GameState.OppTurn) {
            applied = true;
        }

        if (applied) {
            NGUITools.PlaySound(ItemSlowOrbitSound);
            GameManager.MultiplyOrbits(0.5f);
        }
        return applied;
    }

    /// <summary>
    /// Same turn check as ProcessPlusTime. It makes the shooter's first slot satellite unbeatable.
    /// </summary>
    bool ProcessUnbeatableBall(int playerId)
    {
        GameObject applySate = null;
        bool applied = false;

        if (playerId == PeldaroNetwork.PlayerId) {
            if (GameManager.gameState == GameState.MyTurn) {
                _itemUnbeatableBallCount--;
                applied = true;
                applySate = GameManager.GetFirstMySateOnSlot();
            }
        } else if (GameManager.gameState == GameState.OppTurn) {
            applied = true;
            applySate = GameManager.GetFirstOppSateOnSlot();
        }

        if (applied && applySate != null) {
            NGUITools.PlaySound(ItemUnbeatableBallSound);
            applySate.GetComponent<Satellite>().SetUnbeatable();
        }
        return applied;
    }

    /// <summary>
    /// Groups messages with equal times under one key so none is overwritten.
    /// </summary>
    void InsertOrbitBaseMessageDic(float at, BSONObject obj)
    {
        if (!_orbitBaseDelayedMessageDic.ContainsKey(at)) {
            _orbitBaseDelayedMessageDic[at] = new List<BSONObject>();
        }
        _orbitBaseDelayedMessageDic[at].Add(obj);
    }

    void InsertTimeBaseMessageDic(float at, BSONObject obj)
    {
        if (!_timeBaseDelayedMessageDic.ContainsKey(at)) {
            _timeBaseDelayedMessageDic[at] = new List<BSONObject>();
        }
        _timeBaseDelayedMessageDic[at].Add(obj);
    }

    /// <summary>
    /// Runs an item use at usedAt plus the delay converted from milliseconds: 12.5 plus 250 ms
    /// gives 12.75 on the orbit clock. If the orbit clock has already passed that point it is
    /// applied at once, otherwise it is queued.
    /// </summary>
    private void OnUseItem(BSONObject obj)
    {
        Debug.Log("OnUseItem");

        var usedAt = (float)(double)obj["usedAt"] + ((float)(double)obj["delay"]/ 1000f);
        var itemIndex = (int)obj["itemIndex"];
        if ( itemIndex> 0) {
            var item = GameObject.Find("Item" + itemIndex);
            if (item) {
                item.GetComponent<Item>().Used = true;
            }
        }
        
        if (GameManager.GetOrbitRunningTime() > usedAt) {
            Debug.LogWarning("improve handling delay!");
            HandleUseItem(obj);
        } else {
            InsertOrbitBaseMessageDic(usedAt, obj);
        }
    }

    /// <summary>
    /// Runs when the flying heart lands. It adds a heart up to the cap of five and always removes
    /// the flying copy.
    /// </summary>
    void CallbackPlusHeart(int playerId, GameObject heartGo)
    {
        if (playerId == PeldaroNetwork.PlayerId) {
            IncreaseMyHeart();
        } else {
            IncreaseOppHeart();
        }
        Destroy(heartGo);
    }

    /// <summary>
    /// Flies a heart from the item to the owner's next free heart slot.
    /// </summary>
    void ProcessPlusHeart(int playerId, Vector3 itemPosition)
    {
        bool myItem = playerId == PeldaroNetwork.PlayerId ? true : false;
        // For the north seat the y is mirrored, matching the camera's 180-degree turn in OnJoin.
        if (!GameManager.MyPositionSouth) {
            itemPosition = new Vector3(itemPosition.x, -itemPosition.y, itemPosition.z);
        }
        var heartGo = (GameObject)Instantiate(HeartGo);
        heartGo.transform.parent =_gameUIPanelGo.transform;
        heartGo.transform.localPosition = itemPosition;
        heartGo.transform.localScale = Vector3.one;
        Vector3 nextHeartPosition = myItem ? GetMyNextHeartPosition() : GetOppNextHeartPosition();
        var delegator = new EventDelegate(this, "CallbackPlusHeart");
        delegator.parameters[0].value = playerId;
        delegator.parameters[1].value = heartGo;
        PeldaroTweenManager.tweenPosition(heartGo, 1.0f, UITweener.Method.EaseInOut, nextHeartPosition, delegator);
    }

    /// <summary>
    /// Destroys the chosen satellites 0.2 seconds apart, starting at 0.2, so four satellites finish
    /// at 0.8 seconds. Each satellite hosts its own delayed job. Missing satellites are logged and
    /// skipped.
    /// </summary>
    void ProcessEraseBalls(int itemIndex, BSONArray satellites)
    {
        var delay = 0.2f;
        for (var i=0;i<satellites.Count;i++) {
            var sateJson = (BSONObject)satellites[i];
            GameObject sateGo = GameObject.Find((string)sateJson["sateName"]);
            if (sateGo) {
                var delegator = new EventDelegate(this, "DestroySate");
                delegator.parameters[0].value = sateGo;
                delegator.parameters[1].value = true;
                PeldaroTweenManager.tweenDelayedJob(sateGo, (i+1) * delay, delegator);
            } else {
                Debug.LogError("Satellite" + (string)sateJson["sateName"] + " is not found");
            }
        }
    }

    /// <summary>
    /// An attack item hits the other side. My item enlarges the opponent's next satellite to 1.3
    /// times, and shows the banner on my side.
    /// </summary>
    void ProcessSizeUpBall(int playerId)
    {
        GameObject applySate;
        if (playerId == PeldaroNetwork.PlayerId) {
            applySate = GameManager.GetFirstOppSateOnSlot();
            _myAttackEffectGo.GetComponent<UISprite>().spriteName = "item_attack_big";
            PeldaroTweenManager.tweenAlpha(_myAttackEffectGo, 0.2f, 0, 1, null);
        } else {
            applySate = GameManager.GetFirstMySateOnSlot();
            _oppAttackEffectGo.GetComponent<UISprite>().spriteName = "item_attack_big";
            PeldaroTweenManager.tweenAlpha(_oppAttackEffectGo, 0.2f, 0, 1, null);
        }
        applySate.GetComponent<Satellite>().SizeUp(new Vector3(1.3f,1.3f,1.3f));
    }

    /// <summary>
    /// An attack item hits the other side. The target's next satellite moves at 0.2 times its
    /// speed.
    /// </summary>
    void ProcessSpeedDownBall(int playerId)
    {
        GameObject applySate;
        if (playerId == PeldaroNetwork.PlayerId) {
            applySate = GameManager.GetFirstOppSateOnSlot();
            _myAttackEffectGo.GetComponent<UISprite>().spriteName = "item_attack_slow";
            PeldaroTweenManager.tweenAlpha(_myAttackEffectGo, 0.2f, 0, 1, null);
        } else {
            applySate = GameManager.GetFirstMySateOnSlot();
            _oppAttackEffectGo.GetComponent<UISprite>().spriteName = "item_attack_slow";
            PeldaroTweenManager.tweenAlpha(_oppAttackEffectGo, 0.2f, 0, 1, null);
        }
        applySate.GetComponent<Satellite>().SetSpeedMultiplier(0.2f);
    }

    /// <summary>
    /// Places one obstacle if GameManager accepts the name, orbit and point. The prefab is picked
    /// at random.
    /// </summary>
    void AddObstacle(BSONObject obstacleInfo)
    {
        var obstacleName = obstacleInfo["obstacleName"];
        var obstacleIndex = obstacleInfo["obstacleIndex"];
        var orbitIndex = obstacleInfo["orbitIndex"];
        var point = new Vector3((float)(double)obstacleInfo["p.x"], (float)(double)obstacleInfo["p.y"],(float)(double)obstacleInfo["p.z"]);
        if (GameManager.TryAddObstacle((string)obstacleName, (int)orbitIndex, point)) {
            int idx = UnityEngine.Random.Range(0, Obstracles.Length);
            var obstacleGo = (GameObject)Instantiate(Obstracles[idx]);
            obstacleGo.transform.parent = GameObject.Find("Center" + (string)orbitIndex).transform;
            obstacleGo.transform.localPosition = point;
            obstacleGo.transform.localScale = Vector3.one;
            obstacleGo.name = (string)obstacleName;
            var obstacle = obstacleGo.GetComponent<Obstacle>();
            obstacle.Index = (int)obstacleIndex;
            obstacle.OrbitIndex = (int)orbitIndex;
        }
    }

    /// <summary>
    /// Spawns the obstacles 0.05 seconds apart on separate host objects and shows the owner's
    /// attack banner.
    /// </summary>
    void ProcessMakeObstacles(int playerId, int orbitIndex, BSONArray obstacles)
    {
        Debug.Log("ProcessMakeObstacles:" + obstacles.Count);
        for (int i=0;i<obstacles.Count;i++) {
            var delegatorGo = new GameObject("ObstacleMaker" + i);
            var delegator = new EventDelegate(this, "AddObstacle");
            delegator.parameters[0].value = (BSONObject)obstacles[i];
            PeldaroTweenManager.tweenDelayedJob(delegatorGo, i*0.05f, delegator);
        }

        if (playerId == PeldaroNetwork.PlayerId) {
            _myAttackEffectGo.GetComponent<UISprite>().spriteName = "item_attack_obstacle";
            PeldaroTweenManager.tweenAlpha(_myAttackEffectGo, 0.2f, 0, 1, null);
        } else {
            _oppAttackEffectGo.GetComponent<UISprite>().spriteName = "item_attack_obstacle";
            PeldaroTweenManager.tweenAlpha(_oppAttackEffectGo, 0.2f, 0, 1, null);
        }
    }

    /// <summary>
    /// Runs the counter four times as fast until HandleReleaseItem releases it.
    /// </summary>
    void ProcessSpeedUpTime(int playerId)
    {
        _gameCounter.SpeedUpTime(4f);
        if (playerId == PeldaroNetwork.PlayerId) {
            _myAttackEffectGo.GetComponent<UISprite>().spriteName = "item_attack_time";
            PeldaroTweenManager.tweenAlpha(_myAttackEffectGo, 0.2f, 0, 1, null);
        } else {
            _oppAttackEffectGo.GetComponent<UISprite>().spriteName = "item_attack_time";
            PeldaroTweenManager.tweenAlpha(_oppAttackEffectGo, 0.2f, 0, 1, null);
        }
    }

    /// <summary>
    /// Doubles orbit speed until HandleReleaseItem resets the factor to 1.
    /// </summary>
    void ProcessSpeedUpOrbit(int playerId)
    {
        GameManager.MultiplyOrbits(2);
        if (playerId == PeldaroNetwork.PlayerId) {
            _myAttackEffectGo.GetComponent<UISprite>().spriteName = "item_attack_fast";
            PeldaroTweenManager.tweenAlpha(_myAttackEffectGo, 0.2f, 0, 1, null);
        } else {
            _oppAttackEffectGo.GetComponent<UISprite>().spriteName = "item_attack_fast";
            PeldaroTweenManager.tweenAlpha(_oppAttackEffectGo, 0.2f, 0, 1, null);
        }
    }

    /// <summary>
    /// Starts orbit blinking until HandleReleaseItem stops it.
    /// </summary>
    void ProcessBlinkBalls(int playerId)
    {
        GameManager.StartBlinkOrbits();
        if (playerId == PeldaroNetwork.PlayerId) {
            _myAttackEffectGo.GetComponent<UISprite>().spriteName = "item_attack_flash";
            PeldaroTweenManager.tweenAlpha(_myAttackEffectGo, 0.2f, 0, 1, null);
        } else {
            _oppAttackEffectGo.GetComponent<UISprite>().spriteName = "item_attack_flash";
            PeldaroTweenManager.tweenAlpha(_oppAttackEffectGo, 0.2f, 0, 1, null);
        }
    }

    /// <summary>
    /// Applies a taken orbit item. The item is reparented to the game panel, its collider is
    /// disabled and it is marked used, so it leaves its orbit and cannot be hit again.
    /// </summary>
    bool HandleGetItem(ItemInfo itemInfo, bool myTurn)
    {
        var stop = false;
        Debug.Log("-----------------------------HandleGetItem type = " + itemInfo.ItemType + ",index = " + itemInfo.ItemIndex);
        var itemGo = GameObject.Find("Item" + itemInfo.ItemIndex);
        itemGo.transform.parent = _gamePanelGo.transform;
        itemGo.GetComponent<CircleCollider2D>().enabled = false;
        Item item = itemGo.GetComponent<Item>();
        item.Used = true;
        switch (itemInfo.ItemType) {
        case GameItemTypes.PlusHeart:
            NGUITools.PlaySound(GetItemPlusHeartSound);
            ProcessPlusHeart(itemInfo.PlayerId, itemGo.transform.localPosition);
            break;
        case GameItemTypes.EraseBalls:
            NGUITools.PlaySound(GetItemBombSound);
            ProcessEraseBalls(itemInfo.ItemIndex, itemInfo.Satellites);
            break;
        case GameItemTypes.BlinkBalls:
            NGUITools.PlaySound(ItemFadeSound);
            ProcessBlinkBalls(itemInfo.PlayerId);
            break;
        case GameItemTypes.SpeedUpOrbits:
            NGUITools.PlaySound(ItemSpinUpSound);
            ProcessSpeedUpOrbit(itemInfo.PlayerId);
            break;
        case GameItemTypes.SpeedUpTime:
            NGUITools.PlaySound(ItemSpeedUpSound);
            ProcessSpeedUpTime(itemInfo.PlayerId);
            break;
        case GameItemTypes.SizeUpBall:
            NGUITools.PlaySound(ItemSizeUpSound);
            ProcessSizeUpBall(itemInfo.PlayerId);
            break;
        case GameItemTypes.SpeedDownBall:
            NGUITools.PlaySound(ItemCrawlSound);
            ProcessSpeedDownBall(itemInfo.PlayerId);
                break;
        case GameItemTypes.MakeObstacles:
            NGUITools.PlaySound(ItemBlockSound);
            ProcessMakeObstacles(itemInfo.PlayerId, itemInfo.OrbitIndex, itemInfo.Obstacles);
            break;
        default:
            break;
        }

        // Attack items stop the orbits, play the attacked sound after 1.5 seconds and show the
        // effect popup, background and counter banner. Other items only reset the counter.
        switch (itemInfo.ItemType) {
        case GameItemTypes.EraseBalls:
            break;
        case GameItemTypes.SpeedUpOrbits:
        case GameItemTypes.SpeedUpTime:
        case GameItemTypes.SizeUpBall:
        case GameItemTypes.BlinkBalls:
        case GameItemTypes.MakeObstacles:
        case GameItemTypes.SpeedDownBall:
            _stopOrbitForEffect = true;
            GameManager.StopOrbits();
            // 1.5f is just time until got into the attack effect script.
            PeldaroTweenManager.tweenDelayedJob(_delayedJobAttackedSoundGo, 1.5f, new EventDelegate(PlayAttackedSound));
            popupManager.showEffectPopup(itemInfo.ItemType);
            _gameCameraColorChanger.ChangeColor(GameBackgroundType.UseAttackItem);
            _gameCounter.ApplyEffect(GameCountDownType.Attacked, GameUtils.GetItemString(itemInfo.ItemType));
            break;
        default:
            _gameCounter.Initialize();
            break;
        }
        // Every taken item ends with the pickup animation and removal.
        DestroyItem(itemInfo.OrbitIndex, itemInfo.ItemIndex);
        return stop;
    }

    void PlayAttackedSound()
    {
        _attackedSource.Play();
    }

    /// <summary>
    /// Applies a purchased item. Only PlusTime, SlowOrbit and UnbeatableBall are handled.
    /// </summary>
    void HandleUseItem(BSONObject obj)
    {
        var type = (GameItemTypes)(int)obj["itemType"];
        var playerId = (int)obj["playerId"];
        bool applied = false;
        switch (type) {
        case GameItemTypes.PlusTime:
            applied = ProcessPlusTime(playerId);
            break;
        case GameItemTypes.SlowOrbit:
            applied = ProcessSlowOrbit(playerId);
            break;
        case GameItemTypes.UnbeatableBall:
            applied = ProcessUnbeatableBall(playerId);
            break;
        default:
            break;
        }
        if (applied) {
            // A placeholder with -1 ids is enough, because HandleReleaseItem reads only the type.
            _lastTurnPurchaseItemInfos.Add(new ItemInfo(-1, -1, type, -1));
            _gameCameraColorChanger.ChangeColor(GameBackgroundType.UseMyItem);
            _gameCounter.ApplyEffect(GameCountDownType.Normal, GameUtils.GetItemString(type));
            _attackedSource.Stop();
            UpdateItemButtons();
        }
    }

    /// <summary>
    /// Undoes a timed item effect at the turn change, then resets the background and stops the
    /// attacked sound. Types without a case only get that reset.
    /// </summary>
    void HandleReleaseItem(ItemInfo itemInfo)
    {
        Debug.Log("ProcessReleaseItem");
        switch (itemInfo.ItemType) {
        case GameItemTypes.BlinkBalls: //should wait until passing through the orbit
            GameManager.StopBlinkOrbits();
            break;
        case GameItemTypes.SpeedUpTime:
            _gameCounter.ReleaseSpeedUpTime();
            break;
        case GameItemTypes.MakeObstacles:
            DestroyAllByTag("Obstacle");
            GameManager.RemoveObstacles();
            break;
        case GameItemTypes.SpeedUpOrbits:
        case GameItemTypes.SlowOrbit:
            GameManager.MultiplyOrbits(1);
            break;
        default:
            break;
        }
        InitGameBackground();
        _attackedSource.Stop();
    }

    /// <summary>
    /// Schedules the peer's reported destructions. Objects already gone are skipped, past times are
    /// applied at once, and future ones are queued as DELOBJ.
    /// </summary>
    public void HandleDestroyedObjects(BSONArray destroyedObjects)
    {
        for (var i=0;i<destroyedObjects.Count;i++) {
            var destroyedObj = (BSONObject)destroyedObjects[i];
            var go = GameObject.Find((string)destroyedObj["objectName"]);
            if (go != null) {
                var destroyedTime = (float)(double)destroyedObj["destroyedTime"];
                if (GameManager.GetOrbitRunningTime() > destroyedTime) {
                    var diff = GameManager.GetOrbitRunningTime() - destroyedTime;
                    Debug.LogError("Unexpected | Orbits syncronized but orbit's running time is not properly. diff:" + diff);
                    HandleDelObject(go);
                } else {
                    destroyedObj["cmd"] = "DELOBJ";
                    InsertOrbitBaseMessageDic(destroyedTime, destroyedObj);
                }
            }
        }
    }

    /// <summary>
    /// Continues an opponent shot after the sync. Only orbit 0's report triggers the replay from
    /// the stored message.
    /// </summary>
    public void DoneSyncOrbit(int orbitIndex)
    {
        Debug.Log(Time.time + ":doneSyncOrbit: " + orbitIndex);
        if (orbitIndex == 0) {
            var p = new Vector3((float)(double)_lastChangeTurnObj["p.x"], (float)(double)_lastChangeTurnObj["p.y"], (float)(double)_lastChangeTurnObj["p.z"]);
            var success = _lastChangeTurnObj["success"].boolValue;
            HandleDestroyedObjects((BSONArray)_lastChangeTurnObj["destroyedObjects"]);
            ShootOppSate(p, success);
        }
    }

    /// <summary>
    /// Captures the orbit time and state before the shot so the peer can replay it.
    /// </summary>
    public void ShootMySate()
    {
        _myShootTime = GameManager.GetOrbitRunningTime();
        _myShootOrbitSyncInfo = GameManager.GetOrbitSyncInfo();
        Satellite sate =GameManager.GetFirstMySateOnSlot().GetComponent<Satellite>();
        sate.Shoot(Vector3.zero, true);
        NGUITools.PlaySound(ShootingSound);
    }

    /// <summary>
    /// Replays the opponent's shot toward the position and outcome the peer reported.
    /// </summary>
    public void ShootOppSate(Vector3 expectedPos, bool expectedResult)
    {
        Debug.Log("-------------------------------------------------ShootOppSate " + expectedPos);
        var sateGo = GameManager.GetFirstOppSateOnSlot();
        var sate = sateGo.GetComponent<Satellite>();
        sate.Shoot(expectedPos, expectedResult);
        NGUITools.PlaySound(ShootingSound);
    }


    /// <summary>
    /// Called when a shot resolves.
    /// </summary>
    public void ShootResult(bool success, bool timeout, bool me, Vector3 position, GameDistanceParticleType type)
    {
        if (me) { //my turn
            ProcessMyResult(success, timeout, position, type);
        } else { // opp's turn
            // Against the AI, the new satellite and extra satellites are generated locally.
            if (GameManager.gameType == GameType.AI) {
                var additionalSates = GameManager.ReserveAvailableAdditionalSatePoints(GameManager.GetNextMyOrbitIndex(0));
                ProcessOppResult(success, GameManager.GetAvailableOrbitIndex(false, true), GameManager.GetAISateIndex(), false, position, type, additionalSates, null);
            } else {
                // In PvP the stored message decides success, rating, item and new satellite. The
                // locally observed position is kept. A missing sateInfo leaves both indexes at -1.
                var delayedExpectedResult = _lastChangeTurnObj["success"].boolValue;
                var delayedOrbitIndex = -1;
                var delayedSateIndex = -1;
                if (_lastChangeTurnObj.ContainsKey("sateInfo")) {
                    var sateInfo = _lastChangeTurnObj["sateInfo"];
                    delayedOrbitIndex = (int)sateInfo["orbitIndex"];
                    delayedSateIndex = (int)sateInfo["sateIndex"];
                }
                GameDistanceParticleType delayedDistanceType = (GameDistanceParticleType)(int)_lastChangeTurnObj["distanceType"];
                if (_lastChangeTurnObj.ContainsKey("itemInfo")) {
                    Debug.Log("ShooResult has item");
                    //singleton only can have one item.
                    _thisTurnGetOrbitItemInfo = ItemInfo.FromBSONObject((BSONObject)_lastChangeTurnObj["itemInfo"]);
                }
                BSONArray additionalSates = null;
                if (_lastChangeTurnObj.ContainsKey("additionalSates")) {
                    additionalSates = (BSONArray)_lastChangeTurnObj["additionalSates"];
                }
                BSONObject gameOverInfo = _lastChangeTurnObj.ContainsKey("gameOverInfo") ? (BSONObject)_lastChangeTurnObj["gameOverInfo"] : null;
                ProcessOppResult(delayedExpectedResult, delayedOrbitIndex, delayedSateIndex, false, position, delayedDistanceType, additionalSates,gameOverInfo);
            }
        }
    }

    /// <summary>
    /// Sends a resignation. If it cannot be sent the client returns to the Login scene.
    /// </summary>
    void GiveUp()
    {
        if (PeldaroNetwork.GameOver(GameOverType.Resign)) {
            Debug.Log("Give up");
        } else {
            Debug.LogError("give up ..");
            MoveToLogin();
        }
    }

    public void OnClickRateThisApp()
    {
        popupManager.showMarketPopup();
    }

    /// <summary>
    /// The first press slides the button in beside my profile. The second asks for confirmation,
    /// and Cancel slides it back.
    /// </summary>
    public void OnClickGiveUpButton()
    {
        if (_showingGiveUpButton) {
            popupManager.showTwoButtonPopup("Do you really want to give up?", "Give Up", "Cancel", new EventDelegate(GiveUp), new EventDelegate(CloseGiveUpButton));
        } else {
            _showingGiveUpButton = true;
            var myProfileGoPos = _myProfileGo.transform.localPosition;
            var giveUpGoPos = _giveUpButtonGo.transform.localPosition;
            PeldaroTweenManager.tweenPosition(_giveUpButtonGo, 0.4f, UITweener.Method.EaseInOut, new Vector3(myProfileGoPos.x, giveUpGoPos.y, 0), null);
        }
    }

    /// <summary>
    /// Slides the give-up button back to 234 units left of my profile.
    /// </summary>
    void CloseGiveUpButton()
    {
        Debug.Log("CloseGiveUpButton");

        _showingGiveUpButton = false;
        var giveUpGoPos = _giveUpButtonGo.transform.localPosition; 
        var myProfileGoPos = _myProfileGo.transform.localPosition;
        PeldaroTweenManager.tweenPosition(_giveUpButtonGo, 0.4f, UITweener.Method.EaseInOut, new Vector3(myProfileGoPos.x - 234, giveUpGoPos.y, 0), null);
    }

    /// <summary>
    /// A single button starts matchmaking from the lobby, cancels an ongoing search, or returns to
    /// Login when disconnected.
    /// </summary>
    public void OnClickQuickStartButton()
    {
        switch (PeldaroNetwork.peldaroPeer.State) {
        case Peldaro.PeerState.Logined:
            if (GameManager.gameState == GameState.InLobby) {
                if (PeldaroNetwork.QuickStart()) {
                    SearchingOpponent();
                }
            }
            break;
        case Peldaro.PeerState.QuickStarting:
            if (PeldaroNetwork.CancelGame()){
                CancelSearchingOpponent();
            } 
            break;
        case Peldaro.PeerState.Disconnected:
            MoveToLogin();
            break;
        default:
            Debug.LogError("State: " + PeldaroNetwork.peldaroPeer.State);
            break;
        }
    }

    /// <summary>
    /// Switching to Shooting blocks a second shot until the result arrives.
    /// </summary>
    public void OnClickShoot()
    {
        if (_showingGiveUpButton) {
            CloseGiveUpButton();
        } 
        if (GameManager.gameState == GameState.MyTurn) {
            ShootMySate();
            GameManager.gameState = GameState.Shooting;
        }
    }

    /// <summary>
    /// Usable while unused this turn and at least one remains. This check is independent of whose
    /// turn it is, which UpdateItemButtons adds.
    /// </summary>
    public bool IsItemPlusTimeUsable()
    {
        return !_itemPlusTimeUsedInThisTurn && _itemPlusTimeCount > 0;
    }

    public bool IsItemSlowOrbitUsable()
    {
        return !_itemSlowOrbitUsedInThisTurn && _itemSlowOrbitCount > 0;
    }

    public bool IsItemUnbeatableBallUsable()
    {
        return !_itemUnbeatableBallUsedInThisTurn && _itemUnbeatableBallCount > 0;
    }

    /// <summary>
    /// Locks the item for this turn at once. The count drops only when the echoed use reaches
    /// ProcessPlusTime.
    /// </summary>
    public void OnClickItemPlusTime()
    {
        if (_showingGiveUpButton) {
            CloseGiveUpButton();
        }
        if (IsItemPlusTimeUsable()) {
            Debug.Log("OnclickItemPlusTime");
            _itemPlusTimeUsedInThisTurn = true;
            UpdateItemButtons();
            PeldaroNetwork.UseItem(-1, GameItemTypes.PlusTime, -1, new BSONArray(), PeldaroNetwork.PlayerId);
        }
    }

    /// <summary>
    /// Same flow for SlowOrbit. The count drops in ProcessSlowOrbit.
    /// </summary>
    public void OnClickItemSlowOrbit()
    {
        if (_showingGiveUpButton) {
            CloseGiveUpButton();
        }
        if (IsItemSlowOrbitUsable()) {
            Debug.Log("OnClickItemSlowOrbit");
            _itemSlowOrbitUsedInThisTurn = true;
            UpdateItemButtons();
            PeldaroNetwork.UseItem(-1, GameItemTypes.SlowOrbit, -1, new BSONArray(), PeldaroNetwork.PlayerId);
        }
    }

    /// <summary>
    /// Same flow for UnbeatableBall. The count drops in ProcessUnbeatableBall.
    /// </summary>
    public void OnClickItemUnbeatableBall()
    {
        if (_showingGiveUpButton) {
            CloseGiveUpButton();
        }
        if (IsItemUnbeatableBallUsable()) {
            Debug.Log("OnClickItemSlowOrbit");
            _itemUnbeatableBallUsedInThisTurn = true;
            UpdateItemButtons();
            //get -1 item index could be BAD idea.
            PeldaroNetwork.UseItem(-1, GameItemTypes.UnbeatableBall, -1, new BSONArray(), PeldaroNetwork.PlayerId);
        }
    }

    /// <summary>
    /// The matched opponent never joined. The lobby UI is reset, leaving the state InLobby, so the
    /// planned disconnect makes OnDisconnected reconnect to the lobby.
    /// </summary>
    private void OnJoinTimeout()
    {
        popupManager.showNoButtonPopup("The opponent is dropped.", 1.5f, null);
        if (PeldaroNetwork.ConnectedToGameServer) {
            CancelSearchingOpponent();
            PeldaroNetwork.Reconnecting = true;
            PeldaroNetwork.Disconnect();
        }
    }

    private void OnInviteTimeout()
    {
    }

    /// <summary>
    /// Enters matchmaking: speeds up the lobby orbit, pulses the status label, greys the play
    /// button, plays the search loop and halves the BGM.
    /// </summary>
    void SearchingOpponent()
    {
        _lobbyOrbit.SpeedUp();

        _lobbyStatusLabel.text = "Searching...";
        GameManager.gameState = GameState.SearchingGame;
        PeldaroTweenManager.tweenAlpha(_lobbyStatusLabel.gameObject, 0.5f, 0, UITweener.Style.Loop, UITweener.Method.EaseInOut, 0.1f, null);
        _quickStartButton.normalSprite = "btn_play_d";
        _quickStartButton.hoverSprite = "btn_play_d";
        _quickStartButton.pressedSprite = "btn_play_d";
        SearchingSoundSource.Play();
        BGMSource.volume = 0.5f;
    }

    /// <summary>
    /// Undoes SearchingOpponent and puts the state back to InLobby.
    /// </summary>
    void CancelSearchingOpponent()
    {
        _lobbyStatusLabel.text = string.Empty;
        _quickStartButton.normalSprite = "btn_play_n";
        _quickStartButton.hoverSprite = "btn_play_n";
        _quickStartButton.pressedSprite = "btn_play_p";

        _lobbyOrbit.SpeedDown();
        SearchingSoundSource.Stop();
        BGMSource.volume = 1.0f;
        GameManager.gameState = GameState.InLobby;
    }

    /// <summary>
    /// A match was found. It records AI or PvP, then leaves the lobby as a planned reconnect, so
    /// OnDisconnected moves on to the game server while the state is StartingGame.
    /// </summary>
    private void OnQuickStart(BSONObject obj)
    {
        var isAI = obj["ai"].boolValue;

        if (isAI) {
            GameManager.gameType = GameType.AI;
        } else {
            GameManager.gameType = GameType.PvP;
        }
        _lobbyOrbit.SpeedDown();
        GameManager.gameState = GameState.StartingGame;

        PeldaroNetwork.Disconnect();
        PeldaroNetwork.Reconnecting = true;
    }

    /// <summary>
    /// Each purchased item button is enabled only with a count above zero, on my turn and while
    /// unused this turn. Otherwise its label fades to 0.3. The count is always shown.
    /// </summary>
    void UpdateItemButtons()
    {
        var alpha = 0.3f;

        if (_itemPlusTimeCount > 0 && GameManager.IsMyTurn && !_itemPlusTimeUsedInThisTurn) {
            _itemPlusTimeGo.GetComponent<UIButton>().isEnabled = true;
            _itemPlusTimeGo.GetComponentInChildren<UILabel>().alpha = 1;
        } else {
            _itemPlusTimeGo.GetComponent<UIButton>().isEnabled = false;
            _itemPlusTimeGo.GetComponentInChildren<UILabel>().alpha = alpha;
        }
        _itemPlusTimeGo.GetComponentInChildren<UILabel>().text = _itemPlusTimeCount.ToString();

        if (_itemSlowOrbitCount > 0 && GameManager.IsMyTurn && !_itemSlowOrbitUsedInThisTurn) {
            _itemSlowOrbitGo.GetComponent<UIButton>().isEnabled = true;
            _itemSlowOrbitGo.GetComponentInChildren<UILabel>().alpha = 1;
        } else {
            _itemSlowOrbitGo.GetComponent<UIButton>().isEnabled = false;
            _itemSlowOrbitGo.GetComponentInChildren<UILabel>().alpha = alpha;
        }
        _itemSlowOrbitGo.GetComponentInChildren<UILabel>().text = _itemSlowOrbitCount.ToString();

        if (_itemUnbeatableBallCount > 0  && GameManager.IsMyTurn && !_itemUnbeatableBallUsedInThisTurn) {
            _itemUnbeatableBallGo.GetComponent<UIButton>().isEnabled = true;
            _itemUnbeatableBallGo.GetComponentInChildren<UILabel>().alpha = 1;
        } else {
            _itemUnbeatableBallGo.GetComponent<UIButton>().isEnabled = false;
            _itemUnbeatableBallGo.GetComponentInChildren<UILabel>().alpha = alpha;
        }
        _itemUnbeatableBallGo.GetComponentInChildren<UILabel>().text = _itemUnbeatableBallCount.ToString();
    }

    /// <summary>
    /// Lights the first MyHeartCount of the five icons MyHeart0 to MyHeart4. A count of 3 lights 0
    /// to 2.
    /// </summary>
    void UpdateMyHeart()
    {
        for (var i=0;i<5;i++) {
            if (i<GameManager.MyHeartCount)
                GameObject.Find("MyHeart" + i).GetComponent<UISprite>().spriteName = "icon_heart_on";
            else
                GameObject.Find("MyHeart" + i).GetComponent<UISprite>().spriteName = "icon_heart_off";
        }
    }

    void UpdateOppHeart()
    {
        for (var i=0;i<5;i++) {
            if (i<GameManager.OppHeartCount)
                GameObject.Find("OppHeart" + i).GetComponent<UISprite>().spriteName = "icon_heart_on";
            else
                GameObject.Find("OppHeart" + i).GetComponent<UISprite>().spriteName = "icon_heart_off";
        }
    }

    void InitMyHeart(int heartCount)
    {
        GameManager.MyHeartCount = heartCount;
        UpdateMyHeart();
    }

    void InitOppHeart(int heartCount)
    {
        GameManager.OppHeartCount = heartCount;
        UpdateOppHeart();
    }

    /// <summary>
    /// Hearts stop at five, the number of icons.
    /// </summary>
    void IncreaseMyHeart()
    {
        if (GameManager.MyHeartCount < 5) {
            GameManager.MyHeartCount++;
            UpdateMyHeart();
        }
    }

    /// <summary>
    /// The next free icon is the one at the current count, clamped to 4. Its position is converted
    /// into the game UI panel's local space, where the flying heart lives.
    /// </summary>
    Vector3 GetMyNextHeartPosition()
    {
        var heartIndex = GameManager.MyHeartCount;
        if (heartIndex>=5) {
            heartIndex = 4;
        }
        return _gameUIPanelGo.transform.InverseTransformPoint(GameObject.Find("MyHeart" + heartIndex).transform.position);
    }

    Vector3 GetOppNextHeartPosition()
    {
        var heartIndex = GameManager.OppHeartCount;
        if (heartIndex>=5) {
            heartIndex = 4;
        }
        return _gameUIPanelGo.transform.InverseTransformPoint(GameObject.Find("OppHeart" + heartIndex).transform.position);
    }

    void IncreaseOppHeart()
    {
        if (GameManager.OppHeartCount < 5) {
            GameManager.OppHeartCount++;
            UpdateOppHeart();
        }
    }

    /// <summary>
    /// Returns whether hearts remain. Going from 1 to 0 returns false, which ends the game. At zero
    /// nothing changes and no sound plays.
    /// </summary>
    bool DecreaseMyHeart()
    {
        if (GameManager.MyHeartCount > 0) {
            GameManager.MyHeartCount--;
            UpdateMyHeart();
            NGUITools.PlaySound(ShootFailureSound);
        }
        return GameManager.MyHeartCount > 0 ? true : false;
    }

    bool DecreaseOppHeart()
    {
        if (GameManager.OppHeartCount > 0) {
            GameManager.OppHeartCount--;
            UpdateOppHeart();
            NGUITools.PlaySound(ShootFailureSound);
        }
        return GameManager.OppHeartCount > 0 ? true : false;
    }

    /// <summary>
    /// Shows an invitation carrying a prepareKey unless the invitation is this user's own.
    /// </summary>
    void OnInvite(BSONObject obj)
    {
        if (obj.ContainsKey("prepareKey")) {
            var prepareKey = (string)obj["prepareKey"];
            var userName = (string)obj["userName"];
            var userId = (int)obj["userId"];
            Debug.Log("OnInvite:" + userId);
            if (userId != PeldaroNetwork.userId) {
                popupManager.showReceivedInvitation(prepareKey,userName,userId);
            }
        }
    }

    /// <summary>
    /// Shows the result popup and clears the board's satellites and orbits.
    /// </summary>
    void PopupGameOver(BSONObject obj)
    {
        popupManager.showGameOverPopup(obj);
        DestroyAllByTag("Satellite");
        DestroyAllByTag("Orbit");
    }

    /// <summary>
    /// Ends the match. Messages without a type are ignored. It stops the counter, sound and orbits
    /// and leaves the game server as a planned reconnect, so OnDisconnected returns to the lobby.
    /// </summary>
    void OnGameOver(BSONObject obj)
    {
        if (!obj.ContainsKey("type")) {
            return;
        }
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        GameManager.gameState = GameState.GameOver;
        var type = (GameOverType)(int)obj["type"];
        var winnerId = (int)obj["winnerId"];
        _gameCounter.Stop();
        _attackedSource.Stop();
        GameManager.StopOrbits();
        if (PeldaroNetwork.ConnectedToGameServer) {
            PeldaroNetwork.Disconnect();
        }
        PeldaroNetwork.Reconnecting = true;
        Debug.Log("-----winnerId: " + winnerId + ", myUserId: " + PeldaroNetwork.userId);
        var delegator = new EventDelegate(this,"PopupGameOver");
        delegator.parameters[0].value = obj;

        switch (type) {
        case GameOverType.Resign:
            if (winnerId == PeldaroNetwork.userId) {
                popupManager.showNoButtonPopup("Your opponent left the game.", 2f, delegator);
            }  else {
                obj["penalty"] = true;
                delegator.parameters[0].value = obj;
                PeldaroTweenManager.tweenDelayedJob(_delayedJobGameOverGo,1f, delegator);
            }
            break;
        case GameOverType.TimeOver:
        case GameOverType.Disconnect:
            popupManager.showNoButtonPopup("Your opponent left the game duto to network connection error.", 2f, delegator);
            break;
        case GameOverType.DisconnectMe:
            popupManager.showNoButtonPopup("The game is experiencing network problems.", 2f, delegator);
            break;
        default:
            PeldaroTweenManager.tweenDelayedJob(_delayedJobGameOverGo,1f, delegator);
            break;
        }
    }

    /// <summary>
    /// Loads the Login scene, discarding this scene's state.
    /// </summary>
    void MoveToLogin()
    {
        Debug.Log("MoveToLogin: " + PeldaroNetwork.Reconnecting);
        Application.LoadLevel("Login");
    }

    /// <summary>
    /// A failed reconnect also falls back to the Login scene.
    /// </summary>
    void OnReconnectFailure()
    {
        MoveToLogin();
    }
}
