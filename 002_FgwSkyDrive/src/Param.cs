/*
 * Splits a query string into a dictionary of URL-decoded values, first dropping everything up to
 * and including the first '?'. For "cb?code=a%20b&state=1" the result maps code to "a b" and state
 * to "1"; keys are kept as written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace FgwSkyDrive
{
    public static class Param
    {
        /// <summary>
        /// Holds the dictionary from the latest Parse call and is shared by every caller.
        /// </summary>
        private static Dictionary<string, string> Parameters = new Dictionary<string, string>();
        
        /// <summary>
        /// GET 形式のパラメーターを解析する。戻り値はパラメータの Dictionary
        /// </summary>
        /// <param name="source">GET パラメーター。'?' より前のパス部分は取り除かれる。</param>
        /// <returns>解析したパラメータの Dictionary</returns>
        public static Dictionary<string, string> Parse(string source)
        {
            // Remove URI Path
            var index = source.IndexOf('?');
            if (index >= 0)
            {
                source = source.Substring(index + 1);
            }

            Parameters.Clear();

            // A key that appears twice makes ToDictionary throw ArgumentException.
            Parameters =
                source.Split('&')
                .Select(e => e.Split('='))
                .Select(e => new { Key = e[0], Value = HttpUtility.UrlDecode(e[1]) })
                .ToDictionary(e => e.Key, e => e.Value);
            return Parameters;
        }
    }
}
