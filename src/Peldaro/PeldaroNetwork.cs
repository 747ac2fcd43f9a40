// Own networking layer: PeldaroNetwork, the scripts' entry to the lobby and game servers; server
// messages are handed out on the main thread once a frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using Kernys.Bson;
using Peldaro;
using UnityEngine;

public static class PeldaroNetwork
{
	/// <summary>
	/// Set by Login from the master info.
	/// </summary>
	public static string LobbyServerIpAddress;
	public static int LobbyServerPort;

	/// <summary>
	/// The user: Login sets the key and name; the server's replies set the rest.
	/// </summary>
	public static string metaKey;
	public static string userName;
	public static string profileImageUrl;
	public static bool isGuest;
	public static bool socialLogined;
	public static int userId;
	public static int userLevel;
	public static int userWinCount;
	public static int userLoseCount;
	public static int userCoin;
	public static int userRank;
	public static string winMessage;
	public static int ItemSlowOrbitCount;
	public static int ItemPlusTimeCount;
	public static int ItemInvincibleCount;

	/// <summary>
	/// Set by the scripts around a disconnect they make on purpose.
	/// </summary>
	public static bool Reconnecting;

	/// <summary>
	/// 1 or 2 in the current game (the human is 1 against the computer).
	/// </summary>
	public static int PlayerId { get; private set; }

	public static readonly PeldaroPeer peldaroPeer = new PeldaroPeer();

	static string _gameServerIpAddress;
	static int _gameServerPort;
	static string _gameKey;
	static GameObject _dispatcherGo;
	static readonly Dictionary<string, string> _messageNames = new Dictionary<string, string>();

	static PeldaroNetwork()
	{
		foreach (var name in Enum.GetNames(typeof(PeldaroNetworkingMessage)))
			_messageNames[name.Substring(2).ToUpperInvariant()] = name;
	}

	public static bool ConnectedToLobbyServer { get { return IsOpen(ServerConnection.LobbyServer); } }

	public static bool ConnectedToGameServer { get { return IsOpen(ServerConnection.GameServer); } }

	static bool IsOpen(ServerConnection type)
	{
		var c = peldaroPeer.Current;
		return c != null && c.Type == type && c.IsOpen;
	}

	// ---- connections ----

	/// <summary>
	/// False while a lobby connect is under way (or no lobby address is known); any other
	/// connection is dropped silently.
	/// </summary>
	public static bool ConnectToLobbyServer()
	{
		if (peldaroPeer.State == PeerState.ConnectingToLobbyServer || string.IsNullOrEmpty(LobbyServerIpAddress)) return false;
		Connect(ServerConnection.LobbyServer, LobbyServerIpAddress, LobbyServerPort, PeerState.ConnectingToLobbyServer);
		return true;
	}

	/// <summary>
	/// Connects to the game server named by the last QUICKSTART or ACCEPT reply.
	/// </summary>
	public static void ConnectToGameServer()
	{
		if (_gameServerIpAddress == null) return;
		Connect(ServerConnection.GameServer, _gameServerIpAddress, _gameServerPort, PeerState.ConnectingToGameServer);
	}

	static void Connect(ServerConnection type, string host, int port, PeerState state)
	{
		if (!_dispatcherGo) {
			_dispatcherGo = new GameObject("PeldaroNetwork");
			UnityEngine.Object.DontDestroyOnLoad(_dispatcherGo);
			_dispatcherGo.AddComponent<PeldaroDispatcher>();
		}
		peldaroPeer.Connect(type, host, port);
		peldaroPeer.State = state;
	}

	/// <summary>
	/// Closes the current connection; OnDisconnected follows on the next frame.
	/// </summary>
	public static void Disconnect()
	{
		var c = peldaroPeer.Current;
		if (c == null) return;
		peldaroPeer.State = c.Type == ServerConnection.LobbyServer ? PeerState.DisconnectingFromLobbyServer : PeerState.DisconnectingFromGameServer;
		peldaroPeer.Current = null;
		c.Close(false);
	}

	// ---- requests ----

	static BSONObject Doc(string cmd)
	{
		var d = new BSONObject();
		d["cmd"] = cmd;
		return d;
	}

	static void Put(BSONObject d, string key, BSONValue value)
	{
		if (value != null) d[key] = value;
	}

	static void PutPosition(BSONObject d, Vector3 p)
	{
		d["p.x"] = (double)p.x;
		d["p.y"] = (double)p.y;
		d["p.z"] = (double)p.z;
	}

	static bool Send(BSONObject d)
	{
		var c = peldaroPeer.Current;
		return c != null && c.Send(d);
	}

	static bool SendIn(BSONObject d, PeerState required, PeerState next)
	{
		if (peldaroPeer.State != required || !Send(d)) return false;
		peldaroPeer.State = next;
		return true;
	}

	/// <summary>
	/// With socialMetaKey the account moves to that key (a guest signing in); later logins use it.
	/// </summary>
	public static void Login(string socialMetaKey = null)
	{
		var d = Doc("LOGIN");
		d["metaKey"] = metaKey ?? string.Empty;
		d["name"] = userName ?? string.Empty;
		if (socialMetaKey != null) {
			d["migrateTo"] = socialMetaKey;
			metaKey = socialMetaKey;
			isGuest = false;
		}
		if (Send(d)) peldaroPeer.State = PeerState.Logining;
	}

	public static bool QuickStart()
	{
		return SendIn(Doc("QUICKSTART"), PeerState.Logined, PeerState.QuickStarting);
	}

	public static bool CancelGame()
	{
		return SendIn(Doc("CANCELGAME"), PeerState.QuickStarting, PeerState.QuickStartCanceling);
	}

	public static void Invite(int userId)
	{
		var d = Doc("INVITE");
		d["userId"] = userId;
		SendIn(d, PeerState.Logined, PeerState.Inviting);
	}

	public static void Accept(string prepareKey, bool accept)
	{
		var d = Doc("ACCEPT");
		d["prepareKey"] = prepareKey;
		d["accept"] = accept;
		SendIn(d, PeerState.Invited, PeerState.Accepting);
	}

	public static void CancelInvite(string prepareKey)
	{
		var d = Doc("CANCELINVITE");
		d["prepareKey"] = prepareKey;
		SendIn(d, PeerState.Inviting, PeerState.InviteCanceling);
	}

	public static void BuyItem(string productId, string receipt, string orderId)
	{
		var d = Doc("BUYITEM");
		d["productId"] = productId;
		d["receipt"] = receipt;
		d["orderId"] = orderId;
		Send(d);
	}

	public static void WatchAd(GameItemCode code)
	{
		var d = Doc("WATCHAD");
		d["itemCode"] = ((int)code).ToString();
		Send(d);
	}

	public static void Join(GameType type, string oppName)
	{
		var d = Doc("JOIN");
		d["oppName"] = oppName ?? string.Empty;
		d["gameKey"] = _gameKey ?? string.Empty;
		d["metaKey"] = metaKey ?? string.Empty;
		SendIn(d, PeerState.ConnectedToGameServer, PeerState.JoiningGame);
	}

	/// <summary>
	/// Asks the server for a clock round trip; it uses the round trip for the delays of relayed
	/// turns and items.
	/// </summary>
	public static void SyncTime()
	{
		Send(Doc("SYNCTIME"));
	}

	public static void StartGame(BSONArray satellites, int timeout)
	{
		var d = Doc("STARTGAME");
		d["satellites"] = satellites;
		Send(d);
	}

	public static void StartTurn(BSONArray syncInfo)
	{
		Send(Doc("STARTTURN"));
	}

	public static void ChangeTurn(float shootTime, float runningTime, BSONArray syncInfo, Vector3 position,
		int orbitIndex, int sateIndex, bool success, bool timeout, int coin, BSONObject sateInfo,
		GameDistanceParticleType distanceType, BSONObject itemInfo, int oppTimeout, int oppOrbitIndex,
		BSONArray destroyedObjects, BSONArray additionalSates, GameOverType gameOverType)
	{
		var d = Doc("CHANGETURN");
		d["playerId"] = PlayerId;
		d["runningTime"] = (double)runningTime;
		Put(d, "syncInfo", syncInfo);
		PutPosition(d, position);
		d["orbitIndex"] = orbitIndex;
		d["sateIndex"] = sateIndex;
		d["success"] = success;
		d["timeout"] = timeout;
		d["coin"] = coin;
		Put(d, "sateInfo", sateInfo);
		d["distanceType"] = (int)distanceType;
		Put(d, "itemInfo", itemInfo);
		d["destroyedObjects"] = destroyedObjects ?? new BSONArray();
		Put(d, "additionalSates", additionalSates);
		d["gameOverType"] = (int)gameOverType;
		Send(d);
	}

	/// <summary>
	/// A turn of a game against the computer; myTurn: the shooter is this player, else the computer.
	/// The server answers with the shooter, the satellite and item and the game over only.
	/// </summary>
	public static void ChangeAITurn(float runningTime, bool myTurn, Vector3 position, int orbitIndex, int sateIndex,
		bool success, BSONObject sateInfo, BSONObject itemObj, int myTimeout, int oppOrbitIndex,
		BSONArray destroyedObjects, BSONArray additionalSates, GameOverType gameOverType)
	{
		var d = Doc("CHANGETURN");
		d["ai"] = true;
		d["playerId"] = myTurn ? PlayerId : 3 - PlayerId;
		d["coin"] = GameManager.Coin;
		Put(d, "sateInfo", sateInfo);
		Put(d, "itemInfo", itemObj);
		d["gameOverType"] = (int)gameOverType;
		Send(d);
	}

	/// <summary>
	/// usedAt is the orbits' running time now; the server relays the item to both sides with a delay.
	/// </summary>
	public static void UseItem(int itemIndex, GameItemTypes itemType, int orbitIndex, BSONArray satellites, int playerId)
	{
		var d = Doc("USEITEM");
		d["itemIndex"] = itemIndex;
		d["itemType"] = (int)itemType;
		d["orbitIndex"] = orbitIndex;
		d["satellites"] = satellites ?? new BSONArray();
		d["playerId"] = playerId;
		d["usedAt"] = (double)GameManager.GetOrbitRunningTime();
		Send(d);
	}

	public static void AddSate(string name, int orbitIndex, int sateIndex, Vector3 position)
	{
		var d = Doc("ADDSATE");
		d["orbitIndex"] = orbitIndex;
		PutPosition(d, position);
		Send(d);
	}

	/// <summary>
	/// Goes out only in a joined or started game.
	/// </summary>
	public static bool GameOver(GameOverType type)
	{
		var state = peldaroPeer.State;
		if ((state != PeerState.JoinedGame && state != PeerState.StartedGame)) return false;
		var d = Doc("GAMEOVER");
		d["type"] = (int)type;
		if (!Send(d)) return false;
		peldaroPeer.State = PeerState.FinishingGame;
		return true;
	}

	// ---- dispatch (main thread, once a frame, from PeldaroDispatcher) ----

	internal static void Dispatch()
	{
		for (int n = peldaroPeer.Events.Count; n > 0; n--) {
			PeerEvent e;
			if (!peldaroPeer.Events.TryDequeue(out e)) return;
			var c = e.Connection;
			if (e.Kind == PeerEventKind.Closed) {
				if (c.Reported) continue;
				c.Reported = true;
				if (peldaroPeer.Current == c || peldaroPeer.Current == null) {
					peldaroPeer.Current = null;
					peldaroPeer.State = PeerState.Disconnected;
				}
				HandOut(PeldaroNetworkingMessage.OnDisconnected.ToString(), c.Type, null);
				continue;
			}
			if (c != peldaroPeer.Current) continue;   // from a connection dropped since
			switch (e.Kind) {
			case PeerEventKind.Connected:
				c.IsOpen = true;
				peldaroPeer.State = c.Type == ServerConnection.LobbyServer ? PeerState.ConnectedToLobbyServer : PeerState.ConnectedToGameServer;
				HandOut(PeldaroNetworkingMessage.OnConnected.ToString(), c.Type, null);
				break;
			case PeerEventKind.ConnectFailed:
				peldaroPeer.Current = null;
				peldaroPeer.State = PeerState.Disconnected;
				HandOut(PeldaroNetworkingMessage.OnReconnectFailure.ToString(), c.Type, null);
				break;
			case PeerEventKind.Message:
				Receive(c, e.Document);
				break;
			}
		}
	}

	// Updates the user's figures, PlayerId and the state, then hands the document out as "On" + cmd.
	static void Receive(Connection c, BSONObject doc)
	{
		string cmd = (string)doc["cmd"];
		if (doc.ContainsKey("user")) TakeUser((BSONObject)doc["user"]);
		if (doc.ContainsKey("gameOverInfo")) TakeUser((BSONObject)doc["gameOverInfo"]["user"]);
		var state = peldaroPeer.State;
		bool inInvitation = state == PeerState.Inviting || state == PeerState.Invited || state == PeerState.InviteCanceling || state == PeerState.Accepting;
		bool declined = false;
		switch (cmd) {
		case "SYNCTIME":
			var ack = Doc("SYNCTIMEACK");
			ack["serverTime"] = doc["serverTime"];
			Send(ack);
			return;
		case "LOGIN":
			peldaroPeer.State = PeerState.Logined;
			break;
		case "QUICKSTART":
			TakeGameServer(doc);
			break;
		case "CANCELGAME":
			if (state == PeerState.QuickStartCanceling) peldaroPeer.State = PeerState.Logined;
			break;
		case "JOIN":
			PlayerId = (int)doc["playerId"];
			peldaroPeer.State = PeerState.JoinedGame;
			break;
		case "STARTGAME":
			peldaroPeer.State = PeerState.StartedGame;
			break;
		case "GAMEOVER":
			peldaroPeer.State = PeerState.FinishedGame;
			break;
		case "USEITEM":
			if ((int)doc["playerId"] == PlayerId && (int)doc["itemIndex"] < 0) TakeOwnedItem((GameItemTypes)(int)doc["itemType"]);
			break;
		case "INVITE":
			if ((int)doc["userId"] != userId && state == PeerState.Logined) peldaroPeer.State = PeerState.Invited;
			break;
		case "ACCEPT":
			if (doc["accept"].boolValue) TakeGameServer(doc);
			else declined = inInvitation;
			break;
		case "CANCELINVITE":
		case "INVITETIMEOUT":
			if (inInvitation) peldaroPeer.State = PeerState.Logined;
			break;
		}
		string name;
		if (_messageNames.TryGetValue(cmd, out name)) HandOut(name, c.Type, doc);
		// A declined invitation is handed out while still inviting, so the popup can tell it from a
		// late answer.
		if (declined) peldaroPeer.State = PeerState.Logined;
	}

	static void TakeUser(BSONObject user)
	{
		userId = (int)user["id"];
		userName = (string)user["name"];
		userLevel = (int)user["level"];
		userWinCount = (int)user["winCount"];
		userLoseCount = (int)user["loseCount"];
		userCoin = (int)user["coin"];
		userRank = (int)user["rank"];
		winMessage = (string)user["winMessage"];
		ItemSlowOrbitCount = (int)user["slowOrbit"];
		ItemPlusTimeCount = (int)user["plusTime"];
		ItemInvincibleCount = (int)user["invincible"];
	}

	static void TakeGameServer(BSONObject doc)
	{
		_gameServerIpAddress = (string)doc["gameServer"];
		_gameServerPort = (int)doc["gamePort"];
		_gameKey = (string)doc["gameKey"];
		peldaroPeer.State = PeerState.PreparedGame;
	}

	static void TakeOwnedItem(GameItemTypes type)
	{
		switch (type) {
		case GameItemTypes.SlowOrbit: if (ItemSlowOrbitCount > 0) ItemSlowOrbitCount--; break;
		case GameItemTypes.PlusTime: if (ItemPlusTimeCount > 0) ItemPlusTimeCount--; break;
		case GameItemTypes.UnbeatableBall: if (ItemInvincibleCount > 0) ItemInvincibleCount--; break;
		}
	}

	// To every active, enabled Peldaro.MonoBehaviour with a method of that name (private
	// included): with the ServerConnection or the document if it takes one parameter, with nothing
	// if it takes none.
	static void HandOut(string message, ServerConnection type, BSONObject doc)
	{
		foreach (Peldaro.MonoBehaviour receiver in UnityEngine.Object.FindObjectsOfType(typeof(Peldaro.MonoBehaviour))) {
			if (!receiver || !receiver.enabled || !receiver.gameObject.activeInHierarchy) continue;
			var method = FindMethod(receiver.GetType(), message);
			if (method == null) continue;
			var parameters = method.GetParameters();
			object[] args = null;
			if (parameters.Length == 1) args = new object[] { parameters[0].ParameterType == typeof(ServerConnection) ? (object)type : doc };
			try {
				method.Invoke(receiver, args);
			} catch (TargetInvocationException e) {
				Debug.LogError(message + " in " + receiver.GetType().Name + ": " + e.InnerException);
			}
		}
	}

	static MethodInfo FindMethod(Type type, string name)
	{
		for (var t = type; t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType) {
			foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (m.Name == name && m.GetParameters().Length <= 1) return m;
			}
		}
		return null;
	}
}

namespace Peldaro
{
	// Lives on a DontDestroyOnLoad object made by PeldaroNetwork; drains the peer's queue once a frame.
	internal class PeldaroDispatcher : UnityEngine.MonoBehaviour
	{
		void Update()
		{
			PeldaroNetwork.Dispatch();
		}
	}
}
