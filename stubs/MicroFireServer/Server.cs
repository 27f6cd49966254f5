// Stand-in for the game's backend server (MicroFire): accounts and sessions, savegame store, tracker,
// dev messages and broadcasts; in memory, on 127.0.0.1. Usage: MicroFireServer --port N [--data file.json]
// The data file may hold {"devmsgs":[...], "broadcasts":[...], "bundles":{name:{asset:prefab}}, "users":[{userId, password,
// files:[...], meta:[...]}]}; it also serves the asset host (bundles) when that host is mapped onto it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace MicroFireServer
{
    /// <summary>One account: password, stored files (by fileId), meta values, acknowledged dev messages, last tracker ack.</summary>
    public class User
    {
        public string Password;
        public Dictionary<string, JsonObject> Files = new Dictionary<string, JsonObject>();
        public Dictionary<string, string> Meta = new Dictionary<string, string>();
        public HashSet<string> Acks = new HashSet<string>();
        public int AckSeq;
    }

    public class Server
    {
        public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        /// <summary>sessionId → userId.</summary>
        public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
        private readonly JsonArray devMsgs = new JsonArray();
        private readonly JsonArray broadcasts = new JsonArray();
        /// <summary>Asset bundles by name: each maps its asset names to prefab descriptions.</summary>
        private JsonObject bundles = new JsonObject();
        private readonly HttpListener listener = new HttpListener();
        /// <summary>The body of the POST being answered (requests are answered one at a time).</summary>
        private string rawBody;

        public Server(int _port, string _dataFile)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + _port + "/");
            if (_dataFile == null)
            {
                return;
            }
            JsonNode data = JsonNode.Parse(File.ReadAllText(_dataFile));
            foreach (JsonNode m in data["devmsgs"]?.AsArray() ?? new JsonArray())
            {
                devMsgs.Add(m.DeepClone());
            }
            foreach (JsonNode m in data["broadcasts"]?.AsArray() ?? new JsonArray())
            {
                broadcasts.Add(m.DeepClone());
            }
            bundles = data["bundles"]?.DeepClone().AsObject() ?? bundles;
            foreach (JsonNode u in data["users"]?.AsArray() ?? new JsonArray())
            {
                User user = new User { Password = (string)u["password"] };
                foreach (JsonNode f in u["files"]?.AsArray() ?? new JsonArray())
                {
                    user.Files[(string)f["fileId"]] = f.DeepClone().AsObject();
                }
                foreach (JsonNode kv in u["meta"]?.AsArray() ?? new JsonArray())
                {
                    user.Meta[(string)kv["key"]] = (string)kv["value"];
                }
                Users[(string)u["userId"]] = user;
            }
        }

        public static void Main(string[] _args)
        {
            int port = 5080;
            string dataFile = null;
            for (int i = 0; i + 1 < _args.Length; i++)
            {
                if (_args[i] == "--port") port = int.Parse(_args[i + 1]);
                if (_args[i] == "--data") dataFile = _args[i + 1];
            }
            new Server(port, dataFile).Start();
            Console.WriteLine("MicroFire stand-in listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                handle(ctx);
            }
        }

        private void handle(HttpListenerContext _ctx)
        {
            HttpListenerRequest req = _ctx.Request;
            string path = req.Url.AbsolutePath;
            if (path.StartsWith("/live/"))
            {
                path = path.Substring(5);
            }
            NameValueCollection p = req.QueryString;
            if (req.HttpMethod == "POST")
            {
                rawBody = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
                p = HttpUtility.ParseQueryString(rawBody);
            }
            int status = 200;
            JsonNode body;
            lock (this)
            {
                try
                {
                    body = answer(req.HttpMethod, path, p, ref status);
                }
                catch (Exception e)
                {
                    status = 400;
                    body = new JsonObject { ["message"] = e.Message };
                }
            }
            Console.WriteLine(req.HttpMethod + " " + req.RawUrl + (p["action"] != null ? " " + p["action"] : "") + " -> " + status);
            byte[] bytes = Encoding.UTF8.GetBytes(body == null ? "{}" : body.ToJsonString());
            _ctx.Response.StatusCode = status;
            _ctx.Response.ContentType = "application/json";
            _ctx.Response.Headers["Date"] = DateTime.UtcNow.ToString("r");
            _ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            _ctx.Response.Close();
        }

        private User sessionUser(NameValueCollection _p)
        {
            string sessionId = _p["sessionId"];
            return sessionId != null && Sessions.ContainsKey(sessionId) ? Users[Sessions[sessionId]] : null;
        }

        private JsonNode answer(string _method, string _path, NameValueCollection _p, ref int _status)
        {
            string action = _p["action"];
            if (_path.StartsWith("/game-assets/"))
            {
                // The asset host's {platform}/{name}_{hash}: the bundle of that name, whatever the hash.
                string file = _path.Substring(_path.LastIndexOf('/') + 1);
                JsonNode bundle = bundles[file.Substring(0, Math.Max(0, file.LastIndexOf('_')))];
                _status = bundle == null ? 404 : 200;
                return bundle?.DeepClone();
            }
            // No real Facebook sign-in here: a Facebook token never identifies a user.
            User user = _p["fbToken"] != null && _path != "/v2/facebook" ? null : sessionUser(_p);
            bool needsUser = !(_path == "/v2/auth" || _path == "/v2/broadcast" || action == "disconnect");
            if (needsUser && user == null)
            {
                _status = 401;
                return null;
            }
            if (_path == "/v2/auth" && action == "register")
            {
                string userId = Guid.NewGuid().ToString("N");
                string password = Guid.NewGuid().ToString("N");
                Users[userId] = new User { Password = password };
                return new JsonObject { ["userId"] = userId, ["password"] = password };
            }
            if (_path == "/v2/auth" && action == "login_password")
            {
                User known;
                if (_p["userId"] != null && Users.TryGetValue(_p["userId"], out known) && known.Password == _p["password"])
                {
                    string sessionId = Guid.NewGuid().ToString("N");
                    Sessions[sessionId] = _p["userId"];
                    return new JsonObject { ["userId"] = _p["userId"], ["sessionId"] = sessionId };
                }
                _status = 401;
                return null;
            }
            if (_path == "/v2/auth" && action == "login_facebook")
            {
                _status = 401;
                return null;
            }
            if (_path == "/v2/facebook" && action == "connect")
            {
                return new JsonObject { ["code"] = 2, ["message"] = "Facebook sign-in is not available" };
            }
            if (_path == "/v2/facebook" && action == "disconnect")
            {
                return new JsonObject();
            }
            if (_path == "/v2/savegame" && _method == "GET")
            {
                return _p["fileId"] != null ? fileData(user, _p["fileId"]) : summary(user);
            }
            if (_path == "/v2/savegame" && action == "batchUpdate")
            {
                return batchUpdate(user, _p, ref _status);
            }
            if (_path == "/v1/tracker" && action == "track")
            {
                if (_p["hash"] != Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(_p["data"] + "YOUR_HASH_KEY"))))
                {
                    _status = 400;
                    return null;
                }
                foreach (string ev in _p["data"].Split("##"))
                {
                    user.AckSeq = Math.Max(user.AckSeq, (int)JsonNode.Parse(ev)["seq"]);
                }
                return new JsonObject { ["ackSeq"] = user.AckSeq };
            }
            if (_path == "/v2/devmsg" && _method == "GET")
            {
                JsonArray messages = new JsonArray();
                foreach (JsonNode m in devMsgs)
                {
                    if (!user.Acks.Contains((string)m["msgId"]))
                    {
                        messages.Add(m.DeepClone());
                    }
                }
                return new JsonObject { ["messages"] = messages };
            }
            if (_path == "/v2/devmsg" && action == "ack")
            {
                user.Acks.Add(_p["msgId"]);
                return new JsonObject { ["msgId"] = _p["msgId"] };
            }
            if (_path == "/v2/broadcast" && _method == "GET")
            {
                return new JsonObject { ["messages"] = broadcasts.DeepClone() };
            }
            _status = 404;
            return null;
        }

        private JsonNode summary(User _user)
        {
            JsonArray files = new JsonArray();
            foreach (JsonObject f in _user.Files.Values)
            {
                files.Add(new JsonObject { ["fileId"] = f["fileId"]?.DeepClone(), ["hash"] = f["hash"]?.DeepClone(), ["playtime"] = f["playtime"]?.DeepClone(), ["gameVersion"] = f["gameVersion"]?.DeepClone() });
            }
            JsonArray meta = new JsonArray();
            foreach (KeyValuePair<string, string> kv in _user.Meta)
            {
                meta.Add(new JsonObject { ["key"] = kv.Key, ["value"] = kv.Value });
            }
            return new JsonObject { ["savedFiles"] = files, ["meta"] = meta };
        }

        /// <summary>A file the server does not hold answers with null data, which the game passes on as it is.</summary>
        private JsonNode fileData(User _user, string _fileId)
        {
            JsonObject f;
            _user.Files.TryGetValue(_fileId, out f);
            return new JsonObject { ["fileId"] = _fileId, ["data"] = f?["data"]?.DeepClone(), ["hash"] = f?["hash"]?.DeepClone(), ["playtime"] = f?["playtime"]?.DeepClone() ?? 0 };
        }

        /// <summary>
        /// The signature is checked as the game makes it, with the game's placeholder API key: an HMAC (keyed with an
        /// HMAC of the timestamp) of the body without auth, values lowercased.
        /// </summary>
        private JsonNode batchUpdate(User _user, NameValueCollection _p, ref int _status)
        {
            string signedBody = string.Join("&", rawBody.Split('&').Where(kv => !kv.StartsWith("auth=")).Select(kv => kv.Substring(0, kv.IndexOf('=') + 1) + kv.Substring(kv.IndexOf('=') + 1).ToLowerInvariant()));
            byte[] key = HMACSHA256.HashData(Encoding.UTF8.GetBytes("aldetorYOUR_API_KEY"), Encoding.UTF8.GetBytes(_p["timestamp"] ?? ""));
            if (_p["auth"] != Convert.ToBase64String(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(signedBody))) || _p["batch"] == null)
            {
                _status = 400;
                return null;
            }
            JsonArray updated = new JsonArray();
            foreach (JsonNode u in JsonNode.Parse(_p["batch"])["updates"].AsArray())
            {
                string fileId = (string)u["fileId"];
                _user.Files[fileId] = new JsonObject { ["fileId"] = fileId, ["hash"] = u["hash"]?.DeepClone(), ["playtime"] = u["playtime"]?.DeepClone(), ["gameVersion"] = _p["version"], ["data"] = u["data"]?.DeepClone() };
                string[] meta = ((string)u["meta"] ?? "").Split(',');
                for (int i = 0; i + 1 < meta.Length; i += 2)
                {
                    _user.Meta[meta[i]] = meta[i + 1];
                }
                updated.Add(new JsonObject { ["fileId"] = fileId, ["hash"] = u["hash"]?.DeepClone(), ["playtime"] = u["playtime"]?.DeepClone() });
            }
            return new JsonObject { ["updatedFiles"] = updated };
        }
    }
}
