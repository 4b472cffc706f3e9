/*
 * Tests the address-book converter end to end, along with its string helpers. Each end-to-end run
 * writes a small workbook and an order file into a fresh temp folder. It then invokes the
 * program's entry point with a mode, the input, the output and the order path, and checks the exit
 * code and the CSV text. The helper tests pin CSV splitting and joining with quote doubling, and
 * bijective base-26 column letters.
 */
using System;
using System.IO;
using System.Text;
using AddressBookConverter;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;
using static BackEnd.Tests.Helpers;

namespace BackEnd.Tests
{
    public class AddressBookTests
    {
        /// <summary>
        /// Resolved through the entry point of Utilities' assembly, so RunMain reaches the
        /// converter's Main without naming its class.
        /// </summary>
        private static readonly Type Program = typeof(Utilities).Assembly.EntryPoint.DeclaringType;

        private static string MakeBook(string dir)
        {
            var book = Path.Combine(dir, "book.xlsx");
            // Row two mixes a number, a rich shared string with a bold run and a phonetic run, and
            // a date serial. Row three leaves out its null phone cell and has no trailing cells,
            // which tests empty output fields.
            WriteXlsx(book,
                new object[] { "氏名", "電話", "住所", "住所", "誕生日" },
                new object[] { "山田 太郎", 312345678, "東京都", new SharedStringItem(new Run(new Text("千代田")),
                    new Run(new RunProperties(new Bold()), new Text("区")), new PhoneticRun(new Text("チヨダク"))), 32874 },
                new object[] { "佐藤, \"花子\"", null, "大阪府" });
            return book;
        }

        [Theory]
        [InlineData("1", "shift_jis")]
        [InlineData("2", "utf-16")]
        public void ConvertsTheFirstSheetInTheDefinedOrder(string mode, string encoding)
        {
            var dir = TempDir();
            var order = Path.Combine(dir, "order.csv");
            // Written as Shift_JIS for both modes. The '#' line is a comment, and the expected
            // header shows that listed columns come first and unlisted ones follow in sheet order.
            File.WriteAllText(order, "# 出力順\n住所,氏名\n電話\n", Encoding.GetEncoding("shift_jis"));
            var output = Path.Combine(dir, "out.csv");

            Assert.Equal(0, RunMain(Program, mode, MakeBook(dir), output, order));

            var bytes = File.ReadAllBytes(output);
            // Mode 2 output must begin with the UTF-16 little-endian byte order mark.
            if (mode == "2") Assert.Equal(new byte[] { 0xFF, 0xFE }, new[] { bytes[0], bytes[1] });
            var birthday = DateTime.FromOADate(32874).ToShortDateString();
            // Every field is quoted and inner quotes are doubled. The two 住所 cells join with no
            // separator, the phonetic run is left out, and the serial becomes a short date in the
            // current culture.
            Assert.Equal(
                "\"住所\",\"氏名\",\"電話\",\"誕生日\"\r\n" +
                "\"東京都千代田区\",\"山田 太郎\",\"312345678\",\"" + birthday + "\"\r\n" +
                "\"大阪府\",\"佐藤, \"\"花子\"\"\",\"\",\"\"\r\n",
                File.ReadAllText(output, Encoding.GetEncoding(encoding)).Replace(Environment.NewLine, "\r\n"));
        }

        [Fact]
        public void ReportsEachErrorWithItsExitCode()
        {
            var dir = TempDir();
            var order = Path.Combine(dir, "order.csv");
            File.WriteAllText(order, "氏名\n");
            var output = Path.Combine(dir, "out.csv");
            var notXlsx = Path.Combine(dir, "text.xlsx");
            File.WriteAllText(notXlsx, "not a workbook");
            var commentsOnly = Path.Combine(dir, "comments.csv");
            File.WriteAllText(commentsOnly, "# a\n# b\n");

            // Exit code 1 covers no arguments, an unknown mode and a missing argument. Code 2 is a
            // missing workbook, 4 a file that is not a workbook, and 255 an order file holding
            // only comment lines.
            Assert.Equal(1, RunMain(Program));
            Assert.Equal(1, RunMain(Program, "3", "a", "b", "c"));
            Assert.Equal(1, RunMain(Program, "1", "a", "b"));
            Assert.Equal(2, RunMain(Program, "1", Path.Combine(dir, "none.xlsx"), output, order));
            Assert.Equal(4, RunMain(Program, "1", notXlsx, output, order));
            Assert.Equal(255, RunMain(Program, "1", MakeBook(dir), output, commentsOnly));
        }

        [Fact]
        public void CsvParseSplitsOnCommasOutsideQuotes()
        {
            Assert.Equal(new[] { "a", "b,c", "d\"e", "" }, "a,\"b,c\",\"d\"\"e\",".CsvParse());
            // A quote in the middle of a field still toggles quoting, so the comma stays inside
            // the field and the quotes vanish.
            Assert.Equal(new[] { "ab,c" }, "a\"b,c\"".CsvParse());
            Assert.Equal(new[] { "" }, "".CsvParse());
        }

        [Fact]
        public void CsvCombinQuotesCommasAndQuotes()
        {
            // With false, only fields holding a comma or a quote are quoted; with true, every
            // field is quoted, empty ones included.
            Assert.Equal("a,\"b,c\",\"d\"\"e\"", new[] { "a", "b,c", "d\"e" }.CsvCombin(false));
            Assert.Equal("\"a\",\"\"", new[] { "a", "" }.CsvCombin(true));
        }

        [Fact]
        public void ColumnLettersAreBijectiveBase26()
        {
            Assert.Equal(1, "A".Convert26DecimalToNumber());
            Assert.Equal(26, "z".Convert26DecimalToNumber());
            // AB is 1×26+2 = 28 and AAA is 26²+26+1 = 703. Letters are case-insensitive, and a
            // digit throws.
            Assert.Equal(28, "AB".Convert26DecimalToNumber());
            Assert.Equal(703, "AAA".Convert26DecimalToNumber());
            Assert.Throws<ArgumentException>(() => "A1".Convert26DecimalToNumber());
        }
    }
}
