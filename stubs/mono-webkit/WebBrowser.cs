// STAND-IN: the browser engine that Mono's WebBrowser control loads as `mono-webkit` when MONO_BROWSER_ENGINE=webkit.
// Debian's Mono has no working engine, so this one draws and loads nothing. Navigation.Go(url) raises LoadStarted and
// LoadFinished(url) later, posted on the UI thread, which WebBrowser turns into DocumentCompleted. It also stands in for
// the person at a sign-in page: a url whose query holds redirect_uri goes on to redirect_uri with a new token in the
// fragment (response_type=token) or a new code in the query, or with error=access_denied in the query when
// SIGNIN_STANDIN=deny.
// Members that nothing calls stay empty.
using System;
using System.Threading;
using System.Web;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        private SynchronizationContext context;

        public bool Load(IntPtr handle, int width, int height)
        {
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            return true;
        }

        public INavigation Navigation { get { return this; } }

        public void Go(string url)
        {
            context.Post(state => Loaded(url), null);
        }

        public void Go(string url, LoadFlags flags)
        {
            Go(url);
        }

        private void Loaded(string url)
        {
            if (LoadStarted != null) LoadStarted(this, new LoadStartedEventArgs(url, ""));
            if (LoadFinished != null) LoadFinished(this, new LoadFinishedEventArgs(url));

            var uri = new Uri(url);
            var query = HttpUtility.ParseQueryString(uri.Query);
            var redirect = query["redirect_uri"];
            if (redirect == null) return;

            var deny = Environment.GetEnvironmentVariable("SIGNIN_STANDIN") == "deny";
            var token = query["response_type"] == "token" && !deny;
            string answer;
            if (deny)
                answer = "error=access_denied";
            else if (token)
                answer = "access_token=" + Guid.NewGuid().ToString("N") + "&token_type=bearer&expires_in=3600&scope=" + Uri.EscapeDataString(query["scope"] ?? "");
            else
                answer = "code=" + Guid.NewGuid().ToString("N");
            Go(redirect + (token ? "#" : "?") + answer);
        }

        public event LoadStartedEventHandler LoadStarted;
        public event LoadFinishedEventHandler LoadFinished;

        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public void Render(byte[] data) { }
        public void Render(string html) { }
        public void Render(string html, string uri, string contentType) { }
        public void ExecuteScript(string script) { }
        public bool Initialized { get { return true; } }
        public IWindow Window { get { return null; } }
        public IDocument Document { get { return null; } }
        public bool Offline { get; set; }

        public bool CanGoBack { get { return false; } }
        public bool CanGoForward { get { return false; } }
        public int HistoryCount { get { return 0; } }
        public bool Back() { return false; }
        public bool Forward() { return false; }
        public void Home() { }
        public void Reload() { }
        public void Reload(ReloadOption option) { }
        public void Stop() { }
        public void Go(int index) { }
        public void Go(int index, bool relative) { }

#pragma warning disable 67
        public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadCommitedEventHandler LoadCommited;
        public event Mono.WebBrowser.ProgressChangedEventHandler ProgressChanged;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;
#pragma warning restore 67
    }
}
