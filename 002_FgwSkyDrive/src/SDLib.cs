/*
 * Gathers the shared pieces for the SkyDrive dialogs: label and result-code constants, modal
 * message boxes, sign-in, query-string building and JSON decoding chosen by a kind number.
 * JsonResult pairs that kind with the decoded object, and deserializeJsonData fills it in from the
 * response bytes. SDRequestStatus is the object that a worker thread and the WebClient callbacks
 * share for one request, holding percent, error text, cancel state and a completion event.
 * SDUploadStatus adds an HTTP method, content type and body to a request status, and the remaining
 * classes map JSON members onto properties.
 */
#region Namespaces
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Json;
	using System.IO;
	using System.Web;
	using System.Threading;
	using System.Windows.Forms;
#endregion

namespace FgwSkyDrive
{
	public static class SDLib
	{
		#region 定数
			//改修 ver.20「ダウンロードの際に、一定以上のBase64サイズを弾く」Start
			public const int    MAX_BASE64_SIZE                 = 20971520;
			//改修 ver.20「ダウンロードの際に、一定以上のBase64サイズを弾く」End
			//改修 ver.23「ダウンロードの際に、一定以上のファイルサイズを弾く」Start
			public const string CAUTION_MESSAGE_FILESIZE        = "一度に送信するファイルサイズが大きいです。" + "ファイルを減らすなどして対応して下さい。";
			/// <summary>
			/// Shown once for each selected file that is dropped for being over MAX_BASE64_SIZE.
			/// </summary>
			public const string CAUTION_MESSAGE_DL_FILESIZE     = "ファイルサイズが大きすぎます。";
			//改修 ver.23「ダウンロードの際に、一定以上のファイルサイズを弾く」End
			//改修 ver.24「進捗状況表示を読み込み中と書き込み中に分ける」Start
			public const string LBL_GETTING_READY_UPLOAD        = "アップロードの準備中です...";
			public const string LBL_GETTING_READY_DOWNLOAD      = "ダウンロードの準備中です...";
			public const string LBL_OPENING_SKYDRIVE            = "SkyDriveを展開中です...";
			public const string LBL_GETTING_FGWFOLDER           = "「筆ぐるめバックアップ」フォルダーを取得中です...";
			public const string LBL_MAKING_FGWFOLDER            = "「筆ぐるめバックアップ」フォルダーを作成中です...";
			public const string LBL_OPENING_FGWFOLDER           = "「筆ぐるめバックアップ」フォルダーを展開中です...";
			public const string LBL_OPENED_FGWFOLDER            = "「筆ぐるめバックアップ」フォルダーの展開が終了しました。";
			public const string LBL_UPLOADING                   = "{0}をアップロードしています...";
			public const string LBL_RENAMING                    = "{0}の設定を変更しています...";
			/// <summary>
			/// Labels containing {0} are format strings that are filled in with a file name; the
			/// others are shown as they are, followed by a percent.
			/// </summary>
			public const string LBL_DOWNLOADING                 = "{0}をダウンロードしています...";
			//改修 ver.24「進捗状況表示を読み込み中と書き込み中に分ける」End
			public const int SUCCESS                            =  0;

			//処理結果：キャンセルしました
			public const int CANCEL_SIGNIN                      = 99;
			/// <summary>
			/// The starting value of SDDownloader._result, so it is what Result returns when the
			/// dialog is closed without an outcome.
			/// </summary>
			public const int CANCEL_FORM                        =  1;
			//改修 ver.20「ダウンロードの際に、一定以上のBase64サイズを弾く」Start
			public const int ERROR_BASE64SIZEMAX                = -1;
			//改修 ver.20「ダウンロードの際に、一定以上のBase64サイズを弾く」End

			//処理結果：エラーで終了しました
			public const int ERROR_GETSKYDRIVEFOLDERS           = -2;
			public const int ERROR_MAKEFGWFOLDER                = -3;
			public const int ERROR_GETFGWFILES                  = -4;
			public const int ERROR_UPLOADFGWFILE                = -5;
			/// <summary>
			/// Error codes are negative, cancel codes are positive and SUCCESS is zero.
			/// </summary>
			public const int ERROR_RENAMEUPLOADEDFILE           = -6;

			//処理結果：その他
			public const int ERROR_FGWFOLDERNOTFOUND            = -7;
			public const int ERROR_FGWFILESNOTFOUND             = -8;
		#endregion  --[ここまで]定数

		#region 便利メソッド
			//エラーメッセージを表示するだけです
			public static void ErrorMessage(String str)
			{
				// Modal, so it blocks the calling thread, including a worker thread, until the
				// user presses OK.
				MessageBox.Show(str, "筆ぐるめ", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}

			//インフォメーションメッセージを表示するだけです
			public static void InfoMessage(String str)
			{
				MessageBox.Show(str, "筆ぐるめ", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}

			//YesNo選択肢を表示するだけです
			public static DialogResult ConfirmMessage(String str)
			{
				// Returns DialogResult.Yes or DialogResult.No, and callers test only for No.
				return MessageBox.Show(str, "筆ぐるめ", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);	// Yes : Ok / No : Cancel
			}

			//ディレクトリ内の全てのファイル削除
			public static void ClearDirectory(String directory)
			{
				// Directory.GetFiles lists only the top level, so subdirectories and their
				// contents are left in place.
				String[] filePaths = Directory.GetFiles(directory);
				for (int i = 0; i < filePaths.Length; ++i)
				{
					File.Delete(filePaths[i]);
				}
			}

			//Sign in to Windows Live!
			public static LiveConnectSession SignIn()
			{
				SDSignIn SignIn = new SDSignIn();
				// The dialog's Session is returned only when it closes with OK. Any other result
				// shows a message and returns null, and callers treat null as a cancelled sign-in.
				DialogResult result = SignIn.ShowDialog();
				SignIn.Dispose();
				if (result == DialogResult.OK)
				{
					return SignIn.Session;
				}
				else //キャンセル
				{
					ErrorMessage("サインインがキャンセルされました");
					return null;
				}
			}

			//パスにクエリを追加
			public static String pathAppend(String source, String key, String value)
			{
				// Uses "&" if the source already has a query and "?" otherwise. For example,
				// "x?a=1" with key "access_token" and value "t" gives "x?a=1&access_token=t". Only
				// the value is URL-encoded.
				return source + ((source.Contains("?"))?("&"):("?")) + String.Format("{0}={1}", key, HttpUtility.UrlEncode(value));
			}

			public static void deserializeJsonData(MemoryStream ms, JsonResult jr)
			{
				// Chooses the target type from JsonKind. A kind that matches none of the branches
				// leaves JsonObj unchanged. BINARY takes the whole buffer through ToArray,
				// whatever the stream position is.
				if (jr.JsonKind == JsonResult.FOLDERS)
					jr.JsonObj = deserializeJsonFolders(ms);
				else if (jr.JsonKind == JsonResult.FILES)
					jr.JsonObj = deserializeJsonFiles(ms);
				else if (jr.JsonKind == JsonResult.UPLOAD)
					jr.JsonObj = deserializeJsonUpload(ms);
				else if (jr.JsonKind == JsonResult.FOLDER)
					jr.JsonObj = deserializeJsonFolder(ms);
				else if (jr.JsonKind == JsonResult.FILE)
					jr.JsonObj = deserializeJsonFile(ms);
				else if (jr.JsonKind == JsonResult.BINARY)
					jr.JsonObj = ms.ToArray();
			}

			public static object deserializeJsonFile(MemoryStream ms)
			{
				// Each reader builds a serializer for its own type and reads from the stream's
				// current position. Malformed JSON makes ReadObject throw a
				// SerializationException.
				DataContractJsonSerializer dcjsJson = new DataContractJsonSerializer(typeof(SDData_File));
				return dcjsJson.ReadObject(ms);
			}

			public static object deserializeJsonFiles(MemoryStream ms)
			{
				DataContractJsonSerializer dcjsJson = new DataContractJsonSerializer(typeof(SDFiles));
				return dcjsJson.ReadObject(ms);
			}
			public static object deserializeJsonFolders(MemoryStream ms)
			{
				DataContractJsonSerializer dcjsJson = new DataContractJsonSerializer(typeof(SDFolders));
				return dcjsJson.ReadObject(ms);
			}

			public static object deserializeJsonFolder(MemoryStream ms)
			{
				DataContractJsonSerializer dcjsJson = new DataContractJsonSerializer(typeof(SDData_Base));
				return dcjsJson.ReadObject(ms);
			}

			public static object deserializeJsonUpload(MemoryStream ms)
			{
				DataContractJsonSerializer dcjsJson = new DataContractJsonSerializer(typeof(SDUpload));
				return dcjsJson.ReadObject(ms);
			}
		#endregion  --[ここまで]便利メソッド
	}



	//結果保存
	public class JsonResult
	{
		#region [メンバ]定数
			//JSONの結果をなにに変換するかの種別
			public const int UPLOAD = 2;
			/// <summary>
			/// The kinds 0 to 4 choose the type that deserializeJsonData decodes into.
			/// </summary>
			public const int FOLDERS = 0;
			public const int FOLDER = 3;
			public const int FILES = 1;
			public const int FILE = 4;
			/// <summary>
			/// The marker for raw-bytes results, JsonKind.JSON_BINARY (99). It must stay
			/// different from the JSON kinds 0 to 4.
			/// </summary>
			public const int BINARY = FgwSkyDrive.JsonKind.JSON_BINARY;
		#endregion

		#region [メンバ]クラスインスタンス
			//JSONの結果
			private int _jsonKind = FOLDERS;
			/// <summary>
			/// Filled in by deserializeJsonData on the WebClient callback, and read by the worker
			/// only after the status event has been set.
			/// </summary>
			private object _jsonObj = null;
		#endregion

		#region [メンバ]コンストラクタ
			//コンストラクタ
			public JsonResult(int jsonKind, object jsonObj)
			{
				_jsonKind = jsonKind;
				_jsonObj = jsonObj;
			}
		#endregion

		#region [プロパティ]データ取得
			//JSONの結果
			public int JsonKind
			{
				get { return _jsonKind; }
			}
			public object JsonObj
			{
				get { return _jsonObj; }
				set { _jsonObj = value; }
			}
		#endregion

	}

	//リクエストの状態をまとめただけ
	public class SDRequestStatus
	{
		#region [メンバ]クラスインスタンス
			/// <summary>
			/// Written by downloadProgressChanged and downloadDataCompleted, and read by the
			/// worker's poll loop for ReportProgress.
			/// </summary>
			private int _percent = 0;
			private Boolean _cancel = false;
			private String _accessPath = "";
			private JsonResult _jsonResult = null;
			/// <summary>
			/// Created unset and set once when the request ends. A successful WaitOne resets it,
			/// since it is an AutoResetEvent.
			/// </summary>
			private AutoResetEvent _event = null;
			private String _lblMessage = "";
			/// <summary>
			/// An empty string means no error, and callers compare against "" rather than null.
			/// </summary>
			private String _errorMessage = "";
		#endregion

		#region [メンバ]コンストラクタ
			//コンストラクタ
			public SDRequestStatus(String accessPath, JsonResult jsonResult, String lblMessage)
			{
				_accessPath = accessPath;
				_jsonResult = jsonResult;
				_event = new System.Threading.AutoResetEvent(false);
				_lblMessage = lblMessage;
				_percent = 0;
				_cancel = false;
				_errorMessage = "";
			}
		#endregion

		#region [プロパティ]データ
			public string AccessPath
			{
				get { return _accessPath; }
			}
			public JsonResult JsonResult
			{
				get { return _jsonResult; }
				set { _jsonResult = value; }
			}
			public AutoResetEvent Event
			{
				get { return _event; }
			}
			public string LblMessage
			{
				get { return _lblMessage; }
			}
			public int Percent
			{
				get { return _percent; }
				set { _percent = value; }
			}
			public Boolean Cancel
			{
				get { return _cancel; }
				set { _cancel = value; }
			}
			public string ErrorMessage
			{
				get { return _errorMessage; }
				set { _errorMessage = value; }
			}
		#endregion
	}
	//アップロードの状態をまとめただけ
	public class SDUploadStatus
	{
		#region [メンバ]クラスインスタンス
			/// <summary>
			/// Bundles a request status with the HTTP method, content type and body bytes to send.
			/// Only RequestStatus can be replaced after construction.
			/// </summary>
			private SDRequestStatus _requestStatus = null;
			private String _method = "";
			private String _contentsType = "";
			private byte[] _data = null;
		#endregion

		#region [メンバ]コンストラクタ
			//コンストラクタ
			public SDUploadStatus(SDRequestStatus requestStatus, String method, String contentsType, byte[] data)
			{
				_requestStatus = requestStatus;
				_method = method;
				_contentsType = contentsType;
				_data = data;
			}
		#endregion

		#region [プロパティ]データ
			public SDRequestStatus RequestStatus
			{
				get { return _requestStatus; }
				set { _requestStatus = value; }
			}
			public string Method
			{
				get { return _method; }
			}
			public string ContentsType
			{
				get { return _contentsType; }
			}
			public byte[] Data
			{
				get { return _data; }
			}
		#endregion
	}


	//アップロード結果
	[DataContract]
	public class SDUpload
	{
		#region JSON変換

			#region [メンバ/フィールド]
				string _id;
				string _source;
			#endregion

			#region [プロパティ]データ取得
				/// <summary>
				/// DataMember maps the JSON keys "id" and "source" onto these properties when
				/// SDUpload is decoded.
				/// </summary>
				[DataMember(Name = "id")]
				public string id
				{
					get { return _id; }
					set { _id = value; }
				}
				[DataMember(Name = "source")]
				public string source
				{
					get { return _source; }
					set { _source = value; }
				}
			#endregion

		#endregion  --[ここまで]JSON変換
	}

	//ユーザーの、SkyDriveのフォルダ一覧
	public class SDFolders
	{
		#region JSON変換

			#region [プロパティ]データ取得
				private List<SDData_Base> _data;
				/// <summary>
				/// The public property name "data" is the JSON key that DataContractJsonSerializer
				/// fills with the folder entries.
				/// </summary>
				public List<SDData_Base> data {
					get { return _data; }
					set { _data = value; }
				}
			#endregion
		#endregion  --[ここまで]JSON変換
	}
}
