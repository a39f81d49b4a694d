// Stand-in for the game's server (the per-player state and the requests that change it; the server decides every reward).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>A gift or income row of a player's mailbox.</summary>
	public class Gift
	{
		public string Id, Type = "gift", SubType = "crm", Name, Message, Sender = "System", Reward = "CHIPS", CreativeId;
		public long Amount, AvailableAt, ExpiresAt;
		public int Interval;
	}

	/// <summary>A task offered to a player, with its progress.</summary>
	public class ChallengeState
	{
		public string Id;
		public int Progress, Bet, Spins;
		public bool Active;
	}

	/// <summary>The small state of one player that the requests change; tests change it through <c>Server.Change</c>.</summary>
	public class PlayerState
	{
		public int Id;
		public string Uuid, FacebookId, FirstName = "Guest", LastName = string.Empty, Email = string.Empty;
		public long Credits = 100000, Xp;
		public int Bucks = 10, Level = 1, ActiveTokenId, LastSlotId, Spins, Sessions, Purchases;
		public List<int> Tokens = new List<int> { 1, 2, 3, 4 };
		public string InstallDate, LoginDate, LastPurchaseDate;
		public bool FtueEnabled = true;
		public HashSet<string> Flags = new HashSet<string>();
		public int BonusDay;
		public double BonusNextTime;
		public List<Gift> Inbox = new List<Gift>();
		public string Today;
		public int GiftsAcceptedToday;
		public List<string> GiftsGivenToday = new List<string>(), InvitesSentToday = new List<string>();
		public int QuestIndex;
		public bool QuestViewed;
		public Dictionary<string, int> BuildingStates = new Dictionary<string, int>();
		public List<ChallengeState> Challenges = new List<ChallengeState>();
		public List<string> NewChallengeIds = new List<string>();
		public int NextChallenge;
		public long TycoonXp;
		public int Trophies, AllTimeTrophies, SeasonId;
		public bool TycoonIntroSeen, RatingGiven;
		public HashSet<string> Transactions = new HashSet<string>();
		public Queue<long> NextWins = new Queue<long>();
		public List<string> Widgets = new List<string>();
		public List<JObject> Popups = new List<JObject>();
		/// <summary>The quests that the <c>newQuestsAvailable</c> promo announces (<c>QuestModel.newQuestsAvailable</c>).</summary>
		public List<JObject> NewQuests = new List<JObject>();
		/// <summary>The rating refresh's <c>callOSRate</c>: the server wants the store's review page offered, until <c>apiOffered</c>.</summary>
		public bool OfferOSRate;
		public string HelpDesk = "both";
		/// <summary>The game list's <c>minPreviewLevel</c>, and a slot's preview times (coming-soon start, preview start, preview end; server seconds).</summary>
		public int MinPreviewLevel;
		public Dictionary<int, double[]> SlotPreviews = new Dictionary<int, double[]>();
		/// <summary>The starter pack's and the hot offer's end (server seconds); the store is offered while its end is to come.</summary>
		public double StarterPackEnd, HotOfferEnd;
	}

	public partial class Server
	{
		private const int DAY = 86400, MAX_LEVEL = 100, TYCOON_UNLOCK = 5, TYCOON_XP = 20000, REROLL_COST = 25000, GIFTS_MAX_DAILY = 20;
		private const float XP_PER_CREDIT = 1f;

		private static readonly (int id, int level)[] Slots = { (1, 1), (2, 2), (3, 4) };
		private static readonly (int id, string name, string asset, int cost)[] TokenList = { (1, "Top Hat", "token_tophat", 0), (2, "Race Car", "token_racecar", 0), (3, "Scottie Dog", "token_scottie", 0), (4, "Battleship", "token_battleship", 0), (5, "Cat", "token_cat", 50) };
		private static readonly (string id, string title, string type, int goal, int slotId, int bucks)[] ChallengePool =
		{
			("task_spin_10", "Spin # times", "spins", 10, 1, 2), ("task_win_5", "Win # times", "wins", 5, 1, 2), ("task_bet_20000", "Bet # coins", "coins_bet", 20000, 1, 3),
			("task_won_10000", "Win # coins", "coins_won", 10000, 1, 3), ("task_spin_25_slot1", "Spin # times here", "spins", 25, 1, 4), ("task_win_10", "Win # times", "wins", 10, 1, 4),
		};
		private static readonly (string id, string block, string name, int cost, long coins)[] Quests =
		{
			("quest_01", "World01_Block01", "The Hotel", 5, 20000), ("quest_02", "World01_Block02", "The Bank", 10, 40000), ("quest_03", "World01_Block03", "The Station", 15, 60000),
			("quest_04", "World01_Block04", "The Waterworks", 20, 80000), ("quest_05", "World01_Block05", "The Boardwalk", 25, 100000),
		};
		private static readonly (string name, int trophies, string reward, int amount)[] Tiers = { ("Bronze", 3, "CHIPS", 25000), ("Silver", 10, "CHIPS", 100000), ("Gold", 25, "MONOPOLY_BUCKS", 10) };
		private static readonly (string name, int trophies)[] Rivals = { ("Rich Uncle", 12), ("Banker Bob", 8), ("Lucky Lou", 3) };
		private static readonly (string id, string type, string theme, string title, (string product, double cost, long coins, int bucks)[] items)[] Stores =
		{
			("store_buy_coins", "buy_coins", "SixItemPopupData", "Coin Store", new[] { ("coins_199", 1.99, 40000L, 0), ("coins_499", 4.99, 110000L, 0), ("coins_999", 9.99, 250000L, 0), ("coins_1999", 19.99, 550000L, 0), ("coins_4999", 49.99, 1500000L, 0), ("coins_9999", 99.99, 3500000L, 0) }),
			("store_out_of_coins", "out_of_coins", "ThreeItemPopupData", "Out of Coins", new[] { ("coins_499", 4.99, 110000L, 0), ("coins_999", 9.99, 250000L, 0), ("coins_1999", 19.99, 550000L, 0) }),
			("store_starter_pack", "starter_pack", "StarterPackPopupData", "Starter Pack", new[] { ("starter_pack_499", 4.99, 500000L, 25) }),
			("store_hot_offer", "hot_offer", "OneItemPopupData", "Hot Offer", new[] { ("hot_offer_299", 2.99, 300000L, 0) }),
		};
		private const string PRODUCT_PREFIX = "com.nordavo.monopolyslots.";
		private static readonly (string id, string name, int playerId, int level, int token)[] FacebookFriends = { ("100000000000002", "Alice Example", 2001, 2, 2), ("100000000000003", "Bob Example", 2002, 3, 3) };

		private readonly List<PlayerState> _players = new List<PlayerState>();
		private readonly Random _random = new Random(8471);
		private int _seasonId = 1, _gameLoads;
		private DateTime _seasonStart = DateTime.UtcNow.Date.AddDays(-1), _seasonEnd = DateTime.UtcNow.Date.AddDays(7);

		public PlayerState[] Players
		{
			get { lock (_lock) return _players.ToArray(); }
		}

		/// <summary>The config answer's <c>clientBackgroundTimeout</c> (seconds in the background before the client resets).</summary>
		public double ClientBackgroundTimeout { get; set; } = 600;

		/// <summary>The config answer's <c>ipAddress</c>: the address the server sees the client at.</summary>
		public string ClientIpAddress { get; set; } = "127.0.0.1";

		/// <summary>The config answer's <c>minAppVersion</c> and <c>recommendedAppVersion</c>, which the client's version check compares with its own.</summary>
		public string MinAppVersion { get; set; } = "0.0.0";
		public string RecommendedAppVersion { get; set; } = "0.0.0";

		/// <summary>The <c>AgeGateModel</c> of the config and login answers: the countries whose players the age gate asks, and the age it asks for.</summary>
		public string[] AgeGateCountries { get; set; } = new string[0];
		public int AgeGateMinAge { get; set; } = 13;

		/// <summary>Ends the Tycoon season now, or in the seconds given (then the next request starts a new one; a player of the old one
		/// is paid at the next <c>tycoon_mode</c> refresh, or at login).</summary>
		public void EndSeason(double inSeconds = -1)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(inSeconds);
			lock (_lock)
				_seasonEnd = end.AddTicks(-(end.Ticks % TimeSpan.TicksPerSecond));
		}

		private PlayerState FindPlayer(int id)
		{
			PlayerState player = _players.FirstOrDefault(p => p.Id == id);
			if (player == null)
				throw new BadRequestException("unknown player " + id);
			return player;
		}

		private List<JObject> Dispatch(string name, Fields f)
		{
			CheckSeason();
			if (name == "config")
			{
				f.Get("uniqueId");
				return new List<JObject> { ConfigModel(), Model("BundleMapperModel", new { bundleMap = new object[0] }), Model("AgeGateModel", new { minAge = AgeGateMinAge, countryCodes = AgeGateCountries }) };
			}
			if (name == "login")
				return Login(PlayerByUuid(f.Get("uuid")));
			if (name == "facebookLogin")
				return FacebookLogin(f);

			PlayerState p = FindPlayer((int)f.Long("playerId"));
			string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
			if (p.Today != today)
			{
				p.Today = today;
				p.GiftsAcceptedToday = 0;
				p.GiftsGivenToday.Clear();
				p.InvitesSentToday.Clear();
			}
			switch (name)
			{
				case "refresh": return Refresh(p, JArray.Parse(f.Get("refreshList")).Select(t => (string)t));
				case "setFlag": p.Flags.Add(f.Get("flag")); return new List<JObject> { FlagsModel(p) };
				case "tokenSet": return TokenSet(p, (int)f.Long("tokenId"));
				case "claimDailyBonus": return ClaimDailyBonus(p);
				case "mailboxClaim": return MailboxClaim(p, f.List("claimIds"));
				case "giftSend": return GiftSend(p, f.List("recipients"));
				case "giftDecline": p.Inbox.RemoveAll(g => f.List("claimIds").Contains(g.Id)); return new List<JObject> { MailboxModel(p) };
				case "invite": p.InvitesSentToday.AddRange(f.List("recipients").Except(p.InvitesSentToday)); return new List<JObject> { GiftingModel(p) };
				case "fromInvite": return FromInvite(f.Get("inviterFacebookId"));
				case "gameLoad": return GameLoad(p, (int)f.Long("slotId"));
				case "spin": return Spin(p, (int)f.Long("slotId"), f.Long("bet"));
				case "challengeSelect": return ChallengeSelect(p, f.Get("challengeId"));
				case "challengeReroll": return ChallengeReroll(p);
				case "challengeClaim": return ChallengeClaim(p, f.Get("challengeId"));
				case "viewedQuest": QuestSet(f); p.QuestViewed = true; return new List<JObject> { QuestModel(p) };
				case "completeQuest": QuestSet(f); return CompleteQuest(p);
				case "verifyPayment": return VerifyPayment(p, f, f.Optional("purchaseToken") ?? OrderId(f.Get("data")));
				case "verifyFacebookPayment": f.Get("signedRequest"); return VerifyPayment(p, f, f.Get("transactionId"));
				case "tycoonLeaderboard": p.TycoonIntroSeen = true; return new List<JObject> { LeaderboardModel(), TycoonModel(p) };
				case "gaveFeedback": return GaveFeedback(p, (int)f.Long("stars"));
				case "userSetData": return UserSetData(p, f.Get("fullName"), f.Get("email"));
				case "reserveOffer": f.Get("offerId"); return new List<JObject> { Model("ReserveOfferModel", new { reserved = true }) };
				case "periodicEnable": return new List<JObject> { Model("PeriodicCoinBonusModel", new { active = true }) };
				case "viewPopup": f.Get("type"); f.Get("id"); return new List<JObject>();
				case "viewedStarterPack":
				case "viewedGamified":
				case "localNotificationsClick":
				case "specialAward":
					return new List<JObject>();
				case "apiOffered": p.OfferOSRate = false; return new List<JObject>();
				case "cheatTool":
				case "cheatToolListQuests":
				case "cheatToolListTasks":
					throw new BadRequestException("cheat tool is not allowed for this player");
			}
			throw new BadRequestException("unknown request " + name);
		}

		#region Login and refresh

		private PlayerState PlayerByUuid(string uuid)
		{
			PlayerState player = _players.FirstOrDefault(p => p.Uuid == uuid);
			return player ?? NewPlayer(uuid);
		}

		private PlayerState NewPlayer(string uuid)
		{
			long now = (long)Now;
			// the first daily bonus is due a day after install (a test makes one due by setting BonusNextTime)
			var p = new PlayerState { Id = 1001 + _players.Count, Uuid = uuid, InstallDate = Date(DateTime.UtcNow), SeasonId = _seasonId, BonusNextTime = now + DAY };
			p.Inbox.Add(new Gift { Id = "income_boardwalk", Type = "income", SubType = "periodic", Name = "Boardwalk", Message = "Your Boardwalk income is ready!", Amount = 2500, Interval = 4 * 3600, AvailableAt = now, ExpiresAt = now + 365 * DAY, CreativeId = "income_ready" });
			p.Inbox.Add(new Gift { Id = "income_parkplace", Type = "income", SubType = "periodic", Name = "Park Place", Message = "Your Park Place income is ready!", Amount = 5000, Interval = 8 * 3600, AvailableAt = now, ExpiresAt = now + 365 * DAY, CreativeId = "income_ready" });
			p.Inbox.Add(new Gift { Id = "gift_welcome", Name = "Welcome Gift", Message = "Welcome to Monopoly City!", Amount = 10000, AvailableAt = now, ExpiresAt = now + 7 * DAY });
			for (int i = 0; i < 3; i++)
				OfferChallenge(p);
			p.NewChallengeIds.Clear();
			_players.Add(p);
			if (Player != null)
				Json.Populate(Player.CreateReader(), p);
			if (OnNewPlayer != null)
				OnNewPlayer(p);
			return p;
		}

		private List<JObject> Login(PlayerState p)
		{
			p.Sessions++;
			p.LoginDate = Date(DateTime.UtcNow);
			// a player back after their Tycoon season ended is paid now, and told by the season's end promo when they had trophies
			JObject seasonEnd = p.SeasonId != _seasonId && p.Trophies > 0 ? TycoonRefresh(p).Last() : null;
			p.SeasonId = _seasonId;
			var popups = seasonEnd == null ? p.Popups : p.Popups.Append(JObject.FromObject(new { id = "season_end_" + _seasonId, type = "tycoonSeasonEnd", category = "tycoonSeasonEnd", availableTime = 0, triggers = new[] { new { type = "enter_game", priority = 0 } } })).ToList();
			var models = new List<JObject> { PlayerModel(p), Model("BundleMapperModel", new { bundleMap = new object[0] }), GameListModel(p), TokenListModel(), StoreListModel(p), ProductListModel(),
				DailyBonusModel(p), MailboxModel(p), GiftingModel(p), FlagsModel(p), Model("FtueModel", new { enabled = p.FtueEnabled, tasksLevel = 2 }),
				QuestModel(p), QuestListModel(), TaskListModel(p), ChallengeInfoModel(p), ChallengeModel(p), TycoonModel(p),
				Model("PopupManagerModel", new { popups = popups, eventLimits = new[] { new { type = "enter_game", viewLimit = 2 }, new { type = "returnToLobby", viewLimit = 2 } } }), Model("WidgetModel", new { widgets = p.Widgets.Select(w => new { id = w }) }),
				Model("ABTestModel", new { autoPopOOCLogic = new { enabled = false }, customerServiceFlow = new { helpDesk = p.HelpDesk }, disableFacebookConnect = new { enabled = false }, friendImageLoader = new { enabled = true, delay = 0.1, maxRequests = 200 } }),
				Model("AgeGateModel", new { minAge = AgeGateMinAge, countryCodes = AgeGateCountries }), StatsAttributesModel(p), Model("PeriodicCoinBonusModel", new { active = false }) };
			if (p.FacebookId != null)
				models.AddRange(FacebookModels());
			else
				models.Add(Model("UserFacebookModel", new { name = string.Empty })); // a guest's: no Facebook user, read by the lobby once the SDK logs in (a big-win share)
			if (seasonEnd != null)
				models.Add(seasonEnd);
			return models;
		}

		/// <summary>
		/// A linked player's Facebook user and game friends, as the server reads them from Graph: the Facebook stand-in's test
		/// user and its friends who play (the same ids and names as that stand-in's), each picture the one served from content/.
		/// </summary>
		private List<JObject> FacebookModels()
		{
			var picture = new { data = new { url = BaseUrl + "content/pictures/facebook_picture.png" } };
			var friends = FacebookFriends.Select(f => new { id = f.id, name = f.name, picture = picture, activeTokenId = f.token, playerId = f.playerId, level = f.level }).ToArray();
			return new List<JObject> { Model("UserFacebookModel", new { name = "Test User", picture = picture }), Model("FriendsModel", new { friendList = friends, totalFriends = friends.Length }) };
		}

		private List<JObject> FacebookLogin(Fields f)
		{
			string facebookId = f.Get("facebookId");
			f.Get("accessToken");
			PlayerState p = _players.FirstOrDefault(x => x.FacebookId == facebookId) ?? PlayerByUuid(f.Get("uuid"));
			if (p.FacebookId == null)
			{
				p.FacebookId = facebookId;
				long now = (long)Now;
				p.Inbox.Add(new Gift { Id = "gift_fbconnect", SubType = "fbconnect", Name = "Facebook Connect", Message = "Thanks for connecting!", Amount = 50000, AvailableAt = now, ExpiresAt = now + 7 * DAY });
			}
			return Login(p);
		}

		private List<JObject> Refresh(PlayerState p, IEnumerable<string> kinds)
		{
			var models = new List<JObject>();
			foreach (string kind in kinds)
			{
				switch (kind)
				{
					case "player": models.Add(PlayerModel(p)); break;
					case "game_list": models.Add(GameListModel(p)); break;
					case "mailbox": models.Add(MailboxModel(p)); models.Add(GiftingModel(p)); break;
					case "token": models.Add(TokenListModel()); break;
					case "stats_attributes": models.Add(StatsAttributesModel(p)); break;
					case "products": models.Add(ProductListModel()); break;
					case "bundle_mapper": models.Add(Model("BundleMapperModel", new { bundleMap = new object[0] })); break;
					case "daily_bonus": models.Add(DailyBonusModel(p)); break;
					case "ftue": models.Add(Model("FtueModel", new { enabled = p.FtueEnabled, tasksLevel = 2 })); break;
					case "gifting": models.Add(GiftingModel(p)); break;
					case "has_seen_flags": models.Add(FlagsModel(p)); break;
					case "periodic_coin_bonus": models.Add(Model("PeriodicCoinBonusModel", new { active = false })); break;
					case "quest": models.Add(QuestModel(p)); models.Add(QuestListModel()); break;
					case "shop": models.Add(StoreListModel(p)); models.Add(ProductListModel()); break;
					case "task": models.Add(TaskListModel(p)); models.Add(ChallengeInfoModel(p)); models.Add(ChallengeModel(p)); break;
					case "tycoon_mode": models.AddRange(TycoonRefresh(p)); break;
					case "rating": models.Add(RatingModel(p)); break;
					default: throw new BadRequestException("unknown refresh kind " + kind);
				}
			}
			return models.GroupBy(m => (string)m["$type"]).Select(g => g.Last()).ToList();
		}

		#endregion

		#region Models

		private JObject ConfigModel()
		{
			return Model("ConfigModel", new
			{
				minAppVersion = MinAppVersion, recommendedAppVersion = RecommendedAppVersion,
				clientAssetsUri = BaseUrl + "content/client/", clientManifest = ManifestName(CLIENT_MANIFEST),
				slotsAssetsUri = BaseUrl + "content/slots/", slotsManifest = ManifestName(SLOTS_MANIFEST),
				slotsStreamingAssetServer = BaseUrl + "content/streaming/", feedPostIconsUri = BaseUrl + "content/feed/",
				adjustToken = "standin", adjustSandbox = true, clientCacheExpireTime = 14 * DAY, slotsCacheExpireTime = 14 * DAY,
				clientBackgroundTimeout = ClientBackgroundTimeout, ipAddress = ClientIpAddress, xpPerCredit = XP_PER_CREDIT, winCheatThreshold = 100000000, forceToGuest = false,
			});
		}

		private JObject PlayerModel(PlayerState p)
		{
			var platform = new { fbid = p.FacebookId, uuid = p.Uuid, lifetimeSessions = p.Sessions, sessionSpins = p.Spins, installDate = p.InstallDate, lastPurchaseDate = p.LastPurchaseDate, lastSessionDate = p.LoginDate, lastActiveDate = p.LoginDate, lastLoginDate = p.LoginDate };
			return Model("PlayerModel", new
			{
				id = p.Id, guestId = p.Id, globalId = p.Id, firstName = p.FirstName, lastName = p.LastName, fullName = (p.FirstName + " " + p.LastName).Trim(), email = p.Email,
				credits = p.Credits, monopolyBucks = p.Bucks, xp = p.Xp, anonymousName = "Guest " + p.Id, mxp = 0, maximumLevel = MAX_LEVEL, allowMaxLevel = true,
				level = p.Level, nextLevelXp = NextLevelXp(p.Level), syslogServer = SyslogServer, activeTokenId = p.ActiveTokenId, tokens = p.Tokens,
				lastPlayedSlotId = p.LastSlotId, lastOwnedPlayedSlotId = p.LastSlotId, facebook = platform, android = platform, iOS = platform, kindle = platform,
				totalLifetimeSpins = p.Spins, totalPurchaseCount = p.Purchases, coinsFromMerge = 0, isSpender = p.Purchases > 0, canCheat = false,
				totalLifetimeSessions = p.Sessions, lastSessionDate = p.LoginDate, lastSessionSpins = 0,
			});
		}

		private static JObject GameListModel(PlayerState p)
		{
			return Model("GameListModel", new
			{
				maximumWorld = 1, minPreviewLevel = p.MinPreviewLevel,
				worlds = new[] { new { id = 1, slotCount = Slots.Length, sceneBundle = "scenes_world01", sceneName = "World01", lobbyData = "lobbydata_world01" } },
				slots = Slots.Select(s => new { id = s.id, level = s.level, unlocked = p.Level >= s.level, comingSoonStartTime = Preview(p, s.id, 0), previewStartTime = Preview(p, s.id, 1), previewEndTime = Preview(p, s.id, 2) }),
			});
		}

		private static double Preview(PlayerState p, int slotId, int index)
		{
			return p.SlotPreviews.TryGetValue(slotId, out double[] times) ? times[index] : 0;
		}

		/// <summary>A locked slot is playable from its preview start to its preview end, for a player at the game list's minPreviewLevel.</summary>
		private static bool InPreview(PlayerState p, int slotId)
		{
			return p.Level >= p.MinPreviewLevel && Preview(p, slotId, 0) > 0 && Preview(p, slotId, 1) <= Now && Now <= Preview(p, slotId, 2);
		}

		private static JObject TokenListModel()
		{
			return Model("TokenListModel", new { tokenList = TokenList.Select(t => new { id = t.id, type = t.cost > 0 ? 1 : 0, name = t.name, asset = t.asset, cost = t.cost, packageId = 0 }) });
		}

		/// <summary>The player's stores: the coin stores (for a week), the starter pack and the hot offer until their ends, with their timers shown.</summary>
		private static JObject StoreListModel(PlayerState p)
		{
			return Model("StoreListModel", new
			{
				stores = Stores.Where(s => StoreEnd(p, s.type) > Now).Select(s => new
				{
					id = s.id, type = s.type, durationEnd = StoreEnd(p, s.type), shopThemeId = 1, shopLogicId = "standard", shopEventId = string.Empty, roll = 0, fromFreshRoll = false, shopEvent = false,
					shopTheme = new { asset = s.theme, title = s.title, showTimer = s.type == "starter_pack" || s.type == "hot_offer" },
					items = s.items.Select((item, i) => new
					{
						id = s.id + "_" + i, multiplier = 1f, multiplierText = string.Empty, iconName = "coins_" + (i + 1), cost = item.cost, visualEffect = new string[0],
						platformSpecificIdentifier = PRODUCT_PREFIX + item.product, offerId = s.id + "_offer_" + i, percentBonus = string.Empty, starterPackItemWas = 0f, oneItemPriceWas = 0f,
						displayPossibilities = new[] { ("CHIPS", item.coins), ("MONOPOLY_BUCKS", (long)item.bucks) }.Where(r => r.Item2 > 0).Select(r => new { internalName = r.Item1, min = r.Item2, ids = new int[0], asset = string.Empty, bundle = string.Empty }),
						strikeThroughPossibilities = new object[0],
					}),
				}),
			});
		}

		private static double StoreEnd(PlayerState p, string type)
		{
			return type == "starter_pack" ? p.StarterPackEnd : type == "hot_offer" ? p.HotOfferEnd : Now + 7 * DAY;
		}

		private static JObject ProductListModel()
		{
			return Model("ProductListModel", new { productIds = Stores.SelectMany(s => s.items).Select(i => PRODUCT_PREFIX + i.product).Distinct() });
		}

		private static JObject DailyBonusModel(PlayerState p)
		{
			bool available = Now >= p.BonusNextTime;
			return Model("DailyBonusModel", new
			{
				lootPerDay = Enumerable.Range(1, 5).Select(day => new { day = day, chanceCard = day == 5, possibilities = new[] { Possible("CHIPS", day * 5000) } }),
				consecutiveDaysCount = available ? BonusDay(p) : p.BonusDay, bonusAvailable = available, nextTime = (long)Math.Max(p.BonusNextTime, Now),
				creativeId = "daily_bonus", defaultMessage = "Your Daily Bonus is ready!",
			});
		}

		private static JObject MailboxModel(PlayerState p)
		{
			return Model("MailboxListModel", new
			{
				inbox = p.Inbox.Where(g => g.ExpiresAt > Now).Select(g => new
				{
					id = g.Id, vendorId = string.Empty, creativeId = g.CreativeId, type = g.Type, subType = g.SubType, bundle = "giftcenter", asset = g.Type + "_" + g.SubType, message = g.Message, defaultMessage = g.Message,
					unavailableMessage = "Not ready yet", senderFacebookId = g.Sender, availableTimestamp = g.AvailableAt, expirationTimestamp = g.ExpiresAt, name = g.Name, periodInterval = g.Interval,
					recentlyCollected = false, possibleRewards = new[] { Possible(g.Reward, g.Amount) },
				}),
			});
		}

		private static JObject GiftingModel(PlayerState p)
		{
			string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
			return Model("GiftingModel", new
			{
				giftsAcceptedToday = p.GiftsAcceptedToday, giftsMaxDaily = GIFTS_MAX_DAILY, facebookFirstConnectFlag = p.FacebookId == null ? 0 : 1,
				possibleFacebookConnectReward = new[] { Possible("CHIPS", 50000) }, possibleInviteAcceptedReward = new[] { Possible("CHIPS", 10000) },
				giftsGivenToday = new { date = today, facebookIds = p.GiftsGivenToday }, invitesSentToday = new { date = today, facebookIds = p.InvitesSentToday.Select(id => new { facebookId = id }) },
				inviteTitle = "Join me in Monopoly City!", inviteMessage = "Come play slots with me!", sendGiftTitle = "Sending Gift", sendGiftMessage = "# has sent you a gift!",
			});
		}

		private static JObject FlagsModel(PlayerState p)
		{
			return Model("HasSeenFlagsModel", new { flags = p.Flags });
		}

		private static JObject QuestModel(PlayerState p)
		{
			bool none = p.QuestIndex >= Quests.Length;
			var q = none ? default : Quests[p.QuestIndex];
			return Model("QuestModel", new
			{
				questSets = new[]
				{
					new
					{
						id = 1, type = "standard", worldId = 1, worldIds = new[] { 1 }, noCurrentQuest = none,
						currentQuest = none ? null : new { id = q.id, name = q.block, questName = q.name, questDescription = "Build " + q.name, cost = q.cost, image = q.id, sharePrompt = false, viewed = p.QuestViewed },
						buildingStates = Quests.Select(x => new { asset = x.block, buildingState = p.BuildingStates.TryGetValue(x.block, out int state) ? state : 0 }),
					},
				},
				newQuestsAvailable = p.NewQuests,
			});
		}

		private static JObject QuestListModel()
		{
			return Model("QuestListModel", new { questList = new[] { new { id = 1, worldIds = new[] { 1 }, name = "Monopoly City", type = "standard", quests = Quests.Select(q => new { id = q.id, displayName = q.name, stage = q.block }) } } });
		}

		private static JObject TaskListModel(PlayerState p)
		{
			return Model("TaskListModel", new { taskList = p.Challenges.Select(c => Pool(c.Id)).Select(d => new { goal = d.goal, id = d.id, type = d.type, slots = d.slotId > 0 ? new[] { d.slotId } : new int[0] }) });
		}

		private static JObject ChallengeInfoModel(PlayerState p)
		{
			return Model("ChallengeInfoModel", new
			{
				challenges = p.Challenges.Select(c => Pool(c.Id)).Select(d => new { id = d.id, title = d.title, descriptionTemplate = d.title, asset = d.id, type = d.type, goal = d.goal, slotId = d.slotId, icon = "task_" + d.type, featured = string.Empty, end = 0, possibleRewards = new[] { Possible("MONOPOLY_BUCKS", d.bucks) } }),
				rerollCost = REROLL_COST, newChallengeIds = p.NewChallengeIds,
			});
		}

		private static JObject ChallengeModel(PlayerState p)
		{
			return Model("ChallengeModel", new { challengeStatuses = p.Challenges.Select(c => new { id = c.Id, progress = c.Progress, active = c.Active, bet = c.Bet, spins = c.Spins }) });
		}

		private JObject TycoonModel(PlayerState p)
		{
			int tier = TierIndex(p.Trophies);
			return Model("TycoonModeModel", new
			{
				tycoonXP = p.TycoonXp, xpRequired = TYCOON_XP, unlockLevel = TYCOON_UNLOCK, trophyCount = p.Trophies, allTimeTrophyCount = p.AllTimeTrophies, baseTierIcon = "tier_base",
				canPopIntro = !p.TycoonIntroSeen && p.Level >= TYCOON_UNLOCK, bucket = "standard",
				season = new { name = "Season " + _seasonId, id = "season_" + _seasonId, tiers = Tiers.Select(Tier), startDate = Date(_seasonStart), endDate = Date(_seasonEnd), playerInSeason = p.Level >= TYCOON_UNLOCK },
				currentTier = tier >= 0 ? Tier(Tiers[tier]) : new { name = (string)null, icon = "tier_base", requiredTrophies = 0, rewards = new object[0] },
				nextTier = tier + 1 < Tiers.Length ? Tier(Tiers[tier + 1]) : Tier(Tiers[tier]),
			});
		}

		private JObject LeaderboardModel()
		{
			return Model("TycoonModeLeaderboardModel", new { rankRewards = new[] { 500000, 250000, 100000 }.Select(c => new { possibleRewards = new[] { Possible("CHIPS", c) } }), topPlayers = TopPlayers(null) });
		}

		/// <summary>The leaderboard rows: the rivals and this season's players (or only the one given), best first.</summary>
		private List<(int id, string name, int token, int trophies, long xp)> Ranking(PlayerState only)
		{
			return Rivals.Select((r, i) => (id: 900001 + i, name: r.name, token: 1 + i, trophies: r.trophies, xp: 0L))
				.Concat(_players.Where(p => (only == null ? p.SeasonId == _seasonId && p.Level >= TYCOON_UNLOCK : p == only) && p.Trophies > 0).Select(p => (id: p.Id, name: p.FirstName, token: p.ActiveTokenId, trophies: p.Trophies, xp: p.TycoonXp)))
				.OrderByDescending(r => r.trophies).ThenByDescending(r => r.xp).Take(50).ToList();
		}

		private IEnumerable<object> TopPlayers(PlayerState only)
		{
			return Ranking(only).Select(r => new { playerId = r.id, playerName = r.name, playerTokenId = r.token, playerTierData = TierIndex(r.trophies) + 1, trophyCount = r.trophies, tycoonXP = r.xp }).ToList();
		}

		/// <summary>The rating: feedback asked after the 50th spin until given, the store's review page while the server offers it.</summary>
		private static JObject RatingModel(PlayerState p)
		{
			return Model("RatingModel", new { rateUsPopupUp = false, showFeedback = p.Spins >= 50 && !p.RatingGiven, callOSRate = p.OfferOSRate, possibleReward = new[] { Possible("CHIPS", 5000) } });
		}

		private static JObject StatsAttributesModel(PlayerState p)
		{
			return Model("StatsAttributesModel", new { uuid = p.Uuid, platformInstallDate = p.InstallDate, consecutiveDaysPlayed = 1, createDate = p.InstallDate, purchases = p.Purchases, level = p.Level, levelTrack = p.Level, sessionSpins = p.Spins });
		}

		#endregion

		#region Requests

		private List<JObject> TokenSet(PlayerState p, int tokenId)
		{
			if (!p.Tokens.Contains(tokenId))
				throw new BadRequestException("token " + tokenId + " is not owned");
			p.ActiveTokenId = tokenId;
			return new List<JObject> { PlayerModel(p) };
		}

		private List<JObject> ClaimDailyBonus(PlayerState p)
		{
			if (Now < p.BonusNextTime)
				throw new BadRequestException("daily bonus not available");
			p.BonusDay = BonusDay(p);
			p.BonusNextTime = Now + DAY;
			var baseReward = new[] { Reward("CHIPS", p.BonusDay * 5000) };
			var chance = p.BonusDay == 5 ? new[] { Reward("CHIPS", 10000) } : new object[0];
			p.Credits += p.BonusDay * 5000 + (p.BonusDay == 5 ? 10000 : 0);
			object card = p.BonusDay == 5 ? new { asset = "chance_bank_error", copy = "Bank error in your favor. Collect 10,000 coins!" } : null;
			return new List<JObject> { PlayerModel(p), DailyBonusModel(p), Model("DailyBonusRewardModel", new { baseReward = baseReward, chanceCardInfo = card, chanceCardReward = chance }) };
		}

		private List<JObject> MailboxClaim(PlayerState p, string[] ids)
		{
			var rewards = new List<Gift>();
			foreach (Gift gift in p.Inbox.Where(g => ids.Contains(g.Id)).ToList())
			{
				bool playerGift = gift.Type == "gift" && gift.SubType == "gift";
				if (gift.Type == "income" ? gift.AvailableAt > Now : playerGift && p.GiftsAcceptedToday >= GIFTS_MAX_DAILY)
					continue;
				if (gift.Reward == "CHIPS")
					p.Credits += gift.Amount;
				else
					p.Bucks += (int)gift.Amount;
				rewards.Add(gift);
				if (gift.Type == "income")
					gift.AvailableAt = (long)Now + gift.Interval;
				else
					p.Inbox.Remove(gift);
				if (playerGift)
					p.GiftsAcceptedToday++;
			}
			return new List<JObject> { Model("RewardsOpenedModel", new { rewards = rewards.GroupBy(g => g.Reward).Select(r => Reward(r.Key, r.Sum(g => g.Amount))) }), PlayerModel(p), MailboxModel(p) };
		}

		private List<JObject> GiftSend(PlayerState p, string[] recipients)
		{
			var sent = new List<object>();
			foreach (string facebookId in recipients.Except(p.GiftsGivenToday).ToList())
			{
				p.GiftsGivenToday.Add(facebookId);
				string id = string.Format("gift_{0}_{1}_{2}", p.Id, facebookId, (long)Now);
				sent.Add(new { id = id, facebookId = facebookId });
				PlayerState friend = _players.FirstOrDefault(x => x.FacebookId == facebookId);
				if (friend != null)
					friend.Inbox.Add(new Gift { Id = id, SubType = "gift", Name = p.FirstName, Message = p.FirstName + " has sent you a gift!", Sender = p.FacebookId ?? p.Id.ToString(), Amount = 1000, AvailableAt = (long)Now, ExpiresAt = (long)Now + 7 * DAY });
			}
			return new List<JObject> { Model("GiftsGivenModel", new { giftIds = sent }), GiftingModel(p) };
		}

		private List<JObject> FromInvite(string inviterFacebookId)
		{
			PlayerState inviter = _players.FirstOrDefault(x => x.FacebookId == inviterFacebookId);
			if (inviter != null)
				inviter.Inbox.Add(new Gift { Id = "invite_" + inviterFacebookId + "_" + (long)Now, SubType = "invite_reward", Name = "Invite Reward", Message = "A friend accepted your invite!", Amount = 10000, AvailableAt = (long)Now, ExpiresAt = (long)Now + 7 * DAY });
			return new List<JObject>();
		}

		private List<JObject> GameLoad(PlayerState p, int slotId)
		{
			var slot = Slots.FirstOrDefault(s => s.id == slotId);
			if (slot.id == 0)
				throw new BadRequestException("unknown slot " + slotId);
			if (p.Level < slot.level && !InPreview(p, slotId))
				throw new BadRequestException("slot " + slotId + " is locked");
			p.LastSlotId = slotId;
			long[] bets = BetsPerLine(p.Level);
			return new List<JObject> { PlayerModel(p), Model("GameLoadModel", new { referenceId = ++_gameLoads, betsPerLine = bets, defaultBet = bets[0], scriptedSpins = new object[0] }) };
		}

		/// <summary>The server decides the win; the answer, with the player's store list (whose update spawns the slot dashboard's
		/// widgets) and the rating when it is due, ends with the spin's own entry for the slot stand-in.</summary>
		private List<JObject> Spin(PlayerState p, int slotId, long bet)
		{
			if (slotId != p.LastSlotId)
				throw new BadRequestException("slot " + slotId + " is not loaded");
			if (bet <= 0 || bet > p.Credits)
				throw new BadRequestException("not enough credits for bet " + bet);
			// one spin in fifty is a big win, 10 to 30 times the bet (the slots' big-win tiers start at 10 times)
			int roll = _random.Next(50);
			long win = p.NextWins.Count > 0 ? p.NextWins.Dequeue() : roll < 30 ? 0 : roll < 40 ? bet : roll < 45 ? bet * 2 : roll < 49 ? bet * 5 : bet * _random.Next(10, 31);
			p.Credits += win - bet;
			p.Spins++;
			foreach (ChallengeState c in p.Challenges.Where(c => c.Active))
			{
				var d = Pool(c.Id);
				if (d.slotId != 0 && d.slotId != slotId)
					continue;
				c.Spins++;
				c.Bet += (int)bet;
				c.Progress = Math.Min(d.goal, c.Progress + (d.type == "spins" ? 1 : d.type == "wins" ? (win > 0 ? 1 : 0) : d.type == "coins_won" ? (int)win : (int)bet));
			}
			var models = new List<JObject> { PlayerModel(p), StoreListModel(p) };
			int earned = 0;
			if (p.Level >= TYCOON_UNLOCK)
			{
				for (p.TycoonXp += bet; p.TycoonXp >= TYCOON_XP; p.TycoonXp -= TYCOON_XP)
					earned++;
				p.Trophies += earned;
				p.AllTimeTrophies += earned;
			}
			models.Add(TycoonModel(p));
			models.Add(ChallengeModel(p));
			int oldLevel = p.Level;
			for (p.Xp += (long)(bet * XP_PER_CREDIT); p.Level < MAX_LEVEL && p.Xp >= NextLevelXp(p.Level); p.Level++)
				p.Xp -= NextLevelXp(p.Level);
			if (p.Level > oldLevel)
			{
				long coins = Enumerable.Range(oldLevel + 1, p.Level - oldLevel).Sum(l => 10000L * l);
				p.Credits += coins;
				models[0] = PlayerModel(p);
				models.Add(Model("LevelUpModel", new { rewards = new[] { Reward("CHIPS", coins) }, levelsGained = p.Level - oldLevel, newLevel = p.Level, betsPerLine = BetsPerLine(p.Level),
					slotsUnlocked = Slots.Where(s => s.level > oldLevel && s.level <= p.Level).Select(s => s.id), denomsChanged = BetsPerLine(oldLevel).Length != BetsPerLine(p.Level).Length }));
				models.Add(GameListModel(p));
			}
			if (earned > 0)
			{
				p.Credits += 1000 * earned;
				models[0] = PlayerModel(p);
				int tier = TierIndex(p.Trophies);
				models.Add(Model("TycoonModeTrophiesEarnedModel", new { trophiesEarned = earned, currentTier = tier >= 0 ? Tier(Tiers[tier]) : null, nextTier = Tier(Tiers[Math.Min(tier + 1, Tiers.Length - 1)]), endDate = Date(_seasonEnd), rewards = new[] { Reward("CHIPS", 1000 * earned) } }));
			}
			JObject rating = RatingModel(p);
			if ((bool)rating["showFeedback"] || (bool)rating["callOSRate"])
				models.Add(rating);
			models.Add(Model("RENNOTIA.Foundation.Slot.SlotSpinModel, Sdks", new { slotId = slotId, bet = bet, win = win, credits = p.Credits }));
			return models;
		}

		private List<JObject> ChallengeSelect(PlayerState p, string challengeId)
		{
			ChallengeState chosen = p.Challenges.FirstOrDefault(c => c.Id == challengeId);
			if (chosen == null)
				throw new BadRequestException("challenge " + challengeId + " is not offered");
			foreach (ChallengeState c in p.Challenges)
				c.Active = c == chosen;
			return new List<JObject> { ChallengeModel(p) };
		}

		private List<JObject> ChallengeReroll(PlayerState p)
		{
			if (p.Credits < REROLL_COST)
				throw new BadRequestException("not enough credits to reroll");
			p.Credits -= REROLL_COST;
			p.NewChallengeIds.Clear();
			foreach (ChallengeState c in p.Challenges.Where(c => !c.Active).ToList())
			{
				OfferChallenge(p);
				p.Challenges.Remove(c);
			}
			return new List<JObject> { PlayerModel(p), TaskListModel(p), ChallengeInfoModel(p), ChallengeModel(p) };
		}

		private List<JObject> ChallengeClaim(PlayerState p, string challengeId)
		{
			ChallengeState c = p.Challenges.FirstOrDefault(x => x.Id == challengeId);
			if (c == null || c.Progress < Pool(c.Id).goal)
				throw new BadRequestException("challenge " + challengeId + " is not complete");
			int bucks = Pool(c.Id).bucks;
			p.Bucks += bucks;
			p.NewChallengeIds.Clear();
			OfferChallenge(p);
			p.Challenges.Remove(c);
			return new List<JObject> { Model("ChallengeRewardModel", new { rewards = new[] { Reward("MONOPOLY_BUCKS", bucks) } }), PlayerModel(p), TaskListModel(p), ChallengeInfoModel(p), ChallengeModel(p) };
		}

		private List<JObject> CompleteQuest(PlayerState p)
		{
			if (p.QuestIndex >= Quests.Length)
				throw new BadRequestException("no current quest");
			var q = Quests[p.QuestIndex];
			if (p.Bucks < q.cost)
				throw new BadRequestException("not enough Monopoly Bucks");
			p.Bucks -= q.cost;
			p.Credits += q.coins;
			p.BuildingStates[q.block] = (p.BuildingStates.TryGetValue(q.block, out int state) ? state : 0) + 1;
			p.QuestIndex++;
			p.QuestViewed = false;
			// the lobby of the quest's world, a pan to its block, a word from the NPC, a cut back to the block, its upgrade, the reward
			var sequence = new object[]
			{
				new { type = "goToLobby", worldId = 1 },
				new { type = "goToBlock", asset = q.block, worldId = 1 },
				new { type = "npcDialog", messageText = "Great work! " + q.name + " is open for business.", image = "npc_mrmonopoly", imagePosition = "left", worldId = 1 },
				new { type = "cutToBlock", asset = q.block, worldId = 1 },
				new { type = "buildingUpgrade", asset = q.block, skipPan = false, worldId = 1 },
				new { type = "questReward", eRewards = new[] { new { id = RewardId("CHIPS"), quantity = q.coins, type = "standard", internalName = "CHIPS" } }, worldId = 1 },
			};
			return new List<JObject> { PlayerModel(p), QuestModel(p), Model("QuestCompleteModel", new { dialogEventSequence = sequence }) };
		}

		/// <summary>The Google order id inside a receipt's base64 <c>data</c> (the purchase's original JSON).</summary>
		private static string OrderId(string data)
		{
			try
			{
				string orderId = (string)JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(data)))["orderId"];
				if (!string.IsNullOrEmpty(orderId))
					return orderId;
			}
			catch (Exception e) when (e is FormatException || e is Newtonsoft.Json.JsonException)
			{
			}
			throw new BadRequestException("bad field data");
		}

		private List<JObject> VerifyPayment(PlayerState p, Fields f, string transactionId)
		{
			string productId = f.Get("productId");
			var item = Stores.SelectMany(s => s.items).FirstOrDefault(i => PRODUCT_PREFIX + i.product == productId);
			if (item.product == null)
				throw new BadRequestException("unknown product " + productId);
			if (!p.Transactions.Add(transactionId))
				throw new BadRequestException("transaction " + transactionId + " was already used");
			p.Credits += item.coins;
			p.Bucks += item.bucks;
			p.Purchases++;
			p.LastPurchaseDate = Date(DateTime.UtcNow);
			var rewards = item.bucks > 0 ? new[] { Reward("CHIPS", item.coins), Reward("MONOPOLY_BUCKS", item.bucks) } : new[] { Reward("CHIPS", item.coins) };
			return new List<JObject> { PlayerModel(p), Model("PurchaseRewardModel", new { status = 2, platformSpecificId = productId, costPennies = (long)Math.Round(item.cost * 100), transactionId = transactionId, rewards = rewards }) };
		}

		private List<JObject> GaveFeedback(PlayerState p, int stars)
		{
			if (stars < 0 || stars > 5)
				throw new BadRequestException("bad stars " + stars);
			if (p.RatingGiven)
				return new List<JObject>();
			p.RatingGiven = true;
			if (stars == 0)
				return new List<JObject>(); // closed without a rating: not asked again, no reward
			p.Credits += 5000;
			return new List<JObject> { PlayerModel(p), Model("RatingRewardModel", new { rewards = new[] { Reward("CHIPS", 5000) } }) };
		}

		private List<JObject> UserSetData(PlayerState p, string fullName, string email)
		{
			int space = fullName.IndexOf(' ');
			p.FirstName = space > 0 ? fullName.Substring(0, space) : fullName;
			p.LastName = space > 0 ? fullName.Substring(space + 1) : string.Empty;
			p.Email = email;
			return new List<JObject> { PlayerModel(p) };
		}

		/// <summary>Starts a new season when the old one ended; a player of an ended season is paid at the <c>tycoon_mode</c> refresh.</summary>
		private void CheckSeason()
		{
			if (DateTime.UtcNow < _seasonEnd)
				return;
			_seasonId++;
			_seasonStart = DateTime.UtcNow;
			_seasonEnd = DateTime.UtcNow.Date.AddDays(8);
		}

		private List<JObject> TycoonRefresh(PlayerState p)
		{
			var models = new List<JObject>();
			if (p.SeasonId != _seasonId)
			{
				int tier = TierIndex(p.Trophies);
				var tierRewards = tier >= 0 ? new[] { SeasonReward(Tiers[tier].reward, Tiers[tier].amount) } : new object[0];
				int place = Ranking(p).FindIndex(r => r.id == p.Id);
				var boardRewards = place >= 0 && place < 3 ? new[] { SeasonReward("CHIPS", new[] { 500000, 250000, 100000 }[place]) } : new object[0];
				if (tier >= 0)
				{
					if (Tiers[tier].reward == "CHIPS")
						p.Credits += Tiers[tier].amount;
					else
						p.Bucks += Tiers[tier].amount;
				}
				if (place >= 0 && place < 3)
					p.Credits += new[] { 500000, 250000, 100000 }[place];
				models.Add(Model("TycoonModeSeasonRewardModel", new { trophyCount = p.Trophies, currentTier = tier >= 0 ? Tier(Tiers[tier]) : new { name = (string)null }, tierERewards = tierRewards, leaderboardRewards = boardRewards, topPlayers = TopPlayers(p) }));
				p.Trophies = 0;
				p.TycoonXp = 0;
				p.SeasonId = _seasonId;
				models.Insert(0, PlayerModel(p));
			}
			models.Insert(0, TycoonModel(p));
			return models;
		}

		#endregion

		#region Helpers

		private static (string id, string title, string type, int goal, int slotId, int bucks) Pool(string id)
		{
			return ChallengePool.First(c => c.id == id);
		}

		private static void OfferChallenge(PlayerState p)
		{
			for (int i = 0; i < ChallengePool.Length; i++)
			{
				var d = ChallengePool[(p.NextChallenge + i) % ChallengePool.Length];
				if (p.Challenges.Any(c => c.Id == d.id))
					continue;
				p.Challenges.Add(new ChallengeState { Id = d.id });
				p.NewChallengeIds.Add(d.id);
				p.NextChallenge = (p.NextChallenge + i + 1) % ChallengePool.Length;
				return;
			}
		}

		private static int BonusDay(PlayerState p)
		{
			return Now < p.BonusNextTime + DAY ? Math.Min(p.BonusDay + 1, 5) : 1;
		}

		private static long NextLevelXp(int level)
		{
			return 1000L * level;
		}

		private static long[] BetsPerLine(int level)
		{
			return level < 3 ? new long[] { 100, 250, 500, 1000 } : new long[] { 100, 250, 500, 1000, 2500, 5000 };
		}

		private static int TierIndex(int trophies)
		{
			int index = -1;
			for (int i = 0; i < Tiers.Length; i++)
				if (trophies >= Tiers[i].trophies)
					index = i;
			return index;
		}

		private static object Tier((string name, int trophies, string reward, int amount) t)
		{
			return new { name = t.name, icon = "tier_" + t.name.ToLower(), requiredTrophies = t.trophies, rewards = new[] { Possible(t.reward, t.amount) } };
		}

		private static int RewardId(string name)
		{
			switch (name)
			{
				case "CHIPS": return 1;
				case "XP": return 2;
				case "MONOPOLY_BUCKS": return 3;
				default: return 4;
			}
		}

		private static object Possible(string name, long amount)
		{
			return new { id = RewardId(name), internalName = name, min = amount, max = amount };
		}

		/// <summary>A season reward: a standard reward (its icon in the common sprite book).</summary>
		private static object SeasonReward(string name, long amount)
		{
			return new { id = RewardId(name), quantity = amount, type = "standard", internalName = name };
		}

		private static object Reward(string name, long amount)
		{
			return new { id = RewardId(name), quantity = amount, type = name, internalName = name };
		}

		private static string Date(DateTime time)
		{
			return time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		private static void QuestSet(Fields f)
		{
			if (f.Long("questSetId") != 1)
				throw new BadRequestException("unknown quest set " + f.Get("questSetId"));
		}

		#endregion
	}
}
