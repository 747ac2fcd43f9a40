// Stand-in for the game's servers: users, quick matches, invitations, game rooms, purchases and ad rewards, kept in memory.
// A purchase is credited only when ServerOptions.ReceiptCheck accepts its receipt, which refuses unless a test sets it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernys.Bson;

namespace GameServer
{
	class User
	{
		public int Id;
		public string MetaKey, Name;
		public int Wins, Losses, Coin, SlowOrbit = 3, PlusTime = 3, Invincible = 3;
		public bool Computer;
		public int Level { get { return 1 + Wins / 2; } }
	}

	class Room
	{
		public string Key;
		public bool Ai;
		public User[] Users;                          // player 1 and player 2 (the computer when Ai)
		public Session[] Sessions = new Session[2];
		public int CurrentPlayerId, NextItemIndex = 1;
		public BSONObject GameInfo;
		public bool Joined, Finished, Closed;
		public readonly List<BSONObject> Sates = new List<BSONObject>();
		public readonly HashSet<int> Items = new HashSet<int>();
		public int[] Rewards = new int[2];
		public int WinnerId, OverType;
	}

	class Invitation
	{
		public string Key;
		public Session From, To;                      // To is null for the computer or a user not in the lobby
	}

	class Lobby : IDisposable
	{
		const double JoinTimeout = 10, InviteTimeout = 15, ComputerAcceptWait = 1.5;
		// Orbit layouts (inner to outer); a level uses 1, 2 or 3 of them.
		static readonly int[] Radius = { 250, 330, 410 }, DefaultSates = { 3, 4, 5 }, MaxSates = { 8, 10, 12 }, NextSates = { 2, 2, 3 },
			FastTime = { 4, 5, 6 }, SlowTime = { 8, 10, 12 }, ChangeInterval = { 2, -1, 3 }, Timeout = { 15, 18, 20 }, ChangeDirection = { 3, 2, -1 };
		static readonly int[] RandomIntervals = { 1, 3, 2 }, RandomDirections = { 2, 1, 3 };
		static readonly int[] OrbitItemTypes = { 0, 1, 100, 101, 102, 103, 104, 105 };
		static readonly Dictionary<string, int> PackCounts = new Dictionary<string, int> {
			{ "slow_orbit_10", 10 }, { "slow_orbit_40", 40 }, { "slow_orbit_100_", 100 },
			{ "plus_time_10", 10 }, { "plus_time_10_40", 40 }, { "plus_time_10_100", 100 },
			{ "invincible_marble_5", 5 }, { "invincible_marble_20", 20 }, { "invincible_marble_50", 50 } };

		readonly object _lock = new object();
		readonly ServerOptions _options;
		readonly int _gamePort;
		readonly Random _random = new Random();
		readonly Dictionary<string, User> _usersByKey = new Dictionary<string, User>();
		readonly Dictionary<int, User> _users = new Dictionary<int, User>();
		readonly Dictionary<int, Session> _lobby = new Dictionary<int, Session>();   // lobby session by user id
		readonly List<Session> _sessions = new List<Session>();
		readonly Dictionary<string, Room> _rooms = new Dictionary<string, Room>();
		readonly Dictionary<string, Invitation> _invitations = new Dictionary<string, Invitation>();
		readonly HashSet<string> _creditedOrders = new HashSet<string>();
		int _nextUserId = 1001;
		bool _disposed;

		public Lobby(ServerOptions options, int gamePort) { _options = options; _gamePort = gamePort; }

		public void Dispose()
		{
			lock (_lock) {
				_disposed = true;
				foreach (var s in _sessions.ToList()) s.Close();
			}
		}

		void After(double seconds, Action action)
		{
			Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(_ => { lock (_lock) { if (!_disposed) action(); } });
		}

		static BSONObject Doc(string cmd)
		{
			var d = new BSONObject();
			d["cmd"] = cmd;
			return d;
		}

		static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }

		// A request missing a field, or with a field of another kind, gets ERROR -3.
		public void Handle(Session s, BSONObject req)
		{
			lock (_lock) {
				if (_disposed) return;
				if (!_sessions.Contains(s)) _sessions.Add(s);
				try {
					Handle(s, (string)req["cmd"], req);
				} catch (Exception e) when (e is KeyNotFoundException || e is InvalidCastException) {
					Error(s, -3);
				}
			}
		}

		void Handle(Session s, string cmd, BSONObject req)
		{
			Console.WriteLine("server: " + (s.User == null ? "-" : s.User.Name) + " " + cmd);
			if (cmd == "LOGIN") { Login(s, req); return; }
			if (cmd == "JOIN") { Join(s, req); return; }
			if (s.User == null) { Error(s, -4); return; }
			switch (cmd) {
			case "QUICKSTART": QuickStart(s); break;
			case "CANCELGAME": s.Searching = false; Reply(s, Doc("CANCELGAME")); break;
			case "INVITE": Invite(s, (int)req["userId"]); break;
			case "ACCEPT": Accept(s, (string)req["prepareKey"], (bool)req["accept"]); break;
			case "CANCELINVITE": CancelInvite(s, (string)req["prepareKey"]); break;
			case "BUYITEM": BuyItem(s, (string)req["productId"], (string)req["receipt"], (string)req["orderId"]); break;
			case "WATCHAD": WatchAd(s, (string)req["itemCode"]); break;
			case "SYNCTIME": var t = Doc("SYNCTIME"); t["serverTime"] = Now(); Reply(s, t); break;
			case "SYNCTIMEACK": s.Rtt = Now() - (long)req["serverTime"]; break;
			default:
				if (s.Room == null || s.Room.Finished) { Error(s, s.Room == null ? -3 : -200); return; }
				switch (cmd) {
				case "STARTGAME": StartGame(s, req); break;
				case "STARTTURN": StartTurn(s); break;
				case "CHANGETURN": if (req.ContainsKey("ai")) ChangeAITurn(s, req); else ChangeTurn(s, req); break;
				case "USEITEM": UseItem(s, req); break;
				case "ADDSATE": s.Room.Sates.Add(req); break;
				case "GAMEOVER": GameOver(s, (int)req["type"]); break;
				default: Error(s, -2); break;
				}
				break;
			}
		}

		static void Reply(Session s, BSONObject doc)
		{
			if (!doc.ContainsKey("status")) doc["status"] = 0;
			s.Send(doc);
		}

		static void Error(Session s, int status)
		{
			var e = Doc("ERROR");
			e["status"] = status;
			s.Send(e);
		}

		BSONObject UserDoc(User u)
		{
			var d = new BSONObject();
			d["id"] = u.Id; d["name"] = u.Name; d["level"] = u.Level;
			d["winCount"] = u.Wins; d["loseCount"] = u.Losses; d["coin"] = u.Coin;
			d["rank"] = 1 + _users.Values.Count(x => !x.Computer && x.Wins > u.Wins);
			d["winMessage"] = "";
			d["slowOrbit"] = u.SlowOrbit; d["plusTime"] = u.PlusTime; d["invincible"] = u.Invincible;
			return d;
		}

		User NewUser(string metaKey, string name, bool computer)
		{
			var u = new User { Id = _nextUserId++, MetaKey = metaKey, Name = name, Computer = computer };
			_users[u.Id] = u;
			if (metaKey != null) _usersByKey[metaKey] = u;
			return u;
		}

		// LOGIN {metaKey, name[, migrateTo]}: unknown keys make a user; migrateTo moves the account to a new key.
		void Login(Session s, BSONObject req)
		{
			string key = (string)req["metaKey"];
			string name = req.ContainsKey("name") ? (string)req["name"] : null;
			if (string.IsNullOrEmpty(key)) { Error(s, -3); return; }
			User u;
			if (!_usersByKey.TryGetValue(key, out u)) u = NewUser(key, string.IsNullOrEmpty(name) ? "Guest" : name, false);
			else if (!string.IsNullOrEmpty(name)) u.Name = name;
			if (req.ContainsKey("migrateTo")) {
				string to = (string)req["migrateTo"];
				User existing;
				if (_usersByKey.TryGetValue(to, out existing)) u = existing;
				else { _usersByKey.Remove(u.MetaKey); u.MetaKey = to; _usersByKey[to] = u; }
				Console.WriteLine("server: account " + key + " -> " + to + " (user " + u.Id + ")");
			}
			s.User = u;
			_lobby[u.Id] = s;
			var r = Doc("LOGIN");
			r["user"] = UserDoc(u);
			Reply(s, r);
		}

		bool Idle(Session s)
		{
			return s.Open && !s.Searching && s.Room == null && !_invitations.Values.Any(i => i.From == s || i.To == s);
		}

		// QUICKSTART: another searching player makes a match; else the computer after AiWait seconds.
		void QuickStart(Session s)
		{
			if (s.Searching) return;
			var other = _lobby.Values.FirstOrDefault(o => o != s && o.Open && o.Searching && o.User != s.User);
			if (other != null) {
				other.Searching = false;
				var room = NewRoom(false, other.User, s.User);
				SendMatch(other, "QUICKSTART", room);
				SendMatch(s, "QUICKSTART", room);
				return;
			}
			s.Searching = true;
			int token = ++s.SearchToken;
			After(_options.AiWait, () => {
				if (!s.Searching || s.SearchToken != token || !s.Open) return;
				s.Searching = false;
				SendMatch(s, "QUICKSTART", NewRoom(true, s.User, NewComputer()));
			});
		}

		User NewComputer()
		{
			return NewUser(null, "Guest" + _random.Next(1, 10000), true);
		}

		void SendMatch(Session s, string cmd, Room room)
		{
			var d = Doc(cmd);
			d["ai"] = room.Ai;
			if (cmd == "ACCEPT") d["accept"] = true;
			d["gameServer"] = "127.0.0.1";
			d["gamePort"] = _gamePort;
			d["gameKey"] = room.Key;
			Reply(s, d);
		}

		Room NewRoom(bool ai, User player1, User player2)
		{
			var room = new Room { Key = Guid.NewGuid().ToString("N"), Ai = ai, Users = new[] { player1, player2 } };
			room.CurrentPlayerId = _random.Next(1, 3);
			room.GameInfo = GameInfo(ai ? player1.Level : Math.Min(player1.Level, player2.Level));
			_rooms[room.Key] = room;
			return room;
		}

		static BSONObject GameInfo(int level)
		{
			int count = level <= 2 ? 1 : level <= 4 ? 2 : 3;
			var orbits = new BSONArray();
			for (int i = 0; i < count; i++) {
				var o = new BSONObject();
				o["index"] = i; o["radius"] = (long)Radius[i];
				o["defaultSateCount"] = DefaultSates[i]; o["maxSateCount"] = MaxSates[i]; o["nextSateCount"] = NextSates[i];
				o["fastTime"] = (long)FastTime[i]; o["slowTime"] = (long)SlowTime[i];
				o["changeInterval"] = ChangeInterval[i];
				if (ChangeInterval[i] < 0) o["randomIntervals"] = ToBSONArray(RandomIntervals);
				o["timeout"] = Timeout[i];
				o["clockwise"] = i % 2 == 0;
				o["changeDirection"] = ChangeDirection[i];
				if (ChangeDirection[i] < 0) o["randomDirections"] = ToBSONArray(RandomDirections);
				orbits.Add(o);
			}
			var g = new BSONObject();
			g["orbitCount"] = count; g["index"] = level; g["sateOrder"] = level <= 2 ? 0 : 1; g["orbits"] = orbits;
			return g;
		}

		static BSONArray ToBSONArray(int[] values)
		{
			var a = new BSONArray();
			foreach (int v in values) a.Add(v);
			return a;
		}

		// INVITE {userId}: both get {prepareKey, userName, userId (the inviter)}; the computer accepts by itself.
		void Invite(Session s, int userId)
		{
			User target;
			if (!_users.TryGetValue(userId, out target) || !Idle(s)) { Error(s, -3); return; }
			Session to;
			if (target.Computer || !_lobby.TryGetValue(userId, out to) || !Idle(to)) to = null;
			var inv = new Invitation { Key = Guid.NewGuid().ToString("N"), From = s, To = to };
			_invitations[inv.Key] = inv;
			var d = Doc("INVITE");
			d["prepareKey"] = inv.Key; d["userName"] = s.User.Name; d["userId"] = s.User.Id;
			Reply(s, d);
			if (to != null) Reply(to, d);
			if (target.Computer) {
				After(ComputerAcceptWait, () => {
					if (_invitations.Remove(inv.Key)) SendMatch(s, "ACCEPT", NewRoom(true, s.User, target));
				});
			} else {
				After(InviteTimeout, () => {
					if (!_invitations.Remove(inv.Key)) return;
					var t = Doc("INVITETIMEOUT");
					t["prepareKey"] = inv.Key;
					Reply(inv.From, t);
					if (inv.To != null) Reply(inv.To, t);
				});
			}
		}

		// ACCEPT {prepareKey, accept} from the invitee: both get {accept, ai} (and the game to join).
		void Accept(Session s, string key, bool accept)
		{
			Invitation inv;
			if (!_invitations.TryGetValue(key, out inv) || inv.To != s) { Error(s, -3); return; }
			_invitations.Remove(key);
			if (accept) {
				var room = NewRoom(false, inv.From.User, s.User);
				SendMatch(inv.From, "ACCEPT", room);
				SendMatch(s, "ACCEPT", room);
			} else {
				var d = Doc("ACCEPT");
				d["accept"] = false; d["ai"] = false; d["prepareKey"] = key;
				Reply(inv.From, d);
				Reply(s, d);
			}
		}

		void CancelInvite(Session s, string key)
		{
			Invitation inv;
			if (!_invitations.TryGetValue(key, out inv) || inv.From != s) { Error(s, -3); return; }
			_invitations.Remove(key);
			var d = Doc("CANCELINVITE");
			d["prepareKey"] = key;
			Reply(s, d);
			if (inv.To != null) Reply(inv.To, d);
		}

		// BUYITEM {productId, receipt, orderId}: credits the pack once per orderId (-301 after that) whose receipt the check accepts.
		void BuyItem(Session s, string productId, string receipt, string orderId)
		{
			var d = Doc("BUYITEM");
			d["orderId"] = orderId;
			d["productId"] = productId;
			int count;
			if (_creditedOrders.Contains(orderId)) d["status"] = -301;
			else if (productId == null || !PackCounts.TryGetValue(productId, out count) || !_options.ReceiptCheck(receipt)) d["status"] = -3;
			else {
				_creditedOrders.Add(orderId);
				if (productId.StartsWith("slow")) s.User.SlowOrbit += count;
				else if (productId.StartsWith("plus")) s.User.PlusTime += count;
				else s.User.Invincible += count;
			}
			d["user"] = UserDoc(s.User);
			Reply(s, d);
		}

		// WATCHAD {itemCode "200" slow orbit | "201" plus time}: one more of that item.
		void WatchAd(Session s, string itemCode)
		{
			var d = Doc("WATCHAD");
			d["itemCode"] = itemCode;
			if (itemCode == "200") d["totalCount"] = ++s.User.SlowOrbit;
			else if (itemCode == "201") d["totalCount"] = ++s.User.PlusTime;
			else { Error(s, -3); return; }
			d["rewardCount"] = 1;
			d["user"] = UserDoc(s.User);
			Reply(s, d);
		}

		// JOIN {oppName, gameKey, metaKey} on the game connection; PvP answers once both joined.
		void Join(Session s, BSONObject req)
		{
			Room room;
			User u;
			if (!_rooms.TryGetValue((string)req["gameKey"], out room) || room.Closed
				|| !_usersByKey.TryGetValue((string)req["metaKey"], out u) || !room.Users.Contains(u)) {
				Error(s, -3);
				return;
			}
			s.User = u;
			s.Room = room;
			s.PlayerId = room.Users[0] == u ? 1 : 2;
			room.Sessions[s.PlayerId - 1] = s;
			string oppName = req.ContainsKey("oppName") ? (string)req["oppName"] : null;
			if (room.Ai && !string.IsNullOrEmpty(oppName)) room.Users[1].Name = oppName;
			if (room.Ai || room.Sessions.All(x => x != null)) {
				room.Joined = true;
				foreach (var p in Players(room)) {
					var d = Doc("JOIN");
					var opp = room.Users[2 - p.PlayerId];
					var o = new BSONObject();
					o["name"] = opp.Name; o["userId"] = opp.Id;
					d["playerId"] = p.PlayerId; d["currentPlayerId"] = room.CurrentPlayerId;
					d["opponent"] = o; d["gameInfo"] = room.GameInfo;
					Reply(p, d);
				}
				return;
			}
			After(JoinTimeout, () => {
				if (room.Joined || room.Closed) return;
				room.Closed = true;
				foreach (var p in Players(room)) Reply(p, Doc("JOINTIMEOUT"));
			});
		}

		static IEnumerable<Session> Players(Room room) { return room.Sessions.Where(x => x != null); }

		int Delay(Room room) { return 100 + (int)(Players(room).Max(p => p.Rtt) / 2); }

		// STARTGAME {satellites}: PvP answers both with the other's satellites once both started.
		void StartGame(Session s, BSONObject req)
		{
			s.Satellites = (BSONArray)req["satellites"];
			s.Started = true;
			var room = s.Room;
			if (!room.Ai && !room.Sessions.All(x => x != null && x.Started)) return;
			foreach (var p in Players(room)) {
				var d = Doc("STARTGAME");
				d["oppSatellites"] = room.Ai ? new BSONArray() : room.Sessions[2 - p.PlayerId].Satellites;
				Reply(p, d);
			}
		}

		void StartTurn(Session s)
		{
			var d = Doc("STARTTURN");
			d["playerId"] = s.PlayerId;
			d["delay"] = (long)Delay(s.Room);
			foreach (var p in Players(s.Room)) Reply(p, d);
		}

		// CHANGETURN {ai, playerId (shooter), coin, sateInfo, itemInfo, gameOverType} answered to the sender only.
		void ChangeAITurn(Session s, BSONObject req)
		{
			var room = s.Room;
			s.Coin = (int)req["coin"];
			int shooter = (int)req["playerId"];
			var d = Doc("CHANGETURN");
			d["ai"] = true;
			d["playerId"] = shooter;
			if (req.ContainsKey("sateInfo")) d["sateInfo"] = req["sateInfo"];
			if (req.ContainsKey("itemInfo")) { d["itemInfo"] = req["itemInfo"]; room.Items.Remove((int)req["itemInfo"]["itemIndex"]); }
			if ((int)req["gameOverType"] >= 0) {
				Finish(room, 3 - shooter, (int)req["gameOverType"]);
				d["gameOverInfo"] = GameOverInfo(room, s.PlayerId);
			} else AddItems(room, d);
			Reply(s, d);
		}

		// CHANGETURN (PvP): relayed to both with the sender's playerId, a game over and new orbit items now and then.
		void ChangeTurn(Session s, BSONObject req)
		{
			var room = s.Room;
			s.Coin = (int)req["coin"];
			req["playerId"] = s.PlayerId;
			if (req.ContainsKey("itemInfo")) room.Items.Remove((int)req["itemInfo"]["itemIndex"]);
			bool over = (int)req["gameOverType"] >= 0;
			if (over) Finish(room, 3 - s.PlayerId, (int)req["gameOverType"]);
			else AddItems(room, req);
			foreach (var p in Players(room)) {
				var d = SimpleBSON.Load(SimpleBSON.Dump(req));
				if (over) d["gameOverInfo"] = GameOverInfo(room, p.PlayerId);
				Reply(p, d);
			}
		}

		// Now and then one orbit item on a ring at a random angle, away from the neutral satellites kept by ADDSATE.
		void AddItems(Room room, BSONObject d)
		{
			int orbitCount = (int)room.GameInfo["orbitCount"];
			if (room.Items.Count > orbitCount || _random.Next(3) != 0) return;
			int orbit = _random.Next(orbitCount);
			double radius = Radius[orbit], angle = 0;
			for (int tries = 0; tries < 10; tries++) {
				angle = _random.NextDouble() * 360;
				if (!room.Sates.Any(x => (int)x["orbitIndex"] == orbit && AngleDistance(angle, (double)x["p.x"], (double)x["p.y"]) < 25)) break;
			}
			var item = new BSONObject();
			item["orbitIndex"] = orbit;
			item["itemType"] = OrbitItemTypes[_random.Next(OrbitItemTypes.Length)];
			item["itemIndex"] = room.NextItemIndex;
			item["x"] = radius * Math.Sin(angle * Math.PI / 180);
			item["y"] = radius * Math.Cos(angle * Math.PI / 180);
			item["z"] = 0.0;
			room.Items.Add(room.NextItemIndex++);
			var list = new BSONArray();
			list.Add(item);
			d["addItemInfos"] = list;
		}

		static double AngleDistance(double angle, double x, double y)
		{
			double a = Math.Atan2(x, y) * 180 / Math.PI;
			double diff = Math.Abs(((angle - a) % 360 + 360) % 360);
			return Math.Min(diff, 360 - diff);
		}

		// USEITEM: relayed to both with a delay (ms); an owned item (index < 0) used by a player comes off the stock.
		void UseItem(Session s, BSONObject req)
		{
			if ((int)req["itemIndex"] < 0 && (int)req["playerId"] == s.PlayerId) {
				switch ((int)req["itemType"]) {
				case 200: if (s.User.SlowOrbit > 0) s.User.SlowOrbit--; break;
				case 201: if (s.User.PlusTime > 0) s.User.PlusTime--; break;
				case 202: if (s.User.Invincible > 0) s.User.Invincible--; break;
				}
			}
			req["delay"] = Delay(s.Room);
			foreach (var p in Players(s.Room)) Reply(p, req);
		}

		// GAMEOVER {type}: the computer's failure (3) or time out (4) is the sender's win, any other type its loss.
		void GameOver(Session s, int type)
		{
			var room = s.Room;
			Finish(room, type == 3 || type == 4 ? s.PlayerId : 3 - s.PlayerId, type);
			foreach (var p in Players(room)) {
				var d = GameOverInfo(room, p.PlayerId);
				d["cmd"] = "GAMEOVER";
				Reply(p, d);
			}
		}

		// Wins, losses and coins: the winner gets its match coins + 10, the loser its match coins (none after resigning or dropping).
		void Finish(Room room, int winnerPlayerId, int type)
		{
			room.Finished = true;
			room.OverType = type;
			room.WinnerId = room.Users[winnerPlayerId - 1].Id;
			for (int i = 0; i < 2; i++) {
				var u = room.Users[i];
				bool won = i == winnerPlayerId - 1;
				int coin = room.Sessions[i] == null ? 0 : room.Sessions[i].Coin;
				room.Rewards[i] = won ? coin + 10 : (type == 1 || type == 5 ? 0 : coin);
				if (u.Computer) continue;
				if (won) u.Wins++; else u.Losses++;
				u.Coin += room.Rewards[i];
			}
		}

		BSONObject GameOverInfo(Room room, int playerId)
		{
			var d = new BSONObject();
			d["type"] = room.OverType;
			d["winnerId"] = room.WinnerId;
			d["rewardCoin"] = room.Rewards[playerId - 1];
			d["user"] = UserDoc(room.Users[playerId - 1]);
			return d;
		}

		// A closed connection: its search stops; a player who drops mid-game loses and the other gets type Disconnect (5)
		// (the closed session itself is sent nothing).
		public void Drop(Session s)
		{
			lock (_lock) {
				_sessions.Remove(s);
				s.Searching = false;
				if (s.User != null && _lobby.TryGetValue(s.User.Id, out var l) && l == s) _lobby.Remove(s.User.Id);
				var room = s.Room;
				if (_disposed || room == null || room.Finished || !room.Joined) return;
				GameOver(s, 5);
			}
		}
	}
}
