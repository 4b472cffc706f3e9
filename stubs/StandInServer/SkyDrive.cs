// STAND-IN: the SkyDrive part of the stand-in server. Folders are the directories under DATA_FOLDER/skydrive and files
// are the files in them. Answers, in the JSON shapes that FgwSkyDrive reads:
//   GET  v5.0/me/skydrive/files          the root's folders
//   POST v5.0/me/skydrive                body {name: "..."}: creates that folder
//   GET  v5.0/folders/NAME/files         the folder's files (its upload_location without the last "/")
//   PUT  v5.0/folders/NAME/files/FILE    stores the body as FILE
//   GET  v5.0/folders/NAME/files/FILE    FILE's bytes (a file's source)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace StandInServer
{
    class SkyDrive
    {
        private readonly string root;

        public SkyDrive(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        public void Handle(HttpListenerContext context, string[] path)
        {
            var request = context.Request;
            var parts = path.Select(Uri.UnescapeDataString).ToArray();
            var method = request.HttpMethod;
            if (method == "GET" && Is(parts, "me", "skydrive", "files"))
            {
                var folders = Directory.GetDirectories(root).OrderBy(d => d).Select(d => Folder(request, Path.GetFileName(d)));
                Program.Json(context, 200, new Dictionary<string, object> { { "data", folders.ToList() } });
            }
            else if (method == "POST" && Is(parts, "me", "skydrive"))
            {
                var match = Regex.Match(Encoding.UTF8.GetString(Program.Body(request)), "name\\s*:\\s*\"([^\"]*)\"");
                if (!match.Success)
                {
                    Program.Json(context, 400, Program.Error("request_body_invalid", "The folder needs a name."));
                    return;
                }
                Directory.CreateDirectory(Path.Combine(root, match.Groups[1].Value));
                Program.Json(context, 201, Folder(request, match.Groups[1].Value));
            }
            else if (parts.Length >= 3 && parts[0] == "folders" && parts[2] == "files" && Directory.Exists(Path.Combine(root, parts[1])))
            {
                var folder = Path.Combine(root, parts[1]);
                if (method == "GET" && parts.Length == 3)
                {
                    var files = Directory.GetFiles(folder).OrderBy(f => f).Select(f => File(request, parts[1], f));
                    Program.Json(context, 200, new Dictionary<string, object> { { "data", files.ToList() } });
                }
                else if (method == "PUT" && parts.Length == 4)
                {
                    var file = Path.Combine(folder, parts[3]);
                    System.IO.File.WriteAllBytes(file, Program.Body(request));
                    var stored = File(request, parts[1], file);
                    Program.Json(context, 201, new Dictionary<string, object> { { "id", stored["id"] }, { "source", stored["source"] } });
                }
                else if (method == "GET" && parts.Length == 4 && System.IO.File.Exists(Path.Combine(folder, parts[3])))
                {
                    Program.Send(context, 200, "application/octet-stream", System.IO.File.ReadAllBytes(Path.Combine(folder, parts[3])));
                }
                else
                {
                    Program.Json(context, 404, Program.Error("resource_not_found", "No such file."));
                }
            }
            else
            {
                Program.Json(context, 404, Program.Error("resource_not_found", "No such resource."));
            }
        }

        private static bool Is(string[] parts, params string[] expected)
        {
            return parts.SequenceEqual(expected);
        }

        private static string Location(HttpListenerRequest request, string folder)
        {
            return Program.BaseUrl(request) + "v5.0/folders/" + Uri.EscapeDataString(folder) + "/files/";
        }

        /// <summary>
        /// Ids here are built from the folder name, and so is the upload location; the Live API
        /// issues opaque folder ids and keys the upload location by that id.
        /// </summary>
        private Dictionary<string, object> Folder(HttpListenerRequest request, string name)
        {
            return new Dictionary<string, object>
            {
                { "id", "folder." + name }, { "name", name }, { "type", "folder" }, { "upload_location", Location(request, name) },
            };
        }

        private Dictionary<string, object> File(HttpListenerRequest request, string folder, string path)
        {
            var name = Path.GetFileName(path);
            return new Dictionary<string, object>
            {
                { "id", "file." + folder + "." + name }, { "name", name }, { "type", "file" }, { "size", new FileInfo(path).Length },
                { "source", Location(request, folder) + Uri.EscapeDataString(name) },
                { "created_time", Time(System.IO.File.GetCreationTimeUtc(path)) }, { "updated_time", Time(System.IO.File.GetLastWriteTimeUtc(path)) },
            };
        }

        private static string Time(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'+0000'");
        }
    }
}
