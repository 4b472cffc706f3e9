/*
 * Checks for exactly three arguments, shows the sign-in dialog with the OAuth endpoint settings,
 * and runs the upload form with the arguments and the issued access token only when sign-in
 * returns OK.
 */
using System;
using System.Windows.Forms;
using FacebookUploader.Common;

namespace FacebookUploader
{
    static class Program
    {
        /// <summary>
        /// 引数: レイアウト名 画像の種類 画像ファイル
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                MessageBox.Show("引数が正しくありません", "筆ぐるめ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            BFSignIn signIn = new BFSignIn();
            signIn.OAuthEndpointInfo = new OAuthEndpointInfo
            {
                ClientID = "YOUR_APP_ID",
                ClientSecret = "YOUR_APP_SECRET",
                Scopes = "publish_actions,read_friendlists",
                ReturnUrl = new Uri("https://www.facebook.com/connect/login_success.html")
            };

            // サインインできた場合のみアップロード画面を開く
            if (signIn.ShowDialog() == DialogResult.OK)
            {
                Application.Run(new MainForm(args[0], args[1], args[2], signIn.AccessToken));
            }
            // Also reached when sign-in is not OK, so the exit code is 0 both for a completed run
            // and for a denied sign-in; only wrong arguments give -1.
            return 0;
        }
    }
}
