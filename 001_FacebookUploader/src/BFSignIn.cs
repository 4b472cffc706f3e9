/*
 * Shows a Facebook OAuth login page in an embedded browser and exchanges the returned
 * authorization code for an access token. Loading the form builds the login URL from
 * OAuthEndpointInfo and navigates to it, so that property must be set before the form is shown.
 * Each completed page is checked for the OAuth callback. A successful callback triggers the token
 * request, stores the token in AccessToken and closes the dialog with OK. A failed callback or an
 * exception along the way ends with Abort, and closing the window any other way yields Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Dynamic;
using System.Web.Script.Serialization;
using Facebook;
using System.Net.NetworkInformation;
using FacebookUploader.Common;

namespace FacebookUploader
{
    public class BFSignIn : Form
    {
        private WebBrowser webBrowser;
        /// <summary>
        /// Set to empty after a failed sign-in, and stays null if no callback was ever reached.
        /// </summary>
        private String accessToken;
        private OAuthEndpointInfo oAuthInfo;

        public String AccessToken
        {
            get
            {
                return accessToken;
            }

            set
            {
                accessToken = value;
            }
        }
        public OAuthEndpointInfo OAuthEndpointInfo
        {
            get { return oAuthInfo; }
            set { oAuthInfo = value; }
        }

        private FacebookClient FacebookClient
        {
            get;
            set;
        }

        // Windows Formデザイナが必要とします。
        private System.ComponentModel.IContainer components = null;

        public BFSignIn()
        {
            this.InitializeComponent();
            this.FacebookClient = new FacebookClient();
            // This is the default result, so closing the window before any callback reports Cancel
            // rather than OK or Abort.
            this.DialogResult = DialogResult.Cancel;
        }

        private void FBSignIn_Load(object sender, EventArgs e)
        {
            try
            {
                // Throws NetworkException when no interface is up, and the catch below turns that
                // into the error message and Abort.
                this.VerifyNetworkAvailable();
                dynamic loginParameters = new ExpandoObject();
                loginParameters.client_id = OAuthEndpointInfo.ClientID;
                loginParameters.redirect_uri = OAuthEndpointInfo.ReturnUrl;
                loginParameters.scope = OAuthEndpointInfo.Scopes;

                Uri uri = FacebookClient.GetLoginUrl(loginParameters);
                // Rewrites the dialog path so the login page is requested under /v2.0, then
                // rebuilds the Uri from the edited string.
                string s = uri.AbsoluteUri.Replace("/dialog", "/v2.0/dialog");
                uri = new Uri(s);

                webBrowser.Navigate(uri);
            }
            catch (Exception)
            {
                MessageBox.Show("ネットワークに接続されていません。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.Abort;
            }
        }



        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                this.VerifyNetworkAvailable();

                FacebookOAuthResult oauthResult;
                // Pages that are not the redirect callback, such as the login form itself, fall
                // through without changing the result.
                if (FacebookClient.TryParseOAuthCallbackUrl(e.Url, out oauthResult))
                {
                    if (oauthResult.IsSuccess)
                    {
                        AccessToken = GetAccessToken(oauthResult.Code);
                        DialogResult = DialogResult.OK;
                    }
                    else
                    {
                        AccessToken = String.Empty;
                        // The callback carried an error instead of a code.
                        DialogResult = DialogResult.Abort;
                    }
                }
            }
            catch
            {
                MessageBox.Show("ネットワークに接続されていません。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                AccessToken = String.Empty;
                DialogResult = DialogResult.Abort;
            }
        }

        /// <summary>
        /// Trades the one-time code for a token by posting to the OAuth endpoint. The redirect_uri
        /// must match the one sent with the login URL, which is why both calls use ReturnUrl.
        /// </summary>
        private string GetAccessToken(string code)
        {
            dynamic tokenArgs = new ExpandoObject();
            tokenArgs.client_id = OAuthEndpointInfo.ClientID;
            tokenArgs.client_secret = OAuthEndpointInfo.ClientSecret;
            tokenArgs.code = code;
            tokenArgs.redirect_uri = OAuthEndpointInfo.ReturnUrl.ToString();

            dynamic result = FacebookClient.Post("/oauth/access_token", tokenArgs);
            return result["access_token"];
        }

        /// <summary>
        /// ネットワークが接続されているか確認する
        /// </summary>
        public void VerifyNetworkAvailable()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                throw new NetworkException();
            }
        }

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        private void InitializeComponent()
        {
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(653, 447);
            this.webBrowser.TabIndex = 0;
            this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            // 
            // BFSignIn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(653, 447);
            this.Controls.Add(this.webBrowser);
            this.Name = "BFSignIn";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "サインイン";
            this.Load += new System.EventHandler(this.FBSignIn_Load);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
