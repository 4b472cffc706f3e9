/*
 * Entry point of a command-line tool that converts the first worksheet of an XLSX address book
 * into a CSV file. Main reads a numeric conversion type from the first argument, which picks the
 * output encoding. It reads the XLSX path, output path and column-order definition path from the
 * next three arguments and hands them to Xlsx2CsvConverter. Failures become distinct process exit
 * codes chosen by exception type, with the message printed to the console.
 */
using System;

namespace AddressBookConverter
{
    /// <summary>
    /// 引数エラー
    /// </summary>
    class ProgramParamException : Exception
    {
        public ProgramParamException(string message) : base(message) { }
    }

    /// <summary>
    /// カラムヘッダ定義エラー
    /// </summary>
    class ColumnHeaderDefException : Exception
    {
        public ColumnHeaderDefException(string message) : base(message) { }
    }

    /// <summary>
    /// メインクラス
    /// </summary>
    class Program
    {
        /// <summary>
        /// Values are matched against the integer parsed from the first argument, so 1 selects
        /// Shift_JIS output and 2 selects UTF-16LE; 0 is what a non-numeric argument parses to.
        /// </summary>
        enum ConvertType
        {
            None,
            Xlsx2Csv_ShiftJIS,
            Xlsx2Csv_UTF16LE,
        }

        /// <summary>
        /// Process exit codes; Critical is pinned at 255, while the others count up from 0.
        /// </summary>
        enum ReturnValue
        {
            Success,
            ParamError,
            FileNotFound,
            XlsxFileOpenError,
            XlsxFileFormatError,
            Critical = 255,
        }

        /// <summary>
        /// エントリエポイント
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        static int Main(string[] args)
        {
            int retVal;
            try
            {
                if (args.Length < 1) { throw new ProgramParamException("引数が足りません"); }

                var convType = 0;
                // If the argument is not an integer, TryParse leaves 0, which matches no case and
                // ends in the parameter error.
                int.TryParse(args[0], out convType);

                switch (convType)
                {
                    case (int)ConvertType.Xlsx2Csv_ShiftJIS:
                    case (int)ConvertType.Xlsx2Csv_UTF16LE:
                        // Checked only once a conversion type is known, since both current types
                        // need three more arguments.
                        if (args.Length < 4) { throw new ProgramParamException("引数が足りません"); }
                        var conv =
                            new Xlsx2CsvConverter()
                                {
                                    XlsxPath = args[1].Strip(),
                                    OutputPath = args[2].Strip(),
                                    CsvDefPath = args[3].Strip(),
                                };
                        // UnicodeEncoding(false, true) means little-endian with a byte order mark,
                        // so the written file starts with that mark.
                        var enc = convType == (int)ConvertType.Xlsx2Csv_ShiftJIS ? System.Text.Encoding.GetEncoding("shift_jis") : new System.Text.UnicodeEncoding(false, true);
                        conv.Convert(enc);
                        break;
                    default:
                        throw new ProgramParamException("第１引数が間違っています");
                }
                
                retVal = (int)ReturnValue.Success;
            }
            catch (ProgramParamException e)
            {
                Console.WriteLine(e.Message);
                retVal = (int)ReturnValue.ParamError;
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // FileNotFoundException derives from IOException, so this handler must stay ahead
                // of the IOException one to produce its own exit code.
                Console.WriteLine(ex.Message);
                retVal = (int)ReturnValue.FileNotFound;
            }
            catch (System.IO.IOException ex)
            {
                Console.WriteLine(ex.Message);
                retVal = (int)ReturnValue.XlsxFileOpenError;
            }
            catch (System.IO.FileFormatException ex)
            {
                Console.WriteLine(ex.Message);
                retVal = (int)ReturnValue.XlsxFileFormatError;
            }
            catch (Exception e)
            {
                // Anything else ends here with its stack trace and exit code 255, including
                // ColumnHeaderDefException from a definition file with no usable line.
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                retVal = (int)ReturnValue.Critical;
            }

            return retVal;
        }
    }
}
