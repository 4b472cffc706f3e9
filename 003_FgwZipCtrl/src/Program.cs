/*
 * Command-line tool that either zips a folder into an archive or extracts an archive into a
 * folder, showing a warning box and returning -1 on bad input. Main checks the argument count,
 * reads the mode and three tagged options, and then calls RunZip or UnZip with the parsed
 * directory, archive path and password. Both methods use code page 932 for entry names, so
 * archives made here extract with the same names.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Ionic.Zip;

namespace FgwZipCtrl
{
    internal static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        private static System.Int32 Main(System.String[] args)
        {
            // Exactly four arguments are required: the mode first, then three options in any
            // order.
            if (args.Length != 4)
            {
                //引数が正しくない
                System.Windows.Forms.MessageBox.Show("引数が正しくありません。",
                    "筆ぐるめ - かんたんバックアップ",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return -1;
            }

            System.String strMode = args[0];

            System.String strDir = "";
            System.String strPath = "";
            System.String strPassword = "";
            // A repeated tag overwrites the earlier value and leaves the other variables empty.
            // For example, "/da /db /zc" gives strDir "b" and strPassword "".
            for (System.Int32 iLoop = 1; iLoop < args.Length; iLoop++)
            {
                // A tag is matched anywhere in the argument, not only at its start, and every
                // occurrence is removed, so "/dC:\data" yields "C:\data". Tags are tried in the
                // order /d, /z, /p, so an argument holding several tags counts as the first match.
                if (args[iLoop].Replace("/d", "") != args[iLoop])
                {
                    strDir = args[iLoop].Replace("/d", "");
                }
                else if (args[iLoop].Replace("/z", "") != args[iLoop])
                {
                    strPath = args[iLoop].Replace("/z", "");
                }
                else if (args[iLoop].Replace("/p", "") != args[iLoop])
                {
                    strPassword = args[iLoop].Replace("/p", "");
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("認識できないオプションがあります。",
                        "筆ぐるめ - かんたんバックアップ",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                    return -1;
                }
            }


            //モード
            if (strMode.Equals("/r"))
            {
                //作成
                RunZip(strDir, strPath, strPassword);
            }
            else if (strMode.Equals("/u"))
            {
                //確認
                if (System.IO.File.Exists(strPath))
                {
                    //解凍
                    try
                    {
                        // Only a wrong password is caught here. Other extraction errors propagate
                        // out of Main.
                        UnZip(strPath, strDir, strPassword);
                    }
                    catch (Ionic.Zip.BadPasswordException)
                    {
                        //パスワードが正しくない
                        System.Windows.Forms.MessageBox.Show("パスワードが正しくありません。",
                            "筆ぐるめ - かんたんバックアップ",
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Stop);
                        return -1;
                    }
                }
                else
                {
                    //バックアップファイルが見つからない
                    System.Windows.Forms.MessageBox.Show("ファイルが存在しません。",
                        "筆ぐるめ - かんたんバックアップ",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                    return -1;
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("起動モードが不明です。",
                    "筆ぐるめ - かんたんバックアップ",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return -1;
            }

            // Zero signals success. Every handled failure above returns -1.
            return 0;
        }

        //作成
        public static void RunZip(System.String strRunZipDir, System.String strZipPath, System.String strInPassword)
        {
            using (Ionic.Zip.ZipFile zipCtrl = new Ionic.Zip.ZipFile())
            {
                // With AsNecessary, the alternate encoding is only applied to entry names that
                // need it.
                zipCtrl.AlternateEncoding = System.Text.Encoding.GetEncoding(932);
                zipCtrl.AlternateEncodingUsage = Ionic.Zip.ZipOption.AsNecessary;

                zipCtrl.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                zipCtrl.CompressionMethod = Ionic.Zip.CompressionMethod.Deflate;
                // An empty password means the archive is written unencrypted. Otherwise every
                // entry is AES-256 encrypted with it.
                if (!strInPassword.Equals(""))
                {
                    zipCtrl.Password = strInPassword;
                    zipCtrl.Encryption = Ionic.Zip.EncryptionAlgorithm.WinZipAes256;
                }

                // The directory's contents are added recursively, and nothing is written to disk
                // until Save.
                zipCtrl.AddDirectory(strRunZipDir);
                zipCtrl.Save(strZipPath);
            }
        }

        //解凍
        public static void UnZip(System.String strZipPath, System.String strUnZipDir, System.String strInPassword)
        {
            Ionic.Zip.ReadOptions readOptions = new Ionic.Zip.ReadOptions();
            // Entry names are decoded with the same code page RunZip writes them with, so names
            // round-trip.
            readOptions.Encoding = System.Text.Encoding.GetEncoding(932);

            //Zipロード
            using (Ionic.Zip.ZipFile zipCtrl = Ionic.Zip.ZipFile.Read(strZipPath, readOptions))
            {
                //内容
                zipCtrl.ExtractExistingFile = Ionic.Zip.ExtractExistingFileAction.OverwriteSilently;    //警告を表示せず上書き
                // An empty password leaves none set, so an encrypted archive then fails with
                // BadPasswordException, which Main reports.
                if (!strInPassword.Equals(""))
                {
                    zipCtrl.Password = strInPassword;
                }
                // Existing files in the target directory are replaced without prompting, as set
                // above.
                zipCtrl.ExtractAll(strUnZipDir);
            }
        }
    }
}
