/*
 * Drives the uploader's entry point and form against a local HTTP server that keeps its graph data
 * in a temp folder. The constructor points FACEBOOK_GRAPH_URL at that server, clears the sign-in
 * override, deletes earlier photos, rewrites the friend lists and draws a fresh PNG. Each test
 * hands step functions to Drive, which retries each one on a form timer until it returns true. The
 * steps reach the form's private controls by field name and click its buttons, while MessageBoxes
 * answers and records message boxes. Stored reads back the single uploaded photo and its JSON
 * metadata.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using FacebookUploader;
using FacebookUploader.Common;
using Xunit;
using static BackEnd.Tests.Helpers;

namespace BackEnd.Tests
{
    public class FacebookTests
    {
        private static readonly string Data = TempDir();
        private static readonly string Graph = Path.Combine(Data, "facebook");
        private static readonly string Photos = Path.Combine(Graph, "photos");
        /// <summary>
        /// Initialised after Data in text order, so one server over this data folder is shared by
        /// every test in the class.
        /// </summary>
        private static readonly string Url = StartServer(Data);
        private readonly string image = Path.Combine(TempDir(), "card.png");

        public FacebookTests()
        {
            Environment.SetEnvironmentVariable("FACEBOOK_GRAPH_URL", Url.TrimEnd('/'));
            // Undoes the deny value that another test sets, so sign-in succeeds by default.
            Environment.SetEnvironmentVariable("SIGNIN_STANDIN", null);
            foreach (var file in Directory.GetFiles(Photos)) File.Delete(file);
            // These two lists become the privacy choices after the four fixed ones; 家族's id 1001
            // is what a CUSTOM privacy allows.
            File.WriteAllText(Path.Combine(Graph, "friendlists.json"), "[{\"id\":\"1001\",\"name\":\"家族\"},{\"id\":\"1002\",\"name\":\"同僚\"}]");
            using (var bitmap = new Bitmap(40, 30))
            {
                bitmap.SetPixel(3, 4, Color.Red);
                bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        private int Run(params Func<bool>[] steps)
        {
            // Passes the three arguments Main expects; MainForm's type is used only to find the
            // assembly's entry point.
            return Drive(() => RunMain(typeof(MainForm), "年賀状", "png", image), steps);
        }

        private static T Control<T>(string name)
        {
            return Field<T>(Open<MainForm>(), name);
        }

        private static bool Ready()
        {
            // Ready only once the upload button is enabled and the privacy list has items.
            return Open<MainForm>() != null && Control<Button>("uploadButton").Enabled && Control<ComboBox>("privacySettingComboBox").Items.Count > 0;
        }

        /// <summary>
        /// privacy is an index into the combo box: 0 to 3 are the fixed settings and 4 onward are
        /// the friend lists, in the order checked by the sign-in test.
        /// </summary>
        private static Func<bool> Upload(string comment, int privacy, bool browser = false, bool cancel = false)
        {
            return () =>
            {
                if (!Ready()) return false;
                Control<TextBox>("commentTextBox").Text = comment;
                Control<ComboBox>("privacySettingComboBox").SelectedIndex = privacy;
                Control<CheckBox>("browserDisplayCheckBox").Checked = browser;
                Control<Button>("uploadButton").PerformClick();
                // Cancel is clicked in the same timer tick as upload, so with a large file it
                // finds the post still running.
                if (cancel) Control<Button>("cancelButton").PerformClick();
                return true;
            };
        }

        private static Func<bool> Close(Func<bool> when)
        {
            return () =>
            {
                if (!when()) return false;
                Open<MainForm>().Close();
                return true;
            };
        }

        private static Dictionary<string, object> Stored(out byte[] photo)
        {
            var id = Directory.GetFiles(Photos, "*.json").Single();
            // The photo is stored under the JSON file's name minus the five characters of ".json".
            photo = File.ReadAllBytes(id.Substring(0, id.Length - 5));
            return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(id));
        }

        [Fact]
        public void SignInOpensMainFormWithTheIssuedTokenThePreviewAndThePrivacyChoices()
        {
            MainForm form = null;
            // Waits for Ready, captures the form and closes it, so Main returns 0 and the form
            // object is left to inspect.
            Assert.Equal(0, Run(Close(() => Ready() && (form = Open<MainForm>()) != null)));
            // The token must be the last one the server recorded in tokens.txt, the one issued by
            // this sign-in.
            Assert.Equal(File.ReadAllLines(Path.Combine(Graph, "tokens.txt")).Last(), form.AccessToken);
            Assert.Equal("年賀状", Field<TextBox>(form, "layoutTextBox").Text);
            Assert.Equal(image, Field<PictureBox>(form, "photoPreviewPixtureBox").ImageLocation);
            Assert.Equal(new[] { "公開", "友達の友達", "友達", "自分のみ", "家族", "同僚" },
                Field<ComboBox>(form, "privacySettingComboBox").Items.Cast<object>().Select(item => item.ToString()));
        }

        [Fact]
        public void OpensNoMainFormOnWrongArgumentsDeniedSignInOrNoServer()
        {
            using (var boxes = new MessageBoxes())
            {
                // Two arguments fail the count check before any form opens. A denied sign-in and
                // an unreachable URL still end with 0, and only the argument error and the network
                // error show a box.
                Assert.Equal(-1, RunMain(typeof(MainForm), "年賀状", "png"));
                Environment.SetEnvironmentVariable("SIGNIN_STANDIN", "deny");
                Assert.Equal(0, Run());
                Environment.SetEnvironmentVariable("SIGNIN_STANDIN", null);
                Environment.SetEnvironmentVariable("FACEBOOK_GRAPH_URL", "http://127.0.0.1:1");
                Assert.Equal(0, Run());
                Assert.Equal(new[] { "引数が正しくありません", "ネットワークに接続されていません。" }, boxes.Seen);
            }
        }

        [Fact]
        public void UploadsWithAFixedPrivacyAndCloses()
        {
            MainForm form = null;
            using (var boxes = new MessageBoxes())
            {
                // Index 3 is 自分のみ, stored as privacy value SELF; file_name is the layout name with
                // the image kind as its extension.
                Assert.Equal(0, Run(() => (form = Open<MainForm>()) != null, Upload("明けましておめでとう", 3)));
                Assert.Equal(new[] { "アップロードに成功しました。筆ぐるめに戻ります。" }, boxes.Seen);
            }
            byte[] photo;
            var stored = Stored(out photo);
            Assert.Equal(File.ReadAllBytes(image), photo);
            Assert.Equal("明けましておめでとう", stored["name"]);
            Assert.Equal("{\"value\":\"SELF\"}", stored["privacy"]);
            Assert.Equal("年賀状.png", stored["file_name"]);
            Assert.Equal("アップロードを開始します。[年賀状.png]\r\nアップロード完了しました。[年賀状.png]\r\n", Field<TextBox>(form, "logTextBox").Text);
        }

        [Fact]
        public void UploadsToAFriendListAndFetchesThePhotosLinkToOpen()
        {
            MainForm form = null;
            using (new MessageBoxes())
            {
                // Index 4 is the first friend list. With the browser box checked, the form also
                // fetches the photo's link, which is read through the non-public ImageLinkUrl and
                // downloaded to compare bytes.
                Assert.Equal(0, Run(() => (form = Open<MainForm>()) != null, Upload("家族へ", 4, browser: true)));
            }
            byte[] photo;
            Assert.Equal("{\"value\":\"CUSTOM\",\"allow\":\"1001\"}", Stored(out photo)["privacy"]);
            var link = (Uri)typeof(MainForm).GetProperty("ImageLinkUrl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
            Assert.Equal(photo, new System.Net.WebClient().DownloadData(link));
        }

        [Fact]
        public void AFailedLinkRequestStillEndsTheUpload()
        {
            Exception escaped = null;
            using (var boxes = new MessageBoxes())
            {
                Assert.Equal(0, Run(() =>
                    {
                        if (!Ready()) return false;
                        // Once the post is done, the link request finds no server.
                        var form = Open<MainForm>();
                        // Takes the form's FacebookClient from its private field and replaces the
                        // form's own PostCompleted handler with a wrapper.
                        var client = Field<Facebook.FacebookClient>(form, "<FacebookClient>k__BackingField");
                        var handler = (EventHandler<Facebook.FacebookApiEventArgs>)Delegate.CreateDelegate(
                            typeof(EventHandler<Facebook.FacebookApiEventArgs>), form, "FileUpload_PostCompleted");
                        client.PostCompleted -= handler;
                        client.PostCompleted += (sender, e) =>
                        {
                            // Breaking the URL only once the post completes makes the follow-up
                            // link request fail. Any exception escaping the handler is kept, and
                            // the form is disposed so the run can end.
                            Environment.SetEnvironmentVariable("FACEBOOK_GRAPH_URL", "http://127.0.0.1:1");
                            try { handler(sender, e); }
                            catch (Exception error) { escaped = error; form.BeginInvoke((Action)form.Dispose); }
                        };
                        return true;
                    },
                    Upload("", 0, browser: true)));
                // The upload must still count as a success: nothing escapes, the success box shows
                // and one photo is stored.
                Assert.Null(escaped);
                Assert.Equal(new[] { "アップロードに成功しました。筆ぐるめに戻ります。" }, boxes.Seen);
            }
            Assert.Single(Directory.GetFiles(Photos, "*.json"));
        }

        [Fact]
        public void CancelStopsTheUploadAndGivesTheControlsBack()
        {
            // A large random file keeps the post running long enough for the cancel to land
            // mid-upload; the fixed seed keeps the content the same on every run.
            var large = new byte[30000000];
            new Random(1).NextBytes(large);
            File.WriteAllBytes(image, large);
            Assert.Equal(0, Run(Upload("", 0, cancel: true),
                Close(() => Control<TextBox>("logTextBox").Text.Contains("アップロードをキャンセルしました。") && Control<Button>("uploadButton").Enabled)));
            Assert.Empty(Directory.GetFiles(Photos));
        }

        [Fact]
        public void AMissingFileOrARefusedPostLeavesTheFormUsable()
        {
            var bytes = File.ReadAllBytes(image);
            using (var boxes = new MessageBoxes())
            {
                Assert.Equal(0, Run(() =>
                    {
                        if (!Ready()) return false;
                        // Deleting the image once the form is ready makes the first upload find no
                        // file.
                        File.Delete(image);
                        return true;
                    },
                    Upload("", 0),
                    () =>
                    {
                        File.WriteAllBytes(image, bytes);
                        // The image is restored, but without friendlists.json the CUSTOM post at
                        // index 4 fails with a communication error. Both failures must leave the
                        // form ready again.
                        File.Delete(Path.Combine(Graph, "friendlists.json"));
                        return true;
                    },
                    Upload("", 4),
                    Close(() => boxes.Seen.Count == 2 && Ready())));
                Assert.Equal(new[] { "ファイルがありません", "通信でエラーが発生しました" }, boxes.Seen);
            }
            Assert.Empty(Directory.GetFiles(Photos));
        }

        [Fact]
        public void ExpandoJSONConverterWritesTheExpandosMembers()
        {
            dynamic privacy = new ExpandoObject();
            privacy.value = "CUSTOM";
            privacy.allow = "1001";
            dynamic outer = new ExpandoObject();
            outer.privacy = privacy;
            outer.count = 2;
            // Members are written in insertion order, a nested expando becomes a nested object and
            // numbers stay unquoted.
            Assert.Equal("{\"value\":\"CUSTOM\",\"allow\":\"1001\"}", ExpandoJSONConverter.SerializeToJson(privacy));
            Assert.Equal("{\"privacy\":{\"value\":\"CUSTOM\",\"allow\":\"1001\"},\"count\":2}", ExpandoJSONConverter.SerializeToJson(outer));
        }
    }
}
