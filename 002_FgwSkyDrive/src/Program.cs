using System;
using System.Windows.Forms;

namespace FgwSkyDrive
{
    static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            bool bError = false;
            string strMessage = "";
            string strFileName = "";
            string strDirName = "";
            string strID = "";
            /* 引数 */
            string strCommand = "";

            /* 引数解析 */
            for (int i = 0; i < args.Length; ++i)
            {
                if (strCommand == "")
                {
                    // Each slot keeps the first matching argument, so a later /UP or /DW is
                    // ignored, and one argument may fill several slots.
                    if (args[i] == "/UP" || args[i] == "/up") strCommand = "/UP";
                    else if (args[i] == "/DW" || args[i] == "/dw") strCommand = "/DW";
                }
                if (strID == "")
                {
                    if (args[i] == "/T" || args[i] == "/t") strID = "/T";
                    else if (args[i] == "/Z" || args[i] == "/z") strID = "/Z";
                }
                if (strDirName == "")
                {
                    // Paths are recognised only by existing on disk; an argument naming a missing
                    // file or folder is silently skipped.
                    if (System.IO.Directory.Exists(args[i])) strDirName = args[i];
                }
                if (strFileName == "")
                {
                    if (System.IO.File.Exists(args[i])) strFileName = args[i];
                }
            }

            // Upload needs an existing file and download needs an existing folder; the /T or /Z
            // flag is optional.
            if (strCommand == "" || (strCommand == "/UP" && strFileName == "") || (strCommand == "/DW" && strDirName == ""))
            {
                bError = true;
                strMessage = "引数が正しくありません";
            }
            if (strID == "")
            {
                // With no flag given, /T is the default passed to the uploader.
                strID = "/T";
            }

            if (bError)
            {
                MessageBox.Show(strMessage, "筆ぐるめ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Argument errors exit with -1 before any window or visual styles are set up.
                return -1;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            int result = 0;

            // コマンド別に実行
            if (strCommand == "/UP")
            {
                SDUploader sdUploader = new SDUploader(strFileName, strID);
                // Application.Run blocks until the form closes, so Result is read only after that.
                Application.Run(sdUploader);
                result = sdUploader.Result;
            }
            else
            {
                SDDownloader sdDownloader = new SDDownloader(strDirName);
                Application.Run(sdDownloader);
                result = sdDownloader.Result;
            }
            return result;
        }
    }
}
