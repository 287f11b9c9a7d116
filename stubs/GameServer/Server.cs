// Stand-in for the game's server (not available here): answers the client's /api/info/ requests from memory,
// and keeps its players and used purchase tokens in a JSON file when it is given one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class Server
    {
        private const string ApiPrefix = "/api/info/";

        private readonly object _lock = new object();
        private readonly Dictionary<string, Player> _players = new Dictionary<string, Player>();
        private readonly HashSet<string> _usedTokens = new HashSet<string>();
        private readonly Dictionary<string, GiftCode> _giftCodes;
        private readonly string _shopJson;
        private readonly string _playersFile;
        private HttpListener _listener;
        private Thread _acceptThread;

        /// <param name="playersFile">Where the players are kept between runs; without it, in memory only.</param>
        public Server(string dataDir = null, string playersFile = null)
        {
            string dir = string.IsNullOrEmpty(dataDir) ? AppContext.BaseDirectory : dataDir;
            _giftCodes = LoadGiftCodes(Path.Combine(dir, "giftcodes.json"));
            _shopJson = LoadShop(Path.Combine(dir, "shop.json"));
            _playersFile = playersFile;
            if (_playersFile != null && File.Exists(_playersFile))
            {
                var saved = JsonConvert.DeserializeObject<Saved>(File.ReadAllText(_playersFile));
                foreach (Player player in saved.Players)
                {
                    _players[player.DeviceId] = player;
                }
                _usedTokens.UnionWith(saved.UsedTokens);
            }
        }

        public IReadOnlyDictionary<string, Player> Players
        {
            get
            {
                lock (_lock)
                {
                    return new Dictionary<string, Player>(_players);
                }
            }
        }

        public void Start(int port)
        {
            if (_listener != null)
            {
                throw new InvalidOperationException("The server is already running.");
            }

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            _listener = listener;
            _acceptThread = new Thread(() => AcceptLoop(listener));
            _acceptThread.IsBackground = true;
            _acceptThread.Name = "GameServer accept";
            _acceptThread.Start();
        }

        public void Stop()
        {
            HttpListener listener = Interlocked.Exchange(ref _listener, null);
            if (listener == null)
            {
                return;
            }

            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            _acceptThread = null;
        }

        private void AcceptLoop(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // Stop() closes the listener, which ends GetContext with an exception.
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string method = request.HttpMethod.ToUpperInvariant();
            string path = request.Url.AbsolutePath;
            int status;
            string body;
            try
            {
                (status, body) = Route(method, path, request);
            }
            catch (BadRequestException)
            {
                (status, body) = (400, null);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("GameServer error: " + ex);
                (status, body) = (500, null);
            }

            // Each POST answered 200 changed what the server keeps.
            if (method == "POST" && status == 200)
            {
                lock (_lock)
                {
                    Save();
                }
            }

            try
            {
                HttpListenerResponse response = context.Response;
                response.StatusCode = status;
                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    response.ContentType = "application/json; charset=utf-8";
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    response.ContentLength64 = 0;
                }
                response.Close();
            }
            catch (Exception)
            {
                // The client went away; nothing to do.
            }
            Console.WriteLine(method + " " + path + " " + status);
        }

        private (int, string) Route(string method, string path, HttpListenerRequest request)
        {
            if (!path.StartsWith(ApiPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return (404, null);
            }

            string route = path.Substring(ApiPrefix.Length).TrimEnd('/').ToLowerInvariant();
            string deviceId = request.Headers["deviceId"] ?? "";
            switch (method + " " + route)
            {
                case "GET connectiontest":
                    return (200, null);
                case "GET login":
                    return Login(deviceId);
                case "POST register":
                    return Register(deviceId, ReadBody(request));
                case "POST setcurrency":
                    return SetCurrency(deviceId, ReadBody(request));
                case "POST changedeck":
                    return SetList(deviceId, ReadBody(request), "deck", (p, a) => p.UnitInfos = a);
                case "POST setitems":
                    return SetList(deviceId, ReadBody(request), "items", (p, a) => p.UserItems = a);
                case "POST settiles":
                    return SetList(deviceId, ReadBody(request), "userTiles", (p, a) => p.UserTiles = a);
                case "POST user/changename":
                    return ChangeName(deviceId, ReadBody(request));
                case "POST user/setgiftcode":
                    return SetGiftCode(deviceId, ReadBody(request));
                case "GET shop":
                    return Shop(deviceId);
                case "POST shop/purchase":
                    return Purchase(ReadBody(request));
                case "GET leaderboard":
                    return Leaderboard(deviceId);
                case "GET myleaderboard":
                    return MyLeaderboard(deviceId);
                default:
                    return (404, null);
            }
        }

        private (int, string) Login(string deviceId)
        {
            lock (_lock)
            {
                if (!_players.TryGetValue(deviceId, out Player player))
                {
                    return (404, null);
                }

                var user = new JObject
                {
                    ["Name"] = player.Name,
                    ["Coin"] = player.Coin,
                    ["Gem"] = player.Gem,
                    ["Score"] = player.Score,
                    ["UnitInfos"] = player.UnitInfos.DeepClone(),
                    ["UserItems"] = player.UserItems.DeepClone(),
                    ["testGroup"] = player.testGroup
                };
                return (200, user.ToString(Formatting.None));
            }
        }

        private (int, string) Register(string headerDeviceId, JObject body)
        {
            string deviceId = GetString(body, "deviceId");
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = headerDeviceId;
            }
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new BadRequestException();
            }
            string name = GetString(body, "name");

            lock (_lock)
            {
                if (_players.TryGetValue(deviceId, out Player player))
                {
                    if (name != null)
                    {
                        player.Name = name;
                    }
                }
                else
                {
                    player = new Player
                    {
                        DeviceId = deviceId,
                        Name = name ?? "Guest",
                        testGroup = _players.Count % 2
                    };
                    _players.Add(deviceId, player);
                }
            }
            return (200, null);
        }

        private (int, string) SetCurrency(string deviceId, JObject body)
        {
            int currencyType = GetInt(body, "currencyType");
            int amount = GetInt(body, "amount");
            if (currencyType < 0 || currencyType > 2)
            {
                throw new BadRequestException();
            }

            lock (_lock)
            {
                if (!_players.TryGetValue(deviceId, out Player player))
                {
                    return (404, null);
                }

                if (currencyType == 0)
                {
                    player.Coin = amount;
                }
                else if (currencyType == 1)
                {
                    player.Gem = amount;
                }
                else
                {
                    player.Score = amount;
                }
            }
            return (200, null);
        }

        private (int, string) SetList(string deviceId, JObject body, string field, Action<Player, JArray> store)
        {
            JToken token = body.GetValue(field, StringComparison.OrdinalIgnoreCase);
            JArray list;
            if (token == null || token.Type == JTokenType.Null)
            {
                list = new JArray();
            }
            else if (token is JArray array)
            {
                list = (JArray)array.DeepClone();
            }
            else
            {
                throw new BadRequestException();
            }

            lock (_lock)
            {
                if (!_players.TryGetValue(deviceId, out Player player))
                {
                    return (404, null);
                }
                store(player, list);
            }
            return (200, null);
        }

        private (int, string) ChangeName(string deviceId, JObject body)
        {
            string name = GetString(body, "name");
            if (name == null)
            {
                throw new BadRequestException();
            }

            lock (_lock)
            {
                if (!_players.TryGetValue(deviceId, out Player player))
                {
                    return (404, null);
                }
                player.Name = name;
            }
            return (200, null);
        }

        private (int, string) SetGiftCode(string deviceId, JObject body)
        {
            string code = GetString(body, "code");
            if (code == null)
            {
                throw new BadRequestException();
            }

            lock (_lock)
            {
                if (!_players.TryGetValue(deviceId, out Player player))
                {
                    return (404, null);
                }
                if (!_giftCodes.TryGetValue(code.Trim(), out GiftCode gift))
                {
                    return (404, null);
                }
                if (!player.UsedCodes.Add(gift.Code))
                {
                    return (201, null);
                }

                var reply = new JObject
                {
                    ["Currency"] = gift.Currency,
                    ["Amount"] = gift.Amount
                };
                return (200, reply.ToString(Formatting.None));
            }
        }

        private (int, string) Shop(string deviceId)
        {
            lock (_lock)
            {
                if (!_players.ContainsKey(deviceId))
                {
                    return (404, null);
                }
            }
            return (200, _shopJson);
        }

        private (int, string) Purchase(JObject body)
        {
            GetString(body, "shopName");
            string token = GetString(body, "token");
            if (string.IsNullOrEmpty(token))
            {
                return (403, null);
            }

            lock (_lock)
            {
                return _usedTokens.Add(token) ? (200, null) : (403, null);
            }
        }

        private (int, string) Leaderboard(string deviceId)
        {
            lock (_lock)
            {
                List<Player> ranked = Ranked();
                return (200, Entries(ranked, 0, Math.Min(10, ranked.Count), deviceId));
            }
        }

        private (int, string) MyLeaderboard(string deviceId)
        {
            lock (_lock)
            {
                List<Player> ranked = Ranked();
                int index = ranked.FindIndex(p => p.DeviceId == deviceId);
                if (index < 0)
                {
                    return (404, null);
                }

                int first = Math.Max(0, index - 2);
                int last = Math.Min(ranked.Count - 1, index + 2);
                return (200, Entries(ranked, first, last - first + 1, deviceId));
            }
        }

        // Called under _lock.
        private void Save()
        {
            if (_playersFile != null)
            {
                var saved = new Saved { Players = _players.Values.ToList(), UsedTokens = _usedTokens };
                File.WriteAllText(_playersFile, JsonConvert.SerializeObject(saved, Formatting.Indented));
            }
        }

        private List<Player> Ranked()
        {
            return _players.Values
                .OrderByDescending(p => p.Score)
                .ThenBy(p => p.Name ?? "", StringComparer.Ordinal)
                .ThenBy(p => p.DeviceId, StringComparer.Ordinal)
                .ToList();
        }

        private static string Entries(List<Player> ranked, int first, int count, string deviceId)
        {
            var entries = new JArray();
            for (int i = first; i < first + count; i++)
            {
                Player player = ranked[i];
                entries.Add(new JObject
                {
                    ["Name"] = player.Name,
                    ["Rank"] = i + 1,
                    ["Score"] = player.Score,
                    ["IsMe"] = player.DeviceId == deviceId
                });
            }
            return entries.ToString(Formatting.None);
        }

        private static JObject ReadBody(HttpListenerRequest request)
        {
            string text;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }

            try
            {
                return ParseObject(text);
            }
            catch (JsonException)
            {
                throw new BadRequestException();
            }
        }

        private static JObject ParseObject(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                JToken token = JToken.ReadFrom(reader);
                if (reader.Read())
                {
                    throw new JsonReaderException("Extra content after the JSON value.");
                }
                if (!(token is JObject obj))
                {
                    throw new JsonReaderException("Expected a JSON object.");
                }
                return obj;
            }
        }

        private static string GetString(JObject body, string field)
        {
            JToken token = body.GetValue(field, StringComparison.OrdinalIgnoreCase);
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            if (token.Type != JTokenType.String)
            {
                throw new BadRequestException();
            }
            return (string)token;
        }

        private static int GetInt(JObject body, string field)
        {
            JToken token = body.GetValue(field, StringComparison.OrdinalIgnoreCase);
            if (token == null || token.Type != JTokenType.Integer)
            {
                throw new BadRequestException();
            }

            long value = (long)token;
            if (value < int.MinValue || value > int.MaxValue)
            {
                throw new BadRequestException();
            }
            return (int)value;
        }

        private static Dictionary<string, GiftCode> LoadGiftCodes(string file)
        {
            var codes = new Dictionary<string, GiftCode>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(file))
            {
                return codes;
            }

            JObject root = ParseObject(File.ReadAllText(file));
            foreach (JProperty property in root.Properties())
            {
                if (!(property.Value is JObject gift))
                {
                    throw new InvalidDataException(file + ": gift code " + property.Name + " is not an object.");
                }
                try
                {
                    codes[property.Name] = new GiftCode
                    {
                        Code = property.Name,
                        Currency = GetInt(gift, "Currency"),
                        Amount = GetInt(gift, "Amount")
                    };
                }
                catch (BadRequestException)
                {
                    throw new InvalidDataException(file + ": gift code " + property.Name + " needs integer Currency and Amount.");
                }
            }
            return codes;
        }

        private static string LoadShop(string file)
        {
            if (!File.Exists(file))
            {
                return "[]";
            }

            JToken shop = JToken.Parse(File.ReadAllText(file));
            if (!(shop is JArray))
            {
                throw new InvalidDataException(file + ": expected a JSON array of packages.");
            }
            return shop.ToString(Formatting.None);
        }

        private class GiftCode
        {
            public string Code;
            public int Currency;
            public int Amount;
        }

        private class Saved
        {
            public List<Player> Players;
            public HashSet<string> UsedTokens;
        }

        private class BadRequestException : Exception
        {
        }
    }
}
