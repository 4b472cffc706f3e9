// STAND-IN: the Facebook SDK (namespace Facebook), which no registry here serves. Written from its callers in
// FacebookUploader, with only the members they call. Get and Post are real HTTP calls to the Graph API at
// FACEBOOK_GRAPH_URL (default https://graph.facebook.com) with the access token; the JSON answer comes back as
// dictionaries and arrays, and an error answer throws. PostTaskAsync sends a multipart POST on a background thread and
// raises PostCompleted; CancelAsync aborts it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;

namespace Facebook
{
    public class FacebookClient
    {
        private readonly string accessToken;
        private readonly object sync = new object();
        private PendingPost pending;

        public event EventHandler<FacebookApiEventArgs> PostCompleted;

        public FacebookClient()
        {
        }

        public FacebookClient(string accessToken)
        {
            this.accessToken = accessToken;
        }

        public Uri GetLoginUrl(object parameters)
        {
            return new Uri("https://www.facebook.com/dialog/oauth?" + Query(Values(parameters)));
        }

        /// <summary>True when the url's query or fragment carries code, access_token or error.</summary>
        public bool TryParseOAuthCallbackUrl(Uri url, out FacebookOAuthResult result)
        {
            result = null;
            var values = HttpUtility.ParseQueryString(url.Query);
            values.Add(HttpUtility.ParseQueryString(url.Fragment.TrimStart('#')));
            if (values["code"] == null && values["access_token"] == null && values["error"] == null) return false;
            result = new FacebookOAuthResult(values["error"] == null, values["code"]);
            return true;
        }

        public object Get(string path, object parameters)
        {
            using (var client = new WebClient())
            {
                var answer = client.DownloadData(Url(path, Values(parameters)));
                return Parse(answer);
            }
        }

        public object Post(string path, object parameters)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                var answer = client.UploadData(Url(path, null), Encoding.UTF8.GetBytes(Query(Values(parameters))));
                return Parse(answer);
            }
        }

        public Task<object> PostTaskAsync(string path, object parameters)
        {
            var post = new PendingPost { Completion = new TaskCompletionSource<object>() };
            var values = Values(parameters);
            lock (sync) pending = post;
            new Thread(() => Send(post, path, values)) { IsBackground = true }.Start();
            return post.Completion.Task;
        }

        public void CancelAsync()
        {
            lock (sync)
            {
                if (pending == null) return;
                pending.Cancelled = true;
                if (pending.Request != null) pending.Request.Abort();
            }
        }

        private void Send(PendingPost post, string path, Dictionary<string, object> values)
        {
            object result = null;
            Exception error = null;
            try
            {
                var boundary = "----" + Guid.NewGuid().ToString("N");
                var body = new MemoryStream();
                foreach (var item in values)
                {
                    var media = item.Value as FacebookMediaObject;
                    var head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + item.Key + "\"" +
                        (media == null ? "\r\n\r\n" : "; filename=\"" + media.FileName + "\"\r\nContent-Type: " + media.ContentType + "\r\n\r\n");
                    var data = media == null ? Encoding.UTF8.GetBytes(Convert.ToString(item.Value)) : media.GetValue();
                    Write(body, Encoding.UTF8.GetBytes(head));
                    Write(body, data);
                    Write(body, Encoding.UTF8.GetBytes("\r\n"));
                }
                Write(body, Encoding.UTF8.GetBytes("--" + boundary + "--\r\n"));

                var request = (HttpWebRequest)WebRequest.Create(Url(path, null));
                request.Method = "POST";
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                request.AllowWriteStreamBuffering = false;
                request.ContentLength = body.Length;
                lock (sync)
                {
                    if (post.Cancelled) throw new WebException("cancelled", WebExceptionStatus.RequestCanceled);
                    post.Request = request;
                }
                using (var stream = request.GetRequestStream())
                {
                    body.Position = 0;
                    body.CopyTo(stream);
                }
                using (var response = request.GetResponse())
                using (var answer = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(answer);
                    result = Parse(answer.ToArray());
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            lock (sync)
            {
                if (pending == post) pending = null;
            }
            if (PostCompleted != null) PostCompleted(this, new FacebookApiEventArgs(post.Cancelled ? null : error, post.Cancelled, null, result));
            if (post.Cancelled) post.Completion.TrySetCanceled();
            else if (error != null) post.Completion.TrySetException(error);
            else post.Completion.TrySetResult(result);
        }

        private static void Write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        private string Url(string path, Dictionary<string, object> values)
        {
            var query = values ?? new Dictionary<string, object>();
            if (accessToken != null) query["access_token"] = accessToken;
            var graph = (Environment.GetEnvironmentVariable("FACEBOOK_GRAPH_URL") ?? "https://graph.facebook.com").TrimEnd('/');
            return graph + path + (query.Count == 0 ? "" : "?" + Query(query));
        }

        /// <summary>
        /// Only an IDictionary&lt;string, object&gt; is read here, so an anonymous parameters
        /// object yields no values, whereas the Facebook SDK also reads the public properties of
        /// anonymous objects.
        /// </summary>
        private static Dictionary<string, object> Values(object parameters)
        {
            var values = parameters as IDictionary<string, object>;
            return values == null ? new Dictionary<string, object>() : new Dictionary<string, object>(values);
        }

        private static string Query(Dictionary<string, object> values)
        {
            return string.Join("&", values.Select(item => item.Key + "=" + Uri.EscapeDataString(Convert.ToString(item.Value))));
        }

        private static object Parse(byte[] answer)
        {
            return new JavaScriptSerializer().DeserializeObject(Encoding.UTF8.GetString(answer));
        }

        private class PendingPost
        {
            public TaskCompletionSource<object> Completion;
            public HttpWebRequest Request;
            public bool Cancelled;
        }
    }

    /// <summary>
    /// Carries only IsSuccess and Code in this stub; the SDK's FacebookOAuthResult also exposes the
    /// access token, its expiry and the error details from the callback url, which are dropped here
    /// even when the url holds them.
    /// </summary>
    public class FacebookOAuthResult
    {
        internal FacebookOAuthResult(bool isSuccess, string code)
        {
            IsSuccess = isSuccess;
            Code = code;
        }

        public bool IsSuccess { get; private set; }
        public string Code { get; private set; }
    }

    public class FacebookMediaObject
    {
        private byte[] value;

        public string FileName { get; set; }
        public string ContentType { get; set; }

        public void SetValue(byte[] value)
        {
            this.value = value;
        }

        internal byte[] GetValue()
        {
            return value;
        }
    }

    public class FacebookApiEventArgs : AsyncCompletedEventArgs
    {
        private readonly object result;

        public FacebookApiEventArgs(Exception error, bool cancelled, object userState, object result)
            : base(error, cancelled, userState)
        {
            this.result = result;
        }

        public object GetResultData()
        {
            return result;
        }
    }
}
