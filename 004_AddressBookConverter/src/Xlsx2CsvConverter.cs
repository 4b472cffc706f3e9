/*
 * Writes the rows read by XlsxReader to a CSV file with the columns in a chosen order. Convert
 * loads the workbook and builds the column order from the definition file, followed by any other
 * sheet headers. It converts birthday serial numbers to dates and writes a fully quoted header
 * line and one line per address. The three path properties must be set before Convert is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace AddressBookConverter
{
    /// <summary>
    /// XLSX→CSVコンバーター
    /// </summary>
    class Xlsx2CsvConverter
    {
        public string XlsxPath { get; set; }
        public string OutputPath { get; set; }
        public string CsvDefPath { get; set; }

        /// <summary>
        /// 基本コンストラクタ
        /// </summary>
        public Xlsx2CsvConverter() { }

        /// <summary>
        /// フィールド出力順定義ファイルから、フィールド順序定義データを取得
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string[] GetFieldDef(string path)
        {
            using (var sr = new StreamReader(path, System.Text.Encoding.GetEncoding("shift_jis")))
            {
                // The definition file is read as Shift_JIS; lines starting with # are skipped and
                // the first other line, parsed as CSV, is the column order, so an empty line there
                // gives one empty column name. A file holding only comment lines or no lines
                // raises ColumnHeaderDefException.
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    if (!line.StartsWith("#"))
                    {
                        return line.CsvParse();
                    }
                }
            }

            throw new ColumnHeaderDefException(String.Format("カラムヘッダ定義ファイル[{0}]のフォーマットが正しくありません", path));
        }

        /// <summary>
        /// 変換の実行
        /// </summary>
        /// <param name="csvEncoding"></param>
        public void Convert(System.Text.Encoding csvEncoding)
        {
            var reader = new XlsxReader();
            reader.Load(XlsxPath);

            var fieldOrder = new List<string>();
            // Definition columns come first in their file order, even ones the sheet lacks, which
            // are written empty; sheet headers not named there follow in sheet order. Remove drops
            // one match, which is enough because HeaderList holds no duplicates after Load.
            var remainOrder = reader.HeaderList.ToList();
            foreach (var name in GetFieldDef(CsvDefPath))
            {
                fieldOrder.Add(name);
                remainOrder.Remove(name);
            }
            foreach (var name in remainOrder)
            {
                fieldOrder.Add(name);
            }
            remainOrder.Clear();

            var outputData = new List<List<string>>();
            foreach (var addressItem in reader.AddressList)
            {
                var outputLine = new List<string>();
                foreach (var fieldName in fieldOrder)
                {
                    var data = string.Empty;
                    if (addressItem.data.ContainsKey(fieldName))
                    {
                        data = addressItem.data[fieldName];
                        if (fieldName == "誕生日")
                        {
                            // A numeric 誕生日 value is read as an OLE Automation date serial and
                            // written as a short date in the current culture; a value that fails
                            // to parse or convert keeps its original text.
                            try
                            {
                                var numOfDate = System.Convert.ToDouble(data);
                                data = DateTime.FromOADate(numOfDate).ToShortDateString();
                            }
                            catch { }
                        }
                    }

                    outputLine.Add(data);
                }

                outputData.Add(outputLine);
            }

            using (var sw = new StreamWriter(OutputPath, false, csvEncoding))
            {
                // Every field, header included, is quoted because quotesForce is true; the field
                // list always has at least one entry, since the parsed definition line does.
                sw.WriteLine(fieldOrder.ToArray().CsvCombin(true));
                foreach (var line in outputData)
                {
                    sw.WriteLine(line.ToArray().CsvCombin(true));
                }
            }
        }
    }
}
