/*
 * Shows a dialog that signs in to SkyDrive, lists the files in the backup folder there and saves
 * the chosen file into a local directory. Load signs in, then Shown starts a worker that fetches
 * the root listing, finds the backup folder and fetches its file list for the ListView. The
 * download button drops oversized files, asks for confirmation and passes the list to a second
 * worker that downloads, decodes and writes each file. Both workers start a WebClient through
 * downloadRequestASync and poll its SDRequestStatus every 100 ms, while _cancel links the cancel
 * button to the WebClient callbacks and Result holds the outcome after the form closes.
 */
#region Namespaces
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Net;
	using System.Text;
	using System.Threading;
	using System.Windows.Forms;
#endregion

namespace FgwSkyDrive
{
	public class SDDownloader : System.Windows.Forms.Form
	{
		#region byte[] ダウンロードに関する処理
			/// <summary>
			/// Runs on each WebClient progress event and writes the percent into the shared
			/// SDRequestStatus, which the worker's poll loop reads and reports. Values outside the
			/// progress bar range are ignored, so the last in-range value stays. Once _cancel is
			/// set, the next event on the active client calls CancelAsync, and that client's
			/// completed handler then sees Cancelled.
			/// </summary>
			public void downloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
			{
				SDRequestStatus sdrs = (SDRequestStatus)e.UserState;
				if (e.ProgressPercentage >= PrBar.Minimum && e.ProgressPercentage <= PrBar.Maximum)
					sdrs.Percent = e.ProgressPercentage;
				if (_cancel)
				{
					sdrs.Percent = 0;
					((WebClient)sender).CancelAsync();
				}
			}

			/// <summary>
			/// Ends a request started by downloadRequestASync. Each of the three branches sets
			/// Event exactly once, which is what releases the worker's WaitOne loop. Cancelled is
			/// checked before Error, so a cancelled request ends with Cancel set and ErrorMessage
			/// still empty, which is the order DLFgwFileWorker_DoWork tests them in.
			/// </summary>
			public void downloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
			{
				((WebClient)sender).Dispose();
				SDRequestStatus sdrs = (SDRequestStatus)e.UserState;

				if (e.Cancelled)
				{
					sdrs.Percent = 0;
					sdrs.Cancel = true;
					sdrs.Event.Set(); //処理終了
				}
				else if (e.Error != null)
				{
					sdrs.Percent = 0;
					sdrs.ErrorMessage = e.Error.Message;
					sdrs.Event.Set(); //処理終了
				}
				else
				{
					// The result bytes are parsed according to the JsonKind chosen by the caller.
					// For the BINARY kind the raw bytes are stored as they are instead of
					// being parsed.
					sdrs.Percent = PrBar.Maximum;
					// The new stream starts at position 0, which is where the JSON readers begin
					// reading.
					MemoryStream ms = new MemoryStream(e.Result);
					SDLib.deserializeJsonData(ms, sdrs.JsonResult);
					sdrs.Event.Set(); //処理終了
				}
			}

			//非同期ダウンロード
			private void downloadRequestASync(SDRequestStatus sdrs)
			{
				// A new client is made for each request and is disposed in downloadDataCompleted.
				// The status object is passed as UserState so that both handlers update the same
				// instance the worker is waiting on.
				WebClient wc = new WebClient();
				wc.Encoding = Encoding.UTF8;
				wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloadProgressChanged);
				wc.DownloadDataCompleted += new DownloadDataCompletedEventHandler(downloadDataCompleted);
				wc.DownloadDataAsync(new Uri(sdrs.AccessPath), sdrs);
			}
		#endregion  --[ここまで]byte[] ダウンロードに関する処理

		#region [プロパティ]データ取得
			//データ取得
			public int Result
			{
				// Holds SUCCESS, a CANCEL_ code or an ERROR_ code, and is meant to be read by the
				// caller after the form has closed.
				get { return _result; }
			}
		#endregion

		#region [メンバ]便利関数
			private void SDDownloader_Shown(object sender, System.EventArgs e)
			{
				// If sign-in failed, Load has already called Close and left _session null, so no
				// listing is started.
				if (_session != null)
				{
					showFgwFolder();
				}
			}
			/// <summary>
			/// Resets the controls and the cancel flag before the listing worker starts. It is
			/// called both on first show and from SDTimer_Tick after a download. Cancel stays
			/// disabled because the listing path never checks Cancel.
			/// </summary>
			private void showFgwFolder()
			{
				BtnRestore.Enabled = false;
				FileList.Items.Clear();
				BtnCancel.Enabled = false;
				PrBar.Enabled = true;
				_cancel = false;

				GetFgwFolderWorker.RunWorkerAsync();
			}
		#endregion  --[ここまで]便利関数

		#region [メンバ]クラスインスタンス
			/// <summary>
			/// Set only in Load, and null when sign-in was cancelled. Its AccessToken is added to
			/// every request URL.
			/// </summary>
			private LiveConnectSession _session = null;
			/// <summary>
			/// Shared between threads: the UI thread sets it in BtnCancel_Click, the download
			/// worker sets it when an overwrite is declined, and the WebClient progress callback
			/// and the completion handlers read it.
			/// </summary>
			private Boolean _cancel = false;
			private String _directory = "";
			/// <summary>
			/// Stays CANCEL_FORM when the user closes the dialog without a download or an error
			/// being recorded.
			/// </summary>
			private int _result = SDLib.CANCEL_FORM;
		#endregion

		#region [メンバ]定数
			/// <summary>
			/// The base URL can be overridden with the environment variable. It has to end with a
			/// slash, because "me/skydrive/files" is appended to it directly.
			/// </summary>
			private static String requestUrl = Environment.GetEnvironmentVariable("SKYDRIVE_API_URL") ?? "https://apis.live.net/v5.0/";
		#endregion

		#region フォーム処理
			//コンストラクタ
			public SDDownloader(string directory)
			{
				// Needs a non-empty string, since an empty one makes the index -1 and throws. A
				// trailing backslash is added if missing, for example "backup" becomes "backup\",
				// so that file names can be concatenated onto it later.
				_directory = directory;
				if (!(_directory[_directory.Length-1] == '\\'))
					_directory += "\\";
				InitializeComponent();
			}

			private void SDDownloader_Load(object sender, System.EventArgs e)
			{
				//サインイン
				_session = SDLib.SignIn();
				// Close only queues the form to close, so the control setup below still runs.
				if (_session == null) //サインインできなかった
				{
					_result = SDLib.CANCEL_SIGNIN;
					Close();
				}

				//コントロールの初期化
				BtnRestore.Enabled = false;
				BtnCancel.Enabled = false;
				FileList.Enabled = false;
				PrBar.Enabled = false;
				_cancel = false;
			}
		#endregion  --[ここまで]フォーム処理

		#region [フォームイベント]筆ぐるめバックアップフォルダを取得
			//筆ぐるめバックアップフォルダを取得
				private void GetFgwFolderWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
				{
					// Makes two requests in sequence: first the root file list, then the backup
					// folder's own list. Every failure shows a message, sets _result and leaves
					// e.Result null, which makes RunWorkerCompleted close the form. Only a
					// non-empty SDFiles is passed on as the result.
					BackgroundWorker bw = (BackgroundWorker)sender;

					//フォルダ一覧のJSONを取得する
					string accesspath = requestUrl + "me/skydrive/files";
					accesspath = SDLib.pathAppend(accesspath, "access_token", _session.AccessToken);
					JsonResult jsonresult = new JsonResult(JsonResult.FOLDERS, null);
					SDRequestStatus sdrs = new SDRequestStatus(accesspath, jsonresult, SDLib.LBL_GETTING_FGWFOLDER);
					//進捗状況を報告
					bw.ReportProgress(sdrs.Percent, sdrs.LblMessage);
					//非同期ダウンロード
					downloadRequestASync(sdrs);
					// Event is an AutoResetEvent that downloadDataCompleted sets on every outcome,
					// so the loop always ends. Until then it reports progress about every 100 ms.
					while (true)
					{
						//ダウンロード終了で抜ける
						if (sdrs.Event.WaitOne(100))
						{
							break;
						}
						//進捗状況を報告
						bw.ReportProgress(sdrs.Percent, sdrs.LblMessage);
					}
					string msg = "";
					// This path has no check on Cancel, because the cancel button stays disabled
					// while the listing runs.
					if (sdrs.ErrorMessage != "")
					{
						msg = String.Format("SkyDriveへのアクセスに失敗しました。\n{0}", sdrs.ErrorMessage);
						SDLib.ErrorMessage(msg);
						_result = SDLib.ERROR_GETSKYDRIVEFOLDERS; //エラー結果をセット
						e.Result = null;
					}
					else if (sdrs.JsonResult.JsonObj == null)
					{
						SDLib.ErrorMessage("SkyDriveへのアクセスに失敗しました。");
						_result = SDLib.ERROR_GETSKYDRIVEFOLDERS; //エラー結果をセット
						e.Result = null;
					}
					else //SDFoldersへキャストしたデータから探す
					{
						SDFolders sdFolders = (SDFolders)sdrs.JsonResult.JsonObj;
						//SkyDrive筆ぐるめバックアップフォルダを代入する場所
						SDData_Base sdDataBase = null;
						// Takes the first entry whose name matches and whose type is "folder" or
						// "album". A file with the same name is skipped.
						for (int i = 0; i < sdFolders.data.Count; ++i)
						{
							//SkyDrive筆ぐるめバックアップフォルダを見つけたか
							if (sdFolders.data[i].name == "筆ぐるめバックアップ"
								&& (sdFolders.data[i].type == "folder" || sdFolders.data[i].type == "album") )
							{
								sdDataBase = sdFolders.data[i];
								break;
							}
						}
						if (sdDataBase == null) //見つからない場合
						{
							SDLib.ErrorMessage("「筆ぐるめバックアップ」フォルダーがSkyDriveに見つかりませんでした。");
							e.Result = null;
							_result = SDLib.ERROR_FGWFOLDERNOTFOUND; //エラー結果をセット
						}
						else
						{
							//筆ぐるめバックアップフォルダ内のファイル一覧を取得
							string upload_location = sdDataBase.upload_location;
							int ulplen = upload_location.Length;
							// Drops a single trailing slash before the query is appended, so
							// "…/files/" becomes "…/files" and then "…/files?access_token=…".
							string tmpUploadLocation = (upload_location[ulplen-1] == '/') ? upload_location.Substring(0, ulplen-1) :  upload_location;
							string files_access_path = SDLib.pathAppend(tmpUploadLocation, "access_token", _session.AccessToken);
							JsonResult jsrFiles = new JsonResult(JsonResult.FILES, null);
							SDRequestStatus sdrsFiles = new SDRequestStatus(files_access_path, jsrFiles, SDLib.LBL_OPENING_FGWFOLDER);
							//非同期ダウンロード
							downloadRequestASync(sdrsFiles);
							while (true)
							{
								//ダウンロード終了で抜ける
								if (sdrsFiles.Event.WaitOne(100))
								{
									break;
								}
								//進捗状況を報告
								bw.ReportProgress(sdrsFiles.Percent, sdrsFiles.LblMessage);

							}
							if (sdrsFiles.ErrorMessage != "")
							{
								msg = String.Format("「筆ぐるめバックアップ」フォルダーの展開に失敗しました。\n{0}", sdrsFiles.ErrorMessage);
								SDLib.ErrorMessage(msg);
								e.Result = null;
								_result = SDLib.ERROR_GETFGWFILES; //エラー結果をセット
							}
							else if (sdrsFiles.JsonResult.JsonObj == null)
							{
								SDLib.ErrorMessage("「筆ぐるめバックアップ」フォルダーの展開に失敗しました。");
								_result = SDLib.ERROR_GETFGWFILES; //エラー結果をセット
								e.Result = null;
							}
							else
							{
								SDFiles sdFiles = (SDFiles)sdrsFiles.JsonResult.JsonObj;
								// An empty folder is treated as an error and closes the form, so
								// the list is never shown empty.
								if (sdFiles.data.Count == 0)
								{
									SDLib.ErrorMessage("「筆ぐるめバックアップ」フォルダー内にファイルが見つかりませんでした。");
									_result = SDLib.ERROR_FGWFILESNOTFOUND; //エラー結果をセット
									e.Result = null;
								}
								else
									e.Result = sdFiles;
							}
						}
					}
				}

				/// <summary>
				/// Clamps the reported value into the bar's range, for example 150 shows as
				/// Maximum, and then shows the label text followed by the percent.
				/// </summary>
				private void GetFgwFolderWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
				{
					//範囲外の値を丸める
					if (e.ProgressPercentage < PrBar.Minimum)
					{
						PrBar.Value = PrBar.Minimum;
					}
					else if (PrBar.Maximum < e.ProgressPercentage)
					{
						PrBar.Value = PrBar.Maximum;
					}
					else //通常
					{
						PrBar.Value = e.ProgressPercentage;
					}
					string str = String.Format("{0} {1}%", e.UserState, PrBar.Value);
					LblText.Text = str;
				}

				private void GetFgwFolderWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
				{
					BtnCancel.Enabled = false;
					PrBar.Enabled = false;

					// Null means DoWork has already shown the error and set _result, so the dialog
					// just closes.
					if (e.Result == null) //エラーの場合
					{
						LblText.Text = "";
						Close();
					}
					else
					{
						LblText.Text = SDLib.LBL_OPENED_FGWFOLDER;
						BtnRestore.Enabled = false;
						FileList.Enabled = true;
						FileList.Items.Clear();

						//一覧に表示
						SDFiles sdFiles = (SDFiles)e.Result;
						for (int i = 0; i < sdFiles.data.Count; ++i)
						{
							SDData_File dataFile = sdFiles.data[i];

							ListViewItem li = new ListViewItem(dataFile.name);
							// The SDData_File kept in Tag is what BtnRestore_Click reads back for
							// each selected row.
							li.Tag = dataFile;
							FileList.Items.Add(li);
							li.SubItems.Add(dataFile.UpdatedTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
						}
					}
				}
		#endregion  --[ここまで]筆ぐるめバックアップフォルダを取得
		#region [フォームイベント]リストアボタンクリック
			private void BtnRestore_Click(object sender, System.EventArgs e)
			{
				//選択した項目を取り出す
				ArrayList DLFileList = new ArrayList();
				// FileList has MultiSelect off, so this loop collects at most one entry.
				foreach (ListViewItem li in FileList.SelectedItems) {
					DLFileList.Add(li.Tag);
				}

				// 改修 ver.20「ダウンロードの際に、一定以上のBase64サイズを弾く」Start
				if(DLFileList.Count > 0) {
					ArrayList ConfirmDLFileList = new ArrayList();
					ConfirmDLFileList.Clear();
					int i;
					for( i = 0; i < DLFileList.Count; i ++) {
						SDData_File dataFile = (SDData_File)DLFileList[i];
						// 20MBを超えるファイルは対象外
						if(dataFile.size > SDLib.MAX_BASE64_SIZE) {
							// エラーメッセージを表示する
							SDLib.ErrorMessage(SDLib.CAUTION_MESSAGE_DL_FILESIZE);
						}
						else {
							ConfirmDLFileList.Add(dataFile);
						}
					}
					DLFileList.Clear();
					for( i = 0; i < ConfirmDLFileList.Count; i ++) {
						DLFileList.Add( ConfirmDLFileList[i] );
					}
					if(DLFileList.Count == 0) {
						// DLFileListに対象のファイルが1つもなかった場合には
						// 処理を終了する
						return;
					}
					// 改修 ver.20「ダウンロードの際に、一定以上のBase64サイズを弾く」End
					string msgText = String.Format("選択したファイルのダウンロードを開始します。\nよろしいですか？");
					if (SDLib.ConfirmMessage(msgText) == System.Windows.Forms.DialogResult.No) return;
					BtnRestore.Enabled = false;
					FileList.Enabled = false;
					BtnCancel.Enabled = true;
					PrBar.Enabled = true;
					// The cancel button is enabled only while this worker runs, and the list is
					// locked so that the selection cannot change mid-run.
					DLFgwFileWorker.RunWorkerAsync(DLFileList);
				}
			}
		#endregion  --[ここまで]リストアボタンクリック
		#region [フォームイベント]ファイルのダウンロード
			/// <summary>
			/// Downloads each listed file as raw bytes and writes it under _directory as a .zip. A
			/// cancel stops the loop, while an error or an unknown extension skips only that file.
			/// The result is {files listed, files written}; for example one selected file that is
			/// saved gives {1, 1}.
			/// </summary>
			private void DLFgwFileWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
			{
				BackgroundWorker bw = (BackgroundWorker)sender;
				//開始時にメッセージを送っておく
				bw.ReportProgress(0, SDLib.LBL_GETTING_READY_DOWNLOAD);

				//リストアするファイルのリストを読み込む
				System.Collections.ArrayList DataFileList = (System.Collections.ArrayList)e.Argument;
				int savedCount = 0;
				for (int i = 0; i < DataFileList.Count; ++i)
				{
					SDData_File selectedData = (SDData_File)DataFileList[i];
					string selectedFileSource = selectedData.source;
					string selectedFileName = selectedData.name;
					// ファイル名の拡張子を.zipにしたファイル名を作成
					string zipFileName = System.IO.Path.GetFileNameWithoutExtension(selectedFileName) + ".zip";

					string accesspath = SDLib.pathAppend(selectedFileSource, "access_token", _session.AccessToken);
					// BINARY makes deserializeJsonData keep the raw response bytes instead of
					// parsing them as JSON.
					JsonResult jsr = new JsonResult(JsonResult.BINARY, null);	//byte[]としてダウンロードするため、JsonResult.BINARYを指定する
					string lblMessage = String.Format(SDLib.LBL_DOWNLOADING, selectedFileName);
					SDRequestStatus sdrs = new SDRequestStatus(accesspath, jsr, lblMessage);
					//非同期ダウンロード
					downloadRequestASync(sdrs);
					while (true)
					{
						//ダウンロード終了で抜ける
						if (sdrs.Event.WaitOne(100))
						{
							break;
						}
						//進捗状態を送信
						bw.ReportProgress(sdrs.Percent, sdrs.LblMessage);
					}
					//ダウンロードが中断されました
					if (sdrs.Cancel)
					{
						SDLib.ErrorMessage("ダウンロードをキャンセルしました。");
						// A cancel ends the loop, so files after this one are not tried at all.
						break;
					}
					//エラーが発生しました
					else if (sdrs.ErrorMessage != "")
					{
						string msgText = String.Format("{0}のダウンロードに失敗しました。\n{1}", selectedFileName, sdrs.ErrorMessage);
						SDLib.ErrorMessage(msgText);
						continue;
					}
					//不明なエラーが発生しました
					else if (sdrs.JsonResult.JsonObj == null)
					{
						string msgText = String.Format("{0}のダウンロードに失敗しました。", selectedFileName);
						SDLib.ErrorMessage(msgText);
						continue;
					}
					// Reported as 99 while the file is decoded and written, and 100 once the write
					// is done.
					bw.ReportProgress(99, sdrs.LblMessage);
					byte[] binaryString = (byte[])sdrs.JsonResult.JsonObj;
					//ダウンロードに成功しました
					string localFilePath = "";
					// ファイル名拡張子により、処理を変える
					if (Path.GetExtension(selectedFileName) == ".txt") {
						string base64Text = Encoding.UTF8.GetString(binaryString);
						// .txt content is read as UTF-8 Base64 and decoded to the zip bytes. Text
						// that is not valid Base64 throws FormatException, which ends the worker
						// and reaches RunWorkerCompleted as e.Error.
						binaryString = Convert.FromBase64String(base64Text);

						localFilePath = this._directory + zipFileName;
					}
					else if (Path.GetExtension(selectedFileName) == ".zip")  {
						localFilePath = this._directory + zipFileName;
					}
					else {
						continue;	// 対象外の拡張子は飛ばす
					}
					//上書きを確認する
					if (File.Exists(localFilePath))
					{
						string confMsgText = String.Format("{0}はすでに存在します。上書きしますか？", localFilePath);
						if (SDLib.ConfirmMessage(confMsgText) == DialogResult.No)
						{
							// Declining sets _cancel. This makes the completed handler go back to
							// the list instead of closing, makes the progress label drop its
							// percent, and makes downloadProgressChanged cancel any later request
							// in this loop.
							_cancel = true;
							continue;
						}
					}
					//ファイルを出力する
					File.WriteAllBytes(localFilePath, binaryString);
					++savedCount;

					bw.ReportProgress(100, sdrs.LblMessage);
				}
				int[] dlResult = { DataFileList.Count, savedCount };
				e.Result = dlResult;
			}

			/// <summary>
			/// Clamps the value the same way as the listing handler. When _cancel is set the label
			/// shows only the message, without a percent.
			/// </summary>
			private void DLFgwFileWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
			{
				//範囲外の値を丸める
				if (e.ProgressPercentage < PrBar.Minimum)
				{
					PrBar.Value = PrBar.Minimum;
				}
				else if (PrBar.Maximum < e.ProgressPercentage)
				{
					PrBar.Value = PrBar.Maximum;
				}
				else //通常
				{
					PrBar.Value = e.ProgressPercentage;
				}
				string str = "";
				// 改修 ver.20「存在しないファイルを上書きしてダウンロードした場合の%はみ出し対策」Start
				// 中断した場合は数値を出さないように修正
				if (!_cancel) {
					str = String.Format("{0} {1}%", e.UserState, PrBar.Value);
				}
				else {
					str = (string)e.UserState;
				}
				// 改修 ver.20「存在しないファイルを上書きしてダウンロードした場合の%はみ出し対策」End
				LblText.Text = str;
			}

			private void DLFgwFileWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
			{
				BtnCancel.Enabled = false;
				PrBar.Enabled = false;

				// A worker that threw has no result: its error is shown and the list is loaded again.
				if (e.Error != null)
				{
					SDLib.ErrorMessage(String.Format("ダウンロードに失敗しました。\n{0}", e.Error.Message));
				}
				// Reading e.Result when e.Error is set would throw, so {0, 0} is used instead, and
				// that sends the flow to the reload path.
				int[] dlResult = (e.Error == null) ? (int[])e.Result : new int[] { 0, 0 };
				int dlCount = dlResult[0];
				int okCount = dlResult[1];
				// The form closes with SUCCESS only when nothing was cancelled and at least one
				// file was written. For example, with 3 files and 2 written the user is asked
				// whether to continue, and answering No reloads the list.
				if (!_cancel && okCount > 0)
				{
					bool isOK = true;
					if (okCount < dlCount)
					{
						//保存されなかったことを教える
						string msgDLCount = String.Format("{0}個のファイルをダウンロードしました。リストアを続けますか？", okCount);
						if (SDLib.ConfirmMessage(msgDLCount) == DialogResult.No)
						{
							isOK = false;
						}
					}
					if (isOK)
					{
						_result = SDLib.SUCCESS;
						Close();
						return;
					}
				}

				//キャンセルの場合は最初に戻る
				_cancel = false;
				LblText.Text = "";
				PrBar.Value = 0;

				//リロード
				SDTimer.Enabled = true;
				SDTimer.Start();
			}
		#endregion  --[ここまで]ファイルのダウンロード
		#region [フォームイベント]タイマー
			private void SDTimer_Tick(object sender, System.EventArgs e)
			{
				// The timer is stopped first so that each reload runs only once.
				SDTimer.Stop();
				SDTimer.Enabled = false;

				//リロード
				showFgwFolder();
			}
		#endregion  --[ここまで]タイマー
		#region [フォームイベント]ボタンクリック
			private void BtnCancel_Click(object sender, System.EventArgs e)
			{
				//リストアの途中でキャンセルしたい
				_cancel = true;
			}
		#endregion  --[ここまで]ボタンクリック
		#region [フォームイベント]ListView操作
			private void FileList_SelectedIndexChanged(object sender, System.EventArgs e)
			{
				bool isSelect = false;
				if (FileList.SelectedItems.Count > 0)
					isSelect = true;
				// The download button is enabled only while a row is selected.
				BtnRestore.Enabled = isSelect;
			}
		#endregion  --[ここまで]ListView操作

		#region フォームデザイン関連
			/// <summary>
			/// 使用中のリソースをすべてクリーンアップします。
			/// </summary>
			/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
			protected override void Dispose( bool disposing )
			{
				// components holds the SDTimer, so disposing it also disposes the timer.
				if( disposing && (components != null) )
				{
					components.Dispose();
				}
				base.Dispose( disposing );
			}

			#region Windows フォーム デザイナで生成されたコード
			/// <summary>
			/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
			/// コード エディタで変更しないでください。
			/// </summary>
			private void InitializeComponent()
			{
				this.components = new System.ComponentModel.Container();
				this.PrBar = new System.Windows.Forms.ProgressBar();
				this.BtnRestore = new System.Windows.Forms.Button();
				this.LblText = new System.Windows.Forms.Label();
				this.GetFgwFolderWorker = new System.ComponentModel.BackgroundWorker();
				this.FileList = new System.Windows.Forms.ListView();
				this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
				this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
				this.DLFgwFileWorker = new System.ComponentModel.BackgroundWorker();
				this.SDTimer = new System.Windows.Forms.Timer(this.components);
				this.BtnCancel = new System.Windows.Forms.Button();
				this.SuspendLayout();
				// 
				// PrBar
				// 
				this.PrBar.Location = new System.Drawing.Point(12, 468);
				this.PrBar.Name = "PrBar";
				this.PrBar.Size = new System.Drawing.Size(374, 23);
				this.PrBar.TabIndex = 1;
				// 
				// BtnRestore
				// 
				this.BtnRestore.Location = new System.Drawing.Point(316, 417);
				this.BtnRestore.Name = "BtnRestore";
				this.BtnRestore.Size = new System.Drawing.Size(148, 23);
				this.BtnRestore.TabIndex = 2;
				this.BtnRestore.Text = "ダウンロード";
				this.BtnRestore.UseVisualStyleBackColor = true;
				this.BtnRestore.Click += new System.EventHandler(this.BtnRestore_Click);
				// 
				// LblText
				// 
				this.LblText.AutoSize = true;
				this.LblText.Location = new System.Drawing.Point(10, 453);
				this.LblText.Name = "LblText";
				this.LblText.Size = new System.Drawing.Size(35, 12);
				this.LblText.TabIndex = 3;
				this.LblText.Text = "label1";
				// 
				// GetFgwFolderWorker
				// 
				this.GetFgwFolderWorker.WorkerReportsProgress = true;
				this.GetFgwFolderWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.GetFgwFolderWorker_DoWork);
				this.GetFgwFolderWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.GetFgwFolderWorker_ProgressChanged);
				this.GetFgwFolderWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.GetFgwFolderWorker_RunWorkerCompleted);
				// 
				// FileList
				// 
				this.FileList.Activation = System.Windows.Forms.ItemActivation.OneClick;
				this.FileList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
				this.FileList.FullRowSelect = true;
				this.FileList.Location = new System.Drawing.Point(12, 12);
				this.FileList.MultiSelect = false;
				this.FileList.Name = "FileList";
				this.FileList.Size = new System.Drawing.Size(452, 399);
				this.FileList.TabIndex = 4;
				this.FileList.UseCompatibleStateImageBehavior = false;
				this.FileList.View = System.Windows.Forms.View.Details;
				this.FileList.SelectedIndexChanged += new System.EventHandler(this.FileList_SelectedIndexChanged);
				// 
				// columnHeader1
				// 
				this.columnHeader1.Text = "名前";
				this.columnHeader1.Width = 312;
				// 
				// columnHeader2
				// 
				this.columnHeader2.Text = "更新日";
				this.columnHeader2.Width = 140;
				// 
				// DLFgwFileWorker
				// 
				this.DLFgwFileWorker.WorkerReportsProgress = true;
				this.DLFgwFileWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.DLFgwFileWorker_DoWork);
				this.DLFgwFileWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.DLFgwFileWorker_ProgressChanged);
				this.DLFgwFileWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.DLFgwFileWorker_RunWorkerCompleted);
				// 
				// SDTimer
				// 
				this.SDTimer.Interval = 10;
				this.SDTimer.Tick += new System.EventHandler(this.SDTimer_Tick);
				// 
				// BtnCancel
				// 
				this.BtnCancel.Location = new System.Drawing.Point(392, 468);
				this.BtnCancel.Name = "BtnCancel";
				this.BtnCancel.Size = new System.Drawing.Size(72, 23);
				this.BtnCancel.TabIndex = 5;
				this.BtnCancel.Text = "キャンセル";
				this.BtnCancel.UseVisualStyleBackColor = true;
				this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
				// 
				// SDDownloader
				// 
				this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
				this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
				this.ClientSize = new System.Drawing.Size(476, 503);
				this.Controls.Add(this.BtnCancel);
				this.Controls.Add(this.FileList);
				this.Controls.Add(this.LblText);
				this.Controls.Add(this.BtnRestore);
				this.Controls.Add(this.PrBar);
				this.MaximizeBox = false;
				this.MinimizeBox = false;
				this.Name = "SDDownloader";
				this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
				this.Text = "筆ぐるめ";
				this.Load += new System.EventHandler(this.SDDownloader_Load);
				this.Shown += new System.EventHandler(this.SDDownloader_Shown);
				this.ResumeLayout(false);
				this.PerformLayout();

			}
			#endregion

			#region [フォームコントロール]
				//改修 ver.20.7「リストアの途中で止めたい」Start
				private System.Windows.Forms.Button BtnCancel;
				//改修 ver.20.7「リストアの途中で止めたい」End
				private System.Windows.Forms.Label LblText;
				private System.Windows.Forms.ListView FileList;
				private System.Windows.Forms.ProgressBar PrBar;
				private System.Windows.Forms.Button BtnRestore;
				/// <summary>
				/// Runs GetFgwFolderWorker_DoWork. It is started by showFgwFolder on first show and
				/// again after each reload.
				/// </summary>
				private System.ComponentModel.BackgroundWorker GetFgwFolderWorker;
				/// <summary>
				/// Runs DLFgwFileWorker_DoWork with the filtered ArrayList of SDData_File that
				/// BtnRestore_Click passes in.
				/// </summary>
				private System.ComponentModel.BackgroundWorker DLFgwFileWorker;
				private System.Windows.Forms.ColumnHeader columnHeader1;
				private System.Windows.Forms.ColumnHeader columnHeader2;
				/// <summary>
				/// A one-shot timer with a 10 ms interval. It is started after a download that does
				/// not close the form and is stopped in its own Tick handler.
				/// </summary>
				private System.Windows.Forms.Timer SDTimer;
			#endregion  --[ここまで]フォームコントロール

			#region [メンバ]クラスインスタンス
				private System.ComponentModel.IContainer components = null;
			#endregion
		#endregion  --[ここまで]フォームデザイン関連
	}
}
