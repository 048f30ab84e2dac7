/*
 * Stand-in for the ad service that the SDK talks to, which can't be had here. A small HTTP server
 * on 127.0.0.1 at the port given as the first argument. It prints one line for each request
 * (method, path, query, body) and answers the endpoints that the SDK's services call with
 * {"success":...,"data":...} JSON. Sessions live in memory; pending apps and ad units come from
 * data.json beside it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace AdService
{
    /// <summary>
    /// Every request is handled in turn on one thread, and the shared session and token stores get
    /// no locking. Initialize needs non-empty appId, did and signature, with a signature other than
    /// "_". Refresh needs the sessionId's stored refreshToken and adds a new token, while earlier
    /// tokens stay valid. The five listed endpoints need "Bearer " plus any issued token. Materials
    /// come from the unit matching both unitId and media, capped at count. Unknown endpoints get
    /// 404 with success false.
    /// </summary>
    internal static class Program
    {
        #region Fields

        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private static readonly Dictionary<string, Dictionary<string, object>> Sessions = new Dictionary<string, Dictionary<string, object>>();
        private static readonly HashSet<string> IssuedTokens = new HashSet<string>();
        private static Dictionary<string, object> data;

        #endregion

        private static void Main(string[] args)
        {
            data = Json.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " " + Uri.UnescapeDataString(request.Url.Query) + " " + body);

                var endpoint = request.HttpMethod + " " + request.Url.AbsolutePath;
                var answer = Answer(endpoint, request);
                context.Response.StatusCode = answer == null ? 404 : 200;
                var bytes = Encoding.UTF8.GetBytes(Json.Serialize(answer ?? Reply(false, null)));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The reply for an endpoint, or null for one that the service does not have.
        /// </summary>
        private static Dictionary<string, object> Answer(string endpoint, HttpListenerRequest request)
        {
            var query = request.QueryString;
            switch (endpoint)
            {
                case "GET /session/initialize":
                    if (new[] { "appId", "did", "signature" }.Any(name => string.IsNullOrEmpty(query[name])) || query["signature"] == "_")
                        return Reply(false, null);
                    var session = new Dictionary<string, object> { { "sessionId", NewId() }, { "refreshToken", NewId() }, { "token", IssueToken() } };
                    Sessions[(string)session["sessionId"]] = session;
                    return Reply(true, session);
                case "GET /session/refresh":
                    if (!Sessions.TryGetValue(query["sessionId"] ?? "", out var open) || (string)open["refreshToken"] != query["refreshToken"])
                        return Reply(false, null);
                    open["token"] = IssueToken();
                    return Reply(true, open);
                case "PUT /user/privacy/authorization":
                    return Reply(true, null);
            }

            var endpoints = new[] { "GET /installation/applications/to/be/installed", "POST /installation/applications/installed", "GET /unit/materials", "POST /unit/event", "POST /feedback/one" };
            if (!endpoints.Contains(endpoint))
                return null;
            var authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !IssuedTokens.Contains(authorization.Substring("Bearer ".Length)))
                return Reply(false, null);

            switch (endpoint)
            {
                case "GET /installation/applications/to/be/installed":
                    return Reply(true, data["pendingApps"]);
                case "GET /unit/materials":
                    var unit = ((ArrayList)data["units"]).Cast<Dictionary<string, object>>()
                        .FirstOrDefault(u => (string)u["id"] == query["unitId"] && (string)u["media"] == query["media"]);
                    var materials = unit == null ? new object[0] : ((ArrayList)unit["materials"]).Cast<object>().Take(int.Parse(query["count"])).ToArray();
                    return Reply(true, materials);
                default:
                    return Reply(true, null);
            }
        }

        private static Dictionary<string, object> Reply(bool success, object replyData)
        {
            return new Dictionary<string, object> { { "success", success }, { "data", replyData } };
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static string IssueToken()
        {
            var token = NewId();
            IssuedTokens.Add(token);
            return token;
        }
    }
}
