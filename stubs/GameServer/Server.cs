// Stand-in for the game's server: its routes, the players' records, the mail it holds for them, its schedules, and the
// processing of the command batches and immediate commands through the project's own command classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using UnityCommon;

namespace ServerStandIn
{
    public class Server
    {
        // The commands by code, as CommandRegister registers them (its list is generated from these attributes).
        static readonly Dictionary<int, Type> commands = typeof(CommandRegister).Assembly.GetTypes()
            .Where(t => t.GetCustomAttribute<RegisterCommandAttribute>() != null)
            .ToDictionary(t => t.GetCustomAttribute<RegisterCommandAttribute>().Code);

        readonly string data, accounts, dlcUrl, schedules;
        readonly int dlcVersion;

        public Server(string data, string auth, string dlcUrl, int dlcVersion, string apk)
        {
            this.data = data;
            this.dlcUrl = dlcUrl;
            this.dlcVersion = dlcVersion;
            accounts = Path.Combine(auth.StartsWith("file://") ? auth.Substring(7) : auth, "accounts");
            string file = Path.Combine(data, "schedules.json");
            if (!File.Exists(file)) file = Path.Combine(apk, "schedules.json"); // the schedules shipped beside the DLC
            schedules = File.Exists(file) ? File.ReadAllText(file) : "{\"s\":[],\"m\":[],\"sa\":[]}";
            var held = JObject.Parse(schedules);
            foreach (var init in new[] { "InitSchedules:s", "InitMissionSchedules:m", "InitSaleSchedules:sa" }.Select(s => s.Split(':')))
            {
                var method = typeof(Schedules).GetMethod(init[0], BindingFlags.Instance | BindingFlags.NonPublic);
                method.Invoke(Schedules.Instance, new[] { held[init[1]].ToObject(method.GetParameters()[0].ParameterType) });
            }
        }

        public int Answer(string method, string path, Func<string, string> header, string body, out string reply, out ulong? next)
        {
            reply = string.Empty;
            next = null;
            if (method == "POST" && path.StartsWith("/metrics/"))
            {
                // The metrics service's part: each batch the game posts is kept, a line each.
                File.AppendAllText(Path.Combine(data, "metrics.log"), body.Replace("\n", " ") + "\n");
                return 200;
            }
            string account = Account(header("Authorization"));
            if (account == null)
            {
                return 401;
            }
            var route = path.Trim('/').Split('/');
            var player = Load(account);
            if (method == "GET" && route.Length == 2 && route[0] == "player")
            {
                if (route[1] != account)
                {
                    return 403;
                }
                next = player.requestNumber;
                reply = JsonConvert.SerializeObject(player);
                return 200;
            }
            if (method == "GET" && route.Length == 4 && route[0] == "dlc")
            {
                reply = new JObject { ["url"] = dlcUrl, ["static_data_version"] = dlcVersion }.ToString(Formatting.None);
                return 200;
            }
            if (method == "GET" && route.Length == 4 && route[0] == "schedules")
            {
                reply = schedules;
                return 200;
            }
            if (method != "POST" || route[0] != "commands" || route.Length > 2 || (route.Length == 2 && route[1] != "immediate"))
            {
                return 404;
            }
            if (header("IgnoreRequestNumber") != "true" && header("RequestNumber") != player.requestNumber.ToString())
            {
                return 409;
            }

            var context = new GameContext(player, StaticData.Instance, new ExternalStateProcessor());
            var notifications = new JArray();
            if (route.Length == 2)
            {
                reply = Immediate(JsonConvert.DeserializeObject<CommandPair>(body), context, notifications);
            }
            else
            {
                long processed = 0;
                foreach (var pair in JObject.Parse(body)["commands"].ToObject<CommandPair[]>())
                {
                    var command = (IClientAsyncCommand)Read(pair);
                    try
                    {
                        if (!command.Validate(context).ShouldProcessCommand)
                        {
                            break;
                        }
                        command.Process(context);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                        break;
                    }
                    processed++;
                    Notify(command, context, notifications);
                }
                reply = new JObject { ["ProcessedCommandsCount"] = processed, ["EncodedServerNotifications"] = Encode(notifications) }.ToString(Formatting.None);
            }
            next = ++player.requestNumber;
            Save(player);
            return 200;
        }

        // The account whose valid token the request bears, as the sign-in service keeps them.
        string Account(string authorization)
        {
            const string bearer = "Bearer ";
            if (authorization == null || !authorization.StartsWith(bearer) || authorization.Length == bearer.Length || !Directory.Exists(accounts))
            {
                return null;
            }
            string token = authorization.Substring(bearer.Length);
            return Directory.GetFiles(accounts).Where(f => File.ReadAllText(f).Trim() == token).Select(Path.GetFileName).FirstOrDefault();
        }

        string RecordPath(string id) { return Path.Combine(data, "players", id + ".json"); }

        IEnumerable<PlayerConfig> Records() { return Directory.GetFiles(Path.Combine(data, "players")).Select(f => PlayerConfig.create(File.ReadAllText(f))); }

        // A player's record; the first load creates it as the client would for a new account.
        PlayerConfig Load(string id)
        {
            if (File.Exists(RecordPath(id)))
            {
                return PlayerConfig.create(File.ReadAllText(RecordPath(id)));
            }
            var player = new PlayerConfig(id) { playerID = id };
            player.Initialize(StaticData.Instance, Environment.TickCount);
            Save(player);
            return player;
        }

        void Save(PlayerConfig player)
        {
            Directory.CreateDirectory(Path.Combine(data, "players"));
            File.WriteAllText(RecordPath(player.playerID), JsonConvert.SerializeObject(player));
        }

        static object Read(CommandPair pair)
        {
            if (!commands.TryGetValue(pair.code, out Type type))
            {
                throw new ArgumentException("Invalid command code: " + pair.code);
            }
            var command = pair.command.ToObject(type);
            (command as IDeserializationPostProcessor)?.PostProcess();
            return command;
        }

        static string Encode(JArray notifications) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(notifications.ToString(Formatting.None))); }

        static void Add(JArray notifications, int code, object notification)
        {
            notifications.Add(new JObject { ["code"] = code, ["command"] = JObject.FromObject(notification) });
        }

        // What a processed command asks the server for: the mail it holds, the arena missions (again with the new tier after a
        // season's rewards, and the score after one), the daily missions.
        void Notify(IClientAsyncCommand command, GameContext context, JArray notifications)
        {
            var player = context.Player;
            if (command is GetMailboxCommand mailbox)
            {
                string held = Path.Combine(data, "mail", player.playerID + ".json");
                if (File.Exists(held))
                {
                    player.mailbox.AddMail(JsonConvert.DeserializeObject<List<DalleNiaMail>>(File.ReadAllText(held)));
                    File.Delete(held);
                }
                var known = mailbox.currentIDs ?? new List<ulong>();
                var mail = player.mailbox.mailMessages.Where(m => !known.Contains(m.ID)).ToList();
                if (mail.Count > 0)
                {
                    Add(notifications, NewMailNotification.NotificationCode, new { mail });
                }
            }
            else if (command is GetArenaMissions || command is CollectArenaRewards)
            {
                var chain = context.Data.allEventMissionChains.GetMissionChainStatic(MissionChainData.MissionType.ARENA);
                if (player.arenaMissions.Count == 0 && chain != null)
                {
                    player.arenaMissions = chain.gameData.missionStatics.Select((m, i) => new ArenaMissionData { ID = i }).ToList();
                    player.ArenaTier = Math.Max(player.ArenaTier, 1); // a new arena player starts at tier 1
                }
                // The season's result collected: the player moves to the tier that CollectArenaRewards computed, 0 included.
                if (command is CollectArenaRewards collect)
                {
                    player.ArenaTier = collect.newTier;
                }
                ArenaScore(player);
                Add(notifications, ArenaMissionsNotification.NotificationCode, new
                {
                    currentTier = player.ArenaTier, bestScore = player.BestArenaScore, currentScore = player.CurrentArenaScore,
                    percentile = player.ArenaResult, totalWins = player.TotalArenaWins, missions = player.arenaMissions,
                });
            }
            else if (command is LastCompletedArenaMission)
            {
                ArenaScore(player);
            }
            else if (command is GetDailyMissions)
            {
                Add(notifications, DailyMissionsNotification.NotificationCode, new DailyMissionsNotification(player.dailyMissions));
            }
        }

        // The streak's score: each mission's as LastCompletedArenaMission records it, added up as
        // PlayerConfig.SetArenaMissionComplete adds them.
        static void ArenaScore(PlayerConfig player)
        {
            player.CurrentArenaScore = player.arenaMissions.Sum(m => m.score);
            player.BestArenaScore = Math.Max(player.BestArenaScore, player.CurrentArenaScore);
        }

        // An immediate command: validated and answered from the records; no purchase is verified (unpaid).
        string Immediate(CommandPair pair, GameContext context, JArray notifications)
        {
            var command = Read(pair);
            var type = command.GetType().GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IClientImmediateCommand<>));
            var code = (ValidationCode)type.GetMethod("Validate").Invoke(command, new object[] { context });
            object response = null;
            string error = code.ShouldProcessCommand ? null : "Invalid command: " + code.Name;
            if (error == null && command is EnterArenaBattle arena)
            {
                response = new EnterArenaBattleResponse { opponents = Opponents(context.Player, context.Data) };
                if (arena.mid >= 0 && arena.mid < context.Player.arenaMissions.Count)
                {
                    context.Player.SetArenaMissionOpponents(arena.mid, ((EnterArenaBattleResponse)response).opponents);
                }
            }
            else if (error == null && command is GetLeaderboardCommand)
            {
                response = new GetLeaderboardResponse
                {
                    topPlayers = Records().OrderByDescending(p => p.BestArenaScore).Take(100).Select((p, i) => new LeaderboardPlayerData
                    {
                        rank = i + 1, name = p.name, score = p.BestArenaScore, avatarId = (int)p.avatarId, avatarBorderId = p.selectedAvatarBorder,
                    }).ToList(),
                };
            }
            else if (error == null)
            {
                error = "The purchase is not paid";
            }
            if (error == null)
            {
                type.GetMethod("Process").Invoke(command, new[] { response, context });
            }
            return new JObject
            {
                ["IsError"] = error != null,
                ["Response"] = error != null ? JsonConvert.SerializeObject(new ErrorResponse { message = error }) : JsonConvert.SerializeObject(response),
                ["EncodedServerNotifications"] = Encode(notifications),
            }.ToString(Formatting.None);
        }

        // Up to three other players nearest in arena score, each with its first team and their cards as the record holds
        // them (PlayerConfig.GetPlayerTeamLoadout); with nobody else, the player's own.
        List<ArenaOpponentData> Opponents(PlayerConfig player, StaticData data)
        {
            var others = Records().Where(p => p.playerID != player.playerID).OrderBy(p => Math.Abs(p.BestArenaScore - player.BestArenaScore)).Take(3).ToList();
            return (others.Count > 0 ? others : new List<PlayerConfig> { player }).Select((p, i) =>
            {
                var team = p.GetPlayerTeamLoadout(data);
                return new ArenaOpponentData(i, p.playerID, p.name, p.ArenaTier, p.level, GameConstants.GetTeamValue(team), p.CurrentTeam.leaderBonusId, (int)p.avatarId, p.selectedAvatarBorder, team);
            }).ToList();
        }
    }
}
