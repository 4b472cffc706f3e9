/*
 * Runs the backup program's entry point with command-line switches against a local server whose
 * skydrive folder holds the remote files. /UP uploads a file into the backup folder; /DW lists
 * that folder in a download form and restores a chosen file into a target folder. The static
 * constructor points SKYDRIVE_API_URL at the server once, and each test's constructor deletes
 * every remote folder and clears the sign-in override. Download tests pick a row and click restore
 * through Drive steps while MessageBoxes answers the prompts. The remaining tests pin SDLib's and
 * Param's query, URL and JSON helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FgwSkyDrive;
using Xunit;
using static BackEnd.Tests.Helpers;

namespace BackEnd.Tests
{
    public class SkyDriveTests
    {
        private static readonly string Data = TempDir();
        private static readonly string Backup = Path.Combine(Data, "skydrive", "筆ぐるめバックアップ");
        /// <summary>
        /// Initialised after Data in text order, so the server serves the folder that Backup lies
        /// in.
        /// </summary>
        private static readonly string Url = StartServer(Data);

        static SkyDriveTests()
        {
            Environment.SetEnvironmentVariable("SKYDRIVE_API_URL", Url + "v5.0/");
        }

        public SkyDriveTests()
        {
            foreach (var dir in Directory.GetDirectories(Path.Combine(Data, "skydrive"))) Directory.Delete(dir, true);
            Environment.SetEnvironmentVariable("SIGNIN_STANDIN", null);
        }

        private static string MakeFile(string folder, string name, int size)
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            var bytes = new byte[size];
            // Seeding with the size makes the bytes the same for every file of that size.
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static int Run(params string[] args)
        {
            return RunMain(typeof(FgwSkyDrive.Program), args);
        }

        [Fact]
        public void SignInDeniedEndsWith99()
        {
            Environment.SetEnvironmentVariable("SIGNIN_STANDIN", "deny");
            using (var boxes = new MessageBoxes())
            {
                // Drive with no steps still adds the one-minute guard; a denied sign-in shows one
                // cancellation box and ends with 99.
                Assert.Equal(99, Drive(() => Run("/UP", MakeFile(TempDir(), "a.zip", 10))));
                Assert.Equal(new[] { "サインインがキャンセルされました" }, boxes.Seen);
            }
        }

        [Fact]
        public void SignInSessionExpiresAfterTheGivenSecondsFromNow()
        {
            var session = SDLib.SignIn();
            // Expects a one-hour lifetime counted from the call, with ten seconds of slack.
            Assert.InRange(session.Expires, DateTimeOffset.Now.AddSeconds(3590), DateTimeOffset.Now.AddSeconds(3600));
        }

        [Fact]
        public void UploadsBase64TextIntoANewFolderAndAsksBeforeOverwriting()
        {
            var file = MakeFile(TempDir(), "年賀状.zip", 3000);
            var stored = Path.Combine(Backup, "年賀状.txt");
            // Every prompt is answered Yes. The first run asks to create the folder, and the
            // second asks to overwrite, so four boxes appear in all, the last being the completion
            // notice.
            using (var boxes = new MessageBoxes(text => DialogResult.Yes))
            {
                Assert.Equal(0, Run("/UP", file));
                // Without /Z the zip is stored as Base64 text under the same base name with .txt.
                Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(file)), File.ReadAllText(stored));
                File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
                // The switches may come in another order; the bytes 1, 2, 3 encode to AQID.
                Assert.Equal(0, Run("/T", file, "/UP"));
                Assert.Equal("AQID", File.ReadAllText(stored));
                Assert.Equal(4, boxes.Seen.Count);
                Assert.Contains("フォルダーを作成してもよろしいですか", boxes.Seen[0]);
                Assert.Contains("上書きしてもよろしいですか", boxes.Seen[2]);
                Assert.Equal("ファイルのアップロードが完了しました。", boxes.Seen[3]);
            }
        }

        [Fact]
        public void UploadsAZipAsItIs()
        {
            var file = MakeFile(TempDir(), "backup.zip", 5000);
            Directory.CreateDirectory(Backup);
            using (new MessageBoxes())
            {
                // With /Z the bytes are stored unchanged under the original name. The folder
                // already exists, so no create prompt comes.
                Assert.Equal(0, Run("/UP", file, "/Z"));
            }
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(Backup, "backup.zip")));
        }

        [Fact]
        public void UploadReportsAFileThatCannotBeRead()
        {
            var file = MakeFile(TempDir(), "a.zip", 10);
            // An exclusive open handle makes reading fail, which gives ERROR_UPLOADFGWFILE and a
            // single failure box.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            using (var boxes = new MessageBoxes())
            {
                Assert.Equal(SDLib.ERROR_UPLOADFGWFILE, Run("/UP", file));
                Assert.StartsWith("ファイルのアップロードに失敗しました。", boxes.Seen.Single());
            }
        }

        [Fact]
        public void UploadStopsWhenTheFolderIsNotWantedOrTheTextIsTooLarge()
        {
            using (var boxes = new MessageBoxes(text => DialogResult.No))
            {
                // Declining the folder prompt shows a cancellation box and returns 1 with no
                // folder made.
                Assert.Equal(1, Run("/UP", MakeFile(TempDir(), "a.zip", 10)));
                Assert.False(Directory.Exists(Backup));
                // One byte more than the largest raw size whose Base64 text fits MAX_BASE64_SIZE,
                // since every 3 bytes become 4 characters. The size warning therefore comes before
                // any folder prompt, and the run returns -1.
                Assert.Equal(-1, Run("/UP", MakeFile(TempDir(), "big.zip", SDLib.MAX_BASE64_SIZE / 4 * 3 + 1)));
                Assert.Equal(new[] { "アップロードをキャンセルしました。", SDLib.CAUTION_MESSAGE_FILESIZE }, boxes.Seen.Skip(1));
            }
        }

        [Fact]
        public void RejectsWrongArguments()
        {
            using (var boxes = new MessageBoxes())
            {
                // No arguments, a missing upload file and a missing download folder each show the
                // wrong-arguments box and return -1.
                Assert.Equal(-1, Run());
                Assert.Equal(-1, Run("/UP", Path.Combine(TempDir(), "none.zip")));
                Assert.Equal(-1, Run("/DW", Path.Combine(TempDir(), "none")));
                Assert.Equal(3, boxes.Seen.Count(s => s == "引数が正しくありません"));
            }
        }

        /// <summary>
        /// Waits until the list is enabled and filled, then records each row's name and second
        /// column. It selects only the named row and clicks restore, and clicks cancel straight
        /// after when asked.
        /// </summary>
        private static Func<bool> Pick(string name, List<string> listed, bool cancel = false)
        {
            return () =>
            {
                var form = Open<SDDownloader>();
                var list = form == null ? null : Field<ListView>(form, "FileList");
                if (list == null || !list.Enabled || list.Items.Count == 0) return false;
                foreach (ListViewItem item in list.Items)
                {
                    // The second column holds the update time, compared later without its last two
                    // characters.
                    listed.Add(item.Text + " " + item.SubItems[1].Text);
                    item.Selected = item.Text == name;
                }
                Field<Button>(form, "BtnRestore").PerformClick();
                if (cancel) Field<Button>(form, "BtnCancel").PerformClick();
                return true;
            };
        }

        [Theory]
        [InlineData("a.txt")]
        [InlineData("b.zip")]
        public void DownloadsTheSelectedFileAsZipAskingBeforeOverwriting(string name)
        {
            var bytes = File.ReadAllBytes(MakeFile(Backup, "b.zip", 4000));
            // a.txt holds b.zip's bytes as Base64, so either pick must restore the same bytes as a
            // .zip of the picked name.
            File.WriteAllText(Path.Combine(Backup, "a.txt"), Convert.ToBase64String(bytes));
            var target = TempDir();
            // A zip already present under the target name makes the download ask to overwrite,
            // answered Yes.
            File.WriteAllText(Path.Combine(target, Path.GetFileNameWithoutExtension(name) + ".zip"), "old");
            var listed = new List<string>();
            using (var boxes = new MessageBoxes(text => DialogResult.Yes))
            {
                Assert.Equal(0, Drive(() => Run("/DW", target), Pick(name, listed)));
                Assert.Contains("上書きしますか", boxes.Seen.Last());
            }
            var time = File.GetLastWriteTime(Path.Combine(Backup, "a.txt")).ToString("yyyy-MM-dd HH:mm:");
            // The expected time stops at the minutes and the listed text drops its last two
            // characters, so the match holds whatever the seconds are.
            Assert.Equal(new[] { "a.txt " + time, "b.zip " + time }, listed.Select(s => s.Substring(0, s.Length - 2)));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(target, Path.GetFileNameWithoutExtension(name) + ".zip")));
        }

        [Fact]
        public void DownloadReportsAMissingFolderAnEmptyFolderAndNoServer()
        {
            var target = TempDir();
            using (var boxes = new MessageBoxes())
            {
                // A missing backup folder, an empty one, and an unreachable URL set into
                // SDDownloader's private static requestUrl each give their own exit code and one
                // box. The URL is put back in finally so later tests reach the server.
                Assert.Equal(SDLib.ERROR_FGWFOLDERNOTFOUND, Run("/DW", target));
                Directory.CreateDirectory(Backup);
                Assert.Equal(SDLib.ERROR_FGWFILESNOTFOUND, Run("/DW", target));
                var field = typeof(SDDownloader).GetField("requestUrl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                field.SetValue(null, "http://127.0.0.1:1/v5.0/");
                try { Assert.Equal(SDLib.ERROR_GETSKYDRIVEFOLDERS, Run("/DW", target)); }
                finally { field.SetValue(null, Url + "v5.0/"); }
                Assert.Equal(3, boxes.Seen.Count);
            }
        }

        [Fact]
        public void DownloadRefusesAFileOverTheSizeLimit()
        {
            Directory.CreateDirectory(Backup);
            // SetLength gives the file that size without writing data; the download must refuse it
            // with the size caution and write nothing.
            using (var big = File.Create(Path.Combine(Backup, "big.zip"))) big.SetLength(20971521);
            var target = TempDir();
            using (var boxes = new MessageBoxes())
            {
                // No exit code is checked: the steps pick the file, wait for the caution box, then
                // close the form.
                Drive(() => Run("/DW", target), Pick("big.zip", new List<string>()), () => boxes.Seen.Count > 0,
                    () => { Open<SDDownloader>().Close(); return true; });
                Assert.Equal(new[] { SDLib.CAUTION_MESSAGE_DL_FILESIZE }, boxes.Seen);
            }
            Assert.Empty(Directory.GetFiles(target));
        }

        [Fact]
        public void CancelStopsTheDownloadAndListsTheFilesAgain()
        {
            // Large enough that the cancel click lands while the download is running; afterwards
            // the list must show the one file again and nothing is written.
            MakeFile(Backup, "large.zip", 8000000);
            var target = TempDir();
            using (var boxes = new MessageBoxes(text => DialogResult.Yes))
            {
                // Closing the form from a step makes the run return CANCEL_FORM.
                Assert.Equal(SDLib.CANCEL_FORM, Drive(() => Run("/DW", target), Pick("large.zip", new List<string>(), cancel: true),
                    () => boxes.Saw("ダウンロードをキャンセルしました。") && Field<ListView>(Open<SDDownloader>(), "FileList").Items.Count == 1,
                    () => { Open<SDDownloader>().Close(); return true; }));
            }
            Assert.Empty(Directory.GetFiles(target));
        }

        [Fact]
        public void DownloadReportsATextFileThatIsNotBase64AndListsTheFilesAgain()
        {
            Directory.CreateDirectory(Backup);
            // Text that is not valid Base64 makes decoding fail, after which the list must be
            // enabled again.
            File.WriteAllText(Path.Combine(Backup, "bad.txt"), "not base64!");
            var target = TempDir();
            using (var boxes = new MessageBoxes(text => DialogResult.Yes))
            {
                Assert.Equal(SDLib.CANCEL_FORM, Drive(() => Run("/DW", target), Pick("bad.txt", new List<string>()),
                    () => boxes.Saw("ダウンロードに失敗しました。") && Field<ListView>(Open<SDDownloader>(), "FileList").Enabled,
                    () => { Open<SDDownloader>().Close(); return true; }));
            }
            Assert.Empty(Directory.GetFiles(target));
        }

        [Fact]
        public void ParamParseReadsTheQueryAfterTheFirstQuestionMark()
        {
            var parsed = Param.Parse("https://h/p?access_token=a%2Bb&scope=wl.signin+wl.skydrive");
            Assert.Equal("a+b", parsed["access_token"]);
            Assert.Equal("wl.signin wl.skydrive", parsed["scope"]);
            // '+' decodes to a space and %2B to a plus. Without a question mark the whole string
            // is read as the query, and a pair with no '=' throws IndexOutOfRangeException.
            Assert.Equal("1", Param.Parse("x=1")["x"]);
            Assert.Throws<IndexOutOfRangeException>(() => Param.Parse("error"));
        }

        [Fact]
        public void PathAppendAddsAnEncodedQueryValue()
        {
            // Values are URL-encoded with lowercase hex and UTF-8 for non-ASCII, then joined with
            // '?' or with '&' when a query is already present.
            Assert.Equal("http://h/p?access_token=a%2bb", SDLib.pathAppend("http://h/p", "access_token", "a+b"));
            Assert.Equal("http://h/p?x=1&k=%e3%81%82", SDLib.pathAppend("http://h/p?x=1", "k", "あ"));
        }

        private static object Read(int kind, string json)
        {
            // Builds a JsonResult of one kind with no payload and lets deserializeJsonData fill
            // JsonObj from the stream.
            var result = new JsonResult(kind, null);
            SDLib.deserializeJsonData(new MemoryStream(Encoding.UTF8.GetBytes(json)), result);
            return result.JsonObj;
        }

        [Fact]
        public void DeserializeJsonDataReadsEachKind()
        {
            var folders = (SDFolders)Read(JsonResult.FOLDERS, "{\"data\":[{\"id\":\"f\",\"name\":\"n\",\"type\":\"folder\",\"upload_location\":\"u/\"}]}");
            Assert.Equal("u/", folders.data.Single().upload_location);
            var files = (SDFiles)Read(JsonResult.FILES, "{\"data\":[{\"name\":\"a.txt\",\"size\":12,\"source\":\"s\",\"updated_time\":\"2026-12-14T11:00:00+0000\"}]}");
            Assert.Equal(12, files.data.Single().size);
            // An updated_time with a +0000 offset parses to a DateTimeOffset at zero offset.
            Assert.Equal(new DateTimeOffset(2026, 12, 14, 11, 0, 0, TimeSpan.Zero), files.data.Single().UpdatedTime);
            Assert.Equal("s", ((SDUpload)Read(JsonResult.UPLOAD, "{\"id\":\"i\",\"source\":\"s\"}")).source);
            Assert.Equal("n", ((SDData_Base)Read(JsonResult.FOLDER, "{\"id\":\"i\",\"name\":\"n\"}")).name);
            Assert.Equal("s", ((SDData_File)Read(JsonResult.FILE, "{\"id\":\"i\",\"source\":\"s\"}")).source);
            // BINARY yields the raw bytes, and kind 5 leaves JsonObj null.
            Assert.Equal(Encoding.UTF8.GetBytes("raw"), Read(JsonResult.BINARY, "raw"));
            Assert.Null(Read(5, "{}"));
        }
    }
}
