// STAND-IN: the Facebook Graph API part of the stand-in server, keeping its data under DATA_FOLDER/facebook. Answers:
//   POST oauth/access_token           a code for a new access token (each issued token is added to tokens.txt)
//   GET  v2.0/me/friendlists          the friend lists in friendlists.json ([{"id": "...", "name": "..."}], none: [])
//   POST v2.0/me/photos               multipart: stores the file part (whatever its field name) as photos/ID, with the
//                                     name and privacy as sent in photos/ID.json; a privacy value other than the known
//                                     ones, or CUSTOM allowing an unknown friend list, is refused
//   GET  v2.0/ID?fields=link          the photo's link, photos/ID on this server, which serves its bytes
// Every request but the token exchange and the photo link needs access_token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;

namespace StandInServer
{
    class Graph
    {
        private static readonly string[] Privacy = { "EVERYONE", "FRIENDS_OF_FRIENDS", "ALL_FRIENDS", "SELF", "CUSTOM" };
        private readonly string root;
        private readonly string photos;

        public Graph(string root)
        {
            this.root = root;
            photos = Path.Combine(root, "photos");
            Directory.CreateDirectory(photos);
        }

        public void Handle(HttpListenerContext context, string[] parts)
        {
            var request = context.Request;
            var method = request.HttpMethod;
            // The exchange checks only that a code is present, so any non-empty code yields a
            // fresh token; the Graph API also requires client_id, client_secret and redirect_uri
            // and validates the code.
            if (method == "POST" && parts.SequenceEqual(new[] { "oauth", "access_token" }))
            {
                var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(Program.Body(request)));
                if (string.IsNullOrEmpty(form["code"]))
                {
                    Error(context, 400, "Missing authorization code");
                    return;
                }
                var token = Guid.NewGuid().ToString("N");
                File.AppendAllText(Path.Combine(root, "tokens.txt"), token + "\n");
                Program.Json(context, 200, new Dictionary<string, object> { { "access_token", token } });
            }
            else if (method == "GET" && parts.Length == 2 && parts[0] == "photos" && Exists(parts[1]))
            {
                var info = Info(parts[1]);
                Program.Send(context, 200, (string)info["content_type"], File.ReadAllBytes(Path.Combine(photos, parts[1])));
            }
            else if (string.IsNullOrEmpty(request.QueryString["access_token"]))
            {
                Error(context, 400, "An active access token must be used to query information about the current user.");
            }
            else if (method == "GET" && parts.SequenceEqual(new[] { "v2.0", "me", "friendlists" }))
            {
                Program.Json(context, 200, new Dictionary<string, object> { { "data", FriendLists() } });
            }
            else if (method == "POST" && parts.SequenceEqual(new[] { "v2.0", "me", "photos" }))
            {
                Upload(context);
            }
            else if (method == "GET" && parts.Length == 2 && parts[0] == "v2.0" && Exists(parts[1]) && request.QueryString["fields"] == "link")
            {
                Program.Json(context, 200, new Dictionary<string, object> { { "id", parts[1] }, { "link", Program.BaseUrl(request) + "photos/" + parts[1] } });
            }
            else
            {
                Error(context, 404, "Unsupported request.");
            }
        }

        private void Upload(HttpListenerContext context)
        {
            var match = Regex.Match(context.Request.ContentType ?? "", "boundary=\"?([^\";]+)");
            // Latin-1 maps each byte to one char, so the parts can be cut as text and turned back into the same bytes.
            var latin1 = Encoding.GetEncoding("iso-8859-1");
            var body = latin1.GetString(Program.Body(context.Request));
            var fields = new Dictionary<string, string>();
            byte[] photo = null;
            string fileName = null, contentType = null;
            foreach (var part in body.Split(new[] { "--" + match.Groups[1].Value }, StringSplitOptions.None))
            {
                var end = part.IndexOf("\r\n\r\n");
                if (end < 0) continue;
                var head = part.Substring(0, end);
                var value = part.Substring(end + 4, part.Length - end - 4 - 2);
                var name = Regex.Match(head, "name=\"([^\"]*)\"").Groups[1].Value;
                var file = Regex.Match(head, "filename=\"([^\"]*)\"");
                if (file.Success)
                {
                    photo = latin1.GetBytes(value);
                    fileName = Encoding.UTF8.GetString(latin1.GetBytes(file.Groups[1].Value));
                    contentType = Regex.Match(head, "Content-Type: *(\\S+)").Groups[1].Value;
                }
                else
                {
                    fields[name] = Encoding.UTF8.GetString(latin1.GetBytes(value));
                }
            }
            if (photo == null)
            {
                Error(context, 400, "Requires upload file");
                return;
            }
            string privacy;
            if (fields.TryGetValue("privacy", out privacy) && !Allowed(privacy))
            {
                Error(context, 400, "Invalid privacy setting: " + privacy);
                return;
            }
            var id = DateTime.UtcNow.Ticks.ToString() + new Random().Next(1000);
            File.WriteAllBytes(Path.Combine(photos, id), photo);
            string caption;
            fields.TryGetValue("name", out caption);
            var info = new Dictionary<string, object> { { "name", caption }, { "privacy", privacy }, { "file_name", fileName }, { "content_type", contentType } };
            File.WriteAllText(Path.Combine(photos, id + ".json"), new JavaScriptSerializer().Serialize(info));
            Program.Json(context, 200, new Dictionary<string, object> { { "id", id } });
        }

        private bool Allowed(string privacy)
        {
            try
            {
                var setting = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(privacy);
                var value = setting["value"] as string;
                if (!Privacy.Contains(value)) return false;
                return value != "CUSTOM" || FriendLists().Any(list => (string)list["id"] == setting["allow"] as string);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private List<Dictionary<string, object>> FriendLists()
        {
            var file = Path.Combine(root, "friendlists.json");
            if (!File.Exists(file)) return new List<Dictionary<string, object>>();
            return ((object[])new JavaScriptSerializer().DeserializeObject(File.ReadAllText(file))).Cast<Dictionary<string, object>>().ToList();
        }

        private bool Exists(string id)
        {
            return Regex.IsMatch(id, "^[0-9]+$") && File.Exists(Path.Combine(photos, id));
        }

        private Dictionary<string, object> Info(string id)
        {
            return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(Path.Combine(photos, id + ".json")));
        }

        private static void Error(HttpListenerContext context, int status, string message)
        {
            Program.Json(context, status, new Dictionary<string, object>
            {
                { "error", new Dictionary<string, object> { { "message", message }, { "type", "OAuthException" }, { "code", 100 } } }
            });
        }
    }
}
