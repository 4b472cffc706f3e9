/*
 * Reads the first worksheet of an XLSX file through the Open XML SDK into a list of header names
 * and one dictionary per data row keyed by those names. Load treats the first row element as the
 * header row and every later row element as an address. GetCellEnumerator fills gaps between
 * stored cells with blank cells so positions line up with header positions. ReadCell turns each
 * cell into trimmed text, resolving shared strings. HeaderList and AddressList are null until Load
 * is called, and each call replaces both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;

namespace AddressBookConverter
{
    /// <summary>
    /// アドレス帳エンティティ
    /// </summary>
    class AddressEntity
    {
        /// <summary>
        /// Maps a header name to that row's cell text; headers repeated in the sheet share one key.
        /// </summary>
        public Dictionary<string, string> data = new Dictionary<string, string>();
    }

    /// <summary>
    /// XLSXリーダー
    /// </summary>
    class XlsxReader
    {
        public List<string> HeaderList { get; set; }
        public List<AddressEntity> AddressList { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public XlsxReader() { }

        /// <summary>
        /// セル参照からカラム名を取得
        /// </summary>
        /// <param name="cellReference"></param>
        /// <returns></returns>
        string GetColumnName(string cellReference)
        {
            // Takes the first run of letters from a reference such as AB12, giving AB; the row
            // digits are dropped.
            var reg = new System.Text.RegularExpressions.Regex(@"[A-Za-z]+");
            var m = reg.Match(cellReference);

            return m.Value;
        }

        /// <summary>
        /// 行内セルの列挙
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        IEnumerator<DocumentFormat.OpenXml.Spreadsheet.Cell> GetCellEnumerator(DocumentFormat.OpenXml.Spreadsheet.Row row)
        {
            var colIndex = 0;
            foreach (var cell in row.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>())
            {
                var colName = GetColumnName(cell.CellReference);
                // Only cells stored in the file are enumerated, so a row holding A1 and C1 yields
                // A1, a new blank cell, then C1: C converts to 3, minus 1 gives index 2, and
                // colIndex 1 is below it once. No cells are added after the last stored one; Load
                // handles that by checking the count.
                var colIndexOfSheet = colName.Convert26DecimalToNumber() - 1;

                //  列が歯抜けなら、空白セルを補って同じ列数にする
                while (colIndex < colIndexOfSheet)
                {
                    DocumentFormat.OpenXml.Spreadsheet.Cell blankCell = new DocumentFormat.OpenXml.Spreadsheet.Cell();
                    // A blank cell has no data type and an empty value, so ReadCell returns an
                    // empty string for it.
                    blankCell.DataType = null;
                    blankCell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(string.Empty);
                    yield return blankCell;
                    colIndex++;
                }
                yield return cell;
                colIndex++;
            }
        }

        /// <summary>
        /// セル参照からセルの値を取得
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="workbookPart"></param>
        /// <returns></returns>
        string ReadCell(DocumentFormat.OpenXml.Spreadsheet.Cell cell, WorkbookPart workbookPart)
        {
            // A cell with no CellValue element, such as one holding an inline string, falls back
            // to its whole inner text.
            string cellValue = cell.CellValue == null ? cell.InnerText : cell.CellValue.Text;

            if (cell.DataType != null)
            {
                // Only shared strings are resolved; other cells come back as their stored text,
                // for example a boolean TRUE as 1.
                switch (cell.DataType.Value)
                {
                    case DocumentFormat.OpenXml.Spreadsheet.CellValues.SharedString:
                        // For a shared-string cell the value is an index into the shared string
                        // table, and the displayed text is that item's text or all its rich-text
                        // runs, without the phonetic (furigana) runs.
                        cellValue = string.Concat(workbookPart.SharedStringTablePart.SharedStringTable
                            .Elements<DocumentFormat.OpenXml.Spreadsheet.SharedStringItem>().ElementAt(Convert.ToInt32(cell.CellValue.Text))
                            .Where(e => !(e is DocumentFormat.OpenXml.Spreadsheet.PhoneticRun)).Select(e => e.InnerText));
                        break;
                }
            }

            // A null value becomes empty, and surrounding whitespace is removed from every result.
            return (cellValue ?? string.Empty).Trim();
        }

        /// <summary>
        /// XLSXファイルの読みこみ
        /// </summary>
        /// <param name="filePath"></param>
        public void Load(string filePath)
        {
            this.HeaderList = new List<string>();
            this.AddressList = new List<AddressEntity>();

            // Opened read-only; the first sheet in workbook order is used whatever its name, and
            // only its first SheetData.
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(filePath, false))
            {
                var sheet = document.WorkbookPart.Workbook.Sheets.Elements<DocumentFormat.OpenXml.Spreadsheet.Sheet>().First();
                var wsPart = (WorksheetPart)(document.WorkbookPart.GetPartById(sheet.Id));
                var sheetData = wsPart.Worksheet.Elements<DocumentFormat.OpenXml.Spreadsheet.SheetData>().First();
                // Only row elements present in the file are listed, so an empty row left out of
                // the file is not seen, and the first listed row is the header even if it is not
                // row 1.
                var rows = sheetData.Elements<DocumentFormat.OpenXml.Spreadsheet.Row>().ToList();

                if (rows.Count > 0)
                {
                    // 先頭1行目はヘッダ行
                    var i = 0;
                    var headerRow = rows[i];
                    var cellEnumerator = GetCellEnumerator(headerRow);
                    while (cellEnumerator.MoveNext())
                    {
                        var cell = cellEnumerator.Current;
                        // Gaps in the header row become empty-string header names.
                        this.HeaderList.Add(ReadCell(cell, document.WorkbookPart));
                    }
                    i++;

                    for (; i < rows.Count; i++)
                    {
                        var row = rows[i];
                        var address = new AddressEntity();
                        var cells = new List<DocumentFormat.OpenXml.Spreadsheet.Cell>();
                        var enumerator = GetCellEnumerator(row);
                        while (enumerator.MoveNext())
                        {
                            cells.Add(enumerator.Current);
                        }
                        // Values are taken by header position; a row shorter than the header gets
                        // empty strings, and cells past the last header are ignored.
                        foreach (var item in HeaderList.Select((name, index) => new { index = index, name = name }))
                        {
                            var cellValue = string.Empty;
                            if (item.index < cells.Count)
                            {
                                cellValue = ReadCell(cells[item.index], document.WorkbookPart);
                            }

                            // When two columns share a header name, their texts are joined in
                            // column order, e.g. 東京都 under the first 住所 and 港区 under the second
                            // give 東京都港区.
                            if (address.data.ContainsKey(item.name))
                            {
                                address.data[item.name] = address.data[item.name] + cellValue;
                            }
                            else
                            {
                                address.data.Add(item.name, cellValue);
                            }
                        }

                        this.AddressList.Add(address);
                    }

                    // Duplicates are removed only after every row is read, because the loop above
                    // needs one header entry per column to match cell positions.
                    this.HeaderList = this.HeaderList.Distinct().ToList();
                }
            }
        }
    }
}
