using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FgwSkyDrive
{
    /// <summary>
    /// SkyDrive Sign In
    /// </summary>
    public class SDSignIn : Form
    {
        /// <summary>SkyDriveの ClientID</summary>
        private const string ClientId = "YOUR_CLIENT_ID";
        /// <summary>Requestで要求する権限</summary>
        private const string Scope = "wl.signin+wl.skydrive+wl.skydrive_update";
        /// <summary>Requestのタイプ</summary>
        private const string ResponseType = "token";

        /// <summary>OAuth からのリダイレクトURL</summary>
        public static readonly Uri RedirectUrl = new Uri("https://login.live.com/oauth20_desktop.srf");
        /// <summary>OAuth URL</summary>
        private const string OAuthURL = "https://login.live.com/oauth20_authorize.srf";

        private WebBrowser webBrowser1;

        /// <summary>ユーザ認証セッション</summary>
        public LiveConnectSession Session
        {
            get { return _session; }
        }

        /// <summary>ユーザ認証セッション</summary>
        private LiveConnectSession _session = null;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SDSignIn()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Openイベント
        /// </summary>
        private void SDSignIn_Load(object sender, EventArgs e)
        {
            webBrowser1.Show();

            // Scope is joined with '+' so it reads as spaces once the query string is decoded;
            // only the redirect URI is escaped.
            System.Uri oauthUrl = new System.Uri(
                OAuthURL + "?" +
                "client_id=" + ClientId + "&" +
                "scope=" + Scope + "&" +
                "locale=ja&" +
                "redirect_uri=" + Uri.EscapeUriString(RedirectUrl.ToString()) + "&" +
                "response_type=" + ResponseType
            );

            webBrowser1.Url = oauthUrl;
        }

        /// <summary>
        /// サインイン完了をチェック
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="RUrl"></param>
        /// <returns></returns>
        private bool CheckSignIn(Uri Url, Uri RUrl)
        {
            // An empty or missing URL on either side never counts as a completed sign-in.
            if (Url == null || Url.ToString() == "")
            {
                return false;
            }
            else if (RUrl == null || RUrl.ToString() == "")
            {
                return false;
            }
            else if (Url.Scheme == RUrl.Scheme &&
                Url.Host == RUrl.Host &&
                Url.Port == RUrl.Port &&
                Url.AbsolutePath == RUrl.AbsolutePath)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// HTML読み込み完了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
			// Only the redirect page's scheme, host, port and path are compared, so the
			// token-bearing fragment and any query string never block the match.
			if (CheckSignIn(e.Url, SDSignIn.RedirectUrl))
			{
                // The implicit flow returns tokens in the fragment; Substring(1) drops the leading
                // '#'. Without a fragment, as when consent is declined, the error is in the query.
                Dictionary<string, string> respon = Param.Parse(e.Url.Fragment != "" ? e.Url.Fragment.Substring(1) : e.Url.Query);

                if (respon.ContainsKey("access_token"))
                {
                    _session = new LiveConnectSession();

                    if (respon.ContainsKey("access_token"))
                        _session.AccessToken = respon["access_token"];

                    if (respon.ContainsKey("authentication_token"))
                        _session.AuthenticationToken = respon["authentication_token"];

                    if (respon.ContainsKey("expires_in"))
                        _session.Expires = DateTimeOffset.Now.AddSeconds(int.Parse(respon["expires_in"]));

                    if (respon.ContainsKey("refresh_token"))
                        _session.RefreshToken = respon["refresh_token"];

                    if (respon.ContainsKey("scope"))
                        _session.Scopes = respon["scope"].Split(' ');

                    // Setting DialogResult closes the modal form; callers read Session only after
                    // an OK result.
                    DialogResult = DialogResult.OK;
                }
                else if (respon.ContainsKey("error"))
                {
                    // A redirect with neither access_token nor error leaves the dialog open and
                    // Session null.
                    DialogResult = DialogResult.Abort;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(584, 562);
            this.webBrowser1.TabIndex = 0;
            this.webBrowser1.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.WebBrowser1_DocumentCompleted);
            // 
            // SDSignIn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(584, 562);
            this.Controls.Add(this.webBrowser1);
            this.Name = "SDSignIn";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "サインイン";
            this.Load += new System.EventHandler(this.SDSignIn_Load);
            this.ResumeLayout(false);
        }
    }
}
