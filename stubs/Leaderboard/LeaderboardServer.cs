// Stand-in for the daily ranking service (leaderboard REST v2.0) and the time server, written for
// this project's host from the calls DailyPuzzleManager and TimeManager make. It listens on a free
// port of 127.0.0.1 and keeps the scores one board per factor, in a file when one is given (read
// back when it starts, written at each score); each user keeps the
// lowest score sent, and ranks go ascending by score (a lower time ranks higher, equal scores share
// a rank). Every response carries a Date header; any other GET is answered with an empty body and
// that header, which is all the time sync reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Leaderboard
{
    public sealed class LeaderboardServer : IDisposable
    {
        private readonly HttpListener listener;
        private readonly Dictionary<int, Dictionary<string, int>> boards = new Dictionary<int, Dictionary<string, int>>();
        private readonly string file;

        public LeaderboardServer(string file = null)
        {
            this.file = file;
            if (file != null && File.Exists(file))
            {
                boards = JsonConvert.DeserializeObject<Dictionary<int, Dictionary<string, int>>>(File.ReadAllText(file));
            }
            while (true)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port + "/";
                listener = new HttpListener();
                listener.Prefixes.Add(Url);
                try
                {
                    listener.Start();
                    break;
                }
                catch (HttpListenerException)
                {
                    listener.Close();
                }
            }
            new Thread(Serve) { IsBackground = true, Name = "LeaderboardServer" }.Start();
        }

        public string Url { get; }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int status = 200;
                string body;
                lock (boards)
                {
                    body = Answer(context.Request, ref status);
                }
                HttpListenerResponse response = context.Response;
                response.StatusCode = status;
                response.AddHeader("Date", DateTime.UtcNow.ToString("r"));
                response.ContentType = body.Length > 0 ? "application/json" : "text/plain";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                response.ContentLength64 = bytes.Length;
                try
                {
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        // Paths: .../factors/{f}/users?userId=, .../factors/{f}/users?start=&size=,
        // .../factors/{f}/user-count (GET) and .../factors/{f}/users/{userId}/score (POST).
        private string Answer(HttpListenerRequest request, ref int status)
        {
            string[] parts = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            int at = Array.IndexOf(parts, "factors");
            int factor;
            if (at < 0 || at + 2 >= parts.Length || !int.TryParse(parts[at + 1], out factor))
            {
                if (request.HttpMethod != "GET")
                {
                    status = 404;
                }
                return "";
            }
            Dictionary<string, int> board;
            if (!boards.TryGetValue(factor, out board))
            {
                board = new Dictionary<string, int>();
                boards[factor] = board;
            }
            string rest = string.Join("/", parts, at + 2, parts.Length - at - 2);

            if (request.HttpMethod == "POST" && parts.Length == at + 5 && parts[at + 2] == "users" && parts[at + 4] == "score")
            {
                string userId = Uri.UnescapeDataString(parts[at + 3]);
                string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                int score = JObject.Parse(text).Value<int>("score");
                int old;
                if (!board.TryGetValue(userId, out old) || score < old)
                {
                    board[userId] = score;
                    if (file != null)
                    {
                        File.WriteAllText(file, JsonConvert.SerializeObject(boards));
                    }
                }
                return Reply(new { });
            }
            if (request.HttpMethod == "GET" && rest == "user-count")
            {
                return Reply(new { resultInfo = new { resultCode = 0, totalCount = board.Count } });
            }
            if (request.HttpMethod == "GET" && rest == "users")
            {
                string userId = request.QueryString["userId"];
                if (userId != null)
                {
                    int score;
                    bool found = board.TryGetValue(userId, out score);
                    return Reply(new { userInfo = UserInfo(board, userId, found ? score : 0, found) });
                }
                int start = int.Parse(request.QueryString["start"]);
                int size = int.Parse(request.QueryString["size"]);
                var infos = board.OrderBy(e => e.Value).ThenBy(e => e.Key, StringComparer.Ordinal)
                    .Skip(Math.Max(start - 1, 0)).Take(size)
                    .Select(e => UserInfo(board, e.Key, e.Value, true)).ToList();
                return Reply(new { userInfosByRange = new { resultCode = 0, factor = factor, userInfos = infos } });
            }
            status = 404;
            return "";
        }

        private static object UserInfo(Dictionary<string, int> board, string userId, int score, bool found)
        {
            int rank = found ? 1 + board.Values.Count(s => s < score) : 0;
            return new { resultCode = 0, userId = userId, score = score, rank = rank, preRank = 0, extra = "", date = "" };
        }

        private static string Reply(object payload)
        {
            JObject reply = new JObject
            {
                ["header"] = new JObject { ["resultCode"] = 0, ["resultMessage"] = "SUCCESS", ["isSuccessful"] = true },
                ["transactionId"] = 0
            };
            reply.Merge(JObject.FromObject(payload));
            return reply.ToString(Formatting.None);
        }
    }
}
