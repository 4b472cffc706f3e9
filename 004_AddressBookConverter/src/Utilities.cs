/*
 * Helpers used by the converter for trimming command-line arguments, splitting and joining single
 * CSV lines, and turning spreadsheet column letters into numbers. They are extension methods on
 * string and string[], so each works on a single value and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AddressBookConverter
{
    /// <summary>
    /// ユーティリティクラス
    /// </summary>
    static class Utilities
    {
        /// <summary>
        /// 26進数の数列
        /// </summary>
        const string _26DecimalNumbers = "abcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// 拡張メソッド、不要文字除去
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string Strip(this string s)
        {
            // Removes any run of single or double quote characters from both ends only, e.g.
            // 'C:\book.xlsx' becomes C:\book.xlsx; quotes inside the text stay.
            return s.Trim(new char[] { '\'', '\"' });
        }

        /// <summary>
        /// 拡張メソッド、CSVの１行を分解
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        /// <see cref="http://codezine.jp/article/detail/547"/>
        public static string[] CsvParse(this string line)
        {
            var list = new List<string>();
            var buf = new StringBuilder();
            // Walks the line once as a two-state machine: outside quotes a comma ends the field,
            // and inside quotes commas are kept and a doubled quote yields one quote. For example
            // a,"b,""c""",d gives the fields a, b,"c" and d.
            var isQuote = false;

            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (!isQuote)
                {
                    if (c == '\"')
                    {
                        isQuote = true;
                    }
                    else if (c == ',')
                    {
                        list.Add(buf.ToString());
                        buf.Clear();
                    }
                    else
                    {
                        buf.Append(c);
                    }
                }
                else
                {
                    // The bounds check comes first, so a closing quote at the very end of the line
                    // is not read past.
                    if (i + 1 < line.Length && c == '\"' && line[i + 1] == '\"')
                    {
                        buf.Append(c);
                        i++;
                    }
                    else if (c == '\"')
                    {
                        isQuote = false;
                    }
                    else
                    {
                        buf.Append(c);
                    }
                }
            }
            // The last field has no comma after it, so it is added here; an empty line therefore
            // yields one empty field, and a trailing comma yields an empty last field.
            list.Add(buf.ToString());

            return list.ToArray();
        }

        /// <summary>
        /// 拡張メソッド、CSVの１行を結合
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        /// <remarks>
        /// カンマまたはダブルクォートを含んだフィールドにはダブルクォートを挿入する
        /// </remarks>
        public static string CsvCombin(this string[] datas, bool quotesForce)
        {
            var line = new StringBuilder();
            string combinLine = null;

            // A field is quoted if it contains a comma or a double quote, with inner quotes
            // doubled, or always when quotesForce is set; with quotesForce false the fields a and
            // b"c give a,"b""c".
            foreach (var data in datas)
            {
                combinLine = data;
                if (combinLine.Contains(','))
                {
                    combinLine = '\"' + combinLine.Replace("\"", "\"\"") + '\"';
                }
                else if (combinLine.Contains('\"'))
                {
                    combinLine = combinLine.Replace("\"", "\"\"");
                    combinLine = '\"' + combinLine + '\"';
                }
                else if (quotesForce)
                {
                    combinLine = '\"' + combinLine + '\"';
                }

                combinLine = combinLine + ',';

                line.Append(combinLine);
            }
            // Drops the comma appended after the last field, which relies on at least one field
            // having been appended.
            line.Remove(line.Length - 1, 1);

            return line.ToString();
        }

        /// <summary>
        /// 拡張メソッド、アルファベット(26進数)を10進数の数値に変換
        /// </summary>
        /// <param name="_26Decimal"></param>
        /// <returns></returns>
        public static int Convert26DecimalToNumber(this string _26Decimal)
        {
            // Letters only and at least one, so an empty string or one holding digits raises
            // ArgumentException; case is ignored through ToLower.
            var valid26Decimal = new System.Text.RegularExpressions.Regex("^[A-Za-z]+$");

            if (!valid26Decimal.IsMatch(_26Decimal))
            {
                throw new ArgumentException();
            }

            // Reads the letters as base 26 with a = 1 through z = 26 and no zero digit, lowest
            // letter first after the reverse: AB gives 2·1 + 1·26 = 28, Z is 26 and AA is 27.
            var chars = _26Decimal.ToLower().ToCharArray();
            Array.Reverse(chars);
            int ret = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                var n = _26DecimalNumbers.IndexOf(chars[i]) + 1;

                ret += n * (int)Math.Pow(_26DecimalNumbers.Length, i);
            }

            return ret;
        }
    }
}
