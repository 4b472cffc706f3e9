// STAND-IN: a small HTTP server in place of the SkyDrive API (apis.live.net, SkyDrive.cs) and the Facebook Graph API
// (graph.facebook.com, Graph.cs), which can't be had here. It answers only the requests that the programs make, and keeps its data
// as plain files under DATA_FOLDER.
// Start: StandInServer.exe http://127.0.0.1:PORT/ DATA_FOLDER
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace StandInServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: StandInServer.exe http://127.0.0.1:PORT/ DATA_FOLDER");
                return -1;
            }
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            var skyDrive = new SkyDrive(Path.Combine(args[1], "skydrive"));
            var graph = new Graph(Path.Combine(args[1], "facebook"));
            Console.WriteLine("listening on " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        var path = context.Request.Url.AbsolutePath;
                        // The Live and Graph services sit on separate hosts, but this one listener
                        // tells them apart only by the /v5.0/ prefix, so every other path,
                        // including unknown ones, goes to Graph.
                        if (!path.StartsWith("/v5.0/"))
                            graph.Handle(context, path.Trim('/').Split('/'));
                        else if (string.IsNullOrEmpty(context.Request.QueryString["access_token"]))
                            Json(context, 401, Error("request_token_missing", "An access token is required."));
                        else
                            skyDrive.Handle(context, path.Substring("/v5.0/".Length).Split('/'));
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                        try { Json(context, 500, Error("server_error", e.Message)); } catch { }
                    }
                });
            }
        }

        public static Dictionary<string, object> Error(string code, string message)
        {
            return new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "code", code }, { "message", message } } } };
        }

        public static void Json(HttpListenerContext context, int status, object value)
        {
            Send(context, status, "application/json; charset=UTF-8", Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(value)));
        }

        public static void Send(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public static byte[] Body(HttpListenerRequest request)
        {
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        /// <summary>The server's own address as the client used it, e.g. http://127.0.0.1:PORT/.</summary>
        public static string BaseUrl(HttpListenerRequest request)
        {
            return request.Url.GetLeftPart(UriPartial.Authority) + "/";
        }
    }
}
