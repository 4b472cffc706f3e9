/*
 * Runs the zip control program through its Main entry point and checks the results. A small tree
 * with Japanese names is archived, checked for per-entry encryption, then restored and compared
 * byte for byte. Bad passwords, missing archives and malformed switches must return -1 and show
 * the expected messages, which MessageBoxes captures.
 */
using System.IO;
using System.Linq;
using Ionic.Zip;
using Xunit;
using static BackEnd.Tests.Helpers;

namespace BackEnd.Tests
{
    public class ZipCtrlTests
    {
        private static string MakeBackupFolder(string root)
        {
            var src = Path.Combine(root, "src");
            Directory.CreateDirectory(Path.Combine(src, "住所録", "画像"));
            File.WriteAllText(Path.Combine(src, "宛名.txt"), "山田太郎");
            // The cast wraps i*7 to a byte, e.g. i = 40 gives 280, stored as 24, so the file holds
            // a repeating binary pattern.
            File.WriteAllBytes(Path.Combine(src, "住所録", "画像", "はがき.bin"), Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());
            return src;
        }

        /// <summary>
        /// An empty password must leave the file entries unencrypted, and any other password must
        /// give WinZip AES-256.
        /// </summary>
        [Theory]
        [InlineData("secret")]
        [InlineData("")]
        public void ArchivesAndRestoresTheFolder(string password)
        {
            var root = TempDir();
            var src = MakeBackupFolder(root);
            var zip = Path.Combine(root, "backup.zip");
            var restored = Path.Combine(root, "restored");

            Assert.Equal(0, RunMain(typeof(FgwZipCtrl.Program), "/r", "/d" + src, "/z" + zip, "/p" + password));
            using (var archive = ZipFile.Read(zip))
            {
                Assert.All(archive.Entries.Where(e => !e.IsDirectory), e =>
                    Assert.Equal(password == "" ? EncryptionAlgorithm.None : EncryptionAlgorithm.WinZipAes256, e.Encryption));
            }

            Assert.Equal(0, RunMain(typeof(FgwZipCtrl.Program), "/u", "/p" + password, "/z" + zip, "/d" + restored));
            foreach (var file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                // The path below src is appended to restored, e.g. src/住所録/画像/はがき.bin becomes
                // restored/住所録/画像/はがき.bin; the test does not notice extra files in restored.
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(restored + file.Substring(src.Length)));
            }
        }

        [Fact]
        public void RestoreRefusesAWrongPasswordAndAMissingArchive()
        {
            var root = TempDir();
            var zip = Path.Combine(root, "backup.zip");
            FgwZipCtrl.Program.RunZip(MakeBackupFolder(root), zip, "secret");

            using (var boxes = new MessageBoxes())
            {
                Assert.Equal(-1, RunMain(typeof(FgwZipCtrl.Program), "/u", "/d" + Path.Combine(root, "out"), "/z" + zip, "/pwrong"));
                Assert.Equal(-1, RunMain(typeof(FgwZipCtrl.Program), "/u", "/d" + root, "/z" + Path.Combine(root, "none.zip"), "/psecret"));
                // Each failing run adds one message, in the order the runs happen.
                Assert.Equal(new[] { "パスワードが正しくありません。", "ファイルが存在しません。" }, boxes.Seen);
            }
        }

        [Fact]
        public void RejectsWrongArguments()
        {
            using (var boxes = new MessageBoxes())
            {
                // Each run adds one message, in this order: arguments incorrect, unrecognised
                // option, unknown start mode.
                Assert.Equal(-1, RunMain(typeof(FgwZipCtrl.Program), "/r", "/dA", "/zB"));
                Assert.Equal(-1, RunMain(typeof(FgwZipCtrl.Program), "/r", "/dA", "/zB", "/xC"));
                Assert.Equal(-1, RunMain(typeof(FgwZipCtrl.Program), "/x", "/dA", "/zB", "/pC"));
                Assert.Equal(new[] { "引数が正しくありません。", "認識できないオプションがあります。", "起動モードが不明です。" }, boxes.Seen);
            }
        }
    }
}
