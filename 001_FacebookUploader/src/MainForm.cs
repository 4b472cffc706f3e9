/*
 * Shows a dialog that posts one image file, with a caption and a privacy choice, to the user's
 * photos through the Graph API. The constructor stores the inputs and creates a client from the
 * access token whose PostCompleted event reports every upload's outcome. Load fills the privacy
 * list with four fixed levels, then appends the user's friend lists fetched synchronously. The
 * upload button reads the file, builds the request and starts an asynchronous post. The completion
 * handler marshals its log, message and reset calls through Invoke. IsUploading blocks closing
 * while a post is pending, and after success the form closes and may open the photo's link in the
 * browser.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Windows.Forms;
using Facebook;
using FacebookUploader.Common;

namespace FacebookUploader
{
    public partial class MainForm : Form
    {
        private FacebookClient FacebookClient
        {
            get;
            set;
        }

        private string LayoutName
        {
            get;
            set;
        }

        private string ImageType
        {
            get;
            set;
        }

        private string ImageFilePath
        {
            get;
            set;
        }
        
        private string UploadFileName
        {
            get;
            set;
        }

        public String AccessToken
        {
            get;
            set;
        }

        private Boolean IsUploading
        {
            get;
            set;
        }

        private Uri ImageLinkUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Held as typed delegates so the completion handler can pass them, with their arguments,
        /// to Invoke.
        /// </summary>
        private DelegateNotifyUpdateComplete NotifyUpdateCompleteMethod
        {
            get;
            set;
        }

        private DelegateAppendLogText AppendLogTextMethod
        {
            get;
            set;
        }
        private DelegateShowMessageBox ShowMessageBoxMethod
        {
            get;
            set;
        }

        public MainForm(
            String layoutName,
            String imageType,
            String imageFilePath,
            String accessToken)
        {
            //APIの参考にはこちらのページ(公式)
            //https://developers.facebook.com/docs/reference/api/
            //https://developers.facebook.com/docs/graph-api/reference/v2.0/photo
            InitializeComponent();

            LayoutName = layoutName;
            ImageType = imageType;
            ImageFilePath = imageFilePath;
            this.AccessToken = accessToken;
            
            this.NotifyUpdateCompleteMethod = this.NotifyUpdateComplete;
            this.AppendLogTextMethod = (String message) =>
                {
                    this.logTextBox.AppendText(message + "\r\n");
                };
            this.ShowMessageBoxMethod = (String message) =>
                {
                    return MessageBox.Show(message);
                };

            // Example: layout "Card" and type "jpeg" give "Card.jpeg"; the same type also forms
            // the content type "image/jpeg" at upload.
            UploadFileName = LayoutName + "." + imageType;

            FacebookClient = null;
            IsUploading = false;

            photoPreviewPixtureBox.ImageLocation = ImageFilePath;

            // Subscribed once here, so every post made by this client reports through
            // FileUpload_PostCompleted.
            FacebookClient = new FacebookClient(AccessToken);
            FacebookClient.PostCompleted += this.FileUpload_PostCompleted;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Any exception while building the form, including a failed friend-list request,
                // shows a generic error and closes the dialog.
                InitForm();
            }
            catch (Exception)
            {
                this.ShowMessageBoxMethod("エラーが発生しました");
                this.Close();
            }

        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (this.FacebookClient != null)
            {
                // Stops any request still pending when the window goes away.
                this.FacebookClient.CancelAsync();
            }

            // ImageLinkUrl is set only by a successful upload with the checkbox ticked, so the
            // browser opens only in that case.
            if (browserDisplayCheckBox.Checked == true && ImageLinkUrl != null)
            {
                System.Diagnostics.Process.Start(ImageLinkUrl.ToString());
            }
        }

        //進捗状況バーを更新
        private void progressBarTimer_Tick(object sender, EventArgs e)
        {
            // Adds one step per tick; UpdateProgressBar drops values above 100, so the bar stays
            // full rather than wrapping if the upload is slow.
            UpdateProgressBar(progressBar.Value + 1);
        }

        //アップロード
        private void uploadButton_Click(object sender, EventArgs e)
        {
            String logMessage;

            try
            {
                // Resets the bar and locks the input controls before any work, so a failure below
                // is undone by NotifyUpdateComplete(false) in the catch blocks.
                UpdateProgressBar(0);
                this.progressBarTimer.Start();
                SetControls(false);

                logMessage = string.Format("アップロードを開始します。[{0}]", this.UploadFileName);
                this.AppendLogTextMethod(logMessage);

                Byte[] imageBuffer = null;
                FileInfo imageFileInfo = new FileInfo(ImageFilePath);

                using (FileStream fileStream = imageFileInfo.OpenRead())
                {
                    // The whole file is held in memory and attached to the request as one byte
                    // array.
                    imageBuffer = new Byte[fileStream.Length];

                    fileStream.Read(imageBuffer, 0, imageBuffer.Length);
                }

                FacebookMediaObject media = new FacebookMediaObject
                {
                    FileName = this.UploadFileName,
                    ContentType = String.Format(@"image/{0}", ImageType)
                };

                media.SetValue(imageBuffer);

                dynamic parameters = new ExpandoObject();

                parameters.name = this.commentTextBox.Text;
                parameters.source = media;

                dynamic privacyParam = null;

                object item = privacySettingComboBox.SelectedItem;

                // Exact type checks: a fixed level sends only its enum name as value, a friend
                // list sends CUSTOM with the list id as allow, and any other item leaves privacy
                // out of the request.
                if (item.GetType() == typeof(PrivacyMenuItem))
                {
                    privacyParam = new ExpandoObject();
                    privacyParam.value = ((PrivacyMenuItem)privacySettingComboBox.SelectedItem).PrivacySetting.ToString();
                }
                else if (item.GetType() == typeof(FriendListMenuItem))
                {
                    privacyParam = new ExpandoObject();
                    privacyParam.value = PrivacySetting.CUSTOM.ToString();
                    privacyParam.allow = ((FriendListMenuItem)item).ID;
                }

                if (privacyParam != null)
                {
                    // The privacy parameter goes as a JSON text rather than a nested object.
                    parameters.privacy = ExpandoJSONConverter.SerializeToJson(privacyParam);
                }

                // Set just before the post so the close guard applies only while a request is
                // under way; only NotifyUpdateComplete clears it.
                IsUploading = true;
                // The returned task is not kept; the outcome is taken from the PostCompleted
                // event.
                this.FacebookClient.PostTaskAsync("/v2.0/me/photos", parameters);
            }
            catch (IOException)
            {
                //キャンセル
                this.FacebookClient.CancelAsync();

                // Stops the timer, re-enables the controls, resets the bar and clears IsUploading,
                // leaving the form ready for another try.
                NotifyUpdateCompleteMethod(false);

                logMessage = string.Format("アップロードに失敗しました。[{0}]", this.UploadFileName);
                this.AppendLogTextMethod(logMessage);

                this.ShowMessageBoxMethod("ファイルがありません");
            }
            catch (Exception)
            {
                //キャンセル
                this.FacebookClient.CancelAsync();

                NotifyUpdateCompleteMethod(false);

                logMessage = string.Format("アップロードに失敗しました。[{0}]", this.UploadFileName);
                this.AppendLogTextMethod(logMessage);

                this.ShowMessageBoxMethod("エラーが発生しました");
            }
        }

        private void FileUpload_PostCompleted(object sender, FacebookApiEventArgs e)
        {
            String logMessage;

            // Three outcomes: success, cancellation and error, each ending with
            // NotifyUpdateComplete.
            if ((e.Cancelled == false) && (e.Error == null))
            {
                if (browserDisplayCheckBox.Checked == true)
                {
                    // The result carries the new photo's id, used to ask for its link field.
                    dynamic result = e.GetResultData();

                    dynamic fields = new ExpandoObject();
                    fields.fields = "link";

                    try
                    {
                        dynamic query = FacebookClient.Get(
                            String.Format(@"/v2.0/{0}", result["id"]), fields
                        );

                        // Must be set before NotifyUpdateComplete(true) below closes the form,
                        // because FormClosed reads it.
                        ImageLinkUrl = new Uri(query["link"]);
                    }
                    catch (Exception)
                    {
                        // The post has succeeded: a link that can't be had is only left unopened.
                    }
                }

                logMessage = string.Format("アップロード完了しました。[{0}]", this.UploadFileName);
                this.Invoke(this.AppendLogTextMethod, logMessage);

                // On success this shows a message and closes the form.
                this.Invoke(this.NotifyUpdateCompleteMethod, true);
            }
            else
            {
                if (e.Cancelled == true)
                {
                    logMessage = string.Format("アップロードをキャンセルしました。");
                    this.Invoke(this.AppendLogTextMethod, logMessage);

                    this.Invoke(this.NotifyUpdateCompleteMethod, false);
                }
                else
                {
                    logMessage = string.Format("アップロードに失敗しました。[{0}]", this.UploadFileName);
                    this.Invoke(this.AppendLogTextMethod, logMessage);

                    this.Invoke(this.ShowMessageBoxMethod, "通信でエラーが発生しました");

                    this.Invoke(this.NotifyUpdateCompleteMethod, false);
                }
            }
        }

        //キャンセル
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // A cancelled request comes back through FileUpload_PostCompleted with Cancelled set,
            // which logs it and resets the controls.
            this.FacebookClient.CancelAsync();
        }

        private void contextMenuStrip_Click(object sender, EventArgs e)
        {
            // Replaces the whole privacy list with the single item carried in the menu item's Tag
            // and selects it; tags that are not MenuItemBase are ignored.
            if (((ToolStripItem)sender).Tag != null)
            {
                MenuItemBase item = ((ToolStripItem)sender).Tag as MenuItemBase;

                if (item != null)
                {
                    this.privacySettingComboBox.Items.Clear();
                    this.privacySettingComboBox.Items.Add(((ToolStripItem)sender).Tag);
                    this.privacySettingComboBox.SelectedIndex = 0;
                }
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (IsUploading == true)
            {
                // Refuses any close while a post is pending; NotifyUpdateComplete clears the flag
                // before its own Close call.
                e.Cancel = true;
            }
        }

        private void InitForm()
        {
            this.progressBar.Maximum = 100;
            this.progressBar.Minimum = 0;
            // With Minimum 0 and Maximum 100, the bar's value reads directly as a percentage.
            UpdateProgressBar(0);

            SetControls(true);

            this.layoutTextBox.Text = LayoutName;

            //プライバシー設定をコンボボックスに追加する
            //---------------
            List<MenuItemBase> menuItems = new List<MenuItemBase>();

            // The fixed levels are added first so index 0, the public level, is the default
            // selection.
            menuItems.Add(new PrivacyMenuItem
            {
                PrivacySetting = PrivacySetting.EVERYONE,
                Name = "公開"
            });

            menuItems.Add(new PrivacyMenuItem
            {
                PrivacySetting = PrivacySetting.FRIENDS_OF_FRIENDS,
                Name = "友達の友達"
            });

            menuItems.Add(new PrivacyMenuItem
            {
                PrivacySetting = PrivacySetting.ALL_FRIENDS,
                Name = "友達"
            });

            menuItems.Add(new PrivacyMenuItem
            {
                PrivacySetting = PrivacySetting.SELF,
                Name = "自分のみ"
            });

            dynamic parameters = new ExpandoObject();
            // Asks for list names in Japanese.
            parameters.locale = "ja_JP";

            // A synchronous request made during Load; if it throws, MainForm_Load closes the form.
            dynamic friendListResult = FacebookClient.Get("/v2.0/me/friendlists", parameters);

            foreach (dynamic item in friendListResult["data"])
            {
                menuItems.Add(new FriendListMenuItem
                    {
                        ID = item["id"],
                        Name = item["name"]
                    });
            }

            this.privacySettingComboBox.Items.Clear();

            foreach (MenuItemBase item in menuItems)
            {
                this.privacySettingComboBox.Items.Add(item);
            }

            // Ensures SelectedItem is set before the user can upload.
            this.privacySettingComboBox.SelectedIndex = 0;
            //---------------

            this.commentTextBox.Focus();
        }

        private void SetControls(Boolean bInit)
        {
            // The cancel button is left out so it stays usable during an upload.
            this.uploadButton.Enabled = bInit;
            this.commentTextBox.Enabled = bInit;
            this.privacySettingComboBox.Enabled = bInit;
            this.browserDisplayCheckBox.Enabled = bInit;
        }

        private void NotifyUpdateComplete(Boolean bSuccessed)
        {
            this.progressBarTimer.Stop();

            Int32 progress = 0;

            SetControls(true);

            if (bSuccessed)
            {
                progress = 100;
            }
            else
            {
                progress = 0;
            }

            UpdateProgressBar(progress);

            IsUploading = false;

            // Only success closes the form; after a failure the dialog stays open for a retry.
            if (bSuccessed == true)
            {
                //筆ぐるめに戻る動作
                System.Windows.Forms.MessageBox.Show("アップロードに成功しました。筆ぐるめに戻ります。");
                this.Close();
            }
        }

        //進捗状況バーを更新
        private void UpdateProgressBar(Int32 iPercent)
        {
            // Values above Maximum are skipped: at Maximum 100, 101 is ignored and the bar stays
            // at 100.
            if (!(iPercent > this.progressBar.Maximum))
            {
                this.progressBar.Value = iPercent;
            }
        }

        private delegate void DelegateAppendLogText(string message);
        private delegate void DelegateNotifyUpdateComplete(Boolean bSuccessed);
        private delegate DialogResult DelegateShowMessageBox(string message);
    }
}
