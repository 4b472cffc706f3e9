/*
 * Runs one upload of a local file to a fixed backup folder on SkyDrive from a small progress
 * window. Load signs in and Shown starts UploadWorker, whose DoWork lists the drive root, finds or
 * creates the backup folder, lists its files and uploads by PUT. Each request goes through a
 * helper that starts an asynchronous WebClient call and polls its SDRequestStatus until the
 * WebClient completion handler sets Event. Progress and cancellation pass through that shared
 * status object and the _cancel flag. Failure paths set _result, and the form closes when the
 * worker ends so the caller can read Result.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Runtime.Serialization.Json;

namespace FgwSkyDrive
{
    public partial class SDUploader : Form
    {
        /// <summary>
        /// Outcome code from SDLib, read by the caller after the form closes. It stays CANCEL_FORM
        /// unless a later step changes it.
        /// </summary>
        public int Result
        {
            get { return _result; }
        }

        /// <summary>
        /// Base address of the API, read once per process, which SKYDRIVE_API_URL overrides.
        /// Commands are appended straight after it, so it must end with '/': a base ending in
        /// "/v5.0/" plus "me/skydrive" gives ".../v5.0/me/skydrive".
        /// </summary>
        private static string requestUrl = Environment.GetEnvironmentVariable("SKYDRIVE_API_URL") ?? "https://apis.live.net/v5.0/";
        private LiveConnectSession _session = null;
        /// <summary>
        /// Set by the Cancel button. The WebClient progress handlers check it and cancel the
        /// request in flight.
        /// </summary>
        private bool _cancel = false;
        private string _uploadFile = "";
        /// <summary>
        /// True uploads the file as Base64 text under a .txt name; false uploads its bytes
        /// unchanged.
        /// </summary>
        private bool _uploadText = true;
        private int _result = SDLib.CANCEL_FORM;

        public SDUploader(string strFile, string strTxtZip)
        {
            _uploadFile = strFile;
            // Any value other than "/T", including null, selects the raw upload.
            if (strTxtZip == "/T")
                _uploadText = true;
            else
                _uploadText = false;
            InitializeComponent();
            // Fixes the bar to 0–100, which is the range the WebClient progress handlers accept
            // and the value the completion handlers set on success.
            this.PrBar.Minimum = 0;
            this.PrBar.Maximum = 100;
        }

        /// <summary>
        /// Starts a POST or PUT of sdus.Data to the status's AccessPath and returns at once. The
        /// request's SDRequestStatus travels as the user token, so uploadProgressChanged and
        /// uploadDataCompleted update the same object the caller is polling. An empty ContentsType
        /// sends no Content-Type header, as for the file upload.
        /// </summary>
        private void uploadRequestASync(SDUploadStatus sdus)
        {
            WebClient client = new WebClient();
            // Headerはデフォルト+必要であれば他
            if (sdus.ContentsType != "")
                client.Headers.Add("Content-Type", sdus.ContentsType);
            client.Encoding = System.Text.Encoding.UTF8;

            client.UploadProgressChanged += uploadProgressChanged;
            client.UploadDataCompleted += uploadDataCompleted;

            client.UploadDataAsync(new Uri(sdus.RequestStatus.AccessPath), sdus.Method, sdus.Data, sdus.RequestStatus);
        }

        public void uploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            SDRequestStatus sdrs = (SDRequestStatus)e.UserState;
            // Out-of-range percentages are ignored, so Percent stays within 0–100.
            if (e.ProgressPercentage >= PrBar.Minimum && e.ProgressPercentage <= PrBar.Maximum)
                sdrs.Percent = e.ProgressPercentage;

            // Cancellation is noticed only here, on the next progress event after the button is
            // pressed. CancelAsync then makes the completed event report Cancelled.
            if (this._cancel)
            {
                sdrs.Percent = 0;
                ((WebClient)sender).CancelAsync();
            }
        }

        /// <summary>
        /// Records one of three outcomes and then sets Event, which releases the waiting loop. The
        /// outcomes are Cancel, ErrorMessage taken from the exception, or a full bar with the
        /// response bytes handed to SDLib.deserializeJsonData together with sdrs.JsonResult.
        /// </summary>
        public void uploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            SDRequestStatus sdrs = (SDRequestStatus)e.UserState;
            if (e.Cancelled)
            {
                sdrs.Percent = 0;
                sdrs.Cancel = true;
                sdrs.Event.Set();
            }
            else if (e.Error != null)
            {
                sdrs.Percent = 0;
                sdrs.ErrorMessage = e.Error.Message;
                sdrs.Event.Set();
            }
            else
            {
                sdrs.Percent = PrBar.Maximum;
                MemoryStream stream = new MemoryStream(e.Result);
                SDLib.deserializeJsonData(stream, sdrs.JsonResult);
                sdrs.Event.Set();
            }
        }

        /// <summary>
        /// GET counterpart of uploadRequestASync, with no body and no extra headers. Results come
        /// back through downloadProgressChanged and downloadDataCompleted.
        /// </summary>
        private void downloadRequestASync(SDRequestStatus sdrs)
        {
            WebClient client = new WebClient();
            client.Encoding = System.Text.Encoding.UTF8;

            client.DownloadProgressChanged += downloadProgressChanged;
            client.DownloadDataCompleted += downloadDataCompleted;

            client.DownloadDataAsync(new Uri(sdrs.AccessPath), sdrs);
        }

        /// <summary>
        /// Same range check and cancellation as uploadProgressChanged.
        /// </summary>
        public void downloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            SDRequestStatus sdrs = (SDRequestStatus)e.UserState;
            if (e.ProgressPercentage >= PrBar.Minimum && e.ProgressPercentage <= PrBar.Maximum)
                sdrs.Percent = e.ProgressPercentage;

            if (this._cancel)
            {
                sdrs.Percent = 0;
                ((WebClient)sender).CancelAsync();
            }
        }

        /// <summary>
        /// Mirrors uploadDataCompleted: the WebClient is disposed first, then one outcome is stored
        /// and Event is set.
        /// </summary>
        public void downloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            SDRequestStatus sdrs = (SDRequestStatus)e.UserState;
            if (e.Cancelled)
            {
                sdrs.Percent = 0;
                sdrs.Cancel = true;
                sdrs.Event.Set();
            }
            else if (e.Error != null)
            {
                sdrs.Percent = 0;
                sdrs.ErrorMessage = e.Error.Message;
                sdrs.Event.Set();
            }
            else
            {
                sdrs.Percent = PrBar.Maximum;
                MemoryStream stream = new MemoryStream(e.Result);
                SDLib.deserializeJsonData(stream, sdrs.JsonResult);
                sdrs.Event.Set();
            }
        }

        /// <summary>
        /// Only raises the flag; the request in flight stops when its next progress event sees it.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            this._cancel = true;
        }

        /// <summary>
        /// Sign-in runs before the window shows. If SDLib.SignIn returns no session, the form
        /// closes with CANCEL_SIGNIN and no upload starts.
        /// </summary>
        private void SDUploader_Load(object sender, EventArgs e)
        {
            this.LblText.Text = "";
            this._session = SDLib.SignIn();

            if (this._session == null)
            {
                this._result = SDLib.CANCEL_SIGNIN;
                this.Close();
                return;
            }
        }

        /// <summary>
        /// Runs on the UI thread and hands the actual work to UploadWorker so the window stays
        /// responsive. _cancel is reset so that an earlier click does not cancel this run.
        /// </summary>
        private void upload()
        {
            this.LblText.Text = "アップロードの準備中です...";
            this.BtnCancel.Enabled = true;
            this.PrBar.Enabled = true;

            this._cancel = false;

            // アップロードを開始
            this.UploadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Starts the upload only when a session exists, so a failed sign-in in Load never reaches
        /// the worker.
        /// </summary>
        private void SDUploader_Shown(object sender, EventArgs e)
        {
            // ログインが出来なかった場合は閉じる。
            if (this._session == null)
                return;

            // アップロード開始
            upload();
        }

        /// <summary>
        /// Lists the root of the user's drive with a GET on me/skydrive/files. Like the other
        /// request helpers, it runs on the worker thread, blocks while polling every 100 ms and
        /// forwards Percent and the label text to ReportProgress. It then checks for cancel, a
        /// transport error, and an unparsed response, in that order, and returns the parsed
        /// SDFolders, or null after showing a message and setting _result.
        /// </summary>
        private SDFolders GetSkyDriveFolders(object sender)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            string content = "SkyDriveを展開中です...";
            string command = "me/skydrive/files";
            string strParam = SDLib.pathAppend(requestUrl + command, "access_token", this._session.AccessToken);
            JsonResult jr = new JsonResult((int)REQUEST_TYPE.GET_FOLDERS_FILES, null);
            SDRequestStatus reqStat = new SDRequestStatus(strParam, jr, "SkyDriveを展開中です...");

            // ステータスメッセージ
            worker.ReportProgress(reqStat.Percent, content);

            // 送信
            downloadRequestASync(reqStat);

            // 送信終了待ち
            while (true)
            {
                // WaitOne(100) returns true once a completion handler sets Event. Until then, each
                // 100 ms timeout reports the current progress to the UI.
                if (reqStat.Event.WaitOne(100))
                    break;
                worker.ReportProgress(reqStat.Percent, reqStat.LblMessage);
            }

            // 戻り値のチェックと制御
            if (reqStat.Cancel)
            {
                SDLib.InfoMessage("処理がキャンセルされました。");
                this._result = SDLib.CANCEL_FORM;
                return null;
            }
            else if (reqStat.ErrorMessage != "")
            {
                string msg = string.Format("SkyDriveへのアクセスに失敗しました。\n{0}", reqStat.ErrorMessage);
                SDLib.ErrorMessage(msg);
                this._result = SDLib.ERROR_GETSKYDRIVEFOLDERS;
                return null;
            }
            else if (reqStat.JsonResult.JsonObj == null)
            {
                // A completed request whose JSON yielded no object still counts as a failure.
                SDLib.ErrorMessage("SkyDriveへのアクセスに失敗しました。");
                this._result = SDLib.ERROR_GETSKYDRIVEFOLDERS;
                return null;
            }
            else
            {
                // SkyDriveのフォルダー一覧
                SDFolders sdFolders = (SDFolders)reqStat.JsonResult.JsonObj;

                // Reports the final Percent, which is 100 after a successful completion.
                worker.ReportProgress(reqStat.Percent, reqStat.LblMessage);

                return sdFolders;
            }
        }

        /// <summary>
        /// Creates the backup folder by POSTing a JSON body with its name to me/skydrive. It
        /// returns the created folder as SDData_Base, whose upload_location the later steps use, or
        /// null with _result set to CANCEL_FORM or ERROR_MAKEFGWFOLDER.
        /// </summary>
        private SDData_Base MakeFgwFolder(object sender)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            string command = "me/skydrive";
            string strParam = SDLib.pathAppend(requestUrl + command, "access_token", this._session.AccessToken);
            JsonResult jr = new JsonResult((int)REQUEST_TYPE.MAKE_FOLDER, null);
            string fldPostData = "{name: \"筆ぐるめバックアップ\"}";
            byte[] fldPostByte = Encoding.UTF8.GetBytes(fldPostData);
            SDUploadStatus sdus = new SDUploadStatus(new SDRequestStatus(strParam, jr, "「筆ぐるめバックアップ」フォルダーを作成中です..."), "POST", "application/json", fldPostByte);

            // 送信
            uploadRequestASync(sdus);

            // 送信終了待ち
            while (true)
            {
                if (sdus.RequestStatus.Event.WaitOne(100))
                    break;
                worker.ReportProgress(sdus.RequestStatus.Percent, sdus.RequestStatus.LblMessage);
            }

            // 戻り値のチェックと制御
            if (sdus.RequestStatus.Cancel)
            {
                SDLib.InfoMessage("処理がキャンセルされました。");
                this._result = SDLib.CANCEL_FORM;
                return null;
            }
            else if (sdus.RequestStatus.ErrorMessage != "")
            {
                string msg = string.Format("「筆ぐるめバックアップ」フォルダーの作成に失敗しました。\n{0}", sdus.RequestStatus.ErrorMessage);
                SDLib.ErrorMessage(msg);
                this._result = SDLib.ERROR_MAKEFGWFOLDER;
                return null;
            }
            else if (sdus.RequestStatus.JsonResult.JsonObj == null)
            {
                SDLib.ErrorMessage("「筆ぐるめバックアップ」フォルダーの作成に失敗しました。");
                this._result = SDLib.ERROR_MAKEFGWFOLDER;
                return null;
            }
            else
            {
                worker.ReportProgress(sdus.RequestStatus.Percent, sdus.RequestStatus.LblMessage);

                return (SDData_Base)sdus.RequestStatus.JsonResult.JsonObj;
            }
        }

        private SDData_File RenameUploadedFile(object sender, string fileId, string objName, string fileName)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            string strParam = SDLib.pathAppend(requestUrl + fileId, "access_token", this._session.AccessToken);
            JsonResult jr = new JsonResult((int)REQUEST_TYPE.RENAME_FILE, null);
            string rnmPostData = "{name: \"" + fileName + "\"}";
            byte[] rnmPostByte = Encoding.UTF8.GetBytes(rnmPostData);
            SDUploadStatus sdus = new SDUploadStatus(new SDRequestStatus(strParam, jr, string.Format("{0}の設定を変更しています...", fileName)), "PUT", "application/json", rnmPostByte);

            // 送信
            uploadRequestASync(sdus);

            // 送信終了待ち
            while (true)
            {
                if (sdus.RequestStatus.Event.WaitOne(100))
                    break;
                worker.ReportProgress(sdus.RequestStatus.Percent, sdus.RequestStatus.LblMessage);
            }

            // 戻り値のチェックと制御
            if (sdus.RequestStatus.Cancel)
            {
                SDLib.InfoMessage("処理がキャンセルされました。");
                this._result = SDLib.CANCEL_FORM;
                return null;
            }
            else if (sdus.RequestStatus.ErrorMessage != "")
            {
                string msg = string.Format("{0}の設定変更に失敗しました。\n{1}", objName, sdus.RequestStatus.ErrorMessage);
                SDLib.ErrorMessage(msg);
                this._result = SDLib.ERROR_RENAMEUPLOADEDFILE;
                return null;
            }
            else if (sdus.RequestStatus.JsonResult.JsonObj == null)
            {
                SDLib.ErrorMessage(string.Format("{0}の設定変更に失敗しました。", objName));
                this._result = SDLib.ERROR_RENAMEUPLOADEDFILE;
                return null;
            }
            else
            {
                worker.ReportProgress(sdus.RequestStatus.Percent, sdus.RequestStatus.LblMessage);

                return (SDData_File)sdus.RequestStatus.JsonResult.JsonObj;
            }
        }

        /// <summary>
        /// Lists the files inside the backup folder with a GET on its upload_location, so the
        /// overwrite check can see the existing names.
        /// </summary>
        private SDFiles GetFgwFiles(object sender, SDData_Base fgwFolder)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            // filesの取得

            string uploadLocation = fgwFolder.upload_location;

            // == /を消す
            int length = uploadLocation.Length;
            // Drops one trailing '/' before the token is appended, so "…/files/" becomes
            // "…/files". An empty or null upload_location throws here, and the exception reaches
            // UploadWorker_RunWorkerCompleted as e.Error.
            string strTmp = uploadLocation[length - 1] == '/' ? uploadLocation.Substring(0, length - 1) : uploadLocation;
            string strParam = SDLib.pathAppend(strTmp, "access_token", this._session.AccessToken);
            JsonResult jr = new JsonResult((int)REQUEST_TYPE.GET_FILES, null);
            SDRequestStatus reqStat = new SDRequestStatus(strParam, jr, string.Format("「筆ぐるめバックアップ」フォルダーを展開中です..."));

            // 送信
            downloadRequestASync(reqStat);

            // 送信終了待ち
            while (true)
            {
                if (reqStat.Event.WaitOne(100))
                    break;
                worker.ReportProgress(reqStat.Percent, reqStat.LblMessage);
            }

            // 戻り値のチェックと制御
            if (reqStat.Cancel)
            {
                SDLib.InfoMessage("処理がキャンセルされました。");
                this._result = SDLib.CANCEL_FORM;
                return null;
            }
            else if (reqStat.ErrorMessage != "")
            {
                string msg = string.Format("「筆ぐるめバックアップ」フォルダーの展開に失敗しました。\n{0}", reqStat.ErrorMessage);
                SDLib.ErrorMessage(msg);
                this._result = SDLib.ERROR_GETFGWFILES;
                return null;
            }
            else if (reqStat.JsonResult.JsonObj == null)
            {
                SDLib.ErrorMessage("「筆ぐるめバックアップ」フォルダーの展開に失敗しました。");
                this._result = SDLib.ERROR_GETFGWFILES;
                return null;
            }
            else
            {
                // SkyDriveファイル一覧
                SDFiles fgwFiles = (SDFiles)reqStat.JsonResult.JsonObj;

                worker.ReportProgress(reqStat.Percent, reqStat.LblMessage);

                return fgwFiles;
            }
        }

        /// <summary>
        /// Sends bfile by PUT to the folder's upload_location followed by the bare file name, with
        /// no Content-Type header. It returns the parsed SDUpload, or null after setting _result.
        /// </summary>
        private SDUpload UploadFgwFile(object sender, string uploadLocation, string uploadFile, byte[] bfile)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            // アップロード
            string strTmp = uploadLocation + Path.GetFileName(uploadFile);
            // upload_location is used as given, so it must already end in '/': "X/files/" and
            // "C:\work\data.txt" give "X/files/data.txt", and the local directory never reaches
            // the URL.
            string strParam = SDLib.pathAppend(strTmp, "access_token", this._session.AccessToken);
            string content = string.Format("{0}をアップロードしています...", Path.GetFileName(uploadFile));
            JsonResult jr = new JsonResult((int)REQUEST_TYPE.UPLOAD_FILE, null);
            SDUploadStatus sdus = new SDUploadStatus(new SDRequestStatus(strParam, jr, content), "PUT", "", bfile);

            // 送信
            uploadRequestASync(sdus);

            // 送信終了待ち
            while (true)
            {
                if (sdus.RequestStatus.Event.WaitOne(100))
                    break;
                worker.ReportProgress(sdus.RequestStatus.Percent, sdus.RequestStatus.LblMessage);
            }

            // 戻り値のチェックと制御
            if (sdus.RequestStatus.Cancel)
            {
                SDLib.InfoMessage("処理がキャンセルされました。");
                this._result = SDLib.CANCEL_FORM;
                return null;
            }
            else if (sdus.RequestStatus.ErrorMessage != "")
            {
                string msg = string.Format("ファイルのアップロードに失敗しました。\n{0}", sdus.RequestStatus.ErrorMessage);
                SDLib.ErrorMessage(msg);
                this._result = SDLib.ERROR_UPLOADFGWFILE;
                return null;
            }
            else if (sdus.RequestStatus.JsonResult.JsonObj == null)
            {
                SDLib.ErrorMessage("ファイルのアップロードに失敗しました。");
                this._result = SDLib.ERROR_UPLOADFGWFILE;
                return null;
            }
            else
            {
                worker.ReportProgress(sdus.RequestStatus.Percent, sdus.RequestStatus.LblMessage);

                return (SDUpload)sdus.RequestStatus.JsonResult.JsonObj;
            }
        }

        /// <summary>
        /// Returns the first item whose name is exactly the backup-folder name and whose type is
        /// folder or album. It returns null when nothing matches, including when data is empty.
        /// </summary>
        private SDData_Base SearchFgwFolder(SDFolders sdFolders)
        {
            SDData_Base fgwFolder = null;

            for (int i = 0; i < sdFolders.data.Count; i++)
            {
                if (sdFolders.data[i].name == "筆ぐるめバックアップ" && (sdFolders.data[i].type == "folder" || sdFolders.data[i].type == "album"))
                {
                    fgwFolder = sdFolders.data[i];
                    break;
                }
            }
            return fgwFolder;
        }

        /// <summary>
        /// Compares each listed name with fileName exactly and case-sensitively, returning true on
        /// the first hit.
        /// </summary>
        private bool HasSameFile(SDFiles sdFiles, string fileName)
        {
            bool flg = false;

            for (int i = 0; i < sdFiles.data.Count; i++)
            {
                if (sdFiles.data[i].name == fileName)
                {
                    flg = true;
                    break;
                }
            }
            return flg;
        }

        // 非同期アップロード
        private void UploadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = (System.ComponentModel.BackgroundWorker)sender;

            worker.ReportProgress(0, "アップロードの準備中です...");

            // Stays false on every early return; only the successful upload sets it to true.
            e.Result = false;

            // ファイル読み込み
            FileStream fs = new FileStream(_uploadFile, FileMode.Open, FileAccess.Read);
            // The whole file is read into one array before any request is made, so a missing or
            // locked file throws here and ends the worker through e.Error.
            int len = (int)fs.Length;
            byte[] bfile = new byte[len];
            fs.Read(bfile, 0, len);
            fs.Dispose();

            // Text化
            string strTxtUp;
            string strTxtBase64 = "";

            // テキスト化
            if (_uploadText)
            {
                // Base64エンコード
                strTxtBase64 = Convert.ToBase64String(bfile, 0, len);

                // Base64 takes 4 characters per 3 bytes, rounded up, so a 3,000-byte file gives
                // 4,000 characters. The limit applies to that encoded length, and going over it
                // ends the run with ERROR_BASE64SIZEMAX before any network call.
                if (strTxtBase64.Length > SDLib.MAX_BASE64_SIZE)
                {
                    SDLib.InfoMessage("一度に送信するファイルサイズが大きいです。ファイルを減らすなどして対応して下さい。");
                    this._result = SDLib.ERROR_BASE64SIZEMAX;
                    return;
                }

                // アップファイル名.txt
                strTxtUp = Path.GetFileNameWithoutExtension(_uploadFile) + ".txt";
            }
            else
            {
                // Zip mode keeps the full local path, and only its file-name part is compared and
                // uploaded later. In text mode above, "C:\work\data.zip" becomes "data.txt".
                strTxtUp = _uploadFile;
            }

            // SkyDriveのフォルダ一覧取得
            SDFolders sdFolders = GetSkyDriveFolders(sender);
            // Null means the helper already showed a message and set _result, so the worker simply
            // ends. The same holds for each null check below.
            if (sdFolders == null)
                return;

            // 「筆ぐるめバックアップ」フォルダを探す
            SDData_Base fgwFolder = SearchFgwFolder(sdFolders);

            // なかった
            if (fgwFolder == null)
            {
                // Declining leaves _result at its starting value, CANCEL_FORM, since no step has
                // changed it yet.
                if (SDLib.ConfirmMessage("「筆ぐるめバックアップ」フォルダーがSkyDriveに見つかりませんでした。\nフォルダーを作成してもよろしいですか？") == System.Windows.Forms.DialogResult.No)
                {
                    SDLib.InfoMessage("アップロードをキャンセルしました。");
                    return;
                }

                // 筆ぐるめフォルダを作成
                fgwFolder = MakeFgwFolder(sender);

                if (fgwFolder == null)
                {
                    return;
                }
            }

            // 「筆ぐるめバックアップ」の中身(ファイル)を取得する。
            SDFiles fgwFiles = GetFgwFiles(sender, fgwFolder); 
            if (fgwFiles == null)
                return;

            // アップファイル名.txtと同名のものがあれば確認メッセージを出して・・・
            if (HasSameFile(fgwFiles, Path.GetFileName(strTxtUp)))
            {
                // Answering yes just continues, and the PUT then targets the same name as the
                // existing file.
                if (SDLib.ConfirmMessage("同名のファイルが「筆ぐるめバックアップ」フォルダーにあります。\n上書きしてもよろしいですか？") == System.Windows.Forms.DialogResult.No)
                {
                    SDLib.InfoMessage("アップロードをキャンセルしました。");
                    return;
                }
            }

            // アップロード処理
            SDUpload sdu;

            // テキスト
            if (_uploadText)
            {
                // Text mode sends the UTF-8 bytes of the Base64 string, which are identical to its
                // ASCII characters, under the .txt name.
                sdu = UploadFgwFile(sender, fgwFolder.upload_location, strTxtUp, UTF8Encoding.UTF8.GetBytes(strTxtBase64));
            }
            else // Zip
            {
                sdu = UploadFgwFile(sender, fgwFolder.upload_location, strTxtUp, bfile);
            }
            if (sdu == null)
            {
                return;
            }
            else
            {
                // The only place that reports success.
                this._result = SDLib.SUCCESS;
                e.Result = true;
                SDLib.InfoMessage("ファイルのアップロードが完了しました。");
            }
        }

        // 非同期アップロードの進捗状況変更処理
        private void UploadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises this on the UI thread that started it. The value is clamped
            // to the bar's range because setting Value outside it throws
            // ArgumentOutOfRangeException.
            if (e.ProgressPercentage < this.PrBar.Minimum)
            {
                this.PrBar.Value = this.PrBar.Minimum;
            }
            else if (this.PrBar.Maximum < e.ProgressPercentage)
            {
                this.PrBar.Value = this.PrBar.Maximum;
            }
            else
            {
                this.PrBar.Value = e.ProgressPercentage;
            }

            string strVal = "";
            // Before a cancel, the label shows the message followed by the percent, such as
            // "<message> 40%"; after a cancel, only the bare message is shown. UserState is the
            // label text passed by each ReportProgress call.
            if (!this._cancel)
            {
                strVal = string.Format("{0} {1}%", e.UserState, this.PrBar.Value); 
            }
            else
            {
                strVal = (string)e.UserState;
            }
            this.LblText.Text = strVal;
        }

        // 非同期アップロードの処理完了
        private void UploadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The form closes whatever the outcome, and the caller reads Result afterwards; a worker
            // that threw, such as on a file that can't be read, counts as a failed upload.
            if (e.Error != null)
            {
                SDLib.ErrorMessage(string.Format("ファイルのアップロードに失敗しました。\n{0}", e.Error.Message));
                this._result = SDLib.ERROR_UPLOADFGWFILE;
            }
            this.Close();
            return;
        }
    }
}
